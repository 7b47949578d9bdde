/*
 * Converts planar YUV data stored as one block (Y plane, then U, then V) into 24-bit pixels in
 * blue, green, red byte order, with one method for full-width chroma and one for chroma halved
 * horizontally. Both read a 3x3 integer matrix through GetCoefficient, apply it to each luma
 * sample and its chroma pair centred on 128, then round, clamp and shift right by 10. Output rows
 * land at multiples of stride, and the buffer is allocated first when the reference passed in is
 * zero.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Dynamic;
using System.Security.Cryptography;
using System.Windows.Forms;
using static App.Imaging4.YuvConverter;

namespace App.Imaging4
{
    internal partial class YuvConverter
    {
        /// <summary>
        /// Expects Y, U and V planes of width*height bytes each, back to back. A non-zero buffer is
        /// written in place, so it must hold height*stride bytes, and stride must be at least
        /// width*3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void EncodeTile(IntPtr source, object coefficients, int width, int height, int stride, ref nint buffer)
        {
            unsafe
            {
                // 开辟内存
                if (IsSamePointer(buffer, IntPtr.Zero)) buffer = AllocateBuffer(height * stride);

                // 指针
                byte* Y = (byte*)source.ToPointer(); byte* P = (byte*)buffer;

                // 变量
                int ch = width * height;

                // 系数
                int k00 = GetCoefficient(coefficients, 0, 0);
                int k01 = GetCoefficient(coefficients, 0, 1);
                int k02 = GetCoefficient(coefficients, 0, 2);
                int k10 = GetCoefficient(coefficients, 1, 0);
                int k11 = GetCoefficient(coefficients, 1, 1);
                int k12 = GetCoefficient(coefficients, 1, 2);
                int k20 = GetCoefficient(coefficients, 2, 0);
                int k21 = GetCoefficient(coefficients, 2, 1);
                int k22 = GetCoefficient(coefficients, 2, 2);

                // YUV444平面转24位像素
                for (int j = height - 1; j >= 0; j--)
                {
                    // Each row is addressed from j alone, so walking rows bottom-up gives the same
                    // output as top-down; U starts at ch and V at 2*ch.
                    int YY = j * width; int nu = ch + j * width; int nv = ch + ch + j * width; int ia = j * stride;

                    for (int u = 0; u < width; u++)
                    {
                        int y0 = Y[YY++];
                        int U = Y[nu++] - 128;
                        int V = Y[nv++] - 128;

                        // The +512 rounds the later shift by 10: with k00=1024, y0=200 and U=V=0,
                        // RR=205312, and 205312>>10 gives 200.
                        int RR = k00 * y0 + k01 * U + k02 * V + 512;
                        int GG = k10 * y0 + k11 * U + k12 * V + 512;
                        int BB = k20 * y0 + k21 * U + k22 * V + 512;

                        // Clamping to 0x3FFFF before the shift keeps every byte in 0..255, because
                        // 0x3FFFF>>10 is 255.
                        P[ia++] = (byte)((BB < 0 ? 0 : BB > 0x3FFFF ? 0x3FFFF : BB) >> 10);
                        P[ia++] = (byte)((GG < 0 ? 0 : GG > 0x3FFFF ? 0x3FFFF : GG) >> 10);
                        P[ia++] = (byte)((RR < 0 ? 0 : RR > 0x3FFFF ? 0x3FFFF : RR) >> 10);
                    }
                }
            }
        }

        /// <summary>
        /// Same conversion for 4:2:2 planes: U and V each hold (width&gt;&gt;1)*height bytes, and
        /// each chroma pair serves two neighbouring pixels.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public unsafe static void EncodeTileExtended(IntPtr source, object coefficients, int width, int height, int stride, ref nint buffer)
        {
            unsafe
            {
                // 开辟内存
                if (IsSamePointer(buffer, IntPtr.Zero))
                {
                    buffer = AllocateBuffer(height * stride);
                }

                //变量定义
                byte* Y = (byte*)source.ToPointer(); byte* P = (byte*)buffer;

                int ch = width * height;

                // 系数
                int k00 = GetCoefficient(coefficients, 0, 0);
                int k01 = GetCoefficient(coefficients, 0, 1);
                int k02 = GetCoefficient(coefficients, 0, 2);
                int k10 = GetCoefficient(coefficients, 1, 0);
                int k11 = GetCoefficient(coefficients, 1, 1);
                int k12 = GetCoefficient(coefficients, 1, 2);
                int k20 = GetCoefficient(coefficients, 2, 0);
                int k21 = GetCoefficient(coefficients, 2, 1);
                int k22 = GetCoefficient(coefficients, 2, 2);

                // YUV422平面转24位像素
                for (int j = height - 1; j >= 0; j--)
                {
                    // Chroma rows are width>>1 wide. For width 4, height 2: ch=8, U begins at 8, V
                    // at 12, and row 1 reads U from 10.
                    int YY = j * width; int nu = ch + j * (width >> 1); int nv = ch + (ch >> 1) + j * (width >> 1); int ia = j * stride;
                    int u = 0;

                    for (; u + 1 < width; u += 2)
                    {
                        int y0 = Y[YY];
                        int y1 = Y[YY + 1];
                        int U = Y[nu++] - 128;
                        int V = Y[nv++] - 128;

                        // Here matrix column 1 multiplies V and column 2 multiplies U, the reverse
                        // of EncodeTile.
                        int RR = k00 * y0 + k01 * V + k02 * U + 512;
                        int GG = k10 * y0 + k11 * V + k12 * U + 512;
                        int BB = k20 * y0 + k21 * V + k22 * U + 512;

                        P[ia++] = (byte)((BB < 0 ? 0 : BB > 0x3FFFF ? 0x3FFFF : BB) >> 10);
                        P[ia++] = (byte)((GG < 0 ? 0 : GG > 0x3FFFF ? 0x3FFFF : GG) >> 10);
                        P[ia++] = (byte)((RR < 0 ? 0 : RR > 0x3FFFF ? 0x3FFFF : RR) >> 10);

                        int nRR = k00 * y1 + k01 * V + k02 * U + 512;
                        int nGG = k10 * y1 + k11 * V + k12 * U + 512;
                        int nBB = k20 * y1 + k21 * V + k22 * U + 512;

                        P[ia++] = (byte)((nBB < 0 ? 0 : nBB > 0x3FFFF ? 0x3FFFF : nBB) >> 10);
                        P[ia++] = (byte)((nGG < 0 ? 0 : nGG > 0x3FFFF ? 0x3FFFF : nGG) >> 10);
                        P[ia++] = (byte)((nRR < 0 ? 0 : nRR > 0x3FFFF ? 0x3FFFF : nRR) >> 10);

                        YY += 2;
                    }

                    // An odd width leaves one last pixel, which takes one more chroma pair for
                    // itself.
                    if (u < width)
                    {
                        int y0 = Y[YY];
                        int U = Y[nu++] - 128;
                        int V = Y[nv++] - 128;

                        int RR = k00 * y0 + k01 * V + k02 * U + 512;
                        int GG = k10 * y0 + k11 * V + k12 * U + 512;
                        int BB = k20 * y0 + k21 * V + k22 * U + 512;

                        P[ia++] = (byte)((BB < 0 ? 0 : BB > 0x3FFFF ? 0x3FFFF : BB) >> 10);
                        P[ia++] = (byte)((GG < 0 ? 0 : GG > 0x3FFFF ? 0x3FFFF : GG) >> 10);
                        P[ia++] = (byte)((RR < 0 ? 0 : RR > 0x3FFFF ? 0x3FFFF : RR) >> 10);
                    }
                }
            }
        }
    }
}
