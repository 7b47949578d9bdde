/*
 * Works out per-channel white balance gains for an editor image, keeps them in three decimal
 * fields clamped to 0–16, mirrors them into three numeric controls, and applies them to the image.
 * Gains come from raw sensor samples first, then from the filter panel's decoder (red and blue
 * only), or separately from the image's average colour, where each gain is the three-channel mean
 * divided by that channel. Average colour is sampled on a grid of roughly 512 × 512 points through
 * locked bitmap memory, with a GetPixel fallback of about 256 × 256 points for other pixel formats
 * or on error. The isUpdating flag is raised around control writes and restored afterwards, and
 * Commit and SnapshotState hand the current gains and enabled state on to layout state and to a
 * second set of fields.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Docking3;
using App.Imaging3;
using Contracts;
using ImageFilters2;
using Imaging.Raster;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        #region  >>通道增益 - 数值同步
        /// <summary>
        /// 从数值控件读取通道增益 【0 - 16】
        /// </summary>
        private void ReadStoredValues()
        {
            // Gains are left unchanged if any of the three controls is missing, so the fields
            // never hold a partial read.
            if (ItemC == null || ItemD == null || ItemE == null)
                return;
            // Red, green and blue come from ItemC, ItemD and ItemE in that order; a control value
            // of 20 is stored as 16 and a negative one as 0.
            MarginRight = ClampDecimal(GetNumericValue(ItemC), decimal.Zero, new decimal(16));
            MarginBottom = ClampDecimal(GetNumericValue(ItemD), decimal.Zero, new decimal(16));
            ThresholdValue = ClampDecimal(GetNumericValue(ItemE), decimal.Zero, new decimal(16));
        }

        /// <summary>
        /// 保存通道增益并输出到数值控件
        /// </summary>
        private void WriteValues(decimal red, decimal green, decimal blue)
        {
            // Fields are updated before the null check, so the clamped gains are kept even when no
            // controls exist to show them.
            MarginRight = ClampDecimal(red, decimal.Zero, new decimal(16));
            MarginBottom = ClampDecimal(green, decimal.Zero, new decimal(16));
            ThresholdValue = ClampDecimal(blue, decimal.Zero, new decimal(16));
            if (ItemC == null || ItemD == null || ItemE == null)
                return;
            // The previous flag is saved and restored instead of being reset to false, so a call
            // made during an outer update leaves that update still flagged.
            bool buckup = isUpdating;
            isUpdating = true;
            try
            {
                SetNumericValue(ItemC, MarginRight);
                SetNumericValue(ItemD, MarginBottom);
                SetNumericValue(ItemE, ThresholdValue);
            }
            finally
            {
                isUpdating = buckup;
            }
        }

        /// <summary>
        /// 设置启用状态并同步按钮
        /// </summary>
        private void SetActiveState(bool active)
        {
            // The enabled state is stored first; the node is only written when its flag differs,
            // avoiding a redundant write.
            IsInitialized = active;
            if (TextNode == null)
                return;
            if (GetAhazFlag(TextNode) == active)
                return;
            bool buckup = isUpdating;
            isUpdating = true;
            try
            {
                SetNodeFlag(TextNode, active);
            }
            finally
            {
                isUpdating = buckup;
            }
        }
        #endregion

        #region  >>通道增益 - 计算
        /// <summary>
        /// 由原始数据或解码结果获取通道增益
        /// </summary>
        private bool TryGetBounds(ImageDockContent image, out decimal red, out decimal green, out decimal blue)
        {
            // Outputs default to 1 so a false return still leaves neutral gains for callers.
            red = decimal.One;
            green = decimal.One;
            blue = decimal.One;
            if (image == null)
                return false;
            if (!HasImageSet(image))
                return false;
            // Raw samples take priority; the filter panel decoder is only tried when they cannot
            // be read.
            if (TryLoadSamples(image, out red, out green, out blue))
                return true;
            if (ItemBz == null)
                return false;
            if (GetFilterPanel(ItemBz) == null)
                return false;
            double redValue;
            double blueValue;
            string message;
            // The decoder yields only red and blue values, so green is pinned to 1 on success.
            if (((FilterPanel)GetFilterPanel(ItemBz)).TryDecode(image.Options, out redValue, out blueValue, out message))
            {
                red = ClampDecimal(ToDecimal(redValue), decimal.Zero, new decimal(16));
                green = decimal.One;
                blue = ClampDecimal(ToDecimal(blueValue), decimal.Zero, new decimal(16));
                return true;
            }
            IsNullOrEmptyText(message);
            return false;
        }

        /// <summary>
        /// 由平均颜色计算通道增益 【平均值 / 通道值】
        /// </summary>
        private bool TryComputeRatios(ImageDockContent image, out decimal red, out decimal green, out decimal blue)
        {
            red = decimal.One;
            green = decimal.One;
            blue = decimal.One;
            if (image == null)
                return false;
            if (GetImage(image) == null)
                return false;
            double r;
            double g;
            double b;
            bool found;
            // A ready, active image is re-rendered from its raw pixels; otherwise the bitmap from
            // GetImage is averaged directly.
            if (IsReady(image) && IsActive(image))
                found = TryGetAverageColor(image, out r, out g, out b);
            else
                found = TryGetAverageRgb(GetImage(image), out r, out g, out b);
            if (!found)
                return false;
            // A near-black image, with a mean at or below 1e-6, yields no gains rather than huge
            // ratios.
            double average = (r + g + b) / 3d;
            if (average <= 1e-06)
                return false;
            // Each gain scales its channel to the grey mean: averages 200, 100, 50 give mean
            // 116.67 and gains 0.583, 1.167 and 2.333; Math.Max stops a channel below 1 from
            // inflating the ratio, and results above 16 are clamped.
            red = ClampDecimal(ToDecimal(average / Math.Max(1d, r)), decimal.Zero, new decimal(16));
            green = ClampDecimal(ToDecimal(average / Math.Max(1d, g)), decimal.Zero, new decimal(16));
            blue = ClampDecimal(ToDecimal(average / Math.Max(1d, b)), decimal.Zero, new decimal(16));
            return true;
        }

        /// <summary>
        /// 渲染原始像素后获取平均颜色
        /// </summary>
        private bool TryGetAverageColor(ImageDockContent image, out double red, out double green, out double blue)
        {
            red = 0d;
            green = 0d;
            blue = 0d;
            if (image == null)
                return false;
            if (ItemBz == null)
                return false;
            if (GetAnimatedPanel(ItemBz) == null)
                return false;
            byte[] pixels;
            int length;
            // Raw pixels are rendered into a 24-bit bitmap of the image's metric size so the same
            // locked-bits averaging path applies.
            if (!image.TryGetPixels(out pixels, out length))
                return false;
            if (pixels == null || pixels.Length == 0)
                return false;
            int width = image.Metrics.Width;
            int height = image.Metrics.Height;
            if (width <= 0 || height <= 0)
                return false;
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                // A negative result from RenderPixels counts as failure; the using block disposes
                // the bitmap on every path.
                if (RenderPixels(GetAnimatedPanel(ItemBz), pixels, image.Metrics, bitmap) < 0)
                    return false;
                return TryGetAverageRgb(bitmap, out red, out green, out blue);
            }
        }

        /// <summary>
        /// 由原始采样数据计算通道增益
        /// </summary>
        private bool TryLoadSamples(ImageDockContent image, out decimal red, out decimal green, out decimal blue)
        {
            red = decimal.One;
            green = decimal.One;
            blue = decimal.One;
            // Raster height, top margin and colour count are copied into the decode request before
            // computing, so the metrics are computed with the raster's actual geometry.
            gq.BitmapSource source = (gq.BitmapSource)GetBitmapSource(image);
            if (source == null)
                return false;
            RasterBuffer raster;
            if (!source.TryGetRaster(out raster))
                return false;
            FilterPanel.DecodeRequest request = image.Options;
            request.RawHeight = GetRasterHeight(raster);
            request.TopMargin = GetRasterTopMargin(raster);
            request.ColorCount = GetRasterColorCount(raster);
            ushort[] samples = (ushort[])GetRasterSamples(raster);
            double r;
            double g;
            double b;
            string message;
            // ImageQualityMetrics returns the three gains directly from the ushort samples and
            // raster width; they are only clamped here.
            if (!ImageQualityMetrics.TryComputeFromUShorts(request, samples, GetRasterWidth(raster), out r, out g, out b, out message))
            {
                IsNullOrEmptyText(message);
                return false;
            }
            red = ClampDecimal(ToDecimal(r), decimal.Zero, new decimal(16));
            green = ClampDecimal(ToDecimal(g), decimal.Zero, new decimal(16));
            blue = ClampDecimal(ToDecimal(b), decimal.Zero, new decimal(16));
            return true;
        }

        /// <summary>
        /// 将通道增益应用到图像
        /// </summary>
        private void ApplyToTarget(ImageDockContent image, bool refresh)
        {
            if (image == null)
                return;
            // Applying marks the panel as enabled whatever its earlier state.
            IsInitialized = true;
            double red = decimal.ToDouble(MarginRight);
            double green = decimal.ToDouble(MarginBottom);
            double blue = decimal.ToDouble(ThresholdValue);
            ApplyChannelGains(image, red, green, blue, true);
            // With refresh false the gains are set on the image but no redraw happens here.
            if (!refresh)
                return;
            RefreshImage(image, ItemBz, true);
            // The extra handling runs only when the image is the one currently selected in the
            // panel.
            if (ReferenceEquals(image, currentItem))
                HandleEvent(image);
        }
        #endregion

        #region  >>数值辅助
        /// <summary>
        /// 读取字符数组中的字符，越界时返回首个字符
        /// </summary>
        private static int ReadCharAt(object chars, int index, int fallback)
        {
            // A null or empty array returns fallback, but an out-of-range index returns the first
            // character instead of throwing; a non-empty source must be a char array.
            if (chars == null)
                return fallback;
            Array array = (Array)chars;
            if (array.Length == 0)
                return fallback;
            if (index < 0 || index >= array.Length)
                return ((char[])chars)[0];
            return ((char[])chars)[index];
        }

        /// <summary>
        /// Pins value into 0..max inclusive, e.g. 5000 with max 4095 gives 4095.
        /// </summary>
        private static int ClampToRange(int value, int max)
        {
            if (value < 0)
                return 0;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// 扣除偏移后按比例缩放 【比例以 1024 为 1】
        /// </summary>
        private static int ScaleClamped(ushort sample, int max, int offset, long factor)
        {
            // The sample is capped at max before the offset is removed, and anything at or below
            // offset becomes 0.
            int value = sample > max ? max : sample;
            long scaled = value > offset ? value - offset : 0;
            // Factor is fixed-point with 1024 meaning 1, and adding 512 before the 10-bit shift
            // rounds to nearest: sample 3000, offset 200, factor 2048 gives (2800 × 2048 + 512) >>
            // 10 = 5600, then capped at max.
            scaled = scaled * factor + 512L >> 10;
            if (scaled < 0L)
                return 0;
            if (scaled > max)
                return max;
            return (int)scaled;
        }

        /// <summary>
        /// Non-finite scales fall back to 1, and finite ones are held in 0.01..16 so a scale never
        /// reaches zero.
        /// </summary>
        private static double ClampScale(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return 1d;
            if (value < 0.01)
                return 0.01;
            if (value > 16d)
                return 16d;
            return value;
        }
        #endregion

        #region  >>平均颜色
        /// <summary>
        /// 按步长读取像素数据计算平均 RGB 【约 512 x 512 采样】
        /// </summary>
        private static bool TryGetAverageRgb(object source, out double red, out double green, out double blue)
        {
            red = 0d;
            green = 0d;
            blue = 0d;
            if (source == null)
                return false;
            Bitmap bitmap = (Bitmap)source;
            if (bitmap.Width <= 0 || bitmap.Height <= 0)
                return false;
            PixelFormat format = bitmap.PixelFormat;
            bool supported = format == PixelFormat.Format24bppRgb
                || format == PixelFormat.Format32bppRgb
                || format == PixelFormat.Format32bppArgb
                || format == PixelFormat.Format32bppPArgb;
            if (!supported)
                return ComputeAverageColor(source, out red, out green, out blue);
            int bytesPerPixel = format == PixelFormat.Format24bppRgb ? 3 : 4;
            // The step keeps samples near 512 × 512 = 262144: a 4000 × 3000 bitmap gives
            // sqrt(12,000,000 / 262144) ≈ 6.77, rounded up to 7, about 572 × 429 points; smaller
            // images use step 1.
            int step = Math.Max(1, (int)Math.Ceiling(Math.Sqrt((double)bitmap.Width * (double)bitmap.Height / 262144d)));
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bitmapData = null;
            try
            {
                // Bits are locked in their own format so no conversion happens; the finally block
                // unlocks them even when copying or indexing throws.
                bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, format);
                // Stride includes row padding, so each row starts at y × stride rather than y ×
                // width × bytesPerPixel.
                int stride = Math.Abs(bitmapData.Stride);
                int bytes = stride * bitmap.Height;
                byte[] buffer = new byte[bytes];
                Marshal.Copy(bitmapData.Scan0, buffer, 0, bytes);
                double sumRed = 0d;
                double sumGreen = 0d;
                double sumBlue = 0d;
                long count = 0L;
                for (int y = 0; y < bitmap.Height; y += step)
                {
                    int rowStart = y * stride;
                    for (int x = 0; x < bitmap.Width; x += step)
                    {
                        //BGR的顺序
                        int index = rowStart + x * bytesPerPixel;
                        // The fourth byte of 32-bit formats is skipped; in premultiplied ARGB the
                        // colour bytes are already scaled by alpha.
                        sumBlue += buffer[index];
                        sumGreen += buffer[index + 1];
                        sumRed += buffer[index + 2];
                        count++;
                    }
                }
                if (count == 0L)
                    return false;
                red = sumRed / count;
                green = sumGreen / count;
                blue = sumBlue / count;
                return true;
            }
            catch
            {
                // Any failure in the fast path falls back to the per-pixel reader, which can still
                // produce an average.
                return ComputeAverageColor(source, out red, out green, out blue);
            }
            finally
            {
                if (bitmapData != null)
                    bitmap.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// 逐像素读取计算平均 RGB 【约 256 x 256 采样】
        /// </summary>
        private static bool ComputeAverageColor(object source, out double red, out double green, out double blue)
        {
            red = 0d;
            green = 0d;
            blue = 0d;
            Bitmap bitmap = (Bitmap)source;
            // GetPixel is slow per call, so the target drops to about 256 × 256 = 65536 points;
            // the same 4000 × 3000 bitmap uses step 14.
            int step = Math.Max(1, (int)Math.Ceiling(Math.Sqrt((double)bitmap.Width * (double)bitmap.Height / 65536d)));
            double sumRed = 0d;
            double sumGreen = 0d;
            double sumBlue = 0d;
            long count = 0L;
            for (int y = 0; y < bitmap.Height; y += step)
            {
                for (int x = 0; x < bitmap.Width; x += step)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    sumRed += pixel.R;
                    sumGreen += pixel.G;
                    sumBlue += pixel.B;
                    count++;
                }
            }
            if (count == 0L)
                return false;
            red = sumRed / count;
            green = sumGreen / count;
            blue = sumBlue / count;
            return true;
        }
        #endregion

        #region  >>状态保存
        private void Commit(bool applyNow, bool updateView = true)
        {
            // currentItem is cast to ImageDockContent and passed with the live gains and enabled
            // flag; applyNow and updateView are forwarded, while the argument between them is
            // always true.
            ApplyLayoutState((ImageDockContent)currentItem, MarginRight, MarginBottom, ThresholdValue, IsInitialized, applyNow, true, updateView);
        }

        /// <summary>
        /// 记录当前图像与通道增益
        /// </summary>
        private void SnapshotState(ImageDockContent image)
        {
            // Copies the image reference, live gains and enabled flag into a second set of fields
            // kept apart from the values the controls edit.
            ItemCe = image;
            OffsetX = MarginRight;
            OffsetY = MarginBottom;
            PaddingValue = ThresholdValue;
            IsAnimating = IsInitialized;
        }
        #endregion
    }
}
