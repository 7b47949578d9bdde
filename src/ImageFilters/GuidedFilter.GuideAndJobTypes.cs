/*
 * Per-row workers for a guided edge-aware filter, each taking a row index y and writing only that
 * row's entries of its output. EdgeGuideBuilder.BuildGuideRow samples luminance around each pixel
 * through a GuideSampler and fills the seven GuideBuffers planes: direction kernel indices, blend,
 * direction weight, edge flag, edge blend and corner suppression. FilterJob.ComposeRow and
 * CorrectionEstimator.EstimateCorrectionRow read those planes, so the guide must be built before
 * either runs. Both turn the planes into original, directional and isotropic weights with
 * SplitChannelWeights; kernels[0] serves as the isotropic kernel. LookupTableMapper remaps 32-bit
 * pixel bytes in place, and KernelJob smooths luminance with a 5x5 kernel.
 */
using System;

namespace ImageFilters
{
    internal static partial class GuidedFilter
    {
        private sealed partial class EdgeGuideBuilder
        {
            /// <summary>
            /// Builds the edge guide (direction indices, blend weights and strengths) for one row.
            /// </summary>
            internal void BuildGuideRow(int y)
            {
                // A fresh sampler per call keeps each row's current x and y separate, so different
                // rows never share position state.
                GuideSampler sampler = new GuideSampler();
                sampler.Owner = this;
                sampler.y = y;
                // Both eight-entry buffers are allocated once per row and refilled by the
                // extractor calls for every pixel.
                int[] features = new int[8];
                int[] wideFeatures = new int[8];
                // The delegate is bound to the sampler, so updating guideX below moves every later
                // luminance read to the new pixel without rebinding.
                Func<int, int, int> getLuma = sampler.SampleLuminance;
                for (int x = 0; x < width; x++)
                {
                    sampler.guideX = x;
                    GuidedFilter.ExtractEdgeFeatures(getLuma, features);
                    // With a positive wide weight, the wide and narrow features are mixed.
                    // Addition binds tighter than the shift, so the sum is shifted right by 3. For
                    // example, wide 100 and narrow 200 with both weights 4 give (400 + 800) >> 3 =
                    // 150.
                    if (wideEdgeWeight > 0)
                    {
                        GuidedFilter.mcj(getLuma, wideFeatures);
                        for (int k = 0; k < features.Length; k++)
                        {
                            features[k] = MinOf(2047, wideFeatures[k] * wideEdgeWeight + features[k] * narrowEdgeWeight >> 3);
                        }
                    }
                    else
                    {
                        // Without the wide pass, the narrow features are only capped at 2047.
                        for (int k = 0; k < features.Length; k++)
                        {
                            features[k] = MinOf(2047, features[k]);
                        }
                    }

                    // The orientation picks two feature indices, X and Y, and a weight that
                    // interpolates between them. For example, features 400 and 800 with weight
                    // 0.25 give 400 * 0.75 + 800 * 0.25 = 500.
                    EdgeSample sample = GuidedFilter.ComputeOrientation(getLuma);
                    double edgeStrength = features[sample.X] * (1d - sample.Weight) + features[sample.Y] * sample.Weight;

                    // The largest capped feature starts from 0, so it is never negative. It sets
                    // the edge-flag plane (1 only when some feature is positive) and feeds
                    // DirectionWeight, whose result runs between 0 and 32 and is stored divided by
                    // 32.
                    int maxFeature = 0;
                    for (int k = 0; k < features.Length; k++)
                    {
                        maxFeature = MaxOf(maxFeature, features[k]);
                    }

                    // Planes are row-major, so pixel (x, y) lives at y * width + x.
                    int index = y * width + x;
                    // Direction indices are stored plus one, so 0 means no edge; consumers use 0
                    // as kernels[0], the isotropic kernel. The blend weight is stored for every
                    // pixel.
                    bool isEdge = edgeStrength >= edgeThreshold;
                    ((byte[])guide.CapturedValue1)[index] = isEdge ? (byte)(sample.X + 1) : (byte)0;
                    ((byte[])guide.CapturedValue2)[index] = isEdge ? (byte)(sample.Y + 1) : (byte)0;
                    ((double[])guide.CapturedValue3)[index] = sample.Weight;

                    // The edge blend is the strength's linear position between edgeBlendLow and
                    // edgeBlendHigh, before NormalizeEdgeBlend. For example, strength 150 with
                    // bounds 100 and 200 gives 0.5.
                    double edgeBlend = NormalizeEdgeBlend((edgeStrength - edgeBlendLow) / (edgeBlendHigh - edgeBlendLow));
                    // The corner term ramps Distance between its two bounds through SmoothStep,
                    // then is scaled by cornerSuppressionStrength before storage.
                    double cornerRatio = NormalizeCornerRatio((sample.Distance - cornerRatioLow) / (cornerRatioHigh - cornerRatioLow));
                    ((double[])guide.CapturedValue6)[index] = edgeBlend;
                    ((double[])guide.CapturedValue7)[index] = cornerRatio * cornerSuppressionStrength;
                    ((double[])guide.CapturedValue5)[index] = maxFeature > 0 ? 1d : 0d;
                    ((double[])guide.CapturedValue4)[index] = DirectionWeight(directionThresholdLow, directionThresholdHigh, 32, 0, maxFeature, alphaIsoShift, alphaIsoMantissa) / 32d;
                }
            }

