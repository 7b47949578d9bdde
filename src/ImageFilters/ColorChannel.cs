namespace ImageFilters
{
    /// <summary>
    /// The colour channel a lookup entry is computed for; it picks the channel's gain.
    /// </summary>
    internal enum ColorChannel
    {
        Red,
        Green,
        Blue
    }
}
