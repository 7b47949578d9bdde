/*
 * Converts YUV frames in several layouts into rows of 24 bpp BGR in a destination buffer: planar
 * 4:2:2, two packed 4:2:2 byte orders, and luma only. Each entry point first allocates the
 * destination through AllocateBuffer when the ref pointer is zero. It then walks source rows from
 * last to first and writes row r at offset r times the destination stride o. The first two methods
 * read nine fixed-point coefficients from h through GetCoefficient and do the rounding, clamping
 * and 10 bit shift inline. The others load the matrix once with ReadMatrix and pass each pixel to
 * WritePixel, and the two packed byte orders share DecodePackedPairs, differing only in the byte
 * offsets they pass.
 */
namespace App.Imaging4
{
    using System;
    using System.Runtime.CompilerServices;

    internal partial class YuvConverter
    {
        /// <summary>
        /// Converts planar YUV 4:2:2 data (Y plane followed by two half-width chroma planes)
        /// to 24 bpp BGR using the fixed-point (10 bit) conversion matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void DecodeBlockPrimary(IntPtr e, object h, int i, int j, int o, ref nint x)
        {
            // largest channel value before the 10 bit shift
            const int maxValue = 262143;

            // A buffer of j rows of o bytes is allocated only when the caller passes zero, and the
            // new pointer goes back through the ref. A non-zero x is written into as it is, so it
            // must already hold j * o bytes.
            if (x == IntPtr.Zero)
                x = AllocateBuffer(j * o);

            byte* src = (byte*)e.ToPointer();
            byte* dst = (byte*)x;

            // The first chroma plane starts right after the i * j luma bytes, and each chroma row
            // is i >> 1 bytes. For example, with i = 640 and j = 480 it starts at 307200, and the
            // second plane starts half a luma plane later, at 460800.
            int lumaSize = i * j;
            int chroma1 = 0;
            int chroma2 = 0;

            // Matrix rows 0, 1 and 2 give red, green and blue, and columns 0, 1 and 2 weight luma,
            // the first chroma and the second chroma. They are read once per call rather than once
            // per pixel.
            int m00 = GetCoefficient(h, 0, 0);
            int m01 = GetCoefficient(h, 0, 1);
            int m02 = GetCoefficient(h, 0, 2);
            int m10 = GetCoefficient(h, 1, 0);
            int m11 = GetCoefficient(h, 1, 1);
            int m12 = GetCoefficient(h, 1, 2);
            int m20 = GetCoefficient(h, 2, 0);
            int m21 = GetCoefficient(h, 2, 1);
            int m22 = GetCoefficient(h, 2, 2);

            // Rows run from last to first, but source and destination offsets use the same row, so
            // the image keeps its orientation. Bytes past 3 * i in each destination row are not
            // written.
            for (int row = j - 1; row >= 0; row--)
            {
                int lumaIndex = row * i;
                int chroma1Index = lumaSize + row * (i >> 1);
                int chroma2Index = lumaSize + (lumaSize >> 1) + row * (i >> 1);
                int dstIndex = row * o;
                int col = 0;

                // Each step covers two pixels that share one byte from each chroma plane, so the
                // chroma indices move by one while the luma index moves by two.
                for (; col + 1 < i; col += 2, lumaIndex += 2)
                {
                    int y0 = src[lumaIndex];
                    int y1 = src[lumaIndex + 1];
                    // Subtracting 128 centres chroma on zero, so a byte of 128 adds nothing, and
                    // bytes of 0 and 255 give -128 and 127.
                    chroma1 = src[chroma1Index++] - 128;
                    chroma2 = src[chroma2Index++] - 128;

                    // first pixel
                    int red = m00 * y0 + m01 * chroma1 + m02 * chroma2;
                    int green = m10 * y0 + m11 * chroma1 + m12 * chroma2;
                    int blue = m20 * y0 + m21 * chroma1 + m22 * chroma2;
                    // Adding 512, half of 1024, rounds to nearest when the 10 bit shift drops the
                    // fraction. With m00 = 1024 and zero chroma, luma 100 gives 102400 + 512 =
                    // 102912, which shifts back to 100.
                    red += 512;
                    green += 512;
                    blue += 512;
                    // Clamping to 0..262143 before the shift keeps each channel in 0..255, since
                    // 262143 >> 10 is 255. Without it, a negative or oversized sum would wrap when
                    // cast to byte.
                    if (red < 0) red = 0; else if (red > maxValue) red = maxValue;
                    if (green < 0) green = 0; else if (green > maxValue) green = maxValue;
                    if (blue < 0) blue = 0; else if (blue > maxValue) blue = maxValue;
                    // Each pixel goes out as three bytes in blue, green, red order.
                    dst[dstIndex++] = (byte)(blue >> 10);
                    dst[dstIndex++] = (byte)(green >> 10);
                    dst[dstIndex++] = (byte)(red >> 10);

                    // second pixel
                    red = m00 * y1 + m01 * chroma1 + m02 * chroma2;
                    green = m10 * y1 + m11 * chroma1 + m12 * chroma2;
                    blue = m20 * y1 + m21 * chroma1 + m22 * chroma2;
                    red += 512;
                    green += 512;
                    blue += 512;
                    if (red < 0) red = 0; else if (red > maxValue) red = maxValue;
                    if (green < 0) green = 0; else if (green > maxValue) green = maxValue;
                    if (blue < 0) blue = 0; else if (blue > maxValue) blue = maxValue;
                    dst[dstIndex++] = (byte)(blue >> 10);
                    dst[dstIndex++] = (byte)(green >> 10);
                    dst[dstIndex++] = (byte)(red >> 10);
                }

                // last pixel of a row with odd width
                if (col < i)
                {
                    int y0 = src[lumaIndex];
                    if ((col & 1) == 0)
                    {
                        chroma1 = src[chroma1Index++] - 128;
                        chroma2 = src[chroma2Index++] - 128;
                    }

                    int red = m00 * y0 + m01 * chroma1 + m02 * chroma2;
                    int green = m10 * y0 + m11 * chroma1 + m12 * chroma2;
                    int blue = m20 * y0 + m21 * chroma1 + m22 * chroma2;
                    red += 512;
                    green += 512;
                    blue += 512;
                    if (red < 0) red = 0; else if (red > maxValue) red = maxValue;
                    if (green < 0) green = 0; else if (green > maxValue) green = maxValue;
                    if (blue < 0) blue = 0; else if (blue > maxValue) blue = maxValue;
                    dst[dstIndex++] = (byte)(blue >> 10);
                    dst[dstIndex++] = (byte)(green >> 10);
                    dst[dstIndex++] = (byte)(red >> 10);
                }
            }
        }

