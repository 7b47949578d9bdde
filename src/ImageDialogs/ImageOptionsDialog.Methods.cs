/*
 * Localize casts the result of ResolveValue to a string for display.
 */
using System.Windows.Forms;

namespace ImageDialogs
{
    public sealed partial class ImageOptionsDialog
    {
        private static string Localize(object e)
        {
            return (string)ResolveValue(e);
        }
    }
}
