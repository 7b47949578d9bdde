namespace gi
{
    /// <summary>The channel layout the statistics of an image descriptor describe.</summary>
    public enum ChannelMode
    {
        Bayer = 0,
        Rgb = 1,
        YCbCr = 2
    }
}
