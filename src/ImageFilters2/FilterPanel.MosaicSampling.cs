/*
 * Routines for a mosaic image stored as one byte per pixel. A packed pattern gives each cell a
 * 2-bit channel index, and a reader fetches bytes from a row-major buffer, folding coordinates
 * outside the image back inside. A lookup averages chosen samples of a 5x5 neighborhood for one of
 * eight directions, and clamps and a nine-value median bound the results. No method keeps state,
 * so they can be called in any order.
 */
using System;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /// <summary>
        /// Picks one of sixteen 2-bit fields from a 32-bit pattern. The field index is (row mod 8)
        /// times 2 plus column parity, and the shift is twice that. For row 1, column 1 the index
        /// is 3, so bits 6 and 7 come back as a value from 0 to 3. The &amp; 14 keeps negative rows
        /// in range too: row -1 gives index 14 or 15.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private uint ExtractTwoBits(int row, int column, uint pattern)
        {
            return (uint)((((int)(pattern)) >> (((int)(((row << 1 & 14) + (column & 1)) << 1)))) & 3);
        }

        /// <summary>
        /// Reads the byte at row * width + column after swapping out-of-range coordinates for an
        /// index near the edge.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private unsafe int ReadPixelByte(IntPtr data, int width, int height, int row, int column)
        {
            byte* pixels = (byte*)data.ToPointer();
            // Rows past an edge become the first or last row with the same parity as the row. With
            // height 10, row 10 maps to 8 and row 11 maps to 9. Distance past the edge is ignored,
            // so rows -5 and -1 both give 1.
            if (row < 0)
                row = (row & 1) != 0 ? 1 : 0;
            if (row > height - 1)
                row = (row & 1) != (height & 1) ? height - 1 : height - 2;
            if (column < 0)
                column = (column & 1) != 0 ? 1 : 0;
            // With width 8, column 9 maps to 7 and column 8 maps to 6.
            if (column > width - 1)
                column = (column & 1) != 0 ? width - 1 : width - 2;
            return pixels[(row * width) + column];
        }

        /// <summary>
        /// neighbors[2][2] is the center. Positions 0 and 1 look toward first index 0 and 4,
        /// positions 2 and 3 look toward second index 4 and 0, and positions 4 to 7 look toward the
        /// corners [0][4], [0][0], [4][4] and [4][0]. A position or channel outside 0 to 7 or 0 to
        /// 3 matches no branch and yields 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int PredictPixelAverage(int position, int channel, int[][] neighbors)
        {
            int result = 0;
            if (position == 0)
            {
                if (channel == 0)
                {
                    // Channel 0 averages the center with the sample two steps away in the chosen
                    // direction. With 100 and 51 this gives 151 / 2 = 75, because integer division
                    // truncates.
                    result = (neighbors[0][2] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    // For straight directions, channels 1 to 3 read only the half of the grid on
                    // that side of the center: rows 0 to 2 here.
                    result = (neighbors[0][1] + neighbors[0][3] + neighbors[2][3] + neighbors[2][1]) / 4;
                }
                else
                if (channel == 2)
                {
                    result = neighbors[1][2];
                }
                else
                if (channel == 3)
                {
                    result = (neighbors[1][1] + neighbors[1][3]) / 2;
                }
            }
            else
            if (position == 1)
            {
                if (channel == 0)
                {
                    result = (neighbors[4][2] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = (neighbors[4][1] + neighbors[4][3] + neighbors[2][3] + neighbors[2][1]) / 4;
                }
                else
                if (channel == 2)
                {
                    result = neighbors[3][2];
                }
                else
                if (channel == 3)
                {
                    result = (neighbors[3][1] + neighbors[3][3]) / 2;
                }
            }
            else
            if (position == 2)
            {
                if (channel == 0)
                {
                    result = (neighbors[2][4] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = neighbors[2][3];
                }
                else
                if (channel == 2)
                {
                    result = (neighbors[1][4] + neighbors[3][4] + neighbors[1][2] + neighbors[3][2]) / 4;
                }
                else
                if (channel == 3)
                {
                    result = (neighbors[3][3] + neighbors[1][3]) / 2;
                }
            }
            else
            if (position == 3)
            {
                if (channel == 0)
                {
                    result = (neighbors[2][0] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = neighbors[2][1];
                }
                else
                if (channel == 2)
                {
                    result = (neighbors[1][0] + neighbors[3][0] + neighbors[1][2] + neighbors[3][2]) / 4;
                }
                else
                if (channel == 3)
                {
                    result = (neighbors[1][1] + neighbors[3][1]) / 2;
                }
            }
            else
            if (position == 4)
            {
                if (channel == 0)
                {
                    // For diagonals, channels 1 to 3 use at most two samples, taken from the row
                    // and column between the center and the corner.
                    result = (neighbors[0][4] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = (neighbors[0][3] + neighbors[2][3]) / 2;
                }
                else
                if (channel == 2)
                {
                    result = (neighbors[1][2] + neighbors[1][4]) / 2;
                }
                else
                if (channel == 3)
                {
                    result = neighbors[1][3];
                }
            }
            else
            if (position == 5)
            {
                if (channel == 0)
                {
                    result = (neighbors[0][0] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = (neighbors[0][1] + neighbors[2][1]) / 2;
                }
                else
                if (channel == 2)
                {
                    result = (neighbors[1][0] + neighbors[1][2]) / 2;
                }
                else
                if (channel == 3)
                {
                    result = neighbors[1][1];
                }
            }
            else
            if (position == 6)
            {
                if (channel == 0)
                {
                    result = (neighbors[4][4] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = (neighbors[2][3] + neighbors[4][3]) / 2;
                }
                else
                if (channel == 2)
                {
                    result = (neighbors[3][4] + neighbors[3][2]) / 2;
                }
                else
                if (channel == 3)
                {
                    result = neighbors[3][3];
                }
            }
            else
            if (position == 7)
            {
                if (channel == 0)
                {
                    result = (neighbors[4][0] + neighbors[2][2]) / 2;
                }
                else
                if (channel == 1)
                {
                    result = (neighbors[2][1] + neighbors[4][1]) / 2;
                }
                else
                if (channel == 2)
                {
                    result = (neighbors[3][0] + neighbors[3][2]) / 2;
                }
                else
                if (channel == 3)
                {
                    result = neighbors[3][1];
                }
            }
            return result;
        }

        /// <summary>
        /// Limits value to 0 to 2^bits - 1, computed with int shifts, for bits from 0 to 30. With
        /// bits = 8, 300 becomes 255 and -4 becomes 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private uint ClampToBitDepth(int bits, int value)
        {
            uint result;
            if (value < 0)
                result = 0;
            else
            if (value > (1 << bits) - 1)
                result = (uint)((1 << bits) - 1);
            else
                    result = (uint)value;
            return result;
        }

        /// <summary>
        /// Min is tested first, so if min exceeds max, values below min give min and all others
        /// give max. For example, min 5, max 3 and value 4 give 5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ClampToBounds(int value, int min, int max)
        {
            int result;
            if (value < min)
                result = min;
            else
            if (value > max)
                result = max;
            else
                    result = value;
            return result;
        }

        /// <summary>
        /// Runs the same tests in the same order as ClampToBounds, without needing an instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ClampToBoundsStatic(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// Sorts the first nine elements ascending in place and returns the median. Anything but an
        /// int[] of at least nine elements makes the cast or the indexing throw, and the caller
        /// sees its array reordered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int InsertionSortArray(object values)
        {
            int index,
            key,
            position;
            int[] items = (int[])values;
            for (index = 1; index < 9; index++)
            {
                key = items[index];
                position = index - 1;
                while (position >= 0)
                {
                    // Stopping on equal keys keeps duplicates in their original order.
                    if (items[position] <= key)
                        break;
                    items[position + 1] = items[position];
                    position--;
                }
                items[position + 1] = key;
            }
            // For {9, 1, 8, 2, 7, 3, 6, 4, 5} this returns 5.
            return items[4];
        }
    }
}
