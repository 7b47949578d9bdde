/*
 * Unpacks rows of two-byte packed pixels into three-byte pixels in blue, green, red order, using
 * 20-bit fixed-point arithmetic. Each public converter allocates its own output through
 * AllocateBuffer and walks the rows from last to first. Per pixel it reads a luma byte and, where
 * used, a chroma byte shared by each even/odd column pair, then passes each weighted sum through
 * ToChannel. The variants differ only in which of luma, the +1 chroma byte or the +3 chroma byte
 * feed each channel.
 */
using System;
using System.Runtime.CompilerServices;

#nullable disable
namespace App.Imaging4
{
  internal partial class YuvConverter
  {
    /// <summary>
    /// Equals 128 &lt;&lt; 20, a mid-level luma on the same scale as src[srcIndex] &lt;&lt; 20;
    /// variants using it ignore the source luma.
    /// </summary>
    private const int Neutral = 134217728;

    /// <summary>
    /// Adds Rounding, clamps to 0..MaxFixed and drops the 20 fraction bits, so an out-of-range
    /// weighted sum saturates instead of wrapping.
    /// </summary>
    private static byte ToChannel(int value)
    {
      value += Rounding;
      if (value < 0)
        value = 0;
      else if (value > MaxFixed)
        value = MaxFixed;
      return (byte) (value >> 20);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static unsafe void Yuv420ToRgb24Up(
      IntPtr source,
      int width,
      int height,
      int stride,
      ref nint output)
    {
      // The caller receives the new buffer through output; its size is height rows of the larger
      // of stride and width * 3, e.g. width 4, stride 16, height 2 gives 32 bytes.
      output = AllocateBuffer(Math.Max(stride, width * 3) * height);
      byte* src = (byte*) source.ToPointer();
      byte* dst = (byte*) output;
      for (int row = height - 1; row >= 0; row--)
      {
        // Source rows are packed at two bytes per pixel, so with width 4 row 2 starts at byte 16;
        // each row is written to the same row index, so the descending loop does not reorder rows.
        int srcIndex = row * width * 2;
        // Rows are written at the caller's stride, and the buffer holds height rows of that stride.
        int dstIndex = row * stride;
        for (int col = 0; col < width; col++)
        {
          // Only the luma byte is used, so blue, green and red come out equal.
          int luma = src[srcIndex] << 20;
          byte blue = ToChannel(luma);
          byte green = ToChannel(luma);
          byte red = ToChannel(luma);
          dst[dstIndex++] = blue;
          dst[dstIndex++] = green;
          dst[dstIndex++] = red;
          srcIndex += 2;
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static unsafe void Yuv420ToBgr24Up(
      IntPtr source,
      int width,
      int height,
      int stride,
      ref nint output)
    {
      output = AllocateBuffer(Math.Max(stride, width * 3) * height);
      byte* src = (byte*) source.ToPointer();
      byte* dst = (byte*) output;
      int u = 0;
      for (int row = height - 1; row >= 0; row--)
      {
        int srcIndex = row * width * 2;
        int dstIndex = row * stride;
        for (int col = 0; col < width; col++)
        {
          // Chroma is fetched on even columns and kept in u for the next odd column, so each pixel
          // pair shares one value, centered by subtracting 128.
          if ((col & 1) == 0)
            u = src[srcIndex + 1] - 128;
          // Red depends only on this constant, so it is identical for every pixel.
          int luma = Neutral;
          byte red = ToChannel(luma);
          byte green = ToChannel(luma - 360857 * u);
          byte blue = ToChannel(luma + 1858077 * u);
          dst[dstIndex++] = blue;
          dst[dstIndex++] = green;
          dst[dstIndex++] = red;
          srcIndex += 2;
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static unsafe void Yuv420ToRgb24Down(
      IntPtr source,
      int width,
      int height,
      int stride,
      ref nint output)
    {
      output = AllocateBuffer(Math.Max(stride, width * 3) * height);
      byte* src = (byte*) source.ToPointer();
      byte* dst = (byte*) output;
      int v = 0;
      for (int row = height - 1; row >= 0; row--)
      {
        int srcIndex = row * width * 2;
        int dstIndex = row * stride;
        for (int col = 0; col < width; col++)
        {
          // At an even column srcIndex + 3 is the second byte of the next pixel, so each pair
          // takes its chroma from the pair's last byte.
          if ((col & 1) == 0)
            v = src[srcIndex + 3] - 128;
          int luma = Neutral;
          byte red = ToChannel(luma + 1470104 * v);
          byte green = ToChannel(luma - 748830 * v);
          byte blue = ToChannel(luma);
          dst[dstIndex++] = blue;
          dst[dstIndex++] = green;
          dst[dstIndex++] = red;
          srcIndex += 2;
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static unsafe void Yuv420ToBgr24Down(
      IntPtr source,
      int width,
      int height,
      int stride,
      ref nint output)
    {
      output = AllocateBuffer(Math.Max(stride, width * 3) * height);
      byte* src = (byte*) source.ToPointer();
      byte* dst = (byte*) output;
      int u = 0;
      for (int row = height - 1; row >= 0; row--)
      {
        int srcIndex = row * width * 2;
        int dstIndex = row * stride;
        for (int col = 0; col < width; col++)
        {
          if ((col & 1) == 0)
            u = src[srcIndex + 1] - 128;
          int luma = src[srcIndex] << 20;
          byte red = ToChannel(luma);
          byte green = ToChannel(luma - 360857 * u);
          // Largest magnitude here is 255 << 20 plus 1858077 * 128, about 505 million, still below
          // int.MaxValue.
          byte blue = ToChannel(luma + 1858077 * u);
          dst[dstIndex++] = blue;
          dst[dstIndex++] = green;
          dst[dstIndex++] = red;
          srcIndex += 2;
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static unsafe void Yuv420ToRgb24Flipped(
      IntPtr source,
      int width,
      int height,
      int stride,
      ref nint output)
    {
      output = AllocateBuffer(Math.Max(stride, width * 3) * height);
      byte* src = (byte*) source.ToPointer();
      byte* dst = (byte*) output;
      int v = 0;
      for (int row = height - 1; row >= 0; row--)
      {
        int srcIndex = row * width * 2;
        int dstIndex = row * stride;
        for (int col = 0; col < width; col++)
        {
          if ((col & 1) == 0)
            v = src[srcIndex + 3] - 128;
          // Real luma is combined with the +3 chroma byte; blue gets no chroma term.
          int luma = src[srcIndex] << 20;
          byte red = ToChannel(luma + 1470104 * v);
          byte green = ToChannel(luma - 748830 * v);
          byte blue = ToChannel(luma);
          dst[dstIndex++] = blue;
          dst[dstIndex++] = green;
          dst[dstIndex++] = red;
          srcIndex += 2;
        }
      }
    }
  }
}
