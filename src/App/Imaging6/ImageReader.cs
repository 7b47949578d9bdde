/*
 * Exposes frames read from a list of files as encoded image buffers whose geometry comes from a
 * supplied header. The constructor derives a decode header for the underlying file reader. It then
 * builds one descriptor that mixes header fields with the reader's profile description. Frame
 * reads have the reader fill a byte array and wrap that array in a new buffer. Dispose releases
 * the reader.
 */
using System;
using App.Reporting2;
using Diagnostics2;
using hp;
using hu;
using ImageFilters2;
using Imaging6;
using Imaging8;
using Resources2;

namespace App.Imaging6
{
    public sealed partial class ImageReader : FrameSource, IDisposable
    {
        private readonly App.Imaging5.ImageHeader header;
        private readonly ImageFileReader reader;
        private readonly ImageDescriptor descriptor;

        public ImageReader(string[] fileNames, App.Imaging5.ImageHeader header)
        {
            Bootstrapper.agzk();
            ageh(this);
            // The header is checked before any use, so the decode header and descriptor steps
            // never see null.
            if (header == null)
            {
                throw new ArgumentNullException((string)ResourceStrings.agwv(264398));
            }
            this.header = header;
            // Construction stops with InvalidOperationException if no decode header can be
            // created, so no reader is opened in that case.
            global::Imaging7.ImageHeader decodeHeader = CreateDecodeHeader(header);
            reader = new ImageFileReader(fileNames, decodeHeader);

            // Built once after the reader exists, because it reads the reader's profile; Profile
            // returns this same instance on every call.
            ImageDescriptor x = new ImageDescriptor();
            x.Kind = ImageKind.Encoded;
            x.SetMode(header.GetPalette());
            x.Width = header.Width;
            x.Height = header.Height;
            x.BitDepth = header.BitDepth;
            x.SetName(header.Describe());
            x.SetChannels(header.GetDataSize());
            x.SetDescription(reader.Profile.GetDescription());
            x.Stride = header.Stride;
            x.SetEncoding(header.GetCompression());
            x.Planar = header.Planar;
            descriptor = x;
        }

        /// <summary>
        /// Always Encoded, whatever the header holds.
        /// </summary>
        public ImageKind Kind
        {
            get
            {
                return ImageKind.Encoded;
            }
        }

        public int FrameCount
        {
            get { return reader.FrameCount; }
        }

        /// <summary>
        /// Equals the size the single-argument read allocates, so callers can size a reusable array
        /// from it.
        /// </summary>
        public int GetBufferSize()
        {
            return header.GetDataSize();
        }

        public string GetPath()
        {
            return reader.GetPath();
        }

        public ImageDescriptor Profile
        {
            get
            {
                return descriptor;
            }
        }

        public bool TryReadFrame(int index, out ImageBuffer frame, out string error)
        {
            // A fresh buffer of one frame's data size is allocated on every call; callers reading
            // many frames can reuse one through the overload taking a buffer instead.
            byte[] data = new byte[header.GetDataSize()];
            return TryReadFrame(index, data, out frame, out error);
        }

        /// <summary>
        /// On failure the frame is null and the error text comes from the reader; on success the
        /// filled array itself is passed to the new buffer.
        /// </summary>
        public bool TryReadFrame(int index, byte[] data, out ImageBuffer frame, out string error)
        {
            ImageBuffer source;
            if (!reader.TryReadFrame(index, data, out source, out error))
            {
                frame = null;
                return false;
            }

            // Width, height, depth, stride and layout come from the header, not the reader's
            // buffer; only the compression is taken from the reader's buffer.
            ImageBuffer by = new ImageBuffer();
            by.Kind = ImageKind.Encoded;
            by.SetFrameIndex(index);
            by.Width = header.Width;
            by.Height = header.Height;
            by.BitDepth = header.BitDepth;
            by.SetName(header.Describe());
            by.SetPixelData(data);
            by.SetCompression(source.GetCompression());
            by.Stride = header.Stride;
            by.SetComment(header.GetCompression());
            by.Planar = header.Planar;
            frame = by;
            return true;
        }

        /// <summary>
        /// Only the reader is released; the descriptor stays readable.
        /// </summary>
        public void Dispose()
        {
            reader.Dispose();
        }

        private static void ageh(object reader)
        {
        }

        /// <summary>
        /// The request uses the header's data size and palette; every other field is fixed.
        /// Creation failure becomes an InvalidOperationException carrying the error text.
        /// </summary>
        private static global::Imaging7.ImageHeader CreateDecodeHeader(App.Imaging5.ImageHeader header)
        {
            FilterPanel.DecodeRequest request = default(FilterPanel.DecodeRequest);
            request.RawHeight = header.GetDataSize();
            request.TopMargin = 1;
            request.RawWidth = 8;
            request.Pattern = FilterPanel.BayerPattern.Mono8;
            request.CropX = 0;
            request.ColorCount = 0;
            request.BlackLevel = 0;

            global::Imaging7.ImageHeader result;
            string error;
            if (global::Imaging7.ImageHeader.TryCreate(request, header.GetPalette(), out result, out error))
            {
                return result;
            }
            throw new InvalidOperationException(error);
        }
    }
}
