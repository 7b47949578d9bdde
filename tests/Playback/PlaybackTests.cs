using System.Collections.Generic;
using App.Packaging;
using App.Reporting2;
using hg;
using Playback;
using Rendering2;
using Xunit;

namespace Tests.Playback
{
    [Collection("UI")]
    public class PlaybackTests
    {
        private static StackSampler Sampler(int frames, bool repeat, int rate)
        {
            var sampler = new StackSampler(new CountingSource(frames));
            sampler.GetFrameWalker().SetRepeat(repeat);
            sampler.GetFrameWalker().SetFrameRate(rate);
            return sampler;
        }

        private static int Index(Notifications.ValueChangedEventArgs e) => ((ImageBuffer)e.GetValue()).GetFrameIndex();

        [Fact]
        public void KeysStepTheFramePlayerAndWrapWhileRepeating()
        {
            var player = new FramePlayer(new CountingSource(3));
            // Goes to the last of the three frames.
            player.Complete();
            Assert.Equal(2, player.CurrentFrame());
            player.Stop();                       // next wraps to the first frame
            Assert.Equal(0, player.CurrentFrame());
            player.Rewind();                     // previous wraps to the last frame
            Assert.Equal(2, player.CurrentFrame());
            player.Play();
            Assert.Equal(0, player.CurrentFrame());
            player.SetRepeat(false);
            player.Rewind();                     // without repeat the ends hold
            Assert.Equal(0, player.CurrentFrame());
            player.SetFrameRate(1000);
            // The rate is capped: 1000 is held at 300.
            Assert.Equal(300, player.FrameRate());
        }

        [Fact]
        public void SteppingShowsTheRightFrameAndLabel()
        {
            // The 5 is what GetInterval reports below.
            using (var player = new AnimationPlayer(Sampler(3, false, 30), 5))
            {
                int shown = -1;
                player.AddFrameChangedHandler((s, e) => shown = Index(e));
                Assert.True(player.TryShowLastFrame());
                Assert.Equal(2, shown);
                Assert.True(player.TryPreviousFrame());
                Assert.Equal(1, shown);
                Assert.True(player.TryNextFrame());
                Assert.Equal(2, shown);
                Assert.True(player.TryShowFirstFrame());
                Assert.Equal(0, shown);
                // The title shows the frame index + 1 over the count.
                Assert.Equal("1" + Resources2.ResourceStrings.agwv(124080) + "3", player.GetSourceInfo().GetTitle());
                Assert.True(player.TryShowFrame(1));
                Assert.Equal("2" + Resources2.ResourceStrings.agwv(124080) + "3", player.GetSourceInfo().GetTitle());
            }
        }

        [Fact]
        public void TimedPlayFollowsTheFrameClockAndEndsUnlessRepeating()
        {
            // 10 fps: one frame every 100 ms; the ticks are given by hand.
            using (var player = new AnimationPlayer(Sampler(3, false, 10), 5))
            {
                var shown = new List<int>();
                int last = -1;
                player.AddFrameChangedHandler((s, e) => shown.Add(Index(e)));
                player.AddFrameLoadedHandler((s, e) => last = Index(e));
                player.SeekToTime(0);
                Assert.True(player.IsRunning());
                Assert.Equal(5, player.GetInterval());
                // At 0 the first frame shows; 50 is still inside its 100 ms, so the player waits.
                Assert.Equal(FrameStatus.Advanced, player.AdvanceToTime(0));
                Assert.Equal(FrameStatus.Waiting, player.AdvanceToTime(50));
                Assert.Equal(FrameStatus.Advanced, player.AdvanceToTime(100));
                // Without repeat, reaching the last frame at 200 ends the run. That frame fires
                // FrameLoaded (last = 2) but not FrameChanged, so shown stays [0, 1].
                Assert.Equal(FrameStatus.Ended, player.AdvanceToTime(200));
                Assert.False(player.IsRunning());
                Assert.Equal(FrameStatus.Stopped, player.AdvanceToTime(300));
                Assert.Equal(new[] { 0, 1 }, shown);
                Assert.Equal(2, last);
            }
            using (var player = new AnimationPlayer(Sampler(3, true, 10), 5))
            {
                var shown = new List<int>();
                player.AddFrameChangedHandler((s, e) => shown.Add(Index(e)));
                player.SeekToTime(0);
                // With repeat, times 0 to 300 show four frames, the fourth wrapping to index 0.
                for (int time = 0; time <= 300; time += 100)
                    Assert.Equal(FrameStatus.Advanced, player.AdvanceToTime(time));
                Assert.Equal(new[] { 0, 1, 2, 0 }, shown);
                Assert.True(player.IsRunning());
                // Still running, so it is stopped by hand.
                player.StopPlayback();
            }
        }
    

        [Fact]
        public void TheResolverBuildsASamplerOverTheFramesOfAYuvFile()
        {
            // Three 4x2 NV12 frames (12 bytes each); frame i has luma 10 * (i + 1).
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "p9-" + System.Guid.NewGuid().ToString("N") + ".yuv");
            var bytes = new byte[36];
            for (int frame = 0; frame < 3; frame++)
                for (int i = 0; i < 8; i++) bytes[frame * 12 + i] = (byte)(10 * (frame + 1));
            System.IO.File.WriteAllBytes(path, bytes);
            // Mode 1 is the multi-frame mode, as the panel test sees it.
            var state = new App.Docking5.AnimatedImagePanel.DeviceState { FilePath = path, FileNames = new[] { path }, Mode = 1, FrameLayout = 1, Format = 3, Width = 4, Height = 2, Scale = 1.5, FrameRate = 10, Repeat = false };
            Assert.True(App.Exporting.ResultResolver.TryResolveHandle(state, out StackSampler sampler, out string error), error);
            using (sampler)
            {
                Assert.Equal(3, sampler.GetFrameWalker().FrameCount);
                Assert.True(sampler.TryReadRecord(2, out ImageBuffer image, out error), error);
                Assert.Equal(2, image.GetFrameIndex());
                // Frame 2 has luma 10 * 3 = 30.
                Assert.Equal(30, image.GetPixelData()[0]);
            }
        }
    }
}
