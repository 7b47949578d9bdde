/*
 * Validates a decode request and turns it into an immutable description of a raw pixel buffer's
 * geometry. TryCreate checks the request fields and gets the effective storage format from
 * FilterPanel.GetEffectiveDepth. It then asks TryGetRowBytes for the minimum row size, chooses the
 * stride and computes the total byte count. Only after every check passes does it build an
 * instance through the private constructor. On any failure it returns false with a resource-string
 * message from GetMessage and leaves the header null.
 */
using System;
using Diagnostics2;
using ImageFilters2;
using Rendering5;
using Resources2;

namespace Imaging7
{
    /// <summary>
    /// Describes the geometry of a raw binary pixel buffer: dimensions, depth, stride,
    /// and how the data is stored.
    /// Immutable after construction.
    /// </summary>
    public sealed partial class ImageHeader
    {
        /// <summary>Width in pixels.</summary>
        public int Width { get; private set; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; private set; }

        /// <summary>
        /// Taken from request.RawWidth, which TryCreate restricts to the range 1 to 32.
        /// </summary>
        public int BitDepth { get; private set; }

        /// <summary>
        /// Stride times Height, checked to fit in an int; for example, a stride of 1280 with a
        /// height of 720 gives 921600.
        /// </summary>
        private int _byteCount;

        /// <summary>Total bytes of pixel data (stride times height).</summary>
        public int GetByteCount()
        {
            return _byteCount;
        }

        /// <summary>Bytes from the start of one row to the start of the next.</summary>
        public int Stride { get; private set; }

        /// <summary>
        /// Taken from request.CropX, with negative values clamped to zero.
        /// </summary>
        private int _paletteSize;

        public int GetPaletteSize()
        {
            return _paletteSize;
        }

        private int _flags;

        public int GetFlags()
        {
            return _flags;
        }

        private int _options;

        public int GetOptions()
        {
            return _options;
        }

        /// <summary>The storage format the pixel data is encoded in.</summary>
        public FilterPanel.BayerPattern StorageFormat { get; private set; }

        private MatchMode _sourceInfo;

        public MatchMode GetSourceInfo()
        {
            return _sourceInfo;
        }

        public string Describe()
        {
            // Resource text followed by the storage format's enum name.
            return GetMessage(263514) + StorageFormat.ToString();
        }

        /// <summary>
        /// Private, so TryCreate is the only way to get an instance; Bootstrapper.Initialize runs
        /// before OnCreated.
        /// </summary>
        private ImageHeader()
        {
            Bootstrapper.Initialize();
            OnCreated(this);
        }

        public static bool TryCreate(FilterPanel.DecodeRequest request, MatchMode sourceInfo, out ImageHeader header, out string errorMessage)
        {
            header = null;
            errorMessage = null;

            // RawHeight becomes Width and TopMargin becomes Height, so both must be positive; zero
            // is rejected.
            if (request.RawHeight <= 0 || request.TopMargin <= 0)
            {
                errorMessage = GetMessage(263526);
                return false;
            }

            if (request.RawWidth <= 0 || request.RawWidth > 32)
            {
                errorMessage = GetMessage(263606);
                return false;
            }

            if (request.LeftMargin < 0)
            {
                errorMessage = GetMessage(263660);
                return false;
            }

            // The format chosen here drives the row-size calculation and is stored on the header.
            FilterPanel.BayerPattern format = FilterPanel.GetEffectiveDepth(request);

            int minStride;
            if (!TryGetRowBytes(request.RawHeight, request.RawWidth, format, out minStride, out errorMessage))
            {
                return false;
            }

            // A LeftMargin of zero means rows are packed tightly at minStride. A positive value is
            // an explicit stride that may add padding but must cover a full row. For example,
            // width 100 in Mono16 gives a minStride of 200, so 256 is accepted and 150 is
            // rejected.
            int stride = request.LeftMargin > 0 ? request.LeftMargin : minStride;
            if (stride < minStride)
            {
                errorMessage = GetMessage(263764) + minStride.ToString() + GetMessage(263890);
                return false;
            }

            // The multiplication is done in long so that a large stride times height cannot wrap
            // before the range check.
            long byteCount = (long)stride * request.TopMargin;
            if (byteCount <= 0 || byteCount > int.MaxValue)
            {
                errorMessage = GetMessage(263898);
                return false;
            }

            // Construction happens after all validation, so no failure path ever hands out a
            // partly filled header.
            ImageHeader created = new ImageHeader();
            created.Width = request.RawHeight;
            created.Height = request.TopMargin;
            created.BitDepth = request.RawWidth;
            created._byteCount = (int)byteCount;
            created.Stride = stride;
            created._paletteSize = Math.Max(0, request.CropX);
            created._flags = request.ColorCount;
            created._options = request.BlackLevel;
            created.StorageFormat = format;
            created._sourceInfo = sourceInfo;
            header = created;
            return true;
        }

        /// <summary>
        /// Computes the minimum bytes needed for one row of width pixels in the given format;
        /// bitDepth is only consulted in the default case.
        /// </summary>
        private static bool TryGetRowBytes(int width, int bitDepth, FilterPanel.BayerPattern format, out int rowBytes, out string errorMessage)
        {
            rowBytes = 0;
            errorMessage = null;

            long bytes;
            switch (format)
            {
                case FilterPanel.BayerPattern.Mono8:
                    bytes = width;
                    break;
                case FilterPanel.BayerPattern.Mono16:
                    bytes = width * 2L;
                    break;
                case FilterPanel.BayerPattern.Mono32:
                    bytes = width * 4L;
                    break;
                case FilterPanel.BayerPattern.Packed10:
                case FilterPanel.BayerPattern.Packed10Msb:
                    // Packed formats round the bit total up to whole bytes; width 5 at 10 bits is
                    // 50 bits, and (50 + 7) / 8 gives 7 bytes.
                    bytes = (width * 10L + 7L) / 8L;
                    break;
                case FilterPanel.BayerPattern.Packed12:
                case FilterPanel.BayerPattern.Packed12Msb:
                    bytes = (width * 12L + 7L) / 8L;
                    break;
                case FilterPanel.BayerPattern.Packed14:
                    bytes = (width * 14L + 7L) / 8L;
                    break;
                default:
                    // Other formats defer to FilterPanel.GetBytesPerPixel; a non-positive result
                    // means the format is unsupported, and the error names it.
                    int bytesPerPixel = FilterPanel.GetBytesPerPixel(format, bitDepth);
                    if (bytesPerPixel <= 0)
                    {
                        errorMessage = GetMessage(262560) + format.ToString();
                        return false;
                    }
                    bytes = (long)width * bytesPerPixel;
                    break;
            }

            // Rejects a non-positive row size or one too large for the int stored in rowBytes.
            if (bytes <= 0 || bytes > int.MaxValue)
            {
                errorMessage = GetMessage(263994);
                return false;
            }

            rowBytes = (int)bytes;
            return true;
        }

        private static string GetMessage(int id)
        {
            // Looks up message text by numeric id from ResourceStrings.
            return (string)ResourceStrings.GetString(id);
        }

        private static void OnCreated(object header)
        {
        }
    }
}
