namespace Hosting
{
    /// <summary>
    /// The window that hosts the image documents (the main window). A document is created with its
    /// host, and reaches the host's panes and state through it.
    /// </summary>
    public interface IDockHost
    {
        /// <summary>A filtered image opens as a new document instead of replacing the shown one.</summary>
        bool CreateNewDocumentOnChange { get; }

        /// <summary>The image a filter replaces is kept, so the change can be undone.</summary>
        bool RememberOnChange { get; }

        bool NewDocument(System.Drawing.Bitmap image);

        bool NewClonedDocument(System.Drawing.Bitmap image, string name);
    }
}
