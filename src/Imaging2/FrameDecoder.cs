/*
 * Decodes frames from a FrameSource, either into Bitmaps or by drawing them onto a native target,
 * and keeps the last drawn texture for each instance. TryGetFrame and TryDrawFrame share one
 * reusable byte buffer sized by the source, wrap the requested index into the frame range and read
 * through the source. TryDrawFrame then decodes raw pixels to 16-bit values and builds a request
 * from the current options and the image. It routes that request to a gray color-table path, a
 * preview path or a standard render. A cache keyed by wrapped frame, adjustments hash and options
 * hash lets a repeated draw re-present the stored texture without decoding, and the color-table
 * path keeps its own table under a narrower options hash.
 */
using System;
using System.Drawing;
using App.Docking3;
using App.Layout;
using App.Reporting2;
using at;
using Common2;
using Diagnostics2;
using hp;
using hu;
using ImageDecoders;
using ImageFilters2;
using ImageProcessing;
using Imaging;
using Imaging10;
using Imaging3;
using Imaging6;
using PixelDecoding;
using PixelScope2;
using Reading;
using Rendering4;
using Resources2;

namespace Imaging2
{
    internal sealed partial class FrameDecoder : FrameSourceBase, IFrameSource, IDisposable
    {
        private readonly FrameSource source;
        private readonly FilterPanel.DecodeRequest defaultRequest;
        private readonly ImageDockContent dockContent;
        /// <summary>
        /// Reused across calls and reallocated only when the source reports a different buffer
        /// size.
        /// </summary>
        private byte[] frameBuffer;
        /// <summary>
        /// Obtained once in the constructor and used as the key for every texture this instance
        /// renders, re-presents and releases in Dispose.
        /// </summary>
        private readonly uint textureHandle;
        /// <summary>
        /// Together with the two hashes and isCacheValid, this identifies what the texture under
        /// textureHandle shows; a draw whose wrapped frame and both hashes match re-presents it
        /// instead of decoding.
        /// </summary>
        private int cachedFrame;
        private int cachedAdjustmentsHash;
        private int cachedOptionsHash;
        private bool isCacheValid;
        /// <summary>
        /// Records which converter produced the cached texture, so a cache hit re-presents it
        /// through that same converter.
        /// </summary>
        private bool usesInteropCache;
        /// <summary>
        /// Holds one packed 24-bit level per pixel for the color-table path, rebuilt only when the
        /// pixel count, frame or primary options hash changes.
        /// </summary>
        private uint[] colorTable;
        private int colorTableFrame;
        private int colorTableHash;

        public FrameDecoder(FrameSource source, FilterPanel.DecodeRequest request)
            : this(source, request, null)
        {
            Bootstrapper.agzk();
        }

        public FrameDecoder(FrameSource source, FilterPanel.DecodeRequest request, ImageDockContent dockContent)
        {
            Bootstrapper.agzk();
            textureHandle = FingerprintHasher.NextErrorCode();
            // -1 cannot equal a wrapped frame, which is always zero or more, so neither cache
            // matches before the first render.
            cachedFrame = -1;
            colorTableFrame = -1;
            RegisterInstance(this);
            if (source == null)
            {
                throw new ArgumentNullException(GetResourceText(121992));
            }
            this.source = source;
            defaultRequest = request;
            this.dockContent = dockContent;
        }

        public string GetName()
        {
            return (string)(source.GetPath() ?? string.Empty);
        }

        public int Width
        {
            get
            {
                ImageDescriptor profile = (ImageDescriptor)source.Profile;
                if (profile != null)
                {
                    return profile.Width;
                }
                // A missing profile reports zero size instead of throwing; Height does the same.
                return 0;
            }
        }

        public int Height
        {
            get
            {
                ImageDescriptor profile = (ImageDescriptor)source.Profile;
                if (profile != null)
                {
                    return profile.Height;
                }
                return 0;
            }
        }

