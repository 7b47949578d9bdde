using App.Docking3;
using App.Docking4;

namespace Common2
{
    internal static partial class ImageCodec
    {
        /// <summary>
        /// Shows the changed document's status in its main window, with the changed mark when
        /// marked is set.
        /// </summary>
        public static void UpdateLinkedFrame(object content, object owner, bool marked)
        {
            if (owner != null)
                ((MainForm)owner).UpdateLabels((ImageDockContent)content, marked);
        }
    }
}
