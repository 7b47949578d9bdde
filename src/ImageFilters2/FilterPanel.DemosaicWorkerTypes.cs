/*
 * Interpolates raw sensor data row by row and scores edges from a luminance plane. The image
 * buffer holds four floats per pixel, and the green and blend planes hold one float per pixel at
 * the same row-major position. FilterRow and InterpolateChannel have the (row, ParallelLoopState,
 * local) signature that Parallel.For accepts for thread-local state, so each thread reuses one
 * scratch array across its rows. Both read per-phase code tables to decide which neighbours and
 * weights apply at each pixel. EdgeDetector turns horizontal and vertical luminance differences
 * into one strength per pixel and writes the thresholded result into blend.
 */
#pragma warning disable RCS1163

#region Using Directives
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;
#endregion

namespace ImageFilters2
{
    #region Image
    public partial class FilterPanel : DockContent
    {
        #region RawProcessor

        private sealed partial class DemosaicWorker
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitializeTables()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int ComputePatternOffset(int e, int h, int i)
            {
                return ResolveAlignment(e, h, i);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static float AbsoluteValue(float e)
            {
                return Math.Abs(e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static float MaxOf(float e, float h)
            {
                return Math.Max(e, h);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DemosaicRows(object e, object h, object i, object j, int o, int x, int y, int s)
            {
                FilterScanline(e, h, i, j, o, x, y, s);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal float[] FilterRow(int row, ParallelLoopState state, float[] sum)
            {
                // A row of width 10 starts at flat pixel 10 * row, and each flat pixel index is
                // later multiplied by 4 to reach its floats.
                int rowBase = row * width;
                // The tables repeat every 16 rows and columns, so row 37 uses phase 5.
                int rowPhase = row & 15;
                for (int col = 1; col < width - 1; col++)
                {
                    // The accumulator array is carried across columns and rows, so all four slots
                    // must be cleared before each pixel.
                    sum[3] = 0f;
                    sum[2] = 0f;
                    sum[1] = 0f;
                    sum[0] = 0f;
                    // For width 10, row 2 and column 3, the first float of the pixel is (20 + 3) *
                    // 4 = 92.
                    int pixel = (rowBase + col) * 4;
                    int colPhase = col & 15;
                    int index = 0;
                    // Each tap uses two code entries: a float offset from the pixel and the
                    // accumulator slot it feeds. The tap number selects the weight from mul, so
                    // index reaches 16 after the loop.
                    for (int tap = 0; tap < 8; tap++)
                    {
                        int source = GetCodeEntry(lcode, rowPhase, colPhase, index);
                        int target = GetCodeEntry(lcode, rowPhase, colPhase, index + 1);
                        sum[target] += image[pixel + source] * GetWeightEntry(mul, rowPhase, colPhase, tap);
                        index += 2;
                    }

                    // Code entries 16 to 18 name the channels written back in place, each scaled
                    // by its csum weight.
                    for (int channel = 0; channel < 3; channel++)
                    {
                        int color = GetCodeEntry(lcode, rowPhase, colPhase, index++);
                        image[pixel + color] = sum[color] * GetWeightEntry(csum, rowPhase, colPhase, channel);
                    }
                }

                return sum;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal float[] InterpolateChannel(int row, ParallelLoopState state, float[] gval)
            {
                int rowBase = row * width;
                // The masks prow and pcol select the code list for this row and column phase.
                int rowPhase = row & prow;
                for (int col = 2; col < width - 2; col++)
                {
                    gval[7] = 0f;
                    gval[6] = 0f;
                    gval[5] = 0f;
                    gval[4] = 0f;
                    gval[3] = 0f;
                    gval[2] = 0f;
                    gval[1] = 0f;
                    gval[0] = 0f;
                    int pixel = (rowBase + col) * 4;
                    int offset = ComputePatternOffset(row, col, pattern);
                    // The list is a run of records ended by int.MaxValue, followed by eight pairs
                    // of direction data.
                    int[] codes = code[rowPhase][col & pcol];
                    int index = 0;
                    // Each record holds two float offsets, an integer weight, a direction slot and
                    // a fifth entry. A fifth entry of -1 ends a 5-entry record. Any other value is
                    // a second direction slot that also takes the edge, and that record is 6
                    // entries long.
                    while (codes[index] != int.MaxValue)
                    {
                        float edge = AbsoluteValue(image[pixel + codes[index]] - image[pixel + codes[index + 1]]) * codes[index + 2];
                        gval[codes[index + 3]] += edge;
                        index += 5;
                        if (codes[index - 1] != -1)
                        {
                            gval[codes[index - 1]] += edge;
                            index++;
                        }
                    }

                    // Steps past the int.MaxValue terminator, so index points at the first of the
                    // eight direction pairs.
                    index++;
                    float gmin = gval[0];
                    float gmax = gval[0];
                    for (int dir = 1; dir < 8; dir++)
                    {
                        if (gval[dir] < gmin)
                        {
                            gmin = gval[dir];
                        }

                        if (gval[dir] > gmax)
                        {
                            gmax = gval[dir];
                        }
                    }

                    float threshold = gmin + gmax * 0.5f;
                    float diffSum = 0f;
                    float neighbourSum = 0f;
                    float center = image[pixel + offset];
                    int count = 0;
                    // The low bit of the resolved offset chooses how neighbour values are
                    // gathered.
                    if ((offset & 1) == 0)
                    {
                        for (int dir = 0; dir < 8; dir++)
                        {
                            // Only directions whose gradient sum is at most threshold contribute.
                            // In each pair, the first entry is the neighbour's float offset and
                            // the second is an extra offset for diffSum, where 0 means none. Every
                            // direction advances index by 2, whether it contributes or not.
                            if (gval[dir] <= threshold)
                            {
                                if (codes[index + 1] != 0)
                                {
                                    diffSum += center + image[pixel + codes[index + 1]];
                                }

                                neighbourSum += image[pixel + codes[index] + 1] + image[pixel + codes[index] + 3];
                                count++;
                            }

                            index += 2;
                        }
                    }
                    else
                    {
                        // Flipping bit 1 maps offset 1 to 3 and 3 to 1.
                        offset ^= 2;
                        for (int dir = 0; dir < 8; dir++)
                        {
                            if (gval[dir] <= threshold)
                            {
                                if (codes[index + 1] != 0)
                                {
                                    diffSum += center + image[pixel + codes[index + 1]];
                                }

                                neighbourSum += image[pixel + codes[index] + offset];
                                count++;
                            }

                            index += 2;
                        }

                        // The odd-offset branch adds one neighbour per direction, so doubling
                        // neighbourSum puts both branches on the same scale.
                        neighbourSum *= 2f;
                    }

                    // With no contributing direction the division is skipped and green keeps its
                    // earlier value. For center 10, neighbourSum 24, diffSum 20 and count 2, the
                    // result is 10 + 4 / 4 = 11, and negative results are clamped to 0.
                    if (count > 0)
                    {
                        green[rowBase + col] = MaxOf(0f, center + (neighbourSum - diffSum) / (2f * count));
                    }
                }

                return gval;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ProcessRow(int row)
            {
                // Passes the worker's buffers, dimensions and pattern to DemosaicRows, with the
                // row number as the last argument.
                DemosaicRows(rawData, green, red, blue, width, height, pattern, row);
            }
        }

        #endregion
        #region EdgeDetector

        private sealed partial class EdgeDetector
        {
            /// <summary>
            /// The row stride shared by luminance and blend.
            /// </summary>
            public int width;
            public float[] luminance;
            public float[] blend;
            /// <summary>
            /// Multiplies the square root of the summed terms before thresholding.
            /// </summary>
            public float scale;
            /// <summary>
            /// The second argument given to AlgebraicSigmoid for every pixel.
            /// </summary>
            public float threshold;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EdgeDetector()
            {
                // The tables are reset before InitializeMembers is called on this instance.
                ResetCache();
                InitializeMembers(this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ResetCache()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static float GradientMagnitude(float e)
            {
                return Square(e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static double SquareRoot(double e)
            {
                return Math.Sqrt(e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static float ApplyThreshold(float e, float h)
            {
                return AlgebraicSigmoid(e, h);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void DetectEdges(int j)
            {
                int e = j * width;
                for (int h = 2; h < width - 2; h++)
                {
                    // Combines differences one and two pixels apart, both horizontally and
                    // vertically. Rows j - 2 to j + 2 are read, so the caller must keep j at least
                    // 2 and at most two rows before the last.
                    float i = (float)SquareRoot(GradientMagnitude(luminance[e + h + 1] - luminance[e + h - 1]) + GradientMagnitude(luminance[(j + 1) * width + h] - luminance[(j - 1) * width + h]) + GradientMagnitude(luminance[e + h + 2] - luminance[e + h - 2]) + GradientMagnitude(luminance[(j + 2) * width + h] - luminance[(j - 2) * width + h])) * scale;
                    // Only columns 2 to width - 3 are written, so the border columns of blend are
                    // left unchanged.
                    blend[e + h] = ApplyThreshold(i, threshold);
                }
            }
        }

        #endregion
    }
    #endregion
}
