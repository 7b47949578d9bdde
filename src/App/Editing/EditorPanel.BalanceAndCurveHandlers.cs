/*
 * Responds to button, refresh, save, validate, reset and state events by writing values, amounts
 * and titles from the panel's controls into the current image document and SelectedItem. A button
 * is matched either by an enum tag or by comparing its text with resource strings: an auto command
 * computes three values, a reset command writes three ones, and any other button goes to
 * HandleEvent. Writes to SelectedItem run with IsExpanded set to true and restored in a finally
 * block, and other handlers check it to skip work that would re-enter. Several handlers restart
 * the ItemBx timer; UpdateState stops it, then selects or releases the current item and calls
 * RefreshView.
 */
using System;
using System.Windows.Forms;
using App.Docking3;
using Contracts;
using Controls2;
using ImageProcessing;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        private void HandleButtonClick(object sender, EventArgs e)
        {
            // Ignores clicks while an update is running or while isBusy is false.
            if (isUpdating || !isBusy)
                return;

            RaiseSelectionChanged(false);
            Button button = sender as Button;
            if (button == null)
                return;

            object tag = GetButtonTag(button);
            // Both flags need the `is` check first, because a tag that is a string or null cannot
            // be unboxed to the enum.
            bool autoRequested = tag is CheckToggleButton.OwnerHost && (CheckToggleButton.OwnerHost)tag == CheckToggleButton.OwnerHost.Auto;
            bool resetRequested = tag is CheckToggleButton.OwnerHost && (CheckToggleButton.OwnerHost)tag == CheckToggleButton.OwnerHost.Reset;

            // A string tag takes priority over the button's visible text as the command to match.
            object source = tag as string;
            if (!(tag is string))
                source = GetButtonText(button);
            string command = (string)source;

            if (autoRequested
                || TextEquals(command, GetResource(137940))
                || TextEquals(command, CastValue(GetResource(137958)))
                || TextEquals(command, CastValue(GetResource(138004))))
            {
                StopTimer(ItemBw);
                // In read-only mode the three values come from TryGetBounds and are applied
                // straight to the document; otherwise they come from TryComputeRatios and go
                // through Commit. If either lookup fails, the handler returns after ItemBw has
                // already been stopped and writes nothing.
                if (isReadOnly)
                {
                    decimal first, second, third;
                    if (!TryGetBounds((ImageDockContent)currentItem, out first, out second, out third))
                        return;

                    SetActiveState(true);
                    WriteValues(first, second, third);
                    ApplyToTarget((ImageDockContent)currentItem, true);
                }
                else
                {
                    decimal first, second, third;
                    if (!TryComputeRatios((ImageDockContent)currentItem, out first, out second, out third))
                        return;

                    SetActiveState(true);
                    WriteValues(first, second, third);
                    Commit(true, true);
                }

                return;
            }

            if (resetRequested
                || TextEquals(command, GetResource(115410))
                || TextEquals(command, GetResource(138040))
                || TextEquals(command, CastValue(GetResource(115410)))
                || TextEquals(command, CastValue(GetResource(138066))))
            {
                StopTimer(ItemBw);
                // One for each of the three values is the neutral setting written on reset; it is
                // snapshotted before the commit.
                WriteValues(decimal.One, decimal.One, decimal.One);
                SnapshotState((ImageDockContent)currentItem);
                Commit(true, true);
                return;
            }

            // Any button that matches neither the auto nor the reset commands is handed to
            // HandleEvent.
            HandleEvent((ImageDockContent)currentItem);
        }

        private void HandleRefresh(object sender, EventArgs e)
        {
            if (isUpdating || !isBusy)
                return;

            RaiseSelectionChanged(false);
            // Only pushes ItemH's number into SelectedItem when no guarded write is already in
            // progress.
            if (!IsExpanded)
                WriteAmount(GetNumericValue(ItemH));

            IsPinned = false;
            // Stopping before setting the interval restarts the countdown from now, so repeated
            // refreshes keep pushing the timer back.
            StopTimer(ItemBx);
            SetTimerInterval(ItemBx, GetRowHeight());
            StartTimer(ItemBx);
        }

        private void HandleSave(object sender, EventArgs e)
        {
            if (SelectedItem == null || ItemG == null)
                return;

            if (!isUpdating && !IsExpanded)
                RaiseSelectionChanged(false);

            string text = (string)GetItemValue(ItemG);
            // The ItemG text selects one of three cases: empty writes an amount, blank clears the
            // value, and anything else is used as the grid title.
            if (IsEmptyText(text))
            {
                decimal amount;
                if (ItemH != null)
                    amount = GetNumericValue(ItemH);
                else
                    amount = 1.0m;

                IsExpanded = true;
                try
                {
                    SetAmount(SelectedItem, amount);
                    UpdateControls();
                }
                finally
                {
                    IsExpanded = false;
                }

                // The amount has already been written by this point; only the timer restart
                // depends on the panel being idle and busy.
                if (isUpdating || !isBusy)
                    return;

                IsPinned = false;
                StopTimer(ItemBx);
                SetTimerInterval(ItemBx, GetRowHeight());
                StartTimer(ItemBx);
            }
            else if (IsBlankText(text))
            {
                IsExpanded = true;
                try
                {
                    ClearValue(SelectedItem);
                    UpdateControls();
                }
                finally
                {
                    IsExpanded = false;
                }

                ResetScrollBar();
            }
            else
            {
                SetGridTitle(SelectedItem, text);
                UpdateControls();
                ResetScrollBar();
            }
        }

        private void HandleValidate(object sender, EventArgs e)
        {
            if (isUpdating || IsExpanded || SelectedItem == null)
                return;

            // Selection happens before the selection-changed event so listeners see the updated
            // state.
            if (ReadReadyState(SelectedItem))
                SelectItem();

            RaiseSelectionChanged(false);
            if (!IsImageReady())
                ResetScrollBar();
        }

        private void HandleReset(object sender, EventArgs e)
        {
            // Runs first so the previous selection is released even when the guards below return
            // early.
            ReleaseSelection();
            if (isUpdating || IsExpanded || SelectedItem == null || IsImageReady())
                return;

            IsPinned = false;
            StopTimer(ItemBx);
            RefreshView(true, true, true, true, true);
            RaiseSelectionChanged(true);
        }

        private void ApplyAmount(decimal amount)
        {
            IsExpanded = true;
            try
            {
                // Index 0 is the same selector position that ApplyEntry uses when useDefaultIndex
                // is true.
                if (ItemG != null)
                    SetItemIndex(ItemG, 0);

                if (ItemH != null)
                    SetNumericValue(ItemH, amount);

                WriteAmount(amount);
                UpdateControls();
            }
            finally
            {
                IsExpanded = false;
            }
        }

        private void ApplyEntry(decimal amount, int level, ImageAdjustments adjustments, bool useDefaultIndex)
        {
            int selectedIndex;
            if (useDefaultIndex)
                selectedIndex = 0;
            else
                selectedIndex = GetLevelIndex(adjustments, level);

            IsExpanded = true;
            try
            {
                if (ItemG != null)
                    SetItemIndex(ItemG, selectedIndex);

                if (ItemH != null)
                    SetNumericValue(ItemH, amount);

                // Without ItemG, the text read from resource 131250 decides which of the three
                // cases applies.
                object source;
                if (ItemG != null)
                    source = GetItemValue(ItemG);
                else
                    source = GetResource(131250);

                string text = (string)source;
                if (IsEmptyText(text))
                {
                    SetAmount(SelectedItem, amount);
                }
                else if (IsBlankText(text))
                {
                    ClearValue(SelectedItem);
                }
                else
                {
                    SetGridTitle(SelectedItem, text);
                    // A preset takes priority over a range, and when neither is present the item
                    // is reset.
                    if (adjustments != null && GetPreset(adjustments) != null)
                        ApplyPreset(SelectedItem, GetPreset(adjustments));
                    else if (adjustments != null && GetRangeStart(adjustments) != null)
                        ApplyRange(SelectedItem, GetRangeStart(adjustments), GetRangeEnd(adjustments));
                    else
                        ResetItem(SelectedItem);
                }

                UpdateControls();
            }
            finally
            {
                IsExpanded = false;
            }
        }

        private static int ResolveLevel(object source, int mode)
        {
            // For example, a level of 4 is returned as 4, while a level of 7 or a null source
            // gives 2 when mode is 1 and 3 for any other mode.
            if (source != null && GetLevel(source) >= 0 && GetLevel(source) <= 4)
                return GetLevel(source);

            if (mode == 1)
                return 2;

            return 3;
        }

        private void WriteAmount(decimal amount)
        {
            if (SelectedItem == null)
                return;

            IsExpanded = true;
            try
            {
                SetAmount(SelectedItem, amount);
            }
            finally
            {
                IsExpanded = false;
            }
        }

        private void UpdateState(object sender, EventArgs e)
        {
            StopTimer(ItemBx);
            // The pinned flag is captured before it is cleared, because only a pin from before
            // this call allows selection.
            bool wasPinned = IsPinned;
            IsPinned = false;
            if (isUpdating || !isBusy)
                return;

            bool select = wasPinned
                && SelectedItem != null
                && ReadReadyState(SelectedItem)
                && !IsImageReady();

            if (select)
                SelectItem();
            else
                ReleaseSelection();

            // The flags follow the choice: when select is true, updateLayout and resetView are
            // false and render is true; otherwise render is false and resetView equals
            // IsRefreshPending.
            RefreshView(IsRefreshPending, !select, IsRefreshPending && !select, select, false);
        }

        private void SelectItem()
        {
            ImageDockContent content = (ImageDockContent)currentItem;
            // Skips a null or disposed content, and content that is already selected, so its flag
            // is not toggled again.
            if ((object)content == null || IsControlDisposed(content) || ItemCc == (object)content)
                return;

            // Releasing first clears the flag on the previously selected content, which keeps the
            // flag set on at most one content.
            ReleaseSelection();
            ItemCc = content;
            SetTztFlag(content, true);
        }

        private void ReleaseSelection()
        {
            ImageDockContent content = (ImageDockContent)ItemCc;
            // The field is cleared before the flag is reset, so ItemCc no longer refers to the
            // content while SetTztFlag runs.
            ItemCc = null;
            if ((object)content != null)
                SetTztFlag(content, false);
        }

        private void RefreshView(bool fullRefresh, bool updateLayout = true, bool resetView = true, bool render = false, bool force = false)
        {
            if (!isBusy)
                return;

            // A read-only, finished item is locked: layout is applied without its second option
            // and the whole refresh is delegated to ApplyDocument.
            bool locked = isReadOnly && currentItem != null && IsFinished(currentItem);
            ApplyDocumentLayout((ImageDockContent)currentItem, !locked);
            if (locked)
            {
                ApplyDocument((ImageDockContent)currentItem, fullRefresh, updateLayout, resetView, render, force);
                return;
            }

            if (currentItem == null)
                return;

            // Rendering is tried only when both fullRefresh and render are set; if
            // TryRenderDocument returns false, the binding update runs instead.
            if (fullRefresh && render && TryRenderDocument((ImageDockContent)currentItem, false, resetView, force))
                return;

            UpdateBinding(fullRefresh, resetView);
        }
    }
}
