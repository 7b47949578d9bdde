/*
 * Caches the last rendered tile, descriptor and colour panel for a dock content and reuses each
 * one only when every part of its stored key still matches the request. It also runs background
 * work through one running item (currentItem) and one pending slot (captionCache). Each cache
 * keeps its result in a single field (bottomAutoHidePane, autoHidePane, cachedDocument2) next to
 * key fields that are rewritten whenever a fresh result is stored. The crop helpers pick the
 * render mode: a usable crop area selects eLum, and only eLum returns a crop rectangle.
 * changeCount numbers queued entries, and StopWorker also advances it.
 */
using App.Docking3;
using App.Docking5;
using App.Rendering;
using App.Ui2;
using gg;
using Hosting;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Returns the cached tile when content reference, region, mode, content index, row stride,
        /// height and format all match the last stored key; otherwise renders again and stores the
        /// new key. Null or metric-less content returns null and leaves the cache untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageDescriptor GetTileDescriptor(ImageDockContent content, Rectangle region, ImageOptions mode)
        {
            if (content == null)
            {
                return null;
            }
            if (!HasMetrics(content))
            {
                return null;
            }
            // Stride, height and format are kept in activeLevel, activeOffset and activeLength,
            // the same slots TryGetCachedTile checks as level, offset and length.
            int stride = content.Metrics.YRowStride;
            int rows = content.Metrics.Height;
            int depth = content.Metrics.Format;
            int index = GetContentIndex(content);
            // Content is compared by reference, so a different instance with equal data still
            // renders again.
            if (bottomAutoHidePane != null
                && activeSource == (object)content
                && AreRectanglesEqual(activeBounds, region)
                && activeMode == mode
                && activeIndex == index
                && activeLevel == stride
                && activeOffset == rows
                && activeLength == depth)
            {
                return (ImageDescriptor)bottomAutoHidePane;
            }
            // A null render result still records the key, but the null check above keeps the next
            // identical call from treating it as a hit, so rendering is tried again.
            bottomAutoHidePane = RenderTileRegion(content, region, mode);
            if (bottomAutoHidePane != null)
            {
                SetLayerName(bottomAutoHidePane, GetDocumentLabel(content));
            }
            activeSource = content;
            activeBounds = region;
            activeMode = mode;
            activeIndex = index;
            activeLevel = stride;
            activeOffset = rows;
            activeLength = depth;
            return (ImageDescriptor)bottomAutoHidePane;
        }

        /// <summary>
        /// A content with a usable crop area renders in eLum mode, and any other content renders in
        /// eNone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageOptions GetCropMode(ImageDockContent content)
        {
            if (!HasCropArea(content))
            {
                return ImageOptions.eNone;
            }
            return ImageOptions.eLum;
        }

        /// <summary>
        /// Cropping counts only when enabled and both dimensions are positive; a 0×50 or 50×0 area
        /// returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasCropArea(ImageDockContent content)
        {
            if (content == null || !content.CropEnabled)
            {
                return false;
            }
            if (content.CropArea.Width <= 0)
            {
                return false;
            }
            return content.CropArea.Height > 0;
        }

        /// <summary>
        /// get the crop rectangle
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Rectangle GetCropRectangle(ImageDockContent content, ImageOptions mode)
        {
            // Both conditions are required, so eLum with cropping disabled still gives
            // Rectangle.Empty.
            if (mode != ImageOptions.eLum || !HasCropArea(content))
            {
                return Rectangle.Empty;
            }
            return content.CropArea;
        }

        /// <summary>
        /// Returns the cached colour panel only for the same content reference whose samples pass
        /// ProcessInputEvent against the stored key and offset, and whose region, mode, index,
        /// column and size match. On a miss, panel is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetCachedPanel(ImageDockContent content, ushort[] samples, int index, int column, int width, int height, Rectangle region, ImageOptions mode, out ColorPanel panel)
        {
            panel = null;
            // The tab index serves as the sample offset passed to ProcessInputEvent against the
            // stored pendingKey and lastOffset.
            int tabIndex = GetTabIndex(content);
            if (cachedDocument2 == null || lastSource != (object)content)
            {
                return false;
            }
            if (!ProcessInputEvent(pendingKey, lastOffset, samples, tabIndex))
            {
                return false;
            }
            // A true result from yeh on the stored and requested bounds counts as a miss.
            if (yeh(lastBounds, region))
            {
                return false;
            }
            // floatingWindow holds the stored mode, and dockGripWidth and dockGripHeight hold the
            // stored size.
            if (floatingWindow != mode || lastIndex != index || columnOffset != column || dockGripWidth != width || dockGripHeight != height)
            {
                return false;
            }
            panel = (ColorPanel)cachedDocument2;
            return true;
        }

        /// <summary>
        /// True only for the same reference with the same offset; equal contents at different
        /// references do not match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSameEntry(object first, int firstOffset, object second, int secondOffset)
        {
            return first == second && firstOffset == secondOffset;
        }

        /// <summary>
        /// Checks two sources in turn. In eNone mode, the content's own metadata is reused when its
        /// layer size equals the bitmap's size. Otherwise the descriptor in autoHidePane is reused
        /// when content, bitmap reference, hash, click X, label, region and mode all match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetCachedDescriptor(ImageDockContent content, Bitmap bitmap, Rectangle region, ImageOptions mode, int hash, int clickX, string label, out ImageDescriptor descriptor)
        {
            descriptor = null;
            if (content == null || bitmap == null)
            {
                return false;
            }
            if (mode == ImageOptions.eNone
                && content.CurrentMetadata != null
                && GetLayerWidth(content.CurrentMetadata) == ReadImageWidth(bitmap)
                && GetLayerHeight(content.CurrentMetadata) == ReadImageHeight(bitmap))
            {
                // The label is refreshed before returning, so a reused metadata descriptor carries
                // the content's current document label.
                SetLayerName(content.CurrentMetadata, GetDocumentLabel(content));
                descriptor = (ImageDescriptor)content.CurrentMetadata;
                return true;
            }
            // Any one differing key part misses; labels are compared through StringsDiffer.
            if (autoHidePane == null
                || documentPane != (object)content
                || lastHandle != (object)bitmap
                || hashValue != hash
                || lastClickX != clickX
                || StringsDiffer(pendingLabel, label)
                || yeh(lastRegion, region)
                || lastStatus != mode)
            {
                return false;
            }
            descriptor = (ImageDescriptor)autoHidePane;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetMetadataDescriptor(object content, ImageOptions mode, out ImageDescriptor descriptor)
        {
            descriptor = null;
            // IsDocumentSelected gates the casts to ImageDockContent below; content that fails it returns false
            // rather than throwing.
            if (content == null || !IsDocumentSelected(content))
            {
                return false;
            }
            // Only eNone requests can reuse metadata; any other mode needs a rendered result.
            if (mode != ImageOptions.eNone)
            {
                return false;
            }
            if (((ImageDockContent)content).CurrentMetadata == null)
            {
                return false;
            }
            // The layer's width and height are checked against Options.RawHeight and
            // Options.TopMargin respectively.
            if (GetLayerWidth(((ImageDockContent)content).CurrentMetadata) != ((ImageDockContent)content).Options.RawHeight)
            {
                return false;
            }
            if (GetLayerHeight(((ImageDockContent)content).CurrentMetadata) != ((ImageDockContent)content).Options.TopMargin)
            {
                return false;
            }
            SetLayerName(((ImageDockContent)content).CurrentMetadata, GetDocumentLabel(content));
            descriptor = (ImageDescriptor)((ImageDockContent)content).CurrentMetadata;
            return true;
        }

        /// <summary>
        /// Performs GetTileDescriptor's cache check on a caller-supplied key without rendering,
        /// reading the same bottomAutoHidePane and active fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetCachedTile(ImageDockContent content, Rectangle region, ImageOptions mode, int index, int level, int offset, int length, out ImageDescriptor descriptor)
        {
            descriptor = null;
            if (bottomAutoHidePane == null
                || activeSource != (object)content
                || yeh(activeBounds, region)
                || activeMode != mode
                || activeIndex != index
                || activeLevel != level
                || activeOffset != offset
                || activeLength != length)
            {
                return false;
            }
            descriptor = (ImageDescriptor)bottomAutoHidePane;
            return true;
        }

        /// <summary>
        /// Each non-null FileNames or ColorMatrix is replaced with the result of CopyArray, and a
        /// null array stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AnimatedImagePanel.DeviceState CloneDeviceState(AnimatedImagePanel.DeviceState state)
        {
            AnimatedImagePanel.DeviceState copy = state;
            if (state.FileNames != null)
            {
                copy.FileNames = (string[])CopyArray(state.FileNames);
            }
            if (state.ColorMatrix != null)
            {
                copy.ColorMatrix = (int[,])CopyArray(state.ColorMatrix);
            }
            return copy;
        }

        /// <summary>
        /// compares the contents of two cache entries, not their addresses
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EntriesEqual(object firstEntry, object secondEntry)
        {
            // A null on either side returns false, so two nulls are not equal.
            if (firstEntry == null || secondEntry == null)
            {
                return false;
            }
            CacheEntry first = (CacheEntry)firstEntry;
            CacheEntry second = (CacheEntry)secondEntry;
            // Kind, tag, bounds and target are checked first; the switch below compares only the
            // fields that the entry's kind uses.
            if (first.Owner != second.Owner || first.Tag != second.Tag)
            {
                return false;
            }
            if (yeh(first.Bounds, second.Bounds))
            {
                return false;
            }
            if (first.Target != second.Target)
            {
                return false;
            }
            switch (first.Owner)
            {
                case EntryKind.eHistogramVelviren:
                    if (first.SourceImage != second.SourceImage
                        || first.IsDone != second.IsDone
                        || first.Mode != second.Mode
                        || first.Width != second.Width
                        || first.Height != second.Height)
                    {
                        return false;
                    }
                    return StringsEqual(first.Label, second.Label);
                case EntryKind.eHistogramData:
                    // Sample arrays are compared through ProcessInputEvent with each entry's own
                    // offset, and then bin count, channel, scale and threshold must match.
                    if (!ProcessInputEvent(first.Samples, first.SampleOffset, second.Samples, second.SampleOffset)
                        || first.BinCount != second.BinCount
                        || first.Channel != second.Channel
                        || first.Scale != second.Scale)
                    {
                        return false;
                    }
                    return first.Threshold == second.Threshold;
                case EntryKind.eMetadata:
                    if (first.Version != second.Version
                        || first.Metrics.Stride != second.Metrics.Stride
                        || first.Metrics.Rows != second.Metrics.Rows
                        || first.Metrics.BitDepth != second.Metrics.BitDepth
                        || first.Metrics.Channels != second.Metrics.Channels
                        || !StringsEqual(first.Metrics.FormatName, second.Metrics.FormatName))
                    {
                        return false;
                    }
                    return StringsEqual(first.Metrics.SourceName, second.Metrics.SourceName);
                // An entry kind without a case never compares equal, even against itself.
                default:
                    return false;
            }
        }

        /// <summary>
        /// free the entry's working bitmap
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReleaseEntryBitmap(object entry)
        {
            // The field is cleared after disposal, so a second call does nothing.
            if (entry != null && ((CacheEntry)entry).WorkBitmap != null)
            {
                DisposeObject(((CacheEntry)entry).WorkBitmap);
                ((CacheEntry)entry).WorkBitmap = null;
            }
        }

        /// <summary>
        /// release objects that are no longer neccessary
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopWorker()
        {
            // Advancing changeCount makes every number handed out earlier older than any later
            // one. The running item's operation is cancelled and the pending slot is emptied,
            // while currentItem itself is kept.
            changeCount++;
            if (iconCache != null)
            {
                CancelOperation(iconCache);
            }
            ShutdownWorker(captionCache);
            captionCache = null;
        }

        /// <summary>
        /// queue a work item to the background
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueueWork(CacheEntry entry)
        {
            // Nothing is queued for a null entry or while HasBeenDisposed or IsControlDisposing is true for this form.
            if (entry == null || HasBeenDisposed(this) || IsControlDisposing(this))
            {
                return;
            }
            // A request for the item already running, while its operation is not cancelled, drops
            // any pending entry and gives the running item a new number instead of queuing it
            // again.
            if (IsWorkerActive(currentItem, entry) && (iconCache == null || !IsOperationCancelled(iconCache)))
            {
                ShutdownWorker(captionCache);
                captionCache = null;
                ((CacheEntry)currentItem).Index = ++changeCount;
                return;
            }
            // An entry already waiting in the pending slot is left as it is.
            if (IsWorkerActive(captionCache, entry))
            {
                return;
            }
            entry.Index = ++changeCount;
            // A histogram entry that is not done and has no prepared data needs a working bitmap
            // built from its source image. If that fails, the entry is shut down and never queued.
            if (entry.Owner == EntryKind.eHistogramVelviren && !entry.IsDone && entry.PreparedData == null)
            {
                try
                {
                    entry.WorkBitmap = new Bitmap((Image)entry.SourceImage);
                }
                catch
                {
                    ShutdownWorker(entry);
                    return;
                }
            }
            // With nothing running, the entry is processed at once and the pending slot is not
            // used.
            if (currentItem == null)
            {
                ProcessWorkItem(entry);
                return;
            }
            // Otherwise the running operation is cancelled and the new entry replaces any pending
            // one, so only the latest request waits.
            if (iconCache != null)
            {
                CancelOperation(iconCache);
            }
            ShutdownWorker(captionCache);
            captionCache = entry;
        }
    }
}
