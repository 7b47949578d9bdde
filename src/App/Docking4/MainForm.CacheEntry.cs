namespace App.Docking4
{
    using System;
    using System.Drawing;
    using System.Threading;

    public partial class MainForm
    {
        /// <summary>which job a queued cache entry belongs to</summary>
        internal enum EntryKind
        {
            eHistogramVelviren,
            eHistogramData,
            eMetadata
        }

        /// <summary>the image figures a metadata entry is compared by</summary>
        internal struct EntryMetrics
        {
            public int Stride;
            public int Rows;
            public int BitDepth;
            public int Channels;
            public string FormatName;
            public string SourceName;
        }

        /// <summary>one job queued to the background worker (QueueWork), compared by EntriesEqual</summary>
        internal sealed class CacheEntry
        {
            public int Index;
            public EntryKind Owner;
            public bool IsDone;
            public object PreparedData;
            public Bitmap WorkBitmap;
            public object SourceImage;
            public CancellationToken CancelToken;
            public object Tag;
            public Rectangle Bounds;
            public object Target;
            public int Mode;
            public int Width;
            public int Height;
            public string Label;
            public int[] Samples;
            public int SampleOffset;
            public int BinCount;
            public int Channel;
            public double Scale;
            public double Threshold;
            public int Version;
            public EntryMetrics Metrics;
        }

        /// <summary>the result of one background job, handed to ApplyTileResult on the UI thread</summary>
        internal sealed class PendingState
        {
            public CacheEntry Entry;
            public Bitmap Result;
        }

        internal static bool yeh(Rectangle first, Rectangle second) => first != second;

        /// <summary>
        /// runs on the worker: a histogram entry's working copy of the image becomes the result
        /// </summary>
        internal static object BuildTileResult(object e)
        {
            CacheEntry entry = (CacheEntry)e;
            entry.CancelToken.ThrowIfCancellationRequested();
            PendingState state = new PendingState();
            state.Entry = entry;
            state.Result = entry.WorkBitmap;
            entry.WorkBitmap = null;
            entry.IsDone = true;
            return state;
        }

        /// <summary>
        /// back on the UI thread: the finished item is let go and the waiting one, if any, starts
        /// </summary>
        private void ApplyTileResult(CacheEntry entry, PendingState result)
        {
            if (result != null && result.Entry != null && result.Entry.Index == changeCount)
            {
                entry.PreparedData = result.Result;
            }
            else if (result != null && result.Result != null)
            {
                result.Result.Dispose();
            }
            if (currentItem == entry)
            {
                currentItem = null;
            }
            CacheEntry waiting = captionCache as CacheEntry;
            captionCache = null;
            if (waiting != null && !IsDisposed)
            {
                ProcessWorkItem(waiting);
            }
        }
    }
}
