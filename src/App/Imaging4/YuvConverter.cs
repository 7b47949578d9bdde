/*
 * Converts 8-bit YUV pixel data in unmanaged memory into a newly allocated 24-bit buffer with
 * three bytes per pixel in blue, green, red order, using fixed-point arithmetic with 20 fractional
 * bits. The source is read as planes: one luma plane of width * height bytes, then, for the planar
 * variants, a U plane and a V plane of the same size. Each method does its own allocation, pointer
 * setup, row loop, rounding, clamping and packing. They differ only in how the three channel
 * values are formed from Y, U and V.
 */
namespace App.Imaging4
{
    using System;
    using System.Runtime.CompilerServices;


    internal partial class YuvConverter
    {
        #region Static methods
        /// <summary>
        /// Reads only a single width * height luma plane and copies each sample into all three
        /// channels, so the result is greyscale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbFirst(IntPtr source, int width, int height, int stride, ref nint destination)
        {
            // A new buffer of stride * height bytes (at least width * 3 per row) is allocated on every call and its address
            // is returned through destination. A zero width or height leaves the loops without
            // writing.
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination;

            for (int row = height - 1; row >= 0; row--)
            {
                // Source rows are packed at width bytes each, while destination rows start every
                // stride bytes. Rows are visited from last to first, but each one is written at
                // its own row index, so the image is not flipped.
                int srcIndex = row * width;
                int dstIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    // Shifting by 20 turns the 0..255 sample into fixed point with 20 fractional
                    // bits. For example, 200 becomes 209715200, which is 200 * 1048576.
                    int luma = src[srcIndex++] << 20;

                    int red = luma;
                    int green = luma;
                    int blue = luma;

                    // 0x80000 is half of 1 << 20. Adding it before the later shift right by 20
                    // rounds to the nearest value instead of truncating.
                    red = red + 0x80000;
                    green = green + 0x80000;
                    blue = blue + 0x80000;

                    // Clamping keeps each value between 0 and 0x0FFFFFFF, whose shift right by 20
                    // is 255. Without it, a negative or too-large sum would wrap when cast to
                    // byte.
                    if (red < 0)
                        red = 0;
                    else if (red > 0x0FFFFFFF)
                        red = 0x0FFFFFFF;

                    if (green < 0)
                        green = 0;
                    else if (green > 0x0FFFFFFF)
                        green = 0x0FFFFFFF;

                    if (blue < 0)
                        blue = 0;
                    else if (blue > 0x0FFFFFFF)
                        blue = 0x0FFFFFFF;

                    // Channels are stored blue first, then green, then red, three bytes per pixel.
                    dst[dstIndex++] = (byte)(blue >> 20);
                    dst[dstIndex++] = (byte)(green >> 20);
                    dst[dstIndex++] = (byte)(red >> 20);
                }
            }
        }

        /// <summary>
        /// Performs the full conversion. It reads three consecutive full-resolution planes, Y, U
        /// and V, so the source must hold 3 * width * height bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbSecond(IntPtr source, int width, int height, int stride, ref nint destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination;
            int planeSize = width * height;

