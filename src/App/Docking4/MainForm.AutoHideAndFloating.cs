/*
 * Keeps the form's list of image dock contents and two marker slots, activePane and floatingCache,
 * which SetLeftAutoHide and SetRightAutoHide fill, ClearAutoHide and RemoveContent empty for one
 * content, and ResetAutoHide empties together; each of these ends in UpdateCaption. The two
 * setters never leave one content in both slots. UpdateLayout2 and TryRestoreLayout choose a pair
 * of distinct contents, the latter scanning allContents from newest to oldest for contents that
 * CanFloat accepts. TryRestoreLayout parks its chosen content in hoverRegion, which
 * ActivateContent later reads and clears. The remaining helpers show viewer forms borderless and
 * maximized on this form's screen, copy a content's image or adjustments, and pick how a content's
 * frames are read.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking3;
using App.Imaging;
using Hosting;
using ImageProcessing;
using ImageViewer2;
using Reading;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift entries that are still to be
        /// visited; drops each entry for which ResolvePane returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PruneContents()
        {
            for (int e = this.allContents.Count - 1; e >= 0; e--)
                if (this.ResolvePane(this.allContents[e]) == null)
                    this.allContents.RemoveAt(e);
        }
        /// <summary>
        /// A null content is ignored. If the removed content was LastSelected, the dock panel's
        /// active content takes its place; the next check then clears LastSelected if it is still
        /// the removed content or no longer resolves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveContent(ImageDockContent e)
        {
            if (e == null)
                return;

            this.allContents.Remove(e);

            if (this.LastSelected == e)
                this.LastSelected = this.ResolvePane(this.dockPanel == null ? null : ((DockPanel)this.dockPanel).ActiveContent as ImageDockContent);

            if (this.LastSelected == e || this.ResolvePane(this.LastSelected as ImageDockContent) == null)
                this.LastSelected = null;

            // ActiveContent2 is recomputed from the possibly cleared LastSelected, and then both
            // marker slots let go of the removed content.
            this.ActiveContent2 = this.FindPreviousPane(this.LastSelected as ImageDockContent);
            this.ClearAutoHide(e);
            this.UpdateCaption();
        }
        /// <summary>
        /// Counts only panel documents that are ImageDockContent and not disposed; a missing or
        /// disposed panel gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CountDocuments()
        {
            if (this.dockPanel == null)
                return 0;

            if (IsControlDisposed(this.dockPanel))
                return 0;

            int e = 0;
            foreach (DockContent h in ((DockPanel)this.dockPanel).Documents)
            {
                if (h is ImageDockContent doc && !IsControlDisposed(doc))
                    e++;
            }
            return e;
        }
        /// <summary>
        /// Ignores null or disposed content. Putting a content in activePane also takes it out of
        /// floatingCache if it was there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLeftAutoHide(ImageDockContent e)
        {
            if (e == null)
                return;

            if (IsControlDisposed(e))
                return;

            this.activePane = e;
            if (this.floatingCache == e)
                this.floatingCache = null;

            this.UpdateCaption();
        }
        /// <summary>
        /// Mirror of SetLeftAutoHide: the content goes into floatingCache and leaves activePane.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRightAutoHide(ImageDockContent e)
        {
            if (e == null)
                return;

            if (IsControlDisposed(e))
                return;

            this.floatingCache = e;
            if (this.activePane == e)
                this.activePane = null;

            this.UpdateCaption();
        }
        /// <summary>
        /// A null argument gives false even when the slot itself is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLeftAutoHide(ImageDockContent e)
        {
            return e != null && this.activePane == e;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsRightAutoHide(ImageDockContent e)
        {
            return e != null && this.floatingCache == e;
        }
        /// <summary>
        /// Unlike the setters this accepts null, which clears any slot that is already empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearAutoHide(ImageDockContent e)
        {
            if (this.activePane == e)
                this.activePane = null;

            if (this.floatingCache == e)
                this.floatingCache = null;

            this.UpdateCaption();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetAutoHide()
        {
            this.activePane = null;
            this.floatingCache = null;
            this.UpdateCaption();
        }
        /// <summary>
        /// A slot counts only while its content still resolves through ResolvePane, so a stale
        /// reference left in a slot does not count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasAutoHide()
        {
            return this.ResolvePane(this.activePane as ImageDockContent) != null || this.ResolvePane(this.floatingCache as ImageDockContent) != null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateLayout2()
        {
            // Does nothing when EnsureDockState rejects this form.
            if (!EnsureDockState(this, fu.DockState2.Compare))
                return;

            // Whether a slot was in use is captured before AnimateDocks runs, so the slots are
            // reset afterwards only if one held a resolvable content on entry.
            bool e = this.ResolvePane(this.activePane as ImageDockContent) != null || this.ResolvePane(this.floatingCache as ImageDockContent) != null;
            var h = this.GetActivePane();
            var i = this.GetDefaultPane();

            // A missing active or default pane shows the same message; two identical panes show a
            // different one, and none of these cases animates.
            if (h == null)
            {
                ShowMessageBox(TranslateText(xwr(233662)));
                return;
            }

            if (i == null)
            {
                ShowMessageBox(TranslateText(xwr(233662)));
                return;
            }

            if (h == i)
            {
                ShowMessageBox(TranslateText(xwr(233450)));
                return;
            }

            this.AnimateDocks(h, i);
            if (e)
                this.ResetAutoHide();
        }
        /// <summary>
        /// Needs a live, visible and shown content of at least 2 by 2 pixels; for example a content
        /// 1 pixel wide, or 300 by 1, is refused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanFloat(ImageDockContent e)
        {
            if (e == null)
                return false;

            if (IsControlDisposed(e))
                return false;

            if (!GetControlVisible(e) || !IsControlShown(e))
                return false;

            Size size = GetElementSize(e);
            if (size.Width <= 1)
                return false;

            size = GetElementSize(e);
            return size.Height > 1;
        }
        /// <summary>
        /// After pruning, the first acceptable content found from the end goes into h and the next
        /// different one into e, and the scan stops there. Example: with entries A, B, C where A
        /// and C pass CanFloat and B does not, h is C and e is A. With fewer than two such contents
        /// it returns false, and h may still be set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetPreviousContent(out ImageDockContent e, out ImageDockContent h)
        {
            e = null;
            h = null;
            this.PruneContents();

            for (int i = this.allContents.Count - 1; i >= 0; i--)
            {
                var child = this.ResolvePane(this.allContents[i]);
                if (child == null || !this.CanFloat(child))
                    continue;

                if (h == null)
                {
                    h = child;
                    continue;
                }

                if (child == h)
                    continue;

                e = child;
                break;
            }

            if (e == null || h == null)
                return false;

            return e != h;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryRestoreLayout()
        {
            // An existing hover region that is still open and passes IsVisibleContent short-circuits the
            // search, so no new pair is chosen.
            if (this.hoverRegion != null && !IsControlDisposed(this.hoverRegion) && IsVisibleContent(this.hoverRegion))
                return true;

            ImageDockContent e, h;
            // When the history yields no pair, falls back to the active and default panes, which
            // are checked here only for null and equality.
            if (!this.TryGetPreviousContent(out e, out h))
            {
                e = this.GetActivePane();
                h = this.GetDefaultPane();
            }

            if (e == null || h == null)
                return false;

            if (e == h)
                return false;

            ImageDockContent i = null;
            ImageDockContent j = null;
            // Only one of the two has to pass CanFloat: e is preferred as i, h takes that role
            // only if e fails, and the pair is dropped when neither passes.
            bool o = this.CanFloat(e);
            bool x = this.CanFloat(h);

            if (o)
            {
                i = e;
                j = h;
            }
            else if (x)
            {
                i = h;
                j = e;
            }

            if (i == null || j == null)
                return false;

            if (!HaveSameImageSize(i, j))
                return false;

            // Stored only after HaveSameImageSize accepts the pair; ActivateContent later consumes and clears
            // it.
            this.hoverRegion = i;

            // Without the label in cachedSlot124 the pair is still accepted; otherwise the label
            // names j's file before i's, with empty names when a document label is null.
            if (this.cachedSlot124 == null)
                return true;

            SetLabelText(this.cachedSlot124, ConcatTexts(xwr(233736), GetFileName(GetDocumentLabel(j) ?? string.Empty), xwr(233764), GetFileName(GetDocumentLabel(i) ?? string.Empty)));
            this.ApplyDocumentTitle(null);

            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ActivateContent()
        {
            // hoverRegion is cleared before any check, so an entry is consumed exactly once even
            // when it turns out null or disposed.
            var current = this.hoverRegion as ImageDockContent;
            this.hoverRegion = null;

            if (current == null)
                return false;

            if (IsControlDisposed(current))
                return false;

            bool h = IsVisibleContent(current);
            // Applies the pending image regardless of the IsVisibleContent result, which is captured first and
            // returned.
            current.ApplyPendingImage(true);
            // The caption follows the panel's active content, not the content that was just
            // applied.
            this.UpdateCaption(this.dockPanel == null ? null : ((DockPanel)this.dockPanel).ActiveContent as ImageDockContent);
            return h;
        }
        /// <summary>
        /// Places the viewer at the top-left corner of the screen that holds this form, borderless
        /// and maximized, and shows it in the taskbar; here RefreshDocument runs before the form is
        /// shown, whereas ConfigureContentWindow refreshes after showing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureFloatingWindow(ImageViewerForm e)
        {
            e.FormBorderStyle = FormBorderStyle.None;
            e.StartPosition = FormStartPosition.CenterScreen;
            var screen = (Screen)ScreenFromControl(this);
            e.Location = GetScreenBounds(screen).Location;
            e.WindowState = FormWindowState.Maximized;
            RefreshDocument(e);
            ShowFormWindow(e);
            ApplyShowInTaskbar(e, true);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureContentWindow(App.Imaging.ImageViewer4 e)
        {
            e.StartPosition = FormStartPosition.CenterScreen;
            var screen = (Screen)ScreenFromControl(this);
            e.Location = GetScreenBounds(screen).Location;
            e.FormBorderStyle = FormBorderStyle.None;
            e.WindowState = FormWindowState.Maximized;
            ShowFormWindow(e);
            ApplyShowInTaskbar(e, true);
            RefreshDocument(e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap GetContentBitmap(ImageDockContent e)
        {
            // A null content gives a null bitmap rather than an exception.
            return e != null ? e.CloneImageProcessed(true) : null;
        }
        /// <summary>
        /// Returns a clone of the content's Source2 adjustments, or null when there is no content
        /// or no Source2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ImageAdjustments FindPane(object e)
        {
            ImageAdjustments h = e != null && ((ImageDockContent)e).Source2 != null
                ? ((ImageAdjustments)((ImageDockContent)e).Source2).Clone2(true)
                : null;

            if (e == null)
                return h;

            // The three settings are switched off only when IsDocumentSelected holds for the content.
            if (!IsDocumentSelected(e))
                return h;

            if (h == null)
                return h;

            SetAutoLevels(h, false);
            SetDenoise(h, false);
            SetSharpenEnabled(h, false);
            return h;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetContentInfo(ImageDockContent e, out IFrameSource j, out string i)
        {
            j = null;
            i = null;

            // A null or disposed content yields false with j null and i holding a message text.
            if (e == null || IsControlDisposed(e))
            {
                i = (string)xwr(233776);
                return false;
            }

            // Content types are tried in order: document, then image view for IsDocumentSelected contents, with
            // the bitmap entry as the last fallback.
            if (HasMetrics(e))
                return this.TryOpenDocument(e, out j, out i);

            // If the image view cannot be created, the bitmap entry is tried next, so these
            // contents get two attempts.
            if (IsDocumentSelected(e))
            {
                if (this.TryCreateImageView(e, out j, out i))
                    return true;

                return this.TryGetBitmapEntry(e, out j, out i);
            }

            return this.TryGetBitmapEntry(e, out j, out i);
        }
    }
}
