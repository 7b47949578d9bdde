namespace App.Docking4
{
    /// <summary>
    /// The view a document shows (channel, filter plane, comparison or transition), used as the key
    /// of the main window's cache of rendered bitmaps and as the tag of its view buttons.
    /// </summary>
    internal enum BitmapCacheKey
    {
        Rgb,
        Red,
        Green,
        Blue,
        Alpha,
        Grayscale,
        Bayer,
        Composite,
        Plane0,
        Plane1,
        Plane2,
        Plane3,
        Heatmap,
        Difference,
        Blend,
        SplitLeft,
        SplitTop,
        SplitRight,
        SplitBottom,
        FadeOut,
        FadeIn,
        Alternate,
        SwapLeft,
        SwapRight,
        Load,
    }
}
