namespace cz
{
    /// <summary>
    /// Two-way choice of an adjustment channel: the first value is plain linear, the second the
    /// luma (log) variant. Callers name the second value in several ways; they are one value.
    /// </summary>
    public enum ChannelValue
    {
        Linear = 0,
        Logarithmic = 1,
        Luma = 1,
        Luminance = 1,
        Custom = 1
    }
}
