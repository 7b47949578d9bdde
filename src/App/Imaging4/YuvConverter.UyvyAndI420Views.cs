/*
 * Turns a frame of 8-bit YUV samples, either packed UYVY or planar I420, into a newly allocated
 * buffer of 24-bit BGR pixels. Each method produces either a full colour image or a view of part
 * of the signal. Methods that use chroma read it on even columns and reuse it for the odd column
 * after. Each channel is computed in fixed point scaled by 2^20, then clamped and shifted down to
 * a byte. The caller gets the new buffer through the ref argument, the input is only read, and the
 * methods keep no state of their own.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
    internal partial class YuvConverter
    {
        /// <summary>
        /// Converts packed UYVY to BGR using luma and the U channel only
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbA(IntPtr pYUV, int width, int height, int linesize, ref IntPtr oRGB)
        {
            // The output holds height rows of linesize bytes, three bytes per pixel in blue,
            // green, red order, and is handed back through oRGB.
            IntPtr val = AllocateBuffer(Math.Max(linesize, width * 3) * height);
            byte* ptr = (byte*)(void*)pYUV;
            byte* ptr2 = (byte*)(void*)val;
            // Each UYVY pair of pixels shares one U sample, so u is kept across loop passes and
            // carried from the even column to the odd one after it.
            int u = 0;
            // Row order does not change the result: source row r is written to output row r, so
            // the image is not flipped.
            for (int row = height - 1; row >= 0; row--)
            {
                // UYVY packs two pixels into four bytes (U Y0 V Y1), so a source row is width*2
                // bytes and the +1 lands on the first Y. For width 4 and row 2 this gives 2*4*2+1
                // = 17.
                int srcIndex = row * width * 2 + 1;
                // Output rows start at row*linesize, and any bytes between width*3 and linesize
                // are not written here.
                int dstIndex = row * linesize;
                for (int col = 0; col < width; col++)
                {
                    int luma = ptr[srcIndex];
                    if ((col & 1) == 0)
                    {
                        // On even columns srcIndex points at Y0, so the U byte sits just before
                        // it. Subtracting 128 centres the chroma on zero.
                        u = ptr[srcIndex - 1] - 128;
                    }
                    // Luma is scaled by 2^20 = 1048576 to match coefficients that carry the same
                    // scale. Here 360857 and 1858077 correspond to about 0.344 and 1.772.
                    int scaled = luma << 20;
                    // Adding 524288, half of 2^20, rounds at the final shift. With luma 200 and u
                    // 0 this gives 209715200+524288 = 210239488, and 210239488>>20 = 200.
                    int red = scaled + 524288;
                    int green = scaled - 360857 * u + 524288;
                    int blue = scaled + 1858077 * u + 524288;
                    // Clamping to 0..268435455 (2^28-1) keeps the later >>20 within 0..255 before
                    // the byte cast. The largest sum, 255<<20 plus 1858077*127 plus 524288, is
                    // about 504 million, well inside int range.
                    if (red < 0)
                    {
                        red = 0;
                    }
                    else if (red > 268435455)
                    {
                        red = 268435455;
                    }
                    if (green < 0)
                    {
                        green = 0;
                    }
                    else if (green > 268435455)
                    {
                        green = 268435455;
                    }
                    if (blue < 0)
                    {
                        blue = 0;
                    }
                    else if (blue > 268435455)
                    {
                        blue = 268435455;
                    }
                    // Bytes go out as blue, green, red, three per pixel.
                    ptr2[dstIndex++] = (byte)(blue >> 20);
                    ptr2[dstIndex++] = (byte)(green >> 20);
                    ptr2[dstIndex++] = (byte)(red >> 20);
                    // Advancing by two moves from Y0 to Y1 within a pair, then on to the next
                    // pair's Y0.
                    srcIndex += 2;
                }
            }
            // The buffer is handed back only after the whole frame is filled.
            oRGB = val;
        }

        /// <summary>
        /// Converts packed UYVY to BGR using luma and the V channel only
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbB(IntPtr pYUV, int width, int height, int linesize, ref IntPtr oRGB)
        {
            IntPtr val = AllocateBuffer(Math.Max(linesize, width * 3) * height);
            byte* ptr = (byte*)(void*)pYUV;
            byte* ptr2 = (byte*)(void*)val;
            int v = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                int srcIndex = row * width * 2 + 1;
                int dstIndex = row * linesize;
                for (int col = 0; col < width; col++)
                {
                    int luma = ptr[srcIndex];
                    if ((col & 1) == 0)
                    {
                        // V follows Y0 in the UYVY quad, so on even columns it is read one byte
                        // after srcIndex and then reused on the odd column.
                        v = ptr[srcIndex + 1] - 128;
                    }
                    int scaled = luma << 20;
                    // 1470104 and 748830 correspond to about 1.402 and 0.714 at the 2^20 scale.
                    // With luma 255 and v 127, red reaches 454614376, which the clamp below cuts
                    // to 268435455, giving 255.
                    int red = scaled + 1470104 * v + 524288;
                    int green = scaled - 748830 * v + 524288;
                    // Blue gets no chroma term here, so it carries luma alone.
                    int blue = scaled + 524288;
                    if (red < 0)
                    {
                        red = 0;
                    }
                    else if (red > 268435455)
                    {
                        red = 268435455;
                    }
                    if (green < 0)
                    {
                        green = 0;
                    }
                    else if (green > 268435455)
                    {
                        green = 268435455;
                    }
                    if (blue < 0)
                    {
                        blue = 0;
                    }
                    else if (blue > 268435455)
                    {
                        blue = 268435455;
                    }
                    ptr2[dstIndex++] = (byte)(blue >> 20);
                    ptr2[dstIndex++] = (byte)(green >> 20);
                    ptr2[dstIndex++] = (byte)(red >> 20);
                    srcIndex += 2;
                }
            }
            oRGB = val;
        }

        /// <summary>
        /// Converts packed UYVY to BGR showing chroma only on a mid-grey luma
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbC(IntPtr pYUV, int width, int height, int linesize, ref IntPtr oRGB)
        {
            IntPtr val = AllocateBuffer(Math.Max(linesize, width * 3) * height);
            byte* ptr = (byte*)(void*)pYUV;
            byte* ptr2 = (byte*)(void*)val;
            int u = 0;
            int v = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                int srcIndex = row * width * 2 + 1;
                int dstIndex = row * linesize;
                for (int col = 0; col < width; col++)
                {
                    if ((col & 1) == 0)
                    {
                        u = ptr[srcIndex - 1] - 128;
                        v = ptr[srcIndex + 1] - 128;
                    }
                    // 134217728 is 128<<20, a fixed mid-grey luma, so the output varies only with
                    // U and V. With u and v both 0, every channel becomes (134217728+524288)>>20 =
                    // 128.
                    int scaled = 134217728;
                    int red = scaled + 1470104 * v + 524288;
                    // Green combines both chroma terms, using the u and v read on the most recent
                    // even column.
                    int green = scaled - 748830 * v - 360857 * u + 524288;
                    int blue = scaled + 1858077 * u + 524288;
                    if (red < 0)
                    {
                        red = 0;
                    }
                    else if (red > 268435455)
                    {
                        red = 268435455;
                    }
                    if (green < 0)
                    {
                        green = 0;
                    }
                    else if (green > 268435455)
                    {
                        green = 268435455;
                    }
                    if (blue < 0)
                    {
                        blue = 0;
                    }
                    else if (blue > 268435455)
                    {
                        blue = 268435455;
                    }
                    ptr2[dstIndex++] = (byte)(blue >> 20);
                    ptr2[dstIndex++] = (byte)(green >> 20);
                    ptr2[dstIndex++] = (byte)(red >> 20);
                    srcIndex += 2;
                }
            }
            oRGB = val;
        }

        /// <summary>
        /// Converts planar I420 to BGR
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbD(IntPtr pYUV, int width, int height, int linesize, ref IntPtr oRGB)
        {
            IntPtr val = AllocateBuffer(Math.Max(linesize, width * 3) * height);
            byte* ptr = (byte*)(void*)pYUV;
            byte* ptr2 = (byte*)(void*)val;
            // I420 stores a full width*height Y plane, then a U plane and then a V plane, each a
            // quarter of that size.
            int planeSize = width * height;
            int u = 0;
            int v = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                // The Y plane is read with no row padding, so a row is width bytes.
                int srcIndex = row * width;
                // Each chroma row serves two luma rows and holds width/2 samples. For width 4,
                // height 4 and row 3, uIndex is 16+1*2 = 18 and vIndex is 16+4+2 = 22.
                int uIndex = planeSize + (row >> 1) * (width >> 1);
                int vIndex = planeSize + (planeSize >> 2) + (row >> 1) * (width >> 1);
                int dstIndex = row * linesize;
                for (int col = 0; col < width; col++)
                {
                    int luma = ptr[srcIndex];
                    if ((col & 1) == 0)
                    {
                        // The chroma indices advance only on even columns, so one U and V pair
                        // covers two adjacent pixels.
                        u = ptr[uIndex++] - 128;
                        v = ptr[vIndex++] - 128;
                    }
                    int scaled = luma << 20;
                    // Uses the same fixed-point scheme as the packed converters, with all chroma
                    // terms active.
                    int red = scaled + 1470104 * v + 524288;
                    int green = scaled - 748830 * v - 360857 * u + 524288;
                    int blue = scaled + 1858077 * u + 524288;
                    if (red < 0)
                    {
                        red = 0;
                    }
                    else if (red > 268435455)
                    {
                        red = 268435455;
                    }
                    if (green < 0)
                    {
                        green = 0;
                    }
                    else if (green > 268435455)
                    {
                        green = 268435455;
                    }
                    if (blue < 0)
                    {
                        blue = 0;
                    }
                    else if (blue > 268435455)
                    {
                        blue = 268435455;
                    }
                    ptr2[dstIndex++] = (byte)(blue >> 20);
                    ptr2[dstIndex++] = (byte)(green >> 20);
                    ptr2[dstIndex++] = (byte)(red >> 20);
                    // In the planar layout luma advances one byte per pixel.
                    srcIndex++;
                }
            }
            oRGB = val;
        }

        /// <summary>
        /// Converts the luma plane of planar I420 to grey BGR
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToRgbE(IntPtr pYUV, int width, int height, int linesize, ref IntPtr oRGB)
        {
            IntPtr val = AllocateBuffer(Math.Max(linesize, width * 3) * height);
            byte* ptr = (byte*)(void*)pYUV;
            byte* ptr2 = (byte*)(void*)val;
            // Only the Y plane is read, and any chroma planes after it are ignored.
            for (int row = height - 1; row >= 0; row--)
            {
                int srcIndex = row * width;
                int dstIndex = row * linesize;
                for (int col = 0; col < width; col++)
                {
                    int luma = ptr[srcIndex];
                    int scaled = luma << 20;
                    // All three channels get the same value, so each pixel is grey at the luma
                    // level. For example, luma 90 writes 90, 90, 90.
                    int red = scaled + 524288;
                    int green = scaled + 524288;
                    int blue = scaled + 524288;
                    if (red < 0)
                    {
                        red = 0;
                    }
                    else if (red > 268435455)
                    {
                        red = 268435455;
                    }
                    if (green < 0)
                    {
                        green = 0;
                    }
                    else if (green > 268435455)
                    {
                        green = 268435455;
                    }
                    if (blue < 0)
                    {
                        blue = 0;
                    }
                    else if (blue > 268435455)
                    {
                        blue = 268435455;
                    }
                    ptr2[dstIndex++] = (byte)(blue >> 20);
                    ptr2[dstIndex++] = (byte)(green >> 20);
                    ptr2[dstIndex++] = (byte)(red >> 20);
                    srcIndex++;
                }
            }
            oRGB = val;
        }
    }
}
