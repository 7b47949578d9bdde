namespace gg
{
    /// <summary>Whether statistics cover the whole image or a region of it.</summary>
    public enum ImageOptions
    {
        None = 0,
        eNone = None,
        FullImage = None,
        Region = 1,
        eLum = Region
    }
}
