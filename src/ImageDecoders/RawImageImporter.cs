/*
 * Converts an ImageBuffer of raw 8- or 16-bit samples into a 24-bit GDI+ Bitmap and a parallel
 * array of packed RGB values. TryValidate and TryReadBitmap both go through TryDecode, which
 * checks the buffer's kind, data, dimensions, format string and size before it allocates anything.
 * The format string comes from the buffer's comment, or from its name when the comment is empty.
 * That string picks both the channel count and how the channels map to red, green and blue.
 * ReadPixel reads each pixel from the packed or planar layout and scales it to a byte, and it is
 * written into a locked bitmap in BGR order.
 */
using hp;
using App.Reporting2;
using App.Docking3;
using Validation;
using ir;
using Diagnostics2;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageDecoders
{
	public sealed class RawImageImporter : ValidatorBase
	{
		public override ImageKind Kind => ImageKind.BITMAP;

		public RawImageImporter()
		{
			Bootstrapper.Initialize();
		}

		/// <summary>
		/// Succeeds only when CanValidate accepts the pair and the decode passes. On success the
		/// view receives both the bitmap and the packed pixel array, and error stays null.
		/// </summary>
		public override bool TryValidate(ImageBuffer image, ImageDockContent view, out string error)
		{
			error = null;
			if (!CanValidate(image, view))
			{
				error = GetResourceString(258408);
				return false;
			}
			if (!TryDecode(image, out Bitmap bitmap, out uint[] pixels, out error))
			{
				return false;
			}
			view.SetImageWithPixelData(bitmap, pixels, true);
			return true;
		}

		public static bool TryReadBitmap(object source, out Bitmap bitmap, out string error)
		{
			// Uses the same decode path as TryValidate but discards the packed color array, for
			// callers that only need the Bitmap.
			return TryDecode(source, out bitmap, out _, out error);
		}

		private static bool TryDecode(object source, out Bitmap bitmap, out uint[] pixels, out string error)
		{
			// A null source passes this cast and is caught by the null check below. Any object
			// that is not an ImageBuffer throws InvalidCastException here instead of returning
			// false.
			ImageBuffer image = (ImageBuffer)source;
			bitmap = null;
			pixels = null;
			error = null;
			if (image == null || image.Kind != ImageKind.BITMAP)
			{
				error = GetResourceString(258512);
				return false;
			}
			if (image.GetPixelData() == null)
			{
				error = GetResourceString(258570);
				return false;
			}
			if (image.Width <= 0 || image.Height <= 0)
			{
				error = GetResourceString(258642);
				return false;
			}
			if (!TryGetFormat(image, out string format))
			{
				error = GetResourceString(258712);
				return false;
			}
			int channels = GetChannelCount(format);
			if (channels <= 0)
			{
				error = GetResourceString(258786) + format;
				return false;
			}
			// Depths up to 8 use one byte per sample and anything higher uses two, so a 12-bit
			// image sits in 16-bit slots.
			int bytesPerSample = image.BitDepth <= 8 ? 1 : 2;
			// A non-positive stride falls back to tightly packed rows. For example, width 10 with
			// 3 channels at 2 bytes gives 60 bytes per row.
			int stride = image.Stride > 0 ? image.Stride : image.Width * channels * bytesPerSample;
			if (!image.Planar && stride < image.Width * channels * bytesPerSample)
			{
				error = GetResourceString(258852);
				return false;
			}
			// Planar data stores each channel as its own width-by-height plane with no row
			// padding, so the stride is ignored. Packed data needs stride times height. Both sums
			// are computed in long so large dimensions cannot overflow int before the comparison.
			long required = image.Planar
				? (long)image.Width * (long)image.Height * channels * bytesPerSample
				: (long)stride * (long)image.Height;
			if (required > ((Array)image.GetPixelData()).Length)
			{
				error = GetResourceString(258918);
				return false;
			}
			Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
			BitmapData locked = null;
			try
			{
				Rectangle bounds = new Rectangle(0, 0, result.Width, result.Height);
				locked = result.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				int targetStride = locked.Stride;
				int length = Math.Abs(targetStride) * image.Height;
				byte[] buffer = new byte[length];
				uint[] colors = new uint[image.Width * image.Height];
				for (int row = 0; row < image.Height; row++)
				{
					// A negative target stride means a bottom-up bitmap, so row 0 goes into the
					// last scanline slot of the buffer.
					int rowOffset = targetStride >= 0
						? row * targetStride
						: (image.Height - 1 - row) * -targetStride;
					for (int column = 0; column < image.Width; column++)
					{
						int offset = rowOffset + column * 3;
						ReadPixel(image, stride, channels, bytesPerSample, column, row, format, out byte red, out byte green, out byte blue);
						buffer[offset] = blue;
						buffer[offset + 1] = green;
						buffer[offset + 2] = red;
						// Packs each pixel as 0xRRGGBB with a zero top byte, in row-major order
						// and independent of the bitmap's row padding.
						colors[row * image.Width + column] = (uint)red << 16 | (uint)green << 8 | blue;
					}
				}
				Marshal.Copy(buffer, 0, locked.Scan0, length);
				result.UnlockBits(locked);
				// Cleared so the catch block cannot unlock a second time if a later step throws.
				locked = null;
				bitmap = result;
				pixels = colors;
				return true;
			}
			catch (Exception ex)
			{
				error = GetResourceString(259036) + ex.Message;
				// On failure the bitmap is unlocked if it is still locked and then disposed, so
				// the caller's bitmap out value stays null.
				if (locked != null)
				{
					result.UnlockBits(locked);
				}
				result.Dispose();
				return false;
			}
		}

		private static bool TryGetFormat(ImageBuffer image, out string format)
		{
			format = null;
			if (image == null)
			{
				return false;
			}
			// A non-empty comment wins over the name and is used whole, upper-cased.
			if (string.IsNullOrEmpty((string)image.GetComment()))
			{
				return TryParseFormat((string)image.GetName(), out format);
			}
			format = ((string)image.GetComment()).ToUpperInvariant();
			return true;
		}

		private static bool TryParseFormat(string name, out string format)
		{
			format = null;
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}
			// Takes the text after the first colon, so "x:abc:y" yields "ABC". A name with no
			// colon is used whole.
			string[] parts = name.Split(':');
			format = parts.Length < 2 ? name : parts[1];
			format = format.ToUpperInvariant();
			return true;
		}

		private static int GetChannelCount(string format)
		{
			if (format == GetResourceString(171452) || format == GetResourceString(177008))
			{
				return 1;
			}
			if (format == GetResourceString(171408) || format == GetResourceString(171418))
			{
				return 3;
			}
			if (format == GetResourceString(171428) || format == GetResourceString(171440)
				|| format == GetResourceString(259098) || format == GetResourceString(259110))
			{
				return 4;
			}
			// Zero marks an unknown format, which TryDecode rejects with the format text appended
			// to its message.
			return 0;
		}

		private static void ReadPixel(ImageBuffer image, int stride, int channels, int bytesPerSample, int column, int row, string format, out byte red, out byte green, out byte blue)
		{
			if (image.Planar)
			{
				int planeSize = image.Width * image.Height;
				int index = row * image.Width + column;
				// Plane indices are clamped to the last existing channel. A one-channel planar
				// image reads plane 0 for all four inputs, and a three-channel one repeats plane 2
				// as the fourth.
				MapChannels(
					ReadSample(image.GetPixelData(), planeSize, bytesPerSample, index, 0, image.BitDepth),
					ReadSample(image.GetPixelData(), planeSize, bytesPerSample, index, Math.Min(1, channels - 1), image.BitDepth),
					ReadSample(image.GetPixelData(), planeSize, bytesPerSample, index, Math.Min(2, channels - 1), image.BitDepth),
					ReadSample(image.GetPixelData(), planeSize, bytesPerSample, index, Math.Min(3, channels - 1), image.BitDepth),
					format, out red, out green, out blue);
				return;
			}
			int offset = row * stride + column * channels * bytesPerSample;
			byte first = ReadPackedChannel(image.GetPixelData(), offset, bytesPerSample, image.BitDepth);
			// In packed data, missing second and third channels repeat the first, and a missing
			// fourth defaults to 255.
			byte second = channels > 1 ? ReadPackedChannel(image.GetPixelData(), offset + bytesPerSample, bytesPerSample, image.BitDepth) : first;
			byte third = channels > 2 ? ReadPackedChannel(image.GetPixelData(), offset + 2 * bytesPerSample, bytesPerSample, image.BitDepth) : first;
			byte fourth = channels > 3 ? ReadPackedChannel(image.GetPixelData(), offset + 3 * bytesPerSample, bytesPerSample, image.BitDepth) : (byte)255;
			MapChannels(first, second, third, fourth, format, out red, out green, out blue);
		}

		private static byte ReadSample(object data, int planeSize, int bytesPerSample, int index, int plane, int bitDepth)
		{
			int offset = (plane * planeSize + index) * bytesPerSample;
			return ReadPackedChannel(data, offset, bytesPerSample, bitDepth);
		}

		private static byte ReadPackedChannel(object data, int offset, int bytesPerSample, int bitDepth)
		{
			byte[] bytes = (byte[])data;
			if (bytesPerSample > 1)
			{
				// Two-byte samples are little-endian. Depths above 8 bits are shifted right by
				// bitDepth minus 8, so a 12-bit 4095 becomes 255.
				int value = bytes[offset] | bytes[offset + 1] << 8;
				if (bitDepth > 8)
				{
					return (byte)Math.Min(255, value >> Math.Max(0, bitDepth - 8));
				}
				return (byte)Math.Min(255, value);
			}
			return bytes[offset];
		}

		private static void MapChannels(byte first, byte second, byte third, byte fourth, string format, out byte red, out byte green, out byte blue)
		{
			// Single-channel formats copy the one sample into all three outputs, giving gray.
			if (format == GetResourceString(177008) || format == GetResourceString(171452))
			{
				red = first;
				green = first;
				blue = first;
				return;
			}
			if (format == GetResourceString(171418) || format == GetResourceString(171440))
			{
				// For these formats the first channel is blue and the third is red.
				red = third;
				green = second;
				blue = first;
				return;
			}
			if (format == GetResourceString(259098))
			{
				// The first channel is skipped and the remaining three are read in order.
				red = second;
				green = third;
				blue = fourth;
				return;
			}
			if (format == GetResourceString(259110))
			{
				red = fourth;
				green = third;
				blue = second;
				return;
			}
			// Formats not matched above, including any three- or four-channel ones, take the first
			// three channels as red, green and blue.
			red = first;
			green = second;
			blue = third;
		}

		private static string GetResourceString(int id)
		{
			return (string)ResourceStrings.GetString(id);
		}
	}
}
