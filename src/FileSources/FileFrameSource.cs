/*
 * Reads fixed-size frames from one file laid out as consecutive blocks, frame n starting at n
 * times the block size. The constructor counts frames once from the length given by
 * AnimatedImagePanel.TryGetFileLength, using both constructor strings. TryRead opens a read-only
 * FileStream on the stored path alone the first time it runs and keeps it open across calls until
 * Dispose closes it. Every failure, including exceptions thrown while opening or reading, comes
 * back as false with a message.
 */
using System;
using System.Runtime.CompilerServices;
namespace FileSources
{
	/// <summary>
	/// 基于单个文件的帧数据源，按固定块大小读取帧数据
	/// </summary>
	public sealed partial class FileFrameSource : Decoding2.ImageDecoder, IDisposable
	{
		private readonly object path;

		/// <summary>
		/// Null until the first TryRead; Dispose resets it to null, so a later TryRead opens the
		/// file again.
		/// </summary>
		private object stream;

		/// <summary>
		/// Fixed at construction and not refreshed if the file changes; TryRead checks the live
		/// stream length instead.
		/// </summary>
		private int frameCount;

		private int blockSize;

		/// <summary>
		/// 初始化 <see cref="FileFrameSource"/> 类的新实例
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public FileFrameSource(string e, string h, int i)
		{
			FileFrameSource.ResetLogState();
			Register(this);
			this.path = e;
			this.SetBlockSize(i);
			// The second argument is used only for this length lookup and is not kept.
			this.FrameCount = FileFrameSource.ComputeFrames(e, h, i);
		}

		/// <summary>
		/// 原始帧序列的数量
		/// </summary>
		public int FrameCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.frameCount;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				this.frameCount = value;
			}
		}

		/// <summary>
		/// 每帧的块大小
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetBufferSize()
		{
			return this.blockSize;
		}

		/// <summary>
		/// 设置每帧的块大小
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBlockSize(int e)
		{
			this.blockSize = e;
		}

		/// <summary>
		/// 数据源的文件路径
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetPath()
		{
			return (string)this.path;
		}

		/// <summary>
		/// 尝试获取指定帧的数据
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryRead(int e, byte[] h, out string i)
		{
			i = null;
			if (h == null || h.Length < this.GetBufferSize())
			{
				i = (string)FileFrameSource.GetResourceString(261914);
				return false;
			}
			// With 10 frames, e = 12 becomes 9. With 0 frames the inner Maximum turns -1 into 0,
			// so index 0 is tried and the length check below decides.
			int index = FileFrameSource.Maximum(0, FileFrameSource.Minimum(e, FileFrameSource.Maximum(0, this.FrameCount - 1)));
			// Computed in long because the product can exceed int: index 100000 times block 65536
			// is 6,553,600,000.
			long offset = (long)index * (long)this.GetBufferSize();
			// The index is never negative, so a negative offset arises only from a negative block
			// size.
			if (offset < 0L)
			{
				i = (string)FileFrameSource.GetResourceString(265926);
				return false;
			}
			try
			{
				// FileMode.Open throws if the file is missing; the catch below turns that into the
				// returned message.
				this.OpenStream();
				// With block 1024 and a 3000-byte file, frame 1 ends at 2048 and is read, while
				// frame 2 would end at 3072 and is rejected, so trailing partial blocks are never
				// read.
				if (this.stream == null || offset + this.GetBufferSize() > FileFrameSource.GetStreamLength(this.stream))
				{
					i = (string)FileFrameSource.GetResourceString(266010);
					return false;
				}
				FileFrameSource.SeekStream(this.stream, offset, System.IO.SeekOrigin.Begin);
				int num2 = 0;
				// Stream.Read may return fewer bytes than requested, so the loop continues until
				// the block is full; a result of 0 means the file ended early.
				while (num2 < this.GetBufferSize())
				{
					int read = FileFrameSource.ReadStream(this.stream, h, num2, this.GetBufferSize() - num2);
					if (read <= 0)
					{
						i = (string)FileFrameSource.GetResourceString(266088);
						return false;
					}
					num2 += read;
				}
				return true;
			}
			catch (Exception ex)
			{
				// The stream, if already opened, stays open for later calls.
				i = (string)FileFrameSource.GetExceptionMessage(ex);
				return false;
			}
		}

		/// <summary>
		/// 释放文件流资源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Safe to call repeatedly; only the first call after an open closes anything.
			if (this.stream != null)
			{
				FileFrameSource.DisposeStream(this.stream);
				this.stream = null;
			}
		}

		/// <summary>
		/// 获取文件流
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OpenStream()
		{
			// Opens once per stream lifetime; FileShare.Read lets other readers open the file but
			// not writers.
			if (this.stream == null)
			{
				System.IO.FileStream disposable = new System.IO.FileStream((string)this.path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				this.stream = disposable;
			}
		}

		/// <summary>
		/// 根据文件长度计算帧数量
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int CountFramesInFile(object e, object h, int i)
		{
			// A non-positive block size yields 0 here, which also keeps the division below from
			// failing.
			if (FileFrameSource.IsNullOrEmptyText(e) || i <= 0)
			{
				return 0;
			}
			long num;
			string error;
			if (!App.Docking5.AnimatedImagePanel.TryGetFileLength(e, h, out num, out error))
			{
				return 0;
			}
			if (num <= 0L)
			{
				return 0;
			}
			// A 3000-byte file with block 1024 gives 2. A 500-byte file gives 0, raised to 1, so
			// it reports one frame even though TryRead will reject it as too short.
			return FileFrameSource.Maximum(1, (int)(num / (long)i));
		}

		/// <summary>
		/// 重置日志状态
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ResetLogState()
		{
			Diagnostics2.Bootstrapper.Reset();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Register(object source)
		{
		}

		/// <summary>
		/// 根据文件长度计算帧数量
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeFrames(object e, object h, int i)
		{
			return FileFrameSource.CountFramesInFile(e, h, i);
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
		/// 取两个数值中的较大值
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int Maximum(int e, int h)
		{
			return Math.Max(e, h);
		}

		/// <summary>
		/// 取两个数值中的较小值
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int Minimum(int e, int h)
		{
			return Math.Min(e, h);
		}

		/// <summary>
		/// 获取流的长度
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetStreamLength(object e)
		{
			return ((System.IO.Stream)e).Length;
		}

		/// <summary>
		/// 定位流的位置
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long SeekStream(object e, long h, System.IO.SeekOrigin i)
		{
			return ((System.IO.Stream)e).Seek(h, i);
		}

		/// <summary>
		/// 读取流的数据
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadStream(object e, object h, int i, int j)
		{
			// Returns the count actually read, which may be below j.
			return ((System.IO.Stream)e).Read((byte[])h, i, j);
		}

		/// <summary>
		/// 获取错误信息
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetExceptionMessage(object e)
		{
			return ((Exception)e).Message;
		}

		/// <summary>
		/// 关闭读取流
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeStream(object e)
		{
			((System.IO.Stream)e).Dispose();
		}

		/// <summary>
		/// 判断原始数据源文件名的字符串是否为空
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNullOrEmptyText(object e)
		{
			return string.IsNullOrEmpty((string)e);
		}
	}
}
