/*
 * Converts packed two-bytes-per-pixel frames into newly allocated three-bytes-per-pixel buffers
 * written in blue, green, red order, with five variants that differ in which source bytes they
 * read and how they combine them. Each method allocates the output through AllocateBuffer and
 * stores the pointer into the caller's ref argument. It then walks rows from last to first and
 * pixels left to right. Chroma is read at each even column and reused for the following odd
 * column, so each pixel pair shares chroma. Channels are computed in fixed point, rounded, clamped
 * and shifted down to one byte.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
    // Fixed-point values use 20 fractional bits; 268435455 is the upper clamp, 524288 rounds to nearest.
    internal partial class YuvConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvFrameToBuffer(IntPtr frame, int width, int height, int stride, ref nint buffer)
        {
            // Sizing by the larger of stride and width * 3 keeps the last row's width * 3 bytes
            // inside the allocation even when stride is smaller than a packed row; for example
            // width 10, stride 32, height 2 gives 64 bytes, and the last row writes bytes 32 to
            // 61.
            buffer = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* source = (byte*)frame.ToPointer();
            byte* target = (byte*)buffer;
            int u = 0;
            // Source and target both index by the same row, so walking rows from the bottom
            // changes only the order of work and does not flip the image.
            for (int row = height - 1; row >= 0; row--)
            {
                // Source rows are packed with no padding, so row 3 of a 10-pixel-wide frame starts
                // at byte 60, while target rows start at multiples of stride.
                int sourceIndex = row * width * 2;
                int targetIndex = row * stride;
                for (int column = 0; column < width; column++)
                {
                    // Column 0 is even, so chroma is refreshed at the start of every row before
                    // its first use, and the zero initial value is never read.
                    if ((column & 1) == 0)
                    {
                        u = source[sourceIndex + 1] - 128;
                    }
                    int luma = 134217728;
                    // Adding 524288, half of one unit in 20-bit fixed point, makes the later shift
                    // round to nearest instead of truncating.
                    int red = luma + 1470104 * u + 524288;
                    int green = luma - 748830 * u + 524288;
                    int blue = luma + 524288;
                    // Clamping before the shift keeps negative sums from producing wrapped bytes,
                    // and the cap shifts down to exactly 255, so the byte cast never overflows.
                    if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
                    // Bytes go out blue first, then green, then red, three per pixel with no
                    // fourth byte.
                    target[targetIndex++] = (byte)(blue >> 20);
                    target[targetIndex++] = (byte)(green >> 20);
                    target[targetIndex++] = (byte)(red >> 20);
                    // Each source pixel occupies two bytes, so the index moves by two per column.
                    sourceIndex += 2;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvFrameToBufferAlt(IntPtr frame, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* source = (byte*)frame.ToPointer();
            byte* target = (byte*)buffer;
            int v = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                int sourceIndex = row * width * 2;
                int targetIndex = row * stride;
                for (int column = 0; column < width; column++)
                {
                    // Luma is the first byte of each two-byte source pixel.
                    int y = source[sourceIndex];
                    if ((column & 1) == 0)
                    {
                        // The chroma byte is taken three bytes past the even pixel, which lies
                        // inside the following odd pixel.
                        v = source[sourceIndex + 3] - 128;
                    }
                    // Shifting by 20 puts luma into fixed point; 255 << 20 still fits in an int.
                    int luma = y << 20;
                    // Red has no chroma term here, so it comes out equal to the luma byte.
                    int red = luma + 524288;
                    int green = luma - 360857 * v + 524288;
                    int blue = luma + 1858077 * v + 524288;
                    if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
                    target[targetIndex++] = (byte)(blue >> 20);
                    target[targetIndex++] = (byte)(green >> 20);
                    target[targetIndex++] = (byte)(red >> 20);
                    sourceIndex += 2;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvFrameToRgbaBuffer(IntPtr frame, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* source = (byte*)frame.ToPointer();
            byte* target = (byte*)buffer;
            int u = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                int sourceIndex = row * width * 2;
                int targetIndex = row * stride;
                for (int column = 0; column < width; column++)
                {
                    int y = source[sourceIndex];
                    if ((column & 1) == 0)
                    {
                        u = source[sourceIndex + 1] - 128;
                    }
                    int luma = y << 20;
                    // For y = 100 and u = 20, red is (104857600 + 29402080 + 524288) >> 20 = 128,
                    // and green on the next line is (104857600 - 14976600 + 524288) >> 20 = 86.
                    int red = luma + 1470104 * u + 524288;
                    int green = luma - 748830 * u + 524288;
                    int blue = luma + 524288;
                    if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
                    // For y = 250 and u = 100, red reaches 409678688, above the cap, and is stored
                    // as 255.
                    if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
                    target[targetIndex++] = (byte)(blue >> 20);
                    target[targetIndex++] = (byte)(green >> 20);
                    target[targetIndex++] = (byte)(red >> 20);
                    sourceIndex += 2;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvFrameToSwizzledBuffer(IntPtr frame, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* source = (byte*)frame.ToPointer();
            byte* target = (byte*)buffer;
            int u = 0;
            int v = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                int sourceIndex = row * width * 2;
                int targetIndex = row * stride;
                for (int column = 0; column < width; column++)
                {
                    if ((column & 1) == 0)
                    {
                        // Both chroma bytes come from the even pixel's pair: byte 3 feeds v and
                        // byte 1 feeds u.
                        v = source[sourceIndex + 3] - 128;
                        u = source[sourceIndex + 1] - 128;
                    }
                    int luma = 134217728;
                    int red = luma + 1470104 * u + 524288;
                    int green = luma - 748830 * u - 360857 * v + 524288;
                    int blue = luma + 1858077 * v + 524288;
                    if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
                    target[targetIndex++] = (byte)(blue >> 20);
                    target[targetIndex++] = (byte)(green >> 20);
                    target[targetIndex++] = (byte)(red >> 20);
                    sourceIndex += 2;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvFrameToArgbBuffer(IntPtr frame, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* source = (byte*)frame.ToPointer();
            byte* target = (byte*)buffer;
            int u = 0;
            int v = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                int sourceIndex = row * width * 2;
                int targetIndex = row * stride;
                for (int column = 0; column < width; column++)
                {
                    int y = source[sourceIndex];
                    if ((column & 1) == 0)
                    {
                        u = source[sourceIndex + 1] - 128;
                        v = source[sourceIndex + 3] - 128;
                    }
                    int luma = y << 20;
                    // Here byte 3 drives red and green's larger coefficient while byte 1 drives
                    // blue, the reverse of the pairing used in ConvertYuvFrameToSwizzledBuffer.
                    int red = luma + 1470104 * v + 524288;
                    int green = luma - 748830 * v - 360857 * u + 524288;
                    int blue = luma + 1858077 * u + 524288;
                    if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
                    target[targetIndex++] = (byte)(blue >> 20);
                    target[targetIndex++] = (byte)(green >> 20);
                    target[targetIndex++] = (byte)(red >> 20);
                    // Odd pixels reuse the u and v read at the preceding even column.
                    sourceIndex += 2;
                }
            }
        }
    }
}
