using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using ImageProcessing;

namespace ImageFilters
{
	internal static partial class GuidedFilter
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FindRange(out double largest, out double secondLargest, double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8)
		{
			// Starting from double.MinValue means any finite input replaces these; a NaN input
			// fails every comparison and is ignored.
			largest = double.MinValue;
			secondLargest = double.MinValue;
			GuidedFilter.TrackBounds(value1, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value2, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value3, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value4, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value5, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value6, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value7, ref largest, ref secondLargest);
			GuidedFilter.TrackBounds(value8, ref largest, ref secondLargest);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void TrackBounds(double value, ref double largest, ref double secondLargest)
		{
			// A value equal to the current largest does not shift it down, but it can still become
			// secondLargest through the else branch.
			if (value > largest)
			{
				secondLargest = largest;
				largest = value;
			}
			else if (value > secondLargest)
			{
				secondLargest = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double ComputeBilateralPixel(object data, int width, int height, int centerX, int centerY, int radius, double directionX, double directionY)
		{
			double total = 0.0;
			double weightSum = 0.0;
			// The normal is the direction rotated by 90 degrees, so the outer loop walks across
			// the direction while the inner loop compares samples along it.
			double normalX = -directionY;
			double normalY = directionX;
			for (int across = -radius; across <= radius; across++)
			{
				int sampleX = centerX + GuidedFilter.ComputeRoundedIndex(normalX * across);
				int sampleY = centerY + GuidedFilter.ComputeRoundedIndex(normalY * across);
				for (int step = 1; step <= radius; step++)
				{
					double weight = GuidedFilter.ComputeIndexedMix(step, radius);
					int offsetX = GuidedFilter.ComputeRoundedIndex(directionX * step);
					int offsetY = GuidedFilter.ComputeRoundedIndex(directionY * step);
					// The centre sample does not depend on step, so it is the same value on every
					// pass of this inner loop.
					double center = GuidedFilter.SampleWindowTotal(data, width, height, sampleX, sampleY);
					total += weight * (GuidedFilter.AbsDouble(center - GuidedFilter.SampleWindowTotal(data, width, height, sampleX - offsetX, sampleY - offsetY)) + GuidedFilter.AbsDouble(center - GuidedFilter.SampleWindowTotal(data, width, height, sampleX + offsetX, sampleY + offsetY)));
					weightSum += weight * 2.0;
				}
			}
			// Each direction contributes two differences per step, so weightSum counts them; the
			// 32768 factor rescales the sampled totals, and the 1E-12 floor keeps the division
			// finite when every weight is zero.
			return total / GuidedFilter.MaxDouble(32768.0 * weightSum, 1E-12);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double GetWeightFactor(int step, int count)
		{
			// One step or fewer gives full weight; with two steps the first is 0.45, otherwise the
			// first two are 0.25 and 0.55 and the rest 1.0.
			if (count <= 1)
			{
				return 1.0;
			}
			if (count == 2)
			{
				return step <= 1 ? 0.45 : 1.0;
			}
			if (step <= 1)
			{
				return 0.25;
			}
			if (step == 2)
			{
				return 0.55;
			}
			return 1.0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int RoundToInt(double e)
		{
			// Rounds halves away from zero, e.g. 2.5 to 3 and -2.5 to -3; written as !(e >= 0) so
			// NaN takes the negative branch.
			if (!(e >= 0.0))
			{
				return (int)(e - 0.5);
			}
			return (int)(e + 0.5);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PrepareFilterContext(object luminance, object blend, int width, int height, double strength)
		{
			GuidedFilter.ContrastEdgeBlend state = new GuidedFilter.ContrastEdgeBlend();
			state.luminance = (double[])luminance;
			state.width = width;
			state.height = height;
			state.blend = (double[])blend;
			// A non-positive strength fills the blend map with 1.0 and skips the parallel pass.
			if (strength <= 0.0)
			{
				for (int index = 0; index < state.blend.Length; index++)
				{
					state.blend[index] = 1.0;
				}
				return;
			}
			state.normalizedContrast = strength / 100.0;
			// Each row is handled by one task; rows must write only their own part of blend for
			// this to be race free.
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PrepareEdgeContext(object luminance, object blend, int width, int height, double strength, double edgeScale, double lowFraction, double highFraction)
		{
			GuidedFilter.EdgeFilterState state = new GuidedFilter.EdgeFilterState();
			state.luminance = (double[])luminance;
			state.width = width;
			state.height = height;
			state.edgeScale = edgeScale;
			state.blend = (double[])blend;
			if (strength <= 0.0)
			{
				for (int index = 0; index < state.blend.Length; index++)
				{
					state.blend[index] = 1.0;
				}
				return;
			}
			double scale = strength / 20.0;
			// lowFraction is clamped to [0, 0.999] before scaling by strength / 20.
			state.Low = GuidedFilter.MaxDouble(0.0, GuidedFilter.MinDouble(0.999, lowFraction)) * scale;
			// high is kept at least 1E-06 above Low so the band between them is never empty; e.g.
			// strength 40, lowFraction 0.2, highFraction 0.6 give Low 0.4 and high 1.2.
			state.high = GuidedFilter.MaxDouble(state.Low + 1E-06, GuidedFilter.MaxDouble(0.001, GuidedFilter.MinDouble(1.0, highFraction)) * scale);
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double QuantizeNormalized(double value, double low, double high)
		{
			// Rounding to 1/1024 steps first, e.g. 0.30004 becomes 307/1024, so nearly equal
			// inputs map to the same output.
			double quantized = GuidedFilter.FloorDouble(value * 1024.0 + 0.5) / 1024.0;
			// The 1E-06 floor keeps the divisor positive if high does not exceed low.
			return GuidedFilter.ComputeScalarOffset((quantized - low) / GuidedFilter.MaxDouble(high - low, 1E-06));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PrepareToneMapContext(object luminance, object blend, int width, int height, double strength, double lowFraction, double highFraction)
		{
			GuidedFilter.ThresholdBlendFilter state = new GuidedFilter.ThresholdBlendFilter();
			state.luminance = (double[])luminance;
			state.width = width;
			state.height = height;
			state.blend = (double[])blend;
			if (strength <= 0.0)
			{
				for (int index = 0; index < state.blend.Length; index++)
				{
					state.blend[index] = 1.0;
				}
				return;
			}
			double scale = strength / 20.0;
			state.Low = GuidedFilter.MaxDouble(0.0, GuidedFilter.MinDouble(0.999, lowFraction)) * scale;
			// Same band rule as the edge context: high stays at least 1E-06 above Low.
			state.high = GuidedFilter.MaxDouble(state.Low + 1E-06, GuidedFilter.MaxDouble(0.001, GuidedFilter.MinDouble(1.0, highFraction)) * scale);
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double ComputeEdgeWeight(object data, int width, int height, int x, int y)
		{
			double topLeft = GuidedFilter.SampleWindowTotal(data, width, height, x - 1, y - 1);
			double top = GuidedFilter.SampleWindowTotal(data, width, height, x, y - 1);
			double topRight = GuidedFilter.SampleWindowTotal(data, width, height, x + 1, y - 1);
			double left = GuidedFilter.SampleWindowTotal(data, width, height, x - 1, y);
			double center = GuidedFilter.SampleWindowTotal(data, width, height, x, y);
			double right = GuidedFilter.SampleWindowTotal(data, width, height, x + 1, y);
			double bottomLeft = GuidedFilter.SampleWindowTotal(data, width, height, x - 1, y + 1);
			double bottom = GuidedFilter.SampleWindowTotal(data, width, height, x, y + 1);
			double bottomRight = GuidedFilter.SampleWindowTotal(data, width, height, x + 1, y + 1);
			double horizontal = GuidedFilter.AbsDouble(top - topLeft) + GuidedFilter.AbsDouble(topRight - top) + GuidedFilter.AbsDouble(center - left) + GuidedFilter.AbsDouble(right - center) + GuidedFilter.AbsDouble(bottom - bottomLeft) + GuidedFilter.AbsDouble(bottomRight - bottom);
			double vertical = GuidedFilter.AbsDouble(left - topLeft) + GuidedFilter.AbsDouble(bottomLeft - left) + GuidedFilter.AbsDouble(center - top) + GuidedFilter.AbsDouble(bottom - center) + GuidedFilter.AbsDouble(right - topRight) + GuidedFilter.AbsDouble(bottomRight - right);
			double diagonal = GuidedFilter.AbsDouble(center - topLeft) + GuidedFilter.AbsDouble(bottomRight - center) + GuidedFilter.AbsDouble(right - top) + GuidedFilter.AbsDouble(bottom - left);
			double antiDiagonal = GuidedFilter.AbsDouble(center - topRight) + GuidedFilter.AbsDouble(bottomLeft - center) + GuidedFilter.AbsDouble(left - top) + GuidedFilter.AbsDouble(bottom - right);
			// Horizontal and vertical sums hold six differences, diagonal sums four, so the
			// divisors 196608 and 131072 are both 32768 times the term count and put the four
			// directions on one scale.
			double horizontalWeight = horizontal / 196608.0;
			double verticalWeight = vertical / 196608.0;
			double diagonalDivisor = 131072.0;
			double diagonalWeight = diagonal / diagonalDivisor;
			double antiDiagonalWeight = antiDiagonal / diagonalDivisor;
			// The strongest directional average wins, so an edge in any one direction sets the
			// weight.
			return GuidedFilter.MaxDouble(GuidedFilter.MaxDouble(horizontalWeight, verticalWeight), GuidedFilter.MaxDouble(diagonalWeight, antiDiagonalWeight));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PrepareBilateralContext(object luminance, object blend, int width, int height, double strength, double alpha)
		{
			GuidedFilter.BilateralState state = new GuidedFilter.BilateralState();
			state.luminance = (double[])luminance;
			state.width = width;
			state.height = height;
			state.blend = (double[])blend;
			state.centerAlpha = GuidedFilter.MaxDouble(0.0, GuidedFilter.MinDouble(1.0, alpha));
			// A zero or negative alpha, after clamping to [0, 1], hands the whole job to
			// ApplyStageV, which also receives strength as given.
			if (state.centerAlpha <= 0.0)
			{
				GuidedFilter.ApplyStageV(state.luminance, state.blend, state.width, state.height, strength);
				return;
			}
			if (strength <= 0.0)
			{
				for (int index = 0; index < state.blend.Length; index++)
				{
					state.blend[index] = 1.0;
				}
				return;
			}
			state.normalizedContrast = strength / 100.0;
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void BuildGaussianKernel(object source, object destination, int width, int height, double sigma, bool horizontal, int maxRadius = 15)
		{
			GuidedFilter.GaussianKernelState state = new GuidedFilter.GaussianKernelState();
			state.source = (double[])source;
			state.width = width;
			state.height = height;
			state.horizontal = horizontal;
			state.destination = (double[])destination;
			// Small sigmas get fixed radii (below 0.6 gives 1, up to 0.84 gives 2, up to 1.15
			// gives 3); larger ones use ceil(3 * sigma) capped at 15, e.g. sigma 2.2 gives radius
			// 7.
			state.radius = sigma < 0.6 ? 1 : sigma <= 0.84 ? 2 : sigma <= 1.15 ? 3 : GuidedFilter.MinInt(15, GuidedFilter.MaxInt(1, (int)GuidedFilter.CeilingDouble(sigma * 3.0)));
			// maxRadius can only shrink the radius, and a maxRadius of zero or less still leaves a
			// radius of 1.
			state.radius = GuidedFilter.MinInt(state.radius, GuidedFilter.MaxInt(1, maxRadius));
			double variance = sigma * sigma;
			state.kernel = new double[state.radius * 2 + 1];
			state.weightTotal = 0.0;
			for (int offset = -state.radius; offset <= state.radius; offset++)
			{
				// Weights are left unnormalised; weightTotal is kept so each row can divide by it.
				// A sigma of zero makes variance zero, so every offset other than 0 yields exp of
				// negative infinity, which is 0.
				double weight = GuidedFilter.ExpDouble(-0.5 * offset * offset / variance);
				state.kernel[offset + state.radius] = weight;
				state.weightTotal = state.weightTotal + weight;
			}
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double SamplePixel(object data, int width, int height, int x, int y)
		{
			// Coordinates outside the image are clamped to the nearest edge pixel, so border reads
			// repeat the outermost row or column.
			x = GuidedFilter.MaxInt(0, GuidedFilter.MinInt(width - 1, x));
			y = GuidedFilter.MaxInt(0, GuidedFilter.MinInt(height - 1, y));
			return ((double[])data)[y * width + x];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double SrgbToLinear(double value)
		{
			// sRGB piecewise decode: a linear segment up to 0.04045, the 2.4 power curve above it.
			if (value <= 0.04045)
			{
				return value / 12.92;
			}
			return GuidedFilter.PowDouble((value + 0.055) / 1.055, 2.4);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double LinearToSrgb(double value)
		{
			// Negative input is clamped to 0 before encoding, so the result is never below 0.
			value = GuidedFilter.MaxDouble(0.0, value);
			if (value <= 0.0031308)
			{
				return value * 12.92;
			}
			return 1.055 * GuidedFilter.PowDouble(value, 0.4166666666666667) - 0.055;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double LabTransformForward(double value)
		{
			if (value > 0.00885645168)
			{
				return GuidedFilter.PowDouble(value, 0.3333333333333333);
			}
			// Below the threshold the cube root is replaced by a line, 7.787 * v + 16/116, which
			// joins the cube root branch at the threshold.
			return 7.787037037 * value + 0.13793103448275862;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double LabTransformInverse(double value)
		{
			double cubed = value * value * value;
			// The inverse tests the cubed value against the same threshold the forward transform
			// uses.
			if (cubed > 0.00885645168)
			{
				return cubed;
			}
			return (value - 0.13793103448275862) / 7.787037037;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static byte ToByteChannel(double value)
		{
			// Rounds to the nearest of 256 levels and clamps, so values outside [0, 1] map to 0 or
			// 255.
			return (byte)GuidedFilter.MaxInt(0, GuidedFilter.MinInt(255, (int)GuidedFilter.RoundDouble(value * 255.0)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSupportedFormatA(object adjustments)
		{
			return ImageAdjustments.HasAutoLevels(adjustments);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSupportedFormatB(object adjustments)
		{
			return ImageAdjustments.HasLumaWeights(adjustments);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSupportedFormatC(object adjustments)
		{
			return ImageAdjustments.HasClipHighlights(adjustments);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSupportedFormatD(object adjustments)
		{
			return ImageAdjustments.HasNonUnitGains(adjustments);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSupportedFormatE(object adjustments)
		{
			return ImageAdjustments.HasDenoise(adjustments);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSupportedFormatF(object adjustments)
		{
			return ImageAdjustments.HasCurveData(adjustments);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsUnknownFormat(object value)
		{
			return GuidedFilter.IsSignificant(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadSettingsObject(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetCurveTable();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int MaxInt(int first, int second)
		{
			return Math.Max(first, second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetImageWidth(object image)
		{
			return ((Image)image).Width;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetImageHeight(object image)
		{
			return ((Image)image).Height;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static PixelFormat GetPixelFormat(object image)
		{
			return ((Image)image).PixelFormat;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GetBoolSettingA(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetAutoLevels();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double GetDoubleSettingA(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetLumaRed();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double GetDoubleSettingB(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetLumaGreen();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GetBoolSettingB(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetClipHighlights();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double GetRedGain(object adjustments)
		{
			return ((ImageAdjustments)adjustments).RedGain;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double GetGreenGain(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GreenGain;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double GetBlueGain(object adjustments)
		{
			return ((ImageAdjustments)adjustments).BlueGain;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GetBoolSettingC(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetDenoise();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static float GetGamma(object adjustments)
		{
			return ((ImageAdjustments)adjustments).Gamma;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetIntSettingA(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetNoiseLevel();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetIntSettingB(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetCurveSize();
		}
	}
}
