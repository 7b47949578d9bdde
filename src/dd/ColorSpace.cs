namespace dd
{
    /// <summary>
    /// Colour space picked by combo index 0 to 2; values 1 and 2 carry two names each.
    /// </summary>
    public enum ColorSpace
    {
        Rgb = 0,
        Hsv = 1,
        AdobeRgb = 1,
        Lab = 2,
        ProPhoto = 2
    }
}
