using App.Docking5;
using Imaging9;
using Xunit;

namespace Tests.ImageSources
{
    public class YuvLayoutTests
    {
        [Fact]
        public void FrameLayoutFollowsFormatAndStrides()
        {
            AnimatedImagePanel.DeviceState state = new AnimatedImagePanel.DeviceState { Width = 4, Height = 2, Format = 1 };
            // I420 4x2: 8 lumas, then 2x1 U and V planes.
            Assert.True(ImageInfo.TryParseHeader(state, out ImageInfo info, out string error), error);
            Assert.Equal(12, info.GetMiddle());
            Assert.Equal(8, info.GetTrail());
            Assert.Equal(10, info.GetInner());

            // A padded luma stride moves the chroma planes; a stride shorter than a row fails.
            state.YRowStride = 6;
            Assert.True(ImageInfo.TryParseHeader(state, out info, out error), error);
            Assert.Equal(16, info.GetMiddle());
            Assert.Equal(12, info.GetTrail());
            state.YRowStride = 3;
            Assert.False(ImageInfo.TryParseHeader(state, out info, out error));

            // Packed YUYV 4x2: 8 bytes a row; luma only: 4; an unknown format fails.
            state = new AnimatedImagePanel.DeviceState { Width = 4, Height = 2, Format = 5 };
            Assert.True(ImageInfo.TryParseHeader(state, out info, out error), error);
            Assert.Equal(16, info.GetMiddle());
            state.Format = 0;
            Assert.True(ImageInfo.TryParseHeader(state, out info, out error), error);
            Assert.Equal(8, info.GetMiddle());
            state.Format = 12;
            Assert.False(ImageInfo.TryParseHeader(state, out info, out error));
        }
    }
}
