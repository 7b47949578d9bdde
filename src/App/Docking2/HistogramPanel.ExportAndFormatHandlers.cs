/*
 * Histogram export and several combo-box handlers for the docking histogram panel, followed by
 * thin static wrappers that cast an object to a WinForms type and set or read one property.
 * ExportLookupTables first asks for a bin layout in an OptionsDialog, then for a target file, and
 * writes one header row plus one row per bin. The rows come from accumulated counts when HasData
 * and IsLive are both set, from the gray histogram of detailSeries when it is grayscale, and
 * otherwise from its red, green and blue channels. The combo handlers copy selected indexes into
 * static fields and toggle grid, legend and highlight state on the chart controls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Options;
using Diagnostics2;
using Localization;
using Resources2;
using Ui.Fonts;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
	public partial class HistogramPanel : DockContent
	{
		/// <summary>
		/// Bin count and shift start at 64 and 0 and are replaced once the dialog is accepted. The
		/// checked option picks the array size, so the loop bound and array length always match
		/// within each branch.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ExportLookupTables(object sender, LinkLabelLinkClickedEventArgs e)
		{
			int length = 64;
			int shift = 0;
			long[] countsA = new long[64];
			long[] countsB = new long[64];
			long[] countsC = new long[64];
			OptionsDialog options = new OptionsDialog();
			// Live data enables all three bin options. Otherwise only OptionThree can be used, and
			// the info label text depends on whether detailSeries is grayscale. OptionThree starts
			// checked in both cases.
			if (HasData && IsLive)
			{
				SetControlText(options.InfoLabel, WrapValue(LookupString(178852)));
				SetChecked(options.OptionThree, true);
				SetEnabled(options.OptionOne, true);
				SetEnabled(options.OptionTwo, true);
			}
			else
			{
				if (IsGrayscaleImage(detailSeries))
				{
					SetControlText(options.InfoLabel, WrapValue(LookupString(178902)));
				}
				else
				{
					SetControlText(options.InfoLabel, WrapValue(LookupString(178954)));
				}
				SetChecked(options.OptionThree, true);
				SetEnabled(options.OptionOne, false);
				SetEnabled(options.OptionTwo, false);
			}
			if (ShowDialogForm(options) != DialogResult.OK)
			{
				return;
			}
			// The first checked option wins, in this order. If none is checked, the arrays, length
			// and shift keep their 64 and 0 starting values.
			if (IsChecked(options.OptionOne))
			{
				countsA = new long[64];
				countsB = new long[64];
				countsC = new long[64];
				length = 64;
				shift = 8;
			}
			else if (IsChecked(options.OptionThree))
			{
				countsA = new long[256];
				countsB = new long[256];
				countsC = new long[256];
				length = 256;
				shift = 6;
			}
			else if (IsChecked(options.OptionTwo))
			{
				// In live mode the bin count is a power of two set by exportMode. For example,
				// exportMode 4 gives 2^4 = 16 bins and 16 data rows. Outside live mode this option
				// falls back to 256.
				if (HasData && IsLive)
				{
					length = (int)Power(2d, exportMode);
					countsA = new long[length];
					countsB = new long[length];
					countsC = new long[length];
					shift = 0;
				}
				else
				{
					countsA = new long[256];
					countsB = new long[256];
					countsC = new long[256];
					length = 256;
				}
			}
			SaveFileDialog dialog = new SaveFileDialog();
			SetFilter(dialog, LookupString(179004));
			SetTitle(dialog, WrapValue(LookupString(179054)));
			// The default folder is a looked-up subpath appended to the application base
			// directory. It is created when missing so that the dialog can open in it.
			string path = (string)ConcatTwo(GetBaseDirectory(GetCurrentDomain()), LookupString(179094));
			if (!DirectoryExists(path))
			{
				CreateDirectory(path);
			}
			SetInitialDirectory(dialog, path);
			SetFileName(dialog, ConcatTwo(path, LookupString(179140)));
			if (ShowCommonDialog(dialog) != DialogResult.OK)
			{
				return;
			}
			path = (string)GetFileName(dialog);
			// Only this branch uses length and shift, through AccumulateCounts. The grayscale and
			// colour branches always write 256 rows from the stored histograms, whatever bin
			// option was chosen.
			if (HasData && IsLive)
			{
				try
				{
					// FileMode.Create replaces any existing file at the chosen path. Any exception
					// from opening or writing is reported in a message box rather than thrown.
					FileStream stream = new FileStream(path, FileMode.Create);
					StreamWriter writer = new StreamWriter((Stream)stream);
					string line = (string)LookupString(179160);
					WriteLine3(writer, line);
					// AccumulateCounts fills the three arrays in place from exportMode and shift
					// before any data row is written. Each row is the A, B and C counts for one
					// bin, with the string looked up by id 7648 placed between them.
					AccumulateCounts(countsA, countsB, countsC, shift, exportMode);
					for (int index = 0; index < length; index++)
					{
						line = (string)ConcatLines(new string[]
						{
							countsA[index].ToString(),
							(string)LookupString(7648),
							countsB[index].ToString(),
							(string)LookupString(7648),
							countsC[index].ToString()
						});
						WriteLine3(writer, line);
					}
					CloseWriter(writer);
					CloseStream(stream);
				}
				catch (Exception ex)
				{
					ShowMessageBox(GetExceptionMessage(ex));
				}
			}
			else if (IsGrayscaleImage(detailSeries))
			{
				try
				{
					FileStream stream = new FileStream(path, FileMode.Create);
					StreamWriter writer = new StreamWriter((Stream)stream);
					string line = (string)LookupString(177160);
					WriteLine3(writer, line);
					for (int index = 0; index < 256; index++)
					{
						// The gray histogram values are fetched again for every row. The file gets
						// a single value per line, under the header looked up by id 177160.
						line = ((long[])GetHistogramValues(GetGrayHistogram(detailSeries)))[index].ToString();
						WriteLine3(writer, line);
					}
					CloseWriter(writer);
					CloseStream(stream);
				}
				catch (Exception ex)
				{
					ShowMessageBox(GetExceptionMessage(ex));
				}
			}
			else
			{
				try
				{
					FileStream stream = new FileStream(path, FileMode.Create);
					StreamWriter writer = new StreamWriter((Stream)stream);
					string line = (string)LookupString(179160);
					WriteLine3(writer, line);
					for (int index = 0; index < 256; index++)
					{
						// Each row joins the red, green and blue counts for bin index, with the
						// same string placed between them as in the live branch.
						line = (string)ConcatLines(new string[]
						{
							((long[])GetHistogramValues(GetRedChannel(detailSeries)))[index].ToString(),
							(string)LookupString(7648),
							((long[])GetHistogramValues(GetGreenChannel(detailSeries)))[index].ToString(),
							(string)LookupString(7648),
							((long[])GetHistogramValues(GetBlueChannel(detailSeries)))[index].ToString()
						});
						WriteLine3(writer, line);
					}
					CloseWriter(writer);
					CloseStream(stream);
				}
				catch (Exception ex)
				{
					ShowMessageBox(GetExceptionMessage(ex));
				}
			}
		}

		/// <summary>
		/// The selected index is stored in the static DefaultLeftMargin before the buttons are
		/// refreshed. Index 0 hides both grid and legend, 1 shows only the legend, and 2 shows only
		/// the grid. Any other index leaves the three controls unchanged.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void UpdateButtonStates(object sender, EventArgs e)
		{
			DefaultLeftMargin = GetComboSelectedIndex(PrimaryButton);
			RefreshButtons((Panel)DetailsPanel, (ComboBox)PrimaryButton);
			if (GetComboSelectedIndex(PrimaryButton) == 0)
			{
				SetShowGrid(ValueSource, false);
				SetShowGrid(autoHideCheckBox, false);
				SetShowGrid(channelSwatch, false);
				SetShowLegend(ValueSource, false);
				SetShowLegend(autoHideCheckBox, false);
				SetShowLegend(channelSwatch, false);
			}
			else if (GetComboSelectedIndex(PrimaryButton) == 1)
			{
				SetShowGrid(ValueSource, false);
				SetShowGrid(autoHideCheckBox, false);
				SetShowGrid(channelSwatch, false);
				SetShowLegend(ValueSource, true);
				SetShowLegend(autoHideCheckBox, true);
				SetShowLegend(channelSwatch, true);
			}
			else if (GetComboSelectedIndex(PrimaryButton) == 2)
			{
				SetShowGrid(ValueSource, true);
				SetShowGrid(autoHideCheckBox, true);
				SetShowGrid(channelSwatch, true);
				SetShowLegend(ValueSource, false);
				SetShowLegend(autoHideCheckBox, false);
				SetShowLegend(channelSwatch, false);
			}
			// SeriesPanel is highlighted exactly when index 1 is selected and selected exactly
			// when index 2 is selected, so at most one of the two is on.
			if (SeriesPanel != null)
			{
				ApplyHighlighted(SeriesPanel, GetComboSelectedIndex(PrimaryButton) == 1);
				ApplySelected(SeriesPanel, GetComboSelectedIndex(PrimaryButton) == 2);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void RaiseSelectionChanged(object sender, EventArgs e)
		{
			// Moves focus to OkButton whenever this handler fires.
			SetActiveControl(this, OkButton);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void SyncActiveContent(object sender, EventArgs e)
		{
			// A selected index of -1 (nothing selected) is clamped to 0 before it is stored. The
			// stored values and buttons are updated even when the method returns early below.
			DefaultTopMargin = MaxOf(0, GetComboSelectedIndex(Header));
			FillFormatCombo();
			RefreshButtons((Panel)ToolbarPanel, (ComboBox)Header);
			// Nothing more is done while the panel is building, has pending changes, or has no
			// owner, or when the owner's dock panel is null. The same applies when the active
			// document is not an ImageDockContent.
			if (isBuilding || hasPendingChanges || OwnerDocument == null)
			{
				return;
			}
			if (((MainForm)OwnerDocument).dockPanel == null)
			{
				return;
			}
			DockContent content = (DockContent)GetActiveDockDocument(((MainForm)OwnerDocument).dockPanel);
			ImageDockContent document = content as ImageDockContent;
			if (document == null)
			{
				return;
			}
			string format = GetSelectedText();
			// Choosing one of the two looked-up formats when the document cannot supply it resets
			// Header to index 0 and stops. The reset can raise this handler again with the first
			// item selected.
			if (StringsEqual(format, LookupString(157534)) && !IsAvailable(document))
			{
				SetSelectedIndex(Header, 0);
				return;
			}
			if (StringsEqual(format, LookupString(175860)) && !IsLoaded(document))
			{
				SetSelectedIndex(Header, 0);
				return;
			}
			// HasData is true only when the document is available and the first format is the one
			// selected. This flag is what selects the live branch in ExportLookupTables.
			HasData = IsAvailable(document) && StringsEqual(format, LookupString(157534));
			RefreshData(document);
			// Calls AddItem, RemoveItem and ClearItems on the owner, in that order, with the same
			// document.
			AddItem(OwnerDocument, document);
			RemoveItem(OwnerDocument, document);
			ClearItems(OwnerDocument);
		}

		/// <summary>
		/// Item 1 of Header decides which static field receives the clamped selected index. With
		/// fewer than two items, or neither matching text, no field changes.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void FillFormatCombo()
		{
			if (Header == null)
			{
				return;
			}
			int index = MaxOf(0, GetComboSelectedIndex(Header));
			if (GetItemCount(GetComboItems(Header)) <= 1)
			{
				return;
			}
			string text = GetComboItemAt(GetComboItems(Header), 1).ToString();
			if (StringsEqual(text, LookupString(157534)))
			{
				MaxPageSize = index;
			}
			else if (StringsEqual(text, LookupString(175860)))
			{
				PageIndex = index;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static HistogramPanel()
		{
			// ResetAppState runs before any other static field is assigned.
			ResetAppState();
			// Four colours: red, green and blue at 192 on their own channel, and a gray at 128 on
			// all three channels.
			ChannelColors = new System.Drawing.Color[4]
			{
				ColorFromArgb(192, 0, 0),
				ColorFromArgb(0, 192, 0),
				ColorFromArgb(0, 0, 192),
				ColorFromArgb(128, 128, 128)
			};
			// Equal to 9/16.
			AspectRatio = 0.5625;
			DefaultLeftMargin = 0;
			DefaultTopMargin = 0;
			MaxPageSize = 0;
			PageIndex = 0;
			// The four cached fields hold looked-up strings even though their names suggest an
			// image, icon, font and brush. The id for cachedFont is the one used for the grayscale
			// export header.
			cachedImage2 = LookupString(177072);
			cachedIcon = LookupString(177098);
			cachedFont = LookupString(177160);
			cachedBrush = LookupString(177008);
			isInitialized = false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void UpdateDragState()
		{
			// isDragging is cleared before the early return, so the drag always ends even when the
			// hit point is not applied.
			isDragging = false;
			if (OwnerDocument != null && IsFormActivating(OwnerDocument))
			{
				return;
			}
			ApplyHitPoint(dragOrigin);
			if (ScaleLabel != null)
			{
				UpdateControl(ScaleLabel);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object ResolveValue(object value)
		{
			// Hands the value straight to CultureSettings.ResolveCultureName.
			return CultureSettings.ResolveCultureName(value);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static IntPtr GetControlHandle(object control)
		{
			// Reading Handle creates the native window if it does not exist yet.
			return ((Control)control).Handle;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void ResetAppState()
		{
			Bootstrapper.agzk();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string LookupString(int id)
		{
			return ResourceStrings.agwv(id);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetThemeValue()
		{
			return AppFonts.CreateRegularFont();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetControlFont(object control, object font)
		{
			((Control)control).Font = (Font)font;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetAutoScroll(object control, bool value)
		{
			((ScrollableControl)control).AutoScroll = value;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetAutoScrollMinSize(object control, Size size)
		{
			((ScrollableControl)control).AutoScrollMinSize = size;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetComboItems(object comboBox)
		{
			// The result is a ComboBox.ObjectCollection, which GetItemCount expects.
			return ((ComboBox)comboBox).Items;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static int GetItemCount(object items)
		{
			return ((ComboBox.ObjectCollection)items).Count;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static int MinOf(int first, int second)
		{
			return Math.Min(first, second);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static int MaxOf(int first, int second)
		{
			// FillFormatCombo and SyncActiveContent use this to clamp a selected index of -1 up to
			// 0.
			return Math.Max(first, second);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetSelectedIndex(object control, int index)
		{
			((ListControl)control).SelectedIndex = index;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void AddResizeHandler(object control, object handler)
		{
			((Control)control).Resize += (EventHandler)handler;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object WrapValue(object value)
		{
			// Passes the value to ReadText and returns its result unchanged. ExportLookupTables
			// wraps looked-up label and title strings with it.
			return ReadText(value);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetControlText(object control, object text)
		{
			((Control)control).Text = (string)text;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetControlText(object control)
		{
			return ((Control)control).Text;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void RefreshExportWorker(object worker)
		{
			((ExportWorker)worker).Localize();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void ReleaseObject(object control)
		{
			// Passes the control to ApplyToControlTree and nothing more.
			ApplyToControlTree(control);
		}
	}
}
