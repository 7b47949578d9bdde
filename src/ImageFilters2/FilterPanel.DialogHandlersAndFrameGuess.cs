/*
 * Guesses frame dimensions for raw image data and switches this panel between its dialog layouts.
 * TryExportFrames and TryPackFrames each build a list of candidate sizes, then either apply the
 * best one through PickBestFrame or let the user choose in a ResolutionDialog. Both apply the
 * chosen size with SetDimensions. AddFrameCandidate accepts only sizes whose header byte count
 * divides the data length evenly. The three layout handlers each set the panel height, the OK
 * button position and which option controls are enabled or visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Common;
using Imaging7;
using Rendering;
using ResolutionPicker;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
	public partial class FilterPanel : DockContent
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnBrowseClicked(object sender, EventArgs e)
		{
			// The dialog is disposed after it closes, whether or not a folder was picked; the
			// folder box text changes only on OK.
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (ShowCommonDialog(dialog) == DialogResult.OK)
			{
				WriteControlText(this.folderTextBox, GetSelectedPath(dialog));
			}
			DisposeDialog(dialog);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnToggleClicked(object sender, EventArgs e)
		{
			// A checked box enables the folder controls and sets IsSuspended; unchecking does the
			// reverse, so the two stay in step.
			if (IsBoxChecked(this.sourceBox))
			{
				this.IsSuspended = true;
				SetControlEnabled(this.browseButton, true);
				SetControlEnabled(this.folderTextBox, true);
			}
			else
			{
				SetControlEnabled(this.browseButton, false);
				SetControlEnabled(this.folderTextBox, false);
				this.IsSuspended = false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnModeChanged(object sender, EventArgs e)
		{
			// Middle layout at 445 pixels: options enabled, bitrateKey, exportCheck and trimCheck
			// hidden. OnSelectionChanged differs only by showing bitrateKey and adding 47 pixels,
			// which also moves the OK button down 47.
			SetHeight(this, 445);
			SetControlPosition(this.okButton, new Point(87, 370));
			SetControlEnabled(this.countLabel2, true);
			SetControlEnabled(this.sizeLabel, true);
			SetControlEnabled(this.padCheck, true);
			SetControlEnabled(this.scaleCheck, true);
			SetControlEnabled(this.widthLabel, true);
			SetControlEnabled(this.fpsKey, true);
			SetControlEnabled(this.formatKey, true);
			SetControlEnabled(this.depthKey, true);
			SetControlEnabled(this.bitrateKey, true);
			SetControlEnabled(this.codecKey, true);
			SetControlVisible(this.bitrateKey, false);
			SetControlVisible(this.exportCheck, false);
			SetControlVisible(this.trimCheck, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLayoutRefresh(object sender, EventArgs e)
		{
			// Compact layout at 367 pixels: every option control is disabled, and only exportCheck
			// and trimCheck are shown.
			SetHeight(this, 367);
			SetControlPosition(this.okButton, new Point(87, 285));
			SetControlEnabled(this.countLabel2, false);
			SetControlEnabled(this.sizeLabel, false);
			SetControlEnabled(this.padCheck, false);
			SetControlEnabled(this.scaleCheck, false);
			SetControlEnabled(this.widthLabel, false);
			SetControlEnabled(this.fpsKey, false);
			SetControlEnabled(this.formatKey, false);
			SetControlEnabled(this.depthKey, false);
			SetControlEnabled(this.bitrateKey, false);
			SetControlEnabled(this.codecKey, false);
			SetControlVisible(this.exportCheck, true);
			SetControlVisible(this.trimCheck, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLoadEmpty(object sender, EventArgs e)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			SetHeight(this, 492);
			SetControlPosition(this.okButton, new Point(87, 417));
			SetControlEnabled(this.countLabel2, true);
			SetControlEnabled(this.sizeLabel, true);
			SetControlEnabled(this.padCheck, true);
			SetControlEnabled(this.scaleCheck, true);
			SetControlEnabled(this.widthLabel, true);
			SetControlEnabled(this.fpsKey, true);
			SetControlEnabled(this.formatKey, true);
			SetControlEnabled(this.depthKey, true);
			SetControlEnabled(this.bitrateKey, true);
			SetControlEnabled(this.codecKey, true);
			SetControlVisible(this.bitrateKey, true);
			SetControlVisible(this.exportCheck, false);
			SetControlVisible(this.trimCheck, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExportClicked(object sender, EventArgs e)
		{
			try
			{
				LoadSettings();
			}
			catch (Exception ex)
			{
				// The exception text fills the single placeholder of the translated message, and
				// the dialog uses the error icon.
				MessageDialogs.ShowMessage(FormatOneArg(TranslateText(pnz(167210)), GetExceptionText(ex)), TranslateText(pnz(167254)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRefreshClicked(object sender, EventArgs e)
		{
			RefreshDisplay();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnWidthChanged(object sender, EventArgs e)
		{
			try
			{
				// Changes are ignored while IsDirty is set, so edits made in code don't feed back
				// into State.
				if (this.IsDirty)
				{
					return;
				}
				int value;
				// Only whole numbers from 1 to 65536 are accepted; other text leaves State
				// unchanged.
				if (int.TryParse((string)ReadControlText(this.WidthBox), out value) && value > 0 && value <= 65536)
				{
					this.State.RawHeight = value;
					CommitInput();
					RefreshDisplay();
				}
			}
			catch (Exception)
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnHeightChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.IsDirty)
				{
					return;
				}
				int value;
				// Unlike the width handler, this one refreshes the display without calling
				// CommitInput.
				if (int.TryParse((string)ReadControlText(this.HeightBox), out value) && value > 0 && value <= 65536)
				{
					this.State.TopMargin = value;
					RefreshDisplay();
				}
			}
			catch (Exception)
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryExportFrames(long dataLength, int width, int height, bool showDialog)
		{
			List<FrameInfo> candidates = new List<FrameInfo>();
			// When only single-frame sizes may be offered, the same flag is passed to every
			// candidate builder below.
			bool singleFrame = CheckFrameCoverage();
			AddResolutionEntry(candidates, width, height, dataLength, TranslateText(pnz(137552)), singleFrame);
			int sizeCount = GetArrayLength(this.SheetSize, 0);
			for (int index = 0; index < sizeCount; index++)
			{
				AddScaledResolutions(candidates, GetTableValue(this.SheetSize, index, 0), GetTableValue(this.SheetSize, index, 1), dataLength, singleFrame);
			}
			AddStandardAspects(candidates, dataLength, singleFrame);
			// Returns false only when no size fits the data; otherwise it returns true even if
			// nothing is applied.
			if (GetCollectionCount(candidates) == 0)
			{
				return false;
			}
			if (!showDialog)
			{
				// PickBestFrame can return null when several candidates exist and none is a single
				// frame, and then the current dimensions are kept.
				FrameInfo best = PickBestFrame(candidates);
				if (best != null)
				{
					SetDimensions(GetFrameWidth(best), GetFrameHeight(best));
				}
				return true;
			}
			ResolutionDialog dialog = new ResolutionDialog((string)TranslateText(pnz(137622)), candidates, width, height);
			try
			{
				// The dialog is made topmost if this panel or its parent form is, so it opens
				// above them.
				SetTopMost(dialog, IsTopMost(this) || (GetParentForm(this) != null && GetTopMost(GetParentForm(this))));
				if (ShowDialogWithOwner(dialog, GetDialogOwner()) == DialogResult.OK && GetSelectedFrame(dialog) != null)
				{
					SetDimensions(GetFrameWidth(GetSelectedFrame(dialog)), GetFrameHeight(GetSelectedFrame(dialog)));
				}
			}
			finally
			{
				if (dialog != null)
				{
					DisposeResource(dialog);
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HasValidFrameCount()
		{
			int count;
			string text;
			// A count of zero or below, or a failed read, makes this false.
			return TryReadValue(out count, out text) && count > 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryPackFrames(long dataLength, int width, int height, bool showDialog)
		{
			// The skipped byte count must leave at least one byte. For example, a length of 1000
			// with 100 skipped leaves 900 bytes to fit.
			int skipped = ReadCount();
			if (skipped < 0 || skipped >= dataLength)
			{
				return false;
			}
			long remaining = dataLength - skipped;
			List<FrameInfo> candidates = new List<FrameInfo>();
			bool singleFrame = CheckFrameCoverage();
			// The size typed by the user is added first, so it wins over any equal size from the
			// sheet table when duplicates are dropped.
			AddFrameCandidate(candidates, width, height, remaining, (string)TranslateText(pnz(137552)), singleFrame);
			for (int index = 0; index < GetArrayLength(this.SheetSize, 0); index++)
			{
				for (int divisorIndex = 0; divisorIndex < ((int[])Divisors).Length; divisorIndex++)
				{
					int divisor = ((int[])Divisors)[divisorIndex];
					// A divisor is used only if it splits both sheet dimensions exactly. For
					// example, 1920x1080 with divisor 2 gives 960x540.
					if (GetTableValue(this.SheetSize, index, 0) % divisor != 0 || GetTableValue(this.SheetSize, index, 1) % divisor != 0)
					{
						continue;
					}
					string title;
					if (divisor == 1)
					{
						title = (string)TranslateText(pnz(137758));
					}
					else
					{
						title = (string)FormatOneArg(TranslateText(pnz(137676)), divisor);
					}
					AddFrameCandidate(candidates, GetTableValue(this.SheetSize, index, 0) / divisor, GetTableValue(this.SheetSize, index, 1) / divisor, remaining, title, singleFrame);
				}
			}
			if (GetCollectionCount(candidates) == 0)
			{
				return false;
			}
			if (!showDialog)
			{
				FrameInfo best = PickBestFrame(candidates);
				if (best != null)
				{
					SetDimensions(GetFrameWidth(best), GetFrameHeight(best));
				}
				return true;
			}
			ResolutionDialog dialog = new ResolutionDialog((string)TranslateText(pnz(137622)), candidates, width, height);
			try
			{
				SetTopMost(dialog, IsTopMost(this) || (GetParentForm(this) != null && GetTopMost(GetParentForm(this))));
				if (ShowDialogWithOwner(dialog, GetDialogOwner()) == DialogResult.OK && GetSelectedFrame(dialog) != null)
				{
					SetDimensions(GetFrameWidth(GetSelectedFrame(dialog)), GetFrameHeight(GetSelectedFrame(dialog)));
				}
			}
			finally
			{
				if (dialog != null)
				{
					DisposeResource(dialog);
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddFrameCandidate(List<FrameInfo> candidates, int width, int height, long dataLength, string title, bool singleFrameOnly)
		{
			// Sizes or data lengths of zero or below are dropped before anything is written to the
			// request.
			if (width <= 0 || height <= 0 || dataLength <= 0L)
			{
				return;
			}
			// The request gets this candidate's size plus the current mode, count and value, so
			// the header's byte count matches what would be decoded.
			DecodeRequest request = this.State;
			request.RawHeight = width;
			request.TopMargin = height;
			request.Pattern = ReadMode();
			request.CropX = ReadCount();
			int value;
			string text;
			if (!TryReadValue(out value, out text))
			{
				return;
			}
			request.LeftMargin = value;
			ImageHeader header;
			string error;
			if (!ImageHeader.TryCreate(request, Rendering5.MatchMode.Default, out header, out error) || header.GetByteCount() <= 0 || dataLength % header.GetByteCount() != 0L)
			{
				return;
			}
			// For example, a 300-byte header with 900 remaining bytes gives 3 frames, which is
			// rejected when only single frames are allowed.
			long frameCount = dataLength / header.GetByteCount();
			if (singleFrameOnly && frameCount != 1L)
			{
				return;
			}
			// A size already in the list is not added again, so the first title given for a size
			// is the one kept.
			for (int index = 0; index < candidates.Count; index++)
			{
				if (candidates[index].Width == width && candidates[index].Height == height)
				{
					return;
				}
			}
			FrameInfo item = new FrameInfo
			{
				Width = width,
				Height = height,
				FrameCount = frameCount
			};
			item.SetTitle(title);
			candidates.Add(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CheckFrameCoverage()
		{
			// The combo's value table is used only when frames exist and the selected index is in
			// range; otherwise the setting comes from State.Contrast. Either way the code 2 means
			// single frame only.
			if (!this.hasFrames || this.filterCombo == null || this.choiceValues == null || GetComboSelectedIndex(this.filterCombo) < 0 || GetComboSelectedIndex(this.filterCombo) >= ((int[])this.choiceValues).Length)
			{
				return this.State.Contrast == 2;
			}
			return ((int[])this.choiceValues)[GetComboSelectedIndex(this.filterCombo)] == 2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static FrameInfo PickBestFrame(List<FrameInfo> candidates)
		{
			if (candidates == null || candidates.Count == 0)
			{
				return null;
			}
			// A lone candidate is returned even if it holds several frames; with more than one,
			// only single-frame candidates can win.
			if (candidates.Count == 1)
			{
				return candidates[0];
			}
			FrameInfo result = null;
			double bestScore = double.MaxValue;
			for (int index = 0; index < candidates.Count; index++)
			{
				FrameInfo item = candidates[index];
				if (item != null && item.FrameCount == 1L)
				{
					double score = ScoreFrame(item);
					// The lowest score wins. Scores within 0.0001 count as equal, and the wider
					// frame is then preferred.
					if (result == null || score < bestScore || (Math.Abs(score - bestScore) < 0.0001 && item.Width > result.Width))
					{
						result = item;
						bestScore = score;
					}
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double ScoreFrame(object frame)
		{
			// A missing or non-positive size scores double.MaxValue, so it loses to any valid
			// frame.
			if (frame == null || GetFrameWidth(frame) <= 0 || GetFrameHeight(frame) <= 0)
			{
				return double.MaxValue;
			}
			return GetClosestAspect(GetFrameWidth(frame), GetFrameHeight(frame)) + GetAspectTolerance(GetFrameWidth(frame), GetFrameHeight(frame));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double FindClosestAspect(int width, int height)
		{
			// Returns the smallest log-ratio error against 4:3, 3:2, 16:9, 17:9 and 1:1. For
			// example, 1920x1080 matches 16:9 exactly and gives 0.
			double ratio = (double)width / (double)height;
			double bestError = double.MaxValue;
			UpdateBestError(ref bestError, ratio, 4, 3);
			UpdateBestError(ref bestError, ratio, 3, 2);
			UpdateBestError(ref bestError, ratio, 16, 9);
			UpdateBestError(ref bestError, ratio, 17, 9);
			UpdateBestError(ref bestError, ratio, 1, 1);
			return bestError;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UpdateBestError(ref double bestError, double ratio, int aspectWidth, int aspectHeight)
		{
			double target = (double)aspectWidth / (double)aspectHeight;
			// The absolute log makes the error symmetric: a ratio twice the target and one half
			// the target both give about 0.693.
			double error = AbsDouble(NaturalLog(ratio / target));
			if (error < bestError)
			{
				bestError = error;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double GetTolerance(int width, int height)
		{
			// For example, 640x480 gives 0, 642x482 (even, but not both multiples of 4) gives
			// 0.002, and 641x480 gives 0.01.
			if (width % 4 == 0 && height % 4 == 0)
			{
				return 0.0;
			}
			if (width % 2 != 0 || height % 2 != 0)
			{
				return 0.01;
			}
			return 0.002;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IWin32Window GetDialogOwner()
		{
			// The owner is this panel when it is topmost and visible, otherwise the first visible
			// parent control or parent form. It falls back to this panel.
			if (IsTopMost(this) && IsVisible(this))
			{
				return this;
			}
			Control control = (Control)GetParent(this);
			if (control != null && GetVisible(control))
			{
				return control;
			}
			Form form = (Form)GetParentForm(this);
			if (form != null && GetVisible(form))
			{
				return form;
			}
			return this;
		}
	}
}
