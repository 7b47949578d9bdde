using System;
using System.Windows.Forms;
using DockingEvents;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// Receives a position in the document: the pixel under the mouse, or the bounds of the
        /// selection being moved or sized.
        /// </summary>
        public delegate void ChangeHandler(object sender, PositionEventArgs e);

        /// <summary>
        /// Quarter turns of the view, clockwise; the values step in 0..3.
        /// </summary>
        public enum DockAlignment
        {
            None,
            Rotate90,
            Rotate180,
            Rotate270
        }

        /// <summary>
        /// The colour matrix the image is drawn through: one channel shown as grey, or none.
        /// </summary>
        public enum ColorAdjustment
        {
            None,
            Red,
            Green,
            Blue,
            Alpha,
            Brightness,
            Contrast,
            Gamma,
            Saturation
        }

        /// <summary>
        /// The side of a split compare view this document shows.
        /// </summary>
        public enum DockPanel2
        {
            None,
            Left,
            Top,
            Right,
            Bottom
        }

        private enum ContentSlot
        {
        }

        /// <summary>
        /// The texts of the message shown when GDI+ refuses a filtered image; their resources are
        /// not in the build, so each gives its resource name.
        /// </summary>
        private static class ChildResources
        {
            internal const string exceptionLimitsReached = nameof(exceptionLimitsReached);
            internal const string exceptionDisplayError = nameof(exceptionDisplayError);
        }

        /// <summary>
        /// Gives a control the dark window theme once its handle exists.
        /// </summary>
        private sealed class ControlErrorHandler
        {
            public Control control;

            internal void ShowError(object sender, EventArgs e)
            {
                try
                {
                    SetWindowTheme(control.Handle, "DarkMode_Explorer", null);
                }
                catch (DllNotFoundException)
                {
                }
                catch (EntryPointNotFoundException)
                {
                }
            }
        }
    }
}
