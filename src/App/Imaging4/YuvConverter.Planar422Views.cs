/*
 * Converts a planar YUV image whose chroma is halved horizontally into a 24-bit BGR buffer, which
 * each method allocates and returns through rgb. The assumed layout is a width*height Y plane,
 * then a U plane and a V plane of (width>>1)*height bytes each, with one U/V pair shared by two
 * neighbouring pixels. All five methods use the same 20-bit fixed-point arithmetic, rounding and
 * clamping, and differ only in which terms feed the channels. Variant1 uses Y, U and V; Variant2
 * uses only Y; Variant3 uses only U at a fixed luma of 128; Variant4 uses only V at that luma;
 * Variant5 uses Y and U. No state is kept between calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;

namespace App.Imaging4 {
    internal partial class YuvConverter {

        /// <summary>
        /// Fills rgb with a newly allocated height*stride buffer of bottom-up BGR rows; Y is the
        /// full plane, U and V planes follow it, each (width/2)*height bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        unsafe static public void ConvertYuvToRgbVariant1(IntPtr yuv_buffer, int width, int height, int stride, ref IntPtr rgb) {
            rgb = AllocateBuffer(Math.Max(stride, width * 3) * height);

            byte* yuv = (byte*)yuv_buffer.ToPointer();
            byte* rgbOut = (byte*)rgb.ToPointer();

            // The U plane starts at sizeOfY and the V plane at sizeOfY + (sizeOfY >> 1), which
            // equals sizeOfY + (width>>1)*height only for an even width; for 640x480 that is
            // 307200 and 460800.
            int sizeOfY = height * width;
            // u and v start at zero only to satisfy definite assignment; i == 0 is even, so each
            // row loads a real chroma pair before it is used.
            int u = 0, v = 0, y;
            int r, g, b;
            int valEachPixel;

            // Rows run from last to first, but input row j is written to output row j, so the
            // order does not change the output.
            for (int j = height - 1; j >= 0; j--) {
                int nR = j * width;
                // For width 640 and row 2, U is read from 307200 + 2*320 = 307840; each row
                // advances width>>1 chroma bytes.
                int positionOfU = sizeOfY + j * (width >> 1);
                int positionOfV = sizeOfY + (sizeOfY >> 1) + j * (width >> 1);
                // The output offset uses stride, not width*3, so stride must be at least width*3;
                // the buffer holds height rows of stride bytes.
                int numberOfPixel = j * stride;

                for (int i = 0; i < width; i++) {
                    y = yuv[nR];

                    // Even pixels fetch a new U/V pair and odd pixels reuse it, so an even width
                    // consumes exactly width>>1 samples per row; subtracting 128 centres each
                    // sample on -128..127.
                    if ((i & 1) == 0) {
                        u = yuv[positionOfU++] - 128;
                        v = yuv[positionOfV++] - 128;
                    }

                    // Luma is scaled by 2^20, and the coefficients carry the same scale (1470104 /
                    // 1048576 ≈ 1.402); the largest sum, 267386880 + 1858077*127 ≈ 503 million,
                    // stays inside int.
                    valEachPixel = y << 20;
                    r = valEachPixel + 1470104 * v;
                    g = valEachPixel - 748830 * v - 360857 * u;
                    b = valEachPixel + 1858077 * u;

                    // 524288 is half of 2^20, so the later right shift by 20 rounds to nearest
                    // instead of truncating.
                    r += 524288;
                    g += 524288;
                    b += 524288;

                    // 268435455 is 2^28 - 1, which shifts down to 255, and negatives become 0, so
                    // the byte cast never wraps; y=255 with v byte 255 gives r = 454614376,
                    // clamped to 255.
                    if (r > 268435455)
                        r = 268435455;
                    else if (r < 0)
                        r = 0;

                    if (g > 268435455)
                        g = 268435455;
                    else if (g < 0)
                        g = 0;

                    if (b > 268435455)
                        b = 268435455;
                    else if (b < 0)
                        b = 0;

                    // Each pixel takes three bytes in B, G, R order, so row j fills j*stride up to
                    // j*stride + width*3.
                    rgbOut[numberOfPixel++] = (byte)(b >> 20);
                    rgbOut[numberOfPixel++] = (byte)(g >> 20);
                    rgbOut[numberOfPixel++] = (byte)(r >> 20);

                    // Luma advances every pixel, while the chroma positions advance only on even
                    // pixels.
                    nR++;
                }
            }
            return;
        }

        /// <summary>
        /// Same walk as Variant1, but every channel equals the luma value, giving a grey image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        unsafe static public void ConvertYuvToRgbVariant2(IntPtr yuv_buffer, int width, int height, int stride, ref IntPtr rgb) {
            rgb = AllocateBuffer(Math.Max(stride, width * 3) * height);

            byte* yuv = (byte*)yuv_buffer.ToPointer();
            byte* rgbOut = (byte*)rgb.ToPointer();

            int sizeOfY = height * width;
            int u = 0, v = 0, y;
            int r, g, b;
            int valEachPixel;

            for (int j = height - 1; j >= 0; j--) {
                int nR = j * width;
                int positionOfU = sizeOfY + j * (width >> 1);
                int positionOfV = sizeOfY + (sizeOfY >> 1) + j * (width >> 1);
                int numberOfPixel = j * stride;

                for (int i = 0; i < width; i++) {
                    y = yuv[nR];

                    if ((i & 1) == 0) {
                        u = yuv[positionOfU++] - 128;
                        v = yuv[positionOfV++] - 128;
                    }

                    // Only luma enters the result: y=200 gives 200<<20 + 524288, which shifts back
                    // to 200 in B, G and R alike.
                    valEachPixel = y << 20;
                    r = valEachPixel;
                    g = valEachPixel;
                    b = valEachPixel;

                    r += 524288;
                    g += 524288;
                    b += 524288;

                    if (r > 268435455)
                        r = 268435455;
                    else if (r < 0)
                        r = 0;

                    if (g > 268435455)
                        g = 268435455;
                    else if (g < 0)
                        g = 0;

                    if (b > 268435455)
                        b = 268435455;
                    else if (b < 0)
                        b = 0;

                    rgbOut[numberOfPixel++] = (byte)(b >> 20);
                    rgbOut[numberOfPixel++] = (byte)(g >> 20);
                    rgbOut[numberOfPixel++] = (byte)(r >> 20);

                    nR++;
                }
            }
            return;
        }

        /// <summary>
        /// Same walk, but the Y plane is never read: luma is held at 128 and only U changes the
        /// colour.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        unsafe static public void ConvertYuvToRgbVariant3(IntPtr yuv_buffer, int width, int height, int stride, ref IntPtr rgb) {
            rgb = AllocateBuffer(Math.Max(stride, width * 3) * height);

            byte* yuv = (byte*)yuv_buffer.ToPointer();
            byte* rgbOut = (byte*)rgb.ToPointer();

            int sizeOfY = height * width;
            int u = 0, v = 0;
            int r, g, b;
            int valEachPixel;

            for (int j = height - 1; j >= 0; j--) {
                int positionOfU = sizeOfY + j * (width >> 1);
                int positionOfV = sizeOfY + (sizeOfY >> 1) + j * (width >> 1);
                int numberOfPixel = j * stride;

                for (int i = 0; i < width; i++) {
                    if ((i & 1) == 0) {
                        u = yuv[positionOfU++] - 128;
                        v = yuv[positionOfV++] - 128;
                    }

                    // With a fixed luma of 128, R is always 128; a U byte of 255 (u=127) gives b
                    // clamped to 255 and g = (134217728 - 45828839 + 524288) >> 20 = 84.
                    valEachPixel = 128 << 20;
                    r = valEachPixel;
                    g = valEachPixel - 360857 * u;
                    b = valEachPixel + 1858077 * u;

                    r += 524288;
                    g += 524288;
                    b += 524288;

                    if (r > 268435455)
                        r = 268435455;
                    else if (r < 0)
                        r = 0;

                    if (g > 268435455)
                        g = 268435455;
                    else if (g < 0)
                        g = 0;

                    if (b > 268435455)
                        b = 268435455;
                    else if (b < 0)
                        b = 0;

                    rgbOut[numberOfPixel++] = (byte)(b >> 20);
                    rgbOut[numberOfPixel++] = (byte)(g >> 20);
                    rgbOut[numberOfPixel++] = (byte)(r >> 20);
                }
            }
            return;
        }

        /// <summary>
        /// Same walk, with luma held at 128 and only V changing the colour, so B is always 128.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        unsafe static public void ConvertYuvToRgbVariant4(IntPtr yuv_buffer, int width, int height, int stride, ref IntPtr rgb) {
            rgb = AllocateBuffer(Math.Max(stride, width * 3) * height);

            byte* yuv = (byte*)yuv_buffer.ToPointer();
            byte* rgbOut = (byte*)rgb.ToPointer();

            int sizeOfY = height * width;
            int u = 0, v = 0;
            int r, g, b;
            int valEachPixel;

            for (int j = height - 1; j >= 0; j--) {
                int positionOfU = sizeOfY + j * (width >> 1);
                int positionOfV = sizeOfY + (sizeOfY >> 1) + j * (width >> 1);
                int numberOfPixel = j * stride;

                for (int i = 0; i < width; i++) {
                    if ((i & 1) == 0) {
                        u = yuv[positionOfU++] - 128;
                        v = yuv[positionOfV++] - 128;
                    }

                    // A V byte of 0 (v=-128) drives r below zero, so it clamps to 0, and g =
                    // (134217728 + 95850240 + 524288) >> 20 = 219.
                    valEachPixel = 128 << 20;
                    r = valEachPixel + 1470104 * v;
                    g = valEachPixel - 748830 * v;
                    b = valEachPixel;

                    r += 524288;
                    g += 524288;
                    b += 524288;

                    if (r > 268435455)
                        r = 268435455;
                    else if (r < 0)
                        r = 0;

                    if (g > 268435455)
                        g = 268435455;
                    else if (g < 0)
                        g = 0;

                    if (b > 268435455)
                        b = 268435455;
                    else if (b < 0)
                        b = 0;

                    rgbOut[numberOfPixel++] = (byte)(b >> 20);
                    rgbOut[numberOfPixel++] = (byte)(g >> 20);
                    rgbOut[numberOfPixel++] = (byte)(r >> 20);
                }
            }
            return;
        }

        /// <summary>
        /// Same walk as Variant1, but V takes no part, so R equals the rounded luma while U alone
        /// shifts G and B.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        unsafe static public void ConvertYuvToRgbVariant5(IntPtr yuv_buffer, int width, int height, int stride, ref IntPtr rgb) {
            rgb = AllocateBuffer(Math.Max(stride, width * 3) * height);

            byte* yuv = (byte*)yuv_buffer.ToPointer();
            byte* rgbOut = (byte*)rgb.ToPointer();

            int sizeOfY = height * width;
            int u = 0, v = 0, y;
            int r, g, b;
            int valEachPixel;

            for (int j = height - 1; j >= 0; j--) {
                int nR = j * width;
                int positionOfU = sizeOfY + j * (width >> 1);
                int positionOfV = sizeOfY + (sizeOfY >> 1) + j * (width >> 1);
                int numberOfPixel = j * stride;

                for (int i = 0; i < width; i++) {
                    y = yuv[nR];

                    if ((i & 1) == 0) {
                        u = yuv[positionOfU++] - 128;
                        v = yuv[positionOfV++] - 128;
                    }

                    // y=100 with a U byte of 228 (u=100) gives b = (104857600 + 185807700 +
                    // 524288) >> 20 = 277, which clamps to 255, and g = 65.
                    valEachPixel = y << 20;
                    r = valEachPixel;
                    g = valEachPixel - 360857 * u;
                    b = valEachPixel + 1858077 * u;

                    r += 524288;
                    g += 524288;
                    b += 524288;

                    if (r > 268435455)
                        r = 268435455;
                    else if (r < 0)
                        r = 0;

                    if (g > 268435455)
                        g = 268435455;
                    else if (g < 0)
                        g = 0;

                    if (b > 268435455)
                        b = 268435455;
                    else if (b < 0)
                        b = 0;

                    rgbOut[numberOfPixel++] = (byte)(b >> 20);
                    rgbOut[numberOfPixel++] = (byte)(g >> 20);
                    rgbOut[numberOfPixel++] = (byte)(r >> 20);

                    nR++;
                }
            }
            return;
        }
    }
}
