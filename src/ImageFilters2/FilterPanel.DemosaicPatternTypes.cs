/*
 * Rebuilds full red, green and blue planes from a single-channel Bayer mosaic, one row per call,
 * for three different 2×2 colour layouts. Each nested class reads raw_p, laid out row-major with
 * stride width, and writes all three colour values for every pixel of row h into red_p, green_p
 * and blue_p at the same offset. The size fields and all four pointers must be set before
 * InterpolateRow runs, and h must lie between 0 and height_minus_1. Interior pixels average the
 * nearest samples of each missing colour, while border pixels copy a single neighbour.
 */
using AForge.Imaging.Filters;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;


namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {

        /// <summary>
        /// Row interpolation for a sensor whose even rows start green, red and odd rows blue, green.
        /// </summary>
        private sealed partial class DemosaicPatternA
        {
            /// <summary>
            /// Walks row h column by column and picks the pixel's colour from the parities of h and
            /// j. Here green sits where both parities match, red at even row and odd column, and
            /// blue at odd row and even column. Each call writes only row h of the output planes.
            /// </summary>
            internal unsafe void InterpolateRow(int h)
            {
                // o is the flat index of (h, j); for example, width 640, h 3 and j 5 give 3 * 640
                // + 5 = 1925.
                int rowStart = h * width;
                bool evenRow = (h & 1) == 0;

                for (int j = 0; j < width; j++)
                {
                    int o = rowStart + j;
                    bool evenCol = (j & 1) == 0;

                    // Each neighbour index falls back to o itself when the neighbour would lie
                    // outside the image, so no index leaves the image; up is o - width and down is
                    // o + width.
                    int upLeft = h > 0 && j > 0 ? o - width - 1 : o;
                    int up = h > 0 ? o - width : o;
                    int upRight = h > 0 && j < width_minus_1 ? o - width + 1 : o;
                    int left = j > 0 ? o - 1 : o;
                    int right = j < width_minus_1 ? o + 1 : o;
                    int downLeft = h < height_minus_1 && j > 0 ? o + width - 1 : o;
                    int down = h < height_minus_1 ? o + width : o;
                    int downRight = h < height_minus_1 && j < width_minus_1 ? o + width + 1 : o;

                    if (evenRow && evenCol) {
                        // green on a red row
                        if (h == 0 || j == 0) {
                            red_p[o] = raw_p[right];
                            green_p[o] = raw_p[o];
                            blue_p[o] = raw_p[down];
                        } else {
                            // The addition happens in int before the shift, because + binds
                            // tighter than >>, so the sum cannot wrap; left 200 and right 101 give
                            // 301 >> 1 = 150, truncated.
                            red_p[o] = (byte)(raw_p[left] + raw_p[right] >> 1);
                            green_p[o] = raw_p[o];
                            blue_p[o] = (byte)(raw_p[up] + raw_p[down] >> 1);
                        }
                    } else if (evenRow) {
                        // red
                        if (h == 0 || j == width_minus_1) {
                            red_p[o] = raw_p[o];
                            green_p[o] = raw_p[left];
                            blue_p[o] = raw_p[downLeft];
                        } else {
                            red_p[o] = raw_p[o];
                            // Four bytes sum to at most 1020, and >> 2 brings that back to 255 at
                            // most, so the byte cast cannot wrap; for example, 100, 120, 110 and
                            // 130 give 460 >> 2 = 115.
                            green_p[o] = (byte)(raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right] >> 2);
                            // At a red site the four diagonal neighbours are the nearest blue
                            // samples in this layout.
                            blue_p[o] = (byte)(raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight] >> 2);
                        }
                    } else if (evenCol) {
                        // blue
                        if (h == height_minus_1 || j == 0) {
                            red_p[o] = raw_p[upRight];
                            green_p[o] = raw_p[right];
                            blue_p[o] = raw_p[o];
                        } else {
                            red_p[o] = (byte)(raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight] >> 2);
                            green_p[o] = (byte)(raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right] >> 2);
                            blue_p[o] = raw_p[o];
                        }
                    } else {
                        // green on a blue row
                        if (h == height_minus_1 || j == width_minus_1) {
                            red_p[o] = raw_p[up];
                            green_p[o] = raw_p[o];
                            blue_p[o] = raw_p[left];
                        } else {
                            // On a blue row the red samples lie above and below and the blue ones
                            // left and right, the reverse of the even-row green case.
                            red_p[o] = (byte)(raw_p[up] + raw_p[down] >> 1);
                            green_p[o] = raw_p[o];
                            blue_p[o] = (byte)(raw_p[left] + raw_p[right] >> 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row interpolation for a sensor whose even rows start green, blue and odd rows red, green.
        /// </summary>
        private sealed class DemosaicPatternB
        {
            /// <summary>
            /// Row length in pixels, which is also the stride between vertically adjacent samples
            /// in all four buffers.
            /// </summary>
            public int width;
            /// <summary>
            /// Compared against j and h to detect the right and bottom borders.
            /// </summary>
            public int width_minus_1;
            public int height_minus_1;
            public unsafe byte* red_p;
            /// <summary>
            /// Source mosaic with one byte per pixel; it is only read here.
            /// </summary>
            public unsafe byte* raw_p;
            /// <summary>
            /// The output planes use the same size and layout as raw_p and are written only at
            /// index o.
            /// </summary>
            public unsafe byte* green_p;
            public unsafe byte* blue_p;

            /// <summary>
            /// Uses the same traversal and neighbour clamping as DemosaicPatternA with red and blue
            /// swapped: blue at even row and odd column, red at odd row and even column.
            /// </summary>
            internal unsafe void InterpolateRow(int h)
            {
                int rowStart = h * width;
                bool evenRow = (h & 1) == 0;

                for (int j = 0; j < width; j++)
                {
                    int o = rowStart + j;
                    bool evenCol = (j & 1) == 0;

                    int upLeft = h > 0 && j > 0 ? o - width - 1 : o;
                    int up = h > 0 ? o - width : o;
                    int upRight = h > 0 && j < width_minus_1 ? o - width + 1 : o;
                    int left = j > 0 ? o - 1 : o;
                    int right = j < width_minus_1 ? o + 1 : o;
                    int downLeft = h < height_minus_1 && j > 0 ? o + width - 1 : o;
                    int down = h < height_minus_1 ? o + width : o;
                    int downRight = h < height_minus_1 && j < width_minus_1 ? o + width + 1 : o;

                    if (evenRow && evenCol) {
                        // green on a blue row
                        if (h == 0 || j == 0) {
                            red_p[o] = raw_p[down];
                            green_p[o] = raw_p[o];
                            blue_p[o] = raw_p[right];
                        } else {
                            red_p[o] = (byte)(raw_p[up] + raw_p[down] >> 1);
                            green_p[o] = raw_p[o];
                            blue_p[o] = (byte)(raw_p[left] + raw_p[right] >> 1);
                        }
                    } else if (evenRow) {
                        // blue
                        if (h == 0 || j == width_minus_1) {
                            blue_p[o] = raw_p[o];
                            green_p[o] = raw_p[left];
                            red_p[o] = raw_p[downLeft];
                        } else {
                            blue_p[o] = raw_p[o];
                            green_p[o] = (byte)(raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right] >> 2);
                            red_p[o] = (byte)(raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight] >> 2);
                        }
                    } else if (evenCol) {
                        // red
                        if (h == height_minus_1 || j == 0) {
                            blue_p[o] = raw_p[upRight];
                            green_p[o] = raw_p[right];
                            red_p[o] = raw_p[o];
                        } else {
                            blue_p[o] = (byte)(raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight] >> 2);
                            green_p[o] = (byte)(raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right] >> 2);
                            red_p[o] = raw_p[o];
                        }
                    } else {
                        // green on a red row
                        if (h == height_minus_1 || j == width_minus_1) {
                            blue_p[o] = raw_p[up];
                            green_p[o] = raw_p[o];
                            red_p[o] = raw_p[left];
                        } else {
                            // On a red row the blue samples lie above and below and the red ones
                            // left and right.
                            blue_p[o] = (byte)(raw_p[up] + raw_p[down] >> 1);
                            green_p[o] = raw_p[o];
                            red_p[o] = (byte)(raw_p[left] + raw_p[right] >> 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row interpolation for a sensor whose even rows start blue, green and odd rows green, red.
        /// </summary>
        private sealed partial class DecodeState
        {
            /// <summary>
            /// Same meanings as the fields of DemosaicPatternB: row length and stride, border
            /// limits, the read-only mosaic and three output planes.
            /// </summary>
            public int width;
            public int width_minus_1;
            public int height_minus_1;
            public unsafe byte* red_p;
            public unsafe byte* raw_p;
            public unsafe byte* green_p;
            public unsafe byte* blue_p;

            /// <summary>
            /// Here blue lies at even row and even column and red at odd row and odd column, so
            /// both green cases fall on mixed parities.
            /// </summary>
            internal unsafe void InterpolateRow(int h)
            {
                int rowStart = h * width;
                bool evenRow = (h & 1) == 0;

                for (int j = 0; j < width; j++)
                {
                    int o = rowStart + j;
                    bool evenCol = (j & 1) == 0;

                    int upLeft = h > 0 && j > 0 ? o - width - 1 : o;
                    int up = h > 0 ? o - width : o;
                    int upRight = h > 0 && j < width_minus_1 ? o - width + 1 : o;
                    int left = j > 0 ? o - 1 : o;
                    int right = j < width_minus_1 ? o + 1 : o;
                    int downLeft = h < height_minus_1 && j > 0 ? o + width - 1 : o;
                    int down = h < height_minus_1 ? o + width : o;
                    int downRight = h < height_minus_1 && j < width_minus_1 ? o + width + 1 : o;

                    if (evenRow && evenCol) {
                        // blue
                        if (h == 0 || j == 0) {
                            red_p[o] = raw_p[downRight];
                            green_p[o] = raw_p[right];
                            blue_p[o] = raw_p[o];
                        } else {
                            red_p[o] = (byte)(raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight] >> 2);
                            green_p[o] = (byte)(raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right] >> 2);
                            blue_p[o] = raw_p[o];
                        }
                    } else if (evenRow) {
                        // green on a blue row
                        if (h == 0 || j == width_minus_1) {
                            blue_p[o] = raw_p[left];
                            green_p[o] = raw_p[o];
                            red_p[o] = raw_p[down];
                        } else {
                            blue_p[o] = (byte)(raw_p[left] + raw_p[right] >> 1);
                            green_p[o] = raw_p[o];
                            red_p[o] = (byte)(raw_p[up] + raw_p[down] >> 1);
                        }
                    } else if (evenCol) {
                        // green on a red row
                        if (h == height_minus_1 || j == 0) {
                            blue_p[o] = raw_p[up];
                            green_p[o] = raw_p[o];
                            red_p[o] = raw_p[right];
                        } else {
                            blue_p[o] = (byte)(raw_p[up] + raw_p[down] >> 1);
                            green_p[o] = raw_p[o];
                            red_p[o] = (byte)(raw_p[left] + raw_p[right] >> 1);
                        }
                    } else {
                        // red
                        if (h == height_minus_1 || j == width_minus_1) {
                            blue_p[o] = raw_p[upLeft];
                            green_p[o] = raw_p[left];
                            red_p[o] = raw_p[o];
                        } else {
                            // At an interior red site, blue is the mean of the four diagonals and
                            // green the mean of the four direct neighbours.
                            blue_p[o] = (byte)(raw_p[upLeft] + raw_p[upRight] + raw_p[downLeft] + raw_p[downRight] >> 2);
                            green_p[o] = (byte)(raw_p[up] + raw_p[down] + raw_p[left] + raw_p[right] >> 2);
                            red_p[o] = raw_p[o];
                        }
                    }
                }
            }
        }
    }
}
