/*
 * Shows, for two histogram series, either the count at one bin or the summed count over an
 * inclusive bin range, along with that count as a percentage of a total. It passes the same
 * figures to ReportPercent or ReportRatio. The four handlers each take a RangeEventArgs and differ
 * only in which controls they fill and which series index, 1 or 2, they read. Each picks its data
 * source in the same order: a row from GetHistogramRow, then the rawValues or baseValues arrays
 * when HasData is set, then histograms taken from detailSeries. A position of -1 clears the
 * single-bin readout.
 */
using App.Ranges;

namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// Fills axisLabel, firstPanel and firstPercentLabel for the bin at the event's position in
        /// series 1, using the first data source that applies.
        /// </summary>
        private void UpdateFirstSeries(object sender, RangeEventArgs e)
        {
            int position = GetPosition(e);
            // A position of -1 means there is no current bin, so the three readouts are blanked
            // and FlushLog is called without reading any array.
            if (position == -1)
            {
                SetControlText(axisLabel, "");
                SetControlText(firstPanel, "");
                SetControlText(firstPercentLabel, "");
                FlushLog();
                return;
            }

            // A row is used only when the position lies inside it. A non-null row that is too
            // short does not return here, so control falls through to the HasData and detailSeries
            // sources.
            long[] row = GetHistogramRow(1);
            if (row != null && position < row.Length)
            {
                // The count goes through MaxLong with 1L before it is used as the divisor.
                long total = MaxLong(1L, GetHistogramCount(1));
                SetControlText(axisLabel, position.ToString());
                SetControlText(firstPanel, row[position].ToString());
                // Multiplying by 100f turns the long arithmetic into float arithmetic, so a count
                // of 25 out of 200 gives 12.5 rather than the 12 that long division would give.
                // The result is then formatted with the looked-up format string.
                SetControlText(firstPercentLabel, (row[position] * 100f / total).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(174948), position, row[position], total);
                return;
            }

            // Without a usable row, the rawValues array and ReadValue(1) supply the count and the
            // divisor, and a different lookup label goes to ReportPercent.
            if (HasData)
            {
                SetControlText(axisLabel, position.ToString());
                SetControlText(firstPanel, ((long[])rawValues)[position].ToString());
                SetControlText(firstPercentLabel, (((long[])rawValues)[position] * 100f / ReadValue(1)).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(177420), position, ((long[])rawValues)[position], ReadValue(1));
                return;
            }

            // With neither source available, detailSeries decides. A grayscale image reads its
            // gray histogram, anything else reads its green channel, and both divide by
            // GetPixelCount of detailSeries.
            if (IsGrayscaleImage(detailSeries))
            {
                SetControlText(axisLabel, position.ToString());
                SetControlText(firstPanel, ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position].ToString());
                SetControlText(firstPercentLabel, (((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position] * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(177160), position, ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position], GetPixelCount(detailSeries));
            }
            else
            {
                SetControlText(axisLabel, position.ToString());
                SetControlText(firstPanel, ((long[])GetHistogramValues(GetGreenChannel(detailSeries)))[position].ToString());
                SetControlText(firstPercentLabel, (((long[])GetHistogramValues(GetGreenChannel(detailSeries)))[position] * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(174948), position, ((long[])GetHistogramValues(GetGreenChannel(detailSeries)))[position], GetPixelCount(detailSeries));
            }
        }

        /// <summary>
        /// Sums series 1 over the inclusive bin range from GetMinimum2 to GetMaximum2 and shows the
        /// sum and its percentage, trying the sources in the same order as UpdateFirstSeries.
        /// </summary>
        private void AccumulateFirstSeries(object sender, RangeEventArgs e)
        {
            int minimum = GetMinimum2(e);
            int maximum = GetMaximum2(e);
            long sum = 0L;
            // The range text is written before any source is chosen, so it appears whichever
            // branch runs below.
            SetControlText(axisLabel, ConcatText(minimum.ToString(), LookupString(175694), maximum.ToString()));

            long[] row = GetHistogramRow(1);
            // Unlike the single-bin handler, any non-null row is used here, and this branch always
            // returns after setting firstPanel itself.
            if (row != null)
            {
                // The loop stops at whichever comes first, maximum or the row's end. For minimum
                // 10, maximum 300 and a 256-entry row, it adds indexes 10 through 255. If minimum
                // exceeds maximum, the sum stays 0.
                for (int index = minimum; index <= maximum && index < row.Length; index++)
                {
                    sum += row[index];
                }
                long total = MaxLong(1L, GetHistogramCount(1));
                SetControlText(firstPercentLabel, (sum * 100f / total).ToString((string)LookupString(157784)));
                SetControlText(firstPanel, sum.ToString());
                ReportRatio((string)LookupString(174948), minimum, maximum, sum, total);
                return;
            }

            // These loops have no row-length bound and run the full minimum-to-maximum range over
            // the chosen array.
            if (HasData)
            {
                for (int index = minimum; index <= maximum; index++)
                {
                    sum += ((long[])rawValues)[index];
                }
                SetControlText(firstPercentLabel, (sum * 100f / ReadValue(1)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(177420), minimum, maximum, sum, ReadValue(1));
            }
            else if (IsGrayscaleImage(detailSeries))
            {
                for (int index = minimum; index <= maximum; index++)
                {
                    sum += ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[index];
                }
                SetControlText(firstPercentLabel, (sum * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(177160), minimum, maximum, sum, GetPixelCount(detailSeries));
            }
            else
            {
                for (int index = minimum; index <= maximum; index++)
                {
                    sum += ((long[])GetHistogramValues(GetGreenChannel(detailSeries)))[index];
                }
                SetControlText(firstPercentLabel, (sum * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(174948), minimum, maximum, sum, GetPixelCount(detailSeries));
            }
            // Reached only by the three fallback branches, since the row branch has already
            // written firstPanel and returned.
            SetControlText(firstPanel, sum.ToString());
        }

        /// <summary>
        /// Same steps as UpdateFirstSeries for series 2, writing formatLabel, deviationLabel and
        /// discountBox. The fallbacks use baseValues with ReadValue(2), and non-grayscale images
        /// read the blue channel instead of green.
        /// </summary>
        private void UpdateSecondSeries(object sender, RangeEventArgs e)
        {
            int position = GetPosition(e);
            if (position == -1)
            {
                SetControlText(formatLabel, "");
                SetControlText(deviationLabel, "");
                SetControlText(discountBox, "");
                FlushLog();
                return;
            }

            // As with series 1, a row too short for the position falls through rather than
            // returning.
            long[] row = GetHistogramRow(2);
            if (row != null && position < row.Length)
            {
                long total = MaxLong(1L, GetHistogramCount(2));
                SetControlText(formatLabel, position.ToString());
                SetControlText(deviationLabel, row[position].ToString());
                SetControlText(discountBox, (row[position] * 100f / total).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(174954), position, row[position], total);
                return;
            }

            if (HasData)
            {
                SetControlText(formatLabel, position.ToString());
                SetControlText(deviationLabel, ((long[])baseValues)[position].ToString());
                SetControlText(discountBox, (((long[])baseValues)[position] * 100f / ReadValue(2)).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(177406), position, ((long[])baseValues)[position], ReadValue(2));
                return;
            }

            if (IsGrayscaleImage(detailSeries))
            {
                SetControlText(formatLabel, position.ToString());
                SetControlText(deviationLabel, ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position].ToString());
                SetControlText(discountBox, (((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position] * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(177160), position, ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position], GetPixelCount(detailSeries));
            }
            else
            {
                SetControlText(formatLabel, position.ToString());
                SetControlText(deviationLabel, ((long[])GetHistogramValues(GetBlueChannel(detailSeries)))[position].ToString());
                SetControlText(discountBox, (((long[])GetHistogramValues(GetBlueChannel(detailSeries)))[position] * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportPercent((string)LookupString(174954), position, ((long[])GetHistogramValues(GetBlueChannel(detailSeries)))[position], GetPixelCount(detailSeries));
            }
        }

        /// <summary>
        /// Range counterpart for series 2, mirroring AccumulateFirstSeries with the series 2
        /// controls, baseValues and the blue channel.
        /// </summary>
        private void AccumulateSecondSeries(object sender, RangeEventArgs e)
        {
            int minimum = GetMinimum2(e);
            int maximum = GetMaximum2(e);
            long sum = 0L;
            SetControlText(formatLabel, ConcatText(minimum.ToString(), LookupString(175694), maximum.ToString()));

            long[] row = GetHistogramRow(2);
            if (row != null)
            {
                // Bounded by the row length in the same way as the series 1 loop.
                for (int index = minimum; index <= maximum && index < row.Length; index++)
                {
                    sum += row[index];
                }
                long total = MaxLong(1L, GetHistogramCount(2));
                SetControlText(discountBox, (sum * 100f / total).ToString((string)LookupString(157784)));
                SetControlText(deviationLabel, sum.ToString());
                ReportRatio((string)LookupString(174954), minimum, maximum, sum, total);
                return;
            }

            if (HasData)
            {
                for (int index = minimum; index <= maximum; index++)
                {
                    sum += ((long[])baseValues)[index];
                }
                SetControlText(discountBox, (sum * 100f / ReadValue(2)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(177406), minimum, maximum, sum, ReadValue(2));
            }
            else if (IsGrayscaleImage(detailSeries))
            {
                for (int index = minimum; index <= maximum; index++)
                {
                    sum += ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[index];
                }
                SetControlText(discountBox, (sum * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(177160), minimum, maximum, sum, GetPixelCount(detailSeries));
            }
            else
            {
                for (int index = minimum; index <= maximum; index++)
                {
                    sum += ((long[])GetHistogramValues(GetBlueChannel(detailSeries)))[index];
                }
                SetControlText(discountBox, (sum * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(174954), minimum, maximum, sum, GetPixelCount(detailSeries));
            }
            // Written last for the three fallback branches; the row branch sets deviationLabel
            // before returning.
            SetControlText(deviationLabel, sum.ToString());
        }
    }
}
