/*
 * Wraps a ushort sample array held by an ImageDockContent in a RasterBuffer, and reads single
 * samples from it. TryLoad takes ActiveSource when the content's cache is valid for its Options,
 * and PreviewOwner otherwise. TryLoadStrided accepts only ActiveSource. Both take width and height
 * from RawHeight and TopMargin, clamp the bit depth to 1..16, and pick a storage format code
 * before filling a new buffer. TryGetSample builds a whole buffer through TryLoad on each call and
 * then indexes it. The internal helpers each perform one cast and one member access.
 */
using System;
using System.Runtime.CompilerServices;
using App.Docking3;
using ImageFilters2;
using Imaging.Raster;

namespace Imaging.Decoding
{
	public static class ImageLoader
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryLoad(object e, out RasterBuffer h)
		{
			// The out value is cleared first, so every false return leaves the caller with null.
			h = null;
			if (e == null)
			{
				return false;
			}
			if (!HasPalette(e))
			{
				return false;
			}
			object obj;
			// Whichever source is picked must be a ushort[] or null, because the cast below throws
			// for any other type.
			if (MatchesSource(e, ((ImageDockContent)e).Options))
			{
				obj = ((ImageDockContent)e).ActiveSource;
			}
			else
			{
				obj = ((ImageDockContent)e).PreviewOwner;
			}
			ushort[] i = (ushort[])obj;
			if (i == null || i.Length == 0)
			{
				return false;
			}
			FilterPanel.DecodeRequest j = ((ImageDockContent)e).Options;
			int o = j.RawHeight;
			int x = j.TopMargin;
			// Only this method falls back to PressedImage. When either request dimension is
			// non-positive, both width and height are replaced by the image's, even if one of them
			// was valid.
			if ((o <= 0 || x <= 0) && GetSourceImage(e) != null)
			{
				o = ReadImageWidth(GetSourceImage(e));
				x = ReadImageHeight(GetSourceImage(e));
			}
			if (o <= 0 || x <= 0)
			{
				return false;
			}
			// The array must hold at least width*height samples, and trailing extras are allowed.
			// For example, 4x3 needs 12, so 11 fails and 15 passes.
			if (i.Length < o * x)
			{
				return false;
			}
			// A positive Rows() value wins over RawWidth. The result is then clamped, so 0 becomes
			// 1, 24 becomes 16 and 12 stays 12.
			int y = ReadRowBytes(e) > 0 ? ReadRowBytes(e) : j.RawWidth;
			y = MaxOf(1, MinOf(16, y));
			// Index() values 0..3 are kept, and anything else, such as -1 or 4, is replaced by
			// ColorCount, which is not range-checked.
			int @as = ReadSampleBits(e);
			if (@as < 0 || @as > 3)
			{
				@as = j.ColorCount;
			}
			RasterBuffer buffer = new RasterBuffer();
			// The buffer stores this same array reference, so later writes to the source array
			// show through the buffer.
			SetBufferSamples(buffer, i);
			SetBufferWidth(buffer, o);
			SetBufferHeight(buffer, x);
			SetBufferBitDepth(buffer, y);
			SetBufferStorageFormat(buffer, @as);
			h = buffer;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryLoadStrided(object e, out RasterBuffer h)
		{
			h = null;
			if (e == null)
			{
				return false;
			}
			if (!HasPalette(e))
			{
				return false;
			}
			ushort[] i = (ushort[])((ImageDockContent)e).ActiveSource;
			if (i == null || i.Length == 0)
			{
				return false;
			}
			// Unlike TryLoad, a cache mismatch here is a failure rather than a switch to
			// PreviewOwner.
			if (!MatchesSource(e, ((ImageDockContent)e).Options))
			{
				return false;
			}
			FilterPanel.DecodeRequest j = ((ImageDockContent)e).Options;
			int o = j.RawHeight;
			int x = j.TopMargin;
			// There is no PressedImage fallback here, so non-positive request dimensions always
			// fail.
			if (o <= 0 || x <= 0)
			{
				return false;
			}
			if (i.Length < o * x)
			{
				return false;
			}
			int y = ReadRowBytes(e) > 0 ? ReadRowBytes(e) : j.RawWidth;
			y = MaxOf(1, MinOf(16, y));
			int @as = ReadSampleBits(e);
			if (@as < 0 || @as > 3)
			{
				@as = j.ColorCount;
			}
			RasterBuffer buffer = new RasterBuffer();
			SetBufferSamples(buffer, i);
			SetBufferWidth(buffer, o);
			SetBufferHeight(buffer, x);
			SetBufferBitDepth(buffer, y);
			SetBufferStorageFormat(buffer, @as);
			h = buffer;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryGetSample(object e, int h, int i, out ushort j)
		{
			j = 0;
			RasterBuffer o;
			// Every call reloads through TryLoad, so the sample comes from whichever source
			// TryLoad currently picks.
			if (!TryLoad(e, out o))
			{
				return false;
			}
			if (h < 0 || i < 0)
			{
				return false;
			}
			if (h >= ReadBufferWidth(o) || i >= ReadBufferHeight(o))
			{
				return false;
			}
			// The lookup is row-major, with h as the column and i as the row. For width 4, h=1 and
			// i=2 give index 2*4+1 = 9.
			int x = i * ReadBufferWidth(o) + h;
			if (x < 0 || x >= ((Array)GetBufferSamples(o)).Length)
			{
				return false;
			}
			j = ((ushort[])GetBufferSamples(o))[x];
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool HasPalette(object e)
		{
			// Every loader returns false when IsSelected() is false, before any source is read.
			return ((ImageDockContent)e).IsSelected();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MatchesSource(object e, FilterPanel.DecodeRequest h)
		{
			return ((ImageDockContent)e).IsCacheValidFor(h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSourceImage(object e)
		{
			return ((ImageDockContent)e).PressedImage();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadImageWidth(object e)
		{
			return ((System.Drawing.Image)e).Width;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadImageHeight(object e)
		{
			return ((System.Drawing.Image)e).Height;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadRowBytes(object e)
		{
			return ((ImageDockContent)e).Rows();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int MinOf(int e, int h)
		{
			return Math.Min(e, h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int MaxOf(int e, int h)
		{
			return Math.Max(e, h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadSampleBits(object e)
		{
			return ((ImageDockContent)e).Index();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBufferSamples(object e, object h)
		{
			((RasterBuffer)e).SetSamples((ushort[])h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBufferWidth(object e, int h)
		{
			((RasterBuffer)e).Width = h;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBufferHeight(object e, int h)
		{
			((RasterBuffer)e).Height = h;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBufferBitDepth(object e, int h)
		{
			((RasterBuffer)e).BitDepth = h;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBufferStorageFormat(object e, int h)
		{
			((RasterBuffer)e).SetStorageFormat(h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadBufferWidth(object e)
		{
			return ((RasterBuffer)e).Width;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadBufferHeight(object e)
		{
			return ((RasterBuffer)e).Height;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBufferSamples(object e)
		{
			return ((RasterBuffer)e).GetSamples();
		}
	}
}
