/*
 * Helpers for a single-plane colour mosaic held as float arrays passed as object and cast to
 * float[]. TransformTiles fills the border band of three colour planes from 3x3 same-colour
 * neighbour averages. AlgebraicSigmoid squashes a value into (0, 1). ComputeWindowMean and
 * ComputeWindowVariance give the statistics of an MxM window and are meant to be called in that
 * order, the mean feeding the variance. ComputeGradientMagnitudes picks a threshold from gradient
 * strengths inside a square window.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

using AForge.Imaging;
using WeifenLuo.WinFormsUI.Docking;
using Matrix = System.Drawing.Drawing2D.Matrix;
using Rectangle = System.Drawing.Rectangle;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TransformTiles(int width, int height, int border, object source, object red, object green, object blue, int pattern)
        {
            // The source holds one sample per pixel in row-major order, and GetMosaicColor says
            // which channel that sample belongs to: Store treats 0 as red, 1 as green and anything
            // else as blue.
            float[] src = (float[])source;

            // sums[0..2] hold the channel sums of the 3x3 neighbourhood, sums[3..5] the matching counts
            void Accumulate(int row, int col, float[] sums)
            {
                // The same sums array is reused for every pixel of a row, so it must be zeroed
                // before each neighbourhood is added.
                ClearArray(sums, 0, sums.Length);
                for (int r = row - 1; r < row + 2; ++r)
                {
                    for (int c = col - 1; c < col + 2; ++c)
                    {
                        // Neighbours outside the image are skipped, so a corner pixel adds at most
                        // 4 samples instead of 9, and the counts in sums[3..5] keep the averages
                        // correct.
                        if (r <= -1 || r >= height || c <= -1 || c >= width)
                            continue;
                        int channel = GetMosaicColor(r, c, pattern);
                        sums[channel] += src[r * width + c];
                        sums[channel + 3]++;
                    }
                }
            }

            void Store(int row, int col, float[] sums)
            {
                // The pixel's own channel is copied unchanged from the source, and the other two
                // are filled with their neighbourhood averages.
                int channel = GetMosaicColor(row, col, pattern);
                int idx = row * width + col;
                if (channel == 1)
                {
                    ((float[])red)[idx] = sums[0] / sums[3];
                    ((float[])green)[idx] = src[idx];
                    ((float[])blue)[idx] = sums[2] / sums[5];
                }
                else if (channel == 0)
                {
                    ((float[])green)[idx] = sums[1] / sums[4];
                    ((float[])red)[idx] = src[idx];
                    ((float[])blue)[idx] = sums[2] / sums[5];
                }
                else
                {
                    ((float[])green)[idx] = sums[1] / sums[4];
                    ((float[])red)[idx] = sums[0] / sums[3];
                    ((float[])blue)[idx] = src[idx];
                }
            }

            // left and right border columns
            for (int i = 0; i < height; ++i)
            {
                // All rows get their left and right bands here, so the top and bottom passes below
                // cover only the columns between the bands and no pixel is computed twice.
                float[] sums = new float[6];
                for (int j = 0; j < border; ++j)
                {
                    Accumulate(i, j, sums);
                    Store(i, j, sums);
                }
                for (int j = width - border; j < width; ++j)
                {
                    Accumulate(i, j, sums);
                    Store(i, j, sums);
                }
            }

            // top border rows
            for (int i = 0; i < border; ++i)
            {
                float[] sums = new float[6];
                for (int j = border; j < width - border; ++j)
                {
                    Accumulate(i, j, sums);
                    Store(i, j, sums);
                }
            }

            // bottom border rows
            for (int i = height - border; i < height; ++i)
            {
                float[] sums = new float[6];
                for (int j = border; j < width - border; ++j)
                {
                    Accumulate(i, j, sums);
                    Store(i, j, sums);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float AlgebraicSigmoid(float value, float range)
        {
            // The input is mapped linearly so that 0 gives x = -16 and range gives x = 0. The
            // curve x / sqrt(1 + x^2) then lifts this to about 0.0008 at 0, exactly 0.5 at range,
            // and towards 1 above 2 * range.
            float x = -16 + 16 / range * value;
            return 0.5f * (1 + x / (float)SquareRootOf(1 + x * x));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float ComputeWindowMean(object x, int nImgWidth, int u, int v, int M)
        {
            float c = default;

            // u is the first row and v the first column, so the window covers rows u..u+M-1 and
            // columns v..v+M-1. With M = 3 the sum is divided by 9.
            for (int i = u; i < u + M; ++i)
            {

                int ridx = i * nImgWidth + v;
                for (int j = 0; j < M; ++j)
                {
                    c += ((float[])x)[ridx + j];
                }
            }
            return c / (M * M);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float ComputeWindowVariance(object x, int nImgWidth, int u, int v, int M, float c)
        {
            // A zero mean would make the division below by zero, so it is reported as infinite
            // variance instead.
            if (c == 0)
                return float.PositiveInfinity;

            float sd = 0;

            for (int i = u; i < u + M; ++i)
            {
                int ridx = i * nImgWidth + v;
                for (int j = 0; j < M; ++j)
                {
                    float delta = ((float[])x)[ridx + j] - c;
                    sd += delta * delta;
                }
            }
            // The variance is divided by the mean c, which makes the result relative to
            // brightness.
            return sd / (M * M * c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float ComputeGradientMagnitudes(object sb, int nImgWidth, int x, int y, int size)
        {
            float[] data = (float[])sb;
            float scale = 0.00019073486f;
            // The stencil reaches two pixels in each direction, so a two-pixel margin is left out.
            // x is a row and y a column, and size 24 gives a 20x20 inner grid.
            int inner = size - 4;
            float[] magnitudes = new float[inner * inner];

            for (int i = x + 2; i < x + size - 2; ++i)
            {
                int offset = (i - x - 2) * inner;
                for (int j = y + 2; j < y + size - 2; ++j)
                {
                    magnitudes[offset + (j - y - 2)] = (float)SquareRootOf(
                        SquareFloat(data[i * nImgWidth + j + 1] - data[i * nImgWidth + j - 1]) +
                        SquareFloat(data[(i + 1) * nImgWidth + j] - data[(i - 1) * nImgWidth + j]) +
                        SquareFloat(data[i * nImgWidth + j + 2] - data[i * nImgWidth + j - 2]) +
                        SquareFloat(data[(i + 2) * nImgWidth + j] - data[(i - 2) * nImgWidth + j])) * scale;
                }
            }

            float limit = inner * inner / 100f;
            int step = 1;
            // Try thresholds 0.01 to 0.99 and stop at the first whose total from CountIfAbove is at most 1%
            // of the magnitudes, e.g. 4 of 400 when inner is 20.
            for (; step < 100; ++step)
            {
                float threshold = step / 100f;
                float count = 0;
                for (int k = 0; k < magnitudes.Length; ++k)
                {
                    count += CountIfAbove(magnitudes[k], threshold);
                }
                if (count <= limit)
                    break;
            }
            // One step is added to the threshold that passed, so a stop at step 5 returns 0.06. If
            // no threshold passes, the loop ends with step 100 and the result is 1.01.
            return (step + 1) / 100f;
        }
    }
}
