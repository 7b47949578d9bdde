/*
 * Estimates white-balance gains from a raw 2x2 colour-mosaic image. The two public entry points
 * wrap a ushort or short buffer in a reader delegate and pass it to ComputeGains. ComputeGains
 * takes the grid size and mosaic pattern from the request, subtracts each channel's black level,
 * rescales to its white level, and averages only mid-range samples per channel. Red and blue gains
 * are the green average divided by each, clamped, while green stays at 1.0; any failed check
 * returns false with a resource message and neutral gains.
 */
using System;

namespace App.Imaging3
{
    internal static partial class ImageQualityMetrics
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryComputeFromUShorts(ImageFilters2.FilterPanel.DecodeRequest values, object rawBuffer, int bitsPerSample, out double rawRedGain, out double rawGreenGain, out double rawBlueGain, out string errorMessage)
        {
            // A null buffer gives length 0, which fails the length check in ComputeGains, since
            // width times height is at least 1 there.
            ushort[] samples = (ushort[])rawBuffer;
            return ComputeGains(values, samples == null ? 0 : samples.Length, bitsPerSample, index => samples[index], out rawRedGain, out rawGreenGain, out rawBlueGain, out errorMessage);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryComputeFromShorts(ImageFilters2.FilterPanel.DecodeRequest values, object rawBuffer, int bitsPerSample, out double rawRedGain, out double rawGreenGain, out double rawBlueGain, out string errorMessage)
        {
            short[] samples = (short[])rawBuffer;
            // The cast reinterprets negative values as high unsigned ones, e.g. -1 reads as 65535,
            // which NormalizeSample then clamps to dataMaximum.
            return ComputeGains(values, samples == null ? 0 : samples.Length, bitsPerSample, index => (ushort)samples[index], out rawRedGain, out rawGreenGain, out rawBlueGain, out errorMessage);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool ComputeGains(
            ImageFilters2.FilterPanel.DecodeRequest values,
            int rawLength,
            int bitsPerSample,
            Func<int, ushort> rawValueReader,
            out double rawRedGain,
            out double rawGreenGain,
            out double rawBlueGain,
            out string errorMessage)
        {
            // Neutral gains are set first, so every false return leaves the outputs at 1.0.
            rawRedGain = 1.0;
            rawGreenGain = 1.0;
            rawBlueGain = 1.0;
            errorMessage = null;

            // Width comes from RawHeight and height from TopMargin; samples are read row-major as
            // row * width + column.
            int width = values.RawHeight;
            int height = values.TopMargin;
            int rawPattern = values.ColorCount;

            if (width <= 0 || height <= 0)
            {
                errorMessage = Resources2.ResourceStrings.GetString(157180);
                return false;
            }

            if (rawPattern < 0 || rawPattern > 3)
            {
                errorMessage = Resources2.ResourceStrings.GetString(157218);
                return false;
            }

            // The buffer must hold at least one full grid; a longer buffer is accepted and its
            // tail is ignored.
            int minimumRawLength = width * height;
            if (rawValueReader == null || rawLength < minimumRawLength)
            {
                errorMessage = Resources2.ResourceStrings.GetString(157296);
                return false;
            }

            // Bit depth is clamped to 1..16, e.g. 12 gives dataMaximum 4095 and 20 gives 65535.
            int effectiveBits = Math.Max(1, Math.Min(16, bitsPerSample));
            int dataMaximum = effectiveBits >= 16 ? 65535 : (1 << effectiveBits) - 1;
            int[] patternChannels = GetPatternChannels(rawPattern);

            int[] blackLevels = new int[4];
            long[] scales = new long[4];

            for (int index = 0; index < 4; index++)
            {
                // Black levels come from RawImage (default 0) and white levels from CurveTable
                // (default dataMaximum), one per channel index 0..3.
                int rawLowLevel = ClampLevel(GetLevel(values.RawImage, index, 0), dataMaximum);
                int rawHighLevel = ClampLevel(GetLevel(values.CurveTable, index, dataMaximum), dataMaximum);

                blackLevels[index] = rawLowLevel;

                // Scale is a 10-bit fixed-point factor that stretches black..white to
                // 0..dataMaximum, e.g. 12 bits, black 256 and white 4095 give 4193280 / 3839 =
                // 1092. When white is not above black, the factor 2^bits pushes any sample above
                // black past dataMaximum, so all of that channel's samples count as clipped.
                scales[index] = rawHighLevel <= rawLowLevel
                    ? ((long)1 << (effectiveBits + 10))
                    : ((long)dataMaximum << 10) / (rawHighLevel - rawLowLevel);
            }

            long[] sums = new long[4];
            long[] counts = new long[4];

            // Relative bounds skip near-black and clipped samples at any bit depth.
            int lowerSampleBound = Math.Max(1, dataMaximum / 100);
            // At 12 bits the lower bound is 40 and the upper is 4095 - 81 = 4014, so only
            // normalized values from 41 to 4013 are summed.
            int upperSampleBound = Math.Max(lowerSampleBound + 1, dataMaximum - (dataMaximum / 50));

            for (int row = 0; row < height; row++)
            {
                int sourceOffset = row * width;
                // Odd rows add 2 and odd columns add 1, giving slot 0 top-left, 1 top-right, 2
                // bottom-left and 3 bottom-right of each 2x2 cell.
                int parityGroup = (row & 1) << 1;

                for (int column = 0; column < width; column++)
                {
                    int channel = patternChannels[parityGroup | (column & 1)];
                    ushort rawValue = rawValueReader(sourceOffset + column);
                    int normalized = NormalizeSample(rawValue, dataMaximum, blackLevels[channel], scales[channel]);

                    if (normalized <= lowerSampleBound || normalized >= upperSampleBound)
                    {
                        continue;
                    }

                    sums[channel] += normalized;
                    counts[channel]++;
                }
            }

            // Red and blue (channels 0 and 3) each need at least one kept sample, but one green
            // site is enough.
            if (counts[0] <= 0 || counts[3] <= 0 || counts[1] + counts[2] <= 0)
            {
                errorMessage = Resources2.ResourceStrings.GetString(157384);
                return false;
            }

            double redAverage = (double)sums[0] / counts[0];
            double greenAverage = counts[1] > 0
                ? (double)sums[1] / counts[1]
                : 0.0;

            double blueAverage = counts[2] > 0
                ? (double)sums[2] / counts[2]
                : 0.0;

            // When both greens are present they are averaged, e.g. 1000 and 1040 give 1020;
            // otherwise the present one is used.
            double referenceGreenAverage = greenAverage > 0.0 && blueAverage > 0.0
                ? (greenAverage + blueAverage) * 0.5
                : Math.Max(greenAverage, blueAverage);

            double referenceBlueAverage = (double)sums[3] / counts[3];

            if (redAverage <= 0.0 || referenceGreenAverage <= 0.0 || referenceBlueAverage <= 0.0)
            {
                errorMessage = Resources2.ResourceStrings.GetString(157470);
                return false;
            }

            // The gains scale red and blue to the green reference, e.g. green 1020 over red 510
            // gives 2.0.
            rawRedGain = ClampGain(referenceGreenAverage / redAverage);
            rawGreenGain = 1.0;
            rawBlueGain = ClampGain(referenceGreenAverage / referenceBlueAverage);
            return true;
        }

        /// <summary>
        /// The channel (0 red, 1 green of the red row, 2 green of the blue row, 3 blue) of each
        /// mosaic slot (top-left, top-right, bottom-left, bottom-right): pattern 0 has red
        /// top-left, 1 bottom-right, 2 top-right and 3 bottom-left, as the histogram pane reads
        /// the sites.
        /// </summary>
        private static int[] GetPatternChannels(int pattern)
        {
            switch (pattern)
            {
                case 1: return new[] { 3, 2, 1, 0 };
                case 2: return new[] { 1, 0, 3, 2 };
                case 3: return new[] { 2, 3, 0, 1 };
                default: return new[] { 0, 1, 2, 3 };
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int GetLevel(
            object values,
            int index,
            int fallback)
        {
            // A missing or empty level array yields the fallback, while an index past the end
            // reuses element 0, so a one-element array applies to all four channels.
            if (values == null) return fallback;
            if (((System.Array)values).Length == 0) return fallback;
            if (index < 0 || index >= ((System.Array)values).Length) return ((ushort[])values)[0];
            return ((ushort[])values)[index];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ClampLevel(int value, int maximum)
        {
            if (value < 0) return 0;
            if (value > maximum) return maximum;
            return value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int NormalizeSample(
            ushort sample,
            int dataMaximum,
            int blackLevel,
            long scale)
        {
            // Samples at or below black map to 0, which the lower bound in ComputeGains then
            // discards.
            if (sample <= blackLevel) return 0;

            int clampedSample = sample > dataMaximum ? dataMaximum : sample;
            long correctedSample = clampedSample - blackLevel;
            if (correctedSample <= 0L) return 0;

            // Adding 512 rounds to nearest before the 10-bit shift, e.g. (1744 * 1092 + 512) >> 10
            // gives 1860.
            long normalized = (correctedSample * scale + 512L) >> 10;
            if (normalized < 0L) return 0;
            if (normalized > dataMaximum) return dataMaximum;

            return (int)normalized;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double ClampGain(double value)
        {
            // NaN and infinity fall back to the neutral 1.0; finite values are limited to
            // 0.01..16.
            if (double.IsNaN(value)) return 1.0;
            if (double.IsInfinity(value)) return 1.0;
            if (value < 0.01) return 0.01;
            if (value > 16.0) return 16.0;
            return value;
        }
    }
}
