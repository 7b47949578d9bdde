/*
 * Produces preview bitmaps for the image canvas on thread-pool workers, using two single-slot
 * queues guarded by previewLock. Refresh snapshots an image buffer into a RenderRequest and runs
 * RenderRequestWorker. TryEnqueueSized and TryEnqueueUnsized go through QueueJob, which stores a
 * CacheRecord for PreviewWorker; unforced jobs there are throttled to about one result per 67 ms.
 * Both paths stamp each request from the shared activeCount, so any newer enqueue on either path
 * makes an in-flight result stale, and stale bitmaps are disposed instead of shown. Fresh bitmaps
 * are posted to the UI thread with BeginInvoke; DecodeThumbnail and RenderThumbnail build 24bpp
 * bitmaps from a CacheRecord and a RenderRequest.
 */
using App.Docking3;
using App.Reporting2;
using ImageDecoders;
using ImageProcessing;
using Imaging10;
using Imaging3;
using PixelScope2;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace ImageViewer3
{
    public partial class PreviewDockContent : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private sealed partial class ImageCanvas : Control
        {
            /// <summary>
            /// Queues a background render of buffer for content only when content is the active
            /// content and not busy, the cached canvas size is positive, and no render worker is
            /// running or queued. In any other case the call is dropped rather than replacing the
            /// pending request.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Refresh(ImageDockContent content, ImageBuffer buffer)
            {
                // Both sizes are read once, so the checks below and ThumbnailSize use the same
                // pair even if another thread changes the cached fields meanwhile.
                int width = Volatile.Read(ref cachedWidth);
                int height = Volatile.Read(ref cachedHeight);
                // Reference comparison through object casts, so any overloaded equality on the
                // content type is not used.
                if ((object)content == null || (object)content != activeContent)
                {
                    return;
                }
                if (buffer == null || IsBusy(content))
                {
                    return;
                }
                if (width <= 0 || height <= 0)
                {
                    return;
                }
                object lockObject = previewLock;
                bool lockTaken = false;
                try
                {
                    // This early check under the lock avoids copying the buffer when the request
                    // would be dropped anyway.
                    Monitor.Enter(lockObject, ref lockTaken);
                    if (isStopped || pendingRequest2 != null)
                    {
                        return;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitLock(lockObject);
                    }
                }
                // The worker receives the CopyObject result rather than the caller's buffer; a
                // null result ends the call with nothing queued.
                ImageBuffer copy = (ImageBuffer)CopyObject(buffer);
                if (copy == null)
                {
                    return;
                }
                // Version is converted to int and then to uint, so in an unchecked context a
                // negative value wraps, e.g. -1 becomes 4294967295. Data holds the result of
                // Clone2(true), not Source2 itself, or null when there are no adjustments.
                RenderRequest request = new RenderRequest
                {
                    Source = content,
                    Key = copy,
                    Cache = content.Options,
                    Data = (content.Source2 != null) ? ((ImageAdjustments)content.Source2).Clone2(true) : null,
                    ThumbnailSize = new Size(width, height),
                    Version = (uint)(int)GetTileSource(content),
                    IsLoaded = HasTransparency(content),
                    IsPending = IsAnimated(content)
                };
                object queueLock = previewLock;
                bool queueLockTaken = false;
                try
                {
                    Monitor.Enter(queueLock, ref queueLockTaken);
                    // Checked again because another thread may have queued a request or started
                    // the worker while the copy was made outside the lock.
                    if (isStopped || pendingRequest2 != null)
                    {
                        return;
                    }
                    // activeCount is shared with QueueJob, so this generation is invalidated by
                    // any later preview job as well as by a later Refresh.
                    activeCount++;
                    request.Generation = activeCount;
                    pendingRequest2 = request;
                    // isStopped marks the render worker as running and stays true until the worker
                    // finds the slot empty, which is what makes Refresh calls made during a render
                    // return early.
                    isStopped = true;
                }
                finally
                {
                    if (queueLockTaken)
                    {
                        ExitLock(queueLock);
                    }
                }
                QueueWorkItem(new WaitCallback(RenderRequestWorker));
            }

            /// <summary>
            /// Queues a forced job with the given priority; forced jobs skip the 67 ms throttle in
            /// PreviewWorker and do not update lastTimestamp.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool TryEnqueueSized(ImageDockContent content, int priority, bool cached)
            {
                return QueueJob(content, priority, cached, true);
            }

            /// <summary>
            /// Queues an unforced job with priority 0, which PreviewWorker throttles.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool TryEnqueueUnsized(ImageDockContent content, bool cached)
            {
                return QueueJob(content, 0, cached, false);
            }

            /// <summary>
            /// Returns false when content is not active or the cached size is not positive. Returns
            /// true when the job is stored, and also when content is busy, in which case nothing is
            /// queued. Unlike Refresh, a new job replaces any pending one, so only the latest
            /// waits. isReady is set and cleared under the lock, so this path starts a new
            /// PreviewWorker only when none is running.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool QueueJob(ImageDockContent content, int priority, bool cached, bool forced)
            {
                int width = Volatile.Read(ref cachedWidth);
                int height = Volatile.Read(ref cachedHeight);
                if ((object)content == null || (object)content != activeContent)
                {
                    return false;
                }
                if (width <= 0 || height <= 0)
                {
                    return false;
                }
                if (IsBusy(content))
                {
                    return true;
                }
                CacheRecord record = new CacheRecord
                {
                    Source = content,
                    Priority = priority,
                    IsCached = cached,
                    IsForced = forced,
                    ThumbSize = new Size(width, height),
                    Version = (uint)(int)GetTileSource(content),
                    IsLoaded = HasTransparency(content),
                    IsPending = IsAnimated(content)
                };
                bool startWorker = false;
                object lockObject = previewLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject, ref lockTaken);
                    activeCount++;
                    record.Generation = activeCount;
                    // Overwrites any job the worker has not yet taken; the older job is dropped.
                    pendingJob = record;
                    if (!isReady)
                    {
                        isReady = true;
                        startWorker = true;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitLock(lockObject);
                    }
                }
                // QueueWorkItem is called after the lock is released, so the lock is not held
                // while scheduling.
                if (startWorker)
                {
                    QueueWorkItem(new WaitCallback(PreviewWorker));
                }
                return true;
            }

            /// <summary>
            /// Builds a new ImageBuffer field by field from source. Pixel data and palette go
            /// through CloneArray instead of being assigned directly, and null arrays stay null. A
            /// null source gives null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static ImageBuffer ToMediaRecord(object source)
            {
                if (source == null)
                {
                    return null;
                }
                ImageBuffer buffer = new ImageBuffer();
                ImageCanvas.SetImageKind(buffer, ImageCanvas.GetImageKind(source));
                ImageCanvas.SetImageIndex(buffer, ImageCanvas.GetImageIndex(source));
                ImageCanvas.SetImageWidth(buffer, ImageCanvas.GetImageWidth(source));
                ImageCanvas.SetImageHeight(buffer, ImageCanvas.GetImageHeight(source));
                ImageCanvas.SetBitDepth(buffer, ImageCanvas.GetBitDepth(source));
                ImageCanvas.SetImageName(buffer, ImageCanvas.GetImageName(source));
                ImageCanvas.SetPixelData(buffer, (ImageCanvas.GetPixelData(source) != null) ? ((byte[])ImageCanvas.CloneArray(ImageCanvas.GetPixelData(source))) : null);
                ImageCanvas.SetPalette(buffer, (ImageCanvas.GetPalette(source) != null) ? ((ushort[])ImageCanvas.CloneArray(ImageCanvas.GetPalette(source))) : null);
                ImageCanvas.SetCompression(buffer, ImageCanvas.GetCompression(source));
                ImageCanvas.SetStride(buffer, ImageCanvas.GetStride(source));
                ImageCanvas.SetStorageFormat(buffer, ImageCanvas.GetStorageFormat(source));
                ImageCanvas.SetChannels(buffer, ImageCanvas.GetChannels(source));
                ImageCanvas.SetPlanes(buffer, ImageCanvas.GetPlanes(source));
                ImageCanvas.SetComment(buffer, ImageCanvas.GetComment(source));
                ImageCanvas.SetPlanar(buffer, ImageCanvas.IsPlanar(source));
                return buffer;
            }

            /// <summary>
            /// Drains pendingRequest2 in a loop. When the slot is empty it clears isStopped under
            /// the same lock and exits, so a Refresh arriving after that point starts a fresh
            /// worker.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void RenderRequestWorker(object state)
            {
                while (true)
                {
                    RenderState renderState = new RenderState();
                    renderState.Owner = this;
                    object lockObject = previewLock;
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(lockObject, ref lockTaken);
                        renderState.request = (RenderRequest)pendingRequest2;
                        pendingRequest2 = null;
                        if (renderState.request == null)
                        {
                            isStopped = false;
                            return;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            ExitLock(lockObject);
                        }
                    }
                    // Content that became null or busy since queueing is skipped, and the loop
                    // checks for another request.
                    if (renderState.request.Source == null || IsBusy(renderState.request.Source))
                    {
                        continue;
                    }
                    renderState.preview = (Bitmap)GetImageData(renderState.request);
                    bool stale;
                    object checkLock = previewLock;
                    bool checkLockTaken = false;
                    try
                    {
                        Monitor.Enter(checkLock, ref checkLockTaken);
                        // A result is stale when another render request is waiting or activeCount
                        // has moved on since this request was stamped, e.g. Generation 5 while
                        // activeCount is 6 after a QueueJob call.
                        stale = pendingRequest2 != null || renderState.request.Generation != activeCount;
                    }
                    finally
                    {
                        if (checkLockTaken)
                        {
                            ExitLock(checkLock);
                        }
                    }
                    if (stale)
                    {
                        if (renderState.preview != null)
                        {
                            // A stale bitmap has no other owner, so it is disposed here.
                            DisposeImage(renderState.preview);
                        }
                        continue;
                    }
                    if (renderState.preview == null)
                    {
                        continue;
                    }
                    try
                    {
                        // Once posted, the bitmap is left to RunStateMachine. It is disposed here
                        // only when the control is disposed, has no handle, or BeginInvoke throws.
                        if (!IsControlDisposed(this) && IsHandleCreated(this))
                        {
                            BeginInvokeDelegate(this, new MethodInvoker(renderState.RunStateMachine));
                        }
                        else
                        {
                            DisposeImage(renderState.preview);
                        }
                    }
                    catch
                    {
                        DisposeImage(renderState.preview);
                    }
                }
            }

            /// <summary>
            /// Takes the latest CacheRecord from pendingJob in a loop. When the slot is empty it
            /// clears isReady under the lock and exits, which lets QueueJob start a new worker.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void PreviewWorker(object state)
            {
                while (true)
                {
                    PreviewHelpers helpers = new PreviewHelpers();
                    helpers.Owner = this;
                    object lockObject = previewLock;
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(lockObject, ref lockTaken);
                        helpers.request = (CacheRecord)pendingJob;
                        pendingJob = null;
                        if (helpers.request == null)
                        {
                            isReady = false;
                            return;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            ExitLock(lockObject);
                        }
                    }
                    if (!helpers.request.IsForced)
                    {
                        // 67 ms expressed in Stopwatch ticks; with a frequency of 10,000,000 ticks
                        // per second this is 670,000 ticks.
                        long interval = Stopwatch.Frequency * 67L / 1000L;
                        long now = GetStopwatchTimestamp();
                        long last = Interlocked.Read(ref lastTimestamp);
                        long remaining = last + interval - now;
                        // A lastTimestamp of 0 means no unforced preview has been produced yet, so
                        // the first job is not delayed. Example: if the last one finished 40 ms
                        // ago, remaining is about 27 ms, which is rounded up to whole milliseconds
                        // with a minimum of 1.
                        if (last != 0L && remaining > 0L)
                        {
                            int delay = (int)RoundUp(remaining * 1000d / Stopwatch.Frequency);
                            SleepThread(MaxInt(1, delay));
                        }
                        bool superseded;
                        object waitLock = previewLock;
                        bool waitLockTaken = false;
                        try
                        {
                            Monitor.Enter(waitLock, ref waitLockTaken);
                            // A job queued during the sleep replaces this one; the loop then
                            // continues and picks up the newer job instead of rendering an
                            // outdated one.
                            superseded = pendingJob != null || helpers.request.Generation != activeCount;
                        }
                        finally
                        {
                            if (waitLockTaken)
                            {
                                ExitLock(waitLock);
                            }
                        }
                        if (superseded)
                        {
                            continue;
                        }
                    }
                    if (helpers.request.Source == null || IsBusy(helpers.request.Source))
                    {
                        continue;
                    }
                    helpers.preview = (Bitmap)Identity(helpers.request);
                    // Only successful unforced results reset the throttle clock, so forced jobs
                    // and failures do not delay the next unforced job.
                    if (!helpers.request.IsForced && helpers.preview != null)
                    {
                        Interlocked.Exchange(ref lastTimestamp, GetStopwatchTimestamp());
                    }
                    bool stale;
                    object checkLock = previewLock;
                    bool checkLockTaken = false;
                    try
                    {
                        Monitor.Enter(checkLock, ref checkLockTaken);
                        // Same staleness rule as the render worker; a later Refresh also bumps
                        // activeCount and makes this result stale.
                        stale = pendingJob != null || helpers.request.Generation != activeCount;
                    }
                    finally
                    {
                        if (checkLockTaken)
                        {
                            ExitLock(checkLock);
                        }
                    }
                    if (stale)
                    {
                        if (helpers.preview != null)
                        {
                            DisposeImage(helpers.preview);
                        }
                        continue;
                    }
                    if (helpers.preview == null)
                    {
                        continue;
                    }
                    try
                    {
                        // After a successful post the bitmap is left to RunUpdate. Otherwise it is
                        // disposed here, including when BeginInvoke throws because the handle went
                        // away after the check.
                        if (!IsControlDisposed(this) && IsHandleCreated(this))
                        {
                            BeginInvokeDelegate(this, new MethodInvoker(helpers.RunUpdate));
                        }
                        else
                        {
                            DisposeImage(helpers.preview);
                        }
                    }
                    catch
                    {
                        DisposeImage(helpers.preview);
                    }
                }
            }

            /// <summary>
            /// Fills a new 24bpp bitmap of ThumbSize through one of two routines chosen by
            /// IsCached, passing Version, IsLoaded and IsPending; the error text is not used. On
            /// failure the bitmap is disposed and null is returned. Null state or a non-positive
            /// size also gives null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static Bitmap DecodeThumbnail(object state)
            {
                if (state == null)
                {
                    return null;
                }
                CacheRecord record = (CacheRecord)state;
                if (record.ThumbSize.Width <= 0 || record.ThumbSize.Height <= 0)
                {
                    return null;
                }
                Bitmap bitmap = new Bitmap(record.ThumbSize.Width, record.ThumbSize.Height, PixelFormat.Format24bppRgb);
                string error;
                bool success;
                if (record.IsCached)
                {
                    success = BitmapConverter.RecognizeBitmap(bitmap, record.Version, record.IsLoaded, record.IsPending, out error);
                }
                else
                {
                    success = PixelScopeInterop.CaptureLastPresentationThumbnailToBitmap(bitmap, record.Version, record.IsLoaded, record.IsPending, out error);
                }
                if (success)
                {
                    return bitmap;
                }
                DisposeImage(bitmap);
                return null;
            }

            /// <summary>
            /// Opens request.Key according to its image kind, applies the adjustments and flags,
            /// and scales the result into a new 24bpp bitmap of ThumbnailSize. Returns null for
            /// null state, a null Key, a non-positive size, an unhandled image kind, or a failed
            /// open.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static Bitmap RenderThumbnail(object state)
            {
                if (state == null)
                {
                    return null;
                }
                RenderRequest request = (RenderRequest)state;
                if (request.Key == null)
                {
                    return null;
                }
                if (request.ThumbnailSize.Width <= 0 || request.ThumbnailSize.Height <= 0)
                {
                    return null;
                }
                Bitmap source = null;
                Bitmap result;
                try
                {
                    string error;
                    bool opened;
                    if (GetImageKind(request.Key) == hp.ImageKind.Raw)
                    {
                        opened = BitmapCodec.TryOpenBitmap(request.Key, request.Cache, out source, out error);
                    }
                    else if (GetImageKind(request.Key) == hp.ImageKind.Encoded)
                    {
                        opened = RawImageImporter.TryReadBitmap(request.Key, out source, out error);
                    }
                    else
                    {
                        opened = false;
                    }
                    if (!opened)
                    {
                        return null;
                    }
                    // Adjustments are combined only when IsEmptyValue returns true for Data; a
                    // null result from CombineValues keeps the unadjusted source.
                    if (request.Data != null && IsEmptyValue(request.Data))
                    {
                        Bitmap adjusted = (Bitmap)CombineValues(source, request.Data);
                        if (adjusted != null)
                        {
                            DisposeImage(source);
                            source = adjusted;
                        }
                    }
                    ApplyFlags(source, request.Version, request.IsLoaded, request.IsPending);
                    Bitmap target = new Bitmap(request.ThumbnailSize.Width, request.ThumbnailSize.Height, PixelFormat.Format24bppRgb);
                    Graphics graphics = (Graphics)GetGraphicsFromImage(target);
                    try
                    {
                        // The target is cleared with ClearColor first. The source is then drawn
                        // stretched over the whole thumbnail rectangle, so its aspect ratio is not
                        // kept.
                        ClearGraphics(graphics, ClearColor);
                        SetInterpolationMode(graphics, InterpolationMode.Bilinear);
                        SetPixelOffsetMode(graphics, PixelOffsetMode.Half);
                        DrawImageRect(graphics, source, new Rectangle(Point.Empty, request.ThumbnailSize));
                    }
                    finally
                    {
                        if (graphics != null)
                        {
                            DisposeObject(graphics);
                        }
                    }
                    result = target;
                }
                finally
                {
                    // The source, whether opened or adjusted, is disposed on every path, including
                    // early returns; only target leaves the method.
                    if (source != null)
                    {
                        DisposeImage(source);
                    }
                }
                return result;
            }
        }
    }
}
