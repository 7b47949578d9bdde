/*
 * Moves decode settings between the panel's controls and the shared State request, in both
 * directions. RefreshDisplay2 writes State into the controls. LoadSettings and
 * ValidateConfiguration read the controls back into State. ValidateConfiguration also checks that
 * the source file's size matches the chosen dimensions. Both read paths remember the old bit depth
 * before changing RawWidth so that ResampleBuffers can rescale the per-channel levels to the new
 * depth. CloneState copies a request and recomputes its NoiseLevel.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
namespace ImageFilters2
{
public partial class FilterPanel : DockContent
{
	public void RefreshDisplay2()
	{
		// IsRunning is held false while the controls are rewritten and is set back to true only at
		// the end.
		IsRunning = false;
		SetComboSelectedIndex(extraIndex, State.ColorCount);
		IsDirty = true;
		WriteControlText(WidthBox, State.RawHeight.ToString());
		WriteControlText(HeightBox, State.TopMargin.ToString());
		IsDirty = false;
		SetComboSelectedIndex(channelKey, State.BlackLevel);
		int index = 0;
		// Combo index is (RawWidth - 8) / 2 for even depths 8 to 24, so 14 selects index 3; any
		// other depth leaves index 0.
		switch (State.RawWidth) {
			case 8:
				index = 0;
				break;
			case 10:
				index = 1;
				break;
			case 12:
				index = 2;
				break;
			case 14:
				index = 3;
				break;
			case 16:
				index = 4;
				break;
			case 18:
				index = 5;
				break;
			case 20:
				index = 6;
				break;
			case 22:
				index = 7;
				break;
			case 24:
				index = 8;
				break;
		}
		SetComboSelectedIndex(AspectBox, index);
		if (modeCombo != null) {
			// A Pattern of 0 means none is stored, so the mode shown is derived from the bit
			// depth.
			BayerPattern pattern = State.Pattern == 0 ? GetDepthClass(State.RawWidth) : State.Pattern;
			SetComboSelectedIndex(modeCombo, GetModeIndex(pattern));
		}
		if (firstTextBox != null) {
			WriteControlText(firstTextBox, MaxInt(0, State.CropX).ToString());
		}
		if (disableToggle != null && heightTarget != null) {
			// A LeftMargin of zero or less checks the toggle, and the text box shows 0 rather than
			// a negative number.
			SetBoxChecked(disableToggle, State.LeftMargin <= 0);
			WriteControlText(heightTarget, MaxInt(0, State.LeftMargin).ToString());
			CommitInput();
		}
		UpdateSelectedIndex();
		RefreshDisplay();
		IsRunning = true;
	}
	public void LoadSettings()
	{
		State.ColorCount = GetComboSelectedIndex(extraIndex);
		try {
			State.RawHeight = ParseInt(ReadControlText(WidthBox));
		} catch (System.Exception) {
			// Unparsable text falls back to 1920 here and 1080 below; only non-positive values are
			// rejected, and that return leaves every later field unchanged.
			State.RawHeight = 1920;
		}
		try {
			State.TopMargin = ParseInt(ReadControlText(HeightBox));
		} catch (System.Exception) {
			State.TopMargin = 1080;
		}
		if (State.RawHeight <= 0 || State.TopMargin <= 0) {
			Common.MessageDialogs.ShowMessage(TranslateText(pnz(165190)), TranslateText(pnz(164850)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
			return;
		}
		State.BlackLevel = GetComboSelectedIndex(channelKey);
		// The old depth is kept so ResampleBuffers can rescale levels from it; an unknown combo
		// index falls back to 12 bits.
		int previous = State.RawWidth;
		switch (GetComboSelectedIndex(AspectBox)) {
			case 0:
				State.RawWidth = 8;
				break;
			case 1:
				State.RawWidth = 10;
				break;
			case 2:
				State.RawWidth = 12;
				break;
			case 3:
				State.RawWidth = 14;
				break;
			case 4:
				State.RawWidth = 16;
				break;
			case 5:
				State.RawWidth = 18;
				break;
			case 6:
				State.RawWidth = 20;
				break;
			case 7:
				State.RawWidth = 22;
				break;
			case 8:
				State.RawWidth = 24;
				break;
			default:
				State.RawWidth = 12;
				break;
		}
		ResampleBuffers(ref State, previous);
		UpdateSettingsFromInput();
		State.Pattern = ReadMode();
		State.CropX = ReadCount();
		int value;
		string text;
		if (TryReadValue(out value, out text)) {
			State.LeftMargin = value;
		}
		// Computed last so that it sees the depth, pattern and crop values just read.
		State.WhiteLevel = GetRequestBitCount(State);
		TryValidateSource(false);
	}
	/// <summary>
	/// Returns 0 on success, -5 for an empty folder while suspended, -4 for unparsable numbers, and
	/// -2 when the source check fails or sizes disagree. It shows no message: the open that reads
	/// the dialog with it checks the source next and reports the failure once.
	/// </summary>
	public int ValidateConfiguration()
	{
		if (IsSuspended) {
			if (ReadControlText(folderTextBox) == null || TextEquals(ReadControlText(folderTextBox), "")) {
				return -5;
			}
			LastError = ReadControlText(folderTextBox);
		}
		int previous = State.RawWidth;
		State.ColorCount = 1;
		State.RawHeight = 1920;
		// Unlike LoadSettings, this switch has no default, so an unknown index keeps the previous
		// RawWidth, and parse failures return -4 instead of using fallbacks.
		State.ColorCount = GetComboSelectedIndex(extraIndex);
		try {
			State.RawHeight = ParseInt(ReadControlText(WidthBox));
			State.TopMargin = ParseInt(ReadControlText(HeightBox));
			State.BlackLevel = GetComboSelectedIndex(channelKey);
		} catch (System.Exception) {
			return -4;
		}
		switch (GetComboSelectedIndex(AspectBox)) {
			case 0:
				State.RawWidth = 8;
				break;
			case 1:
				State.RawWidth = 10;
				break;
			case 2:
				State.RawWidth = 12;
				break;
			case 3:
				State.RawWidth = 14;
				break;
			case 4:
				State.RawWidth = 16;
				break;
			case 5:
				State.RawWidth = 18;
				break;
			case 6:
				State.RawWidth = 20;
				break;
			case 7:
				State.RawWidth = 22;
				break;
			case 8:
				State.RawWidth = 24;
				break;
		}
		ResampleBuffers(ref State, previous);
		State.Pattern = ReadMode();
		State.CropX = ReadCount();
		State.WhiteLevel = GetRequestBitCount(State);
		UpdateSettingsFromInput();
		if (!TryValidateSource(false)) {
			return -2;
		}
		// State.Make is used as the source path. Its length is cast to int and stored in CropY.
		System.IO.FileInfo file = new System.IO.FileInfo(State.Make);
		State.CropY = (int)GetFileSize(file);
		// If no radio button is checked, Orientation keeps its earlier value.
		if (IsRadioChecked(startCondition)) {
			State.Orientation = 1;
		} else if (IsRadioChecked(pauseCondition)) {
			State.Orientation = 2;
		} else if (IsRadioChecked(stopCondition)) {
			State.Orientation = 3;
		}
		// Orientations 2 and 3 take their dimensions from a second set of boxes, which replace the
		// values read above. Only orientation 3 also reads ApertureCode.
		if (State.Orientation > 1) {
			try {
				State.RawHeight = ParseInt(ReadControlText(formatKey));
				State.TopMargin = ParseInt(ReadControlText(fpsKey));
				State.IsoSpeed = ParseInt(ReadControlText(depthKey));
				State.FocalLength = ParseInt(ReadControlText(codecKey));
				if (State.Orientation == 3) {
					State.ApertureCode = ParseInt(ReadControlText(bitrateKey));
				}
			} catch (System.Exception) {
				return -4;
			}
		}
		// The bytes after the CropX offset must match exactly. For example, with CropX 0, 1920 ×
		// 1080 and WhiteLevel 2, the file must be 4147200 bytes long.
		if (State.CropY - State.CropX == State.RawHeight * State.TopMargin * State.WhiteLevel) {
			return 0;
		}
		return -2;
	}
	/// <summary>
	/// RawImage holds each channel's low level and CurveTable its high level, and h is the previous
	/// depth. A missing CurveTable is replaced by four full-scale values and nothing is rescaled.
	/// Otherwise each of the four channels is normalized from h bits and converted back at the new
	/// depth.
	/// </summary>
	private static void ResampleBuffers(ref DecodeRequest e, int h)
	{
		int depth = e.RawWidth;
		ushort maximum = ToUShortChannel(1d, depth);
		if (e.RawImage == null || e.RawImage.Length < 4) {
			e.RawImage = new ushort[4];
		}
		if (e.CurveTable == null || e.CurveTable.Length < 4) {
			e.CurveTable = new ushort[] { maximum, maximum, maximum, maximum };
			return;
		}
		if (h <= 0 || h == depth) {
			return;
		}
		for (int channel = 0; channel < 4; channel++) {
			double low = NormalizeToBits(e.RawImage[channel], h);
			double high = NormalizeToBits(e.CurveTable[channel], h);
			ushort newLow = ToUShortChannel(low, depth);
			ushort newHigh = ToUShortChannel(high, depth);
			// If rescaling collapses the range, high becomes full scale, and low is pulled to one
			// below it only if low is still not under it.
			if (newHigh <= newLow) {
				newHigh = maximum;
				if (newHigh <= newLow && newLow > 0) {
					newLow = (ushort)(newHigh - 1);
				}
			}
			e.RawImage[channel] = newLow;
			e.CurveTable[channel] = newHigh;
		}
	}
	public void CloneState(DecodeRequest e, ref DecodeRequest h)
	{
		h = Common2.ImageCodec.CopyState(e, true);
		// NoiseLevel is recomputed from the source request after the copy.
		h.NoiseLevel = GetRequestDuration(e);
	}
}
}
