/*
 * Turns image data into 24-bit gray bitmaps for display, and refreshes the form when the active
 * dock document changes. ConvertToRgb24 works on an existing bitmap. LoadImageBitmap reads raw
 * bytes from a document's data source and has DispatchTileRequest fill the pixels. DecodeToBitmap
 * renders raster samples, using GetChannelCount and CombineBits to keep only the pixels at one 2x2
 * filter position. Each pixel routine locks the output bits, writes through stride-based row
 * pointers and unlocks in a finally block. UpdateDockLayout applies the active document's
 * renderer, then either returns early or registers the document with the hosting containers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.Docking3;
using Decoding2;
using Imaging.Raster;
using Rendering4;
using Resolution;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        #region 图像转换

        /// <summary>
        /// 将图像转换为24位RGB，可提取单个颜色通道或灰度
        /// </summary>
        private static unsafe Bitmap ConvertToRgb24(object image, BitmapCacheKey channel)
        {
            // A null image yields a null bitmap rather than an exception; any non-Bitmap object
            // would fail the cast below.
            if (image == null)
                return null;

            var source = (Bitmap)image;
            var rect = new Rectangle(0, 0, source.Width, source.Height);
            // Other pixel formats are copied into a temporary 24-bit clone so the loop can assume
            // three bytes per pixel; an already 24-bit source is read in place.
            var input = source.PixelFormat == PixelFormat.Format24bppRgb
                ? source
                : source.Clone(rect, PixelFormat.Format24bppRgb);
            var output = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            var inputData = (BitmapData)LockBitmapBits(input, rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var outputData = (BitmapData)LockBitmapBits(output, rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                var inputBase = (byte*)GetBitmapDataScan0(inputData).ToPointer();
                var outputBase = (byte*)GetBitmapDataScan0(outputData).ToPointer();
                for (int y = 0; y < source.Height; y++)
                {
                    // Rows are addressed by stride, not width*3, because GDI+ pads each scan line
                    // to a four-byte boundary.
                    var inputRow = inputBase + y * GetBitmapDataStride(inputData);
                    var outputRow = outputBase + y * GetBitmapDataStride(outputData);
                    for (int x = 0; x < source.Width; x++)
                    {
                        int offset = x * 3;
                        // In 24bpp GDI+ memory each pixel is stored as blue, green, red.
                        byte blue = inputRow[offset];
                        byte green = inputRow[offset + 1];
                        byte red = inputRow[offset + 2];

                        byte value;
                        // Any channel key other than Red, Green or Blue falls through to weighted
                        // luminance; for example, pure red 255 gives 0.299*255+0.5 = 76.7,
                        // truncated to 76, and Min caps the rounding at 255.
                        if (channel == BitmapCacheKey.Red)
                            value = red;
                        else if (channel == BitmapCacheKey.Green)
                            value = green;
                        else if (channel == BitmapCacheKey.Blue)
                            value = blue;
                        else
                            value = (byte)Math.Min(255, (int)(0.299 * red + 0.587 * green + 0.114 * blue + 0.5));

                        // Writing the same value to all three bytes makes the output gray, so a
                        // single channel is shown as intensity rather than as its color.
                        outputRow[offset] = value;
                        outputRow[offset + 1] = value;
                        outputRow[offset + 2] = value;
                    }
                }
            }
            finally
            {
                UnlockBitmapBits(input, inputData);
                UnlockBitmapBits(output, outputData);
                // Only the temporary clone is disposed; the caller's bitmap stays owned by the
                // caller.
                if (input != source)
                    input.Dispose();
            }

            return output;
        }

        /// <summary>
        /// 从文档的数据源读取原始数据并生成位图
        /// </summary>
        private static Bitmap LoadImageBitmap(object content, BitmapCacheKey channel)
        {
            // Every failure along the way (no selection, empty metrics, zero size, source or read
            // error) returns null instead of throwing.
            if (content == null || !IsDocumentSelected(content))
                return null;

            var document = (ImageDockContent)content;
            if (document.Metrics.Width <= 0 || document.Metrics.Height <= 0)
                return null;

            int width = document.Metrics.Width;
            int height = document.Metrics.Height;
            // The buffer size comes from ReadTrackedObject, not from width and height.
            int size = ReadTrackedObject(content);
            if (size <= 0)
                return null;

            ImageDecoder decoder;
            string error;
            if (!SourceResolver.TryOpenSource(content, out decoder, out error))
                return null;

            var buffer = new byte[size];
            // The decoder is disposed by using as soon as the read finishes, including when the
            // read fails, before any bitmap is allocated.
            using (decoder)
            {
                if (!decoder.TryRead((int)GetSourceOffset(content), buffer, out error))
                    return null;
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var rect = new Rectangle(0, 0, width, height);
            var data = (BitmapData)LockBitmapBits(bitmap, rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                // DispatchTileRequest writes pixels straight into the locked bitmap data from the
                // buffer, metrics and channel; the unlock in finally runs even if it throws.
                DispatchTileRequest(buffer, document.Metrics, channel, data);
            }
            finally
            {
                UnlockBitmapBits(bitmap, data);
            }

            return bitmap;
        }

        /// <summary>
        /// 将原始传感器数据解码为24位灰度位图，可只显示单个滤色平面
        /// </summary>
        private static unsafe Bitmap DecodeToBitmap(object content, BitmapCacheKey channel)
        {
            // Returns null when the content has no bitmap source or no raster is available.
            var source = (gq.BitmapSource)GetBitmapSource(content);
            if (source == null)
                return null;

            RasterBuffer raster;
            if (!source.TryGetRaster(out raster))
                return null;

            var samples = raster.GetSamples();
            int width = raster.Width;
            int height = raster.Height;
            // Bit depth is clamped to 1..16. Samples deeper than 8 bits are masked, then shifted
            // down to 8 bits: for 12-bit data the mask is 4095 and the shift is 4, so 4095 becomes
            // 255. Depths of 8 or less are only masked, so 4-bit data keeps values 0..15.
            int bitDepth = Math.Max(1, Math.Min(16, raster.BitDepth));
            int pattern = raster.GetStorageFormat();
            int shift = bitDepth > 8 ? bitDepth - 8 : 0;
            int mask = bitDepth >= 16 ? 65535 : (1 << bitDepth) - 1;
            int plane = GetChannelCount(channel);
            // Composite, or any non-plane key (plane -1), shows every sample; otherwise only
            // pixels whose filter position equals plane are drawn.
            bool showAll = channel == BitmapCacheKey.Composite || plane < 0;

            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var rect = new Rectangle(0, 0, width, height);
            var data = (BitmapData)LockBitmapBits(bitmap, rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                var basePtr = (byte*)GetBitmapDataScan0(data).ToPointer();
                for (int y = 0; y < height; y++)
                {
                    var row = basePtr + y * GetBitmapDataStride(data);
                    // Samples are read as a packed row-major array at index y*width+x, with no row
                    // padding.
                    int rowStart = y * width;
                    for (int x = 0; x < width; x++)
                    {
                        int offset = x * 3;
                        // The position comes from the low bits of x and y, so it repeats every 2x2
                        // block.
                        int position = CombineBits(pattern, x, y);
                        if (showAll || position == plane)
                        {
                            int sample = (samples[rowStart + x] & mask) >> shift;
                            // After the mask and shift the sample is already within 0..255, so the
                            // clamp only guards the byte cast.
                            byte value = (byte)Math.Max(0, Math.Min(255, sample));
                            row[offset] = value;
                            row[offset + 1] = value;
                            row[offset + 2] = value;
                        }
                        else
                        {
                            // Pixels at other filter positions are painted black, leaving the
                            // chosen plane as one gray pixel per 2x2 block.
                            row[offset] = 0;
                            row[offset + 1] = 0;
                            row[offset + 2] = 0;
                        }
                    }
                }
            }
            finally
            {
                UnlockBitmapBits(bitmap, data);
            }

            return bitmap;
        }

        /// <summary>
        /// 滤色平面对应的序号，非平面视图返回 -1
        /// </summary>
        private static int GetChannelCount(BitmapCacheKey channel)
        {
            // Plane0 to Plane3 map to indices 0 to 3, the same values CombineBits returns; every
            // other key maps to -1.
            switch (channel)
            {
                case BitmapCacheKey.Plane0:
                    return 0;
                case BitmapCacheKey.Plane1:
                    return 1;
                case BitmapCacheKey.Plane2:
                    return 2;
                case BitmapCacheKey.Plane3:
                    return 3;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// 根据排列方式和像素坐标的最低位计算平面序号
        /// </summary>
        private static int CombineBits(int pattern, int x, int y)
        {
            // The base index is 2*(y&1)+(x&1): (0,0)=0, (1,0)=1, (0,1)=2 and (1,1)=3. Patterns 1
            // to 3 permute it by XOR; for example, pattern 1 turns x=1,y=0 from 1 into 2. Pattern
            // 4 returns 4 for every pixel, which no plane index matches, so a single-plane view
            // renders all black. Any other pattern keeps the base index.
            int value = (y & 1) << 1 | x & 1;
            switch (pattern)
            {
                case 1:
                    return value ^ 3;
                case 2:
                    return value ^ 1;
                case 3:
                    return value ^ 2;
                case 4:
                    return 4;
                default:
                    return value;
            }
        }

        #endregion

        #region 停靠布局

        /// <summary>
        /// 活动文档改变后刷新界面状态
        /// </summary>
        private void UpdateDockLayout()
        {
            // Nothing is refreshed while the form or its dock panel is being torn down.
            if (IsDisposed || Disposing)
                return;
            if (dockPanel == null || IsControlDisposed(dockPanel))
                return;

            var active = GetActiveDocument(dockPanel) as DockContent;
            // An active document that is not an image document is treated as no document at all.
            var content = active is ImageDockContent ? (ImageDockContent)active : null;
            RefreshEntry(null);

            // Logging runs only when the setting read here matches the expected value, compared
            // case-insensitively; the six parts alternate label text with document state.
            if (string.Equals(ReadSetting(ResolveString(193180)), ResolveString(124864), StringComparison.OrdinalIgnoreCase))
            {
                var parts = new string[6];
                parts[0] = ResolveString(236412);
                parts[1] = content == null ? ResolveString(180264) : GetCaptionText(content);
                parts[2] = ResolveString(183658);
                parts[3] = (content != null && IsLayoutReady(content)).ToString();
                parts[4] = ResolveString(181062);
                parts[5] = content == null ? string.Empty : GetDocumentLabel(content);
                WriteLog(string.Concat(parts));
            }

            if (traceEnabled)
            {
                TraceLine(string.Concat(
                    ResolveString(236492),
                    content == null ? ResolveString(180264) : GetCaptionText(content),
                    ResolveString(236552),
                    IsLocked.ToString()));
            }

            HideContent(content);

            // With no image document, the status item is shown, the cursor is reset to the arrow
            // and the two cached items are disabled.
            if (content == null)
            {
                SetControlVisible(StatusItem, true);
                UpdateStatusItem(StatusItem);
                SetControlCursor(this, GetArrowCursor());
                SetItemEnabled(CachedSlot74, false);
                SetItemEnabled(CachedSlot79, false);
                UpdateMenuState();
                if (deferredQueued)
                    UpdateDocumentVisibility(dockIndex2, null);
            }
            else
            {
                ReleaseResource(content);
                SetControlVisible(StatusItem, false);
                SaveDocument();
                // The renderer is switched only once the layout is ready and the profile's
                // renderer exists; profiles not listed leave the current renderer in place.
                if (IsLayoutReady(content))
                {
                    switch (content.Options.Profile)
                    {
                        case RenderMode.Normal:
                        case RenderMode.Passthrough:
                        case RenderMode.Composite:
                            if (GetDefaultRenderer(content) != null)
                                ApplyRenderer(content, GetDefaultRenderer(content));
                            break;
                        case RenderMode.Primary:
                            if (GetPrimaryRenderer(content) != null)
                                ApplyRenderer(content, GetPrimaryRenderer(content));
                            break;
                        case RenderMode.Secondary:
                            if (GetSecondaryRenderer(content) != null)
                                ApplyRenderer(content, GetSecondaryRenderer(content));
                            break;
                    }
                }

                RefreshThumbnail(content, true);
                ChangePaneState(content);
                SetEngineFlag(content, content.CropEnabled);
                // When deferredQueued is set, visibility for dockIndex2 is updated with the new
                // content, just as the empty branch does with null.
                if (deferredQueued)
                    UpdateDocumentVisibility(dockIndex2, content);
            }

            // While isActive is set, only registration, visibility and control refresh run;
            // activation, the zoom label, the caption, container updates and the refresh timer are
            // all skipped.
            if (isActive)
            {
                RegisterContent(content);
                ToggleVisibility(content);
                RefreshControls();
                return;
            }

            Activate(content);
            UpdateZoomLabel(content);
            UpdateCaption(active);
            RegisterContent(content);
            ToggleVisibility(content);

            // When locked, the content is only remembered in activeDocument2 and cachedActivePane;
            // it is added to no container and no refresh timer is configured.
            if (IsLocked)
            {
                activeDocument2 = content;
                cachedActivePane = content;
                return;
            }

            if (pendingContent != null && !IsControlDisposed(pendingContent))
                AddContentToCollection(pendingContent, content);

            if (CurrentItem != null && !IsControlDisposed(CurrentItem))
                AddContentToContainer(CurrentItem, content);

            if (ActiveContent != null && !IsControlDisposed(ActiveContent))
            {
                // While activeCount is above zero, the content is parked in cachedItem instead of
                // being attached to ActiveContent.
                if (activeCount > 0)
                    cachedItem = content;
                else
                    AttachHostContent(ActiveContent, content);
            }

            // Reached only when neither isActive nor IsLocked returned early, so the timer is
            // configured for content that is fully registered.
            ConfigureRefreshTimer(content);
        }

        #endregion
    }
}
