using App.Imaging3;
using ImageFilters2;
using Xunit;

namespace Tests.Statistics
{
    public class ImageQualityMetricsTests
    {
        // A 12-bit mosaic of 8 x 6 samples: every site of a channel holds one level.
        private static ushort[] Mosaic(int pattern, ushort red, ushort green, ushort blue)
        {
            // Red's corner of the 2x2 cell for patterns 0 to 3: top-left, bottom-right, top-right, bottom-left.
            int redRow = pattern == 0 || pattern == 2 ? 0 : 1;
            int redColumn = pattern == 0 || pattern == 3 ? 0 : 1;
            ushort[] samples = new ushort[8 * 6];
            for (int row = 0; row < 6; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    bool onRedRow = row % 2 == redRow, onRedColumn = column % 2 == redColumn;
                    // A site on both red's row and red's column is red, on neither is blue, and
                    // otherwise green, so each 2x2 cell holds one red, one blue and two greens.
                    // For pattern 1, red sits at (1, 1) and blue at (0, 0).
                    samples[row * 8 + column] = onRedRow && onRedColumn ? red : !onRedRow && !onRedColumn ? blue : green;
                }
            }
            return samples;
        }

        private static FilterPanel.DecodeRequest Request(int pattern)
        {
            // RawHeight and TopMargin carry the 8 x 6 size that Mosaic builds, and ColorCount
            // carries the pattern under test.
            return new FilterPanel.DecodeRequest { RawHeight = 8, TopMargin = 6, ColorCount = pattern, RawImage = new ushort[] { 0, 0, 0, 0 }, CurveTable = new ushort[] { 4095, 4095, 4095, 4095 } };
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void WhiteBalanceGainsBringRedAndBlueToGreen(int pattern)
        {
            double red, green, blue;
            string error;
            Assert.True(ImageQualityMetrics.TryComputeFromUShorts(Request(pattern), Mosaic(pattern, 1000, 2000, 3000), 12, out red, out green, out blue, out error), error);
            // Each gain is green's level over the channel's level, checked to 3 decimals: 2000 /
            // 1000 = 2 for red, 1 for green, and 2000 / 3000, about 0.667, for blue.
            Assert.Equal(2.0, red, 3);
            Assert.Equal(1.0, green, 3);
            Assert.Equal(2000.0 / 3000.0, blue, 3);
        }

        [Fact]
        public void RefusedInputKeepsNeutralGains()
        {
            double red, green, blue;
            string error;
            FilterPanel.DecodeRequest request = Request(0);
            // A zero height is refused even though the samples themselves are usable.
            request.RawHeight = 0;
            Assert.False(ImageQualityMetrics.TryComputeFromUShorts(request, Mosaic(0, 1000, 2000, 3000), 12, out red, out green, out blue, out error));
            Assert.Equal("_157180", error);
            // A refused call still sets the gains, to the neutral 1.0.
            Assert.Equal(1.0, red);
            // Samples all at the black level leave no usable site.
            Assert.False(ImageQualityMetrics.TryComputeFromShorts(Request(0), new short[48], 12, out red, out green, out blue, out error));
            Assert.Equal("_157384", error);
        }
    }
}
