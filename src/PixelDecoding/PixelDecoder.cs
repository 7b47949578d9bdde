using System;
using App.Reporting2;
using ImageFilters2;
using Resources2;

namespace PixelDecoding
{
    /// <summary>
    /// Unpacks the samples of a raw frame into one ushort a pixel, rows top-down, from the bytes its
    /// storage format names: 8, 16 or 32 bits a sample (little-endian), or 10, 12 and 14 bits packed
    /// with the least significant bit first (most significant first for the Msb formats). Each row
    /// starts at a multiple of the frame's stride.
    /// </summary>
    internal static class PixelDecoder
    {
        public static bool TryDecode(object source, out ushort[] samples, out string error)
        {
            return TryDecodeInto((ImageBuffer)source, null, out samples, out error);
        }

        /// <summary>
        /// The given buffer receives the samples when it holds a whole frame; otherwise a new array
        /// does.
        /// </summary>
        public static bool TryDecodeInto(ImageBuffer frame, ushort[] buffer, out ushort[] samples, out string error)
        {
            samples = null;
            error = null;
            if (frame == null || frame.GetPixelData() == null)
            {
                error = ResourceStrings.agwv(260214);
                return false;
            }
            int width = frame.Width;
            int height = frame.Height;
            if (width <= 0 || height <= 0)
            {
                error = ResourceStrings.agwv(260286);
                return false;
            }
            FilterPanel.BayerPattern format;
            // An unset or unknown storage format follows the bit depth, as FilterPanel does.
            if (string.IsNullOrEmpty(frame.StorageFormat) || !Enum.TryParse(frame.StorageFormat, true, out format) || format == 0)
                format = FilterPanel.ToDepthClass(frame.BitDepth);
            int bits = GetSampleBits(format, frame.BitDepth);
            if (bits <= 0)
            {
                error = ResourceStrings.agwv(262560) + format.ToString();
                return false;
            }
            bool msbFirst = format == FilterPanel.BayerPattern.Packed10Msb || format == FilterPanel.BayerPattern.Packed12Msb;
            long rowBytes = ((long)width * bits + 7) / 8;
            long stride = frame.Stride > 0 ? frame.Stride : rowBytes;
            byte[] data = frame.GetPixelData();
            if (stride * (height - 1) + rowBytes > data.Length)
            {
                error = ResourceStrings.agwv(264730);
                return false;
            }

            int count = width * height;
            samples = buffer != null && buffer.Length >= count ? buffer : new ushort[count];
            for (int row = 0; row < height; row++)
            {
                int offset = (int)(row * stride);
                int target = row * width;
                for (int col = 0; col < width; col++)
                {
                    switch (bits)
                    {
                        case 8:
                            samples[target + col] = data[offset + col];
                            break;
                        case 16:
                            samples[target + col] = (ushort)(data[offset + col * 2] | data[offset + col * 2 + 1] << 8);
                            break;
                        case 32:
                            int at = offset + col * 4;
                            uint value = (uint)(data[at] | data[at + 1] << 8 | data[at + 2] << 16) | (uint)data[at + 3] << 24;
                            samples[target + col] = (ushort)Math.Min(65535u, value);
                            break;
                        default:
                            samples[target + col] = ReadPacked(data, offset, (int)rowBytes, (long)col * bits, bits, msbFirst);
                            break;
                    }
                }
            }
            return true;
        }

        private static int GetSampleBits(FilterPanel.BayerPattern format, int bitDepth)
        {
            if (format == FilterPanel.BayerPattern.Packed10 || format == FilterPanel.BayerPattern.Packed10Msb)
                return 10;
            if (format == FilterPanel.BayerPattern.Packed12 || format == FilterPanel.BayerPattern.Packed12Msb)
                return 12;
            if (format == FilterPanel.BayerPattern.Packed14)
                return 14;
            if (format == FilterPanel.BayerPattern.Mono8)
                return 8;
            if (format == FilterPanel.BayerPattern.Mono16)
                return 16;
            if (format == FilterPanel.BayerPattern.Mono32)
                return 32;
            return FilterPanel.GetBytesPerPixel(format, bitDepth) * 8;
        }

        /// <summary>
        /// Reads one sample of the given width from a row's bit stream; bytes past the row read as 0.
        /// For example 12 bits least significant first: bytes 0x21 0x43 0x65 hold 0x321 and 0x654.
        /// </summary>
        private static ushort ReadPacked(byte[] data, int rowOffset, int rowBytes, long bitPosition, int bits, bool msbFirst)
        {
            int first = (int)(bitPosition >> 3);
            int shift = (int)(bitPosition & 7);
            uint window = 0;
            for (int i = 0; i < 3; i++)
            {
                uint b = first + i < rowBytes ? data[rowOffset + first + i] : 0u;
                window |= msbFirst ? b << (16 - 8 * i) : b << (8 * i);
            }
            uint mask = (1u << bits) - 1u;
            return (ushort)(msbFirst ? window >> (24 - shift - bits) & mask : window >> shift & mask);
        }
    }
}
