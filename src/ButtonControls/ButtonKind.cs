namespace ButtonControls
{
    /// <summary>The glyph an IconButton draws.</summary>
    internal enum ButtonKind
    {
        Open,
        Save,
        Menu,
        Copy,
        Paste
    }
}
