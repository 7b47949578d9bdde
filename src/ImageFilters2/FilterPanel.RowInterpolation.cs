/*
 * Three per-pixel routines fill the output, predictor and top planes at one index of a single-byte
 * input plane. At that index, each plane either copies the input sample or averages two or four of
 * its eight neighbors. Which plane gets which value depends on isGr and on whether the column
 * index size is even, giving four cases per routine. Each case has a border fallback that copies
 * one neighbor instead of averaging. ScaleRowSharp matches ScaleRowSmooth with output and top
 * exchanged, and ScaleRowEdge's interior branches match ScaleRowSmooth with the isGr cases
 * inverted.
 */
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        unsafe private void ScaleRowSmooth(byte* input, byte* output, byte* predictor, byte* top, int Line, int size, int sum, bool isGr, int stride, int pitch, int width, int height)
        {
            // i is the flat index of the pixel: sum plus the column size, with vertical neighbors
            // stride bytes away. With stride 640, sum 1280 and size 5, i is 1285, N is 645 and S
            // is 1925.
            int i = sum + size;
            // isLd is true on even columns, and together with isGr it picks one of four cases.
            bool isLd = (size & 1) == 0;

            // Each neighbor offset falls back to i when it would leave the image, so averages at
            // the far edges reuse the center sample. The checks treat width and height as the last
            // valid column and row, since E only steps right while size < width.
            int NW = Line > 0 && size > 0 ? i - stride - 1 : i;
            int N = Line > 0 ? i - stride : i;
            int NE = Line > 0 && size < width ? i - stride + 1 : i;
            int W = size > 0 ? i - 1 : i;
            int E = size < width ? i + 1 : i;
            int SW = Line < height && size > 0 ? i + stride - 1 : i;
            int S = Line < height ? i + stride : i;
            int SE = Line < height && size < width ? i + stride + 1 : i;

            if (isGr & isLd)
            {
                // On the first row or column, the pair averages become single copies of E and S.
                // The far edges still average, using the clamped offsets.
                if (Line == 0 || size == 0)
                {
                    output[i] = input[E];
                    predictor[i] = input[i];
                    top[i] = input[S];
                }
                else
                {
                    // Byte sums are computed in int, so the shift gives a floor average that
                    // always fits a byte: 100 and 61 give 80.
                    output[i] = (byte)((input[W] + input[E]) >> 1);
                    predictor[i] = input[i];
                    top[i] = (byte)((input[N] + input[S]) >> 1);
                }
            }
            else if (isGr)
            {
                // Here size is odd, so size == 0 cannot occur, and the fallback fires on the first
                // row or the last column.
                if (Line == 0 || size == width)
                {
                    output[i] = input[i];
                    predictor[i] = input[W];
                    top[i] = input[SW];
                }
                else
                {
                    output[i] = input[i];
                    // The four-sample average truncates: 10, 20, 30 and 41 sum to 101, giving 25.
                    // The largest sum, 4 × 255 = 1020, shifts to 255, so the cast never wraps.
                    predictor[i] = (byte)((input[N] + input[S] + input[W] + input[E]) >> 2);
                    top[i] = (byte)((input[NW] + input[NE] + input[SW] + input[SE]) >> 2);
                }
            }
            else if (isLd)
            {
                // This case and the next fall back on the last row instead of the first.
                if (Line == height || size == 0)
                {
                    output[i] = input[NE];
                    predictor[i] = input[E];
                    top[i] = input[i];
                }
                else
                {
                    output[i] = (byte)((input[NW] + input[NE] + input[SW] + input[SE]) >> 2);
                    predictor[i] = (byte)((input[N] + input[S] + input[W] + input[E]) >> 2);
                    top[i] = input[i];
                }
            }
            else
            {
                if (Line == height || size == width)
                {
                    output[i] = input[N];
                    predictor[i] = input[i];
                    top[i] = input[W];
                }
                else
                {
                    output[i] = (byte)((input[N] + input[S]) >> 1);
                    predictor[i] = input[i];
                    top[i] = (byte)((input[W] + input[E]) >> 1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        unsafe private void ScaleRowSharp(byte* input, byte* output, byte* predictor, byte* top, int Line, int size, int sum, bool isGr, int stride, int pitch, int width, int height)
        {
            // Neighbor offsets and case selection match ScaleRowSmooth; only the destination
            // planes differ.
            int i = sum + size;
            bool isLd = (size & 1) == 0;

            int NW = Line > 0 && size > 0 ? i - stride - 1 : i;
            int N = Line > 0 ? i - stride : i;
            int NE = Line > 0 && size < width ? i - stride + 1 : i;
            int W = size > 0 ? i - 1 : i;
            int E = size < width ? i + 1 : i;
            int SW = Line < height && size > 0 ? i + stride - 1 : i;
            int S = Line < height ? i + stride : i;
            int SE = Line < height && size < width ? i + stride + 1 : i;

            // Same border rule as ScaleRowSmooth, with the S and E copies sent to output and top
            // the other way round.
            if (isGr & isLd)
            {
                if (Line == 0 || size == 0)
                {
                    output[i] = input[S];
                    predictor[i] = input[i];
                    top[i] = input[E];
                }
                else
                {
                    output[i] = (byte)((input[N] + input[S]) >> 1);
                    predictor[i] = input[i];
                    top[i] = (byte)((input[W] + input[E]) >> 1);
                }
            }
            else if (isGr)
            {
                if (Line == 0 || size == width)
                {
                    top[i] = input[i];
                    predictor[i] = input[W];
                    output[i] = input[SW];
                }
                else
                {
                    top[i] = input[i];
                    predictor[i] = (byte)((input[N] + input[S] + input[W] + input[E]) >> 2);
                    // The diagonal average goes to output here, where ScaleRowSmooth sends it to
                    // top.
                    output[i] = (byte)((input[NW] + input[NE] + input[SW] + input[SE]) >> 2);
                }
            }
            else if (isLd)
            {
                if (Line == height || size == 0)
                {
                    top[i] = input[NE];
                    predictor[i] = input[E];
                    output[i] = input[i];
                }
                else
                {
                    top[i] = (byte)((input[NW] + input[NE] + input[SW] + input[SE]) >> 2);
                    predictor[i] = (byte)((input[N] + input[S] + input[W] + input[E]) >> 2);
                    output[i] = input[i];
                }
            }
            else
            {
                if (Line == height || size == width)
                {
                    top[i] = input[N];
                    predictor[i] = input[i];
                    output[i] = input[W];
                }
                else
                {
                    top[i] = (byte)((input[N] + input[S]) >> 1);
                    predictor[i] = input[i];
                    output[i] = (byte)((input[W] + input[E]) >> 1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        unsafe private void ScaleRowEdge(byte* input, byte* output, byte* predictor, byte* top, int Line, int size, int sum, bool isGr, int stride, int pitch, int width, int height)
        {
            // Offsets match the other two routines. The interior branches reuse ScaleRowSmooth's
            // formulas with the isGr cases inverted, while the border fallbacks copy different
            // neighbors.
            int i = sum + size;
            bool isLd = (size & 1) == 0;

            int NW = Line > 0 && size > 0 ? i - stride - 1 : i;
            int N = Line > 0 ? i - stride : i;
            int NE = Line > 0 && size < width ? i - stride + 1 : i;
            int W = size > 0 ? i - 1 : i;
            int E = size < width ? i + 1 : i;
            int SW = Line < height && size > 0 ? i + stride - 1 : i;
            int S = Line < height ? i + stride : i;
            int SE = Line < height && size < width ? i + stride + 1 : i;

            if (isGr & isLd)
            {
                if (Line == 0 || size == 0)
                {
                    // On the first row or column, output copies SE, which is i + stride + 1 unless
                    // the pixel is also on the last row or column.
                    output[i] = input[SE];
                    predictor[i] = input[E];
                    top[i] = input[i];
                }
                else
                {
                    output[i] = (byte)((input[NW] + input[NE] + input[SW] + input[SE]) >> 2);
                    predictor[i] = (byte)((input[N] + input[S] + input[W] + input[E]) >> 2);
                    top[i] = input[i];
                }
            }
            else if (isGr)
            {
                if (Line == 0 || size == width)
                {
                    top[i] = input[W];
                    predictor[i] = input[i];
                    output[i] = input[S];
                }
                else
                {
                    top[i] = (byte)((input[W] + input[E]) >> 1);
                    predictor[i] = input[i];
                    output[i] = (byte)((input[N] + input[S]) >> 1);
                }
            }
            else if (isLd)
            {
                // Falls back on the last row or first column, copying N to top and E to output.
                if (Line == height || size == 0)
                {
                    top[i] = input[N];
                    predictor[i] = input[i];
                    output[i] = input[E];
                }
                else
                {
                    top[i] = (byte)((input[N] + input[S]) >> 1);
                    predictor[i] = input[i];
                    output[i] = (byte)((input[W] + input[E]) >> 1);
                }
            }
            else
            {
                if (Line == height || size == width)
                {
                    // On the last row or column, top copies NW, which stays one row up and one
                    // column left as long as Line and size are above zero.
                    top[i] = input[NW];
                    predictor[i] = input[W];
                    output[i] = input[i];
                }
                else
                {
                    top[i] = (byte)((input[NW] + input[NE] + input[SW] + input[SE]) >> 2);
                    predictor[i] = (byte)((input[N] + input[S] + input[W] + input[E]) >> 2);
                    output[i] = input[i];
                }
            }
        }
    }
}
