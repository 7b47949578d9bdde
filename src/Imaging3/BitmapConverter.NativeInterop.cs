using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using ImageFilters2;
using PixelScope2;

namespace Imaging3
{
    /// <summary>
    /// The raw-processing entry points of the native processor library that PixelScopeInterop
    /// loads; the processor handle and the call lock are PixelScopeInterop's.
    /// </summary>
    internal static partial class BitmapConverter
    {
        /// <summary>
        /// Every entry point below binds to this file name. The library is resolved on the first
        /// call into one of them, not when the class loads, so a wrong name only shows up as an
        /// exception at that call.
        /// </summary>
        private const string NativeLibrary = "PixelScope.Native.dll";

        /// <summary>
        /// Each entry point returns an int status and writes text into message, up to messageLength
        /// characters, so the StringBuilder passed must have at least that capacity. Arrays of
        /// ushort, float, byte and uint are blittable, so they are pinned and passed as pointers
        /// for the duration of the call only.
        /// </summary>
        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscPreprocessRawTo14(IntPtr processor, ushort[] raw, ref OcrHandle state, [Out] ushort[] output, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawWithStats(IntPtr processor, ushort[] raw, ref OcrHandle state, ref OcrBuffer source, [Out] ushort[] output, ref ProcessStats stats, StringBuilder message, int messageLength);

        /// <summary>
        /// The tone curve goes by pointer, so toneCurveLength is the only size the native side
        /// gets. It must not exceed toneCurve.Length.
        /// </summary>
        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawWithToneCurveStats(IntPtr processor, ushort[] raw, ref OcrHandle state, ref OcrBuffer source, ushort[] toneCurve, uint toneCurveLength, [Out] ushort[] output, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawToRgb888HistogramStats(IntPtr processor, ushort[] raw, ref OcrHandle state, ref OcrBuffer source, ushort[] toneCurve, uint toneCurveLength, [Out] byte[] rgb, [Out] uint[] histogram, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawSimpleToRgb888HistogramStats(IntPtr processor, ushort[] raw, ref OcrHandle state, ushort[] toneCurve, uint toneCurveLength, [Out] byte[] rgb, [Out] uint[] histogram, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawSimpleToAdjustedRgb888Stats(IntPtr processor, ushort[] raw, ref OcrHandle state, ushort[] toneCurve, uint toneCurveLength, ref AdjustmentParams adjustment, [Out] byte[] rgb, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawAdvanceDcbVngAdjustedRgb888(IntPtr processor, ushort[] raw, ref OcrHandle state, ref AdvanceDcbParams advance, ushort[] toneCurve, uint toneCurveLength, ref AdjustmentParams adjustment, [Out] byte[] rgb, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessAdvanceDcbVngAdjustedRgb888(IntPtr processor, float[] planes, ref AdvanceDcbParams advance, ushort[] toneCurve, uint toneCurveLength, ref AdjustmentParams adjustment, [Out] byte[] rgb, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawToAdjustedRgb888Stats(IntPtr processor, ushort[] raw, ref OcrHandle state, ref OcrBuffer source, ushort[] toneCurve, uint toneCurveLength, ref AdjustmentParams adjustment, [Out] byte[] rgb, ref ProcessStats stats, StringBuilder message, int messageLength);

        /// <summary>
        /// surface is passed as a raw handle and is neither marshalled nor owned here. lookup and
        /// lookupLength follow the same length rule as the tone curve.
        /// </summary>
        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawSimpleToSurface(IntPtr processor, ushort[] raw, ref OcrHandle state, IntPtr surface, ref ParameterBlock parameters, ushort[] lookup, uint lookupLength, ref AdjustmentParams adjustment, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawAdvanceDcbVngToSurface(IntPtr processor, ushort[] raw, ref OcrHandle state, ref AdvanceDcbParams advance, IntPtr surface, ref ParameterBlock parameters, ushort[] lookup, uint lookupLength, ref AdjustmentParams adjustment, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessAdvanceDcbVngToSurface(IntPtr processor, float[] samples, ref AdvanceDcbParams advance, IntPtr surface, ref ParameterBlock parameters, ushort[] lookup, uint lookupLength, ref AdjustmentParams adjustment, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawToSurface(IntPtr processor, ushort[] raw, ref OcrHandle state, ref OcrBuffer source, IntPtr surface, ref ParameterBlock parameters, ushort[] lookup, uint lookupLength, ref AdjustmentParams adjustment, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDecodedRawPreviewToSurface(IntPtr processor, ushort[] raw, ref OcrHandle state, uint mosaic, uint secondaryExtent, IntPtr surface, ref ParameterBlock parameters, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDcbAtlas(IntPtr processor, float[] samples, ref ConvertParams parameters, [Out] float[] output, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessVng4Debug(IntPtr processor, float[] samples, ref ShortConvertParams parameters, [Out] float[] output, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessDcbVngFinalRgb888(IntPtr processor, float[] first, float[] second, float[] weights, uint width, uint height, ushort[] curve, uint curveLength, [Out] byte[] rgb, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessAdvanceDcbVngRgb888(IntPtr processor, float[] samples, ref AdvanceDcbParams parameters, ushort[] curve, uint curveLength, [Out] byte[] rgb, [Out] float[] firstPlane, [Out] float[] secondPlane, [Out] float[] weightPlane, ref ProcessStats stats, StringBuilder message, int messageLength);

        /// <summary>
        /// This writes straight into bitmap memory at bitmapData, stride bytes per row, so the
        /// bitmap must stay locked until the call returns.
        /// </summary>
        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscProcessAdvanceDcbVngBgrx8888(IntPtr processor, float[] samples, ref AdvanceDcbParams parameters, ushort[] curve, uint curveLength, IntPtr bitmapData, int stride, ref ProcessStats stats, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscPresentCachedAdjustedTexture(IntPtr processor, uint cachedTexture, IntPtr presentSurface, ref ParameterBlock parameters, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscReleaseCachedAdjustedTexture(IntPtr processor, uint cachedTexture);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscReleasePresentationSurface(IntPtr processor, IntPtr presentSurface);

        /// <summary>
        /// stride is an int because it is negative for a bottom-up bitmap.
        /// </summary>
        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscCaptureLastYuvPresentedSurfaceToBitmap(IntPtr processor, IntPtr presentSurface, IntPtr bitmapData, int stride, uint bytesPerPixel, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscCaptureLastPresentationThumbnailToBitmap(IntPtr processor, uint width, uint height, IntPtr bitmapData, int stride, uint bytesPerPixel, uint renderFlags, uint controlsDisabled, uint returnStaticPreviewWhilePlaying, StringBuilder message, int messageLength);

        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DmscGetLastYuvStageStats(IntPtr processor, out YuvStageStats stats);

        /// <summary>
        /// The processor of PixelScopeInterop, taken once it has loaded; isBusy tells that it is
        /// usable.
        /// </summary>
        private static IntPtr nativeHandle;
        /// <summary>
        /// Only TryInitialize sets this to true and only ReleaseProcessor sets it to false, each
        /// time together with nativeHandle.
        /// </summary>
        private static bool isBusy;
        private static readonly object stateLock;
        /// <summary>
        /// TryInitialize and ReleaseProcessor write nativeHandle and isBusy only under this lock,
        /// so code that holds it sees the pair in step.
        /// </summary>
        private static readonly object lockObject;

        /// <summary>
        /// A thread-static field starts null on every thread. Each thread therefore has its own
        /// builder and float buffer and must create them on first use.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder threadBuilder;
        [ThreadStatic]
        private static float[] threadFloatBuffer;

        private static ushort[] cachedRampTable;
        private static int cachedRampSize;
        private static ushort[] cachedCurveTable;
        private static int cachedCurveSize;
        private static float cachedCurveParam;
        private static ushort[] cachedBuffer;
        private static ushort[] cachedBufferSource;
        private static int cachedBufferParamA;
        private static int cachedBufferParamB;

        /// <summary>
        /// The managed name differs from the export. The method can be renamed, but the EntryPoint
        /// string must stay the native name.
        /// </summary>
        [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DmscComputeCachedAdjustedHistogram")]
        private static extern int ComputeCachedAdjustedHistogram(IntPtr processor, uint cachedTexture, uint left, uint top, uint right, uint bottom, [Out] uint[] histogram, out uint luma, out uint peakCount, StringBuilder message, int messageLength);

        private static bool TryInitialize(out string error)
        {
            // On failure, error carries the loader's text and the handle and flag keep their
            // earlier values.
            if (!PixelScopeInterop.TryLoadNativeLibrary(out error))
                return false;
            lock (lockObject)
            {
                // The processor is only requested once the library has loaded. Handle and flag
                // change together inside the lock.
                nativeHandle = PixelScopeInterop.GetProcessor();
                isBusy = true;
            }
            return true;
        }

        /// <summary>Drops this class's hold on the processor.</summary>
        internal static void ReleaseProcessor()
        {
            // The processor belongs to PixelScopeInterop and is not freed here. Only this class's
            // copy of the handle is cleared.
            lock (lockObject)
            {
                isBusy = false;
                nativeHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The 14-bit preprocess of samples at the given depth.
        /// </summary>
        private static bool TryProcess(FilterPanel.DecodeRequest request, ushort[] samples, int bitDepth, out ushort[] output, out BitmapResult result, out string error)
        {
            // In this class RawWidth carries the bit depth (see sourceMax and Index03). The
            // request is changed in place, so the caller's request keeps the new depth after the
            // call.
            request.RawWidth = bitDepth;
            return RunRawPreprocess(request, samples, out output, out result, out error);
        }

        /// <summary>
        /// Levels the raw samples into the 0..65535 float plane that the native DCB/VNG routines
        /// take: the channel black level (RawImage) taken off and the channel gain (ColorMatrix, 1024
        /// = 1.0) applied, one pixel at a time.
        /// </summary>
        private static object ApplyBufferOperation(FilterPanel.DecodeRequest request, object rawData, int count)
        {
            // One gain per channel comes from ColorMatrix, with 1024 passed as the default for an
            // entry that ReadOrDefault does not supply.
            uint[] gains = new uint[4];
            for (int channel = 0; channel < gains.Length; channel++)
                gains[channel] = (uint)ReadOrDefault(request.ColorMatrix, channel, 1024);
            RawDecoder decoder = new RawDecoder();
            decoder.config = request;
            decoder.decodedRaw = (ushort[])rawData;
            decoder.rawData = GetScratchFloats(count);
            // The depth is clamped to 1..16 before the shift. 12 gives 4095, 14 gives 16383, 0 or
            // less gives 1, and anything above 16 gives 65535.
            decoder.sourceMax = (1 << MaxInt(1, MinInt(16, request.RawWidth))) - 1;
            decoder.blackLevel = request.RawImage;
            decoder.whiteGain = gains;
            // Each index writes only rawData[i], so the pixels run in parallel without locking.
            // count must not exceed the length of decodedRaw or of the scratch array.
            Parallel.For(0, count, decoder.ProcessPixel);
            return decoder.rawData;
        }

        /// <summary>The processing state the native routines read: size, depth, layout and levels.</summary>
        private static OcrHandle OpenOcrHandle(FilterPanel.DecodeRequest request)
        {
            OcrHandle state = default(OcrHandle);
            // RawHeight is the row length here, as in ProcessPixel, where column = i % RawHeight.
            state.Index01 = (uint)request.RawHeight;
            state.Index02 = (uint)request.TopMargin;
            state.Index03 = (uint)request.RawWidth;
            state.Index04 = (uint)request.ColorCount;
            // These are four per-channel black levels from RawImage entries 0..3, with 0 passed as
            // the fallback.
            state.Index05 = (uint)ReadClampedChar(request.RawImage, 0, 0);
            state.Index06 = (uint)ReadClampedChar(request.RawImage, 1, 0);
            state.Index07 = (uint)ReadClampedChar(request.RawImage, 2, 0);
            state.Index08 = (uint)ReadClampedChar(request.RawImage, 3, 0);
            // The fallback is the full scale of the clamped depth, so 14 bits gives 16383.
            // Index10..12 fall back to Index09, so a CurveTable that supplies only its first entry
            // sets all four channels alike.
            state.Index09 = (uint)ReadOrDefault(request.CurveTable, 0, (1 << MaxInt(1, MinInt(16, request.RawWidth))) - 1);
            state.Index10 = (uint)ReadOrDefault(request.CurveTable, 1, (int)state.Index09);
            state.Index11 = (uint)ReadOrDefault(request.CurveTable, 2, (int)state.Index09);
            state.Index12 = (uint)ReadOrDefault(request.CurveTable, 3, (int)state.Index09);
            return state;
        }

        /// <summary>The source description of the native routines: size, the processing depth, layout and modes.</summary>
        private static OcrBuffer BuildProcessorParams(FilterPanel.DecodeRequest request, int bitDepth)
        {
            // Register07 onward are left zero. Register03 takes bitDepth where OpenOcrHandle's
            // Index03 takes RawWidth, and after TryProcess the two agree.
            OcrBuffer source = default(OcrBuffer);
            source.Register01 = (uint)request.RawHeight;
            source.Register02 = (uint)request.TopMargin;
            source.Register03 = (uint)bitDepth;
            source.Register04 = (uint)request.ColorCount;
            source.Register05 = (uint)request.Profile;
            source.Register06 = (uint)request.Exif;
            return source;
        }

        /// <summary>
        /// The statistics stay zero and IsComplete stays false, so BuildReport on a fresh result
        /// takes the short branch.
        /// </summary>
        private static BitmapResult CreateResult(FilterPanel.DecodeRequest request, int bitDepth, object title)
        {
            BitmapResult result = new BitmapResult();
            result.Columns = request.RawHeight;
            result.Rows = request.TopMargin;
            result.Pages = request.ColorCount;
            result.Offset = bitDepth;
            result.Title = title;
            return result;
        }

        /// <summary>A tone table that is all zero counts as absent.</summary>
        private static bool CheckFlagBit(ushort[] table, int bits)
        {
            // An empty table also counts as absent, and bits is not read.
            for (int index = 0; index < table.Length; index++)
            {
                if (table[index] != 0)
                    return false;
            }
            return true;
        }

        private static uint MapSwitchCode(int code) => (uint)code;
        private static uint DecodeBitMask(byte value, int shift) => (uint)value << shift;
        private static int MaxInt(int a, int b) => Math.Max(a, b);
        private static int MinInt(int a, int b) => Math.Min(a, b);
        private static long MaxLong(long a, long b) => Math.Max(a, b);
        private static long MinLong(long a, long b) => Math.Min(a, b);
        private static float MaxSingle(float a, float b) => Math.Max(a, b);
        private static float MinSingle(float a, float b) => Math.Min(a, b);
        private static uint MaxUnsigned(uint a, uint b) => Math.Max(a, b);
        private static float AbsoluteSingle(float value) => Math.Abs(value);
        /// <summary>
        /// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private static double RoundDouble(double value) => Math.Round(value);
        private static double PowerDouble(double value, double exponent) => Math.Pow(value, exponent);
        private static bool IsBlankText(object text) => string.IsNullOrWhiteSpace((string)text);
        private static void SetBuilderLength(object builder, int length) => ((StringBuilder)builder).Length = length;
        private static Color MakeArgbColor(int alpha, int red, int green, int blue) => Color.FromArgb(alpha, red, green, blue);
        private static Color ArgbColorRgb(int red, int green, int blue) => Color.FromArgb(red, green, blue);
        private static Color GrayColor() => Color.Gray;
        private static int GetImageWidth(object image) => ((Image)image).Width;
        private static int GetImageHeight(object image) => ((Image)image).Height;
        private static PixelFormat GetImagePixelFormat(object image) => ((Image)image).PixelFormat;
        /// <summary>
        /// Every LockBits must be paired with UnlockBitmapBits on the same bitmap, or the bitmap
        /// stays locked.
        /// </summary>
        private static object LockBitmapBits(object bitmap, Rectangle rect, ImageLockMode mode, PixelFormat format) => ((Bitmap)bitmap).LockBits(rect, mode, format);
        private static void UnlockBitmapBits(object bitmap, object data) => ((Bitmap)bitmap).UnlockBits((BitmapData)data);
        private static IntPtr GetBitmapDataScan0(object data) => ((BitmapData)data).Scan0;
        private static int GetBitmapDataStride(object data) => ((BitmapData)data).Stride;
        private static IntPtr AddIntPtr(IntPtr pointer, int offset) => pointer + offset;
        /// <summary>
        /// Only the managed side is range-checked. length bytes are written at destination with no
        /// check on its size.
        /// </summary>
        private static void CopyBytesToUnmanaged(object source, int index, IntPtr destination, int length) => Marshal.Copy((byte[])source, index, destination, length);

        private static void OnResultCreated(object result) { }
        private static void OnCallbackHolderCreated(object holder) { }
        private static void OnRawDecoderCreated(object decoder) { }
        private static void OnRgb8BufferCreated(object buffer) { }
        private static void OnRgb16BufferCreated(object buffer) { }
    }
}
