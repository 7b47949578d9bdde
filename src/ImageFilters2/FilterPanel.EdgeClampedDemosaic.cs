/*
 * Rebuilds red, green and blue byte planes from a one-byte-per-pixel Bayer mosaic. Every plane is
 * width*height bytes, indexed row-major as y*width+x. FilterPixels and FilterSamples fill one
 * index in all three planes from neighbouring raw samples, each with its own colour layout.
 * FilterBlocks drives a row walk in groups of four columns, handing the tail of each row to
 * ReconstructScanlineRow. The parallel entry points pass the same pointers to helper objects run
 * per pixel or per row. CopyFrameToBuffers copies the raw plane unchanged into all three planes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
	public partial class FilterPanel : DockContent
	{
		// Восстановление цвета одного пиксела, индексы соседей ограничены краями кадра
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
		private unsafe void FilterPixels(byte* raw_p, byte* red_p, byte* green_p, byte* blue_p, int y, int x, int row_offset,
			bool even_row, int width, int height, int width_minus_1, int height_minus_1)
		{
			int i = row_offset + x;
			bool even = (x & 1) == 0; // Четность пиксела

			// A neighbour outside the frame falls back to i, so edge averages that reach past the
			// border count the centre sample instead. For example, on the last row lower,
			// lower_left and lower_right are all i.
			int upper_left = y > 0 && x > 0 ? i - width - 1 : i;
			int upper = y > 0 ? i - width : i;
			int upper_right = y > 0 && x < width_minus_1 ? i - width + 1 : i;
			int left = x > 0 ? i - 1 : i;
			int right = x < width_minus_1 ? i + 1 : i;
			int lower_left = y < height_minus_1 && x > 0 ? i + width - 1 : i;
			int lower = y < height_minus_1 ? i + width : i;
			int lower_right = y < height_minus_1 && x < width_minus_1 ? i + width + 1 : i;

			// In this layout red sits at even row and even column, green at the mixed-parity
			// sites, and blue at odd row and odd column.
			if (even_row && even)
			{
				// The top row and left column take single neighbours instead of averages. The
				// right and bottom edges rely only on the clamped indices above.
				if (y == 0 || x == 0)
				{
					blue_p[i] = raw_p[lower_right];
					green_p[i] = raw_p[right];
				}
				else
				{
					// Addition binds tighter than >>, so the four bytes are summed first. The sum
					// is at most 1020, and the shift brings it back to 0..255. For example,
					// 100+104+96+100 = 400, and 400 >> 2 = 100.
					blue_p[i] = (byte)(raw_p[upper_left] + raw_p[upper_right] + raw_p[lower_left] + raw_p[lower_right] >> 2);
					green_p[i] = (byte)(raw_p[upper] + raw_p[lower] + raw_p[left] + raw_p[right] >> 2);
				}
				red_p[i] = raw_p[i];
			}
			else if (even_row)
			{
				// A green site on a red row: red comes from the left and right neighbours and blue
				// from the rows above and below.
				if (y == 0 || x == width_minus_1)
				{
					red_p[i] = raw_p[left];
					green_p[i] = raw_p[i];
					blue_p[i] = raw_p[lower];
				}
				else
				{
					red_p[i] = (byte)(raw_p[left] + raw_p[right] >> 1);
					green_p[i] = raw_p[i];
					blue_p[i] = (byte)(raw_p[upper] + raw_p[lower] >> 1);
				}
			}
			else if (even)
			{
				// A green site on a blue row: the axes swap, so red comes from above and below and
				// blue from the left and right neighbours.
				if (y == height_minus_1 || x == 0)
				{
					red_p[i] = raw_p[upper];
					green_p[i] = raw_p[i];
					blue_p[i] = raw_p[right];
				}
				else
				{
					red_p[i] = (byte)(raw_p[upper] + raw_p[lower] >> 1);
					green_p[i] = raw_p[i];
					blue_p[i] = (byte)(raw_p[left] + raw_p[right] >> 1);
				}
			}
			else
			{
				// A blue site: red comes from the diagonals and green from the cross. On the
				// bottom row or right column they are copied from the upper-left and left samples.
				if (y == height_minus_1 || x == width_minus_1)
				{
					red_p[i] = raw_p[upper_left];
					green_p[i] = raw_p[left];
					blue_p[i] = raw_p[i];
				}
				else
				{
					red_p[i] = (byte)(raw_p[upper_left] + raw_p[upper_right] + raw_p[lower_left] + raw_p[lower_right] >> 2);
					green_p[i] = (byte)(raw_p[upper] + raw_p[lower] + raw_p[left] + raw_p[right] >> 2);
					blue_p[i] = raw_p[i];
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private unsafe void CopyFrameToBuffers(int width, int height, byte* raw_p, byte* red_p, byte* green_p, byte* blue_p)
		{
			// Each plane receives len = width*height identical bytes, with no interpolation.
			int len = width * height;
			Buffer.MemoryCopy(raw_p, red_p, len, len);
			Buffer.MemoryCopy(raw_p, green_p, len, len);
			Buffer.MemoryCopy(raw_p, blue_p, len, len);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private unsafe void SetupPlanePointers(int width, int height, byte* raw_p, byte* red_p, byte* green_p, byte* blue_p)
		{
			PixelCopier copier = new PixelCopier();
			copier.red_p = red_p;
			copier.raw_p = raw_p;
			copier.green_p = green_p;
			copier.blue_p = blue_p;

			// The copier's method runs once for each index 0..width*height-1, in no fixed order
			// across threads.
			Parallel.For(0, width * height, copier.CopyPixel);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private unsafe void FilterBlocks(int width, int height, byte* raw_p, byte* red_p, byte* green_p, byte* blue_p,
			int width_minus_1, int height_minus_1)
		{
			// Матрица смещений соседей для каждого столбца
			int* channels_offset = stackalloc int[width * 4];
			// Four ints per column hold the clamped left and right column indices, with that pair
			// written twice.
			for (int x = 0; x < width; x++)
			{
				channels_offset[(x * 4) + 0] = x > 0 ? x - 1 : x; // Слева
				channels_offset[(x * 4) + 1] = x < width_minus_1 ? x + 1 : x; // Справа
				channels_offset[(x * 4) + 2] = x > 0 ? x - 1 : x; // Слева
				channels_offset[(x * 4) + 3] = x < width_minus_1 ? x + 1 : x; // Справа
			}

			for (int y = 0; y < height; y++) // Для каждого ряда
			{
				int row_offset = y * width;
				bool even_row = (y & 1) == 0;
				int x = 0;
				// The loop runs while x+3 is still inside the row. With width 10, quads start at 0
				// and 4, and columns 8 and 9 go to the remainder loop. A width under 4 skips quads
				// entirely.
				for (; x < width - 3; x += 4) // Квады из 4 пиксел
				{
					FilterSamples(raw_p, red_p, green_p, blue_p, y, x, row_offset, even_row, width, height,
						width_minus_1, height_minus_1, channels_offset);
				}

				for (; x < width; x++) // Остаток ряда
				{
					ReconstructScanlineRow(raw_p, red_p, green_p, blue_p, y, x, row_offset, even_row, width, height,
						width_minus_1, height_minus_1, channels_offset);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private unsafe void SetupFrameDescriptor(int width, int height, byte* raw_p, byte* red_p, byte* green_p, byte* blue_p,
			int width_minus_1, int height_minus_1)
		{
			DemosaicPatternA pattern = new DemosaicPatternA();
			pattern.width = width;
			pattern.width_minus_1 = width_minus_1;
			pattern.height_minus_1 = height_minus_1;
			pattern.red_p = red_p;
			pattern.raw_p = raw_p;
			pattern.green_p = green_p;
			pattern.blue_p = blue_p;

			// InterpolateRow is called once for each row index 0..height-1, and rows may run
			// concurrently.
			Parallel.For(0, height, pattern.InterpolateRow);
		}

		// Обработка квада из 4 пиксел ряда
		[MethodImpl(MethodImplOptions.NoInlining)]
		private unsafe void FilterSamples(byte* raw_p, byte* red_p, byte* green_p, byte* blue_p, int y, int x, int row_offset,
			bool even_row, int width, int height, int width_minus_1, int height_minus_1, int* channels_offset)
		{
			// This routine uses a different layout: green at even row and even column, red at even
			// row and odd column, blue at odd row and even column. Except for the row below, its
			// neighbour indices are not clamped.
			for (int n = 0; n < 4; n++)
			{
				int column = x + n;
				int i = row_offset + column;
				bool even = (column & 1) == 0;
				// Row below; on the last row the pixel itself stands in, as in the other demosaic paths.
				int below = y < height_minus_1 ? i + width : i;
				int below_left = y < height_minus_1 ? below - 1 : i;
				int below_right = y < height_minus_1 ? below + 1 : i;

				if (even_row && even)
				{
					if (y == 0 || column == 0)
					{
						red_p[i] = raw_p[i + 1];
						green_p[i] = raw_p[i];
						blue_p[i] = raw_p[below];
					}
					else
					{
						red_p[i] = (byte)(raw_p[i - 1] + raw_p[i + 1] >> 1);
						green_p[i] = raw_p[i];
						blue_p[i] = (byte)(raw_p[i - width] + raw_p[below] >> 1);
					}
				}
				else if (even_row)
				{
					if (y == 0 || column == width_minus_1)
					{
						red_p[i] = raw_p[i];
						green_p[i] = raw_p[i - 1];
						blue_p[i] = raw_p[below_left];
					}
					else
					{
						red_p[i] = raw_p[i];
						green_p[i] = (byte)(raw_p[i - width] + raw_p[below] + raw_p[i - 1] + raw_p[i + 1] >> 2);
						blue_p[i] = (byte)(raw_p[i - width - 1] + raw_p[i - width + 1]
							+ raw_p[below_left] + raw_p[below_right] >> 2);
					}
				}
				else if (even)
				{
					// Odd rows always have y >= 1, so i - width stays inside the frame here.
					if (y == height_minus_1 || column == 0)
					{
						red_p[i] = raw_p[i - width + 1];
						green_p[i] = raw_p[i + 1];
						blue_p[i] = raw_p[i];
					}
					else
					{
						red_p[i] = (byte)(raw_p[i - width - 1] + raw_p[i - width + 1]
							+ raw_p[i + width - 1] + raw_p[i + width + 1] >> 2);
						green_p[i] = (byte)(raw_p[i - width] + raw_p[i + width] + raw_p[i - 1] + raw_p[i + 1] >> 2);
						blue_p[i] = raw_p[i];
					}
				}
				else
				{
					if (y == height_minus_1 || column == width_minus_1)
					{
						red_p[i] = raw_p[i - width];
						green_p[i] = raw_p[i];
						blue_p[i] = raw_p[i - 1];
					}
					else
					{
						red_p[i] = (byte)(raw_p[i - width] + raw_p[i + width] >> 1);
						green_p[i] = raw_p[i];
						blue_p[i] = (byte)(raw_p[i - 1] + raw_p[i + 1] >> 1);
					}
				}
			}
		}
	}
}
