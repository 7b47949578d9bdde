using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Resources2;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5
{
    // The panel's file-data cache: reads by path and method, file lengths, and the cache's upkeep; the
    // frame sources and documents use it without the rest of the panel.
    public partial class AnimatedImagePanel : DockContent
    {
        private static readonly object entriesLock = new object();
        private static readonly Dictionary<string, CacheEntry> entryCache = new Dictionary<string, CacheEntry>();
        private static int activeOperations;

        /// <summary>
        /// Interlocked keeps the count right when operations begin and end on different threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static void BeginOperation() { Interlocked.Increment(ref activeOperations); }

        [MethodImpl(MethodImplOptions.NoInlining)] public static void EndOperation() { Interlocked.Decrement(ref activeOperations); }

        /// <summary>
        /// Volatile.Read makes sure this sees the latest count written by other threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static bool HasActiveOperations() { return Volatile.Read(ref activeOperations) > 0; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ResolveText(object value, object context)
        {
            return IsNullOrEmptyString(context) ? (string)(value ?? string.Empty) : (string)ConcatThreeStrings(context, LookupResourceValue(149886), value);
        }

        /// <summary>
        /// The whole lookup, existence check and read happen under one lock, so two callers asking
        /// for the same key cannot both read the file and race to store it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryReadCached(object path, object method, out byte[] bytes, out string error)
        {
            bytes = null;
            error = null;
            if (IsNullOrEmptyString(path))
            {
                error = (string)LookupResourceValue(243696);
                return false;
            }
            // When bypassCache is set, the stored entry is not returned, but the fresh read below
            // still replaces it, so later callers get the new bytes.
            bool bypassCache = IsHelperReady();
            // The key is built from both path and method, so one path read two ways gets two
            // separate entries.
            string key = (string)InvokeHelper(path, method);
            object sync = entriesLock;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(sync, ref lockTaken);
                CacheEntry entry;
                if (!bypassCache && entryCache.TryGetValue(key, out entry))
                {
                    bytes = (byte[])entry.Payload;
                    return true;
                }
                // A missing path is reported and nothing is cached, so a later call checks again
                // instead of getting a stored failure.
                if (!FileExists(path))
                {
                    error = (string)ConcatTwoStrings(path, LookupResourceValue(243736));
                    return false;
                }
                DateTime? modified = GetFileLastWriteUtc(path);
                byte[] data = (byte[])ReadFileBytes(path);
                entryCache[key] = new CacheEntry { Payload = data, LastUpdated = modified };
                bytes = data;
                return true;
            }
            finally
            {
                // Release only if Enter actually took the lock; releasing an unheld monitor would
                // throw.
                if (lockTaken)
                {
                    ReleaseMonitor(sync);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetFileLength(object path, object method, out long length, out string error)
        {
            length = 0L;
            error = null;
            // A path that passes both checks is measured directly. If that throws, the error is
            // returned with no fallback to the cache.
            if (!IsNullOrEmptyString(path) && FileExists(path))
            {
                try
                {
                    length = GetFileLength(new FileInfo((string)path));
                    return true;
                }
                catch (Exception ex)
                {
                    error = (string)GetExceptionMessage(ex);
                    return false;
                }
            }
            // Any other path goes through the cached read, and its length is the byte count of
            // what was read.
            byte[] bytes;
            if (TryReadCached(path, method, out bytes, out error))
            {
                length = bytes.Length;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Reads length bytes from the start of the file into a new array; a shorter file or a
        /// failed read returns false with the error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryReadFileBytes(object path, int length, out byte[] data, out string error)
        {
            data = null;
            error = null;
            try
            {
                using (FileStream stream = File.OpenRead((string)path))
                {
                    byte[] buffer = new byte[length];
                    int offset = 0;
                    while (offset < length)
                    {
                        int read = ReadStreamBytes(stream, buffer, offset, length - offset);
                        if (read <= 0)
                            throw new EndOfStreamException();
                        offset += read;
                    }
                    data = buffer;
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>Drops every cached read of the file, whatever method it was read with.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveMatching(object path)
        {
            if (IsNullOrEmptyString(path))
                return;
            string suffix = (string)ConcatTwoStrings(LookupResourceValue(149886), path);
            lock (entriesLock)
            {
                foreach (string key in entryCache.Keys.ToArray())
                {
                    if (EqualsWithComparison(key, path, StringComparison.OrdinalIgnoreCase) || EndsWithComparison(key, suffix, StringComparison.OrdinalIgnoreCase))
                        entryCache.Remove(key);
                }
            }
        }

        /// <summary>The number of cached files and the bytes they hold.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCacheStats(out int count, out long bytes)
        {
            lock (entriesLock)
            {
                count = GetDictionaryCount(entryCache);
                bytes = entryCache.Values.Sum(entry => (long)((byte[])entry.Payload).Length);
            }
        }

        /// <summary>
        /// A null argument returns true. A non-string argument throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNullOrEmptyString(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupResourceValue(int id)
        {
            return ResourceStrings.agwv(id);
        }

        /// <summary>
        /// Null parts concatenate as empty strings, so the result is never null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return (string)first + (string)second + (string)third;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsHelperReady()
        {
            return HasActiveOperations();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object InvokeHelper(object first, object second)
        {
            return ResolveText(first, second);
        }

        /// <summary>
        /// This returns false, never throws, for null, empty or invalid paths and for paths the caller
        /// cannot access.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileExists(object path)
        {
            return System.IO.File.Exists((string)path);
        }

        /// <summary>
        /// For a missing file this returns a fixed sentinel time instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetFileLastWriteUtc(object path)
        {
            return System.IO.File.GetLastWriteTimeUtc((string)path);
        }

        /// <summary>
        /// The whole file is loaded into memory. Files of 2 GB or more throw IOException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadFileBytes(object path)
        {
            return System.IO.File.ReadAllBytes((string)path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatTwoStrings(object first, object second)
        {
            return (string)first + (string)second;
        }

        /// <summary>
        /// This throws SynchronizationLockException unless the calling thread holds the lock. Each
        /// Monitor.Enter needs exactly one matching Exit on the same thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseMonitor(object lockObject)
        {
            Monitor.Exit(lockObject);
        }

        /// <summary>
        /// FileInfo caches the length from its first access. It throws FileNotFoundException if the
        /// file does not exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetFileLength(object fileInfo)
        {
            return ((FileInfo)fileInfo).Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }

        /// <summary>
        /// This may return fewer bytes than count, and returns 0 only at end of stream. Callers must
        /// loop until they have all the bytes they need.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadStreamBytes(object stream, object buffer, int offset, int count)
        {
            return ((Stream)stream).Read((byte[])buffer, offset, count);
        }

        /// <summary>
        /// A null text throws NullReferenceException. A null other returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool EqualsWithComparison(object text, object other, StringComparison comparison)
        {
            return ((string)text).Equals((string)other, comparison);
        }

        /// <summary>
        /// An empty suffix always matches. A null suffix throws ArgumentNullException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool EndsWithComparison(object text, object suffix, StringComparison comparison)
        {
            return ((string)text).EndsWith((string)suffix, comparison);
        }

        /// <summary>
        /// The cast requires exactly Dictionary&lt;string, CacheEntry&gt;. Any other instantiation
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetDictionaryCount(object dictionary)
        {
            return ((Dictionary<string, CacheEntry>)dictionary).Count;
        }

        private partial class CacheEntry
        {
            public object Payload;
            /// <summary>
            /// Null until a time is assigned.
            /// </summary>
            public Nullable<DateTime> LastUpdated;

            /// <summary>Instance hook; nothing implements it.</summary>
            static partial void InitializeEntry(CacheEntry instance);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CacheEntry()
            {
                // The bootstrapper is initialized before the entry's own fields are set.
                InitializeRuntime();
                InitializeEntry(this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitializeRuntime()
            {
                Diagnostics2.Bootstrapper.Initialize();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysTrue()
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysFalse()
            {
                return false;
            }
        }
    }
}
