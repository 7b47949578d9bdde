/*
 * Walks a control's Parent chain to the nearest bd.DataBindingSource and passes a wheel delta to
 * its ScrollByWheelDelta; when there is no such ancestor, the delta is dropped.
 */
namespace Ui.Input
{
    /// <summary>
    /// Logic for passing mouse-wheel events from a control up to the nearest
    /// enclosing <see cref="bd.DataBindingSource"/>.
    /// </summary>
    public static class MouseWheelRouter
    {
        public static void RouteWheel(System.Object e, System.Int32 h)
        {
            // This is null when e is null or no ancestor qualifies, and then nothing scrolls.
            bd.DataBindingSource parentForm = FindWheelTarget(e);
            if (parentForm != null)
            {
                parentForm.ScrollByWheelDelta(h);
            }
        }

        private static bd.DataBindingSource FindWheelTarget(System.Object childControl)
        {
            // The search begins at the parent, so the control itself is never matched; an argument
            // that is not a Control makes this cast throw.
            System.Windows.Forms.Control control = childControl != null
                ? ((System.Windows.Forms.Control)childControl).Parent
                : null;

            while (control != null)
            {
                if (control is bd.DataBindingSource parentForm)
                    return parentForm;

                control = control.Parent;
            }

            return null;
        }

        internal static System.Object ResolveWheelTarget(System.Object o) => FindWheelTarget(o);
        internal static void ScrollTarget(System.Object t, int i) => ((bd.DataBindingSource)t).ScrollByWheelDelta(i);
        internal static System.Object GetParentControl(System.Object c) => ((System.Windows.Forms.Control)c).Parent;
    }
}
