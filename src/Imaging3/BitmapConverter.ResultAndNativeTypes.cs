/*
 * Collects helpers and nested types for the bitmap converter. Setters write int and long values
 * into a Metrics.LatencyStats passed as object. A result class builds a text report, and a holder
 * runs a release step and logs any exception it throws. Workers handle raw decoding per pixel and
 * RGB output per scan line. The remaining structs are plain field sets whose order and MarshalAs
 * sizes fix their marshaled layout. The per-pixel and per-row workers each take a single index,
 * and they read arrays, pointers and settings that must already be stored on the instance.
 */
using System;
using System.Linq;
using System.Text;

namespace Imaging3
{
    internal static partial class BitmapConverter
    {
        /// <summary>
        /// Writes h into P1. e must be a Metrics.LatencyStats: another type makes the cast throw
        /// InvalidCastException, and a null e fails with NullReferenceException at the assignment.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFirstValue(object e, int h)
        {
            ((Metrics.LatencyStats)e).P1 = h;
        }

        /// <summary>
        /// Passes h through LatencyStats.SetP5 rather than assigning a property. The cast rule of
        /// SetFirstValue applies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyFirstLimit(object e, int h)
        {
            ((Metrics.LatencyStats)e).SetP5(h);
        }

        /// <summary>
        /// Same pattern as ApplyFirstLimit, routed to SetP95.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplySecondLimit(object e, int h)
        {
            ((Metrics.LatencyStats)e).SetP95(h);
        }

        /// <summary>
        /// Direct assignment to P99, the counterpart of SetFirstValue at the P1 end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSecondValue(object e, int h)
        {
            ((Metrics.LatencyStats)e).P99 = h;
        }

        /// <summary>
        /// Takes a long, unlike the int setters above, and hands it to SetSlowTotal under the same
        /// cast rule.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyWideFirst(object e, long h)
        {
            ((Metrics.LatencyStats)e).SetSlowTotal(h);
        }

        /// <summary>
        /// Long value for SetFastTotal, with the same cast rule as the other setters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyWideSecond(object e, long h)
        {
            ((Metrics.LatencyStats)e).SetFastTotal(h);
        }

        /// <summary>
        /// Rounds toward positive infinity: 2.1 gives 3, -2.1 gives -2, and a whole number such as
        /// 4.0 comes back unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double RoundUp(double e)
        {
            // Math.Ceiling already returns double, so the cast does not change the value.
            return (double)System.Math.Ceiling(e);
        }

