using PixelScope;
using ProfileCodec;
using Xunit;

namespace Tests.Profiles
{
    public class ProfileNormalizerTests
    {
        private static PixelScopeParameterProfile NewProfile(int version)
        {
            return new PixelScopeParameterProfile
            {
                format = (string)Resources2.ResourceStrings.agwv(152006),
                formatVersion = version
            };
        }

        [Fact]
        public void VersionOneIsUpgradedThroughEveryStepToFour()
        {
            PixelScopeParameterProfile profile = NewProfile(1);
            // Tone curve interpolation 0 is expected to come out as 1.
            profile.toneCurve = new ToneCurveProfile { interpolationVersion = 0 };
            profile.yuvDecode = new YuvDecodeProfile
            {
                format = 1,
                matrix = new double[] { 1436, 0, 0, 0, 1024, 0, 0, 0, 2048 },
                uRowStrideMode = (string)Resources2.ResourceStrings.agwv(152574),
                uRowStrideBytes = 960,
                vRowStrideMode = "other"
            };

            string error;
            PixelScopeParameterProfile result = ProfileNormalizer.NormalizeProfile(profile, out error);

            Assert.Null(error);
            Assert.Equal(4, result.formatVersion);
            Assert.Equal(1, result.toneCurve.interpolationVersion);
            Assert.Equal(1436 / 1024d, result.yuvDecode.matrix[0], 6);
            Assert.Equal(2d, result.yuvDecode.matrix[8], 6);
            // Only U used the explicit stride, so the shared UV stride takes U's bytes.
            Assert.Equal(Resources2.ResourceStrings.agwv(152574), result.yuvDecode.uvRowStrideMode);
            Assert.Equal(960, result.yuvDecode.uvRowStrideBytes);
        }

        [Fact]
        public void RefusesUnknownFormatNewerVersionAndConflictingStrides()
        {
            string error;
            PixelScopeParameterProfile foreign = NewProfile(4);
            // A format name other than the expected one is refused with a null result and a
            // message.
            foreign.format = "other";
            Assert.Null(ProfileNormalizer.NormalizeProfile(foreign, out error));
            Assert.False(string.IsNullOrEmpty(error));

            // Version 5 is newer than 4, the highest version the normalizer produces.
            Assert.Null(ProfileNormalizer.NormalizeProfile(NewProfile(5), out error));
            Assert.False(string.IsNullOrEmpty(error));

            PixelScopeParameterProfile conflicting = NewProfile(3);
            string explicitMode = (string)Resources2.ResourceStrings.agwv(152574);
            conflicting.yuvDecode = new YuvDecodeProfile
            {
                format = 2,
                uRowStrideMode = explicitMode,
                uRowStrideBytes = 960,
                vRowStrideMode = explicitMode,
                vRowStrideBytes = 1024
            };
            // Both planes are explicit but give 960 and 1024 bytes, which cannot become one shared
            // UV stride.
            Assert.Null(ProfileNormalizer.NormalizeProfile(conflicting, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
