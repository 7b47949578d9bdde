using Animation;
using App.FrameLabels;
using Xunit;

namespace Tests.Playback
{
    public class FrameLabelTests
    {
        private static AnimationClip Clip(int frames, int start, int end, bool paused)
        {
            var clip = new AnimationClip { FrameCount = frames };
            clip.SetStartIndex(start);
            clip.SetEndIndex(end);
            clip.SetPaused(paused);
            return clip;
        }

        private static string Of(int frame, int count) => frame + Resources2.ResourceStrings.agwv(124080) + count;

        [Fact]
        public void LabelShowsTheFrameNumberOfTheCountHeldInRange()
        {
            var label = FrameLabelFormatter.BuildLabel(Clip(5, 2, 3, true));
            Assert.True(label.IsEnabled());
            Assert.Equal(Of(3, 5), label.GetTitle());
            // An end index past the count shows the last frame; none falls back to start + 1.
            Assert.Equal(Of(5, 5), FrameLabelFormatter.BuildLabel(Clip(5, 0, 9, true)).GetTitle());
            Assert.Equal(Of(1, 5), FrameLabelFormatter.BuildLabel(Clip(5, 0, 0, true)).GetTitle());
            // A clip that is not stepped frame by frame, or has one frame, gets a blank hidden label.
            var hidden = FrameLabelFormatter.BuildLabel(Clip(5, 2, 3, false));
            Assert.False(hidden.IsEnabled());
            Assert.Equal(string.Empty, hidden.GetTitle());
            Assert.False(FrameLabelFormatter.BuildLabel(Clip(1, 0, 1, true)).IsEnabled());
        }
    }
}
