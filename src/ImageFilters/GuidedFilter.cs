/*
 * Turns a settings object into per-channel 16-bit lookup tables and applies them to a whole image
 * or to one color, and also checks settings and builds a summary string of them. CreateLutBitmap
 * copies the source into a 32bpp ARGB bitmap and builds red, green and blue tables with
 * BuildLookupTables, which runs each 8-bit level through InterpolateLutValue. It then maps the
 * rows in parallel through a LookupTableMapper that holds the tables, the pixel buffer, the stride
 * and the width. When IsUnknownFormat holds, RunFilterPasses works on that same buffer before it
 * is copied back. ApplyColorLut handles a single Color through ComputeScaledSample instead of the
 * tables.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ImageFilters {
    internal static partial class GuidedFilter {
        // Maps the edge-orientation sector of ComputeOrientation (0..7, steps of 22.5 degrees) to
        // the edge feature, and so the directional kernel, that runs along that orientation.
        private static readonly object firstSyncRoot = new int[] { 0, 7, 3, 6, 1, 5, 2, 4 };
        private static readonly object secondSyncRoot;

        #region Checks

        /// <summary>
        /// A null value gives false. Otherwise the result is true when any of the paired checks A
        /// and B, C and D, or E and F holds, or when IsUnknownFormat holds on its own.
        /// </summary>
        public static bool IsSupportedValue(object value) {
            if(value == null) return false;
            return (IsSupportedFormatA(value) && IsSupportedFormatB(value)) ||
                   (IsSupportedFormatC(value) && IsSupportedFormatD(value)) ||
                   (IsSupportedFormatE(value) && IsSupportedFormatF(value)) ||
                   IsUnknownFormat(value);
        }

        /// <summary>
        /// Each test returns false at once when it fails. A NaN from GetLro or GetLrq fails its
        /// comparison, so it also gives false.
        /// </summary>
        public static bool IsSignificant(object settings) {
            if(settings == null) return false;
            if(!IsHostReady()) return false;
            if(!GetLrm(settings)) return false;
            if(!(GetLro(settings) > 0f)) return false;
            if(!(GetLrq(settings) >= 0.25f)) return false;
            return GetLry(settings) > 0;
        }

        #endregion

        #region Stats

        public static string DescribeSettings(object image, object settings) {
            if(image == null) return string.Empty;
            if(settings == null) return string.Empty;

            // The hash starts from the curve length and mixes in about 16 evenly spaced entries.
            // For example, a 256-entry curve gives a step of 16 and samples indices 0, 16, … 240.
            // A 10-entry curve gives a step of max(1, 0) = 1, so every entry is used. A null curve
            // leaves the hash at 0. Multiplication binds tighter than ^, so each step is (hash *
            // 397) ^ entry, and it wraps on overflow in the default unchecked context.
            int hash = 0;
            ushort[] curve = (ushort[])ReadSettingsObject(settings);
            if(curve != null) {
                hash = curve.Length;
                int step = Math.Max(1, curve.Length / 16);
                for(int i = 0; i < curve.Length; i += step) {
                    hash = hash * 397 ^ curve[i];
                }
            }

            // The separators and the numeric format used for every double and float value are
            // fetched by key. sizeSeparator goes between width and height, groupSeparator between
            // groups, and separator between values inside a group.
            string sizeSeparator = (string)GetLookupObject(115682);
            string groupSeparator = (string)GetLookupObject(149886);
            string separator = (string)GetLookupObject(123460);
            string format = (string)GetLookupObject(149912);

            // The string depends on the exact order of these values, so reordering, adding or
            // removing one changes every result. Enum-valued settings are cast to int so they
            // appear as numbers.
            return string.Concat(new string[] {
                GetImageWidth(image).ToString(), sizeSeparator, GetImageHeight(image).ToString(), groupSeparator,
                GetPixelFormat(image).ToString(), groupSeparator,
                GetBoolSettingA(settings).ToString(), separator, GetDoubleSettingA(settings).ToString(format), separator, GetDoubleSettingB(settings).ToString(format), groupSeparator,
                GetBoolSettingB(settings).ToString(), separator, GetRedGain(settings).ToString(format), separator, GetGreenGain(settings).ToString(format), separator, GetBlueGain(settings).ToString(format), groupSeparator,
                GetBoolSettingC(settings).ToString(), separator, GetGamma(settings).ToString(format), separator, GetIntSettingA(settings).ToString(), separator, GetIntSettingB(settings).ToString(), separator, hash.ToString(), groupSeparator,
                GetLrm(settings).ToString(), separator, GetLro(settings).ToString(format), separator, GetLrq(settings).ToString(format), separator,
                GetSharpenRadiusLimit5x5(settings).ToString(), separator, GetLru(settings).ToString(format), separator, GetLrw(settings).ToString(), separator,
                GetLry(settings).ToString(), separator, GetLsa(settings).ToString(format), separator, GetLsc(settings).ToString(format), separator,
                GetLse(settings).ToString(format), separator, GetLsg(settings).ToString(), separator, GetLsi(settings).ToString(), separator,
                GetLsk(settings).ToString(format), separator, GetLsm(settings).ToString(format), separator, GetLso(settings).ToString(format), separator,
                GetLsq(settings).ToString(format), separator, GetLss(settings).ToString(), separator, GetLsu(settings).ToString(), separator,
                GetLsw(settings).ToString(), separator, GetLsy(settings).ToString(format), separator, GetLta(settings).ToString(), separator,
                GetLtc(settings).ToString(), separator, GetLte(settings).ToString(), separator, ((int)GetLtg(settings)).ToString(), separator,
                GetLti(settings).ToString(), separator, GetLtk(settings).ToString(), separator, GetLtm(settings).ToString(format), separator,
                GetLto(settings).ToString(), separator, GetLtq(settings).ToString(), separator, ((int)GetLts(settings)).ToString(), separator,
                GetLtu(settings).ToString(), separator, GetLtw(settings).ToString(), separator, GetLty(settings).ToString(format), separator,
                GetLua(settings).ToString(format), separator, GetLuc(settings).ToString(), separator, GetLue(settings).ToString(), separator,
                GetLug(settings).ToString(), separator, GetLui(settings).ToString(format), separator, GetLuk(settings).ToString(), separator,
                GetLum(settings).ToString(), separator, GetLuo(settings).ToString(), separator, GetLuq(settings).ToString(), separator,
                GetLus(settings).ToString(), separator, GetLuv(settings).ToString(), separator, GetLux(settings).ToString(), separator,
                GetLuz(settings).ToString(), separator, GetLvb(settings).ToString(), separator, GetLvd(settings).ToString(), separator,
                GetLvf(settings).ToString(), separator, GetLvh(settings).ToString(), separator, GetLvj(settings).ToString(), separator,
                ((int)GetLvl(settings)).ToString(), separator, GetLvn(settings).ToString(), separator, ((int)GetLvp(settings)).ToString(), separator,
                GetLvr(settings).ToString(format), separator, GetLvt(settings).ToString(format), separator, GetLvv(settings).ToString(format), separator,
                GetLvx(settings).ToString(), separator, GetLvz(settings).ToString(), separator, GetLwb(settings).ToString(), separator,
                GetLwd(settings).ToString(), separator, GetLwf(settings).ToString(), separator, GetLwh(settings).ToString(), separator,
                GetLwj(settings).ToString(), separator, GetLwl(settings).ToString(), separator, GetLwn(settings).ToString(), separator,
                GetLwp(settings).ToString(format), separator, GetLwr(settings).ToString(), separator, GetLwt(settings).ToString(format), separator,
                GetLwv(settings).ToString(format), separator, GetLwx(settings).ToString(format)
            });
        }

        #endregion

        #region Conversions

        public static Bitmap CreateLutBitmap(object source, object settings) {
            LookupTableMapper mapper = new LookupTableMapper();
            if(source == null) return null;

            // The output is always 32bpp ARGB whatever the source format, so the locked buffer
            // below has a fixed layout of 4 bytes per pixel.
            var output = new Bitmap(GetImageWidth(source), GetImageHeight(source), PixelFormat.Format32bppArgb);

            // The Graphics object is disposed before LockBits, so the drawing is finished before
            // the raw bytes are read.
            using(var g = Graphics.FromImage(output))
                DrawBitmapUnscaled(g, source, 0, 0);

            // When IsSupportedValue is false, the result is an unmodified 32bpp ARGB copy of the source.
            if(!IsSupportedValue(settings)) return output;

            // The tables are built only for supported settings. Unsupported settings already
            // returned the plain copy.
            BuildLookupTables(settings, out mapper.redLut, out mapper.greenLut, out mapper.blueLut);

            mapper.width = output.Width;
            int height = output.Height;
            Rectangle bounds = new Rectangle(0, 0, mapper.width, height);

            var outData = output.LockBits(bounds, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            try {
                // The stride includes row padding. For this 32bpp format it equals width * 4, so a
                // 100×50 image gives a stride of 400 and a buffer of 20,000 bytes.
                int bufferSize = Math.Abs(outData.Stride) * height;
                mapper.pixels = new byte[bufferSize];
                Marshal.Copy(outData.Scan0, mapper.pixels, 0, bufferSize);
                // The width, the pixels, the stride and the tables are all stored on the mapper
                // before Parallel.For. The row callback receives only a row index, so it works
                // from these fields.
                mapper.stride = Math.Abs(outData.Stride);

                // Each row index from 0 to height - 1 is passed once, and rows may run at the same
                // time.
                Parallel.For(0, height, new Action<int>(mapper.MapRowThroughLuts));

                // The filter passes run after the LUT mapping finishes, so they see the mapped
                // pixels.
                if(IsUnknownFormat(settings)) {
                    RunFilterPasses(mapper.pixels, mapper.stride, mapper.width, height, settings);
                }

                // The buffer is copied back while the bits are still locked. The finally block
                // unlocks them even if mapping or filtering throws.
                Marshal.Copy(mapper.pixels, 0, outData.Scan0, bufferSize);
            } finally {
                output.UnlockBits(outData);
            }

            return output;
        }

        #endregion

        #region Math

        /// <summary>
        /// The color is returned unchanged for null or unsupported settings, and also when
        /// IsUnknownFormat holds. Color.FromArgb(r, g, b) sets alpha to 255, so the input alpha is
        /// not kept.
        /// </summary>
        public static Color ApplyColorLut(Color c, object settings) {
            if(settings == null) return c;
            if(!IsSupportedValue(settings)) return c;
            if(IsUnknownFormat(settings)) return c;

            byte red = ToByteChannel(ComputeScaledSample(c.R / 255d, settings, ColorChannel.Red));
            byte green = ToByteChannel(ComputeScaledSample(c.G / 255d, settings, ColorChannel.Green));
            byte blue = ToByteChannel(ComputeScaledSample(c.B / 255d, settings, ColorChannel.Blue));

            return Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Takes the range and gain the same way BuildLookupTables does, but for one channel and
        /// one value.
        /// </summary>
        private static ushort ComputeLutEntry(double value, object settings, ColorChannel channel) {
            bool hasRange = IsSupportedFormatA(settings);
            bool hasGain = IsSupportedFormatC(settings);

            double low = hasRange ? Saturate(GetDoubleSettingA(settings)) : 0d;
            double high = hasRange ? Saturate(GetDoubleSettingB(settings)) : 1d;
            // This keeps high - low at least 1e-6, so the division in InterpolateLutValue never
            // uses zero or a negative width. For example, low 0.6 and high 0.4 become low 0.6 and
            // high 0.600001.
            if(high <= low + 1e-06) {
                high = low + 1e-06;
            }

            double gain = 1d;
            // Negative gains become 0. Any channel other than Red or Green uses the blue gain.
            if(hasGain) {
                if(channel == ColorChannel.Red) {
                    gain = Math.Max(0d, GetRedGain(settings));
                } else if(channel == ColorChannel.Green) {
                    gain = Math.Max(0d, GetGreenGain(settings));
                } else {
                    gain = Math.Max(0d, GetBlueGain(settings));
                }
            }

            return InterpolateLutValue(value, low, high, gain, settings);
        }

        /// <summary>
        /// Each table has 256 entries indexed by the 8-bit input level, and each entry holds a
        /// 16-bit output from 0 to 65535.
        /// </summary>
        private static void BuildLookupTables(object settings, out ushort[] redLut, out ushort[] greenLut, out ushort[] blueLut) {
            redLut = new ushort[256];
            greenLut = new ushort[256];
            blueLut = new ushort[256];

            bool hasRange = IsSupportedFormatA(settings);
            bool hasGain = IsSupportedFormatC(settings);

            double low = hasRange ? Saturate(GetDoubleSettingA(settings)) : 0d;
            double high = hasRange ? Saturate(GetDoubleSettingB(settings)) : 1d;
            if(high <= low + 1e-06) {
                high = low + 1e-06;
            }

            double redGain = hasGain ? Math.Max(0d, GetRedGain(settings)) : 1d;
            double greenGain = hasGain ? Math.Max(0d, GetGreenGain(settings)) : 1d;
            double blueGain = hasGain ? Math.Max(0d, GetBlueGain(settings)) : 1d;

            for(int i = 0; i < 256; ++i) {
                // For example, with i = 128, low 0.2, high 0.8 and gain 1, the value is 0.50196
                // and the normalized value is 0.30196 / 0.6 = 0.50327.
                double value = i / 255d;
                redLut[i] = InterpolateLutValue(value, low, high, redGain, settings);
                greenLut[i] = InterpolateLutValue(value, low, high, greenGain, settings);
                blueLut[i] = InterpolateLutValue(value, low, high, blueGain, settings);
            }
        }

        private static ushort InterpolateLutValue(double value, double low, double high, double gain, object settings) {
            // Values below low give a negative result and values above high give more than 1. The
            // Saturate call then receives the gained value.
            double normalized = (value - low) / (high - low);
            normalized = Saturate(normalized * gain);

            // The curve and gamma steps apply only when IsSupportedFormatE holds. A curve is read
            // only when GetIntSettingA is 1. Otherwise gamma is applied as the exponent 1/gamma,
            // and only when gamma is positive and differs from 1 by more than 1e-6. For example,
            // gamma 2.2 turns 0.25 into about 0.532.
            if(IsSupportedFormatE(settings)) {
                ushort[] curve = GetIntSettingA(settings) == 1 ? (ushort[])ReadSettingsObject(settings) : null;
                if(curve != null && curve.Length > 0) {
                    // Math.Round rounds halves to even by default. With a 1024-entry curve and a
                    // normalized value of 0.5, 511.5 becomes index 512.
                    int index = (int)Math.Round(normalized * (curve.Length - 1));
                    index = Math.Max(0, Math.Min(curve.Length - 1, index));
                    // Curve points are divided by the largest value of the table's bit depth
                    // (GetIntSettingB); a depth of 0 yields infinity or NaN before the final clamp.
                    normalized = curve[index] / ImageProcessing.ImageAdjustments.MaxValueForBits(GetIntSettingB(settings));
                } else if(Math.Abs(GetGamma(settings) - 1f) > 1e-06f && GetGamma(settings) > 1e-06f) {
                    normalized = Math.Pow(normalized, 1d / GetGamma(settings));
                }
            }

            // Scales to 16 bits with rounding and clamping. With Saturate leaving 0.50327
            // unchanged and no curve or gamma, this gives round(32981.9) = 32982.
            return (ushort)Math.Max(0, Math.Min(65535, (int)Math.Round(normalized * 65535d)));
        }

        private static byte Narrow16To8(ushort v) {
            // Dividing by 257 maps 65535 to 255, and adding 128 first rounds to the nearest level.
            // For example, 32982 gives 33110 / 257 = 128 in integer division, and 65535 gives
            // 65663 / 257 = 255.
            return (byte)Math.Max(0, Math.Min(255, (v + 128) / 257));
        }

        #endregion
    }
}
