namespace ImageViewer3
{
    /// <summary>
    /// How the preview's colour readouts show a channel: percent, a 0..1 fraction or the byte
    /// value. Right is the pane's first default and reads as Byte.
    /// </summary>
    internal enum PanelSide
    {
        Percent,
        Fraction,
        Byte,
        Right = Byte
    }
}
