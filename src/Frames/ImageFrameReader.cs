using System;
using System.Drawing;
using System.Drawing.Imaging;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using App.Layout;
using Decoding2;
using ImageProcessing;
using PixelScope2;
using Reading;

namespace Frames
{
    /// <summary>
    /// The frames of a YUV document for the compare window: each frame read from the decoder is
    /// converted by the main window's YUV panel, or drawn straight onto a surface by the native
    /// processor.
    /// </summary>
    internal sealed class ImageFrameReader : at.FrameSourceBase, IFrameSource
    {
        private readonly ImageDecoder decoder;
        private readonly AnimatedImagePanel.DeviceState state;
        private readonly MainForm owner;
        private byte[] frameBuffer;

        public ImageFrameReader(ImageDecoder decoder, AnimatedImagePanel.DeviceState state, MainForm owner, ImageDockContent content)
        {
            this.decoder = decoder;
            this.state = state;
            this.owner = owner;
        }

        public string GetName() { return decoder.GetPath(); }
        public int Width { get { return state.Width; } }
        public int Height { get { return state.Height; } }
        public int FrameCount { get { return Math.Max(1, decoder.FrameCount); } }
        public bool IsAnimated() { return FrameCount > 1; }
        public override bool IsSpecialKind() { return true; }

        public bool TryGetFrame(int frameIndex, out Bitmap bitmap, out string error)
        {
            bitmap = null;
            if (!TryReadFrame(frameIndex, out error))
                return false;
            Bitmap frame = new Bitmap(state.Width, state.Height, PixelFormat.Format24bppRgb);
            // The panel tries the native processor first and then its managed converter for the
            // frame's format; a failure leaves the processor's last message.
            if (owner.GetDockTheme().RenderIntoBitmap(frameBuffer, state, frame) < 0)
            {
                frame.Dispose();
                error = PixelScopeInterop.GetLastError() ?? string.Empty;
                return false;
            }
            bitmap = frame;
            return true;
        }

        public override bool TryDrawFrame(int frameIndex, nint surface, int width, int height, RectangleF region, bool smooth, uint background, uint flags, ImageAdjustments adjustments, FrameLayout layout, out string error)
        {
            if (layout == null)
                layout = FrameLayout.Empty;
            if (!TryReadFrame(frameIndex, out error))
                return false;
            return PixelScopeInterop.ProcessYuvToSurfaceWithOptions(frameBuffer, state, surface, width, height, region, out error, smooth, background, flags, layout.GetPrimaryExtent(), adjustments, null, layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced());
        }

        /// <summary>The read buffer is reused and reallocated only when the frame size changes.</summary>
        private bool TryReadFrame(int frameIndex, out string error)
        {
            int size = decoder.GetBufferSize();
            if (frameBuffer == null || frameBuffer.Length != size)
                frameBuffer = new byte[size];
            return decoder.TryRead(frameIndex, frameBuffer, out error);
        }

        public void Dispose()
        {
            decoder.Dispose();
        }
    }
}
