/*
 * Splits an image into red, green and blue pixel sets for a colour-filter mosaic and returns
 * AForge statistics for each set. The three byte masks share the image's height-by-width shape; a
 * cell set to 1 puts that pixel in the matching channel. All masks are filled before the three
 * ImageStatistics objects are built from them.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

using WeifenLuo.WinFormsUI.Docking;
using AForge.Imaging;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputeStatistics(Bitmap image, int runmode, Point selected, int zoom, out ImageStatistics selectedStats, out ImageStatistics selectedStats2, out ImageStatistics selectedStats3)
        {
            // Masks are indexed [row, column], so height comes first.
            byte[,] redMask = new byte[GetImageHeight(image), GetImageWidth(image)];
            byte[,] greenMask = new byte[GetImageHeight(image), GetImageWidth(image)];
            byte[,] blueMask = new byte[GetImageHeight(image), GetImageWidth(image)];

            if (image == null)
            {
                selectedStats3 = null;
                selectedStats = null;
                selectedStats2 = null;
                return;
            }

            int columnPhase = selected.X % 2;
            int rowPhase = selected.Y % 2;
            // C# remainder keeps the sign, so a negative X or Y gives -1 here and the mosaic
            // branch is skipped, leaving all three masks empty.
            bool phaseValid = columnPhase >= 0 && rowPhase >= 0;

            // Runmode values outside 0 to 4 set no mask cells.
            if (runmode == 4)
            {
                // Every pixel contributes to all three channels.
                for (int row = 0; row < GetImageHeight(image); ++row)
                {
                    for (int column = 0; column < GetImageWidth(image); ++column)
                    {
                        SetMaskCell(redMask, row, column, 1);
                        SetMaskCell(greenMask, row, column, 1);
                        SetMaskCell(blueMask, row, column, 1);
                    }
                }
            }
            else if (runmode >= 0 && runmode <= 3 && phaseValid)
            {
                // Modes 0..3 select the 2x2 colour-filter layout; the selected point gives its phase.
                bool redOnRowPhase = runmode == 0 || runmode == 2;
                bool redOnColumnPhase = runmode == 0 || runmode == 3;

                for (int row = 0; row < GetImageHeight(image); ++row)
                {
                    for (int column = 0; column < GetImageWidth(image); ++column)
                    {
                        bool onRowPhase = row % 2 == rowPhase;
                        bool onColumnPhase = column % 2 == columnPhase;

                        // With selected (0,0) and runmode 0, pixel (0,0) is red, (1,1) blue, and
                        // (0,1) and (1,0) green; runmode 1 swaps red and blue, runmode 2 puts red
                        // at (0,1), and runmode 3 puts red at (1,0).
                        if (onRowPhase == redOnRowPhase && onColumnPhase == redOnColumnPhase)
                        {
                            SetMaskCell(redMask, row, column, 1);
                        }
                        else if (onRowPhase != redOnRowPhase && onColumnPhase != redOnColumnPhase)
                        {
                            SetMaskCell(blueMask, row, column, 1);
                        }
                        else
                        {
                            // Pixels that match the red phase in only one direction are green, so
                            // each 2x2 block holds two green cells.
                            SetMaskCell(greenMask, row, column, 1);
                        }
                    }
                }
            }

            // Each statistics object covers only the pixels whose mask cell is non-zero.
            selectedStats = new ImageStatistics(image, redMask);
            selectedStats2 = new ImageStatistics(image, greenMask);
            selectedStats3 = new ImageStatistics(image, blueMask);
        }
    }
}
