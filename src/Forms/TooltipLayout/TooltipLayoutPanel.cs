/*
 * Hosts two toggle buttons with localized text, accessible names and tooltips, and sizes and
 * places them by hand instead of through a layout panel. The constructor creates both buttons and
 * then runs LayoutButtons, which runs again on every resize. A click on either button is raised
 * through Activated with that button as sender, and each button's Tag holds its OwnerHost value so
 * handlers can tell the two apart.
 */
using System;
using System.Windows.Forms;
using Controls2;
using Diagnostics2;
using Localization;
using Palette;
using Resources2;

namespace Forms.TooltipLayout
{
    public partial class TooltipLayoutPanel : UserControl
    {
        readonly CheckToggleButton firstButton;
        readonly CheckToggleButton secondButton;
        readonly ToolTip toolTip;

        public event EventHandler Activated;

        /// <summary>
        /// Same effect as subscribing to Activated with +=.
        /// </summary>
        public void AddActivated(EventHandler handler) => Activated += handler;

        public TooltipLayoutPanel()
        {
            Bootstrapper.agzk();
            ApplyTheme(this);

            Height = 30;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;

            firstButton = CreateButton(CheckToggleButton.OwnerHost.ZoomIn, (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(137958)), (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(138004)));
            secondButton = CreateButton(CheckToggleButton.OwnerHost.ZoomOut, (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(115410)), (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(138066)));

            toolTip = new ToolTip();
            toolTip.SetToolTip(firstButton, (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(139136)));
            toolTip.SetToolTip(secondButton, (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(139186)));

            Controls.Add(firstButton);
            Controls.Add(secondButton);

            LayoutButtons();
        }

        public void RequestRedraw(string reason)
        {
            Invalidate(true);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutButtons();
        }

        CheckToggleButton CreateButton(CheckToggleButton.OwnerHost host, string text, string accessibleName)
        {
            var button = new CheckToggleButton(host);
            button.Text = text;
            // Handlers can read Tag from the sender to learn which host value raised Activated.
            button.Tag = host;
            button.AccessibleName = accessibleName;

            button.Click += (s, a) => Activated?.Invoke(s, EventArgs.Empty);

            return button;
        }

        void LayoutButtons()
        {
            // Setting Height in the constructor can raise a resize before both buttons exist, so
            // layout waits until both fields are assigned.
            if (firstButton == null || secondButton == null)
            {
                return;
            }

            int height = 23, top = 3, gap = 6;

            int firstWidth = firstButton.GetPreferredWidth();
            int secondWidth = secondButton.GetPreferredWidth();
            int total = firstWidth + gap + secondWidth;
            // When both buttons fit, the pair is right-aligned: on a 300-pixel panel with
            // preferred widths 80 and 60, total is 146 and left is 154.
            int left = Math.Max(0, ClientSize.Width - total);

            // When they do not fit, the buttons start at the left edge. On a 100-pixel panel with
            // preferred widths 80 and 70, available is max(120, 94) = 120, the second button gets
            // max(52, min(70, 60)) = 60 and the first gets max(66, 60) = 66, so the pair can run
            // past a very narrow panel.
            if (total > ClientSize.Width)
            {
                int available = Math.Max(120, ClientSize.Width - gap);
                secondWidth = Math.Max(52, Math.Min(secondButton.GetPreferredWidth(), available / 2));
                firstWidth = Math.Max(66, available - secondWidth);
                left = 0;
            }

            firstButton.SetBounds(left, top, firstWidth, height);
            // The second button is placed from firstButton.Right, so the first button's bounds
            // must be set before this line.
            secondButton.SetBounds(firstButton.Right + gap, top, secondWidth, height);
        }

        internal static void ApplyTheme(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
