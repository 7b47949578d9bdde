/*
 * Shows a color's components in two label groups, RGB and HSB, and keeps a set of panel settings
 * in static fields shared by every instance. Each group has its own mode, which the click handlers
 * cycle with ToggleMode before rewriting the labels through ApplyRenderOptions. ApplySettings
 * clamps incoming values, stores them in the static fields, reselects two combo boxes while
 * hasPendingChanges is held true, and then refreshes. PopulateFormatItems fills ItemList for the
 * current key and sets isPopulated while it does so, which makes HandleFormatChanged ignore that
 * work. It then writes the final selection back to the static field that matches formatKey.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
	public partial class HistogramPanel : DockContent
	{
		/// <summary>
		/// These read-only properties return static fields, so every panel reports the values last
		/// written by ApplySettings or ReadFormatSelection.
		/// </summary>
		public int RedValue => HistogramPanel.DefaultLeftMargin;

		public int GreenValue => HistogramPanel.DefaultTopMargin;

		public int BlueValue => HistogramPanel.MaxPageSize;

		public int AlphaValue => HistogramPanel.PageIndex;

		public string FirstText => (string)HistogramPanel.cachedImage2;

		public string SecondText => (string)HistogramPanel.cachedIcon;

		public string ThirdText => (string)HistogramPanel.cachedFont;

		/// <summary>
		/// Declared with new to hide the inherited Scale; ApplySettings keeps the value within 0.25
		/// to 1.6.
		/// </summary>
		public new double Scale => HistogramPanel.AspectRatio;

		public bool IsReadOnly => HistogramPanel.isInitialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetRgbText(Color e)
		{
			// Normalized divides each channel by 255, so R=128 gives about 0.502. Byte shows the
			// raw 0–255 value. Any other mode scales to 0–100 and appends a looked-up suffix, so
			// R=128 gives about 50.2.
			ColorMode mode = this.currentLayout;
			if (mode == ColorMode.Normalized)
			{
				SetControlText(this.NameLabel, (e.R / 255d).ToString((string)LookupString(125546)));
				SetControlText(this.ValueLabel, (e.G / 255d).ToString((string)LookupString(125546)));
				SetControlText(this.UnitLabel, (e.B / 255d).ToString((string)LookupString(125546)));
			}
			else if (mode == ColorMode.Byte)
			{
				SetControlText(this.NameLabel, e.R.ToString());
				SetControlText(this.ValueLabel, e.G.ToString());
				SetControlText(this.UnitLabel, e.B.ToString());
			}
			else
			{
				SetControlText(this.NameLabel, ConcatTwo((e.R * 100d / 255d).ToString((string)LookupString(124098)), LookupString(115902)));
				SetControlText(this.ValueLabel, ConcatTwo((e.G * 100d / 255d).ToString((string)LookupString(124098)), LookupString(115902)));
				SetControlText(this.UnitLabel, ConcatTwo((e.B * 100d / 255d).ToString((string)LookupString(124098)), LookupString(115902)));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetHsbText(Color e)
		{
			// GetHue returns degrees from 0 to 360, so dividing by 360 puts hue on the same 0–1
			// range as saturation and brightness. A hue of 180° becomes 0.5, which shows as 127.5
			// in Byte mode and 180 again in the last branch.
			float hue = e.GetHue() / 360f;
			float saturation = e.GetSaturation();
			float brightness = e.GetBrightness();
			ColorMode mode = this.hsbMode;
			if (mode == ColorMode.Normalized)
			{
				SetControlText(this.CaptionLabel, hue.ToString((string)LookupString(125546)));
				SetControlText(this.CaptionValueLabel, saturation.ToString((string)LookupString(125546)));
				SetControlText(this.CaptionUnitLabel, brightness.ToString((string)LookupString(125546)));
			}
			else if (mode == ColorMode.Byte)
			{
				SetControlText(this.CaptionLabel, (hue * 255f).ToString((string)LookupString(177268)));
				SetControlText(this.CaptionValueLabel, (saturation * 255f).ToString((string)LookupString(177268)));
				SetControlText(this.CaptionUnitLabel, (brightness * 255f).ToString((string)LookupString(177268)));
			}
			else
			{
				SetControlText(this.CaptionLabel, ConcatTwo((hue * 360f).ToString((string)LookupString(124098)), LookupString(177276)));
				SetControlText(this.CaptionValueLabel, ConcatTwo((saturation * 100f).ToString((string)LookupString(124098)), LookupString(115902)));
				SetControlText(this.CaptionUnitLabel, ConcatTwo((brightness * 100f).ToString((string)LookupString(124098)), LookupString(115902)));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleRgbModeClicked(object sender, EventArgs args)
		{
			// Cycles the mode first and then rewrites the three RGB labels with text produced for
			// the new mode.
			this.currentLayout = this.ToggleMode(this.currentLayout);
			this.UpdateRgbInputs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleHsbModeClicked(object sender, EventArgs args)
		{
			this.hsbMode = this.ToggleMode(this.hsbMode);
			this.UpdateHsbInputs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateRgbInputs()
		{
			// One string from ApplyRenderOptions is shared by all three RGB labels, because none
			// of them is a hue.
			string text = (string)ApplyRenderOptions(this.currentLayout, false, false);
			SetControlText(this.NameLabel, text);
			SetControlText(this.ValueLabel, text);
			SetControlText(this.UnitLabel, text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateHsbInputs()
		{
			// Only the hue label passes true as the third argument. Saturation and brightness
			// share the non-hue form.
			SetControlText(this.CaptionLabel, ApplyRenderOptions(this.hsbMode, true, true));
			SetControlText(this.CaptionValueLabel, ApplyRenderOptions(this.hsbMode, true, false));
			SetControlText(this.CaptionUnitLabel, ApplyRenderOptions(this.hsbMode, true, false));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetUnitSuffix(ColorMode mode, bool hsb, bool hue)
		{
			// Normalized and Byte each return a single suffix whatever the flags are. In the
			// remaining mode, only the hue of an HSB group gets a suffix of its own.
			if (mode == ColorMode.Normalized)
			{
				return (string)LookupString(177282);
			}
			if (mode == ColorMode.Byte)
			{
				return (string)LookupString(177292);
			}
			if (hsb && hue)
			{
				return (string)LookupString(177322);
			}
			return (string)LookupString(177306);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ColorMode ToggleMode(ColorMode mode)
		{
			// Cycles Percent → Normalized → Byte → Percent. Any value other than Percent or
			// Normalized returns Percent.
			if (mode == ColorMode.Percent)
			{
				return ColorMode.Normalized;
			}
			if (mode == ColorMode.Normalized)
			{
				return ColorMode.Byte;
			}
			return ColorMode.Percent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeControls2()
		{
			// Builds a link label at (5,60) and a drop-down-only list at (70,57), and wires the
			// list's selection change to HandleFormatChanged. The label is brought to front after
			// InitializePanel, so it stacks above anything that call adds.
			this.errorLabel = new LinkLabel();
			SetControlLocation(this.errorLabel, new Point(5, 60));
			SetControlSize(this.errorLabel, new Size(60, 15));
			SetControlText(this.errorLabel, WrapValue(LookupString(175420)));
			this.ConfigureLabel((Label)this.errorLabel, (string)GetControlText(this.errorLabel));
			AddControl(GetControls(this), this.errorLabel);
			this.ItemList = new z.ChoiceBox();
			SetDropDownStyle(this.ItemList, ComboBoxStyle.DropDownList);
			SetControlLocation(this.ItemList, new Point(70, 57));
			SetControlSize(this.ItemList, new Size(193, 20));
			SetControlFlag(this.ItemList, false);
			SubscribeSelectionChanged(this.ItemList, new EventHandler(this.HandleFormatChanged));
			AddControl(GetControls(this), this.ItemList);
			this.InitializePanel();
			BringControlToFront(this.errorLabel);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleFormatChanged(object sender, EventArgs args)
		{
			// isPopulated is true while PopulateFormatItems refills or reselects the list.
			// Returning here skips that intermediate state, and PopulateFormatItems reads the
			// selection itself once it clears the flag.
			if (this.isPopulated)
			{
				return;
			}
			this.ReadFormatSelection();
			this.CollectMatchingButtons();
			this.UpdateDisplay();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplySettings(int redValue, int greenValue, int blueValue, int alphaValue, string firstText, string secondText, string thirdText, double scale, bool readOnly)
		{
			// A scale of zero or less leaves AspectRatio unchanged. Otherwise the value is clamped
			// to 0.25–1.6, so 2.0 becomes 1.6 and 0.1 becomes 0.25.
			if (scale > 0d)
			{
				HistogramPanel.AspectRatio = MaxOf(0.25, MinOf(1.6, scale));
			}
			// Negative values become 0.
			HistogramPanel.DefaultLeftMargin = MaxOf(0, redValue);
			HistogramPanel.DefaultTopMargin = MaxOf(0, greenValue);
			HistogramPanel.MaxPageSize = MaxOf(0, blueValue);
			HistogramPanel.PageIndex = MaxOf(0, alphaValue);
			// Text that IsEmptyText rejects keeps the stored value, so callers can update only
			// some of the strings.
			if (!IsEmptyText(firstText))
			{
				HistogramPanel.cachedImage2 = firstText;
			}
			if (!IsEmptyText(secondText))
			{
				HistogramPanel.cachedIcon = secondText;
			}
			if (!IsEmptyText(thirdText))
			{
				HistogramPanel.cachedFont = thirdText;
			}
			HistogramPanel.isInitialized = readOnly;
			this.isActive = readOnly;
			// The flag is restored in finally to its earlier value, not forced to false. This
			// holds even if a selection call throws, and any outer setting survives.
			bool previous = this.hasPendingChanges;
			this.hasPendingChanges = true;
			try
			{
				if (this.PrimaryButton != null && GetItemCount(GetComboItems(this.PrimaryButton)) > 0)
				{
					// The stored index is clamped to the list's range. For example,
					// DefaultLeftMargin 7 with 3 items selects index 2, and the earlier clamp
					// keeps it from going below 0.
					SetSelectedIndex(this.PrimaryButton, MaxOf(0, MinOf(HistogramPanel.DefaultLeftMargin, GetItemCount(GetComboItems(this.PrimaryButton)) - 1)));
				}
				if (this.Header != null && GetItemCount(GetComboItems(this.Header)) > 0)
				{
					SetSelectedIndex(this.Header, MaxOf(0, MinOf(HistogramPanel.DefaultTopMargin, GetItemCount(GetComboItems(this.Header)) - 1)));
				}
			}
			finally
			{
				this.hasPendingChanges = previous;
			}
			this.RefreshButtons((Panel)this.DetailsPanel, (ComboBox)this.PrimaryButton);
			this.RefreshButtons((Panel)this.ToolbarPanel, (ComboBox)this.Header);
			this.RefreshButtons();
			this.CollectMatchingButtons();
			// If any of these four fields is set, the panel runs a full display update and layout.
			// Otherwise only RefreshState runs.
			if (this.cachedImage != null || this.addressBox != null || this.channelSet != null || this.detailSeries != null)
			{
				this.UpdateDisplay();
				this.LayoutControls();
			}
			else
			{
				this.RefreshState();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string LookupSettingValue(string key)
		{
			// Maps a key to one of four static strings, and any unmatched key falls back to
			// cachedImage2. ReadFormatSelection uses the same mapping for writes, so the two must
			// change together.
			if (TextEquals(key, LookupString(165908)))
			{
				return (string)HistogramPanel.cachedIcon;
			}
			if (TextEquals(key, LookupString(177338)))
			{
				return (string)HistogramPanel.cachedFont;
			}
			if (TextEquals(key, LookupString(177350)))
			{
				return (string)HistogramPanel.cachedBrush;
			}
			return (string)HistogramPanel.cachedImage2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadFormatSelection()
		{
			// With no list or no selected item, nothing is stored.
			if (this.ItemList == null || GetSelectedItem(this.ItemList) == null)
			{
				return;
			}
			string text = GetSelectedItem(this.ItemList).ToString();
			if (TextEquals(this.formatKey, LookupString(165908)))
			{
				HistogramPanel.cachedIcon = text;
			}
			else if (TextEquals(this.formatKey, LookupString(177338)))
			{
				HistogramPanel.cachedFont = text;
			}
			else if (TextEquals(this.formatKey, LookupString(177350)))
			{
				HistogramPanel.cachedBrush = text;
			}
			else
			{
				HistogramPanel.cachedImage2 = text;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PopulateFormatItems(bool first, bool second)
		{
			if (this.ItemList == null)
			{
				return;
			}
			object key;
			// hasLegend takes precedence over first, and first over second. The same order picks
			// the item set below.
			if (this.hasLegend)
			{
				key = LookupString(177350);
			}
			else if (first)
			{
				key = LookupString(165908);
			}
			else if (second)
			{
				key = LookupString(177338);
			}
			else
			{
				key = LookupString(172224);
			}
			string text = (string)key;
			string selected = this.LookupSettingValue(text);
			List<string> items = new List<string>();
			if (this.hasLegend)
			{
				items.AddRange(new string[] { (string)LookupString(177008), (string)LookupString(176986), (string)LookupString(176992) });
			}
			else if (first)
			{
				items.AddRange(new string[] { (string)LookupString(177098), (string)LookupString(177360), (string)LookupString(177374), (string)LookupString(177390), (string)LookupString(177406), (string)LookupString(177420) });
			}
			else if (second)
			{
				items.Add((string)LookupString(177160));
			}
			else
			{
				items.AddRange(new string[] { (string)LookupString(177072), (string)LookupString(149912), (string)LookupString(174948), (string)LookupString(174954), (string)LookupString(174960) });
			}
			// The items are cleared and re-added, and the buttons rebuilt, only when the list's
			// contents differ from the new set.
			bool changed = this.ItemsDiffer(this.ItemList, items);
			this.isPopulated = true;
			if (changed)
			{
				ClearComboItems(GetComboItems(this.ItemList));
				foreach (string item in items)
				{
					AddComboItem(GetComboItems(this.ItemList), item);
				}
			}
			this.formatKey = text;
			// If the stored value is null or not found in the list, the first item is selected.
			int index = (selected != null) ? FindItemIndex(GetComboItems(this.ItemList), selected) : -1;
			if (index < 0)
			{
				index = 0;
			}
			// The index is assigned only when it differs, which avoids a redundant selection
			// change.
			if (GetSelectedIndex(this.ItemList) != index)
			{
				SetSelectedIndex(this.ItemList, index);
			}
			if (changed)
			{
				this.BuildItemButtons2();
			}
			// The guard is cleared before reading back, so the stored string matches the item
			// actually selected. If the stored value was missing, the first item is written back
			// as the new value.
			this.isPopulated = false;
			this.ReadFormatSelection();
			this.CollectMatchingButtons();
		}
	}
}
