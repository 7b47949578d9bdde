/*
 * Converts 4:2:2 YUV frames, stored either as three separate planes or as packed two-byte pixels,
 * into a newly allocated 24-bit BGR buffer, and hands that buffer back through the ref argument.
 * Each method walks source rows from bottom to top and output rows by stride. Chroma is fetched on
 * even columns and reused for the following odd column. Luma and chroma are then combined in
 * 20-bit fixed point, rounded, clamped and shifted back down to bytes. The five methods differ
 * only in which components feed the colour sums and whether the stored luma or a fixed mid-grey is
 * used.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
    /// <summary>
    /// Converts 4:2:2 YUV frames (planar and packed) to 24-bit BGR using
    /// fixed-point arithmetic with 20 fractional bits. Rows are processed
    /// from the last one to the first.
    /// </summary>
    internal partial class YuvConverter
    {
        /// <summary>
        /// Every intermediate colour value carries this many fractional bits, so one whole unit is
        /// 1 &lt;&lt; 20 = 1048576, and shifting right by it recovers the integer byte value.
        /// </summary>
        private const int ExtraBitsCount = 20;
        /// <summary>
        /// This is 1 &lt;&lt; 19, half of one fixed-point unit; adding it before the right shift
        /// rounds to the nearest integer instead of truncating.
        /// </summary>
        private const int Rounding = 524288;
        /// <summary>
        /// This equals 128 &lt;&lt; 20, a luma of 128 in fixed point; methods that ignore the
        /// stored luma start every pixel from it, so the output shows only the chroma contribution.
        /// </summary>
        private const int NeutralLuma = 134217728;

        /// <summary>
        /// Planar 4:2:2 source: luma plus the Cr component only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToBgr(
            IntPtr yuv, int width, int height, int stride, ref IntPtr bgrData)
        {
            // Output rows are addressed by stride, and the buffer holds height rows of the larger
            // of stride and width * 3 bytes.
            bgrData = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)yuv.ToPointer();
            byte* dst = (byte*)bgrData.ToPointer();
            // The planar layout puts the luma plane first at width * height bytes, and both chroma
            // planes follow it.
            int y_base = width * height;
            int u1 = 0;
            int v1 = 0;

            for (int y3 = height - 1; y3 >= 0; --y3)
            {
                int x5 = y3 * width;
                // The first chroma plane starts right after luma and has width / 2 samples per
                // row; for width 4 and height 2, row 1 starts at 8 + 1 * 2 = 10.
                int x2 = y_base + y3 * (width >> 1);
                // The second chroma plane starts after the first one, which is y_base / 2 bytes
                // long; with the same 4x2 frame, row 1 starts at 8 + 4 + 2 = 14.
                int x4 = y_base + (y_base >> 1) + y3 * (width >> 1);
                // Output rows are placed by stride, not by width * 3, so any bytes in a row past
                // the 3 * width written ones are left as allocated.
                int x3 = y3 * stride;
                for (int col = 0; col < width; ++col, ++x5)
                {
                    int yy = src[x5];
                    // Column 0 is even, so each row reloads chroma before its first pixel, and
                    // values carried over from the previous row are never used.
                    if ((col & 1) == 0)
                    {
                        u1 = src[x2++] - 128;
                        v1 = src[x4++] - 128;
                    }

                    // Example: yy = 100 and v1 = 20 give r = 104857600 + 29402080 = 134259680;
                    // after adding Rounding and shifting right by 20, the red byte is 128.
                    int y = yy << ExtraBitsCount;

                    int r = y + 1470104 * v1;
                    int g = y - 748830 * v1;
                    int b = y;

                    r += Rounding;
                    g += Rounding;
                    b += Rounding;

                    // Clamping before the shift stops a negative sum from wrapping to a large byte
                    // value when it is cast, and caps the top at MaxFixed.
                    if (r < 0) r = 0;
                    if (r > MaxFixed) r = MaxFixed;

                    if (g < 0) g = 0;
                    if (g > MaxFixed) g = MaxFixed;

                    if (b < 0) b = 0;
                    if (b > MaxFixed) b = MaxFixed;

                    // Bytes are written in blue, green, red order, three per pixel, with x3
                    // advancing through the row.
                    dst[x3++] = (byte)(b >> ExtraBitsCount);
                    dst[x3++] = (byte)(g >> ExtraBitsCount);
                    dst[x3++] = (byte)(r >> ExtraBitsCount);
                }
            }
        }

        /// <summary>
        /// Planar 4:2:2 source: both chroma components over a neutral luma.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgb(
            IntPtr yuv, int width, int height, int stride, ref IntPtr bgrData)
        {
            bgrData = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)yuv.ToPointer();
            byte* dst = (byte*)bgrData.ToPointer();
            int y_base = width * height;
            int u1 = 0;
            int v1 = 0;

            for (int y3 = height - 1; y3 >= 0; --y3)
            {
                int x5 = y3 * width;
                int x2 = y_base + y3 * (width >> 1);
                int x4 = y_base + (y_base >> 1) + y3 * (width >> 1);
                int x3 = y3 * stride;
                for (int col = 0; col < width; ++col, ++x5)
                {
                    int yy = src[x5];
                    if ((col & 1) == 0)
                    {
                        u1 = src[x2++] - 128;
                        v1 = src[x4++] - 128;
                    }

                    // The stored luma yy is read but not added here, so every pixel's sums start
                    // from mid-grey.
                    int y = NeutralLuma;

                    int r = y + 1470104 * v1;
                    int g = y - 748830 * v1 - 360857 * u1;
                    // For byte inputs the sums stay well inside int; the largest is about
                    // 134217728 + 1858077 * 127 ≈ 3.7e8.
                    int b = y + 1858077 * u1;

                    r += Rounding;
                    g += Rounding;
                    b += Rounding;

                    if (r < 0) r = 0;
                    if (r > MaxFixed) r = MaxFixed;

                    if (g < 0) g = 0;
                    if (g > MaxFixed) g = MaxFixed;

                    if (b < 0) b = 0;
                    if (b > MaxFixed) b = MaxFixed;

                    dst[x3++] = (byte)(b >> ExtraBitsCount);
                    dst[x3++] = (byte)(g >> ExtraBitsCount);
                    dst[x3++] = (byte)(r >> ExtraBitsCount);
                }
            }
        }

        /// <summary>
        /// Packed 4:2:2 source (Cr at offset 1, Cb at offset 3): full colour.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbInterleaved(
            IntPtr yuv, int width, int height, int stride, ref IntPtr bgrData)
        {
            bgrData = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)yuv.ToPointer();
            byte* dst = (byte*)bgrData.ToPointer();
            int vv = 0;
            int v1 = 0;

            for (int y3 = height - 1; y3 >= 0; --y3)
            {
                // Packed rows are width * 2 bytes with no padding; for width 4, row 1 starts at
                // byte 8, and x2 steps two bytes per pixel so it always lands on a luma byte.
                int x2 = y3 * width * 2;
                int x3 = y3 * stride;
                for (int col = 0; col < width; ++col, x2 += 2)
                {
                    int yy = src[x2];
                    if ((col & 1) == 0)
                    {
                        // On an even column, offset 3 holds the component used for blue and offset
                        // 1 the one used for red; both are recentred around zero by subtracting
                        // 128.
                        vv = src[x2 + 3] - 128;
                        v1 = src[x2 + 1] - 128;
                    }

                    // Using the real luma here, unlike the neutral-luma methods, means brightness
                    // follows the source.
                    int y = yy << ExtraBitsCount;

                    int r = y + 1470104 * v1;
                    int g = y - 748830 * v1 - 360857 * vv;
                    int b = y + 1858077 * vv;

                    r += Rounding;
                    g += Rounding;
                    b += Rounding;

                    if (r < 0) r = 0;
                    if (r > MaxFixed) r = MaxFixed;

                    if (g < 0) g = 0;
                    if (g > MaxFixed) g = MaxFixed;

                    if (b < 0) b = 0;
                    if (b > MaxFixed) b = MaxFixed;

                    dst[x3++] = (byte)(b >> ExtraBitsCount);
                    dst[x3++] = (byte)(g >> ExtraBitsCount);
                    dst[x3++] = (byte)(r >> ExtraBitsCount);
                }
            }
        }

        /// <summary>
        /// Packed 4:2:2 source: luma only, written as grey.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbPlanar(
            IntPtr yuv, int width, int height, int stride, ref IntPtr bgrData)
        {
            bgrData = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)yuv.ToPointer();
            byte* dst = (byte*)bgrData.ToPointer();
            int vv = 0;
            int v1 = 0;

            for (int y3 = height - 1; y3 >= 0; --y3)
            {
                int x2 = y3 * width * 2;
                int x3 = y3 * stride;
                for (int col = 0; col < width; ++col, x2 += 2)
                {
                    int yy = src[x2];
                    if ((col & 1) == 0)
                    {
                        vv = src[x2 + 3] - 128;
                        v1 = src[x2 + 1] - 128;
                    }

                    int y = yy << ExtraBitsCount;

                    // All three channels take the same luma value, so each pixel comes out as a
                    // grey level equal to yy after rounding.
                    int r = y;
                    int g = y;
                    int b = y;

                    r += Rounding;
                    g += Rounding;
                    b += Rounding;

                    if (r < 0) r = 0;
                    if (r > MaxFixed) r = MaxFixed;

                    if (g < 0) g = 0;
                    if (g > MaxFixed) g = MaxFixed;

                    if (b < 0) b = 0;
                    if (b > MaxFixed) b = MaxFixed;

                    dst[x3++] = (byte)(b >> ExtraBitsCount);
                    dst[x3++] = (byte)(g >> ExtraBitsCount);
                    dst[x3++] = (byte)(r >> ExtraBitsCount);
                }
            }
        }

        /// <summary>
        /// Packed 4:2:2 source: the Cb component only over a neutral luma.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToArgb(
            IntPtr yuv, int width, int height, int stride, ref IntPtr bgrData)
        {
            bgrData = AllocateBuffer(Math.Max(stride, width * 3) * height);
            byte* src = (byte*)yuv.ToPointer();
            byte* dst = (byte*)bgrData.ToPointer();
            int vv = 0;
            int v1 = 0;

            for (int y3 = height - 1; y3 >= 0; --y3)
            {
                int x2 = y3 * width * 2;
                int x3 = y3 * stride;
                for (int col = 0; col < width; ++col, x2 += 2)
                {
                    int yy = src[x2];
                    if ((col & 1) == 0)
                    {
                        vv = src[x2 + 3] - 128;
                        v1 = src[x2 + 1] - 128;
                    }

                    int y = NeutralLuma;

                    // Red stays at the neutral level, so only green and blue vary with the single
                    // chroma component; for example, vv = 50 raises blue to about 128 + 88.6 ≈ 217
                    // and lowers green to about 111.
                    int r = y;
                    int g = y - 360857 * vv;
                    int b = y + 1858077 * vv;

                    r += Rounding;
                    g += Rounding;
                    b += Rounding;

                    if (r < 0) r = 0;
                    if (r > MaxFixed) r = MaxFixed;

                    if (g < 0) g = 0;
                    if (g > MaxFixed) g = MaxFixed;

                    if (b < 0) b = 0;
                    if (b > MaxFixed) b = MaxFixed;

                    // Output follows the same blue, green, red byte order and stride-based row
                    // placement as the other methods, so callers can read every result buffer the
                    // same way.
                    dst[x3++] = (byte)(b >> ExtraBitsCount);
                    dst[x3++] = (byte)(g >> ExtraBitsCount);
                    dst[x3++] = (byte)(r >> ExtraBitsCount);
                }
            }
        }
    }
}
