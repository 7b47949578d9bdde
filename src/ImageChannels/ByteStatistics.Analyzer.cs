/*
 * Computes per-channel value statistics over a rectangular region of one decoded frame, for use as
 * image channel data. BuildImage resolves a decoder for the device state and reads the frame at
 * the given index into a buffer. It then clips the requested region, reads three 8-bit values per
 * pixel and feeds each into its own ChannelAccumulator. Each accumulator turns its 256-bin
 * histogram into the min, max, mean, standard deviation and percentiles that are attached to the
 * returned ImageDescriptor. Any failed step before the statistics are built returns null.
 */
using System;
using System.Drawing;
using System.Threading;
using App.Docking3;
using App.Docking5;
using App.Rendering;
using Decoding2;
using Diagnostics2;
using gf;
using gg;
using gh;
using gi;
using Imaging5;
using Metrics;
using Resolution;
using Resources2;

namespace ImageChannels
{
    public static partial class ChannelImageFactory
    {
        public static ImageDescriptor CreateImageFromSource(object source, Rectangle region, ImageOptions options)
        {
            // A source that is not an ImageDockContent makes this cast throw; an unengaged one
            // yields null.
            if (source == null || !((ImageDockContent)source).IsEngaged())
            {
                return null;
            }

            var content = (ImageDockContent)source;
            // The region is computed on the content's last frame index.
            return CreateImage(content.Metrics, content.LastIndex(), region, options);
        }

        public static ImageDescriptor CreateImage(AnimatedImagePanel.DeviceState state, int index, Rectangle region, ImageOptions options)
        {
            return BuildImage(state, index, region, options, CancellationToken.None);
        }

        public static ImageDescriptor BuildImage(AnimatedImagePanel.DeviceState state, int index, Rectangle region, ImageOptions options, CancellationToken cancellationToken)
        {
            int width = state.Width;
            int height = state.Height;
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            ImageDecoder decoder;
            string error;
            if (!SourceResolver.TryResolveSource(state, out decoder, out error))
            {
                return null;
            }

            // The buffer is sized before the using block so that it outlives the decoder. The
            // decoder is disposed as soon as the read finishes, whether or not it succeeds.
            byte[] buffer = new byte[decoder.GetBufferSize()];
            using (decoder)
            {
                if (!decoder.TryRead(index, buffer, out error))
                {
                    return null;
                }
            }

            // Cancellation is checked once after the read and then once per row, not per pixel.
            cancellationToken.ThrowIfCancellationRequested();

            // The clipped bounds define both the scanned pixels and the descriptor's bounds and
            // length.
            Rectangle bounds = ClipRegion(region, width, height);
            if (bounds.IsEmpty)
            {
                return null;
            }

            var first = new ChannelAccumulator((string)ResourceStrings.Get(177008), Color.FromArgb(220, 220, 220));
            var second = new ChannelAccumulator((string)ResourceStrings.Get(176986), Color.FromArgb(80, 180, 255));
            var third = new ChannelAccumulator((string)ResourceStrings.Get(176992), Color.FromArgb(255, 100, 170));

            for (int row = bounds.Top; row < bounds.Bottom; row++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                for (int column = bounds.Left; column < bounds.Right; column++)
                {
                    int firstValue;
                    int secondValue;
                    int thirdValue;
                    // A pixel whose values cannot be read adds nothing to any channel, so channel
                    // totals can be smaller than the region's area.
                    if (TileImageReader.TryReadTileAt(buffer, 0, state, column, row, out firstValue, out secondValue, out thirdValue))
                    {
                        first.AddSample(firstValue);
                        second.AddSample(secondValue);
                        third.AddSample(thirdValue);
                    }
                }
            }

            var descriptor = new ImageDescriptor();
            descriptor.Source = SourceKind.Device;
            descriptor.SetSourceInfo(options);
            descriptor.SetBounds(bounds);
            descriptor.Stage = ProcessingStage.None;
            descriptor.SetOriginInfo(ChannelMode.YCbCr);
            descriptor.Width = width;
            descriptor.Height = height;
            descriptor.BitDepth = 8;
            // The area is computed in long, because a width times height such as 50000 × 50000 =
            // 2,500,000,000 is beyond int range.
            descriptor.SetLength((long)bounds.Width * (long)bounds.Height);
            descriptor.Channels.Add(first.ToChannel());
            descriptor.Channels.Add(second.ToChannel());
            descriptor.Channels.Add(third.ToChannel());
            return descriptor;
        }

