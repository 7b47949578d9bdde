namespace Rendering4
{
    /// <summary>
    /// How a raw frame is shown: demosaiced colour (the default), the Bayer mosaic, or grey
    /// levels (the profile's value 0, 1 or 2), and the other display modes the callers name.
    /// </summary>
    public enum RenderMode
    {
        Default = 0,
        Normal = Default,
        Standard = Default,
        Color = Default,
        Rgb = Default,
        Linear = 1,
        Mosaic = Linear,
        Nearest = Linear,
        Gamma = 2,
        Log = Gamma,
        Full = Gamma,
        Grayscale = Gamma,
        ColorFast = 3,
        ColorSmooth = 4,
        LookupTable = 5,
        Preview = 6,
        Native = 7,
        Passthrough = 8,
        Original = 9,
        Embedded = 10,
        Overlay = 11,
        Difference = 12,
        Composite = 13,
        Primary = 14,
        Secondary = 15,
        // The raw-source check (ImageDockContent.CanRenderSource) reads the modes under these names.
        Direct = Mosaic,
        Buffered = Grayscale,
        Auto = Color,
        Tiled = ColorFast,
        Scaled = ColorSmooth,
        normal = 21,
        flipHorizontal = 22,
        flipVertical = 23,
        rotate90 = 24,
        rotate180 = 25
    }
}
