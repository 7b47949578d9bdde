using System.Drawing;
using System.Windows.Forms;
using App.Theming;

namespace RawProfileEditor
{
    /// <summary>The menu colours of the profile strip's context menus, taken from a colour scheme.</summary>
    internal sealed class ProviderWrapper : ProfessionalColorTable
    {
        private readonly ColorScheme scheme;

        public ProviderWrapper(ColorScheme scheme)
        {
            this.scheme = scheme;
            // Any base-class colour that is not overridden below then comes from the professional
            // palette instead of from system colours.
            UseSystemColors = false;
        }

        /// <summary>
        /// Every getter reads the scheme each time it is asked, so a scheme change shows on the
        /// next paint without building a new table.
        /// </summary>
        public override Color ToolStripDropDownBackground => scheme.GetControlColor();
        /// <summary>
        /// All three margin stops use one colour, so the image margin paints flat instead of as a
        /// gradient.
        /// </summary>
        public override Color ImageMarginGradientBegin => scheme.GetControlColor();
        public override Color ImageMarginGradientMiddle => scheme.GetControlColor();
        public override Color ImageMarginGradientEnd => scheme.GetControlColor();
        public override Color MenuBorder => scheme.GetGrayTextColor();
        public override Color MenuItemBorder => scheme.GetThemeAccentColor();
        public override Color MenuItemSelected => scheme.GetControlLightAltColor();
        public override Color SeparatorDark => scheme.GetGrayTextColor();
    }
}