        public int FrameCount
        {
            get
            {
                // Kept at one or more, so frame wrapping always has a nonzero divisor even when
                // the source reports zero frames.
                return Math.Max(1, source.FrameCount);
            }
        }

        public bool IsAnimated()
        {
            return FrameCount > 1;
        }

        public override bool IsSpecialKind()
        {
            return source.Kind == ImageKind.Raw;
        }

        public bool TryGetFrame(int frameIndex, out Bitmap bitmap, out string error)
        {
            bitmap = null;
            int size = source.GetBufferSize();
            // A nonpositive size means nothing can be read, so the call fails before any
            // allocation.
            if (size <= 0)
            {
                error = GetResourceText(122018);
                return false;
            }
            if (frameBuffer == null || frameBuffer.Length != size)
            {
                frameBuffer = new byte[size];
            }
            // For example, with 3 frames, index 7 reads frame 1 and index -1 reads frame 2.
            int frame = WrapFrame(frameIndex, FrameCount);
            ImageBuffer image;
            if (!source.TryReadFrame(frame, frameBuffer, out image, out error))
            {
                return false;
            }
            ImageKind kind = image.Kind;
            // Raw frames are decoded with the current options and encoded frames go to the
            // importer; any other kind fails with its name appended to the message.
            if (kind == ImageKind.Raw)
            {
                return BitmapCodec.TryDecodePixels(image, GetOptions(), out bitmap, out error);
            }
            if (kind == ImageKind.Encoded)
            {
                return RawImageImporter.TryReadBitmap(image, out bitmap, out error);
            }
            error = GetResourceText(122082) + kind.ToString();
            return false;
        }

        public override bool TryDrawFrame(int frameIndex, nint target, int width, int height, RectangleF region, bool smooth, uint background, uint foreground, ImageAdjustments adjustments, FrameLayout layout, out string error)
        {
            // A null layout is replaced so the layout getters below can be called without checks.
            if (layout == null)
            {
                layout = FrameLayout.Empty;
            }
            // Only raw sources can be drawn; this checks the source's kind, and the kind of the
            // frame that is read is checked again below.
            if (!IsSpecialKind())
            {
                error = GetResourceText(122150);
                return false;
            }
            int size = source.GetBufferSize();
            if (size <= 0)
            {
                error = GetResourceText(122018);
                return false;
            }
            if (frameBuffer == null || frameBuffer.Length != size)
            {
                frameBuffer = new byte[size];
            }
            int frame = WrapFrame(frameIndex, FrameCount);
            // Both hashes are computed before the cache check because a hit needs them, and a
            // successful render stores them.
            int adjustmentsHash = FingerprintHasher.ComputeHash(adjustments);
            int optionsHash = HashOptions(GetOptions());

            // If re-presenting fails, the cache is cleared and the method falls through to a full
            // decode instead of returning that error.
            if (isCacheValid && cachedFrame == frame && cachedAdjustmentsHash == adjustmentsHash && cachedOptionsHash == optionsHash)
            {
                bool presented = usesInteropCache
                    ? PixelScopeInterop.PresentCachedTexture(textureHandle, target, width, height, region, out error, smooth, background, foreground, layout.GetPrimaryExtent(), layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced())
                    : BitmapConverter.RecognizeRegion(textureHandle, target, width, height, region, out error, smooth, background, foreground, layout.GetPrimaryExtent(), layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced());
                if (presented)
                {
                    return true;
                }
                isCacheValid = false;
            }

            ImageBuffer image;
            if (!source.TryReadFrame(frame, frameBuffer, out image, out error))
            {
                return false;
            }
            if (image.Kind != ImageKind.Raw)
            {
                error = GetResourceText(122296);
                return false;
            }
            ushort[] pixels;
            if (!PixelDecoder.TryDecode(image, out pixels, out error))
            {
                return false;
            }
            FilterPanel.DecodeRequest request = BuildRequest(image);

            // The lookup-table profile or four or more channels take the gray color-table path;
            // every other request is drawn by BitmapConverter.
            if (request.Profile == RenderMode.LookupTable || request.ColorCount >= 4)
            {
                bool rendered = RenderColorTable(image, pixels, request, frame, target, width, height, region, smooth, background, foreground, adjustments, layout, adjustmentsHash, out error);
                if (rendered)
                {
                    // RenderColorTable records the frame and adjustments hash itself, so only the
                    // options hash is stored here, and only on success.
                    cachedOptionsHash = optionsHash;
                }
                return rendered;
            }

            bool success;
            if (request.Profile == RenderMode.Preview)
            {
                success = BitmapConverter.TryProcessPreview(request, pixels, target, width, height, region, smooth, layout.GetPrimaryExtent(), layout.GetSecondaryExtent(), background, foreground, null, layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced(), textureHandle, out error);
            }
            else
            {
                // Any profile other than the three known render modes is drawn as Standard.
                if (request.Profile != RenderMode.Standard && request.Profile != RenderMode.Linear && request.Profile != RenderMode.Full)
                {
                    request.Profile = RenderMode.Standard;
                }
                success = BitmapConverter.RecognizeImage(request, pixels, target, width, height, region, smooth, layout.GetPrimaryExtent(), background, foreground, null, layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced(), adjustments, textureHandle, out error);
            }
            if (!success)
            {
                return false;
            }
            // Cache fields are written only after a successful render; both BitmapConverter paths
            // mark the texture as theirs for later re-presenting.
            isCacheValid = true;
            usesInteropCache = false;
            cachedFrame = frame;
            cachedAdjustmentsHash = adjustmentsHash;
            cachedOptionsHash = optionsHash;
            return true;
        }

