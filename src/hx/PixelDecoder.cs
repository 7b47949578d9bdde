using App.Reporting2;

namespace hx
{
    /// <summary>
    /// Unpacks a frame's raw bytes into one sample per pixel: one byte a sample up to 8 bits,
    /// otherwise two little-endian bytes held to the frame's bit depth. Rows follow the frame's
    /// stride; with several interleaved channels the first channel is taken.
    /// </summary>
    internal static class PixelDecoder
    {
        public static bool TryDecode(object source, out ushort[] samples, out string error)
        {
            ImageBuffer frame = (ImageBuffer)source;
            return TryDecodeInto(frame, new ushort[System.Math.Max(0, frame.Width * frame.Height)], out samples, out error);
        }

        public static bool TryDecodeInto(ImageBuffer frame, ushort[] buffer, out ushort[] samples, out string error)
        {
            samples = null;
            byte[] data = frame.GetPixelData();
            if (data == null || frame.Width <= 0 || frame.Height <= 0)
            {
                error = Resources2.ResourceStrings.GetString(260214);
                return false;
            }
            int bytesPerSample = frame.BitDepth > 8 ? 2 : 1;
            int pixelStep = bytesPerSample * (frame.Planar ? 1 : System.Math.Max(1, frame.GetChannels()));
            int stride = frame.Stride > 0 ? frame.Stride : frame.Width * pixelStep;
            if ((long)stride * (frame.Height - 1) + (long)pixelStep * frame.Width > data.Length)
            {
                error = Resources2.ResourceStrings.GetString(260286);
                return false;
            }
            int count = frame.Width * frame.Height;
            ushort[] target = buffer != null && buffer.Length >= count ? buffer : new ushort[count];
            int mask = frame.BitDepth > 8 && frame.BitDepth < 16 ? (1 << frame.BitDepth) - 1 : 0xFFFF;
            for (int y = 0; y < frame.Height; y++)
            {
                int offset = y * stride;
                int row = y * frame.Width;
                for (int x = 0; x < frame.Width; x++, offset += pixelStep)
                {
                    target[row + x] = bytesPerSample == 1 ? data[offset] : (ushort)((data[offset] | data[offset + 1] << 8) & mask);
                }
            }
            samples = target;
            error = null;
            return true;
        }
    }
}
