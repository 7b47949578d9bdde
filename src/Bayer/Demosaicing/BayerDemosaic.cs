/*
 * Counts raw 16-bit sensor samples into separate red, green-next-to-red, green-next-to-blue and
 * blue histograms, chosen by each pixel's position in a 2×2 color-filter layout, then derives
 * summary statistics for each. The entry overloads funnel into DemosaicCore, which validates
 * input, clips the region, counts rows in parallel with per-thread partial histograms merged under
 * a lock, and then computes statistics. The two green channels are also summed into a fifth
 * combined channel. All five results are packed into an ImageDescriptor and a ColorPanel.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using gf;
using gg;
using gh;
using gi;
using Metrics;
using App.Rendering;
using App.Ui2;
using Resources2;

namespace Bayer.Demosaicing
{
    public static partial class BayerDemosaic
    {
        /// <summary>
        /// Uses 256 statistics bins and no cancellation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ColorPanel Demosaic(object raw, int width, int height, int bitDepth, int bayerPattern, Rectangle region) =>
            DemosaicWithBitDepth(raw, width, height, bitDepth, bayerPattern, region, 256);

        /// <summary>
        /// Same as DemosaicCore with CancellationToken.None, so the count cannot be stopped early.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ColorPanel DemosaicWithBitDepth(object raw, int width, int height, int bitDepth, int bayerPattern, Rectangle region, int histogramBins) =>
            DemosaicCore(raw, width, height, bitDepth, bayerPattern, region, histogramBins, CancellationToken.None);

        /// <summary>
        /// If the token is cancelled, Parallel.For throws OperationCanceledException, and no panel
        /// is built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ColorPanel DemosaicCore(object raw, int width, int height, int bitDepth, int bayerPattern, Rectangle region, int histogramBins, CancellationToken cancellationToken)
        {
            DemosaicContext context = new DemosaicContext();
            context.width = width;
            // An argument that is not a ushort[] throws InvalidCastException here. A null argument
            // casts to null and is rejected by the next check.
            context.raw = (ushort[])raw;
            context.bayerPattern = bayerPattern;

            if (context.raw == null)
            {
                throw new ArgumentNullException(GetResourceString(165908));
            }
            if (context.width <= 0)
            {
                throw new ArgumentOutOfRangeException(GetResourceString(151254));
            }
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException(GetResourceString(151268));
            }
            // The buffer must hold at least width × height samples. Rows are read at y × width, so
            // a shorter array would index past its end.
            if (context.raw.Length < context.width * height)
            {
                throw new ArgumentException(GetResourceString(265074), GetResourceString(165908));
            }

            // The depth is forced into 1..16 and the bin count to at least 1, so the mask and bin
            // arithmetic below stay in range.
            bitDepth = ClampValue(bitDepth, 1, 16);
            histogramBins = Math.Max(1, histogramBins);
            context.rect = IntersectBounds(region, context.width, height);
            // The highest representable sample value, for example 1023 for a depth of 10. binCount
            // gives one counting slot per value from 0 to maxLevel.
            context.maxLevel = bitDepth == 16 ? 65535 : (1 << bitDepth) - 1;
            context.binCount = context.maxLevel + 1;

            // These totals receive the merged counts from all worker threads. Their names and
            // colors carry through to the returned statistics.
            context.red = new ChannelHistogram(GetResourceString(177360), Color.Red, context.binCount);
            context.greenRed = new ChannelHistogram(GetResourceString(177374), Color.LimeGreen, context.binCount);
            context.greenBlue = new ChannelHistogram(GetResourceString(177390), Color.SeaGreen, context.binCount);
            context.blue = new ChannelHistogram(GetResourceString(177406), Color.Blue, context.binCount);
            // Guards MergeLocal, because several threads may finish their rows at the same time.
            context.mergeLock = new object();

            ParallelOptions options = new ParallelOptions();
            options.CancellationToken = cancellationToken;
            // Iterates absolute row indices from Top to Bottom. Each worker gets its own
            // PartialHistograms from CreateLocalBins, fills it through ProcessRows and hands it to
            // MergeLocal once. An empty rectangle runs no rows, leaving every total at zero.
            Parallel.For<PartialHistograms>(context.rect.Top, context.rect.Bottom, options, context.CreateLocalBins, context.ProcessRows, context.MergeLocal);

            // Statistics run only after Parallel.For has returned, so every partial count is
            // already merged.
            LatencyStats red = context.red.FinishStatistics(histogramBins, context.maxLevel);
            LatencyStats greenRed = context.greenRed.FinishStatistics(histogramBins, context.maxLevel);
            LatencyStats greenBlue = context.greenBlue.FinishStatistics(histogramBins, context.maxLevel);
            LatencyStats blue = context.blue.FinishStatistics(histogramBins, context.maxLevel);
            // The combined green channel sums the two green sample arrays level by level.
            LatencyStats green = CombineStatistics(greenRed, greenBlue, histogramBins, context.maxLevel);

            ImageDescriptor descriptor = new ImageDescriptor();
            descriptor.Source = SourceKind.Raw;
            // FullImage is recorded only when the clipped rectangle spans the whole width and
            // height. Any smaller area, including an empty one, is recorded as Region.
            descriptor.SetSourceInfo(context.rect.Width == context.width && context.rect.Height == height ? ImageOptions.FullImage : ImageOptions.Region);
            descriptor.SetBounds(context.rect);
            descriptor.Stage = ProcessingStage.Raw;
            descriptor.SetOriginInfo(ChannelMode.Bayer);
            descriptor.Width = context.width;
            descriptor.Height = height;
            descriptor.BitDepth = bitDepth;
            descriptor.SetLevel(context.bayerPattern);
            // Widening to long before multiplying keeps large regions from overflowing int.
            descriptor.SetLength((long)context.rect.Width * (long)context.rect.Height);
            descriptor.Channels.Add(red);
            descriptor.Channels.Add(greenRed);
            descriptor.Channels.Add(greenBlue);
            descriptor.Channels.Add(blue);
            descriptor.Channels.Add(green);

            ColorPanel panel = new ColorPanel(descriptor);
            panel.Red = red;
            panel.SetGreen(greenRed);
            panel.SetYellow(greenBlue);
            panel.Blue = blue;
            panel.SetPurple(green);
            return panel;
        }

        /// <summary>
        /// Clips a requested region to the image bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Rectangle IntersectBounds(Rectangle region, int width, int height)
        {
            // An empty request means the whole image.
            if (region == Rectangle.Empty)
            {
                return new Rectangle(0, 0, width, height);
            }

            // Each edge is clamped separately. For example, region (-10, 5, 50×50) on a 20×30
            // image becomes left 0, top 5, right 20, bottom 30.
            int left = ClampValue(region.Left, 0, width);
            int top = ClampValue(region.Top, 0, height);
            int right = ClampValue(region.Right, 0, width);
            int bottom = ClampValue(region.Bottom, 0, height);

            // A region lying fully outside the image collapses to zero width or height. It is
            // reported as Rectangle.Empty, which yields no rows to scan.
            if (right <= left || bottom <= top)
            {
                return Rectangle.Empty;
            }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Inclusive clamp. The caller must pass min ≤ max; otherwise min wins for values below it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ClampValue(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CfaColor GetCfaColor(int x, int y, int pattern)
        {
            // Layout 4 sends every pixel to all four channels, so each histogram counts the whole
            // region.
            if (pattern == 4)
            {
                return CfaColor.All;
            }

            // The color depends only on the parity of the absolute x and y. A region starting on
            // an odd row or column therefore keeps the same layout as the full image.
            bool xEven = (x & 1) == 0;
            bool yEven = (y & 1) == 0;

            // Each case places the four colors on the 2×2 parity grid. In the default layout,
            // (even x, even y) is Red, (odd, even) is GreenRed, (even, odd) is GreenBlue and (odd,
            // odd) is Blue. Cases 1 to 3 arrange the same four colors differently.
            switch (pattern)
            {
                case 1:
                    if (yEven)
                    {
                        return xEven ? CfaColor.Blue : CfaColor.GreenBlue;
                    }
                    return xEven ? CfaColor.GreenRed : CfaColor.Red;
                case 2:
                    if (yEven)
                    {
                        return xEven ? CfaColor.GreenRed : CfaColor.Red;
                    }
                    return xEven ? CfaColor.Blue : CfaColor.GreenBlue;
                case 3:
                    if (yEven)
                    {
                        return xEven ? CfaColor.GreenBlue : CfaColor.Blue;
                    }
                    return xEven ? CfaColor.Red : CfaColor.GreenRed;
                // Any value other than 1 to 4, including 0 or negative numbers, uses the default
                // layout.
                default:
                    if (yEven)
                    {
                        return xEven ? CfaColor.Red : CfaColor.GreenRed;
                    }
                    return xEven ? CfaColor.GreenBlue : CfaColor.Blue;
            }
        }

        /// <summary>
        /// Both inputs must carry at least maxLevel + 1 samples, because the loop reads that many
        /// from each.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LatencyStats CombineStatistics(LatencyStats first, LatencyStats second, int bins, int maxLevel)
        {
            LatencyStats combined = new LatencyStats();
            combined.Name = GetResourceString(177420);
            combined.SetTint(Color.LimeGreen);
            combined.SetSamples(new long[maxLevel + 1]);
            combined.SetBuffer(new long[bins]);
            combined.SetHistory(new long[maxLevel + 1]);

            long[] samples = combined.GetSamples();
            long[] firstSamples = first.GetSamples();
            long[] secondSamples = second.GetSamples();
            for (int index = 0; index < samples.Length; index++)
            {
                samples[index] = firstSamples[index] + secondSamples[index];
            }

            // Recomputes every derived figure from the summed samples rather than merging the two
            // channels' statistics.
            ComputeStatistics(combined, bins, maxLevel);
            return combined;
        }

        /// <summary>
        /// Derives totals, moments, percentiles, a cumulative array and a downsampled histogram in
        /// one pass over the per-level counts. Its buffer and history arrays are always replaced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ComputeStatistics(LatencyStats stats, int bins, int maxLevel)
        {
            long total = 0L;
            double sum = 0d;
            double sumOfSquares = 0d;
            // Min starts high and max starts low, so the first non-zero level sets both.
            int min = maxLevel;
            int max = 0;
            long cumulative = 0L;

            stats.SetBuffer(new long[bins]);
            stats.SetHistory(new long[maxLevel + 1]);

            long[] samples = stats.GetSamples();
            long[] buffer = stats.GetBuffer();
            long[] history = stats.GetHistory();

            for (int level = 0; level < samples.Length; level++)
            {
                long count = samples[level];
                if (count == 0L)
                {
                    // Levels with no samples still receive the running total, so history stays a
                    // cumulative count at every level.
                    history[level] = cumulative;
                    continue;
                }

                if (level < min)
                {
                    min = level;
                }
                if (level > max)
                {
                    max = level;
                }

                total += count;
                sum += (double)level * (double)count;
                sumOfSquares += (double)level * (double)level * count;
                cumulative += count;
                history[level] = cumulative;

                // Maps levels proportionally onto the requested bins. With 256 bins and maxLevel
                // 4095, level 4095 gives 4095 × 256 / 4096 = 255, the last bin. The long
                // arithmetic avoids overflow on 16-bit levels.
                int bin = (int)((long)level * (long)bins / (maxLevel + 1));
                if (bin >= bins)
                {
                    bin = bins - 1;
                }
                buffer[bin] += count;
            }

            // Total and the 0..maxLevel range are stored even when no samples were counted.
            stats.SetTotal(total);
            stats.SetLowCount(0);
            stats.SetHighCount(maxLevel);

            // With no samples, only Min and Max are reset. Mean, deviation, percentiles and peak
            // are not assigned.
            if (total == 0L)
            {
                stats.Min = 0;
                stats.Max = 0;
                return;
            }

            stats.Min = min;
            stats.Max = max;
            stats.Mean = sum / total;
            // Variance is E[x²] − mean². Rounding can make it slightly negative, so it is floored
            // at zero before the square root.
            double variance = sumOfSquares / total - stats.Mean * stats.Mean;
            stats.StdDev = Math.Sqrt(Math.Max(0d, variance));
            stats.Median = FindPercentile(samples, total, 50);
            stats.P1 = FindPercentile(samples, total, 1);
            stats.SetP5(FindPercentile(samples, total, 5));
            stats.SetP95(FindPercentile(samples, total, 95));
            stats.P99 = FindPercentile(samples, total, 99);
            FindPeak(stats);
            // Records how many samples sat exactly at 0 and exactly at maxLevel, including values
            // clamped down by ProcessRows.
            stats.SetSlowTotal(samples[0]);
            stats.SetFastTotal(samples[maxLevel]);
        }

        /// <summary>
        /// Finds the level with the most samples. The strict comparison keeps the lowest level on
        /// ties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FindPeak(LatencyStats stats)
        {
            long[] samples = stats.GetSamples();
            int peakIndex = 0;
            long peakCount = 0L;
            for (int index = 0; index < samples.Length; index++)
            {
                if (samples[index] > peakCount)
                {
                    peakCount = samples[index];
                    peakIndex = index;
                }
            }
            stats.SetTailCount(peakIndex);
            stats.SetSum(peakCount);
        }

        /// <summary>
        /// Returns the smallest level at which the running count reaches ceil(total × percent /
        /// 100). For counts [2, 0, 5, 3] (total 10), 50% gives target 5, and the running sums 2, 2,
        /// 7 stop at level 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int FindPercentile(long[] samples, long total, int percent)
        {
            if (total <= 0L)
            {
                return 0;
            }

            // Small totals can round the target to zero, so it is raised to 1, making the 1st
            // percentile the lowest occupied level.
            long target = (long)Math.Ceiling(total * (percent / 100d));
            if (target < 1L)
            {
                target = 1L;
            }

            long cumulative = 0L;
            for (int index = 0; index < samples.Length; index++)
            {
                cumulative += samples[index];
                if (cumulative >= target)
                {
                    return index;
                }
            }
            // Reached only if the counts sum to less than total, and then the top level is
            // returned.
            return samples.Length - 1;
        }

        /// <summary>
        /// Every exception message and channel name in this class is fetched through this lookup by
        /// numeric id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetResourceString(int id) =>
            (string)ResourceStrings.agwv(id);

        /// <summary>
        /// Wraps a LatencyStats whose samples array holds one count per level and serves as the raw
        /// histogram.
        /// </summary>
        private sealed class ChannelHistogram
        {
            private readonly LatencyStats stats;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ChannelHistogram(string name, Color color, int binCount)
            {
                stats = new LatencyStats();
                stats.Name = name;
                stats.SetTint(color);
                stats.SetSamples(new long[binCount]);
            }

            /// <summary>
            /// The array has no bounds check here. Callers must keep the value between 0 and
            /// binCount − 1, which ProcessRows does by clamping.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Increment(int value)
            {
                stats.GetSamples()[value]++;
            }

            /// <summary>
            /// Both histograms must have the same length, since the loop indexes the other array by
            /// this one's size.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void MergeFrom(ChannelHistogram other)
            {
                long[] samples = stats.GetSamples();
                long[] otherSamples = other.stats.GetSamples();
                for (int index = 0; index < samples.Length; index++)
                {
                    samples[index] += otherSamples[index];
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LatencyStats FinishStatistics(int bins, int maxLevel)
            {
                ComputeStatistics(stats, bins, maxLevel);
                return stats;
            }
        }

        /// <summary>
        /// One set per Parallel.For worker, so rows are counted without locking. Only the sample
        /// counts are merged later.
        /// </summary>
        private sealed class PartialHistograms
        {
            public readonly ChannelHistogram Red;
            public readonly ChannelHistogram GreenRed;
            public readonly ChannelHistogram GreenBlue;
            public readonly ChannelHistogram Blue;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public PartialHistograms(int binCount)
            {
                Red = new ChannelHistogram(GetResourceString(177360), Color.Red, binCount);
                GreenRed = new ChannelHistogram(GetResourceString(177374), Color.LimeGreen, binCount);
                GreenBlue = new ChannelHistogram(GetResourceString(177390), Color.SeaGreen, binCount);
                Blue = new ChannelHistogram(GetResourceString(177406), Color.Blue, binCount);
            }

            /// <summary>
            /// Exactly one histogram is incremented per pixel, except in the all-channels layout.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Accumulate(int x, int y, int pattern, int value)
            {
                switch (GetCfaColor(x, y, pattern))
                {
                    case CfaColor.Red:
                        Red.Increment(value);
                        break;
                    case CfaColor.GreenRed:
                        GreenRed.Increment(value);
                        break;
                    case CfaColor.GreenBlue:
                        GreenBlue.Increment(value);
                        break;
                    case CfaColor.Blue:
                        Blue.Increment(value);
                        break;
                    case CfaColor.All:
                        Red.Increment(value);
                        GreenRed.Increment(value);
                        GreenBlue.Increment(value);
                        Blue.Increment(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the state that the parallel loop delegates read. Workers only read the input
        /// fields. The four totals are written only inside MergeLocal while holding mergeLock.
        /// </summary>
        private sealed class DemosaicContext
        {
            public int binCount;
            public int width;
            public Rectangle rect;
            public ushort[] raw;
            public int maxLevel;
            public int bayerPattern;
            public object mergeLock;
            public ChannelHistogram red;
            public ChannelHistogram greenRed;
            public ChannelHistogram greenBlue;
            public ChannelHistogram blue;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal PartialHistograms CreateLocalBins() =>
                new PartialHistograms(binCount);

            /// <summary>
            /// Called once per row. It returns the same partial set so the next row on that worker
            /// keeps adding to it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal PartialHistograms ProcessRows(int y, ParallelLoopState loopState, PartialHistograms local)
            {
                // The offset uses the full image width, so x stays an absolute column both for
                // indexing and for choosing the color.
                int rowOffset = y * width;
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    int value = raw[rowOffset + x];
                    // Samples above the declared depth are counted at maxLevel, which keeps the
                    // index inside the histogram.
                    if (value > maxLevel)
                    {
                        value = maxLevel;
                    }
                    local.Accumulate(x, y, bayerPattern, value);
                }
                return local;
            }

            /// <summary>
            /// Runs once per worker after its last row. The lock serializes the element-wise
            /// additions into the shared totals.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void MergeLocal(PartialHistograms local)
            {
                lock (mergeLock)
                {
                    red.MergeFrom(local.Red);
                    greenRed.MergeFrom(local.GreenRed);
                    greenBlue.MergeFrom(local.GreenBlue);
                    blue.MergeFrom(local.Blue);
                }
            }
        }
    }
}
