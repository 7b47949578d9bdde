using System.Drawing;
using System.Windows.Forms;

namespace ComboBoxRendering
{
    /// <summary>
    /// Flat drop-down that draws its own list: items on BackColor in ForeColor, the selected or
    /// hovered item on AccentColor.
    /// </summary>
    public class OwnerDrawComboBox : z.ChoiceBox
    {
        public OwnerDrawComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            FlatStyle = FlatStyle.Flat;
        }

        public Color AccentColor { get; set; } = SystemColors.Highlight;

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            using (SolidBrush back = new SolidBrush(selected ? AccentColor : BackColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, e.Bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            }
            base.OnDrawItem(e);
        }
    }
}
