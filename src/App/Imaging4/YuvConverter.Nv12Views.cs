/*
 * Converts a frame whose width * height luma bytes are followed by interleaved two-byte chroma
 * pairs into a new 3-bytes-per-pixel buffer, written blue, green, red. Each converter shows a
 * different component view. All of them share ToByte for fixed-point clamping and write each row
 * at row * stride, so the bottom-to-top row order does not change the result. The converters that
 * read chroma take one pair per two columns and one chroma row per two image rows. They differ in
 * what they keep: luma with only the first or only the second pair byte, chroma alone on a
 * mid-gray base, or luma alone as gray.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
    internal partial class YuvConverter
    {
        /// <summary>
        /// Largest value ToByte accepts. It equals (256 &lt;&lt; 20) - 1, so after the 20-bit shift
        /// it yields 255.
        /// </summary>
        private const int MaxFixed = 268435455;
        /// <summary>
        /// Equals 128 &lt;&lt; 20. It takes the place of a luma term so the chroma-only views are
        /// centred on byte 128.
        /// </summary>
        private const int MidGray = 134217728;

        /// <summary>
        /// Clamps a value with 20 fractional bits into 0..MaxFixed and then drops the fraction. For
        /// example, 123438370 becomes 117, any negative sum becomes 0, and 300 &lt;&lt; 20 becomes
        /// 255.
        /// </summary>
        private static byte ToByte(int value)
        {
            if (value < 0)
            {
                value = 0;
            }
            else if (value > MaxFixed)
            {
                value = MaxFixed;
            }
            return (byte)(value >> 20);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbStraight(IntPtr source, int width, int height, int stride, ref IntPtr destination)
        {
            // Destination is overwritten with a new buffer without being read. The buffer holds
            // height rows of the larger of stride and width * 3 bytes.
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination.ToPointer();
            int lumaSize = width * height;
            int u = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                // Two image rows share one chroma row of width bytes after the luma plane. With
                // width 4 and height 4, rows 2 and 3 both start at 16 + 4 = 20.
                int chromaIndex = lumaSize + (row >> 1) * width;
                int outIndex = row * stride;

                for (int col = 0; col < width; col++)
                {
                    int luma = src[lumaIndex];
                    // Even columns read a new pair and odd columns reuse it. Only the pair's first
                    // byte is kept; the second is skipped so the next read stays aligned.
                    if ((col & 1) == 0)
                    {
                        u = src[chromaIndex++] - 128;
                        chromaIndex++;
                    }

                    // Luma moves to 20 fractional bits so that the scaled multipliers below add at
                    // the same scale. Red gets no chroma term in this view.
                    int yFixed = luma << 20;
                    int red = yFixed + Half;
                    int green = yFixed - 360857 * u + Half;
                    int blue = yFixed + 1858077 * u + Half;

                    // Output bytes go out in the order blue, green, red.
                    dst[outIndex++] = ToByte(blue);
                    dst[outIndex++] = ToByte(green);
                    dst[outIndex++] = ToByte(red);
                    lumaIndex++;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbMirrored(IntPtr source, int width, int height, int stride, ref IntPtr destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination.ToPointer();
            int lumaSize = width * height;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int chromaIndex = lumaSize + (row >> 1) * width;
                int outIndex = row * stride;

                for (int col = 0; col < width; col++)
                {
                    int luma = src[lumaIndex];
                    // Here the first pair byte is skipped and the second is kept, the reverse of
                    // ConvertYuvToRgbStraight, so blue carries no chroma term.
                    if ((col & 1) == 0)
                    {
                        chromaIndex++;
                        v = src[chromaIndex++] - 128;
                    }

                    int yFixed = luma << 20;
                    int red = yFixed + 1470104 * v + Half;
                    int green = yFixed - 748830 * v + Half;
                    int blue = yFixed + Half;

                    dst[outIndex++] = ToByte(blue);
                    dst[outIndex++] = ToByte(green);
                    dst[outIndex++] = ToByte(red);
                    lumaIndex++;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbChromaFirst(IntPtr source, int width, int height, int stride, ref IntPtr destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination.ToPointer();
            int lumaSize = width * height;
            int u = 0;
            int v = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                // No luma is read. MidGray stands in for it, so the two pair bytes alone shape the
                // colour.
                int chromaIndex = lumaSize + (row >> 1) * width;
                int outIndex = row * stride;

                for (int col = 0; col < width; col++)
                {
                    if ((col & 1) == 0)
                    {
                        u = src[chromaIndex++] - 128;
                        v = src[chromaIndex++] - 128;
                    }

                    int red = MidGray + 1470104 * v + Half;
                    int green = MidGray - 748830 * v - 360857 * u + Half;
                    int blue = MidGray + 1858077 * u + Half;

                    dst[outIndex++] = ToByte(blue);
                    dst[outIndex++] = ToByte(green);
                    dst[outIndex++] = ToByte(red);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbPacked2(IntPtr source, int width, int height, int stride, ref IntPtr destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination.ToPointer();

            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                int outIndex = row * stride;

                for (int col = 0; col < width; col++)
                {
                    // Luma is shifted and rounded with Half once, then written to all three
                    // channels, giving a gray image. The bytes after the luma plane are never
                    // read.
                    int gray = (src[lumaIndex] << 20) + Half;

                    dst[outIndex++] = ToByte(gray);
                    dst[outIndex++] = ToByte(gray);
                    dst[outIndex++] = ToByte(gray);
                    lumaIndex++;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbPlanar3(IntPtr source, int width, int height, int stride, ref IntPtr destination)
        {
            destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)destination.ToPointer();
            int lumaSize = width * height;
            int u = 0;

            for (int row = height - 1; row >= 0; row--)
            {
                int chromaIndex = lumaSize + (row >> 1) * width;
                int outIndex = row * stride;

                for (int col = 0; col < width; col++)
                {
                    // Only the first pair byte is used, on a MidGray base, so red is the same
                    // constant for every pixel.
                    if ((col & 1) == 0)
                    {
                        u = src[chromaIndex++] - 128;
                        chromaIndex++;
                    }

                    int red = MidGray + Half;
                    int green = MidGray - 360857 * u + Half;
                    int blue = MidGray + 1858077 * u + Half;

                    dst[outIndex++] = ToByte(blue);
                    dst[outIndex++] = ToByte(green);
                    dst[outIndex++] = ToByte(red);
                }
            }
        }
    }
}
