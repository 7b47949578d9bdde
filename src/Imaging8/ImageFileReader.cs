/*
 * Reads raw image frames from one or more files, using an ImageHeader to get the frame size, the
 * layout and the header offset. The constructor copies the paths, checks the files against the
 * header with ValidateFiles, and fixes the frame count before it builds a descriptor from the
 * header fields. TryReadFrame calls ReadFrameData to seek to the frame's byte position and fill a
 * buffer, then wraps the bytes in an ImageBuffer. For the packedFrames layout, one stream is
 * opened on first use and reused by later reads until Dispose closes it. The many small static
 * helpers each cast an object argument and call one member.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Reporting2;
using Diagnostics2;
using hp;
using hu;
using ImageFilters2;
using Imaging6;
using Imaging7;
using Rendering5;
using ir;

namespace Imaging8
{
	public sealed partial class ImageFileReader : FrameSource, IDisposable
	{
		/// <summary>
		/// Source of every size, offset and layout value; it is read again on each call rather than
		/// cached.
		/// </summary>
		private readonly ImageHeader header;

		/// <summary>
		/// Private copy of the caller's paths; only index 0 is used unless the layout is
		/// onePerLayer.
		/// </summary>
		private readonly string[] filePaths;

		private readonly string fileName;

		private readonly ImageDescriptor profile;

		/// <summary>
		/// Open stream kept only for the packedFrames layout; it is null until the first read and
		/// again after Dispose.
		/// </summary>
		private Stream sharedStream;

		/// <summary>
		/// Set once from ValidateFiles; ReadFrameData rejects indexes outside 0 to frameCount - 1.
		/// </summary>
		private readonly int frameCount;

		/// <summary>
		/// Throws if header is null, if filePaths is null or empty, or if the files don't match the
		/// header, so a built reader always has at least one valid frame.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ImageFileReader(string[] filePaths, ImageHeader header)
		{
			EnsureRuntime();
			RegisterInstance(this);
			if (header == null)
			{
				throw new ArgumentNullException((string)LookupString(264398));
			}
			if (filePaths == null || filePaths.Length == 0)
			{
				throw new ArgumentException((string)LookupString(264414));
			}
			this.header = header;
			// Cloned so that later changes to the caller's array can't redirect reads; Array.Clone
			// copies the element references, and strings are immutable.
			this.filePaths = (string[])CloneArray(filePaths);
			fileName = (string)GetFileNameOf(this.filePaths[0]);
			// Validation must come after filePaths and header are assigned, because ValidateFiles
			// reads both fields.
			if (!ValidateFiles(out int totalFrames, out string errorMessage))
			{
				throw new InvalidOperationException(errorMessage);
			}
			frameCount = totalFrames;
			// The descriptor copies header fields once; the description is the full first path,
			// while GetPath returns only its file name.
			ImageDescriptor descriptor = new ImageDescriptor();
			SetProfileKind(descriptor, ImageKind.packedLayers);
			SetProfileLayout(descriptor, GetSourceLayout(header));
			SetProfileWidth(descriptor, GetSourceWidth(header));
			SetProfileHeight(descriptor, GetSourceHeight(header));
			SetProfileBitDepth(descriptor, GetSourceBitDepth(header));
			SetProfileTitle(descriptor, GetSourceTitle(header));
			SetProfileChannels(descriptor, GetSourceFrameSize(header));
			SetProfileDescription(descriptor, this.filePaths[0]);
			SetProfileStride(descriptor, GetSourceStride(header));
			SetProfileStorageFormat(descriptor, GetSourceStorageFormat(header).ToString());
			SetProfileOffset(descriptor, GetSourceDataOffset(header));
			SetProfileHeaderLength(descriptor, GetSourceHeaderLength(header));
			profile = descriptor;
		}

		public ImageKind Kind
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return ImageKind.packedLayers;
			}
		}

		public int FrameCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return frameCount;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetBufferSize()
		{
			return GetSourceFrameSize(header);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetPath()
		{
			return fileName;
		}

		public ImageDescriptor Profile
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (ImageDescriptor)profile;
			}
		}

		/// <summary>
		/// Allocates a new frame-sized array on each call; use the other overload to reuse one
		/// buffer across reads.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryReadFrame(int frameIndex, out ImageBuffer record, out string errorMessage)
		{
			byte[] pixelData = new byte[GetSourceFrameSize(header)];
			return TryReadFrame(frameIndex, pixelData, out record, out errorMessage);
		}

		/// <summary>
		/// pixelData must hold at least one frame's bytes. The same array is passed on to the
		/// returned record, so reusing it for the next read changes the bytes behind earlier
		/// records.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryReadFrame(int frameIndex, byte[] pixelData, out ImageBuffer record, out string errorMessage)
		{
			record = null;
			if (!ReadFrameData(frameIndex, pixelData, out errorMessage))
			{
				return false;
			}
			ImageBuffer buffer = new ImageBuffer();
			SetFrameKind(buffer, ImageKind.packedLayers);
			SetFrameIndex(buffer, frameIndex);
			SetFrameWidth(buffer, GetSourceWidth(header));
			SetFrameHeight(buffer, GetSourceHeight(header));
			SetFrameBitDepth(buffer, GetSourceBitDepth(header));
			SetFrameDescription(buffer, GetSourceTitle(header));
			SetFrameData(buffer, pixelData);
			// In onePerLayer mode this is the frame's own file; otherwise it is always the first
			// path.
			SetFrameFileName(buffer, GetFramePath(frameIndex));
			SetFrameStride(buffer, GetSourceStride(header));
			SetFrameStorageFormat(buffer, GetSourceStorageFormat(header).ToString());
			SetFrameOffset(buffer, GetSourceDataOffset(header));
			SetFrameHeaderLength(buffer, GetSourceHeaderLength(header));
			record = buffer;
			return true;
		}

		/// <summary>
		/// Only the shared stream needs closing here; streams opened for other layouts are closed
		/// inside ReadFrameData.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			if (sharedStream != null)
			{
				CloseStream(sharedStream);
				sharedStream = null;
			}
		}

		/// <summary>
		/// Works out the frame count from file lengths, returning false with a message instead of
		/// throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateFiles(out int totalFrames, out string errorMessage)
		{
			totalFrames = 0;
			errorMessage = null;
			// onePerLayer: each file holds exactly one frame after the header offset. For example,
			// offset 512 and frame size 1000 require every file to be exactly 1512 bytes, and 4
			// such files give 4 frames.
			if (GetSourceLayout(header) == MatchMode.onePerLayer)
			{
				long expectedLength = GetSourceHeaderOffset(header) + GetSourceFrameSize(header);
				for (int j = 0; j < filePaths.Length; j++)
				{
					if (!FileExists(filePaths[j]))
					{
						errorMessage = (string)ConcatStrings(LookupString(264486), filePaths[j]);
						return false;
					}
					long actualLength = GetFileLength(new FileInfo(filePaths[j]));
					if (actualLength != expectedLength)
					{
						errorMessage = (string)ConcatAll(new string[]
						{
							(string)LookupString(264558),
							filePaths[j],
							(string)LookupString(264628),
							expectedLength.ToString(),
							(string)LookupString(264654),
							actualLength.ToString()
						});
						return false;
					}
				}
				totalFrames = filePaths.Length;
				return true;
			}
			// Every other layout reads only the first path; any further paths are ignored.
			if (!FileExists(filePaths[0]))
			{
				errorMessage = (string)ConcatStrings(LookupString(264676), filePaths[0]);
				return false;
			}
			// Bytes after the header offset; a file shorter than one frame fails before the
			// layout-specific checks.
			long dataLength = GetFileLength(new FileInfo(filePaths[0])) - GetSourceHeaderOffset(header);
			if (dataLength < GetSourceFrameSize(header))
			{
				errorMessage = (string)LookupString(264730);
				return false;
			}
			// singleFrame accepts only an exact fit; trailing bytes are an error rather than being
			// ignored.
			if (GetSourceLayout(header) == MatchMode.singleFrame)
			{
				if (dataLength == GetSourceFrameSize(header))
				{
					totalFrames = 1;
					return true;
				}
				errorMessage = (string)LookupString(264804);
				return false;
			}
			// Any other layout is treated as packed frames: offset 512, frame size 1000 and file
			// length 5512 give 5000 data bytes, which is 5 frames; 5500 data bytes would fail
			// here.
			if (dataLength % GetSourceFrameSize(header) != 0)
			{
				errorMessage = (string)LookupString(264880);
				return false;
			}
			totalFrames = (int)(dataLength / GetSourceFrameSize(header));
			return true;
		}

		/// <summary>
		/// Fills pixels with frame frameIndex; the buffer and index checks run before any file is
		/// opened.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ReadFrameData(int frameIndex, byte[] pixels, out string errorMessage)
		{
			errorMessage = null;
			if (pixels == null || pixels.Length < GetSourceFrameSize(header))
			{
				errorMessage = (string)LookupString(261914);
				return false;
			}
			if (frameIndex < 0 || frameIndex >= frameCount)
			{
				errorMessage = (string)LookupString(260842);
				return false;
			}
			string text = GetFramePath(frameIndex);
			// Offset for packed layouts is header offset plus index times frame size, with the
			// multiplication done in long so large files don't overflow int. Frame 3 with offset
			// 512 and size 1000 starts at byte 3512.
			long num = ((GetSourceLayout(header) == MatchMode.onePerLayer) ? GetSourceHeaderOffset(header) : (GetSourceHeaderOffset(header) + (long)frameIndex * (long)GetSourceFrameSize(header)));
			Stream stream = null;
			bool disposeStream = false;
			try
			{
				// Only packedFrames keeps its stream open; every other layout opens and closes a
				// file on each read.
				if (GetSourceLayout(header) != MatchMode.packedFrames)
				{
					stream = new FileStream(text, FileMode.Open, FileAccess.Read, FileShare.Read);
					disposeStream = true;
				}
				else
				{
					if (sharedStream == null)
					{
						sharedStream = new FileStream(text, FileMode.Open, FileAccess.Read, FileShare.Read);
					}
					stream = sharedStream;
				}
				// Position is set on every read, so the shared stream's position left by an
				// earlier read has no effect.
				SeekStream(stream, num);
				return ReadFully(stream, pixels, GetSourceFrameSize(header), out errorMessage);
			}
			catch (Exception ex)
			{
				errorMessage = (string)GetExceptionMessage(ex);
				return false;
			}
			finally
			{
				// disposeStream stays false for the shared stream, so this never closes it.
				if (disposeStream && stream != null)
				{
					CloseStream(stream);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFramePath(int frameIndex)
		{
			if (GetSourceLayout(header) != MatchMode.onePerLayer)
			{
				return filePaths[0];
			}
			return filePaths[frameIndex];
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked for, so it loops until byteCount bytes
		/// have arrived. A result of 0 means end of stream; for example, a file cut short 200 bytes
		/// into a 1000-byte frame fails here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ReadFully(Stream stream, byte[] pixels, int byteCount, out string errorMessage)
		{
			errorMessage = null;
			int num = 0;
			while (num < byteCount)
			{
				int num3 = ReadStream(stream, pixels, num, byteCount - num);
				if (num3 <= 0)
				{
					errorMessage = (string)LookupString(264984);
					return false;
				}
				num += num3;
			}
			return true;
		}

		/// <summary>
		/// Called first in the constructor, before any other work.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void EnsureRuntime()
		{
			Bootstrapper.Initialize();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RegisterInstance(object reader)
		{
		}

		/// <summary>
		/// Resolves numeric ids to message text; all error and exception messages here come from
		/// it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object LookupString(int id)
		{
			return ResourceStrings.GetString(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CloneArray(object array)
		{
			return ((Array)array).Clone();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileNameOf(object path)
		{
			return Path.GetFileName((string)path);
		}

		/// <summary>
		/// The helpers from here down each cast their object argument to the expected type and call
		/// one member; a wrong type throws InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileKind(object obj, ImageKind kind)
		{
			((ImageDescriptor)obj).Kind = kind;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static MatchMode GetSourceLayout(object obj)
		{
			return ((ImageHeader)obj).GetSourceInfo();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileLayout(object obj, MatchMode setting)
		{
			((ImageDescriptor)obj).SetMode(setting);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceWidth(object obj)
		{
			return ((ImageHeader)obj).Width;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileWidth(object obj, int value)
		{
			((ImageDescriptor)obj).Width = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceHeight(object obj)
		{
			return ((ImageHeader)obj).Height;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileHeight(object obj, int value)
		{
			((ImageDescriptor)obj).Height = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceBitDepth(object obj)
		{
			return ((ImageHeader)obj).BitDepth;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileBitDepth(object obj, int value)
		{
			((ImageDescriptor)obj).BitDepth = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSourceTitle(object obj)
		{
			return ((ImageHeader)obj).Describe();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileTitle(object obj, object value)
		{
			((ImageDescriptor)obj).SetName((string)value);
		}

		/// <summary>
		/// The byte size of one frame, used for buffer sizes, file length checks, read offsets and
		/// read counts.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceFrameSize(object obj)
		{
			return ((ImageHeader)obj).GetByteCount();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileChannels(object obj, int value)
		{
			((ImageDescriptor)obj).SetChannels(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileDescription(object obj, object value)
		{
			((ImageDescriptor)obj).SetDescription((string)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceStride(object obj)
		{
			return ((ImageHeader)obj).Stride;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileStride(object obj, int value)
		{
			((ImageDescriptor)obj).Stride = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static FilterPanel.BayerPattern GetSourceStorageFormat(object obj)
		{
			return ((ImageHeader)obj).StorageFormat;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileStorageFormat(object obj, object value)
		{
			((ImageDescriptor)obj).StorageFormat = (string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceDataOffset(object obj)
		{
			return ((ImageHeader)obj).GetFlags();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileOffset(object obj, int value)
		{
			((ImageDescriptor)obj).SetOffset(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceHeaderLength(object obj)
		{
			return ((ImageHeader)obj).GetOptions();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetProfileHeaderLength(object obj, int value)
		{
			((ImageDescriptor)obj).SetAlignment(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameKind(object obj, ImageKind value)
		{
			((ImageBuffer)obj).Kind = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameIndex(object obj, int value)
		{
			((ImageBuffer)obj).SetFrameIndex(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameWidth(object obj, int value)
		{
			((ImageBuffer)obj).Width = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameHeight(object obj, int value)
		{
			((ImageBuffer)obj).Height = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameBitDepth(object obj, int value)
		{
			((ImageBuffer)obj).BitDepth = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameDescription(object obj, object value)
		{
			((ImageBuffer)obj).SetName((string)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameData(object obj, object value)
		{
			((ImageBuffer)obj).SetPixelData((byte[])value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameFileName(object obj, object value)
		{
			((ImageBuffer)obj).SetCompression((string)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameStride(object obj, int value)
		{
			((ImageBuffer)obj).Stride = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameStorageFormat(object obj, object value)
		{
			((ImageBuffer)obj).StorageFormat = (string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameOffset(object obj, int value)
		{
			((ImageBuffer)obj).SetChannels(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFrameHeaderLength(object obj, int value)
		{
			((ImageBuffer)obj).SetPlanes(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CloseStream(object obj)
		{
			((Stream)obj).Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool FileExists(object obj)
		{
			return File.Exists((string)obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object lhs, object rhs)
		{
			return string.Concat((string)lhs, (string)rhs);
		}

		/// <summary>
		/// The value added before frame data in every offset calculation, in both ValidateFiles and
		/// ReadFrameData.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSourceHeaderOffset(object obj)
		{
			return ((ImageHeader)obj).GetPaletteSize();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetFileLength(object obj)
		{
			return ((FileInfo)obj).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatAll(object parts)
		{
			return string.Concat((string[])parts);
		}

		/// <summary>
		/// Setting Position requires a seekable stream; the FileStreams opened here support it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SeekStream(object obj, long value)
		{
			((Stream)obj).Position = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetExceptionMessage(object obj)
		{
			return ((Exception)obj).Message;
		}

		/// <summary>
		/// Returns the number of bytes actually read, which ReadFully adds up.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadStream(object obj, object buffer, int offset, int count)
		{
			return ((Stream)obj).Read((byte[])buffer, offset, count);
		}
	}
}
