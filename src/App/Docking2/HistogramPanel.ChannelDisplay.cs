/*
 * Shows histogram data for the item selected in ItemList and lays out the panel's charts and label
 * rows. UpdateDisplay routes by a fixed priority. In active mode it rebuilds the full series list
 * through BuildLegend. Otherwise the selected item's text picks what to show from channelSet,
 * addressBox, cachedImage or detailSeries, in that order. BuildLegend checks the same sources in
 * the same order, hands the list to SeriesPanel and ends in Refresh, which only reruns
 * LayoutControls. LayoutControls either stretches SeriesPanel below the header or stacks the value
 * chart, scale label, reset button, label grid and up to two more charts, sized through
 * GetRowHeight and ComputeOffset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Rendering;
using Charting;
using Metrics;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Does nothing unless ItemList exists and has a selected item, so an empty or cleared list
        /// leaves the current display as it is.
        /// </summary>
        private void UpdateDisplay()
        {
            string text;
            if (this.ItemList == null)
            {
                return;
            }
            if (GetSelectedItem(this.ItemList) == null)
            {
                return;
            }
            // In active mode the selected item is not used at all: the whole series list is
            // rebuilt instead.
            if (this.isActive)
            {
                this.BuildLegend();
                return;
            }
            // Only the first source that is set is used. If channelSet is present, for example,
            // addressBox, cachedImage and detailSeries are ignored even when they are non-null.
            text = GetSelectedItem(this.ItemList).ToString();
            if (this.hasLegend && this.channelSet != null)
            {
                this.ApplyChannel(text);
                return;
            }
            if (this.IsLive && this.addressBox != null)
            {
                this.ApplyPrimaryValues(text);
                return;
            }
            if (this.cachedImage != null)
            {
                // The cachedImage branch passes only the item text on, so LoadChannelData has to
                // resolve that name itself.
                LoadChannelData(text);
                return;
            }
            if (this.detailSeries != null)
            {
                this.ApplySecondaryValues(text);
            }
        }

        /// <summary>
        /// If the name is not found, one fixed looked-up name is tried instead. If neither is
        /// found, nothing is applied and the previous statistics stay on screen.
        /// </summary>
        private void ApplyChannel(string name)
        {
            LatencyStats stats = this.FindChannel(name);
            if (stats == null)
            {
                stats = this.FindChannel((string)LookupString(177008));
            }
            if (stats != null)
            {
                ApplyStatistics(stats, GetSampleColor(stats));
            }
        }

        /// <summary>
        /// Linear scan of the channel list, comparing each entry's name with AreEqual. The first
        /// match wins, so with duplicate names later entries are never returned. It returns null
        /// when channelSet is null or nothing matches.
        /// </summary>
        private LatencyStats FindChannel(string name)
        {
            if (this.channelSet == null)
            {
                return null;
            }
            // The list count is re-read on every pass, and each access casts channelSet to
            // ImageDescriptor again.
            for (int index = 0; index < GetListCount(((ImageDescriptor)this.channelSet).Channels); index++)
            {
                if (AreEqual(GetName(((ImageDescriptor)this.channelSet).Channels[index]), name))
                {
                    return ((ImageDescriptor)this.channelSet).Channels[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the name against five looked-up names and shows the one matching statistics
        /// object with its colour. Any other name falls through to the combined three-series chart.
        /// </summary>
        private void ApplyPrimaryValues(string name)
        {
            if (AreEqual(name, LookupString(177360)))
            {
                ApplyStatistics((LatencyStats)GetRed(this.addressBox), ((Color[])ChannelColors)[0]);
                return;
            }
            if (AreEqual(name, LookupString(177374)))
            {
                ApplyStatistics((LatencyStats)GetRedSum(this.addressBox), LimeColor());
                return;
            }
            if (AreEqual(name, LookupString(177390)))
            {
                ApplyStatistics((LatencyStats)GetGreenSum(this.addressBox), SeaColor());
                return;
            }
            if (AreEqual(name, LookupString(177406)))
            {
                ApplyStatistics((LatencyStats)GetBlue(this.addressBox), ((Color[])ChannelColors)[2]);
                return;
            }
            if (AreEqual(name, LookupString(177420)))
            {
                ApplyStatistics((LatencyStats)GetBlueSum(this.addressBox), ((Color[])ChannelColors)[1]);
                return;
            }
            // The combined chart uses the bins of GetRed, GetBlueSum and GetBlue, in that order,
            // with the first three ChannelColors. Its scale is the largest of their pixel totals.
            // For example, totals 100, 250 and 180 give MaxLong(100, MaxLong(250, 180)) = 250.
            ApplyChartData((long[])GetBins(GetRed(this.addressBox)), (long[])GetBins(GetBlueSum(this.addressBox)), (long[])GetBins(GetBlue(this.addressBox)), new Color[]
            {
                ((Color[])ChannelColors)[0],
                ((Color[])ChannelColors)[1],
                ((Color[])ChannelColors)[2]
            }, MaxLong(GetPixelTotal(GetRed(this.addressBox)), MaxLong(GetPixelTotal(GetBlueSum(this.addressBox)), GetPixelTotal(GetBlue(this.addressBox)))));
            // The metrics shown for the combined view come from GetRed alone, not from the three
            // series together.
            UpdateMetrics(GetMean(GetRed(this.addressBox)), GetStandardDeviation(GetRed(this.addressBox)), GetMedian(GetRed(this.addressBox)), GetMinimum(GetRed(this.addressBox)), GetMaximum(GetRed(this.addressBox)));
        }

        /// <summary>
        /// The grayscale test comes before any name check, so a grayscale detailSeries always shows
        /// its gray histogram, whatever item is selected.
        /// </summary>
        private void ApplySecondaryValues(string name)
        {
            if (IsGrayscaleImage(this.detailSeries))
            {
                ApplyValues((long[])GetHistogramValues(GetGrayHistogram(this.detailSeries)), ((Color[])ChannelColors)[3], GetHistogramMean(GetGrayHistogram(this.detailSeries)), GetHistogramStdDev(GetGrayHistogram(this.detailSeries)), GetHistogramMedian(GetGrayHistogram(this.detailSeries)), GetHistogramMinimum(GetGrayHistogram(this.detailSeries)), GetHistogramMaximum(GetGrayHistogram(this.detailSeries)), GetPixelCount(this.detailSeries));
                return;
            }
            if (AreEqual(name, LookupString(149912)))
            {
                ApplyValues((long[])GetHistogramValues(GetRedChannel(this.detailSeries)), ((Color[])ChannelColors)[0], GetHistogramMean(GetRedChannel(this.detailSeries)), GetHistogramStdDev(GetRedChannel(this.detailSeries)), GetHistogramMedian(GetRedChannel(this.detailSeries)), GetHistogramMinimum(GetRedChannel(this.detailSeries)), GetHistogramMaximum(GetRedChannel(this.detailSeries)), GetPixelCount(this.detailSeries));
                return;
            }
            if (AreEqual(name, LookupString(174948)))
            {
                ApplyValues((long[])GetHistogramValues(GetGreenChannel(this.detailSeries)), ((Color[])ChannelColors)[1], GetHistogramMean(GetGreenChannel(this.detailSeries)), GetHistogramStdDev(GetGreenChannel(this.detailSeries)), GetHistogramMedian(GetGreenChannel(this.detailSeries)), GetHistogramMinimum(GetGreenChannel(this.detailSeries)), GetHistogramMaximum(GetGreenChannel(this.detailSeries)), GetPixelCount(this.detailSeries));
                return;
            }
            if (AreEqual(name, LookupString(174954)))
            {
                ApplyValues((long[])GetHistogramValues(GetBlueChannel(this.detailSeries)), ((Color[])ChannelColors)[2], GetHistogramMean(GetBlueChannel(this.detailSeries)), GetHistogramStdDev(GetBlueChannel(this.detailSeries)), GetHistogramMedian(GetBlueChannel(this.detailSeries)), GetHistogramMinimum(GetBlueChannel(this.detailSeries)), GetHistogramMaximum(GetBlueChannel(this.detailSeries)), GetPixelCount(this.detailSeries));
                return;
            }
            // The gray-name branch also needs pendingImage. When pendingImage is null, that name
            // falls through to the combined chart like any unmatched name.
            if (AreEqual(name, LookupString(174960)) && this.pendingImage != null)
            {
                ApplyStatistics((LatencyStats)this.pendingImage, ((Color[])ChannelColors)[3]);
                return;
            }
            // Unlike the live path, the scale here is the pixel count of detailSeries rather than
            // the largest of the channel totals.
            ApplyChartData((long[])GetHistogramValues(GetRedChannel(this.detailSeries)), (long[])GetHistogramValues(GetGreenChannel(this.detailSeries)), (long[])GetHistogramValues(GetBlueChannel(this.detailSeries)), new Color[]
            {
                ((Color[])ChannelColors)[0],
                ((Color[])ChannelColors)[1],
                ((Color[])ChannelColors)[2]
            }, GetPixelCount(this.detailSeries));
            // As on the live path, the metrics line shows only the first channel's figures.
            UpdateMetrics(GetHistogramMean(GetRedChannel(this.detailSeries)), GetHistogramStdDev(GetRedChannel(this.detailSeries)), GetHistogramMedian(GetRedChannel(this.detailSeries)), GetHistogramMinimum(GetRedChannel(this.detailSeries)), GetHistogramMaximum(GetRedChannel(this.detailSeries)));
        }

        /// <summary>
        /// Builds the list of ChannelStatistics for SeriesPanel and returns early if there is no
        /// SeriesPanel. If no source branch matches, an empty list is still passed to SetSeries and
        /// the layout still runs.
        /// </summary>
        private void BuildLegend()
        {
            if (this.SeriesPanel == null)
            {
                return;
            }
            List<HistogramPanel.ChannelStatistics> list = new List<HistogramPanel.ChannelStatistics>();
            if (this.hasLegend && this.channelSet != null)
            {
                // Exactly three entries are added even when lookups miss. A missing channel is
                // added with null statistics and a colour taken from GetStateColor by name instead
                // of GetSampleColor.
                LatencyStats primary = this.FindChannel((string)LookupString(177008));
                LatencyStats secondary = this.FindChannel((string)LookupString(176986));
                LatencyStats tertiary = this.FindChannel((string)LookupString(176992));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(177008), primary, primary == null ? GetStateColor((string)LookupString(177008)) : GetSampleColor(primary)));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(176986), secondary, secondary == null ? GetStateColor((string)LookupString(176986)) : GetSampleColor(secondary)));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(176992), tertiary, tertiary == null ? GetStateColor((string)LookupString(176992)) : GetSampleColor(tertiary)));
            }
            else if (this.IsLive && this.addressBox != null)
            {
                // Live mode gives five entries: one labelled group holding three statistics
                // objects with their colours, then four single entries. Two of the single entries
                // use GetStateColor rather than ChannelColors.
                list.Add((HistogramPanel.ChannelStatistics)CreateLabelSeries(WrapValue(LookupString(177434)), new LatencyStats[]
                {
                    (LatencyStats)GetRed(this.addressBox),
                    (LatencyStats)GetBlueSum(this.addressBox),
                    (LatencyStats)GetBlue(this.addressBox)
                }, new Color[]
                {
                    ((Color[])ChannelColors)[0],
                    ((Color[])ChannelColors)[1],
                    ((Color[])ChannelColors)[2]
                }));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(149912), GetRed(this.addressBox), ((Color[])ChannelColors)[0]));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(176508), GetRedSum(this.addressBox), GetStateColor((string)LookupString(176508))));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(176582), GetGreenSum(this.addressBox), GetStateColor((string)LookupString(176582))));
                list.Add((HistogramPanel.ChannelStatistics)CreateSeries(LookupString(174954), GetBlue(this.addressBox), ((Color[])ChannelColors)[2]));
            }
            else if (this.cachedImage != null)
            {
                // A combined entry plus three single entries are added only when all three colour
                // lookups succeed. Otherwise a lone gray entry is added if that lookup succeeds.
                // If neither holds, this source adds nothing.
                LatencyStats red = FindChannel2((string)LookupString(149912));
                LatencyStats green = FindChannel2((string)LookupString(174948));
                LatencyStats blue = FindChannel2((string)LookupString(174954));
                LatencyStats gray = FindChannel2((string)LookupString(174960));
                if (red != null && green != null && blue != null)
                {
                    list.Add((HistogramPanel.ChannelStatistics)CreateLabelSeries(WrapValue(LookupString(177480)), new LatencyStats[]
                    {
                        red,
                        green,
                        blue
                    }, new Color[]
                    {
                        ((Color[])ChannelColors)[0],
                        ((Color[])ChannelColors)[1],
                        ((Color[])ChannelColors)[2]
                    }));
                    list.Add((HistogramPanel.ChannelStatistics)CreateSeries(WrapValue(LookupString(177526)), red, ((Color[])ChannelColors)[0]));
                    list.Add((HistogramPanel.ChannelStatistics)CreateSeries(WrapValue(LookupString(177576)), green, ((Color[])ChannelColors)[1]));
                    list.Add((HistogramPanel.ChannelStatistics)CreateSeries(WrapValue(LookupString(177630)), blue, ((Color[])ChannelColors)[2]));
                }
                else if (gray != null)
                {
                    list.Add((HistogramPanel.ChannelStatistics)CreateSeries(WrapValue(LookupString(177682)), gray, ((Color[])ChannelColors)[3]));
                }
            }
            else if (this.detailSeries != null)
            {
                // A grayscale detailSeries gives one gray entry. Otherwise the first entry is a
                // combined series, built from the three histogram arrays and carrying the first
                // channel's metrics, followed by three single-channel entries.
                if (IsGrayscaleImage(this.detailSeries))
                {
                    list.Add((HistogramPanel.ChannelStatistics)CreateHistogramSeries(WrapValue(LookupString(177682)), GetHistogramValues(GetGrayHistogram(this.detailSeries)), ((Color[])ChannelColors)[3], GetHistogramMean(GetGrayHistogram(this.detailSeries)), GetHistogramStdDev(GetGrayHistogram(this.detailSeries)), GetHistogramMedian(GetGrayHistogram(this.detailSeries)), GetHistogramMinimum(GetGrayHistogram(this.detailSeries)), GetHistogramMaximum(GetGrayHistogram(this.detailSeries)), GetPixelCount(this.detailSeries)));
                }
                else
                {
                    list.Add((HistogramPanel.ChannelStatistics)CreateStatisticsSeries(WrapValue(LookupString(177480)), new long[][]
                    {
                        (long[])GetHistogramValues(GetRedChannel(this.detailSeries)),
                        (long[])GetHistogramValues(GetGreenChannel(this.detailSeries)),
                        (long[])GetHistogramValues(GetBlueChannel(this.detailSeries))
                    }, new Color[]
                    {
                        ((Color[])ChannelColors)[0],
                        ((Color[])ChannelColors)[1],
                        ((Color[])ChannelColors)[2]
                    }, GetPixelCount(this.detailSeries), GetHistogramMean(GetRedChannel(this.detailSeries)), GetHistogramStdDev(GetRedChannel(this.detailSeries)), GetHistogramMedian(GetRedChannel(this.detailSeries)), GetHistogramMinimum(GetRedChannel(this.detailSeries)), GetHistogramMaximum(GetRedChannel(this.detailSeries))));
                    list.Add((HistogramPanel.ChannelStatistics)CreateHistogramSeries(WrapValue(LookupString(177526)), GetHistogramValues(GetRedChannel(this.detailSeries)), ((Color[])ChannelColors)[0], GetHistogramMean(GetRedChannel(this.detailSeries)), GetHistogramStdDev(GetRedChannel(this.detailSeries)), GetHistogramMedian(GetRedChannel(this.detailSeries)), GetHistogramMinimum(GetRedChannel(this.detailSeries)), GetHistogramMaximum(GetRedChannel(this.detailSeries)), GetPixelCount(this.detailSeries)));
                    list.Add((HistogramPanel.ChannelStatistics)CreateHistogramSeries(WrapValue(LookupString(177576)), GetHistogramValues(GetGreenChannel(this.detailSeries)), ((Color[])ChannelColors)[1], GetHistogramMean(GetGreenChannel(this.detailSeries)), GetHistogramStdDev(GetGreenChannel(this.detailSeries)), GetHistogramMedian(GetGreenChannel(this.detailSeries)), GetHistogramMinimum(GetGreenChannel(this.detailSeries)), GetHistogramMaximum(GetGreenChannel(this.detailSeries)), GetPixelCount(this.detailSeries)));
                    list.Add((HistogramPanel.ChannelStatistics)CreateHistogramSeries(WrapValue(LookupString(177630)), GetHistogramValues(GetBlueChannel(this.detailSeries)), ((Color[])ChannelColors)[2], GetHistogramMean(GetBlueChannel(this.detailSeries)), GetHistogramStdDev(GetBlueChannel(this.detailSeries)), GetHistogramMedian(GetBlueChannel(this.detailSeries)), GetHistogramMinimum(GetBlueChannel(this.detailSeries)), GetHistogramMaximum(GetBlueChannel(this.detailSeries)), GetPixelCount(this.detailSeries)));
                }
            }
            // The series are set before Refresh, so the layout pass that follows places
            // SeriesPanel with its new contents.
            RefreshSecondaryState();
            ((HistogramPanel.ExportWorker)this.SeriesPanel).SetSeries(list);
            this.Refresh();
        }

        /// <summary>
        /// Within this class, this.Refresh() binds to this private method rather than the inherited
        /// Control.Refresh, so it only reruns the layout.
        /// </summary>
        private void Refresh()
        {
            this.LayoutControls();
        }

        /// <summary>
        /// Resizing reruns the full layout so chart heights and row heights follow the new client
        /// size.
        /// </summary>
        private void HandleResize(object sender, EventArgs e)
        {
            this.LayoutControls();
        }

        /// <summary>
        /// Label rows are 81 high at 280 or more of content width and 154 below that. For example,
        /// width 279 gives 154.
        /// </summary>
        private int GetRowHeight(int width)
        {
            if (width >= 280)
            {
                return 81;
            }
            return 154;
        }

        /// <summary>
        /// Each chart gets the smaller of its share of the free space and a width-based height, and
        /// never less than minimum. The count is floored at 1 to avoid dividing by zero. Negative
        /// space gives minimum. Example with width 400, space 300, count 2, minimum 90 and an
        /// AspectRatio of 0.5: byCount 150, byWidth 200, result 150.
        /// </summary>
        private int ComputeOffset(int width, int space, int count, int minimum)
        {
            int byCount = MaxOf(minimum, space / MaxOf(1, count));
            int byWidth = MaxOf(minimum, (int)RoundValue(width * AspectRatio));
            return MaxOf(minimum, MinOf(byCount, byWidth));
        }

        /// <summary>
        /// Does nothing until ValueSource exists. Layout is paused for the whole pass and resumed
        /// in the finally block, so an exception while placing controls cannot leave layout
        /// suspended.
        /// </summary>
        private void LayoutControls()
        {
            if (this.ValueSource == null)
            {
                return;
            }
            PauseLayout(this);
            try
            {
                int margin = 0;
                // With margin 0 the client size is used as it is. Width is floored at 180, and
                // content width is floored at 120 after 6 of padding on each side.
                int availableWidth = MaxOf(180, GetFormClientSize(this).Width - margin * 2);
                // From one to three charts: the value chart always, plus each of the two optional
                // charts whose control is visible.
                int chartCount = 1 + (IsControlVisible(this.autoHideCheckBox) ? 1 : 0) + (IsControlVisible(this.channelSwatch) ? 1 : 0);
                int rowSpacing = 10;
                int dividerHeight = this.DividerPanel != null ? 5 : 0;
                int scaleHeight = 12;
                int minChartHeight = 90;
                int padding = 6;
                int contentWidth = MaxOf(120, availableWidth - padding * 2);
                int rowHeight = this.GetRowHeight(contentWidth);
                int headerHeight = MeasureContentHeight(MaxOf(120, contentWidth));
                // minHeight adds up the fixed parts and their gaps. For example, a header of 40,
                // divider 5 and row 81 give 40+6+90+3+12+3+5+3+81+10 = 253. Available height never
                // drops below this, so a short window does not squeeze the charts under their
                // minimum.
                int minHeight = headerHeight + 6 + minChartHeight + 3 + scaleHeight + 3 + dividerHeight + 3 + rowHeight + 10;
                int availableHeight = MaxOf(minHeight, GetFormClientSize(this).Height - margin * 2);
                int layoutSize = ComputeLayoutSize(padding, contentWidth);
                int top = layoutSize + 6;
                // In active mode only SeriesPanel is placed, filling the width below the header
                // and at least 80 high. The chart controls are not moved.
                if (this.isActive)
                {
                    RefreshSecondaryState();
                    if (this.SeriesPanel != null)
                    {
                        int panelHeight = MaxOf(80, availableHeight - top - 6);
                        SetControlBounds(this.SeriesPanel, padding, top, contentWidth, panelHeight);
                        SetControlVisible(this.SeriesPanel, true);
                        BringControlToFront(this.SeriesPanel);
                    }
                    // Auto-scroll size is cleared and the scroll position reset to the origin in
                    // both modes, so the panel never stays scrolled after a relayout.
                    SetAutoScrollMinSize(this, Size.Empty);
                    if (PointsDiffer(GetScrollPosition(this), Point.Empty))
                    {
                        SetScrollPosition(this, Point.Empty);
                    }
                    return;
                }
                if (this.SeriesPanel != null)
                {
                    SetControlVisible(this.SeriesPanel, false);
                }
                // chartSpace is the height left once the header, fixed rows, every label row and
                // the spacing between rows are taken out. Example: available 600, top 50, divider
                // 5, two charts, rows 81 gives 600-50-8-12-3-5-3-162-10 = 347. ComputeOffset then
                // offers each chart up to 173.
                int chartSpace = availableHeight - top - 8 - scaleHeight - 3 - dividerHeight - 3 - chartCount * rowHeight - MaxOf(0, chartCount - 1) * rowSpacing;
                int chartHeight = this.ComputeOffset(contentWidth, chartSpace, chartCount, minChartHeight);
                this.CurrentPosition = chartHeight;
                if (this.DividerPanel != null)
                {
                    SetControlVisible(this.DividerPanel, true);
                }
                // Controls are stacked top-down. The value chart, scale label and reset button are
                // each followed by a gap of 3. The label grid is followed by rowHeight plus
                // rowSpacing. The optional charts use a gap of 6 before their label rows.
                int position = top;
                PositionElement((SparkChart)this.ValueSource, position, contentWidth, chartHeight);
                position += chartHeight + 3;
                PositionScaleLabel(position, contentWidth, scaleHeight);
                position += scaleHeight + 3;
                PositionResetButton(position, contentWidth, dividerHeight);
                position += dividerHeight + 3;
                LayoutLabelGrid(position, contentWidth);
                position += rowHeight + rowSpacing;
                // The second chart and its sixteen labels are placed only when its control is
                // visible, matching how chartCount was counted, so the heights reserved and the
                // heights used agree.
                if (IsControlVisible(this.autoHideCheckBox))
                {
                    PositionElement((SparkChart)this.autoHideCheckBox, position, contentWidth, chartHeight);
                    position += chartHeight + 6;
                    LayoutLabelRow(position, (Label)this.alphaMeanLabel, (Label)this.blueMeanLabel, (Label)this.firstNameBox, (Label)this.checkBox, (Label)this.codeBox, (Label)this.categoryBox, (Label)this.endLabel, (Label)this.headerLabel01, (Label)this.approvalBox, (Label)this.axisLabel, (Label)this.alphaRowLabel, (Label)this.firstPanel, (Label)this.blueRowLabel, (Label)this.firstPercentLabel, (Label)this.cursorLabel, (Label)this.eighthPanel, contentWidth);
                    position += rowHeight + rowSpacing;
                }
                // The third chart follows the same pattern with its own sixteen labels and takes
                // the next slot after the second, or after the label grid when the second is
                // hidden.
                if (IsControlVisible(this.channelSwatch))
                {
                    PositionElement((SparkChart)this.channelSwatch, position, contentWidth, chartHeight);
                    position += chartHeight + 6;
                    LayoutLabelRow(position, (Label)this.captionLabel01, (Label)this.cancelButton, (Label)this.batchLabel, (Label)this.minimumLabel, (Label)this.modeLabel, (Label)this.meanLabel, (Label)this.medianLabel, (Label)this.groupLabel, (Label)this.insuranceBox, (Label)this.formatLabel, (Label)this.freightBox, (Label)this.deviationLabel, (Label)this.grandTotalBox, (Label)this.discountBox, (Label)this.percentileLabel, (Label)this.countLabel, contentWidth);
                    position += rowHeight + rowSpacing;
                }
                SetAutoScrollMinSize(this, Size.Empty);
                if (PointsDiffer(GetScrollPosition(this), Point.Empty))
                {
                    SetScrollPosition(this, Point.Empty);
                }
            }
            finally
            {
                // Layout resumes with false, so no extra layout pass is forced here: the bounds
                // set above already stand.
                ResumeControlLayout(this, false);
            }
        }
    }
}
