namespace gf
{
    /// <summary>Where the pixels of an image descriptor came from.</summary>
    public enum SourceKind
    {
        Raw = 0,
        RawRgb = 1,
        Device = 2
    }
}
