/*
 * Converts a luma plane followed by an interleaved two-byte chroma plane, subsampled two by two,
 * into 24-bit pixels stored blue, green, red. The conversion uses a caller-supplied integer matrix
 * in fixed point scaled by 1024. DecodeRows allocates the output through AllocateBuffer when the
 * caller passes a zero pointer. It reads the nine coefficients once through GetCoefficient, then
 * converts every pixel row by row. The constructor runs Initialize before anything else.
 */
using System;
using System.Runtime.InteropServices;
namespace App.Imaging4
{
    internal partial class YuvConverter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe void DecodeRows(IntPtr source, object matrix, int width, int height, int stride, ref nint output)
        {
            // When output is zero, a buffer of height*stride bytes is allocated from unmanaged
            // memory and handed back through the ref. The caller then owns it and must release it
            // with Marshal.FreeHGlobal. Stride must be at least 3*width, since each pixel writes
            // three bytes.
            if (IsSamePointer(output, IntPtr.Zero))
            {
                output = AllocateBuffer(height * stride);
            }

            byte* src = (byte*)source.ToPointer();
            byte* dst = (byte*)output;
            // The chroma plane starts directly after the width*height luma bytes.
            int chromaStart = width * height;
            int v = 0;
            int u = 0;

            int redY = GetCoefficient(matrix, 0, 0);
            int redV = GetCoefficient(matrix, 0, 1);
            int redU = GetCoefficient(matrix, 0, 2);
            int greenY = GetCoefficient(matrix, 1, 0);
            int greenV = GetCoefficient(matrix, 1, 1);
            int greenU = GetCoefficient(matrix, 1, 2);
            int blueY = GetCoefficient(matrix, 2, 0);
            int blueV = GetCoefficient(matrix, 2, 1);
            int blueU = GetCoefficient(matrix, 2, 2);

            // Rows run from last to first, but each row writes at its own row*stride offset, so
            // the order does not change the result.
            for (int row = height - 1; row >= 0; row--)
            {
                int lumaIndex = row * width;
                // One chroma row of width bytes serves two luma rows; rows 4 and 5 both read
                // chroma row 2.
                int chromaIndex = chromaStart + (row >> 1) * width;
                int outIndex = row * stride;

                for (int column = 0; column < width; column++)
                {
                    int luma = src[lumaIndex + column];
                    // A new chroma pair is read only on even columns, so columns 0 and 1 share one
                    // pair. The first byte goes to u and the second to v, each centred by
                    // subtracting 128.
                    if ((column & 1) == 0)
                    {
                        u = src[chromaIndex++] - 128;
                        v = src[chromaIndex++] - 128;
                    }

                    // Adding 512, half of 1024, rounds the later shift to the nearest value. For
                    // example, luma 100 with a Y coefficient of 1024 and zero chroma gives 102912,
                    // which shifts down to 100.
                    int red = redY * luma + redV * v + redU * u + 512;
                    int green = greenY * luma + greenV * v + greenU * u + 512;
                    int blue = blueY * luma + blueV * v + blueU * u + 512;

                    // Clamping to 0..262143 (256*1024 minus one) keeps the shifted value within
                    // 0..255 before the byte cast.
                    dst[outIndex++] = (byte)(Math.Min(Math.Max(blue, 0), 262143) >> 10);
                    dst[outIndex++] = (byte)(Math.Min(Math.Max(green, 0), 262143) >> 10);
                    dst[outIndex++] = (byte)(Math.Min(Math.Max(red, 0), 262143) >> 10);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public YuvConverter()
        {
            Initialize();
            abui(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static nint AllocateBuffer(int size)
        {
            return System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ContinueDecoding()
        {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool StopDecoding()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsSamePointer(IntPtr first, nint second)
        {
            return first == second;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void abui(object converter)
        {
        }

        /// <summary>
        /// One entry of the 3x3 colour matrix (rows R, G, B; columns Y, U, V), fixed point scaled by
        /// 1024.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetCoefficient(object matrix, int row, int column)
        {
            // matrix must be an int[,] of at least 3x3, otherwise the cast or the indexing throws.
            return ((int[,])matrix)[row, column];
        }
    }
}
