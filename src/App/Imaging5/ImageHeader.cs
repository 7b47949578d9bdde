/*
 * Checks image dimensions, bit depth, a format name and row stride, then builds a header holding
 * them along with the computed data size. TryCreate is the public factory: it calls the private
 * constructor and reports failure through a looked-up message rather than throwing.
 * TryGetChannelCount maps the format name to 1, 3 or 4 channels. That count, times the bytes per
 * sample, sets the minimum stride and the data size.
 */
using System;
using System.Runtime.CompilerServices;
using Rendering5;
using Diagnostics2;
using Resources2;

namespace App.Imaging5
{
	public sealed partial class ImageHeader
	{
		private int dataSize;
		private string compression;
		private MatchMode palette;

		public int Width { get; private set; }

		public int Height { get; private set; }

		public int BitDepth { get; private set; }

		public int Stride { get; private set; }

		public bool Planar { get; private set; }

		public int GetDataSize()
		{
			return dataSize;
		}

		private void SetDataSize(int value)
		{
			dataSize = value;
		}

		public string GetCompression()
		{
			return compression;
		}

		private void SetCompression(string value)
		{
			compression = value;
		}

		public MatchMode GetPalette()
		{
			return palette;
		}

		private void SetPalette(MatchMode value)
		{
			palette = value;
		}

		public string Describe()
		{
			// Joins two looked-up labels with the stored, uppercased format name and the bit
			// depth.
			return string.Concat(LookupString(264082), GetCompression(), LookupString(123460), BitDepth.ToString());
		}

		private ImageHeader()
		{
			Bootstrapper.agzk();
			agbf(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryCreate(int width, int height, int bitDepth, object compression, int stride, bool planar, MatchMode palette, out ImageHeader header, out string error)
		{
			header = null;
			error = null;
			if (width <= 0 || height <= 0)
			{
				error = LookupString(264094);
				return false;
			}
			if (bitDepth <= 0 || bitDepth > 16)
			{
				error = LookupString(264174);
				return false;
			}
			int channels;
			if (!TryGetChannelCount(compression, out channels))
			{
				error = LookupString(258786) + (string)compression;
				return false;
			}
			// Depths 1 to 8 use one byte per sample and depths 9 to 16 use two.
			int bytesPerSample = (bitDepth <= 8) ? 1 : 2;
			// Computed in long so large widths cannot overflow; for example, width 100 with 3
			// channels at depth 16 gives 600.
			long minStride = (long)width * (long)channels * bytesPerSample;
			if (stride <= 0)
			{
				// A non-positive stride means tightly packed rows. If that minimum exceeds int
				// range, stride becomes 0, which the next check rejects.
				stride = (minStride > int.MaxValue) ? 0 : (int)minStride;
			}
			if (stride < minStride)
			{
				error = LookupString(264228);
				return false;
			}
			// Planar size counts only samples and ignores stride. Interleaved size is stride times
			// height, for example 600 × 50 = 30000.
			long size = planar
				? (long)width * (long)height * channels * bytesPerSample
				: (long)stride * (long)height;
			if (size <= 0L || size > int.MaxValue)
			{
				error = LookupString(264302);
				return false;
			}
			ImageHeader result = new ImageHeader();
			result.Width = width;
			result.Height = height;
			result.BitDepth = bitDepth;
			result.SetDataSize((int)size);
			result.Stride = stride;
			result.SetCompression(((string)compression).ToUpperInvariant());
			result.Planar = planar;
			result.SetPalette(palette);
			header = result;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetChannelCount(object compression, out int channels)
		{
			channels = 0;
			if (string.IsNullOrEmpty((string)compression))
			{
				return false;
			}
			// Uppercasing the name first makes the match against the known names case-insensitive.
			string name = ((string)compression).ToUpperInvariant();
			if (name == LookupString(171452) || name == LookupString(177008))
			{
				channels = 1;
				return true;
			}
			if (name == LookupString(171408) || name == LookupString(171418))
			{
				channels = 3;
				return true;
			}
			if (name == LookupString(171428) || name == LookupString(171440) || name == LookupString(259098) || name == LookupString(259110))
			{
				channels = 4;
				return true;
			}
			return false;
		}

		private static string LookupString(int id)
		{
			return (string)ResourceStrings.agwv(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void agbf(object header)
		{
		}
	}
}
