/*
 * Runs the per-row and per-pixel steps of a luminance correction on a 4-byte-per-pixel image
 * buffer, with colour channels stored blue, green, red. ConvertToLab splits each pixel into a
 * luminance value scaled so white is 32768 (Rec. 601 luma or CIE Lab lightness) and two chroma
 * values. CorrectEstimates and ApplyProjection then build a per-pixel ratio and multiply the
 * estimate by it. ConvertFromLab blends that estimate with the original and writes bytes back.
 * HaloContext fills the halo mask that ConvertFromLab reads. Every step shares one FilterState's
 * arrays, and settings are read by casting its state object to ImageProcessing.ImageAdjustments.
 */
namespace ImageFilters
{
    internal static partial class GuidedFilter
    {
        private sealed partial class FilterState
        {
            /// <summary>
            /// Bytes per image row, used only to address the pixels buffer. Per-pixel double arrays
            /// use y * width + j with no row padding.
            /// </summary>
            public int stride;
            public byte[] pixels;
            public int width;
            public int height;
            /// <summary>
            /// Settings object. It is only read through the static GetState* helpers, which cast it
            /// to ImageAdjustments.
            /// </summary>
            public ImageProcessing.ImageAdjustments state;
            public bool useYuvY;
            /// <summary>
            /// Three doubles per pixel. Slot 0 holds lightness scaled to 0..32768 in Lab mode but
            /// luma in 0..1 in YUV mode. Slots 1 and 2 hold chroma, which ConvertFromLab reads back
            /// unchanged.
            /// </summary>
            public double[] LabValues;
            /// <summary>
            /// Set together with estimate by ConvertToLab. After that it is only read, so it stays
            /// the reference luminance that estimate is compared and blended against.
            /// </summary>
            public double[] original;
            public double[] estimate;
            public double[] temp;
            /// <summary>
            /// When lnrSmooth is false, CorrectEstimates reads its smoothed input from this slot
            /// and then overwrites the same slot with the ratio.
            /// </summary>
            public double[] correction;
            public double[] blend;
            /// <summary>
            /// A value of zero or less selects the plain ratio original / smoothed. A positive
            /// value selects the damped weighting.
            /// </summary>
            public double damping;
            public bool lnrSmooth;
            public bool edgeAwareProjection;
            public bool directionalProjection;
            public bool haloEnabled;
            public double projectionStrength;
            /// <summary>
            /// Written by CorrectEstimates and read by ApplyProjection, both only when
            /// edgeAwareProjection is true and directionalProjection is false.
            /// </summary>
            public double[] projectionRatio;
            /// <summary>
            /// Filled by HaloContext.ApplyHaloMask. ConvertFromLab reads it when haloEnabled is
            /// set, so the mask must be built before output conversion.
            /// </summary>
            public double[] haloEdgeMask;
            public double[] projectionEdgeMask;
            /// <summary>
            /// This field and projectionDirectionality are written only by ProjectDirections, and
            /// only while directionalProjection is true.
            /// </summary>
            public byte[] projectionDirection;
            public double[] projectionDirectionality;
            public double amount;
            public System.Action<int> ProgressCallback;
            public System.Action<int> StageCompleteCallback;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ConvertToLab(int y)
            {
                // Byte offset of row y in pixels. Each pixel spans four bytes: blue at +0, green
                // at +1 and red at +2. Byte +3 is neither read nor written.
                int rowOffset = y * stride;
                for (int j = 0; j < width; j++)
                {
                    int i = rowOffset + j * 4;
                    double red = pixels[i + 2] / 255.0;
                    double green = pixels[i + 1] / 255.0;
                    double blue = pixels[i] / 255.0;
                    int index = y * width + j;
                    if (useYuvY)
                    {
                        // Rec. 601 luma weights, scaled so white maps to 32768. Example: a grey
                        // byte of 128 gives 128/255 ≈ 0.502, so luma ≈ 16448.
                        double luma = MaxOf(0.0, (0.299 * red + 0.587 * green + 0.114 * blue) * 32768.0);
                        double lumaNorm = luma / 32768.0;
                        LabValues[index * 3] = lumaNorm;
                        // Dividing B−Y by 1.772 and R−Y by 1.402 is reversed exactly by the 1.772
                        // and 1.402 factors in ConvertFromLab.
                        LabValues[index * 3 + 1] = (blue - lumaNorm) / 1.772;
                        LabValues[index * 3 + 2] = (red - lumaNorm) / 1.402;
                        // Both arrays start equal, so the first ratio compares the image against
                        // its own luminance.
                        original[index] = estimate[index] = luma;
                    }
                    else
                    {
                        double linearRed = LinearizeSrgb(red);
                        double linearGreen = LinearizeSrgb(green);
                        double linearBlue = LinearizeSrgb(blue);
                        // The standard linear-sRGB to XYZ matrix with a D65 white. The next three
                        // lines adapt the result to a D50 white.
                        double x65 = 0.4124564 * linearRed + 0.3575761 * linearGreen + 0.1804375 * linearBlue;
                        double y65 = 0.2126729 * linearRed + 0.7151522 * linearGreen + 0.072175 * linearBlue;
                        double z65 = 0.0193339 * linearRed + 0.119192 * linearGreen + 0.9503041 * linearBlue;
                        double x50 = 1.0478112 * x65 + 0.0228866 * y65 - 0.050127 * z65;
                        double y50 = 0.0295424 * x65 + 0.9904844 * y65 - 0.0170491 * z65;
                        double z50 = -0.0092345 * x65 + 0.0150436 * y65 + 0.7521316 * z65;
                        // X and Z are divided by the D50 white point (0.96422, 0.82521) before the
                        // forward Lab transform. ConvertFromLab multiplies them back.
                        double fx = DelinearizeSrgb(x50 / 0.96422);
                        double fy = DelinearizeSrgb(y50);
                        double fz = DelinearizeSrgb(z50 / 0.82521);
                        // L* = 116·fy − 16 runs from 0 to 100. Multiplying by 327.68 maps 100 to
                        // 32768, the same scale as the YUV path, so later steps need not know the
                        // mode.
                        double lightness = MaxOf(0.0, (116.0 * fy - 16.0) * 327.68);
                        LabValues[index * 3] = lightness;
                        LabValues[index * 3 + 1] = 500.0 * (fx - fy);
                        LabValues[index * 3 + 2] = 200.0 * (fy - fz);
                        original[index] = estimate[index] = lightness;
                    }
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ProjectDirections(int y)
            {
                for (int j = 0; j < width; j++)
                {
                    // The flag is checked per pixel. When it is false the loop leaves both
                    // direction arrays untouched.
                    if (directionalProjection)
                    {
                        // The whole original luminance array is passed along with the pixel
                        // coordinates, together with two settings values that ApplyHaloMask also
                        // uses.
                        DirectionResult direction = ComputeProjection(original, width, height, j, y, GetStateScale(state), GetStateOffset(state));
                        projectionDirection[y * width + j] = (byte)direction.Index;
                        projectionDirectionality[y * width + j] = direction.Value;
                    }
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void CorrectEstimates(int i)
            {
                // Picks the smoothed value: temp when lnrSmooth is set, otherwise the value
                // already held in correction, which is then overwritten below.
                double smoothed = lnrSmooth ? temp[i] : correction[i];
                if (damping <= 0.0)
                {
                    // The 1e-12 floor stops a zero or negative smoothed value from dividing by
                    // zero. Example: original 1000 with smoothed 500 gives 2.
                    correction[i] = original[i] / MaxOf(smoothed, 1e-12);
                }
                else if (original[i] <= 0.0 || smoothed <= 0.0)
                {
                    // The logarithm below needs both values positive. Any other case gives a ratio
                    // of 0, which makes ApplyProjection zero the estimate.
                    correction[i] = 0.0;
                }
                else
                {
                    // With t = smoothed / original, the term original·(ln t − t + 1) is never
                    // positive, because ln t ≤ t − 1. The negative scale therefore makes the
                    // weight at least 0, and it is capped at 1.
                    double scale = -2.0 / PowerOf(damping / 5.0, 2.0);
                    double weight = MinOf((original[i] * NaturalLog(smoothed / original[i]) - smoothed + original[i]) * scale, 1.0);
                    // w⁴(5 − 4w) maps 0 to 0 and 1 to 1. Example with damping 5: scale is −2;
                    // original 100 and smoothed 50 give (−69.3 − 50 + 100)·−2 = 38.6, capped to 1,
                    // so the ratio is 50/50 + 1 = 2. Equal values give weight 0 and a ratio of 1.
                    weight = weight * weight * weight * weight * (5.0 - 4.0 * weight);
                    correction[i] = (original[i] - smoothed) / smoothed * weight + 1.0;
                }
                if (edgeAwareProjection && !directionalProjection)
                {
                    // Keeps the unsmoothed ratio so that ApplyProjection can blend toward it near
                    // edges. CorrectEstimates must run for a pixel before ApplyProjection reads
                    // this value.
                    projectionRatio[i] = correction[i];
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyProjection(int i)
            {
                // The ratio comes from temp when either flag is set, otherwise from correction as
                // left by CorrectEstimates.
                double ratio = (lnrSmooth | directionalProjection) ? temp[i] : correction[i];
                if (edgeAwareProjection && !directionalProjection)
                {
                    double weight = projectionEdgeMask[i] * projectionStrength;
                    // Linear blend toward the stored ratio by mask × strength. Example: ratio 1.2,
                    // stored 2.0, mask 0.5, strength 1 gives 1.6.
                    ratio += (projectionRatio[i] - ratio) * weight;
                }
                estimate[i] *= ratio;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ConvertFromLab(int y)
            {
                int rowOffset = y * stride;
                for (int j = 0; j < width; j++)
                {
                    int i = y * width + j;
                    // Only negative weights are clamped, so blend·amount above 1 pushes the result
                    // past the estimate.
                    double weight = MaxOf(0.0, blend[i] * amount);
                    // Example: original 1000, estimate 1400 and weight 0.5 give 1200. A negative
                    // estimate counts as 0.
                    double luminance = original[i] + (MaxOf(estimate[i], 0.0) - original[i]) * weight;
                    if (haloEnabled)
                    {
                        luminance = ComputeHaloCorrection(luminance, original, width, height, j, y, GetStateContext(state), GetStateBlend(state), GetStateAmount(state), haloEdgeMask[i], GetStateHaloAmount(state));
                    }
                    int p = rowOffset + j * 4;
                    if (useYuvY)
                    {
                        // Converts back to the 0..1 range that the chroma was stored in. The value
                        // is passed through ImageAdjustments.Clamp01 first.
                        double luma = ComputeLinearLuma(luminance / 32768.0);
                        double u = LabValues[i * 3 + 1];
                        double v = LabValues[i * 3 + 2];
                        // Inverts the forward chroma scaling. Green is solved from the Rec. 601
                        // weights using the stored u and v.
                        pixels[p + 2] = ToByte(luma + 1.402 * v);
                        pixels[p + 1] = ToByte(luma - 0.344136 * u - 0.714136 * v);
                        pixels[p] = ToByte(luma + 1.772 * u);
                    }
                    else
                    {
                        // Reverses the 327.68 and L* scaling of ConvertToLab. Chroma comes from
                        // LabValues as stored, so ConvertToLab must have run for this pixel first.
                        double fy = (luminance / 327.68 + 16.0) / 116.0;
                        double fx = fy + LabValues[i * 3 + 1] / 500.0;
                        double fz = fy - LabValues[i * 3 + 2] / 200.0;
                        double x50 = 0.96422 * LabToLinear(fx);
                        double y50 = LabToLinear(fy);
                        double z50 = 0.82521 * LabToLinear(fz);
                        // Adapts D50 back to D65, then applies the inverse XYZ to linear-sRGB
                        // matrix, mirroring ConvertToLab.
                        double x65 = 0.9555766 * x50 - 0.0230393 * y50 + 0.0631636 * z50;
                        double y65 = -0.0282895 * x50 + 1.0099416 * y50 + 0.0210077 * z50;
                        double z65 = 0.0122982 * x50 - 0.020483 * y50 + 1.3299098 * z50;
                        double red = 3.2404542 * x65 - 1.5371385 * y65 - 0.4985314 * z65;
                        double green = -0.969266 * x65 + 1.8760108 * y65 + 0.041556 * z65;
                        double blue = 0.0556434 * x65 - 0.2040259 * y65 + 1.0572252 * z65;
                        // The linear channels are passed through GuidedFilter.LinearToSrgb and
                        // written in blue, green, red byte order.
                        pixels[p + 2] = ToByte(LinearToLab(red));
                        pixels[p + 1] = ToByte(LinearToLab(green));
                        pixels[p] = ToByte(LinearToLab(blue));
                    }
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void Warmup()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double MaxOf(double a, double b)
            {
                return System.Math.Max(a, b);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double LinearizeSrgb(double value)
            {
                return GuidedFilter.SrgbToLinear(value);
            }

            /// <summary>
            /// Delegates to GuidedFilter.LabTransformForward, which ConvertToLab applies to
            /// white-normalized XYZ.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double DelinearizeSrgb(double value)
            {
                return GuidedFilter.LabTransformForward(value);
            }

            /// <summary>
            /// This and the other GetState* helpers cast their argument to ImageAdjustments. An
            /// object of any other type throws InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateScale(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetBlendRatio();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateOffset(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetGammaCurve();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static GuidedFilter.DirectionResult ComputeProjection(object source, int width, int height, int x, int y, double scale, double offset)
            {
                return GuidedFilter.BuildDirectionalResponse(source, width, height, x, y, scale, offset);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double PowerOf(double value, double exponent)
            {
                return System.Math.Pow(value, exponent);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double NaturalLog(double value)
            {
                return System.Math.Log(value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double MinOf(double a, double b)
            {
                return System.Math.Min(a, b);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static dc.BlendMode GetStateContext(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetProgressSink();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateBlend(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetOffsetX();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateAmount(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetOffsetY();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateHaloAmount(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetFalloff();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double ComputeHaloCorrection(double value, object source, int width, int height, int x, int y, dc.BlendMode mode, double blend, double amount, double edgeMask, double haloAmount)
            {
                return GuidedFilter.FindEdgeThreshold(value, source, width, height, x, y, mode, blend, amount, edgeMask, haloAmount);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double ComputeLinearLuma(double value)
            {
                return ImageProcessing.ImageAdjustments.Clamp01(value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static byte ToByte(double value)
            {
                return GuidedFilter.ToByteChannel(value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double LabToLinear(double value)
            {
                return GuidedFilter.LabTransformInverse(value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double LinearToLab(double value)
            {
                return GuidedFilter.LinearToSrgb(value);
            }
        }

        private sealed partial class HaloContext
        {
            /// <summary>
            /// Per-pixel values, indexed y * Workspace.width + j. ComputeHaloStrength fills them
            /// and ApplyHaloMask reads them.
            /// </summary>
            public double[] haloStrength;
            /// <summary>
            /// The shared FilterState whose dimensions, original luminance, settings and halo mask
            /// these methods read and write.
            /// </summary>
            public FilterState Workspace;

            /// <summary>
            /// Workspace must be set before any per-row method runs.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public HaloContext()
            {
                Warmup();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ComputeHaloStrength(int y)
            {
                for (int j = 0; j < Workspace.width; j++)
                {
                    // Reads Workspace.original, so ConvertToLab must already have filled it. Ten
                    // settings values are read from the adjustments object for every pixel.
                    haloStrength[y * Workspace.width + j] = ComputeHaloValue(Workspace.original, Workspace.width, Workspace.height, j, y, GetStateSmoothing(Workspace.state), GetStateEdgeFlag(Workspace.state), GetStateFlagZ(Workspace.state), GetStateFlagB(Workspace.state), GetStateFlagD(Workspace.state), GetStateFlagF(Workspace.state), GetStateFlagH(Workspace.state), GetStateFlagJ(Workspace.state), GetStateFlagL(Workspace.state), GetStateFlagN(Workspace.state));
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyHaloMask(int i)
            {
                // Writes into the shared FilterState's haloEdgeMask, using the same two settings
                // values that FilterState.ProjectDirections passes. It must run before
                // ConvertFromLab reads that mask.
                Workspace.haloEdgeMask[i] = BlendHalo(haloStrength[i], GetStateScale(Workspace.state), GetStateOffset(Workspace.state));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void Warmup()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateSmoothing(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetPadding();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateEdgeFlag(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetFlipHorizontal();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagZ(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetFlipVertical();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagB(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetPreserveAlpha();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagD(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetPremultiply();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagF(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetClampRange();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagH(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetSmoothEdges();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagJ(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetRoundCorners();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagL(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetUseCache();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool GetStateFlagN(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetParallelExecution();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double ComputeHaloValue(object source, int width, int height, int x, int y, double padding, bool flipHorizontal, bool flipVertical, bool preserveAlpha, bool premultiply, bool clampRange, bool smoothEdges, bool roundCorners, bool useCache, bool parallelExecution)
            {
                // Forwards all arguments unchanged to GuidedFilter.ComputeSampleResponse.
                return GuidedFilter.ComputeSampleResponse(source, width, height, x, y, padding, flipHorizontal, flipVertical, preserveAlpha, premultiply, clampRange, smoothEdges, roundCorners, useCache, parallelExecution);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateScale(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetBlendRatio();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float GetStateOffset(object settings)
            {
                return ((ImageProcessing.ImageAdjustments)settings).GetGammaCurve();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double BlendHalo(double strength, double scale, double offset)
            {
                // Forwards the strength and both settings values unchanged to
                // GuidedFilter.ComputeFalloff.
                return GuidedFilter.ComputeFalloff(strength, scale, offset);
            }
        }

        private sealed partial class EdgeGuideBuilder
        {
            public double[] luminance;
            public int width;
            public int height;
            public int wideEdgeWeight;
            public int narrowEdgeWeight;
            public int edgeThreshold;
            public GuideBuffers guide;
            public int edgeBlendLow;
            public int edgeBlendHigh;
            public double cornerRatioLow;
            public double cornerRatioHigh;
            public double cornerSuppressionStrength;
            public int directionThresholdLow;
            public int directionThresholdHigh;
            public int alphaIsoShift;
            public int alphaIsoMantissa;

            /// <summary>
            /// The fields are filled by BuildGuide.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public EdgeGuideBuilder()
            {
                Diagnostics2.Bootstrapper.agzk();
            }
        }
    }
}
