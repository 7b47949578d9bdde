using App.Reporting2;

namespace Tests.Playback
{
    /// <summary>A 4x2 8-bit video of a few frames; frame i holds the value i + 1 in every pixel.</summary>
    internal sealed class CountingSource : hu.FrameSource, System.IDisposable
    {
        private readonly int frames;
        public CountingSource(int frames) { this.frames = frames; }
        public void Dispose() { }
        public hp.ImageKind Kind => hp.ImageKind.Video;
        public int FrameCount => frames;
        /// <summary>
        /// 4 x 2 pixels at one byte each, with a stride of 4.
        /// </summary>
        public int GetBufferSize() => 8;
        public string GetPath() => "clip.raw";
        public Imaging6.ImageDescriptor Profile => null;
        /// <summary>
        /// This overload allocates a new buffer on every call.
        /// </summary>
        public bool TryReadFrame(int index, out ImageBuffer frame, out string error) => TryReadFrame(index, new byte[8], out frame, out error);
        /// <summary>
        /// Fills the caller's buffer, which must hold at least 8 bytes. Any index is accepted, even
        /// one past FrameCount.
        /// </summary>
        public bool TryReadFrame(int index, byte[] buffer, out ImageBuffer frame, out string error)
        {
            // Frame 0 holds 1, so a pixel value tells which frame it came from.
            for (int i = 0; i < 8; i++) buffer[i] = (byte)(index + 1);
            frame = new ImageBuffer { Width = 4, Height = 2, BitDepth = 8, Stride = 4, Kind = hp.ImageKind.Video };
            frame.SetPixelData(buffer);
            frame.SetFrameIndex(index);
            error = null;
            return true;
        }
    }
}
