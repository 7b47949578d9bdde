/*
 * RasterBuffer holds a decoded raster: a sample array, width, height, bit depth and a storage
 * format code. Its setters are internal, so only code in the same assembly, such as ImageLoader,
 * fills them. The array is kept by reference, not copied.
 */
using System.Runtime.CompilerServices;
using Diagnostics2;

namespace Imaging.Raster
{
	public sealed partial class RasterBuffer
	{
		private ushort[] samples;

		private int width;

		private int height;

		private int bitDepth;

		private int storageFormat;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public ushort[] GetSamples()
		{
			return samples;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetSamples(ushort[] e)
		{
			// Later changes to the array by its owner are seen through GetSamples.
			samples = e;
		}

		public int Width
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return width; }

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set { width = value; }
		}

		public int Height
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return height; }

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set { height = value; }
		}

		public int BitDepth
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return bitDepth; }

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set { bitDepth = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetStorageFormat()
		{
			return storageFormat;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetStorageFormat(int e)
		{
			storageFormat = e;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RasterBuffer()
		{
			// Bootstrapper.EnsureInitialized runs on every construction, before the new instance
			// is passed to Register.
			Initialize();
			Register(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
			Bootstrapper.EnsureInitialized();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Register(object buffer)
		{
		}
	}
}
