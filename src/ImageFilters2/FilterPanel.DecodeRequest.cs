using System;
using System.Collections.Generic;
using System.Threading;
using Diagnostics2;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2;

/// <summary>
/// The decode request and its storage formats, with the static rules on them that the imaging
/// and editing code use. This piece builds on its own.
/// </summary>
public partial class FilterPanel : DockContent
{
	/// <summary>
	/// The sample storage of a raw frame. 0 means unset: the depth then follows the bit count
	/// (ToDepthClass). The names the callers use for one value stand together; the order is
	/// that of the format captions (resource ids 129614 ... 138280).
	/// </summary>
	public enum BayerPattern
	{
		None = 0, Auto = 0,
		Depth8 = 1, Bits8 = 1, Mono8 = 1, Rggb = 1,
		Depth16 = 2, Bits16 = 2, Mono16 = 2, Grbg = 2,
		Depth32 = 3, Bits32 = 3, Mono32 = 3, Gbrg = 3,
		Packed10 = 4, Bggr = 4,
		Packed10Msb = 5, Rgbg = 5, XTrans = 5,
		Packed12 = 6, Grgb = 6, Monochrome = 6,
		Packed12Msb = 7, Gbgr = 7, Quad = 7,
		Packed14 = 8, Bgrg = 8, Linear = 8
	}

