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
        /// Refreshes the frame-count strip; every failure path shows the same fallback text, so a
        /// bad file, size or header never leaves a stale count behind.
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
                SetText(iconStrip, Translate(GetString(245148)));
                return;
            }
            // Width and height come from the text boxes, not from Device, so the strip follows what
            // the user is typing before it is committed.
            int width, height;
            if (!int.TryParse((string)GetText(commandHost), out width)
                || !int.TryParse((string)GetText(heightBox), out height)
                || width <= 0 || height <= 0)
            {
                SetText(iconStrip, Translate(GetString(245148)));
                return;
            }
            DeviceState state = ReadState();
            ImageInfo info;
            string error;
            if (!ImageInfo.TryParseHeader(state, out info, out error))
            {
                SetText(iconStrip, Translate(GetString(245148)));
                return;
            }
            long frameSize = GetFrameSize(info);
            long fileLength;
            string message;
            if (!TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out message))
            {
                SetText(iconStrip, Translate(GetString(245148)));
                return;
            }
            // For example, a 1,000,000-byte file with 115,200-byte frames gives 8 whole frames and
            // 78,400 leftover bytes.
            long frames = fileLength / frameSize;
            long remainder = fileLength % frameSize;
            SetText(iconStrip, string.Format((string)Translate(GetString(245226)), frames, remainder));
        }

        /// <summary>
        /// The aspect index is stored before committing and syncing, so both steps see the current
        /// selection.
        /// </summary>
        private void HandleRefresh(object sender, EventArgs e)
        {
            Device.Format = GetSelectedIndex(aspectBox);
            CommitInputs();
            SyncSettings();
        }

        /// <summary>
        /// Swaps the width and height texts, then stores them in Device.
        /// </summary>
        private void HandleCommit(object sender, EventArgs e)
        {
            string width = (string)GetText(commandHost);
            SetText(commandHost, GetText(heightBox));
            SetText(heightBox, width);
            // The swap has already happened in the boxes, so a parse failure leaves them swapped
            // while Device keeps its old values; the error is only reported.
            try
            {
                Device.Width = ToInt32(GetText(commandHost));
                Device.Height = ToInt32(GetText(heightBox));
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowMessage(ex.Message, Translate(GetString(245282)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            }
        }

        private void HandleSourceChanged(object sender, EventArgs e)
        {
            ExecuteCommand(((MainForm)ownerState).CachedSlot42);
        }

        /// <summary>
        /// Puts the per-source texts into the coefficient grid cells; Cell22Text is the cell at row 2,
        /// column 2.
        /// </summary>
        private void RefreshLabels()
        {
            // These controls may not exist yet while the form is being built, so the labels are
            // left alone until all three are present.
            if (firstSource == null || secondSource == null || backupResource == null)
                return;

            if (IsChecked(firstSource))
            {
                SetText(Cell00Text, GetString(245314));
                SetText(Cell10Text, GetString(245314));
                SetText(Cell20Text, GetString(245314));
            }
            else
            {
                SetText(Cell00Text, GetString(124858));
                SetText(Cell10Text, GetString(124858));
                SetText(Cell20Text, GetString(124858));
            }

            if (IsChecked(secondSource))
            {
                SetText(Cell01Text, GetString(124858));
                SetText(Cell11Text, GetString(245326));
                SetText(Cell21Text, GetString(245338));
            }
            else
            {
                SetText(Cell01Text, GetString(124858));
                SetText(Cell11Text, GetString(124858));
                SetText(Cell21Text, GetString(124858));
            }

            if (IsChecked(backupResource))
            {
                SetText(Cell02Text, GetString(245350));
                SetText(Cell12Text, GetString(245362));
                SetText(Cell22Text, GetString(124858));
            }
            else
            {
                SetText(Cell02Text, GetString(124858));
                SetText(Cell12Text, GetString(124858));
                SetText(Cell22Text, GetString(124858));
            }
        }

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

        /// <summary>
        /// Enter acts as a click on buttonPanel.
        /// </summary>
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                PerformClick(buttonPanel);
            }
        }

        private void HandleEmptyClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only runs in preset mode: loads the chosen preset, shows it, and locks the grid so
        /// presets cannot be hand-edited.
        /// </summary>
        private void ResetControls(object sender, EventArgs e)
        {
            if (!IsOptionChecked(groupBox))
                return;
            ApplyPattern(GetSelectedIndex(countSource));
            RefreshGridText();
            SetEnabled(Cell00Text, false);
            SetEnabled(Cell01Text, false);
            SetEnabled(Cell02Text, false);
            SetEnabled(Cell10Text, false);
            SetEnabled(Cell11Text, false);
            SetEnabled(Cell12Text, false);
            SetEnabled(Cell20Text, false);
            SetEnabled(Cell21Text, false);
            SetEnabled(Cell22Text, false);
        }

        /// <summary>
        /// Custom mode: unlocks all nine cells for manual entry.
        /// </summary>
        private void EnableControls(object sender, EventArgs e)
        {
            if (!IsOptionChecked(captionLabel))
                return;
            SetEnabled(Cell00Text, true);
            SetEnabled(Cell01Text, true);
            SetEnabled(Cell02Text, true);
            SetEnabled(Cell10Text, true);
            SetEnabled(Cell11Text, true);
            SetEnabled(Cell12Text, true);
            SetEnabled(Cell20Text, true);
            SetEnabled(Cell21Text, true);
            SetEnabled(Cell22Text, true);
        }

        /// <summary>
        /// Writes one of three preset 3x3 coefficient sets into Device.ColorMatrix.
        /// </summary>
        private void ApplyPattern(int pattern)
        {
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
                // Any unknown index, including -1 when nothing is selected, falls back to preset
                // 0, so the matrix is never left half-filled.
                default:
                    ApplyPattern(0);
                    break;
            }
        }

        /// <summary>
        /// Ignored unless preset mode is on, so custom entries are not overwritten by a list
        /// change.
        /// </summary>
        private void HandleSelectionChanged2(object sender, EventArgs e)
        {
            if (!IsOptionChecked(groupBox))
                return;
            // The preset index is saved before it is applied, so the stored choice and the matrix
            // always agree.
            Device.MatrixPreset = GetSelectedIndex(countSource);
            ApplyPattern(Device.MatrixPreset);
            RefreshGridText();
        }

        /// <summary>
        /// Copies all nine matrix values into the grid; it must follow any ApplyPattern call, or
        /// the grid shows the old values.
        /// </summary>
        private void RefreshGridText()
        {
            SetText(Cell00Text, Device.ColorMatrix[0, 0].ToString());
            SetText(Cell01Text, Device.ColorMatrix[0, 1].ToString());
            SetText(Cell02Text, Device.ColorMatrix[0, 2].ToString());
            SetText(Cell10Text, Device.ColorMatrix[1, 0].ToString());
            SetText(Cell11Text, Device.ColorMatrix[1, 1].ToString());
            SetText(Cell12Text, Device.ColorMatrix[1, 2].ToString());
            SetText(Cell20Text, Device.ColorMatrix[2, 0].ToString());
            SetText(Cell21Text, Device.ColorMatrix[2, 1].ToString());
            SetText(Cell22Text, Device.ColorMatrix[2, 2].ToString());
        }

        private void HandleReset(object sender, EventArgs e)
        {
            SyncSettings();
        }

        /// <summary>
        /// True only when the file holds a whole, non-zero number of frames at the typed size; any
        /// exception counts as false.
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
                if (!int.TryParse((string)GetText(commandHost), out width))
                    return false;
                if (!int.TryParse((string)GetText(heightBox), out height))
                    return false;
                if (width <= 0 || height <= 0)
                    return false;
                // Sizes above 65536 on either side are rejected before the header is parsed.
                if (width > 65536 || height > 65536)
                    return false;
                DeviceState state = ReadState();
                // The typed size replaces the stored size, so the check tests the values in the
                // boxes rather than the committed ones.
                state.Width = width;
                state.Height = height;
                ImageInfo info;
                string message;
                if (!ImageInfo.TryParseHeader(state, out info, out message))
                    return false;
                long frameSize = GetFrameSize(info);
                // A file shorter than one frame is rejected even though 0 frames would divide
                // evenly.
                if (frameSize <= 0L || fileLength < frameSize)
                    return false;
                return fileLength % frameSize == 0L;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the list of candidate resolutions for the file length; interactive mode lets the
        /// user choose one, otherwise the best candidate is applied directly.
        /// </summary>
        private bool ShowEditDialog(long fileLength, int width, int height, bool interactive)
        {
            List<FrameInfo> candidates = new List<FrameInfo>();
            bool ready = IsDeviceReady();
            // Before the aspect list exists, the stored aspect index is used.
            int aspect = aspectBox != null ? GetSelectedIndex(aspectBox) : Device.Format;
            // The current size goes in first, followed by the divisor-table entries and then the
            // standard sizes.
            AddResolutionEntry(candidates, width, height, fileLength, aspect, Translate(GetString(135908)), ready);
            int rows = GetLength(Payload, 0);
            for (int row = 0; row < rows; row++)
            {
                AddResolutionsForDivisors(candidates, GetItem(Payload, row, 0), GetItem(Payload, row, 1), fileLength, aspect, ready);
            }
            AddStandardResolutions(candidates, fileLength, aspect, ready);
            // False only when no candidate fits; the caller's fields are then left untouched.
            if (candidates.Count == 0)
                return false;

            if (interactive)
            {
                using (ResolutionDialog dialog = new ResolutionDialog((string)Translate(GetString(135978)), candidates, width, height))
                {
                    // The dialog is made topmost if this panel or its owner form is, so it cannot
                    // open hidden behind them.
                    SetTopMost(dialog, IsTopMost(this) || GetOwnerForm(this) != null && IsFormTopMost(GetOwnerForm(this)));
                    if (dialog.ShowDialog(GetDialogOwner()) == DialogResult.OK && GetSelectedFrame(dialog) != null)
                    {
                        UpdateSizeFields(GetFrameWidth(GetSelectedFrame(dialog)), GetFrameHeight(GetSelectedFrame(dialog)));
                    }
                }
                // Returns true even when the dialog is cancelled; true means candidates existed,
                // not that one was picked.
                return true;
            }

            FrameInfo best = PickBestResolution(candidates);
            // PickBestResolution may return null, in which case the size fields keep their values.
            if (best != null)
            {
                UpdateSizeFields(GetFrameWidth(best), GetFrameHeight(best));
            }
            return true;
        }
    }
}