        /// <summary>
        /// An empty region, or one that misses the image entirely, falls back to the whole image.
        /// For example, region (-10, -10, 50, 50) on a 100 × 80 image clips to (0, 0, 40, 40).
        /// </summary>
        private static Rectangle ClipRegion(Rectangle region, int width, int height)
        {
            Rectangle full = new Rectangle(0, 0, width, height);
            if (region == Rectangle.Empty)
            {
                return full;
            }

            Rectangle clipped = Rectangle.Intersect(full, region);
            if (clipped.IsEmpty)
            {
                return full;
            }

            return clipped;
        }

        /// <summary>
        /// Returns the first bin whose running count reaches ceil(total × percent / 100). For total
        /// 10, percent 95 gives a target of ceil(9.5) = 10, and percent 1 gives ceil(0.1) = 1. The
        /// target is raised to 1 so that percent 0 still returns the first occupied bin.
        /// </summary>
        private static int FindPercentile(long[] histogram, long total, int percent)
        {
            if (total <= 0L)
            {
                return 0;
            }

            long target = (long)Math.Ceiling(total * (percent / 100d));
            if (target < 1L)
            {
                target = 1L;
            }

            long cumulative = 0L;
            for (int bin = 0; bin < histogram.Length; bin++)
            {
                cumulative += histogram[bin];
                if (cumulative >= target)
                {
                    return bin;
                }
            }

            // This is reached only if the bins sum to less than total.
            return histogram.Length - 1;
        }

        private static void FinishStatistics(LatencyStats stats)
        {
            long[] samples = stats.GetSamples();
            int peakIndex = 0;
            long peakCount = 0L;
            // The strict comparison keeps the lowest bin when counts tie.
            for (int bin = 0; bin < samples.Length; bin++)
            {
                if (samples[bin] > peakCount)
                {
                    peakCount = samples[bin];
                    peakIndex = bin;
                }
            }

            // The most frequent bin's index and its count are stored through these two setters.
            stats.SetTailCount(peakIndex);
            stats.SetSum(peakCount);
        }

        private sealed partial class ChannelAccumulator
        {
            private readonly LatencyStats _stats;
            private double _sum;
            private double _sumOfSquares;
            /// <summary>
            /// _minimum starts at 255 and _maximum at 0, so the first sample sets both.
            /// </summary>
            private int _minimum;
            private int _maximum;

            public ChannelAccumulator(string name, Color color)
            {
                Bootstrapper.Initialize();
                _minimum = 255;
                Prepare(this);
                _stats = new LatencyStats();
                _stats.Name = name;
                _stats.SetTint(color);
                _stats.SetSamples(new long[256]);
                // Buffer and samples refer to the same 256-element array.
                _stats.SetBuffer(_stats.GetSamples());
                _stats.SetHistory(new long[256]);
                _stats.SetLowCount(0);
                _stats.SetHighCount(255);
            }

            private static void Prepare(object accumulator) { }

            public void AddSample(int value)
            {
                // Out-of-range values are clamped, so -3 counts as 0 and 300 counts as 255.
                value = Math.Max(0, Math.Min(255, value));
                _stats.GetSamples()[value]++;
                _stats.SetTotal(_stats.GetTotal() + 1L);
                _sum += value;
                // The largest square is 255 × 255 = 65025, so the int product cannot overflow.
                _sumOfSquares += value * value;

                if (value < _minimum)
                {
                    _minimum = value;
                }

                if (value > _maximum)
                {
                    _maximum = value;
                }
            }

            public LatencyStats ToChannel()
            {
                long[] samples = _stats.GetSamples();
                long[] history = _stats.GetHistory();
                long cumulative = 0L;
                // History holds cumulative counts, so history[255] equals the number of samples.
                // It is filled even when no samples were added.
                for (int bin = 0; bin < samples.Length; bin++)
                {
                    cumulative += samples[bin];
                    history[bin] = cumulative;
                }

                long total = _stats.GetTotal();
                // With no samples, the summary statistics are left unset.
                if (total == 0L)
                {
                    return _stats;
                }

                _stats.Min = _minimum;
                _stats.Max = _maximum;
                _stats.Mean = _sum / total;
                // The variance is E[x²] − mean², floored at zero because rounding can make it
                // slightly negative.
                double variance = _sumOfSquares / total - _stats.Mean * _stats.Mean;
                _stats.StdDev = Math.Sqrt(Math.Max(0d, variance));
                _stats.Median = FindPercentile(samples, total, 50);
                _stats.P1 = FindPercentile(samples, total, 1);
                _stats.SetP5(FindPercentile(samples, total, 5));
                _stats.SetP95(FindPercentile(samples, total, 95));
                _stats.P99 = FindPercentile(samples, total, 99);
                FinishStatistics(_stats);
                // The counts in bins 0 and 255 include any values that were clamped into them.
                _stats.SetSlowTotal(samples[0]);
                _stats.SetFastTotal(samples[255]);
                return _stats;
            }
        }
    }
}
