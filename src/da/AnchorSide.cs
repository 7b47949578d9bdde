namespace da
{
    /// <summary>
    /// Four-way choice picked by combo index 0 to 3. Callers name the same values by side
    /// (Left, Top, Right, Bottom), by position (Center) or by end (Start, End, Both).
    /// </summary>
    public enum AnchorSide
    {
        Left = 0,
        Top = 1,
        Center = 1,
        Start = 1,
        Right = 2,
        End = 2,
        Bottom = 3,
        Both = 3
    }
}
