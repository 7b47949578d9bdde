/*
 * Serves fixed-size frames where each frame comes from one entry of a file list. The constructor
 * copies the list and keeps a base value and a block size; TryRead clamps the requested index into
 * the list, fetches that entry's bytes through AnimatedImagePanel.TryReadCached, and copies the
 * first block of bytes into the caller's buffer. Failures return false with a resource-string
 * message instead of throwing. FrameCount and GetPath read the copied list, so later changes to
 * the caller's array do not reach them.
 */
using System;
using System.Runtime.CompilerServices;
namespace ArraySources
{
	/// <summary>
	/// 基于文件列表的帧数据源，每个文件对应一帧
	/// </summary>
	public sealed partial class ArrayFrameSource : Decoding2.ImageDecoder, IDisposable
	{
		/// <summary>
		/// Declared as object but always holds a string[]; the object[] casts in GetPath and
		/// TryRead rely on array covariance.
		/// </summary>
		private readonly object files;

		/// <summary>
		/// Passed unchanged to TryReadCached with every entry; the constructor does not check it
		/// for null.
		/// </summary>
		private readonly object basePath;

		private int blockSize;

		/// <summary>
		/// 初始化 <see cref="ArrayFrameSource"/> 类的新实例
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ArrayFrameSource(string[] e, string h, int i)
		{
			ArrayFrameSource.ResetLogState();
			Register(this);
			// A null list becomes an empty array, so FrameCount is 0 and TryRead reports the
			// empty-list message rather than throwing.
			this.files = ((e == null) ? new string[0] : (string[])ArrayFrameSource.CloneArray(e));
			this.basePath = h;
			// Stored unchecked; it is both the minimum buffer length TryRead demands and the
			// number of bytes it copies.
			this.SetBlockSize(i);
		}

		/// <summary>
		/// 帧序列的数量
		/// </summary>
		public int FrameCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return ((Array)this.files).Length;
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
		/// 第一帧对应的文件名
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetPath()
		{
			if (this.FrameCount <= 0)
			{
				return string.Empty;
			}
			return (string)((object[])this.files)[0];
		}

		/// <summary>
		/// 尝试获取指定索引处的帧数据。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryRead(int e, byte[] h, out string i)
		{
			i = null;
			// Larger buffers are accepted; bytes past the first block are left untouched.
			if (h == null || h.Length < this.GetBufferSize())
			{
				i = (string)ArrayFrameSource.GetResourceString(261914);
				return false;
			}
			object[] list = (object[])this.files;
			if (list.Length == 0)
			{
				i = (string)ArrayFrameSource.GetResourceString(265290);
				return false;
			}
			// With 5 files, e = -3 becomes 0 and e = 9 becomes 4, so out-of-range indices read the
			// nearest end frame instead of failing.
			int num = ArrayFrameSource.Maximum(0, ArrayFrameSource.Minimum(e, list.Length - 1));
			byte[] src;
			if (!App.Docking5.AnimatedImagePanel.TryReadCached(list[num], this.basePath, out src, out i))
			{
				return false;
			}
			// Cached data longer than one block is accepted and only its first block is copied;
			// shorter data is rejected.
			if (src == null || src.Length < this.GetBufferSize())
			{
				i = (string)ArrayFrameSource.GetResourceString(266164);
				return false;
			}
			ArrayFrameSource.CopyBytes(src, 0, h, 0, this.GetBufferSize());
			return true;
		}

		/// <summary>
		/// 释放由该对象占用的所有资源。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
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
		/// 克隆数组副本
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CloneArray(object e)
		{
			return ((Array)e).Clone();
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
		/// 取两个数值中的较小值
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int Minimum(int e, int h)
		{
			return System.Math.Min(e, h);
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
		/// 复制字节数据
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CopyBytes(object e, int h, object i, int j, int o)
		{
			Buffer.BlockCopy((Array)e, h, (Array)i, j, o);
		}
	}
}
