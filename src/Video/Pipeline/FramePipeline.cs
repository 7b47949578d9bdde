/*
 * Decodes the frames of a video source on a background thread ahead of a consumer, keeping up to
 * two decoded frames in a queue and recycling their arrays through two pools. Start2 stops any
 * running worker and starts Run. Run loops: it reads a frame under the caller-supplied decode
 * lock, turns it into a ushort array with PixelDecoder, enqueues it and advances the index.
 * Consumers call TryTakeFrame with the exact index they expect, then hand the frame back with
 * ReturnFrame so its arrays refill the pools. All queue, pool and flag state is guarded by sync,
 * and both sides signal each other with Monitor.Wait and PulseAll; StopWorker, reached from
 * Start2, the join methods and Shutdown, ends the thread and recycles anything left queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Reporting2;
using hp;
using hu;
using PixelDecoding;
using ir;
using Diagnostics2;

namespace Video.Pipeline
{
    internal sealed partial class FramePipeline : IDisposable
    {
        /// <summary>
        /// Frame provider. Its Kind, FrameCount and GetBufferSize decide whether playback starts
        /// and how large pooled byte arrays must be.
        /// </summary>
        readonly FrameSource source;
        /// <summary>
        /// Supplied by the caller and held only around source.TryReadFrame, so reads can be
        /// serialized with other users of the same lock. This class never takes it while holding
        /// sync.
        /// </summary>
        readonly object decodeLock;
        /// <summary>
        /// Guards queue, both pools, worker and the flags below. It is also the monitor on which
        /// producer and consumer wait and pulse.
        /// </summary>
        readonly object sync;
        /// <summary>
        /// Decoded frames in index order, filled by Run and drained by TryTakeFrame or StopWorker.
        /// Run keeps it at no more than two entries.
        /// </summary>
        readonly Queue<QueuedFrame> queue;
        /// <summary>
        /// Free byte arrays for raw frame reads. ReturnFrame pools only arrays at least
        /// source.GetBufferSize() long.
        /// </summary>
        readonly Stack<byte[]> bytePool;
        /// <summary>
        /// Free ushort arrays for decoded output. RentUshortBuffer discards entries too short for
        /// the request.
        /// </summary>
        readonly Stack<ushort[]> ushortPool;
        /// <summary>
        /// Current decode thread, or null once StopWorker has joined it. It stays set if a timed
        /// join gives up.
        /// </summary>
        Thread worker;
        /// <summary>
        /// True while the worker should keep producing. Cleared by StopWorker, by a decode failure,
        /// and when AdvanceFrame runs out of frames.
        /// </summary>
        bool running;
        /// <summary>
        /// Set by Shutdown. After that, Start2 only stops the worker and returns.
        /// </summary>
        bool disposed;
        bool loop;
        /// <summary>
        /// Copied from the source at start, so AdvanceFrame works with a count that does not change
        /// during playback.
        /// </summary>
        int frameCount;
        /// <summary>
        /// Index that Run decodes next; only Start2 and AdvanceFrame change it.
        /// </summary>
        int nextFrame;
        /// <summary>
        /// Message from the last failed decode, reported by TryTakeFrame once the queue is empty.
        /// StopWorker and Start2 clear it.
        /// </summary>
        string lastError;
        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void OnPipelineCreated(FramePipeline instance);
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FramePipeline(
            FrameSource source,
            object decodeLock)
        {
            Fail();
            this.sync = new object();
            this.queue = new Queue<QueuedFrame>();
            this.bytePool = new Stack<byte[]>();
            this.ushortPool = new Stack<ushort[]>();
            // The hook runs before the null checks, so it can see an instance whose source and
            // decodeLock are still null.
            OnPipelineCreated(this);
            if (source == null)
            {
                throw new ArgumentNullException((string)LoadMessage(121992));
            }
            if (decodeLock == null)
            {
                throw new ArgumentNullException((string)LoadMessage(263302));
            }
            this.source = source;
            this.decodeLock = decodeLock;
        }
        /// <summary>
        /// Restarts playback from startFrame. Any running worker is first stopped with no time
        /// limit and its queued frames recycled, then a new background thread is started. No thread
        /// is started if the pipeline is disposed, the source is not a video, or it has no frames;
        /// in those cases the method returns quietly with no worker running.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Start2(
            int startFrame,
            bool loop)
        {
            object lockObject = this.sync;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // Stopping comes before the disposed and source checks, so even a call that starts
                // nothing leaves no old worker running.
                this.StopWorker(-1);
                if (this.disposed)
                {
                    return;
                }
                if (this.source.Kind != ImageKind.Video)
                {
                    return;
                }
                if (this.source.FrameCount <= 0)
                {
                    return;
                }
                this.loop = loop;
                this.frameCount = this.source.FrameCount;
                // Clamps into 0..frameCount-1. With 5 frames, startFrame 10 becomes 4 and -3
                // becomes 0.
                this.nextFrame = Math.Max(0, Math.Min(startFrame, this.frameCount - 1));
                this.lastError = null;
                this.running = true;
                // A background thread, so it does not keep the process alive at exit.
                this.worker = new Thread(this.Run) { IsBackground = true };
                this.worker.Name = (string)LoadMessage(263336);
                this.worker.Start();
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Stops the worker and waits for it with no time limit. Queued frames are recycled into
        /// the pools and lastError is cleared, and a later Start2 can start again.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void JoinWorker()
        {
            object lockObject = this.sync;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                this.StopWorker(-1);
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Same as JoinWorker but with a bounded wait: -1 waits forever, and any other negative
        /// value is treated as 0. Returns false if the thread did not end in time; worker then
        /// stays set, queued frames stay queued, and running stays false.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryJoinWorker(
            int timeout)
        {
            object lockObject = this.sync;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                return this.StopWorker(timeout);
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Blocks until a frame is queued or the worker stops. Only the queue head can be taken,
        /// and only if its index equals frameIndex; otherwise it returns false with a message and
        /// the head stays queued. A caller that asks for another index keeps getting false until it
        /// asks for the head's index or restarts with Start2.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryTakeFrame(
            int frameIndex,
            out ImageBuffer frame,
            out string message)
        {
            object lockObject = this.sync;
            bool lockTaken = false;
            QueuedFrame item = default;
            frame = null;
            message = null;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                while (true)
                {
                    if (this.queue.Count > 0)
                    {
                        item = this.queue.Peek();
                        if (item.GetFrame().GetFrameIndex() != frameIndex)
                        {
                            message = (string)LoadMessage(263382);
                            return false;
                        }
                        this.queue.Dequeue();
                        frame = item.GetFrame();
                        // Wakes Run, which may be waiting for the queue to drop below two entries.
                        System.Threading.Monitor.PulseAll(this.sync);
                        return true;
                    }
                    // Checked only when the queue is empty, so frames decoded before a stop or
                    // failure are still handed out first.
                    if (!this.running)
                    {
                        // lastError is null when frames simply ran out or the worker was stopped,
                        // so the resource message is used then.
                        message = this.lastError ?? (string)LoadMessage(263454);
                        return false;
                    }
                    // Releases sync while waiting. Run pulses after each enqueue and when it
                    // stops.
                    System.Threading.Monitor.Wait(this.sync);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Takes back a frame from TryTakeFrame and detaches its arrays so the pools can reuse
        /// them. With keepPalette the frame keeps its ushort array and only the byte array is
        /// pooled. A null frame is ignored.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReturnFrame(
            ImageBuffer frame,
            bool keepPalette)
        {
            byte[] pixels = default;
            ushort[] palette = default;
            object lockObject = default;
            bool lockTaken = false;
            int size = default;
            if (frame == null)
            {
                return;
            }
            // Arrays are read and detached outside the lock; only the pool pushes need sync.
            pixels = frame.GetPixelData();
            palette = frame.GetPalette();
            frame.SetPixelData(null);
            if (!keepPalette)
            {
                frame.SetPalette(null);
            }
            lockObject = this.sync;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // Byte arrays shorter than the source's current buffer size are dropped rather
                // than pooled, because RentByteBuffer hands out pooled arrays without checking
                // their length.
                if (pixels != null && pixels.Length >= this.source.GetBufferSize())
                {
                    this.bytePool.Push(pixels);
                }
                // The needed ushort count is width*height, so 320x240 gives 76800. A negative
                // product is clamped to 0, which lets any array qualify.
                size = Math.Max(0, frame.Width * frame.Height);
                if (!keepPalette && palette != null && palette.Length >= size)
                {
                    this.ushortPool.Push(palette);
                }
                System.Threading.Monitor.PulseAll(this.sync);
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Pools a ushort array handed in directly. No length check is made here; RentUshortBuffer
        /// filters by size later. Null is ignored.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReleaseUshortBuffer(
            ushort[] buffer)
        {
            object lockObject = default;
            bool lockTaken = false;
            if (buffer == null)
            {
                return;
            }
            lockObject = this.sync;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                this.ushortPool.Push(buffer);
                System.Threading.Monitor.PulseAll(this.sync);
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Equivalent to Shutdown with no time limit.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Shutdown(-1);
        }
        /// <summary>
        /// Marks the pipeline disposed, so no later Start2 starts a thread, then stops the worker.
        /// The pools are emptied only when the stop finished within timeout; on false, the pools
        /// and queue are left as they were.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Shutdown(
            int timeout)
        {
            object lockObject = this.sync;
            bool lockTaken = false, stopped = default;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                this.disposed = true;
                stopped = this.StopWorker(timeout);
                if (stopped)
                {
                    this.bytePool.Clear();
                    this.ushortPool.Clear();
                }
                return stopped;
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Worker loop. Each pass reads nextFrame under sync, decodes outside it so the consumer
        /// can take and return frames meanwhile, then enqueues under sync and advances. It ends
        /// when running is cleared, on a decode failure, or when AdvanceFrame reports no next
        /// frame. Example: with 5 frames, start 3 and no loop, it decodes 3 and 4, then
        /// AdvanceFrame(4) returns false and running goes false. TryTakeFrame still gets 3 and 4
        /// before its empty-queue message.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Run()
        {
            int frameIndex = default;
            QueuedFrame item = default;
            string message = default;
            object lockObject = default;
            bool lockTaken = default;
            object lockObject2 = default;
            bool lockTaken2 = default;
            object lockObject3 = default;
            bool lockTaken3 = default;
            while (true)
            {
                lockObject = this.sync;
                lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                    // Back-pressure: at most two decoded frames wait in the queue, and the pulse
                    // in TryTakeFrame wakes this wait.
                    while (this.running && this.queue.Count >= 2)
                    {
                        System.Threading.Monitor.Wait(this.sync);
                    }
                    if (!this.running)
                    {
                        return;
                    }
                    frameIndex = this.nextFrame;
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitLock(lockObject);
                    }
                }
                // Decoding runs outside sync. A stop that happens meanwhile is detected after the
                // lock is retaken below.
                if (!this.DecodeFrame(frameIndex, out item, out message))
                {
                    lockObject2 = this.sync;
                    lockTaken2 = false;
                    try
                    {
                        System.Threading.Monitor.Enter(lockObject2, ref lockTaken2);
                        // Publishes the failure so TryTakeFrame returns this message once the
                        // frames queued before it have been taken.
                        this.lastError = message;
                        this.running = false;
                        System.Threading.Monitor.PulseAll(this.sync);
                    }
                    finally
                    {
                        if (lockTaken2)
                        {
                            ExitLock(lockObject2);
                        }
                    }
                    return;
                }
                lockObject3 = this.sync;
                lockTaken3 = false;
                try
                {
                    System.Threading.Monitor.Enter(lockObject3, ref lockTaken3);
                    // A stop happened during decoding, so the frame's arrays go back to the pools
                    // instead of into the queue.
                    if (!this.running)
                    {
                        this.RecycleFrame(item);
                        return;
                    }
                    this.queue.Enqueue(item);
                    // The frame is enqueued before advancing, so the final frame is still
                    // delivered when AdvanceFrame returns false.
                    if (!this.AdvanceFrame(frameIndex))
                    {
                        this.running = false;
                    }
                    System.Threading.Monitor.PulseAll(this.sync);
                }
                finally
                {
                    if (lockTaken3)
                    {
                        ExitLock(lockObject3);
                    }
                }
            }
        }
        /// <summary>
        /// Reads frame frameIndex into a pooled byte array under decodeLock, then converts it with
        /// PixelDecoder into a ushort array rented for width*height entries. On success the frame
        /// carries the decoded array as its palette, its pixel data is cleared, and the byte array
        /// goes straight back to the pool. On failure the rented arrays are returned and message
        /// holds the reason.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DecodeFrame(
            int frameIndex,
            out QueuedFrame queued,
            out string message)
        {
            byte[] pixels = default;
            ImageBuffer frame = default;
            ushort[] buffer = default, decoded = default;
            object lockObject = default;
            bool lockTaken = false;
            int size = default;
            queued = null;
            message = null;
            // Rented before decodeLock is taken, so sync is never held while waiting for
            // decodeLock.
            pixels = this.RentByteBuffer();
            lockObject = this.decodeLock;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (!this.source.TryReadFrame(frameIndex, pixels, out frame, out message))
                {
                    this.ReturnByteBuffer(pixels);
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
            // Sized from the frame that TryReadFrame produced, not from the source.
            size = frame.Width * frame.Height;
            buffer = this.RentUshortBuffer(size);
            if (!PixelDecoder.TryDecodeInto(frame, buffer, out decoded, out message))
            {
                this.ReturnByteBuffer(pixels);
                this.ReturnUshortBuffer(buffer);
                return false;
            }
            frame.SetPixelData(null);
            frame.SetPalette(decoded);
            this.ReturnByteBuffer(pixels);
            queued = new QueuedFrame(frame);
            return true;
        }
        /// <summary>
        /// Pops the most recently returned array. If the pool is empty, it allocates one of
        /// source.GetBufferSize() bytes, and that allocation happens outside sync.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private byte[] RentByteBuffer()
        {
            object lockObject = this.sync;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (this.bytePool.Count > 0)
                {
                    return this.bytePool.Pop();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
            return new byte[this.source.GetBufferSize()];
        }
        /// <summary>
        /// Pops until it finds an array of at least size entries; shorter ones are discarded, not
        /// pushed back. Example: if 76800 is needed and the stack holds 1000 on top of 50000, both
        /// are dropped and a new array is allocated.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort[] RentUshortBuffer(
            int size)
        {
            object lockObject = this.sync;
            bool lockTaken = false;
            ushort[] buffer = default;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                while (this.ushortPool.Count > 0)
                {
                    buffer = this.ushortPool.Pop();
                    if (buffer.Length >= size)
                    {
                        return buffer;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
            return new ushort[size];
        }
        /// <summary>
        /// Pools without a size check and without pulsing. DecodeFrame passes it only arrays
        /// obtained from RentByteBuffer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReturnByteBuffer(
            byte[] buffer)
        {
            object lockObject = default;
            bool lockTaken = false;
            if (buffer == null)
            {
                return;
            }
            lockObject = this.sync;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                this.bytePool.Push(buffer);
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Same pattern for ushort arrays; DecodeFrame calls it when PixelDecoder fails.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReturnUshortBuffer(
            ushort[] buffer)
        {
            object lockObject = default;
            bool lockTaken = false;
            if (buffer == null)
            {
                return;
            }
            lockObject = this.sync;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                this.ushortPool.Push(buffer);
            }
            finally
            {
                if (lockTaken)
                {
                    ExitLock(lockObject);
                }
            }
        }
        /// <summary>
        /// Sets nextFrame to the following index and returns true, wraps to 0 when looping, and
        /// returns false to end playback. A single-frame source always ends after that frame, even
        /// with loop set. With 3 frames and loop, the sequence is 0, 1, 2, 0, 1 and so on.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool AdvanceFrame(
            int frameIndex)
        {
            if (this.frameCount <= 1)
            {
                return false;
            }
            if (frameIndex < this.frameCount - 1)
            {
                this.nextFrame = frameIndex + 1;
                return true;
            }
            if (this.loop)
            {
                this.nextFrame = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The caller must hold sync exactly once. This method releases it with a single ExitLock
        /// while joining, because Run needs sync to see running cleared and return; it re-enters
        /// before touching state again. A timeout of -1 joins with no limit and then reports true;
        /// other values are clamped to at least 0 for Thread.Join. If a timed join gives up, it
        /// returns false at once, leaving worker and queue untouched. Otherwise it drops the
        /// thread, recycles queued frames and clears lastError.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool StopWorker(
            int timeout)
        {
            Thread thread = default;
            bool joinResult = default;
            // Nothing to stop: with no thread and running already false, it reports success.
            if (!this.running && this.worker == null)
            {
                return true;
            }
            this.running = false;
            // Wakes Run if it is waiting on a full queue, and any TryTakeFrame callers waiting for
            // frames, so both see running cleared.
            System.Threading.Monitor.PulseAll(this.sync);
            thread = this.worker;
            if (thread != null && thread.IsAlive)
            {
                ExitLock(this.sync);
                try
                {
                    if (timeout == -1)
                    {
                        joinResult = JoinThreadOnce(thread);
                    }
                    else
                    {
                        joinResult = JoinThreadFor(thread, Math.Max(0, timeout));
                    }
                    if (!joinResult)
                    {
                        return false;
                    }
                }
                finally
                {
                    // The lock is re-entered even when returning false, so the caller's finally
                    // exits a lock it actually holds.
                    EnterLock(this.sync);
                }
            }
            this.worker = null;
            // Recycling here runs under sync, which RecycleFrame needs because it pushes to the
            // pools directly.
            while (this.queue.Count > 0)
            {
                this.RecycleFrame(this.queue.Dequeue());
            }
            this.lastError = null;
            return true;
        }
        /// <summary>
        /// Joins with no limit and reports true, so an unbounded stop never returns false.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool JoinAndConfirm(
            object thread)
        {
            JoinThread(thread);
            return true;
        }
        /// <summary>
        /// Moves a frame's ushort and byte arrays into the pools and detaches them from the frame.
        /// The caller must hold sync. Unlike ReturnFrame, it makes no length checks. Null items and
        /// null frames are skipped.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RecycleFrame(
            QueuedFrame item)
        {
            ImageBuffer frame = default;
            if (item == null)
            {
                return;
            }
            frame = item.GetFrame();
            if (frame == null)
            {
                return;
            }
            if (frame.GetPalette() != null)
            {
                this.ushortPool.Push(frame.GetPalette());
                frame.SetPalette(null);
            }
            if (frame.GetPixelData() != null)
            {
                this.bytePool.Push(frame.GetPixelData());
                frame.SetPixelData(null);
            }
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Fail()
        {
            Bootstrapper.agzk();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LoadMessage(
            int id)
        {
            return ResourceStrings.agwv(id);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsEnabled()
        {
            return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsDisabled()
        {
            return false;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ImageKind GetKind(
            object source)
        {
            return ((FrameSource)source).Kind;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetFrameCount(
            object source)
        {
            return ((FrameSource)source).FrameCount;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int Min(
            int left,
            int right)
        {
            return Math.Min(left, right);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int Max(
            int left,
            int right)
        {
            return Math.Max(left, right);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBackground(
            object thread,
            bool value)
        {
            ((Thread)thread).IsBackground = value;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetName(
            object thread,
            object name)
        {
            ((Thread)thread).Name = (string)name;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void StartThread(
            object thread)
        {
            ((Thread)thread).Start();
        }
        /// <summary>
        /// Used by every finally block and by StopWorker's temporary release. Monitor.Exit throws
        /// SynchronizationLockException if the calling thread does not own the lock.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ExitLock(
            object lockObject)
        {
            Monitor.Exit(lockObject);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetPendingCount(
            object queue)
        {
            return ((Queue<QueuedFrame>)queue).Count;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FrameOf(
            object item)
        {
            return ((QueuedFrame)item).GetFrame();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetIndex(
            object frame)
        {
            return ((ImageBuffer)frame).GetFrameIndex();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PulseWaiters(
            object lockObject)
        {
            Monitor.PulseAll(lockObject);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool WaitOnLock(
            object lockObject)
        {
            return Monitor.Wait(lockObject);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetByteBuffer(
            object frame)
        {
            return ((ImageBuffer)frame).GetPixelData();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetUshortBuffer(
            object frame)
        {
            return ((ImageBuffer)frame).GetPalette();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetByteBuffer(
            object frame,
            object buffer)
        {
            ((ImageBuffer)frame).SetPixelData((byte[])buffer);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetUshortBuffer(
            object frame,
            object buffer)
        {
            ((ImageBuffer)frame).SetPalette((ushort[])buffer);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetByteSize(
            object source)
        {
            return ((FrameSource)source).GetBufferSize();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetWidth(
            object frame)
        {
            return ((ImageBuffer)frame).Width;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetHeight(
            object frame)
        {
            return ((ImageBuffer)frame).Height;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearByteBuffers(
            object pool)
        {
            ((Stack<byte[]>)pool).Clear();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearUshortBuffers(
            object pool)
        {
            ((Stack<ushort[]>)pool).Clear();
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetByteBufferCount(
            object pool)
        {
            return ((Stack<byte[]>)pool).Count;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetUshortBufferCount(
            object pool)
        {
            return ((Stack<ushort[]>)pool).Count;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsThreadAlive(
            object thread)
        {
            return ((Thread)thread).IsAlive;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool JoinThreadFor(
            object thread,
            int timeout)
        {
            // Thread.Join(int) returns false when the timeout elapses before the thread ends; a
            // timeout of 0 only checks whether it has already ended.
            return ((Thread)thread).Join(timeout);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool JoinThreadOnce(
            object thread)
        {
            return JoinAndConfirm(thread);
        }
        /// <summary>
        /// Blocks until the lock is reacquired. StopWorker uses it after joining.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void EnterLock(
            object lockObject)
        {
            Monitor.Enter(lockObject);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void JoinThread(
            object thread)
        {
            ((Thread)thread).Join();
        }
        private sealed partial class QueuedFrame
        {
            /// <summary>
            /// The wrapped frame, set once in the constructor and read by TryTakeFrame,
            /// RecycleFrame and FrameOf.
            /// </summary>
            ImageBuffer frame;
            /// <summary>Instance hook; nothing implements it.</summary>
            static partial void OnQueuedFrameCreated(QueuedFrame instance);
            /// <summary>
            /// Wraps a decoded frame for the queue. A null frame is accepted, and RecycleFrame
            /// skips it.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public QueuedFrame(
                ImageBuffer frame)
            {
                Fail();
                OnQueuedFrameCreated(this);
                this.SetFrame(frame);
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Runtime.CompilerServices.SpecialName]
            public ImageBuffer GetFrame()
            {
                return this.frame;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Runtime.CompilerServices.SpecialName]
            private void SetFrame(
                ImageBuffer frame)
            {
                this.frame = frame;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void Fail()
            {
                Bootstrapper.agzk();
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsAvailable()
            {
                return true;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsClosed()
            {
                return false;
            }
        }
    }
}
