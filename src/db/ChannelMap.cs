namespace db
{
    /// <summary>
    /// Channel choice picked by combo index 0 to 3; callers name values 1 and 2 either by channel
    /// (Blue, Red) or by reach (All, Luma).
    /// </summary>
    public enum ChannelMap
    {
        None = 0,
        Blue = 1,
        All = 1,
        Red = 2,
        Luma = 2,
        Green = 3
    }
}
