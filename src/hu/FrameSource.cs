using App.Reporting2;

namespace hu
{
    /// <summary>
    /// A source of raw frames (files of Bayer or RGB frames, YUV files): its profile and the
    /// frames read one by one into buffers.
    /// </summary>
    public interface FrameSource
    {
        hp.ImageKind Kind { get; }
        int FrameCount { get; }
        /// <summary>The byte size of one frame.</summary>
        int GetBufferSize();
        /// <summary>The file the frames come from.</summary>
        string GetPath();
        Imaging6.ImageDescriptor Profile { get; }
        bool TryReadFrame(int index, out ImageBuffer frame, out string error);
        /// <summary>Reads into the caller's buffer, which becomes the frame's pixel data.</summary>
        bool TryReadFrame(int index, byte[] buffer, out ImageBuffer frame, out string error);
    }
}
