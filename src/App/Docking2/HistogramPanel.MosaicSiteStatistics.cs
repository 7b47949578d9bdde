/*
 * Splits an image's pixels into four byte masks, one per site of a 2x2 colour filter cell, then
 * builds an AForge ImageStatistics object from the image and each mask. The offset's row and
 * column parity anchors the cell, and the pattern picks which corner holds red. The two green
 * sites are told apart by whether they share red's row or red's column. Pattern 4 instead sets
 * every pixel in all four masks.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using AForge.Imaging;
using WeifenLuo.WinFormsUI.Docking;
using Point = System.Drawing.Point;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Computes statistics for the four sites of a 2x2 colour filter mosaic.
        /// Patterns 0 to 3 place the red site at a different corner of the 2x2 cell;
        /// pattern 4 uses every pixel for all four results.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputeRegionStatistics(Bitmap image, int pattern, Point offset, int reserved,
            out ImageStatistics redStats, out ImageStatistics greenRedRowStats,
            out ImageStatistics greenBlueRowStats, out ImageStatistics blueStats)
        {
            // Masks are indexed [row, column], height first, to match the image's layout. They
            // start all zero, so a pixel that is never set below is left out of that site's
            // statistics.
            byte[,] redMask = new byte[GetImageHeight(image), GetImageWidth(image)];
            byte[,] greenRedRowMask = new byte[GetImageHeight(image), GetImageWidth(image)];
            byte[,] greenBlueRowMask = new byte[GetImageHeight(image), GetImageWidth(image)];
            byte[,] blueMask = new byte[GetImageHeight(image), GetImageWidth(image)];

            if (image == null)
            {
                redStats = null;
                greenRedRowStats = null;
                greenBlueRowStats = null;
                blueStats = null;
                return;
            }

            // The C# remainder keeps the sign, so a negative odd coordinate gives -1 and makes
            // validOffset false. In that case, or for a pattern outside 0 to 4, no mask is set and
            // all four stay zero.
            int rowParity = offset.Y % 2;
            int columnParity = offset.X % 2;
            bool validOffset = (rowParity == 0 || rowParity == 1) && (columnParity == 0 || columnParity == 1);

            if (pattern == 4)
            {
                for (int row = 0; row < GetImageHeight(image); row++)
                {
                    for (int column = 0; column < GetImageWidth(image); column++)
                    {
                        SetMaskPixel(redMask, row, column, 1);
                        SetMaskPixel(greenRedRowMask, row, column, 1);
                        SetMaskPixel(greenBlueRowMask, row, column, 1);
                        SetMaskPixel(blueMask, row, column, 1);
                    }
                }
            }
            else if (pattern >= 0 && pattern <= 3 && validOffset)
            {
                // Whether the red site lies on the offset's row / column parity.
                bool redOnOffsetRow = pattern == 0 || pattern == 2;
                // Pattern 0 puts red on the offset row and offset column, 1 on neither, 2 on the
                // offset row only, and 3 on the offset column only.
                bool redOnOffsetColumn = pattern == 0 || pattern == 3;

                for (int row = 0; row < GetImageHeight(image); row++)
                {
                    for (int column = 0; column < GetImageWidth(image); column++)
                    {
                        bool onOffsetRow = row % 2 == rowParity;
                        bool onOffsetColumn = column % 2 == columnParity;
                        // Example with offset (0,0) and pattern 1: pixel (1,1) is red, (1,0)
                        // shares red's row, (0,1) shares red's column, and (0,0) is blue.
                        bool isRedRow = onOffsetRow == redOnOffsetRow;
                        bool isRedColumn = onOffsetColumn == redOnOffsetColumn;

                        // The if/else chain puts each pixel into exactly one of the four masks.
                        if (isRedRow && isRedColumn)
                        {
                            SetMaskPixel(redMask, row, column, 1);
                        }
                        else if (isRedRow)
                        {
                            SetMaskPixel(greenRedRowMask, row, column, 1);
                        }
                        else if (isRedColumn)
                        {
                            SetMaskPixel(greenBlueRowMask, row, column, 1);
                        }
                        else
                        {
                            SetMaskPixel(blueMask, row, column, 1);
                        }
                    }
                }
            }

            // With pattern 4 all four masks are the same, so the four results cover the same
            // pixels.
            redStats = new ImageStatistics(image, redMask);
            greenRedRowStats = new ImageStatistics(image, greenRedRowMask);
            greenBlueRowStats = new ImageStatistics(image, greenBlueRowMask);
            blueStats = new ImageStatistics(image, blueMask);
        }
    }
}
