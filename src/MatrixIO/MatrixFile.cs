/*
 * Reads and writes a two-dimensional array as text. SaveMatrix writes a header line built from a
 * resource format string with the row and column counts, then one line per row of element strings
 * joined by a resource separator. LoadMatrix reads the first two space-separated tokens of the
 * header as those counts and converts each space-separated token of the following lines to the
 * requested element type. Both methods reach files and arrays only through the helpers below. Any
 * exception surfaces as a plain ApplicationException, and the stream is closed in finally whether
 * or not the work succeeded.
 */
namespace MatrixIO
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    internal partial class MatrixFile
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveMatrix(object e, object h) {
            // Starts as null so the finally block only closes a writer that was actually created,
            // since the length lookups run before the file is opened.
            StreamWriter i = null; // вихідний поток
            try
            {
                // Dimension 0 gives rows and dimension 1 columns, so an array with fewer than two
                // dimensions throws here.
                int j = (int)GetArrayLength(h, 0); // кількість рядків
                int o = (int)GetArrayLength(h, 1); // кількість стовпців
                i = (StreamWriter)CreateTextWriter(e); // вихідний файл
                WriteFormattedLine(
                    i, 
                    GetResourceString(242330), 
                    j, 
                    o
                );
                // For a 2 by 3 array this writes the header and then two lines, each holding three
                // element strings.
                for (int x = 0; x < j; x++)
                {
                    string[] y = new string[o];
                    for (int @as = 0; @as < o; @as++)
                    {
                        // A null element throws here and ends the save partway through the file.
                        y[@as] = GetElement(h, x, @as).ToString();
                    }
                    WriteLine4(
                        i, 
                        JoinWithSeparator(
                            GetResourceString(8688), 
                            y
                        )
                    );
                }
            } catch (Exception) {
                // The original exception is not attached, so callers see only ApplicationException
                // and none of its detail.
                throw new ApplicationException();
            } finally {
                if (i != null)
                {
                    CloseWriter(i);
                }
            }
        }
        // file -> array
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Array LoadMatrix(object e, Type h) {
            StreamReader i = null; // вхідний поток
            Array j;
            try {
                i = (StreamReader)OpenTextReader(e); // вхідний файл
                // Only the first two tokens of the header are used, and anything after them is
                // ignored.
                string[] o = (
                    (string[])SplitLine(
                        ReadNextLine(i), 
                        new[] { ' ' }
                    )
                );
                int x = ParseInt(o[0]); // кількість рядків
                int y = ParseInt(o[1]); // кількість стовпців
                // h is both the element type of the new array and the target type of every
                // conversion below.
                j = (Array)CreateArray(h, x, y);
                for (int @as = 0; @as < x; @as++)
                {
                    // If the file ends early, ReadNextLine yields null and the split throws, which
                    // becomes ApplicationException like every other failure.
                    o = (
                        (string[])SplitLine(
                            ReadNextLine(i), 
                            new[] { ' ' }
                        )
                    );
                    for (int by = 0; by < y; by++)
                    {
                        // Tokens beyond the column count are ignored, and a short row throws on
                        // o[by]. Two adjacent spaces give an empty token, which ChangeType cannot
                        // turn into a numeric type.
                        SetElement(
                            j, 
                            ConvertValue(
                                o[by], 
                                h
                            ), 
                            @as, 
                            by
                        );
                    }
                }
            } catch (Exception) {
                throw new ApplicationException();
            } finally {
                if (i != null)
                {
                    CloseReader(i);
                }
            }
            // j is always assigned here, because every failure inside the try ends in a throw.
            return (j);
        }
        #region Helpers
        /// <summary>
        /// Each helper casts its object arguments to the concrete type and makes a single framework
        /// call, so a wrong argument type fails with InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetArrayLength(object e, int h)
        {
            return ((Array)e).GetLength(h);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateTextWriter(object e)
        {
            // File.CreateText creates the file or overwrites an existing one at that path.
            return File.CreateText((string)e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int e)
        {
            // Looks up a string by its number, and SaveMatrix uses it for both the header format
            // and the value separator.
            return Resources2.ResourceStrings.agwv(e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteFormattedLine(object e, object h, object i, object j)
        {
            ((TextWriter)e).WriteLine((string)h, i, j);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetElement(object e, int h, int i)
        {
            return ((Array)e).GetValue(h,i);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object JoinWithSeparator(object e, object h)
        {
            return string.Join((string)e, (string[])h);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteLine4(object e, object h)
        {
            ((TextWriter)e).WriteLine((string)h);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseWriter(object e)
        {
            ((TextWriter)e).Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object OpenTextReader(object e)
        {
            return File.OpenText((string)e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadNextLine(object e)
        {
            return ((TextReader)e).ReadLine();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SplitLine(object e, object h)
        {
            return ((string)e).Split((char[])h);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ParseInt(object e)
        {
            return int.Parse((string)e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateArray(Type e, int h, int i)
        {
            return Array.CreateInstance(e, h, i);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConvertValue(object e, Type h)
        {
            // Convert.ChangeType parses strings with the current culture, so decimal separators in
            // the file must match it.
            return Convert.ChangeType(e, h);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetElement(object e, object h, int i, int j)
        {
            ((Array)e).SetValue(h, i, j);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseReader(object e)
        {
            ((TextReader)e).Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeDependencies()
        {
            Diagnostics2.Bootstrapper.agzk();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void OnMatrixFileCreated(object file)
        {
        }
        #endregion
        /// <summary>
        /// Calls InitializeDependencies before OnMatrixFileCreated and sets no instance state,
        /// since the save and load methods are static.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixFile()
        {
            InitializeDependencies();
            OnMatrixFileCreated(this);
        }
    }
}
