/*
 * Runs an iterative filter over a byte pixel buffer and writes the result back into it.
 * RunFilterPasses fills a shared FilterState with double buffers through ConvertToLab and prepares
 * one of four contexts. Each iteration then filters an estimate, runs a per-pixel correction,
 * filters that correction and applies a projection step, and ConvertFromLab writes the result out.
 * Getters on an ImageAdjustments object choose between separable Gaussian passes, range filtering
 * and guide-based filtering. BuildGuide fills per-pixel guide buffers in parallel, and
 * ComputeOrientation and ExtractEdgeFeatures score a neighbourhood read through a (dx, dy)
 * sampling delegate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using cz;
using da;
using db;
using dd;
using de;
using ImageProcessing;

namespace ImageFilters
{
    internal static partial class GuidedFilter
    {
        /// <summary>
        /// Parameters come in as object and are cast to byte[] and ImageAdjustments, so other types
        /// throw InvalidCastException. All state lives in one FilterState whose instance methods
        /// serve as Parallel.For bodies. Row bodies run over height and pixel bodies over
        /// width*height. Every buffer is sized from width*height, so the pixel array is assumed to
        /// cover the stride-based layout that ConvertToLab reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunFilterPasses(object pixels, int stride, int width, int height, object adjustments)
        {
            FilterState filter = new FilterState();
            filter.stride = stride;
            filter.pixels = (byte[])pixels;
            filter.width = width;
            filter.height = height;
            filter.state = (ImageAdjustments)adjustments;
            int pixelCount = filter.width * filter.height;
            filter.useYuvY = GetLvl(filter.state) == ChannelValue.Luma;
            // Three doubles per pixel; the other working buffers hold one value per pixel.
            filter.LabValues = new double[pixelCount * 3];
            filter.original = new double[pixelCount];
            filter.estimate = new double[pixelCount];
            filter.temp = new double[pixelCount];
            filter.correction = new double[pixelCount];
            filter.blend = new double[pixelCount];
            // Must run first, because the context preparation below reads filter.original and
            // writes filter.blend.
            Parallel.For(0, filter.height, filter.ConvertToLab);

            // Any side other than Left, Center or Right falls to the default context, which takes
            // only the GetLsc setting.
            switch (GetLsi(filter.state))
            {
                case AnchorSide.Left:
                    PrepareEdgeContext(filter.original, filter.blend, filter.width, filter.height, GetLsc(filter.state), GetLsm(filter.state), GetLso(filter.state), GetLsq(filter.state));
                    break;
                case AnchorSide.Center:
                    PrepareToneMapContext(filter.original, filter.blend, filter.width, filter.height, GetLsc(filter.state), GetLso(filter.state), GetLsq(filter.state));
                    break;
                case AnchorSide.Right:
                    PrepareBilateralContext(filter.original, filter.blend, filter.width, filter.height, GetLsc(filter.state), GetLsk(filter.state));
                    break;
                default:
                    PrepareFilterContext(filter.original, filter.blend, filter.width, filter.height, GetLsc(filter.state));
                    break;
            }

            // Radius is clamped to [0, 5]. For example 7.2 becomes 5 and -1 becomes 0, which skips
            // the blend blur.
            double blendRadius = MaxDouble(0d, MinDouble(5d, GetLse(filter.state)));
            if (GetLss(filter.state) != ChannelMap.None && blendRadius > 0d)
            {
                int blendKernel;
                // Maps the channel choice to the kernel argument: All gives 1, Luma gives 2 and
                // any other non-None value gives 15.
                if (GetLss(filter.state) == ChannelMap.All)
                {
                    blendKernel = 1;
                }
                else if (GetLss(filter.state) == ChannelMap.Luma)
                {
                    blendKernel = 2;
                }
                else
                {
                    blendKernel = 15;
                }

                // Two separable passes: blend is read into temp with the flag true, then temp back
                // into blend with the flag false. The result lands in blend and temp is left as
                // scratch.
                BuildGaussianKernel(filter.blend, filter.temp, filter.width, filter.height, blendRadius, true, blendKernel);
                BuildGaussianKernel(filter.temp, filter.blend, filter.width, filter.height, blendRadius, false, blendKernel);
            }

            // Both radii have a floor of 0.25 but no upper limit.
            double estimateRadius = MaxDouble(0.25, GetLrq(filter.state));
            double correctionRadius = MaxDouble(0.25, GetLru(filter.state));
            int estimateKernel = GetSharpenRadiusLimit5x5(filter.state) ? 2 : 15;
            int correctionKernel = GetLrw(filter.state) ? 2 : 15;
            filter.damping = MaxDouble(0d, GetLsa(filter.state));
            filter.lnrSmooth = GetLta(filter.state);
            // Edge-aware projection is only possible when lnrSmooth is off, and directional
            // projection also needs edge-aware projection. So lnrSmooth turns off every projection
            // buffer below.
            filter.edgeAwareProjection = !filter.lnrSmooth && GetLsu(filter.state);
            filter.directionalProjection = filter.edgeAwareProjection && GetLsw(filter.state);
            filter.haloEnabled = GetLvn(filter.state);
            // A setting of 150 clamps to 100 and gives 1.0; a setting of 35 gives 0.35.
            filter.projectionStrength = MaxDouble(0d, MinDouble(100d, GetLsy(filter.state))) / 100d;
            filter.projectionRatio = filter.edgeAwareProjection && !filter.directionalProjection ? new double[pixelCount] : null;
            // When both the halo and edge-aware projection are on, they share one array:
            // projectionEdgeMask below is the same reference, not a copy.
            filter.haloEdgeMask = filter.haloEnabled | filter.edgeAwareProjection ? new double[pixelCount] : null;
            filter.projectionEdgeMask = filter.edgeAwareProjection ? filter.haloEdgeMask : null;
            filter.projectionDirection = filter.directionalProjection ? new byte[pixelCount] : null;
            filter.projectionDirectionality = filter.directionalProjection ? new double[pixelCount] : null;

            // Built only for directional projection, whose correction pass uses ConfigureEdgeJob
            // instead of the Gaussian passes.
            double[][] scaledKernels = filter.directionalProjection ? (double[][])BoxDouble(correctionRadius) : null;

            // Inner and Outer bounds matter only in lnrSmooth mode. With Inner, the estimate uses
            // range filtering and needs no guide or kernel bank.
            bool boundsInner = filter.lnrSmooth && GetLtg(filter.state) == BoundsBox.Inner;
            bool boundsOuter = filter.lnrSmooth && GetLtg(filter.state) == BoundsBox.Outer;
            GuideBuffers estimateGuide = filter.lnrSmooth && !boundsInner
                ? (GuideBuffers)BuildGuide(filter.original, filter.width, filter.height, filter.state, GetLuk(filter.state), GetLum(filter.state), GetLuo(filter.state), GetLvb(filter.state))
                : null;
            bool colorLab = filter.lnrSmooth && GetLts(filter.state) == ColorSpace.Lab;
            bool colorRgb = filter.lnrSmooth && GetLts(filter.state) == ColorSpace.Rgb;
            // The weights buffer is needed by the range-filter and ConfigureFilterState paths. It
            // stays null in lnrSmooth mode when none of the four options is set, and always when
            // lnrSmooth is off.
            double[] weights = boundsInner | boundsOuter | colorLab | colorRgb
                ? (double[])BuildGuideKernel(filter.original, filter.width, filter.height, GetLui(filter.state))
                : null;

            // Compares the four estimate guide settings with the four correction settings. With
            // boundsInner, estimateGuide is null, so sharing is ruled out and a separate
            // correction guide is built.
            bool guidesShared = !boundsInner
                && GetLuk(filter.state) == GetLuq(filter.state)
                && GetLum(filter.state) == GetLus(filter.state)
                && GetLuo(filter.state) == GetLuv(filter.state)
                && GetLvb(filter.state) == GetLvd(filter.state);

            GuideBuffers correctionGuide = null;
            // The Lab colour path filters the correction with ApplyRangeFilter and weights only,
            // so no correction guide or table is built for it.
            if (filter.lnrSmooth && !colorLab)
            {
                correctionGuide = guidesShared
                    ? estimateGuide
                    : (GuideBuffers)BuildGuide(filter.original, filter.width, filter.height, filter.state, GetLuq(filter.state), GetLus(filter.state), GetLuv(filter.state), GetLvd(filter.state));
            }

            double[][] estimateTable = filter.lnrSmooth && !boundsInner
                ? (double[][])CreateKernelBank(GetLtc(filter.state), GetLte(filter.state))
                : null;
            double[][] correctionTable = filter.lnrSmooth && !colorLab
                ? (double[][])CreateKernelBank(GetLto(filter.state), GetLtq(filter.state))
                : null;

            if (filter.haloEdgeMask != null)
            {
                // The halo context reads dimensions, state and temp through the shared FilterState
                // and keeps its own per-pixel strength buffer.
                HaloContext halo = new HaloContext();
                halo.Workspace = filter;
                halo.haloStrength = new double[pixelCount];
                Parallel.For(0, halo.Workspace.height, halo.ComputeHaloStrength);
                // Blur radius is clamped to [0, 1.5]; at 0 the raw strength from
                // ComputeHaloStrength is used unblurred.
                double haloRadius = MaxDouble(0d, MinDouble(1.5, GetLwp(halo.Workspace.state)));
                if (haloRadius > 0d)
                {
                    int haloKernel = GetLwr(halo.Workspace.state) ? 2 : 15;
                    // A fresh buffer takes the second pass, because haloStrength is the first
                    // pass's source. temp is overwritten here, before the iteration loop uses it
                    // again.
                    double[] haloBuffer = new double[pixelCount];
                    BuildGaussianKernel(halo.haloStrength, halo.Workspace.temp, halo.Workspace.width, halo.Workspace.height, haloRadius, true, haloKernel);
                    BuildGaussianKernel(halo.Workspace.temp, haloBuffer, halo.Workspace.width, halo.Workspace.height, haloRadius, false, haloKernel);
                    halo.haloStrength = haloBuffer;
                }

                // Because projectionEdgeMask is the same array as haloEdgeMask, whatever this step
                // writes there is seen by the projection steps.
                Parallel.For(0, pixelCount, halo.ApplyHaloMask);
            }

            if (filter.edgeAwareProjection)
            {
                Parallel.For(0, filter.height, filter.ProjectDirections);
            }

            // Clamped to [1, 100], so a setting of 0 or below still runs one iteration.
            int iterations = MaxInt(1, MinInt(100, GetLry(filter.state)));
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                if (!filter.lnrSmooth)
                {
                    // With lnrSmooth off, the blurred estimate ends in correction, after a temp
                    // intermediate. The other estimate branches write their result into temp.
                    BuildGaussianKernel(filter.estimate, filter.temp, filter.width, filter.height, estimateRadius, true, estimateKernel);
                    BuildGaussianKernel(filter.temp, filter.correction, filter.width, filter.height, estimateRadius, false, estimateKernel);
                }
                else if (boundsInner)
                {
                    ApplyRangeFilter(filter.estimate, filter.temp, weights, filter.width, filter.height, GetLti(filter.state), GetLtk(filter.state), GetLtm(filter.state));
                }
                else if (boundsOuter)
                {
                    // The Outer bounds mode fills the last four parameters with 0f, 100, 15 and
                    // 45, where the RGB correction path reads them from settings.
                    ConfigureFilterState(filter.estimate, filter.temp, weights, filter.width, filter.height, estimateGuide, estimateTable, GetLti(filter.state), GetLtk(filter.state), 0f, 100, 15, 45);
                }
                else
                {
                    ExecuteParallelFilter(filter.estimate, filter.temp, filter.width, filter.height, estimateGuide, estimateTable);
                }

                // The delegate is created on the first iteration and reused by every later one.
                if (filter.ProgressCallback == null)
                {
                    filter.ProgressCallback = filter.CorrectEstimates;
                }

                Parallel.For(0, pixelCount, filter.ProgressCallback);

                if (!filter.lnrSmooth)
                {
                    if (filter.directionalProjection)
                    {
                        // Directional projection reads correction into temp with the precomputed
                        // kernels, the edge mask, per-pixel directions and the clamped strength.
                        ConfigureEdgeJob(filter.correction, filter.temp, filter.width, filter.height, scaledKernels, filter.projectionEdgeMask, filter.projectionDirection, filter.projectionDirectionality, filter.projectionStrength);
                    }
                    else
                    {
                        // Same two-pass pattern as the estimate, but with correctionRadius and
                        // correctionKernel, and the result returns to correction.
                        BuildGaussianKernel(filter.correction, filter.temp, filter.width, filter.height, correctionRadius, true, correctionKernel);
                        BuildGaussianKernel(filter.temp, filter.correction, filter.width, filter.height, correctionRadius, false, correctionKernel);
                    }
                }
                else if (colorLab)
                {
                    ApplyRangeFilter(filter.correction, filter.temp, weights, filter.width, filter.height, GetLtu(filter.state), GetLtw(filter.state), GetLty(filter.state));
                }
                else if (colorRgb)
                {
                    ConfigureFilterState(filter.correction, filter.temp, weights, filter.width, filter.height, correctionGuide, correctionTable, GetLtu(filter.state), GetLtw(filter.state), GetLua(filter.state), GetLuc(filter.state), GetLue(filter.state), GetLug(filter.state));
                }
                else
                {
                    ExecuteParallelFilter(filter.correction, filter.temp, filter.width, filter.height, correctionGuide, correctionTable);
                }

                if (filter.StageCompleteCallback == null)
                {
                    filter.StageCompleteCallback = filter.ApplyProjection;
                }

                Parallel.For(0, pixelCount, filter.StageCompleteCallback);
            }

            // Amount is clamped only from below: a setting of 250 gives 2.5 and a negative one
            // gives 0. It is set before the final pass, which runs row-parallel.
            filter.amount = MaxDouble(0d, GetLro(filter.state)) / 100d;
            Parallel.For(0, filter.height, filter.ConvertFromLab);
        }

        /// <summary>
        /// Clamps the caller's thresholds and several adjustment settings into fixed ranges on an
        /// EdgeGuideBuilder. It then allocates two byte and five double buffers per pixel and fills
        /// them row by row. The estimate and correction guides differ only in the four parameters
        /// passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GuideBuffers BuildGuide(object luminance, int width, int height, object adjustments, int thresholdLow, int thresholdHigh, int edgeThreshold, int cornerSuppression)
        {
            EdgeGuideBuilder builder = new EdgeGuideBuilder();
            builder.luminance = (double[])luminance;
            builder.width = width;
            builder.height = height;
            // Clamped to [0, 255] then scaled by 8, so the range is 0 to 2040.
            builder.directionThresholdLow = MaxInt(0, MinInt(255, thresholdLow)) * 8;
            // Kept at least one above the low threshold. With low 10 (80) and high 5 (40), high
            // becomes 81.
            builder.directionThresholdHigh = MaxInt(builder.directionThresholdLow + 1, MaxInt(1, MinInt(255, thresholdHigh)) * 8);
            builder.edgeThreshold = MaxInt(0, MinInt(2047, edgeThreshold));
            builder.wideEdgeWeight = MaxInt(0, MinInt(8, GetLvf(adjustments)));
            // The wide and narrow edge weights always sum to 8.
            builder.narrowEdgeWeight = 8 - builder.wideEdgeWeight;
            builder.edgeBlendLow = MaxInt(0, MinInt(2047, GetLvh(adjustments)));
            builder.edgeBlendHigh = MaxInt(builder.edgeBlendLow + 1, MaxInt(1, MinInt(2047, GetLvj(adjustments))));
            builder.cornerRatioLow = MaxInt(0, MinInt(999, GetLux(adjustments))) / 1000d;
            // The ratios are in thousandths, and high stays at least 0.001 above low. With low 500
            // and high 200, the values are 0.5 and 0.501.
            builder.cornerRatioHigh = MaxDouble(builder.cornerRatioLow + 0.001, MaxInt(1, MinInt(1000, GetLuz(adjustments))) / 1000d);
            builder.cornerSuppressionStrength = MaxInt(0, MinInt(100, cornerSuppression)) / 100d;
            // Splits the positive threshold span into the shift and mantissa fields on the
            // builder, which are read later by BuildGuideRow.
            ComputeScaledPair(builder.directionThresholdHigh - builder.directionThresholdLow, out builder.alphaIsoShift, out builder.alphaIsoMantissa);
            int pixelCount = builder.width * builder.height;
            EdgeGuideBuilder target = builder;
            GuideBuffers guide = new GuideBuffers();
            guide.CapturedValue1 = new byte[pixelCount];
            guide.CapturedValue2 = new byte[pixelCount];
            guide.CapturedValue3 = new double[pixelCount];
            guide.CapturedValue4 = new double[pixelCount];
            guide.CapturedValue5 = new double[pixelCount];
            guide.CapturedValue6 = new double[pixelCount];
            guide.CapturedValue7 = new double[pixelCount];
            target.guide = guide;
            // Rows run in parallel and write into the guide buffers attached just above.
            Parallel.For(0, builder.height, builder.BuildGuideRow);
            return builder.guide;
        }

        /// <summary>
        /// Builds a structure tensor from Sobel gradients at the nine positions of a 3x3 window,
        /// weighted 1-2-1 by 1-2-1. The delegate is sampled at offsets from -2 to 2. The result
        /// holds two adjacent table entries for the dominant orientation, the fraction between them
        /// and the eigenvalue ratio.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EdgeSample ComputeOrientation(Func<int, int, int> sample)
        {
            long sumXX = 0L;
            long sumYY = 0L;
            long sumXY = 0L;
            for (int dy = -1; dy <= 1; dy++)
            {
                int rowWeight = (dy == 0) ? 2 : 1;
                for (int dx = -1; dx <= 1; dx++)
                {
                    int weight = rowWeight * ((dx == 0) ? 2 : 1);
                    int gradientX = sample(dx + 1, dy - 1) + 2 * sample(dx + 1, dy) + sample(dx + 1, dy + 1) - sample(dx - 1, dy - 1) - 2 * sample(dx - 1, dy) - sample(dx - 1, dy + 1);
                    int gradientY = sample(dx - 1, dy + 1) + 2 * sample(dx, dy + 1) + sample(dx + 1, dy + 1) - sample(dx - 1, dy - 1) - 2 * sample(dx, dy - 1) - sample(dx + 1, dy - 1);
                    sumXX += (long)weight * (long)gradientX * gradientX;
                    sumYY += (long)weight * (long)gradientY * gradientY;
                    sumXY += (long)weight * (long)gradientX * gradientY;
                }
            }

            // A zero trace means every gradient was zero, as in a flat patch, so no orientation
            // exists and an all-zero sample is returned.
            double trace = sumXX + sumYY;
            if (trace <= 0.0)
            {
                return new EdgeSample
                {
                    X = 0,
                    Y = 0,
                    Weight = 0.0,
                    Distance = 0.0
                };
            }

            double difference = sumXX - sumYY;
            double root = Math.Sqrt(difference * difference + 4.0 * sumXY * sumXY);
            double largerEigenvalue = 0.5 * (trace + root);
            double smallerEigenvalue = 0.5 * (trace - root);
            // Smaller over larger eigenvalue: near 0 for one strong direction, near 1 for
            // isotropic texture. The 1e-12 floor avoids dividing by zero.
            double ratio = Saturate(smallerEigenvalue / Math.Max(largerEigenvalue, 1E-12));
            double angle = 0.5 * Math.Atan2(2.0 * sumXY, difference);
            // atan2 gives the gradient direction. Adding pi/2 turns it to the direction along the
            // edge, and the checks below wrap it into [0, pi).
            double orientation = angle + 1.5707963267948966;
            if (orientation < 0.0)
            {
                orientation += 3.141592653589793;
            }

            if (orientation >= 3.141592653589793)
            {
                orientation -= 3.141592653589793;
            }

            // Multiplying by 8/pi maps [0, pi) onto eight sectors. For example, an orientation of
            // 3pi/8 gives sector 3.0 and 15pi/16 gives 7.5.
            double sector = orientation * 2.5464790894703255;
            int lowerIndex = Math.Min(7, (int)Math.Floor(sector));
            // Addition binds before &, so this is (lower + 1) & 7, which wraps sector 7 around to
            // 0. Sector 7.5 blends entries 7 and 0 with weight 0.5.
            int upperIndex = lowerIndex + 1 & 7;
            return new EdgeSample
            {
                X = ((int[])firstSyncRoot)[lowerIndex],
                Y = ((int[])firstSyncRoot)[upperIndex],
                Weight = sector - Math.Floor(sector),
                Distance = ratio
            };
        }

        /// <summary>
        /// Returns only the eigenvalue ratio, discarding the table entries and the blend weight.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ComputeOrientationMagnitude(Func<int, int, int> sample)
        {
            return ComputeOrientation(sample).Distance;
        }

        /// <summary>
        /// Divides by 128 and rounds half up, then clamps to [0, 255]. For example 1000 gives 8,
        /// and 40000 gives 313, which clamps to 255.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ToEightBitLevel(double value)
        {
            return MaxInt(0, MinInt(255, (int)FloorDouble(value / 128d + 0.5)));
        }

        /// <summary>
        /// Sums absolute differences in eight directions around the centre pixel, reaching two
        /// pixels out on the steep and shallow axes. features must be an int array of at least
        /// eight elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractEdgeFeatures(Func<int, int, int> sample, object features)
        {
            int horizontal = Math.Abs(sample(0, -1) - sample(1, -1)) + Math.Abs(sample(0, -1) - sample(-1, -1)) + Math.Abs(sample(0, 0) - sample(1, 0)) + Math.Abs(sample(0, 0) - sample(-1, 0)) + Math.Abs(sample(0, 1) - sample(1, 1)) + Math.Abs(sample(0, 1) - sample(-1, 1));
            int vertical = Math.Abs(sample(-1, 0) - sample(-1, -1)) + Math.Abs(sample(-1, 0) - sample(-1, 1)) + Math.Abs(sample(0, 0) - sample(0, -1)) + Math.Abs(sample(0, 0) - sample(0, 1)) + Math.Abs(sample(1, 0) - sample(1, -1)) + Math.Abs(sample(1, 0) - sample(1, 1));
            int shallowRising = Math.Abs(sample(0, 0) - sample(2, -1)) + Math.Abs(sample(0, 0) - sample(-2, 1)) + Math.Abs(sample(-1, 0) - sample(1, -1)) + Math.Abs(sample(1, 0) - sample(-1, 1));
            int steepFalling = Math.Abs(sample(0, 0) - sample(-1, -2)) + Math.Abs(sample(0, 0) - sample(1, 2)) + Math.Abs(sample(0, -1) - sample(1, 1)) + Math.Abs(sample(0, 1) - sample(-1, -1));
            int antiDiagonal = Math.Abs(sample(0, 0) - sample(1, -1)) + Math.Abs(sample(0, 0) - sample(-1, 1)) + Math.Abs(sample(-1, 0) - sample(0, -1)) + Math.Abs(sample(1, 0) - sample(0, 1));
            int diagonal = Math.Abs(sample(0, 0) - sample(-1, -1)) + Math.Abs(sample(0, 0) - sample(1, 1)) + Math.Abs(sample(-1, 0) - sample(0, 1)) + Math.Abs(sample(1, 0) - sample(0, -1));
            int steepRising = Math.Abs(sample(0, 0) - sample(1, -2)) + Math.Abs(sample(0, 0) - sample(-1, 2)) + Math.Abs(sample(0, -1) - sample(-1, 1)) + Math.Abs(sample(0, 1) - sample(1, -1));
            int shallowFalling = Math.Abs(sample(0, 0) - sample(-2, -1)) + Math.Abs(sample(0, 0) - sample(2, 1)) + Math.Abs(sample(-1, 0) - sample(1, 1)) + Math.Abs(sample(1, 0) - sample(-1, -1));
            // The six-term sums are scaled by 697/512 and capped at 2047; 100 becomes 136.
            horizontal = Math.Min(2047, horizontal * 697 >> 9);
            vertical = Math.Min(2047, vertical * 697 >> 9);
            // The four-term diagonal sums are scaled by 767/512 without a cap; 100 becomes 149.
            // The four steep and shallow sums are stored unscaled.
            antiDiagonal = antiDiagonal * 767 >> 9;
            diagonal = diagonal * 767 >> 9;
            ((int[])features)[0] = vertical;
            ((int[])features)[1] = horizontal;
            ((int[])features)[2] = diagonal;
            ((int[])features)[3] = antiDiagonal;
            ((int[])features)[4] = steepFalling;
            ((int[])features)[5] = shallowFalling;
            ((int[])features)[6] = shallowRising;
            ((int[])features)[7] = steepRising;
        }
    }
}
