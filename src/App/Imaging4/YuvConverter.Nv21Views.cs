/*
 * Converts a frame into packed three-byte pixels and returns them through the ref output, in a new
 * buffer from AllocateBuffer. The frame is a luma plane followed by interleaved two-byte chroma
 * pairs. Every method walks rows from last to first, and one chroma row serves two luma rows while
 * one chroma pair serves two columns. Colour terms are scaled by 2^20 in fixed point before
 * ToByte. The variants differ in which pair bytes they read, whether they use real luma or
 * NeutralLuma, and which colour terms they keep.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
	internal partial class YuvConverter
	{


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertYuv420ToRgbRowMajor(IntPtr source, int width, int height, int stride, ref nint output)
		{
			// Row r starts at r * stride and spans width * 3 bytes, so taking the larger of the
			// two keeps the last row inside the buffer even when stride is smaller.
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output;
			// Chroma data starts right after the width * height luma bytes.
			int chromaOffset = width * height;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				// Rows 2k and 2k+1 share chroma row k, which is width bytes long; with width 4 and
				// height 2, row 1 starts at byte 8.
				int chromaIndex = chromaOffset + (row >> 1) * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					// A pair is read only on even columns, so columns 0 and 1 use bytes 8 and 9,
					// and columns 2 and 3 use bytes 10 and 11.
					if ((col & 1) == 0)
					{
						// The first pair byte is skipped and only the second is used, as v.
						chromaIndex++;
						v = src[chromaIndex++] - 128;
					}
					// Luma is never read here; NeutralLuma makes blue constant, so only red and
					// green follow chroma.
					int y = NeutralLuma;
					int r = y + 1470104 * v + Half;
					int g = y - 748830 * v + Half;
					int b = y + Half;
					// Bytes are stored blue, green, red in every method.
					dst[outIndex++] = ToByte(b);
					dst[outIndex++] = ToByte(g);
					dst[outIndex++] = ToByte(r);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertYuv420ToBgrRowMajor(IntPtr source, int width, int height, int stride, ref nint output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output;
			int chromaOffset = width * height;
			int u = 0, v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				// Luma rows are unpadded, width bytes each.
				int lumaIndex = row * width;
				int chromaIndex = chromaOffset + (row >> 1) * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					int luma = src[lumaIndex++];
					if ((col & 1) == 0)
					{
						// Subtracting 128 centres each byte, so 0..255 becomes -128..127; the
						// first pair byte is v and the second is u.
						v = src[chromaIndex++] - 128;
						u = src[chromaIndex++] - 128;
					}
					// Shifting by 20 puts luma on the same scale as the coefficient products.
					int y = luma << 20;
					int r = y + 1470104 * v + Half;
					int g = y - 748830 * v - 360857 * u + Half;
					int b = y + 1858077 * u + Half;
					dst[outIndex++] = ToByte(b);
					dst[outIndex++] = ToByte(g);
					dst[outIndex++] = ToByte(r);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertYuv420ToRgbColumnMajor(IntPtr source, int width, int height, int stride, ref nint output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output;
			int chromaOffset = width * height;
			int u = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int chromaIndex = chromaOffset + (row >> 1) * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					int luma = src[lumaIndex++];
					if ((col & 1) == 0)
					{
						// The first byte is skipped and the second is taken as u, so red carries
						// luma alone.
						chromaIndex++;
						u = src[chromaIndex++] - 128;
					}
					int y = luma << 20;
					int r = y + Half;
					int g = y - 360857 * u + Half;
					int b = y + 1858077 * u + Half;
					dst[outIndex++] = ToByte(b);
					dst[outIndex++] = ToByte(g);
					dst[outIndex++] = ToByte(r);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertYuv420ToBgrColumnMajor(IntPtr source, int width, int height, int stride, ref nint output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output;
			int chromaOffset = width * height;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int chromaIndex = chromaOffset + (row >> 1) * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					int luma = src[lumaIndex++];
					if ((col & 1) == 0)
					{
						v = src[chromaIndex++] - 128;
						// The second pair byte is skipped, so blue carries no chroma term.
						chromaIndex++;
					}
					int y = luma << 20;
					int r = y + 1470104 * v + Half;
					int g = y - 748830 * v + Half;
					int b = y + Half;
					dst[outIndex++] = ToByte(b);
					dst[outIndex++] = ToByte(g);
					dst[outIndex++] = ToByte(r);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertYuv420ToRgbChromaSwapped(IntPtr source, int width, int height, int stride, ref nint output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output;
			int chromaOffset = width * height;
			int u = 0, v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int chromaIndex = chromaOffset + (row >> 1) * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					if ((col & 1) == 0)
					{
						v = src[chromaIndex++] - 128;
						u = src[chromaIndex++] - 128;
					}
					// Luma is replaced by NeutralLuma while both chroma bytes still drive every
					// channel.
					int y = NeutralLuma;
					int r = y + 1470104 * v + Half;
					int g = y - 748830 * v - 360857 * u + Half;
					int b = y + 1858077 * u + Half;
					dst[outIndex++] = ToByte(b);
					dst[outIndex++] = ToByte(g);
					dst[outIndex++] = ToByte(r);
				}
			}
		}
	}
}