        public void Dispose()
        {
            ((IDisposable)source).Dispose();
            // Both converters may hold a texture under the same handle, so both are released.
            BitmapConverter.ReleaseAdjustedTexture(textureHandle);
            PixelScopeInterop.ReleaseCachedTexture(textureHandle);
        }

        private static string GetResourceText(int id)
        {
            return (string)ResourceStrings.agwv(id);
        }

        private static void RegisterInstance(object decoder)
        {
        }

        private static int WrapFrame(int frameIndex, int count)
        {
            count = Math.Max(1, count);
            // The C# remainder keeps the sign of the dividend, so a negative index gives a
            // negative remainder that is shifted up by count.
            int frame = frameIndex % count;
            if (frame < 0)
            {
                return frame + count;
            }
            return frame;
        }

        private FilterPanel.DecodeRequest BuildRequest(ImageBuffer image)
        {
            // Starts from the current options and overwrites fields from the image: width into
            // RawHeight, height into TopMargin, bit depth into RawWidth and plane count into
            // BlackLevel.
            FilterPanel.DecodeRequest request = GetOptions();
            request.RawHeight = image.Width;
            request.TopMargin = image.Height;
            request.RawWidth = image.BitDepth;
            request.BlackLevel = image.GetPlanes();
            // The channel count is taken from the image only when there is no live dock content;
            // otherwise the value from the options stays.
            if (dockContent == null || dockContent.IsDisposed)
            {
                request.ColorCount = image.GetChannels();
            }
            string compression = (string)image.GetCompression();
            if (!string.IsNullOrEmpty(compression))
            {
                request.Make = compression;
            }
            string storageFormat = (string)image.StorageFormat;
            FilterPanel.BayerPattern pattern;
            // The format string is parsed case-insensitively; an empty or unmatched string leaves
            // the pattern from the options unchanged.
            if (!string.IsNullOrEmpty(storageFormat) && Enum.TryParse(storageFormat, true, out pattern))
            {
                request.Pattern = pattern;
            }
            return ImageCodec.ClampGains(request);
        }