	public struct DecodeRequest
	{
		public string Make;
		public string Model;
		public int RawWidth;
		public int RawHeight;
		public int TopMargin;
		public int LeftMargin;
		public int ColorCount;
		public ushort[] RawImage;
		public ushort[] CurveTable;
		public int BlackLevel;
		public int WhiteLevel;
		public BayerPattern Pattern;
		public int CropX;
		public int CropY;
		public string Description;
		public ushort[] ColorMatrix;
		public Rendering4.RenderMode Profile;
		public ei.DemosaicMode Exif;
		public int Orientation;
		public int ShutterCount;
		public int IsoSpeed;
		public int FocalLength;
		public int ApertureCode;
		public float Exposure;
		public int FlashMode;
		public ushort[] WhiteBalance;
		public int Sharpness;
		public float Saturation;
		public int Contrast;
		public int NoiseLevel;
		public bool HasThumbnail;
		public bool IsLoaded;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BayerPattern ToDepthClass(int i)
	{
		// Only exactly 8 bits maps to the 8-bit class; anything above 16 maps to 32-bit, and
		// everything else, including values below 8, maps to 16-bit.
		if (i == 8)
		{
			return BayerPattern.Depth8;
		}
		if (i > 16)
		{
			return BayerPattern.Depth32;
		}
		return BayerPattern.Depth16;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BayerPattern GetEffectiveDepth(DecodeRequest src)
	{
		// An explicit pattern takes priority over the one inferred from RawWidth.
		if (src.Pattern != 0)
		{
			return src.Pattern;
		}
		return ToDepthClass(src.RawWidth);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static int GetBytesPerPixel(BayerPattern whGen, int iBits)
	{
		// When the pattern is unset (zero), the class is derived from the bit count, so 8 gives 1
		// byte, 12 gives 2 and 20 gives 4; an unrecognized nonzero pattern yields 0.
		switch ((whGen == 0) ? ToDepthClass(iBits) : whGen)
		{
		case BayerPattern.Depth8:
			return 1;
		case BayerPattern.Depth16:
			return 2;
		case BayerPattern.Depth32:
			return 4;
		default:
			return 0;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static int GetBitCount(DecodeRequest src)
	{
		return GetBytesPerPixel(src.Pattern, src.RawWidth);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static long ComputeItemCount(long lenVals, DecodeRequest src)
	{
		int num = GetBitCount(src);
		if (num <= 0)
		{
			// A nonpositive bytes-per-pixel value means the depth is unknown, and -1 signals that
			// to the caller instead of dividing by zero.
			return -1L;
		}
		return lenVals / num;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static long ComputeBufferSize(int iw, int ih, DecodeRequest src)
	{
		int num = GetBitCount(src);
		if (num <= 0)
		{
			return -1L;
		}
		// Widening to long before multiplying avoids int overflow on large frames, e.g. 8000 x
		// 6000 x 4 = 192000000.
		return (long)iw * (long)ih * num;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int ScaleFrom24Bit(int s)
	{
		return Math.Max(1, Math.Min(24, s));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int ScaleFrom16Bit(int s)
	{
		return Math.Max(1, Math.Min(16, s));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int ScaleDownFrom16(int s)
	{
		return Math.Max(0, s - 16);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int GetBitMask(int s)
	{
		int num = ScaleFrom24Bit(s);
		// Shifting a long keeps 1 << 24 from overflowing; the clamp in ScaleFrom24Bit bounds the
		// mask to 1..16777215.
		return (int)((1L << num) - 1);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int ParseScaledInt(object arg, int iMaxBitsSrc)
	{
		int max = GetBitMask(iMaxBitsSrc);
		if (!int.TryParse((string)arg, out var num))
		{
			num = 0;
		}
		num = Math.Max(0, Math.Min(max, num));
		if (iMaxBitsSrc > 16)
		{
			// For sources deeper than 16 bits the clamped value is rescaled to 0..65535 with
			// rounding, e.g. 20 bits: 1048575 maps to 65535 and 524288 to 32768.
			return (int)((num * 65535L + max / 2) / max);
		}
		return num;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int ScaleToDepth(ushort valRaw, int iMaxBitsSrc)
	{
		if (iMaxBitsSrc <= 16)
		{
			return valRaw;
		}
		int num = GetBitMask(iMaxBitsSrc);
		// Inverse of the scaling in ParseScaledInt: a 16-bit stored value is stretched back to the
		// source mask with rounding, e.g. 65535 at 20 bits gives 1048575.
		return (int)((((long)(ulong)valRaw * (long)num) + 32767) / 65535);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void InitializeRange(ref DecodeRequest src, int iMaxBitsSrc)
	{
		// Arrays shorter than four entries are replaced so the four-channel loop below cannot
		// index past the end.
		if (src.RawImage == null || src.RawImage.Length < 4)
		{
			src.RawImage = new ushort[4];
		}
		if (src.CurveTable == null || src.CurveTable.Length < 4)
		{
			src.CurveTable = new ushort[4];
		}
		// Each of the four channels starts with low 0 and high at the largest value for the depth,
		// so the result passes IsWithinRange for the same depth.
		ushort max = (iMaxBitsSrc >= 16) ? ushort.MaxValue : ((ushort)((1 << iMaxBitsSrc) - 1));
		for (int i = 0; i < 4; i++)
		{
			src.RawImage[i] = 0;
			src.CurveTable[i] = max;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsWithinRange(DecodeRequest src, int iMaxBitsOut)
	{
		if (src.RawImage == null || src.RawImage.Length < 4 || src.CurveTable == null || src.CurveTable.Length < 4)
		{
			return false;
		}
		// Below 16 bits the maximum is 2^n - 1, e.g. 255 for 8 bits; 16 or more bits use the full
		// ushort range.
		ushort num = (ushort)((iMaxBitsOut < 16) ? ((1 << iMaxBitsOut) - 1) : 65535);
		for (int i = 0; i < 4; i++)
		{
			// Each of the four channels needs a low value below the maximum and a high value above
			// its low value, so equal low and high bounds are rejected.
			if (src.RawImage[i] >= num || src.CurveTable[i] > num || src.CurveTable[i] <= src.RawImage[i])
			{
				return false;
			}
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool ResetStatus(ref DecodeRequest src)
	{
		// Only the Linear and Log profiles are reset; the return value tells the caller whether
		// anything changed.
		if (src.Profile == Rendering4.RenderMode.Linear || src.Profile == Rendering4.RenderMode.Log)
		{
			src.Profile = default;
			src.Exif = ei.DemosaicMode.Bilinear;
			return true;
		}
		return false;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static int GetClampedDuration(DecodeRequest request)
	{
		// Zero or negative means unset and maps to the 30 default; larger values are clamped
		// to 300.
		if (request.NoiseLevel <= 0)
		{
			return 30;
		}
		return Maximum(1, Minimum(300, request.NoiseLevel));
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static bool IsEnabled(DecodeRequest request)
	{
		return request.HasThumbnail;
	}

	/// <summary>Normalizes the state the dialog confirmed: profiles that reset do so (ResetStatus).</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void NormalizeConfirmedRequest(ref DecodeRequest request)
	{
		ResetStatus(ref request);
	}

	[MethodImpl(MethodImplOptions.NoInlining)] private static int Maximum(int first, int second) { return Math.Max(first, second); }
	[MethodImpl(MethodImplOptions.NoInlining)] private static int Minimum(int first, int second) { return Math.Min(first, second); }

	// The file data read for decoding, by file and variant (TryLoadFileData); documents drop theirs when they close.
	private static readonly object cacheLock = new object();

	private static readonly Dictionary<string, CacheEntry> cacheEntries = new Dictionary<string, CacheEntry>((StringComparer)GetIgnoreCaseComparer());

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void RemoveCacheEntry(object name, object variant)
	{
		if (IsNameEmpty(name))
		{
			return;
		}

		object sync = cacheLock;
		bool lockTaken = false;
		try
		{
			// Monitor.Enter with lockTaken ensures the finally releases the lock only if it
			// was actually acquired.
			Monitor.Enter(sync, ref lockTaken);
			string key = (string)BuildCacheKey(name, variant);
			cacheEntries.Remove(key);
		}
		finally
		{
			if (lockTaken)
			{
				ExitLock(sync);
			}
		}
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static object GetIgnoreCaseComparer()
	{
		// Ordinal comparison ignoring case, so lookups do not depend on the current culture.
		return StringComparer.OrdinalIgnoreCase;
	}

	private partial class CacheEntry
	{
		public object Payload = default;

		public DateTime? Timestamp = default;

		public int Counter = default;

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CacheEntry()
		{
			// WarmUp runs before field initialisation in every nested type, so any shared
			// setup is in place before fields are touched.
			WarmUp();
			InitializeFields(this);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void WarmUp()
		{
			Bootstrapper.Initialize();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)] private static bool IsNameEmpty(object text) { return string.IsNullOrEmpty((string)text); }
	[MethodImpl(MethodImplOptions.NoInlining)] private static object BuildCacheKey(object name, object variant) { return string.Concat(name, "|", variant); }
	[MethodImpl(MethodImplOptions.NoInlining)] private static void ExitLock(object sync) { Monitor.Exit(sync); }
	[MethodImpl(MethodImplOptions.NoInlining)] private static void InitializeFields(object instance) { }
}
