using App.Reporting2;
using Video.Pipeline;
using Xunit;

namespace Tests.P9
{
    public class FramePipelineTests
    {
        /// <summary>A 4x2 8-bit video of a few frames; frame i holds the value i + 1 in every pixel.</summary>
        private sealed class CountingSource : hu.FrameSource
        {
            private readonly int frames;
            public CountingSource(int frames) { this.frames = frames; }
            public hp.ImageKind Kind => hp.ImageKind.Video;
            public int FrameCount => frames;
            public int GetBufferSize() => 8;
            public string GetPath() => "clip.raw";
            public Imaging6.ImageDescriptor Profile => null;
            public bool TryReadFrame(int index, out ImageBuffer frame, out string error) => TryReadFrame(index, new byte[8], out frame, out error);
            public bool TryReadFrame(int index, byte[] buffer, out ImageBuffer frame, out string error)
            {
                for (int i = 0; i < 8; i++) buffer[i] = (byte)(index + 1);
                frame = new ImageBuffer { Width = 4, Height = 2, BitDepth = 8, Stride = 4, Kind = hp.ImageKind.Video };
                frame.SetPixelData(buffer);
                frame.SetFrameIndex(index);
                error = null;
                return true;
            }
        }

        private static int Take(FramePipeline pipeline, int index)
        {
            Assert.True(pipeline.TryTakeFrame(index, out ImageBuffer frame, out string message), message);
            Assert.Equal(index, frame.GetFrameIndex());
            int value = frame.GetPalette()[7];
            pipeline.ReturnFrame(frame, false);
            return value;
        }

        [Fact]
        public void FramesComeDecodedInOrderThenTheRunEndsAndShutsDown()
        {
            var pipeline = new FramePipeline(new CountingSource(3), new object());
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
            Assert.True(pipeline.Shutdown(1000));
            // Once shut down it never starts again.
            pipeline.Start2(0, false);
            Assert.False(pipeline.TryTakeFrame(0, out _, out _));
        }

        [Fact]
        public void LoopingWrapsFromTheLastFrameAndAStartPastTheEndIsClamped()
        {
            var pipeline = new FramePipeline(new CountingSource(3), new object());
            pipeline.Start2(500, true);
            Assert.Equal(3, Take(pipeline, 2));
            Assert.Equal(1, Take(pipeline, 0));
            Assert.Equal(2, Take(pipeline, 1));
            Assert.Equal(3, Take(pipeline, 2));
            Assert.True(pipeline.Shutdown(1000));
        }
    }
}
