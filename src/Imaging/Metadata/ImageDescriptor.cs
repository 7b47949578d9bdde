/*
 * ImageDescriptor is a value-type summary of an image, built from a DecodeRequest and optionally
 * overridden by an ImageBuffer. ParseSource copies request fields, taking Stride from an
 * ImageHeader when one can be created in exact mode and from LeftMargin otherwise. ParseHeader
 * starts from that result and overwrites fields from the buffer. Equality compares Manufacturer
 * ignoring case and Compression exactly, treating null as empty. GetHashCode uses matching
 * comparers, so equal descriptors hash alike.
 */
using System;
using System.Runtime.CompilerServices;
using App.Reporting2;
using ImageFilters2;
using Imaging7;
using Rendering5;

namespace Imaging.Metadata
{
	public struct ImageDescriptor : IEquatable<ImageDescriptor>
	{
		public string Manufacturer;
		public string Compression;
		public int Planes;
		public int Height;
		public int Stride;
		public int Alignment;
		public int Offset;
		public FilterPanel.BayerPattern Layout;
		public int Frames;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ImageDescriptor ParseSource(FilterPanel.DecodeRequest e)
		{
			int h = e.LeftMargin;
			ImageHeader i;
			string j;
			// The error text from TryCreate is discarded, and on failure the stride stays at
			// LeftMargin.
			if (ImageHeader.TryCreate(e, MatchMode.Exact, out i, out j))
			{
				h = ReadStride(i);
			}
			ImageDescriptor o = default(ImageDescriptor);
			// Null Make and Model become empty strings, so null and "" compare and hash the same.
			o.Manufacturer = e.Make ?? string.Empty;
			o.Compression = e.Model ?? string.Empty;
			o.Planes = e.RawHeight;
			o.Height = e.TopMargin;
			o.Stride = h;
			o.Alignment = e.CropX;
			o.Offset = e.RawWidth;
			o.Layout = ReadLayout(e);
			o.Frames = e.BlackLevel;
			return o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ImageDescriptor ParseHeader(ImageBuffer e, FilterPanel.DecodeRequest h)
		{
			ImageDescriptor i = ReadDescriptor(h);
			// With no buffer, the descriptor is exactly the one ParseSource builds.
			if (e == null)
			{
				return i;
			}
			// GetCompression() replaces Manufacturer only when it returns a non-empty string. The
			// Compression field is never changed by the buffer.
			if (!IsBlank(GetTitle(e)))
			{
				i.Manufacturer = (string)GetTitle(e);
			}
			// These four fields are always overwritten from the buffer, even when its values are
			// zero.
			i.Planes = ReadWidth(e);
			i.Height = ReadHeight(e);
			i.Offset = ReadBitDepth(e);
			i.Frames = ReadChannelCount(e);
			if (IsBlank(ReadStorageFormat(e)))
			{
				return i;
			}
			FilterPanel.BayerPattern j;
			// Layout keeps its request-derived value unless the storage format string parses as a
			// BayerPattern, case-insensitively. Enum.TryParse also accepts numeric strings such as
			// "2".
			if (Enum.TryParse<FilterPanel.BayerPattern>((string)ReadStorageFormat(e), true, out j))
			{
				i.Layout = j;
			}
			return i;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(ImageDescriptor e)
		{
			// Ignoring case here means "ABC" and "abc" count as equal, while Compression below
			// must match exactly.
			if (!CompareText(Manufacturer ?? string.Empty, e.Manufacturer ?? string.Empty, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			if (!CompareText(Compression ?? string.Empty, e.Compression ?? string.Empty, StringComparison.Ordinal))
			{
				return false;
			}
			return Planes == e.Planes
				&& Height == e.Height
				&& Stride == e.Stride
				&& Alignment == e.Alignment
				&& Offset == e.Offset
				&& Layout == e.Layout
				&& Frames == e.Frames;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object e)
		{
			// Null and values of any other type give false.
			return e is ImageDescriptor && Equals((ImageDescriptor)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			// Each field folds in as hash*31 + value, wrapping silently on overflow in the default
			// unchecked context. The comparers mirror those in Equals, so manufacturers differing
			// only in case hash alike.
			int e = HashText(IgnoreCaseComparer(), Manufacturer ?? string.Empty);
			e = e * 31 + HashText(OrdinalComparer(), Compression ?? string.Empty);
			e = e * 31 + Planes;
			e = e * 31 + Height;
			e = e * 31 + Stride;
			e = e * 31 + Alignment;
			e = e * 31 + Offset;
			e = e * 31 + (int)Layout;
			e = e * 31 + Frames;
			return e;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(ImageDescriptor e, ImageDescriptor h)
		{
			// Both operators rely on the value Equals, so they follow its null-as-empty and case
			// rules.
			return e.Equals(h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(ImageDescriptor e, ImageDescriptor h)
		{
			return !e.Equals(h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadStride(object e)
		{
			return ((ImageHeader)e).Stride;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static FilterPanel.BayerPattern ReadLayout(FilterPanel.DecodeRequest e)
		{
			return FilterPanel.GetEffectiveDepth(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ImageDescriptor ReadDescriptor(FilterPanel.DecodeRequest e)
		{
			return ParseSource(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTitle(object e)
		{
			return ((ImageBuffer)e).GetCompression();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsBlank(object e)
		{
			return string.IsNullOrEmpty((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadWidth(object e)
		{
			return ((ImageBuffer)e).Width;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadHeight(object e)
		{
			return ((ImageBuffer)e).Height;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadBitDepth(object e)
		{
			return ((ImageBuffer)e).BitDepth;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadChannelCount(object e)
		{
			return ((ImageBuffer)e).GetPlanes();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadStorageFormat(object e)
		{
			return ((ImageBuffer)e).StorageFormat;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CompareText(object e, object h, StringComparison i)
		{
			return string.Equals((string)e, (string)h, i);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object IgnoreCaseComparer()
		{
			return StringComparer.OrdinalIgnoreCase;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int HashText(object e, object h)
		{
			return ((StringComparer)e).GetHashCode((string)h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object OrdinalComparer()
		{
			return StringComparer.Ordinal;
		}
	}
}
