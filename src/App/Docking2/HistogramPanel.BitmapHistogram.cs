/*
 * Loads a bitmap's histogram statistics into the panel and answers cursor and range events on the
 * plot with counts and percentages. SetBitmap clears cached fields, skips a bitmap whose hash code
 * matches the last one, builds an AForge ImageStatistics into detailSeries, then fills three plot
 * groups with data and mean, standard deviation, median, minimum and maximum labels, hiding the
 * second and third groups for grayscale images. FillRowValues and FillRangeValues read counts from
 * the first source present: GetHistogramRow(0), then firstSample when HasData, then the red or
 * gray histogram in detailSeries. Both handlers write into the same AltRow labels, so the latest
 * event's values are shown.
 */
using AForge.Imaging;
using App.Ranges;
using System;
using System.Drawing;
using System.Windows.Forms;

#region 直方图分析窗体
namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        #region 直方图分析数据刷新
        /// <summary>
        /// Recomputes and displays all histogram data for a new bitmap; passing null clears the
        /// display through ResetLabels and RefreshState.
        /// </summary>
        public void SetBitmap(Bitmap bitmap)
        {
            // These four resets run before the duplicate check, so a repeated bitmap still clears
            // cachedImage, channelSet, IsLive and hasLegend even though nothing is recomputed.
            cachedImage = null;
            channelSet = null;
            IsLive = false;
            hasLegend = false;
            if (bitmap != null)
            {
                // 同一张图片不重复计算
                if (PendingCount == bitmap.GetHashCode())
                {
                    return;
                }
                // PendingCount remembers the hash code of the last bitmap processed, and a null
                // bitmap stores 0.
                PendingCount = bitmap.GetHashCode();
            }
            else
            {
                PendingCount = 0;
            }
            // 计算图像直方图数据
            SetCaptureEnabled(this, true);
            // ImageStatistics scans the whole bitmap once; a null detailSeries is what later
            // selects the empty-image branches.
            detailSeries = bitmap == null ? null : new ImageStatistics(bitmap);
            addressBox = null;
            // pendingImage holds ComputeOtsuThreshold's result only for color images; it is null
            // for a null bitmap or a grayscale one.
            pendingImage = bitmap == null || detailSeries == null || IsGrayscaleImage(detailSeries) ? null : ComputeOtsuThreshold(bitmap);
            SetCaptureEnabled(this, false);
            // Color images give the three plots ChannelColors entries 0, 1 and 2, while grayscale
            // images paint all three plots with entry 3.
            if (detailSeries == null)
            {
                // 空图像
                ResetLabels();
            }
            else if (!IsGrayscaleImage(detailSeries))
            {
                // R，G，B颜色
                SetPlotColor(ValueSource, ((Color[])ChannelColors)[0]);
                SetPlotColor(autoHideCheckBox, ((Color[])ChannelColors)[1]);
                SetPlotColor(channelSwatch, ((Color[])ChannelColors)[2]);
            }
            else
            {
                SetPlotColor(ValueSource, ((Color[])ChannelColors)[3]);
                SetPlotColor(autoHideCheckBox, ((Color[])ChannelColors)[3]);
                SetPlotColor(channelSwatch, ((Color[])ChannelColors)[3]);
            }
            if (detailSeries != null)
            {
                // isColor is computed once here and drives both the data filling and the
                // visibility of the second and third channel groups.
                bool isColor = !IsGrayscaleImage(detailSeries);
                // 绘制直方图
                if (isColor)
                {
                    // For color images ValueSource shows the red histogram, autoHideCheckBox green
                    // and channelSwatch blue, each with its own six statistics labels.
                    SetDataArray(ValueSource, GetHistogramValues(GetRedChannel(detailSeries)));
                    // Mean and standard deviation are formatted with the string from
                    // LookupString(157784); median, minimum and maximum are printed with plain
                    // ToString.
                    SetControlText(RowOneValue, GetHistogramMean(GetRedChannel(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(AltRowFourValue, GetHistogramStdDev(GetRedChannel(detailSeries)).ToString((string)LookupString(157784)));
                    // ShowRatio is fed the red channel's mean and standard deviation only, taken
                    // from the first plot group.
                    ShowRatio(GetHistogramMean(GetRedChannel(detailSeries)), GetHistogramStdDev(GetRedChannel(detailSeries)));
                    SetControlText(RowTwoValue, GetHistogramMedian(GetRedChannel(detailSeries)).ToString());
                    SetControlText(RowThreeValue, GetHistogramMinimum(GetRedChannel(detailSeries)).ToString());
                    SetControlText(RowFourValue, GetHistogramMaximum(GetRedChannel(detailSeries)).ToString());

                    SetDataArray(autoHideCheckBox, GetHistogramValues(GetGreenChannel(detailSeries)));
                    SetControlText(blueMeanLabel, GetHistogramMean(GetGreenChannel(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(eighthPanel, GetHistogramStdDev(GetGreenChannel(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(checkBox, GetHistogramMedian(GetGreenChannel(detailSeries)).ToString());
                    SetControlText(categoryBox, GetHistogramMinimum(GetGreenChannel(detailSeries)).ToString());
                    SetControlText(headerLabel01, GetHistogramMaximum(GetGreenChannel(detailSeries)).ToString());

                    SetDataArray(channelSwatch, GetHistogramValues(GetBlueChannel(detailSeries)));
                    SetControlText(cancelButton, GetHistogramMean(GetBlueChannel(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(countLabel, GetHistogramStdDev(GetBlueChannel(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(minimumLabel, GetHistogramMedian(GetBlueChannel(detailSeries)).ToString());
                    SetControlText(meanLabel, GetHistogramMinimum(GetBlueChannel(detailSeries)).ToString());
                    SetControlText(groupLabel, GetHistogramMaximum(GetBlueChannel(detailSeries)).ToString());
                }
                else
                {
                    // Grayscale images fill all three groups from the same gray histogram, so the
                    // hidden second and third groups still hold matching data.
                    SetDataArray(ValueSource, GetHistogramValues(GetGrayHistogram(detailSeries)));
                    SetControlText(RowOneValue, GetHistogramMean(GetGrayHistogram(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(AltRowFourValue, GetHistogramStdDev(GetGrayHistogram(detailSeries)).ToString((string)LookupString(157784)));
                    ShowRatio(GetHistogramMean(GetGrayHistogram(detailSeries)), GetHistogramStdDev(GetGrayHistogram(detailSeries)));
                    SetControlText(RowTwoValue, GetHistogramMedian(GetGrayHistogram(detailSeries)).ToString());
                    SetControlText(RowThreeValue, GetHistogramMinimum(GetGrayHistogram(detailSeries)).ToString());
                    SetControlText(RowFourValue, GetHistogramMaximum(GetGrayHistogram(detailSeries)).ToString());

                    SetDataArray(autoHideCheckBox, GetHistogramValues(GetGrayHistogram(detailSeries)));
                    SetControlText(blueMeanLabel, GetHistogramMean(GetGrayHistogram(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(eighthPanel, GetHistogramStdDev(GetGrayHistogram(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(checkBox, GetHistogramMedian(GetGrayHistogram(detailSeries)).ToString());
                    SetControlText(categoryBox, GetHistogramMinimum(GetGrayHistogram(detailSeries)).ToString());
                    SetControlText(headerLabel01, GetHistogramMaximum(GetGrayHistogram(detailSeries)).ToString());

                    SetDataArray(channelSwatch, GetHistogramValues(GetGrayHistogram(detailSeries)));
                    SetControlText(cancelButton, GetHistogramMean(GetGrayHistogram(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(countLabel, GetHistogramStdDev(GetGrayHistogram(detailSeries)).ToString((string)LookupString(157784)));
                    SetControlText(minimumLabel, GetHistogramMedian(GetGrayHistogram(detailSeries)).ToString());
                    SetControlText(meanLabel, GetHistogramMinimum(GetGrayHistogram(detailSeries)).ToString());
                    SetControlText(groupLabel, GetHistogramMaximum(GetGrayHistogram(detailSeries)).ToString());
                }
                // 灰度图像时隐藏G，B通道的控件
                SetControlVisible(autoHideCheckBox, isColor);
                // Only second and third group controls are toggled here; the first group,
                // ValueSource and its Row labels, stays visible in both modes.
                SetControlVisible(blueMeanLabel, isColor);
                SetControlVisible(alphaMeanLabel, isColor);
                SetControlVisible(eighthPanel, isColor);
                SetControlVisible(cursorLabel, isColor);
                SetControlVisible(checkBox, isColor);
                SetControlVisible(firstNameBox, isColor);
                SetControlVisible(categoryBox, isColor);
                SetControlVisible(codeBox, isColor);
                SetControlVisible(headerLabel01, isColor);
                SetControlVisible(endLabel, isColor);
                SetControlVisible(axisLabel, isColor);
                SetControlVisible(firstPanel, isColor);
                SetControlVisible(blueRowLabel, isColor);
                SetControlVisible(alphaRowLabel, isColor);
                SetControlVisible(approvalBox, isColor);
                SetControlVisible(channelSwatch, isColor);
                SetControlVisible(captionLabel01, isColor);
                SetControlVisible(percentileLabel, isColor);
                SetControlVisible(batchLabel, isColor);
                SetControlVisible(modeLabel, isColor);
                SetControlVisible(medianLabel, isColor);
                SetControlVisible(cancelButton, isColor);
                SetControlVisible(countLabel, isColor);
                SetControlVisible(minimumLabel, isColor);
                SetControlVisible(meanLabel, isColor);
                SetControlVisible(groupLabel, isColor);
                SetControlVisible(insuranceBox, isColor);
                SetControlVisible(freightBox, isColor);
                SetControlVisible(grandTotalBox, isColor);
                SetControlVisible(formatLabel, isColor);
                SetControlVisible(deviationLabel, isColor);
                SetControlVisible(discountBox, isColor);
            }
            // With no image, RefreshState runs and the method returns before PopulateFormatItems
            // and UpdateDisplay.
            if (detailSeries == null)
            {
                RefreshState();
                return;
            }
            // PopulateFormatItems receives the grayscale flag, and UpdateDisplay runs last, after
            // all data, colors and visibility are set.
            PopulateFormatItems(false, IsGrayscaleImage(detailSeries));
            UpdateDisplay();
        }
        #endregion
        #region 光标位置显示直方图数值
        /// <summary>
        /// Cursor handler that shows the bin index, its count and that count as a percentage of the
        /// total for the bin under the pointer.
        /// </summary>
        private void FillRowValues(object sender, RangeEventArgs e)
        {
            long[] row = null;
            long total = 0;
            int position = GetPosition(e);
            // Any exception in the body is caught and discarded, so labels keep whatever was
            // written before it was raised.
            try
            {
                // A position of -1 means no bin is under the cursor; the three labels are blanked
                // and FlushLog is called instead of ReportPercent.
                if (position == -1)
                {
                    SetControlText(AltRowOneValue, "");
                    SetControlText(AltRowTwoValue, "");
                    SetControlText(AltRowThreeValue, "");
                    FlushLog();
                    return;
                }
                row = GetHistogramRow(0);
                // A row that exists but is shorter than position falls through to the firstSample
                // or detailSeries sources below.
                if (row != null && position < row.Length)
                {
                    // The total is clamped to at least 1 so the percentage stays finite; for
                    // example a bin count of 50 out of 200 shows 25, and an empty row gives 0
                    // rather than NaN.
                    total = MaxLong(1L, GetHistogramCount(0));
                    SetControlText(AltRowOneValue, position.ToString());
                    SetControlText(AltRowTwoValue, row[position].ToString());
                    SetControlText(AltRowThreeValue, (row[position] * 100f / total).ToString((string)LookupString(157784)));
                    ReportPercent(GetHeaderText(), position, row[position], total);
                    return;
                }
                // When HasData is set, counts come from firstSample and the total from
                // ReadValue(0), labelled with LookupString(177360).
                if (HasData)
                {
                    SetControlText(AltRowOneValue, position.ToString());
                    SetControlText(AltRowTwoValue, ((long[])firstSample)[position].ToString());
                    SetControlText(AltRowThreeValue, (((long[])firstSample)[position] * 100f / ReadValue(0)).ToString((string)LookupString(157784)));
                    ReportPercent((string)LookupString(177360), position, ((long[])firstSample)[position], ReadValue(0));
                }
                else if (!IsGrayscaleImage(detailSeries))
                {
                    // For color images the readout uses the red channel only, with the image's
                    // pixel count as the total.
                    SetControlText(AltRowOneValue, position.ToString());
                    SetControlText(AltRowTwoValue, ((long[])GetHistogramValues(GetRedChannel(detailSeries)))[position].ToString());
                    SetControlText(AltRowThreeValue, (((long[])GetHistogramValues(GetRedChannel(detailSeries)))[position] * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                    ReportPercent((string)LookupString(149912), position, ((long[])GetHistogramValues(GetRedChannel(detailSeries)))[position], GetPixelCount(detailSeries));
                }
                else
                {
                    // Grayscale images read the gray histogram, again over the pixel count,
                    // labelled with LookupString(177160).
                    SetControlText(AltRowOneValue, position.ToString());
                    SetControlText(AltRowTwoValue, ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position].ToString());
                    SetControlText(AltRowThreeValue, (((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position] * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                    ReportPercent((string)LookupString(177160), position, ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[position], GetPixelCount(detailSeries));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region 选定区间显示直方图数值
        /// <summary>
        /// Range handler that sums the counts of bins start through end inclusive and shows the sum
        /// and its percentage of the total; for start 10 and end 12 it adds bins 10, 11 and 12.
        /// </summary>
        private void FillRangeValues(object sender, RangeEventArgs e)
        {
            int start = GetMinimum2(e);
            int end = GetMaximum2(e);
            long sum = 0L;
            // The first label shows the range as start, the LookupString(175694) text, then end,
            // joined by JoinText.
            SetControlText(AltRowOneValue, JoinText(start.ToString(), LookupString(175694), end.ToString()));
            long[] row = GetHistogramRow(0);
            if (row != null)
            {
                // Here the loop also stops at row.Length, so an end beyond the row sums only the
                // bins that exist.
                for (int index = start; index <= end && index < row.Length; index++)
                {
                    sum += row[index];
                }
                // Same clamp as the cursor handler: a zero count becomes 1, so the percentage is
                // finite.
                long total = MaxLong(1L, GetHistogramCount(0));
                SetControlText(AltRowThreeValue, (sum * 100f / total).ToString((string)LookupString(157784)));
                SetControlText(AltRowTwoValue, sum.ToString());
                // This branch sets AltRowTwoValue itself and returns early, skipping the final
                // label update at the end.
                ReportRatio(GetHeaderText(), start, end, sum, total);
                return;
            }
            if (HasData)
            {
                // The firstSample sum uses ReadValue(0) as the total for both the label and
                // ReportRatio.
                for (int index = start; index <= end; index++)
                {
                    sum += ((long[])firstSample)[index];
                }
                SetControlText(AltRowThreeValue, (sum * 100f / ReadValue(0)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(177360), start, end, sum, ReadValue(0));
            }
            else if (!IsGrayscaleImage(detailSeries))
            {
                // Color images sum the red channel's bins only, over the image's pixel count.
                for (int index = start; index <= end; index++)
                {
                    sum += ((long[])GetHistogramValues(GetRedChannel(detailSeries)))[index];
                }
                SetControlText(AltRowThreeValue, (sum * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(149912), start, end, sum, GetPixelCount(detailSeries));
            }
            else
            {
                // Grayscale images sum the gray histogram's bins over the same pixel count.
                for (int index = start; index <= end; index++)
                {
                    sum += ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[index];
                }
                SetControlText(AltRowThreeValue, (sum * 100f / GetPixelCount(detailSeries)).ToString((string)LookupString(157784)));
                ReportRatio((string)LookupString(177160), start, end, sum, GetPixelCount(detailSeries));
            }
            // The sum label for the three non-row branches is written once here, after whichever
            // branch ran.
            SetControlText(AltRowTwoValue, sum.ToString());
        }
        #endregion
    }
}
#endregion
