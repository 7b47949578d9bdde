/*
 * Works out which frame width and height fit a raw image's byte count, and handles the panel's
 * controls for render mode, demosaic mode, saturation and two timer-deferred updates.
 * ApplySelection divides the total byte count by request.WhiteLevel to get bytes per frame. It
 * then collects candidate sizes: the size typed into StatusLabel, divisor-scaled versions of the
 * size pairs in ClickEventKey, and sizes near common aspect ratios. It either applies
 * PickBestFrame's choice or lets the user pick in a ResolutionDialog, and SetSize writes the
 * result back under the isUpdating guard. Most control handlers do nothing while isUpdating is
 * set, which keeps programmatic changes from feeding back into ApplyPreset or the timers.
 */
#pragma warning disable 108, 114, 219, 414, 1591, 618, 672, 109
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Animation;
using App.Docking3;
using App.Docking4;
using App.Exporting;
using App.Licensing;
using App.Packaging;
using Common;
using Common2;
using ei;
using ImageFilters2;
using Rendering;
using Rendering2;
using Rendering4;
using ResolutionPicker;
using Resources2;

namespace App.Editing
{
    public partial class EditorPanel : UserControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ApplySelection(ImageDockContent content, bool showDialog)
        {
            // Fails quietly when there is no content; a message box appears only when
            // ComputeOffset supplies non-empty text.
            if ((object)content == null || !HasContent(content))
                return false;

