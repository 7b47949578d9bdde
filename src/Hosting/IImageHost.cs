namespace Hosting
{
    /// <summary>
    /// The window that hosts documents opened from a path (the main window), as handed to a
    /// document created during a layout run.
    /// </summary>
    public interface IImageHost
    {
    }
}
