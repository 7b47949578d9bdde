/*
 * Converts an 8-bit luma plane followed by interleaved U,V byte pairs into three bytes per pixel,
 * written blue, green, red. Each method allocates its output through AllocateBuffer and returns it
 * through destination. The colour math is fixed point with 20 fractional bits: samples are shifted
 * left by 20, coefficients are multiplied in, and Half is added before ToByte. Columns gives grey
 * from luma alone. Rows, Tiles and Blocks fix luma at Center and show both chroma channels, U only
 * or V only. Strided combines luma with chroma that is shared by each pair of rows.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
	internal partial class YuvConverter
	{
		private const int MaxValue = 268435455;
		private const int Half = 524288;
		/// <summary>
		/// This is 128 &lt;&lt; 20, the mid-scale luma that the chroma-only views use in place of
		/// real luma.
		/// </summary>
		private const int Center = 134217728;
		/// <summary>
		/// Each coefficient is scaled by 2^20; for example, 1470104 / 1048576 is about 1.402, the
		/// share of V added to red.
		/// </summary>
		private const int RedFromV = 1470104;
		private const int GreenFromV = 748830;
		private const int GreenFromU = 360857;
		private const int BlueFromU = 1858077;


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeFrameRows(IntPtr source, int width, int height, int stride, ref nint destination)
		{
			// Each row takes the larger of stride and width*3 bytes, so the width*3 bytes written
			// from row*stride still fit.
			destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)destination;
			int chromaBase = width * height;
			int u = 0;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				// Each output row has its own chroma row of width bytes; with width 4 and height
				// 2, row 1 reads bytes 12 to 15.
				int chromaIndex = chromaBase + row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					// One U,V pair covers two adjacent columns. Column 0 is even, so every row
					// loads its own chroma before using it.
					if ((col & 1) == 0)
					{
						u = src[chromaIndex++] - 128;
						v = src[chromaIndex++] - 128;
					}
					int luma = Center;
					int red = luma + RedFromV * v;
					int green = luma - GreenFromV * v - GreenFromU * u;
					int blue = luma + BlueFromU * u;
					// Half is 2^19, half of one 20-bit unit, and it is added before the conversion
					// to a byte.
					dst[outIndex++] = ToByte(blue + Half);
					dst[outIndex++] = ToByte(green + Half);
					dst[outIndex++] = ToByte(red + Half);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeFrameColumns(IntPtr source, int width, int height, int stride, ref nint destination)
		{
			destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)destination;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					// This puts luma on the same 20-bit scale as Center, so a sample of 255
					// becomes 255 << 20.
					int luma = src[lumaIndex++] << 20;
					byte gray = ToByte(luma + Half);
					dst[outIndex++] = gray;
					dst[outIndex++] = gray;
					dst[outIndex++] = gray;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeFrameTiles(IntPtr source, int width, int height, int stride, ref nint destination)
		{
			destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)destination;
			int chromaBase = width * height;
			int u = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int chromaIndex = chromaBase + row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					if ((col & 1) == 0)
					{
						u = src[chromaIndex++] - 128;
						// The V byte is skipped so that the next even column lands on the next U.
						chromaIndex++;
					}
					int luma = Center;
					int red = luma;
					int green = luma - GreenFromU * u;
					int blue = luma + BlueFromU * u;
					dst[outIndex++] = ToByte(blue + Half);
					dst[outIndex++] = ToByte(green + Half);
					dst[outIndex++] = ToByte(red + Half);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeFrameBlocks(IntPtr source, int width, int height, int stride, ref nint destination)
		{
			destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)destination;
			int chromaBase = width * height;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int chromaIndex = chromaBase + row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					if ((col & 1) == 0)
					{
						// The U byte is skipped so that V is read from the second byte of the
						// pair.
						chromaIndex++;
						v = src[chromaIndex++] - 128;
					}
					int luma = Center;
					int red = luma + RedFromV * v;
					int green = luma - GreenFromV * v;
					int blue = luma;
					dst[outIndex++] = ToByte(blue + Half);
					dst[outIndex++] = ToByte(green + Half);
					dst[outIndex++] = ToByte(red + Half);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeFrameStrided(IntPtr source, int width, int height, int stride, ref nint destination)
		{
			destination = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)destination;
			int chromaBase = width * height;
			int u = 0;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				// The chroma plane has half as many rows, so rows 4 and 5 both read chroma row 2,
				// starting at chromaBase + 2*width.
				int chromaIndex = chromaBase + (row >> 1) * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++)
				{
					int lumaSample = src[lumaIndex++];
					if ((col & 1) == 0)
					{
						u = src[chromaIndex++] - 128;
						v = src[chromaIndex++] - 128;
					}
					int luma = lumaSample << 20;
					int red = luma + RedFromV * v;
					int green = luma - GreenFromV * v - GreenFromU * u;
					int blue = luma + BlueFromU * u;
					dst[outIndex++] = ToByte(blue + Half);
					dst[outIndex++] = ToByte(green + Half);
					dst[outIndex++] = ToByte(red + Half);
				}
			}
		}
	}
}