        private FilterPanel.DecodeRequest GetOptions()
        {
            // Live settings are used only while the dock content exists, is not disposed and is
            // selected; otherwise the stored default request is passed through CopyState and
            // ClampGains.
            if (dockContent != null && !dockContent.IsDisposed && dockContent.IsSelected())
            {
                return ImageCodec.ExtractSettings(dockContent, true);
            }
            return ImageCodec.ClampGains(ImageCodec.CopyState(defaultRequest, true));
        }

        private static int HashOptions(FilterPanel.DecodeRequest request)
        {
            // Combines the fields with the 17/31 scheme, so a change in any listed field changes
            // the key for the drawn-texture cache. Arithmetic wraps on overflow in the default
            // unchecked context.
            int hash = 17;
            hash = hash * 31 + request.RawHeight;
            hash = hash * 31 + request.TopMargin;
            hash = hash * 31 + request.RawWidth;
            hash = hash * 31 + request.ColorCount;
            hash = hash * 31 + request.BlackLevel;
            hash = hash * 31 + (int)FilterPanel.GetEffectiveDepth(request);
            hash = hash * 31 + (int)request.Profile;
            hash = hash * 31 + (int)request.Exif;
            hash = hash * 31 + request.Exposure.GetHashCode();
            hash = hash * 31 + request.FlashMode;
            hash = hash * 31 + ComputeCharHash(request.RawImage);
            hash = hash * 31 + ComputeCharHash(request.CurveTable);
            hash = hash * 31 + ComputeCharHash(request.ColorMatrix);
            hash = hash * 31 + ComputeCharHash(request.WhiteBalance);
            return hash;
        }

        /// <summary>
        /// Covers only geometry, depth and the two arrays that set the black and white levels. A
        /// change to profile, color count, exposure or the other fields therefore redraws from the
        /// existing color table without rebuilding it.
        /// </summary>
        private static int HashOptionsPrimary(FilterPanel.DecodeRequest request)
        {
            int hash = 17;
            hash = hash * 31 + request.RawHeight;
            hash = hash * 31 + request.TopMargin;
            hash = hash * 31 + request.RawWidth;
            hash = hash * 31 + request.BlackLevel;
            hash = hash * 31 + (int)FilterPanel.GetEffectiveDepth(request);
            hash = hash * 31 + ComputeCharHash(request.RawImage);
            hash = hash * 31 + ComputeCharHash(request.CurveTable);
            return hash;
        }

        private bool RenderColorTable(ImageBuffer image, ushort[] pixels, FilterPanel.DecodeRequest request, int frame, nint target, int width, int height, RectangleF region, bool smooth, uint background, uint foreground, ImageAdjustments adjustments, FrameLayout layout, int adjustmentsHash, out string error)
        {
            int requestHash = HashOptionsPrimary(request);
            // Max turns a negative product into zero, so a null or short pixel array, or an empty
            // image, fails before the table is touched.
            int pixelCount = Math.Max(0, image.Width * image.Height);
            if (pixels == null || pixels.Length < pixelCount || pixelCount <= 0)
            {
                error = GetResourceText(122520);
                return false;
            }
            // A rebuilt table means the stored texture no longer matches, so the drawn-texture
            // cache is cleared as well.
            if (colorTable == null || colorTable.Length != pixelCount || colorTableFrame != frame || colorTableHash != requestHash)
            {
                colorTable = CreateColorTable(pixels, image.Width, image.Height, image.BitDepth, request);
                colorTableFrame = frame;
                colorTableHash = requestHash;
                isCacheValid = false;
            }
            // On success, the flag set below sends later cache hits to PixelScopeInterop, which is
            // the path that produced the texture.
            bool rendered = PixelScopeInterop.ProcessRgbToSurfaceWithOptions(colorTable, image.Width, image.Height, target, width, height, region, out error, smooth, background, foreground, layout.GetPrimaryExtent(), adjustments, null, layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced(), textureHandle);
            if (!rendered)
            {
                return false;
            }
            isCacheValid = true;
            usesInteropCache = true;
            cachedFrame = frame;
            cachedAdjustmentsHash = adjustmentsHash;
            return true;
        }

