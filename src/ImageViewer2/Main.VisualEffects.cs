/*
 * Supplies dark-theme drawing helpers for a Windows Forms viewer: a tool strip renderer that
 * paints image-less, text-less buttons as flat color blocks by state, a panel that double-buffers
 * its painting, hides its native scroll bars and ignores the mouse wheel, and a table of fixed
 * gray and accent colors. The renderer and panel work only through WinForms overrides, and the
 * panel's ManualPaint switch turns background painting and buffering off together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImageViewer2
{
    public partial class ImageViewerForm : Form
    {
        private sealed partial class ButtonRenderer : ToolStripProfessionalRenderer
        {
            /// <summary>
            /// Only a ToolStripButton whose DisplayStyle is None gets the flat fill; a null
            /// argument, any other item type, or a button that shows text or an image falls through
            /// to the professional renderer.
            /// </summary>
            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                var button = (e == null) ? null : e.Item as ToolStripButton;
                if (button != null)
                {
                    if (button.DisplayStyle != ToolStripItemDisplayStyle.None)
                    {
                        base.OnRenderButtonBackground(e);
                        return;
                    }

                    // The rectangle spans the whole button from its own origin, so the fill covers
                    // the item edge to edge with no border.
                    var bounds = new Rectangle(Point.Empty, button.Size);

                    Color gradientEnd;
                    // Checked is tested before pressed and pressed before hover, so a checked
                    // button under the mouse still gets (68, 78, 90); an idle button takes its
                    // owner's back color and blends into the strip.
                    if (button.Checked)
                        gradientEnd = Color.FromArgb(68, 78, 90);
                    else if (button.Pressed)
                        gradientEnd = Color.FromArgb(78, 88, 100);
                    else if (button.Selected)
                        gradientEnd = Color.FromArgb(58, 64, 72);
                    else
                        gradientEnd = button.Owner.BackColor;

                    using (var solidBrush = new SolidBrush(gradientEnd))
                    {
                        e.Graphics.FillRectangle(solidBrush, bounds);
                    }

                    return;
                }
                else
                {
                    base.OnRenderButtonBackground(e);
                }
            }
        }
    }
}

namespace ScrollablePanels
{
    public class FlickerFreePanel : Panel
    {
        /// <summary>
        /// Backs ManualPaint; while true, OnPaintBackground skips the base background fill.
        /// </summary>
        bool _disableBackground = false;

        [System.Runtime.InteropServices.DllImport("USER32.DLL")]
        private static extern int ShowScrollBar(IntPtr hWnd, int wBar, int bShow);

        public bool ManualPaint
        {
            get
            {
                return _disableBackground;
            }
            set
            {
                // Returning early on an unchanged value skips needless style updates.
                if (_disableBackground == value) return;
                _disableBackground = value;
                // Manual paint turns off double buffering and AllPaintingInWmPaint, and setting it
                // back to false turns them on again; UpdateStyles applies the change to the
                // existing window.
                SetStyle(ControlStyles.OptimizedDoubleBuffer, !value);
                SetStyle(ControlStyles.AllPaintingInWmPaint, !value);
                UpdateStyles();
            }
        }

        protected override void WndProc(ref Message m)
        {
            try
            {
                // In Win32, bar code 3 selects both scroll bars and 0 hides them; doing this on
                // every message keeps bars hidden even when scrolling would show them, and a
                // missing DLL or entry point is ignored so the message still reaches base.WndProc.
                ShowScrollBar(this.Handle, 3, 0);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            base.WndProc(ref m);
        }

        public FlickerFreePanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Leaving out the base call stops wheel scrolling and stops the MouseWheel event from
        /// reaching subscribers.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            if (!_disableBackground)
                base.OnPaintBackground(e);
        }
    }
}

namespace Palette
{
    /// <summary>
    /// Each entry is an opaque color fixed at type load; some pairs hold equal values, such as
    /// Gray138 and Gray138Secondary, yet stay separate fields.
    /// </summary>
    internal static class ThemeColors
    {
        public static readonly Color DarkGray42 = Color.FromArgb(42, 42, 42);
        public static readonly Color Gray48 = Color.FromArgb(48, 48, 48);
        public static readonly Color Gray55 = Color.FromArgb(55, 55, 55);
        public static readonly Color Gray38 = Color.FromArgb(38, 38, 38);
        public static readonly Color Gray40 = Color.FromArgb(40, 40, 40);
        public static readonly Color Gray44 = Color.FromArgb(44, 44, 44);
        public static readonly Color Gray38Secondary = Color.FromArgb(38, 38, 38);
        public static readonly Color Gray52 = Color.FromArgb(52, 52, 52);
        public static readonly Color Gray58 = Color.FromArgb(58, 58, 58);
        public static readonly Color Gray68 = Color.FromArgb(68, 68, 68);
        public static readonly Color Gray56 = Color.FromArgb(56, 56, 56);
        public static readonly Color Gray92 = Color.FromArgb(92, 92, 92);
        public static readonly Color Gray208 = Color.FromArgb(208, 208, 208);
        public static readonly Color Gray162 = Color.FromArgb(162, 162, 162);
        public static readonly Color Gray126 = Color.FromArgb(126, 126, 126);
        public static readonly Color Gray138 = Color.FromArgb(138, 138, 138);
        public static readonly Color BlueSteel = Color.FromArgb(106, 150, 210);
        public static readonly Color SlateBlue = Color.FromArgb(58, 88, 132);
        public static readonly Color NavyBlue = Color.FromArgb(58, 76, 100);
        public static readonly Color Gray198 = Color.FromArgb(198, 198, 198);
        public static readonly Color Gray112 = Color.FromArgb(112, 112, 112);
        public static readonly Color Gray138Secondary = Color.FromArgb(138, 138, 138);
        public static readonly Color Gray198Secondary = Color.FromArgb(198, 198, 198);
        public static readonly Color Cream = Color.FromArgb(238, 226, 170);
        public static readonly Color Gray58Secondary = Color.FromArgb(58, 58, 58);
        public static readonly Color Gray50 = Color.FromArgb(50, 50, 50);
    }
}
