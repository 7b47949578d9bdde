/*
 * Holds plain settings for YUV decoding, levels, white balance and tone curves, plus a formatter
 * that picks a display label for a parameter profile. The settings classes have no logic, so an
 * object built without values keeps the defaults shown. ProfileNameFormatter.ToString tries the
 * profile's name first, then the label's file name without extension, and finally an empty string.
 */
using System.IO;
using System.Windows.Forms;
using Internal;
using PixelScope;

namespace PixelScope
{
    public sealed class YuvDecodeProfile
    {
        public int width { get; set; } = 1920;
        public int height { get; set; } = 1080;

        public int format { get; set; } = 0;

        public string yRowStrideMode { get; set; } = "FFmpeg32";
        public int yRowStrideBytes { get; set; } = 0;

        public string uvRowStrideMode { get; set; } = "FFmpeg32";
        public int uvRowStrideBytes { get; set; } = 0;

        public string uRowStrideMode { get; set; } = "FFmpeg32";
        public int uRowStrideBytes { get; set; } = 0;

        public string vRowStrideMode { get; set; } = "FFmpeg32";
        public int vRowStrideBytes { get; set; } = 0;

        public int standard { get; set; } = 0;
        public bool manualMatrix { get; set; } = false;
        /// <summary>
        /// The default has nine entries, but the setter accepts an array of any length, or null,
        /// because nothing here checks it.
        /// </summary>
        public double[] matrix { get; set; } = new double[9]
        {
            1.7927411, -0.21329876, 0.0,
            1.5396234, -0.11299159, 0.0,
            1.5396234,  1.7720687, 0.0
        };

        public double framesPerSecond { get; set; } = 25.0;
        public bool repeat { get; set; } = false;
    }

    public sealed class LevelsProfile
    {
        public bool enabled { get; set; } = false;

        public double black { get; set; } = 0.0;
        public double white { get; set; } = 1.0;
    }

    public sealed class WhiteBalanceProfile
    {
        public bool enabled { get; set; } = false;

        public double red { get; set; } = 1.0;
        public double green { get; set; } = 1.0;
        public double blue { get; set; } = 1.0;
    }

    public sealed class ToneCurveProfile
    {
        public bool enabled { get; set; } = false;
        public float gamma { get; set; } = 2.2f;
        public int mode { get; set; } = 0;
        public int uiMode { get; set; } = 1;
        /// <summary>
        /// This has no initializer, so it stays null until it is set, unlike most other properties
        /// here.
        /// </summary>
        public ushort[] lut { get; set; }
        public int lutBitDepth { get; set; } = 0;
        public int interpolationVersion { get; set; } = 1;
        public float[] controlPoints { get; set; } = null;
    }
}

namespace Internal
{
    internal sealed class ProfileNameFormatter
    {
        public string Label { get; set; }

        public PixelScope.PixelScopeParameterProfile Profile { get; set; }

        public override string ToString()
        {
            // A name made only of whitespace counts as missing, so it falls through to Label.
            if (Profile != null && !string.IsNullOrWhiteSpace(Profile.name))
            {
                return Profile.name;
            }
            // A null or empty Label returns an empty string, so ToString never returns null.
            if (string.IsNullOrEmpty(Label))
            {
                return string.Empty;
            }
            // For example, a Label of "clips/day.yuv" returns "day".
            return Path.GetFileNameWithoutExtension(Label);
        }
    }
}
