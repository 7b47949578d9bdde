/*
 * Holds one image frame as plain mutable state: the pixel bytes plus the size, depth, name,
 * compression and layout values that describe them. FrameReader.TryReadFrame creates one per
 * successful read and fills kind, frame index, width, height, bit depth, name, pixel data and
 * compression. The palette, stride, storage format, channels, planes, comment and planar fields
 * keep their defaults unless a caller sets them.
 */
namespace App.Reporting2
{
    public sealed partial class ImageBuffer
    {
        #region section: Fields

        private hp.ImageKind kind;
        private int   frameIndex;
        private int   width;
        private int   height;
        private int   bitDepth;
        private string name;
        /// <summary>
        /// Holds whatever array reference SetPixelData receives. FrameReader passes its read buffer
        /// here, so a buffer the caller reuses also changes the pixels of frames read earlier.
        /// </summary>
        private byte[] pixelData;
        private ushort[] palette;
        private string compression;
        private int   stride;
        private string storageFormat;
        private int   channels;
        private int   planes;
        private string comment;
        private bool  planar;

        #endregion


        #region section: Properties

        public hp.ImageKind Kind { get => kind; set => kind = value; }
        public int GetFrameIndex() { return frameIndex; }
        /// <summary>
        /// There is no range check here; FrameReader clamps the index before it stores it.
        /// </summary>
        public void SetFrameIndex(int value) { frameIndex = value; }
        public int Width { get => width; set => width = value; }
        public int Height { get => height; set => height = value; }
        public int BitDepth { get => bitDepth; set => bitDepth = value; }
        public string GetName() { return name; }   
        public void SetName(string value) { name = value; }
        public byte[] GetPixelData() { return pixelData; }
        public void SetPixelData(byte[] value) { pixelData = value; }
        public ushort[] GetPalette() { return palette; }
        public void SetPalette(ushort[] value) { palette = value; }
        public string GetCompression() { return compression; }
        public void SetCompression(string value) { compression = value; }
        public int Stride { get => stride; set => stride = value; }
        public string StorageFormat { get => storageFormat; set => storageFormat = value; }
        public int GetChannels() { return channels; }
        public void SetChannels(int value) { channels = value; }
        public int GetPlanes() { return planes; }
        public void SetPlanes(int value) { planes = value; }
        public string GetComment() { return comment; }
        public void SetComment(string value) { comment = value; }
        public bool Planar { get => planar; set => planar = value; }

        #endregion


        #region section: Constructors

        public ImageBuffer()
        {
            // The tracing bootstrap runs before the afpg hook, which receives the new instance.
            // That hook's body is empty, so construction has no other effect.
            InitializeTracing();
            afpg(this);
        }
        #endregion


        #region section: Methods

        internal static void InitializeTracing()
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        internal static void afpg(object buffer)
        {
        }
        #endregion
    }
}
