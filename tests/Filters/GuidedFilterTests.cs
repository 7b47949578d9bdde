using System.Drawing;
using System.Drawing.Imaging;
using ImageFilters;
using ImageProcessing;
using Xunit;

namespace Tests.Filters
{
    public class GuidedFilterTests
    {
        [Fact]
        public void LookupAppliesLevelsAndWhiteBalance()
        {
            ImageAdjustments settings = new ImageAdjustments();
            settings.SetAutoLevels(true);
            settings.SetLumaRed(0.1);
            settings.SetLumaGreen(0.9);
            settings.SetClipHighlights(true);
            settings.RedGain = 1.2;
            settings.BlueGain = 2.0;
            using (Bitmap source = new Bitmap(2, 1, PixelFormat.Format24bppRgb))
            {
                source.SetPixel(0, 0, Color.FromArgb(200, 100, 50));
                source.SetPixel(1, 0, Color.FromArgb(20, 20, 20));
                using (Bitmap result = GuidedFilter.CreateLutBitmap(source, settings))
                {
                    // (v/255 - 0.1) / 0.8 times the gain, clamped to 0..1: red 1.03 -> 255,
                    // green 0.365 -> 93, blue 0.240 -> 61; below the black point all is 0.
                    Assert.Equal(PixelFormat.Format32bppArgb, result.PixelFormat);
                    // The result is 32-bit ARGB although the source is 24-bit.
                    Assert.Equal(Color.FromArgb(255, 93, 61).ToArgb(), result.GetPixel(0, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), result.GetPixel(1, 0).ToArgb());
                    // The single-colour path must give the same colour as the bitmap path.
                    Assert.Equal(Color.FromArgb(255, 93, 61), GuidedFilter.ApplyColorLut(Color.FromArgb(200, 100, 50), settings));
                }
            }
        }

        [Fact]
        public void LookupFollowsTheToneCurveTable()
        {
            // An 8-bit table that inverts: entry i holds 255 - i.
            ushort[] table = new ushort[256];
            for (int i = 0; i < table.Length; i++)
                table[i] = (ushort)(255 - i);
            ImageAdjustments settings = new ImageAdjustments();
            settings.SetDenoise(true);
            settings.SetNoiseLevel(1);
            settings.SetCurveTable(table);
            settings.SetCurveSize(8);
            // Each channel comes out as 255 - v: 200 -> 55, 100 -> 155, 10 -> 245.
            Assert.Equal(Color.FromArgb(55, 155, 245), GuidedFilter.ApplyColorLut(Color.FromArgb(200, 100, 10), settings));
        }

        [Fact]
        public void SharpenSteepensASoftEdge()
        {
            ImageAdjustments settings = new ImageAdjustments();
            settings.SharpenEnabled = true;
            using (Bitmap source = new Bitmap(24, 8, PixelFormat.Format24bppRgb))
            {
                // Flat 60 for columns 0..9, a ramp of about 33 per column over 10..13, then flat
                // 190.
                int[] row = { 60, 60, 60, 60, 60, 60, 60, 60, 60, 60, 92, 125, 158, 190, 190, 190, 190, 190, 190, 190, 190, 190, 190, 190 };
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 24; x++)
                        source.SetPixel(x, y, Color.FromArgb(row[x], row[x], row[x]));
                using (Bitmap result = GuidedFilter.CreateLutBitmap(source, settings))
                {
                    // Row 4 stays clear of the top and bottom edges; all rows match, so only the
                    // horizontal ramp counts.
                    int[] output = new int[24];
                    for (int x = 0; x < 24; x++)
                        output[x] = result.GetPixel(x, 4).G;
                    // The ramp from 92 to 158 comes out steeper, and the flat ends stay put.
                    Assert.True(output[12] - output[10] > row[12] - row[10] + 10);
                    // Columns 0 and 23 lie ten pixels from the ramp, at the edges, and must come
                    // out unchanged.
                    Assert.Equal(60, output[0]);
                    Assert.Equal(190, output[23]);
                }
            }
        }
    }
}