        private static uint[] CreateColorTable(ushort[] pixels, int width, int height, int bitDepth, FilterPanel.DecodeRequest request)
        {
            // Black is the first RawImage entry and defaults to 0; white is the first CurveTable
            // entry and defaults to the scanned maximum. Each pixel is scaled to one byte, and
            // that byte is repeated into bits 16, 8 and 0, so level 128 becomes 0x808080.
            int count = width * height;
            uint[] table = new uint[count];
            int maxValue = ScanRuns(pixels, count, bitDepth, request);
            int black = ClampValue(request.RawImage, 0, 0);
            int white = ClampValue(request.CurveTable, 0, maxValue);
            for (int index = 0; index < count; index++)
            {
                byte level = ScaleChannel(pixels[index], black, white);
                table[index] = (uint)level << 16 | (uint)level << 8 | level;
            }
            return table;
        }

        private static int ComputeCharHash(ushort[] values)
        {
            if (values == null)
            {
                // A null array contributes 0; otherwise the length seeds the hash, so arrays with
                // equal contents hash equally.
                return 0;
            }
            int hash = values.Length;
            for (int index = 0; index < values.Length; index++)
            {
                hash = hash * 31 + values[index];
            }
            return hash;
        }

        private static int ScanRuns(ushort[] pixels, int count, int bitDepth, FilterPanel.DecodeRequest request)
        {
            // A CurveTable with any nonzero entry wins, and its first entry, at least 1, is
            // returned without scanning the pixels.
            if (!IsEmptyText(request.CurveTable))
            {
                return Math.Max(1, ClampValue(request.CurveTable, 0, 1));
            }
            // The bit depth is clamped to 1..16, so 12 bits gives 4095 and 20 bits gives 65535.
            int bits = Math.Max(1, Math.Min(16, bitDepth));
            int maxValue = (1 << bits) - 1;
            if (pixels == null || count <= 0)
            {
                return Math.Max(1, maxValue);
            }
            // The result is the brightest pixel, capped at that maximum and floored at 1. For
            // example, a highest value of 3000 at 12 bits gives 3000, and an all-zero image gives
            // 1, which stays above the default black of 0.
            ushort highest = 0;
            int limit = Math.Min(count, pixels.Length);
            for (int index = 0; index < limit; index++)
            {
                if (pixels[index] > highest)
                {
                    highest = pixels[index];
                }
            }
            return Math.Max(1, Math.Min(maxValue, highest));
        }

        private static bool IsEmptyText(ushort[] values)
        {
            // An all-zero array counts as empty, so callers fall back exactly as they do for null.
            if (values == null || values.Length == 0)
            {
                return true;
            }
            for (int index = 0; index < values.Length; index++)
            {
                if (values[index] != 0)
                {
                    return false;
                }
            }
            return true;
        }

        private static int ClampValue(ushort[] values, int index, int fallback)
        {
            if (values == null || values.Length == 0 || IsEmptyText(values))
            {
                return fallback;
            }
            // An out-of-range index reads the first entry instead.
            if (index < 0 || index >= values.Length)
            {
                return values[0];
            }
            return values[index];
        }

        private static byte ScaleChannel(int value, int black, int white)
        {
            // A range with white at or below black becomes a hard threshold: values at or below
            // black give 0 and all others give 255.
            if (white <= black)
            {
                if (value <= black)
                {
                    return 0;
                }
                return 255;
            }
            // For example, value 512 with black 0 and white 1023 gives a ratio of about 0.5005,
            // which scales to level 128. Values outside the range clamp to 0 or 255.
            double ratio = (double)(value - black) / (double)(white - black);
            if (ratio <= 0d)
            {
                return 0;
            }
            if (ratio >= 1d)
            {
                return 255;
            }
            return (byte)Math.Round(ratio * 255d);
        }
    }
}
