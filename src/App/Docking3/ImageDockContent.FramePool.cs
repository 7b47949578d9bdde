/*
 * Pools and recycles two kinds of frame memory so that frames are reused rather than allocated
 * each time: raw byte buffers, guarded by gridSync, and 24-bit Bitmaps sized to Metrics, guarded
 * by bitmapLock. TakeBuffer and GetBitmap2 hand out a pooled object that matches the requested
 * shape, or else create a new one. ReturnBuffer and ReturnBitmap put objects back under a count
 * limit and dispose or drop whatever does not fit. RecycleFrames and DrainBuffers empty their
 * queues into these pools and then wake every thread waiting on the matching lock. TryDequeueItem
 * hands queued items to a consumer, and PublishFrame passes a finished buffer to the host's
 * callback.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        #region Framebuild Methods

        /// <summary>
        /// Returns every queued frame of the frame source to the bitmap pool
        /// </summary>
        public void RecycleFrames()
        {
            lock (frameLock)
            {
                if (FrameSource == null)
                {
                    return;
                }
                // Every queued item is dequeued, but only BitmapItem entries give a bitmap back to
                // the pool; any other item is simply discarded.
                while (GetQueueCount(FrameSource) > 0)
                {
                    BitmapItem item = DequeueItem(FrameSource) as BitmapItem;

                    if (item != null)
                    {
                        ReturnBitmap((Bitmap)item.Value);
                    }
                }
                // Wakes every thread blocked on frameLock so that it can see that the queue is now
                // empty.
                PulseAllMonitor(frameLock);
            }
        }

        /// <summary>
        /// Returns the buffers of all queued items to the buffer pool
        /// </summary>
        private void DrainBuffers()
        {
            lock (gridSync)
            {
                if (frameQueue == null)
                {
                    return;
                }
                // ReturnBuffer takes gridSync again on this same thread, which works because
                // Monitor locks are reentrant.
                while (GetDocumentTaskQueueCount(frameQueue) > 0)
                {
                    ContentHelpers item = frameQueue.Dequeue();
                    if (item != null)
                    {
                        // Once the pool already holds five buffers, ReturnBuffer drops this buffer
                        // instead of keeping it.
                        ReturnBuffer((byte[])item.Source);
                    }
                }
                PulseAllMonitor(gridSync);
            }
        }

        /// <summary>
        /// Takes a pooled buffer of the given size or creates a new one
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private byte[] TakeBuffer(int size)
        {
            lock (gridSync)
            {
                // Pooled buffers of the wrong length are dequeued and not put back, so asking for
                // one size removes every other size it passes over.
                while (GetByteArrayQueueCount(bufferPool) > 0)
                {
                    byte[] buffer = bufferPool.Dequeue();
                    if (buffer != null && buffer.Length == size)
                    {
                        return buffer;
                    }
                }
            }
            // The new array is allocated outside the lock, and it joins the pool only if it is
            // returned later.
            return new byte[size];
        }

        /// <summary>
        /// Releases a buffer back into the pool
        /// </summary>
        /// <param name="data"></param>
        private void ReturnBuffer(byte[] data)
        {
            if (data == null)
            {
                return;
            }
            lock (gridSync)
            {
                // Keeps at most five buffers; any buffer returned beyond that count is left to the
                // garbage collector.
                if (GetByteArrayQueueCount(bufferPool) >= 5)
                {
                    return;
                }
                bufferPool.Enqueue(data);
            }
        }

        /// <summary>
        /// Get a frame from the pool or a new one
        /// </summary>
        /// <returns></returns>
        private Bitmap GetBitmap2()
        {
            // A non-positive width or height gives null instead of throwing from the Bitmap
            // constructor.
            if (Metrics.Width <= 0 || Metrics.Height <= 0)
            {
                return null;
            }

            lock (bitmapLock)
            {
                while (GetBitmapQueueCount(bitmapPool) > 0)
                {
                    Bitmap bitmap = bitmapPool.Dequeue();
                    // Removing the bitmap from keptBitmaps lets ReturnBitmap accept it again after
                    // it has been handed out.
                    keptBitmaps.Remove(bitmap);

                    if (TryGetBitmapInfo(bitmap, out int width, out int height, out PixelFormat format)
                        && width == Metrics.Width
                        && height == Metrics.Height
                        && format == Format24Bpp)
                    {
                        // A reused bitmap stays in activeBitmaps, because ReturnBitmap only takes
                        // back bitmaps that are listed there.
                        return bitmap;
                    }

                    // A bitmap whose size or format no longer matches Metrics, for example after a
                    // resize, is disposed instead of reused.
                    activeBitmaps.Remove(bitmap);
                    DisposeIt(bitmap);
                }
            }

            Bitmap created = new Bitmap(Metrics.Width, Metrics.Height, Format24Bpp);
            lock (bitmapLock)
            {
                // Registering the new bitmap is what makes ReturnBitmap willing to pool it later.
                activeBitmaps.Add(created);
            }
            return created;
        }

        /// <summary>
        /// Release a frame back into the pool
        /// </summary>
        /// <param name="bmp"></param>
        private void ReturnBitmap(Bitmap bmp)
        {
            if (bmp == null)
            {
                return;
            }
            lock (bitmapLock)
            {
                // Ignores bitmaps this pool did not create, as well as bitmaps already queued, so
                // no bitmap is ever enqueued twice.
                if (!activeBitmaps.Contains(bmp) || keptBitmaps.Contains(bmp))
                {
                    return;
                }

                if (!TryGetBitmapInfo(bmp, out int width, out int height, out PixelFormat format)
                    || width != Metrics.Width
                    || height != Metrics.Height
                    || format != Format24Bpp)
                {
                    activeBitmaps.Remove(bmp);
                    DisposeIt(bmp);
                    return;
                }

                int limit = GetPixelStride(width, height, format);
                // After trimming, the pool holds fewer than limit bitmaps, which leaves room for
                // this one; if limit is zero or less, the pool is emptied and this bitmap is
                // disposed.
                TrimBitmapPool(limit);

                if (GetBitmapQueueCount(bitmapPool) < limit)
                {
                    keptBitmaps.Add(bmp);
                    bitmapPool.Enqueue(bmp);
                }
                else
                {
                    activeBitmaps.Remove(bmp);
                    DisposeIt(bmp);
                }
            }
        }

        /// <summary>
        /// Number of frames that fit into the pool's memory budget
        /// </summary>
        private static int CalculateBitmapCount(int width, int height, PixelFormat format)
        {
            long frameBytes = GetPixelBufferSize(width, height, format);
            if (frameBytes <= 0L)
            {
                return 2;
            }
            // Divides a budget of 75497472 bytes by the frame size, then clamps the result to
            // 2..20. For example, a frameBytes of 6220800 gives 12, and a frameBytes of 1000000
            // gives 75, which is clamped to 20.
            long count = 75497472L / frameBytes;
            int clamped = (int)MaxLong(2L, MinLong(20L, count));
            return MaxInt(1, clamped);
        }

        private int GetFrameByteCount()
        {
            return GetPixelStride(Metrics.Width, Metrics.Height, Format24Bpp);
        }

        /// <summary>
        /// Disposes pooled frames until the pool is below the limit
        /// </summary>
        /// <param name="limit"></param>
        private void TrimBitmapPool(int limit)
        {
            // Does not lock by itself; callers must already hold bitmapLock, as ReturnBitmap does.
            // Each trimmed bitmap is removed from both tracking sets before it is disposed.
            while (GetBitmapQueueCount(bitmapPool) >= limit && GetBitmapQueueCount(bitmapPool) > 0)
            {
                Bitmap bitmap = bitmapPool.Dequeue();
                keptBitmaps.Remove(bitmap);
                activeBitmaps.Remove(bitmap);
                DisposeIt(bitmap);
            }
        }

        /// <summary>
        /// Clear all frames from the frame pool
        /// </summary>
        public void ClearBitmaps()
        {
            lock (bitmapLock)
            {
                // Only pooled bitmaps are disposed; bitmaps currently handed out stay in
                // activeBitmaps and can still be returned later.
                while (GetBitmapQueueCount(bitmapPool) > 0)
                {
                    Bitmap bitmap = bitmapPool.Dequeue();
                    keptBitmaps.Remove(bitmap);
                    activeBitmaps.Remove(bitmap);
                    DisposeIt(bitmap);
                }
            }
        }

        /// <summary>
        /// Gets the number of frames in the pool
        /// </summary>
        /// <value>
        /// The frames in pool.
        /// </value>
        public int AvailableCount()
        {
            lock (bitmapLock)
            {
                return GetBitmapQueueCount(bitmapPool);
            }
        }

        /// <summary>
        /// Gets the memory used by pooled buffers.
        /// </summary>
        /// <value>
        /// The memory used by pooled buffers.
        /// </value>
        public long PooledByteCount()
        {
            long r = 0;
            lock (gridSync)
            {
                // Null entries are skipped, so the sum counts only real arrays.
                foreach (byte[] i in bufferPool)
                {
                    if (i == null)
                    {
                        continue;
                    }
                    r += i.Length;
                }
            }

            return r;
        }

        /// <summary>
        /// Gets the memory used by one frame.
        /// </summary>
        /// <value>
        /// The memory used by one frame.
        /// </value>
        public long FrameSizeInBytes()
        {
            Bitmap bitmap = SourceImage as Bitmap;
            if (bitmap == null)
            {
                return 0;
            }
            PixelFormat pixelFormat;
            if (!TryGetBitmapInfo(bitmap, out int width, out int height, out pixelFormat))
            {
                return 0;
            }

            long bpp = GetBitDepth(pixelFormat);
            // Counts bits as long to avoid int overflow, then rounds up to whole bytes; row
            // padding is not counted. For example, 10x10 at 24 bpp gives (2400 + 7) / 8 = 300.
            long bufferLength = ((long)width * (long)height * bpp + 7) / 8;
            return bufferLength;
        }
        #endregion

        #region Frame Methods
        /// <summary>
        /// Reads the size and pixel format of a frame
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        private static bool TryGetBitmapInfo(object frame, out int width, out int height,
           out PixelFormat format)
        {
            // The out values are set before any exit, so callers get zeros and Undefined on every
            // false result.
            width = 0;
            height = 0;
            format = PixelFormat.Undefined;
            if (frame == null)
            {
                return false;
            }

            try
            {
                width = GetFrameWidth(frame);
                height = GetFrameHeight(frame);
                format = GetFramePixelFormat(frame);

                // Zero or negative dimensions count as failure, even when the reads themselves
                // succeed.
                return width > 0 && height > 0;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        private bool TryDequeueItem(out ContentHelpers data)
        {
            data = null;
            lock (gridSync)
            {
                // Waits in 10 ms steps so that closing, removal of the queue or a non-null Waiter
                // is noticed even if no pulse arrives.
                while (!IsClosing2 && frameQueue != null && GetDocumentTaskQueueCount(frameQueue) == 0 && Waiter == null)
                {
                    MonitorWaitTimeout(gridSync, 10);
                }
                // Reaching this point with an empty queue, for example because Waiter was set,
                // ends the wait with no item.
                if (IsClosing2 || frameQueue == null || GetDocumentTaskQueueCount(frameQueue) == 0)
                {
                    return false;
                }

                data = frameQueue.Dequeue();
                // Wakes other threads waiting on gridSync now that the queue has one slot less.
                PulseAllMonitor(gridSync);
                // A null entry is still consumed from the queue, but it is reported as failure.
                return data != null;
            }
        }

        private void PublishFrame(byte[] buffer, int rotation)
        {
            try
            {
                // With no host or no callback, the frame is dropped silently.
                if (dockHost2 == null || GetFrameCallback(dockHost2) == null)
                {
                    return;
                }
                if (buffer == null || buffer.Length == 0) return;
                // Any exception raised while submitting is caught and ignored, so publishing never
                // throws back to the caller.
                SubmitBuffer(GetFrameCallback(dockHost2), this, buffer, rotation);
            }
            catch
            {
            }
        }

        #endregion
    }
}
