/*
 * Runs frame-by-frame playback for the form's two image panels. A background loop, RunLoop, wakes
 * on the gridBrush handle, paces ticks from the clamped rate in ComputeFrameTime and posts at most
 * one DoRender at a time to the UI thread; DoRender then calls RenderFrame2. IsLocked pauses
 * playback: Startup and UpdateState set it and call ReleaseRender, and UpdateState clears it and
 * calls ResumeRender. The step handlers pause playback, wrap the column or row index and redraw
 * only the affected side. paletteIndex and filterIndex are shared across threads and are only
 * changed through Interlocked.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace ImageViewer2
{
    public partial class ImageViewerForm : Form {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Startup() {
            // Calling this again while paused does nothing, so the text and toggle image are set
            // once per pause.
            if (IsLocked) {
                return;
            }
            UpdateToggleImage(false);
            SetOutputText((string)ResolveResourceId(126758));
            IsLocked = true;
            // Runs after IsLocked is set, so the loop sees the pause before its wait handle is
            // reset.
            ReleaseRender();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdvanceFrame(bool updateFrame, bool updateOverlay) {
            // When either region is visible, the images must be loaded, need no redraw and be
            // visible in every visible region; otherwise the state is reported and the panels are
            // repainted. When no region is visible but images are loaded, the view state is reset
            // instead.
            bool regionVisible = IsLeftRegionVisible() || IsRightRegionVisible();
            if (regionVisible) {
                bool ready = BothImagesLoaded && !NeedsRedraw && LeftImage != null && RightImage != null
                    && (!IsLeftRegionVisible() || IsControlVisible(LeftImage))
                    && (!IsRightRegionVisible() || IsControlVisible(RightImage));
                if (!ready) {
                    ReportImageState(false);
                    RepaintPanels();
                }
            } else if (BothImagesLoaded) {
                ResetViewState(false, true);
            }
            // Each flag redraws one side, left for the frame and right for the overlay, and the
            // same flags choose what FlushBuffers invalidates.
            if (updateFrame) {
                RenderFrame();
            }
            if (updateOverlay) {
                RenderOverlay();
            }
            FlushBuffers(updateFrame, updateOverlay);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsStateUnchanged() {
            return IsSameTarget(lastInput, lastInputMark) && IsSameTarget(baseLayer, activeSource);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsSameTarget(object first, object second) {
            // Any non-null first argument counts as a match without looking at the second, which
            // is only checked when it is a FrameSourceBase.
            if (first != null) {
                return true;
            }
            at.FrameSourceBase source = second as at.FrameSourceBase;
            if (source == null) {
                return false;
            }
            return IsMarkedReady(source);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FlushBuffers(bool updateFrame, bool updateOverlay) {
            // Invalidates the real image controls when they are ready and the placeholders
            // otherwise. The release, failure and footer targets are invalidated in every case.
            if (BothImagesLoaded && !NeedsRedraw) {
                if (updateFrame && LeftImage != null) {
                    InvalidateControl(LeftImage);
                }
                if (updateOverlay && RightImage != null) {
                    InvalidateControl(RightImage);
                }
            } else {
                if (updateFrame) {
                    InvalidateControl(LeftPlaceholder);
                }
                if (updateOverlay) {
                    InvalidateControl(RightPlaceholder);
                }
            }
            InvalidateControl(ReleaseTarget);
            InvalidateControl(FailureTarget);
            InvalidateControl(footerToolStrip);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderFrame2() {
            long start = ReadTimestamp();
            // A side is only re-rendered when it has more than one position to cycle through,
            // columns for the frame and bufferLength for the overlay.
            ShiftOffsets(1);
            bool multiColumn = columns > 1;
            bool multiRow = bufferLength > 1;
            ShowPageLabels();
            ResetControls();
            if (multiColumn) {
                long renderStart = ReadTimestamp();
                RenderFrame();
                // Timings are added to the totals only while isBusy is set, and the same flag
                // gates the counters and ReportStatistics below.
                if (isBusy) {
                    renderMillis += GetElapsedMillis(renderStart);
                }
            }
            if (multiRow) {
                long layoutStart = ReadTimestamp();
                RenderOverlay();
                if (isBusy) {
                    layoutMillis += GetElapsedMillis(layoutStart);
                }
            }
            if (ShowGuides) {
                RenderAll();
            }
            if (!BothImagesLoaded) {
                if (multiColumn) {
                    InvalidateControl(LeftPlaceholder);
                    // Update paints the placeholder at once, so it does not wait for the message
                    // queue while playback keeps posting frames.
                    UpdateControl(LeftPlaceholder);
                }
                if (multiRow) {
                    InvalidateControl(RightPlaceholder);
                    UpdateControl(RightPlaceholder);
                }
            }
            InvalidateControl(ReleaseTarget);
            InvalidateControl(footerToolStrip);
            if (isBusy) {
                dropCount++;
                elapsedMs += GetElapsedMillis(start);
                ReportStatistics();
            }
            MeasureFrameRate(ReadTimestamp());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLoadComplete(object sender, EventArgs e) {
            RefreshViewNegative();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnResizeEnd(object sender, EventArgs e) {
            RefreshViewAtOrigin();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVisibleChanged(object sender, EventArgs e) {
            RefreshViewPositive();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnActivated2(object sender, EventArgs e) {
            RefreshViewScrolled();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBackStep(object sender, EventArgs e) {
            if (!HasMultipleColumns()) {
                return;
            }
            Startup();
            // Wraps around: with columns = 3, stepping back from column 0 lands on column 2, and
            // forward from column 2 lands on column 0.
            currentColumn = currentColumn - 1 < 0 ? columns - 1 : currentColumn - 1;
            AdvanceFrame(true, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnForwardStep(object sender, EventArgs e) {
            if (!HasMultipleColumns()) {
                return;
            }
            Startup();
            currentColumn = currentColumn + 1 >= columns ? 0 : currentColumn + 1;
            AdvanceFrame(true, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPreviousTail(object sender, EventArgs e) {
            if (!HasMultipleRows()) {
                return;
            }
            Startup();
            // Same wrap-around as the column steps, but over bufferLength, and only the overlay is
            // redrawn.
            currentRow = currentRow - 1 < 0 ? bufferLength - 1 : currentRow - 1;
            AdvanceFrame(false, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNextTail(object sender, EventArgs e) {
            if (!HasMultipleRows()) {
                return;
            }
            Startup();
            currentRow = currentRow + 1 >= bufferLength ? 0 : currentRow + 1;
            AdvanceFrame(false, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnClosing2(object sender, EventArgs e) {
            FinishDragOperation();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginTimerPeriod() {
            // The exchange lets only the caller that moves the flag from 0 to 1 raise the timer
            // resolution, so repeated calls never stack requests.
            if (Interlocked.Exchange(ref paletteIndex, 1) != 0)
            {
                return;
            }
            // A missing native library or entry point is ignored, and the pacing loop then runs at
            // the default timer resolution.
            try { timeBeginPeriod(1u); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EndTimerPeriod() {
            // The native end call is made only when the flag was 1, which keeps it paired with
            // exactly one earlier begin call.
            if (Interlocked.Exchange(ref paletteIndex, 0) != 1)
            {
                return;
            }
            try { timeEndPeriod(1u); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ComputeFrameTime() {
            double rate = leftDocument.FrameRate;
            // Falls back to the overlay's rate and then to 30; the result is clamped to 0.1 to
            // 300. For example, a rate of 500 gives 300, and two zero rates give 30.
            if (rate <= 0d) {
                rate = overlayDimensions.FrameRate;
            }
            if (rate <= 0d) {
                rate = 30d;
            }
            return MaxDouble(0.1, MinDouble(300d, rate));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ComputeFrameRate() {
            // Converts the clamped rate to milliseconds per tick, for example 1000 / 30 rounded
            // gives 33.
            return (int)RoundDouble(1000d / ComputeFrameTime());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseRender() {
            // Resetting the handle makes RunLoop block on its next wait. Clearing filterIndex
            // allows a new DoRender to be posted after the pause ends.
            ResetEventHandle(gridBrush);
            Interlocked.Exchange(ref filterIndex, 0);
            EndTimerPeriod();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryWaitUntil(long deadline) {
            SpinWait spinner = default(SpinWait);
            // Returns true once the deadline passes and false if the loop is stopped or paused
            // first. More than 2 ms left sleeps, more than 0.2 ms yields, and anything shorter
            // spins, trading CPU for precision near the deadline.
            while (activeEffect == null && !IsLocked) {
                long remaining = deadline - ReadTimestamp();
                if (remaining <= 0L) {
                    return true;
                }
                double remainingMs = remaining * 1000d / Stopwatch.Frequency;
                if (remainingMs > 2d) {
                    SleepThread(1);
                } else if (remainingMs > 0.2) {
                    YieldThread();
                } else {
                    spinner.SpinOnce();
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunLoop() {
            long next = ReadTimestamp();
            try {
                // A non-null activeEffect ends the loop, and it is checked right after the wait so
                // a stop during the wait exits at once.
                while (activeEffect == null) {
                    WaitOneHandle(gridBrush);
                    if (activeEffect != null) {
                        return;
                    }
                    if (IsLocked) {
                        ResetEventHandle(gridBrush);
                        continue;
                    }
                    // Stopwatch ticks per tick of playback: with a frequency of 10,000,000 and a
                    // rate of 30, the interval is 333,333 ticks; MaxLong keeps it at least 1.
                    long interval = MaxLong(1L, (long)(Stopwatch.Frequency / ComputeFrameTime()));
                    long now = ReadTimestamp();
                    if (now < next && !TryWaitUntil(next)) {
                        continue;
                    }
                    Interlocked.Increment(ref frameCounter);
                    // filterIndex acts as an in-flight flag. If a DoRender is still pending, this
                    // tick is counted in cacheBytes and nothing is posted.
                    if (Interlocked.CompareExchange(ref filterIndex, 1, 0) == 0) {
                        try {
                            if (!IsControlDisposed(this) && IsControlHandleCreated(this)) {
                                // The post time is stored so DoRender can add the delay between
                                // posting and running to averageFrameTime.
                                Interlocked.Exchange(ref filterSeed, ReadTimestamp());
                                BeginInvokeOn(this, new MethodInvoker(DoRender));
                            } else {
                                // The flag is cleared when the form has no handle or posting
                                // throws; otherwise no later tick could post again.
                                Interlocked.Exchange(ref filterIndex, 0);
                            }
                        } catch {
                            Interlocked.Exchange(ref filterIndex, 0);
                        }
                    } else {
                        Interlocked.Increment(ref cacheBytes);
                    }
                    next += interval;
                    now = ReadTimestamp();
                    // When the schedule lags by more than one interval, it restarts from now
                    // instead of firing a burst of catch-up ticks; for example, next = 100 with
                    // now = 1000 and interval = 333 becomes 1333.
                    if (next < now - interval) {
                        next = now + interval;
                    }
                }
            } finally {
                EndTimerPeriod();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoRender() {
            long now = ReadTimestamp();
            // Exchanging with 0 consumes the timestamp, so each post is measured at most once.
            long requested = Interlocked.Exchange(ref filterSeed, 0L);
            if (requested != 0L) {
                averageFrameTime += (now - requested) * 1000d / Stopwatch.Frequency;
            }
            Interlocked.Increment(ref droppedFrames);
            try {
                if (IsControlDisposed(this) || IsLocked || isClosing) {
                    return;
                }
                RenderFrame2();
            } finally {
                // Clearing the flag in finally lets RunLoop post the next render even when this
                // one returns early or throws.
                Interlocked.Exchange(ref filterIndex, 0);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateState() {
            if (!IsMultiPage()) {
                return;
            }
            // Pauses if currently playing. Otherwise it resumes only when CheckEntry passes for
            // the Document dock state.
            isLoadingPage = !IsLocked;
            if (isLoadingPage) {
                UpdateToggleImage(false);
                SetOutputText((string)ResolveResourceId(126758));
                IsLocked = true;
                ReleaseRender();
                LogSyncState();
                return;
            }
            if (!CheckEntry(this, fu.DockState2.Document)) {
                return;
            }
            UpdateToggleImage(true);
            SetOutputText((string)ResolveResourceId(126842));
            // Statistics are reset only when both images are ready and visible; otherwise both
            // sides are fully redrawn before playback resumes.
            if (BothImagesLoaded && !NeedsRedraw && LeftImage != null && RightImage != null
                && IsControlVisible(LeftImage) && IsControlVisible(RightImage)) {
                ResetStatistics();
            } else {
                ReportImageState(false);
                RepaintPanels();
                RenderFrame();
                RenderOverlay();
            }
            IsLocked = false;
            ResumeRender();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdateTick(object sender, EventArgs e) {
            UpdateState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnKeyDown(object sender, KeyEventArgs e) {
            // Only Enter is handled; it finishes the drag and is marked handled with its key press
            // suppressed, so the control does not process it further.
            if (GetKeyCode(e) != Keys.Return) {
                return;
            }
            FinishDragOperation();
            SetHandled(e, true);
            SetSuppressKeyPress(e, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The view is released before firstPageHandle and before the base form is
                // disposed.
                ReleaseView();
                if (firstPageHandle != null) {
                    DisposeObject(firstPageHandle);
                }
            }
            base.Dispose(disposing);
        }
    }
}
