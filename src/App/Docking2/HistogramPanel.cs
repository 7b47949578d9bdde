/*
 * Builds a row of small owner-drawn buttons inside a panel from the items of a combo box, so that
 * pressing a button selects an item. BuildItemButtons works on the ToolbarPanel and Header
 * members. When Header has exactly two items it adds one split button, and a left press on its
 * left or right half selects item 0 or 1. Otherwise it adds one button per item, placed left to
 * right with a 3-pixel gap. AddItemButtons does the same for any panel and combo, using a handler
 * the caller supplies. Each button keeps its item index in Tag and a key in Name, and the paint
 * and tooltip code read these.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Rebuilds ToolbarPanel from Header's items, and does nothing until both exist.
        /// </summary>
        private void BuildItemButtons()
        {
            if (ToolbarPanel == null) return;
            if (Header == null) return;

            // Layout is suspended while the children are replaced and is resumed only at the end
            // of the method, so the remove and add steps run as one batch.
            SuspendControlLayout(ToolbarPanel);
            // Clearing first means that calling this again replaces the buttons and does not stack
            // duplicates.
            ClearCollection(GetControls(ToolbarPanel));

            if (GetItemCount(GetComboItems(Header)) == 2)
            {
                Button arrow = CreateArrowButton();
                SetLocation(arrow, new Point(0, 1));                // position
                AddToCollection(GetControls(ToolbarPanel), arrow);
            }
            else
            {
                int left = 0;
                // With three items and 26-pixel buttons, the left edges come out at 0, 29 and 58.
                for (int index = 0; index < GetItemCount(GetComboItems(Header)); index++)
                {
                    // The button name is the MapTargetKey result, not the item text itself, so
                    // several items can share one drawing style.
                    string label = MapTargetKey(GetItemAt(GetComboItems(Header), index).ToString());
                    Button button = CreateSimpleButton(label, index, new EventHandler(HandleComboChanged));
                    SetLocation(button, new Point(left, 1));                // position
                    AddToCollection(GetControls(ToolbarPanel), button);
                    left += GetWidth(button) + 3;
                }
            }
            ResumeControlLayout(ToolbarPanel, false);
            // RefreshButtons runs after the layout is resumed, when every button is in place.
            RefreshButtons((Panel)ToolbarPanel, (ComboBox)Header);
        }

        /// <summary>
        /// Works like the loop in BuildItemButtons, but has no two-item special case, uses 16-pixel
        /// item buttons and takes a caller-chosen click handler.
        /// </summary>
        private void AddItemButtons(Panel panel, ComboBox combo, System.EventHandler handler)
        {
            if (panel == null) return;
            if (combo == null) return;

            SuspendControlLayout(panel);
            ClearCollection(GetControls(panel));
            int left = 0;
            for (int index = 0; index < GetItemCount(GetComboItems(combo)); index++)
            {
                string text = GetItemAt(GetComboItems(combo), index).ToString();
                Button button = CreateItemButton(text, index, handler);
                // With 16-pixel buttons the left edges come out at 0, 19, 38 and so on.
                SetLocation(button, new Point(left, 1));
                AddToCollection(GetControls(panel), button);
                left += GetWidth(button) + 3;
            }
            ResumeControlLayout(panel, false);
            RefreshButtons(panel, combo);
        }

        /// <summary>
        /// Minimum, maximum and size are all 16x16, so the layout cannot stretch the button.
        /// </summary>
        private Button CreateItemButton(string name, int index, System.EventHandler handler)
        {
            Button button = new Button();
            // The text stays empty because PaintItemButton draws the face from the Name key.
            SetControlText(button, string.Empty);                             // no text: owner-draw
            SetControlName(button, name);
            // Tag holds the item index, which lets one shared handler tell which item was pressed.
            SetTag(button, index);
            SetFlatStyle(button, System.Windows.Forms.FlatStyle.Flat);
            SetBorderSize(GetFlatAppearance(button), 0);
            SetMouseOverColor(GetFlatAppearance(button), MakeColor(55, 55, 55));
            SetMouseDownColor(GetFlatAppearance(button), MakeColor(70, 70, 70));
            SetControlFont(button, GetButtonFont());             // font
            SetUseVisualStyleBackColor(button, false);
            SetMinimumSize(button, new Size(16, 16));
            SetMaximumSize(button, new Size(16, 16));
            SetSize(button, new Size(16, 16));
            SetMargin(button, System.Windows.Forms.Padding.Empty);             // margin
            SetPadding(button, System.Windows.Forms.Padding.Empty);             // padding
            AddPaintHandler(button, new System.Windows.Forms.PaintEventHandler(PaintItemButton)); // draw
            AddClickHandler(button, handler);                           // Click
            // A tooltip is set only when the toolTip member exists, and its text comes from
            // LocalizeTooltip.
            if (toolTip != null) SetToolTipText(toolTip, button, LocalizeTooltip(name));
            return button;
        }

        /// <summary>
        /// Makes a 26x20 button with no size limits, drawn by PaintSimpleButton.
        /// </summary>
        private Button CreateSimpleButton(string name, int index,
                                 System.EventHandler handler)
        {
            Button button = new Button();
            SetControlText(button, string.Empty);
            SetControlName(button, name);
            SetTag(button, index);
            SetFlatStyle(button, System.Windows.Forms.FlatStyle.Flat);
            SetBorderSize(GetFlatAppearance(button), 0);
            SetMouseOverColor(GetFlatAppearance(button), MakeColor(55, 55, 55));
            SetMouseDownColor(GetFlatAppearance(button), MakeColor(70, 70, 70));
            SetControlFont(button, GetButtonFont());
            SetHeight(button, 20);
            SetWidth(button, 26);
            SetMargin(button, System.Windows.Forms.Padding.Empty);
            AddPaintHandler(button, new System.Windows.Forms.PaintEventHandler(PaintSimpleButton));
            AddClickHandler(button, handler);
            if (toolTip != null) SetToolTipText(toolTip, button, LocalizeTooltip(name));
            return button;
        }

        /// <summary>
        /// Makes the single 52x18 split button. Tag -1 marks that it stands for no single item, and
        /// it reacts to mouse down rather than Click.
        /// </summary>
        private Button CreateArrowButton()
        {
            Button button = new Button();
            SetControlText(button, string.Empty);
            SetControlName(button, LookupString(176004));
            SetTag(button, -1);
            SetFlatStyle(button, System.Windows.Forms.FlatStyle.Flat);
            SetBorderSize(GetFlatAppearance(button), 0);
            SetMouseOverColor(GetFlatAppearance(button), MakeColor(42, 42, 42));
            SetMouseDownColor(GetFlatAppearance(button), MakeColor(50, 50, 50));
            SetControlFont(button, GetButtonFont());
            SetHeight(button, 18);
            SetWidth(button, 52);
            SetMargin(button, System.Windows.Forms.Padding.Empty);
            AddPaintHandler(button, new System.Windows.Forms.PaintEventHandler(PaintCaptionButton));
            AddMouseDownHandler(button, new System.Windows.Forms.MouseEventHandler(OnButtonMouseDown));
            if (toolTip != null) SetToolTipText(toolTip, button, ResolveSummaryText());
            return button;
        }

        /// <summary>
        /// Checks the key against a fixed list of looked-up strings in order, and the first match
        /// wins. Several keys share one tooltip, and a key that matches none is returned unchanged
        /// as its own tooltip.
        /// </summary>
        private string LocalizeTooltip(string key)
        {
            if (TextEquals(key, LookupString(175844))) return (string)WrapValue(LookupString(176088));
            if (TextEquals(key, LookupString(176034))) return (string)WrapValue(LookupString(176088));
            if (TextEquals(key, LookupString(176062))) return (string)WrapValue(LookupString(176088));
            if (TextEquals(key, LookupString(157534))) return (string)WrapValue(LookupString(176168));
            if (TextEquals(key, LookupString(176144))) return (string)WrapValue(LookupString(176168));
            if (TextEquals(key, LookupString(175860))) return (string)WrapValue(LookupString(176222));
            if (TextEquals(key, LookupString(171408))) return (string)WrapValue(LookupString(176276));
            if (TextEquals(key, LookupString(149912))) return (string)WrapValue(LookupString(176334));
            if (TextEquals(key, LookupString(174948))) return (string)WrapValue(LookupString(176390));
            if (TextEquals(key, LookupString(174954))) return (string)WrapValue(LookupString(176450));
            if (TextEquals(key, LookupString(176508))) return (string)WrapValue(LookupString(176516));
            if (TextEquals(key, LookupString(176582))) return (string)WrapValue(LookupString(176590));
            if (TextEquals(key, LookupString(174960))) return (string)WrapValue(LookupString(176658));
            if (TextEquals(key, LookupString(136524))) return (string)WrapValue(LookupString(176716));
            if (TextEquals(key, LookupString(176774))) return (string)WrapValue(LookupString(176784));
            if (TextEquals(key, LookupString(176836))) return (string)WrapValue(LookupString(176846));
            if (TextEquals(key, LookupString(175702))) return (string)WrapValue(LookupString(176898));
            if (TextEquals(key, LookupString(175718))) return (string)WrapValue(LookupString(176940));
            return key;
        }

        /// <summary>
        /// Gives one of three names. Only the first two keys are mapped, and any other key,
        /// including an unknown one, gets the third name.
        /// </summary>
        private string MapTargetKey(string key)
        {
            if (TextEquals(key, LookupString(175844))) return (string)LookupString(176062);
            if (TextEquals(key, LookupString(157534))) return (string)LookupString(176144);
            return (string)LookupString(175860);
        }

        private void PaintItemButton(object sender, System.Windows.Forms.PaintEventArgs args)
        {
            Button button = sender as Button; if (button == null) return;
            // A missing name becomes empty, so the name checks below never get null.
            string name = (string)(GetControlName(button) ?? string.Empty);
            bool active = MatchesButtonState(button);

            // Special and menu names get a 1-pixel inset, the rest a 3-pixel inset. On 16x16 this
            // gives (1,1,14,14) or (3,3,10,10), and Math.Max keeps the size at least 1.
            Rectangle bounds = (IsSpecialButtonName(name) || IsMenuKeyName(name))
                ? new Rectangle(1, 1, Math.Max(1, button.Width - 2), Math.Max(1, button.Height - 2))
                : new Rectangle(3, 3, Math.Max(1, button.Width - 6), Math.Max(1, button.Height - 6));

            Graphics graphics = args.Graphics;
            // The background is cleared to the button's own colour because there is no text and
            // the whole face is painted here.
            ClearGraphics(graphics, GetBackColor(button));
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            DrawButtonByName(graphics, bounds, name, active);
            // The last argument is true only when the button sits in ToolbarPanel, so the border
            // can tell the two panel kinds apart.
            DrawFrameBorder(graphics, GetClientBounds(button), active, (object)button.Parent == ToolbarPanel);
        }

        private void PaintSimpleButton(object sender, System.Windows.Forms.PaintEventArgs args)
        {
            Button button = sender as Button; if (button == null) return;
            string name = (string)(GetControlName(button) ?? string.Empty);
            bool active = MatchesButtonState(button);
            // For a 26x20 button the drawing area is (4,3,18,14).
            Rectangle bounds = new Rectangle(4, 3, MaxOf(1, button.Width - 8), MaxOf(1, button.Height - 6));
            Graphics graphics = args.Graphics;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            // The first matching name picks the drawing, and any other name falls through to
            // PaintTabFrame.
            if (TextEquals(name, LookupString(176034)) || TextEquals(name, LookupString(176062)))
            { DrawTabFrame(graphics, bounds, active); return; }
            if (TextEquals(name, LookupString(175860)))
            { DrawTabBackground(graphics, bounds, active); return; }
            PaintTabFrame(graphics, bounds, active);
        }

        private void OnButtonMouseDown(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            if (Header == null) return;
            // Splitting needs at least two items, because the right half selects index 1.
            if (GetItemCount(GetComboItems(Header)) < 2) return;
            if (args.Button != System.Windows.Forms.MouseButtons.Left) return;
            Button button = sender as Button; if (button == null) return;
            // For the 52-pixel button, X from 0 to 25 gives index 0 and X of 26 or more gives
            // index 1.
            int index = (args.X >= button.Width / 2) ? 1 : 0;
            // This also rejects index 1 if the item count has changed since the button was built.
            if (index >= GetItemCount(GetComboItems(Header))) return;
            SetSelectedIndex(Header, index);
        }
    }
}
