namespace de
{
    /// <summary>
    /// Bounds choice picked by combo index 0 to 2; values 1 and 2 carry two names each.
    /// </summary>
    public enum BoundsBox
    {
        None = 0,
        Inner = 1,
        Fit = 1,
        Outer = 2,
        Fill = 2
    }
}
