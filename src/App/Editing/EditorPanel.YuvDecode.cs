/*
 * Builds raw-image decode settings from the panel's controls, checks them against the data length,
 * and loads an entry into the host's animated panel. ProcessActiveBuffer and DrainPrimaryBuffer
 * each run a check and put its error text, or null to clear it, into a label. TryResolveTarget
 * fills a decode request from the controls and passes only when the data length fits the computed
 * frame size. BuildSyncRecord turns the controls into a DeviceState, which StoreRecord copies onto
 * the panel and UpdateRecordFlags marks as single- or multi-frame. CommitEntry and FinishEntry
 * wrap loading in InvokeUex and EndUpdate, and activate the entry only after that bracket closes.
 */
using System;
using System.Windows.Forms;
using Animation;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using Contracts;
using ImageFilters2;
using Imaging7;
using Rendering5;

namespace App.Editing
{
	public partial class EditorPanel : UserControl, ILayoutHost
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ProcessActiveBuffer()
		{
			// Without the label or a current item there is nothing to report or check, so the
			// label keeps its current text.
			if (TitleLabel == null)
				return;
			if (currentItem == null)
				return;
			string e;
			if (!TryGetError(out e))
			{
				// A failed check shows its message; a passing check clears the label with null.
				SetIhvText(TitleLabel, e);
				return;
			}
			SetIhvText(TitleLabel, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private AnimatedImagePanel.DeviceState BuildSyncRecord(ImageDockContent e)
		{
			// Fields not set below keep the values from the entry's Metrics.
			AnimatedImagePanel.DeviceState record = e.Metrics;
			if (TitleLabel != null)
			{
				record.Width = ToInt32Value(GetIhpAmount(TitleLabel));
				record.Height = ToInt32Value(GetIhrAmount(TitleLabel));
			}
			if (SubtitleLabel != null)
			{
				// Format is kept a valid index into SelectionKey: with four entries, a count of 7
				// becomes 3 and -1 becomes 0.
				record.Format = Clamp(GetJcxCount(SubtitleLabel), 0, ((Array)SelectionKey).Length - 1);
			}
			// When the auto flag is set, every stride written below is 0; when BufferD is null,
			// YRowStride keeps its Metrics value.
			bool auto = BufferD != null ? GetIkyFlag(BufferD) : false;
			if (BufferD != null)
			{
				record.YRowStride = auto ? 0 : ToInt32Value(GetIlaAmount(BufferD));
			}
			// All three chroma strides are reset first, so only the branch matching the format
			// sets one, and other formats keep all three at 0.
			record.UvRowStride = 0;
			record.ChromaRowStride = 0;
			record.VRowStride = 0;
			if (IsGkgFlag(record.Format) && BufferD != null)
			{
				record.UvRowStride = auto ? 0 : ToInt32Value(GetIlcAmount(BufferD));
			}
			else if (IsGkhFlag(record.Format) && BufferD != null)
			{
				// These formats get the same value in both ChromaRowStride and VRowStride.
				record.ChromaRowStride = record.VRowStride = auto ? 0 : ToInt32Value(GetIlcAmount(BufferD));
			}
			// Scale depends on Format, so it is set only after Format is final.
			record.Scale = ToAbxiValue(record.Format);
			if (ToolbarItem != null)
			{
				// The preset index is limited to 0..2, so 5 becomes 2.
				record.MatrixPreset = Clamp(GetJcxCount(ToolbarItem), 0, 2);
			}
			// The manual matrix takes the nine cells; otherwise the chosen standard gives its table.
			record.ManualMatrix = ToolbarHost != null && GetEnabledState(ToolbarHost);
			// PresetMatrix is always the opposite of ManualMatrix, which is false when ToolbarHost
			// is null.
			record.PresetMatrix = !record.ManualMatrix;
			if (record.ManualMatrix)
				record.ColorMatrix = ReadCellValues();
			else
				SetRecordMatrix(ref record, record.MatrixPreset);
			return record;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void DrainPrimaryBuffer()
		{
			if (StatusLabel == null)
				return;
			if (ItemBz == null)
				return;
			string e;
			// Same pattern as ProcessActiveBuffer, reporting into StatusLabel.
			if (!TryResolveTarget(out e))
			{
				SetIhvText(StatusLabel, e);
				return;
			}
			SetIhvText(StatusLabel, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool TryResolveTarget(out string e)
		{
			// e starts as null, so every passing return carries no error.
			e = null;
			ImageDockContent content = ActiveDocument(ItemBz);
			// No document or an empty current value counts as nothing to check.
			if (content == null)
				return true;
			if (IsNullOrEmptyText(GetCurrentValue(content)))
				return true;

			FilterPanel.DecodeRequest request = content.Options;
			// CropX must be set before ComputeOffset, which subtracts it from the computed length.
			request.CropX = ToInt32Value(GetNumericValue(SummaryText));
			long length = ComputeOffset(content, request, out e);
			// A length of zero fails; when CropX is at least the computed length, e may still be
			// null.
			if (length <= 0L)
				return false;

			int height = ToInt32Value(GetIhpAmount(StatusLabel));
			int top = ToInt32Value(GetIhrAmount(StatusLabel));
			request.RawHeight = height;
			request.TopMargin = top;
			request.RawWidth = IndexToBitDepth(GetJcxCount(HintText));
			request.Pattern = IndexToPattern(GetJcxCount(NoteText));
			// WhiteLevel is computed from the request as filled so far, so RawWidth and Pattern
			// must be set first.
			request.WhiteLevel = GetPdmCode(request);
			request.LeftMargin = IsJfuSet(BufferA) ? 0 : ToInt32Value(GetNumericValue(BufferB));
			// A height, top or WhiteLevel of zero or below is treated as incomplete input and
			// passes without a frame-size check.
			if (height <= 0)
				return true;
			if (top <= 0)
				return true;
			if (request.WhiteLevel <= 0)
				return true;

			ImageHeader header;
			// If the header cannot be built, its own error message is returned.
			if (!ImageHeader.TryCreate(request, MatchMode.Default, out header, out e))
				return false;
			long frameSize = GetAfyoIndex(header);
			if (frameSize > 0L)
			{
				// Exact-length content must hold exactly one frame; other content may hold any
				// whole number of frames: with a frame size of 1000, a length of 3000 passes while
				// 2500 and 500 fail.
				if (RequiresExactLength(content))
				{
					if (length == frameSize)
						return true;
				}
				else if (length >= frameSize && length % frameSize == 0L)
				{
					return true;
				}
			}
			// Every other case, including a frame size of zero, gets the resource message.
			e = (string)GetResource(135834);
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool IsValidHandle(object e)
		{
			if (e == null)
				return false;
			// Passes only for a loaded, active object whose clip payload is MatchMode.Exact.
			if (!IsLoaded2(e) || !IsActive(e))
				return false;
			AnimationClip clip = GetClip(e);
			if (clip == null)
				return false;
			return GetPayload(clip) == MatchMode.Exact;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static long ComputeOffset(object e, FilterPanel.DecodeRequest request, out string error)
		{
			error = null;
			if (e == null)
				return 0L;
			if (IsNullOrEmptyText(GetCurrentValue(e)))
				return 0L;
			int length;
			if (!FilterPanel.TryComputeLength(GetCurrentValue(e), request.CropX, request.Model, out length, out error))
				return 0L;
			// The result is floored at zero: a length of 4096 with CropX 96 gives 4000, and CropX
			// 5000 gives 0.
			return MaxOf(0, length - request.CropX);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void StoreRecord(AnimatedImagePanel.DeviceState e)
		{
			if (ItemBz == null)
				return;
			AnimatedImagePanel panel = GetAnimatedPanel(ItemBz);
			if (panel == null)
				return;
			// The panel's Device is read into a local, updated by ref, and assigned back, so the
			// property setter receives the merged values.
			AnimatedImagePanel.DeviceState settings = panel.Device;
			panel.CopySettings(e, ref settings);
			panel.Device = settings;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void UpdateRecordFlags(ref AnimatedImagePanel.DeviceState e)
		{
			// Mode 2 records are never reclassified here.
			if (e.Mode == 2)
				return;
			if (IsNullOrEmptyText(e.FilePath))
				return;
			if (e.Width <= 0)
				return;
			if (e.Height <= 0)
				return;
			if (e.Scale <= 0d)
				return;
			long fileLength;
			string error;
			// Any failure leaves Mode and FrameLayout unchanged.
			if (!AnimatedImagePanel.TryGetFileLength(e.FilePath, e.CacheKey, out fileLength, out error))
				return;
			long frameLength = GetFrameLength(e);
			if (frameLength <= 0L)
				return;
			if (fileLength <= 0L)
				return;
			// Only an exact multiple counts: 3000 bytes with 1000-byte frames gives 3 frames and
			// sets both fields to 1, while 1000 bytes sets both to 0.
			if (fileLength % frameLength != 0L)
				return;
			long frames = fileLength / frameLength;
			e.Mode = frames > 1L ? 1 : 0;
			e.FrameLayout = frames > 1L ? 1 : 0;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool CommitEntry(ImageDockContent e, bool show)
		{
			if (e == null || ItemBz == null)
				return false;
			if (GetAnimatedPanel(ItemBz) == null)
				return false;
			ImageDockContent item = e;
			bool result = false;
			// EndUpdate sits in finally, so the bracket closes even if loading throws.
			InvokeUex(e);
			try
			{
				if (NeedsReset(e))
				{
					InvokeUmr(e);
					InvokeUmi(e);
					InvokeUmd(e);
				}
				AnimatedImagePanel.DeviceState metrics = e.Metrics;
				// Mode 2 entries load through ApplyEntry; other modes go through ProcessImage,
				// which may replace item by ref.
				if (metrics.Mode == 2)
				{
					result = ApplyEntry(e, true);
					item = e;
				}
				else
				{
					int status = ((MainForm)ItemBz).ProcessImage(ref item, metrics.FilePath, metrics.FileNames, false);
					// Success needs a non-negative status and a non-null item.
					result = status >= 0 && item != null;
					if (result)
					{
						// currentItem is updated only on success, and it may differ from e.
						currentItem = item;
						ReleaseEntry(item, show);
					}
				}
			}
			finally
			{
				EndUpdate(e);
			}
			// This runs after EndUpdate so that the redraw happens outside the update bracket, and
			// only when loading succeeded and the item is still open.
			if (result && item != null && !IsControlDisposed(item))
				SetEntryActive(item);
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ReleaseEntry(ImageDockContent e, bool show)
		{
			if (e == null)
				return;
			if (IsControlDisposed(e))
				return;
			RefreshView(e);
			if (show)
				InvokeXkp(ItemBz, e);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void SetEntryActive(ImageDockContent e)
		{
			if (e == null)
				return;
			if (IsControlDisposed(e))
				return;
			// The content is redrawn (RequestClose) before the host shows it as the current image.
			e.RequestClose(true);
			// The content is redrawn even when there is no host to show it.
			if (ItemBz != null)
				ShowCurrentImage(ItemBz, e);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool FinishEntry(ImageDockContent e)
		{
			if (e == null)
				return false;
			bool result = false;
			// Uses the same bracket as CommitEntry, but always loads through ApplyEntry and
			// activates e itself.
			InvokeUex(e);
			try
			{
				result = ApplyEntry(e, true);
			}
			finally
			{
				EndUpdate(e);
			}
			if (result)
				SetEntryActive(e);
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool ApplyEntry(ImageDockContent e, bool show)
		{
			AnimatedImagePanel.DeviceState metrics = e.Metrics;
			if (metrics.FileNames == null)
				return false;
			if (metrics.FileNames.Length == 0)
				return false;
			// Only the first file name is read.
			string fileName = metrics.FileNames[0];
			byte[] data;
			string error;
			if (!AnimatedImagePanel.TryReadCached(fileName, metrics.CacheKey, out data, out error))
			{
				ShowDialogResult(error);
				return false;
			}
			// A negative result aborts before the entry's frame count is changed.
			if (LoadFrames(GetAnimatedPanel(ItemBz), data, metrics) < 0)
				return false;
			// The frame count is taken from the panel after loading.
			SetFrameCount(e, GetFrameCount(GetAnimatedPanel(ItemBz)));
			InvokeUhe(e);
			RefreshView(e);
			if (show)
				InvokeXkp(ItemBz, e);
			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleEntryChange(ImageDockContent e)
		{
			if (e == null)
				return;
			if (IsControlDisposed(e))
				return;
			// After this, ClearState runs on every path; only an entry that is pending and
			// unmodified goes on to InvokeSwb on the preview.
			SaveState(e);
			if (IsModified(e))
			{
				ClearState(e);
				return;
			}
			if (!IsPending(e))
			{
				ClearState(e);
				return;
			}
			ClearState(e);
			if (ItemBz == null)
				return;
			var preview = GetWntValue(ItemBz);
			if (preview == null)
				return;
			InvokeSwb(preview);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool RecordsDiffer(AnimatedImagePanel.DeviceState a, AnimatedImagePanel.DeviceState b)
		{
			// Compares geometry and stride fields only; because of the negated equality, a NaN
			// Scale always counts as different.
			return a.Width != b.Width
				|| a.Height != b.Height
				|| a.Format != b.Format
				|| a.YRowStride != b.YRowStride
				|| a.UvRowStride != b.UvRowStride
				|| a.ChromaRowStride != b.ChromaRowStride
				|| a.VRowStride != b.VRowStride
				|| !(a.Scale == b.Scale);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool HandlesDiffer(AnimatedImagePanel.DeviceState a, AnimatedImagePanel.DeviceState b)
		{
			// Compares the source file, the cache key and the color matrix.
			return a.FilePath != b.FilePath || a.CacheKey != b.CacheKey || !IsGlwEqual(a.ColorMatrix, b.ColorMatrix);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void SetRecordMatrix(ref AnimatedImagePanel.DeviceState e, int size)
		{
			// The size argument is the MatrixPreset index passed in from BuildSyncRecord.
			e.ColorMatrix = CreateMatrix(size);
		}
	}
}
