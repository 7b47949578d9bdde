/*
 * Paints dark-toned backgrounds for toolstrip buttons whose display style is None, picking the
 * fill from the button's checked, pressed and hovered state. Every other item, including a null
 * event, goes to the professional renderer's default painting.
 */
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Imaging
{
    public partial class ImageViewer4 : Form
    {
        // 暗色調 ToolStrip 繪製器
        private sealed partial class ButtonRenderer : ToolStripProfessionalRenderer
        {
            public ButtonRenderer()
            {
                Diagnostics2.Bootstrapper.agzk();
                eqa(this);
            }

            /// <summary>The base renderer's constructor, which C# has already run.</summary>
            private static void eqa(object renderer)
            {
            }

            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                var button = e != null ? e.Item as ToolStripButton : null;
                if (button != null && button.DisplayStyle == ToolStripItemDisplayStyle.None)
                {
                    // The rectangle starts at the origin because the item's graphics are already
                    // in item-local coordinates.
                    var bounds = new Rectangle(Point.Empty, e.Item.Size);
                    // Checked wins over pressed, and pressed wins over hovered, so a checked
                    // button under the mouse still gets (68, 78, 90). An idle button blends into
                    // its owner's background.
                    using (var brush = new SolidBrush(
                        button.Checked ? Color.FromArgb(68, 78, 90) :
                        (button.Pressed ? Color.FromArgb(78, 88, 100) :
                        (button.Selected ? Color.FromArgb(58, 64, 72) : button.Owner.BackColor))))
                        e.Graphics.FillRectangle(brush, bounds);
                }
                else base.OnRenderButtonBackground(e);
            }
        }
    }
}
