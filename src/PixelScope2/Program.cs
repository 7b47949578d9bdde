/*
 * Lazily creates one shared native processor through P/Invoke and uses it to turn YUV or RGB
 * frames held in managed arrays or unmanaged memory into pixels written to a locked GDI+ bitmap or
 * to a native presentation surface. Each Process* method first clears the shared timing and status
 * fields, checks its arguments, an environment switch and IsAvailable, then builds blittable
 * descriptor structs, pins managed buffers and makes the native call while holding s_callLock.
 * After a call it copies native stage timings into the static fields that the Get* accessors
 * return. Separate helpers re-present, measure, capture or release native textures and surfaces
 * that callers identify by handle. These helpers rely on the processor an earlier IsAvailable call
 * created.
 */
using App.Docking5;
using ImageFilters;
using Imaging9;
using Resources2;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace PixelScope2
{
    internal static partial class PixelScopeInterop
    {
        /// <summary>
        /// The native entry points return an int status, and only 0 counts as success. Any other
        /// value makes the caller read the text the native side wrote into its StringBuilder and
        /// report that as the failure message.
        /// </summary>
        private const int ResultSuccess = 0;

        /// <summary>
        /// Guards the load, version check, create and initialize sequence in IsAvailable, so
        /// concurrent first calls cannot each create a processor.
        /// </summary>
        private static readonly object s_createLock = new object();
        /// <summary>
        /// Held around the native processing, present, histogram, release and capture calls so two
        /// threads never drive the shared processor at once. GetCallLock exposes it so outside code
        /// can take the same lock.
        /// </summary>
        private static readonly object s_callLock = new object();
        /// <summary>
        /// Handle of the single shared native processor. It is zero until IsAvailable creates it
        /// and is set back to zero when initialization fails and the handle is destroyed.
        /// </summary>
        private static IntPtr s_processor = IntPtr.Zero;
        /// <summary>
        /// Set to true on every slow-path pass through IsAvailable. It is only read together with
        /// s_available and a non-zero handle in the fast-path check.
        /// </summary>
        private static bool s_loadAttempted;
        /// <summary>
        /// Becomes true only after DmscInitialize succeeds. The release and capture helpers check
        /// it, together with the handle, before calling native code.
        /// </summary>
        private static bool s_available;
        /// <summary>
        /// Per-call timings in milliseconds. ResetStatistics zeroes them at the start of each
        /// Process* call, and they are then filled from Stopwatch measurements or from native
        /// StageStats. Plain static fields with no locking, so a reader sees whatever the last
        /// writer stored.
        /// </summary>
        private static double s_captureMs;
        private static double s_convertMs;
        private static double s_adjustMs;
        private static double s_scaleMs;
        private static double s_presentMs;
        private static double s_readbackMs;
        private static double s_totalMs;
        /// <summary>
        /// Set to true only on the final successful step of a Process* call. ResetStatistics sets
        /// it back to false.
        /// </summary>
        private static bool s_lastSucceeded;
        /// <summary>
        /// Failure text from the latest Process* call that reached SetLastError. It is null after a
        /// reset.
        /// </summary>
        private static string s_lastError;

        /// <summary>
        /// Every import is cdecl from the same native DLL. The runtime loads the DLL on the first
        /// call to any of them, so a missing file or export first shows up as an exception inside
        /// IsAvailable.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DmscCreateProcessor();

        /// <summary>
        /// IsAvailable compares this against the expected value 1 before it creates or initializes
        /// anything.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint DmscGetYuvLayoutAbiVersion();

        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DmscDestroyProcessor(IntPtr processor);

        /// <summary>
        /// Writes up to messageLength characters of diagnostic text into message. IsAvailable
        /// passes a 1024-character buffer.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscInitialize(IntPtr processor, StringBuilder message, int messageLength);

        /// <summary>
        /// The contract is passed by ref, so the struct, including its nine inline ColorMatrix
        /// ints, is marshalled in field order. Native code writes rows into bitmapData using the
        /// given stride, which may exceed width times bytes per pixel because of GDI+ row padding.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessYuvToBitmap(
            IntPtr processor,
            IntPtr nv12,
            ref YuvFrameDescriptor contract,
            IntPtr bitmapData,
            int stride,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// Same as the plain bitmap call, plus the bytes per pixel, the adjustment struct and a
        /// curve table pointer. The curve table pointer is IntPtr.Zero when PinCurveTable pinned
        /// nothing.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessYuvToBitmapAdjusted(
            IntPtr processor,
            IntPtr nv12,
            ref YuvFrameDescriptor contract,
            IntPtr bitmapData,
            int stride,
            uint bytesPerPixel,
            ref ImageAdjustments adjustment,
            IntPtr curveTable,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// The surface variants take an opaque surface pointer and AdjustmentParameters that
        /// describe the target size, the destination rectangle and the colour-map data, instead of
        /// a bitmap pointer and stride.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessYuvToSurface(
            IntPtr processor,
            IntPtr nv12,
            ref YuvFrameDescriptor contract,
            IntPtr surface,
            ref AdjustmentParameters parameters,
            StringBuilder message,
            int messageLength);

        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessYuvToSurfaceAdjusted(
            IntPtr processor,
            IntPtr nv12,
            ref YuvFrameDescriptor contract,
            IntPtr surface,
            ref AdjustmentParameters parameters,
            ref ImageAdjustments adjustment,
            IntPtr curveTable,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// RGB counterpart of the adjusted surface call. It takes an RgbFrameDescriptor in place of
        /// the YUV contract.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessRgbToSurfaceAdjusted(
            IntPtr processor,
            IntPtr rgb,
            ref RgbFrameDescriptor contract,
            IntPtr surface,
            ref AdjustmentParameters parameters,
            ref ImageAdjustments adjustment,
            IntPtr curveTable,
            StringBuilder message,
            int messageLength);

        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessRgbToBitmapAdjusted(
            IntPtr processor,
            IntPtr rgb,
            ref RgbFrameDescriptor contract,
            IntPtr bitmapData,
            int stride,
            uint bytesPerPixel,
            ref ImageAdjustments adjustment,
            IntPtr curveTable,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// Draws a texture already held by the native side, identified by a uint handle, onto a
        /// surface. No source pixels are passed.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscPresentCachedAdjustedTexture(
            IntPtr processor,
            uint cachedTexture,
            IntPtr presentSurface,
            ref AdjustmentParameters parameters,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// Native code fills the caller-allocated histogram array (1024 entries in
        /// ComputeCachedHistogram) and returns luma and peakCount through out parameters. The
        /// region is given as four edges.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscComputeCachedAdjustedHistogram(
            IntPtr processor,
            uint cachedTexture,
            uint left,
            uint top,
            uint right,
            uint bottom,
            [Out] uint[] histogram,
            out uint luma,
            out uint peakCount,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// The returned status is ignored by ReleaseCachedTexture.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscReleaseCachedAdjustedTexture(IntPtr processor, uint cachedTexture);

        /// <summary>
        /// The returned status is ignored by ReleasePresentationSurface.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscReleasePresentationSurface(
            IntPtr processor,
            IntPtr presentSurface);

        /// <summary>
        /// Copies the most recent YUV result held by the native processor into a locked bitmap. No
        /// new frame data is supplied.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscCaptureLastYuvToBitmap(
            IntPtr processor,
            IntPtr bitmapData,
            int stride,
            uint bytesPerPixel,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// Like the previous call, but reads back the given presentation surface.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscCaptureLastYuvPresentedSurfaceToBitmap(
            IntPtr processor,
            IntPtr presentSurface,
            IntPtr bitmapData,
            int stride,
            uint bytesPerPixel,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// The thumbnail size is the destination bitmap's own width and height. The three flags
        /// arrive as plain uints, already masked or converted to 0 and 1 by the caller.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscCaptureLastPresentationThumbnailToBitmap(
            IntPtr processor,
            uint width,
            uint height,
            IntPtr bitmapData,
            int stride,
            uint bytesPerPixel,
            uint renderFlags,
            uint controlsDisabled,
            uint returnStaticPreviewWhilePlaying,
            StringBuilder message,
            int messageLength);

        /// <summary>
        /// Fills StageStats with native per-stage timings for the last call. The Process* methods
        /// apply the values only when this returns 0.
        /// </summary>
        [DllImport("PixelScope.Native.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscGetLastYuvStageStats(IntPtr processor, out StageStats stats);

        /// <summary>
        /// Public read-only views of the shared timing fields, with private setters beside them.
        /// What each value means depends on which Process* method ran last. For example, capture
        /// time covers the whole ProcessYuvToBitmap call, but in the WithOptions methods it ends up
        /// as the native adjust time when stats are available.
        /// </summary>
        public static double GetCaptureMs()
        {
            return s_captureMs;
        }

        private static void SetCaptureMs(double value)
        {
            s_captureMs = value;
        }

        public static double GetConvertMs()
        {
            return s_convertMs;
        }

        private static void SetConvertMs(double value)
        {
            s_convertMs = value;
        }

        public static double GetAdjustMs()
        {
            return s_adjustMs;
        }

        private static void SetAdjustMs(double value)
        {
            s_adjustMs = value;
        }

        public static double GetScaleMs()
        {
            return s_scaleMs;
        }

        private static void SetScaleMs(double value)
        {
            s_scaleMs = value;
        }

        public static double GetPresentMs()
        {
            return s_presentMs;
        }

        private static void SetPresentMs(double value)
        {
            s_presentMs = value;
        }

        public static double GetReadbackMs()
        {
            return s_readbackMs;
        }

        private static void SetReadbackMs(double value)
        {
            s_readbackMs = value;
        }

        public static double GetTotalMs()
        {
            return s_totalMs;
        }

        private static void SetTotalMs(double value)
        {
            s_totalMs = value;
        }

        public static bool GetLastSucceeded()
        {
            return s_lastSucceeded;
        }

        private static void SetLastSucceeded(bool value)
        {
            s_lastSucceeded = value;
        }

        /// <summary>
        /// Prefer the out message of the call itself. Some early argument, format and size
        /// rejections in ProcessYuvToBitmap set only that out message.
        /// </summary>
        public static string GetLastError()
        {
            return s_lastError;
        }

        private static void SetLastError(string value)
        {
            s_lastError = value;
        }

        /// <summary>
        /// Every message text, plus the name and expected value of the disabling environment
        /// variable, comes from ResourceStrings by integer id and is cast to string.
        /// </summary>
        private static string LookupText(int id)
        {
            return (string)ResourceStrings.GetString(id);
        }

        /// <summary>
        /// Returns raw Stopwatch ticks, not TimeSpan ticks. ElapsedMs converts them using
        /// Stopwatch.Frequency.
        /// </summary>
        private static long GetNowTicks()
        {
            return Stopwatch.GetTimestamp();
        }

        private static double ElapsedMs(long startTicks)
        {
            // Multiplying by 1000.0 makes the arithmetic double before the division, so short
            // intervals are not truncated. Example: 25,000 ticks at a frequency of 10,000,000
            // gives 25,000 × 1000 / 10,000,000 = 2.5 ms.
            long elapsed = GetNowTicks() - startTicks;
            return elapsed * 1000.0 / Stopwatch.Frequency;
        }

        /// <summary>
        /// The variable is read on each call, so changing it while running takes effect on the next
        /// Process* call. The comparison ignores case, and an unset variable returns null, which
        /// does not match a non-null expected value.
        /// </summary>
        private static bool IsNativeRenderingDisabled()
        {
            return string.Equals(
                Environment.GetEnvironmentVariable(LookupText(242348)),
                LookupText(124864),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the five Process* methods call this. Present, histogram, capture and release calls
        /// leave the previous statistics in place.
        /// </summary>
        private static void ResetStatistics()
        {
            SetCaptureMs(0d);
            SetConvertMs(0d);
            SetAdjustMs(0d);
            SetScaleMs(0d);
            SetPresentMs(0d);
            SetReadbackMs(0d);
            SetTotalMs(0d);
            SetLastSucceeded(false);
            SetLastError(null);
        }

        /// <summary>
        /// StageStats has no capture or convert fields, so those two keep their managed
        /// measurements. Several callers then overwrite capture with stats.AdjustMs.
        /// </summary>
        private static void ApplyStageStats(StageStats stats)
        {
            SetScaleMs(stats.ScaleMs);
            SetPresentMs(stats.PresentMs);
            SetReadbackMs(stats.ReadbackMs);
            SetTotalMs(stats.TotalMs);
            SetAdjustMs(stats.AdjustMs);
        }

        /// <summary>
        /// Returns true at once when an earlier pass fully initialized the processor. Otherwise it
        /// runs the ABI check, creates the processor if no handle exists, and initializes it. Any
        /// failure returns false with a message and leaves s_available false, so the next call runs
        /// the whole sequence again. An earlier success is never re-initialized.
        /// </summary>
        private static bool IsAvailable(out string message)
        {
            message = null;

            // The try encloses the lock so that loader exceptions from the first P/Invoke become a
            // false result and a message instead of escaping to the caller. The catch handlers
            // write s_available after the lock has been released.
            try
            {
                lock (s_createLock)
                {
                    if (s_loadAttempted && s_available && s_processor != IntPtr.Zero)
                    {
                        return true;
                    }

                    s_loadAttempted = true;
                    // The version check comes before DmscCreateProcessor, so a library with a
                    // different layout version is never given a processor. The message
                    // concatenates resource text, the expected value 1 and the reported version.
                    uint abiVersion = DmscGetYuvLayoutAbiVersion();
                    if (abiVersion != 1u)
                    {
                        message = LookupText(242404) + 1u.ToString() + LookupText(242520) + abiVersion.ToString() + LookupText(119428);
                        s_available = false;
                        return false;
                    }

                    // A handle left over from an earlier pass that threw after creation, for
                    // example during DmscInitialize, is reused rather than created again.
                    if (s_processor == IntPtr.Zero)
                    {
                        s_processor = DmscCreateProcessor();
                    }

                    if (s_processor == IntPtr.Zero)
                    {
                        message = LookupText(242540);
                        s_available = false;
                        return false;
                    }

                    // The buffer's Capacity (1024) is passed as the length limit, so native text
                    // longer than that is cut to fit.
                    StringBuilder initMessage = new StringBuilder(1024);
                    int initResult = DmscInitialize(s_processor, initMessage, initMessage.Capacity);
                    // The processor is destroyed and the field zeroed on failed initialization, so
                    // the next IsAvailable creates a fresh handle instead of reusing a
                    // half-initialized one.
                    if (initResult != ResultSuccess)
                    {
                        message = initMessage.ToString();
                        s_available = false;
                        DmscDestroyProcessor(s_processor);
                        s_processor = IntPtr.Zero;
                        return false;
                    }

                    s_available = true;
                    return true;
                }
            }
            catch (DllNotFoundException ex)
            {
                // The DLL itself could not be loaded. The runtime's message is passed through
                // unchanged.
                message = ex.Message;
                s_available = false;
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                // An expected export is missing. A resource prefix is put in front of the
                // runtime's message.
                message = LookupText(242614) + ex.Message;
                s_available = false;
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception during loading, creation or initialization is reported by
                // its message alone.
                message = ex.Message;
                s_available = false;
                return false;
            }
        }

        /// <summary>
        /// Lets callers load and initialize the processor before the first frame. The result and
        /// message are exactly those of IsAvailable.
        /// </summary>
        internal static bool TryLoadNativeLibrary(out string message)
        {
            return IsAvailable(out message);
        }

        /// <summary>
        /// Returns the raw shared handle, which is zero until a successful load. Code that calls
        /// native functions with it should hold the lock from GetCallLock, as the methods here do.
        /// </summary>
        internal static IntPtr GetProcessor()
        {
            return s_processor;
        }

        internal static object GetCallLock()
        {
            return s_callLock;
        }

        /// <summary>
        /// Converts a frame at an unmanaged pointer into a 24bpp RGB or 32bpp RGB bitmap of exactly
        /// the frame's size. The bytes per pixel travel only inside the contract, because this
        /// native entry point has no separate parameter for it.
        /// </summary>
        public static bool ProcessYuvToBitmap(IntPtr nv12, AnimatedImagePanel.DeviceState frame, object destination, out string message, uint interpolation = 0u)
        {
            // The start timestamp is taken before ResetStatistics and validation, so the capture
            // time written in the finally block covers the whole call.
            long start = GetNowTicks();
            ResetStatistics();
            message = null;
            // Destination is checked for null before the cast further down. Zero or negative frame
            // dimensions are rejected here, before any header parsing.
            if (nv12 == IntPtr.Zero || destination == null || frame.Width <= 0 || frame.Height <= 0)
            {
                message = LookupText(242790);
                return false;
            }

            if (IsNativeRenderingDisabled())
            {
                message = LookupText(242830);
                SetLastError(message);
                return false;
            }

            if (!IsAvailable(out message))
            {
                return false;
            }

            // The cast is outside the try block, so a destination that is not a Bitmap throws
            // InvalidCastException to the caller instead of returning false.
            Bitmap destinationBitmap = (Bitmap)destination;
            PixelFormat pixelFormat = destinationBitmap.PixelFormat;
            uint bytesPerPixel;
            // Only Format24bppRgb (3 bytes) and Format32bppRgb (4 bytes) are accepted.
            // Format32bppArgb, which two of the capture methods accept, is rejected here.
            if (pixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3u;
            }
            else if (pixelFormat == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4u;
            }
            else
            {
                message = LookupText(242942);
                return false;
            }

            // No scaling happens on this path. A 640×480 frame needs a 640×480 bitmap.
            if (destinationBitmap.Width != frame.Width || destinationBitmap.Height != frame.Height)
            {
                message = LookupText(242942);
                return false;
            }

            // GetRequiredSize throws ArgumentException when the frame header cannot be parsed.
            // That exception is not caught here because it occurs before the try block.
            int requiredSize = GetRequiredSize(frame);
            if (requiredSize <= 0)
            {
                message = LookupText(243022);
                return false;
            }

            // CreateContract parses the same header a second time to fill the layout fields and
            // the colour matrix.
            YuvFrameDescriptor contract = CreateContract(frame, requiredSize, bytesPerPixel, interpolation);
            Rectangle bounds = new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height);
            // Convert time here measures only the LockBits call.
            long lockStart = GetNowTicks();
            BitmapData destinationData = destinationBitmap.LockBits(bounds, ImageLockMode.WriteOnly, pixelFormat);
            SetConvertMs(ElapsedMs(lockStart));
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                long processStart = GetNowTicks();
                int result;
                // Only the native processing call is inside the lock. Adjust time is measured from
                // before the lock, so it includes any wait for another thread.
                lock (s_callLock)
                {
                    result = DmscProcessYuvToBitmap(
                        s_processor,
                        nv12,
                        ref contract,
                        destinationData.Scan0,
                        destinationData.Stride,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                SetAdjustMs(ElapsedMs(processStart));
                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    SetLastError(message);
                    return false;
                }

                StageStats stats;
                // The stats are optional. If reading them fails, the managed timings stay and the
                // call still succeeds.
                if (DmscGetLastYuvStageStats(s_processor, out stats) == ResultSuccess)
                {
                    ApplyStageStats(stats);
                }

                SetLastSucceeded(true);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                SetLastError(message);
                return false;
            }
            finally
            {
                // UnlockBits is in finally so the bitmap is released on success, failure and
                // exception alike. Capture time is written last so it includes the unlock.
                destinationBitmap.UnlockBits(destinationData);
                SetCaptureMs(ElapsedMs(start));
            }
        }

        /// <summary>
        /// Like ProcessYuvToBitmap, but the source is a managed array that is pinned for the call,
        /// and an optional adjustments object is converted to the native struct with a curve table.
        /// </summary>
        public static bool ProcessYuvToBitmapWithOptions(
            object source,
            AnimatedImagePanel.DeviceState frame,
            object adjustments,
            object destination,
            out string message,
            uint interpolation = 0u)
        {
            // The start timestamp covers validation too. Capture time is first set from it and
            // then replaced by the native adjust time when stats are available.
            long start = GetNowTicks();
            ResetStatistics();
            message = null;
            // The source is cast to Array, so a non-null object that is not an array throws
            // InvalidCastException here.
            if (source == null || ((Array)source).Length == 0 || destination == null || frame.Width <= 0 || frame.Height <= 0)
            {
                message = LookupText(243068);
                SetLastError(message);
                return false;
            }

            if (IsNativeRenderingDisabled())
            {
                message = LookupText(242830);
                SetLastError(message);
                return false;
            }

            if (!IsAvailable(out message))
            {
                SetLastError(message);
                return false;
            }

            Bitmap destinationBitmap = (Bitmap)destination;
            PixelFormat pixelFormat = destinationBitmap.PixelFormat;
            uint bytesPerPixel;
            if (pixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3u;
            }
            else if (pixelFormat == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4u;
            }
            else
            {
                message = LookupText(242942);
                SetLastError(message);
                return false;
            }

            if (destinationBitmap.Width != frame.Width || destinationBitmap.Height != frame.Height)
            {
                message = LookupText(242942);
                SetLastError(message);
                return false;
            }

            int requiredSize = GetRequiredSize(frame);
            // The array's element count must be at least the size the header parse reports.
            // Example: a required size of 460,800 rejects an array of 460,799 elements.
            if (requiredSize <= 0 || ((Array)source).Length < requiredSize)
            {
                message = LookupText(243022);
                SetLastError(message);
                return false;
            }

            YuvFrameDescriptor contract = CreateContract(frame, requiredSize, bytesPerPixel, interpolation);
            // Unsupported or null adjustments give a zeroed struct, whose ValidFlag of 0 is passed
            // through to the native call.
            ImageAdjustments nativeAdjustments = GuidedFilter.IsSupportedValue(adjustments)
                ? CreateAdjustments(adjustments)
                : default(ImageAdjustments);
            GCHandle curveHandle = default(GCHandle);
            // PinCurveTable pins a table only under its own conditions. The handle is freed in the
            // finally block only if it was allocated.
            IntPtr curveTable = PinCurveTable(adjustments, ref curveHandle);

            Rectangle bounds = new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height);
            long lockStart = GetNowTicks();
            BitmapData destinationData = destinationBitmap.LockBits(bounds, ImageLockMode.WriteOnly, pixelFormat);
            SetConvertMs(ElapsedMs(lockStart));
            // Pinning keeps the garbage collector from moving the array while native code reads it
            // through AddrOfPinnedObject. It is freed in the finally block.
            GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                long processStart = GetNowTicks();
                int result;
                lock (s_callLock)
                {
                    result = DmscProcessYuvToBitmapAdjusted(
                        s_processor,
                        sourceHandle.AddrOfPinnedObject(),
                        ref contract,
                        destinationData.Scan0,
                        destinationData.Stride,
                        bytesPerPixel,
                        ref nativeAdjustments,
                        curveTable,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                SetAdjustMs(ElapsedMs(processStart));
                // Example: the managed elapsed time is 12.3 ms and the native AdjustMs is 8.1 ms.
                // GetCaptureMs first returns 12.3, then 8.1 once the stats are applied two steps
                // later.
                SetCaptureMs(ElapsedMs(start));
                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    SetLastError(message);
                    return false;
                }

                StageStats stats;
                if (DmscGetLastYuvStageStats(s_processor, out stats) == ResultSuccess)
                {
                    ApplyStageStats(stats);
                    SetCaptureMs(stats.AdjustMs);
                }

                SetLastSucceeded(true);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                SetLastError(message);
                return false;
            }
            finally
            {
                destinationBitmap.UnlockBits(destinationData);
                sourceHandle.Free();
                if (curveHandle.IsAllocated)
                {
                    curveHandle.Free();
                }
            }
        }

        /// <summary>
        /// Renders a YUV frame into the destination rectangle of a surfaceWidth by surfaceHeight
        /// surface. Mirroring, sampling, overlay, grid, mask and an optional colour map are passed
        /// through AdjustmentParameters.
        /// </summary>
        public static bool ProcessYuvToSurfaceWithOptions(
            object source,
            AnimatedImagePanel.DeviceState frame,
            IntPtr surface,
            int surfaceWidth,
            int surfaceHeight,
            RectangleF destinationRectangle,
            out string message,
            bool mirror = false,
            uint samplingMode = 0u,
            uint radius = 0u,
            uint interpolation = 0u,
            ImageProcessing.ImageAdjustments adjustments = null,
            ColorMapSettings colorMap = null,
            uint mask = 0u,
            bool overlay = false,
            bool grid = false,
            uint sequence = 0u)
        {
            // No start timestamp is taken here. Timing begins just before the native call, and
            // capture time is derived from adjust time.
            ResetStatistics();
            message = null;
            if (source == null
                || ((Array)source).Length == 0
                || surface == IntPtr.Zero
                || surfaceWidth <= 0
                || surfaceHeight <= 0
                || destinationRectangle.Width <= 0f
                || destinationRectangle.Height <= 0f)
            {
                message = LookupText(243162);
                SetLastError(message);
                return false;
            }

            if (IsNativeRenderingDisabled())
            {
                message = LookupText(242830);
                SetLastError(message);
                return false;
            }

            if (!IsAvailable(out message))
            {
                SetLastError(message);
                return false;
            }

            // Like the bitmap paths, this checks the source length against requiredSize.
            int requiredSize = GetRequiredSize(frame);
            if (((Array)source).Length < requiredSize)
            {
                message = LookupText(243022);
                SetLastError(message);
                return false;
            }
            // A surface target takes no bitmap, so the contract is given a fixed 4 bytes per
            // pixel.
            YuvFrameDescriptor contract = CreateContract(frame, requiredSize, 4u, interpolation);

            // The surface width goes into BlockCount and the height into TargetHeight. The
            // rectangle is copied as floats, and booleans become 1 or 0.
            AdjustmentParameters parameters = default(AdjustmentParameters);
            parameters.BlockCount = (uint)surfaceWidth;
            parameters.TargetHeight = (uint)surfaceHeight;
            parameters.OffsetX = destinationRectangle.X;
            parameters.OffsetY = destinationRectangle.Y;
            parameters.Width = destinationRectangle.Width;
            parameters.Height = destinationRectangle.Height;
            parameters.MirrorFlag = mirror ? 1u : 0u;
            parameters.SamplingMode = samplingMode;
            parameters.Radius = radius;
            // Only the low two bits of mask are kept. For example, a mask of 6 is sent as 2.
            parameters.Mask = mask & 3u;
            parameters.OverlayFlag = overlay ? 1u : 0u;
            parameters.GridFlag = grid ? 1u : 0u;
            parameters.Sequence = sequence;
            // Fills the colour-map fields and all four fixed-size arrays. With a null map it uses
            // the default colours and Mode 0.
            ApplyColorMap(ref parameters, colorMap);

            // One test selects both the entry point and whether a curve table is pinned. The
            // unadjusted path passes neither adjustments nor a curve pointer.
            bool adjusted = GuidedFilter.IsSupportedValue(adjustments);
            ImageAdjustments nativeAdjustments = adjusted
                ? CreateAdjustments(adjustments)
                : default(ImageAdjustments);
            GCHandle curveHandle = default(GCHandle);
            IntPtr curveTable = adjusted ? PinCurveTable(adjustments, ref curveHandle) : IntPtr.Zero;

            GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            long processStart = GetNowTicks();
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                int result;
                lock (s_callLock)
                {
                    if (adjusted)
                    {
                        result = DmscProcessYuvToSurfaceAdjusted(
                            s_processor,
                            sourceHandle.AddrOfPinnedObject(),
                            ref contract,
                            surface,
                            ref parameters,
                            ref nativeAdjustments,
                            curveTable,
                            nativeMessage,
                            nativeMessage.Capacity);
                    }
                    else
                    {
                        result = DmscProcessYuvToSurface(
                            s_processor,
                            sourceHandle.AddrOfPinnedObject(),
                            ref contract,
                            surface,
                            ref parameters,
                            nativeMessage,
                            nativeMessage.Capacity);
                    }
                }

                SetAdjustMs(ElapsedMs(processStart));
                // The capture time is provisional. When stats are read successfully, it becomes
                // the native AdjustMs.
                SetCaptureMs(GetAdjustMs());
                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    SetLastError(message);
                    return false;
                }

                StageStats stats;
                if (DmscGetLastYuvStageStats(s_processor, out stats) == ResultSuccess)
                {
                    ApplyStageStats(stats);
                    SetCaptureMs(stats.AdjustMs);
                }

                SetLastSucceeded(true);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                SetLastError(message);
                return false;
            }
            finally
            {
                sourceHandle.Free();
                if (curveHandle.IsAllocated)
                {
                    curveHandle.Free();
                }
            }
        }

        /// <summary>
        /// RGB counterpart of the surface path. Its flags argument is copied into parameters.Flags,
        /// which the YUV surface path leaves at zero.
        /// </summary>
        public static bool ProcessRgbToSurfaceWithOptions(
            object source,
            int width,
            int height,
            IntPtr surface,
            int surfaceWidth,
            int surfaceHeight,
            RectangleF destinationRectangle,
            out string message,
            bool mirror = false,
            uint samplingMode = 0u,
            uint radius = 0u,
            uint flags = 0u,
            ImageProcessing.ImageAdjustments adjustments = null,
            ColorMapSettings colorMap = null,
            uint mask = 0u,
            bool overlay = false,
            bool grid = false,
            uint sequence = 0u)
        {
            ResetStatistics();
            message = null;
            // The source must have at least width × height elements. For example, 640×480 needs
            // 307,200. A shorter array returns false with a resource message.
            if (source == null
                || ((Array)source).Length == 0
                || width <= 0
                || height <= 0
                || ((Array)source).Length < width * height
                || surface == IntPtr.Zero
                || surfaceWidth <= 0
                || surfaceHeight <= 0
                || destinationRectangle.Width <= 0f
                || destinationRectangle.Height <= 0f)
            {
                message = LookupText(243236);
                SetLastError(message);
                return false;
            }

            if (IsNativeRenderingDisabled())
            {
                message = LookupText(243310);
                SetLastError(message);
                return false;
            }

            if (!IsAvailable(out message))
            {
                SetLastError(message);
                return false;
            }

            // Only Width and Height are set. Depth and Channels stay at zero from the default
            // struct.
            RgbFrameDescriptor contract = default(RgbFrameDescriptor);
            contract.Width = (uint)width;
            contract.Height = (uint)height;

            AdjustmentParameters parameters = default(AdjustmentParameters);
            parameters.BlockCount = (uint)surfaceWidth;
            parameters.TargetHeight = (uint)surfaceHeight;
            parameters.OffsetX = destinationRectangle.X;
            parameters.OffsetY = destinationRectangle.Y;
            parameters.Width = destinationRectangle.Width;
            parameters.Height = destinationRectangle.Height;
            parameters.MirrorFlag = mirror ? 1u : 0u;
            parameters.SamplingMode = samplingMode;
            parameters.Radius = radius;
            parameters.Flags = flags;
            parameters.Mask = mask & 3u;
            parameters.OverlayFlag = overlay ? 1u : 0u;
            parameters.GridFlag = grid ? 1u : 0u;
            parameters.Sequence = sequence;
            ApplyColorMap(ref parameters, colorMap);

            ImageAdjustments nativeAdjustments = GuidedFilter.IsSupportedValue(adjustments)
                ? CreateAdjustments(adjustments)
                : default(ImageAdjustments);
            GCHandle curveHandle = default(GCHandle);
            // Called whether or not the adjustments are supported. It returns IntPtr.Zero when
            // nothing qualifies for pinning.
            IntPtr curveTable = PinCurveTable(adjustments, ref curveHandle);

            GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            long processStart = GetNowTicks();
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                int result;
                lock (s_callLock)
                {
                    // The adjusted entry point is always used here. Without supported adjustments
                    // it receives the zeroed struct, whose ValidFlag is 0.
                    result = DmscProcessRgbToSurfaceAdjusted(
                        s_processor,
                        sourceHandle.AddrOfPinnedObject(),
                        ref contract,
                        surface,
                        ref parameters,
                        ref nativeAdjustments,
                        curveTable,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                SetAdjustMs(ElapsedMs(processStart));
                SetCaptureMs(GetAdjustMs());
                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    SetLastError(message);
                    return false;
                }

                StageStats stats;
                // The same stage-stats export serves RGB calls, and its values are applied the
                // same way as on the YUV paths.
                if (DmscGetLastYuvStageStats(s_processor, out stats) == ResultSuccess)
                {
                    ApplyStageStats(stats);
                    SetCaptureMs(stats.AdjustMs);
                }

                SetLastSucceeded(true);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                SetLastError(message);
                return false;
            }
            finally
            {
                sourceHandle.Free();
                if (curveHandle.IsAllocated)
                {
                    curveHandle.Free();
                }
            }
        }

        /// <summary>
        /// RGB counterpart of the bitmap path. The bitmap must match width and height exactly and
        /// be 24bpp or 32bpp RGB.
        /// </summary>
        public static bool ProcessRgbToBitmapWithOptions(
            object source,
            int width,
            int height,
            object adjustments,
            object destination,
            out string message)
        {
            long start = GetNowTicks();
            ResetStatistics();
            message = null;
            // The cast comes before validation. A null destination casts to null and is caught by
            // the check below, while a non-Bitmap object throws InvalidCastException.
            Bitmap destinationBitmap = (Bitmap)destination;
            if (source == null
                || ((Array)source).Length == 0
                || width <= 0
                || height <= 0
                || ((Array)source).Length < width * height
                || destinationBitmap == null
                || destinationBitmap.Width != width
                || destinationBitmap.Height != height)
            {
                message = LookupText(243422);
                SetLastError(message);
                return false;
            }

            if (IsNativeRenderingDisabled())
            {
                message = LookupText(243310);
                SetLastError(message);
                return false;
            }

            if (!IsAvailable(out message))
            {
                SetLastError(message);
                return false;
            }

            PixelFormat pixelFormat = destinationBitmap.PixelFormat;
            uint bytesPerPixel;
            if (pixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3u;
            }
            else if (pixelFormat == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4u;
            }
            else
            {
                message = LookupText(242942);
                SetLastError(message);
                return false;
            }

            RgbFrameDescriptor contract = default(RgbFrameDescriptor);
            contract.Width = (uint)width;
            contract.Height = (uint)height;

            // Same adjustment handling as the other bitmap path: a zeroed struct when unsupported,
            // and a curve table only if PinCurveTable's conditions hold.
            ImageAdjustments nativeAdjustments = GuidedFilter.IsSupportedValue(adjustments)
                ? CreateAdjustments(adjustments)
                : default(ImageAdjustments);
            GCHandle curveHandle = default(GCHandle);
            IntPtr curveTable = PinCurveTable(adjustments, ref curveHandle);

            Rectangle bounds = new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height);
            long bitmapLockStart = GetNowTicks();
            BitmapData destinationData = destinationBitmap.LockBits(bounds, ImageLockMode.WriteOnly, pixelFormat);
            SetConvertMs(ElapsedMs(bitmapLockStart));
            GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                long processStart = GetNowTicks();
                int result;
                lock (s_callLock)
                {
                    result = DmscProcessRgbToBitmapAdjusted(
                        s_processor,
                        sourceHandle.AddrOfPinnedObject(),
                        ref contract,
                        destinationData.Scan0,
                        destinationData.Stride,
                        bytesPerPixel,
                        ref nativeAdjustments,
                        curveTable,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                SetAdjustMs(ElapsedMs(processStart));
                // The whole-call elapsed time is recorded first, then replaced by stats.AdjustMs
                // when the stats read succeeds.
                SetCaptureMs(ElapsedMs(start));
                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    SetLastError(message);
                    return false;
                }

                StageStats stats;
                if (DmscGetLastYuvStageStats(s_processor, out stats) == ResultSuccess)
                {
                    ApplyStageStats(stats);
                    SetCaptureMs(stats.AdjustMs);
                }

                SetLastSucceeded(true);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                SetLastError(message);
                return false;
            }
            finally
            {
                destinationBitmap.UnlockBits(destinationData);
                sourceHandle.Free();
                if (curveHandle.IsAllocated)
                {
                    curveHandle.Free();
                }
            }
        }

        /// <summary>
        /// Returns a pointer to the pinned curve table and stores its handle in curveHandle, which
        /// the caller must free. In every other case it returns IntPtr.Zero and leaves curveHandle
        /// unallocated.
        /// </summary>
        private static IntPtr PinCurveTable(object adjustments, ref GCHandle curveHandle)
        {
            if (!GuidedFilter.IsSupportedValue(adjustments))
            {
                return IntPtr.Zero;
            }

            ImageProcessing.ImageAdjustments options = (ImageProcessing.ImageAdjustments)adjustments;
            // Pinning requires denoise to be on and a noise level of exactly 1. CreateAdjustments
            // sets CurveMode and CurveLength without the denoise test, so CurveLength can be
            // nonzero while this pointer is IntPtr.Zero.
            if (!options.GetDenoise() || options.GetNoiseLevel() != 1)
            {
                return IntPtr.Zero;
            }

            // A null or empty table also yields IntPtr.Zero, which avoids pinning an empty array.
            object curveTable = options.GetCurveTable();
            if (curveTable == null || ((Array)curveTable).Length == 0)
            {
                return IntPtr.Zero;
            }

            // The pin lasts until the caller frees the handle in its finally block, so the address
            // stays valid for the native call.
            curveHandle = GCHandle.Alloc(curveTable, GCHandleType.Pinned);
            return curveHandle.AddrOfPinnedObject();
        }

        /// <summary>
        /// Writes the default colours, scale and threshold first, then overrides them from the map
        /// when it has regions. The defaults equal the ones in the ColorMapSettings constructor.
        /// </summary>
        private static void ApplyColorMap(ref AdjustmentParameters parameters, ColorMapSettings colorMap)
        {
            parameters.ShadowRgba = ColorToFloatArray(Color.FromArgb(0, 0, 0, 0));
            parameters.HighlightRgba = ColorToFloatArray(Color.FromArgb(255, 0, 229, 255));
            parameters.MidRgba = ColorToFloatArray(Color.FromArgb(36, 0, 229, 255));
            // New arrays are created at the lengths their MarshalAs SizeConst declares (128 here,
            // 4 for each colour), so each call sends a fresh, zero-filled table.
            parameters.LutTable = new float[128];
            parameters.ScaleFactor = 1f;
            parameters.Gamma = 0.14117648f;
            // With no map or no regions, Mode 0 is sent with the defaults, and the other map
            // fields (scale, threshold, colours) are ignored.
            if (colorMap == null || colorMap.Regions == null || ((Array)colorMap.Regions).Length == 0)
            {
                parameters.Mode = 0u;
                return;
            }

            // Regions is typed object and cast here, so any array type other than RectangleF[]
            // throws InvalidCastException.
            RectangleF[] regions = (RectangleF[])colorMap.Regions;
            // At most 32 regions fit, at 4 floats each, into the 128-float table. With 40 regions,
            // Mode is 32 and the last 8 are dropped.
            int count = Math.Min(32, regions.Length);
            parameters.Mode = (uint)count;
            // The scale is raised to at least 1, and the threshold is clamped to the range 0 to 1.
            // A threshold of 1.7 becomes 1, and −0.2 becomes 0.
            parameters.ScaleFactor = Math.Max(1f, colorMap.ScaleFactor);
            parameters.Gamma = Math.Max(0f, Math.Min(1f, colorMap.Threshold));
            parameters.ShadowRgba = ColorToFloatArray(colorMap.ClearColor);
            parameters.HighlightRgba = ColorToFloatArray(colorMap.HighlightColor);
            parameters.MidRgba = ColorToFloatArray(colorMap.MidColor);
            for (int index = 0; index < count; index++)
            {
                RectangleF region = regions[index];
                // Region i takes table slots 4i to 4i+3 as X, Y, Width and Height. Region 2 fills
                // slots 8 to 11.
                int offset = index * 4;
                parameters.LutTable[offset] = region.X;
                parameters.LutTable[offset + 1] = region.Y;
                parameters.LutTable[offset + 2] = region.Width;
                parameters.LutTable[offset + 3] = region.Height;
            }
        }

        /// <summary>
        /// Produces [R, G, B, A] scaled to the range 0 to 1. Color.FromArgb(255, 0, 229, 255) has
        /// alpha 255, red 0, green 229 and blue 255, so it becomes [0, 0.898, 1, 1].
        /// </summary>
        private static float[] ColorToFloatArray(Color color)
        {
            return new float[] { color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f };
        }

        /// <summary>
        /// Packs the colour as 0x00RRGGBB and drops alpha. Red 0x12, green 0x34 and blue 0x56 give
        /// 0x123456.
        /// </summary>
        public static uint ColorToRgbValue(Color color)
        {
            return (uint)color.R << 16 | (uint)color.G << 8 | color.B;
        }

        /// <summary>
        /// Re-presents an existing native texture without new frame data. It does not reset or
        /// update the statistics, and invalid arguments return false with a null message.
        /// </summary>
        public static bool PresentCachedTexture(
            uint cachedTexture,
            IntPtr surface,
            int surfaceWidth,
            int surfaceHeight,
            RectangleF destinationRectangle,
            out string message,
            bool mirror = false,
            uint samplingMode = 0u,
            uint radius = 0u,
            uint flags = 0u,
            uint mask = 0u,
            bool overlay = false,
            bool grid = false)
        {
            message = null;
            // Handle 0 is treated as no texture and rejected before any native work.
            if (cachedTexture == 0u
                || surface == IntPtr.Zero
                || surfaceWidth <= 0
                || surfaceHeight <= 0
                || destinationRectangle.Width <= 0f
                || destinationRectangle.Height <= 0f)
            {
                return false;
            }

            if (!IsAvailable(out message))
            {
                return false;
            }

            // Sequence stays at zero here. ApplyColorMap with no map fills the colour-map fields
            // and arrays with their defaults.
            AdjustmentParameters parameters = default(AdjustmentParameters);
            ApplyColorMap(ref parameters, null);
            parameters.BlockCount = (uint)surfaceWidth;
            parameters.TargetHeight = (uint)surfaceHeight;
            parameters.OffsetX = destinationRectangle.X;
            parameters.OffsetY = destinationRectangle.Y;
            parameters.Width = destinationRectangle.Width;
            parameters.Height = destinationRectangle.Height;
            parameters.MirrorFlag = mirror ? 1u : 0u;
            parameters.SamplingMode = samplingMode;
            parameters.Radius = radius;
            parameters.Flags = flags;
            // As in the other surface paths, only the low two mask bits are sent.
            parameters.Mask = mask & 3u;
            parameters.OverlayFlag = overlay ? 1u : 0u;
            parameters.GridFlag = grid ? 1u : 0u;

            StringBuilder nativeMessage = new StringBuilder(1024);
            int result;
            // Held only around the native call. The result status is read after the lock is
            // released.
            lock (s_callLock)
            {
                result = DmscPresentCachedAdjustedTexture(
                    s_processor,
                    cachedTexture,
                    surface,
                    ref parameters,
                    nativeMessage,
                    nativeMessage.Capacity);
            }

            if (result != ResultSuccess)
            {
                message = nativeMessage.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when the handle is zero or the processor is not initialized. The native
        /// status is discarded.
        /// </summary>
        public static void ReleaseCachedTexture(uint cachedTexture)
        {
            if (cachedTexture == 0u || s_processor == IntPtr.Zero || !s_available) return;
            lock (s_callLock)
            {
                DmscReleaseCachedAdjustedTexture(s_processor, cachedTexture);
            }
        }

        /// <summary>
        /// Computes a histogram of a cached native texture over a region and returns the bins plus
        /// two counters. It returns true only when both counters come back positive.
        /// </summary>
        public static bool ComputeCachedHistogram(
            uint cachedTexture,
            Rectangle region,
            out uint[] histogram,
            out int luma,
            out int peakCount,
            out string message)
        {
            histogram = null;
            luma = 0;
            peakCount = 0;
            message = null;
            // A zero texture handle returns false with a null message. IsAvailable may still
            // create the processor on the next line.
            if (cachedTexture == 0u) return false;
            if (!IsAvailable(out message)) return false;

            uint left = 0u;
            uint top = 0u;
            uint right = 0u;
            uint bottom = 0u;
            // An empty region, with width or height of zero or less, sends all four edges as 0 and
            // leaves it to native code to decide what that means.
            if (region.Width > 0 && region.Height > 0)
            {
                // Negative coordinates are clamped to 0 before the uint cast. The region (−10, 5,
                // 100, 50) is sent as left 0, top 5, right 90, bottom 55.
                left = (uint)Math.Max(0, region.Left);
                top = (uint)Math.Max(0, region.Top);
                right = (uint)Math.Max(0, region.Right);
                bottom = (uint)Math.Max(0, region.Bottom);
            }

            // The caller allocates 1024 bins. The [Out] marshalling copies native writes back into
            // this array.
            uint[] values = new uint[1024];
            StringBuilder nativeMessage = new StringBuilder(1024);
            uint nativeLuma;
            uint nativePeak;
            // Only the three loader exceptions are converted to false. Any other exception
            // propagates to the caller.
            try
            {
                int result;
                lock (s_callLock)
                {
                    result = DmscComputeCachedAdjustedHistogram(
                        s_processor,
                        cachedTexture,
                        left,
                        top,
                        right,
                        bottom,
                        values,
                        out nativeLuma,
                        out nativePeak,
                        nativeMessage,
                        nativeMessage.Capacity);
                }
                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    return false;
                }
            }
            catch (DllNotFoundException error)
            {
                message = error.Message;
                return false;
            }
            catch (EntryPointNotFoundException error)
            {
                message = error.Message;
                return false;
            }
            catch (BadImageFormatException error)
            {
                message = error.Message;
                return false;
            }

            // The histogram is handed out even when the counters make the method return false. The
            // checked casts throw OverflowException if a counter exceeds int.MaxValue.
            histogram = values;
            luma = checked((int)nativeLuma);
            peakCount = checked((int)nativePeak);
            // Success requires a positive luma and a positive peak count. A histogram of an
            // all-black region, for example, would return false when luma comes back 0.
            if (luma <= 0)
            {
                return false;
            }

            return peakCount > 0;
        }

        /// <summary>
        /// Does nothing when the surface pointer is zero or the processor is not ready. The native
        /// status is discarded.
        /// </summary>
        public static void ReleasePresentationSurface(IntPtr presentSurface)
        {
            if (presentSurface == IntPtr.Zero || s_processor == IntPtr.Zero || !s_available) return;
            lock (s_callLock)
            {
                DmscReleasePresentationSurface(s_processor, presentSurface);
            }
        }

        /// <summary>
        /// Reads the processor's last YUV result into a bitmap. It does not call IsAvailable, so it
        /// returns false until some earlier call has initialized the processor.
        /// </summary>
        public static bool CaptureLastYuvToBitmap(
            object destination,
            out string message)
        {
            message = null;
            // These early rejections leave message null. Only a native failure fills it.
            if (destination == null || s_processor == IntPtr.Zero || !s_available)
            {
                return false;
            }

            Bitmap destinationBitmap = (Bitmap)destination;
            uint bytesPerPixel;
            // Only 32bpp RGB and 24bpp RGB are accepted here. Any other format maps to 0 and
            // returns false before the bitmap is locked.
            if (destinationBitmap.PixelFormat == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4u;
            }
            else if (destinationBitmap.PixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3u;
            }
            else
            {
                bytesPerPixel = 0u;
            }

            if (bytesPerPixel == 0u)
            {
                return false;
            }

            // The bitmap's full area is locked at its own format, and native code writes rows at
            // the reported stride.
            BitmapData destinationData = destinationBitmap.LockBits(
                new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height),
                ImageLockMode.WriteOnly,
                destinationBitmap.PixelFormat);
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                int result;
                lock (s_callLock)
                {
                    result = DmscCaptureLastYuvToBitmap(
                        s_processor,
                        destinationData.Scan0,
                        destinationData.Stride,
                        bytesPerPixel,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    return false;
                }

                return true;
            }
            finally
            {
                destinationBitmap.UnlockBits(destinationData);
            }
        }

        /// <summary>
        /// Reads back a presentation surface into a bitmap. Unlike CaptureLastYuvToBitmap, it also
        /// accepts Format32bppArgb, at 4 bytes per pixel.
        /// </summary>
        public static bool CaptureLastPresentedSurfaceToBitmap(
            IntPtr presentSurface,
            object destination,
            out string message)
        {
            message = null;
            if (presentSurface == IntPtr.Zero || destination == null || s_processor == IntPtr.Zero || !s_available)
            {
                return false;
            }

            Bitmap destinationBitmap = (Bitmap)destination;
            uint bytesPerPixel;
            if (destinationBitmap.PixelFormat == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4u;
            }
            else if (destinationBitmap.PixelFormat == PixelFormat.Format32bppArgb)
            {
                bytesPerPixel = 4u;
            }
            else if (destinationBitmap.PixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3u;
            }
            else
            {
                bytesPerPixel = 0u;
            }

            if (bytesPerPixel == 0u)
            {
                return false;
            }

            BitmapData destinationData = destinationBitmap.LockBits(
                new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height),
                ImageLockMode.WriteOnly,
                destinationBitmap.PixelFormat);
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                int result;
                lock (s_callLock)
                {
                    result = DmscCaptureLastYuvPresentedSurfaceToBitmap(
                        s_processor,
                        presentSurface,
                        destinationData.Scan0,
                        destinationData.Stride,
                        bytesPerPixel,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    return false;
                }

                return true;
            }
            finally
            {
                destinationBitmap.UnlockBits(destinationData);
            }
        }

        /// <summary>
        /// Asks native code for a thumbnail at the destination bitmap's own size. renderFlags is
        /// cut to its low two bits, and the two booleans are sent as 1 or 0.
        /// </summary>
        public static bool CaptureLastPresentationThumbnailToBitmap(
            object destination,
            uint renderFlags,
            bool controlsDisabled,
            bool returnStaticPreviewWhilePlaying,
            out string message)
        {
            message = null;
            if (destination == null || s_processor == IntPtr.Zero || !s_available)
            {
                return false;
            }

            Bitmap destinationBitmap = (Bitmap)destination;
            uint bytesPerPixel;
            if (destinationBitmap.PixelFormat == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4u;
            }
            else if (destinationBitmap.PixelFormat == PixelFormat.Format32bppArgb)
            {
                bytesPerPixel = 4u;
            }
            else if (destinationBitmap.PixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3u;
            }
            else
            {
                bytesPerPixel = 0u;
            }

            // A bitmap with no pixels is rejected along with unsupported formats, before LockBits
            // is called.
            if (bytesPerPixel == 0u || destinationBitmap.Width <= 0 || destinationBitmap.Height <= 0)
            {
                return false;
            }

            BitmapData destinationData = destinationBitmap.LockBits(
                new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height),
                ImageLockMode.WriteOnly,
                destinationBitmap.PixelFormat);
            try
            {
                StringBuilder nativeMessage = new StringBuilder(1024);
                int result;
                lock (s_callLock)
                {
                    // The unsigned width and height come from the bitmap after the positive-size
                    // check, so the casts cannot wrap.
                    result = DmscCaptureLastPresentationThumbnailToBitmap(
                        s_processor,
                        (uint)destinationBitmap.Width,
                        (uint)destinationBitmap.Height,
                        destinationData.Scan0,
                        destinationData.Stride,
                        bytesPerPixel,
                        renderFlags & 3u,
                        controlsDisabled ? 1u : 0u,
                        returnStaticPreviewWhilePlaying ? 1u : 0u,
                        nativeMessage,
                        nativeMessage.Capacity);
                }

                if (result != ResultSuccess)
                {
                    message = nativeMessage.ToString();
                    return false;
                }

                return true;
            }
            finally
            {
                destinationBitmap.UnlockBits(destinationData);
            }
        }

        /// <summary>
        /// Builds the native YUV layout descriptor from the frame and its parsed header. It throws
        /// ArgumentException with a resource-named parameter when the header parse fails.
        /// </summary>
        private static YuvFrameDescriptor CreateContract(AnimatedImagePanel.DeviceState frame, int requiredSize, uint bytesPerPixel, uint interpolation = 0u)
        {
            ImageInfo info;
            string error;
            if (!ImageInfo.TryParseHeader(frame, out info, out error))
            {
                throw new ArgumentException(error, LookupText(243498));
            }

            // Fills a 3×3 colour matrix in row-major order, at index row×3+column. Row 1, column 2
            // lands at index 5. The nine ints match the ByValArray size of ColorMatrix.
            int[] matrix = new int[9];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    matrix[row * 3 + column] = App.Imaging4.YuvConverter.GetCoefficient(frame.ColorMatrix, row, column);
                }
            }

            // The requiredSize and bytes per pixel chosen by the caller are stored alongside the
            // header-derived offsets and strides. Depth is fixed at 1.
            YuvFrameDescriptor contract = default(YuvFrameDescriptor);
            contract.Width = (uint)frame.Width;
            contract.Height = (uint)frame.Height;
            contract.Format = (uint)frame.Format;
            contract.DataSize = (uint)requiredSize;
            contract.BytesPerPixel = bytesPerPixel;
            contract.Interpolation = interpolation;
            contract.Depth = 1u;
            contract.EndOffset = (uint)info.GetEnd();
            contract.OuterOffset = (uint)info.GetOuter();
            contract.OffsetY = (uint)info.GetLead();
            contract.SpanStride = (uint)info.GetSpan();
            contract.StrideY = (uint)info.GetTrail();
            contract.BaseOffset = (uint)info.GetBaseValue();
            contract.StrideV = (uint)info.GetInner();
            contract.BitsPerSample = (uint)info.GetLimit();
            contract.ColorMatrix = matrix;
            return contract;
        }

        /// <summary>
        /// Parses the same header as CreateContract and returns the size it reports. The Process*
        /// methods compare this against the source length and pass it on as DataSize.
        /// </summary>
        private static int GetRequiredSize(AnimatedImagePanel.DeviceState frame)
        {
            ImageInfo info;
            string error;
            if (!ImageInfo.TryParseHeader(frame, out info, out error))
            {
                throw new ArgumentException(error, LookupText(243498));
            }

            return info.GetMiddle();
        }

        /// <summary>
        /// Copies the managed adjustments onto the native struct one field at a time, clamping each
        /// value to a fixed range. Each native field takes the source getter on its own line, so
        /// the pairing follows the code rather than the field names. Unsupported input returns the
        /// zeroed struct.
        /// </summary>
        private static ImageAdjustments CreateAdjustments(object value)
        {
            ImageAdjustments adjustments = default(ImageAdjustments);
            if (!GuidedFilter.IsSupportedValue(value))
            {
                return adjustments;
            }

            ImageProcessing.ImageAdjustments source = (ImageProcessing.ImageAdjustments)value;
            // ValidFlag 1 marks the struct as populated. The zeroed default that callers use for
            // missing adjustments has 0 here.
            adjustments.ValidFlag = 1u;
            adjustments.SharpenFlag = ImageProcessing.ImageAdjustments.HasAutoLevels(source) ? 1u : 0u;
            adjustments.DenoiseFlag = ImageProcessing.ImageAdjustments.HasClipHighlights(source) ? 1u : 0u;
            adjustments.GammaFlag = ImageProcessing.ImageAdjustments.HasDenoise(source) ? 1u : 0u;
            adjustments.Exposure = (float)ImageProcessing.ImageAdjustments.Clamp01(source.GetLumaRed());
            adjustments.CurveBlend = (float)ImageProcessing.ImageAdjustments.Clamp01(source.GetLumaGreen());
            // CurveBlend is kept above Exposure by at least 1e-6. Exposure 0.5 with CurveBlend 0.3
            // becomes 0.500001.
            if (adjustments.CurveBlend <= adjustments.Exposure + 1e-06f)
            {
                adjustments.CurveBlend = adjustments.Exposure + 1e-06f;
            }

            adjustments.RedGain = (float)Math.Max(0d, source.RedGain);
            adjustments.GreenGain = (float)Math.Max(0d, source.GreenGain);
            adjustments.BlueGain = (float)Math.Max(0d, source.BlueGain);
            // A gamma of 1e-6 or less, including zero and negatives, is replaced by 1.
            adjustments.Gamma = source.Gamma > 1e-06f ? source.Gamma : 1f;
            adjustments.CurveMode = source.GetNoiseLevel() == 1 ? 1u : 0u;
            object curveTable = source.GetCurveTable();
            adjustments.CurveLength = (uint)(curveTable == null ? 0 : ((Array)curveTable).Length);
            // If the bit-size helper returns 0 or less, the maximum defaults to 65535.
            adjustments.CurveMaxValue = (float)ImageProcessing.ImageAdjustments.MaxValueForBits(source.GetCurveSize());
            if (adjustments.CurveMaxValue <= 0f)
            {
                adjustments.CurveMaxValue = 65535f;
            }

            adjustments.ClampFlag = source.GetSharpenEnabled() ? 1u : 0u;
            // Each value is clamped between a minimum and a maximum. For example, a sharpen
            // threshold of 10 sends Saturation 5, and 0.1 sends 0.25.
            adjustments.Brightness = Math.Max(0f, Math.Min(5000f, source.GetSharpenAmount()));
            adjustments.Saturation = Math.Max(0.25f, Math.Min(5f, source.GetSharpenThreshold()));
            adjustments.Contrast = Math.Max(0.25f, Math.Min(5f, source.GetEdgeStrength()));
            adjustments.HueSteps = (uint)Math.Max(1, Math.Min(100, source.GetEdgeRadius()));
            adjustments.ShadowLift = Math.Max(0f, Math.Min(100f, source.GetSaturation()));
            adjustments.Midtone = Math.Max(0f, Math.Min(200f, source.GetHueShift()));
            adjustments.Highlight = Math.Max(0f, Math.Min(5f, source.GetContrast()));
            // The low limit is clamped to the range 0 to 0.999 so that the high value, which is at
            // least the low limit plus 0.001, can stay at or below 1.
            float lowLimit = Math.Max(0f, Math.Min(0.999f, source.GetBrightness()));
            // When the vignette mask is End, TemperatureLow comes from the clamped vignette
            // strength instead of the low limit.
            adjustments.TemperatureLow = source.GetVignetteMask() == da.AnchorSide.End
                ? Math.Max(0f, Math.Min(1f, source.GetVignetteStrength()))
                : lowLimit;
            // Example: brightness 0.999 and exposure 0.5 give Max(1.0, 0.5) = 1.0, so the high
            // value never drops below the low limit.
            adjustments.TemperatureHigh = Math.Max(lowLimit + 0.001f, Math.Min(1f, source.GetExposure()));
            adjustments.FilterEnabled = source.GetGrayscale() ? 1u : 0u;
            // The integer fields that follow are clamped the same way before the uint cast, so
            // negative inputs become their lower bound rather than wrapping.
            adjustments.LutSize = (uint)Math.Max(0, Math.Min(256, source.GetBlurRadius()));
            adjustments.LutPointCount = (uint)Math.Max(0, Math.Min(256, source.GetBlurPasses()));
            adjustments.LutFormat = (uint)Math.Max(0, Math.Min(2, (int)source.GetLutPalette()));
            adjustments.KernelRadius = (uint)Math.Max(0, Math.Min(100, source.GetLutSize()));
            adjustments.KernelWidth = (uint)Math.Max(1, Math.Min(1024, source.GetLutOffset()));
            adjustments.Sigma = Math.Max(0.1f, Math.Min(4f, source.GetLutScale()));
            adjustments.BlurSteps = (uint)Math.Max(0, Math.Min(256, source.GetBorderWidth()));
            adjustments.BlurRadius = (uint)Math.Max(0, Math.Min(256, source.GetBorderStyle()));
            adjustments.DitherMode = (uint)Math.Max(0, Math.Min(2, (int)source.GetMetadataBlock()));
            adjustments.OutputMode = (uint)Math.Max(0, Math.Min(100, source.GetTileWidth()));
            adjustments.BitDepth = (uint)Math.Max(1, Math.Min(1024, source.GetTileHeight()));
            adjustments.MinLuma = Math.Max(0.1f, Math.Min(4f, source.GetScaleX()));
            adjustments.MaxLuma = Math.Max(0.1f, Math.Min(4f, source.GetJpegQuality()));
            adjustments.ChromaIntensity = (uint)Math.Max(0, Math.Min(255, source.GetPngLevel()));
            adjustments.EdgeRadius = (uint)Math.Max(1, Math.Min(255, source.GetThreadCount()));
            adjustments.PrecisionLevel = (uint)Math.Max(0, Math.Min(2047, source.GetPassCount()));
            adjustments.NoiseLevel = (uint)Math.Max(0, Math.Min(255, source.GetSeedValue()));
            adjustments.GridSize = (uint)Math.Max(1, Math.Min(255, source.GetFrameIndex()));
            adjustments.MaxRadius = (uint)Math.Max(0, Math.Min(2047, source.GetFrameCount()));
            adjustments.MinRadius = (uint)Math.Max(0, Math.Min(999, source.GetChannelOrder()));
            adjustments.Smoothness = (uint)Math.Max(1, Math.Min(1000, source.GetBitDepth()));
            adjustments.SharpenAmount = (uint)Math.Max(0, Math.Min(100, source.GetMaxWidth()));
            adjustments.TileCount = (uint)Math.Max(0, Math.Min(100, source.GetMaxHeight()));
            adjustments.ThresholdLevel = (uint)Math.Max(0, Math.Min(8, source.GetMinWidth()));
            adjustments.SampleCount = (uint)Math.Max(0, Math.Min(2047, source.GetMinHeight()));
            adjustments.AnchorCount = (uint)Math.Max(1, Math.Min(2047, source.GetPixelStride()));
            adjustments.EdgeGain = Math.Max(0f, Math.Min(0.5f, source.GetScaleY()));
            adjustments.CurvePointCount = (uint)Math.Max(0, Math.Min(100, source.GetRotation()));
            adjustments.LevelCount = (uint)Math.Max(0, Math.Min(99, source.GetCropLeft()));
            // BandCount is kept at least one above LevelCount. With a crop left of 99 and a crop
            // top of 50, LevelCount is 99 and BandCount is 100.
            adjustments.BandCount = Math.Max(adjustments.LevelCount + 1u, (uint)Math.Max(1, Math.Min(100, source.GetCropTop())));
            adjustments.StrictMode = source.GetOutputEnabled() ? 1u : 0u;
            adjustments.Attenuation = Math.Max(0f, Math.Min(100f, source.GetOffsetX()));
            adjustments.ShadowWeight = Math.Max(0f, Math.Min(100f, source.GetOffsetY()));
            adjustments.MidWeight = Math.Max(0.8f, Math.Min(4f, source.GetPadding()));
            adjustments.DistanceScale = Math.Max(0.005f, Math.Min(0.08f, source.GetBlendRatio()));
            adjustments.Falloff = Math.Max(0.02f, Math.Min(0.2f, source.GetGammaCurve()));
            adjustments.Rolloff = Math.Max(0f, Math.Min(0.05f, source.GetFalloff()));
            // Each boolean sets its own bit: 1, 2, 4, 8, 16, 64, 128, 256, 512 and 1024, with bit
            // 32 set unconditionally. Flip horizontal plus use cache gives 1 | 256 | 32 = 289.
            adjustments.TransformFlags = (uint)((source.GetFlipHorizontal() ? 1 : 0)
                | (source.GetFlipVertical() ? 2 : 0)
                | (source.GetPreserveAlpha() ? 4 : 0)
                | (source.GetPremultiply() ? 8 : 0)
                | (source.GetClampRange() ? 16 : 0)
                | (source.GetSmoothEdges() ? 64 : 0)
                | (source.GetRoundCorners() ? 128 : 0)
                | (source.GetUseCache() ? 256 : 0)
                | (source.GetParallelExecution() ? 512 : 0)
                | (source.GetProgressSink() == dc.BlendMode.Additive ? 1024 : 0)
                | 32);

            da.AnchorSide vignetteMask = source.GetVignetteMask();
            // Bits 0 and 2 to 6 hold single flags, and bit 1 is left clear. The rest of the word
            // is filled in the next two statements.
            int packed = (source.GetProfileSource() == cz.ChannelValue.Custom ? 1 : 0)
                | (source.GetVignetteEnabled() ? 4 : 0)
                | (source.GetDither() ? 8 : 0)
                | (source.GetInvert() ? 16 : 0)
                | (source.SharpenRadiusLimit5x5 ? 32 : 0)
                | (source.GetEdgeEnabled() ? 64 : 0);
            // The upper-side bit is set for End or Both. The lower-side bit below is set for Start
            // or Both.
            int upperSide = vignetteMask == da.AnchorSide.End || vignetteMask == da.AnchorSide.Both ? 1 : 0;
            // Bit 7 holds the upper side. Bits 8 to 14 hold the tint, rounded and clamped to
            // 0–100, so 42.6 is sent as 43. Bit 15 holds the debug overlay. Bits 16 to 23 hold the
            // noise amount × 100, clamped to 0–150, so 0.5 is sent as 50.
            packed = packed
                | upperSide << 7
                | Math.Max(0, Math.Min(100, (int)Math.Round(source.GetTint()))) << 8
                | (source.GetDebugOverlay() ? 1 : 0) << 15
                | Math.Max(0, Math.Min(150, (int)Math.Round(source.GetNoiseAmount() * 100f))) << 16;
            int lowerSide = vignetteMask == da.AnchorSide.Start || vignetteMask == da.AnchorSide.Both ? 1 : 0;
            // Bit 24 holds the lower side, and the output format is shifted to bit 25. Bits 27 to
            // 31 hold (vignette radius − 3) / 0.2, rounded and clamped to 0–20: radius 4 gives 5,
            // radius 2 gives 0, and radius 8 gives 20.
            adjustments.PackedOptions = (uint)(packed | lowerSide << 24)
                | (uint)source.GetOutputFormat() << 25
                | (uint)(Math.Max(0, Math.Min(20, (int)Math.Round((source.GetVignetteRadius() - 3f) / 0.2f))) << 27);
            return adjustments;
        }

        internal sealed partial class ColorMapSettings
        {
            /// <summary>
            /// Typed object, but ApplyColorMap casts it to RectangleF[]. A null or empty value
            /// means no colour map, so Mode 0 is sent.
            /// </summary>
            public object Regions;
            public Color ClearColor;
            public Color HighlightColor;
            public Color MidColor;
            public float ScaleFactor;
            public float Threshold;

            /// <summary>
            /// Sets the same defaults that ApplyColorMap writes when no map is given, so a settings
            /// object with regions but untouched colours renders like the default.
            /// </summary>
            public ColorMapSettings()
            {
                ClearColor = Color.FromArgb(0, 0, 0, 0);
                HighlightColor = Color.FromArgb(255, 0, 229, 255);
                MidColor = Color.FromArgb(36, 0, 229, 255);
                ScaleFactor = 1f;
                Threshold = 0.14117648f;
                ApplyDefaults(this);
            }

            private static void ApplyDefaults(object settings)
            {
            }
        }

        /// <summary>
        /// Marshalled with the default sequential layout in declaration order. Reordering, adding
        /// or removing a field changes what native code reads, and the layout is tied to the ABI
        /// version IsAvailable checks.
        /// </summary>
        private struct YuvFrameDescriptor
        {
            public uint Width;
            public uint Height;
            public uint Format;
            public uint DataSize;
            public uint BytesPerPixel;
            public uint Interpolation;
            public uint Depth;
            public uint EndOffset;
            public uint OuterOffset;
            public uint OffsetY;
            public uint SpanStride;
            public uint StrideY;
            public uint BaseOffset;
            public uint StrideV;
            public uint BitsPerSample;
            /// <summary>
            /// Nine ints are marshalled inline. The array must hold at least 9 elements, and
            /// CreateContract always allocates exactly 9.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public int[] ColorMatrix;
        }

        /// <summary>
        /// Five doubles in the order native code writes them. Only ApplyStageStats reads them, and
        /// it maps each to the field of the same name.
        /// </summary>
        private struct StageStats
        {
            public double ScaleMs;
            public double PresentMs;
            public double ReadbackMs;
            public double TotalMs;
            public double AdjustMs;
        }

        /// <summary>
        /// Sequential layout that native code reads in declaration order. The four arrays are
        /// inline blocks of 4, 4, 4 and 128 floats, and ApplyColorMap allocates them at those
        /// lengths.
        /// </summary>
        private struct AdjustmentParameters
        {
            public uint BlockCount;
            public uint TargetHeight;
            public float OffsetX;
            public float OffsetY;
            public float Width;
            public float Height;
            public uint MirrorFlag;
            public uint SamplingMode;
            public uint Radius;
            public uint Flags;
            public uint Mask;
            public uint OverlayFlag;
            public uint GridFlag;
            public uint Sequence;
            public uint Mode;
            public float ScaleFactor;
            public float Gamma;
            /// <summary>
            /// Nothing in this class assigns Reserved3, so it goes to native code as 0.
            /// </summary>
            public uint Reserved3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] ShadowRgba;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] HighlightRgba;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] MidRgba;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public float[] LutTable;
        }

        /// <summary>
        /// Sequential layout. The two RGB paths set only Width and Height and leave Depth and
        /// Channels at 0.
        /// </summary>
        private struct RgbFrameDescriptor
        {
            public uint Width;
            public uint Height;
            public uint Depth;
            public uint Channels;
        }

        /// <summary>
        /// The marshalled order is this declaration order, not the assignment order in
        /// CreateAdjustments. For example, Highlight sits after PackedOptions here, so fields must
        /// be moved only together with the native definition.
        /// </summary>
        private struct ImageAdjustments
        {
            public uint ValidFlag;
            public uint SharpenFlag;
            public uint DenoiseFlag;
            public uint GammaFlag;
            public float Exposure;
            public float CurveBlend;
            public float RedGain;
            public float GreenGain;
            public float BlueGain;
            public float Gamma;
            public uint CurveMode;
            public uint CurveLength;
            public float CurveMaxValue;
            public uint ClampFlag;
            public float Brightness;
            public float Saturation;
            public float Contrast;
            public uint HueSteps;
            public float ShadowLift;
            public float Midtone;
            public uint StrictMode;
            public float Attenuation;
            public float ShadowWeight;
            public float MidWeight;
            public float DistanceScale;
            public float Falloff;
            public float Rolloff;
            public uint TransformFlags;
            public uint PackedOptions;
            public float Highlight;
            public float TemperatureLow;
            public float TemperatureHigh;
            public uint FilterEnabled;
            public uint LutSize;
            public uint LutPointCount;
            public uint LutFormat;
            public uint KernelRadius;
            public uint KernelWidth;
            public float Sigma;
            public uint BlurSteps;
            public uint BlurRadius;
            public uint DitherMode;
            public uint OutputMode;
            public uint BitDepth;
            public float MinLuma;
            public float MaxLuma;
            public uint ChromaIntensity;
            public uint EdgeRadius;
            public uint PrecisionLevel;
            public uint NoiseLevel;
            public uint GridSize;
            public uint MaxRadius;
            public uint MinRadius;
            public uint Smoothness;
            public uint SharpenAmount;
            public uint TileCount;
            public uint ThresholdLevel;
            public uint SampleCount;
            public uint AnchorCount;
            public float EdgeGain;
            public uint CurvePointCount;
            public uint LevelCount;
            public uint BandCount;
        }
    }
}
