namespace Rendering
{
    /// <summary>
    /// One frame size that fits a file: width, height, how many frames of it the file holds, and
    /// where the size came from.
    /// </summary>
    public class FrameInfo
    {
        private string title;

        public int Width { get; set; }

        public int Height { get; set; }

        public long FrameCount { get; set; }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }
    }
}
