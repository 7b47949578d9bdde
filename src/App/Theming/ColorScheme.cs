using System.Drawing;
using System.Windows.Forms;
using ControlTheming;

namespace App.Theming
{
    /// <summary>
    /// The colours a themed form, its dialogs and its menus read: the dark palette of
    /// ThemeApplier under the names of the system colours they replace.
    /// </summary>
    public class ColorScheme
    {
        private readonly Color controlColor = ThemeApplier.DarkShade;
        private readonly Color controlLightLight = ThemeApplier.DarkestShade;
        private readonly Color controlLightAlt = ThemeApplier.HoverShade;
        private readonly Color controlText = ThemeApplier.LightText;
        private readonly Color grayText = ThemeApplier.DimText;
        private readonly Color accent = ThemeApplier.AccentBlue;

        /// <summary>
        /// Input fields, borders and pressed items; one step lighter than the background.
        /// </summary>
        public Color Control { get; } = ThemeApplier.HoverShade;

        /// <summary>
        /// Background of panels, tool strips and menus.
        /// </summary>
        public Color GetControlColor() => controlColor;

        public Color GetControlLightLightColor() => controlLightLight;

        /// <summary>
        /// Tint of disabled icons.
        /// </summary>
        public Color GetControlLightAltColor() => controlLightAlt;

        public Color GetControlTextColor() => controlText;

        /// <summary>
        /// Disabled text and enabled icons.
        /// </summary>
        public Color GetGrayTextColor() => grayText;

        /// <summary>
        /// Hovered items and the accept button's border.
        /// </summary>
        public Color GetThemeAccentColor() => accent;

        public Color GetThemeAccentLight() => ControlPaint.Light(accent);
    }
}
