namespace ei
{
    /// <summary>
    /// The demosaic algorithm of a raw profile: the simple bilinear one (the default), DCB/VNG,
    /// and the advanced DCB/VNG that the licence unlocks, and the other modes the callers name.
    /// </summary>
    public enum DemosaicMode
    {
        Default = 0,
        Simple = Default,
        Bilinear = Default,
        Fast = Default,
        Nearest = Default,
        None = Default,
        DcbVng = 1,
        Quality = DcbVng,
        Adaptive = DcbVng,
        Advanced = DcbVng,
        AdvancedDcbVng = 2,
        HighQuality = AdvancedDcbVng,
        Manual = 3,
        Direct = 4,
        Passthrough = 5
    }
}
