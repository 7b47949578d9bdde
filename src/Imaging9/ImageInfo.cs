using App.Docking5;
using Resources2;

namespace Imaging9
{
    /// <summary>
    /// The memory layout of one raw YUV frame of the given size and format (the YUV panel's format
    /// index 0 to 11: Y8, I420, YV12, NV12, NV21, YUYV, YVYU, UYVY, I422, YV16, NV16, I444): the
    /// byte size of the frame and, for each plane, where it starts, its row stride, the bytes of a
    /// row and the number of rows. A positive row stride in the state replaces the packed one; a
    /// state with all strides zero gives the packed layout.
    /// </summary>
    public sealed class ImageInfo
    {
        private int frameSize;
        private int lumaOffset;
        private int lumaStride;
        private int lumaRowBytes;
        private int lumaRows;
        private bool hasChromaPlane;
        private int chromaOffset;
        private int chromaStride;
        private int chromaRowBytes;
        private int chromaRows;
        private bool hasTwoPlanes;
        private int uOffset;
        private int uStride;
        private int uRowBytes;
        private int vOffset;
        private int vStride;
        private int vRowBytes;

        private ImageInfo()
        {
        }

        /// <summary>The byte size of one frame.</summary>
        public int GetMiddle() { return frameSize; }
        /// <summary>Offset of the luma (or packed) plane.</summary>
        public int GetEnd() { return lumaOffset; }
        /// <summary>Row stride of the luma (or packed) plane.</summary>
        public int GetOuter() { return lumaStride; }
        public int GetMark() { return lumaRowBytes; }
        public int GetRank() { return lumaRows; }
        /// <summary>Whether an interleaved chroma plane follows the luma plane.</summary>
        public bool GetIsPending() { return hasChromaPlane; }
        public int GetLead() { return chromaOffset; }
        /// <summary>Row stride of the interleaved chroma plane.</summary>
        public int GetSpan() { return chromaStride; }
        public int GetCursor() { return chromaRowBytes; }
        /// <summary>Rows of every chroma plane.</summary>
        public int GetBound() { return chromaRows; }
        /// <summary>Whether two separate chroma planes follow the luma plane.</summary>
        public bool GetIsClosed() { return hasTwoPlanes; }
        public int GetTrail() { return uOffset; }
        /// <summary>Row stride of the first separate chroma plane.</summary>
        public int GetBaseValue() { return uStride; }
        public int GetIndex() { return uRowBytes; }
        public int GetInner() { return vOffset; }
        /// <summary>Row stride of the second separate chroma plane.</summary>
        public int GetLimit() { return vStride; }
        public int GetAnchor() { return vRowBytes; }

        public static bool TryParseHeader(AnimatedImagePanel.DeviceState state, out ImageInfo info, out string error)
        {
            info = null;
            error = null;
            if (state.Width <= 0 || state.Height <= 0)
            {
                error = ResourceStrings.agwv(264094);
                return false;
            }
            long width = state.Width;
            long height = state.Height;
            long halfWidth = (width + 1) / 2;
            long halfHeight = (height + 1) / 2;
            long lumaRowBytes;
            long chromaRowBytes = 0;
            long chromaRows = 0;
            bool interleaved = false;
            bool planar = false;
            switch (state.Format)
            {
                case 0:
                    // Luma only.
                    lumaRowBytes = width;
                    break;
                case 5:
                case 6:
                case 7:
                    // Packed 4:2:2 (YUYV, YVYU, UYVY): two pixels in four bytes, one plane.
                    lumaRowBytes = width * 2;
                    break;
                case 1:
                case 2:
                    // Planar 4:2:0 (I420, YV12).
                    lumaRowBytes = width;
                    planar = true;
                    chromaRowBytes = halfWidth;
                    chromaRows = halfHeight;
                    break;
                case 3:
                case 4:
                    // Semi-planar 4:2:0 (NV12, NV21).
                    lumaRowBytes = width;
                    interleaved = true;
                    chromaRowBytes = halfWidth * 2;
                    chromaRows = halfHeight;
                    break;
                case 8:
                case 9:
                    // Planar 4:2:2 (I422, YV16).
                    lumaRowBytes = width;
                    planar = true;
                    chromaRowBytes = halfWidth;
                    chromaRows = height;
                    break;
                case 10:
                    // Semi-planar 4:2:2 (NV16).
                    lumaRowBytes = width;
                    interleaved = true;
                    chromaRowBytes = halfWidth * 2;
                    chromaRows = height;
                    break;
                case 11:
                    // Planar 4:4:4.
                    lumaRowBytes = width;
                    planar = true;
                    chromaRowBytes = width;
                    chromaRows = height;
                    break;
                default:
                    error = ResourceStrings.agwv(258786) + state.Format.ToString();
                    return false;
            }

            long lumaStride = state.YRowStride > 0 ? state.YRowStride : lumaRowBytes;
            long chromaStride = interleaved ? (state.UvRowStride > 0 ? state.UvRowStride : chromaRowBytes) : 0;
            long uStride = planar ? (state.ChromaRowStride > 0 ? state.ChromaRowStride : chromaRowBytes) : 0;
            long vStride = planar ? (state.VRowStride > 0 ? state.VRowStride : chromaRowBytes) : 0;
            // A given stride may pad the rows but never cut them short.
            if (lumaStride < lumaRowBytes || (interleaved && chromaStride < chromaRowBytes)
                || (planar && (uStride < chromaRowBytes || vStride < chromaRowBytes)))
            {
                error = ResourceStrings.agwv(264228);
                return false;
            }

            long chromaOffset = lumaStride * height;
            long uOffset = chromaOffset;
            long vOffset = uOffset + uStride * chromaRows;
            long size = chromaOffset + chromaStride * chromaRows + (uStride + vStride) * chromaRows;
            if (size <= 0 || size > int.MaxValue)
            {
                error = ResourceStrings.agwv(264302);
                return false;
            }

            ImageInfo result = new ImageInfo();
            result.frameSize = (int)size;
            result.lumaOffset = 0;
            result.lumaStride = (int)lumaStride;
            result.lumaRowBytes = (int)lumaRowBytes;
            result.lumaRows = (int)height;
            result.hasChromaPlane = interleaved;
            result.hasTwoPlanes = planar;
            result.chromaRows = (int)chromaRows;
            if (interleaved)
            {
                result.chromaOffset = (int)chromaOffset;
                result.chromaStride = (int)chromaStride;
                result.chromaRowBytes = (int)chromaRowBytes;
            }
            if (planar)
            {
                result.uOffset = (int)uOffset;
                result.uStride = (int)uStride;
                result.uRowBytes = (int)chromaRowBytes;
                result.vOffset = (int)vOffset;
                result.vStride = (int)vStride;
                result.vRowBytes = (int)chromaRowBytes;
            }
            info = result;
            return true;
        }
    }
}
