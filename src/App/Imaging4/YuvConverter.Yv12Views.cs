/*
 * Turns a planar 4:2:0 frame (a full-size luma plane, then a quarter-size V plane, then a
 * quarter-size U plane) into 3-byte blue-green-red pixels in a newly allocated buffer. All five
 * methods walk the frame the same way: rows run from last to first, each output row starts at row
 * * stride, and one V and one U sample are read on even columns and reused for the odd column
 * after. They differ only in which terms enter the 20-bit fixed-point color sums. Every sum is
 * then rounded, clamped and shifted down the same way before it is stored.
 */
using System;

namespace App.Imaging4
{
    partial class YuvConverter
    {
        /// <summary>
        /// Full conversion: red adds a V term, green subtracts a V term and a U term, and blue adds
        /// a U term, all on top of the luma scaled by 2^20.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void ConvertYuvToRgbLinear(System.IntPtr source, int width, int height, int stride, ref nint buffer)
        {
            // The buffer is replaced on every call, and its size covers height rows of the wider of
            // stride and width * 3.
            buffer = AllocateBuffer(Math.Max(width * 3, stride) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)buffer;
            int planeSize = width * height;
            int u = 0;
            int v = 0;

            // Rows run from height - 1 down to 0, but each row writes to its own offset row *
            // stride, so only the visiting order is reversed and the image is not flipped.
            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                // Two luma rows share one chroma row, so row >> 1 picks the chroma row and width
                // >> 1 is its length; with width 4 and height 2, planeSize is 8, V sits at bytes 8
                // and 9, U at bytes 10 and 11, and both rows start at those offsets.
                int vIndex = planeSize + (row >> 1) * (width >> 1);
                int uIndex = planeSize + (planeSize >> 2) + (row >> 1) * (width >> 1);
                int outIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[lumaIndex];
                    // u and v live outside the loops, so an odd column reuses the pair read on the
                    // even column before it; every row starts at column 0, which is even, so they
                    // are always set before use.
                    if ((column & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                        u = src[uIndex++] - 128;
                    }

                    // Shifting luma by 20 puts it on the same 2^20 scale as the coefficients; at
                    // the extremes, 255 << 20 plus 1858077 * 127 is about 503 million, and 1858077
                    // * -128 is about -238 million, so the sums stay inside int.
                    int scaled = luma << 20;
                    int red = scaled + 1470104 * v;
                    int green = scaled - 748830 * v - 360857 * u;
                    int blue = scaled + 1858077 * u;
                    // 524288 is half of 2^20, so the later shift by 20 rounds to the nearest value
                    // instead of truncating.
                    red += 524288;
                    green += 524288;
                    blue += 524288;

                    // 268435455 is 2^28 - 1, which shifts down to exactly 255, so these clamps
                    // keep every channel in 0..255 before the byte cast.
                    if (red < 0) red = 0;
                    else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0;
                    else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0;
                    else if (blue > 268435455) blue = 268435455;

                    // Bytes go out as blue, green, red, and each row writes width * 3 bytes
                    // starting at row * stride.
                    dst[outIndex++] = (byte)(blue >> 20);
                    dst[outIndex++] = (byte)(green >> 20);
                    dst[outIndex++] = (byte)(red >> 20);
                    lumaIndex++;
                }
            }
        }

