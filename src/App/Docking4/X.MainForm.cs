/*
 * Drives hover text for the items of BottomControl and styles the form's strips, buttons and
 * caption icon. Item mouse events pass through ApplyItemState, which records PressedItem and
 * restarts the ToolTip member with OverflowItem.InitialDelay. LayoutItem then moves PressedItem
 * into LastHoveredItem and caption and shows the text through OverflowItem just above the item.
 * ClearHoverState resets all three fields, and OnMouseHoverCheck calls it once the cursor leaves
 * an enlarged area around BottomControl; ApplyColorScheme, ApplyColorsToControls and SetupPainting
 * handle colors, fonts, renderers and a 20-pixel icon in ContentPanel.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WireToolItems()
        {
            if (BottomControl == null)
            {
                return;
            }

            // Each handler is removed before it is added, so calling this again leaves every item
            // with one subscription per handler; removing a handler that was never added does
            // nothing.
            foreach (var entry in BottomControl.Items)
            {
                ToolStripItem item = (ToolStripItem)entry;
                item.MouseEnter -= new EventHandler(OnItemActivated);
                item.MouseMove -= new MouseEventHandler(OnItemMouseDown);
                item.MouseLeave -= new EventHandler(OnItemDeactivated);
                item.MouseEnter += new EventHandler(OnItemActivated);
                item.MouseMove += new MouseEventHandler(OnItemMouseDown);
                item.MouseLeave += new EventHandler(OnItemDeactivated);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemActivated(object sender, EventArgs e)
        {
            ClosePopupIfOpen();
            ApplyItemState(sender as ToolStripItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemMouseDown(object sender, MouseEventArgs e)
        {
            ClosePopupIfOpen();
            ApplyItemState(sender as ToolStripItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemDeactivated(object sender, EventArgs e)
        {
            // Restarts PopupWindow through ClosePopup, whereas the other item handlers only stop
            // it.
            ClosePopup();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemMouseUp(object sender, MouseEventArgs e)
        {
            if (BottomControl == null)
            {
                return;
            }

            if (OverflowItem != null)
            {
                ClosePopupIfOpen();
                // The item is found from the mouse position rather than the sender; over empty
                // space GetItemAt returns null, and ApplyItemState then clears the hover state.
                ApplyItemState(BottomControl.GetItemAt(e.Location));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyItemState(ToolStripItem item)
        {
            if (BottomControl == null || OverflowItem == null)
            {
                return;
            }

            // A null or disabled item counts as having no text, so it clears the state instead of
            // showing anything.
            string text = item == null || !item.Enabled ? string.Empty : item.ToolTipText;
            if (string.IsNullOrEmpty(text))
            {
                ClearHoverState();
                return;
            }

            // Nothing to do when this item's text is already the shown caption.
            if (ReferenceEquals(item, LastHoveredItem) && string.Equals(text, caption, StringComparison.Ordinal))
            {
                return;
            }

            // Also returns when this item is already waiting, so repeated moves over the same item
            // do not restart ToolTip and push back the delay.
            if (ReferenceEquals(item, PressedItem))
            {
                return;
            }

            // PressedItem is the item waiting to be shown; LayoutItem reads it and then sets it to
            // null.
            PressedItem = item;
            if (ToolTip == null)
            {
                return;
            }

            // Stop then Start restarts the count, so the InitialDelay is measured from this item.
            ToolTip.Stop();
            ToolTip.Interval = OverflowItem.InitialDelay;
            ToolTip.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLayoutChanged(object sender, EventArgs e)
        {
            // Both branches lay out PressedItem; the only difference is that ToolTip, when
            // present, is stopped first.
            if (ToolTip == null)
            {
                LayoutItem(PressedItem);
                return;
            }

            ToolTip.Stop();
            LayoutItem(PressedItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutItem(ToolStripItem item)
        {
            if (BottomControl == null || OverflowItem == null)
            {
                return;
            }

            // Same empty-text rule as ApplyItemState, so a null PressedItem or a disabled item
            // clears the state here.
            string text = item == null || !item.Enabled ? string.Empty : item.ToolTipText;
            if (string.IsNullOrEmpty(text))
            {
                ClearHoverState();
                return;
            }

            // The item now counts as shown: LastHoveredItem and caption let ApplyItemState skip it
            // later, and the pending PressedItem is cleared.
            LastHoveredItem = item;
            PressedItem = null;
            caption = text;

            Rectangle bounds = item.Bounds;
            // The item's top-left corner goes from BottomControl coordinates to screen and then to
            // this form's client coordinates, because the text is shown on the form.
            Point screenPoint = BottomControl.PointToScreen(new Point(bounds.Left, bounds.Top));
            Point clientPoint = PointToClient(screenPoint);
            Size textSize = TextRenderer.MeasureText(text, Font);
            // Measured text width plus 18, at least 48: text 100 wide gives 118, text 20 wide
            // gives 48.
            int width = Math.Max(48, textSize.Width + 18);
            // Keeps the text inside the form with a 4-pixel margin: client width 800, width 118
            // and item at x 750 give a limit of 800-118-4 = 678, so x is 678; never below 0.
            int x = Math.Max(0, Math.Min(clientPoint.X, Math.Max(0, ClientSize.Width - width - 4)));
            // 28 pixels above the item's top, clamped to 0 at the form's top edge.
            int y = Math.Max(0, clientPoint.Y - 28);
            OverflowItem.Show(text, this, x, y, OverflowItem.AutoPopDelay);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHostDeactivated(object sender, EventArgs e)
        {
            ClosePopup();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemMouseHover(object sender, MouseEventArgs e)
        {
            ClearHoverState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearHoverState()
        {
            // Stops ToolTip and PopupWindow, then hides OverflowItem on both the form and
            // BottomControl, so it is hidden whichever of the two it was shown on.
            HideToolTip();
            ClosePopupIfOpen();

            if (OverflowItem != null)
            {
                OverflowItem.Hide(this);
                if (BottomControl != null)
                {
                    OverflowItem.Hide(BottomControl);
                }
            }

            // With all three reset, the next ApplyItemState treats any item as new.
            LastHoveredItem = null;
            PressedItem = null;
            caption = string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HideToolTip()
        {
            if (ToolTip != null)
            {
                ToolTip.Stop();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClosePopup()
        {
            if (PopupWindow == null)
            {
                return;
            }

            // Stop followed by Start restarts PopupWindow from zero even if it was already
            // running.
            PopupWindow.Stop();
            PopupWindow.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClosePopupIfOpen()
        {
            if (PopupWindow == null)
            {
                return;
            }

            PopupWindow.Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMouseHoverCheck(object sender, EventArgs e)
        {
            if (BottomControl == null)
            {
                ClearHoverState();
                return;
            }

            // The strip's screen area grown by 4 pixels left and right and 28 top and bottom; the
            // 28 matches LayoutItem's offset above the item, so a cursor over the shown text does
            // not trigger a clear here.
            Rectangle area = BottomControl.RectangleToScreen(BottomControl.ClientRectangle);
            area.Inflate(4, 28);
            if (!area.Contains(Cursor.Position))
            {
                ClearHoverState();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StyleButtons(Color hoverColor, Color pressedColor, params Button[] buttons)
        {
            // Null entries are skipped, so callers may pass buttons that do not exist.
            foreach (Button button in buttons)
            {
                if (button == null)
                {
                    continue;
                }

                // Flat style with no border leaves the two passed colors as the only hover and
                // pressed feedback.
                button.TabStop = false;
                button.FlatStyle = FlatStyle.Flat;
                button.FlatAppearance.BorderSize = 0;
                button.FlatAppearance.MouseOverBackColor = hoverColor;
                button.FlatAppearance.MouseDownBackColor = pressedColor;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PositionControls()
        {
            if (layoutPanel == null || LeftBadge == null || RightControl == null || RightBadge == null)
            {
                return;
            }

            // The three controls are placed right to left along the top edge of layoutPanel.
            int buttonWidth = 25;
            int buttonHeight = 25;
            int closeWidth = 28;
            int gap = 1;
            int top = 0;
            int width = layoutPanel.ClientSize.Width;
            if (width <= 0)
            {
                return;
            }

            // With width 200: LeftBadge at 172 (28 wide), RightControl at 172-25-1 = 146,
            // RightBadge at 146-26 = 120; Math.Max keeps left edges at 0 or more, so on a narrow
            // panel controls overlap.
            LeftBadge.SetBounds(Math.Max(0, width - closeWidth), top, closeWidth, buttonHeight);
            RightControl.SetBounds(Math.Max(0, LeftBadge.Left - buttonWidth - gap), top, buttonWidth, buttonHeight);
            RightBadge.SetBounds(Math.Max(0, RightControl.Left - buttonWidth - gap), top, buttonWidth, buttonHeight);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyColorScheme()
        {
            Color captionColor = ActiveCaptionColor;
            Color hoverColor = Color.FromArgb(48, 48, 48);

            if (layoutPanel != null)
            {
                layoutPanel.BackColor = captionColor;
            }

            if (ContentPanel != null)
            {
                ContentPanel.BackColor = captionColor;
                // The menu font goes on the strip and, through ApplyFontToMenus, on every nested
                // menu item and drop-down.
                Font font = SystemFonts.MenuFont;
                ContentPanel.Font = font;
                ApplyFontToMenus(ContentPanel.Items, font);
                ContentPanel.Renderer = new ColorScheme(captionColor, hoverColor, Color.FromArgb(210, 210, 210));
            }

            if (BottomToolStrip != null)
            {
                BottomToolStrip.BackColor = Charcoal;
                BottomToolStrip.Font = SystemFonts.MenuFont;
                BottomToolStrip.Renderer = new ColorScheme(Charcoal, ActiveCaptionColor2, Color.FromArgb(210, 210, 210));
            }

            if (LeftBadge != null)
            {
                LeftBadge.BackColor = captionColor;
            }

            if (RightControl != null)
            {
                RightControl.BackColor = captionColor;
            }

            if (RightBadge != null)
            {
                RightBadge.BackColor = captionColor;
            }

            // Finishes with the colors for BottomControl and ContentHost.
            ApplyColorsToControls();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyFontToMenus(object items, object font)
        {
            // The casts throw if the arguments are not a ToolStripItemCollection and a Font. Items
            // that are not ToolStripMenuItem are skipped, and their children are not visited.
            foreach (ToolStripItem item in (ToolStripItemCollection)items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null)
                {
                    continue;
                }

                menuItem.Font = (Font)font;
                menuItem.DropDown.Font = (Font)font;
                // Recursion reaches submenus at any depth.
                ApplyFontToMenus(menuItem.DropDownItems, font);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupPainting()
        {
            if (ContentPanel == null)
            {
                return;
            }

            // Only the left padding changes, to 33 pixels, which leaves room for the 20-pixel icon
            // that OnPaintContent draws.
            ContentPanel.Padding = new Padding(33, ContentPanel.Padding.Top, ContentPanel.Padding.Right, ContentPanel.Padding.Bottom);
            if (IconImage == null)
            {
                // Built once and reused on later calls.
                IconImage = CreateIconBitmap();
            }

            // Remove-then-add again keeps a single Paint subscription when this runs more than
            // once.
            ContentPanel.Paint -= new PaintEventHandler(OnPaintContent);
            ContentPanel.Paint += new PaintEventHandler(OnPaintContent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Image CreateIconBitmap()
        {
            // A 32-bit premultiplied ARGB bitmap cleared to transparent, so a usable image is
            // returned even if no icon is drawn.
            Bitmap bitmap = new Bitmap(20, 20, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Transparent);
                Icon extracted = null;
                Icon icon = this.Icon;
                // Any exception while getting or scaling the icon is swallowed, and the bitmap is
                // returned as it stands.
                try
                {
                    if (icon == null)
                    {
                        // Falls back to the icon associated with the running executable when the
                        // form has none.
                        extracted = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                        icon = extracted;
                    }

                    if (icon != null)
                    {
                        using (Icon small = new Icon(icon, 20, 20))
                        {
                            graphics.DrawIcon(small, new Rectangle(0, 0, 20, 20));
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Only an icon extracted here is disposed; the form's own Icon is left alone.
                    if (extracted != null)
                    {
                        extracted.Dispose();
                    }
                }
            }
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPaintContent(object sender, PaintEventArgs e)
        {
            if (ContentPanel == null || IconImage == null)
            {
                return;
            }

            // Centres the icon in the left padding, at least 4: padding 33 and width 20 give
            // (33-20)/2 = 6. Vertically it is centred in the panel, at least 0.
            int x = Math.Max(4, (ContentPanel.Padding.Left - IconImage.Width) / 2);
            int y = Math.Max(0, (ContentPanel.Height - IconImage.Height) / 2);
            e.Graphics.DrawImage(IconImage, x, y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyColorsToControls()
        {
            Color foreground = Color.FromArgb(205, 205, 205);
            Color background = ActiveCaptionColor2;

            if (BottomControl != null)
            {
                BottomControl.BackColor = BorderColor;
                BottomControl.ForeColor = foreground;
                BottomControl.Font = SystemFonts.MenuFont;
                // The renderer is replaced only when RendererSource supplies colors; otherwise
                // BottomControl keeps its current renderer.
                if (RendererSource != null && RendererSource.Colors() != null)
                {
                    BottomControl.Renderer = new ToolStripColorRenderer((App.Theming.ColorScheme)RendererSource.Colors(), BorderColor, background, foreground);
                }
            }

            // ContentHost gets the same colors but the status font and a ColorScheme renderer.
            if (ContentHost != null)
            {
                ContentHost.BackColor = BorderColor;
                ContentHost.ForeColor = foreground;
                ContentHost.Font = SystemFonts.StatusFont;
                ContentHost.Renderer = new ColorScheme(BorderColor, background, foreground);
            }
        }
    }
}
