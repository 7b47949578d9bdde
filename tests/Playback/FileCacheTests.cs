using System;
using System.IO;
using App.Docking5;
using Xunit;

namespace Tests.Playback
{
    public class FileCacheTests
    {
        [Fact]
        public void ReadsAreCachedByPathAndMethodUntilTheDocumentDropsThem()
        {
            string path = Path.Combine(Path.GetTempPath(), "p9-" + Guid.NewGuid().ToString("N") + ".yuv");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            AnimatedImagePanel.GetCacheStats(out int count, out long bytes);
            Assert.True(AnimatedImagePanel.TryReadCached(path, null, out byte[] plain, out string error), error);
            Assert.True(AnimatedImagePanel.TryReadCached(path, "raw", out _, out error), error);
            // Other tests may cache their own files meanwhile, so the figures are bounds.
            AnimatedImagePanel.GetCacheStats(out int cached, out long cachedBytes);
            Assert.True(cached >= count + 2 && cachedBytes >= bytes + 6);

            // A changed file still reads as cached, until closing its document drops every read of it.
            File.WriteAllBytes(path, new byte[] { 9, 9, 9, 9 });
            Assert.True(AnimatedImagePanel.TryReadCached(path, null, out byte[] again, out _));
            Assert.Same(plain, again);
            AnimatedImagePanel.RemoveMatching(path);
            Assert.True(AnimatedImagePanel.TryReadCached(path, null, out byte[] fresh, out _));
            Assert.Equal(new byte[] { 9, 9, 9, 9 }, fresh);

            // A direct read of more bytes than the file holds fails with the error.
            Assert.True(AnimatedImagePanel.TryReadFileBytes(path, 4, out byte[] direct, out error), error);
            Assert.Equal(fresh, direct);
            Assert.False(AnimatedImagePanel.TryReadFileBytes(path, 5, out direct, out error));
            Assert.NotNull(error);
            AnimatedImagePanel.RemoveMatching(path);
        }
    }
}