            FilterPanel.DecodeRequest request = BuildState(content);
            string message;
            long totalBytes = ComputeOffset(content, request, out message);
            if (totalBytes <= 0L || request.WhiteLevel <= 0)
            {
                if (!IsNullOrEmptyText(message))
                    MessageDialogs.ShowMessage(message, CastValue(GetResource(137022)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return false;
            }

            // Integer division gives bytes per frame, e.g. 6,000,000 total bytes with WhiteLevel 2
            // gives 3,000,000; a divisor larger than the total yields 0, which is rejected below.
            long frameBytes = totalBytes / request.WhiteLevel;
            if (frameBytes <= 0L)
                return false;

            int width = ToInt32Value(GetIhpAmount(StatusLabel));
            int height = ToInt32Value(GetIhrAmount(StatusLabel));
            bool requireExactFrameSize = RequiresExactSize(content);

            // Order matters: AddResolution merges duplicates into the first entry, so the typed
            // size comes first, then the scaled preset sizes, then the aspect-ratio guesses, which
            // only add their labels to sizes already listed.
            List<FrameInfo> candidates = new List<FrameInfo>();
            AddResolution(candidates, width, height, frameBytes, CastValue(GetResource(137552)), requireExactFrameSize);

            int count = GetArrayLength(ClickEventKey, 0);
            for (int index = 0; index < count; index++)
                AddScaledResolutions(candidates, GetArrayItem(ClickEventKey, index, 0), GetArrayItem(ClickEventKey, index, 1), frameBytes, requireExactFrameSize);

            AddStandardResolutions(candidates, frameBytes, requireExactFrameSize);
            if (GetItemCount(candidates) == 0)
                return false;

            // Without a dialog this reports success even when PickBestFrame returns null and
            // nothing is resized.
            if (!showDialog)
            {
                FrameInfo best = PickBestFrame(candidates);
                if (best != null)
                    SetSize(GetFrameWidth(best), GetItemHeight(best));
                return true;
            }

            ResolutionDialog dialog = new ResolutionDialog((string)CastValue(GetResource(137622)), candidates, width, height);
            try
            {
                Form parentForm = (Form)FindParentForm(this);
                // The dialog takes on the parent form's topmost state, so a topmost parent cannot
                // cover it.
                SetFormTopMost(dialog, parentForm != null && IsFormTopMost(parentForm));
                if (ShowFormDialog(dialog, GetDialogOwner()) != DialogResult.OK || GetOsbValue(dialog) == null)
                    return false;
                SetSize(GetFrameWidth(GetOsbValue(dialog)), GetItemHeight(GetOsbValue(dialog)));
                return true;
            }
            finally
            {
                if (dialog != null)
                    ReleaseResource(dialog);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSize(int width, int height)
        {
            // The old flag is restored rather than cleared, so a SetSize call made inside another
            // guarded update keeps the outer guard active.
            bool flag = isUpdating;
            isUpdating = true;
            try
            {
                SetLevelQ(StatusLabel, ToDecimal(width));
                SetLevelS(StatusLabel, ToDecimal(height));
            }
            finally
            {
                isUpdating = flag;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddResolution(List<FrameInfo> candidates, int width, int height, long frameBytes, object name, bool requireExactFrameSize = false)
        {
            if (candidates == null || width <= 0 || height <= 0)
                return;
            // Multiplying in long avoids int overflow for large sizes, e.g. 50,000 × 50,000.
            long num = (long)width * (long)height;
            if (num <= 0L || frameBytes <= 0L)
                return;
            // Exact mode accepts only a single frame of exactly frameBytes. Otherwise any whole
            // number of frames is accepted, e.g. 2,000,000 bytes at 1000×1000 gives FrameCount 2.
            if (requireExactFrameSize)
            {
                if (num != frameBytes)
                    return;
            }
            else if (frameBytes % num != 0L)
                return;
            for (int i = 0; i < candidates.Count; i++)
            {
                // A size already listed is not added again. The new name is appended after a
                // resource separator, and only when the title does not already contain it
                // (case-insensitive).
                if (candidates[i].Width == width && candidates[i].Height == height)
                {
                    if (!string.IsNullOrEmpty((string)name) && candidates[i].GetTitle().IndexOf((string)name, StringComparison.OrdinalIgnoreCase) < 0)
                        candidates[i].SetTitle(string.Concat(candidates[i].GetTitle(), ResourceStrings.GetString(136032), (string)name));
                    return;
                }
            }
            List<FrameInfo> list = candidates;
            FrameInfo frameInfo = new FrameInfo { Width = width, Height = height, FrameCount = frameBytes / num };
            frameInfo.SetTitle((string)name);
            list.Add(frameInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddScaledResolutions(List<FrameInfo> candidates, int width, int height, long frameBytes, bool requireExactFrameSize = false)
        {
            // Each int in ChangedEventKey is a divisor. It is used only when it divides both
            // sides, e.g. 4000×3000 with divisor 2 gives 2000×1500, and divisor 1 gets its own
            // label.
            for (int i = 0; i < ((Array)ChangedEventKey).Length; i++)
            {
                int num = ((int[])ChangedEventKey)[i];
                if (width % num == 0 && height % num == 0)
                {
                    string name = num == 1 ? ToText(ResourceStrings.GetString(137758)) : string.Format(ToText(ResourceStrings.GetString(137676)), (object)num);
                    AddResolution(candidates, width / num, height / num, frameBytes, name, requireExactFrameSize);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddStandardResolutions(List<FrameInfo> candidates, long frameBytes, bool requireExactFrameSize = false)
        {
            // Tries 4:3, 3:2, 16:9, 17:9 and 1:1 in that order, so for a size that fits more than
            // one ratio, the first ratio's label comes first in the title.
            AddAspectResolutions(candidates, frameBytes, 4, 3, requireExactFrameSize);
            AddAspectResolutions(candidates, frameBytes, 3, 2, requireExactFrameSize);
            AddAspectResolutions(candidates, frameBytes, 16, 9, requireExactFrameSize);
            AddAspectResolutions(candidates, frameBytes, 17, 9, requireExactFrameSize);
            AddAspectResolutions(candidates, frameBytes, 1, 1, requireExactFrameSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddAspectResolutions(List<FrameInfo> candidates, long frameBytes, int ratioWidth, int ratioHeight, bool requireExactFrameSize)
        {
            if (frameBytes <= 0L || ratioWidth <= 0 || ratioHeight <= 0)
                return;
            // The width that would give the ideal ratio is sqrt(bytes × w / h). For 1,920,000
            // bytes at 4:3 that is sqrt(2,560,000) = 1600.
            double num = Math.Sqrt((double)frameBytes * (double)ratioWidth / ratioHeight);
            // The search window is ±8% of that width but at least ±512, e.g. 1600 ± 512 scans
            // widths 1088 to 2112, and the lower end never goes below 1.
            int num2 = Math.Max(512, (int)Math.Round(num * 0.08));
            int num3 = Math.Max(1, (int)Math.Round(num) - num2);
            int num4 = (int)Math.Round(num) + num2;
            double num5 = (double)ratioWidth / (double)ratioHeight;
            string name = string.Format(ToText(ResourceStrings.GetString(137824)), (object)ratioWidth, (object)ratioHeight);
            for (int i = num3; i <= num4; i++)
            {
                // Only widths that divide frameBytes exactly give a whole height, e.g. 1600 gives
                // 1,920,000 / 1600 = 1200.
                if (frameBytes % i != 0L)
                    continue;
                long num6 = frameBytes / i;
                // Heights above int.MaxValue are skipped so the cast to int stays exact.
                if (num6 > 0L && num6 <= 2147483647L)
                {
                    double num7 = (double)i / (double)num6;
                    // The absolute log of the ratio quotient treats wider and narrower shapes
                    // alike; 0.035 allows about 3.6% either way, and 1600/1200 against 4/3 gives
                    // 0.
                    double num8 = Math.Abs(Math.Log(num7 / num5));
                    if (num8 <= 0.035)
                        AddResolution(candidates, i, (int)num6, frameBytes, name, requireExactFrameSize);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LoadSettings(ImageDockContent content, FilterPanel.DecodeRequest request)
        {
            // The content must also be active, and its clip must have a non-empty context array,
            // before any decoding is tried.
            if ((object)content == null || !HasContent(content) || !IsActive(content))
                return false;

            AnimationClip clip = (AnimationClip)GetDefaultValue(content);
            if (clip == null || GetContext(clip) == null || ((Array)GetContext(clip)).Length == 0)
                return false;

            // The looping state is read before the content is reconfigured, so it can be restored
            // afterwards.
            bool looping = clip != null && IsClipLooping(clip);
            // Replaces the parameter with the CopyState result, then fills WhiteLevel from the
            // request's own code and Contrast from the clip payload before dispatching.
            request = ImageCodec.CopyState(request, true);
            request.WhiteLevel = GetPdmCode(request);
            request.Contrast = (int)GetPayload(clip);

            StackSampler sampler;
            string message;
            // On failure the content is left as it was and the resolver's message is shown.
            if (!ResultResolver.TryDispatchResult(request, GetPayload(clip), GetContext(clip), GetPfpCode(request), UsesCompression(request), content, out sampler, out message))
            {
                MessageDialogs.ShowMessage(message, CastValue(GetResource(137892)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return false;
            }

            // The new options are stored before the player is created and started, and binding is
            // refreshed only after the whole sequence.
            content.Options = request;
            SetAnimationPlayer(content, new AnimationPlayer(sampler, 5));
            StartAnimation(content);
            content.RequestClose(true);
            InvokeUim(content);
            if (looping)
                EnableLooping(content);
            UpdateBinding(true, true);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFormatChanged(object sender, EventArgs e)
        {
            // While updating, or when isReadOnly is false, a change only refreshes which controls
            // are enabled and shown; the selected content is not changed.
            if (isUpdating || !isReadOnly)
            {
                RefreshItems();
                return;
            }
            RaiseSelectionChanged(false);
            // The list index is clamped to 0–2 before being cast, so an index outside that range,
            // such as -1, still maps to a valid RenderMode.
            RenderMode mode = (RenderMode)Clamp(GetJcxCount(ExtraA), 0, 2);
            ApplyPreset(new RenderMode?(mode), null, null, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSizeChanged2(object sender, EventArgs e)
        {
            if (isUpdating || !isReadOnly)
            {
                RefreshItems();
                return;
            }
            RaiseSelectionChanged(false);
            // The index is clamped to the entries actually in the list, then mapped through
            // ConvertRecord before use.
            DemosaicMode mode = ConvertRecord((DemosaicMode)Clamp(GetJcxCount(ExtraB), 0, GetNameCount(ExtraB) - 1));
            ApplyPreset(null, new DemosaicMode?(mode), null, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnQualityChanged(object sender, EventArgs e)
        {
            // Restarting the 16 ms timer on each change resets the countdown, so a burst of
            // changes produces a single later run.
            if (isUpdating || !isReadOnly)
                return;
            RaiseSelectionChanged(false);
            StopTimer(ItemBu);
            SetTimerInterval(ItemBu, 16);
            StartTimer(ItemBu);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnScaleChanged(object sender, EventArgs e)
        {
            // The timer is stopped even when the handler returns early, so a pending tick does not
            // run after a guarded change.
            StopTimer(ItemBu);
            if (isUpdating || !isReadOnly)
                return;
            float value = (float)ToDoubleValue(GetSpinnerValue(ExtraC));
            ApplyPreset(null, null, new float?(value), true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ApplyPreset(RenderMode? renderMode, DemosaicMode? demosaicMode, float? saturation, bool track)
        {
            ImageDockContent content = (ImageDockContent)currentItem;
            // Works only on the current item, and only when it reports itself as selected.
            if ((object)content == null || !content.IsSelected())
                return false;

            // Each null argument leaves its setting as it was, so callers change one setting at a
            // time.
            FilterPanel.DecodeRequest request = ImageCodec.CopyState(content.Options, true);
            if (renderMode.HasValue)
                request.Profile = renderMode.Value;
            if (demosaicMode.HasValue)
                request.Exif = LicenseChecks.NormalizeState(demosaicMode.Value);
            // Saturation is kept between 0 and 100, e.g. 140 becomes 100 and -5 becomes 0.
            if (saturation.HasValue)
                request.Saturation = Math.Max(0f, Math.Min(100f, saturation.Value));

            // The options are stored first, because ApplyPageState and the later steps read
            // content.Options.
            content.Options = request;
            UpdateDisplay(request.Profile, request.Exif);
            ApplyPageState(content, content.Options, true);
            content.ResetState();
            content.ReleaseResources();

            // Only tracked changes update the linked frame and are recorded in MainForm. The
            // selected node is set in either case.
            if (track)
            {
                ImageCodec.UpdateLinkedFrame(content, ItemBz, false);
                if (ItemBz != null)
                    ((MainForm)ItemBz).TrackEntry(content);
            }
            if (ItemBz != null)
                ((MainForm)ItemBz).SetSelectedNode(content);
            // Checked again because the calls above may have changed currentItem; HandleEvent runs
            // only if this content is still current.
            if ((object)content == currentItem)
                HandleEvent(content);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDisplay(RenderMode renderMode, DemosaicMode demosaicMode)
        {
            // Both controls must exist before anything is enabled or shown.
            if (ExtraB == null || ExtraC == null)
                return;

            // The demosaic choice is shown only in the default render mode. The saturation control
            // is enabled only for manual demosaic and keeps its value there, or shows 100 otherwise.
            bool isDefault = renderMode == RenderMode.Default;
            SetActivated(ExtraB, isDefault);
            SetShown(ExtraB, isDefault);
            if (demosaicMode != DemosaicMode.Manual)
                SetNumericValue(ExtraC, ToDecimal(100));
            SetActivated(ExtraC, isDefault && demosaicMode == DemosaicMode.Manual);
            if (FileNode != null)
                InvokeIbp(FileNode);
            RefreshLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshItems()
        {
            // A missing control counts as index 0, and a missing demosaic list also caps the index
            // at 0.
            int renderIndex = ExtraA != null ? GetJcxCount(ExtraA) : 0;
            RenderMode renderMode = (RenderMode)Clamp(renderIndex, 0, 2);
            int maxIndex = ExtraB != null ? GetNameCount(ExtraB) - 1 : 0;
            int demosaicIndex = ExtraB != null ? GetJcxCount(ExtraB) : 0;
            DemosaicMode demosaicMode = ConvertRecord((DemosaicMode)Clamp(demosaicIndex, 0, maxIndex));
            UpdateDisplay(renderMode, demosaicMode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLayoutRefresh(object sender, EventArgs e)
        {
            // These layout handlers use isBusy as their guard, not isReadOnly.
            if (isUpdating || !isBusy)
                return;
            RaiseSelectionChanged(false);
            StopTimer(ItemBv);
            // The delay comes from GetRowHeight, and the view state is saved before the timer
            // starts, so the tick works with current values.
            SetTimerInterval(ItemBv, GetRowHeight());
            RecalculateScales();
            SaveViewState((ImageDockContent)currentItem);
            StartTimer(ItemBv);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTick(object sender, EventArgs e)
        {
            // Stopping the timer first makes each tick run once per restart, even when the guard
            // then returns early.
            StopTimer(ItemBv);
            if (isUpdating || !isBusy)
                return;
            // Renders the pending item with the stored scales, adds it as a document only when
            // zoomed, and clears ItemCd so it is not processed again.
            RenderPageCore((ImageDockContent)ItemCd, ScaleX, ScaleY, IsZoomed, ColumnCount, IsZoomed, false, true);
            if (IsZoomed)
                AddDocument((ImageDockContent)ItemCd);
            ItemCd = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDetailsChanged(object sender, EventArgs e)
        {
            if (isUpdating || !isBusy)
                return;
            RaiseSelectionChanged(false);
            // Stored values are read and the state is captured before the timer is restarted, so
            // OnBitrateChanged uses them when it fires.
            ReadStoredValues();
            SnapshotState((ImageDockContent)currentItem);
            StopTimer(ItemBw);
            SetTimerInterval(ItemBw, GetRowHeight());
            StartTimer(ItemBw);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBitrateChanged(object sender, EventArgs e)
        {
            // The ItemBw timer is stopped first, as in OnTick. ItemCe is then cleared after use,
            // and it is added as a document only while IsAnimating.
            StopTimer(ItemBw);
            if (isUpdating || !isBusy)
                return;
            ApplyLayoutState((ImageDockContent)ItemCe, OffsetX, OffsetY, PaddingValue, IsAnimating, IsAnimating, false, true);
            if (IsAnimating)
                AddDocument((ImageDockContent)ItemCe);
            ItemCe = null;
        }
    }
}
