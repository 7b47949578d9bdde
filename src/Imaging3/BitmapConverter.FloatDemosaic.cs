/*
 * Rescales raw sample arrays between bit depths and calls a shared native library to demosaic
 * float samples into RGB float planes, RGB bytes or a locked 32-bit bitmap. The native-calling
 * methods follow one pattern: they check sizes, call TryInitialize, allocate outputs sized from
 * width and height, then call a native entry point while holding stateLock with nativeHandle. A
 * zero status means success. On failure the error text is read back from the StringBuilder passed
 * in, and on success the ProcessStats fields are copied into a BitmapResult along with stopwatch
 * timings. Those methods turn any exception into a false return with a message; the integer
 * helpers rescale samples with rounding in fixed point.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using ImageFilters2;

namespace Imaging3
{
    internal static partial class BitmapConverter
    {
        /// <summary>
        /// Builds a lookup table with one entry per output level by resampling the curve with
        /// linear interpolation. Curve values are rescaled from the input range (0..2^inputBits-1)
        /// to the output range (0..2^outputBits-1).
        /// </summary>
        internal static ushort[] QuantizeChannel(ushort[] curve, int inputBits, int outputBits)
        {
            // Bit counts are forced into 1..16, so outputMax is always at least 1 and the
            // outputMax == 0 branches below never fire.
            int inBits = MaxInt(1, MinInt(16, inputBits));
            int outBits = MaxInt(1, MinInt(16, outputBits));
            int inputLevels = 1 << inBits;
            int outputLevels = 1 << outBits;
            int inputMax = inputLevels - 1;
            int outputMax = outputLevels - 1;
            ushort[] result = new ushort[outputLevels];
            // With no curve the result comes from CreateIdentityTable for the output depth alone,
            // and inputBits has no effect.
            if (curve == null || curve.Length == 0)
                return (ushort[])CreateIdentityTable(outBits);

            for (int index = 0; index < outputLevels; index++)
            {
                // The output index is mapped onto the input scale in fixed point: position /
                // outputMax is the curve index and the remainder is the fraction toward the next
                // entry, in units of 1/outputMax.
                long position = outputMax == 0 ? 0L : (long)index * inputMax;
                int lower = outputMax == 0 ? 0 : (int)(position / outputMax);
                // Both indices are capped at the last curve entry, so a curve shorter than
                // inputLevels repeats its final value for the higher output indices.
                int upper = MinInt(lower + 1, curve.Length - 1);
                long remainder = outputMax == 0 ? 0L : position - (long)lower * outputMax;
                int lowValue = curve[MinInt(lower, curve.Length - 1)];
                int highValue = curve[upper];
                // Example: inBits 2 (inputMax 3), outBits 1 (outputMax 1), curve [0,1,2,3], index
                // 1: position 3, lower 3, remainder 0, weighted 3*1 = 3, value (3+1)/3 = 1.
                long weighted = (long)lowValue * outputMax + (highValue - lowValue) * remainder;
                long value = (weighted + inputMax / 2) / MaxInt(1, inputMax);
                // Rounded results are clamped to 0..outputMax before narrowing, so out-of-range
                // curve values cannot wrap.
                result[index] = (ushort)MaxLong(0L, MinLong(outputMax, value));
            }
            return result;
        }

        /// <summary>
        /// Demosaics a single-channel float mosaic into three floats per pixel, reports timing and
        /// statistics in result, and returns false with error set on any failure.
        /// </summary>
        internal static bool TryConvertToFloat(float[] samples, int width, int height, int layout, out float[] output, out BitmapResult result, out string error)
        {
            output = null;
            // result is filled with its header and dimensions before validation, so the caller
            // gets them even on a false return.
            result = new BitmapResult { Header = (string)GetResourceString(174366), Columns = width, Rows = height, Pages = layout };
            error = null;
            try
            {
                // At least one sample per pixel is required; any samples beyond width*height are
                // passed along but not counted.
                if (samples == null || width <= 0 || height <= 0 || samples.Length < width * height)
                {
                    error = (string)GetResourceString(174388);
                    return false;
                }
                // The library is initialized before any native call, and its error text is
                // returned unchanged.
                if (!TryInitialize(out error))
                    return false;

                output = new float[width * height * 3];
                ConvertParams parameters = new ConvertParams { Sample01 = (uint)width, Sample02 = (uint)height, Sample03 = (uint)layout, Sample04 = 0u, Sample05 = uint.MaxValue };
                StringBuilder message = (StringBuilder)CreateDefaultState();
                // The 32 histogram bins are allocated here so the native side can fill them
                // through the ref struct.
                ProcessStats stats = new ProcessStats { Entries = new HistogramBin[32] };
                Stopwatch watch = (Stopwatch)StartStopwatch();
                int status;
                // stateLock serializes every native call in this class on the shared nativeHandle,
                // so only one conversion runs in the library at a time.
                lock (stateLock) status = DmscProcessDcbAtlas(nativeHandle, samples, ref parameters, output, ref stats, message, GetBuilderCapacity(message));
                StopStopwatch(watch);
                // Minimum holds the native call's elapsed milliseconds and is set before the
                // status check, so failed calls are timed too.
                result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0)
                {
                    error = message.ToString();
                    // The output buffer is dropped on a native failure so callers cannot use a
                    // partly written result.
                    output = null;
                    return false;
                }

                // The native statistics are copied field by field into result; IsComplete is true
                // whenever the native side reported a nonzero SampleCount.
                result.Average = stats.Minimum;
                result.Spread = stats.Maximum;
                result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0u;
                result.Ratio = stats.Deviation;
                result.ItemLimit = stats.EntryCount;
                result.Items = stats.Entries;
                return true;
            }
            catch (DllNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the native debug conversion with a caller-chosen stage into three floats per pixel;
        /// unlike the other wrappers it collects no statistics or timings.
        /// </summary>
        internal static bool TryConvertFloatBuffer(float[] samples, int width, int height, int layout, int stage, out float[] output, out string error)
        {
            output = null;
            error = null;
            try
            {
                if (samples == null || width <= 0 || height <= 0 || samples.Length < width * height)
                {
                    error = (string)GetResourceString(174444);
                    return false;
                }
                if (!TryInitialize(out error))
                    return false;

                output = new float[width * height * 3];
                ShortConvertParams parameters = new ShortConvertParams { Span01 = (uint)width, Span02 = (uint)height, Span03 = (uint)layout, Span04 = (uint)stage };
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int status;
                lock (stateLock) status = DmscProcessVng4Debug(nativeHandle, samples, ref parameters, output, message, GetBuilderCapacity(message));
                if (status != 0)
                {
                    error = message.ToString();
                    return false;
                }
                return true;
            }
            catch (DllNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Scales the source to 0..65535, then to 0..16383, and processes it at depth 14. The
        /// processed samples are widened again by ScaleSamplesTo16Bit. For example, at bitDepth 12
        /// a sample of 4095 becomes 65535 and then 16383.
        /// </summary>
        internal static bool TryReadUshortArray(FilterPanel.DecodeRequest request, object source, int bitDepth, out ushort[] samples, out BitmapResult result, out string error)
        {
            samples = null;
            ushort[] converted = ScaleToUshort((ushort[])source, bitDepth);
            ushort[] prepared = ScaleCharsToUshort(converted);
            ushort[] processed;
            // The depth 14 passed here matches the 0..16383 range that ScaleCharsToUshort
            // produces.
            if (!TryProcess(request, prepared, 14, out processed, out result, out error))
                return false;

            samples = (ushort[])ScaleSamplesTo16Bit(processed);
            return true;
        }

        /// <summary>
        /// Combines two RGB float planes and a per-pixel weight plane into RGB888 bytes, optionally
        /// through a curve, and wraps the bytes in a Bitmap.
        /// </summary>
        internal static bool TryRenderBitmap(FilterPanel.DecodeRequest request, float[] first, float[] second, float[] weights, ushort[] curve, out Bitmap bitmap, out BitmapResult result, out string error)
        {
            bitmap = null;
            // The header resource is chosen by whether a curve was supplied.
            result = (BitmapResult)CreateResult(request, request.RawWidth, curve == null ? GetResourceString(174558) : GetResourceString(174504));
            error = null;
            try
            {
                // Width is taken from request.RawHeight and height from request.TopMargin, and all
                // buffer checks below depend on these two values.
                int width = request.RawHeight;
                int height = request.TopMargin;
                int pixelCount = width * height;
                // Both float planes need three values per pixel and the weight plane needs one.
                if (width <= 0 || height <= 0 || first == null || second == null || weights == null
                    || first.Length < pixelCount * 3 || second.Length < pixelCount * 3 || weights.Length < pixelCount)
                {
                    error = (string)GetResourceString(174602);
                    return false;
                }
                if (!TryInitialize(out error))
                    return false;

                byte[] rgb = new byte[pixelCount * 3];
                StringBuilder message = (StringBuilder)CreateDefaultState();
                ProcessStats stats = new ProcessStats { Entries = new HistogramBin[32] };
                Stopwatch watch = (Stopwatch)StartStopwatch();
                int status;
                // A null curve is passed with length 0.
                lock (stateLock) status = DmscProcessDcbVngFinalRgb888(nativeHandle, first, second, weights, (uint)width, (uint)height, curve, (uint)(curve == null ? 0 : curve.Length), rgb, ref stats, message, GetBuilderCapacity(message));
                StopStopwatch(watch);
                result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0)
                {
                    error = message.ToString();
                    return false;
                }

                result.Average = stats.Minimum;
                result.Spread = stats.Maximum;
                result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0u;
                result.Ratio = stats.Deviation;
                result.ItemLimit = stats.EntryCount;
                result.Items = stats.Entries;

                // A second stopwatch times only the Bitmap construction and stores it in
                // result.Maximum, apart from the native time in Minimum.
                Stopwatch buildWatch = (Stopwatch)StartStopwatch();
                bitmap = (Bitmap)CreateBitmapFromRgb888(rgb, width, height);
                StopStopwatch(buildWatch);
                result.Maximum = GetElapsedTime(buildWatch).TotalMilliseconds;
                return true;
            }
            catch (DllNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Demosaics float samples into RGB888 bytes and can also return the intermediate planes:
        /// two RGB float planes and one weight per pixel. factor goes to the native side in
        /// Offset04.
        /// </summary>
        internal static bool TryExtractPlanes(float[] samples, int width, int height, int layout, float factor, ushort[] curve, out byte[] rgb, out float[] firstPlane, out float[] secondPlane, out float[] weightPlane, out BitmapResult result, out string error, bool includePlanes = true)
        {
            rgb = null;
            firstPlane = null;
            secondPlane = null;
            weightPlane = null;
            result = new BitmapResult { Header = (string)GetResourceString(174676), Columns = width, Rows = height, Pages = layout };
            error = null;
            try
            {
                int pixelCount = width * height;
                if (samples == null || width <= 0 || height <= 0 || samples.Length < pixelCount)
                {
                    error = (string)GetResourceString(174712);
                    return false;
                }
                if (!TryInitialize(out error))
                    return false;

                rgb = new byte[pixelCount * 3];
                // With includePlanes false the plane buffers stay null and are passed to the
                // native call as null, so only rgb is produced.
                firstPlane = includePlanes ? new float[pixelCount * 3] : null;
                secondPlane = includePlanes ? new float[pixelCount * 3] : null;
                weightPlane = includePlanes ? new float[pixelCount] : null;
                AdvanceDcbParams parameters = new AdvanceDcbParams { Offset01 = (uint)width, Offset02 = (uint)height, Offset03 = (uint)layout, Offset04 = factor };
                ProcessStats stats = new ProcessStats { Entries = new HistogramBin[32] };
                StringBuilder message = (StringBuilder)CreateDefaultState();
                Stopwatch watch = (Stopwatch)StartStopwatch();
                int status;
                lock (stateLock) status = DmscProcessAdvanceDcbVngRgb888(nativeHandle, samples, ref parameters, curve, (uint)(curve == null ? 0 : curve.Length), rgb, firstPlane, secondPlane, weightPlane, ref stats, message, GetBuilderCapacity(message));
                StopStopwatch(watch);
                result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0)
                {
                    error = message.ToString();
                    return false;
                }

                result.Average = stats.Minimum;
                result.Spread = stats.Maximum;
                result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0u;
                result.Ratio = stats.Deviation;
                result.ItemLimit = stats.EntryCount;
                result.Items = stats.Entries;
                return true;
            }
            catch (DllNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Demosaics straight into a new 32-bit bitmap's locked pixel memory, which avoids the
        /// intermediate byte array that TryExtractPlanes uses.
        /// </summary>
        internal static bool TryRenderBitmapLocked(float[] samples, int width, int height, int layout, float factor, ushort[] curve, out Bitmap bitmap, out BitmapResult result, out string error)
        {
            bitmap = null;
            result = new BitmapResult { Header = (string)GetResourceString(174778), Columns = width, Rows = height, Pages = layout };
            error = null;
            try
            {
                int pixelCount = width * height;
                if (samples == null || width <= 0 || height <= 0 || samples.Length < pixelCount)
                {
                    error = (string)GetResourceString(174824);
                    return false;
                }
                if (!TryInitialize(out error))
                    return false;

                Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                bool succeeded = false;
                Rectangle bounds = new Rectangle(0, 0, width, height);
                // The bits stay locked write-only for the whole native call, and the finally block
                // below always releases them.
                BitmapData data = (BitmapData)LockBitmapBits(image, bounds, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                try
                {
                    AdvanceDcbParams parameters = new AdvanceDcbParams { Offset01 = (uint)width, Offset02 = (uint)height, Offset03 = (uint)layout, Offset04 = factor };
                    ProcessStats stats = new ProcessStats { Entries = new HistogramBin[32] };
                    StringBuilder message = (StringBuilder)CreateDefaultState();
                    Stopwatch watch = (Stopwatch)StartStopwatch();
                    int status;
                    lock (stateLock)
                    {
                        // The native side writes each row at Scan0 plus row times stride, so row
                        // padding in the bitmap is respected.
                        status = DmscProcessAdvanceDcbVngBgrx8888(nativeHandle, samples, ref parameters, curve, (uint)(curve == null ? 0 : curve.Length), GetBitmapDataScan0(data), GetBitmapDataStride(data), ref stats, message, GetBuilderCapacity(message));
                    }
                    StopStopwatch(watch);
                    result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                    if (status != 0)
                    {
                        error = message.ToString();
                        return false;
                    }

                    result.Average = stats.Minimum;
                    result.Spread = stats.Maximum;
                    result.Total = stats.Mean;
                    result.IsComplete = stats.SampleCount != 0u;
                    result.Ratio = stats.Deviation;
                    result.ItemLimit = stats.EntryCount;
                    result.Items = stats.Entries;
                    // succeeded is set only after the statistics are copied; any earlier return or
                    // exception leaves it false.
                    succeeded = true;
                }
                finally
                {
                    // The bits are always unlocked; the image is disposed on a nonzero status or
                    // an exception, so ownership passes to the caller only on success.
                    UnlockBitmapBits(image, data);
                    if (!succeeded)
                        DisposeImage(image);
                }

                bitmap = image;
                return true;
            }
            catch (DllNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Rescales samples from the given depth (forced into 1..16) to 0..65535 with rounding,
        /// capping values above the depth's maximum first. Example at depth 12: 4095 gives 65535,
        /// and 1 gives (65535+2047)/4095 = 16.
        /// </summary>
        private static ushort[] ScaleToUshort(ushort[] samples, int bitDepth)
        {
            if (samples == null)
                throw new ArgumentNullException((string)GetResourceString(165908));

            ushort[] result = new ushort[samples.Length];
            int bits = MaxInt(1, MinInt(16, bitDepth));
            int maxValue = bits >= 16 ? 65535 : (1 << bits) - 1;
            for (int index = 0; index < samples.Length; index++)
            {
                int value = samples[index] > maxValue ? maxValue : samples[index];
                result[index] = (ushort)((value * 65535L + maxValue / 2) / maxValue);
            }
            return result;
        }

        /// <summary>
        /// Maps a value in 0..maxValue onto 0..65535 in floating point, capping values above
        /// maxValue first; a maxValue below 1 is treated as 1.
        /// </summary>
        private static float ToNormalizedFloat(ushort value, int maxValue)
        {
            int limit = MaxInt(1, maxValue);
            int clamped = value > limit ? limit : value;
            return (float)((clamped * 65535d + limit / 2d) / limit);
        }

        /// <summary>
        /// Returns threadFloatBuffer, growing it only when it is too short. The array is reused
        /// between calls, may be longer than length and is not cleared, so callers must overwrite
        /// or ignore stale values.
        /// </summary>
        private static float[] GetScratchFloats(int length)
        {
            if (length <= 0)
                return null;
            if (threadFloatBuffer == null || threadFloatBuffer.Length < length)
                threadFloatBuffer = new float[length];
            return threadFloatBuffer;
        }

        /// <summary>
        /// Subtracts the channel's black level, applies the gain and then the scale as Q10
        /// fixed-point factors (1024 = 1.0), caps the result at the limit and maps it onto
        /// 0..65535. Example with limit 4095, value 1000, black 200, gain 2048, scale 1024: level
        /// 800, (800*2048+512)&gt;&gt;10 = 1600, which stays 1600 and maps to about 25606.
        /// </summary>
        private static float ComputeWeightedValue(ushort value, int maxValue, int channel, object blackLevels, uint[] gains, object scales)
        {
            int limit = MaxInt(1, maxValue);
            int clamped = value > limit ? limit : value;
            // Missing tables fall back to neutral values: black 0, gain 1024 and scale 1024.
            int black = ReadClampedChar((ushort[])blackLevels, channel, 0);
            uint gain = gains != null && channel >= 0 && channel < gains.Length ? gains[channel] : 1024u;
            int scale = ReadClampedChar((ushort[])scales, channel, 1024);
            long level = clamped > black ? MinInt(clamped - black, limit) : 0;
            // The shift binds more loosely than the addition, so 512 is added before shifting
            // right by 10, which rounds to nearest.
            long weighted = level * gain + 512L >> 10;
            weighted = weighted * scale + 512L >> 10;
            if (weighted > limit)
                weighted = limit;
            return (float)((weighted * 65535d + limit / 2d) / limit);
        }

        /// <summary>
        /// Returns the fallback only when the table is null or empty; an index out of range returns
        /// the first element instead.
        /// </summary>
        private static int ReadClampedChar(ushort[] values, int index, int fallback)
        {
            if (values == null || values.Length == 0)
                return fallback;
            if (index < 0 || index >= values.Length)
                return values[0];
            return values[index];
        }

        /// <summary>
        /// Treats a stored 0 the same as a missing entry and returns the fallback.
        /// </summary>
        private static int ReadOrDefault(object values, int index, int fallback)
        {
            int value = ReadClampedChar((ushort[])values, index, fallback);
            if (value > 0)
                return value;
            return fallback;
        }

        /// <summary>
        /// Gives a pixel's position in its 2x2 cell, with base (y&amp;1)*2 + (x&amp;1). Pattern 0
        /// keeps the base, 1 flips both bits, 2 flips the column bit and 3 flips the row bit.
        /// Example with pattern 2, x 3, y 2: base 1 becomes 0. Unknown patterns return 0.
        /// </summary>
        private static int ClassifyQuadrant(int pattern, int x, int y)
        {
            bool evenX = (x & 1) == 0;
            bool evenY = (y & 1) == 0;
            switch (pattern)
            {
                case 0:
                    if (evenY)
                        return evenX ? 0 : 1;
                    return evenX ? 2 : 3;
                case 1:
                    if (evenY)
                        return evenX ? 3 : 2;
                    return evenX ? 1 : 0;
                case 2:
                    if (evenY)
                        return evenX ? 1 : 0;
                    return evenX ? 3 : 2;
                case 3:
                    if (evenY)
                        return evenX ? 2 : 3;
                    return evenX ? 0 : 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Narrows 0..65535 to 0..16383 with rounding: 65535 gives 16383 and 32768 gives 8192.
        /// </summary>
        private static ushort[] ScaleCharsToUshort(ushort[] samples)
        {
            if (samples == null)
                throw new ArgumentNullException((string)GetResourceString(174904));

            ushort[] result = new ushort[samples.Length];
            for (int index = 0; index < samples.Length; index++)
                result[index] = (ushort)((samples[index] * 16383L + 32767L) / 65535L);
            return result;
        }

        /// <summary>
        /// Applies the first two steps of TryReadUshortArray: the source goes to 0..65535 at the
        /// given depth and then down to 0..16383.
        /// </summary>
        internal static ushort[] ConvertToUshortArray(object source, int bitDepth)
        {
            return ScaleCharsToUshort(ScaleToUshort((ushort[])source, bitDepth));
        }
    }
}
