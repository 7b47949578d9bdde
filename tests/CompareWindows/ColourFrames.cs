using System.Drawing;
using Reading;

namespace Tests.CompareWindows
{
    /// <summary>A frame source of solid frames, one colour a frame (or gradients when no colour is given).</summary>
    internal sealed class ColourFrames : IFrameSource
    {
        private readonly Color[] colours;
        private readonly string name;

        public ColourFrames(string name, int width, int height, params Color[] colours)
        {
            this.name = name;
            Width = width;
            Height = height;
            // With no colours there is one Color.Empty frame, drawn as a gradient, so FrameCount
            // is never zero.
            this.colours = colours.Length == 0 ? new[] { Color.Empty } : colours;
        }

        public bool Disposed { get; private set; }
        public int Width { get; }
        public int Height { get; }
        public int FrameCount => colours.Length;
        public string GetName() => name;
        public bool IsAnimated() => colours.Length > 1;

        public bool TryGetFrame(int frameIndex, out Bitmap bitmap, out string error)
        {
            error = null;
            Color colour = colours[frameIndex];
            bitmap = colour.IsEmpty ? ViewerTestKit.Gradient(Width, Height) : ViewerTestKit.Solid(Width, Height, colour);
            return true;
        }

        /// <summary>
        /// This only records the call, so tests can check that the viewer released its sources.
        /// </summary>
        public void Dispose() => Disposed = true;
    }
}