        /// <summary>
        /// Converts packed YUV 4:2:2 data (two pixels in four bytes) to 24 bpp BGR
        /// using the fixed-point (10 bit) conversion matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void DecodeBlockSecondary(IntPtr e, object h, int i, int j, int o, ref nint x)
        {
            // largest channel value before the 10 bit shift
            const int maxValue = 262143;

            // Same allocation rule as the planar method: a zero pointer gets a new buffer of j * o
            // bytes, otherwise the given buffer is filled.
            if (x == IntPtr.Zero)
                x = AllocateBuffer(j * o);

            byte* src = (byte*)e.ToPointer();
            byte* dst = (byte*)x;

            int chroma1 = 0;
            int chroma2 = 0;

            int m00 = GetCoefficient(h, 0, 0);
            int m01 = GetCoefficient(h, 0, 1);
            int m02 = GetCoefficient(h, 0, 2);
            int m10 = GetCoefficient(h, 1, 0);
            int m11 = GetCoefficient(h, 1, 1);
            int m12 = GetCoefficient(h, 1, 2);
            int m20 = GetCoefficient(h, 2, 0);
            int m21 = GetCoefficient(h, 2, 1);
            int m22 = GetCoefficient(h, 2, 2);

            for (int row = j - 1; row >= 0; row--)
            {
                // Packed rows hold two bytes per pixel, so row r starts at r * i * 2, and each
                // four-byte group carries one pixel pair.
                int srcIndex = row * i * 2;
                int dstIndex = row * o;
                int col = 0;

                for (; col + 1 < i; col += 2, srcIndex += 4)
                {
                    // In each group bytes 0 and 2 are the two lumas. Byte 1 is weighted by the
                    // third matrix column and byte 3 by the second.
                    int y0 = src[srcIndex];
                    chroma2 = src[srcIndex + 1] - 128;
                    int y1 = src[srcIndex + 2];
                    chroma1 = src[srcIndex + 3] - 128;

                    // first pixel
                    int red = m00 * y0 + m01 * chroma1 + m02 * chroma2;
                    int green = m10 * y0 + m11 * chroma1 + m12 * chroma2;
                    int blue = m20 * y0 + m21 * chroma1 + m22 * chroma2;
                    // Rounding, clamping and shifting follow the planar method, giving 0..255 per
                    // channel.
                    red += 512;
                    green += 512;
                    blue += 512;
                    if (red < 0) red = 0; else if (red > maxValue) red = maxValue;
                    if (green < 0) green = 0; else if (green > maxValue) green = maxValue;
                    if (blue < 0) blue = 0; else if (blue > maxValue) blue = maxValue;
                    dst[dstIndex++] = (byte)(blue >> 10);
                    dst[dstIndex++] = (byte)(green >> 10);
                    dst[dstIndex++] = (byte)(red >> 10);

                    // second pixel
                    red = m00 * y1 + m01 * chroma1 + m02 * chroma2;
                    green = m10 * y1 + m11 * chroma1 + m12 * chroma2;
                    blue = m20 * y1 + m21 * chroma1 + m22 * chroma2;
                    red += 512;
                    green += 512;
                    blue += 512;
                    if (red < 0) red = 0; else if (red > maxValue) red = maxValue;
                    if (green < 0) green = 0; else if (green > maxValue) green = maxValue;
                    if (blue < 0) blue = 0; else if (blue > maxValue) blue = maxValue;
                    dst[dstIndex++] = (byte)(blue >> 10);
                    dst[dstIndex++] = (byte)(green >> 10);
                    dst[dstIndex++] = (byte)(red >> 10);
                }

                // last pixel of a row with odd width
                if (col < i)
                {
                    // As in the planar method, col is even here, so the last pixel takes the
                    // chroma bytes of its own four-byte group.
                    int y0 = src[srcIndex];
                    if ((col & 1) == 0)
                    {
                        chroma1 = src[srcIndex + 3] - 128;
                        chroma2 = src[srcIndex + 1] - 128;
                    }

                    int red = m00 * y0 + m01 * chroma1 + m02 * chroma2;
                    int green = m10 * y0 + m11 * chroma1 + m12 * chroma2;
                    int blue = m20 * y0 + m21 * chroma1 + m22 * chroma2;
                    red += 512;
                    green += 512;
                    blue += 512;
                    if (red < 0) red = 0; else if (red > maxValue) red = maxValue;
                    if (green < 0) green = 0; else if (green > maxValue) green = maxValue;
                    if (blue < 0) blue = 0; else if (blue > maxValue) blue = maxValue;
                    dst[dstIndex++] = (byte)(blue >> 10);
                    dst[dstIndex++] = (byte)(green >> 10);
                    dst[dstIndex++] = (byte)(red >> 10);
                }
            }
        }
    

