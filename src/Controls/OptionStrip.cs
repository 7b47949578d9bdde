/*
 * Shows a title label beside a row of flat buttons, one per option, where clicking a button makes
 * it the single selected option and raises SelectionChanged. The constructor builds the buttons
 * once, and later calls can change their text but not their count. Every change to the selection
 * or to the enabled look goes through RefreshButtons, which recolours all buttons from
 * selectedIndex and adjustmentEnabled. ResizeMaskConsistently lays out the label and buttons again
 * whenever the control is resized or the option texts change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Palette;
using Ui.Fonts;
using Ui.Input;

namespace Controls
{
    public partial class OptionStrip : UserControl, bb.AdjustmentSlider
    {
        private readonly Label titleLabel;
        private readonly Button[] optionButtons;
        private int selectedIndex;
        /// <summary>
        /// Starts true to match the colours the constructor sets, so a first
        /// SetAdjustmentVisualState(true) does nothing.
        /// </summary>
        private bool adjustmentEnabled;
        public event EventHandler SelectionChanged;

        public void AddSelectionChanged(EventHandler handler) => SelectionChanged += handler;

        public OptionStrip(string text, string[] items)
        {
            adjustmentEnabled = true;
            InitializeComponent();
            Height = 26;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;

            titleLabel = new Label
            {
                Text = text,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                ForeColor = ThemeColors.Gray162,
                Location = new Point(0, 2),
                Size = new Size(100, 22)
            };
            Controls.Add(titleLabel);

            // A null or empty list becomes one blank option, so optionButtons is never empty and
            // index 0 is always a valid selection.
            string[] nonNullItems = items == null || items.Length == 0 ? new string[] { string.Empty } : items;
            optionButtons = new Button[nonNullItems.Length];

            for (int i = 0; i < nonNullItems.Length; i++)
            {
                var button = new Button
                {
                    Text = nonNullItems[i],
                    FlatStyle = FlatStyle.Flat,
                    UseVisualStyleBackColor = false,
                    Font = AppFonts.CreateRegularFont(),
                    Margin = Padding.Empty,
                    TabStop = false,
                    Cursor = Cursors.Hand
                };
                button.FlatAppearance.BorderSize = 1;
                // The for-loop variable is shared by all iterations, so without this copy every
                // click handler would see the final value of i, which is past the last button.
                int buttonIndex = i;
                button.Click += (sender, args) => SetSelectedIndex(buttonIndex);
                optionButtons[i] = button;
                Controls.Add(button);
            }

            // The constructor assigns the field directly and raises no SelectionChanged.
            selectedIndex = 0;
            RefreshButtons();
            ResizeMaskConsistently();
        }

        public int GetSelectedIndex()
        {
            return selectedIndex;
        }

        public void SetSelectedIndex(int index)
        {
            // An out-of-range index is ignored without raising the event.
            if (index < 0 || optionButtons == null || index >= optionButtons.Length)
            {
                return;
            }

            // Returning here means SelectionChanged fires only when the selection really changes.
            if (selectedIndex == index)
            {
                return;
            }

            selectedIndex = index;
            RefreshButtons();
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        public string GetTitle()
        {
            return titleLabel != null ? titleLabel.Text : string.Empty;
        }

        public void SetTitle(string text)
        {
            if (titleLabel != null)
            {
                titleLabel.Text = text ?? string.Empty;
            }
        }

        public void SetOptions(string[] items)
        {
            string[] nonNullItems = items == null || items.Length == 0 ? new string[] { string.Empty } : items;
            // Only existing buttons are relabelled: extra items are dropped, and with fewer items
            // the remaining buttons keep their old text. The selection is left unchanged.
            int itemCount = Math.Min(nonNullItems.Length, optionButtons == null ? 0 : optionButtons.Length);
            for (int i = 0; i < itemCount; i++)
            {
                optionButtons[i].Text = nonNullItems[i];
            }

            this.ResizeMaskConsistently();
            Invalidate(true);
        }

        public void SetAdjustmentVisualState(bool enabled)
        {
            if (adjustmentEnabled == enabled)
            {
                return;
            }

            adjustmentEnabled = enabled;
            BackColor = enabled ? ThemeColors.Gray48 : ThemeColors.Gray40;
            ForeColor = enabled ? ThemeColors.Gray162 : ThemeColors.Gray138;
            if (titleLabel != null)
            {
                titleLabel.ForeColor = enabled ? ThemeColors.Gray162 : ThemeColors.Gray138;
            }

            RefreshButtons();
            Invalidate(true);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeMaskConsistently();
        }

        /// <summary>
        /// The base handler is not called, so the wheel delta goes only to MouseWheelRouter.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        private void ResizeMaskConsistently()
        {
            if (titleLabel == null || optionButtons == null || optionButtons.Length == 0)
            {
                return;
            }

            int rowHeight = 22;
            // The label takes a third of the width, kept between 72 and 100 pixels; at Width 300
            // that is min(100, max(72, 100)) = 100.
            int labelWidth = Math.Min(100, Math.Max(72, Width / 3));
            titleLabel.SetBounds(0, 2, labelWidth, rowHeight);

            int rowGap = 3;
            int options = optionButtons.Length;
            int x = labelWidth + 6;
            int availableWidth = Math.Max(40, Width - x);
            // With Width 300 and three options, availableWidth = 300 - 106 = 194 and buttonWidth =
            // (194 - 6) / 3 = 62, which puts the buttons at x = 106, 171 and 236. The 36-pixel
            // minimum can push buttons past the right edge of a narrow control.
            int buttonWidth = Math.Max(36, (availableWidth - (rowGap * (options - 1))) / options);

            for (int i = 0; i < optionButtons.Length; i++)
            {
                optionButtons[i].SetBounds(x + i * (buttonWidth + rowGap), 2, buttonWidth, rowHeight);
            }
        }

        private void RefreshButtons()
        {
            if (optionButtons == null)
            {
                return;
            }

            for (int i = 0; i < optionButtons.Length; i++)
            {
                Button button = optionButtons[i];
                bool selected = i == selectedIndex;
                // The disabled colours take precedence over the selected ones, so a disabled strip
                // does not show which option is selected.
                button.BackColor = !adjustmentEnabled ? ThemeColors.Gray38Secondary : selected ? ThemeColors.SlateBlue : ThemeColors.Gray44;
                button.ForeColor = !adjustmentEnabled ? ThemeColors.Gray138 : selected ? ThemeColors.Gray208 : ThemeColors.Gray162;
                button.FlatAppearance.BorderColor = !adjustmentEnabled ? ThemeColors.Gray56 : selected ? ThemeColors.BlueSteel : ThemeColors.Gray68;
                button.FlatAppearance.MouseOverBackColor = adjustmentEnabled ? ThemeColors.Gray52 : ThemeColors.Gray38Secondary;
                button.FlatAppearance.MouseDownBackColor = adjustmentEnabled ? ThemeColors.Gray58 : ThemeColors.Gray38Secondary;
                // Disabled buttons ignore clicks, but SetSelectedIndex still changes the selection
                // and raises the event when called from code.
                button.Enabled = adjustmentEnabled;
            }
        }

        private static void InitializeComponent()
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
