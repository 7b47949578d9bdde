namespace dn
{
    /// <summary>
    /// A section command raised by the editor panel and served by the profile strip. Reset applies
    /// the section's defaults, which the strip calls ApplySection.
    /// </summary>
    public enum FileRequestKind
    {
        Open,
        Save,
        Copy,
        Paste,
        Reset,
        ApplySection = Reset
    }
}
