namespace ad
{
    /// <summary>
    /// The kind of a message dialog, chosen from the message box icon; it also names the
    /// dialog's picture in the image gallery.
    /// </summary>
    public enum DialogKind
    {
        None = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Question = 4
    }
}
