namespace Hosting
{
    /// <summary>
    /// The window that hosts the image documents (the main window). A document is created with its
    /// host, and reaches the host's panes and state through it.
    /// </summary>
    public interface IDockHost
    {
    }
}
