/*
 * Computes per-channel histograms and summary statistics of a raw mosaic image and shows them in
 * the panel. ComputeStatistics builds one byte mask per color channel, choosing pixels by a 2x2
 * mosaic layout and offset or, for layout 4, taking every pixel, then runs AForge ImageStatistics
 * once per mask. Each channel's gray histogram spans 2^j levels and is folded into 256 bins for
 * plotting. Its mean, standard deviation, median, minimum and maximum are written to labels. A
 * hash of the inputs is kept in PendingCount, so a repeated call returns before any masking work.
 */
using AForge.Imaging;
using System.Drawing;

namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ComputeStatistics(Bitmap e, int h, Point i, int j)
        {
            // A null image clears the display and the repeat key, and leaves the previous
            // statistics untouched.
            if (e == null)
            {
                SetBitmap(null);
                return;
            }

            // Masks are indexed [row, column] and start all zero, and a pixel counts for a channel
            // only where its mask entry is set to 1. If h is outside 0 to 4, or an offset parity
            // is negative, no entry is set and all three masks stay zero.
            byte[,] redMask = new byte[GetImageHeight(e), GetImageWidth(e)];
            byte[,] greenMask = new byte[GetImageHeight(e), GetImageWidth(e)];
            byte[,] blueMask = new byte[GetImageHeight(e), GetImageWidth(e)];

            // The depth is capped at 16 bits, so the binning loop below runs over at most 65536
            // histogram entries.
            if (j > 16)
            {
                j = 16;
            }

            // exportMode and IsLive are set before the repeat check, so they update even when the
            // rest of the call is skipped.
            exportMode = j;
            IsLive = true;

            // The same bitmap with the same layout, offset and depth is not analysed twice. This is
            // keyed on hash codes only, so a different call whose key matches is skipped too.
            if (PendingCount == new { e, h, i, j }.GetHashCode())
            {
                return;
            }

            PendingCount = new { e, h, i, j }.GetHashCode();
            SetCaptureEnabled(this, true);

            // For a negative odd coordinate, % yields -1, which fails the parity test below so
            // neither mask branch runs.
            int colParity = i.X % 2;
            int rowParity = i.Y % 2;

            if (h == 4)
            {
                // every pixel counts for all three channels
                for (int row = 0; row < GetImageHeight(e); row++)
                {
                    for (int col = 0; col < GetImageWidth(e); col++)
                    {
                        SetMaskValue(redMask, row, col, 1);
                        SetMaskValue(greenMask, row, col, 1);
                        SetMaskValue(blueMask, row, col, 1);
                    }
                }
            }
            else if (h >= 0 && h <= 3
                && (colParity == 0 || colParity == 1)
                && (rowParity == 0 || rowParity == 1))
            {
                // position of the red cell inside the 2x2 mosaic tile
                int redRow = (h == 0 || h == 2) ? rowParity : 1 - rowParity;
                // Example: h = 1 with offset (1, 0) gives colParity 1 and rowParity 0, so redRow =
                // 1 and redCol = 0. Red then sits on odd rows and even columns, blue on even rows
                // and odd columns, and the remaining two cells of each tile are green.
                int redCol = (h == 0 || h == 3) ? colParity : 1 - colParity;

                for (int row = 0; row < GetImageHeight(e); row++)
                {
                    for (int col = 0; col < GetImageWidth(e); col++)
                    {
                        bool onRedRow = row % 2 == redRow;
                        bool onRedCol = col % 2 == redCol;

                        // A pixel on both the red row and the red column is red, on neither is
                        // blue, and on exactly one is green, which gives two green cells per tile.
                        if (onRedRow && onRedCol)
                        {
                            SetMaskValue(redMask, row, col, 1);
                        }
                        else if (!onRedRow && !onRedCol)
                        {
                            SetMaskValue(blueMask, row, col, 1);
                        }
                        else
                        {
                            SetMaskValue(greenMask, row, col, 1);
                        }
                    }
                }
            }

            // The three statistics objects are kept in fields and read again below for the plots
            // and labels.
            nameBox = new ImageStatistics(e, redMask);
            emailBox = new ImageStatistics(e, greenMask);
            phoneBox = new ImageStatistics(e, blueMask);
            // Capture is switched back off only after all three statistics objects are built,
            // bracketing the work that started before the masks were filled.
            SetCaptureEnabled(this, false);

            SetPlotColor(ValueSource, ChannelColors[0]);
            SetPlotColor(autoHideCheckBox, ChannelColors[1]);
            SetPlotColor(channelSwatch, ChannelColors[2]);

            // Fresh arrays are made on each call, so bins from a previous image never add up with
            // the new ones.
            firstSample = new long[256];
            rawValues = new long[256];
            baseValues = new long[256];

            int count = (int)Power(2d, j);
            for (int k = 0; k < count; k++)
            {
                // Shifting by j - 8 folds 2^j levels into 256 bins. With j = 16 the shift is 8, so
                // levels 0 to 255 sum into bin 0 and level 300 goes to bin 1. With j = 8 the shift
                // is 0 and bins match levels one to one.
                firstSample[k >> j - 8] += ((long[])GetHistogramValues(GetGrayHistogram(nameBox)))[k];
                rawValues[k >> j - 8] += ((long[])GetHistogramValues(GetGrayHistogram(emailBox)))[k];
                baseValues[k >> j - 8] += ((long[])GetHistogramValues(GetGrayHistogram(phoneBox)))[k];
            }

            SetDataArray(ValueSource, firstSample);
            // Mean and standard deviation use the looked-up format string, while median, minimum
            // and maximum are printed with default formatting.
            SetControlText(RowOneValue, GetHistogramMean(GetGrayHistogram(nameBox)).ToString((string)LookupString(157784)));
            SetControlText(AltRowFourValue, GetHistogramStdDev(GetGrayHistogram(nameBox)).ToString((string)LookupString(157784)));
            // ShowRatio receives only the first channel's mean and standard deviation.
            ShowRatio(GetHistogramMean(GetGrayHistogram(nameBox)), GetHistogramStdDev(GetGrayHistogram(nameBox)));
            SetControlText(RowTwoValue, GetHistogramMedian(GetGrayHistogram(nameBox)).ToString());
            SetControlText(RowThreeValue, GetHistogramMinimum(GetGrayHistogram(nameBox)).ToString());
            SetControlText(RowFourValue, GetHistogramMaximum(GetGrayHistogram(nameBox)).ToString());

            SetDataArray(autoHideCheckBox, rawValues);
            SetControlText(blueMeanLabel, GetHistogramMean(GetGrayHistogram(emailBox)).ToString((string)LookupString(157784)));
            SetControlText(eighthPanel, GetHistogramStdDev(GetGrayHistogram(emailBox)).ToString((string)LookupString(157784)));
            SetControlText(checkBox, GetHistogramMedian(GetGrayHistogram(emailBox)).ToString());
            SetControlText(categoryBox, GetHistogramMinimum(GetGrayHistogram(emailBox)).ToString());
            SetControlText(headerLabel01, GetHistogramMaximum(GetGrayHistogram(emailBox)).ToString());

            SetDataArray(channelSwatch, baseValues);
            SetControlText(cancelButton, GetHistogramMean(GetGrayHistogram(phoneBox)).ToString((string)LookupString(157784)));
            SetControlText(countLabel, GetHistogramStdDev(GetGrayHistogram(phoneBox)).ToString((string)LookupString(157784)));
            SetControlText(minimumLabel, GetHistogramMedian(GetGrayHistogram(phoneBox)).ToString());
            SetControlText(meanLabel, GetHistogramMinimum(GetGrayHistogram(phoneBox)).ToString());
            SetControlText(groupLabel, GetHistogramMaximum(GetGrayHistogram(phoneBox)).ToString());

            // This list shows the second and third plots along with a run of labels. ValueSource
            // is not among them.
            SetControlVisible(autoHideCheckBox, true);
            SetControlVisible(blueMeanLabel, true);
            SetControlVisible(alphaMeanLabel, true);
            SetControlVisible(eighthPanel, true);
            SetControlVisible(cursorLabel, true);
            SetControlVisible(checkBox, true);
            SetControlVisible(firstNameBox, true);
            SetControlVisible(categoryBox, true);
            SetControlVisible(codeBox, true);
            SetControlVisible(headerLabel01, true);
            SetControlVisible(endLabel, true);
            SetControlVisible(axisLabel, true);
            SetControlVisible(firstPanel, true);
            SetControlVisible(blueRowLabel, true);
            SetControlVisible(alphaRowLabel, true);
            SetControlVisible(approvalBox, true);
            SetControlVisible(channelSwatch, true);
            SetControlVisible(captionLabel01, true);
            SetControlVisible(percentileLabel, true);
            SetControlVisible(batchLabel, true);
            SetControlVisible(modeLabel, true);
            SetControlVisible(medianLabel, true);
            SetControlVisible(cancelButton, true);
            SetControlVisible(countLabel, true);
            SetControlVisible(minimumLabel, true);
            SetControlVisible(meanLabel, true);
            SetControlVisible(groupLabel, true);
            SetControlVisible(insuranceBox, true);
            SetControlVisible(freightBox, true);
            SetControlVisible(grandTotalBox, true);
            SetControlVisible(formatLabel, true);
            SetControlVisible(deviationLabel, true);
            SetControlVisible(discountBox, true);
        }
    }
}
