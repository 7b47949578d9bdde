/*
 * Converts packed YUV frames of two bytes per pixel into 24-bit pixels stored blue, green, red,
 * with each output row starting at row times stride. Each method allocates a new destination
 * buffer and walks every pixel. It reads the chroma pair on even columns and reuses it for the odd
 * neighbour. It then applies the same fixed-point arithmetic with 20 fractional bits, rounding and
 * clamping. Pass two gives full colour and pass three luma only, while passes one, four and five
 * hold luma at 128 to show both chroma channels, U alone or V alone.
 */
namespace App.Imaging4;

internal partial class YuvConverter
{
	public static unsafe void ConvertYuvToRgbPassOne(System.IntPtr source, int width, int height, int stride, ref nint destination)
	{
		// The caller owns the returned buffer, and it is replaced on every call. The source must
		// hold width*height*2 bytes and width should be even, because each pair of pixels reads
		// four bytes. The buffer is sized from the larger of stride and width*3 so every row fits.
		destination = AllocateBuffer(System.Math.Max(stride, width * 3) * height);
		var input = (byte*)source.ToPointer();
		var output = (byte*)destination;
		int u = 0;
		int v = 0;

		// Rows run bottom up, but src and dst use the same row index, so the image is not flipped.
		for (int row = height - 1; row >= 0; row--)
		{
			// Pass one starts at the first byte of a pixel pair, so U sits at src+1 and V at
			// src+3, the YUYV byte order.
			int src = row * width * 2;
			int dst = row * stride;

			for (int column = 0; column < width; column++, src += 2)
			{
				// The odd pixel reuses the pair's u and v, because src has moved two bytes and the
				// same offsets would land in the next pair.
				if ((column & 1) == 0)
				{
					u = input[src + 1] - 128;
					v = input[src + 3] - 128;
				}

				// 134217728 is 128 << 20, a fixed mid-level luma, so the Y bytes are never read
				// here.
				int luma = 134217728;
				// Coefficients are scaled by 2^20: 1470104 / 1048576 is about 1.40, 748830 about
				// 0.71, 360857 about 0.34 and 1858077 about 1.77.
				int red = luma + 1470104 * v;
				int green = luma - 748830 * v - 360857 * u;
				int blue = luma + 1858077 * u;

				// 524288 is half of 1 << 20, so the later shift rounds to nearest instead of
				// truncating.
				red += 524288;
				green += 524288;
				blue += 524288;

				// 268435455 is (256 << 20) - 1, so after the shift each channel falls in 0..255
				// and the byte cast cannot wrap.
				if (red < 0)
					red = 0;
				else if (red > 268435455)
					red = 268435455;
				if (green < 0)
					green = 0;
				else if (green > 268435455)
					green = 268435455;
				if (blue < 0)
					blue = 0;
				else if (blue > 268435455)
					blue = 268435455;

				output[dst++] = (byte)(blue >> 20);
				output[dst++] = (byte)(green >> 20);
				output[dst++] = (byte)(red >> 20);
			}
		}
	}

	public static unsafe void ConvertYuvToRgbPassTwo(System.IntPtr source, int width, int height, int stride, ref nint destination)
	{
		destination = AllocateBuffer(System.Math.Max(stride, width * 3) * height);
		var input = (byte*)source.ToPointer();
		var output = (byte*)destination;
		int u = 0;
		int v = 0;

		for (int row = height - 1; row >= 0; row--)
		{
			// src starts on the pixel's Y byte, the odd offset in UYVY order, so U is one byte
			// before it and V one byte after it.
			int src = row * width * 2 + 1;
			int dst = row * stride;

			for (int column = 0; column < width; column++, src += 2)
			{
				int y = input[src];

				if ((column & 1) == 0)
				{
					u = input[src - 1] - 128;
					v = input[src + 1] - 128;
				}

				// Example: y = 200, u = 0, v = 10 gives red (209715200 + 14701040 + 524288) >> 20
				// = 214, green 193 and blue 200.
				int luma = y << 20;
				int red = luma + 1470104 * v;
				int green = luma - 748830 * v - 360857 * u;
				int blue = luma + 1858077 * u;

				red += 524288;
				green += 524288;
				blue += 524288;

				if (red < 0)
					red = 0;
				else if (red > 268435455)
					red = 268435455;
				if (green < 0)
					green = 0;
				else if (green > 268435455)
					green = 268435455;
				if (blue < 0)
					blue = 0;
				else if (blue > 268435455)
					blue = 268435455;

				output[dst++] = (byte)(blue >> 20);
				output[dst++] = (byte)(green >> 20);
				output[dst++] = (byte)(red >> 20);
			}
		}
	}

