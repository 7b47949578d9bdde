/*
 * Caches the data and rendered results for the active image document on the form, so repeated
 * calls reuse earlier work while their inputs are unchanged. GetCachedResult gets pixels through
 * TryGetPixelData, which tries the content's bitmap source raster first and falls back to
 * TryReadEntry, which decodes a frame from file paths. GetThumbnail keeps its own cache of a
 * resized descriptor, keyed by bitmap, label, tab index, region and options. ResetState clears
 * each of three field groups whose remembered content matches the given content, so later calls
 * cannot return results for a document that is gone.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Animation;
using App.Docking3;
using App.Reporting2;
using App.Rendering;
using App.Ui2;
using gg;
using gq;
using hp;
using Rendering5;
using hu;
using PixelDecoding;
using ImageFilters2;
using Imaging.Raster;
using Loading;
using WeifenLuo.WinFormsUI.Docking;

using Hosting;

namespace App.Docking4
{
	public partial class MainForm : Form, IDockHost
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshActiveContent()
		{
			// Null when there is no dock panel or the active document is not a DockContent, and
			// then the method returns without refreshing.
			DockContent activeDocument = (dockPanel != null) ? (GetPanelActiveDocument(dockPanel) as DockContent) : null;
			ImageDockContent content = activeDocument as ImageDockContent;
			if (content == null)
			{
				return;
			}
			// The view is refreshed only when the active content passes the IsDocumentSelected check, the same
			// check that TryReadEntry requires before reading.
			if (IsDocumentSelected(content))
			{
				UpdateActiveContent(visible: true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateContent()
		{
			// A missing or disposed ActiveContent ends the call before the dock panel is read.
			if (ActiveContent == null || IsControlDisposed(ActiveContent))
			{
				return;
			}
			DockContent activeDocument = (dockPanel != null) ? (GetPanelActiveDocument(dockPanel) as DockContent) : null;
			// The second argument is null when the active document is not an ImageDockContent.
			AttachHostContent(ActiveContent, activeDocument as ImageDockContent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ReportFailure(object e)
		{
			// Logging happens only when either of two environment variables equals the expected
			// value, compared case-insensitively; otherwise the call does nothing.
			if (!StringsEqual(ReadEnvironmentVariable(xwr(193234)), xwr(124864), StringComparison.OrdinalIgnoreCase) && !StringsEqual(ReadEnvironmentVariable(xwr(193180)), xwr(124864), StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			// Any failure while building the path or appending is swallowed, so reporting can
			// never throw to the caller.
			try
			{
				string text = (string)CombinePaths(GetParentDirectory(GetApplicationPath()), xwr(190316));
				AppendAllText(text, ConcatTexts(CurrentTime().ToString((string)xwr(125708)), xwr(8688), e, NewLineText()));
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ColorPanel GetCachedResult(ImageDockContent content, Rectangle bounds, ImageOptions options)
		{
			if (!TryGetPixelData(content, out ushort[] pixels, out int width, out int height, out int counter, out int size))
			{
				return null;
			}
			int tabIndex = GetTabIndex(content);
			// The cache is rebuilt when any key differs: the content, the pixel array together
			// with the previous and current tab index as checked by ProcessInputEvent, bounds,
			// options, width, height, counter or size.
			if (cachedDocument2 == null || lastSource != content || !ProcessInputEvent(pendingKey, lastOffset, pixels, tabIndex) || !AreRectanglesEqual(lastBounds, bounds) || floatingWindow != options || lastIndex != width || columnOffset != height || dockGripWidth != counter || dockGripHeight != size)
			{
				// All keys are stored only after the rebuild, so a rebuild that throws leaves the
				// old keys in place.
				cachedDocument2 = LoadImageFrame(pixels, width, height, counter, size, bounds);
				ApplyImageLayerOptions(GetDocumentModel(cachedDocument2), options);
				lastSource = content;
				pendingKey = pixels;
				lastBounds = bounds;
				floatingWindow = options;
				lastIndex = width;
				columnOffset = height;
				dockGripWidth = counter;
				dockGripHeight = size;
				lastOffset = tabIndex;
			}
			return (ColorPanel)cachedDocument2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryGetPixelData(ImageDockContent content, out ushort[] pixels, out int width, out int height, out int counter, out int size)
		{
			pixels = null;
			width = 0;
			height = 0;
			// Counter and size start from the engine values and are replaced by raster values only
			// when a raster is found.
			counter = (content == null) ? 0 : GetEngineCounter(content);
			size = (content == null) ? 0 : GetEngineSize(content);
			if (content == null)
			{
				return false;
			}
			BitmapSource source = (BitmapSource)GetBitmapSource(content);
			if (source != null && source.TryGetRaster(out RasterBuffer raster))
			{
				pixels = (ushort[])GetRasterSamples(raster);
				width = GetRasterWidth(raster);
				height = GetRasterHeight(raster);
				counter = GetRasterBitDepth(raster);
				size = GetRasterStorageFormat(raster);
			}
			// The raster is rejected when it holds too few samples. For example, width 4 and
			// height 3 need at least 12, so an array of 10 triggers the file decode.
			if (pixels == null || width <= 0 || height <= 0 || pixels.Length < width * height)
			{
				if (!TryReadEntry(content, out pixels, out width, out height))
				{
					return false;
				}
				// After decoding, counter and size are read again from the engine because the
				// raster values were not usable.
				counter = GetEngineCounter(content);
				size = GetEngineSize(content);
			}
			if (width <= 0 || height <= 0 || pixels == null)
			{
				return false;
			}
			return pixels.Length >= width * height;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryReadEntry(ImageDockContent content, out ushort[] pixels, out int width, out int height)
		{
			pixels = null;
			width = 0;
			height = 0;
			if (content == null || !IsDocumentSelected(content))
			{
				return false;
			}
			AnimationClip clip = (AnimationClip)GetClip(content);
			// For a sequence clip the mode comes from the clip. Otherwise Contrast is clamped to
			// 0..2, so 5 becomes 2 and -1 becomes 0.
			bool isSequence = clip != null && GetImageKind(clip) == ImageKind.Sequence;
			int modeValue = isSequence ? (int)GetClipSheet(clip) : Max(0, Min(2, content.Options.Contrast));
			MatchMode mode = (MatchMode)modeValue;
			string[] paths = null;
			int frameIndex = 0;
			if (isSequence)
			{
				paths = (string[])GetClipTags(clip);
				// A negative page index is read as frame 0.
				frameIndex = Max(0, GetPageIndex(clip));
			}
			// Without clip tags, the single path comes from Options.Make, and an empty Make means
			// nothing can be read.
			if (paths == null || paths.Length == 0)
			{
				if (IsNullOrEmptyString(content.Options.Make))
				{
					return false;
				}
				paths = new string[1] { content.Options.Make };
			}
			FrameSource frameSource = null;
			// The finally block disposes the frame source on every exit, including each early
			// false return.
			try
			{
				if (!ResultFactory.TryBuildArray(paths, content.Options, mode, out frameSource, out string text))
				{
					return false;
				}
				if (!frameSource.TryReadFrame(frameIndex, out ImageBuffer frame, out text))
				{
					return false;
				}
				if (!PixelDecoder.TryDecode(frame, out pixels, out text))
				{
					return false;
				}
				width = GetFrameWidth(frame);
				height = GetFrameHeight(frame);
				// The decoded pixels and frame metadata are written back onto the content. Raw
				// height, top margin and raw width are filled only when they are zero or less,
				// while BlackLevel is always overwritten.
				content.PreviewOwner = pixels;
				SetRawWidth(content, GetFrameBitDepth(frame));
				SetColorCount(content, GetFrameChannelCount(frame));
				if (content.Options.RawHeight <= 0)
				{
					content.Options.RawHeight = width;
				}
				if (content.Options.TopMargin <= 0)
				{
					content.Options.TopMargin = height;
				}
				if (content.Options.RawWidth <= 0)
				{
					content.Options.RawWidth = GetFrameBitDepth(frame);
				}
				content.Options.BlackLevel = GetFrameRowBytes(frame);
				// Pattern changes only when the frame's storage format parses as a BayerPattern
				// name, ignoring case.
				if (!IsNullOrEmptyString(GetFrameStorageFormat(frame)) && Enum.TryParse<FilterPanel.BayerPattern>((string)GetFrameStorageFormat(frame), ignoreCase: true, out FilterPanel.BayerPattern result))
				{
					content.Options.Pattern = result;
				}
				if (!IsNullOrEmptyString(GetFrameCompression(frame)))
				{
					content.Options.Make = (string)GetFrameCompression(frame);
				}
				SetSourceData(content, pixels, DecodeFrame(frame, content.Options));
				return true;
			}
			finally
			{
				if (frameSource != null)
				{
					DisposeObject(frameSource);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetTabIndex(ImageDockContent content)
		{
			if (content == null)
			{
				// int.MinValue means "no index"; ResetState resets lastOffset to the same value.
				return int.MinValue;
			}
			// An index from metrics takes precedence over the clip's page index, which is used
			// only for clips with more than one frame.
			if (HasMetrics(content))
			{
				return GetContentIndex(content);
			}
			AnimationClip clip = (AnimationClip)GetClip(content);
			if (clip == null || !ClipHasMultipleFrames(clip))
			{
				return int.MinValue;
			}
			return GetPageIndex(clip);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResetState(ImageDockContent content)
		{
			if (content == null)
			{
				return;
			}
			// The three groups are checked separately, because one content can be the key of
			// several caches at once.
			if (lastSource == content)
			{
				cachedDocument2 = null;
				lastSource = null;
				pendingKey = null;
				lastBounds = Rectangle.Empty;
				floatingWindow = default(ImageOptions);
				lastIndex = 0;
				columnOffset = 0;
				dockGripWidth = 0;
				dockGripHeight = 0;
				lastOffset = int.MinValue;
			}
			if (documentPane == content)
			{
				autoHidePane = null;
				documentPane = null;
				lastHandle = null;
				lastRegion = Rectangle.Empty;
				lastStatus = default(ImageOptions);
				hashValue = 0;
				lastClickX = int.MinValue;
				pendingLabel = string.Empty;
			}
			if (activeSource == content)
			{
				bottomAutoHidePane = null;
				activeSource = null;
				activeBounds = Rectangle.Empty;
				activeMode = default(ImageOptions);
				activeIndex = int.MinValue;
				activeLevel = 0;
				activeOffset = 0;
				activeLength = 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ImageDescriptor GetThumbnail(ImageDockContent content, Bitmap bitmap, Rectangle region, ImageOptions options)
		{
			if (content == null || bitmap == null)
			{
				return null;
			}
			int hash = bitmap.GetHashCode();
			int tabIndex = GetTabIndex(content);
			string text = (string)GetDocumentLabel(content);
			// With default options and metadata matching the bitmap's size, the metadata is
			// renamed and returned directly. The thumbnail cache is neither read nor updated in
			// that case.
			if (options == default(ImageOptions) && content.CurrentMetadata != null && GetLayerWidth(content.CurrentMetadata) == ReadImageWidth(bitmap) && GetLayerHeight(content.CurrentMetadata) == ReadImageHeight(bitmap))
			{
				SetLayerName(content.CurrentMetadata, GetDocumentLabel(content));
				return (ImageDescriptor)content.CurrentMetadata;
			}
			// A cache hit needs every key to match. The bitmap's hash code is compared in addition
			// to its reference.
			if (autoHidePane != null && documentPane == content && lastHandle == bitmap && hashValue == hash && lastClickX == tabIndex && StringsEqual(pendingLabel, text) && AreRectanglesEqual(lastRegion, region) && lastStatus == options)
			{
				return (ImageDescriptor)autoHidePane;
			}
			// On a miss, the resized result and all its keys are recorded for the next call.
			autoHidePane = ResizeImageRegion(bitmap, region, options);
			SetLayerName(autoHidePane, GetDocumentLabel(content));
			documentPane = content;
			lastHandle = bitmap;
			lastRegion = region;
			lastStatus = options;
			hashValue = hash;
			lastClickX = tabIndex;
			pendingLabel = text;
			return (ImageDescriptor)autoHidePane;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Bitmap GetPreviewBitmap(ImageDockContent content)
		{
			if (content == null)
			{
				return null;
			}
			// The engine buffer is cast to Bitmap, so a buffer of another type throws here.
			return (Bitmap)GetEngineBuffer(content);
		}
	}
}
