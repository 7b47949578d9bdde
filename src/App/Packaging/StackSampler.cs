/*
 * Wraps a frame source in a FramePlayer and serves its frames either on demand (by index, next,
 * previous or current) or as timed playback. AdvanceTo starts playback and a RateLimiter, after
 * which ReadAt or TryReadAt are called with rising times. Each frame goes through WithPostProcess,
 * which takes it from the player, from a background FramePipeline prefetcher or from a direct
 * source read, then hands it to the optional component. Seeking and stepping calls stop the
 * prefetcher first, while timed reads keep it running and share syncRoot with it. A frame rate
 * measured over half-second windows feeds the AnimationClip built by CreateProfile, and Dispose
 * passes the prefetcher and source to the thread pool when the prefetcher does not shut down in
 * time.
 */
using System;
using System.Threading;
using System.Diagnostics;
using Playback;
using Animation;
using App.Content;
using App.Media2;
using App.FrameLabels;
using App.Docking3;
using App.Reporting2;
using Formatting;
using Imaging6;
using Video.Pipeline;

namespace App.Packaging
{
    public sealed partial class StackSampler : IDisposable
    {
        private readonly hu.FrameSource source;
        private readonly FramePlayer videoPlayer;
        private readonly Timing.RateLimiter postFilter;
        private readonly gw.ComponentBase component;
        private readonly ImageDockContent dockContent;
        private readonly FormatSpec formatSpec;
        /// <summary>
        /// Lock held around direct source reads; the same object is passed to the FramePipeline
        /// constructor in StartPrefetch.
        /// </summary>
        private readonly object syncRoot;
        /// <summary>
        /// Scratch buffer for direct source reads, grown by EnsureSourceBuffer and reused across
        /// reads.
        /// </summary>
        private byte[] sourceBuffer;
        private FramePipeline prefetcher;
        /// <summary>
        /// Palette of the last prefetched frame that was kept; it is handed back to the prefetcher
        /// once a different palette replaces it.
        /// </summary>
        private ushort[] lastPalette;
        /// <summary>
        /// True while timed playback runs: ResetState sets it from IsAnimated, and Stop, a failed
        /// timed read or reaching the last non-repeating frame clear it.
        /// </summary>
        private bool playing;
        private bool disposed;
        /// <summary>
        /// Frames per second from the last completed half-second window; it stays 0 until a window
        /// has completed after ResetRate.
        /// </summary>
        private double measuredRate;
        private int frameCounter;
        private long rateStartTime;
        private bool rateStarted;
        /// <summary>
        /// When true, WithPostProcess reads frames itself from the prefetcher or the source rather
        /// than through videoPlayer.
        /// </summary>
        private bool suspended;

        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void SetupFilters(StackSampler instance);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StackSampler(hu.FrameSource source)
            : this(source, null, null, null) { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StackSampler(hu.FrameSource source, gw.ComponentBase component, ImageDockContent dockContent)
             : this(source, component, dockContent, null) { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StackSampler(hu.FrameSource source, FormatSpec formatSpec)
             : this(source, null, null, formatSpec) { }

        /// <summary>
        /// Every other constructor ends here with nulls for the parts it lacks; component and
        /// dockContent must both be set for StartPrefetch to create a prefetcher.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StackSampler(hu.FrameSource source, gw.ComponentBase component, ImageDockContent dockContent, FormatSpec formatSpec)
        {
            syncRoot = new object();
            SetupFilters(this);
            // The source is checked only after the hook runs and before any field depends on it.
            if (source == null) throw new ArgumentNullException(Resources2.ResourceStrings.GetString(121992));
            this.source = source;
            videoPlayer = new FramePlayer(source);
            postFilter = new Timing.RateLimiter();
            this.component = component;
            this.dockContent = dockContent;
            this.formatSpec = formatSpec;
            // Instances start suspended, so frame reads bypass videoPlayer.TryGetCurrentFrame
            // until SetSuspended(false) is called.
            SetSuspended(true);
            if (formatSpec == null) return;
            // Without a formatSpec the player keeps its own frame rate and repeat settings; with
            // one, the rate comes from GetRepeatCount and the repeat flag from Repeat.
            videoPlayer.SetFrameRate(formatSpec.GetRepeatCount());
            videoPlayer.SetRepeat(formatSpec.Repeat);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FramePlayer GetFrameWalker() { return videoPlayer; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Timing.RateLimiter GetSampleWindow() { return postFilter; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsAtEnd() { return playing; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetCurrentIndex() { return videoPlayer.CurrentFrame(); }
        public int FrameCount { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return videoPlayer.FrameCount; } }
        public hp.ImageKind Kind { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return videoPlayer.Kind; } }
        /// <summary>
        /// Without a formatSpec the label is the file name of the source path, otherwise the spec's
        /// suffix.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetSourceLabel() { return formatSpec == null ? System.IO.Path.GetFileName(source.GetPath()) : formatSpec.GetSuffix(); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsSuspended() { return suspended; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetSuspended(bool value) { suspended = value; }

        /// <summary>
        /// Builds a fresh clip from the current player state on every call, so CreateTreeView and
        /// CreateFlatView each see a new snapshot.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AnimationClip CreateProfile()
        {
            ImageDescriptor descriptor = videoPlayer.Profile;
            // A positive rate is rounded but never drops below 1, so 0.4 gives 1 and 23.6 gives
            // 24; no measurement yet gives 0.
            int framesPerSecond = measuredRate > 0d ? Math.Max(1, (int)Math.Round(measuredRate)) : 0;
            AnimationClip clip = new AnimationClip();
            clip.Kind = Kind;
            clip.SetLabel(GetSourceLabel());
            clip.SetStartIndex(GetCurrentIndex());
            // The clip spans only the current frame, for example 4 to 5, or 0 to 0 when there are
            // no frames.
            clip.SetEndIndex(FrameCount > 0 ? GetCurrentIndex() + 1 : 0);
            clip.FrameCount = FrameCount;
            clip.SetLoopCount(framesPerSecond);
            clip.SetFrameDuration(measuredRate);
            clip.Repeat = videoPlayer.Repeat;
            clip.SetPaused(videoPlayer.IsAnimated());
            clip.SetReversed(playing);
            // Visible only for an animation that does not repeat, is no longer playing and sits on
            // its last frame or beyond.
            clip.SetVisible(videoPlayer.IsAnimated() && !videoPlayer.Repeat && !playing && !(GetCurrentIndex() < FrameCount - 1));
            clip.SetSheet(descriptor != null ? descriptor.GetMode() : default(Rendering5.MatchMode));
            clip.Profile = descriptor;
            // The parts array is cloned so changes made through the clip do not reach formatSpec's
            // own array.
            clip.SetTags(formatSpec != null && formatSpec.GetParts() != null ? (string[])formatSpec.GetParts().Clone() : null);
            return clip;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ResourceInfo CreateTreeView() { return FrameLabelFormatter.BuildLabel(CreateProfile()); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OptionSet CreateFlatView() { return FrameLabelFormatter.BuildNavigation(CreateProfile()); }

        #region Playback

        /// <summary>
        /// Takes over the animation state of the current source as the playing state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ResetState()
        {
            ThrowIfDisposed();
            playing = videoPlayer.IsAnimated();
        }

        /// <summary>
        /// Starts timed playback at the given time in milliseconds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AdvanceTo(long e)
        {
            // A source that is not animated leaves playing false, so the prefetcher and rate
            // limiter are never started for it.
            ResetState();
            if (!playing) return;
            // The prefetcher starts at the current frame before the rate window and limiter are
            // reset to the time e.
            StartPrefetch();
            ResetRate(e);
            postFilter.Start(e, videoPlayer.FrameRate());
        }

        /// <summary>
        /// Stops timed playback.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Stop()
        {
            // The prefetcher is only joined here, not disposed; StartPrefetch reuses it on the
            // next AdvanceTo.
            playing = false;
            postFilter.Stop();
            StopPrefetch();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryReadRecord(
         int value,
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // Seeking stops the prefetcher first, because its frames would no longer match the new
            // index.
            ThrowIfDisposed();
            StopPrefetch();
            image = null;
            // The index is left to SeekFrame to validate; a refused seek returns false with a
            // message and a null image.
            if (!videoPlayer.SeekFrame(value))
            {
                hostMessage = Resources2.ResourceStrings.GetString(260842);
                return false;
            }
            // Reads the new current frame without the prefetcher and without changing the playing
            // flag.
            return GetElapsedFrame(out image, out hostMessage);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryReadNext(
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            ThrowIfDisposed();
            StopPrefetch();
            // Steps forward with the same player call AdvanceFrame uses to move past a shown
            // frame.
            videoPlayer.Stop();
            return GetElapsedFrame(out image, out hostMessage);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryReadPrevious(
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            ThrowIfDisposed();
            StopPrefetch();
            videoPlayer.Rewind();
            return GetElapsedFrame(out image, out hostMessage);
        }

        /// <summary>
        /// Reads the frame due at the current time while playing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryReadFirst(
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // Unlike ReadAt this skips the rate limiter, so it always reads when playing, using
            // the Stopwatch clock instead of a caller-supplied time.
            ThrowIfDisposed();
            image = null;
            hostMessage = null;
            if (!playing)
            {
                hostMessage = Resources2.ResourceStrings.GetString(261196);
                return false;
            }
            return GetFrameNumber(GetElapsedMilliseconds(), out image, out hostMessage);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryReadAt(
         long requested_totalElapsedTime,
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // True for Playing and Ended, the two outcomes that produce a frame; Waiting gives
            // false with both outputs null, which callers can tell from a failure by the null
            // message.
            hg.FrameStatus status = ReadAt(requested_totalElapsedTime, out image, out hostMessage);
            return status == hg.FrameStatus.Playing || status == hg.FrameStatus.Ended;
        }

        /// <summary>
        /// Reads the frame due at the given time, if one is due.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public hg.FrameStatus ReadAt(
         long requested_totalElapsedTime,
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // Statuses in order: Stopped when not playing, Waiting when the limiter says no frame
            // is due yet, Failed when the read fails (which also ends playback), else Playing or
            // Ended.
            ThrowIfDisposed();
            image = null;
            hostMessage = null;
            if (!playing)
            {
                hostMessage = Resources2.ResourceStrings.GetString(261196);
                return hg.FrameStatus.Stopped;
            }
            if (!postFilter.Advance(requested_totalElapsedTime, videoPlayer.FrameRate()))
            {
                return hg.FrameStatus.Waiting;
            }
            if (!GetFrameNumber(requested_totalElapsedTime, out image, out hostMessage))
            {
                return hg.FrameStatus.Failed;
            }
            // playing is read again because AdvanceFrame inside GetFrameNumber clears it after the
            // last frame of a non-repeating source.
            return playing ? hg.FrameStatus.Playing : hg.FrameStatus.Ended;
        }

        /// <summary>
        /// Gets the frame at the current frame index.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryReadCurrent(
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // Reads without advancing and without stopping or using the prefetcher.
            ThrowIfDisposed();
            return GetElapsedFrame(out image, out hostMessage);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (disposed) return;
            disposed = true;
            playing = false;
            postFilter.Stop();
            if (prefetcher != null)
            {
                FramePipeline pipeline = prefetcher;
                prefetcher = null;
                // If the prefetcher does not shut down within the 200 passed to Shutdown, it and
                // the source are disposed on a thread-pool thread, so the source is not disposed
                // here while the pipeline may still use it.
                if (!pipeline.Shutdown(200))
                {
                    QueueDisposal(pipeline, source);
                    lastPalette = null;
                    return;
                }
            }
            lastPalette = null;
            ((IDisposable)source).Dispose();
        }

        /// <summary>
        /// Carries the pipeline and source into the thread-pool callback; the callback's state
        /// argument is not used.
        /// </summary>
        private sealed class PrefetchState
        {
            public FramePipeline prefetcher;
            public hu.FrameSource source;

            /// <summary>
            /// Disposes the prefetcher and then the source.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RunWorkItem(object state)
            {
                // The finally block ensures the source is disposed even when disposing the
                // prefetcher throws.
                try
                {
                    if (this.prefetcher != null)
                    {
                        this.prefetcher.Dispose();
                    }
                }
                finally
                {
                    if (this.source != null)
                    {
                        ((IDisposable)this.source).Dispose();
                    }
                }
            }
        }
        #endregion

#region "Private Methods"

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void QueueDisposal(FramePipeline pipeline, hu.FrameSource frameSource)
        {
            PrefetchState state = new PrefetchState();
            state.prefetcher = pipeline;
            state.source = frameSource;
            // The work item runs later on a pool thread, so Dispose returns without waiting for
            // it.
            ThreadPool.QueueUserWorkItem(new WaitCallback(state.RunWorkItem));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool
        GetElapsedFrame(
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
             // Non-prefetch reads only: the prefetcher is neither asked for frames nor given
             // frames back.
             return WithPostProcess(false, out image, out hostMessage);
        }

        /// <summary>
        /// Reads the frame at the current index and hands it to the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool
        WithPostProcess(
         bool usePrefetch,
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // Three read paths: not suspended reads through the player; suspended with a usable
            // video prefetcher takes the prefetched frame for the current index; otherwise the
            // source is read directly into sourceBuffer.
            if (!IsSuspended())
            {
                if (!videoPlayer.TryGetCurrentFrame(out image, out hostMessage)) return false;
            }
            else if (usePrefetch && prefetcher != null && source.Kind == hp.ImageKind.Video)
            {
                if (!prefetcher.TryTakeFrame(videoPlayer.CurrentFrame(), out image, out hostMessage)) return false;
            }
            else
            {
                if (!EnsureSourceBuffer(out hostMessage))
                {
                    image = null;
                    return false;
                }
                // Direct reads hold syncRoot, the same object the prefetch pipeline was built
                // with.
                lock (syncRoot)
                {
                    if (!source.TryReadFrame(videoPlayer.CurrentFrame(), sourceBuffer, out image, out hostMessage)) return false;
                }
            }

            bool success = false;
            try
            {
                // With no component the frame is returned unprocessed; a refused frame returns
                // false with the component's message.
                if (component != null && !component.ProcessFrame(image, dockContent, out hostMessage))
                {
                    return false;
                }
                if (usePrefetch && prefetcher != null && image != null)
                {
                    ushort[] palette = image.GetPalette();
                    if (palette != null)
                    {
                        // Only a different palette array is released, so the one still in use by
                        // the kept frame is never handed back.
                        if (lastPalette != null && lastPalette != palette)
                        {
                            prefetcher.ReleaseUshortBuffer(lastPalette);
                        }
                        lastPalette = palette;
                        // success is true only when the frame's palette was stored in lastPalette.
                        success = true;
                    }
                }
            }
            finally
            {
                if (usePrefetch && prefetcher != null)
                {
                    // Runs on every exit while prefetching, including a refused frame, so each
                    // frame goes back to the pipeline with the success flag.
                    prefetcher.ReturnFrame(image, success);
                }
            }
            // Clears any message left by the read or the component on success.
            hostMessage = null;
            return true;
        }

        /// <summary>
        /// Reads the current frame during playback and moves on to the next one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetFrameNumber(
         long requestedTime,
         out App.Reporting2.ImageBuffer image,
         out string hostMessage)
        {
            // The index is captured before reading so AdvanceFrame judges the frame that was
            // actually shown.
            int frameIndex = videoPlayer.CurrentFrame();
            if (!WithPostProcess(true, out image, out hostMessage))
            {
                // A failed timed read ends playback and stops the prefetcher, so later ReadAt
                // calls report Stopped.
                playing = false;
                StopPrefetch();
                return false;
            }
            UpdateRate(requestedTime);
            AdvanceFrame(frameIndex);
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StartPrefetch()
        {
            // Prefetching is used only for video sources with both a component and dock content;
            // for the rest, timed reads fall back to direct source reads.
            if (source.Kind != hp.ImageKind.Video) return;
            if (component == null || dockContent == null) return;
            if (prefetcher == null)
            {
                // Created once and restarted on later calls; only Dispose drops it.
                prefetcher = new FramePipeline(source, syncRoot);
            }
            prefetcher.Start2(videoPlayer.CurrentFrame(), videoPlayer.Repeat);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StopPrefetch()
        {
            if (prefetcher != null)
            {
                prefetcher.JoinWorker();
            }
            // The palette reference is dropped without being released to the prefetcher.
            lastPalette = null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetRate(long time)
        {
            // Zeroing the rate makes CreateProfile report 0 fps until the first new window
            // completes.
            measuredRate = 0d;
            frameCounter = 0;
            rateStartTime = time;
            rateStarted = true;
        }

        /// <summary>
        /// Counts a shown frame and updates the measured frame rate every half second.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateRate(long time)
        {
            // If ResetRate has not run, the first counted frame opens the window at its own time.
            if (!rateStarted)
            {
                rateStartTime = time;
                rateStarted = true;
            }
            frameCounter++;
            long elapsed = time - rateStartTime;
            // Example: window opened at 1000 and the 15th frame comes at 1510, so elapsed is 510
            // and the rate is 15 * 1000 / 510, about 29.4; the next window then opens at 1510. A
            // time before the window start gives a negative elapsed and just keeps counting.
            if (elapsed < 500L) return;
            measuredRate = frameCounter * 1000d / elapsed;
            frameCounter = 0;
            rateStartTime = time;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static long GetElapsedMilliseconds()
        {
            // Multiplying before dividing keeps millisecond precision; the product stays in range
            // while the timestamp is below long.MaxValue / 1000.
            return Stopwatch.GetTimestamp() * 1000L / Stopwatch.Frequency;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool EnsureSourceBuffer(out string hostMessage)
        {
            hostMessage = null;
            int size = source.GetBufferSize();
            // A size of zero or less fails with a message and leaves the buffer unchanged.
            if (size <= 0)
            {
                hostMessage = Resources2.ResourceStrings.GetString(261248);
                return false;
            }
            // The buffer only grows: after 4096 bytes, a later request for 2048 reuses the same
            // array.
            if (sourceBuffer == null || sourceBuffer.Length < size)
            {
                sourceBuffer = new byte[size];
            }
            return true;
        }

        /// <summary>
        /// Moves past the frame just shown; stops on the last frame unless repeating.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AdvanceFrame(int frameIndex)
        {
            // A source with zero or one frame ends playback after a single shown frame.
            if (FrameCount <= 1)
            {
                playing = false;
                return;
            }
            // Example with 10 frames: index 9 is the last; without repeat the player is pinned to
            // 9 and playback ends, with repeat it steps on as for any other frame.
            bool atLastFrame = frameIndex >= FrameCount - 1;
            if (atLastFrame && !videoPlayer.Repeat)
            {
                videoPlayer.SeekFrame(FrameCount - 1);
                playing = false;
                return;
            }
            videoPlayer.Stop();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void
        ThrowIfDisposed()
        {
             // Stop, Dispose and the property getters do not call this, so they still work after
             // disposal.
             if(disposed) throw new System.ObjectDisposedException(Resources2.ResourceStrings.GetString(261296));
        }

        #endregion
    }
}
