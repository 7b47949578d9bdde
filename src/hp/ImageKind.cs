namespace hp
{
    /// <summary>
    /// What a frame buffer, a frame source or a clip holds; validators are picked by it. Names that
    /// the callers use for the same kind share one value.
    /// </summary>
    public enum ImageKind
    {
        Unknown = 0,
        Raw = 1,
        packedLayers = Raw,
        Encoded = 2,
        BITMAP = Encoded,
        Bitmap = Encoded,
        Frame = 3,
        Video = Frame,
        Field = Frame,
        Animated = 4,
        Animation = Animated,
        Sequence = 5,
        Image = 6,
        Document = 7,
        CachedFrame = 8,
        HardwareSurface = 9,
        Progress = 10,
        TAG = 11,
        VI = 12,
        LR = 13
    }
}
