/*
 * Turns raw ushort sample arrays into processed 16-bit sample arrays, RGB888 bitmaps and
 * histogram-based image descriptors by calling native routines through a shared nativeHandle. Most
 * Run methods follow the same sequence: seed the out values and a BitmapResult from CreateResult,
 * check the dimensions with TryGetPixelCount and the raw array length, call TryInitialize, build
 * per-call state, then make one native call under stateLock while a Stopwatch times it. A nonzero
 * native status turns the StringBuilder message into the error; otherwise the native ProcessStats
 * are copied into the result. The dispatch methods decide from FlashMode, Exposure and the
 * request's Exif mode whether a tone curve is built and which variant runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;

namespace Imaging3
{
    internal static partial class BitmapConverter
    {
        /// <summary>
        /// Produces one output value per pixel, so both the raw input and the output hold RawHeight
        /// × TopMargin values. Returns false with error set on any failure, and the result created
        /// at the top is handed back even then.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunRawPreprocess(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, out ushort[] output, out BitmapResult result, out string error)
        {
            // All out values are assigned before the try, so every return path, the catch blocks
            // included, leaves them defined.
            output = null;
            result = (BitmapResult)CreateResult(request, request.RawWidth, GetResourceString(172300));
            error = null;
            try
            {
                // Height and width must be positive before they are multiplied; zero or negative
                // values are rejected here instead of producing an empty buffer.
                if (rawData == null || request.RawHeight <= 0 || request.TopMargin <= 0)
                { error = (string)GetResourceString(172332); return false; }
                // Channels is 1 because the output holds one value per pixel; fails when the
                // product would not fit in an int.
                if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 1, out int pixelCount))
                { error = (string)GetResourceString(172332); return false; }
                // The raw array needs at least one sample per pixel; a longer array is accepted
                // and passed whole to the native call.
                if (((ushort[])rawData).Length < pixelCount)
                { error = (string)GetResourceString(173206); return false; }
                // Runs only after validation, so bad input is reported without touching the native
                // side; the error text from TryInitialize is returned unchanged.
                if (!TryInitialize(out error)) return false;

                // Allocated before the native call, which is why the failure path below has to
                // reset it to null.
                output = new ushort[pixelCount];
                OcrHandle handle = CreateProcessingState(request);
                var message = (StringBuilder)CreateDefaultState();
                // Entries is allocated with 32 bins before the call so the struct passed by ref
                // carries storage for them; EntryCount is later copied to the result next to the
                // array.
                var stats = new ProcessStats { Entries = new HistogramBin[32] };
                var watch = (Stopwatch)StartStopwatch();
                int status;
                // stateLock serializes the native calls that share nativeHandle; the message
                // builder and its capacity go along so a failure can return text.
                lock (stateLock) status = DmscPreprocessRawTo14(nativeHandle, (ushort[])rawData, ref handle, output, ref stats, message, GetBuilderCapacity(message));
                // result.Minimum holds the native call's elapsed milliseconds and is set even when
                // the call fails.
                StopStopwatch(watch); result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0) { error = message.ToString(); output = null; return false; }
                // IsComplete is true only when the native side reports a nonzero SampleCount.
                result.Average = stats.Minimum; result.Spread = stats.Maximum; result.Total = stats.Mean; result.IsComplete = stats.SampleCount != 0; result.Ratio = stats.Deviation;
                result.ItemLimit = stats.EntryCount; result.Items = stats.Entries;
                return true;
            }
            catch (DllNotFoundException ex) { error = (string)GetExceptionMessage(ex); output = null; return false; }
            catch (EntryPointNotFoundException ex) { error = (string)GetExceptionMessage(ex); output = null; return false; }
            catch (Exception ex) { error = (string)GetExceptionMessage(ex); output = null; return false; }
        }

        /// <summary>
        /// Asks for three samples per pixel and also passes an OcrBuffer from CreateSourceInfo. The
        /// native output goes into a local array and reaches output only after ScaleSamplesTo16Bit,
        /// so output stays null on every failure without being reset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunRawPreprocessWithStats(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, out ushort[] output, out BitmapResult result, out string error)
        {
            output = null;
            result = (BitmapResult)CreateResult(request, request.RawWidth, GetResourceString(172402));
            error = null;
            try
            {
                if (rawData == null || request.RawHeight <= 0 || request.TopMargin <= 0)
                { error = (string)GetResourceString(172454); return false; }
                // Checking with 3 channels guarantees pixelCount * 3 below still fits in an int;
                // for 4000 × 3000 that is 12,000,000 pixels and 36,000,000 samples.
                if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 3, out int pixelCount))
                { error = (string)GetResourceString(172454); return false; }
                if (((ushort[])rawData).Length < pixelCount)
                { error = (string)GetResourceString(173206); return false; }
                if (!TryInitialize(out error)) return false;
                var samples = new ushort[pixelCount * 3];
                OcrHandle handle = CreateProcessingState(request);
                OcrBuffer buffer = CreateSourceInfo(request, 14);
                var message = (StringBuilder)CreateDefaultState();
                var stats = new ProcessStats { Entries = new HistogramBin[32] };
                var watch = (Stopwatch)StartStopwatch();
                int status;
                lock (stateLock) status = DmscProcessDecodedRawWithStats(nativeHandle, (ushort[])rawData, ref handle, ref buffer, samples, ref stats, message, GetBuilderCapacity(message));
                StopStopwatch(watch); result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0) { error = message.ToString(); return false; }
                result.Average = stats.Minimum; result.Spread = stats.Maximum; result.Total = stats.Mean; result.IsComplete = stats.SampleCount != 0; result.Ratio = stats.Deviation; result.ItemLimit = stats.EntryCount; result.Items = stats.Entries;
                // Scaling runs after the stats are copied and outside the lock.
                output = (ushort[])ScaleSamplesTo16Bit(samples);
                return true;
            }
            catch (DllNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (EntryPointNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (Exception ex) { error = (string)GetExceptionMessage(ex); return false; }
        }

        /// <summary>
        /// Same shape as RunRawPreprocessWithStats but applies a caller-supplied tone curve and
        /// writes the native output straight into output, three values per pixel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunToneCurveProcess(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, object toneCurve, out ushort[] output, out BitmapResult result, out string error)
        {
            output = null;
            result = (BitmapResult)CreateResult(request, request.RawWidth, GetResourceString(172518));
            error = null;
            try
            {
                // The curve must have exactly 65536 entries, one for every possible ushort value;
                // a null or shorter curve fails with the same error as bad dimensions.
                if (rawData == null || toneCurve == null || ((ushort[])toneCurve).Length != 65536 ||
                    request.RawHeight <= 0 || request.TopMargin <= 0)
                { error = (string)GetResourceString(172580); return false; }
                if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 3, out int pixelCount))
                { error = (string)GetResourceString(172580); return false; }
                if (((ushort[])rawData).Length < pixelCount)
                { error = (string)GetResourceString(173206); return false; }
                if (!TryInitialize(out error)) return false;

                // Allocated before the native call, so the failure branch clears it again.
                output = new ushort[pixelCount * 3];
                OcrHandle handle = CreateProcessingState(request);
                OcrBuffer buffer = CreateSourceInfo(request, 14);
                var message = (StringBuilder)CreateDefaultState();
                var stats = new ProcessStats { Entries = new HistogramBin[32] };
                var watch = (Stopwatch)StartStopwatch();
                int status;
                // The curve length is passed explicitly even though it was fixed at 65536 above.
                lock (stateLock) status = DmscProcessDecodedRawWithToneCurveStats(nativeHandle, (ushort[])rawData, ref handle, ref buffer, (ushort[])toneCurve, (uint)((ushort[])toneCurve).Length, output,
                             ref stats, message, GetBuilderCapacity(message));
                StopStopwatch(watch); result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0) { error = message.ToString(); output = null; return false; }
                result.Average = stats.Minimum; result.Spread = stats.Maximum; result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0; result.Ratio = stats.Deviation; result.ItemLimit = stats.EntryCount; result.Items = stats.Entries;
                return true;
            }
            catch (DllNotFoundException ex) { error = (string)GetExceptionMessage(ex); output = null; return false; }
            catch (EntryPointNotFoundException ex) { error = (string)GetExceptionMessage(ex); output = null; return false; }
            catch (Exception ex) { error = (string)GetExceptionMessage(ex); output = null; return false; }
        }

        /// <summary>
        /// toneCurve may be null here; the label given to CreateResult depends on whether a curve
        /// is present. On success it fills both a bitmap and a descriptor built from a native
        /// histogram.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunAdjustedBitmapProcess(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, object toneCurve,
            out Bitmap bitmap, out App.Rendering.ImageDescriptor descriptor, out BitmapResult result, out string error)
        {
            bitmap = null;
            descriptor = null;
            result = (BitmapResult)CreateResult(request, request.RawWidth, toneCurve == null ? GetResourceString(172724) : GetResourceString(172666));
            error = null;

            try
            {
                if (rawData == null || request.RawHeight <= 0 || request.TopMargin <= 0)
                {
                    error = (string)GetResourceString(172772); return false;
                }
                if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 3, out int pixelCount))
                {
                    error = (string)GetResourceString(172772); return false;
                }
                if (((ushort[])rawData).Length < pixelCount)
                { error = (string)GetResourceString(173206); return false; }
                if (!TryInitialize(out error)) return false;

                // Three bytes per pixel for RGB888, and 1024 histogram bins that the native call
                // fills and BuildImageDescriptor reads.
                var rgb = new byte[pixelCount * 3];
                var histogram = new uint[1024];
                OcrHandle handle = CreateProcessingState(request);
                OcrBuffer buffer = CreateSourceInfo(request, 14);
                var message = (StringBuilder)CreateDefaultState();
                var stats = new ProcessStats { Entries = new HistogramBin[32] };
                var watch = (Stopwatch)StartStopwatch();
                int status;
                lock (stateLock)
                {
                    // A null curve is passed with a length of 0.
                    status = DmscProcessDecodedRawToRgb888HistogramStats(nativeHandle, (ushort[])rawData, ref handle, ref buffer, (ushort[])toneCurve, toneCurve == null ? 0 : (uint)((ushort[])toneCurve).Length,
                             rgb, histogram, ref stats, message, GetBuilderCapacity(message));
                }
                // Only the native work is timed here; bitmap creation gets its own stopwatch
                // below.
                StopStopwatch(watch);
                result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0)
                { error = message.ToString(); return false; }

                result.Average = stats.Minimum; result.Spread = stats.Maximum; result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0; result.Ratio = stats.Deviation; result.ItemLimit = stats.EntryCount; result.Items = stats.Entries;
                var bitmapWatch = (Stopwatch)StartStopwatch();
                // Bitmap creation runs outside stateLock and its time goes into result.Maximum.
                bitmap = (Bitmap)CreateBitmapFromRgb888(rgb, request.RawHeight, request.TopMargin);
                StopStopwatch(bitmapWatch); result.Maximum = GetElapsedTime(bitmapWatch).TotalMilliseconds;
                // The descriptor is built from the same histogram and dimensions as the bitmap.
                descriptor = (App.Rendering.ImageDescriptor)BuildImageDescriptor(histogram, request.RawHeight, request.TopMargin);
                return true;
            }
            catch (DllNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (EntryPointNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (Exception ex) { error = (string)GetExceptionMessage(ex); return false; }
        }

        /// <summary>
        /// Matches RunAdjustedBitmapProcess except that no OcrBuffer from CreateSourceInfo is built
        /// or passed to the native routine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunSimpleAdjustedBitmapProcess(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, object toneCurve,
            out Bitmap bitmap, out App.Rendering.ImageDescriptor descriptor, out BitmapResult result, out string error)
        {
            bitmap = null;
            descriptor = null;
            result = (BitmapResult)CreateResult(request, request.RawWidth, toneCurve == null ? GetResourceString(172922) : GetResourceString(172850));
            error = null;

            try
            {
                if (rawData == null || request.RawHeight <= 0 || request.TopMargin <= 0)
                {
                    error = (string)GetResourceString(172984); return false;
                }
                if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 3, out int pixelCount))
                {
                    error = (string)GetResourceString(172984); return false;
                }
                if (((ushort[])rawData).Length < pixelCount)
                { error = (string)GetResourceString(173206); return false; }
                if (!TryInitialize(out error)) return false;

                var rgb = new byte[pixelCount * 3];
                var histogram = new uint[1024];
                OcrHandle handle = CreateProcessingState(request);
                var message = (StringBuilder)CreateDefaultState();
                var stats = new ProcessStats { Entries = new HistogramBin[32] };
                var watch = (Stopwatch)StartStopwatch();
                int status;
                lock (stateLock)
                {
                    // As in the non-simple variant, a null curve goes in with length 0.
                    status = DmscProcessDecodedRawSimpleToRgb888HistogramStats(nativeHandle, (ushort[])rawData, ref handle, (ushort[])toneCurve, toneCurve == null ? 0 : (uint)((ushort[])toneCurve).Length,
                             rgb, histogram, ref stats, message, GetBuilderCapacity(message));
                }
                StopStopwatch(watch);
                result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0)
                { error = message.ToString(); return false; }

                result.Average = stats.Minimum; result.Spread = stats.Maximum; result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0; result.Ratio = stats.Deviation; result.ItemLimit = stats.EntryCount; result.Items = stats.Entries;
                var bitmapWatch = (Stopwatch)StartStopwatch();
                bitmap = (Bitmap)CreateBitmapFromRgb888(rgb, request.RawHeight, request.TopMargin);
                StopStopwatch(bitmapWatch); result.Maximum = GetElapsedTime(bitmapWatch).TotalMilliseconds;
                descriptor = (App.Rendering.ImageDescriptor)BuildImageDescriptor(histogram, request.RawHeight, request.TopMargin);
                return true;
            }
            catch (DllNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (EntryPointNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (Exception ex) { error = (string)GetExceptionMessage(ex); return false; }
        }

        /// <summary>
        /// Does no validation of its own; both target methods check dimensions and raw data
        /// themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunAdjustedBitmapDispatch(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, out Bitmap bitmap, out App.Rendering.ImageDescriptor descriptor, out BitmapResult result, out string error)
        {
            ushort[] toneCurve = null;
            // A curve is needed for FlashMode 1 or when Exposure differs from 1 by at least 0.001;
            // Exposure 1.0005 gives 0.0005 and needs none, Exposure 1.2 gives 0.2 and needs one.
            bool needsToneCurve = request.FlashMode == 1 || AbsoluteSingle(request.Exposure - 1f) >= 0.001f;
            if (needsToneCurve)
                toneCurve = (ushort[])BuildLookupTable(request, 16);
            // The Simple mode takes the routine without source info; every other mode takes
            // RunAdjustedBitmapProcess.
            if (request.Exif == ei.DemosaicMode.Simple)
                return RunSimpleAdjustedBitmapProcess(request, rawData, toneCurve, out bitmap, out descriptor, out result, out error);
            return RunAdjustedBitmapProcess(request, rawData, toneCurve, out bitmap, out descriptor, out result, out error);
        }

        /// <summary>
        /// Applies the adjustments from ReadOptions while converting to RGB888, choosing one of
        /// three native paths from request.Exif. No descriptor is produced, and bitmap can stay
        /// null on success when the environment check below returns early.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunAdjustedRgbBufferProcess(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, object adjustments,
            out Bitmap bitmap, out BitmapResult result, out string error)
        {
            bitmap = null;
            result = (BitmapResult)CreateResult(request, request.RawWidth, GetResourceString(173076));
            error = null;

            try
            {
                // Unlike the earlier methods this also rejects an empty raw array up front.
                if (rawData == null || ((ushort[])rawData).Length == 0 || request.RawHeight <= 0 || request.TopMargin <= 0)
                { error = (string)GetResourceString(173126); return false; }
                if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 3, out int pixelCount))
                { error = (string)GetResourceString(173126); return false; }
                if (((ushort[])rawData).Length < pixelCount)
                { error = (string)GetResourceString(173206); return false; }
                if (!TryInitialize(out error)) return false;

                ushort[] toneCurve = null;
                bool needsToneCurve = request.FlashMode == 1 || AbsoluteSingle(request.Exposure - 1f) >= 0.001f;
                // Same tone-curve rule as RunAdjustedBitmapDispatch, evaluated here inside the try
                // so a failure in BuildLookupTable becomes an error result.
                if (needsToneCurve) toneCurve = (ushort[])BuildLookupTable(request, 16);
                var rgb = new byte[pixelCount * 3];
                OcrHandle handle = CreateProcessingState(request);
                AdjustmentParams adjustment = ReadOptions(adjustments);
                var stats = new ProcessStats { Entries = new HistogramBin[32] };
                var message = (StringBuilder)CreateDefaultState();
                var watch = (Stopwatch)StartStopwatch();
                int status;
                lock (stateLock)
                {
                    // All three branches run under the same lock, fallback included.
                    if (request.Exif == ei.DemosaicMode.Simple)
                    {
                        status = DmscProcessDecodedRawSimpleToAdjustedRgb888Stats(nativeHandle, (ushort[])rawData, ref handle, toneCurve, toneCurve == null ? 0 : (uint)toneCurve.Length,
                                 ref adjustment, rgb, ref stats, message, GetBuilderCapacity(message));
                    }
                    else if (request.Exif == ei.DemosaicMode.AdvancedDcbVng)
                    {
                        // Saturation is divided by 100 and clamped to 0..1: 40 gives 0.4, 150
                        // gives 1, and -20 gives 0.
                        var advance = new AdvanceDcbParams
                        {
                            Offset01 = (uint)request.RawHeight, Offset02 = (uint)request.TopMargin, Offset03 = (uint)request.ColorCount,
                            Offset04 = MaxSingle(0f, MinSingle(1f, request.Saturation / 100f))
                        };
                        // If the combined entry point is missing, the catch rebuilds float planes
                        // with ApplyBufferOperation and calls a routine that takes planes instead
                        // of the raw array and handle.
                        try
                        {
                            status = DmscProcessDecodedRawAdvanceDcbVngAdjustedRgb888(nativeHandle, (ushort[])rawData, ref handle, ref advance, toneCurve, toneCurve == null ? 0 : (uint)toneCurve.Length,
                                     ref adjustment, rgb, ref stats, message, GetBuilderCapacity(message));
                        }
                        catch (EntryPointNotFoundException)
                        {
                            // Planes are built here, still under stateLock, only on this fallback
                            // path.
                            float[] planes = (float[])ApplyBufferOperation(request, rawData, pixelCount);
                            status = DmscProcessAdvanceDcbVngAdjustedRgb888(nativeHandle, planes, ref advance, toneCurve, toneCurve == null ? 0 : (uint)toneCurve.Length,
                                         ref adjustment, rgb, ref stats, message, GetBuilderCapacity(message));
                        }
                    }
                    else
                    {
                        // Only this default branch builds an OcrBuffer from CreateSourceInfo.
                        var buffer = CreateSourceInfo(request, 14);
                        status = DmscProcessDecodedRawToAdjustedRgb888Stats(nativeHandle, (ushort[])rawData, ref handle, ref buffer, toneCurve, toneCurve == null ? 0 : (uint)toneCurve.Length,
                                 ref adjustment, rgb, ref stats, message, GetBuilderCapacity(message));
                    }
                }
                StopStopwatch(watch);
                result.Minimum = GetElapsedTime(watch).TotalMilliseconds;
                if (status != 0)
                { error = message.ToString(); return false; }

                result.Average = stats.Minimum; result.Spread = stats.Maximum; result.Total = stats.Mean;
                result.IsComplete = stats.SampleCount != 0; result.Ratio = stats.Deviation; result.ItemLimit = stats.EntryCount; result.Items = stats.Entries;
                // When the environment variable named by this resource string holds non-blank
                // text, the method succeeds with stats filled but leaves bitmap null and
                // result.Maximum unset.
                if (!IsBlankText(GetEnvironmentValue(GetResourceString(157544))))
                    return true;

                // Bitmap creation is timed separately into result.Maximum, as in the other bitmap
                // methods.
                var bitmapWatch = (Stopwatch)StartStopwatch();
                bitmap = (Bitmap)CreateBitmapFromRgb888(rgb, request.RawHeight, request.TopMargin);
                StopStopwatch(bitmapWatch);
                result.Maximum = GetElapsedTime(bitmapWatch).TotalMilliseconds;
                return true;
            }
            catch (DllNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (EntryPointNotFoundException ex) { error = (string)GetExceptionMessage(ex); return false; }
            catch (Exception ex) { error = (string)GetExceptionMessage(ex); return false; }
        }

        /// <summary>
        /// Accepts only the AdvancedDcbVng mode and renders through TryRenderBitmapLocked from
        /// float planes. It has no try block and does not call TryInitialize or CreateResult
        /// itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunRawToBitmapDispatch(ImageFilters2.FilterPanel.DecodeRequest request, object rawData, out Bitmap bitmap, out BitmapResult result, out string error)
        {
            // result starts as null here, so every validation failure in this method returns a
            // null result.
            bitmap = null; result = null; error = null;
            if (request.Exif != ei.DemosaicMode.AdvancedDcbVng)
            { error = (string)GetResourceString(173332); return false; }
            // ColorCount must be below 4; a value of 4 or more is rejected along with empty raw
            // data or non-positive dimensions.
            if (rawData == null || ((ushort[])rawData).Length == 0 || request.RawHeight <= 0 || request.TopMargin <= 0 || request.ColorCount >= 4)
            { error = (string)GetResourceString(173444); return false; }
            if (!TryGetPixelCount(request.RawHeight, request.TopMargin, 3, out int pixelCount))
            { error = (string)GetResourceString(173444); return false; }
            if (((ushort[])rawData).Length < pixelCount)
            { error = (string)GetResourceString(173206); return false; }

            // The planes are built before any lock is taken.
            float[] planes = (float[])ApplyBufferOperation(request, rawData, pixelCount);
            ushort[] toneCurve = null;
            bool needsToneCurve = request.FlashMode == 1 || AbsoluteSingle(request.Exposure - 1f) >= 0.001f;
            if (needsToneCurve) toneCurve = (ushort[])BuildLookupTable(request, 16);
            // Same clamp as the advanced branch above: Saturation / 100 limited to 0..1.
            float saturation = MaxSingle(0f, MinSingle(1f, request.Saturation / 100f));
            return TryRenderBitmapLocked(planes, request.RawHeight, request.TopMargin, request.ColorCount, saturation, toneCurve, out bitmap, out result, out error);
        }

        /// <summary>
        /// Returns the pixel count (height × width), but only when that count times channels fits
        /// in an int, so callers can allocate pixelCount * channels safely.
        /// </summary>
        private static bool TryGetPixelCount(int height, int width, int channels, out int pixelCount)
        {
            // The product is formed in long so large dimensions cannot wrap before the check.
            long count = (long)height * width;
            // 30000 × 30000 gives 900,000,000 pixels; times 3 is 2,700,000,000, above
            // int.MaxValue, so pixelCount becomes 0.
            pixelCount = count * channels <= int.MaxValue ? (int)count : 0;
            // A zero result from either the overflow check or a zero dimension makes this return
            // false.
            return pixelCount > 0;
        }
    }
}