        /// <summary>
        /// Calls Diagnostics2.Bootstrapper.agzk with no arguments and returns nothing to the
        /// caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResetAppState()
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        internal sealed partial class BitmapResult
        {
            /// <summary>
            /// Set by the constructor from a resource string and passed as the first argument of
            /// the header format in BuildReport.
            /// </summary>
            internal object Header;
            /// <summary>
            /// May be null. BuildReport substitutes an empty string so the format call receives a
            /// non-null argument.
            /// </summary>
            internal object Title;
            /// <summary>
            /// Columns, Rows, Pages and Offset fill placeholders 1 to 4 of the header line, in this
            /// order.
            /// </summary>
            internal int Columns;
            internal int Rows;
            internal int Pages;
            internal int Offset;
            /// <summary>
            /// Minimum through Total are placeholders 0 to 4 of the statistics line, in field
            /// order.
            /// </summary>
            internal double Minimum;
            internal double Maximum;
            internal double Average;
            internal double Spread;
            internal double Total;
            /// <summary>
            /// Decides how BuildReport ends. When false, one resource text is appended and the
            /// method stops before the ratio and item lines.
            /// </summary>
            internal bool IsComplete;
            /// <summary>
            /// Printed only when IsComplete is true.
            /// </summary>
            internal double Ratio;
            /// <summary>
            /// Expected to hold a HistogramBin[], and null means no item lines. Another array type
            /// passes the System.Array length read but fails the HistogramBin[] cast inside the
            /// loop once at least one line is due.
            /// </summary>
            internal object Items;
            /// <summary>
            /// Caps the number of item lines printed. 0 prints none even when Items has entries.
            /// </summary>
            internal uint ItemLimit;

            /// <summary>
            /// Produces a header line and a statistics line, then either the incomplete notice or
            /// the ratio plus one line per histogram entry. Sections are separated by AppendLine
            /// calls placed before each section, not after it.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal string BuildReport()
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // Placeholders 0 to 5 map to Header, Columns, Rows, Pages, Offset and Title. The
                // format text comes from ResolveText, so a placeholder index above 5 in it would
                // make AppendFormat throw FormatException.
                AppendFormatted(builder, ResolveText(269462), new object[]
                {
                    Header,
                    Columns,
                    Rows,
                    Pages,
                    Offset,
                    Title ?? string.Empty,
                });
                AppendBlankLine(builder);
                AppendFormatted(builder, ResolveText(269614), new object[]
                {
                    Minimum,
                    Maximum,
                    Average,
                    Spread,
                    Total,
                });

                // The incomplete case returns early, so Ratio and Items are never read for it.
                if (!IsComplete)
                {
                    AppendBlankLine(builder);
                    AppendText(builder, ResolveText(269826));
                    return builder.ToString();
                }

                AppendBlankLine(builder);
                AppendFormattedValue(builder, ResolveText(269902), (object)Ratio);
                // Takes the smaller of ItemLimit and the array length. ItemLimit 5 with 32 entries
                // prints 5 lines, ItemLimit 40 with 3 entries prints 3, and a null Items gives 0.
                uint count = MinOf(ItemLimit, (uint)(Items == null ? 0 : ((System.Array)Items).Length));
                for (uint i = 0u; i < count; i++)
                {
                    AppendBlankLine(builder);
                    // Each entry supplies Label and Amount as placeholders 0 and 1 of the item
                    // format.
                    AppendFormattedPair(builder, ResolveText(269970), ((HistogramBin[])Items)[(int)i].Label, ((HistogramBin[])Items)[(int)i].Amount);
                }

                return builder.ToString();
            }

            /// <summary>
            /// Order matters here. ResetState runs before Header is set, and OnResultCreated
            /// receives the instance only after Header holds its resource text. All other fields
            /// keep their defaults of 0, false or null.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public BitmapResult()
            {
                ResetState();
                Header = ResolveText(172224);
                OnResultCreated(this);
            }

            /// <summary>
            /// Looks up a string by integer id through Resources2.ResourceStrings.agwv and returns
            /// it as object. Callers cast the result to string.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ResolveText(int e)
            {
                return Resources2.ResourceStrings.agwv(e);
            }

