/*
 * Converts an 8-bit mosaic image into separate red, green and blue planes, then interleaves those
 * planes into three-byte pixels. The demosaic entry points copy the image width, the last row and
 * column indices and the four buffer pointers into a per-row worker (BayerDemosaicer or
 * DecodeState). They then run that worker for every row, either through Parallel.For or in a plain
 * loop. DecodeTileBlock walks the planes in 32-, 16- or 8-pixel groups plus a single-pixel tail,
 * writing blue, green and red into rgbOutput and scattering each raw sample into one byte of
 * rawOutput. OnPanelStateChanged is a separate UI handler driven by a combo box's selection.
 */
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /// <summary>
        /// Loads a DecodeState with the size, last indices and buffer pointers, then runs its
        /// InterpolateRow once for each row from 0 to height-1 in parallel; rows can finish in any
        /// order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private unsafe void DecodeFirstPass(int width, int height, byte* raw, byte* red, byte* green, byte* blue, int lastColumn, int lastRow)
        {
            var state = new DecodeState();
            state.width = width;
            state.width_minus_1 = lastColumn;
            state.height_minus_1 = lastRow;
            state.red_p = red;
            state.raw_p = raw;
            state.green_p = green;
            state.blue_p = blue;
            System.Threading.Tasks.Parallel.For(0, height, new Action<int>(state.InterpolateRow));
        }

        /// <summary>
        /// Same setup as DecodeSetup, but the rows run one after another on the calling thread, in
        /// ascending order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private unsafe void DecodeFilteredRows(int width, int height, byte* raw, byte* red, byte* green, byte* blue, int lastColumn, int lastRow)
        {
            var demosaicer = new BayerDemosaicer();
            demosaicer.width = width;
            demosaicer.width_minus_1 = lastColumn;
            demosaicer.height_minus_1 = lastRow;
            demosaicer.blue_p = blue;
            demosaicer.raw_p = raw;
            demosaicer.green_p = green;
            demosaicer.red_p = red;
            for (int row = 0; row < height; row++)
            {
                demosaicer.Demosaic(row);
            }
        }

        /// <summary>
        /// Fills a BayerDemosaicer and demosaics every row in parallel.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private unsafe void DecodeSetup(int width, int height, byte* raw, byte* red, byte* green, byte* blue, int lastColumn, int lastRow)
        {
            var demosaicer = new BayerDemosaicer();
            demosaicer.width = width;
            demosaicer.width_minus_1 = lastColumn;
            demosaicer.height_minus_1 = lastRow;
            demosaicer.blue_p = blue;
            demosaicer.raw_p = raw;
            demosaicer.green_p = green;
            demosaicer.red_p = red;
            // Rows don't interfere: Demosaic(row) writes only entries rowOffset to
            // rowOffset+width-1 of the three planes and only reads raw_p, including the rows above
            // and below.
            System.Threading.Tasks.Parallel.For(0, height, new System.Action<int>(demosaicer.Demosaic));
        }

        /// <summary>
        /// Both outputs use three bytes per pixel at a stride of width*3, so each needs
        /// width*height*3 bytes, while the inputs hold width*height.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private unsafe void DecodeTileBlock(int width, int height, byte* raw, byte* red, byte* green, byte* blue, byte* rgbOutput, byte* rawOutput, uint pattern)
        {
            // Without rgbOutput only the raw scatter runs, and the colour planes are never read.
            if (rgbOutput == null)
            {
                ComputePixelIndex(width, height, raw, rawOutput, pattern);
                return;
            }
            int stride = width * 3;
            // Rows of 32 or more pixels take the 32-pixel path. For width 29, one 16-group covers
            // 0–15, one 8-group covers 16–23 (16 < 22), and columns 24–28 fall to the single-pixel
            // loop.
            if (width >= 32)
            {
                DecodeTileRows(width, height, raw, red, green, blue, rgbOutput, rawOutput, pattern);
                return;
            }
            for (int row = 0; row < height; row++)
            {
                int rowOffset = row * width;
                int outRowOffset = row * stride;
                int col = 0;
                // col < width - 15 is the same as col + 16 <= width, so a group never runs past
                // the row end; the 8-group bound works the same way.
                for (; col < width - 15; col += 16)
                {
                    CopyPixelGroupLeft(raw, red, green, blue, rgbOutput, rawOutput, rowOffset, outRowOffset, row, col, pattern);
                }
                for (; col < width - 7; col += 8)
                {
                    CopyPixelGroupRight(raw, red, green, blue, rgbOutput, rawOutput, rowOffset, outRowOffset, row, col, pattern);
                }
                for (; col < width; col++)
                {
                    int index = rowOffset + col;
                    int outIndex = outRowOffset + col * 3;
                    // ExtractTwoBits maps the position and pattern to channel, and the raw sample
                    // lands at byte 2 - channel of the pixel. Channel 0 fills the red slot, 1 the
                    // green and 2 the blue, matching the blue-green-red order of rgbOutput; the
                    // other two rawOutput bytes of the pixel are left as they were.
                    uint channel = ExtractTwoBits(row, col, pattern);
                    rawOutput[outIndex + 2 - (long)channel] = raw[index];
                    rgbOutput[outIndex] = blue[index];
                    rgbOutput[outIndex + 1] = green[index];
                    rgbOutput[outIndex + 2] = red[index];
                }
            }
        }

        /// <summary>
        /// DecodeTileBlock calls this for widths of 32 or more. Groups of 32 run while col + 32
        /// &lt;= width, then at most one 16-group, then up to 15 single pixels; there is no 8-pixel
        /// stage. For width 50: a 32-group at 0, a 16-group at 32 (32 &lt; 35), then singles 48 and
        /// 49.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private unsafe void DecodeTileRows(int width, int height, byte* raw, byte* red, byte* green, byte* blue, byte* rgbOutput, byte* rawOutput, uint pattern)
        {
            int stride = width * 3;
            int groupSize = 32;
            for (int row = 0; row < height; row++)
            {
                int rowOffset = row * width;
                int outRowOffset = row * stride;
                int col = 0;
                for (; col < width - groupSize + 1; col += groupSize)
                {
                    CopyPixelGroupCenter(raw, red, green, blue, rgbOutput, rawOutput, rowOffset, outRowOffset, row, col, pattern);
                }
                for (; col < width - 15; col += 16)
                {
                    CopyPixelGroupLeft(raw, red, green, blue, rgbOutput, rawOutput, rowOffset, outRowOffset, row, col, pattern);
                }
                // The leftover columns go one at a time with the same per-pixel writes as the
                // group helpers.
                for (; col < width; col++)
                {
                    int index = rowOffset + col;
                    int outIndex = outRowOffset + col * 3;
                    uint channel = ExtractTwoBits(row, col, pattern);
                    rawOutput[outIndex + 2 - (long)channel] = raw[index];
                    rgbOutput[outIndex] = blue[index];
                    rgbOutput[outIndex + 1] = green[index];
                    rgbOutput[outIndex + 2] = red[index];
                }
            }
        }

        /// <summary>
        /// Handles the 16 pixels starting at col. Nothing here checks bounds, so the caller must
        /// keep col + 16 within the row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private unsafe void CopyPixelGroupLeft(byte* raw, byte* red, byte* green, byte* blue, byte* rgbOutput, byte* rawOutput, int rowOffset, int outRowOffset, int row, int col, uint pattern)
        {
            for (int offset = 0; offset < 16; offset++)
            {
                int index = rowOffset + col + offset;
                int outIndex = outRowOffset + (col + offset) * 3;
                uint channel = ExtractTwoBits(row, col + offset, pattern);
                rawOutput[outIndex + 2 - (long)channel] = raw[index];
                rgbOutput[outIndex] = blue[index];
                rgbOutput[outIndex + 1] = green[index];
                rgbOutput[outIndex + 2] = red[index];
            }
        }

        /// <summary>
        /// Handles the 8 pixels starting at col. The caller must keep col + 8 within the row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private unsafe void CopyPixelGroupRight(byte* raw, byte* red, byte* green, byte* blue, byte* rgbOutput, byte* rawOutput, int rowOffset, int outRowOffset, int row, int col, uint pattern)
        {
            for (int offset = 0; offset < 8; offset++)
            {
                int index = rowOffset + col + offset;
                int outIndex = outRowOffset + (col + offset) * 3;
                uint channel = ExtractTwoBits(row, col + offset, pattern);
                rawOutput[outIndex + 2 - (long)channel] = raw[index];
                rgbOutput[outIndex] = blue[index];
                rgbOutput[outIndex + 1] = green[index];
                rgbOutput[outIndex + 2] = red[index];
            }
        }

        /// <summary>
        /// Handles the 32 pixels starting at col. The caller must keep col + 32 within the row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private unsafe void CopyPixelGroupCenter(byte* raw, byte* red, byte* green, byte* blue, byte* rgbOutput, byte* rawOutput, int rowOffset, int outRowOffset, int row, int col, uint pattern)
        {
            for (int offset = 0; offset < 32; offset++)
            {
                int index = rowOffset + col + offset;
                int outIndex = outRowOffset + (col + offset) * 3;
                uint channel = ExtractTwoBits(row, col + offset, pattern);
                rawOutput[outIndex + 2 - (long)channel] = raw[index];
                rgbOutput[outIndex] = blue[index];
                rgbOutput[outIndex + 1] = green[index];
                rgbOutput[outIndex + 2] = red[index];
            }
        }

        /// <summary>
        /// Does only the raw scatter of DecodeTileBlock, for every pixel, without touching the
        /// colour planes. rawOutput keeps its three-byte stride, and only one byte per pixel is
        /// written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private unsafe void ComputePixelIndex(int width, int height, byte* raw, byte* rawOutput, uint pattern)
        {
            int stride = width * 3;
            for (int row = 0; row < height; row++)
            {
                int rowOffset = row * width;
                int outRowOffset = row * stride;
                for (int col = 0; col < width; col++)
                {
                    int index = rowOffset + col;
                    int outIndex = outRowOffset + col * 3;
                    uint channel = ExtractTwoBits(row, col, pattern);
                    rawOutput[outIndex + 2 - (long)channel] = raw[index];
                }
            }
        }

        /// <summary>
        /// At any exportCheck index other than 5, trimCheck is disabled and the handler stops. Only
        /// index 5 enables trimCheck and moves focus to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnPanelStateChanged(System.Object sender, System.EventArgs e)
        {
            if (GetComboSelectedIndex(exportCheck) != 5)
            {
                SetControlEnabled(trimCheck, false);
                return;
            }
            // The trim option is re-enabled before FocusControl acts on it.
            SetControlEnabled(trimCheck, true);
            FocusControl(trimCheck);
        }
            /// <summary>
        /// Bilinear RGGB interpolation of one row of 8-bit mosaic into the three planes; edge
        /// pixels copy their nearest neighbours.
        /// </summary>
        private sealed class BayerDemosaicer
        {
            /// <summary>
            /// The row length in samples, which is also the index step between vertically adjacent
            /// pixels.
            /// </summary>
            public int width;
            /// <summary>
            /// Treated as the last valid column: right-hand neighbours are used only while col is
            /// below it, and the right-edge branches fire when col equals it.
            /// </summary>
            public int width_minus_1;
            /// <summary>
            /// Treated as the last valid row: down neighbours and the bottom-edge branches depend
            /// on it the same way.
            /// </summary>
            public int height_minus_1;
            /// <summary>
            /// All four buffers are indexed row * width + col. Demosaic writes the three colour
            /// planes and only reads raw_p.
            /// </summary>
            public unsafe byte* red_p;
            public unsafe byte* raw_p;
            public unsafe byte* green_p;
            public unsafe byte* blue_p;

            /// <summary>
            /// Fills all three planes for one row. The parity of row and column picks the site:
            /// even/even is red, odd/odd is blue, mixed is green. The site's own sample is copied,
            /// and the other two channels come from neighbours.
            /// </summary>
            internal unsafe void Demosaic(int row)
            {
            int rowOffset = row * width;
            bool evenRow = (row & 1) == 0;
            for (int col = 0; col < width; col++)
            {
                int index = rowOffset + col;
                bool evenCol = (col & 1) == 0;
                // Each neighbour index falls back to the centre index when it would leave the
                // image, so border pixels stay inside raw_p; at row 0, for example, every
                // up-neighbour equals index.
                int upLeft = row > 0 && col > 0 ? index - width - 1 : index;
                int up = row > 0 ? index - width : index;
                int upRight = row > 0 && col < width_minus_1 ? index - width + 1 : index;
                int left = col > 0 ? index - 1 : index;
                int right = col < width_minus_1 ? index + 1 : index;
                int downLeft = row < height_minus_1 && col > 0 ? index + width - 1 : index;
                int down = row < height_minus_1 ? index + width : index;
                int downRight = row < height_minus_1 && col < width_minus_1 ? index + width + 1 : index;

                if (evenRow && evenCol)
                {
                    // On the first row or column the up and left neighbours are clamped, so blue
                    // and green are copied from the down-right and right samples instead of
                    // averaged.
                    if (row == 0 || col == 0)
                    {
                        blue_p[index] = raw_p[downRight];
                        green_p[index] = raw_p[right];
                    }
                    else
                    {
                        // Four bytes sum to at most 1020 as an int, and >> 2 brings that back into
                        // 0–255, so the byte cast loses nothing; 100, 104, 96 and 101 give 401 >>
                        // 2 = 100. On the last row or column this branch still runs, and the
                        // clamped indices repeat centre or edge samples in the average.
                        blue_p[index] = (byte)((raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight]) >> 2);
                        green_p[index] = (byte)((raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right]) >> 2);
                    }
                    red_p[index] = raw_p[index];
                }
                else if (evenRow)
                {
                    // Green on a red row has red neighbours to the left and right and blue ones
                    // above and below. At the top row or last column one of each pair is missing,
                    // so a single sample is copied.
                    if (row == 0 || col == width_minus_1)
                    {
                        red_p[index] = raw_p[left];
                        green_p[index] = raw_p[index];
                        blue_p[index] = raw_p[down];
                    }
                    else
                    {
                        // >> 1 halves the sum and rounds down, so 200 and 203 give 201.
                        red_p[index] = (byte)((raw_p[left] + raw_p[right]) >> 1);
                        green_p[index] = raw_p[index];
                        blue_p[index] = (byte)((raw_p[up] + raw_p[down]) >> 1);
                    }
                }
                else if (evenCol)
                {
                    // Green on a blue row swaps the roles: red lies above and below, blue left and
                    // right. The last row or first column copies one sample of each.
                    if (row == height_minus_1 || col == 0)
                    {
                        red_p[index] = raw_p[up];
                        green_p[index] = raw_p[index];
                        blue_p[index] = raw_p[right];
                    }
                    else
                    {
                        red_p[index] = (byte)((raw_p[up] + raw_p[down]) >> 1);
                        green_p[index] = raw_p[index];
                        blue_p[index] = (byte)((raw_p[left] + raw_p[right]) >> 1);
                    }
                }
                else
                {
                    // At a blue site, red lies on the diagonals and green on the four sides. The
                    // odd row and column mean the up-left and left samples always exist, so the
                    // bottom and right edges copy those.
                    if (row == height_minus_1 || col == width_minus_1)
                    {
                        red_p[index] = raw_p[upLeft];
                        green_p[index] = raw_p[left];
                        blue_p[index] = raw_p[index];
                    }
                    else
                    {
                        red_p[index] = (byte)((raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight]) >> 2);
                        green_p[index] = (byte)((raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right]) >> 2);
                        blue_p[index] = raw_p[index];
                    }
                }
            }
            }
        }
    }
}
