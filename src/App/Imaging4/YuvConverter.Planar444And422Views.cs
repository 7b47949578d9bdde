/*
 * Converts 8-bit YUV sample buffers into packed 3-byte-per-pixel buffers, with one static method
 * per input layout and no shared state. Each method allocates the output through AllocateBuffer
 * and stores it in the ref parameter. It then reads the source through raw pointers, from the last
 * row up and left to right. Each pixel is computed in integer fixed point with 20 fractional bits,
 * rounded, clamped and written as blue, green, red at row * stride. The first three methods read
 * full-size chroma planes; the last two read half-width chroma rows.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
	internal partial class YuvConverter
	{
		/// <summary>
		/// Expects luma, U and V planes of width * height bytes each, one after another, so the
		/// source must hold 3 * width * height bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertI420ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
		{
			// The buffer holds height rows of the larger of stride and width * 3 bytes.
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output.ToPointer();
			int planeSize = width * height;
			// Row order does not change placement, because the output offset for row r is always r
			// * stride.
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				// With width 4 and height 2, planeSize is 8, so row 1 reads U from 12 and V from
				// 20.
				int uIndex = planeSize + row * width;
				int vIndex = planeSize + planeSize + row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++, lumaIndex++)
				{
					// Moves the sample into 20-bit fixed point; 200 becomes 209715200.
					int luma = src[lumaIndex] << 20;
					int u = src[uIndex++] - 128;
					int v = src[vIndex++] - 128;
					// 524288 is half of 1 << 20, so the later shift rounds to the nearest value;
					// 200 gives 210239488, and shifting that right by 20 returns 200.
					int red = luma + 524288;
					int green = luma - 360857 * u + 524288;
					int blue = luma + 1858077 * u + 524288;
					// 268435455 is 2^28 - 1, so after the shift every channel lies in 0..255;
					// without the clamp, 300 << 20 would wrap to 44 in the byte cast.
					if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
					if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
					if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
					// Each pixel takes 3 bytes in the order blue, green, red.
					dst[outIndex++] = (byte)(blue >> 20);
					dst[outIndex++] = (byte)(green >> 20);
					dst[outIndex++] = (byte)(red >> 20);
				}
			}
		}

		/// <summary>
		/// Reads the same three full-size planes with the same indexing as ConvertI420ToRgb.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertI420ToBgr(IntPtr source, int width, int height, int stride, ref IntPtr output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output.ToPointer();
			int planeSize = width * height;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int uIndex = planeSize + row * width;
				int vIndex = planeSize + planeSize + row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++, lumaIndex++)
				{
					int luma = src[lumaIndex] << 20;
					int u = src[uIndex++] - 128;
					int v = src[vIndex++] - 128;
					int red = luma + 1470104 * v + 524288;
					int green = luma - 748830 * v + 524288;
					int blue = luma + 524288;
					if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
					if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
					if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
					dst[outIndex++] = (byte)(blue >> 20);
					dst[outIndex++] = (byte)(green >> 20);
					dst[outIndex++] = (byte)(red >> 20);
				}
			}
		}

		/// <summary>
		/// Same full-plane layout; the green channel combines both chroma terms.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertNv12ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output.ToPointer();
			int planeSize = width * height;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int uIndex = planeSize + row * width;
				int vIndex = planeSize + planeSize + row * width;
				int outIndex = row * stride;
				for (int col = 0; col < width; col++, lumaIndex++)
				{
					int lumaSample = src[lumaIndex];
					int u = src[uIndex++] - 128;
					int v = src[vIndex++] - 128;
					int luma = 134217728;
					int red = luma + 1470104 * v + 524288;
					int green = luma - 748830 * v - 360857 * u + 524288;
					int blue = luma + 1858077 * u + 524288;
					if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
					if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
					if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
					dst[outIndex++] = (byte)(blue >> 20);
					dst[outIndex++] = (byte)(green >> 20);
					dst[outIndex++] = (byte)(red >> 20);
				}
			}
		}

		/// <summary>
		/// Chroma rows are width / 2 samples wide, with the V region at planeSize and the U region
		/// at planeSize + planeSize / 2. For even width, the source holds 2 * width * height bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertNv21ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output.ToPointer();
			int planeSize = width * height;
			// Declared outside the loops so that an odd column reuses the pair fetched at the even
			// column before it.
			int u = 0;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int vIndex = planeSize + row * (width >> 1);
				int uIndex = planeSize + (planeSize >> 1) + row * (width >> 1);
				int outIndex = row * stride;
				for (int col = 0; col < width; col++, lumaIndex++)
				{
					int luma = src[lumaIndex] << 20;
					// With width 4, columns 0 and 1 share chroma sample 0, and columns 2 and 3
					// share sample 1.
					if ((col & 1) == 0)
					{
						v = src[vIndex++] - 128;
						u = src[uIndex++] - 128;
					}
					int red = luma + 1470104 * v + 524288;
					int green = luma - 748830 * v - 360857 * u + 524288;
					int blue = luma + 1858077 * u + 524288;
					if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
					if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
					if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
					dst[outIndex++] = (byte)(blue >> 20);
					dst[outIndex++] = (byte)(green >> 20);
					dst[outIndex++] = (byte)(red >> 20);
				}
			}
		}

		/// <summary>
		/// Uses the same half-width chroma indexing and even-column fetch as ConvertNv21ToRgb.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static unsafe void ConvertYuy2ToRgb(IntPtr source, int width, int height, int stride, ref IntPtr output)
		{
			output = AllocateBuffer(Math.Max(stride, width * 3) * height);
			byte* src = (byte*)source.ToPointer();
			byte* dst = (byte*)output.ToPointer();
			int planeSize = width * height;
			int u = 0;
			int v = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				int vIndex = planeSize + row * (width >> 1);
				int uIndex = planeSize + (planeSize >> 1) + row * (width >> 1);
				int outIndex = row * stride;
				for (int col = 0; col < width; col++, lumaIndex++)
				{
					int luma = src[lumaIndex] << 20;
					if ((col & 1) == 0)
					{
						v = src[vIndex++] - 128;
						u = src[uIndex++] - 128;
					}
					int red = luma + 524288;
					int green = luma + 524288;
					int blue = luma + 524288;
					if (red < 0) red = 0; else if (red > 268435455) red = 268435455;
					if (green < 0) green = 0; else if (green > 268435455) green = 268435455;
					if (blue < 0) blue = 0; else if (blue > 268435455) blue = 268435455;
					// Writes the same blue, green, red byte order as the other methods.
					dst[outIndex++] = (byte)(blue >> 20);
					dst[outIndex++] = (byte)(green >> 20);
					dst[outIndex++] = (byte)(red >> 20);
				}
			}
		}
	}
}
