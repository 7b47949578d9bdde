using System.Collections.Generic;
using System.Drawing;
using Metrics;

namespace App.Rendering
{
    /// <summary>
    /// The statistics of an image or a region of it: where the pixels came from, how far they were
    /// processed, their layout and size, and one set of channel statistics for each channel.
    /// </summary>
    public sealed class ImageDescriptor
    {
        private readonly List<LatencyStats> channels = new List<LatencyStats>();
        private gg.ImageOptions sourceInfo;
        private Rectangle bounds;
        private gi.ChannelMode originInfo;
        private int level;
        private long length;
        private string name;
        private string description;

        public gf.SourceKind Source { get; set; }
        public gh.ProcessingStage Stage { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BitDepth { get; set; }
        public List<LatencyStats> Channels { get { return channels; } }

        /// <summary>Whole image or a region.</summary>
        public gg.ImageOptions GetSourceInfo() { return sourceInfo; }
        public void SetSourceInfo(gg.ImageOptions value) { sourceInfo = value; }
        public Rectangle GetBounds() { return bounds; }
        public void SetBounds(Rectangle value) { bounds = value; }
        public gi.ChannelMode GetOriginInfo() { return originInfo; }
        public void SetOriginInfo(gi.ChannelMode value) { originInfo = value; }
        /// <summary>The Bayer pattern index of the statistics.</summary>
        public int GetLevel() { return level; }
        public void SetLevel(int value) { level = value; }
        /// <summary>The number of pixels counted.</summary>
        public long GetLength() { return length; }
        public void SetLength(long value) { length = value; }
        public string GetName() { return name; }
        public void SetName(string value) { name = value; }
        public string GetDescription() { return description; }
        public void SetDescription(string value) { description = value; }
    }
}
