/*
 * Demosaics a single-byte-per-pixel mosaic image into separate red, green and blue byte planes.
 * FrameState works in two passes. InterpolateRow copies each raw sample into the plane its filter
 * code names and, at red and blue sites, estimates green from a 5x5 window using edge-aware
 * directional gradients. FillRowChannels then rebuilds the two missing colours at each site from
 * raw-minus-green differences, so it needs green already filled for its row and the rows above and
 * below. ChunkContext splits rows into bands and sends each band to one of several row scanners or
 * to a plain copy; PixelCopier copies a raw byte into all three planes.
 */
using System;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;
using System.Windows.Forms;
using AForge.Imaging;
using System.Runtime.CompilerServices;
using AForge.Math;
using System.Threading.Tasks;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        private sealed partial class FrameState
        {
            /// <summary>
            /// Processes one row. The signature matches the Parallel.For overload with thread-local
            /// state: local holds per-thread scratch arrays that are reused for every row that
            /// thread handles. The scratch arrays must not be shared between threads.
            /// </summary>
            internal unsafe ChunkState InterpolateRow(int row, ParallelLoopState state, ChunkState local)
            {
                // sums gets four per-channel prediction totals, estimates gets four channel
                // estimates, gradients gets eight directional costs, and window is a 5x5 grid of
                // samples.
                int[] sums = local.ChannelBins;
                int[] estimates = local.LevelBins;
                int[] gradients = local.WideBins;
                int[][] window = local.RowBuffers;

                // Columns run up to inputWidth, but rows are addressed with a stride of width, as
                // in index below.
                for (int column = 0; column < inputWidth; column++)
                {
                    // Near the borders, offsets reach up to two rows or columns outside the image,
                    // and those coordinates are passed unchanged to ReadPixelByte.
                    for (int rowOffset = -2; rowOffset <= 2; rowOffset++)
                    {
                        for (int colOffset = -2; colOffset <= 2; colOffset++)
                        {
                            window[rowOffset + 2][colOffset + 2] = Owner.ReadPixelByte(raw_addr, width, height, row + rowOffset, column + colOffset);
                        }
                    }

                    // The first term of each cost compares the centre with the sample two steps
                    // away: 0 up, 1 down, 2 right, 3 left, 4 up-right, 5 up-left, 6 down-right, 7
                    // down-left. Side terms carry half weight, and each half is truncated on its
                    // own before it is added.
                    gradients[0] = Math.Abs(window[0][2] - window[2][2]) + Math.Abs(window[0][1] - window[2][1]) / 2 + Math.Abs(window[0][3] - window[2][3]) / 2 + Math.Abs(window[1][2] - window[3][2]) + Math.Abs(window[1][1] - window[3][1]) / 2 + Math.Abs(window[1][3] - window[3][3]) / 2;
                    gradients[1] = Math.Abs(window[4][2] - window[2][2]) + Math.Abs(window[3][1] - window[2][1]) / 2 + Math.Abs(window[4][3] - window[2][3]) / 2 + Math.Abs(window[1][2] - window[3][2]) + Math.Abs(window[1][1] - window[3][1]) / 2 + Math.Abs(window[1][3] - window[3][3]) / 2;
                    gradients[2] = Math.Abs(window[2][4] - window[2][2]) + Math.Abs(window[1][4] - window[1][2]) / 2 + Math.Abs(window[3][4] - window[3][2]) / 2 + Math.Abs(window[2][1] - window[2][3]) + Math.Abs(window[1][1] - window[1][3]) / 2 + Math.Abs(window[3][1] - window[3][3]) / 2;
                    gradients[3] = Math.Abs(window[2][0] - window[2][2]) + Math.Abs(window[1][0] - window[1][2]) / 2 + Math.Abs(window[3][0] - window[3][2]) / 2 + Math.Abs(window[2][1] - window[2][3]) + Math.Abs(window[1][1] - window[1][3]) / 2 + Math.Abs(window[3][1] - window[3][3]) / 2;
                    gradients[4] = Math.Abs(window[0][4] - window[2][2]) + Math.Abs(window[0][3] - window[2][1]) / 2 + Math.Abs(window[2][3] - window[4][1]) / 2 + Math.Abs(window[1][3] - window[3][1]) + Math.Abs(window[1][2] - window[3][0]) / 2 + Math.Abs(window[1][4] - window[3][2]) / 2;
                    gradients[5] = Math.Abs(window[0][0] - window[2][2]) + Math.Abs(window[0][1] - window[2][3]) / 2 + Math.Abs(window[2][1] - window[4][3]) / 2 + Math.Abs(window[1][1] - window[3][3]) + Math.Abs(window[1][0] - window[3][2]) / 2 + Math.Abs(window[1][2] - window[3][4]) / 2;
                    gradients[6] = Math.Abs(window[4][4] - window[2][2]) + Math.Abs(window[0][1] - window[2][3]) / 2 + Math.Abs(window[2][1] - window[4][3]) / 2 + Math.Abs(window[1][1] - window[3][3]) + Math.Abs(window[1][0] - window[3][2]) / 2 + Math.Abs(window[1][2] - window[3][4]) / 2;
                    gradients[7] = Math.Abs(window[4][0] - window[2][2]) + Math.Abs(window[0][3] - window[2][1]) / 2 + Math.Abs(window[2][3] - window[4][1]) / 2 + Math.Abs(window[1][3] - window[3][1]) + Math.Abs(window[1][2] - window[3][0]) / 2 + Math.Abs(window[1][4] - window[3][2]) / 2;

                    int minGradient = gradients[0];
                    for (int k = 1; k < 8; k++)
                    {
                        if (minGradient > gradients[k])
                        {
                            minGradient = gradients[k];
                        }
                    }
                    // Directions whose cost is no more than twice the smallest cost are treated as
                    // smooth. For example, with a minimum of 10 the limit is 20: a cost of 20 is
                    // kept and a cost of 21 is skipped.
                    int threshold = 2 * minGradient;

                    // Reset for each pixel because the buffers carry over from the previous column
                    // and row.
                    sums[0] = sums[1] = sums[2] = sums[3] = 0;
                    int count = 0;
                    for (int direction = 0; direction < 8; direction++)
                    {
                        if (gradients[direction] > threshold)
                        {
                            continue;
                        }
                        // For each accepted direction, the prediction for every channel 0 to 3 is
                        // added, so each sum divided by count is a mean over the kept directions.
                        sums[0] += Owner.PredictPixelAverage(direction, 0, window);
                        sums[1] += Owner.PredictPixelAverage(direction, 1, window);
                        sums[2] += Owner.PredictPixelAverage(direction, 2, window);
                        sums[3] += Owner.PredictPixelAverage(direction, 3, window);
                        count++;
                    }

                    if (count != 0)
                    {
                        estimates[0] = window[2][2];
                        // Each estimate is the raw centre value shifted by the mean difference
                        // between that channel's prediction and channel 0's. For example, a centre
                        // of 100, count 2 and sums[1]-sums[0] = 30 give 115. Integer division
                        // truncates toward zero.
                        estimates[1] = estimates[0] + (sums[1] - sums[0]) / count;
                        estimates[2] = estimates[0] + (sums[2] - sums[0]) / count;
                        estimates[3] = estimates[0] + (sums[3] - sums[0]) / count;
                    }
                    else
                    {
                        estimates[0] = window[2][2];
                        estimates[1] = window[2][2];
                        estimates[2] = window[2][2];
                        estimates[3] = window[2][2];
                    }

                    int index = row * width + column;
                    // The two-bit code taken from filters picks the site colour. Codes 0, 1 and 2
                    // copy the raw byte into the red, green or blue plane; any other code copies
                    // nothing.
                    uint color = Owner.ExtractTwoBits(row, column, filters);
                    if (color == 0u)
                    {
                        red_p[index] = raw_p[index];
                    }
                    else if (color == 1u)
                    {
                        green_p[index] = raw_p[index];
                    }
                    else if (color == 2u)
                    {
                        blue_p[index] = raw_p[index];
                    }

                    // Green is estimated only at red and blue sites. Horizontal cost is right plus
                    // left, and vertical cost is up plus down.
                    if (color == 0u || color == 2u)
                    {
                        int horizontal = gradients[2] + gradients[3];
                        int vertical = gradients[0] + gradients[1];
                        horizontal = horizontal == 0 ? 1 : horizontal;
                        vertical = vertical == 0 ? 1 : vertical;

                        int greenValue;
                        // Compares one sum against three quarters of the other, using a right
                        // shift by 2 for the division by 4. For example, with horizontal 40 the
                        // limit is 30, so a vertical sum of 29 selects estimates[2].
                        if (vertical < (horizontal * 3 >> 2))
                        {
                            greenValue = estimates[2];
                        }
                        else if (horizontal < (vertical * 3 >> 2))
                        {
                            greenValue = estimates[1];
                        }
                        else
                        {
                            // Used when neither direction is clearly smoother. The integer average
                            // truncates, so estimates of 101 and 104 give 102.
                            greenValue = (estimates[1] + estimates[2]) / 2;
                        }
                        // Estimates can leave the byte range because of the added differences, so
                        // the result is clamped before it is stored.
                        green_p[index] = (byte)Owner.ClampToBounds(greenValue, 0, 255);
                    }
                }
                // Returning the same object hands the scratch arrays to the next row this thread
                // processes.
                return local;
            }

            /// <summary>
            /// Second pass over one row. It fills the remaining colour planes by adding a neighbour
            /// average of raw-minus-green differences to the local green or raw value.
            /// </summary>
            internal unsafe void FillRowChannels(int row)
            {
                // Only the indices into green_p are clamped to the image; raw reads pass unclamped
                // neighbour coordinates to ReadPixelByte.
                int upRow = row - 1 < 0 ? 0 : row - 1;
                int downRow = row + 1 > height - 1 ? height - 1 : row + 1;

                for (int column = 0; column < inputWidth; column++)
                {
                    uint color = Owner.ExtractTwoBits(row, column, filters);
                    int leftColumn = column - 1 < 0 ? 0 : column - 1;
                    int rightColumn = column + 1 > width - 1 ? width - 1 : column + 1;
                    int index = row * width + column;
                    int value;

                    // At a green site, the left neighbour's code decides which colour the
                    // horizontal pair gives, and the vertical pair gives the other.
                    if (color == 1u)
                    {
                        uint leftColor = Owner.ExtractTwoBits(row, column - 1, filters);

                        // For example, raw left 100 and right 120 with green left 90 and right 110
                        // give (220 - 200) / 2 = 10, and adding the raw centre 80 gives 90.
                        value = (Owner.ReadPixelByte(raw_addr, width, height, row, column - 1) + Owner.ReadPixelByte(raw_addr, width, height, row, column + 1) - green_p[row * width + leftColumn] - green_p[row * width + rightColumn]) / 2 + Owner.ReadPixelByte(raw_addr, width, height, row, column);
                        StoreChannel(leftColor, index, value);

                        value = (Owner.ReadPixelByte(raw_addr, width, height, row - 1, column) + Owner.ReadPixelByte(raw_addr, width, height, row + 1, column) - green_p[upRow * width + column] - green_p[downRow * width + column]) / 2 + Owner.ReadPixelByte(raw_addr, width, height, row, column);
                        // If the left neighbour is code 0 this writes channel 2, and the reverse
                        // holds for code 2.
                        StoreChannel(2u - leftColor, index, value);
                    }
                    else
                    {
                        // At a red or blue site, the four diagonal raw-minus-green differences are
                        // averaged and added to the green estimated in the first pass.
                        value = (Owner.ReadPixelByte(raw_addr, width, height, row - 1, column - 1) + Owner.ReadPixelByte(raw_addr, width, height, row - 1, column + 1) + Owner.ReadPixelByte(raw_addr, width, height, row + 1, column - 1) + Owner.ReadPixelByte(raw_addr, width, height, row + 1, column + 1)
                            - (green_p[upRow * width + leftColumn] + green_p[upRow * width + rightColumn] + green_p[downRow * width + leftColumn] + green_p[downRow * width + rightColumn])) / 4 + green_p[index];
                        // Stores into the opposite colour: code 0 writes channel 2 and code 2
                        // writes channel 0. For code 3 the unsigned subtraction wraps to a large
                        // value, so StoreChannel stores nothing.
                        StoreChannel(2u - color, index, value);
                    }
                }
            }

            /// <summary>
            /// Clamps value to 0..255 and writes it into the plane for channel 0, 1 or 2 at index;
            /// any other channel leaves the planes unchanged.
            /// </summary>
            private unsafe void StoreChannel(uint channel, int index, int value)
            {
                switch (channel)
                {
                    case 0u:
                        red_p[index] = (byte)Owner.ClampToBounds(value, 0, 255);
                        break;
                    case 1u:
                        green_p[index] = (byte)Owner.ClampToBounds(value, 0, 255);
                        break;
                    case 2u:
                        blue_p[index] = (byte)Owner.ClampToBounds(value, 0, 255);
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the image size, plane pointers and precomputed last row and column indices needed
        /// to process one band of rows independently.
        /// </summary>
        private sealed class ChunkContext
        {
            public int chunk_size;
            public int height;
            public int pattern;
            public FilterPanel owner;
            public int width;
            public unsafe byte* raw_p;
            public unsafe byte* red_p;
            public unsafe byte* green_p;
            public unsafe byte* blue_p;
            public int width_minus_1;
            public int height_minus_1;

            internal unsafe void RenderChunk(int chunk)
            {
                // Bands are chunk_size rows, and the last one is cut at height. For example,
                // height 1000 with chunk_size 256 gives chunk 3 rows 768 to 1000.
                int start = chunk * chunk_size;
                int end = Math.Min(start + chunk_size, height);

                // Patterns 0 to 3 choose a scanner for a particular layout and 4 copies raw
                // values; any other pattern leaves the band untouched.
                switch (pattern)
                {
                    case 0:
                        owner.ScanPixelRowsD(start, end, width, height, raw_p, red_p, green_p, blue_p, width_minus_1, height_minus_1);
                        break;
                    case 1:
                        owner.ScanPixelRowsC(start, end, width, height, raw_p, red_p, green_p, blue_p, width_minus_1, height_minus_1);
                        break;
                    case 2:
                        owner.ScanPixelRowsA(start, end, width, height, raw_p, red_p, green_p, blue_p, width_minus_1, height_minus_1);
                        break;
                    case 3:
                        owner.ScanPixelRowsB(start, end, width, height, raw_p, red_p, green_p, blue_p, width_minus_1, height_minus_1);
                        break;
                    case 4:
                        owner.CopyPixelRows(start, end, width, raw_p, red_p, green_p, blue_p);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the same raw byte into all three planes at one index, giving equal red, green and
        /// blue values.
        /// </summary>
        private sealed class PixelCopier
        {
            public unsafe byte* red_p;
            public unsafe byte* raw_p;
            public unsafe byte* green_p;
            public unsafe byte* blue_p;

            internal unsafe void CopyPixel(int i)
            {
                red_p[i] = raw_p[i];
                green_p[i] = raw_p[i];
                blue_p[i] = raw_p[i];
            }
        }

        private sealed partial class DemosaicPatternA
        {
            /// <summary>
            /// Carries the same width, last-index bounds and plane pointers that the band scanners
            /// receive as arguments.
            /// </summary>
            public int width;
            public int width_minus_1;
            public int height_minus_1;
            public unsafe byte* red_p;
            public unsafe byte* raw_p;
            public unsafe byte* green_p;
            public unsafe byte* blue_p;
        }
    }
}
