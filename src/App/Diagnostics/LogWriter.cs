/*
 * Appends timestamped text lines to a log file in the application's base directory, but only when
 * an environment variable matches a configured value, ignoring case. That variable is read once
 * during type initialization. The static constructor runs a startup call, creates the lock object
 * and fixes the enabled flag. WriteLogEntry then resolves the file path on its first call under
 * that lock, empties an existing file larger than 4 MiB, and appends one entry per call. Stopwatch
 * helpers and a process-wide sequence counter give callers timing values and ordered numbers,
 * while small static wrappers carry out the file and string operations.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace App.Diagnostics
{
    internal static class LogWriter
    {
        /// <summary>
        /// Lock shared by every WriteLogEntry call; it guards logPath, initialized and the file
        /// append so entries from different threads do not interleave.
        /// </summary>
        private static readonly object syncRoot;

        /// <summary>
        /// Fixed once in the static constructor; when false, WriteLogEntry returns before touching
        /// the lock or the file system.
        /// </summary>
        private static readonly bool isEnabled;

        /// <summary>
        /// Full log file path, set on the first locked write and reused by every later one.
        /// </summary>
        private static object logPath;

        /// <summary>
        /// Becomes true only after path resolution and the size check finish, so if either throws,
        /// the next call retries them.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Advanced only through Interlocked in NextSequence.
        /// </summary>
        private static int sequence;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal static bool GetIsEnabled()
        {
            return isEnabled;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int NextSequence()
        {
            // Interlocked.Increment returns the new value, so the first call yields 1 and
            // concurrent callers get distinct numbers; past int.MaxValue it wraps to int.MinValue.
            return Interlocked.Increment(ref sequence);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long StartStopwatchTicks()
        {
            return ReadTimestampTicks();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double ElapsedMillisecondsSince(long start)
        {
            // Multiplying by 1000d turns the tick difference into a double before dividing, so
            // short intervals keep their fraction: with a Frequency of 10,000,000, a difference of
            // 25,000 ticks gives 25,000 × 1000 / 10,000,000 = 2.5 ms. The start value must come
            // from StartStopwatchTicks or ReadTimestampTicks, because Stopwatch ticks are not
            // DateTime ticks.
            return (ReadTimestampTicks() - start) * 1000d / Stopwatch.Frequency;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string FormatMilliseconds(double milliseconds)
        {
            // Formats with the invariant culture so the decimal separator does not change with the
            // user's locale; the pattern itself comes from the resource table.
            return milliseconds.ToString((string)GetLogResourceString(158038), (IFormatProvider)GetInvariantCulture());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteLogEntry(object message)
        {
            // Checked before anything else, so a disabled logger costs one field read per call.
            if (!isEnabled)
            {
                return;
            }

            // Any exception from path building, file access, casting or formatting is caught below
            // and discarded, so callers do not see logging failures and that entry is lost.
            try
            {
                object lockObject = syncRoot;
                bool lockTaken = false;
                try
                {
                    // The ref lockTaken overload records whether the lock was actually acquired,
                    // so the finally block releases only a lock this call holds.
                    Monitor.Enter(lockObject, ref lockTaken);
                    if (!initialized)
                    {
                        logPath = CombineLogPath(GetAppBaseDirectory(GetAppCurrentDomain()), GetLogResourceString(158046));
                        // The size check runs once per process, at the first write; 4194304 bytes
                        // is 4 MiB. A larger existing file is emptied rather than deleted, and it
                        // can grow past this limit later in the same run.
                        if (LogFileExists(logPath) && GetLogFileLength(new FileInfo((string)logPath)) > 4194304L)
                        {
                            OverwriteLogFile(logPath, string.Empty);
                        }

                        initialized = true;
                    }

                    // The entry is timestamp, separator, message and Environment.NewLine
                    // concatenated, with local time formatted in the invariant culture. A message
                    // that is not a string makes the cast in BuildLogEntry throw, which the outer
                    // catch swallows; a null message yields a line with nothing after the
                    // separator. AppendAllText creates the file if it is missing.
                    AppendLogText(logPath, BuildLogEntry(GetCurrentTime().ToString((string)GetLogResourceString(157930), (IFormatProvider)GetInvariantCulture()), GetLogResourceString(8688), message, GetLineSeparator()));
                }
                finally
                {
                    if (lockTaken)
                    {
                        ReleaseWriteLock(lockObject);
                    }
                }
            }
            catch
            {
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static LogWriter()
        {
            // Runs before syncRoot and isEnabled are assigned.
            RunInitialization();
            syncRoot = new object();
            // If the variable is unset, null is compared, and string.Equals returns false against
            // any non-null value, so logging stays off for the whole process.
            isEnabled = MatchesIgnoreCase(GetConfigValue(GetLogResourceString(158096)), GetLogResourceString(124864), StringComparison.OrdinalIgnoreCase);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long ReadTimestampTicks()
        {
            // Raw ticks whose unit is 1/Stopwatch.Frequency seconds.
            return Stopwatch.GetTimestamp();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLogResourceString(int id)
        {
            return Resources2.ResourceStrings.agwv(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetInvariantCulture()
        {
            return CultureInfo.InvariantCulture;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAppCurrentDomain()
        {
            return AppDomain.CurrentDomain;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAppBaseDirectory(object domain)
        {
            return ((AppDomain)domain).BaseDirectory;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CombineLogPath(object directory, object fileName)
        {
            return Path.Combine((string)directory, (string)fileName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool LogFileExists(object path)
        {
            return File.Exists((string)path);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long GetLogFileLength(object fileInfo)
        {
            return ((FileInfo)fileInfo).Length;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void OverwriteLogFile(object path, object contents)
        {
            File.WriteAllText((string)path, (string)contents);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DateTime GetCurrentTime()
        {
            // Local time, not UTC, so timestamps follow the machine's time zone.
            return DateTime.Now;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLineSeparator()
        {
            return Environment.NewLine;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object BuildLogEntry(object timestamp, object separator, object message, object newLine)
        {
            // string.Concat treats null elements as empty strings.
            return string.Concat(new string[]
            {
                (string)timestamp,
                (string)separator,
                (string)message,
                (string)newLine
            });
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AppendLogText(object path, object contents)
        {
            File.AppendAllText((string)path, (string)contents);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ReleaseWriteLock(object lockObject)
        {
            // Valid only while the calling thread holds the lock; WriteLogEntry ensures this
            // through lockTaken.
            Monitor.Exit(lockObject);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RunInitialization()
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetConfigValue(object name)
        {
            // Returns null when the variable is not set.
            return Environment.GetEnvironmentVariable((string)name);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool MatchesIgnoreCase(object first, object second, StringComparison comparison)
        {
            return string.Equals((string)first, (string)second, comparison);
        }

    }
}
