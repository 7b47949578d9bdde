/*
 * Drives repainting, scale refitting and a timed hide for an image dock window. TryPaint,
 * AnimateVisibility and UpdateState use the same content test over Buffer, Overlay and the render
 * predicates. When that test passes and IsReady2 holds, they refresh client bounds and stop;
 * otherwise they invalidate or redraw the window. SuspendUpdates and ResumeUpdates keep a nesting
 * counter, and the outermost ResumeUpdates carries out a close that was deferred while isDisposing
 * was set. SetAutoHideDelay stores a tick-count deadline and starts a 15 ms timer whose tick hides
 * the window once that deadline passes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// Returns false when TryEndLoad fails, the window is disposed or nothing can be rendered.
        /// The scroll state is still applied before the content check, so a false result can follow
        /// a scroll update.
        /// </summary>
        internal bool TryPaint()
        {
            if (!TryEndLoad())
                return false;

            if (IsWindowDisposed(this))
                return false;

            if (IsWindowVisible(this))
                PrepareWindow(this);

            // The try/finally keeps suspendDepth balanced if ApplyScrollState throws; otherwise
            // the counter would stay above zero and ResumeUpdates would never run a deferred
            // close.
            SuspendUpdates();
            try
            {
                ApplyScrollState(ScaleSize(Scale), ComputeOrigin());
            }
            finally
            {
                ResumeUpdates();
            }

            // This content test appears three times in this class, so all three copies must change
            // together.
            bool hasContent = Buffer != null || Overlay != null || CanRenderSource() || HasImage() || HasMultipleLayers() || CanRenderImage();
            if (!hasContent)
                return false;

            UpdateClientBounds();
            return true;
        }

        internal void Prepare2()
        {
            TryEndLoad();
        }

        /// <summary>
        /// A request is needed for any true result; once one is made, a pending layout update
        /// forces true and readiness decides the rest.
        /// </summary>
        internal bool ShouldAutoHide(bool requested)
        {
            if (IsWindowDisposed(this))
                return false;

            if (!requested)
                return false;

            if (NeedsLayoutUpdate())
                return true;

            return IsReady2();
        }

        public void HideWithEffect(bool paintBackground = true)
        {
            AnimateVisibility(paintBackground, true);
        }

        /// <summary>
        /// Returns at once while keyRepeatLimit is positive or an auto-hide deadline is still
        /// ahead. If there is content and IsReady2 holds, the window gets only a synchronous update
        /// and no invalidation. In every other case it is invalidated, and updateWhenEmpty controls
        /// the immediate update, even when content exists but is not ready.
        /// </summary>
        internal void AnimateVisibility(bool paintBackground, bool updateWhenEmpty)
        {
            if (IsWindowDisposed(this))
                return;

            if (keyRepeatLimit > 0)
                return;

            if (IsAutoHidePending())
                return;

            if (IsWindowVisible(this))
                PrepareWindow(this);

            SuspendUpdates();
            try
            {
                ApplyScrollState(ScaleSize(Scale), ComputeOrigin());
            }
            finally
            {
                ResumeUpdates();
            }

            bool hasContent = Buffer != null || Overlay != null || CanRenderSource() || HasImage() || HasMultipleLayers() || CanRenderImage();
            if (hasContent)
            {
                UpdateClientBounds();

                // Fills Source with this window's back color before the window repaints; the timer
                // path passes false to skip this step.
                if (paintBackground)
                    PaintBackground();

                if (IsReady2())
                {
                    if (IsWindowVisible(this))
                        UpdateWindow(this);
                    return;
                }
            }

            InvalidateWindow(this, true);

            if (updateWhenEmpty && IsWindowVisible(this))
                UpdateWindow(this);
        }

        /// <summary>
        /// Refits only when NeedsScaling reports a gap between the current scale and the fit scale,
        /// so repeated calls at the right scale do nothing.
        /// </summary>
        public void RefreshContent()
        {
            if (IsWindowDisposed(this))
                return;

            if (!NeedsScaling())
                return;

            SuspendUpdates();
            try
            {
                FitImageToClient();
            }
            finally
            {
                ResumeUpdates();
            }
        }

        public void UpdateState()
        {
            if (IsWindowDisposed(this))
                return;

            // Unlike AnimateVisibility, this method never invalidates when content is ready; it
            // only falls back to a full redraw.
            bool hasContent = Buffer != null || Overlay != null || CanRenderSource() || HasImage() || HasMultipleLayers() || CanRenderImage();
            if (hasContent)
            {
                UpdateClientBounds();

                if (IsReady2())
                    return;
            }

            RedrawWindow(this);
        }

        /// <summary>
        /// Tells whether the current scale differs from the scale that fits
        /// the image into the visible area.
        /// </summary>
        private bool NeedsScaling()
        {
            // Example: bounds 800x600 and base 1600x900 give min(0.5, 0.667) = 0.5, and the
            // tolerance is max(0.0001, 0.001) = 0.001. A Scale of 0.5005 needs no refit, while
            // 0.51 does.
            Rectangle bounds = GetImageBounds();
            if (bounds.Width <= 0 || bounds.Height <= 0)
                bounds = new Rectangle(new Point(0, 0), GetWindowSize(this));

            Size baseSize = GetBaseSize();
            // Bounds of one pixel or less, or an empty base size, report no change and avoid
            // dividing by zero.
            if (bounds.Width <= 1 || bounds.Height <= 1 || baseSize.Width <= 0 || baseSize.Height <= 0)
                return false;

            double fit = Min((double)bounds.Width / (double)baseSize.Width, (double)bounds.Height / (double)baseSize.Height);
            // The fit is capped at 1, so small images are never enlarged, and it never drops below
            // the first zoom level.
            fit = Max(((float[])ZoomLevels)[0], fit > 1d ? 1d : fit);

            // The tolerance is relative (0.2%) with an absolute floor, so tiny scales still
            // compare sensibly.
            double tolerance = Max(0.0001, fit * 0.002);
            return Abs(Scale - fit) > tolerance;
        }

        /// <summary>
        /// With fixedSize the scaled bounds are used. Otherwise the client size is grown by any
        /// visible scroll bar, giving the area free of bars: a 780x600 client with a 20-pixel
        /// vertical bar yields 800x600.
        /// </summary>
        private Rectangle GetImageBounds()
        {
            if (fixedSize)
                return GetScaledBounds();

            Size size = GetClientSize(this);

            if (IsScrollVisible(GetVerticalScroll(this)))
                size.Width += GetVerticalScrollBarWidth();

            if (IsScrollVisible(GetHorizontalScroll(this)))
                size.Height += GetHorizontalScrollBarHeight();

            return new Rectangle(new Point(0, 0), size);
        }

        /// <summary>
        /// Non-positive delays are ignored. Calling again pushes the deadline later, and the timer
        /// is created once and reused.
        /// </summary>
        public void SetAutoHideDelay(int delayMilliseconds)
        {
            if (IsWindowDisposed(this))
                return;

            if (delayMilliseconds <= 0)
                return;

            autoHideDeadline = GetTickCount() + delayMilliseconds;

            if (ownedFont == null)
            {
                ownedFont = new Timer();
                SetTimerInterval(ownedFont, 15);
                AddTimerTick(ownedFont, new EventHandler(OnAutoHideTick));
            }

            StartTimer(ownedFont);
        }

        private bool IsAutoHidePending()
        {
            // Subtracting before comparing keeps the test right across a wrap of the tick counter,
            // as long as the delay is far below half its range.
            return autoHideDeadline - GetTickCount() > 0;
        }

        public void SuspendUpdates()
        {
            suspendDepth++;
        }

        /// <summary>
        /// Only the outermost resume with isDisposing set goes on to close. Both flags are cleared
        /// before RequestClose, so a nested suspend/resume pair inside the close does not repeat
        /// it.
        /// </summary>
        public void ResumeUpdates()
        {
            if (suspendDepth > 0)
                suspendDepth--;

            if (suspendDepth != 0)
                return;

            if (!isDisposing)
                return;

            bool close = closeRequested;
            isDisposing = false;
            closeRequested = false;

            if (IsWindowDisposed(this))
                return;

            if (IsWindowDisposing(this))
                return;

            RequestClose(close);
        }

        internal bool IsUpdateSuspended()
        {
            return suspendDepth > 0;
        }

        /// <summary>
        /// Ticks come every 15 ms and do nothing until the deadline passes. The timer is then
        /// stopped and the window hidden without a background paint.
        /// </summary>
        private void OnAutoHideTick(object sender, EventArgs e)
        {
            if (IsAutoHidePending())
                return;

            if (ownedFont != null)
                StopTimer(ownedFont);

            HideWithEffect(false);
        }

        private void PaintBackground()
        {
            if (Source == null)
                return;

            if (IsControlDisposed(Source))
                return;

            if (!IsControlHandleCreated(Source))
                return;

            if (!IsControlVisible(Source))
                return;

            using (Graphics graphics = (Graphics)CreateControlGraphics(Source))
            using (SolidBrush brush = new SolidBrush(GetBackColor(this)))
            {
                FillRectangle(graphics, brush, GetControlClientRectangle(Source));
            }
        }

        /// <summary>
        /// Returns true only when failureCount is positive and there is something to display. It
        /// marks the window faulted and, with verbose logging while engaged, logs the path with
        /// stack information.
        /// </summary>
        private bool TryLoadFile(string path)
        {
            if (failureCount <= 0)
                return false;

            if (!IsDisplayable())
                return false;

            faulted = true;

            if (verboseLogging && IsEngaged())
                WriteLog(Concat(GetText(181180), path, GetText(181062), GetStackInfo()));

            return true;
        }

        public int GetLevel()
        {
            return keyRepeatCount;
        }

        /// <summary>
        /// Any cache makes this false. Unlike the paint-time content test, Buffer and Overlay are
        /// ignored here.
        /// </summary>
        public bool IsDisplayable()
        {
            if (cache != null)
                return false;

            return CanRenderSource() || HasImage() || HasMultipleLayers() || CanRenderImage();
        }

        internal bool HasImage()
        {
            return SourceImage != null && !IsEngaged();
        }

        /// <summary>
        /// True only for a visible window with a handle, docked in both a panel and a pane, with a
        /// client area larger than 1x1, and with a live Source parented directly to this window.
        /// </summary>
        private bool NeedsRefit()
        {
            if (!IsWindowHandleCreated(this) || !IsWindowVisible(this))
                return false;

            if (GetDockPanel(this) == null || GetDockPane(this) == null)
                return false;

            if (GetClientSize(this).Width <= 1 || GetClientSize(this).Height <= 1)
                return false;

            if (Source == null || IsControlDisposed(Source))
                return false;

            return GetControlParent(Source) == this;
        }

        /// <summary>
        /// Does nothing when Overlay is set. A Source without a handle is made visible first, and
        /// the trace is written only in that case, listing the message, window handle and Source
        /// bounds.
        /// </summary>
        private void LogState(string message)
        {
            if (Overlay != null)
                return;

            bool handleCreated = IsControlHandleCreated(Source);
            if (!handleCreated)
                SetControlVisible(Source, true);

            CreateControlHandle(Source);
            BringControlToFront(Source);
            UpdateClientBounds();

            if (handleCreated)
                return;

            WriteTrace(JoinText(new string[]
            {
                message,
                (string)GetText(181372),
                windowHandle.ToInt64().ToString(),
                (string)GetText(181448),
                GetControlBounds(Source).X.ToString(),
                (string)GetText(7648),
                GetControlBounds(Source).Y.ToString(),
                (string)GetText(7648),
                GetControlBounds(Source).Width.ToString(),
                (string)GetText(115682),
                GetControlBounds(Source).Height.ToString()
            }));
        }

        /// <summary>
        /// Needs a selected window, positive RawHeight and TopMargin, and a ColorCount below 4.
        /// Direct and Buffered modes always qualify; Auto, Tiled and Scaled qualify only with
        /// Adaptive, None or Bilinear demosaicing.
        /// </summary>
        private bool CanRenderSource()
        {
            if (!IsSelected())
                return false;

            if (Options.RawHeight <= 0 || Options.TopMargin <= 0)
                return false;

            if (Options.ColorCount >= 4)
                return false;

            Rendering4.RenderMode mode = Options.Profile;
            if (mode == Rendering4.RenderMode.Direct || mode == Rendering4.RenderMode.Buffered)
                return true;

            if (mode == Rendering4.RenderMode.Auto || mode == Rendering4.RenderMode.Tiled || mode == Rendering4.RenderMode.Scaled)
            {
                return Options.Exif == ei.DemosaicMode.Adaptive
                    || Options.Exif == ei.DemosaicMode.None
                    || Options.Exif == ei.DemosaicMode.Bilinear;
            }

            return false;
        }

        private bool HasImageContent()
        {
            return HasImage();
        }

        /// <summary>
        /// Brightness to Saturation map to codes 4 to 7 in order, and every other Pane value maps
        /// to 0.
        /// </summary>
        internal uint GetModeCode()
        {
            switch (Pane)
            {
                case ColorAdjustment.Brightness:
                    return 4u;
                case ColorAdjustment.Contrast:
                    return 5u;
                case ColorAdjustment.Gamma:
                    return 6u;
                case ColorAdjustment.Saturation:
                    return 7u;
                default:
                    return 0u;
            }
        }
    }
}