        /// <summary>
        /// Converts a luma-only frame (one byte a pixel) to 24 bpp BGR: every pixel takes neutral
        /// chroma, so the matrix's luma column alone sets the colour.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertMixedBufferToBgr(IntPtr e, object h, int i, int j, int o, ref nint x)
        {
            if (x == IntPtr.Zero)
                x = AllocateBuffer(j * o);

            byte* src = (byte*)e.ToPointer();
            byte* dst = (byte*)x;
            // ReadMatrix loads the coefficients once per call, and WritePixel applies them to each
            // pixel.
            int[] matrix = ReadMatrix(h);
            for (int row = j - 1; row >= 0; row--)
            {
                // Source rows are i bytes, one luma byte per pixel.
                int srcIndex = row * i;
                int dstIndex = row * o;
                for (int col = 0; col < i; col++)
                    WritePixel(dst, ref dstIndex, matrix, src[srcIndex + col], 0, 0);
            }
        }

        /// <summary>
        /// Converts packed YUYV 4:2:2 data (Y0, U, Y1, V) to 24 bpp BGR.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void DecodeYuvBlock(IntPtr e, object h, int i, int j, int o, ref nint x)
        {
            // Lumas sit at bytes 0 and 2 of each group, U at byte 1 and V at byte 3.
            DecodePackedPairs(e, h, i, j, o, ref x, 0, 2, 1, 3);
        }

        /// <summary>
        /// Converts packed UYVY 4:2:2 data (U, Y0, V, Y1), the byte-swapped YUYV, to 24 bpp BGR.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void DecodeYuvBlockReversed(IntPtr e, object h, int i, int j, int o, ref nint x)
        {
            // Lumas sit at bytes 1 and 3 of each group, U at byte 0 and V at byte 2.
            DecodePackedPairs(e, h, i, j, o, ref x, 1, 3, 0, 2);
        }

        /// <summary>
        /// Packed rows are i * 2 bytes, each pair of pixels in four bytes at the given positions of
        /// the two lumas and the two chromas; both pixels of a pair share the chroma.
        /// </summary>
        private static unsafe void DecodePackedPairs(IntPtr e, object h, int i, int j, int o, ref nint x, int luma0, int luma1, int chromaU, int chromaV)
        {
            // A zero pointer gets a new buffer of j * o bytes, handed back through the ref;
            // otherwise the given buffer is filled.
            if (x == IntPtr.Zero)
                x = AllocateBuffer(j * o);

            byte* src = (byte*)e.ToPointer();
            byte* dst = (byte*)x;
            int[] matrix = ReadMatrix(h);
            for (int row = j - 1; row >= 0; row--)
            {
                int srcIndex = row * i * 2;
                int dstIndex = row * o;
                // Each step consumes one four-byte group and produces up to two pixels. For odd i,
                // the final step still reads a whole group but writes only one pixel.
                for (int col = 0; col < i; col += 2, srcIndex += 4)
                {
                    // Chroma is read once per group and passed to both pixels of the pair.
                    int u = src[srcIndex + chromaU] - 128;
                    int v = src[srcIndex + chromaV] - 128;
                    WritePixel(dst, ref dstIndex, matrix, src[srcIndex + luma0], u, v);
                    // The last pixel of a row with odd width has no partner.
                    if (col + 1 < i)
                        WritePixel(dst, ref dstIndex, matrix, src[srcIndex + luma1], u, v);
                }
            }
        }
    }
}
