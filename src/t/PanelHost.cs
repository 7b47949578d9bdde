using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.Theming;

namespace t
{
    /// <summary>
    /// The theme host of one form: the colour scheme its controls and menus take their colours
    /// from, and the icon tint that menus apply with it.
    /// </summary>
    public class PanelHost
    {
        private readonly ColorScheme scheme;

        /// <summary>
        /// The two flags (tint icons, rounded panels) are the callers' choices; no caller here
        /// reads them back.
        /// </summary>
        public PanelHost(Form form, bool tintIcons, bool roundedPanels)
        {
            scheme = GetScheme(form);
        }

        /// <summary>
        /// The scheme of this host's form.
        /// </summary>
        public object GetColorScheme()
        {
            return scheme;
        }

        /// <summary>
        /// True when the scheme is a dark one, which calls for flat-styled controls.
        /// </summary>
        public bool IsDarkScheme()
        {
            return scheme.GetControlColor().GetBrightness() < 0.5f;
        }

        /// <summary>
        /// The scheme for a form; every form of the program shares the dark one, so form may be
        /// null.
        /// </summary>
        public static ColorScheme GetScheme(object form)
        {
            return new ColorScheme();
        }

        /// <summary>
        /// A new image of the same size where every pixel takes the colour and keeps its own
        /// alpha; the caller disposes it.
        /// </summary>
        public static object TintImage(object image, Color color)
        {
            Image source = (Image)image;
            Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            ColorMatrix matrix = new ColorMatrix(new float[][]
            {
                new float[] { 0, 0, 0, 0, 0 },
                new float[] { 0, 0, 0, 0, 0 },
                new float[] { 0, 0, 0, 0, 0 },
                new float[] { 0, 0, 0, color.A / 255f, 0 },
                new float[] { color.R / 255f, color.G / 255f, color.B / 255f, 0, 1 }
            });
            using (ImageAttributes attributes = new ImageAttributes())
            using (Graphics graphics = Graphics.FromImage(result))
            {
                attributes.SetColorMatrix(matrix);
                graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }
    }
}
