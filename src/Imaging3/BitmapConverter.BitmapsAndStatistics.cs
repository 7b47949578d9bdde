/*
 * Turns raw pixel sample arrays into 24-bit GDI+ bitmaps and summarizes a four-block histogram as
 * per-channel statistics for an image descriptor. Each bitmap builder checks its input for null,
 * creates and locks a Format24bppRgb bitmap, and writes rows either sequentially or, for large
 * images, through Parallel.For on a per-row delegate of a small buffer object. Input rows are read
 * as tightly packed width*3 values, while output rows advance by the bitmap stride. The many
 * one-line helpers take and return object and cast inside, so a wrong argument type fails at that
 * cast with InvalidCastException.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Diagnostics;
using App.Rendering;
using ImageFilters2;
using Metrics;
using PixelScope2;
using Resources2;

namespace Imaging3
{
    internal static partial class BitmapConverter
    {
        private static ushort[] ScaleCharsTo16Bit(object samples)
        {
            if (samples == null)
            {
                throw new ArgumentNullException((string)GetResourceString(174918));
            }
            char[] source = (char[])samples;
            ushort[] result = new ushort[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                // Rescales 0..16383 to 0..65535, and the added 8191 (about half of 16383) rounds
                // to nearest. For example, 16383 gives (16383*65535+8191)/16383 = 65535, and 1
                // gives 73726/16383 = 4.
                result[i] = (ushort)((long)(source[i] * 65535ul + 8191ul) / 16383L);
            }
            return result;
        }

        /// <summary>
        /// The bytes are copied into each bitmap row unchanged, with no reordering of channels. The
        /// source must hold at least width*height*3 bytes, or the copy reads past its end.
        /// </summary>
        internal static Bitmap CreateBitmapFromRgb888(object rgbBytes, int width, int height)
        {
            // The width, pixel array, scan0 and stride are kept on the buffer object so that its
            // per-row CopyScanLine delegate can read them in the parallel path.
            Rgb8Buffer buffer = new Rgb8Buffer();
            buffer.Rgb888Bytes = (byte[])rgbBytes;
            buffer.width = width;
            if (buffer.Rgb888Bytes == null)
            {
                throw new ArgumentNullException((string)GetResourceString(174932));
            }
            Bitmap bitmap = new Bitmap(buffer.width, height, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, buffer.width, height);
            BitmapData data = (BitmapData)LockBitmapBits(bitmap, rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                buffer.scan0 = GetBitmapDataScan0(data);
                buffer.stride = GetBitmapDataStride(data);
                // Below 1048576 pixels (1024×1024) a plain loop is used; larger images are split
                // into rows and copied in parallel.
                if (buffer.width * height < 1048576)
                {
                    for (int row = 0; row < height; row++)
                    {
                        // The source offset uses width*3 because the input has no row padding,
                        // while the destination advances by stride. For example, at width 10, row
                        // 2 starts at source byte 60 and at 2*stride in the bitmap, where stride
                        // is typically 32.
                        CopyBytesToUnmanaged(buffer.Rgb888Bytes, row * buffer.width * 3, AddIntPtr(buffer.scan0, row * buffer.stride), buffer.width * 3);
                    }
                }
                else
                {
                    Parallel.For(0, height, buffer.CopyScanLine);
                }
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even if a row copy throws partway
                // through.
                UnlockBitmapBits(bitmap, data);
            }
            return bitmap;
        }

        /// <summary>
        /// The histogram is read as four consecutive 256-entry blocks at offsets 0, 256, 512 and
        /// 768, one per statistics entry. The fourth entry is drawn in gray.
        /// </summary>
        internal static ImageDescriptor BuildImageDescriptor(object histogram, int width, int height)
        {
            ImageDescriptor descriptor = new ImageDescriptor();
            descriptor.Source = gf.SourceKind.RawRgb;
            descriptor.SetSourceInfo(gg.ImageOptions.None);
            descriptor.SetBounds(new Rectangle(0, 0, width, height));
            descriptor.Stage = gh.ProcessingStage.Converted;
            descriptor.SetOriginInfo(gi.ChannelMode.Rgb);
            descriptor.Width = width;
            descriptor.Height = height;
            descriptor.BitDepth = 8;
            // The product is widened to long first, so 50000×50000 = 2.5e9 does not overflow int.
            descriptor.SetLength((long)width * (long)height);
            descriptor.Channels.Add((LatencyStats)BuildChannelStatistics(GetResourceString(149912), ArgbColorRgb(192, 0, 0), histogram, 0));
            descriptor.Channels.Add((LatencyStats)BuildChannelStatistics(GetResourceString(174948), ArgbColorRgb(0, 160, 0), histogram, 256));
            descriptor.Channels.Add((LatencyStats)BuildChannelStatistics(GetResourceString(174954), ArgbColorRgb(0, 0, 192), histogram, 512));
            descriptor.Channels.Add((LatencyStats)BuildChannelStatistics(GetResourceString(174960), GrayColor(), histogram, 768));
            return descriptor;
        }

        /// <summary>
        /// A single pass over 256 levels fills counts, running cumulative counts, min/max of
        /// occupied levels, the first and second moments, and the most frequent level. Percentiles
        /// and end-bin counts are derived afterwards.
        /// </summary>
        private static LatencyStats BuildChannelStatistics(object name, Color color, object histogram, int offset)
        {
            LatencyStats stats = new LatencyStats();
            stats.Name = (string)name;
            stats.SetTint(color);
            stats.SetSamples(new long[256]);
            stats.SetBuffer(stats.GetSamples());
            stats.SetHistory(new long[256]);
            stats.SetLowCount(0);
            stats.SetHighCount(255);
            double weightedSum = 0d;
            double weightedSquares = 0d;
            long cumulative = 0L;
            // Min starts high and max starts low, so the first level with a nonzero count sets
            // both.
            int min = 255;
            int max = 0;
            uint[] counts = (uint[])histogram;
            for (int level = 0; level < 256; level++)
            {
                long count = counts[offset + level];
                stats.GetSamples()[level] = count;
                stats.SetTotal(stats.GetTotal() + count);
                cumulative += count;
                stats.GetHistory()[level] = cumulative;
                if (count > 0L)
                {
                    if (level < min)
                    {
                        min = level;
                    }
                    if (level > max)
                    {
                        max = level;
                    }
                }
                weightedSum += count * level;
                weightedSquares += count * level * level;
                // Records the highest count and its level. The strict comparison keeps the lowest
                // level when two levels tie.
                if (count > stats.GetSum())
                {
                    stats.SetSum(count);
                    stats.SetTailCount(level);
                }
            }
            // With no samples, the code returns before setting Min, Max, Mean or any percentile,
            // which also avoids dividing by zero.
            if (stats.GetTotal() <= 0L)
            {
                return stats;
            }
            stats.Min = min;
            stats.Max = max;
            stats.Mean = weightedSum / stats.GetTotal();
            // Variance is computed as E[x²] − mean². With counts of 2 at level 10 and 2 at level
            // 20, the mean is 15, E[x²] is 250, the variance is 25 and the deviation is 5. The
            // result is clamped at 0 because floating rounding can push it slightly negative.
            double variance = weightedSquares / stats.GetTotal() - stats.Mean * stats.Mean;
            stats.StdDev = Math.Sqrt(Math.Max(0d, variance));
            stats.Median = FindPercentileIndex(stats.GetSamples(), stats.GetTotal(), 50);
            SetFirstValue(stats, FindPercentileIndex(stats.GetSamples(), stats.GetTotal(), 1));
            ApplyFirstLimit(stats, FindPercentileIndex(stats.GetSamples(), stats.GetTotal(), 5));
            ApplySecondLimit(stats, FindPercentileIndex(stats.GetSamples(), stats.GetTotal(), 95));
            SetSecondValue(stats, FindPercentileIndex(stats.GetSamples(), stats.GetTotal(), 99));
            // The counts in the lowest and highest bins are stored separately; these are the
            // pixels sitting at 0 and 255.
            ApplyWideFirst(stats, stats.GetSamples()[0]);
            ApplyWideSecond(stats, stats.GetSamples()[255]);
            return stats;
        }

        /// <summary>
        /// Returns the first level whose cumulative count reaches total*percentile/100, passed
        /// through RoundUp. For example, with a total of 200 and percentile 50, the target is 100.
        /// The target is at least 1, so a low percentile on a small total still lands on an
        /// occupied level.
        /// </summary>
        private static int FindPercentileIndex(object histogram, long total, int percentile)
        {
            if (total <= 0L)
            {
                return 0;
            }
            long target = (long)RoundUp(total * (percentile / 100d));
            if (target < 1L)
            {
                target = 1L;
            }
            long[] counts = (long[])histogram;
            long cumulative = 0L;
            for (int index = 0; index < counts.Length; index++)
            {
                cumulative += counts[index];
                if (cumulative >= target)
                {
                    return index;
                }
            }
            // Reached only if the counts sum to less than the target; the last index is then
            // returned.
            return counts.Length - 1;
        }

        internal static unsafe Bitmap CreateBitmapFromRgb16(object rgbSamples, int width, int height)
        {
            Rgb16Buffer buffer = new Rgb16Buffer();
            buffer.width = width;
            buffer.Rgb16Samples = (ushort[])rgbSamples;
            if (buffer.Rgb16Samples == null)
            {
                throw new ArgumentNullException((string)GetResourceString(174972));
            }
            Bitmap bitmap = new Bitmap(buffer.width, height, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, buffer.width, height);
            BitmapData data = (BitmapData)LockBitmapBits(bitmap, rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                // The sequential path reads the scan pointer and stride directly from the locked
                // data. Only the parallel path stores them on the buffer for ConvertScanLine.
                if (buffer.width * height < 1048576)
                {
                    byte* basePtr = (byte*)GetBitmapDataScan0(data).ToPointer();
                    for (int row = 0; row < height; row++)
                    {
                        byte* rowPtr = basePtr + row * GetBitmapDataStride(data);
                        int rowOffset = row * buffer.width * 3;
                        for (int column = 0; column < buffer.width; column++)
                        {
                            int sourceIndex = rowOffset + column * 3;
                            int targetIndex = column * 3;
                            // Memory order in a 24bpp GDI+ bitmap is blue, green, red, so source
                            // element +2 goes to byte 0. Adding 128 and dividing by 257 rounds
                            // 16-bit to 8-bit: 65535 gives 255, 128 gives 0, and 129 gives 1.
                            rowPtr[targetIndex] = (byte)((buffer.Rgb16Samples[sourceIndex + 2] + 128) / 257);
                            rowPtr[targetIndex + 1] = (byte)((buffer.Rgb16Samples[sourceIndex + 1] + 128) / 257);
                            rowPtr[targetIndex + 2] = (byte)((buffer.Rgb16Samples[sourceIndex] + 128) / 257);
                        }
                    }
                }
                else
                {
                    buffer.scan0 = GetBitmapDataScan0(data);
                    buffer.stride = GetBitmapDataStride(data);
                    Parallel.For(0, height, buffer.ConvertScanLine);
                }
            }
            finally
            {
                UnlockBitmapBits(bitmap, data);
            }
            return bitmap;
        }

        /// <summary>
        /// Unlike the other builders, this one always writes rows sequentially, whatever the image
        /// size.
        /// </summary>
        internal static unsafe Bitmap CreateBitmapFromChars(object samples, int width, int height)
        {
            if (samples == null)
            {
                throw new ArgumentNullException((string)GetResourceString(174918));
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData data = (BitmapData)LockBitmapBits(bitmap, rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte* basePtr = (byte*)GetBitmapDataScan0(data).ToPointer();
                for (int row = 0; row < height; row++)
                {
                    byte* rowPtr = basePtr + row * GetBitmapDataStride(data);
                    int rowOffset = row * width * 3;
                    for (int column = 0; column < width; column++)
                    {
                        int sourceIndex = rowOffset + column * 3;
                        int targetIndex = column * 3;
                        // Shifting right by 6 truncates the low six bits, so 16383 maps to 255 and
                        // 63 maps to 0. Channels are reversed into blue-green-red order, as in the
                        // 16-bit builder.
                        rowPtr[targetIndex] = (byte)(((char[])samples)[sourceIndex + 2] >> 6);
                        rowPtr[targetIndex + 1] = (byte)(((char[])samples)[sourceIndex + 1] >> 6);
                        rowPtr[targetIndex + 2] = (byte)(((char[])samples)[sourceIndex] >> 6);
                    }
                }
            }
            finally
            {
                UnlockBitmapBits(bitmap, data);
            }
            return bitmap;
        }

        /// <summary>
        /// ResetAppState runs before the lock objects are assigned, so it runs while lockObject and
        /// stateLock are not yet set.
        /// </summary>
        static BitmapConverter()
        {
            ResetAppState();
            lockObject = new object();
            stateLock = PixelScopeInterop.GetCallLock();
            nativeHandle = IntPtr.Zero;
        }

        internal static bool IsDifferentPointer(IntPtr left, nint right)
        {
            return left != right;
        }

        internal static bool IsSamePointer(IntPtr left, nint right)
        {
            return left == right;
        }

        internal static long GetHostTicks()
        {
            return LogWriter.StartStopwatchTicks();
        }

        internal static object GetResourceString(int id)
        {
            return ResourceStrings.GetString(id);
        }

        internal static double ConvertTicksToSeconds(long ticks)
        {
            return LogWriter.ElapsedMillisecondsSince(ticks);
        }

        internal static object FormatWithArgument(object format, object argument)
        {
            return string.Format((string)format, argument);
        }

        internal static void ReportMessage(object message)
        {
            LogWriter.WriteLogEntry(message);
        }

        internal static object CreateDefaultState()
        {
            return GetThreadBuilder();
        }

        internal static int GetBuilderCapacity(object builder)
        {
            return ((StringBuilder)builder).Capacity;
        }

        internal static object FormatWithTwoArguments(object format, object first, object second)
        {
            return string.Format((string)format, first, second);
        }

        /// <summary>
        /// The calling thread must already hold the monitor, or Monitor.Exit throws
        /// SynchronizationLockException.
        /// </summary>
        internal static void ExitMonitor(object monitor)
        {
            Monitor.Exit(monitor);
        }

        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }

        internal static object GetEnvironmentValue(object name)
        {
            return Environment.GetEnvironmentVariable((string)name);
        }

        internal static bool StringsEqual(object left, object right, StringComparison comparison)
        {
            return string.Equals((string)left, (string)right, comparison);
        }

        /// <summary>
        /// The action is scheduled on the thread pool. The returned Task, typed as object, is the
        /// only way for a caller to observe completion or errors.
        /// </summary>
        internal static object RunAsTask(object action)
        {
            return Task.Run((Action)action);
        }

        /// <summary>
        /// Fills the array from the static data behind the field handle; the array's element type
        /// and length must match that data.
        /// </summary>
        internal static void InitializeArrayFromHandle(object array, RuntimeFieldHandle handle)
        {
            RuntimeHelpers.InitializeArray((Array)array, handle);
        }

        /// <summary>
        /// Releases the GDI+ resources of the image; the image cannot be drawn or saved after this
        /// call.
        /// </summary>
        internal static void DisposeImage(object image)
        {
            ((Image)image).Dispose();
        }

        internal static object FormatWithArray(object format, object arguments)
        {
            return string.Format((string)format, (object[])arguments);
        }

        internal static uint GetUnsignedValue(int code)
        {
            return MapSwitchCode(code);
        }

        internal static uint GetUnsignedFromByte(byte value, int shift)
        {
            return DecodeBitMask(value, shift);
        }

        internal static object CreateFromSource(FilterPanel.DecodeRequest request, int index, object source)
        {
            return CreateResult(request, index, source);
        }

        /// <summary>
        /// The stopwatch is already running when returned. Its Elapsed value keeps growing until
        /// StopStopwatch is called.
        /// </summary>
        internal static object StartStopwatch()
        {
            return Stopwatch.StartNew();
        }

        internal static void StopStopwatch(object stopwatch)
        {
            ((Stopwatch)stopwatch).Stop();
        }

        internal static TimeSpan GetElapsedTime(object stopwatch)
        {
            return ((Stopwatch)stopwatch).Elapsed;
        }

        private static OcrBuffer CreateSourceInfo(FilterPanel.DecodeRequest request, int index)
        {
            return BuildProcessorParams(request, index);
        }

        private static OcrHandle CreateProcessingState(FilterPanel.DecodeRequest request)
        {
            return OpenOcrHandle(request);
        }

        /// <summary>
        /// Forwards to ScaleCharsTo16Bit, so the same null check and the same 14-bit-to-16-bit
        /// rounding apply.
        /// </summary>
        internal static object ScaleSamplesTo16Bit(object samples)
        {
            return ScaleCharsTo16Bit(samples);
        }
    }
}
