/*
 * Per-row image filter passes over flat double arrays stored row-major at index y * width + x.
 * Each pass class carries its inputs and output as public fields that must be filled before
 * ApplyRow is called. ApplyRow(y) visits one row and writes only that row of its output array.
 * When the output array is separate from every array the pass reads, rows do not depend on each
 * other and can run in any order. All neighbor reads go through SamplePixel, and other shared
 * helpers are reached through small static wrappers.
 */
using System;

namespace ImageFilters
{
    internal static partial class GuidedFilter
    {
        private sealed partial class KernelJob
        {
            /// <summary>
            /// NoInlining keeps this forwarder as its own call in JIT-compiled code rather than
            /// folding it into callers.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double Sample(object image, int width, int height, int x, int y)
            {
                return SamplePixel(image, width, height, x, y);
            }
        }

        /// <summary>
        /// Edge-preserving 5x5 smoothing. Each neighbor's weight is a spatial term times a range
        /// term taken from guide-luminance differences, and the result is then mixed back toward
        /// the original by strength.
        /// </summary>
        private sealed class BilateralFilter
        {
            public double[] source;
            public int width;
            public double[] guideLuminance;
            public int height;
            public double rangeDenominator;
            /// <summary>
            /// Read in dy-major, dx-minor order over the 5x5 window, so it needs at least 25
            /// entries.
            /// </summary>
            public double[] spatialWeights;
            public double[] destination;
            /// <summary>
            /// Mix factor: 0 keeps the source pixel, 1 writes the fully filtered value, and values
            /// in between interpolate linearly.
            /// </summary>
            public double strength;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    // The center value is read directly from the array, while neighbors go through
                    // SamplePixel, so only neighbor reads may fall outside the image.
                    double original = source[y * width + x];
                    // Guide values are converted to ints by ToEightBitLevel, so range differences
                    // are whole numbers.
                    int center = RoundToInt(SampleImage(guideLuminance, width, height, x, y));
                    double weightSum = 0;
                    double valueSum = 0;
                    int weightIndex = 0;

                    for (int dy = -2; dy <= 2; dy++)
                    {
                        for (int dx = -2; dx <= 2; dx++)
                        {
                            int neighbor = RoundToInt(SampleImage(guideLuminance, width, height, x + dx, y + dy));
                            double difference = neighbor - center;
                            // Gaussian falloff on guide difference. For example, a difference of
                            // 10 with rangeDenominator 200 gives exp(-0.5), about 0.61, and a
                            // difference of 0 gives 1.
                            double rangeWeight = Exponential(-(difference * difference) / rangeDenominator);
                            double weight = spatialWeights[weightIndex++] * rangeWeight;
                            valueSum += weight * SampleImage(source, width, height, x + dx, y + dy);
                            weightSum += weight;
                        }
                    }

                    // The 1e-12 floor keeps the division finite when every product of weights
                    // underflows to zero.
                    double filtered = valueSum / Maximum(weightSum, 1e-12);
                    destination[y * width + x] = original + (filtered - original) * strength;
                }
            }

            private static double SampleImage(object image, int width, int height, int x, int y)
            {
                return SamplePixel(image, width, height, x, y);
            }

            private static int RoundToInt(double value)
            {
                return ToEightBitLevel(value);
            }

            private static double Exponential(double value)
            {
                return Math.Exp(value);
            }