            for (int row = height - 1; row >= 0; row--)
            {
                int yIndex = row * width;
                // The U plane starts planeSize bytes in, and the V plane starts 2 * planeSize
                // bytes in. Every plane uses the same row offset as Y.
                int uIndex = planeSize + row * width;
                int vIndex = planeSize + planeSize + row * width;
                int dstIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[yIndex++];
                    // Subtracting 0x80 centres the chroma sample, so 0..255 becomes -128..127.
                    int u = ((int)src[uIndex++]) - 0x80;
                    int v = ((int)src[vIndex++]) - 0x80;
                    int scaledLuma = luma << 20;

                    // The coefficients divided by 1048576 are about 1.402, 0.714, 0.344 and 1.772.
                    // For Y=100, U=128, V=200 (v=72): red = 104857600 + 105847488 + 524288 =
                    // 211229376, which shifts down to 201. Green = 104857600 - 53915760 + 524288 =
                    // 51466128, which shifts down to 49. Blue shifts down to 100.
                    int red = scaledLuma + 1470104 * v;
                    int green = scaledLuma - 748830 * v - 360857 * u;
                    int blue = scaledLuma + 1858077 * u;

                    red = red + 0x80000;
                    green = green + 0x80000;
                    blue = blue + 0x80000;

                    // The largest magnitude, 255 << 20 plus 1858077 * 127, is about 503 million.
                    // That fits in an int, so only the channel range needs clamping here.
                    if (red < 0)
                        red = 0;
                    else if (red > 0x0FFFFFFF)
                        red = 0x0FFFFFFF;

                    if (green < 0)
                        green = 0;
                    else if (green > 0x0FFFFFFF)
                        green = 0x0FFFFFFF;

                    if (blue < 0)
                        blue = 0;
                    else if (blue > 0x0FFFFFFF)
                        blue = 0x0FFFFFFF;

                    dst[dstIndex++] = (byte)(blue >> 20);
                    dst[dstIndex++] = (byte)(green >> 20);
                    dst[dstIndex++] = (byte)(red >> 20);
                }
            }
        }

        /// <summary>
        /// Uses the planar three-plane layout but builds every channel from Y alone. Its output
        /// therefore matches ConvertYuvToRgbFirst applied to the Y plane.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbThird(IntPtr source, int width, int height, int stride, ref nint destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination;
            int planeSize = width * height;

            for (int row = height - 1; row >= 0; row--)
            {
                int yIndex = row * width;
                int uIndex = planeSize + row * width;
                int vIndex = planeSize + planeSize + row * width;
                int dstIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[yIndex++];
                    int u = ((int)src[uIndex++]) - 0x80;
                    int v = ((int)src[vIndex++]) - 0x80;
                    int scaledLuma = luma << 20;

                    int red = scaledLuma;
                    int green = scaledLuma;
                    int blue = scaledLuma;

                    red = red + 0x80000;
                    green = green + 0x80000;
                    blue = blue + 0x80000;

                    if (red < 0)
                        red = 0;
                    else if (red > 0x0FFFFFFF)
                        red = 0x0FFFFFFF;

                    if (green < 0)
                        green = 0;
                    else if (green > 0x0FFFFFFF)
                        green = 0x0FFFFFFF;

                    if (blue < 0)
                        blue = 0;
                    else if (blue > 0x0FFFFFFF)
                        blue = 0x0FFFFFFF;

                    dst[dstIndex++] = (byte)(blue >> 20);
                    dst[dstIndex++] = (byte)(green >> 20);
                    dst[dstIndex++] = (byte)(red >> 20);
                }
            }
        }

        /// <summary>
        /// Replaces luma with a fixed mid-grey, so red is always 128 and only U changes green and
        /// blue. For example, U=64 (u=-64) gives blue = 134217728 - 118916928 + 524288 = 15825088,
        /// which shifts down to 15.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbFourth(IntPtr source, int width, int height, int stride, ref nint destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination;
            int planeSize = width * height;

            for (int row = height - 1; row >= 0; row--)
            {
                int yIndex = row * width;
                int uIndex = planeSize + row * width;
                int vIndex = planeSize + planeSize + row * width;
                int dstIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[yIndex++];
                    int u = ((int)src[uIndex++]) - 0x80;
                    int v = ((int)src[vIndex++]) - 0x80;
                    // 0x8000000 is 128 << 20, which is mid-grey in the same fixed-point scale.
                    int scaledLuma = 0x8000000;

                    int red = scaledLuma;
                    int green = scaledLuma - 360857 * u;
                    int blue = scaledLuma + 1858077 * u;

                    red = red + 0x80000;
                    green = green + 0x80000;
                    blue = blue + 0x80000;

                    if (red < 0)
                        red = 0;
                    else if (red > 0x0FFFFFFF)
                        red = 0x0FFFFFFF;

                    if (green < 0)
                        green = 0;
                    else if (green > 0x0FFFFFFF)
                        green = 0x0FFFFFFF;

                    if (blue < 0)
                        blue = 0;
                    else if (blue > 0x0FFFFFFF)
                        blue = 0x0FFFFFFF;

                    dst[dstIndex++] = (byte)(blue >> 20);
                    dst[dstIndex++] = (byte)(green >> 20);
                    dst[dstIndex++] = (byte)(red >> 20);
                }
            }
        }

        /// <summary>
        /// Mirrors ConvertYuvToRgbFourth with V instead of U. Blue stays at 128, and red and green
        /// follow V. For example, V=200 (v=72) gives red = 134217728 + 105847488 + 524288 =
        /// 240589504, which shifts down to 229, and green = 134217728 - 53915760 + 524288 =
        /// 80826256, which shifts down to 77.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbFifth(IntPtr source, int width, int height, int stride, ref nint destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination;
            int planeSize = width * height;

            for (int row = height - 1; row >= 0; row--)
            {
                int yIndex = row * width;
                int uIndex = planeSize + row * width;
                int vIndex = planeSize + planeSize + row * width;
                int dstIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[yIndex++];
                    int u = ((int)src[uIndex++]) - 0x80;
                    int v = ((int)src[vIndex++]) - 0x80;
                    int scaledLuma = 0x8000000;

                    int red = scaledLuma + 1470104 * v;
                    int green = scaledLuma - 748830 * v;
                    int blue = scaledLuma;

                    red = red + 0x80000;
                    green = green + 0x80000;
                    blue = blue + 0x80000;

                    if (red < 0)
                        red = 0;
                    else if (red > 0x0FFFFFFF)
                        red = 0x0FFFFFFF;

                    if (green < 0)
                        green = 0;
                    else if (green > 0x0FFFFFFF)
                        green = 0x0FFFFFFF;

                    if (blue < 0)
                        blue = 0;
                    else if (blue > 0x0FFFFFFF)
                        blue = 0x0FFFFFFF;

                    dst[dstIndex++] = (byte)(blue >> 20);
                    dst[dstIndex++] = (byte)(green >> 20);
                    dst[dstIndex++] = (byte)(red >> 20);
                }
            }
        }
        #endregion
    }
}
