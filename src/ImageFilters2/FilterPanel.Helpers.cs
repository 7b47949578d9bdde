using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AForge.Imaging;
using Imaging7;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    /// <summary>
    /// The short helpers the other pieces call: control access, text, files, memory, timing and
    /// number conversions.
    /// </summary>
    public partial class FilterPanel : DockContent
    {
        // Texts.
        [MethodImpl(MethodImplOptions.NoInlining)] private static object pnz(int id) { return ir.ResourceStrings.agwv(id); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetString(int id) { return ir.ResourceStrings.agwv(id); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string LoadString(int id) { return ir.ResourceStrings.agwv(id); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object ResolveString(int id) { return ir.ResourceStrings.agwv(id); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetText(int id) { return ir.ResourceStrings.agwv(id); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string Localize(object text) { return Localization.CultureSettings.ResolveCultureName(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object TranslateText(object text) { return Localize(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string ToText(object text) { return Localize(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string ReadString(string text) { return Localize(text); }
        /// <summary>
        /// The format must be a string: another type throws InvalidCastException, and null throws
        /// ArgumentNullException. Formatting uses the current culture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static object FormatOneArg(object format, object argument) { return string.Format((string)format, argument); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object FormatTwoArgs(object format, object first, object second) { return string.Format((string)format, first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object FormatThreeArgs(object format, object first, object second, object third) { return string.Format((string)format, first, second, third); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object FormatText(object format, object argument) { return string.Format((string)format, argument); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string FormatOne(object format, object argument) { return string.Format((string)format, argument); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string FormatTwo(object format, object first, object second) { return string.Format((string)format, first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string FormatThree(object format, object first, object second, object third) { return string.Format((string)format, first, second, third); }
        /// <summary>
        /// arguments must be an object[]. A format item past its length, such as {1} with one
        /// argument, throws FormatException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static string FormatMany(object format, object arguments) { return string.Format((string)format, (object[])arguments); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object FormatTextArgs(object format, object arguments) { return string.Format((string)format, (object[])arguments); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string FormatTextWithArgs(object format, object arguments) { return string.Format((string)format, (object[])arguments); }
        /// <summary>
        /// Concat treats null as empty and calls ToString on the other arguments, so null followed
        /// by "a" gives "a".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static string AppendText(object first, object second) { return string.Concat(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string CombineText(object first, object second) { return string.Concat(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string ConcatText(object first, object second, object third) { return string.Concat(first, second, third); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string ConcatAll(string[] parts) { return string.Concat(parts); }
        /// <summary>
        /// A null or empty oldValue throws, and a null newValue removes every match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static string ReplaceText(object text, object oldValue, object newValue) { return ((string)text).Replace((string)oldValue, (string)newValue); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetNewLine() { return Environment.NewLine; }
        /// <summary>
        /// A null result throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static string DescribeResult(object result) { return result.ToString(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsEmpty(object text) { return string.IsNullOrEmpty((string)text); }
        /// <summary>
        /// IsBlank is true for whitespace such as "   ", where IsEmpty and the two null-or-empty
        /// checks are false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsBlank(object text) { return string.IsNullOrWhiteSpace((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsNullOrEmpty(object text) { return string.IsNullOrEmpty((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsNullOrEmptyText(object text) { return string.IsNullOrEmpty((string)text); }
        /// <summary>
        /// The comparison is ordinal and case-sensitive, and two nulls count as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool TextEquals(object first, object second) { return string.Equals((string)first, (string)second); }
        /// <summary>
        /// int.Parse uses the current culture and throws FormatException for text like "12.5" and
        /// OverflowException beyond the int range; ToInt behaves the same.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int ParseInt(object text) { return int.Parse((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int ToInt(object text) { return int.Parse((string)text); }

        // Exceptions and messages.
        [MethodImpl(MethodImplOptions.NoInlining)] private object GetExceptionText(Exception e) { return e.Message; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetMessage(Exception e) { return e.Message; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetErrorMessage(Exception e) { return e.Message; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetExceptionMessage(Exception e) { return e.Message; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Type GetExceptionType(Exception e) { return e.GetType(); }
        /// <summary>
        /// The name carries no namespace, for example ArgumentNullException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetTypeName(Type type) { return type.Name; }
        /// <summary>
        /// The panel's own Text becomes the caption, and Hand shows the error icon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void ShowErrorMessage(object message) { Common.MessageDialogs.ShowMessage((string)message, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, true); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void TraceLine(object message) { Trace.WriteLine(message); }

        // Numbers.
        [MethodImpl(MethodImplOptions.NoInlining)] private static int MaxInt(int first, int second) { return Math.Max(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int MinInt(int first, int second) { return Math.Min(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int Max(int first, int second) { return Math.Max(first, second); }
        /// <summary>
        /// A negative input gives NaN rather than throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static double Sqrt(double value) { return Math.Sqrt(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static double SquareRootOf(double value) { return Math.Sqrt(value); }
        /// <summary>
        /// Log of 0 is negative infinity, and the log of a negative number is NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static double NaturalLog(double value) { return Math.Log(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static double AbsDouble(double value) { return Math.Abs(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static float AbsFloat(float value) { return Math.Abs(value); }
        /// <summary>
        /// int.MinValue has no positive counterpart and throws OverflowException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int AbsInt(int value) { return Math.Abs(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static float SquareFloat(float value) { return Square(value); }
        /// <summary>
        /// If either argument is NaN, the result is NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static float MinFloat(float first, float second) { return Math.Min(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static float MaxFloat(float first, float second) { return Math.Max(first, second); }
        /// <summary>
        /// When low exceeds high, the result is low; for example, 5 clamped to 10..0 gives 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static float ClampFloat(float value, float low, float high) { return Math.Max(low, Math.Min(high, value)); }
        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int RoundToInt(double value) { return (int)Math.Round(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsNaNValue(double value) { return double.IsNaN(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsInfiniteValue(double value) { return double.IsInfinity(value); }
        /// <summary>
        /// The test is strictly above, so a magnitude equal to the threshold counts 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int CountIfAbove(float magnitude, float threshold) { return magnitude > threshold ? 1 : 0; }
        /// <summary>
        /// matrix must be a rectangular double[,]; a jagged array throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static double GetMatrixValue(object matrix, int row, int column) { return ((double[,])matrix)[row, column]; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetProcessorCount() { return Environment.ProcessorCount; }
        /// <summary>Work is spread over threads from 64K pixels on, when there is more than one processor.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool ShouldParallelize(int width, int height) { return (long)width * height >= 65536 && Environment.ProcessorCount > 1; }
        /// <summary>A float sample blended from a toward b by weight (0 keeps a, 1 gives b).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static float Lerp(float weight, float a, float b) { return a + (b - a) * weight; }
        /// <summary>A float sample of the 0..65535 working range as a 16-bit value.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static ushort ToUShortSample(float value) { return (ushort)Math.Max(0, Math.Min(65535, (int)Math.Round(value))); }
        /// <summary>A raw sample of the given maximum on the 0..65535 working range.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static float ToWorkingRange(ushort value, int sourceMax) { return value * 65535f / Math.Max(1, sourceMax); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static ushort ToUShortChannel(double value, int bits) { return ImageProcessing.ImageAdjustments.ToUShortChannel(value, bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static double NormalizeToBits(ushort value, int bits) { return ImageProcessing.ImageAdjustments.NormalizeToBits(value, bits); }

        // Sizes and depths.
        [MethodImpl(MethodImplOptions.NoInlining)] private static BayerPattern GetDepthClass(int bits) { return ToDepthClass(bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static BayerPattern PatternFromWidth(int bits) { return ToDepthClass(bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetModeIndex(BayerPattern pattern) { return ModeToIndex(pattern); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int IndexToWidth(int index) { return GetRowHeight(index); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetRequestBitCount(DecodeRequest request) { return GetBitCount(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int ComputeWhiteLevel(DecodeRequest request) { return GetBitCount(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static BayerPattern GetSampleFormat(DecodeRequest request) { return GetEffectiveDepth(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetBytesPerSample(BayerPattern format, int bits) { return GetBytesPerPixel(format, bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetSampleSize(BayerPattern format, int bits) { return GetBytesPerPixel(format, bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int BitLength(int bits) { return ScaleFrom16Bit(bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetShift(int bits) { return ScaleDownFrom16(bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetRequestDuration(DecodeRequest request) { return GetClampedDuration(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int ResolveDuration(DecodeRequest request) { return GetClampedDuration(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int ParseDuration(object text) { return ParseClampedDuration(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool ConfirmValue(object items, int mode) { return ConfirmValueRange(items, mode); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int CountItems(object items) { return CountMatchingItems(items); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static uint GetSeed(int mode) { return SelectSeed(mode); }
        /// <summary>
        /// For example, -3 becomes 0 and 5 stays 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int NonNegative(int offset) { return Math.Max(0, offset); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetFrameSize(ImageHeader header) { return header.GetByteCount(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetHeaderSize(ImageHeader header) { return header.GetPaletteSize(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetDataOffset(ImageHeader header) { return header.GetPaletteSize(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetHeaderByteCount(ImageHeader header) { return header.GetByteCount(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetHeaderHeight(ImageHeader header) { return header.Height; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetHeaderStride(ImageHeader header) { return header.Stride; }
        /// <summary>
        /// dimension is zero-based, so 0 gives the row count of a two-dimensional table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetArrayLength(object table, int dimension) { return ((Array)table).GetLength(dimension); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetTableValue(object table, int row, int column) { return ((int[,])table)[row, column]; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetCollectionCount(object list) { return ((System.Collections.ICollection)list).Count; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetFrameWidth(object frame) { return ((Rendering.FrameInfo)frame).Width; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetFrameHeight(object frame) { return ((Rendering.FrameInfo)frame).Height; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static double GetClosestAspect(int width, int height) { return FindClosestAspect(width, height); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static double GetAspectTolerance(int width, int height) { return GetTolerance(width, height); }

        // Files and arrays.
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetLength(FileInfo file) { return file.Length; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetFileLength(FileInfo file) { return file.Length; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetFileSize(FileInfo file) { return file.Length; }
        /// <summary>
        /// Null is returned for a root path such as C:\.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private object GetDirectoryName(object path) { return Path.GetDirectoryName((string)path); }
        [MethodImpl(MethodImplOptions.NoInlining)] private object GetFileNameWithoutExtension(object path) { return Path.GetFileNameWithoutExtension((string)path); }
        /// <summary>The export path: the folder, then the plane's name before the file's own name and the extension.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private object BuildExportPath(object folder, object plane, object name, object extension) { return Path.Combine((string)folder, string.Concat(plane, name, extension)); }
        /// <summary>
        /// The whole file is read into one array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private object ReadAllBytes(object path) { return File.ReadAllBytes((string)path); }
        /// <summary>
        /// An existing file is overwritten without warning, and a missing folder throws
        /// DirectoryNotFoundException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private void WriteAllBytes(object path, object bytes) { File.WriteAllBytes((string)path, (byte[])bytes); }
        [MethodImpl(MethodImplOptions.NoInlining)] private void RunOwnPipeline(DecodeRequest request) { RunPipeline(this, request); }
        /// <summary>
        /// Clone is shallow: the elements are copied, but objects they refer to are shared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static object CopyArray(object array) { return ((Array)array).Clone(); }
        /// <summary>
        /// For a ushort array, the copy is fully independent of the source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static ushort[] CopyPixels(ushort[] pixels) { return (ushort[])pixels.Clone(); }
        /// <summary>
        /// index and length count elements, not bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void ClearArray(object array, int index, int length) { Array.Clear((Array)array, index, length); }
        /// <summary>
        /// Offsets and count are in bytes, not elements; for example, element 10 of a ushort array
        /// starts at byte 20. Only arrays of primitive types are accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void BlockCopy(object source, int sourceOffset, object target, int targetOffset, int count) { Buffer.BlockCopy((Array)source, sourceOffset, (Array)target, targetOffset, count); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static ushort ReadUInt16Value(object bytes, int offset, bool bigEndian) { return ReadUInt16At(bytes, offset, bigEndian); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static uint ReadUInt32Value(object bytes, int offset, bool bigEndian) { return ReadUInt32At(bytes, offset, bigEndian); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void CopyWords(byte[] bytes, short[] samples, bool bigEndian) { ReadShortsInto(bytes, samples, bigEndian); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void CopyDWords(byte[] bytes, short[] samples, bool bigEndian, int shift) { WriteSamples(bytes, samples, bigEndian, shift); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void RunTransformTiles(int width, int height, int border, object source, object red, object green, object blue, int pattern) { TransformTiles(width, height, border, source, red, green, blue, pattern); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void RunFilterScanline(object raw, object green, object red, object blue, int width, int height, int pattern, int row) { FilterScanline(raw, green, red, blue, width, height, pattern, row); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void RunDecodeImageLayers(object raw, int width, int height, int pattern, object red, object green, object blue, object image) { DecodeImageLayers(raw, width, height, pattern, red, green, blue, image); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void InterleavePlanes(object red, object green, object blue, object rgb, int count, bool parallel) { InterleaveChannels(red, green, blue, rgb, count, parallel); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DeinterleavePlanes(object rgb, object red, object green, object blue, int count, bool parallel) { DeinterleaveChannels(rgb, red, green, blue, count, parallel); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void AllocateChannelBuffers(ChannelBuffers buffers, int count) { buffers.AllocateBuffers(count); }

        // Mosaic colours: 0 red, 1 green, 2 blue (and 3 the second green in the four-colour form),
        // for patterns 0 RGGB, 1 BGGR, 2 GRBG and 3 GBRG, taking the row first.
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetMosaicColor(int row, int column, int pattern) { return ResolveMode(row, column, pattern); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetMosaicColorOfFour(int row, int column, int pattern) { return ResolveAlignment(row, column, pattern); }
        /// <summary>The row holds green at the given column parity.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsGreenOnRedRow(int row, int column, int pattern) { return ResolveMode(row, column, pattern) == 1 && ResolveMode(row, column + 1, pattern) == 0; }
        /// <summary>The site holds red or blue.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsRedOrBlueSite(int row, int column, int pattern) { return ResolveMode(row, column, pattern) != 1; }
        /// <summary>
        /// Indices go row, column, entry, and codes must be an int[,,].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetCodeEntry(object codes, int row, int column, int index) { return ((int[,,])codes)[row, column, index]; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static float GetWeightEntry(object weights, int row, int column, int index) { return ((float[,,])weights)[row, column, index]; }

        // Unmanaged memory and images.
        [MethodImpl(MethodImplOptions.NoInlining)] private static IntPtr AllocateMemory(int size) { return Marshal.AllocHGlobal(size); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void FreeMemory(IntPtr memory) { Marshal.FreeHGlobal(memory); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Bitmap ToManagedImage(UnmanagedImage image) { return image.ToManagedImage(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DisposeImage(UnmanagedImage image) { image.Dispose(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DisposeBitmap(object resource) { ((IDisposable)resource).Dispose(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DisposeResource(object resource) { ((IDisposable)resource).Dispose(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DisposeDialog(object resource) { ((IDisposable)resource).Dispose(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DisposePanel(FilterPanel panel) { panel.Dispose(); }
        /// <summary>
        /// Only managed objects are collected; blocks from AllocateMemory are unaffected, and the
        /// call waits until the collection ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void CollectGarbage() { GC.Collect(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void Initialize() { Diagnostics2.Bootstrapper.Initialize(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void InitializeMembers(object instance) { }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Bitmap CreateBitmapFromRgb16(object samples, int width, int height) { return Imaging3.BitmapConverter.CreateBitmapFromRgb16(samples, width, height); }

        // Timing and locks.
        [MethodImpl(MethodImplOptions.NoInlining)] private static long GetTimestamp() { return Stopwatch.GetTimestamp(); }
        /// <summary>
        /// Ticks are converted through Stopwatch.Frequency; for example, 5,000,000 ticks at
        /// 10,000,000 per second give 500 ms.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static double ElapsedMilliseconds(long started) { return (Stopwatch.GetTimestamp() - started) * 1000d / Stopwatch.Frequency; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object StartStopwatch() { return Stopwatch.StartNew(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void StopStopwatch(Stopwatch watch) { watch.Stop(); }
        /// <summary>
        /// Elapsed keeps growing while the watch runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static TimeSpan GetElapsed(Stopwatch watch) { return watch.Elapsed; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool NoActiveInstances() { return !HasActiveInstances(); }
        /// <summary>
        /// Interval is in milliseconds and must be at least 1, otherwise
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetInterval(System.Windows.Forms.Timer timer, int interval) { timer.Interval = interval; }
        /// <summary>
        /// Each call adds another subscription, so adding the same handler twice runs it twice per
        /// tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void AddTickHandler(System.Windows.Forms.Timer timer, EventHandler handler) { timer.Tick += handler; }
        /// <summary>
        /// Ticks arrive on the thread that runs the message loop, so handlers can touch controls
        /// directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void StartTimer(System.Windows.Forms.Timer timer) { timer.Start(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void StopTimer(System.Windows.Forms.Timer timer) { timer.Stop(); }

        // Controls.
        [MethodImpl(MethodImplOptions.NoInlining)] private static object ReadControlText(object control) { return ((Control)control).Text; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetText(object control) { return ((Control)control).Text; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static string GetControlText(object control) { return ((Control)control).Text; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void WriteControlText(object control, object text) { ((Control)control).Text = (string)text; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetText(object control, object text) { ((Control)control).Text = (string)text; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlText(object control, object text) { ((Control)control).Text = (string)text; }
        /// <summary>
        /// SelectedIndex is -1 when nothing is chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetComboSelectedIndex(object list) { return ((ComboBox)list).SelectedIndex; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static int GetSelectedIndex(object list) { return ((ComboBox)list).SelectedIndex; }
        /// <summary>
        /// -1 clears the selection, and a value past the item count throws
        /// ArgumentOutOfRangeException. A change raises SelectedIndexChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetComboSelectedIndex(object list, int index) { ((ComboBox)list).SelectedIndex = index; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetSelectedIndex(object list, int index) { ((ComboBox)list).SelectedIndex = index; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetItems(object list) { return ((ComboBox)list).Items; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void ClearItems(object items) { ((ComboBox.ObjectCollection)items).Clear(); }
        /// <summary>
        /// The list shows each item's ToString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void AddItem(object items, object item) { ((ComboBox.ObjectCollection)items).Add(item); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void AddItems(object items, object[] values) { ((ComboBox.ObjectCollection)items).AddRange(values); }
        /// <summary>
        /// This must be matched by EndListUpdate; until then the list does not repaint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void BeginListUpdate(object list) { ((ComboBox)list).BeginUpdate(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void EndListUpdate(object list) { ((ComboBox)list).EndUpdate(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetDropDownStyle(object list, ComboBoxStyle style) { ((ComboBox)list).DropDownStyle = style; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetFormattingEnabled(object list, bool value) { ((ListControl)list).FormattingEnabled = value; }
        /// <summary>
        /// Handlers fire for selections set in code as well as for those made by the user.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void AddSelectionChangedHandler(object list, EventHandler handler) { ((ComboBox)list).SelectedIndexChanged += handler; }
        /// <summary>A list with several frames to pick from is edited; a single file has nothing to choose.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetFrameMode(object list, bool multiFrame) { ((Control)list).TabStop = multiFrame; }
        /// <summary>
        /// The colour goes into Tag and replaces any earlier Tag; nothing is drawn here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetBorderColor(object list, Color color) { ((Control)list).Tag = color; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsRadioChecked(object button) { return ((RadioButton)button).Checked; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsBoxChecked(object box) { return ((CheckBox)box).Checked; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetBoxChecked(object box, bool value) { ((CheckBox)box).Checked = value; }
        /// <summary>
        /// A disabled parent still disables its children, whatever this flag says.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlEnabled(object control, bool value) { ((Control)control).Enabled = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetEnabled(object control, bool value) { ((Control)control).Enabled = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlVisible(object control, bool value) { ((Control)control).Visible = value; }
        /// <summary>Shows or hides a control; for the help tooltip this switches it on or off.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetVisible(object target, bool value) { if (target is ToolTip tip) tip.Active = value; else ((Control)target).Visible = value; }
        /// <summary>
        /// Focus returns false when the control cannot take focus, and that result is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void FocusControl(object control) { ((Control)control).Focus(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void PerformClick(Button button) { button.PerformClick(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void ShowHelp(ToolTip tip, Control control, object text) { tip.Show((string)text, control); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Keys GetKeyCode(KeyEventArgs e) { return e.KeyCode; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlLocation(object control, Point location) { ((Control)control).Location = location; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetLocation(object control, Point location) { ((Control)control).Location = location; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlPosition(object control, Point location) { ((Control)control).Location = location; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlSize(object control, Size size) { ((Control)control).Size = size; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetSize(object control, Size size) { ((Control)control).Size = size; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlBounds(object control, int x, int y, int width, int height) { ((Control)control).SetBounds(x, y, width, height); }
        /// <summary>
        /// ClientSize excludes borders and the title bar, unlike SetHeight, which sets the outer
        /// height.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetClientSize(object form, Size size) { ((Control)form).ClientSize = size; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetHeight(object form, int height) { ((Control)form).Height = height; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetAccessibleName(object control, object name) { ((Control)control).AccessibleName = (string)name; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetAutoSize(object control, bool value) { ((Control)control).AutoSize = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Font GetControlFont(object control) { return ((Control)control).Font; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetControlFont(object control, Font font) { ((Control)control).Font = font; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Color GetForeColor(object control) { return ((Control)control).ForeColor; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetForeColor(object control, Color color) { ((Control)control).ForeColor = color; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Color GetBackColor(object control) { return ((Control)control).BackColor; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetBackColor(object control, Color color) { ((Control)control).BackColor = color; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static BorderStyle GetBorderStyle(object box) { return ((TextBoxBase)box).BorderStyle; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetBorderStyle(object box, BorderStyle style) { ((TextBoxBase)box).BorderStyle = style; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Control.ControlCollection GetChildControls(object control) { return ((Control)control).Controls; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static Control.ControlCollection GetFormControls(object form) { return ((Control)form).Controls; }
        /// <summary>
        /// A control already in another collection is moved here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void AddControl(Control.ControlCollection controls, object control) { controls.Add((Control)control); }
        /// <summary>
        /// This only queues a repaint; painting happens on a later pass of the message loop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void Invalidate(object control) { ((Control)control).Invalidate(); }
        /// <summary>
        /// BeginInvokeOn needs a created handle, otherwise BeginInvoke throws
        /// InvalidOperationException, so check this first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsHandleReady(object control) { return ((Control)control).IsHandleCreated; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsFormDisposed(object control) { return ((Control)control).IsDisposed; }
        /// <summary>
        /// Queues the method on the control's UI thread and returns without waiting for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void BeginInvokeOn(object control, Delegate method) { ((Control)control).BeginInvoke(method); }
        /// <summary>
        /// On a form shown modally, setting any result other than None closes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetDialogResult(object form, DialogResult result) { ((Form)form).DialogResult = result; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void CloseForm(object form) { ((Form)form).Close(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void ApplyTheme(object form) { ControlTheming.ThemeApplier.ThemeChildTree(form); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsTopMost(object form) { return ((Form)form).TopMost; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool GetTopMost(object form) { return ((Form)form).TopMost; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static void SetTopMost(object form, bool value) { ((Form)form).TopMost = value; }
        /// <summary>
        /// Null for a form that is not hosted inside another form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetParentForm(object form) { return ((Form)form).ParentForm; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetParent(object control) { return ((Control)control).Parent; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsVisible(object control) { return ((Control)control).Visible; }
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool GetVisible(object control) { return ((Control)control).Visible; }
        /// <summary>
        /// Blocks until the dialog closes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static DialogResult ShowCommonDialog(CommonDialog dialog) { return dialog.ShowDialog(); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetSelectedPath(FolderBrowserDialog dialog) { return dialog.SelectedPath; }
        /// <summary>
        /// The owner stays behind the dialog and cannot be used while the dialog is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static DialogResult ShowDialogWithOwner(Form dialog, IWin32Window owner) { return dialog.ShowDialog(owner); }
        [MethodImpl(MethodImplOptions.NoInlining)] private static object GetSelectedFrame(ResolutionPicker.ResolutionDialog dialog) { return dialog.SelectedFrame; }
    }
}