            private static double Maximum(double first, double second)
            {
                return Math.Max(first, second);
            }
        }

        /// <summary>
        /// 5x5 convolution whose kernel is built per pixel from a base kernel, an isotropic kernel
        /// and one of several directional kernels, using the edge and directionality maps.
        /// </summary>
        private sealed class DirectionalSmoothing
        {
            public int width;
            public double[] edgeMagnitude;
            public double projectionStrength;
            public double[] directionality;
            /// <summary>
            /// Index 0 is the base kernel, 1 is the isotropic kernel, and 2 plus a direction code
            /// is a directional kernel. Each needs 25 entries in dy-major order, and a direction
            /// value d needs at least 3 + d kernels.
            /// </summary>
            public double[][] kernels;
            public byte[] direction;
            public double[] source;
            public int height;
            public double[] destination;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    // With edgeWeight 0 only the base kernel is used. With edgeWeight 1 and
                    // directionWeight 1 only the selected directional kernel is used.
                    double edgeWeight = edgeMagnitude[index] * projectionStrength;
                    double directionWeight = directionality[index];
                    double[] baseKernel = kernels[0];
                    double[] isotropicKernel = kernels[1];
                    double[] directionalKernel = kernels[2 + direction[index]];
                    double sum = 0;
                    int kernelIndex = 0;

                    for (int dy = -2; dy <= 2; dy++)
                    {
                        for (int dx = -2; dx <= 2; dx++)
                        {
                            double oriented = isotropicKernel[kernelIndex] + (directionalKernel[kernelIndex] - isotropicKernel[kernelIndex]) * directionWeight;
                            // Both blends are affine, so if every kernel sums to 1 the per-pixel
                            // kernel does too. No division by the weight sum follows, so the
                            // kernels alone set overall brightness.
                            double weight = baseKernel[kernelIndex] + (oriented - baseKernel[kernelIndex]) * edgeWeight;
                            sum += SampleSource(source, width, height, x + dx, y + dy) * weight;
                            kernelIndex++;
                        }
                    }

                    destination[index] = sum;
                }
            }

            private static double SampleSource(object image, int width, int height, int x, int y)
            {
                return SamplePixel(image, width, height, x, y);
            }
        }

        /// <summary>
        /// Maps local luminance contrast to a blend factor in (0, 1) through a smooth S-shaped
        /// curve centered where contrast equals normalizedContrast.
        /// </summary>
        private sealed class ContrastEdgeBlend
        {
            public double[] luminance;
            public int width;
            public int height;
            public double normalizedContrast;
            public double[] blend;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    // Central differences at distances 1 and 2 on both axes. Their combined
                    // magnitude below is the length of this four-component vector.
                    double horizontalNear = SampleLuminance(luminance, width, height, x + 1, y) - SampleLuminance(luminance, width, height, x - 1, y);
                    double verticalNear = SampleLuminance(luminance, width, height, x, y + 1) - SampleLuminance(luminance, width, height, x, y - 1);
                    double horizontalFar = SampleLuminance(luminance, width, height, x + 2, y) - SampleLuminance(luminance, width, height, x - 2, y);
                    double verticalFar = SampleLuminance(luminance, width, height, x, y + 2) - SampleLuminance(luminance, width, height, x, y - 2);

                    double contrast = SquareRoot(horizontalNear * horizontalNear + verticalNear * verticalNear + horizontalFar * horizontalFar + verticalFar * verticalFar) * 0.00019073486328125;

                    // t is 0 when contrast equals normalizedContrast, -16 at zero contrast, and
                    // +16 at twice normalizedContrast.
                    double t = -16 + 16 * contrast / normalizedContrast;

                    // t / sqrt(1 + t²) lies in (-1, 1), so blend stays in (0, 1). At t = 0 it is
                    // 0.5, and at t = -16 it is about 0.001.
                    blend[y * width + x] = 0.5 * (1 + t / SquareRoot(1 + t * t));
                }
            }

            private static double SampleLuminance(object image, int width, int height, int x, int y)
            {
                return SamplePixel(image, width, height, x, y);
            }

            private static double SquareRoot(double value)
            {
                return Math.Sqrt(value);
            }
        }

        /// <summary>
        /// Computes three statistics per pixel, maps their Mean fields with QuantizeNormalized
        /// between Low and high, then picks a value along those three levels according to
        /// edgeScale.
        /// </summary>
        private sealed class EdgeFilterState
        {
            public double[] luminance;
            public int width;
            public int height;
            public double Low;
            public double high;
            public double edgeScale;
            public double[] blend;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    BoundsResult first = GetLocalStats(luminance, width, height, x, y);
                    BoundsResult second = GetNeighborStatsA(luminance, width, height, x, y);
                    BoundsResult third = GetNeighborStatsB(luminance, width, height, x, y);

                    double firstLevel = SmoothStep(first.Mean, Low, high);
                    double secondLevel = SmoothStep(second.Mean, Low, high);
                    double thirdLevel = SmoothStep(third.Mean, Low, high);

                    // edgeScale is clamped to [3, 7]. From 3 to 5 the output moves from the first
                    // level to the second, and above 5 it moves from the second to the third.
                    double scale = Maximum(3, Minimum(7, edgeScale));

                    // For example, edgeScale 6 gives amount 0.5 between secondLevel and
                    // thirdLevel. edgeScale 10 clamps to 7, giving amount 1, which is thirdLevel.
                    blend[y * width + x] = scale <= 5 ?
                        Interpolate(firstLevel, secondLevel, (scale - 3) / 2) :
                        Interpolate(secondLevel, thirdLevel, (scale - 5) / 2);
                }
            }

            private static BoundsResult GetLocalStats(object image, int width, int height, int x, int y)
            {
                return SampleFirstChannel(image, width, height, x, y);
            }

            private static BoundsResult GetNeighborStatsA(object image, int width, int height, int x, int y)
            {
                return SampleSecondChannel(image, width, height, x, y);
            }

            private static BoundsResult GetNeighborStatsB(object image, int width, int height, int x, int y)
            {
                return SampleThirdChannel(image, width, height, x, y);
            }

            private static double SmoothStep(double value, double low, double high)
            {
                return QuantizeNormalized(value, low, high);
            }

            private static double Minimum(double first, double second)
            {
                return Math.Min(first, second);
            }

            private static double Maximum(double first, double second)
            {
                return Math.Max(first, second);
            }

            private static double Interpolate(double from, double to, double amount)
            {
                return Lerp(from, to, amount);
            }
        }

        /// <summary>
        /// Writes QuantizeNormalized of the ComputeEdgeWeight result for each pixel, using the Low
        /// and high bounds.
        /// </summary>
        private sealed class ThresholdBlendFilter
        {
            public double[] luminance;
            public int width;
            public int height;
            public double[] blend;
            public double Low;
            public double high;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    double edge = GetPixelStat(luminance, width, height, x, y);
                    blend[y * width + x] = ApplySmoothStep(edge, Low, high);
                }
            }

            private static double GetPixelStat(object image, int width, int height, int x, int y)
            {
                return ComputeEdgeWeight(image, width, height, x, y);
            }

            private static double ApplySmoothStep(double value, double low, double high)
            {
                return QuantizeNormalized(value, low, high);
            }
        }

        /// <summary>
        /// Same S-curve mapping as ContrastEdgeBlend, but the contrast measure can be moved from
        /// the central-difference gradient toward a deviation of the center from its eight axial
        /// neighbors.
        /// </summary>
        private sealed class BilateralState
        {
            public double[] luminance;
            public int width;
            public int height;
            /// <summary>
            /// At 0 the measure is the gradient alone, so the output matches ContrastEdgeBlend. At
            /// 1 it is the deviation alone.
            /// </summary>
            public double centerAlpha;
            public double normalizedContrast;
            public double[] blend;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    double horizontalNear = SampleLuminanceAt(luminance, width, height, x + 1, y) - SampleLuminanceAt(luminance, width, height, x - 1, y);
                    double verticalNear = SampleLuminanceAt(luminance, width, height, x, y + 1) - SampleLuminanceAt(luminance, width, height, x, y - 1);
                    double horizontalFar = SampleLuminanceAt(luminance, width, height, x + 2, y) - SampleLuminanceAt(luminance, width, height, x - 2, y);
                    double verticalFar = SampleLuminanceAt(luminance, width, height, x, y + 2) - SampleLuminanceAt(luminance, width, height, x, y - 2);
                    double gradient = SquareRoot(horizontalNear * horizontalNear + verticalNear * verticalNear + horizontalFar * horizontalFar + verticalFar * verticalFar);

                    // Difference moments from the local neighborhood.
                    double center = SampleLuminanceAt(luminance, width, height, x, y);
                    double left1 = center - SampleLuminanceAt(luminance, width, height, x - 1, y);
                    double right1 = center - SampleLuminanceAt(luminance, width, height, x + 1, y);
                    double up1 = center - SampleLuminanceAt(luminance, width, height, x, y - 1);
                    double down1 = center - SampleLuminanceAt(luminance, width, height, x, y + 1);
                    double left2 = center - SampleLuminanceAt(luminance, width, height, x - 2, y);
                    double right2 = center - SampleLuminanceAt(luminance, width, height, x + 2, y);
                    double up2 = center - SampleLuminanceAt(luminance, width, height, x, y - 2);
                    double down2 = center - SampleLuminanceAt(luminance, width, height, x, y + 2);

                    double squares = left1 * left1 + right1 * right1 + up1 * up1 + down1 * down1 + left2 * left2 + right2 * right2 + up2 * up2 + down2 * down2;
                    // For example, on a ramp where luminance equals x, the gradient is sqrt(2² +
                    // 4²), about 4.47. The squared differences are 1 + 1 + 4 + 4 = 10, so the
                    // deviation is sqrt(5), about 2.24.
                    double deviation = SquareRoot(squares / 2);

                    // Linear interpolation from gradient to deviation. Values of centerAlpha
                    // outside [0, 1] extrapolate.
                    double mixed = gradient + centerAlpha * (deviation - gradient);
                    double contrast = mixed * 0.00019073486328125;
                    double t = -16 + 16 * contrast / normalizedContrast;

                    blend[y * width + x] = 0.5 * (1 + t / SquareRoot(1 + t * t));
                }
            }

            private static double SampleLuminanceAt(object image, int width, int height, int x, int y)
            {
                return SamplePixel(image, width, height, x, y);
            }

            private static double SquareRoot(double value)
            {
                return Math.Sqrt(value);
            }
        }

        /// <summary>
        /// One-dimensional weighted pass along a single axis, chosen by horizontal, with a kernel
        /// of radius taps on each side.
        /// </summary>
        private sealed class GaussianKernelState
        {
            public int radius;
            /// <summary>
            /// Must hold 2 * radius + 1 weights, indexed by offset + radius.
            /// </summary>
            public double[] kernel;
            public double[] source;
            public int width;
            public int height;
            public bool horizontal;
            public double[] destination;
            /// <summary>
            /// Divisor for every output sample. It is supplied by the caller rather than summed
            /// here, so it should match the kernel's total for unit gain.
            /// </summary>
            public double weightTotal;

            public void ApplyRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    double sum = 0;
                    for (int offset = -radius; offset <= radius; offset++)
                    {
                        double weight = kernel[offset + radius];
                        // The offset moves only x when horizontal is true and only y otherwise,
                        // and SamplePixel handles positions past the edges.
                        sum += SampleSource(source, width, height, x + (horizontal ? offset : 0), y + (horizontal ? 0 : offset)) * weight;
                    }

                    destination[y * width + x] = sum / weightTotal;
                }
            }

            private static double SampleSource(object image, int width, int height, int x, int y)
            {
                return SamplePixel(image, width, height, x, y);
            }
        }

        private struct EdgeSample
        {
            public int X;
            public int Y;
            public double Weight;
            public double Distance;
        }

        private struct DirectionResult
        {
            public int Index;
            public double Value;
        }

        /// <summary>
        /// Statistics returned by the three channel helpers. Of its fields, EdgeFilterState reads
        /// only Mean.
        /// </summary>
        private struct BoundsResult
        {
            public double Mean;
            public double Minimum;
            public double Maximum;
        }
    }
}
