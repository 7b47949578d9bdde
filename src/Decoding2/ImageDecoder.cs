namespace Decoding2
{
    /// <summary>A raw YUV input: fixed-size frames read by index into the caller's buffer.</summary>
    public interface ImageDecoder : System.IDisposable
    {
        int FrameCount { get; }
        /// <summary>The byte size of one frame.</summary>
        int GetBufferSize();
        /// <summary>The file (or the first file) the frames come from.</summary>
        string GetPath();
        bool TryRead(int index, byte[] buffer, out string error);
    }
}