            internal static int MinOf(int first, int second)
            {
                return Math.Min(first, second);
            }

            internal static int MaxOf(int first, int second)
            {
                return Math.Max(first, second);
            }

            internal static double NormalizeEdgeBlend(double value)
            {
                return GuidedFilter.Saturate(value);
            }

            internal static double NormalizeCornerRatio(double value)
            {
                return GuidedFilter.SmoothStep(value);
            }

            /// <summary>
            /// The wrapper forwards its arguments unchanged; BuildGuideRow passes 32 and 0 as the
            /// maximum and minimum weights.
            /// </summary>
            internal static int DirectionWeight(int low, int high, int maxWeight, int minWeight, int value, int shift, int mantissa)
            {
                return GuidedFilter.InterpolateValue(low, high, maxWeight, minWeight, value, shift, mantissa);
            }
        }

        /// <summary>
        /// Per-pixel guide planes built by BuildGuide: the two direction kernel indices (0 = no
        /// edge), the blend between them, the direction weight, the edge flag, the edge blend and
        /// the corner suppression.
        /// </summary>
        private sealed class GuideBuffers
        {
            /// <summary>
            /// This plane holds the first direction index plus one, or 0 for non-edges, and is used
            /// directly to index the kernels arrays.
            /// </summary>
            public byte[] CapturedValue1;
            /// <summary>
            /// This plane holds the second direction index, encoded the same way.
            /// </summary>
            public byte[] CapturedValue2;
            /// <summary>
            /// This plane holds the fraction moved from the first directional response toward the
            /// second.
            /// </summary>
            public double[] CapturedValue3;
            /// <summary>
            /// This plane holds the DirectionWeight result divided by 32.
            /// </summary>
            public double[] CapturedValue4;
            /// <summary>
            /// This plane is 1 when the pixel's largest capped feature is positive, else 0.
            /// </summary>
            public double[] CapturedValue5;
            public double[] CapturedValue6;
            /// <summary>
            /// This plane holds the corner ratio already multiplied by cornerSuppressionStrength.
            /// </summary>
            public double[] CapturedValue7;
        }

        /// <summary>
        /// The sampler holds the current pixel so the feature extractors can ask for luminance by
        /// relative offset alone.
        /// </summary>
        private sealed class GuideSampler
        {
            public int guideX;
            public int y;
            public EdgeGuideBuilder Owner;

