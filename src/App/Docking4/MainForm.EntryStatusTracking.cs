/*
 * Defers and retries rendering of an ImageDockContent entry through one Windows Forms timer kept
 * in autoHideTarget, and fills the status strip labels and caption for an entry. The pending
 * request lives in shared fields: isDragging marks it pending, currentEntry holds the entry,
 * dragStartIndex counts retries left, and lastEntry with dragOffsetIndex remember the previous
 * UpdateStatus call. UpdateStatus, BeginTracking and StartTimer set these fields and arm the
 * timer. OnTimerTick takes and clears them, calls ProcessEntry, and may re-arm the timer for
 * another attempt. ApplyEntry picks the labels built from BuildRecord for an engaged entry, or
 * else the entry's own Strip.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Animation;
using App.Content;
using App.Docking3;
using App.Media2;
using Entries;
using gq;
using hp;
using Records;
using Rendering5;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        /// <summary>
        /// Reset the source when no entry is given or the entry is the cached one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshEntry(ImageDockContent e)
        {
            // Resets the source when the argument is null, when nothing is cached in
            // cachedSlot165, or when the argument is that cached entry; any other entry leaves the
            // source alone.
            if (e == null || cachedSlot165 == null || cachedSlot165 == e)
                ResetSource();
        }

        /// <summary>
        /// Check whether the entry is currently shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsEntryVisible(ImageDockContent e)
        {
            if (e == null)
                return false;

            // An entry that is engaged and can display content counts as shown; otherwise the
            // answer falls back to whether its overlay control is visible.
            if (e.IsEngaged() && e.CanDisplayContent())
                return true;

            var overlay = e.Overlay;

            if (overlay == null)
                return false;

            return ((Control)overlay).Visible;
        }

        /// <summary>
        /// Stop the pending update and track the entry again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopTracking(ImageDockContent e)
        {
            if (e == null)
                return;

            // Clears the pending request before BeginTracking, because BeginTracking returns early
            // for a disposed entry or a form without a handle, and a stale entry would otherwise
            // stay queued.
            isDragging = false;
            currentEntry = null;

            if (autoHideTarget != null)
                ((Timer)autoHideTarget).Stop();

            BeginTracking(e);
        }

        /// <summary>
        /// Drop the pending update and process the entry immediately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearTracking(ImageDockContent e)
        {
            if (e == null)
                return;

            isDragging = false;
            currentEntry = null;
            // Unlike StopTracking, this also zeroes the retry count and handles the entry at once
            // instead of through the timer; the result of ProcessEntry is ignored.
            dragStartIndex = 0;

            if (autoHideTarget != null)
                ((Timer)autoHideTarget).Stop();

            ProcessEntry(e);
        }

        /// <summary>
        /// Start tracking the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrackEntry(ImageDockContent e)
        {
            if (e == null)
                return;

            BeginTracking(e);
        }

        /// <summary>
        /// Schedule a status update.
        ///
        /// A repeated request for the same entry within a short time waits longer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateStatus(ImageDockContent e)
        {
            if (e == null)
                return;

            int current = Environment.TickCount;
            // The elapsed time is the difference of two TickCount readings in milliseconds; a
            // negative difference is not treated as a repeat.
            int ticked = current - dragOffsetIndex;
            // Example: the last request for this same entry came at tick 1000. A new one at 1080
            // gives 80, a repeat, so the delay is 200 ms. One at 1150 gives 150, so the delay is
            // 40 ms.
            bool repeated = lastEntry == e && ticked >= 0 && ticked <= 120;

            isDragging = true;
            currentEntry = e;
            // No retries: the tick that follows makes a single attempt.
            dragStartIndex = 0;
            lastEntry = e;
            dragOffsetIndex = current;

            StartTimer(repeated ? 200 : 40);
        }

        /// <summary>
        /// Restart the update timer with the given interval.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartTimer(int e)
        {
            // The timer is created once and its Tick handler is attached only here, so later calls
            // do not add the handler a second time.
            if (autoHideTarget == null)
            {
                autoHideTarget = new Timer();
                ((Timer)autoHideTarget).Tick += new EventHandler(OnTimerTick);
            }

            Timer timer = (Timer)autoHideTarget;
            timer.Stop();
            // The clamp keeps a zero or negative request at 1 ms, because a Windows Forms timer
            // needs a positive interval.
            timer.Interval = Math.Max(1, e);
            timer.Start();
        }

        /// <summary>
        /// Invoked when the pending entry should be updated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTimerTick(object e, EventArgs h)
        {
            // Stopped first so each arming gives one tick; a retry re-arms it explicitly below.
            if (autoHideTarget != null)
                ((Timer)autoHideTarget).Stop();

            ImageDockContent act = (ImageDockContent)currentEntry;
            bool pending = isDragging;
            int retries = dragStartIndex;

            // The pending request is read and cleared before any work, so each tick consumes one
            // request, and a tick after a stop or clear finds nothing pending and returns.
            currentEntry = null;
            isDragging = false;
            dragStartIndex = 0;

            if (!pending)
                return;

            // A successful render ends tracking with no retry.
            if (ProcessEntry(act))
                return;

            // Retries continue only while the count is positive and the entry is active and
            // counted as shown. From BeginTracking's count of 5, the attempts run with 5, 4, 3, 2,
            // 1 and 0 left, six attempts spaced 40 ms apart.
            if (retries <= 0 || act == null || act.IsDisposed)
                return;

            if (!IsActiveElement(act) || !IsEntryVisible(act))
                return;

            isDragging = true;
            currentEntry = act;
            dragStartIndex = retries - 1;

            // The timer already exists here because this tick came from it, and it was stopped at
            // the top, so only the interval and a restart are needed.
            Timer timer = (Timer)autoHideTarget;
            timer.Interval = 40;
            timer.Start();
        }

        /// <summary>
        /// Start the repeated update of the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginTracking(ImageDockContent e)
        {
            if (e == null || e.IsDisposed)
                return;

            // Without a window handle, or once the form is disposed, nothing is scheduled.
            if (!IsHandleCreated || IsDisposed)
                return;

            isDragging = true;
            currentEntry = e;
            // Allows five more attempts after the first one.
            dragStartIndex = 5;

            if (autoHideTarget == null)
            {
                autoHideTarget = new Timer();
                ((Timer)autoHideTarget).Tick += new EventHandler(OnTimerTick);
            }

            Timer timer = (Timer)autoHideTarget;
            timer.Stop();
            timer.Interval = 40;
            timer.Start();
        }

        /// <summary>
        /// Render the entry when it is active but not yet shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessEntry(ImageDockContent e)
        {
            // Returns true only when it actually rendered: the entry must still be alive, be the
            // active element and not be counted as shown.
            if (e == null || e.IsDisposed)
                return false;

            if (!IsActiveElement(e))
                return false;

            if (IsEntryVisible(e))
                return false;

            // Resets the entry's state, renders it, then updates the layout.
            ResetState(e);
            RenderElement(e);
            UpdateLayout(e);
            return true;
        }

        /// <summary>
        /// Show the labels for an entry with an image, else the details.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyEntry(ImageDockContent e, bool h)
        {
            // A null entry takes the details branch, which finds no Strip and clears the labels.
            if (e != null && e.IsEngaged())
                UpdateLabels(e, h);
            else
                UpdateDetails(e, h);
        }

        /// <summary>
        /// Display the value at the given image position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowEntryDetails(ImageDockContent e, Bitmap h, Point i)
        {
            // Needs the label held in cachedSlot126; without it, or without a bitmap source, the
            // label keeps its old text.
            if (e == null || cachedSlot126 == null)
                return;

            BitmapSource source = GetBitmapSource(e);

            if (source == null)
                return;

            ToolStripLabel label = (ToolStripLabel)cachedSlot126;
            TaggedEntry entry;
            IntTriple pixel;

            // The label's Tag holds the prefix text. A tagged entry at the point takes precedence
            // over a three-value pixel. If neither is found, the text stays unchanged; the same
            // text piece separates each pair of pixel values.
            if (source.TryGetEntry(i.X, i.Y, out entry))
                label.Text = (string)label.Tag + GetText(235126) + entry.Value.ToString() + GetText(235158) + entry.Text;
            else if (source.TryGetTriplet(i.X, i.Y, out pixel))
                label.Text = (string)label.Tag + GetText(235184) + pixel.ValueA.ToString() + GetText(8688) + pixel.ValueB.ToString() + GetText(8688) + pixel.ValueC.ToString();
        }

        /// <summary>
        /// Show the status of the image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateLabels(ImageDockContent e, bool h)
        {
            // BuildRecord gives null for a null or unengaged entry; a null result or a disabled
            // info falls to the clearing branch below.
            ResourceInfo info = App.FrameLabels.FrameLabelFormatter.BuildLabel(BuildRecord(e));
            ToolStripItem slot129 = (ToolStripItem)cachedSlot129;
            ToolStripItem slot130 = (ToolStripItem)PublicSlot130;
            ToolStripItem header = (ToolStripItem)HeaderLabel;

            if (e != null && info != null && info.IsEnabled())
            {
                slot129.Text = string.Empty;
                slot129.Visible = false;
                // The visible text has a suffix appended, while Tag keeps the bare title. The
                // header gets the same suffix only when h is true.
                slot130.Text = info.GetTitle() + GetText(234586);
                slot130.Tag = info.GetTitle();
                header.Text = info.GetSubtitle() + (h ? GetText(234586) : string.Empty);
                header.Tag = info.GetSubtitle();
                ApplyCaption(info.GetTitle(), info.GetSubtitle());
                slot130.Visible = true;
                header.Visible = true;
            }
            else
            {
                // Blanks all three items, clears the caption and hides the items.
                slot129.Text = string.Empty;
                slot130.Text = string.Empty;
                header.Text = string.Empty;
                ApplyCaption(string.Empty, string.Empty);
                slot129.Visible = false;
                slot130.Visible = false;
                header.Visible = false;
            }
        }

        /// <summary>
        /// Show the selected image's title.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowSelection(ImageDockContent e)
        {
            if (e == null)
                return;

            ResourceInfo info = App.FrameLabels.FrameLabelFormatter.BuildLabel(BuildRecord(e));

            // When there is no enabled info, the labels are left as they are rather than cleared.
            if (info == null || !info.IsEnabled())
                return;

            ToolStripItem slot129 = (ToolStripItem)cachedSlot129;
            ToolStripItem slot130 = (ToolStripItem)PublicSlot130;

            slot129.Text = string.Empty;
            slot129.Visible = false;
            slot130.Text = info.GetTitle() + GetText(234586);
            slot130.Tag = info.GetTitle();
            // Only the title part is set; the header item is not touched and the caption gets an
            // empty subtitle.
            ApplyCaption(info.GetTitle(), string.Empty);
            slot130.Visible = true;
        }

        /// <summary>
        /// Build the record describing the image of the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AnimationClip BuildRecord(ImageDockContent e)
        {
            if (e == null || !e.IsEngaged())
                return null;

            // A frame rate that is not positive is treated as zero. A positive rate is rounded up
            // into the loop count: 23.976 gives 24, and 0.4 gives 1.
            double highest = e.Metrics.FrameRate > 0d ? e.Metrics.FrameRate : 0d;
            int scale;

            if (highest > 0d)
                scale = Math.Max(1, (int)Math.Ceiling(highest));
            else
                scale = 0;

            MatchMode mode = MatchMode.None;

            // Layout 2 wins and gives Paired. Layout 1, or more than one frame allowed, gives
            // Multiple; for example, layout 0 with FrameLimit 3 gives Multiple. Anything else
            // stays None.
            if (e.Metrics.FrameLayout == 2)
                mode = MatchMode.Paired;
            else if (e.Metrics.FrameLayout == 1 || e.FrameLimit > 1)
                mode = MatchMode.Multiple;

            AnimationClip clip = new AnimationClip();
            clip.Kind = ImageKind.Image;
            // Only the file name is kept, and an entry without a path gets an empty label.
            clip.SetLabel(!string.IsNullOrEmpty(e.FilePath) ? Path.GetFileName(e.FilePath) : string.Empty);
            clip.SetStartIndex(e.LastIndex());
            // The range covers the single item at the last index, so the end is that index plus
            // one.
            clip.SetEndIndex(e.LastIndex() + 1);
            clip.FrameCount = e.FrameLimit;
            clip.SetLoopCount(scale);
            clip.SetFrameDuration(highest);
            clip.Repeat = e.Metrics.Repeat;
            // The guard above already required IsEngaged, so the paused flag comes from an engaged
            // entry.
            clip.SetPaused(e.IsEngaged());
            clip.SetReversed(e.CanDisplayContent());
            clip.SetVisible(false);
            clip.SetSheet(mode);
            return clip;
        }

        /// <summary>
        /// Publish the record of the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PublishRecord(ImageDockContent e)
        {
            // The record may be null for an unengaged entry and is passed to the formatter as it
            // is.
            OptionSet options = App.FrameLabels.FrameLabelFormatter.BuildNavigation(BuildRecord(e));
            UpdateFromItem(options);
        }

        /// <summary>
        /// Show the resource details of the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDetails(ImageDockContent e, bool h)
        {
            // Uses the entry's own Strip instead of a built record; a null entry or a disabled
            // Strip clears the items.
            ResourceInfo info = e != null ? e.Strip : null;
            ToolStripItem slot129 = (ToolStripItem)cachedSlot129;
            ToolStripItem slot130 = (ToolStripItem)PublicSlot130;
            ToolStripItem header = (ToolStripItem)HeaderLabel;

            if (info != null && info.IsEnabled())
            {
                slot129.Text = string.Empty;
                slot129.Visible = false;
                slot130.Text = info.GetTitle() + GetText(234586);
                slot130.Tag = info.GetTitle();
                header.Text = info.GetSubtitle() + (h ? GetText(234586) : string.Empty);
                header.Tag = info.GetSubtitle();
                ApplyCaption(info.GetTitle(), info.GetSubtitle());
                slot130.Visible = true;
                header.Visible = true;
            }
            else
            {
                slot129.Text = string.Empty;
                slot130.Text = string.Empty;
                header.Text = string.Empty;
                ApplyCaption(string.Empty, string.Empty);
                slot129.Visible = false;
                slot130.Visible = false;
                header.Visible = false;
            }
        }
    }
}
