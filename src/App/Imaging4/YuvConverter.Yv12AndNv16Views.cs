/*
 * Converts 8-bit luma/chroma frames read through raw pointers into 3-byte-per-pixel buffers,
 * written in blue, green, red byte order. Each public method allocates the output with
 * AllocateBuffer and walks rows from last to first, writing output row r at r*stride. Chroma is
 * read from the bytes after the width*height luma block, one sample or pair per two columns.
 * ClampToByte turns each fixed-point sum into a byte. The methods differ in where chroma sits and
 * which colour terms they apply: some use only v, one uses only u, and one holds luma at 128.
 */
using System;

namespace App.Imaging4
{
    internal partial class YuvConverter
    {
        // Fixed-point arithmetic: values are scaled by 2^20, 524288 is the rounding half.
        private static byte ClampToByte(int value)
        {
            // Clamping to 0..2^28-1 before the 20-bit shift keeps the result in 0..255. Any
            // negative sum becomes 0, and any sum of 2^28 or more becomes 255.
            if (value < 0)
            {
                value = 0;
            }
            else if (value > 268435455)
            {
                value = 268435455;
            }
            return (byte)(value >> 20);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuv420ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
        {
            // The size fits the last row's width*3 bytes at (height-1)*stride whether stride is
            // larger or smaller than width*3. Whatever output held before is overwritten, not
            // read.
            output = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)output.ToPointer();
            int lumaSize = width * height;
            int v = 0;

            // Each row writes only its own stride slot, so walking rows downward gives the same
            // bytes as walking upward.
            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                // Two luma rows share one chroma row of width/2 bytes. For example, with width 8,
                // row 5 reads from lumaSize + 2*4.
                int vIndex = lumaSize + (row >> 1) * (width >> 1);
                int dstIndex = row * stride;

                for (int col = 0; col < width; col++, lumaIndex++)
                {
                    int luma = src[lumaIndex];
                    // Column 0 is even, so v is always loaded before its first use and its initial
                    // zero never reaches the output.
                    if ((col & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                    }

                    int y = luma << 20;
                    // Worked example: luma 100 and v 20 give red 100 + 1.402*20 + 0.5 = 128.54,
                    // which becomes 128. Green is 100 - 0.714*20 + 0.5 ≈ 86.2, which becomes 86.
                    // Blue stays 100.
                    int red = y + 1470104 * v;
                    int green = y - 748830 * v;
                    int blue = y;

                    // Bytes go out blue first, then green, then red, and each is rounded by the
                    // 524288 half.
                    dst[dstIndex++] = ClampToByte(blue + 524288);
                    dst[dstIndex++] = ClampToByte(green + 524288);
                    dst[dstIndex++] = ClampToByte(red + 524288);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuv420ToBgr(IntPtr source, int width, int height, int stride, ref IntPtr output)
        {
            output = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)output.ToPointer();
            int lumaSize = width * height;
            int u = 0, v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int vIndex = lumaSize + (row >> 1) * (width >> 1);
                // The u plane starts a quarter of lumaSize after the v plane and uses the same row
                // and column stepping.
                int uIndex = lumaSize + (lumaSize >> 2) + (row >> 1) * (width >> 1);
                int dstIndex = row * stride;

                for (int col = 0; col < width; col++)
                {
                    if ((col & 1) == 0)
                    {
                        v = src[vIndex++] - 128;
                        u = src[uIndex++] - 128;
                    }

                    // Luma is held at mid grey.
                    int y = 128 << 20;
                    // With u and v both 0, every channel is 128 + 0.5, which becomes 128.
                    int red = y + 1470104 * v;
                    int green = y - 748830 * v - 360857 * u;
                    int blue = y + 1858077 * u;

                    dst[dstIndex++] = ClampToByte(blue + 524288);
                    dst[dstIndex++] = ClampToByte(green + 524288);
                    dst[dstIndex++] = ClampToByte(red + 524288);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuv422ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
        {
            output = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)output.ToPointer();
            int lumaSize = width * height;
            int u = 0, v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                // Each row's chroma takes width bytes of interleaved u, v pairs, and one pair
                // covers two columns.
                int chromaIndex = lumaSize + row * width;
                int dstIndex = row * stride;

                for (int col = 0; col < width; col++, lumaIndex++)
                {
                    int luma = src[lumaIndex];
                    if ((col & 1) == 0)
                    {
                        u = src[chromaIndex++] - 128;
                        v = src[chromaIndex++] - 128;
                    }

                    int y = luma << 20;
                    int red = y + 1470104 * v;
                    // Scaled by 2^20, the coefficients are about 1.402, 0.714, 0.344 and 1.772.
                    int green = y - 748830 * v - 360857 * u;
                    int blue = y + 1858077 * u;

                    dst[dstIndex++] = ClampToByte(blue + 524288);
                    dst[dstIndex++] = ClampToByte(green + 524288);
                    dst[dstIndex++] = ClampToByte(red + 524288);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuv444ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
        {
            output = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)output.ToPointer();
            int lumaSize = width * height;
            int u = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int chromaIndex = lumaSize + row * width;
                int dstIndex = row * stride;

                for (int col = 0; col < width; col++, lumaIndex++)
                {
                    int luma = src[lumaIndex];
                    // Only even-offset chroma bytes are read as u, and each odd byte between them
                    // is skipped by the step of 2.
                    if ((col & 1) == 0)
                    {
                        u = src[chromaIndex] - 128;
                        chromaIndex += 2;
                    }

                    int y = luma << 20;
                    // No v term is used here, so red is luma alone, rounded.
                    int red = y;
                    int green = y - 360857 * u;
                    int blue = y + 1858077 * u;

                    dst[dstIndex++] = ClampToByte(blue + 524288);
                    dst[dstIndex++] = ClampToByte(green + 524288);
                    dst[dstIndex++] = ClampToByte(red + 524288);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe void ConvertNv12ToRgb2(IntPtr source, int width, int height, int stride, ref IntPtr output)
        {
            output = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)output.ToPointer();
            int lumaSize = width * height;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int chromaIndex = lumaSize + row * width;
                int dstIndex = row * stride;

                for (int col = 0; col < width; col++, lumaIndex++)
                {
                    int luma = src[lumaIndex];
                    if ((col & 1) == 0)
                    {
                        // In each two-byte chroma group, the first byte is skipped and the second
                        // is taken as v.
                        chromaIndex++;
                        v = src[chromaIndex++] - 128;
                    }

                    int y = luma << 20;
                    int red = y + 1470104 * v;
                    int green = y - 748830 * v;
                    // No u is read in this method, so blue is plain luma and green carries only
                    // the v term.
                    int blue = y;

                    dst[dstIndex++] = ClampToByte(blue + 524288);
                    dst[dstIndex++] = ClampToByte(green + 524288);
                    dst[dstIndex++] = ClampToByte(red + 524288);
                }
            }
        }
    }
}
