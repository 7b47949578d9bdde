/*
 * Turns decode requests into bitmaps and pixel buffers for the filter panel, and manages a shared,
 * lock-guarded cache lookup. TryDecodeFrame checks a frame and its mode, then either hands it to
 * the converter's direct path or runs DecodeImageCore. DecodeImageCore picks one of four paths,
 * depending on whether a source frame was given and whether exposure or flash adjustment applies.
 * On success, the resulting bitmap, pixels and descriptor become the panel's current state.
 * ReleaseResources disposes that state and resets the rendering settings.
 */
using App.Rendering;
using Imaging3;
using Imaging7;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryReadBytes(object source, DecodeRequest request, out byte[] data, out string error)
        {
            // Both outputs are cleared first, so every failure path returns null data.
            data = null; error = null;

            if (!ImageHeader.TryCreate(request, default(Rendering5.MatchMode), out ImageHeader sourceHeader, out error))
            {
                return false;
            }

            // Fails when the source is missing or shorter than its header's byte count.
            if (source == null || ((Array)source).Length < GetHeaderByteCount(sourceHeader))
            {
                error = "Raw input buffer is null.";
                return false;
            }

            // The target header is built from a copy of the request with LeftMargin set to zero,
            // so its stride can be narrower than the source stride.
            DecodeRequest trimmed = request;
            trimmed.LeftMargin = 0;

            if (!ImageHeader.TryCreate(trimmed, default(Rendering5.MatchMode), out ImageHeader targetHeader, out error))
            {
                return false;
            }

            data = new byte[GetHeaderByteCount(targetHeader)];
            // Each source row is copied as its first target-stride bytes. For example, with source
            // stride 120 and target stride 100, row 2 copies source bytes 240–339 to data bytes
            // 200–299.
            for (int row = 0; row < GetHeaderHeight(sourceHeader); row++)
            {
                BlockCopy(source, row * GetHeaderStride(sourceHeader), data, row * GetHeaderStride(targetHeader), GetHeaderStride(targetHeader));
            }

            return true;
        }

        // -------------------------
        // Cache helpers (centralized locking)
        // -------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryComputeLength(object name, int level, object variant, out int length, out string error)
        {
            length = 0;
            if (!TryLoadFileData(name, level, variant, out byte[] data, out error))
            {
                return false;
            }

            // The length is the loaded data size plus NonNegative(level).
            int extra = NonNegative(level);
            length = data.Length + extra;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasMatchingCacheEntry(object name, int level, object variant)
        {
            // An empty name counts as a match without any cache lookup.
            if (IsNullOrEmptyText(name))
            {
                return true;
            }

            // Returns false before taking the lock when there are no active instances.
            if (NoActiveInstances())
            {
                return false;
            }

            int expected = NonNegative(level);
            string key = (string)BuildCacheKey(name, variant);
            object sync = cacheLock;
            // lockTaken is set by Monitor.Enter, so the finally block exits the lock only if it
            // was actually acquired.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(sync, ref lockTaken);
                if (!cacheEntries.TryGetValue(key, out CacheEntry entry))
                {
                    return false;
                }

                // An entry matches only when its Counter equals NonNegative(level) for the same
                // key built from name and variant.
                return entry.Counter == expected;
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(sync);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseResources()
        {
            if (previewBitmap != null)
            {
                DisposeBitmap(previewBitmap);
            }
            if (mainBitmap != null)
            {
                DisposeBitmap(mainBitmap);
            }
            if (bitmapCache != null)
            {
                DisposeBitmap(bitmapCache);
            }
            if (currentBitmap != null)
            {
                DisposeBitmap(currentBitmap);
            }

            // Resets the remaining buffers and output references, with gamma back at 1.0 and the
            // refresh flag and level at zero, before forcing a collection.
            packedBuffer = null;
            colorTable = null;
            overlayBitmap = null;
            Output = null;

            DecodedBuffer = null;
            gamma = 1.0f;
            needsRefresh = 0;
            currentLevel = 0;

            CollectGarbage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ExtractLowBytes(object source, int bitDepth, int shift)
        {
            if (source == null) return null;
            var result = new byte[((Array)source).Length];
            // mask keeps the low bitDepth bits. For example, bitDepth 12 gives 0x0FFF, and with
            // shift 4 the element 0x0ABC becomes 0xAB.
            int mask = ushort.MaxValue >> (16 - bitDepth);

            for (int index = 0; index < result.Length; index++)
            {
                // Elements are read as char values, and the masked, shifted result is cast to
                // byte, which keeps only its low 8 bits.
                result[index] = (byte)((((char[])source)[index] & mask) >> shift);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe void ShiftPixelBits(ref IntPtr buffer, int count, int bitDepth)
        {
            // Depths above 16 are clamped to 16. Depths other than 16, 12, 10 and 8 leave the
            // buffer unchanged.
            if (bitDepth > 16) bitDepth = 16;

            var pixels = (ushort*)buffer.ToPointer();

            if (bitDepth == 16)
            {
                for (int index = 0; index < count; index++)
                {
                    pixels[index] >>= 2;
                }
            }
            else if (bitDepth == 12)
            {
                for (int index = 0; index < count; index++)
                {
                    // Each shift is applied to the ushort in place. For example, a 10-bit sample
                    // 1023 shifted left by 4 becomes 16368.
                    pixels[index] <<= 2;
                }
            }
            else if (bitDepth == 10)
            {
                for (int index = 0; index < count; index++)
                {
                    pixels[index] <<= 4;
                }
            }
            else if (bitDepth == 8)
            {
                for (int index = 0; index < count; index++)
                {
                    pixels[index] <<= 6;
                }
            }

            // The caller's pointer is reassigned to the same address it came in with.
            buffer = (IntPtr)pixels;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DecodeImage(DecodeRequest request, ushort[] raw, int width, out Bitmap bitmap, out ushort[] pixels, out ImageDescriptor descriptor, out BitmapConverter.BitmapResult result, out string error)
        {
            // Passing a null source routes DecodeImageCore to the raw-array path.
            return DecodeImageCore(request, raw, width, null, out bitmap, out pixels, out descriptor, out result, out error);
        }

        /// <summary>
        /// Core reconstruction pipeline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DecodeImageCore(DecodeRequest request, ushort[] raw, int width, ushort[] source, out Bitmap bitmap, out ushort[] pixels, out ImageDescriptor descriptor, out BitmapConverter.BitmapResult result, out string error)
        {
            bitmap = null; pixels = null; descriptor = null; result = null; error = null;

            try
            {
                long started = GetTimestamp();
                // Adjustment applies when FlashMode is 1 or exposure differs from 1 by at least
                // 0.001. For example, 1.0005 does not count as adjusted, but 1.002 does.
                bool adjusted = request.FlashMode == 1 || AbsFloat(request.Exposure - 1f) >= 0.001f;
                long stepStarted = GetTimestamp();
                bool succeeded;

                // Default demosaic mode with a source uses the simple process. Its backup buffer
                // is a 16-bit LoadImage result, taken only when adjusted.
                if (source != null && request.Exif == default(ei.DemosaicMode))
                {
                    ushort[] backup = null;
                    if (adjusted)
                    {
                        LoadImage(request, 16);
                        backup = (ushort[])DecodedBuffer;
                        TraceLine(FormatOneArg(pnz(166454), ElapsedMilliseconds(stepStarted)));
                        stepStarted = GetTimestamp();
                    }

                    succeeded = BitmapConverter.RunSimpleAdjustedBitmapProcess(request, source, backup, out bitmap, out descriptor, out result, out error);
                }
                else if (source != null && adjusted)
                {
                    // For other modes with adjustment, LoadImage runs first so that DecodedBuffer
                    // holds the 16-bit data passed to the converter.
                    LoadImage(request, 16);
                    TraceLine(FormatOneArg(pnz(166454), ElapsedMilliseconds(stepStarted)));
                    stepStarted = GetTimestamp();
                    succeeded = BitmapConverter.RunAdjustedBitmapProcess(request, source, DecodedBuffer, out bitmap, out descriptor, out result, out error);
                }
                else if (source != null)
                {
                    succeeded = BitmapConverter.RunAdjustedBitmapProcess(request, source, null, out bitmap, out descriptor, out result, out error);
                }
                else
                {
                    // With no source, pixels are read from raw using width, and they are later
                    // processed and turned into a bitmap below.
                    succeeded = BitmapConverter.TryReadUshortArray(request, raw, width, out pixels, out result, out error);
                }

                if (!succeeded)
                {
                    // On failure the trace logs the step time and the error text, and the method
                    // returns false with whatever outputs the converter set.
                    TraceLine(FormatTwoArgs(pnz(166556), ElapsedMilliseconds(stepStarted), error));
                    return false;
                }

                TraceLine(FormatThreeArgs(pnz(166690), ElapsedMilliseconds(stepStarted), source != null, source != null && adjusted));

                if (source == null)
                {
                    stepStarted = GetTimestamp();
                    ProcessPixels(request, pixels);
                    TraceLine(FormatOneArg(pnz(166832), ElapsedMilliseconds(stepStarted)));

                    Stopwatch watch = (Stopwatch)StartStopwatch();
                    // RawHeight and TopMargin are passed as the bitmap dimensions, matching the
                    // frame-size check in TryDecodeFrame.
                    bitmap = (Bitmap)CreateBitmapFromRgb16(pixels, request.RawHeight, request.TopMargin);
                    StopStopwatch(watch);
                    // result.Maximum is overwritten with the bitmap creation time in milliseconds.
                    result.Maximum = GetElapsed(watch).TotalMilliseconds;
                }

                TraceLine(FormatTwoArgs(pnz(166944), result.Maximum, ElapsedMilliseconds(started)));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception becomes error text, and bitmap, pixels and descriptor are nulled.
                error = (string)GetExceptionText(ex);
                bitmap = null;
                pixels = null;
                descriptor = null;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TryDecodeFrame(DecodeRequest request, ushort[] frame, out BitmapConverter.BitmapResult result, out string error)
        {
            Bitmap bitmap;
            ushort[] pixels;
            ImageDescriptor descriptor;
            result = null;
            error = null;

            // The frame must be non-null and hold exactly RawHeight × TopMargin samples. For
            // example, 2000 × 3000 needs 6,000,000 elements.
            if (frame == null || request.RawHeight <= 0 || request.TopMargin <= 0 || frame.Length != request.RawHeight * request.TopMargin)
            {
                error = (string)pnz(167062);
                return false;
            }

            ResetStatus(ref request);

            bool supportedMode = request.Exif == ei.DemosaicMode.Advanced
                || request.Exif == default(ei.DemosaicMode)
                || request.Exif == ei.DemosaicMode.Direct;

            // Only profile 0, the three listed demosaic modes and a ColorCount below 4 are
            // accepted.
            if ((int)request.Profile != 0 || !supportedMode || request.ColorCount >= 4)
            {
                error = (string)pnz(167118);
                return false;
            }

            if (request.Exif == ei.DemosaicMode.Direct)
            {
                pixels = null;
                descriptor = null;
                // The Direct mode bypasses DecodeImageCore, so pixels and descriptor stay null.
                if (!BitmapConverter.RunRawToBitmapDispatch(request, frame, out bitmap, out result, out error))
                {
                    return false;
                }
            }
            else if (!DecodeImageCore(request, null, request.RawWidth, frame, out bitmap, out pixels, out descriptor, out result, out error))
            {
                // Without the native renderer (as under Mono) the managed decode does the job.
                if (DecodeSamples(this, request, frame) != 0)
                {
                    // When the fallback also fails, the error from DecodeImageCore is kept. On
                    // fallback success the method returns true without replacing currentBitmap or
                    // State.
                    return false;
                }
                error = null;
                return true;
            }

            // The previous bitmap is disposed only when it is a different object, so re-storing
            // the same bitmap does not dispose it.
            if (currentBitmap != null && currentBitmap != (object)bitmap)
            {
                DisposeBitmap(currentBitmap);
            }

            // The new bitmap, pixels, descriptor and request are stored together as the panel's
            // current state.
            currentBitmap = bitmap;
            packedBuffer = pixels;
            colorTable = descriptor;
            State = request;
            return true;
        }
    }
}
