using System.Windows.Forms;

namespace ch
{
    /// <summary>
    /// A labelled level range of the editor panel: the low and high ends inside minimum..maximum,
    /// one numeric box each.
    /// </summary>
    internal class ColorSetting : UserControl
    {
        private readonly NumericUpDown lowBox;
        private readonly NumericUpDown highBox;

        public ColorSetting(string caption, int minimum, int maximum, int low, int high)
        {
            Height = 28;
            Label label = new Label { Text = caption, AutoSize = false, Dock = DockStyle.Fill };
            lowBox = new NumericUpDown { Minimum = minimum, Maximum = maximum, Value = low, Width = 56, Dock = DockStyle.Right };
            highBox = new NumericUpDown { Minimum = minimum, Maximum = maximum, Value = high, Width = 56, Dock = DockStyle.Right };
            Controls.Add(label);
            Controls.Add(lowBox);
            Controls.Add(highBox);
        }
    }
}
