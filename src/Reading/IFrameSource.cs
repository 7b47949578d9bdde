using System;
using System.Drawing;

namespace Reading
{
    /// <summary>The frames of a document as bitmaps, for the compare window and export.</summary>
    public interface IFrameSource : IDisposable
    {
        string GetName();
        int Width { get; }
        int Height { get; }
        int FrameCount { get; }
        bool IsAnimated();
        bool TryGetFrame(int frameIndex, out Bitmap bitmap, out string error);
    }
}