            /// <summary>
            /// Reads the guide luminance at an offset from the current pixel as an 8-bit level.
            /// </summary>
            internal int SampleLuminance(int dx, int dy)
            {
                // The sample is taken at (guideX + dx, y + dy) in the owner's luminance and
                // converted to an 8-bit level; coordinates outside the image are left to
                // SamplePixel.
                return RoundToInt(ReadLuminance(Owner.luminance, Owner.width, Owner.height, guideX + dx, y + dy));
            }

            internal static double ReadLuminance(object buffer, int width, int height, int x, int y)
            {
                return GuidedFilter.SamplePixel(buffer, width, height, x, y);
            }

            internal static int RoundToInt(double value)
            {
                return GuidedFilter.ToEightBitLevel(value);
            }
        }

        private sealed class FilterJob
        {
            public int width;
            public double[] source;
            public int height;
            public double[][] kernels;
            public GuideBuffers guide;
            public double[] destination;

            /// <summary>
            /// Blends the original, directional and isotropic responses for one row.
            /// </summary>
            internal void ComposeRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    // Each pixel convolves three times: once with the isotropic kernel and once
                    // with each of its two direction kernels.
                    double isotropic = ConvolveKernel(source, width, height, x, y, kernels[0]);
                    double firstDirection = ConvolveKernel(source, width, height, x, y, kernels[((byte[])guide.CapturedValue1)[index]]);
                    double secondDirection = ConvolveKernel(source, width, height, x, y, kernels[((byte[])guide.CapturedValue2)[index]]);
                    // The directional response is a linear blend. For example, responses 10 and 20
                    // with blend 0.3 give 13.
                    double directional = firstDirection + (secondDirection - firstDirection) * ((double[])guide.CapturedValue3)[index];
                    double original = source[index];
                    double originalWeight;
                    double directionalWeight;
                    double isotropicWeight;
                    // Four guide planes become the three mixing weights; the output is their
                    // weighted sum of the original, directional and isotropic values.
                    GuidedFilter.SplitChannelWeights(((double[])guide.CapturedValue4)[index], ((double[])guide.CapturedValue5)[index], ((double[])guide.CapturedValue6)[index], ((double[])guide.CapturedValue7)[index], out originalWeight, out directionalWeight, out isotropicWeight);
                    destination[index] = original * originalWeight + directional * directionalWeight + isotropic * isotropicWeight;
                }
            }

