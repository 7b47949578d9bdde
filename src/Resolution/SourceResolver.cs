using System;
using System.Runtime.CompilerServices;
namespace Resolution
{
	/// <summary>
	/// 帧数据源解析模块，根据设备状态创建帧序列输入源
	/// </summary>
	public static class SourceResolver
	{
		/// <summary>
		/// 将对象实例转换为帧序列输入源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryOpenSource(object e, out Decoding2.ImageDecoder h, out string i)
		{
			// Both outs are cleared first so every false return leaves no decoder, and callers
			// read only the message string.
			h = null;
			i = null;
			// A page that is null or not engaged gets one fixed message before any header is
			// parsed.
			if (e == null || !SourceResolver.IsValid(e))
			{
				i = (string)SourceResolver.GetResourceString(265160);
				return false;
			}
			// The cast assumes any non-null page is an ImageDockContent; another type throws
			// InvalidCastException rather than returning false.
			return SourceResolver.TryResolveSource(((App.Docking3.ImageDockContent)e).Metrics, out h, out i);
		}

		/// <summary>
		/// 根据设备状态创建文件或文件列表形式的帧序列输入源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryResolveSource(App.Docking5.AnimatedImagePanel.DeviceState e, out Decoding2.ImageDecoder h, out string i)
		{
			h = null;
			i = null;
			Imaging9.ImageInfo info;
			if (!Imaging9.ImageInfo.TryParseHeader(e, out info, out i))
			{
				return false;
			}
			// The header value from GetEntryCount is used as the byte size of one frame, not as a
			// frame count.
			int num = SourceResolver.GetEntryCount(info);
			// A file list wins over a single path only when Mode is 2 and the list is
			// non-empty; an empty list falls through to the single-file path.
			if (e.Mode == 2 && e.FileNames != null && e.FileNames.Length != 0)
			{
				if (!SourceResolver.ValidateFrameFiles(e.FileNames, e.CacheKey, num, out i))
				{
					return false;
				}
				h = new ArraySources.ArrayFrameSource(e.FileNames, e.CacheKey, num);
				return true;
			}
			if (SourceResolver.IsEmptyString(e.FilePath))
			{
				i = (string)SourceResolver.GetResourceString(265224);
				return false;
			}
			// Only Mode 1 has its length checked here; any other mode reaches
			// FileFrameSource unchecked and gets its frame count from the file length alone.
			if (e.Mode == 1 && !SourceResolver.ValidateFrameFile(e.FilePath, e.CacheKey, num, out i))
			{
				return false;
			}
			h = new FileSources.FileFrameSource(e.FilePath, e.CacheKey, num);
			return true;
		}

		/// <summary>
		/// 获取页面内容的帧大小（字节）
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetFrameSize(object e)
		{
			if (e == null)
			{
				return 0;
			}
			return SourceResolver.GetStateFrameSize(((App.Docking3.ImageDockContent)e).Metrics);
		}

		/// <summary>
		/// 从设备状态的头信息读取帧大小（字节）
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int ReadFrameSize(App.Docking5.AnimatedImagePanel.DeviceState e)
		{
			Imaging9.ImageInfo h;
			string text;
			// Any header failure is reported as a zero frame size and its message is dropped.
			if (!Imaging9.ImageInfo.TryParseHeader(e, out h, out text))
			{
				return 0;
			}
			return SourceResolver.GetEntryCount(h);
		}

		/// <summary>
		/// 判断文件列表中的每个文件长度是否等于块大小
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateFrameFiles(object e, object h, int i, out string j)
		{
			j = null;
			// In the list form every file must be exactly one frame long, so a file one byte short
			// or long rejects the whole list.
			if (e == null || ((Array)e).Length == 0)
			{
				j = (string)SourceResolver.GetResourceString(265290);
				return false;
			}
			object[] files = (object[])e;
			for (int num = 0; num < files.Length; num++)
			{
				long length;
				// The first unreadable file stops the loop and its own message is passed through.
				if (!App.Docking5.AnimatedImagePanel.TryGetFileLength(files[num], h, out length, out j))
				{
					return false;
				}
				if (length != i)
				{
					j = (string)SourceResolver.FormatArgs(SourceResolver.GetResourceString(265350), files[num], length, i);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 判断文件长度是否为块大小的整数倍
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateFrameFile(object e, object h, int i, out string j)
		{
			j = null;
			long length;
			if (!App.Docking5.AnimatedImagePanel.TryGetFileLength(e, h, out length, out j))
			{
				return false;
			}
			// A file shorter than one frame is reported apart from a ragged tail, so the message
			// can give both sizes.
			if (length < i)
			{
				j = (string)SourceResolver.FormatArgs(SourceResolver.GetResourceString(265510), e, length, i);
				return false;
			}
			// Example: 10,000 bytes with 4,096-byte frames leaves 1,808 bytes over, which is shown
			// as the fourth format argument.
			if (length % i != 0L)
			{
				j = (string)SourceResolver.FormatArray(SourceResolver.GetResourceString(265688), new object[] { e, length, i, length % i });
				return false;
			}
			return true;
		}

		/// <summary>
		/// 判断页面内容是否处于可用状态
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsValid(object e)
		{
			return ((App.Docking3.ImageDockContent)e).IsEngaged();
		}

		/// <summary>
		/// 本地化字符串资源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetResourceString(int e)
		{
			return Resources2.ResourceStrings.GetString(e);
		}

		/// <summary>
		/// 获取头信息中的块大小
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetEntryCount(object e)
		{
			return ((Imaging9.ImageInfo)e).GetMiddle();
		}

		/// <summary>
		/// 判断帧序列的字符串是否为空
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEmptyString(object e)
		{
			return string.IsNullOrEmpty((string)e);
		}

		/// <summary>
		/// 获取设备状态的帧大小（字节）
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetStateFrameSize(App.Docking5.AnimatedImagePanel.DeviceState e)
		{
			return SourceResolver.ReadFrameSize(e);
		}

		/// <summary>
		/// 根据字符串格式进行格式化字符串
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatArgs(object e, object h, object i, object j)
		{
			return string.Format((string)e, h, i, j);
		}

		/// <summary>
		/// 根据字符串格式进行格式化字符串
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatArray(object e, object h)
		{
			return string.Format((string)e, (object[])h);
		}
	}
}
