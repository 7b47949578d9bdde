using System.Windows.Forms;
using Palette;

namespace ToggleControls
{
    /// <summary>
    /// A check box that a section view switches between its active and inactive colours.
    /// </summary>
    public class ToggleButton : CheckBox
    {
        public void SetActivated(bool active)
        {
            BackColor = active ? ThemeColors.Gray48 : ThemeColors.Gray40;
            ForeColor = active ? ThemeColors.Gray162 : ThemeColors.Gray138;
            Invalidate();
        }
    }
}
