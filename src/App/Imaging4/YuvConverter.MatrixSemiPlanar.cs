using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
	/// <summary>
	/// Provides the color conversion from semi-planar YUV images to 24-bit BGR images.
	/// </summary>
	internal partial class YuvConverter
	{
		/// <summary>
		/// Color conversion using a 422 semi-planar image (a luma plane followed by interleaved
		/// U/V samples, one pair for every two pixels of each row).
		/// </summary>
		/// <param name="srcData">A pointer to the input buffer in memory.</param>
		/// <param name="coefficients">The color conversion matrix in fixed point (scaled by 1024).</param>
		/// <param name="width">The width in pixel of the destination RGB bitmap.</param>
		/// <param name="height">The height in pixel of the destination RGB bitmap.</param>
		/// <param name="outStride">The row stride in bytes of the destination image.</param>
		/// <param name="outBuffer">A pointer to the output buffer in memory; allocated when zero.</param>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeRowsForward(System.IntPtr srcData, object coefficients, int width, 
		int height, int outStride, ref System.IntPtr outBuffer)
		{
			byte* source;
			byte* dest;

			// When allocating, the buffer is sized height * outStride, so outStride must be at
			// least width * 3 bytes.
			if (IsSamePointer(outBuffer, IntPtr.Zero))
				outBuffer = AllocateBuffer(height * outStride);

			source = (byte*)srcData.ToPointer();
			dest = (byte*)outBuffer.ToPointer();

			int lumaSize = width * height;
			int u = 0;
			int v = 0;
			// The matrix is copied into a flat array once per call, so the per-pixel code indexes
			// it as row * 3 + column.
			int[] matrix = ReadMatrix(coefficients);

			// Each row computes its own source and destination offsets, so the order in which rows
			// are visited does not change the result.
			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				// In 4:2:2 each row has one U/V pair per two pixels, so its chroma takes width
				// bytes, starting right after the luma plane.
				int chromaIndex = lumaSize + row * width;
				int destIndex = row * outStride;
				int column = 0;

				for (; column + 1 < width; column += 2, lumaIndex += 2)
				{
					int y0 = source[lumaIndex];
					int y1 = source[lumaIndex + 1];
					u = source[chromaIndex++] - 128;
					v = source[chromaIndex++] - 128;
					WritePixel(dest, ref destIndex, matrix, y0, u, v);
					WritePixel(dest, ref destIndex, matrix, y1, u, v);
				}

				for (; column < width; column++, lumaIndex++)
				{
					int y0 = source[lumaIndex];
					// This only runs for the last pixel when width is odd. That column is even, so
					// it reads its own U/V pair.
					if ((column & 1) == 0)
					{
						u = source[chromaIndex++] - 128;
						v = source[chromaIndex++] - 128;
					}
					WritePixel(dest, ref destIndex, matrix, y0, u, v);
				}
			}
		}
		
		/// <summary>
		/// Color conversion using a 420 semi-planar image (a luma plane followed by interleaved
		/// U/V samples shared by two rows and two columns).
		/// </summary>
		/// <param name="srcData">A pointer to the input buffer in memory.</param>
		/// <param name="coefficients">The color conversion matrix in fixed point (scaled by 1024).</param>
		/// <param name="width">The width in pixel of the destination RGB bitmap.</param>
		/// <param name="height">The height in pixel of the destination RGB bitmap.</param>
		/// <param name="outStride">The row stride in bytes of the destination image.</param>
		/// <param name="outBuffer">A pointer to the output buffer in memory; allocated when zero.</param>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public static unsafe void DecodeRowsBackward(System.IntPtr srcData, object coefficients, int width, 
		int height, int outStride, ref System.IntPtr outBuffer)
		{
			byte* dest;
			byte* source;

			if (IsSamePointer(outBuffer, IntPtr.Zero))
				outBuffer = AllocateBuffer(height * outStride);

			source = (byte*)srcData.ToPointer();
			dest = (byte*)outBuffer.ToPointer();

			int lumaSize = width * height;
			int u = 0;
			int v = 0;
			int[] matrix = ReadMatrix(coefficients);

			for (int row = height - 1; row >= 0; row--)
			{
				int lumaIndex = row * width;
				// In 4:2:0 rows 2k and 2k+1 share one chroma row of width bytes. For example, rows
				// 6 and 7 both read from lumaSize + 3 * width.
				int chromaIndex = lumaSize + (row >> 1) * width;
				int destIndex = row * outStride;
				int column = 0;

				for (; column + 1 < width; column += 2, lumaIndex += 2)
				{
					int y0 = source[lumaIndex];
					int y1 = source[lumaIndex + 1];
					u = source[chromaIndex++] - 128;
					v = source[chromaIndex++] - 128;
					WritePixel(dest, ref destIndex, matrix, y0, u, v);
					WritePixel(dest, ref destIndex, matrix, y1, u, v);
				}

				for (; column < width; column++, lumaIndex++)
				{
					int y0 = source[lumaIndex];
					if ((column & 1) == 0)
					{
						u = source[chromaIndex++] - 128;
						v = source[chromaIndex++] - 128;
					}
					WritePixel(dest, ref destIndex, matrix, y0, u, v);
				}
			}
		}

		/// <summary>
		/// Reads the 3x3 conversion matrix row by row.
		/// </summary>
		private static int[] ReadMatrix(object coefficients)
		{
			int[] matrix = new int[9];
			for (int row = 0; row < 3; row++)
			{
				for (int column = 0; column < 3; column++)
				{
					matrix[row * 3 + column] = GetCoefficient(coefficients, row, column);
				}
			}
			return matrix;
		}

		/// <summary>
		/// Converts one pixel and writes it in blue, green, red order.
		/// </summary>
		private static unsafe void WritePixel(byte* dest, ref int index, int[] matrix, int luma, int u, int v)
		{
			// The products are scaled by 1024; Clamp adds 512 (half of 1024), so the shift rounds
			// to the nearest value instead of truncating.
			int r = Clamp(matrix[0] * luma + matrix[1] * u + matrix[2] * v);
			int g = Clamp(matrix[3] * luma + matrix[4] * u + matrix[5] * v);
			int b = Clamp(matrix[6] * luma + matrix[7] * u + matrix[8] * v);

			// The shift undoes the 1024 scaling of the coefficients, and bytes go out as blue,
			// green, red for 24-bit BGR.
			dest[index++] = (byte)(b >> 10);
			dest[index++] = (byte)(g >> 10);
			dest[index++] = (byte)(r >> 10);
		}

	}
}
