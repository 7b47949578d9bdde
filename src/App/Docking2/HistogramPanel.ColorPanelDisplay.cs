using System.Drawing;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;
using App.Ui2;

namespace App.Docking2
{
	public partial class HistogramPanel : DockContent
	{
		/// <summary>
		/// Shows the statistics of the three channels of a ColorPanel: each channel's bins go into
		/// one plot and its mean, standard deviation, median, minimum and maximum go into that
		/// plot's row of labels.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateDisplay(ColorPanel e)
		{
			if (e == null)
				return;

			SetPlotColor(ValueSource, ((Color[])ChannelColors)[0]);
			SetPlotColor(autoHideCheckBox, ((Color[])ChannelColors)[1]);
			SetPlotColor(channelSwatch, ((Color[])ChannelColors)[2]);

			// The bins are kept in fields as well as passed to the plots, so later code in the
			// class can read the last computed channel data.
			firstSample = GetBins(GetRed(e));
			rawValues = GetBins(GetBlueSum(e));
			baseValues = GetBins(GetBlue(e));

			SetDataArray(ValueSource, firstSample);
			SetControlText(RowOneValue, GetMean(GetRed(e)).ToString((string)LookupString(157784)));
			SetControlText(AltRowFourValue, GetStandardDeviation(GetRed(e)).ToString((string)LookupString(157784)));
			SetControlText(RowTwoValue, GetMedian(GetRed(e)).ToString());
			SetControlText(RowThreeValue, GetMinimum(GetRed(e)).ToString());
			SetControlText(RowFourValue, GetMaximum(GetRed(e)).ToString());
			// RowFiveValue may be absent, so the peak level is shown only for the GetRed channel
			// and only when that label exists.
			if (RowFiveValue != null)
				SetControlText(RowFiveValue, GetPeakLevel(GetRed(e)).ToString());

			SetDataArray(autoHideCheckBox, rawValues);
			SetControlText(blueMeanLabel, GetMean(GetBlueSum(e)).ToString((string)LookupString(157784)));
			SetControlText(eighthPanel, GetStandardDeviation(GetBlueSum(e)).ToString((string)LookupString(157784)));
			SetControlText(checkBox, GetMedian(GetBlueSum(e)).ToString());
			SetControlText(categoryBox, GetMinimum(GetBlueSum(e)).ToString());
			SetControlText(headerLabel01, GetMaximum(GetBlueSum(e)).ToString());

			SetDataArray(channelSwatch, baseValues);
			SetControlText(cancelButton, GetMean(GetBlue(e)).ToString((string)LookupString(157784)));
			SetControlText(countLabel, GetStandardDeviation(GetBlue(e)).ToString((string)LookupString(157784)));
			SetControlText(minimumLabel, GetMedian(GetBlue(e)).ToString());
			SetControlText(meanLabel, GetMinimum(GetBlue(e)).ToString());
			SetControlText(groupLabel, GetMaximum(GetBlue(e)).ToString());

			// Every channel's plot and labels are made visible after their data is set.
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

			// The format items are filled next, and then the parameterless UpdateDisplay overload
			// refreshes the panel.
			PopulateFormatItems(true, false);
			UpdateDisplay();
		}

		/// <summary>
		/// Returns a total for channel e: 0 for GetRed or nameBox, 1 for GetBlueSum or emailBox, 2
		/// for GetBlue or phoneBox.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private long ReadValue(int e)
		{
			if (addressBox != null)
			{
				// With addressBox set, any index other than 0 or 1 selects the GetBlue channel.
				if (e == 0)
					return GetPixelTotal(GetRed(addressBox));
				if (e == 1)
					return GetPixelTotal(GetBlueSum(addressBox));
				return GetPixelTotal(GetBlue(addressBox));
			}
			// Without addressBox, a missing box or an index outside 0 to 2 falls through to 0.
			if (e == 0 && nameBox != null)
				return GetPixelCount(nameBox);
			if (e == 1 && emailBox != null)
				return GetPixelCount(emailBox);
			if (e == 2 && phoneBox != null)
				return GetPixelCount(phoneBox);
			return 0L;
		}

		/// <summary>
		/// Adds channel counts into e, h and i, folding every group of 2^j source bins into one
		/// target bin; o is the base-2 logarithm of the source bin count.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AccumulateCounts(long[] e, long[] h, long[] i, int j, int o)
		{
			if (addressBox != null)
			{
				AddShiftedCounts((long[])GetSampleBuffer(GetRed(addressBox)), e, j);
				AddShiftedCounts((long[])GetSampleBuffer(GetBlueSum(addressBox)), h, j);
				AddShiftedCounts((long[])GetSampleBuffer(GetBlue(addressBox)), i, j);
				return;
			}
			// For example, o = 16 and j = 8 read 65536 bins and fold them into 256, so source bin
			// 300 lands in bin 300 >> 8 = 1.
			int x = (int)Power(2d, o);
			for (int y = 0; y < x; y++)
			{
				// Each target array needs at least ((2^o - 1) >> j) + 1 entries, or the index goes
				// out of range.
				e[y >> j] += ((long[])GetHistogramValues(GetGrayHistogram(nameBox)))[y];
				h[y >> j] += ((long[])GetHistogramValues(GetGrayHistogram(emailBox)))[y];
				i[y >> j] += ((long[])GetHistogramValues(GetGrayHistogram(phoneBox)))[y];
			}
		}

		/// <summary>
		/// Sums source e into h by index shift: with i = 2, source bins 0 to 3 all add into h[0].
		/// Counts already in h are kept, so the caller must clear h for a fresh total.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddShiftedCounts(long[] e, long[] h, int i)
		{
			for (int j = 0; j < e.Length; j++)
				h[j >> i] += e[j];
		}
	}
}
