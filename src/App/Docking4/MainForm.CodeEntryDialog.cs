using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm
    {
        /// <summary>
        /// Asks for the four white-balance gains of a raw image (1024 is unity) and shows its black
        /// levels, as "Transfer to" applies them.
        /// </summary>
        internal sealed class CodeEntryDialog : Form
        {
            private readonly TextBox levels;
            private readonly NumericUpDown[] gains = new NumericUpDown[4];
            public decimal value1;
            public decimal value2;
            public decimal value3;
            public decimal value4;

            public CodeEntryDialog(string raw, string gain1, string gain2, string gain3, string gain4)
            {
                FormBorderStyle = FormBorderStyle.FixedDialog;
                ClientSize = new Size(260, 190);
                levels = new TextBox { Text = raw, Bounds = new Rectangle(10, 10, 240, 20) };
                Controls.Add(levels);
                string[] values = { gain1, gain2, gain3, gain4 };
                for (int i = 0; i < 4; i++)
                {
                    decimal value;
                    // Maximum is set in the initializer before Value is assigned. With the default
                    // Maximum of 100, a gain such as 1024 would throw.
                    gains[i] = new NumericUpDown { Maximum = 65535, Bounds = new Rectangle(10, 40 + i * 28, 240, 20) };
                    // Text that does not parse gives 1024. Parsed values are clamped, so "70000"
                    // becomes 65535 and "-5" becomes 0.
                    gains[i].Value = decimal.TryParse(values[i], out value) ? Math.Max(0, Math.Min(65535, value)) : 1024;
                    Controls.Add(gains[i]);
                }
                Button ok = new Button { Text = Resources2.ResourceStrings.agwv(7600), DialogResult = DialogResult.OK, Bounds = new Rectangle(90, 155, 75, 25) };
                Button cancel = new Button { Text = Resources2.ResourceStrings.agwv(7620), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(175, 155, 75, 25) };
                Controls.Add(ok);
                Controls.Add(cancel);
                AcceptButton = ok;
                CancelButton = cancel;
                // The gains are copied on every close, OK or Cancel alike. Callers must check
                // DialogResult before using them.
                FormClosing += (sender, e) =>
                {
                    value1 = gains[0].Value;
                    value2 = gains[1].Value;
                    value3 = gains[2].Value;
                    value4 = gains[3].Value;
                };
            }

            /// <summary>
            /// Returns whatever is in the levels box now, which may differ from the text passed in.
            /// </summary>
            public string Levels => levels.Text;
        }
    }
}