            internal static double ConvolveKernel(object buffer, int width, int height, int x, int y, object kernel)
            {
                return GuidedFilter.AccumulateKernel(buffer, width, height, x, y, kernel);
            }
        }

        private sealed class CorrectionEstimator
        {
            public int width;
            public GuideBuffers guide;
            public double[][] kernels;
            public double[] guideLuminance;
            public int height;
            public double[] source;
            public bool correctionConsistencyEnabled;
            public double correctionDeadZone;
            public double rangeDenominator;
            public double correctionDenominator;
            public double oppositeCorrectionWeight;
            public double correctionSupportLow;
            public double correctionSupportHigh;
            public double[] destination;
            public double strength;

            /// <summary>
            /// Estimates the guided correction for one row over a 7x7 window.
            /// </summary>
            internal void EstimateCorrectionRow(int y)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    double identityWeight;
                    double directionalWeight;
                    double isotropicWeight;
                    // The same weight split as ComposeRow is used, but here it is folded into a
                    // single per-tap kernel weight below rather than three separate convolutions.
                    GuidedFilter.SplitChannelWeights(((double[])guide.CapturedValue4)[index], ((double[])guide.CapturedValue5)[index], ((double[])guide.CapturedValue6)[index], ((double[])guide.CapturedValue7)[index], out identityWeight, out directionalWeight, out isotropicWeight);
                    double[] firstKernel = kernels[((byte[])guide.CapturedValue1)[index]];
                    double[] secondKernel = kernels[((byte[])guide.CapturedValue2)[index]];
                    double blend = ((double[])guide.CapturedValue3)[index];
                    // The kernels are indexed by tap 0 to 48 in row-major 7x7 order, so each
                    // kernel needs at least 49 entries.
                    double[] isotropicKernel = kernels[0];
                    // The range weights compare 8-bit guide levels against this centre level.
                    int centerGuide = RoundToInt(ReadLuminanceAt(guideLuminance, width, height, x, y));
                    double centerValue = source[index];
                    // Deviation is measured from 1. The centre's correction score ramps
                    // |deviation| from the dead zone to twice the dead zone through SmoothStep.
                    // For example, dead zone 0.05 and |deviation| 0.075 give a ramp input of 0.5.
                    // The score is 0 when correction consistency is off.
                    double centerDeviation = centerValue - 1d;
                    double centerCorrection = correctionConsistencyEnabled
                        ? SaturateUnit((Magnitude(centerDeviation) - correctionDeadZone) / correctionDeadZone)
                        : 0d;

                    // Two sums run side by side: a plain kernel-times-range filter, and a
                    // corrected one that also multiplies by correctionFactor. The support sums
                    // track how much the neighbours agree.
                    double weightedSum = 0d;
                    double weightTotal = 0d;
                    double correctedSum = 0d;
                    double correctedWeightTotal = 0d;
                    double supportSum = 0d;
                    double supportTotal = 0d;
                    int tap = 0;
                    for (int dy = -3; dy <= 3; dy++)
                    {
                        for (int dx = -3; dx <= 3; dx++)
                        {
                            double directional = firstKernel[tap] + (secondKernel[tap] - firstKernel[tap]) * blend;
                            double kernelWeight = directionalWeight * directional + isotropicWeight * isotropicKernel[tap];
                            // Only the centre tap adds the identity weight, which reproduces the
                            // original-value term of ComposeRow.
                            if (dx == 0 && dy == 0)
                            {
                                kernelWeight += identityWeight;
                            }

                            double guideDifference = RoundToInt(ReadLuminanceAt(guideLuminance, width, height, x + dx, y + dy)) - centerGuide;
                            // The range weight is Gaussian in the guide difference. For example, a
                            // difference of 10 with denominator 200 gives exp(-0.5), about 0.61.
                            double rangeWeight = Exponential(-(guideDifference * guideDifference) / rangeDenominator);
                            double neighbour = ReadLuminanceAt(source, width, height, x + dx, y + dy);
                            double correctionFactor = 1d;
                            if (correctionConsistencyEnabled)
                            {
                                double deviation = neighbour - 1d;
                                double deviationDifference = deviation - centerDeviation;
                                double similarity = Exponential(-(deviationDifference * deviationDifference) / correctionDenominator);
                                double neighbourCorrection = SaturateUnit((Magnitude(deviation) - correctionDeadZone) / correctionDeadZone);
                                // The opposite term is nonzero only when the centre and neighbour
                                // deviations have opposite signs; it is the product of their two
                                // correction scores.
                                double opposite = centerDeviation * deviation < 0d ? centerCorrection * neighbourCorrection : 0d;
                                // The factor moves from 1 toward oppositeCorrectionWeight as the
                                // opposite term goes from 0 to 1. For example, weight 0.2 with
                                // opposite 0.5 gives 0.6.
                                double oppositeFactor = 1d + (oppositeCorrectionWeight - 1d) * opposite;
                                correctionFactor = similarity * oppositeFactor;
                            }

                            double weight = kernelWeight * rangeWeight;
                            double correctedWeight = weight * correctionFactor;
                            weightedSum += weight * neighbour;
                            weightTotal += weight;
                            correctedSum += correctedWeight * neighbour;
                            correctedWeightTotal += correctedWeight;
                            // Support skips the centre tap and clamps negative weights to zero, so
                            // supportSum / supportTotal is an average correction factor over the
                            // neighbours with positive weight.
                            if (correctionConsistencyEnabled && (dx != 0 || dy != 0))
                            {
                                double support = MaxValue(0d, weight);
                                supportTotal += support;
                                supportSum += support * correctionFactor;
                            }
                            tap++;
                        }
                    }

                    // The 1e-12 floor avoids dividing by zero when all weights vanish.
                    double filtered = weightedSum / MaxValue(weightTotal, 1e-12);
                    double result = filtered;
                    if (correctionConsistencyEnabled)
                    {
                        double corrected = correctedSum / MaxValue(correctedWeightTotal, 1e-12);
                        // With no neighbour support, the ratio is 0, and the result then leans
                        // toward the plain filter according to the support bounds.
                        double supportRatio = supportTotal > 1e-12 ? ClampToUnit(supportSum / supportTotal) : 0d;
                        double supportBlend = SaturateUnit((supportRatio - correctionSupportLow) / (correctionSupportHigh - correctionSupportLow));
                        // The support blend moves the result from the plain filter toward the
                        // corrected filter.
                        result = filtered + (corrected - filtered) * supportBlend;
                    }
                    // Strength interpolates from the source value. For example, centre 1.0, result
                    // 1.2 and strength 0.5 give 1.1; strength 0 leaves the pixel unchanged.
                    destination[index] = centerValue + (result - centerValue) * strength;
                }
            }

            internal static double ReadLuminanceAt(object buffer, int width, int height, int x, int y)
            {
                return GuidedFilter.SamplePixel(buffer, width, height, x, y);
            }

            internal static int RoundToInt(double value)
            {
                return GuidedFilter.ToEightBitLevel(value);
            }

            internal static double Magnitude(double value)
            {
                return Math.Abs(value);
            }

            internal static double SaturateUnit(double value)
            {
                return GuidedFilter.SmoothStep(value);
            }

            internal static double Exponential(double value)
            {
                return Math.Exp(value);
            }

            internal static double MaxValue(double first, double second)
            {
                return Math.Max(first, second);
            }

            internal static double ClampToUnit(double value)
            {
                return GuidedFilter.Saturate(value);
            }
        }

        private sealed class LookupTableMapper
        {
            public ushort[] blueLut;
            public ushort[] greenLut;
            public ushort[] redLut;
            public int width;
            public int stride;
            public byte[] pixels;

            /// <summary>
            /// Maps the blue, green and red bytes of one 32-bit row through the lookup tables.
            /// </summary>
            internal void MapRowThroughLuts(int y)
            {
                // Rows start at y * stride, so any padding past width * 4 bytes is never touched.
                int rowOffset = y * stride;
                for (int x = 0; x < width; x++)
                {
                    // Each pixel is four bytes in blue, green, red order; the fourth byte is left
                    // as it is.
                    int offset = rowOffset + x * 4;
                    // Each byte indexes its table directly, so every table needs at least 256
                    // entries; the 16-bit entry is narrowed back to a byte in place.
                    pixels[offset] = ToPixelByte(blueLut[pixels[offset]]);
                    pixels[offset + 1] = ToPixelByte(greenLut[pixels[offset + 1]]);
                    pixels[offset + 2] = ToPixelByte(redLut[pixels[offset + 2]]);
                }
            }

            internal static byte ToPixelByte(ushort value)
            {
                return GuidedFilter.Narrow16To8(value);
            }
        }

        private sealed partial class KernelJob
        {
            public double[] originalLuminance;
            public int width;
            public int height;
            public double[] kernel;
            public double[] guide;

            /// <summary>
            /// Convolves one row of the luminance with a 5x5 kernel into the guide buffer.
            /// </summary>
            internal void ConvolveLuminanceRow(int y)
            {
                // Taps advance row-major over dy then dx, so the kernel needs 25 entries; edge
                // handling is left to Sample.
                for (int x = 0; x < width; x++)
                {
                    double sum = 0d;
                    int tap = 0;
                    for (int dy = -2; dy <= 2; dy++)
                    {
                        for (int dx = -2; dx <= 2; dx++)
                        {
                            sum += Sample(originalLuminance, width, height, x + dx, y + dy) * kernel[tap++];
                        }
                    }
                    guide[y * width + x] = sum;
                }
            }
        }
    }
}
