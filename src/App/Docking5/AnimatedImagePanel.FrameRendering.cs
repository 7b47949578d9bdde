/*
 * Converts raw YUV-style frame buffers described by a DeviceState into GDI+ bitmaps, and reads the
 * panel's frame settings from its controls into Device. RenderFromBytes and RenderIntoBitmap pin a
 * managed array and pass its pointer to RenderPointer. RenderPointer first tries
 * PixelScopeInterop.ProcessYuvToBitmap. Otherwise it repacks strided planes through
 * TryBuildBuffer, decodes into a locked 24bpp bitmap with the routine chosen by state.Format, and
 * widens to 32bpp if needed. A successful render is stored in currentImage. LoadSettings validates
 * and fills Device, then ComputeScale infers single or multi-frame mode from the file length;
 * ApplyLevelWithFilters sets busy state and the file list, and both end in LayoutControls.
 */
namespace App.Docking5
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using App.Imaging4;
	using Common;
	using Imaging9;
	using PixelScope2;
	using WeifenLuo.WinFormsUI.Docking;

	public partial class AnimatedImagePanel : DockContent
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public int RenderFromBytes(byte[] data, DeviceState state)
		{
			// Rejects null, empty and any array shorter than ComputeLength(state), so the decoders
			// never read past the array end; -1 is the failure code used by every render path
			// here.
			if (data == null || data.Length == 0 || data.Length < ComputeLength(state))
			{
				return -1;
			}

			// The pin stops the GC from moving the array while decoders read through the raw
			// pointer, and the finally releases it even if rendering throws. isRelease is false
			// because this memory is managed, not HGlobal, and must not be freed by RenderPointer.
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				return RenderPointer(handle.AddrOfPinnedObject(), state, false, null);
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Same as RenderFromBytes but renders into the caller's bitmap, which must match state's
		/// width and height and be Format24bppRgb or Format32bppRgb; otherwise RenderPointer
		/// returns -1.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public int RenderIntoBitmap(byte[] data, DeviceState state, Bitmap bitmap)
		{
			if (data == null || data.Length == 0 || bitmap == null || data.Length < ComputeLength(state))
			{
				return -1;
			}

			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				return RenderPointer(handle.AddrOfPinnedObject(), state, false, bitmap);
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Returns 0 on success and -1 on failure, catching all exceptions. When isRelease is true,
		/// pData is HGlobal memory this method frees on each early return after the null check and
		/// in the inner finally. A null target gets a new 32bppRgb bitmap that is disposed if
		/// decoding fails; a caller's target is never disposed. On success the bitmap, including a
		/// caller's target, becomes currentImage.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private int RenderPointer(IntPtr pData, DeviceState state, bool isRelease, Bitmap target)
		{
			try
			{
				if (pData == IntPtr.Zero)
				{
					return -1;
				}

				if (state.Width <= 0 || state.Height <= 0)
				{
					if (isRelease && IsHandleDifferent(pData, IntPtr.Zero))
					{
						FreeHGlobalMemory(pData);
					}
					return -1;
				}

				// isResultBitmapAlive marks a bitmap created here and so disposable on failure;
				// resultBmpIsDeepcopy marks a 32bpp destination that needs a 24bpp scratch bitmap
				// and a pixel copy afterwards.
				Bitmap resultBmp = target;
				bool isResultBitmapAlive = false;
				bool resultBmpIsDeepcopy = false;

				if (resultBmp == null)
				{
					resultBmp = new Bitmap(state.Width, state.Height, PixelFormat.Format32bppRgb);
					isResultBitmapAlive = true;
					resultBmpIsDeepcopy = true;
				}
				else
				{
					if (resultBmp.Width != state.Width || resultBmp.Height != state.Height)
					{
						if (isRelease && IsHandleDifferent(pData, IntPtr.Zero))
						{
							FreeHGlobalMemory(pData);
						}
						return -1;
					}
					// A 24bpp target is decoded into directly, 32bppRgb goes through the scratch
					// path, and any other pixel format is rejected.
					if (resultBmp.PixelFormat == PixelFormat.Format32bppRgb)
					{
						resultBmpIsDeepcopy = true;
					}
					else if (resultBmp.PixelFormat != PixelFormat.Format24bppRgb)
					{
						if (isRelease && IsHandleDifferent(pData, IntPtr.Zero))
						{
							FreeHGlobalMemory(pData);
						}
						return -1;
					}
				}

				string errstr;
				// Fast path: when the interop call succeeds, it has filled resultBmp itself and
				// the decoder switch is skipped. Its error string is discarded; false simply falls
				// through to the managed decoders.
				if (PixelScopeInterop.ProcessYuvToBitmap(pData, state, resultBmp, out errstr, 0u))
				{
					if (isRelease && IsHandleDifferent(pData, IntPtr.Zero))
					{
						FreeHGlobalMemory(pData);
					}

					currentImage = resultBmp;
					return 0;
				}

				Bitmap resultProcBmp = resultBmp;
				Bitmap tmp_resultProcBmp = null;

				// The YuvConverter routines write 24bpp rows, so a 32bpp destination gets a
				// same-size 24bpp scratch bitmap. Example: a 640x480 Format32bppRgb target is
				// decoded into a 640x480 24bpp bitmap, then ConvertBitmapPixels copies it across.
				if (resultBmpIsDeepcopy)
				{
					tmp_resultProcBmp = new Bitmap(state.Width, state.Height, PixelFormat.Format24bppRgb);
					resultProcBmp = tmp_resultProcBmp;
				}

				bool result = false;
				BitmapData resultProcBmpLockBits = null;
				GCHandle hIn = default(GCHandle);
				IntPtr ptrIn = pData;

				try
				{
					try
					{
						byte[] converted;
						// When the source has explicit row strides, TryBuildBuffer returns a
						// tightly packed copy; it is pinned and ptrIn is redirected to it.
						// Otherwise ptrIn stays pData.
						if (TryBuildBuffer(pData, state, out converted))
						{
							hIn = GCHandle.Alloc(converted, GCHandleType.Pinned);
							ptrIn = hIn.AddrOfPinnedObject();
						}

						resultProcBmpLockBits = resultProcBmp.LockBits(new Rectangle(0, 0, state.Width, state.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
						// The LockBits stride includes GDI+ row padding to a multiple of 4 bytes,
						// e.g. width 641 gives 1923 bytes rounded to 1924. The decoders use it to
						// step between output rows, and it overwrites the 3*Width value
						// LoadSettings stored.
						cachedStride = resultProcBmpLockBits.Stride;

						IntPtr resultProcBmpLockBits_Scan0Ptr = resultProcBmpLockBits.Scan0;
						// Formats 0 to 11 each map to one decoder, and 11 picks between two by
						// IsSupportedFormat(Width). Any other value leaves the bitmap untouched
						// and makes result false below.
						switch (state.Format)
						{
							case 0:
								YuvConverter.ConvertMixedBufferToBgr(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 1:
								YuvConverter.ConvertYuvToBytes(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 2:
								YuvConverter.ConvertYuvToBytesAlternate(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 3:
								YuvConverter.DecodeRowsBackward(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 4:
								YuvConverter.DecodeRows(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 5:
								YuvConverter.DecodeYuvBlock(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 6:
								YuvConverter.DecodeBlockSecondary(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 7:
								YuvConverter.DecodeYuvBlockReversed(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 8:
								YuvConverter.DecodeBlockPrimary(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 9:
								YuvConverter.EncodeTileExtended(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 10:
								YuvConverter.DecodeRowsForward(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								break;
							case 11:
								if (IsSupportedFormat(state.Width))
								{
									YuvConverter.ConvertFrameViaHelper(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								}
								else
								{
									YuvConverter.EncodeTile(ptrIn, state.ColorMatrix, state.Width, state.Height, cachedStride, ref resultProcBmpLockBits_Scan0Ptr);
								}

								break;
						}

						// result only checks that Format was in range; a decoder signals failure
						// by throwing, which the catch turns into false.
						result = (state.Format >= 0) && (state.Format <= 11);
					}
					catch (Exception)
					{
						result = false;
					}
				}
				finally
				{
					// Bits are unlocked before ConvertBitmapPixels locks the scratch bitmap again,
					// and the pin is released only after decoding. Freeing pData here covers the
					// slow path.
					if (resultProcBmpLockBits != null)
					{
						resultProcBmp.UnlockBits(resultProcBmpLockBits);
					}

					if (hIn.IsAllocated)
					{
						hIn.Free();
					}

					if (isRelease && IsHandleDifferent(pData, IntPtr.Zero))
					{
						FreeHGlobalMemory(pData);
					}

					// The copy into the 32bpp destination happens only on success. The scratch
					// bitmap is disposed either way, and a bitmap created here is disposed on
					// failure so it never reaches currentImage.
					if (resultBmpIsDeepcopy && result)
					{
						ConvertBitmapPixels(tmp_resultProcBmp, resultBmp);
					}

					if (tmp_resultProcBmp != null)
					{
						tmp_resultProcBmp.Dispose();
					}

					if (!result && isResultBitmapAlive)
					{
						resultBmp.Dispose();
					}
				}

				if (!result)
				{
					return -1;
				}

				currentImage = resultBmp;
				return 0;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Parses the header twice, once with the real strides and once with all four strides
		/// zeroed to describe a packed layout. It then copies the first plane region and, depending
		/// on flags, one or two more regions from source offsets and strides to packed ones. It
		/// returns false when either parse fails or no stride is positive, and the caller then uses
		/// pData as-is.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool TryBuildBuffer(IntPtr pData, DeviceState state, out byte[] converted)
		{
			converted = null;

			ImageInfo sourceInfo;
			string error;
			if (!ImageInfo.TryParseHeader(state, out sourceInfo, out error))
			{
				return false;
			}

			// No positive stride means the data already uses the default layout, so no copy is
			// needed.
			if (state.YRowStride <= 0 && state.UvRowStride <= 0 && state.ChromaRowStride <= 0 && state.VRowStride <= 0)
			{
				return false;
			}

			DeviceState packedState = state;
			packedState.YRowStride = packedState.UvRowStride = packedState.ChromaRowStride = packedState.VRowStride = 0;

			ImageInfo packedInfo;
			if (!ImageInfo.TryParseHeader(packedState, out packedInfo, out error))
			{
				return false;
			}

			// The whole strided source is copied into managed memory sized by sourceInfo, so pData
			// must hold at least that many bytes.
			byte[] source = new byte[ReadBufferInt(sourceInfo)];
			Marshal.Copy(pData, source, 0, source.Length);

			converted = new byte[ReadBufferInt(packedInfo)];
			// Getter results feed CopyRows by position: source offset and stride, target offset
			// and stride, then row length and row count, the last two taken from sourceInfo only.
			CopyRows(source, GetRowCount(sourceInfo), GetSampleCount(sourceInfo), converted, GetRowCount(packedInfo), GetSampleCount(packedInfo), GetRowStride(sourceInfo), GetPixelOffset(sourceInfo));

			// IsEnabledFlag adds one more region and IsDirtyFlag adds two; if neither is set, only
			// the first region is copied. GetRightValue gives the row count for these extra
			// regions.
			if (IsEnabledFlag(sourceInfo))
			{
				CopyRows(source, GetLeftValue(sourceInfo), GetBitDepth(sourceInfo), converted, GetLeftValue(packedInfo), GetBitDepth(packedInfo), GetTopValue(sourceInfo), GetRightValue(sourceInfo));
			}
			else if (IsDirtyFlag(sourceInfo))
			{
				CopyRows(source, GetBottomValue(sourceInfo), GetChannelCount(sourceInfo), converted, GetBottomValue(packedInfo), GetChannelCount(packedInfo), GetHeightValue(sourceInfo), GetRightValue(sourceInfo));
				CopyRows(source, GetWidthValue(sourceInfo), GetDepthValue(sourceInfo), converted, GetWidthValue(packedInfo), GetDepthValue(packedInfo), GetLengthValue(sourceInfo), GetRightValue(sourceInfo));
			}

			return true;
		}

		/// <summary>
		/// Copies rowCount rows of rowLength bytes, stepping each side by its own stride; a
		/// rowCount of 0 copies nothing. Example: strides 1024 and 640, length 640, 480 rows copies
		/// row i from byte 1024*i to byte 640*i. Buffer.BlockCopy throws ArgumentException if a row
		/// runs past either array.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void CopyRows(byte[] source, int sourceOffset, int sourceStride, byte[] target, int targetOffset, int targetStride, int rowLength, int rowCount)
		{
			for (int i = 0; i < rowCount; i++)
			{
				Buffer.BlockCopy(source, sourceOffset + i * sourceStride, target, targetOffset + i * targetStride, rowLength);
			}
		}

		/// <summary>
		/// Each 3-byte source pixel goes into the first 3 bytes of a 4-byte destination pixel, and
		/// the fourth byte is set to 0. Both bitmaps are locked over the source's rectangle, so the
		/// destination must be at least that large. Each row uses its own bitmap's stride, and the
		/// finally unlocks whatever was locked even if the second LockBits throws.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static unsafe void ConvertBitmapPixels(Bitmap bmpSrc, Bitmap bmpDst)
		{
			if (bmpSrc == null || bmpDst == null)
			{
				return;
			}

			Rectangle rect = new Rectangle(0, 0, bmpSrc.Width, bmpSrc.Height);

			BitmapData bmpDataSrc = null, bmpDataDst = null;

			try
			{
				bmpDataSrc = bmpSrc.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				bmpDataDst = bmpDst.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

				for (int y = 0; y < bmpSrc.Height; y++)
				{
					byte* lineSrc = (byte*)bmpDataSrc.Scan0 + y * bmpDataSrc.Stride;
					byte* lineDst = (byte*)bmpDataDst.Scan0 + y * bmpDataDst.Stride;

					for (int x = 0; x < bmpSrc.Width; x++)
					{
						byte* pixelSrc = lineSrc + x * 3;
						byte* pixelDst = lineDst + x * 4;

						pixelDst[0] = pixelSrc[0];
						pixelDst[1] = pixelSrc[1];
						pixelDst[2] = pixelSrc[2];

						pixelDst[3] = 0;
					}
				}
			}
			finally
			{
				if (bmpDataSrc != null)
				{
					bmpSrc.UnlockBits(bmpDataSrc);
				}
				if (bmpDataDst != null)
				{
					bmpDst.UnlockBits(bmpDataDst);
				}
			}
		}

		/// <summary>
		/// Reads the settings controls into Device and returns false after a message box on any
		/// parse error or invalid value. Fields assigned before a failure stay in Device.
		/// ComputeScale and SyncSettings run only after every check passes.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool LoadSettings()
		{
			bool result;

			// Mode comes from tagSource at the combo's selected index, only while isBusy and the
			// index is in range; otherwise it is 0. Any nonzero mode forces FrameLayout 1.
			if (isBusy && infoPanel != null && ((ComboBox)infoPanel).SelectedIndex >= 0 && ((ComboBox)infoPanel).SelectedIndex < ((int[])tagSource).Length)
			{
				Device.Mode = ((int[])tagSource)[((ComboBox)infoPanel).SelectedIndex];
			}
			else
			{
				Device.Mode = 0;
			}

			if (Device.Mode != 0)
			{
				Device.FrameLayout = 1;
			}

			Device.IsEnabled = true;
			Device.IsVisible = true;
			Device.IsLocked = true;
			Device.Format = ((ComboBox)aspectBox).SelectedIndex;
			Device.MatrixPreset = ((ComboBox)countSource).SelectedIndex;
			Device.ManualMatrix = IsRadioChecked(captionLabel);
			Device.PresetMatrix = IsRadioChecked(groupBox);

			// Format index 0 gives 1, 1–4 give 1.5, 5–10 give 2, and 11 gives 3; any other index,
			// such as -1 with no selection, keeps the previous Scale.
			switch (((ComboBox)aspectBox).SelectedIndex)
			{
				case 0:
					Device.Scale = 1d;
					break;
				case 1:
				case 2:
				case 3:
				case 4:
					Device.Scale = 1.5;
					break;
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
					Device.Scale = 2d;
					break;
				case 11:
					Device.Scale = 3d;
					break;
			}

			try
			{
				Device.Width = int.Parse(((Control)commandHost).Text);
				Device.Height = int.Parse(((Control)heightBox).Text);
				// With no frame-rate control the rate defaults to 30.
				Device.FrameRate = userState == null ? 30d : double.Parse(((Control)userState).Text);
				// Assumes 3 packed bytes per pixel, e.g. width 640 gives 1920; RenderPointer later
				// replaces this with the real LockBits stride.
				cachedStride = 3 * Device.Width;
				Device.ColorMatrix = new int[3, 3];
				Device.ColorMatrix[0, 0] = int.Parse(((Control)Cell00Text).Text);
				Device.ColorMatrix[0, 1] = int.Parse(((Control)Cell01Text).Text);
				Device.ColorMatrix[0, 2] = int.Parse(((Control)Cell02Text).Text);
				Device.ColorMatrix[1, 0] = int.Parse(((Control)Cell10Text).Text);
				Device.ColorMatrix[1, 1] = int.Parse(((Control)Cell11Text).Text);
				Device.ColorMatrix[1, 2] = int.Parse(((Control)Cell12Text).Text);
				Device.ColorMatrix[2, 0] = int.Parse(((Control)Cell20Text).Text);
				Device.ColorMatrix[2, 1] = int.Parse(((Control)Cell21Text).Text);
				Device.ColorMatrix[2, 2] = int.Parse(((Control)Cell22Text).Text);

				// Parsing runs before these checks, so non-numeric text goes straight to the catch
				// and its exception message is shown.
				if (Device.Width <= 0 || Device.Height <= 0)
				{
					MessageDialogs.ShowMessage(ForwardGetValue(LookupResourceValue(165190)), ForwardGetValue(LookupResourceValue(164850)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
					return false;
				}

				string error;
				if (!TryReadSettings(ref Device, out error))
				{
					MessageDialogs.ShowMessage(error, ForwardGetValue(LookupResourceValue(164850)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
					return false;
				}

				// Accepted frame rates run from 0.1 to 300 inclusive.
				if (Device.FrameRate < 0.1 || Device.FrameRate > 300d)
				{
					MessageDialogs.ShowMessage(ForwardGetValue(LookupResourceValue(245106)), ForwardGetValue(LookupResourceValue(164850)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
					return false;
				}

				// ComputeScale may override the Mode and FrameLayout chosen above, based on the
				// file length.
				ComputeScale();
				SyncSettings();
				result = true;
			}
			catch (Exception ex)
			{
				MessageDialogs.ShowMessage(ex.Message, ForwardGetValue(LookupResourceValue(164850)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
				result = false;
			}

			return result;
		}

		/// <summary>
		/// With no filters, the file list falls back to Device.FileNames.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void ApplyLevel(int level)
		{
			ApplyLevelWithFilters(level, null);
		}

		/// <summary>
		/// A level above 1 enables busy mode, which lets LoadSettings take Mode from the combo. A
		/// non-empty filter list is narrowed to paths FilterSet allows; null or empty uses
		/// Device.FileNames. When busy mode is disabled, Mode is reset to 0 before relayout.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void ApplyLevelWithFilters(int level, string[] filters)
		{
			bool enabled = level > 1;
			isBusy = enabled;
			frameCount = level;
			statusSource = filters != null && filters.Length != 0 ? filters.Where(FilterSet.Instance.IsPathAllowed).ToArray() : Device.FileNames;

			if (errorLabel != null)
			{
				SetVisible(errorLabel, true);
			}

			if (!enabled)
			{
				Device.Mode = 0;
			}

			LayoutControls();
		}

		/// <summary>
		/// Always reports false and ignores assignments.
		/// </summary>
		public bool Dirty
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return false;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		/// <summary>
		/// Returns early unless there is a path, positive dimensions and scale, and Mode is not 2.
		/// If the file length is an exact multiple of the frame size, more than one frame sets Mode
		/// and FrameLayout to 1, and exactly one sets both to 0. Example: a 3,110,400-byte file
		/// with 1,036,800-byte frames gives 3 frames and Mode 1. A remainder leaves Mode unchanged
		/// and skips LayoutControls.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void ComputeScale()
		{
			if (IsNullOrEmptyString(Device.FilePath) || Device.Width <= 0 || Device.Height <= 0 || Device.Scale <= 0d || Device.Mode == 2)
			{
				return;
			}

			long fileLength;
			string error;
			if (!TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out error))
			{
				return;
			}

			long frameSize = GetPageStateLength(Device);
			if (frameSize <= 0L || fileLength <= 0L || fileLength % frameSize != 0L)
			{
				return;
			}

			// This local shadows the frameCount field set by ApplyLevelWithFilters; only the local
			// is used here.
			long frameCount = fileLength / frameSize;
			if (frameCount > 1L)
			{
				Device.Mode = 1;
				Device.FrameLayout = 1;
			}
			else
			{
				Device.Mode = 0;
				Device.FrameLayout = 0;
			}

			LayoutControls();
		}
	}
}
