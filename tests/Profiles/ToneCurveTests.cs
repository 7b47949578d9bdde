using CurveControls;
using Xunit;

namespace Tests.Profiles
{
    [Collection("UI")]
    public class ToneCurveTests
    {
        [Fact]
        public void GammaPresetGivesItsLookupTable()
        {
            using (ConversionHelper curve = new ConversionHelper(string.Empty))
            {
                curve.SetGamma(2.2m);
                ushort[] table = curve.BuildLookupTable(8);

                Assert.Equal(256, table.Length);
                Assert.Equal(0, table[0]);
                Assert.Equal(255, table[255]);
                // 0.5 ^ (1 / 2.2) = 0.7297, so entry 128 of 255 reads 186 (t = 128 / 255).
                Assert.Equal(186, table[128]);
                Assert.Equal(2.2f, curve.ComputeMidpointGamma(), 3);
            }
        }

        [Fact]
        public void TablesForProfilesFromPresetsAndPoints()
        {
            // Kind 1 is the sRGB preset: it brightens the middle and keeps both ends.
            ushort[] srgb = ConversionHelper.CreateLookupTable(1, null, 8, 1);
            Assert.Equal(0, srgb[0]);
            Assert.Equal(255, srgb[255]);
            Assert.InRange(srgb[128], 180, 200);

            // A straight line through its control points is the identity table.
            ushort[] line = ConversionHelper.CreateLookupTable(3, new float[] { 0f, 0f, 1f, 1f }, 8, 1);
            Assert.True(ConversionHelper.IsIdentityTable(line, 8));

            // Unsupported bit depths and channel counts give no table.
            Assert.Null(ConversionHelper.CreateLookupTable(1, null, 17, 1));
            Assert.Null(ConversionHelper.CreateLookupTable(3, null, 8, 1));
        }
    }
}