        /// <summary>
        /// Same walk as ConvertYuvToRgbLinear, but every channel gets only the scaled luma, which
        /// gives a gray image; the chroma indices still advance with the columns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void ConvertYuvToRgbInterleaved2(System.IntPtr source, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(width * 3, stride) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)buffer;
            int planeSize = width * height;
            int u = 0;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int vIndex = planeSize + (row >> 1) * (width >> 1);
                int uIndex = planeSize + (planeSize >> 2) + (row >> 1) * (width >> 1);
                int outIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[lumaIndex];
                    if ((column & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                        u = src[uIndex++] - 128;
                    }

                    int scaled = luma << 20;
                    int red = scaled;
                    int green = scaled;
                    int blue = scaled;
                    red += 524288;
                    green += 524288;
                    blue += 524288;

                    if (red < 0) red = 0;
                    else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0;
                    else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0;
                    else if (blue > 268435455) blue = 268435455;

                    // Each channel becomes (luma * 2^20 + 2^19) >> 20, which is the luma itself;
                    // for example, luma 200 writes 200 to all three bytes.
                    dst[outIndex++] = (byte)(blue >> 20);
                    dst[outIndex++] = (byte)(green >> 20);
                    dst[outIndex++] = (byte)(red >> 20);
                    lumaIndex++;
                }
            }
        }

        /// <summary>
        /// Replaces luma with a fixed mid value and applies only the U terms, so red stays constant
        /// while green and blue vary with U.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void ConvertYuvToRgbPlanar2(System.IntPtr source, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(width * 3, stride) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)buffer;
            int planeSize = width * height;
            int u = 0;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int vIndex = planeSize + (row >> 1) * (width >> 1);
                int uIndex = planeSize + (planeSize >> 2) + (row >> 1) * (width >> 1);
                int outIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[lumaIndex];
                    if ((column & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                        u = src[uIndex++] - 128;
                    }

                    // 134217728 is 128 << 20, a luma of 128 on the fixed-point scale, used for
                    // every pixel whatever the luma byte holds.
                    int scaled = 134217728;
                    // With no chroma term, red always ends as (134217728 + 524288) >> 20 = 128.
                    int red = scaled;
                    int green = scaled - 360857 * u;
                    int blue = scaled + 1858077 * u;
                    red += 524288;
                    green += 524288;
                    blue += 524288;

                    if (red < 0) red = 0;
                    else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0;
                    else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0;
                    else if (blue > 268435455) blue = 268435455;

                    dst[outIndex++] = (byte)(blue >> 20);
                    dst[outIndex++] = (byte)(green >> 20);
                    dst[outIndex++] = (byte)(red >> 20);
                    lumaIndex++;
                }
            }
        }

        /// <summary>
        /// Counterpart of ConvertYuvToRgbPlanar2 for V: luma is fixed at 128, red and green take
        /// the V terms, and blue stays constant.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void ConvertYuvToRgbStrided(System.IntPtr source, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(width * 3, stride) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)buffer;
            int planeSize = width * height;
            int u = 0;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int vIndex = planeSize + (row >> 1) * (width >> 1);
                int uIndex = planeSize + (planeSize >> 2) + (row >> 1) * (width >> 1);
                int outIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[lumaIndex];
                    if ((column & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                        u = src[uIndex++] - 128;
                    }

                    int scaled = 134217728;
                    int red = scaled + 1470104 * v;
                    int green = scaled - 748830 * v;
                    // Blue gets no chroma term here, so after rounding it is always 128.
                    int blue = scaled;
                    red += 524288;
                    green += 524288;
                    blue += 524288;

                    if (red < 0) red = 0;
                    else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0;
                    else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0;
                    else if (blue > 268435455) blue = 268435455;

                    dst[outIndex++] = (byte)(blue >> 20);
                    dst[outIndex++] = (byte)(green >> 20);
                    dst[outIndex++] = (byte)(red >> 20);
                    lumaIndex++;
                }
            }
        }

        /// <summary>
        /// Keeps the real luma and the U terms but leaves V out, so red follows luma alone while
        /// green and blue shift with U.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void ConvertYuvToRgbPacked(System.IntPtr source, int width, int height, int stride, ref nint buffer)
        {
            buffer = AllocateBuffer(Math.Max(width * 3, stride) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)buffer;
            int planeSize = width * height;
            int u = 0;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int vIndex = planeSize + (row >> 1) * (width >> 1);
                int uIndex = planeSize + (planeSize >> 2) + (row >> 1) * (width >> 1);
                int outIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[lumaIndex];
                    if ((column & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                        u = src[uIndex++] - 128;
                    }

                    int scaled = luma << 20;
                    int red = scaled;
                    int green = scaled - 360857 * u;
                    // With u = -128, blue loses 1858077 * 128, about 238 million, so the sum goes
                    // negative and clamps to 0 whenever luma is 226 or less.
                    int blue = scaled + 1858077 * u;
                    red += 524288;
                    green += 524288;
                    blue += 524288;

                    if (red < 0) red = 0;
                    else if (red > 268435455) red = 268435455;
                    if (green < 0) green = 0;
                    else if (green > 268435455) green = 268435455;
                    if (blue < 0) blue = 0;
                    else if (blue > 268435455) blue = 268435455;

                    dst[outIndex++] = (byte)(blue >> 20);
                    dst[outIndex++] = (byte)(green >> 20);
                    dst[outIndex++] = (byte)(red >> 20);
                    lumaIndex++;
                }
            }
        }
    }
}
