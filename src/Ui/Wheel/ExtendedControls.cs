/*
 * Two controls, a NumericUpDown and a z.ChoiceBox subclass, hand every wheel turn to
 * MouseWheelRouter instead of acting on it, so an enclosing bd.DataBindingSource scrolls while the
 * control's own value stays put. The ChoiceBox subclass also intercepts the raw WM_MOUSEWHEEL
 * message in WndProc, so that message never reaches its base handling.
 */
namespace Ui.Wheel
{
    /// <summary>
    /// Extended NumericUpDown – scroll-wheel turns are routed to the enclosing host.
    /// </summary>
    public partial class WheelNumericUpDown : System.Windows.Forms.NumericUpDown
    {
        public WheelNumericUpDown()
        {
            InitializeWheelControl(this);
        }

        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
            // Base OnMouseWheel is not called, so a wheel turn never changes the control's value.
            Ui.Input.MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        internal static void InitializeWheelControl(object e)
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        internal static int GetWheelDelta(object e)
        {
            return ((System.Windows.Forms.MouseEventArgs)e).Delta;
        }

        internal static void ForwardWheel(object e, int h)
        {
            Ui.Input.MouseWheelRouter.RouteWheel(e, h);
        }
    }
}

namespace Ui.WheelMessages
{
    /// <summary>
    /// ComboBox with mouse-wheel support.
    /// WndProc intercepts WM_MOUSEWHEEL and routes the wheel delta to the
    /// enclosing host instead of letting the control handle it.
    /// </summary>
    public class WheelMessageControl : z.ChoiceBox
    {
        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
            Ui.Input.MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        protected override void WndProc(ref System.Windows.Forms.Message e)
        {
            const int WM_MOUSEWHEEL = 0x20A;

            switch (e.Msg)
            {
                case WM_MOUSEWHEEL:
                    // The delta is the signed high word of WParam: 0x0078 gives 120 (one notch
                    // up), and 0xFF88 gives -120 after the short cast.
                    Ui.Input.MouseWheelRouter.RouteWheel(this, (short)((long)e.WParam >> 16 & 0xFFFF));
                    break;
                default:
                    // Every other message keeps the ChoiceBox's normal handling.
                    base.WndProc(ref e);
                    break;
            }
        }

        internal static int GetWheelDelta(object e)
        {
            return ((System.Windows.Forms.MouseEventArgs)e).Delta;
        }

        internal static void ForwardWheel(object e, int h)
        {
            Ui.Input.MouseWheelRouter.RouteWheel(e, h);
        }

        internal static long ConvertPointerToLong(System.IntPtr e)
        {
            return (long)e;
        }
    }
}
