using App.Reporting2;
using Video.Pipeline;
using Xunit;

namespace Tests.Playback
{
    public class FramePipelineTests
    {
        private static int Take(FramePipeline pipeline, int index)
        {
            Assert.True(pipeline.TryTakeFrame(index, out ImageBuffer frame, out string message), message);
            Assert.Equal(index, frame.GetFrameIndex());
            // Takes the value before the frame goes back to the pipeline. For CountingSource it is
            // the frame index + 1.
            int value = frame.GetPalette()[7];
            pipeline.ReturnFrame(frame, false);
            return value;
        }

        [Fact]
        public void FramesComeDecodedInOrderThenTheRunEndsAndShutsDown()
        {
            var pipeline = new FramePipeline(new CountingSource(3), new object());
            // No looping, so the run ends after the last frame.
            pipeline.Start2(0, false);
            // Only the head of the queue is handed out: asking for another index fails at once.
            Assert.False(pipeline.TryTakeFrame(2, out _, out string wrong));
            Assert.NotNull(wrong);
            Assert.Equal(1, Take(pipeline, 0));
            Assert.Equal(2, Take(pipeline, 1));
            Assert.Equal(3, Take(pipeline, 2));
            // Without looping the worker stops after the last frame.
            Assert.False(pipeline.TryTakeFrame(0, out _, out string ended));
            Assert.NotNull(ended);
            // Waits with a limit of 1000 for the worker to stop.
            Assert.True(pipeline.Shutdown(1000));
            // Once shut down it never starts again.
            pipeline.Start2(0, false);
            Assert.False(pipeline.TryTakeFrame(0, out _, out _));
        }

        [Fact]
        public void LoopingWrapsFromTheLastFrameAndAStartPastTheEndIsClamped()
        {
            var pipeline = new FramePipeline(new CountingSource(3), new object());
            // A start of 500 past three frames is clamped to the last frame, index 2, which comes
            // first.
            pipeline.Start2(500, true);
            Assert.Equal(3, Take(pipeline, 2));
            Assert.Equal(1, Take(pipeline, 0));
            Assert.Equal(2, Take(pipeline, 1));
            Assert.Equal(3, Take(pipeline, 2));
            Assert.True(pipeline.Shutdown(1000));
        }
    }
}
