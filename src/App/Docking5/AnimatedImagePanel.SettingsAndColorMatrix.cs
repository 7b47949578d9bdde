/*
 * Handles a docked image panel's size and color settings. UpdateQuotient and TryParseInputs read
 * the typed width and height, build a DeviceState, parse an ImageInfo header and compare the file
 * length with one frame's size. HandleCommit and HandleRefresh write the inputs back into Device.
 * A 3x3 coefficient grid of text boxes (Cell00Text to Cell22Text) mirrors Device.ColorMatrix: in
 * preset mode it is filled from ApplyPattern and locked, otherwise it stays editable.
 * ShowEditDialog gathers candidate resolutions for the file length and either lets the user pick
 * one or picks one itself, then writes it into the size fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Common;
using Rendering;
using ResolutionPicker;
using App.Docking4;
using Imaging9;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        /// <summary>
        /// Shows how many whole frames of the typed size fit in the file, plus the leftover bytes.
        /// Every failure path shows the same resource 245148 text instead of a count.
        /// </summary>
        private void UpdateQuotient()
        {
            if (iconStrip == null)
                return;
            // When isBusy is set the strip is hidden and nothing else is computed.
            if (isBusy)
            {
                SetVisible(iconStrip, false);
                return;
            }
            SetVisible(iconStrip, true);
            if (string.IsNullOrEmpty(Device.FilePath))
            {
                SetControlText(iconStrip, ForwardGetValue(LookupResourceValue(245148)));
                return;
            }
            // Width and height come from the text boxes, not from Device, so the strip follows what
            // the user is typing before it is committed.
            int width, height;
            if (!int.TryParse((string)GetControlText(commandHost), out width)
                || !int.TryParse((string)GetControlText(heightBox), out height)
                || width <= 0 || height <= 0)
            {
                SetControlText(iconStrip, ForwardGetValue(LookupResourceValue(245148)));
                return;
            }
            // The state comes from ReadState, but its Width and Height are replaced by the typed
            // values before the header is parsed.
            DeviceState state = ReadState();
            state.Width = width;
            state.Height = height;
            ImageInfo info;
            string error;
            if (!ImageInfo.TryParseHeader(state, out info, out error))
            {
                SetControlText(iconStrip, ForwardGetValue(LookupResourceValue(245148)));
                return;
            }
            long frameSize = ReadBufferInt(info);
            long fileLength;
            string message;
            if (!TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out message))
            {
                SetControlText(iconStrip, ForwardGetValue(LookupResourceValue(245148)));
                return;
            }
            // For example, a file of 3,500,000 bytes with a frameSize of 1,000,000 gives 3 frames
            // and 500,000 remaining bytes. Both numbers are formatted into resource 245226.
            long frames = fileLength / frameSize;
            long remainder = fileLength % frameSize;
            SetControlText(iconStrip, string.Format((string)ForwardGetValue(LookupResourceValue(245226)), frames, remainder));
        }

        private void HandleRefresh(object sender, EventArgs e)
        {
            // Format is stored before CommitInputs and SyncSettings run, so the selected aspect
            // index is already in Device when they are called.
            Device.Format = GetListSelectedIndex(aspectBox);
            CommitInputs();
            SyncSettings();
        }

        /// <summary>
        /// Swaps the width and height texts, then stores them in Device.
        /// </summary>
        private void HandleCommit(object sender, EventArgs e)
        {
            // The width text is kept in a local because the width box is overwritten before the
            // height box gets it.
            string width = (string)GetControlText(commandHost);
            SetControlText(commandHost, GetControlText(heightBox));
            SetControlText(heightBox, width);
            // The swap has already happened in the boxes, so a parse failure leaves them swapped
            // while Device keeps its old values; the error is only reported.
            try
            {
                // Width is assigned first, so if only the height fails to parse, the new width is
                // already stored in Device.
                Device.Width = ParseInt(GetControlText(commandHost));
                Device.Height = ParseInt(GetControlText(heightBox));
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowMessage(ex.Message, ForwardGetValue(LookupResourceValue(245282)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            }
        }

        private void HandleSourceChanged(object sender, EventArgs e)
        {
            // Forwards the change as a click on a tool strip item cached by the owner form. The
            // cast requires ownerState to be a MainForm.
            ClickToolStripItem(((MainForm)ownerState).CachedSlot42);
        }

        /// <summary>
        /// Puts the per-source texts into the coefficient grid cells; Cell22Text is the cell at row 2,
        /// column 2.
        /// </summary>
        private void RefreshLabels()
        {
            // Returns with no change while any of the three checkboxes is missing.
            if (firstSource == null || secondSource == null || backupResource == null)
                return;

            // Each checkbox sets the labels of one column: firstSource sets column 0, secondSource
            // column 1, backupResource column 2. An unchecked box writes resource 124858 into all
            // three cells of its column.
            if (IsCheckBoxChecked(firstSource))
            {
                SetControlText(Cell00Text, LookupResourceValue(245314));
                SetControlText(Cell10Text, LookupResourceValue(245314));
                SetControlText(Cell20Text, LookupResourceValue(245314));
            }
            else
            {
                SetControlText(Cell00Text, LookupResourceValue(124858));
                SetControlText(Cell10Text, LookupResourceValue(124858));
                SetControlText(Cell20Text, LookupResourceValue(124858));
            }

            if (IsCheckBoxChecked(secondSource))
            {
                // Even when checked, the row 0 cell of this column gets the same 124858 text as
                // the unchecked case. Only rows 1 and 2 get their own texts.
                SetControlText(Cell01Text, LookupResourceValue(124858));
                SetControlText(Cell11Text, LookupResourceValue(245326));
                SetControlText(Cell21Text, LookupResourceValue(245338));
            }
            else
            {
                SetControlText(Cell01Text, LookupResourceValue(124858));
                SetControlText(Cell11Text, LookupResourceValue(124858));
                SetControlText(Cell21Text, LookupResourceValue(124858));
            }

            if (IsCheckBoxChecked(backupResource))
            {
                SetControlText(Cell02Text, LookupResourceValue(245350));
                SetControlText(Cell12Text, LookupResourceValue(245362));
                // Row 2 of column 2 keeps the 124858 text even when the box is checked.
                SetControlText(Cell22Text, LookupResourceValue(124858));
            }
            else
            {
                SetControlText(Cell02Text, LookupResourceValue(124858));
                SetControlText(Cell12Text, LookupResourceValue(124858));
                SetControlText(Cell22Text, LookupResourceValue(124858));
            }
        }

        /// <summary>
        /// All three source handlers rebuild the whole grid, not just their own column.
        /// </summary>
        private void OnFirstSourceChanged(object sender, EventArgs e)
        {
            RefreshLabels();
        }

        private void OnSecondSourceChanged(object sender, EventArgs e)
        {
            RefreshLabels();
        }

        private void OnThirdSourceChanged(object sender, EventArgs e)
        {
            RefreshLabels();
        }

        /// <summary>
        /// Every cell change handler only re-runs LayoutControls.
        /// </summary>
        private void OnFirstCellChanged(object sender, EventArgs e)
        {
            LayoutControls();
        }

        private void OnSecondCellChanged(object sender, EventArgs e)
        {
            LayoutControls();
        }

        private void OnThirdCellChanged(object sender, EventArgs e)
        {
            LayoutControls();
        }

        private void OnFourthCellChanged(object sender, EventArgs e)
        {
            LayoutControls();
        }

        private void OnFifthCellChanged(object sender, EventArgs e)
        {
            LayoutControls();
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key is handled; it fires the buttonPanel click. Other keys pass
            // through.
            if (e.KeyCode == Keys.Return)
            {
                ClickButton(buttonPanel);
            }
        }

        private void HandleEmptyClick(object sender, EventArgs e)
        {
        }

        private void ResetControls(object sender, EventArgs e)
        {
            // Acts only when the groupBox radio is checked. The chosen preset is written into
            // Device.ColorMatrix, shown in the grid, and then all nine cells are disabled. Unlike
            // HandleSelectionChanged2, this does not store Device.MatrixPreset.
            if (!IsRadioChecked(groupBox))
                return;
            ApplyPattern(GetListSelectedIndex(countSource));
            RefreshGridText();
            SetControlEnabled(Cell00Text, false);
            SetControlEnabled(Cell01Text, false);
            SetControlEnabled(Cell02Text, false);
            SetControlEnabled(Cell10Text, false);
            SetControlEnabled(Cell11Text, false);
            SetControlEnabled(Cell12Text, false);
            SetControlEnabled(Cell20Text, false);
            SetControlEnabled(Cell21Text, false);
            SetControlEnabled(Cell22Text, false);
        }

        private void EnableControls(object sender, EventArgs e)
        {
            // Acts only when the captionLabel radio is checked. It unlocks all nine cells and
            // leaves the values that are currently in ColorMatrix and in the boxes as they are.
            if (!IsRadioChecked(captionLabel))
                return;
            SetControlEnabled(Cell00Text, true);
            SetControlEnabled(Cell01Text, true);
            SetControlEnabled(Cell02Text, true);
            SetControlEnabled(Cell10Text, true);
            SetControlEnabled(Cell11Text, true);
            SetControlEnabled(Cell12Text, true);
            SetControlEnabled(Cell20Text, true);
            SetControlEnabled(Cell21Text, true);
            SetControlEnabled(Cell22Text, true);
        }

        /// <summary>
        /// Writes one of three preset 3x3 coefficient sets into Device.ColorMatrix.
        /// </summary>
        private void ApplyPattern(int pattern)
        {
            // All three presets put 1024 in column 0 and 0 in cells [0,1] and [2,2]. They differ
            // only in [0,2], [1,1], [1,2] and [2,1].
            switch (pattern)
            {
                case 0:
                    Device.ColorMatrix[0, 0] = 1024;
                    Device.ColorMatrix[0, 1] = 0;
                    Device.ColorMatrix[0, 2] = 1436;
                    Device.ColorMatrix[1, 0] = 1024;
                    Device.ColorMatrix[1, 1] = -352;
                    Device.ColorMatrix[1, 2] = -731;
                    Device.ColorMatrix[2, 0] = 1024;
                    Device.ColorMatrix[2, 1] = 1815;
                    Device.ColorMatrix[2, 2] = 0;
                    break;
                case 1:
                    Device.ColorMatrix[0, 0] = 1024;
                    Device.ColorMatrix[0, 1] = 0;
                    Device.ColorMatrix[0, 2] = 1613;
                    Device.ColorMatrix[1, 0] = 1024;
                    Device.ColorMatrix[1, 1] = -192;
                    Device.ColorMatrix[1, 2] = -479;
                    Device.ColorMatrix[2, 0] = 1024;
                    Device.ColorMatrix[2, 1] = 1900;
                    Device.ColorMatrix[2, 2] = 0;
                    break;
                case 2:
                    Device.ColorMatrix[0, 0] = 1024;
                    Device.ColorMatrix[0, 1] = 0;
                    Device.ColorMatrix[0, 2] = 1510;
                    Device.ColorMatrix[1, 0] = 1024;
                    Device.ColorMatrix[1, 1] = -169;
                    Device.ColorMatrix[1, 2] = -585;
                    Device.ColorMatrix[2, 0] = 1024;
                    Device.ColorMatrix[2, 1] = 1927;
                    Device.ColorMatrix[2, 2] = 0;
                    break;
                default:
                    // Any index other than 0, 1 or 2, such as a negative one, falls back to preset
                    // 0. The recursion is only ever one level deep.
                    ApplyPattern(0);
                    break;
            }
        }

        private void HandleSelectionChanged2(object sender, EventArgs e)
        {
            if (!IsRadioChecked(groupBox))
                return;
            // The preset index is saved in Device before it is applied, then the grid is refreshed
            // so the boxes match the new matrix.
            Device.MatrixPreset = GetListSelectedIndex(countSource);
            ApplyPattern(Device.MatrixPreset);
            RefreshGridText();
        }

        /// <summary>
        /// Writes all nine matrix values into the grid as text. In a cell name the first digit is
        /// the row and the second is the column, so Cell12Text shows ColorMatrix[1, 2].
        /// </summary>
        private void RefreshGridText()
        {
            SetControlText(Cell00Text, Device.ColorMatrix[0, 0].ToString());
            SetControlText(Cell01Text, Device.ColorMatrix[0, 1].ToString());
            SetControlText(Cell02Text, Device.ColorMatrix[0, 2].ToString());
            SetControlText(Cell10Text, Device.ColorMatrix[1, 0].ToString());
            SetControlText(Cell11Text, Device.ColorMatrix[1, 1].ToString());
            SetControlText(Cell12Text, Device.ColorMatrix[1, 2].ToString());
            SetControlText(Cell20Text, Device.ColorMatrix[2, 0].ToString());
            SetControlText(Cell21Text, Device.ColorMatrix[2, 1].ToString());
            SetControlText(Cell22Text, Device.ColorMatrix[2, 2].ToString());
        }

        private void HandleReset(object sender, EventArgs e)
        {
            // Only calls SyncSettings; it does not touch the text boxes directly.
            SyncSettings();
        }

        /// <summary>
        /// Returns true only when the file holds an exact, non-zero whole number of frames of the
        /// typed size. Any exception, from parsing or from the helpers, is also turned into false.
        /// </summary>
        private bool TryParseInputs()
        {
            try
            {
                if (string.IsNullOrEmpty(Device.FilePath))
                    return false;
                long fileLength;
                string error;
                if (!TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out error))
                    return false;
                int width, height;
                if (!int.TryParse((string)GetControlText(commandHost), out width))
                    return false;
                if (!int.TryParse((string)GetControlText(heightBox), out height))
                    return false;
                if (width <= 0 || height <= 0)
                    return false;
                // Each side is limited to 65536. UpdateQuotient has no such limit.
                if (width > 65536 || height > 65536)
                    return false;
                DeviceState state = ReadState();
                state.Width = width;
                state.Height = height;
                ImageInfo info;
                string message;
                if (!ImageInfo.TryParseHeader(state, out info, out message))
                    return false;
                long frameSize = ReadBufferInt(info);
                // Rejects a file shorter than one frame. This means a file with zero frames never
                // passes even though 0 % frameSize is 0.
                if (frameSize <= 0L || fileLength < frameSize)
                    return false;
                // For example, with a frameSize of 1,000,000, a file of 2,000,000 bytes passes,
                // but one of 2,000,001 bytes fails.
                return fileLength % frameSize == 0L;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool ShowEditDialog(long fileLength, int width, int height, bool interactive)
        {
            // Candidates are added in a fixed order: first the current width and height under
            // resource 135908, then one batch per Payload row using that row's columns 0 and 1,
            // then the standard resolutions.
            List<FrameInfo> candidates = new List<FrameInfo>();
            bool ready = IsDeviceReady();
            // Uses the live aspect list when it exists, otherwise the Format already stored in
            // Device.
            int aspect = aspectBox != null ? GetListSelectedIndex(aspectBox) : Device.Format;
            AddResolutionEntry(candidates, width, height, fileLength, aspect, ForwardGetValue(LookupResourceValue(135908)), ready);
            int rows = GetArrayLength(Payload, 0);
            for (int row = 0; row < rows; row++)
            {
                AddResolutionsForDivisors(candidates, GetItem(Payload, row, 0), GetItem(Payload, row, 1), fileLength, aspect, ready);
            }
            AddStandardResolutions(candidates, fileLength, aspect, ready);
            // With no candidates, nothing is shown or changed and false is returned.
            if (candidates.Count == 0)
                return false;

            if (interactive)
            {
                using (ResolutionDialog dialog = new ResolutionDialog((string)ForwardGetValue(LookupResourceValue(135978)), candidates, width, height))
                {
                    // && binds tighter than ||, so the dialog is topmost if this panel is topmost,
                    // or if it has a parent form that is topmost.
                    SetFormTopMost(dialog, GetFormTopMost(this) || FindParentForm(this) != null && IsFormTopMost(FindParentForm(this)));
                    if (dialog.ShowDialog(GetDialogOwner()) == DialogResult.OK && GetSourceValue(dialog) != null)
                    {
                        UpdateSizeFields(GetItemWidth(GetSourceValue(dialog)), GetItemHeight(GetSourceValue(dialog)));
                    }
                }
                // Returns true even when the dialog is cancelled or nothing is selected. In that
                // case the size fields are left as they were.
                return true;
            }

            // Without a dialog, PickBestResolution chooses the candidate. A null result leaves the
            // size fields unchanged but still returns true.
            FrameInfo best = PickBestResolution(candidates);
            if (best != null)
            {
                UpdateSizeFields(GetItemWidth(best), GetItemHeight(best));
            }
            return true;
        }
    }
}
