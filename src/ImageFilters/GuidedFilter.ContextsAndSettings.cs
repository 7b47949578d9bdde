/*
 * Helper routines for a filter that works on single-channel images held as row-major double arrays
 * of width × height, passed around as object. The image helpers read pixels with edges clamped,
 * measure local contrast in several directions, build Gaussian kernels, and convert values between
 * sRGB, linear, CIE L*a*b* and byte form. Each Prepare method and BuildGaussianKernel fills a
 * fresh state object and then hands its ApplyRow to Parallel.For over all rows. All rows therefore
 * share that object's fields, which must be set before the loop starts. A non-positive strength
 * skips the row pass and writes 1.0 into every blend entry. The rest are thin typed accessors over
 * ImageAdjustments, Image and Math.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using cz;
using da;
using db;
using dc;
using dd;
using de;
using ImageProcessing;

namespace ImageFilters
{
	internal static partial class GuidedFilter
	{
		/// <summary>
		/// Finds the two largest of eight values by passing each one through TrackBounds in turn.
		/// Equal values count separately, so inputs 5, 5, 1 (and the rest lower) give largest 5 and
		/// secondLargest 5. A NaN input changes nothing, because every comparison with it is false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FindRange(out double largest, out double secondLargest, double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8)
		{
			// Starting both at double.MinValue lets the first value always become largest. If all
			// eight inputs are NaN, both outputs stay at double.MinValue.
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
			// Both comparisons are strict. A value equal to largest falls through to the second
			// test and can still become secondLargest. Trace 3, 7, 5: 3 gives (3, Min), 7 gives
			// (7, 3), and 5 gives (7, 5).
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

		/// <summary>
		/// Mean absolute difference between pixels and their neighbours along a direction, averaged
		/// over a band of lines that cross it. The caller's (directionX, directionY) is stepped by
		/// a rounded amount, so a unit vector is expected. The result is scaled down by 32768.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double ComputeBilateralPixel(object data, int width, int height, int centerX, int centerY, int radius, double directionX, double directionY)
		{
			double total = 0.0;
			double weightSum = 0.0;
			// Rotating the direction by 90 degrees gives the normal, so the outer loop walks
			// 2·radius+1 sample points across the direction.
			double normalX = -directionY;
			double normalY = directionX;
			for (int across = -radius; across <= radius; across++)
			{
				// Offsets are rounded half away from zero. For direction (0.7071, 0.7071), step 1
				// gives offset (1, 1) and step 2 gives round(1.414) = 1, so two steps can land on
				// the same neighbour.
				int sampleX = centerX + GuidedFilter.RoundToInt(normalX * across);
				int sampleY = centerY + GuidedFilter.RoundToInt(normalY * across);
				for (int step = 1; step <= radius; step++)
				{
					// The weight depends only on step and radius. It could be hoisted out of the
					// across loop without changing the result.
					double weight = GuidedFilter.GetWeightFactor(step, radius);
					int offsetX = GuidedFilter.RoundToInt(directionX * step);
					int offsetY = GuidedFilter.RoundToInt(directionY * step);
					double center = GuidedFilter.SamplePixel(data, width, height, sampleX, sampleY);
					// Each step adds the differences to both the backward and forward neighbours.
					// SamplePixel clamps coordinates, so points off the image repeat the border
					// pixel.
					total += weight * (GuidedFilter.AbsDouble(center - GuidedFilter.SamplePixel(data, width, height, sampleX - offsetX, sampleY - offsetY)) + GuidedFilter.AbsDouble(center - GuidedFilter.SamplePixel(data, width, height, sampleX + offsetX, sampleY + offsetY)));
					// Two differences were added, so two weights are counted. With radius 1 every
					// weight is 1.0, giving weightSum = 3 × 1 × 2 = 6.
					weightSum += weight * 2.0;
				}
			}
			// The 1E-12 floor only matters when weightSum is 0, which happens for radius 0 or
			// less. Then total is also 0 and the method returns 0.
			return total / GuidedFilter.MaxDouble(32768.0 * weightSum, 1E-12);
		}

		/// <summary>
		/// Weight table by step and radius count. count ≤ 1 gives 1.0 for every step. count 2 gives
		/// 0.45 for step 1 and 1.0 for step 2. count ≥ 3 gives 0.25 for step 1, 0.55 for step 2 and
		/// 1.0 beyond. Nearer steps therefore count less.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double GetWeightFactor(int step, int count)
		{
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

		/// <summary>
		/// Rounds halves away from zero by shifting 0.5 toward the sign and truncating: 2.5 gives
		/// 3, -2.5 gives (int)(-3.0) = -3, and -2.4 gives -2. This is unlike Math.Round, which
		/// sends halves to the even neighbour.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int RoundToInt(double e)
		{
			if (!(e >= 0.0))
			{
				return (int)(e - 0.5);
			}
			return (int)(e + 0.5);
		}

		/// <summary>
		/// Fills blend for a contrast-based mix. The arrays are cast from object, so they must be
		/// double[]; blend is written in place.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PrepareFilterContext(object luminance, object blend, int width, int height, double strength)
		{
			GuidedFilter.ContrastEdgeBlend state = new GuidedFilter.ContrastEdgeBlend();
			state.luminance = (double[])luminance;
			state.width = width;
			state.height = height;
			state.blend = (double[])blend;
			// This fill walks blend.Length rather than width × height, so a longer blend array is
			// filled to its end.
			if (strength <= 0.0)
			{
				for (int index = 0; index < state.blend.Length; index++)
				{
					state.blend[index] = 1.0;
				}
				return;
			}
			// Strength is taken as a percentage, so 50 gives 0.5.
			state.normalizedContrast = strength / 100.0;
			// Each ApplyRow call gets one row index in 0..height-1. Rows may run in any order and
			// at the same time, so they share only the fields set above.
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		/// <summary>
		/// Same shape as PrepareFilterContext, plus a threshold band Low..high derived from
		/// strength and two fractions.
		/// </summary>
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
			// Here strength is divided by 20, so 40 gives scale 2.
			double scale = strength / 20.0;
			// lowFraction is clamped to [0, 0.999] before scaling. With scale 2 and lowFraction
			// 0.2, Low becomes 0.4.
			state.Low = GuidedFilter.MaxDouble(0.0, GuidedFilter.MinDouble(0.999, lowFraction)) * scale;
			// highFraction is clamped to [0.001, 1] and scaled, then kept at least 1E-06 above
			// Low. Low 0.4 and highFraction 0.6 give high 1.2. Swapped fractions, such as low 0.5
			// and high 0.3 at scale 1, give high 0.500001 rather than a band below Low.
			state.high = GuidedFilter.MaxDouble(state.Low + 1E-06, GuidedFilter.MaxDouble(0.001, GuidedFilter.MinDouble(1.0, highFraction)) * scale);
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		/// <summary>
		/// Snaps the value to the nearest 1/1024 before mapping it into the Low..high band through
		/// SmoothStep.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double QuantizeNormalized(double value, double low, double high)
		{
			// Example: 0.3004 × 1024 + 0.5 = 308.11, which floors to 308, so the quantized value
			// is 308/1024 ≈ 0.30078.
			double quantized = GuidedFilter.FloorDouble(value * 1024.0 + 0.5) / 1024.0;
			// The 1E-06 floor on the band width keeps the division finite when high equals low.
			return GuidedFilter.SmoothStep((quantized - low) / GuidedFilter.MaxDouble(high - low, 1E-06));
		}

		/// <summary>
		/// Band setup identical to PrepareEdgeContext, the same clamps and the same strength / 20
		/// scale, but with no edgeScale and a different row state.
		/// </summary>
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
			state.high = GuidedFilter.MaxDouble(state.Low + 1E-06, GuidedFilter.MaxDouble(0.001, GuidedFilter.MinDouble(1.0, highFraction)) * scale);
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		/// <summary>
		/// Strongest mean absolute step in the 3×3 neighbourhood of (x, y), checked in four
		/// orientations. Pixels outside the image repeat the border, so a flat region gives 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double ComputeEdgeWeight(object data, int width, int height, int x, int y)
		{
			double topLeft = GuidedFilter.SamplePixel(data, width, height, x - 1, y - 1);
			double top = GuidedFilter.SamplePixel(data, width, height, x, y - 1);
			double topRight = GuidedFilter.SamplePixel(data, width, height, x + 1, y - 1);
			double left = GuidedFilter.SamplePixel(data, width, height, x - 1, y);
			double center = GuidedFilter.SamplePixel(data, width, height, x, y);
			double right = GuidedFilter.SamplePixel(data, width, height, x + 1, y);
			double bottomLeft = GuidedFilter.SamplePixel(data, width, height, x - 1, y + 1);
			double bottom = GuidedFilter.SamplePixel(data, width, height, x, y + 1);
			double bottomRight = GuidedFilter.SamplePixel(data, width, height, x + 1, y + 1);
			// Six differences between horizontally adjacent pixels, two in each of the three rows.
			// The next line is the same for columns.
			double horizontal = GuidedFilter.AbsDouble(top - topLeft) + GuidedFilter.AbsDouble(topRight - top) + GuidedFilter.AbsDouble(center - left) + GuidedFilter.AbsDouble(right - center) + GuidedFilter.AbsDouble(bottom - bottomLeft) + GuidedFilter.AbsDouble(bottomRight - bottom);
			double vertical = GuidedFilter.AbsDouble(left - topLeft) + GuidedFilter.AbsDouble(bottomLeft - left) + GuidedFilter.AbsDouble(center - top) + GuidedFilter.AbsDouble(bottom - center) + GuidedFilter.AbsDouble(right - topRight) + GuidedFilter.AbsDouble(bottomRight - right);
			// Four differences along each diagonal orientation: two through the centre and two on
			// the off-centre diagonals.
			double diagonal = GuidedFilter.AbsDouble(center - topLeft) + GuidedFilter.AbsDouble(bottomRight - center) + GuidedFilter.AbsDouble(right - top) + GuidedFilter.AbsDouble(bottom - left);
			double antiDiagonal = GuidedFilter.AbsDouble(center - topRight) + GuidedFilter.AbsDouble(bottomLeft - center) + GuidedFilter.AbsDouble(left - top) + GuidedFilter.AbsDouble(bottom - right);
			// Each divisor is the term count times 32768: 196608 = 6 × 32768 and 131072 = 4 ×
			// 32768. Every weight is thus a mean difference divided by 32768, so the four can be
			// compared.
			double horizontalWeight = horizontal / 196608.0;
			double verticalWeight = vertical / 196608.0;
			double diagonalDivisor = 131072.0;
			double diagonalWeight = diagonal / diagonalDivisor;
			double antiDiagonalWeight = antiDiagonal / diagonalDivisor;
			// Example: left column 0, the other columns 32768. Horizontal gives 3 × 32768 / 196608
			// = 0.5, vertical gives 0, and both diagonals give 65536 / 131072 = 0.5, so the result
			// is 0.5.
			return GuidedFilter.MaxDouble(GuidedFilter.MaxDouble(horizontalWeight, verticalWeight), GuidedFilter.MaxDouble(diagonalWeight, antiDiagonalWeight));
		}

		/// <summary>
		/// Contrast blend setup with a centre alpha kept in [0, 1].
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PrepareBilateralContext(object luminance, object blend, int width, int height, double strength, double alpha)
		{
			GuidedFilter.BilateralState state = new GuidedFilter.BilateralState();
			state.luminance = (double[])luminance;
			state.width = width;
			state.height = height;
			state.blend = (double[])blend;
			// Clamping means alpha 1.4 is stored as 1.0 and -0.2 as 0.
			state.centerAlpha = GuidedFilter.MaxDouble(0.0, GuidedFilter.MinDouble(1.0, alpha));
			// A zero or negative alpha, after clamping to [0, 1], hands the whole job to
			// PrepareFilterContext, which also receives strength as given.
			if (state.centerAlpha <= 0.0)
			{
				GuidedFilter.PrepareFilterContext(state.luminance, state.blend, state.width, state.height, strength);
				return;
			}
			// The strength check comes after the alpha check. With alpha 0 the blend fill for
			// non-positive strength therefore happens inside PrepareFilterContext instead.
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

		/// <summary>
		/// Builds an unnormalised 1-D Gaussian kernel and applies it to every row in one direction,
		/// chosen by horizontal. The weight sum goes to the row state together with the kernel.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void BuildGaussianKernel(object source, object destination, int width, int height, double sigma, bool horizontal, int maxRadius = 15)
		{
			GuidedFilter.GaussianKernelState state = new GuidedFilter.GaussianKernelState();
			state.source = (double[])source;
			state.width = width;
			state.height = height;
			state.horizontal = horizontal;
			state.destination = (double[])destination;
			// Small sigmas get fixed radii 1, 2 or 3. Otherwise the radius is ceil(3·sigma),
			// capped at 15: sigma 1.2 gives 4, sigma 2 gives 6, and sigma 6 gives 18, which
			// becomes 15.
			state.radius = sigma < 0.6 ? 1 : sigma <= 0.84 ? 2 : sigma <= 1.15 ? 3 : GuidedFilter.MinInt(15, GuidedFilter.MaxInt(1, (int)GuidedFilter.CeilingDouble(sigma * 3.0)));
			// maxRadius can only shrink the radius. A maxRadius of 0 or less is treated as 1.
			state.radius = GuidedFilter.MinInt(state.radius, GuidedFilter.MaxInt(1, maxRadius));
			double variance = sigma * sigma;
			state.kernel = new double[state.radius * 2 + 1];
			state.weightTotal = 0.0;
			for (int offset = -state.radius; offset <= state.radius; offset++)
			{
				// The centre weight is exactly 1.0. With sigma 0 the variance is 0, so every other
				// exponent is -infinity and its weight 0, leaving kernel [0, 1, 0].
				double weight = offset == 0 ? 1.0 : GuidedFilter.ExpDouble(-0.5 * offset * offset / variance);
				state.kernel[offset + state.radius] = weight;
				// Example, sigma 1.0 with radius 3: the weights are 0.0111, 0.1353, 0.6065, 1,
				// 0.6065, 0.1353, 0.0111, and weightTotal is about 2.5058.
				state.weightTotal = state.weightTotal + weight;
			}
			System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
		}

		/// <summary>
		/// Reads one pixel with coordinates clamped to the image, so outside reads repeat the edge:
		/// x = -3 reads column 0, and x = width+2 reads column width-1. width and height must be at
		/// least 1, because an empty array has no index 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double SamplePixel(object data, int width, int height, int x, int y)
		{
			x = GuidedFilter.MaxInt(0, GuidedFilter.MinInt(width - 1, x));
			y = GuidedFilter.MaxInt(0, GuidedFilter.MinInt(height - 1, y));
			// Row-major layout: pixel (x, y) lives at y·width + x.
			return ((double[])data)[y * width + x];
		}

		/// <summary>
		/// sRGB decoding on the 0..1 scale: linear below 0.04045, power 2.4 above.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double SrgbToLinear(double value)
		{
			if (value <= 0.04045)
			{
				return value / 12.92;
			}
			// Example: 0.5 becomes (0.555 / 1.055)^2.4 ≈ 0.214.
			return GuidedFilter.PowDouble((value + 0.055) / 1.055, 2.4);
		}

		/// <summary>
		/// sRGB encoding, the inverse of SrgbToLinear. The exponent 0.41666… is 1/2.4.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double LinearToSrgb(double value)
		{
			// Negative inputs are clamped to 0 so the power never receives a negative base. Values
			// above 1 are not clamped.
			value = GuidedFilter.MaxDouble(0.0, value);
			// The break at 0.0031308 matches 0.04045 / 12.92 on the decode side, so the two linear
			// pieces meet.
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
			return 7.787037037 * value + 0.13793103448275862;
		}

		/// <summary>
		/// Inverse of LabTransformForward. Comparing the cube with the same threshold is the same
		/// as testing value &gt; 6/29, so each branch undoes the matching forward branch.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double LabTransformInverse(double value)
		{
			double cubed = value * value * value;
			if (cubed > 0.00885645168)
			{
				return cubed;
			}
			return (value - 0.13793103448275862) / 7.787037037;
		}

		/// <summary>
		/// Scales 0..1 to 0..255 and clamps. Math.Round sends halves to the even neighbour, so 0.5
		/// gives 127.5, which rounds to 128. Out-of-range input saturates: -0.1 gives 0 and 1.2
		/// gives 255.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static byte ToByteChannel(double value)
		{
			return (byte)GuidedFilter.MaxInt(0, GuidedFilter.MinInt(255, (int)GuidedFilter.RoundDouble(value * 255.0)));
		}

		/// <summary>
		/// The six IsSupportedFormat checks, A through F, each forward to one ImageAdjustments
		/// query and add no logic of their own.
		/// </summary>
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

		/// <summary>
		/// Forwards to IsSignificant without changing the value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsUnknownFormat(object value)
		{
			return GuidedFilter.IsSignificant(value);
		}

		/// <summary>
		/// The object cast throws InvalidCastException if adjustments is not an ImageAdjustments.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadSettingsObject(object adjustments)
		{
			return ((ImageAdjustments)adjustments).GetCurveTable();
		}

		/// <summary>
		/// The Math wrappers from here on pass arguments straight through. Math.Max and Math.Min
		/// return NaN when either double argument is NaN, which also applies to every clamp built
		/// from them above.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int MaxInt(int first, int second)
		{
			return Math.Max(first, second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)] internal static int MinInt(int first, int second) { return Math.Min(first, second); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double MaxDouble(double first, double second) { return Math.Max(first, second); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double MinDouble(double first, double second) { return Math.Min(first, second); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double AbsDouble(double value) { return Math.Abs(value); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double ExpDouble(double value) { return Math.Exp(value); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double PowDouble(double value, double exponent) { return Math.Pow(value, exponent); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double FloorDouble(double value) { return Math.Floor(value); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double CeilingDouble(double value) { return Math.Ceiling(value); }
		/// <summary>
		/// Math.Round with no mode rounds halves to even; ToByteChannel depends on this.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static double RoundDouble(double value) { return Math.Round(value); }
		/// <summary>
		/// Copies the first length elements. The arrays must be compatible and each at least length
		/// long, or Array.Copy throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static void CopyArray(object source, object destination, int length) { Array.Copy((Array)source, (Array)destination, length); }
		/// <summary>
		/// Passing the image's own pixel Width and Height sets the drawn size explicitly, rather
		/// than the size DrawImage(image, x, y) derives from the image resolution.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static void DrawBitmapUnscaled(object graphics, object image, int x, int y) { ((Graphics)graphics).DrawImage((Image)image, x, y, ((Image)image).Width, ((Image)image).Height); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static object GetLookupObject(int id) { return ir.ResourceStrings.agwv(id); }

		/// <summary>
		/// The iterative sharpen needs no host beyond the start-up step every class runs first.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsHostReady()
		{
			Diagnostics2.Bootstrapper.agzk();
			return true;
		}

		/// <summary>
		/// One sample through the same levels, gain and tone mapping as the lookup tables, on the
		/// 0..1 scale.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double ComputeScaledSample(double value, object settings, ColorChannel channel)
		{
			// Example: a table entry of 32768 gives 32768 / 65535 ≈ 0.500008.
			return ComputeLutEntry(value, settings, channel) / 65535d;
		}

		/// <summary>
		/// The edge features of ExtractEdgeFeatures taken at twice the distance, for the wide mix in
		/// BuildGuideRow.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void mcj(Func<int, int, int> sample, object features)
		{
			// The wrapper doubles both offsets before sampling, so a request for (1, -1) reads (2,
			// -2).
			ExtractEdgeFeatures((dx, dy) => sample(2 * dx, 2 * dy), features);
		}

		/// <summary>
		/// Kernels of the directional projection (ConfigureEdgeJob): [0] the plain Gaussian of the
		/// correction radius, [1] a narrower isotropic one, and [2 + d] one per direction index d of
		/// BuildDirectionalResponse, stretched across the direction that varies most, that is
		/// along the edge.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static object BoxDouble(double radius)
		{
			// Gradient angles in degrees, in pairs 90 degrees apart. Position d is the direction
			// index used for kernel d + 2.
			double[] gradientAngles = { 0d, 90d, 22.5d, 112.5d, 45d, 135d, 67.5d, 157.5d };
			// Ten slots: the two isotropic kernels followed by the eight directional ones.
			double[][] kernels = new double[gradientAngles.Length + 2][];
			kernels[0] = BuildGaussianKernel(radius, radius, 1d, 0d);
			kernels[1] = BuildGaussianKernel(radius * 0.5, radius * 0.5, 1d, 0d);
			for (int d = 0; d < gradientAngles.Length; d++)
			{
				// Adding 90 degrees turns the gradient angle into the edge direction, converted to
				// radians. Angle 45 becomes 135 degrees, whose (cos, sin) is about (-0.7071,
				// 0.7071).
				double along = (gradientAngles[d] + 90d) * Math.PI / 180d;
				kernels[d + 2] = BuildGaussianKernel(radius, radius * 0.5, Math.Cos(along), Math.Sin(along));
			}
			return kernels;
		}

		/// <summary>
		/// Each accessor from here to the end casts its argument and returns one value as read. A
		/// wrong type throws InvalidCastException at the cast, and nothing is clamped or defaulted.
		/// </summary>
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

		/// <summary>
		/// Returns the value of GetAutoLevels, while IsSupportedFormatA asks HasAutoLevels. The
		/// other setting pairs follow the same split between a Has query and a Get read.
		/// </summary>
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

		/// <summary>
		/// The three gains are read from properties, not getter methods, and come back as double.
		/// </summary>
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

		// The sharpen settings, in the order DescribeSettings lists them.
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetSharpenRadiusLimit5x5(object adjustments) { return ((ImageAdjustments)adjustments).SharpenRadiusLimit5x5; }
		/// <summary>
		/// The sharpen and edge accessors keep their short GetL names. Each maps to exactly the
		/// getter in its body.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLrm(object adjustments) { return ((ImageAdjustments)adjustments).GetSharpenEnabled(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLro(object adjustments) { return ((ImageAdjustments)adjustments).GetSharpenAmount(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLrq(object adjustments) { return ((ImageAdjustments)adjustments).GetSharpenThreshold(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLru(object adjustments) { return ((ImageAdjustments)adjustments).GetEdgeStrength(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLrw(object adjustments) { return ((ImageAdjustments)adjustments).GetEdgeEnabled(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLry(object adjustments) { return ((ImageAdjustments)adjustments).GetEdgeRadius(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLsa(object adjustments) { return ((ImageAdjustments)adjustments).GetSaturation(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLsc(object adjustments) { return ((ImageAdjustments)adjustments).GetHueShift(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLse(object adjustments) { return ((ImageAdjustments)adjustments).GetContrast(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLsg(object adjustments) { return ((ImageAdjustments)adjustments).GetVignetteEnabled(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static AnchorSide GetLsi(object adjustments) { return ((ImageAdjustments)adjustments).GetVignetteMask(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLsk(object adjustments) { return ((ImageAdjustments)adjustments).GetVignetteStrength(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLsm(object adjustments) { return ((ImageAdjustments)adjustments).GetVignetteRadius(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLso(object adjustments) { return ((ImageAdjustments)adjustments).GetBrightness(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLsq(object adjustments) { return ((ImageAdjustments)adjustments).GetExposure(); }
		/// <summary>
		/// Several accessors return enum or struct types, such as ChannelMap here and BoundsBox,
		/// ColorSpace, ChannelValue and BlendMode below. Each value is returned exactly as the
		/// getter gives it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static ChannelMap GetLss(object adjustments) { return ((ImageAdjustments)adjustments).GetOutputFormat(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLsu(object adjustments) { return ((ImageAdjustments)adjustments).GetDither(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLsw(object adjustments) { return ((ImageAdjustments)adjustments).GetInvert(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLsy(object adjustments) { return ((ImageAdjustments)adjustments).GetTint(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLta(object adjustments) { return ((ImageAdjustments)adjustments).GetGrayscale(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLtc(object adjustments) { return ((ImageAdjustments)adjustments).GetBlurRadius(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLte(object adjustments) { return ((ImageAdjustments)adjustments).GetBlurPasses(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static BoundsBox GetLtg(object adjustments) { return ((ImageAdjustments)adjustments).GetLutPalette(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLti(object adjustments) { return ((ImageAdjustments)adjustments).GetLutSize(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLtk(object adjustments) { return ((ImageAdjustments)adjustments).GetLutOffset(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLtm(object adjustments) { return ((ImageAdjustments)adjustments).GetLutScale(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLto(object adjustments) { return ((ImageAdjustments)adjustments).GetBorderWidth(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLtq(object adjustments) { return ((ImageAdjustments)adjustments).GetBorderStyle(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static ColorSpace GetLts(object adjustments) { return ((ImageAdjustments)adjustments).GetMetadataBlock(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLtu(object adjustments) { return ((ImageAdjustments)adjustments).GetTileWidth(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLtw(object adjustments) { return ((ImageAdjustments)adjustments).GetTileHeight(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLty(object adjustments) { return ((ImageAdjustments)adjustments).GetScaleX(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLua(object adjustments) { return ((ImageAdjustments)adjustments).GetScaleY(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLuc(object adjustments) { return ((ImageAdjustments)adjustments).GetRotation(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLue(object adjustments) { return ((ImageAdjustments)adjustments).GetCropLeft(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLug(object adjustments) { return ((ImageAdjustments)adjustments).GetCropTop(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLui(object adjustments) { return ((ImageAdjustments)adjustments).GetJpegQuality(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLuk(object adjustments) { return ((ImageAdjustments)adjustments).GetPngLevel(); }
		/// <summary>
		/// Thread, pass, seed and frame counts come back as plain ints with no lower bound applied
		/// here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLum(object adjustments) { return ((ImageAdjustments)adjustments).GetThreadCount(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLuo(object adjustments) { return ((ImageAdjustments)adjustments).GetPassCount(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLuq(object adjustments) { return ((ImageAdjustments)adjustments).GetSeedValue(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLus(object adjustments) { return ((ImageAdjustments)adjustments).GetFrameIndex(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLuv(object adjustments) { return ((ImageAdjustments)adjustments).GetFrameCount(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLux(object adjustments) { return ((ImageAdjustments)adjustments).GetChannelOrder(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLuz(object adjustments) { return ((ImageAdjustments)adjustments).GetBitDepth(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLvb(object adjustments) { return ((ImageAdjustments)adjustments).GetMaxWidth(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLvd(object adjustments) { return ((ImageAdjustments)adjustments).GetMaxHeight(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLvf(object adjustments) { return ((ImageAdjustments)adjustments).GetMinWidth(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLvh(object adjustments) { return ((ImageAdjustments)adjustments).GetMinHeight(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLvj(object adjustments) { return ((ImageAdjustments)adjustments).GetPixelStride(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static ChannelValue GetLvl(object adjustments) { return ((ImageAdjustments)adjustments).GetProfileSource(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLvn(object adjustments) { return ((ImageAdjustments)adjustments).GetOutputEnabled(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static BlendMode GetLvp(object adjustments) { return ((ImageAdjustments)adjustments).GetProgressSink(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLvr(object adjustments) { return ((ImageAdjustments)adjustments).GetOffsetX(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLvt(object adjustments) { return ((ImageAdjustments)adjustments).GetOffsetY(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLvv(object adjustments) { return ((ImageAdjustments)adjustments).GetPadding(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLvx(object adjustments) { return ((ImageAdjustments)adjustments).GetFlipHorizontal(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLvz(object adjustments) { return ((ImageAdjustments)adjustments).GetFlipVertical(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwb(object adjustments) { return ((ImageAdjustments)adjustments).GetPreserveAlpha(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwd(object adjustments) { return ((ImageAdjustments)adjustments).GetPremultiply(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwf(object adjustments) { return ((ImageAdjustments)adjustments).GetClampRange(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwh(object adjustments) { return ((ImageAdjustments)adjustments).GetSmoothEdges(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwj(object adjustments) { return ((ImageAdjustments)adjustments).GetRoundCorners(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwl(object adjustments) { return ((ImageAdjustments)adjustments).GetUseCache(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwn(object adjustments) { return ((ImageAdjustments)adjustments).GetParallelExecution(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLwp(object adjustments) { return ((ImageAdjustments)adjustments).GetNoiseAmount(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetLwr(object adjustments) { return ((ImageAdjustments)adjustments).GetDebugOverlay(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLwt(object adjustments) { return ((ImageAdjustments)adjustments).GetBlendRatio(); }
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLwv(object adjustments) { return ((ImageAdjustments)adjustments).GetGammaCurve(); }
		/// <summary>
		/// The last accessor behaves like the rest: a cast, one getter call, and no validation.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static float GetLwx(object adjustments) { return ((ImageAdjustments)adjustments).GetFalloff(); }
	}
}
