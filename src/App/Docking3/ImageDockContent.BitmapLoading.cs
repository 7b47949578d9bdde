/*
 * Produces the bitmap shown in a docked image view, and a string key that identifies it for
 * caching. LoadBitmap tries these sources in turn: the adjusted RGB raster converter, a render of
 * the request through the YUV or RGB interop path, a scaled copy cached under PrimaryLock, a fresh
 * RenderScaled call, and finally a plain copy of SourceImage. CreatePageSource gives each call its
 * own clone of Source2, so PrepareRequest changes only that clone. BuildCacheKey joins the image
 * identity, either the decode settings or the device metrics, the request key and cacheStamp, so
 * changing any of them gives a new key. The static helpers reset adjustments, compute a bounded
 * size, clip a square window and turn arrays into text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking5;
using Common2;
using ImageFilters2;
using ImageProcessing;
using Imaging.Raster;
using Imaging3;
using PixelScope2;
using Rendering4;
using gq;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// Returns null only when SourceImage is null and neither of the first two paths produced a
        /// bitmap; otherwise it returns a bitmap the caller owns. The cached ScaledImage and
        /// SourceImage are copied, never handed out, so disposing the result leaves them intact.
        /// The first branch is not gated by allowRender, so with applyOnResize set the converter
        /// runs even when allowRender is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bitmap LoadBitmap(bool allowRender = true)
        {
            ImageAdjustments request = CreatePageSource();
            Bitmap bitmap = null;

            if (applyOnResize && TryLoadFromCache(request, out bitmap))
            {
                return bitmap;
            }

            if (allowRender && TryLoadImage(request, out bitmap))
            {
                return bitmap;
            }

            if (IsEngaged())
            {
                GetThumbnail();
            }

            if (SourceImage == null)
            {
                return null;
            }

            if (IsValidRequest(request))
            {
                string key = (string)FormatRequestKey(SourceImage, request);

                object readLock = PrimaryLock;
                bool readLockTaken = false;
                try
                {
                    Monitor.Enter(readLock, ref readLockTaken);
                    // A hit needs a cached image, the same SourceImage object (reference
                    // comparison) and an equal key. The copy is taken while the lock is held, so a
                    // concurrent writer cannot release ScaledImage partway through the copy.
                    if (ScaledImage != null && ScaledSource == SourceImage && KeysEqual(ScaledKey, key))
                    {
                        bitmap = new Bitmap((Image)ScaledImage);
                    }
                }
                finally
                {
                    if (readLockTaken)
                    {
                        ExitLock(readLock);
                    }
                }

                // Rendering runs outside the lock, so a slow render does not block readers. Two
                // threads may both render, and the copy written last is the one kept.
                if (bitmap == null)
                {
                    bitmap = (Bitmap)RenderScaled(SourceImage, request);
                    // The scaled result is stored only when applyOnResize is false.
                    if (bitmap != null && !applyOnResize)
                    {
                        object writeLock = PrimaryLock;
                        bool writeLockTaken = false;
                        try
                        {
                            Monitor.Enter(writeLock, ref writeLockTaken);
                            // The old cached image is released before it is replaced. The cache
                            // keeps its own copy, so the bitmap returned to the caller can be
                            // disposed independently.
                            ReleaseImage(ScaledImage);
                            ScaledImage = new Bitmap((Image)bitmap);
                            ScaledSource = SourceImage;
                            ScaledKey = key;
                        }
                        finally
                        {
                            if (writeLockTaken)
                            {
                                ExitLock(writeLock);
                            }
                        }
                    }
                }
            }

            if (bitmap != null)
            {
                return bitmap;
            }

            // Reached when the request is invalid or RenderScaled returned null; the caller gets
            // an unadjusted, full-size copy.
            return new Bitmap((Image)SourceImage);
        }

        /// <summary>
        /// Each of the three key shapes starts with its own prefix string, so keys from different
        /// modes never share a start, and each ends with cacheStamp, so changing the stamp
        /// invalidates every earlier key. For a 640×480 Format24bppRgb image, the image part is
        /// 640, a separator, 480, a separator, Format24bppRgb, a separator, then the image's hash
        /// code, which separates two images of equal size and format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BuildCacheKey()
        {
            ImageAdjustments request = CreatePageSource();
            Bitmap image = (Bitmap)SourceImage;

            string imageKey;
            if (image != null)
            {
                imageKey = (string)ConcatAll(new string[]
                {
                    GetWidth(image).ToString(),
                    (string)GetString(115682),
                    GetHeight(image).ToString(),
                    (string)GetString(149886),
                    GetPixelFormat(image).ToString(),
                    (string)GetString(149886),
                    image.GetHashCode().ToString()
                });
            }
            else
            {
                // A null image contributes a fixed string in place of its dimensions, so a key can
                // still be built.
                imageKey = (string)GetString(180264);
            }

            string requestKey = (string)FormatRequestKey(image, request);

            // applyOnResize takes precedence over the engaged state, matching the order LoadBitmap
            // uses.
            if (applyOnResize)
            {
                string settingsKey = BuildSettingsKey();
                return (string)ConcatAll(new string[]
                {
                    (string)GetString(180276),
                    imageKey,
                    (string)GetString(149886),
                    settingsKey,
                    (string)GetString(149886),
                    requestKey,
                    (string)GetString(149886),
                    cacheStamp.ToString()
                });
            }

            if (IsEngaged())
            {
                // Device geometry, row strides, frame layout and the last frame index go into the
                // key, so any new frame or layout change produces a new key.
                string deviceKey = (string)ConcatAll(new string[]
                {
                    Metrics.Width.ToString(),
                    (string)GetString(115682),
                    Metrics.Height.ToString(),
                    (string)GetString(149886),
                    Metrics.Format.ToString(),
                    (string)GetString(149886),
                    Metrics.YRowStride.ToString(),
                    (string)GetString(124080),
                    Metrics.UvRowStride.ToString(),
                    (string)GetString(124080),
                    Metrics.ChromaRowStride.ToString(),
                    (string)GetString(124080),
                    Metrics.VRowStride.ToString(),
                    (string)GetString(149886),
                    Metrics.FrameLayout.ToString(),
                    (string)GetString(149886),
                    LastIndex().ToString()
                });
                return (string)ConcatAll(new string[]
                {
                    (string)GetString(180288),
                    imageKey,
                    (string)GetString(149886),
                    deviceKey,
                    (string)GetString(149886),
                    requestKey,
                    (string)GetString(149886),
                    cacheStamp.ToString()
                });
            }

            return (string)ConcatAll(new string[]
            {
                (string)GetString(180300),
                imageKey,
                (string)GetString(149886),
                requestKey,
                (string)GetString(149886),
                cacheStamp.ToString()
            });
        }

        /// <summary>
        /// Returns null when Source2 is null. PrepareRequest runs only in applyOnResize mode and
        /// only on the clone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ImageAdjustments CreatePageSource()
        {
            ImageAdjustments request = Source2 != null ? ((ImageAdjustments)Source2).Clone2(true) : null;
            if (applyOnResize && request != null)
            {
                PrepareRequest(request);
            }

            return request;
        }

        /// <summary>
        /// Gives the same settings, request and stamp parts as the applyOnResize key, without its
        /// prefix or image part. TryLoadFromCache compares the result with hintState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string BuildKeyFor(ImageAdjustments e)
        {
            string h;
            string i;
            h = BuildSettingsKey();
            i = (string)FormatRequestKey(SourceImage, e);
            return (string)ConcatAll(new string[] { h, (string)GetString(149886), i, (string)GetString(149886), cacheStamp.ToString() });
        }

        /// <summary>
        /// The key takes every field of the extracted decode settings. Exposure uses a fixed format
        /// string, so equal values always give equal text, and the arrays pass through
        /// FormatValues.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string BuildSettingsKey()
        {
            FilterPanel.DecodeRequest e;
            e = ImageCodec.ExtractSettings(this, true);
            return (string)ConcatAll(new string[] { e.RawHeight.ToString(), (string)GetString(115682), e.TopMargin.ToString(), (string)GetString(149886), e.RawWidth.ToString(), (string)GetString(149886), e.ColorCount.ToString(), (string)GetString(149886), e.Profile.ToString(), (string)GetString(149886), e.Exif.ToString(), (string)GetString(149886), e.Exposure.ToString((string)GetString(149912)), (string)GetString(149886), e.FlashMode.ToString(), (string)GetString(149886), e.Sharpness.ToString(), (string)GetString(149886), (string)FormatBalance(e.WhiteBalance), (string)GetString(149886), (string)FormatValues(e.RawImage), (string)GetString(149886), (string)FormatValues(e.CurveTable), (string)GetString(149886), (string)FormatValues(e.ColorMatrix) });
        }

        /// <summary>
        /// Resets the target to neutral adjustments: brightness 0, contrast, gamma, saturation,
        /// scale and opacity 1, no grayscale, invert or sharpen, rotation 0, no curve and channel
        /// 0. A null target is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ApplyDefaults(object target)
        {
            if (target == null)
            {
                return;
            }

            SetGrayscale(target, false);
            SetBrightness(target, 0.0);
            SetContrast(target, 1.0);
            SetInvert(target, false);
            SetGamma(target, 1.0);
            SetSaturation(target, 1.0);
            SetScale(target, 1.0);
            SetSharpen(target, false);
            SetOpacity(target, 1.0f);
            SetRotation(target, 0);
            SetCurve(target, null);
            SetChannel(target, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool HasValue(object e)
        {
            return IsSet(e);
        }

        /// <summary>
        /// The result always lies between 32 and 192. A null target gets the minimum, 32.
        /// Sharpening lifts the weight to at least 3.0, which makes scaleTerm at least 30. Max(1,
        /// …) keeps the logarithm's argument at 1 or more even when the level count is zero or
        /// negative.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static int ComputeWeight(object target)
        {
            if (target == null)
            {
                return 32;
            }

            double weight = Combine(Combine(Combine(0.25f, GetHorizontalScale(target)), Combine(0.25f, GetVerticalScale(target))), Combine(0.0f, GetDepthScale(target)));
            if (IsSharpened(target))
            {
                weight = MaxDouble(weight, 3.0);
            }

            double scaleTerm = RoundValue(weight * 10.0);
            double levelTerm = RoundValue(Logarithm(Max(1, GetLevelCount(target))) * 10.0);
            int size = (int)MaxDouble(32.0, scaleTerm + levelTerm);
            return Min(192, size);
        }

        /// <summary>
        /// Builds a square of side 2·radius+1 around the centre, clipped to the image. Right and
        /// bottom are exclusive, hence the +1. For width 100, centerX 2 and radius 5: left = max(0,
        /// −3) = 0 and right = min(100, 8) = 8, so the clipped width is 8.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Rectangle ClipRectangle(int width, int height, int centerX, int centerY, int radius)
        {
            int left = Max(0, centerX - radius);
            int top = Max(0, centerY - radius);
            int right = Min(width, centerX + radius + 1);
            int bottom = Min(height, centerY + radius + 1);
            return RectangleFromBounds(left, top, right, bottom);
        }

        /// <summary>
        /// A null or empty array gives an empty string; otherwise the values are read as ushort[]
        /// and written as comma-separated decimals, so {1, 20, 300} becomes "1,20,300".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string SerializeArray(object values)
        {
            if (values == null)
            {
                return string.Empty;
            }

            if (((System.Array)values).Length == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < ((System.Array)values).Length; index++)
            {
                if (index > 0)
                {
                    AppendChar(builder, ',');
                }

                AppendText(builder, ((ushort[])values)[index].ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// This is 64-bit FNV-1a, using the standard offset basis and prime. Each char is fed low
        /// byte first, then high byte, which is UTF-16 little-endian order. The ulong
        /// multiplication wraps on overflow. The result is the char count, a separator, then the
        /// hash in the given format. Null or empty input gives an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string ComputeFnvHash(object text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            if (((System.Array)text).Length == 0)
            {
                return string.Empty;
            }

            ulong hash = 14695981039346656037UL;
            for (int index = 0; index < ((System.Array)text).Length; index++)
            {
                ushort value = ((char[])text)[index];
                hash ^= (byte)(value & 255);
                hash *= 1099511628211UL;
                hash ^= (byte)(value >> 8);
                hash *= 1099511628211UL;
            }

            int length = ((System.Array)text).Length;
            return (string)ConcatThree(length.ToString(), GetString(123460), hash.ToString((string)GetString(180312)));
        }

        /// <summary>
        /// Despite its name, this runs the adjusted RGB buffer conversion on the source's raster.
        /// It returns false without converting when applyOnResize is off, when the source cannot
        /// render, when the profile is Native or Passthrough, or when there is no BitmapSource or
        /// raster.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool TryLoadFromCache(ImageAdjustments request, out Bitmap bitmap)
        {
            bitmap = null;
            if (!applyOnResize)
            {
                return false;
            }

            if (!CanRenderSource())
            {
                return false;
            }

            if (Options.Profile == RenderMode.Native)
            {
                return false;
            }

            if (Options.Profile == RenderMode.Passthrough)
            {
                return false;
            }

            BitmapSource source = (BitmapSource)GetBitmapSource(this);
            if (source == null)
            {
                return false;
            }

            RasterBuffer raster;
            if (!source.TryGetRaster(out raster))
            {
                return false;
            }

            FilterPanel.DecodeRequest settings = ImageCodec.ExtractSettings(this, true);
            BitmapConverter.BitmapResult result;
            string error;
            bool converted = BitmapConverter.RunAdjustedRgbBufferProcess(settings, GetBuffer(raster), request, out bitmap, out result, out error);
            if (!converted)
            {
                bitmap = null;
                // The diagnostic is written only when that setting matches the given value,
                // ignoring case.
                if (TextEquals(GetSetting(GetString(173596)), GetString(124864), StringComparison.OrdinalIgnoreCase))
                {
                    WriteDiagnostic(ConcatText(GetString(180322), error));
                }

                // Without the native processor, a raster not yet shown under these settings is
                // shown as it was first: its frame read again through the player, whose codec
                // falls back to the managed demosaic and mosaic/grey render.
                if (Label2 != null && !(hintTarget == GetBuffer(raster) && TextEquals(hintState, BuildKeyFor(request), StringComparison.Ordinal)))
                    HasFlagAt(Label2, ((Animation.AnimationClip)GetFrame(Label2)).GetStartIndex());
                // Returns false even after replaying the frame, so LoadBitmap goes on to its other
                // paths.
                return false;
            }

            // Conversion statistics are logged under the same setting, and only when the converter
            // returned a result.
            if (TextEquals(GetSetting(GetString(173596)), GetString(124864), StringComparison.OrdinalIgnoreCase) && result != null)
            {
                WriteDiagnostic(FormatText(GetString(180400), new object[] { (object)result.Minimum, (object)result.Spread, (object)result.Total, (object)result.Maximum, (object)result.Ratio }));
            }

            // A conversion that reports success but yields no bitmap still counts as a failure.
            return bitmap != null;
        }

        /// <summary>
        /// A null or invalid request fails at once. Otherwise applyOnResize selects the raster
        /// converter, the engaged state selects the YUV frame path, and any other case uses the RGB
        /// pixel path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool TryLoadImage(ImageAdjustments request, out Bitmap bitmap)
        {
            bitmap = null;
            if (request == null)
            {
                return false;
            }

            if (!IsValidRequest(request))
            {
                return false;
            }

            if (applyOnResize)
            {
                return TryLoadFromCache(request, out bitmap);
            }

            if (IsEngaged())
            {
                return TryRenderPage(request, out bitmap);
            }

            return TryCreateBitmap(request, out bitmap);
        }

        /// <summary>
        /// Needs positive frame dimensions from Metrics and raw frame data. The 24bpp target is
        /// sized from Metrics; on failure it is disposed, and the error text is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool TryRenderPage(ImageAdjustments request, out Bitmap bitmap)
        {
            bitmap = null;
            if (!IsEngaged())
            {
                return false;
            }

            if (Metrics.Width <= 0 || Metrics.Height <= 0)
            {
                return false;
            }

            byte[] rawData;
            if (!TryLoadRawData(out rawData))
            {
                return false;
            }

            Bitmap target = new Bitmap(Metrics.Width, Metrics.Height, PixelFormat.Format24bppRgb);
            string error;
            if (PixelScopeInterop.ProcessYuvToBitmapWithOptions(rawData, Metrics, request, target, out error, 0u))
            {
                bitmap = target;
                return true;
            }

            DisposeBitmap(target);
            bitmap = null;
            return false;
        }

        /// <summary>
        /// Not used in the engaged state, which belongs to TryRenderPage. The target takes its size
        /// from SourceImage and its pixels from BuildPixels, and fails if BuildPixels returns null
        /// or an empty array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool TryCreateBitmap(ImageAdjustments request, out Bitmap bitmap)
        {
            bitmap = null;
            if (SourceImage == null)
            {
                return false;
            }

            if (IsEngaged())
            {
                return false;
            }

            Size size;
            if (!TryGetImageSize(SourceImage, out size))
            {
                return false;
            }

            uint[] pixels = BuildPixels();
            if (pixels == null || pixels.Length == 0)
            {
                return false;
            }

            Bitmap target = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            string error;
            if (PixelScopeInterop.ProcessRgbToBitmapWithOptions(pixels, size.Width, size.Height, request, target, out error))
            {
                bitmap = target;
                return true;
            }

            // The unused target is disposed so a failed conversion does not keep a GDI+ bitmap
            // alive.
            DisposeBitmap(target);
            bitmap = null;
            return false;
        }
    }
}
