/*
 * Maintains a row of owner-drawn view-kind toggle buttons on the bottom tool strip, placed right
 * after the Selection item, with one button for each kind that GetAvailableViews reports for the
 * host content. RebuildButtons clears the old row through ClearButtons, then creates the new
 * buttons and records them in the shared buttons list. Each button's Tag holds its BitmapCacheKey,
 * and every handler ignores a button whose Tag is not one. A click stores the new kind, refreshes
 * through RefreshItems and then calls SyncCheckedStates, which sets activeSlot and the checked
 * flags. PaintButton draws each button as a state-coloured background, then a colour swatch from
 * DrawRoleSegments, then a border.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using App.Docking3;
using Hosting;

namespace App.Docking4
{
	public partial class MainForm : Form, IDockHost
	{
		/// <summary>
		/// Each button is removed from its owning strip before it is disposed, so no strip keeps a
		/// disposed item. The list is then emptied and cachedSlot104 reset, and a later rebuild
		/// starts from zero buttons.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ClearButtons()
		{
			int index;
			ToolStripButton button;
			
			for (index = 0; index < GetButtonCount(buttons); index++)
			{
				button = buttons[index];
				if (GetItemOwner(button) != null)
				{
					RemoveItem(GetStripItems(GetItemOwner(button)), button);
				}
				DisposeObject(button);
			}
			ClearButtonList(buttons);
			cachedSlot104 = null;
		}
		
		/// <summary>
		/// Always clears first, so if Selection is missing from the bottom strip the row ends up
		/// empty. Kinds are walked in reverse and inserted at a rising index. Because right-aligned
		/// strip items are laid out from the right edge, kinds [A,B,C] are inserted as C,B,A and
		/// read A,B,C on screen.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RebuildButtons(ImageDockContent content)
		{
			int insertAt;
			BitmapCacheKey[] kinds;
			int index;
			BitmapCacheKey kind;
			ToolStripButton button;
			
			ClearButtons();
			insertAt = IndexOfItem(GetStripItems(BottomToolStrip), Selection);
			if (insertAt < 0)
			{
				return;
			}
			// The first button goes directly after Selection, not in front of it.
			insertAt++;
			
			kinds = GetAvailableViews(content);
			for (index = kinds.Length - 1; index >= 0; index--)
			{
				kind = kinds[index];
				button = new ToolStripButton();
				SetItemName(button, ConcatTexts(xwr(235402), kind.ToString()));
				// With no display style and AutoSize off, the size comes only from
				// GetViewButtonSize and PaintButton draws all content. Text and AccessibleName
				// still carry the kind name for accessibility.
				SetDisplayStyle(button, ToolStripItemDisplayStyle.None);
				SetItemAutoSize(button, false);
				SetItemSize(button, GetViewButtonSize(kind));
				SetItemMargin(button, new Padding(2, 0, 0, 0));
				SetItemPadding(button, new Padding(0));
				SetButtonText(button, GetViewKindName(kind));
				SetAccessibleName(button, GetViewKindName(kind));
				SetToolTipText(button, GetTooltipText(content, kind));
				SetItemTag(button, kind);
				// The strip does not toggle the checked flag by itself, so clicking the current
				// kind never unchecks it. Checked state changes only here and in
				// SyncCheckedStates.
				SetCheckOnClick(button, false);
				SetItemAlignment(button, ToolStripItemAlignment.Right);
				SetButtonChecked(button, kind == ResolveKind(content));
				AddClickHandler(button, new EventHandler(OnButtonClick));
				AddItemPaintHandler(button, new PaintEventHandler(PaintButton));
				buttons.Add(button);
				InsertItem(GetStripItems(BottomToolStrip), insertAt, button);
				insertAt++;
			}
		}
		
		/// <summary>
		/// Reads the host content again and caches its kind in activeSlot. Exactly the buttons
		/// whose tag equals that kind end up checked.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncCheckedStates()
		{
			ImageDockContent content;
			int index;
			ToolStripButton button;
			
			content = FindHostContent();
			activeSlot = ResolveKind(content);
			for (index = 0; index < GetButtonCount(buttons); index++)
			{
				button = buttons[index];
				if (GetItemTag(button) is BitmapCacheKey)
				{
					SetButtonChecked(button, (BitmapCacheKey)GetItemTag(button) == activeSlot);
				}
			}
		}
		
		/// <summary>
		/// Updates only the tooltips from the current host content. Checked state and button order
		/// stay as they are.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyRoleChanges()
		{
			ImageDockContent content;
			int index;
			ToolStripButton button;
			
			content = FindHostContent();
			for (index = 0; index < GetButtonCount(buttons); index++)
			{
				button = buttons[index];
				if (GetItemTag(button) is BitmapCacheKey)
				{
					SetToolTipText(button, GetTooltipText(content, (BitmapCacheKey)GetItemTag(button)));
				}
			}
		}
		
		/// <summary>
		/// Does nothing if the sender is not a tagged button, if there is no host content, or if
		/// the kind is already current, so a repeated click causes no refresh. The order is store,
		/// refresh without forcing, then resync the check marks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnButtonClick(object sender, EventArgs args)
		{
			ToolStripButton button;
			ImageDockContent content;
			BitmapCacheKey selected;
			BitmapCacheKey current;
			
			button = sender as ToolStripButton;
			if (button == null)
			{
				return;
			}
			if (!(GetItemTag(button) is BitmapCacheKey))
			{
				return;
			}
			
			content = FindHostContent();
			if (content == null)
			{
				return;
			}
			
			selected = (BitmapCacheKey)GetItemTag(button);
			current = ResolveKind(content);
			if (selected == current)
			{
				return;
			}
			
			StoreKind(content, selected);
			RefreshItems(false);
			SyncCheckedStates();
		}
		
		/// <summary>
		/// Null content gives an empty string. Otherwise the string is a prefix chosen by document
		/// selection, then the profile as an integer and ':' when a document is selected, then a
		/// marker, the metrics format and ':' when metrics exist, then the kinds joined by commas.
		/// For example, kinds Rgb and Alpha end the string with "Rgb,Alpha".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string BuildSelectionKey(ImageDockContent content)
		{
			StringBuilder builder;
			BitmapCacheKey[] kinds;
			int index;
			
			if (content == null)
			{
				return string.Empty;
			}
			
			builder = new StringBuilder();
			AppendText(builder, IsDocumentSelected(content) ? xwr(235478) : xwr(235458));
			if (IsDocumentSelected(content))
			{
				AppendCharacter(AppendText(builder, ((int)content.Options.Profile).ToString()), ':');
			}
			if (HasMetrics(content))
			{
				AppendCharacter(AppendText(AppendText(builder, xwr(235490)), content.Metrics.Format.ToString()), ':');
			}
			
			kinds = GetAvailableViews(content);
			for (index = 0; index < kinds.Length; index++)
			{
				if (index > 0)
				{
					AppendCharacter(builder, ',');
				}
				AppendText(builder, kinds[index].ToString());
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// The background follows pressed, then hovered (selected), then checked, then Charcoal as
		/// the default. The swatch is inset by one pixel so the border does not cover it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PaintButton(object sender, PaintEventArgs args)
		{
			ToolStripButton button;
			BitmapCacheKey kind;
			Graphics graphics;
			Rectangle bounds;
			Rectangle inner;
			Rectangle border;
			Color backColor;
			SolidBrush brush;
			Pen pen;
			
			button = sender as ToolStripButton;
			if (button == null)
			{
				return;
			}
			if (!(GetItemTag(button) is BitmapCacheKey))
			{
				return;
			}
			
			kind = (BitmapCacheKey)GetItemTag(button);
			graphics = (Graphics)GetGraphics(args);
			ApplySmoothingMode(graphics, SmoothingMode.None);
			ApplyPixelOffsetMode(graphics, PixelOffsetMode.Default);
			bounds = new Rectangle(0, 0, GetToolItemWidth(button), GetToolItemHeight(button));
			
			if (IsItemPressed(button))
			{
				backColor = RgbColor(68, 78, 90);
			}
			else if (IsItemSelected(button))
			{
				backColor = RgbColor(78, 88, 100);
			}
			else if (IsItemChecked(button))
			{
				backColor = RgbColor(58, 64, 72);
			}
			else
			{
				backColor = Charcoal;
			}
			
			brush = new SolidBrush(backColor);
			try
			{
				FillRectangle(graphics, brush, bounds);
			}
			finally
			{
				DisposeObject(brush);
			}
			
			inner = InflateRectangle(bounds, -1, -1);
			DrawRoleSegments(graphics, inner, kind);
			
			// DrawRectangle draws the right and bottom edges at X+Width and Y+Height, so one is
			// subtracted to keep the border inside the item. Max keeps the size positive.
			border = new Rectangle(bounds.Left, bounds.Top, Max(1, bounds.Width - 1), Max(1, bounds.Height - 1));
			pen = new Pen(IsItemPressed(button) ? RgbColor(210, 210, 210) : RgbColor(70, 70, 70));
			try
			{
				DrawRectangle(graphics, pen, border);
			}
			finally
			{
				DisposeObject(pen);
			}
		}
		
		/// <summary>
		/// Does nothing for an empty area. Rgb draws three vertical bars and gives the first bar
		/// one extra pixel when there is a remainder: width 20 gives third 6, remainder 2, widths
		/// 7, 6 and 7. Bayer draws 2x2 quadrants, and the right and bottom parts take any odd
		/// pixel: width 15 splits 7/8. Grayscale, Alpha and Heatmap use a gradient, and every other
		/// kind gets a flat colour.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void DrawRoleSegments(object graphics, Rectangle bounds, BitmapCacheKey kind)
		{
			int third;
			int remainder;
			int firstWidth;
			int secondWidth;
			int thirdWidth;
			int halfWidth;
			int halfHeight;
			
			if (bounds.Width <= 0)
			{
				return;
			}
			if (bounds.Height <= 0)
			{
				return;
			}
			
			if (kind == BitmapCacheKey.Rgb)
			{
				third = Max(1, bounds.Width / 3);
				remainder = Max(0, bounds.Width - third * 3);
				firstWidth = third + (remainder > 0 ? 1 : 0);
				secondWidth = third;
				thirdWidth = Max(1, bounds.Width - firstWidth - secondWidth);
				FillRectangle2(graphics, new Rectangle(bounds.X, bounds.Y, firstWidth, bounds.Height), RgbColor(220, 70, 70));
				FillRectangle2(graphics, new Rectangle(bounds.X + firstWidth, bounds.Y, secondWidth, bounds.Height), RgbColor(70, 205, 80));
				FillRectangle2(graphics, new Rectangle(bounds.X + firstWidth + secondWidth, bounds.Y, thirdWidth, bounds.Height), RgbColor(90, 130, 235));
				return;
			}
			
			if (kind == BitmapCacheKey.Bayer)
			{
				halfWidth = Max(1, bounds.Width / 2);
				halfHeight = Max(1, bounds.Height / 2);
				FillRectangle2(graphics, new Rectangle(bounds.X, bounds.Y, halfWidth, halfHeight), RgbColor(220, 70, 70));
				FillRectangle2(graphics, new Rectangle(bounds.X + halfWidth, bounds.Y, bounds.Right - (bounds.X + halfWidth), halfHeight), RgbColor(155, 220, 115));
				FillRectangle2(graphics, new Rectangle(bounds.X, bounds.Y + halfHeight, halfWidth, bounds.Bottom - (bounds.Y + halfHeight)), RgbColor(95, 210, 185));
				FillRectangle2(graphics, new Rectangle(bounds.X + halfWidth, bounds.Y + halfHeight, bounds.Right - (bounds.X + halfWidth), bounds.Bottom - (bounds.Y + halfHeight)), RgbColor(90, 130, 235));
				return;
			}
			
			if (kind == BitmapCacheKey.Grayscale || kind == BitmapCacheKey.Alpha || kind == BitmapCacheKey.Heatmap)
			{
				FillViewButtonGradient(graphics, bounds, kind);
				return;
			}
			
			FillRectangle2(graphics, bounds, GetViewButtonColor(kind));
		}
		
		/// <summary>
		/// A flat fill with the kind's colour, like the last branch of DrawRoleSegments.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void DrawRoleBackground(object graphics, Rectangle bounds, BitmapCacheKey kind)
		{
			FillRectangle2(graphics, bounds, GetViewButtonColor(kind));
		}
		
		/// <summary>
		/// Skips rectangles with zero or negative width or height. The brush is disposed even if
		/// the fill throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FillRectangle2(object graphics, Rectangle bounds, Color color)
		{
			SolidBrush brush;
			
			if (bounds.Width <= 0)
			{
				return;
			}
			
			if (bounds.Height > 0)
			{
				brush = new SolidBrush(color);
				try
				{
					FillRectangle(graphics, brush, bounds);
				}
				finally
				{
					DisposeObject(brush);
				}
			}
		}
		
		/// <summary>
		/// Null content skips the kind update and the thumbnail refresh, but the menu state is
		/// still updated.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSelectedNode(ImageDockContent content)
		{
			if (content != null)
			{
				activeSlot = ResolveKind(content);
				RefreshThumbnail(content, false);
			}
			
			UpdateMenuState();
		}
		
		/// <summary>
		/// When host content exists, only its thumbnail is refreshed and force is passed through.
		/// Otherwise only the menu state is updated.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshItems(bool force)
		{
			ImageDockContent content;
			
			content = FindHostContent();
			if (content != null)
			{
				RefreshThumbnail(content, force);
				return;
			}
			
			UpdateMenuState();
		}
	}
}