	public static unsafe void ConvertYuvToRgbPassThree(System.IntPtr source, int width, int height, int stride, ref nint destination)
	{
		destination = AllocateBuffer(System.Math.Max(stride, width * 3) * height);
		var input = (byte*)source.ToPointer();
		var output = (byte*)destination;

		for (int row = height - 1; row >= 0; row--)
		{
			int src = row * width * 2 + 1;
			int dst = row * stride;

			for (int column = 0; column < width; column++, src += 2)
			{
				int y = input[src];

				int luma = y << 20;
				// Chroma is never read, so all three channels get the same rounded luma and the
				// output is grey.
				int red = luma;
				int green = luma;
				int blue = luma;

				red += 524288;
				green += 524288;
				blue += 524288;

				if (red < 0)
					red = 0;
				else if (red > 268435455)
					red = 268435455;
				if (green < 0)
					green = 0;
				else if (green > 268435455)
					green = 268435455;
				if (blue < 0)
					blue = 0;
				else if (blue > 268435455)
					blue = 268435455;

				output[dst++] = (byte)(blue >> 20);
				output[dst++] = (byte)(green >> 20);
				output[dst++] = (byte)(red >> 20);
			}
		}
	}

	public static unsafe void ConvertYuvToRgbPassFour(System.IntPtr source, int width, int height, int stride, ref nint destination)
	{
		destination = AllocateBuffer(System.Math.Max(stride, width * 3) * height);
		var input = (byte*)source.ToPointer();
		var output = (byte*)destination;
		int u = 0;

		for (int row = height - 1; row >= 0; row--)
		{
			int src = row * width * 2 + 1;
			int dst = row * stride;

			for (int column = 0; column < width; column++, src += 2)
			{
				if ((column & 1) == 0)
				{
					// Only U is read, so red stays at 128 while green and blue vary with U.
					u = input[src - 1] - 128;
				}

				int luma = 134217728;
				int red = luma;
				int green = luma - 360857 * u;
				int blue = luma + 1858077 * u;

				red += 524288;
				green += 524288;
				blue += 524288;

				if (red < 0)
					red = 0;
				else if (red > 268435455)
					red = 268435455;
				if (green < 0)
					green = 0;
				else if (green > 268435455)
					green = 268435455;
				if (blue < 0)
					blue = 0;
				else if (blue > 268435455)
					blue = 268435455;

				output[dst++] = (byte)(blue >> 20);
				output[dst++] = (byte)(green >> 20);
				output[dst++] = (byte)(red >> 20);
			}
		}
	}

	public static unsafe void ConvertYuvToRgbPassFive(System.IntPtr source, int width, int height, int stride, ref nint destination)
	{
		destination = AllocateBuffer(System.Math.Max(stride, width * 3) * height);
		var input = (byte*)source.ToPointer();
		var output = (byte*)destination;
		int v = 0;

		for (int row = height - 1; row >= 0; row--)
		{
			int src = row * width * 2 + 1;
			int dst = row * stride;

			for (int column = 0; column < width; column++, src += 2)
			{
				if ((column & 1) == 0)
				{
					// Only V is read, from the byte after the Y byte, so blue stays at 128.
					v = input[src + 1] - 128;
				}

				int luma = 134217728;
				int red = luma + 1470104 * v;
				int green = luma - 748830 * v;
				int blue = luma;

				red += 524288;
				green += 524288;
				blue += 524288;

				if (red < 0)
					red = 0;
				else if (red > 268435455)
					red = 268435455;
				if (green < 0)
					green = 0;
				else if (green > 268435455)
					green = 268435455;
				if (blue < 0)
					blue = 0;
				else if (blue > 268435455)
					blue = 268435455;

				output[dst++] = (byte)(blue >> 20);
				output[dst++] = (byte)(green >> 20);
				output[dst++] = (byte)(red >> 20);
			}
		}
	}
}
