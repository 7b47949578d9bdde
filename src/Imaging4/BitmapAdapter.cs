/*
 * Exposes one ImageDockContent as a BitmapSource, answering pixel, raw-sample, demosaic, histogram
 * and save requests against it. Rendered-image requests go through GetBitmap, which hands back
 * content.LoadBitmap(). Raw-sample requests go through TryGetRaster and read the samples row-major
 * at y * Width + x. BuildLabel turns a pixel's row and column parity and the raster's storage
 * format into a resource-string channel label. TryGetBounds compares those labels against the same
 * four keys to sort a 2x2 cell's samples into four slots. Each raw query calls TryGetRaster again,
 * and the class keeps no raster of its own.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using App.Docking3;
using App.Rendering;
using App.Ui2;
using Bayer.Demosaicing;
using Diagnostics2;
using Entries;
using gg;
using gp;
using gq;
using Imaging.Decoding;
using Imaging.Histograms;
using Imaging.Raster;
using Records;
using Resources2;

namespace Imaging4
{
    public sealed partial class BitmapAdapter : BitmapSource
    {
        /// <summary>
        /// These four keys are only passed to LoadString. BuildLabel arranges them per pattern, and
        /// TryGetBounds matches labels back to the same keys to pick a slot.
        /// </summary>
        private const int FirstChannelKey = 149912;
        private const int SecondChannelKey = 176508;
        private const int ThirdChannelKey = 176582;
        private const int FourthChannelKey = 174954;

        /// <summary>
        /// This may be null: GetBitmap then returns null, TryGetPixel returns false, and raster
        /// loads pass it to ImageLoader unchanged.
        /// </summary>
        private readonly ImageDockContent content;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BitmapAdapter(ImageDockContent mainForm)
        {
            Bootstrapper.Initialize();
            RegisterInstance(this);
            content = mainForm;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Bitmap GetBitmap()
        {
            // Every bitmap-based method (CropBitmap, TrySaveBitmap) treats a null result here as
            // "no image" and bails out.
            if (content != null)
            {
                return content.LoadBitmap();
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGetPixel(int pixelX,
                                int pixelY,
                                out Color color)
        {
            // The out value is set before any check, so every false return leaves Color.Empty.
            // Only negative coordinates are rejected here, and upper bounds are left to
            // TryGetPixelColor2.
            color = Color.Empty;

            if (content == null
                || pixelX < 0
                || pixelY < 0)
            {
                return false;
            }

            return content
                .TryGetPixelColor2(new Point(pixelX, pixelY),
                    out color);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGetEntry(int pixelX,
                                int pixelY,
                                out TaggedEntry pixelInfo)
        {
            RasterBuffer pixelBitmap;

            // This reads one raw sample row-major: with Width 4000, pixel (10, 3) gives index 3 *
            // 4000 + 10 = 12010.
            pixelInfo = default(TaggedEntry);

            if (!TryGetRaster(out pixelBitmap))
            {
                return false;
            }

            if (pixelX < 0
                || pixelY < 0
                || pixelX >= pixelBitmap.Width
                || pixelY >= pixelBitmap.Height)
            {
                return false;
            }

            int index = pixelY * pixelBitmap.Width + pixelX;

            // This catches a y * Width product that wrapped past int.MaxValue to a negative value.
            if (index < 0)
            {
                return false;
            }

            ushort[] samples = pixelBitmap.GetSamples();

            // The sample array may be shorter than Width * Height, and this keeps the read in
            // range.
            if (index >= samples.Length)
            {
                return false;
            }

            ushort sample = samples[index];

            // The entry carries the raw sample, its depth-scaled value from ConvertSample, its
            // parity-based channel label and the bit depth.
            pixelInfo = new TaggedEntry(
                sample,
                ConvertSample(sample, pixelBitmap.BitDepth),
                BuildLabel(pixelX, pixelY, pixelBitmap.GetStorageFormat()),
                pixelBitmap.BitDepth
            );

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGetRaster(out RasterBuffer image)
        {
            // Reads the sample layout used for per-pixel lookups. TryGetBuffer uses the strided
            // loader instead.
            return ImageLoader.TryLoad(content, out image);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGetBuffer(out RasterBuffer image)
        {
            return ImageLoader.TryLoadStrided(content, out image);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGetBounds(int pixelX,
                                   int pixelY,
                                   out ElementBounds bounds)
        {
            RasterBuffer pixelBitmap;

            // This fills the slots from the 2x2 cell that holds the clamped pixel, with each
            // sample placed by its channel label.
            bounds = default(ElementBounds);

            if (!TryGetRaster(out pixelBitmap)
                || pixelBitmap.Width <= 0
                || pixelBitmap.Height <= 0)
            {
                return false;
            }

            ushort[] samples = pixelBitmap.GetSamples();

            if (samples == null
                || samples.Length < pixelBitmap.Width * pixelBitmap.Height)
            {
                return false;
            }

            // Out-of-range coordinates are clamped to the nearest edge pixel rather than rejected,
            // unlike TryGetEntry.
            int column = Math.Min(pixelBitmap.Width - 1, Math.Max(0, pixelX));
            int row = Math.Min(pixelBitmap.Height - 1, Math.Max(0, pixelY));

            // Masking with -2 clears the low bit, so column 7 gives 6. The second Min pulls the
            // origin back from the right edge: with Width 7, column 6 gives min(6, 5) = 5, an odd
            // origin. With Width 1 it gives max(0, -1) = 0.
            int originX = Math.Min(
                Math.Max(0, column & -2),
                Math.Max(0, pixelBitmap.Width - 2));

            int originY = Math.Min(
                Math.Max(0, row & -2),
                Math.Max(0, pixelBitmap.Height - 2));

            // The depth is clamped to 1..30 so the 1 << bitDepth shift stays within int. A 12-bit
            // raster gives ValueMask 4095.
            int bitDepth = Math.Max(1, Math.Min(30, pixelBitmap.BitDepth));

            bounds.ValueMask = (1 << bitDepth) - 1;

            for (int offsetY = 0; offsetY < 2; offsetY++)
            {
                for (int offsetX = 0; offsetX < 2; offsetX++)
                {
                    // When Width or Height is 1, this Min maps both offsets to the same pixel, so
                    // one sample is visited twice.
                    int x = Math.Min(pixelBitmap.Width - 1, originX + offsetX);
                    int y = Math.Min(pixelBitmap.Height - 1, originY + offsetY);
                    int index = y * pixelBitmap.Width + x;

                    if (index < 0 || index >= samples.Length)
                    {
                        continue;
                    }

                    int sample = samples[index];
                    string label = BuildLabel(x, y, pixelBitmap.GetStorageFormat());

                    // LoadString is called again for each comparison. If two cell pixels share a
                    // label, the later one in row order overwrites the earlier value.
                    if (label == LoadString(FirstChannelKey))
                    {
                        bounds.FirstValue = sample;
                        bounds.HasFirst = true;
                    }
                    else if (label == LoadString(SecondChannelKey))
                    {
                        bounds.SecondValue = sample;
                        bounds.HasSecond = true;
                    }
                    else if (label == LoadString(ThirdChannelKey))
                    {
                        bounds.ThirdValue = sample;
                        bounds.HasThird = true;
                    }
                    else if (label == LoadString(FourthChannelKey))
                    {
                        bounds.FourthValue = sample;
                        bounds.HasFourth = true;
                    }
                }
            }

            // The method succeeds if at least one slot was filled, so a partial cell still returns
            // true.
            return bounds.HasFirst
                   || bounds.HasSecond
                   || bounds.HasThird
                   || bounds.HasFourth;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGetTriplet(int pixelX,
                                   int pixelY,
                                   out IntTriple value)
        {
            value = default(IntTriple);
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ColorPanel CreateFrameView(Rectangle region)
        {
            RasterBuffer pixelBitmap;

            // Demosaicing works from the raw samples, dimensions, depth and storage pattern,
            // limited to region, and returns null when no raster loads.
            if (!TryGetRaster(out pixelBitmap))
            {
                return null;
            }

            return BayerDemosaic.Demosaic(
                pixelBitmap.GetSamples(),
                pixelBitmap.Width,
                pixelBitmap.Height,
                pixelBitmap.BitDepth,
                pixelBitmap.GetStorageFormat(),
                region);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ImageDescriptor CropBitmap(Rectangle region)
        {
            Bitmap bitmap = GetBitmap();

            if (bitmap == null)
            {
                return null;
            }

            // An empty rectangle selects ImageOptions.None, and any other selects
            // ImageOptions.Region.
            ImageOptions options = region.IsEmpty
                ? ImageOptions.None
                : ImageOptions.Region;

            return HistogramBuilder.BuildScoped(bitmap, region, options);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ImageDescriptor CropFallback(Rectangle region)
        {
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TrySaveBitmap(string path, ImageFormat format)
        {
            Bitmap bitmap = GetBitmap();

            if (bitmap == null
                || string.IsNullOrEmpty(path)
                || format == null)
            {
                return false;
            }

            // Exceptions from Bitmap.Save are not caught, so a failed write throws instead of
            // returning false.
            bitmap.Save(path, format);
            return true;
        }

        private static void RegisterInstance(object adapter) { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ConvertSample(ushort sample,
                                         int bitDepth)
        {
            const long SourceMaximum = 65535L;

            // The depth is clamped to 1..24. At 16 bits or fewer the sample is returned as stored.
            // Above 16 it is rescaled from 0..65535 to 0..2^depth-1 with rounding.
            int depth = Math.Max(1, Math.Min(24, bitDepth));

            if (depth <= 16)
            {
                return sample;
            }

            int targetMaximum = (1 << depth) - 1;

            // The long arithmetic is needed because 65535 * 16777215 overflows int. At depth 20,
            // sample 65535 maps to 1048575 and sample 1 gives (1048575 + 32767) / 65535 = 16.
            return (int)(((long)sample * targetMaximum + (SourceMaximum / 2L))
                         / SourceMaximum);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string BuildLabel(int pixelX,
                                         int pixelY,
                                         int pattern)
        {
            // The cell index is 2 * (y parity) + (x parity): (0,0)→0, (1,0)→1, (0,1)→2, (1,1)→3.
            // For example, x = 5, y = 2 gives 1.
            int cell = ((pixelY & 1) << 1) | (pixelX & 1);
            int[] order;

            // Pattern 1 reverses pattern 0, pattern 2 swaps within each row, and pattern 3 swaps
            // the two rows. Any other pattern yields an empty label.
            switch (pattern)
            {
                case 0:
                    order = new[] { FirstChannelKey, SecondChannelKey, ThirdChannelKey, FourthChannelKey };
                    break;

                case 1:
                    order = new[] { FourthChannelKey, ThirdChannelKey, SecondChannelKey, FirstChannelKey };
                    break;

                case 2:
                    order = new[] { SecondChannelKey, FirstChannelKey, FourthChannelKey, ThirdChannelKey };
                    break;

                case 3:
                    order = new[] { ThirdChannelKey, FourthChannelKey, FirstChannelKey, SecondChannelKey };
                    break;

                default:
                    return string.Empty;
            }

            return LoadString(order[cell]);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string LoadString(int key)
        {
            // Every channel label in this class comes through here from ResourceStrings.GetString.
            return ResourceStrings.GetString(key);
        }
    }
}
