/*
 * Builds a 30-pixel strip of flat, themed buttons, one for each caption, laid out left to right in
 * a flow panel that does not wrap. A click on any button is raised through the single Activated
 * event with that button as sender, so subscribers tell the buttons apart by sender.
 */
using System;
using System.Windows.Forms;
using Diagnostics2;
using Palette;

namespace Forms.ButtonLayout
{
    public partial class ButtonLayoutPanel : UserControl
    {
        readonly FlowLayoutPanel buttonPanel;

        public event EventHandler Activated;

        public ButtonLayoutPanel(string[] captions)
        {
            Bootstrapper.agzk();
            ApplyTheme(this);

            Height = 30;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;

            buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                BackColor = ThemeColors.Gray48
            };

            // A null captions array gives an empty strip instead of throwing, and duplicate
            // captions each get their own button.
            foreach (var caption in captions ?? new string[0])
            {
                // The margin puts 2 pixels above each button and a 6-pixel gap to its right.
                var button = new Button
                {
                    Text = caption,
                    Height = 24,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat,
                    UseVisualStyleBackColor = false,
                    ForeColor = ThemeColors.Gray162,
                    BackColor = ThemeColors.Gray44,
                    Margin = new Padding(0, 2, 6, 0)
                };
                button.FlatAppearance.BorderColor = ThemeColors.Gray68;
                button.FlatAppearance.MouseOverBackColor = ThemeColors.Gray52;
                button.FlatAppearance.MouseDownBackColor = ThemeColors.Gray58;

                // Activated is read at click time, so handlers added after construction still
                // fire; the original click arguments are replaced by EventArgs.Empty.
                button.Click += (s, a) => Activated?.Invoke(s, EventArgs.Empty);
                buttonPanel.Controls.Add(button);
            }

            Controls.Add(buttonPanel);
        }

        internal static void ApplyTheme(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
