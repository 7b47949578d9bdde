/*
 * Helper routines for direction-aware image smoothing. They measure responses along eight
 * directions 22.5 degrees apart, pick the dominant orientation, and blend several scales of sample
 * sets into one value. They also build rotated anisotropic Gaussian kernels, pull a value back
 * toward the range of its 3x3 neighbourhood, and run a row-parallel smoothing job. Pixel arrays
 * and kernels arrive typed as object and are cast to double or byte arrays where they are read.
 * Most members are pure functions of their arguments; the exception is ConfigureEdgeJob, which
 * fills one DirectionalSmoothing instance that every row of its parallel loop shares.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ImageFilters
{
    internal static partial class GuidedFilter
    {
        /// <summary>
        /// Sums a 7x7 window centred on (x, y), reading 49 kernel weights in row-major order: top
        /// row first, left to right. SamplePixel is given offsets that may fall outside the image,
        /// so it decides what border pixels read as.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double AccumulateKernel(object pixels, int width, int height, int x, int y, object kernel)
        {
            double result = 0d;
            int kernelIndex = 0;
            for (int kernelY = -3; kernelY <= 3; kernelY++)
            {
                for (int kernelX = -3; kernelX <= 3; kernelX++)
                {
                    // kernelIndex advances once per tap, so kernel index 0 pairs with offset
                    // (-3,-3), index 24 with (0,0) and index 48 with (3,3).
                    result += SamplePixel(pixels, width, height, x + kernelX, y + kernelY) * ((double[])kernel)[kernelIndex];
                    kernelIndex++;
                }
            }
            return result;
        }

        /// <summary>
        /// Clamps to the closed range 0 to 1; for example, -0.2 becomes 0 and 1.7 becomes 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double Saturate(double value)
        {
            return MaxDouble(0d, MinDouble(1d, value));
        }

        /// <summary>
        /// Builds a 5x5 Gaussian stretched along a direction given by its cosine and sine, with
        /// weights normalised to sum to one. Both sigmas are used as divisors, so they must be
        /// non-zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double[] BuildGaussianKernel(double sigmaAlong, double sigmaAcross, double cosine, double sine)
        {
            double[] result = new double[25];
            double normalizer = 0d;
            int resultIndex = 0;
            for (int yIndex = -2; yIndex <= 2; yIndex++)
            {
                for (int xIndex = -2; xIndex <= 2; xIndex++)
                {
                    // Rotates the integer offset into the kernel's own axes. With cosine 1 and
                    // sine 0, x is the column offset and sigmaAlong acts horizontally. With cosine
                    // 0 and sine 1, x equals the row offset and sigmaAlong acts vertically.
                    double x = xIndex * cosine + yIndex * sine;
                    double y = -xIndex * sine + yIndex * cosine;
                    // The centre tap always has exponent zero, so the normaliser includes that
                    // tap's full-height value and cannot be zero.
                    double value = ExpDouble(-0.5 * ((x * x) / (sigmaAlong * sigmaAlong) + (y * y) / (sigmaAcross * sigmaAcross)));
                    result[resultIndex] = value;
                    normalizer += value;
                    resultIndex++;
                }
            }

            // Dividing by the running total makes the 25 weights sum to one, so filtering a flat
            // area leaves its level unchanged.
            for (int index = 0; index < result.Length; index++)
            {
                result[index] /= normalizer;
            }
            return result;
        }

        /// <summary>
        /// Packs the arrays and parameters into one DirectionalSmoothing instance and runs its
        /// ApplyRow once for each row index from 0 to height-1. The casts only reinterpret the
        /// references, so ApplyRow reads and writes the caller's own arrays.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ConfigureEdgeJob(object source, object destination, int width, int height, object kernels, object edgeMagnitude, object direction, object directionality, double projectionStrength)
        {
            var state = new GuidedFilter.DirectionalSmoothing();
            state.source = (double[])source;
            state.destination = (double[])destination;
            state.width = width;
            state.height = height;
            state.kernels = (double[][])kernels;
            state.edgeMagnitude = (double[])edgeMagnitude;
            state.directionality = (double[])directionality;
            state.direction = (byte[])direction;
            state.projectionStrength = projectionStrength;
            // Parallel.For returns only after every row has run. Rows may run concurrently on the
            // same state object.
            System.Threading.Tasks.Parallel.For(0, state.height, new Action<int>(state.ApplyRow));
        }

        /// <summary>
        /// Checks baseValue against the smallest and largest smoothed values among the nine
        /// positions of its 3x3 neighbourhood. A value above that range is pulled down toward the
        /// maximum and one below it is pushed up toward the minimum; a value inside the range is
        /// left as it is. strength and wideningGain are read as percentages clamped to 0..100.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double FindEdgeThreshold(double baseValue, object samples, int width, int height, int x, int y, dc.BlendMode mode, double strength, double wideningGain, double blendAmount, double globalDeviation)
        {
            double neighborhoodMinimum = double.MaxValue;
            double neighborhoodMaximum = double.MinValue;
            // The neighbour range includes the centre sample itself, as far as
            // SumWeightedNeighborhood returns the same measure as baseValue.
            for (int offsetY = -1; offsetY <= 1; offsetY++)
            {
                for (int offsetX = -1; offsetX <= 1; offsetX++)
                {
                    double localNeighbor = SumWeightedNeighborhood(samples, width, height, x + offsetX, y + offsetY, mode);
                    neighborhoodMinimum = MinDouble(neighborhoodMinimum, localNeighbor);
                    neighborhoodMaximum = MaxDouble(neighborhoodMaximum, localNeighbor);
                }
            }

            double result = baseValue;
            // globalDeviation is clamped to 0..0.05 and scaled, so the floor runs from 0 up to
            // 1638.4. A larger floor makes small overshoots count for less.
            double adaptiveDecayNoiseFloor = MaxDouble(0d, MinDouble(0.05, globalDeviation)) * 32768d;
            if (baseValue > neighborhoodMaximum)
            {
                double excess = baseValue - neighborhoodMaximum;
                double narrowingGainApplicability = MaxDouble(0d, MinDouble(100d, strength)) / 100d;
                // The ratio excess/(excess+floor) lies between 0 and 1. Example: excess 100,
                // globalDeviation 0.01 gives floor 327.68 and ratio 0.234; with strength 50 the
                // value drops by 100*0.5*0.234, about 11.7. With a floor of 0 the ratio is 1 and
                // the full percentage applies.
                double constrictionDelta = excess / MaxDouble(excess + adaptiveDecayNoiseFloor, 1e-12);
                result = baseValue - excess * narrowingGainApplicability * constrictionDelta;
            }
            else if (baseValue < neighborhoodMinimum)
            {
                // Mirrors the overshoot case. Here wideningGain sets how far a value lying below
                // every neighbour is raised toward the neighbourhood minimum.
                double deficit = neighborhoodMinimum - baseValue;
                double diffusionEligibility = MaxDouble(0d, MinDouble(100d, wideningGain)) / 100d;
                double constrictionMixFactor = deficit / MaxDouble(deficit + adaptiveDecayNoiseFloor, 1e-12);
                result = baseValue + deficit * diffusionEligibility * constrictionMixFactor;
            }

            // blendAmount is not clamped. At 0 the input comes back unchanged, at 1 the adjusted
            // value is returned, and values beyond 0..1 extrapolate.
            return baseValue + (result - baseValue) * blendAmount;
        }

        /// <summary>
        /// Always builds the sample sets for magnitudes 1, 2 and 3. It adds magnitudes 4 to 7 only
        /// when includeCenter and the matching flag are set, and blends the Mean fields of all of
        /// them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double ComputeSampleResponse(object pixels, int pixelsPerRow, int channelCount, int width, int height, double samplingRadius, bool includeCenter, bool includeRed, bool includeGreen, bool includeBlue, bool includeScaledX, bool includeScaledY, bool includeLaplacian, bool includeRow, bool includeColumn)
        {
            GuidedFilter.BoundsResult primary = SampleFirstChannel(pixels, pixelsPerRow, channelCount, width, height);
            GuidedFilter.BoundsResult alternate = SampleSecondChannel(pixels, pixelsPerRow, channelCount, width, height);
            GuidedFilter.BoundsResult low = SampleThirdChannel(pixels, pixelsPerRow, channelCount, width, height);
            // Magnitudes 4 to 7 are only read in ComputeBlendedValue's maximum branch, which
            // includeCenter selects, so skipping them otherwise changes no result.
            double scaledY = includeCenter && includeScaledY ? BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 4).Mean : 0d;
            double laplacian = includeCenter && includeLaplacian ? BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 5).Mean : 0d;
            double row = includeCenter && includeRow ? BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 6).Mean : 0d;
            double column = includeCenter && includeColumn ? BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 7).Mean : 0d;
            // Arguments bind by position: includeCenter becomes takeMaximum, includeRed becomes
            // smoothWeights, and includeGreen through includeColumn become useLeft through
            // useSeventh.
            return ComputeBlendedValue(primary.Mean, alternate.Mean, low.Mean, scaledY, laplacian, row, column, samplingRadius, includeCenter, includeRed, includeGreen, includeBlue, includeScaledX, includeScaledY, includeLaplacian, includeRow, includeColumn);
        }

        /// <summary>
        /// Combines up to seven values in one of three ways: the maximum of the enabled inputs, a
        /// weighted blend of the first three, or a linear blend along distance between the first
        /// three.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double ComputeBlendedValue(double left, double center, double right, double fourth, double fifth, double sixth, double seventh, double distance, bool takeMaximum, bool smoothWeights, bool useLeft, bool useCenter, bool useRight, bool useFourth, bool useFifth, bool useSixth, bool useSeventh)
        {
            if (takeMaximum)
            {
                // Starting at 0 means negative inputs never win, and a call with nothing enabled
                // returns 0.
                double maximum = 0d;
                if (useLeft)
                {
                    maximum = MaxDouble(maximum, left);
                }

                if (useCenter)
                {
                    maximum = MaxDouble(maximum, center);
                }

                if (useRight)
                {
                    maximum = MaxDouble(maximum, right);
                }

                if (useFourth)
                {
                    maximum = MaxDouble(maximum, fourth);
                }

                if (useFifth)
                {
                    maximum = MaxDouble(maximum, fifth);
                }

                if (useSixth)
                {
                    maximum = MaxDouble(maximum, sixth);
                }

                if (useSeventh)
                {
                    maximum = MaxDouble(maximum, seventh);
                }

                return maximum;
            }

            // distance is clamped to 0.8..4 before use, so both blend branches below work on that
            // range.
            double clampedDistance = MaxDouble(0.8, MinDouble(4d, distance));
            if (smoothWeights)
            {
                // alpha runs from 0 at distance 0.8 to 1 at distance 4. At distance 2.4, alpha is
                // 0.5 and the weights are 0.15, 1 and 0.15, so center dominates. At distance 0.8
                // they are 1, 0.15 and 0.15. The 0.15 floors keep the denominator at 0.45 or more.
                double alpha = (clampedDistance - 0.8) / 3.2;
                double leftWeight = MaxDouble(0.15, 1d - 2d * alpha);
                double centerWeight = MaxDouble(0.15, 1d - AbsDouble(2d * alpha - 1d));
                double rightWeight = MaxDouble(0.15, 2d * alpha - 1d);
                double denominator = leftWeight + centerWeight + rightWeight;
                return (left * leftWeight + center * centerWeight + right * rightWeight) / MaxDouble(denominator, 1e-12);
            }

            if (clampedDistance <= 2d)
            {
                // Distance 0.8 returns left, 1.4 returns the midpoint of left and center, and 2
                // returns center.
                double lowerFactor = (clampedDistance - 0.8) / 1.2;
                return Lerp(left, center, MaxDouble(0d, MinDouble(1d, lowerFactor)));
            }

            // Above 2 the blend runs from center toward right: distance 3 gives the midpoint and 4
            // gives right.
            double upperFactor = (clampedDistance - 2d) / 2d;
            return Lerp(center, right, MaxDouble(0d, MinDouble(1d, upperFactor)));
        }

        /// <summary>
        /// Maps value to 0..1 through SmoothStep between two clamped thresholds. Example: low 0.02
        /// and high 0.1 map value 0.06 to 0.5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double ComputeFalloff(double value, double low, double high)
        {
            double effectiveLow = MaxDouble(0.005, MinDouble(0.08, low));
            double effectiveHigh = MaxDouble(0.02, MinDouble(0.2, high));
            // Keeps the divisor positive when the clamped high does not exceed the clamped low.
            // For example, low 0.1 clamps to 0.08 and high 0.05 stays 0.05, so high becomes
            // 0.080001.
            if (effectiveHigh <= effectiveLow + 1e-06)
            {
                effectiveHigh = effectiveLow + 1e-06;
            }

            return SmoothStep((value - effectiveLow) / (effectiveHigh - effectiveLow));
        }

        /// <summary>
        /// Measures eight responses at magnitude 2 and compares them in four pairs of perpendicular
        /// directions: 0/90, 22.5/112.5, 45/135 and 67.5/157.5 degrees. It returns the index of the
        /// stronger direction of the most lopsided pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static GuidedFilter.DirectionResult BuildDirectionalResponse(object pixels, int pixelsPerRow, int channelCount, int width, int height, double lowThreshold, double highThreshold)
        {
            // Each cosine and sine pair is a unit vector. Index order is 0 for 0 degrees, 1 for
            // 90, then 2 and 3 for 22.5 and 112.5, 4 and 5 for 45 and 135, and 6 and 7 for 67.5
            // and 157.5.
            double horizontal = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, 1d, 0d);
            double vertical = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, 0d, 1d);
            double shallowAscending = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, 0.9238795325, 0.3826834324);
            double steepDescending = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, -0.3826834324, 0.9238795325);
            double diagonalAscending = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, 0.7071067812, 0.7071067812);
            double diagonalDescending = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, -0.7071067812, 0.7071067812);
            double steepAscending = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, 0.3826834324, 0.9238795325);
            double shallowDescending = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, 2, -0.9238795325, 0.3826834324);
            // The horizontal/vertical pair seeds the search, and a tie between them picks index 0.
            int bestIndex = horizontal >= vertical ? 0 : 1;
            double bestMaximum = MaxDouble(horizontal, vertical);
            double bestMinimum = MinDouble(horizontal, vertical);
            double bestRatio = bestMaximum / MaxDouble(bestMinimum, 1e-12);
            // Example: horizontal 0.3 and vertical 0.1 give ratio 3. If the 45/135 pair is 0.2 and
            // 0.05, its ratio of 4 wins, so Index is 4 and the difference used for Value is 0.15.
            SelectBestBin(shallowAscending, steepDescending, 2, 3, ref bestIndex, ref bestMaximum, ref bestMinimum, ref bestRatio);
            SelectBestBin(diagonalAscending, diagonalDescending, 4, 5, ref bestIndex, ref bestMaximum, ref bestMinimum, ref bestRatio);
            SelectBestBin(steepAscending, shallowDescending, 6, 7, ref bestIndex, ref bestMaximum, ref bestMinimum, ref bestRatio);
            // These are the same clamps ComputeFalloff applies, so the two map thresholds
            // identically.
            double effectiveLow = MaxDouble(0.005, MinDouble(0.08, lowThreshold));
            double effectiveHigh = MaxDouble(0.02, MinDouble(0.2, highThreshold));
            if (effectiveHigh <= effectiveLow + 1e-06)
            {
                effectiveHigh = effectiveLow + 1e-06;
            }

            GuidedFilter.DirectionResult result = default(GuidedFilter.DirectionResult);
            result.Index = bestIndex;
            // Strength is the difference between the winning pair's responses, mapped through the
            // clamped thresholds. Differences at or below the low threshold map near 0 and those
            // at or above the high threshold map near 1, depending on SmoothStep.
            result.Value = SmoothStep((bestMaximum - bestMinimum - effectiveLow) / (effectiveHigh - effectiveLow));
            return result;
        }

        /// <summary>
        /// Replaces the running best with this pair only when the pair's max/min ratio is larger.
        /// The maximum, minimum, ratio and index are updated together, so they always describe one
        /// pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SelectBestBin(double first, double second, int firstIndex, int secondIndex, ref int bestIndex, ref double bestMaximum, ref double bestMinimum, ref double bestRatio)
        {
            double maximum = MaxDouble(first, second);
            double minimum = MinDouble(first, second);
            double ratio = maximum / MaxDouble(minimum, 1e-12);
            // A strictly greater ratio is required, so on a tie the earlier pair keeps the win. A
            // minimum of zero or below is floored to 1e-12, which gives a very large ratio.
            if (ratio <= bestRatio)
            {
                return;
            }

            bestRatio = ratio;
            bestMaximum = maximum;
            bestMinimum = minimum;
            // Within the winning pair, a tie goes to the first direction.
            bestIndex = first >= second ? firstIndex : secondIndex;
        }

        /// <summary>
        /// Averages a 3x3 window using one of two weight sets that each sum to 16. Dividing by 16
        /// therefore keeps a flat area at its own level.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double SumWeightedNeighborhood(object pixels, int width, int height, int x, int y, dc.BlendMode mode)
        {
            double result = 0d;
            bool useGaussianWeights = mode == dc.BlendMode.Gaussian;
            for (int yIndex = -1; yIndex <= 1; yIndex++)
            {
                for (int xIndex = -1; xIndex <= 1; xIndex++)
                {
                    double weight;
                    if (useGaussianWeights)
                    {
                        // Outer product of 1-2-1: corners weigh 1, edge neighbours 2 and the
                        // centre 4.
                        double gaussianCoefficient = xIndex == 0 ? 2d : 1d;
                        weight = gaussianCoefficient * (yIndex == 0 ? 2d : 1d);
                    }
                    else
                    {
                        // Any other mode weighs the centre 8 and each of the eight neighbours 1.
                        weight = xIndex == 0 && yIndex == 0 ? 8d : 1d;
                    }

                    result += SamplePixel(pixels, width, height, x + xIndex, y + yIndex) * weight;
                }
            }

            return result / 16d;
        }

        /// <summary>
        /// Cubic ease 3t^2 - 2t^3 on the clamped input. It maps 0, 0.5 and 1 to themselves and has
        /// zero slope at both ends.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double SmoothStep(double value)
        {
            double clamped = MaxDouble(0d, MinDouble(1d, value));
            return clamped * clamped * (3d - 2d * clamped);
        }

        /// <summary>
        /// t is not clamped, so values outside 0..1 extrapolate past from or to.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double Lerp(double from, double to, double t)
        {
            return from + (to - from) * t;
        }

        /// <summary>
        /// The three Sample wrappers differ only in the magnitude they pass to BuildSampleSet: 1, 2
        /// and 3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static GuidedFilter.BoundsResult SampleFirstChannel(object pixels, int pixelsPerRow, int channelCount, int width, int height)
        {
            return BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 1);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static GuidedFilter.BoundsResult SampleSecondChannel(object pixels, int pixelsPerRow, int channelCount, int width, int height)
        {
            return BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 2);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static GuidedFilter.BoundsResult SampleThirdChannel(object pixels, int pixelsPerRow, int channelCount, int width, int height)
        {
            return BuildSampleSet(pixels, pixelsPerRow, channelCount, width, height, 3);
        }

        /// <summary>
        /// Measures responses at the given magnitude along the same eight unit directions as
        /// BuildDirectionalResponse. It returns FindRange's two outputs together with the sum of
        /// all eight responses.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static GuidedFilter.BoundsResult BuildSampleSet(object pixels, int pixelsPerRow, int channelCount, int width, int height, int magnitude)
        {
            // The variable names follow their own scheme. By vector, diffRight is 0 degrees,
            // diffLeft 90, diffAbove 45 and diffBelow 135 degrees.
            double diffRight = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, 1d, 0d);
            double diffUpperLeft = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, 0.9238795325, 0.3826834324);
            double diffAbove = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, 0.7071067812, 0.7071067812);
            double diffUpperRight = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, 0.3826834324, 0.9238795325);
            double diffLeft = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, 0d, 1d);
            double diffLowerLeft = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, -0.3826834324, 0.9238795325);
            double diffBelow = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, -0.7071067812, 0.7071067812);
            double diffLowerRight = ComputeBilateralPixel(pixels, pixelsPerRow, channelCount, width, height, magnitude, -0.9238795325, 0.3826834324);
            double rangeStart;
            double rangeEnd;
            // FindRange receives the responses in perpendicular pairs rather than in angle order.
            FindRange(out rangeStart, out rangeEnd, diffRight, diffLeft, diffUpperLeft, diffLowerLeft, diffAbove, diffBelow, diffUpperRight, diffLowerRight);
            double sum = diffRight + diffLeft + diffUpperLeft + diffLowerLeft + diffAbove + diffBelow + diffUpperRight + diffLowerRight;
            GuidedFilter.BoundsResult result = default(GuidedFilter.BoundsResult);
            // Fields are filled by position: Mean holds FindRange's first output, Minimum its
            // second, and Maximum the plain sum of the eight responses, which is not divided by
            // eight.
            result.Mean = rangeStart;
            result.Minimum = rangeEnd;
            result.Maximum = sum;
            return result;
        }
    }
}
