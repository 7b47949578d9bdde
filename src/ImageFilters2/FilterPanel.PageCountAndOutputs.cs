/*
 * Works out whether a raw image file holds one frame or several whole frames, and uses that to
 * enable, color and lay out this panel's controls. Frame counts come from the file length minus
 * the header's data offset, divided by the header's frame size. The hasFrames flag and
 * State.Contrast together decide which controls are enabled, and the OK handler writes the control
 * values back into State before closing. TryValidateSource sets State.Contrast to 0 for one frame
 * and 1 for several.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Rendering;
using Common;
using ControlTheming;
using Imaging7;
using Rendering5;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
	public partial class FilterPanel : DockContent
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsPageStale()
		{
			// When hasFrames is set, no file check is made and the result is false.
			if (hasFrames)
			{
				return false;
			}
			DecodeRequest request = BuildState();
			long pageCount;
			if (!ComputePageCount(request, out pageCount))
			{
				return false;
			}
			// True only when the file holds more than one whole frame; a failed count also gives
			// false.
			return pageCount > 1L;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool ComputePageCount(DecodeRequest request, out long pageCount)
		{
			// pageCount stays 0 on every false return.
			pageCount = 0L;
			if (IsNullOrEmpty(request.Make))
			{
				return false;
			}
			ImageHeader header;
			string error;
			if (!ImageHeader.TryCreate(request, MatchMode.Default, out header, out error))
			{
				return false;
			}
			// A non-positive frame size stops here, so the later modulo and division never divide
			// by zero.
			if (GetFrameSize(header) <= 0)
			{
				return false;
			}
			long fileLength;
			try
			{
				// Any exception while reading the file length gives false instead of propagating.
				fileLength = GetFileLength(new FileInfo(request.Make));
			}
			catch
			{
				return false;
			}
			// Example: data offset 512, frame size 1000 and a 3512-byte file give a payload of
			// 3000 and 3 pages; a 3600-byte file leaves 88 over and fails the remainder check.
			long payload = fileLength - GetDataOffset(header);
			if (payload < GetFrameSize(header))
			{
				return false;
			}
			if (payload % GetFrameSize(header) != 0L)
			{
				return false;
			}
			pageCount = payload / GetFrameSize(header);
			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private int FindLookupIndex(int value)
		{
			// A null or empty table returns 0, the same index as a missing value, so index 0 is
			// the fallback.
			if (choiceValues == null || ((Array)choiceValues).Length == 0)
			{
				return 0;
			}
			int[] values = (int[])choiceValues;
			for (int index = 0; index < values.Length; index++)
			{
				if (values[index] == value)
				{
					return index;
				}
			}
			return 0;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleSourceChanged(object sender, EventArgs e)
		{
			// Returns without touching State while isLoaded is set.
			if (filterCombo == null || choiceValues == null || isLoaded)
			{
				return;
			}
			int index = GetSelectedIndex(filterCombo);
			// An out-of-range selection, such as -1 for none, leaves Contrast unchanged, but the
			// layout and display are still refreshed.
			if (index >= 0 && index < ((Array)choiceValues).Length)
			{
				State.Contrast = ((int[])choiceValues)[index];
			}
			RefreshLayout();
			RefreshDisplay();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void UpdateSelectedIndex()
		{
			if (filterCombo == null)
			{
				return;
			}
			int value = State.Contrast;
			// Values outside 0 to 2 fall back to 0 before the lookup.
			if (value < 0 || value > 2)
			{
				value = 0;
			}
			SetSelectedIndex(filterCombo, FindLookupIndex(value));
			SetText(countLabel, ResolveDuration(State).ToString());
			RefreshLayout();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void RefreshLayout()
		{
			if (PreviewControl == null)
			{
				return;
			}
			if (locationGroup != null)
			{
				SetLocation(locationGroup, groupLocation);
				SetSize(locationGroup, new Size(157, 47));
				SetVisible(locationGroup, true);
			}
			if (pathGroup != null)
			{
				SetLocation(pathGroup, pathLocation);
				SetSize(pathGroup, new Size(157, 47));
				SetVisible(pathGroup, true);
			}
			if (filterCombo != null)
			{
				SetEnabled(filterCombo, hasFrames);
			}
			ApplyColorScheme();
			if (headerPanel != null)
			{
				SetLocation(headerPanel, headerLocation);
			}
			// With frames, the two labels are enabled only when Contrast is 2; without frames,
			// only when the file computes to more than one page.
			bool enabled = hasFrames ? State.Contrast == 2 : IsPageStale();
			if (secondaryLabel != null)
			{
				SetEnabled(secondaryLabel, enabled);
			}
			if (countLabel != null)
			{
				SetEnabled(countLabel, enabled);
			}
			SetLocation(PreviewControl, previewLocation);
			SetClientSize(this, formSize);
			RefreshDisplay();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ApplyColorScheme()
		{
			// The combo's colors switch between caption colors and theme shades according to
			// hasFrames.
			Color backColor = hasFrames ? InactiveCaptionColor : ThemeApplier.DarkShade;
			Color borderColor = hasFrames ? ActiveCaptionColor : ThemeApplier.BorderShade;
			if (locationGroup != null)
			{
				// The group's text color is set even when no combo exists.
				SetForeColor(locationGroup, ThemeApplier.LightText);
			}
			if (filterCombo == null)
			{
				return;
			}
			SetBackColor(filterCombo, backColor);
			SetForeColor(filterCombo, ThemeApplier.LightText);
			SetBorderColor(filterCombo, borderColor);
			Invalidate(filterCombo);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ScheduleDeferredUpdate()
		{
			if (filterCombo == null)
			{
				return;
			}
			// BeginInvoke needs a created window handle, so the call is skipped before one exists;
			// the queued ApplyDeferredUpdate runs later on the UI thread.
			if (!IsHandleReady(this))
			{
				return;
			}
			if (!IsFormDisposed(this))
			{
				BeginInvokeOn(this, new MethodInvoker(ApplyDeferredUpdate));
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleConfirmClick(object sender, EventArgs e)
		{
			LoadSettings();
			ImageHeader header;
			string error;
			// On failure the header error is shown and the form stays open.
			if (!ImageHeader.TryCreate(State, MatchMode.Default, out header, out error))
			{
				MessageDialogs.ShowMessage(error, Localize(ResolveString(164850)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
				return;
			}
			// Runs before ConfirmValue so that the confirmation sees the Contrast just read from
			// the combo.
			UpdateSettingsFromInput();
			if (!ConfirmValue(resultLabel, State.Contrast))
			{
				return;
			}
			SetDialogResult(this, DialogResult.OK);
			CloseForm(this);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool ConfirmValueRange(object items, int mode)
		{
			int count = CountItems(items);
			// Prompts only when there are more than 10 items and mode is 0; for example, 11 items
			// in mode 0 ask, and Cancel returns false.
			if (count <= 10 || mode != 0)
			{
				return true;
			}
			DialogResult dialogResult = MessageDialogs.ShowMessage(FormatText(Localize(ResolveString(164902)), (object)count), Localize(ResolveString(164980)), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, true);
			return dialogResult == DialogResult.OK;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static int CountMatchingItems(object items)
		{
			if (items == null)
			{
				return 0;
			}
			int count = 0;
			for (int index = 0; index < ((Array)items).Length; index++)
			{
				// Counts only entries that are neither null nor empty.
				if (!IsNullOrEmpty(((object[])items)[index]))
				{
					count++;
				}
			}
			return count;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void UpdateSettingsFromInput()
		{
			if (hasFrames)
			{
				// Without frames Contrast is forced to 0; with frames, a missing or invalid
				// selection also maps to 0.
				int index = filterCombo != null ? GetSelectedIndex(filterCombo) : -1;
				State.Contrast = ((index >= 0 && choiceValues != null && index < ((Array)choiceValues).Length) ? ((int[])choiceValues)[index] : 0);
			}
			else
			{
				State.Contrast = 0;
			}
			// The duration comes from the label text when the label exists, otherwise from State,
			// and it is written back so the label shows the stored value.
			State.NoiseLevel = ((countLabel == null) ? ResolveDuration(State) : ParseDuration(GetText(countLabel)));
			if (countLabel != null)
			{
				SetText(countLabel, State.NoiseLevel.ToString());
			}
			RefreshDisplay();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static int ParseClampedDuration(object text)
		{
			int result;
			if (!int.TryParse((string)text, out result))
			{
				// Non-numeric text falls back to 30, then the value is clamped to 1..300; "500"
				// gives 300, "0" gives 1 and "abc" gives 30.
				result = 30;
			}
			return Maximum(1, Minimum(300, result));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool TryValidateSource(bool showErrors)
		{
			// Contrast 2 and an empty Make both pass without reading the file.
			if (State.Contrast == 2)
			{
				return true;
			}
			if (IsNullOrEmpty(State.Make))
			{
				return true;
			}
			ImageHeader header;
			string error;
			if (!ImageHeader.TryCreate(State, MatchMode.Default, out header, out error))
			{
				if (showErrors)
				{
					MessageDialogs.ShowMessage(error, Localize(ResolveString(165054)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
				}
				return false;
			}
			long fileLength;
			try
			{
				// Exceptions from reading the file length become a message, shown only when
				// showErrors is true, and a false result.
				fileLength = GetFileLength(new FileInfo(State.Make));
			}
			catch (Exception ex)
			{
				if (showErrors)
				{
					MessageDialogs.ShowMessage(GetExceptionMessage(ex), Localize(ResolveString(165096)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
				}
				return false;
			}
			long payload = fileLength - GetDataOffset(header);
			// A payload of exactly one frame sets Contrast 0; a larger exact multiple sets 1.
			// Anything else fails, and the message lists the dimensions, offset, frame size,
			// payload and file length.
			if (payload == GetFrameSize(header))
			{
				State.Contrast = 0;
				return true;
			}
			if (payload > GetFrameSize(header) && payload % GetFrameSize(header) == 0L)
			{
				State.Contrast = 1;
				return true;
			}
			if (showErrors)
			{
				MessageDialogs.ShowMessage(FormatTextWithArgs(Localize(ResolveString(165134)), new object[] { State.RawHeight, State.TopMargin, State.RawWidth, State.Pattern, GetDataOffset(header), GetFrameSize(header), payload, fileLength }), Localize(ResolveString(165054)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
			}
			return false;
		}

		/// <summary>
		/// Each property getter casts its backing field to the exposed type, and each setter stores
		/// the value as given.
		/// </summary>
		public Bitmap MainBitmap
		{
			get
			{
				return (Bitmap)mainBitmap;
			}
			set
			{
				mainBitmap = value;
			}
		}

		public Bitmap MaskBitmap
		{
			get
			{
				return (Bitmap)bitmapCache;
			}
			set
			{
				bitmapCache = value;
			}
		}

		public Bitmap OverlayBitmap
		{
			get
			{
				return (Bitmap)currentBitmap;
			}
			set
			{
				currentBitmap = value;
			}
		}

		public ushort[] PixelData
		{
			get
			{
				return (ushort[])packedBuffer;
			}
			set
			{
				packedBuffer = value;
			}
		}

		/// <summary>
		/// Read-only; there is no setter, so only code holding the field can change it.
		/// </summary>
		public ImageDescriptor ColorTable
		{
			get
			{
				return (ImageDescriptor)colorTable;
			}
		}

		public ushort[] ScaledPixels
		{
			get
			{
				return (ushort[])overlayBitmap;
			}
		}

		public Bitmap PreviewBitmap
		{
			get
			{
				return (Bitmap)previewBitmap;
			}
			set
			{
				previewBitmap = value;
			}
		}

		/// <summary>
		/// The new keyword hides the control's Width; this one returns State.RawHeight, and Height
		/// below returns State.TopMargin.
		/// </summary>
		public new int Width
		{
			get
			{
				return State.RawHeight;
			}
		}

		public new int Height
		{
			get
			{
				return State.TopMargin;
			}
		}
	}
}
