using System.Drawing;
using System.Windows.Forms;
using App.Theming;

namespace Items
{
    /// <summary>
    /// The colour table of a themed menu: the parts ContextBinding leaves to the base renderer
    /// (drop-down background, borders, separators, image margin) in the scheme's colours.
    /// </summary>
    public class ProviderWrapper : ProfessionalColorTable
    {
        public ProviderWrapper(ColorScheme scheme)
        {
            Scheme = scheme;
        }

        public ColorScheme Scheme { get; }

        public override Color ToolStripDropDownBackground => Scheme.GetControlColor();

        public override Color MenuBorder => Scheme.Control;

        public override Color MenuItemBorder => Scheme.GetThemeAccentColor();

        public override Color SeparatorDark => Scheme.Control;

        public override Color SeparatorLight => Scheme.GetControlColor();

        public override Color ImageMarginGradientBegin => Scheme.GetControlColor();

        public override Color ImageMarginGradientMiddle => Scheme.GetControlColor();

        public override Color ImageMarginGradientEnd => Scheme.GetControlColor();
    }
}
