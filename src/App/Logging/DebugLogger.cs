/*
 * Writes timestamped debug lines to a file in the application's base directory when an environment
 * variable matches a configured value, ignoring case. That variable is read once in the static
 * constructor. WriteLog takes a lock, resolves the path on first use, empties an existing file
 * over 2 MiB, then appends one entry, swallowing any failure. SanitizeText rewrites two configured
 * substrings in a given text, and two Stopwatch helpers measure elapsed time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace App.Logging
{
    internal static class DebugLogger
    {
        /// <summary>
        /// Guards logPath, initialized and the append so concurrent WriteLog calls write whole
        /// entries one at a time.
        /// </summary>
        private static readonly object syncRoot;

        /// <summary>
        /// Set once by the static constructor; when false, WriteLog returns immediately without
        /// locking.
        /// </summary>
        private static readonly bool isEnabled;

        /// <summary>
        /// Set on the first locked write, then reused.
        /// </summary>
        private static object logPath;

        /// <summary>
        /// Set only after the size check succeeds, so a throwing first attempt is retried on the
        /// next call.
        /// </summary>
        private static bool initialized;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long StartStopwatch()
        {
            return ReadTimestamp();
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double ElapsedMilliseconds(long start)
        {
            // The tick difference becomes a double before division: with a Frequency of 1,000,000,
            // a difference of 1,500 ticks gives 1,500 × 1000 / 1,000,000 = 1.5 ms. Start must come
            // from StartStopwatch or ReadTimestamp.
            return (ReadTimestamp() - start) * 1000d / Stopwatch.Frequency;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteLog(object message)
        {
            if (!isEnabled)
            {
                return;
            }

            // Any exception inside, including a non-string message failing the cast in
            // ConcatLogEntry, is caught and the entry dropped.
            try
            {
                object lockObject = syncRoot;
                bool lockTaken = false;
                try
                {
                    // lockTaken records whether Enter succeeded, so the finally block releases
                    // only a lock actually held.
                    Monitor.Enter(lockObject, ref lockTaken);
                    if (!initialized)
                    {
                        logPath = CombinePath(GetBaseDirectory(GetCurrentDomain()), GetResourceString(157888));
                        // 2097152 bytes is 2 MiB; checked only on the first write of the process,
                        // so the file can exceed it later in the run.
                        if (FileExists(logPath) && GetFileLength(new FileInfo((string)logPath)) > 2097152L)
                        {
                            TruncateFile(logPath, string.Empty);
                        }

                        initialized = true;
                    }

                    // No format provider is passed, so the timestamp follows the current culture
                    // and can vary with the machine's locale. Resource 8688, the separator here,
                    // is also the first replacement value in SanitizeText.
                    AppendText(logPath, ConcatLogEntry(GetNow().ToString((string)GetResourceString(157930)), GetResourceString(8688), message, GetNewLine()));
                }
                finally
                {
                    if (lockTaken)
                    {
                        ReleaseLock(lockObject);
                    }
                }
            }
            catch
            {
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string SanitizeText(object text)
        {
            // Null becomes empty first so the Replace calls receive a string. The replacements run
            // in order, and the second sees the output of the first, so text inserted by the first
            // is also subject to the second.
            return (string)ReplaceText(ReplaceText(text ?? string.Empty, GetResourceString(157958), GetResourceString(8688)), GetResourceString(157964), GetResourceString(157970));
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static DebugLogger()
        {
            // Runs before the lock object and the enabled flag are set.
            RunStartup();
            syncRoot = new object();
            // An unset variable yields null, which string.Equals treats as unequal to any non-null
            // value.
            isEnabled = EqualsIgnoreCase(GetEnvironmentValue(GetResourceString(157980)), GetResourceString(124864), StringComparison.OrdinalIgnoreCase);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long ReadTimestamp()
        {
            // Raw ticks in units of 1/Stopwatch.Frequency seconds.
            return Stopwatch.GetTimestamp();
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCurrentDomain()
        {
            return AppDomain.CurrentDomain;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetBaseDirectory(object domain)
        {
            return ((AppDomain)domain).BaseDirectory;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int id)
        {
            return Resources2.ResourceStrings.agwv(id);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CombinePath(object directory, object fileName)
        {
            return Path.Combine((string)directory, (string)fileName);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool FileExists(object path)
        {
            return File.Exists((string)path);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long GetFileLength(object fileInfo)
        {
            return ((FileInfo)fileInfo).Length;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void TruncateFile(object path, object contents)
        {
            File.WriteAllText((string)path, (string)contents);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DateTime GetNow()
        {
            // Local time, not UTC.
            return DateTime.Now;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetNewLine()
        {
            return Environment.NewLine;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatLogEntry(object timestamp, object separator, object message, object newLine)
        {
            // Null elements are treated as empty strings by string.Concat.
            return string.Concat(new string[]
            {
                (string)timestamp,
                (string)separator,
                (string)message,
                (string)newLine
            });
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AppendText(object path, object contents)
        {
            File.AppendAllText((string)path, (string)contents);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ReleaseLock(object lockObject)
        {
            // Valid only while the calling thread holds the lock.
            Monitor.Exit(lockObject);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            // Replaces every occurrence using ordinal comparison; a null newValue deletes the
            // matches.
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RunStartup()
        {
            Diagnostics2.Bootstrapper.agzk();
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetEnvironmentValue(object name)
        {
            // Returns null when the variable is not set.
            return Environment.GetEnvironmentVariable((string)name);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool EqualsIgnoreCase(object first, object second, StringComparison comparison)
        {
            return string.Equals((string)first, (string)second, comparison);
        }

    }
}
