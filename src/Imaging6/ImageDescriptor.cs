namespace Imaging6
{
    /// <summary>
    /// The profile of a frame source: what every frame it reads looks like (kind, layout of the
    /// frames in the files, size, depth, the byte size of one frame and where the data lies).
    /// </summary>
    public sealed class ImageDescriptor
    {
        private Rendering5.MatchMode mode;
        private string name;
        private int channels;
        private string description;
        private int offset;
        private int alignment;
        private string encoding;

        public hp.ImageKind Kind { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BitDepth { get; set; }
        public int Stride { get; set; }
        public string StorageFormat { get; set; }
        public bool Planar { get; set; }

        public Rendering5.MatchMode GetMode() { return mode; }
        public void SetMode(Rendering5.MatchMode value) { mode = value; }
        public string GetName() { return name; }
        public void SetName(string value) { name = value; }
        /// <summary>The byte size of one frame.</summary>
        public int GetChannels() { return channels; }
        public void SetChannels(int value) { channels = value; }
        public string GetDescription() { return description; }
        public void SetDescription(string value) { description = value; }
        public int GetOffset() { return offset; }
        public void SetOffset(int value) { offset = value; }
        public int GetAlignment() { return alignment; }
        public void SetAlignment(int value) { alignment = value; }
        public string GetEncoding() { return encoding; }
        public void SetEncoding(string value) { encoding = value; }
    }
}
