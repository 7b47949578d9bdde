using System.Drawing;
using App.Layout;
using ImageProcessing;

namespace at
{
    /// <summary>
    /// A frame source that can draw a frame straight onto a window surface through the native
    /// processor, with the document's adjustments and layout.
    /// </summary>
    internal abstract class FrameSourceBase
    {
        /// <summary>Whether frames can be drawn onto a surface.</summary>
        public abstract bool IsSpecialKind();

        public abstract bool TryDrawFrame(int frameIndex, nint surface, int width, int height, RectangleF region, bool smooth, uint background, uint flags, ImageAdjustments adjustments, FrameLayout layout, out string error);
    }
}
