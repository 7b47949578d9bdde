namespace Rendering5
{
    /// <summary>
    /// How the frames of a raw source are laid out in its files: one frame in one file, frames
    /// packed back to back in one file, or one frame in each file (the profile's value 0, 1 or 2).
    /// </summary>
    public enum MatchMode
    {
        Default = 0,
        None = Default,
        Single = Default,
        SingleFrame = Default,
        singleFrame = Default,
        Exact = Default,
        packedFrames = 1,
        MultiFrame = packedFrames,
        Sequence = packedFrames,
        onePerLayer = 2,
        PerFile = onePerLayer,
        FrameSequence = onePerLayer,
        Multiple = onePerLayer,
        All = onePerLayer,
        Animated = onePerLayer,
        Auto = 3,
        Strict = 4,
        Relaxed = 5,
        Paired = 6,
        Green = 7,
        ASC = 8,
        DSC = 9
    }
}
