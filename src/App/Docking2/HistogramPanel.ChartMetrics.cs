/*
 * Fills a docked histogram panel with chart data, summary numbers and enabled states, and sends
 * percentage lines to an owning document. ApplyChartData hands the three channel count arrays to
 * ValueSource and stores their bin-by-bin sum in slot 0 of SeriesValues. It also stores the pixel
 * count in slot 0 of SeriesTotals. DisplayMetrics and ShowRatio write the statistics, and
 * ResetLabels empties the same texts, data sources and slots. The four Set…ControlsEnabled methods
 * switch fixed groups of controls, and the refresh methods combine them: the primary group turned
 * on, the tertiary and quaternary groups turned off.
 */
using AForge;
using AForge.Imaging;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Docking2 {
    public partial class HistogramPanel : DockContent {

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyChartData(long[] redCounts, long[] greenCounts, long[] blueCounts, Color[] colors, long pixelCount) {
            int peak;
            if (this.SeriesPanel != null) {
                this.SetControlEnabled(this.SeriesPanel, false);
            }
            this.SetPrimaryControlsEnabled(true);
            SetColorPalette(this.ValueSource, colors);
            SetDataMatrix(this.ValueSource, new long[][] { redCounts, greenCounts, blueCounts });
            ((object[])this.SeriesValues)[0] = this.SumSeries(redCounts, greenCounts, blueCounts);
            ((object[])this.SeriesValues)[1] = null;
            ((object[])this.SeriesValues)[2] = null;
            if (this.RowFiveValue != null) {
                peak = this.FindPeakIndex((long[])((object[])this.SeriesValues)[0]);
                SetControlText(this.RowFiveValue, peak >= 0 ? peak.ToString() : string.Empty);
            }
            ((long[])this.SeriesTotals)[0] = pixelCount;
            ((long[])this.SeriesTotals)[1] = 0L;
            ((long[])this.SeriesTotals)[2] = 0L;
            this.SetTertiaryControlsEnabled(false);
            this.SetQuaternaryControlsEnabled(false);
            this.Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private long[] SumSeries(long[] redCounts, long[] greenCounts, long[] blueCounts) {
            int length;
            long[] sums;
            int x;
            length = MaxOf(redCounts == null ? 0 : redCounts.Length, MaxOf(greenCounts == null ? 0 : greenCounts.Length, blueCounts == null ? 0 : blueCounts.Length));
            sums = new long[length];
            for (x = 0; x < length; x++) {
                if (redCounts != null && x < redCounts.Length) {
                    sums[x] += redCounts[x];
                }
                if (greenCounts != null && x < greenCounts.Length) {
                    sums[x] += greenCounts[x];
                }
                if (blueCounts != null && x < blueCounts.Length) {
                    sums[x] += blueCounts[x];
                }
            }
            return sums;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateMetrics(double mean, double deviation, int minimum, int maximum, int median) {
            this.DisplayMetrics(mean, deviation, minimum, maximum, median, this.FindPeakIndex(this.GetHistogramRow(0)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisplayMetrics(double mean, double deviation, int minimum, int maximum, int median, int peak) {
            SetControlText(this.RowOneValue, mean.ToString((string)LookupString(157784)));
            SetControlText(this.AltRowFourValue, deviation.ToString((string)LookupString(157784)));
            SetControlText(this.RowTwoValue, minimum.ToString());
            SetControlText(this.RowThreeValue, maximum.ToString());
            SetControlText(this.RowFourValue, median.ToString());
            if (this.RowFiveValue != null) {
                SetControlText(this.RowFiveValue, peak >= 0 ? peak.ToString() : string.Empty);
            }
            this.ShowRatio(mean, deviation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int FindPeakIndex(long[] values) {
            int peakIndex;
            long peakValue;
            int index;
            if (values == null || values.Length == 0) {
                return -1;
            }
            peakIndex = 0;
            peakValue = values[0];
            for (index = 1; index < values.Length; index++) {
                // The strict comparison keeps the first index on ties: {0,5,5,2} gives 1, not 2.
                if (values[index] > peakValue) {
                    peakValue = values[index];
                    peakIndex = index;
                }
            }
            if (peakValue > 0) {
                return peakIndex;
            }
            return -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowRatio(double mean, double deviation) {
            if (this.AltRowFiveValue == null) {
                return;
            }
            if (deviation == 0) {
                SetControlText(this.AltRowFiveValue, LookupString(177734));
                return;
            }
            if (mean <= 0) {
                SetControlText(this.AltRowFiveValue, LookupString(177236));
                return;
            }
            if (deviation < 0) {
                SetControlText(this.AltRowFiveValue, LookupString(177236));
                return;
            }
            SetControlText(this.AltRowFiveValue, (20.0 * Log10Value(mean / deviation)).ToString((string)LookupString(157784)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearLabels2() {
            if (this.AltRowFiveValue != null) {
                SetControlText(this.AltRowFiveValue, string.Empty);
            }
            if (this.RowFiveValue != null) {
                SetControlText(this.RowFiveValue, string.Empty);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetHeaderText() {
            if (this.ItemList != null && GetSelectedItem(this.ItemList) != null) {
                return GetSelectedItem(this.ItemList).ToString();
            }
            return (string)LookupString(4422);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportPercent(string label, int channel, long count, long total) {
            double percent;
            if (this.OwnerDocument != null) {
                if (total > 0) {
                    percent = count * 100.0 / total;
                } else {
                    percent = 0;
                }
                WriteEntry(this.OwnerDocument, label, channel, count, percent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FlushLog() {
            if (this.OwnerDocument != null) {
                FlushEntries(this.OwnerDocument);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportRatio(string label, int start, int end, long count, long total) {
            double percent;
            if (this.OwnerDocument != null) {
                if (total > 0) {
                    percent = count * 100.0 / total;
                } else {
                    percent = 0;
                }
                WriteRecord(this.OwnerDocument, label, start, end, count, percent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetPrimaryControlsEnabled(bool enabled) {
            this.SetControlEnabled(this.ValueSource, enabled);
            if (this.ScaleLabel != null) {
                this.SetControlEnabled(this.ScaleLabel, enabled);
            }
            if (this.DividerPanel != null) {
                this.SetControlEnabled(this.DividerPanel, enabled);
            }
            this.SetControlEnabled(this.OkButton, enabled);
            this.SetControlEnabled(this.RowOneValue, enabled);
            this.SetControlEnabled(this.RowTwoCaption, enabled);
            this.SetControlEnabled(this.RowTwoValue, enabled);
            this.SetControlEnabled(this.RowThreeCaption, enabled);
            this.SetControlEnabled(this.RowThreeValue, enabled);
            this.SetControlEnabled(this.RowFourCaption, enabled);
            this.SetControlEnabled(this.RowFourValue, enabled);
            this.SetControlEnabled(this.AltRowOneCaption, enabled);
            this.SetControlEnabled(this.AltRowOneValue, enabled);
            this.SetControlEnabled(this.AltRowTwoCaption, enabled);
            this.SetControlEnabled(this.AltRowTwoValue, enabled);
            this.SetControlEnabled(this.AltRowThreeCaption, enabled);
            this.SetControlEnabled(this.AltRowThreeValue, enabled);
            this.SetControlEnabled(this.AltRowFourCaption, enabled);
            this.SetControlEnabled(this.AltRowFourValue, enabled);
            if (this.AltRowFiveCaption != null) {
                this.SetControlEnabled(this.AltRowFiveCaption, enabled);
            }
            if (this.AltRowFiveValue != null) {
                this.SetControlEnabled(this.AltRowFiveValue, enabled);
            }
            if (this.RowFiveCaption != null) {
                this.SetControlEnabled(this.RowFiveCaption, enabled);
            }
            if (this.RowFiveValue != null) {
                this.SetControlEnabled(this.RowFiveValue, enabled);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshSecondaryState() {
            this.SetPrimaryControlsEnabled(false);
            this.SetTertiaryControlsEnabled(false);
            this.SetQuaternaryControlsEnabled(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshState() {
            if (this.isActive) {
                this.BuildLegend();
                return;
            }
            if (this.SeriesPanel != null) {
                this.SetControlEnabled(this.SeriesPanel, false);
            }
            this.SetPrimaryControlsEnabled(true);
            this.SetTertiaryControlsEnabled(false);
            this.SetQuaternaryControlsEnabled(false);
            this.Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetLabels() {
            SetDataMatrix(this.ValueSource, null);
            SetDataArray(this.ValueSource, null);
            SetControlText(this.RowOneValue, string.Empty);
            SetControlText(this.AltRowFourValue, string.Empty);
            SetControlText(this.RowTwoValue, string.Empty);
            SetControlText(this.RowThreeValue, string.Empty);
            SetControlText(this.RowFourValue, string.Empty);
            SetControlText(this.AltRowOneValue, string.Empty);
            SetControlText(this.AltRowTwoValue, string.Empty);
            SetControlText(this.AltRowThreeValue, string.Empty);
            SetDataArray(this.autoHideCheckBox, null);
            SetControlText(this.blueMeanLabel, string.Empty);
            SetControlText(this.eighthPanel, string.Empty);
            SetControlText(this.checkBox, string.Empty);
            SetControlText(this.categoryBox, string.Empty);
            SetControlText(this.headerLabel01, string.Empty);
            SetDataArray(this.channelSwatch, null);
            SetControlText(this.cancelButton, string.Empty);
            SetControlText(this.countLabel, string.Empty);
            SetControlText(this.minimumLabel, string.Empty);
            SetControlText(this.meanLabel, string.Empty);
            SetControlText(this.groupLabel, string.Empty);
            ((object[])this.SeriesValues)[0] = null;
            ((object[])this.SeriesValues)[1] = null;
            ((object[])this.SeriesValues)[2] = null;
            ((long[])this.SeriesTotals)[0] = 0L;
            ((long[])this.SeriesTotals)[1] = 0L;
            ((long[])this.SeriesTotals)[2] = 0L;
            this.ClearLabels2();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetTertiaryControlsEnabled(bool enabled) {
            this.SetControlEnabled(this.autoHideCheckBox, enabled);
            this.SetControlEnabled(this.blueMeanLabel, enabled);
            this.SetControlEnabled(this.alphaMeanLabel, enabled);
            this.SetControlEnabled(this.eighthPanel, enabled);
            this.SetControlEnabled(this.cursorLabel, enabled);
            this.SetControlEnabled(this.checkBox, enabled);
            this.SetControlEnabled(this.firstNameBox, enabled);
            this.SetControlEnabled(this.categoryBox, enabled);
            this.SetControlEnabled(this.codeBox, enabled);
            this.SetControlEnabled(this.headerLabel01, enabled);
            this.SetControlEnabled(this.endLabel, enabled);
            this.SetControlEnabled(this.axisLabel, enabled);
            this.SetControlEnabled(this.firstPanel, enabled);
            this.SetControlEnabled(this.blueRowLabel, enabled);
            this.SetControlEnabled(this.alphaRowLabel, enabled);
            this.SetControlEnabled(this.approvalBox, enabled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetQuaternaryControlsEnabled(bool enabled) {
            this.SetControlEnabled(this.channelSwatch, enabled);
            this.SetControlEnabled(this.captionLabel01, enabled);
            this.SetControlEnabled(this.percentileLabel, enabled);
            this.SetControlEnabled(this.batchLabel, enabled);
            this.SetControlEnabled(this.modeLabel, enabled);
            this.SetControlEnabled(this.medianLabel, enabled);
            this.SetControlEnabled(this.cancelButton, enabled);
            this.SetControlEnabled(this.countLabel, enabled);
            this.SetControlEnabled(this.minimumLabel, enabled);
            this.SetControlEnabled(this.meanLabel, enabled);
            this.SetControlEnabled(this.groupLabel, enabled);
            this.SetControlEnabled(this.insuranceBox, enabled);
            this.SetControlEnabled(this.freightBox, enabled);
            this.SetControlEnabled(this.grandTotalBox, enabled);
            this.SetControlEnabled(this.formatLabel, enabled);
            this.SetControlEnabled(this.deviationLabel, enabled);
            this.SetControlEnabled(this.discountBox, enabled);
        }
    }
}