            /// <summary>
            /// This and the following thin wrappers cast their object arguments back to
            /// StringBuilder, string or object[]. Passing any other type throws
            /// InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object AppendFormatted(object e, object h, object i)
            {
                return ((System.Text.StringBuilder)e).AppendFormat((string)h, (object[])i);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object AppendBlankLine(object e)
            {
                return ((System.Text.StringBuilder)e).AppendLine();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object AppendText(object e, object h)
            {
                return ((System.Text.StringBuilder)e).Append((string)h);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object AppendFormattedValue(object e, object h, object i)
            {
                return ((System.Text.StringBuilder)e).AppendFormat((string)h, i);
            }

            /// <summary>
            /// Math.Min has a uint overload, so no sign conversion happens and the cast does not
            /// change the value.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static uint MinOf(uint e, uint h)
            {
                return (uint)System.Math.Min(e, h);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object AppendFormattedPair(object e, object h, object i, object j)
            {
                return ((System.Text.StringBuilder)e).AppendFormat((string)h, i, j);
            }

            /// <summary>
            /// BitmapResult's counterpart of InitializeCore in the other nested classes, calling
            /// the same bootstrap method.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ResetState()
            {
                Diagnostics2.Bootstrapper.agzk();
            }
        }
        
        [Serializable]
        private sealed partial class CallbackHolder
        {
            /// <summary>
            /// Created once by the static constructor. The instance constructor it calls runs
            /// InitializeCore again, so type initialization calls it twice.
            /// </summary>
            public static readonly CallbackHolder Instance;
            /// <summary>
            /// Starts as null and is not assigned in this class body.
            /// </summary>
            public static Action Callback = null;
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static CallbackHolder()
            {
                InitializeCore();
                Instance = new CallbackHolder();
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CallbackHolder()
            {
                InitializeCore();
                OnCallbackHolderCreated(this);
            }

            /// <summary>
            /// Runs ReleaseProcessor and swallows any exception it throws. The caller never sees
            /// the failure, only a log entry made of a resource prefix followed by the exception
            /// message.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RunSafely()
            {
                try
                {
                    RunCore();
                }
                catch (System.Exception ex)
                {
                    // string.Concat treats a null argument as empty, so a null prefix still logs
                    // the message on its own.
                    LogError(ConcatText(ResolveText(270016), GetErrorMessage(ex)));
                }
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeCore()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            /// <summary>
            /// Static, so RunSafely reads no state from the holder instance it is called on.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void RunCore()
            {
                BitmapConverter.ReleaseProcessor();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ResolveText(int e)
            {
                return Resources2.ResourceStrings.agwv(e);
            }

            /// <summary>
            /// Reads Exception.Message, so e must be an Exception.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetErrorMessage(object e)
            {
                return ((System.Exception)e).Message;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatText(object e, object h)
            {
                return string.Concat((string)e, (string)h);
            }

            /// <summary>
            /// Hands the combined text to App.Diagnostics.LogWriter.WriteLogEntry as an object.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void LogError(object e)
            {
                App.Diagnostics.LogWriter.WriteLogEntry(e);
            }
        }

        private sealed partial class RawDecoder
        {
            /// <summary>
            /// Supplies RawHeight, used as the divisor that splits a flat index, and ColorCount,
            /// which is passed to ClassifyQuadrant.
            /// </summary>
            public ImageFilters2.FilterPanel.DecodeRequest config;
            /// <summary>
            /// Output array with one float per flat index, written by ProcessPixel.
            /// </summary>
            public float[] rawData;
            /// <summary>
            /// Input samples, read at the same index that is written in rawData.
            /// </summary>
            public ushort[] decodedRaw;
            /// <summary>
            /// sourceMax, blackLevel, whiteGain and gain go unchanged to ComputeWeightedValue for
            /// every pixel. whiteGain must be a uint[] at that point.
            /// </summary>
            public int sourceMax;
            public ushort[] blackLevel;
            public uint[] whiteGain;
            public ushort[] gain;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public RawDecoder()
            {
                InitializeCore();
                OnRawDecoderCreated(this);
            }
            
            /// <summary>
            /// Handles one flat index. Among this instance's fields it writes only rawData[i].
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ProcessPixel(int i)
            {
                // Example with RawHeight 1000: i = 1005 gives column 5 and row 1, so RawHeight
                // acts as the number of entries per row of the flat array.
                int column = i % config.RawHeight;
                int row = i / config.RawHeight;
                // The int returned by ClassifyQuadrant for ColorCount, column and row becomes the
                // third argument of ComputeWeightedValue, together with the raw sample and the
                // calibration fields.
                rawData[i] = ApplyCorrection(decodedRaw[i], sourceMax, ComputeChannel(config.ColorCount, column, row), blackLevel, whiteGain, gain);
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeCore()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeChannel(int e, int h, int i)
            {
                return BitmapConverter.ClassifyQuadrant(e, h, i);
            }

            /// <summary>
            /// Only o is cast here, to uint[]. j and x pass through as object.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static float ApplyCorrection(ushort e, int h, int i, object j, object o, object x)
            {
                return BitmapConverter.ComputeWeightedValue(e, h, i, j, (uint[])o, x);
            }
        }

        private sealed partial class Rgb8Buffer
        {
            /// <summary>
            /// Packed rows of 3 bytes per pixel with no padding. Row y starts at y * width * 3.
            /// </summary>
            public byte[] Rgb888Bytes;
            public int width;
            /// <summary>
            /// Address of the first destination row. Each following row starts stride bytes further
            /// on.
            /// </summary>
            public nint scan0;
            public int stride;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Rgb8Buffer()
            {
                InitializeCore();
                OnRgb8BufferCreated(this);
            }
            
            /// <summary>
            /// Example: width 10, stride 32 and y 2 copy 30 bytes from offset 60 of Rgb888Bytes to
            /// scan0 + 64. The 2 bytes at the end of that destination row are left untouched.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void CopyScanLine(int y)
            {
                CopyToNative(Rgb888Bytes, y * width * 3, OffsetScan(scan0, y * stride), width * 3);
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeCore()
            {
                Diagnostics2.Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static nint OffsetScan(nint e, int h)
            {
                return System.IntPtr.Add(e, h);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void CopyToNative(object e, int h, nint i, int j)
            {
                // Marshal.Copy goes from the managed array to native memory and throws if h plus j
                // runs past the end of the array.
                System.Runtime.InteropServices.Marshal.Copy((byte[])e, h, i, j);
            }
        }

        private sealed partial class Rgb16Buffer
        {
            public int width;
            /// <summary>
            /// Packed 16-bit samples, three per pixel. Row y starts at y * width * 3.
            /// </summary>
            public ushort[] Rgb16Samples;
            public nint scan0;
            public int stride;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public Rgb16Buffer()
            {
                InitializeCore();
                OnRgb16BufferCreated(this);
            }
            
            /// <summary>
            /// Converts one row to 8 bits per sample and writes each pixel's three samples in
            /// reverse order, so source sample 2 lands first in the output triplet.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal unsafe void ConvertScanLine(int y)
            {
                // The destination row start uses stride while the source offset uses width * 3, so
                // any padding at the end of each destination row is skipped.
                byte* row = (byte*)scan0 + y * stride;
                int start = y * width * 3;
                for (int i = 0; i < width; i++)
                {
                    int source = start + i * 3;
                    // The target index restarts at 0 for each row because row already points at
                    // the row start.
                    int target = i * 3;
                    // Adding 128 before dividing by 257 rounds to nearest. 65535 gives 65663 / 257
                    // = 255, 32768 gives 32896 / 257 = 128, and 0 gives 0, so results stay within
                    // 0 to 255 and the byte cast does not wrap.
                    row[target] = (byte)((Rgb16Samples[source + 2] + 128) / 257);
                    row[target + 1] = (byte)((Rgb16Samples[source + 1] + 128) / 257);
                    row[target + 2] = (byte)((Rgb16Samples[source] + 128) / 257);
                }
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeCore()
            {
                Diagnostics2.Bootstrapper.agzk();
            }
        }

        /// <summary>
        /// 41 uint fields in declaration order. As a struct with default sequential layout, field
        /// order sets its marshaled layout.
        /// </summary>
        private struct OcrBuffer
        {
            public uint Register01;
            public uint Register02;
            public uint Register03;
            public uint Register04;
            public uint Register05;
            public uint Register06;
            public uint Register07;
            public uint Register08;
            public uint Register09;
            public uint Register10;
            public uint Register11;
            public uint Register12;
            public uint Register13;
            public uint Register14;
            public uint Register15;
            public uint Register16;
            public uint Register17;
            public uint Register18;
            public uint Register19;
            public uint Register20;
            public uint Register21;
            public uint Register22;
            public uint Register23;
            public uint Register24;
            public uint Register25;
            public uint Register26;
            public uint Register27;
            public uint Register28;
            public uint Register29;
            public uint Register30;
            public uint Register31;
            public uint Register32;
            public uint Register33;
            public uint Register34;
            public uint Register35;
            public uint Register36;
            public uint Register37;
            public uint Register38;
            public uint Register39;
            public uint Register40;
            public uint Register41;
        }

        /// <summary>
        /// 20 uint fields under the same sequential layout rule.
        /// </summary>
        private struct OcrHandle
        {
            public uint Index01;
            public uint Index02;
            public uint Index03;
            public uint Index04;
            public uint Index05;
            public uint Index06;
            public uint Index07;
            public uint Index08;
            public uint Index09;
            public uint Index10;
            public uint Index11;
            public uint Index12;
            public uint Index13;
            public uint Index14;
            public uint Index15;
            public uint Index16;
            public uint Index17;
            public uint Index18;
            public uint Index19;
            public uint Index20;
        }

        /// <summary>
        /// 18 scalar fields, mixing uint and float, followed by four float arrays that are stored
        /// inline when marshaled.
        /// </summary>
        private struct ParameterBlock
        {
            public uint Setting01;
            public uint Setting02;
            public float Setting03;
            public float Setting04;
            public float Setting05;
            public float Setting06;
            public uint Setting07;
            public uint Setting08;
            public uint Setting09;
            public uint Setting10;
            public uint Setting11;
            public uint Setting12;
            public uint Setting13;
            public uint Setting14;
            public uint Setting15;
            public float Setting16;
            public float Setting17;
            public uint Setting18;
            
            /// <summary>
            /// ByValArray with SizeConst 4 lays out four floats inline. The three small tables are
            /// followed by a 128-float table.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] Table01;
            
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] Table02;
            
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] Table03;
            
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
            public float[] Table04;
        }

        /// <summary>
        /// Eight uint fields in sequential order.
        /// </summary>
        private struct ConvertParams
        {
            public uint Sample01;
            public uint Sample02;
            public uint Sample03;
            public uint Sample04;
            public uint Sample05;
            public uint Sample06;
            public uint Sample07;
            public uint Sample08;
        }

        /// <summary>
        /// Four uint fields in sequential order.
        /// </summary>
        private struct ShortConvertParams
        {
            public uint Span01;
            public uint Span02;
            public uint Span03;
            public uint Span04;
        }

        /// <summary>
        /// Three uint fields followed by one float.
        /// </summary>
        private struct AdvanceDcbParams
        {
            public uint Offset01;
            public uint Offset02;
            public uint Offset03;
            public float Offset04;
        }

        /// <summary>
        /// Element type of BitmapResult.Items and ProcessStats.Entries. BuildReport prints Label
        /// and Amount.
        /// </summary>
        internal struct HistogramBin
        {
            /// <summary>
            /// Marshaled as an inline buffer of 32 characters rather than as a pointer.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Label;
            public double Amount;
        }

        /// <summary>
        /// Scalar statistics followed by an inline array of 32 HistogramBin entries when marshaled,
        /// with EntryCount kept as a separate uint before it.
        /// </summary>
        private struct ProcessStats
        {
            public double Minimum;
            public double Maximum;
            public double Mean;
            public uint SampleCount;
            public double Deviation;
            public uint EntryCount;
            
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
            public HistogramBin[] Entries;
        }

        /// <summary>
        /// Five double fields in sequential order.
        /// </summary>
        private struct YuvStageStats
        {
            public double Coefficient1;
            public double Coefficient2;
            public double Coefficient3;
            public double Coefficient4;
            public double Coefficient5;
        }

        /// <summary>
        /// 63 fields mixing uint and float. Each field's type and position count toward the
        /// marshaled layout.
        /// </summary>
        private struct AdjustmentParams
        {
            public uint Value01;
            public uint Value02;
            public uint Value03;
            public uint Value04;
            public float Value05;
            public float Value06;
            public float Value07;
            public float Value08;
            public float Value09;
            public float Value10;
            public uint Value11;
            public uint Value12;
            public float Value13;
            public uint Value14;
            public float Value15;
            public float Value16;
            public float Value17;
            public uint Value18;
            public float Value19;
            public float Value20;
            public uint Value21;
            public float Value22;
            public float Value23;
            public float Value24;
            public float Value25;
            public float Value26;
            public float Value27;
            public uint Value28;
            public uint Value29;
            public float Value30;
            public float Value31;
            public float Value32;
            public uint Value33;
            public uint Value34;
            public uint Value35;
            public uint Value36;
            public uint Value37;
            public uint Value38;
            public float Value39;
            public uint Value40;
            public uint Value41;
            public uint Value42;
            public uint Value43;
            public uint Value44;
            public float Value45;
            public float Value46;
            public uint Value47;
            public uint Value48;
            public uint Value49;
            public uint Value50;
            public uint Value51;
            public uint Value52;
            public uint Value53;
            public uint Value54;
            public uint Value55;
            public uint Value56;
            public uint Value57;
            public uint Value58;
            public uint Value59;
            public float Value60;
            public uint Value61;
            public uint Value62;
            public uint Value63;
        }
    }
}
