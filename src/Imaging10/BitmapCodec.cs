/*
 * Turns a raw sensor buffer into a 24-bit display bitmap and, when validating, publishes the
 * result to an image dock window. TryValidate gets 16-bit samples either from the buffer's palette
 * or by decoding into the window's scratch buffer. It then copies the frame's geometry, channel
 * layout and black level into the window options and a decode request. Rendering is tried in a
 * fixed order: the window's direct render, the external adjusted converter, the local 3x3
 * demosaic, and finally a level-scaled grayscale or Bayer-mosaic render. The static entry points
 * reuse the same sample decoding and render helpers without a window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using App.Docking3;
using App.Diagnostics;
using App.Reporting2;
using Common2;
using ei;
using hp;
using ImageFilters2;
using Imaging3;
using PixelDecoding;
using Rendering4;
using Resources2;
using Validation;

namespace Imaging10
{
    /// <summary>
    /// Validador que converte buffers RAW em bitmaps para exibição,
    /// aplicando níveis de preto/branco, visualização do mosaico Bayer ou demosaico.
    /// </summary>
    public sealed class BitmapCodec : ValidatorBase
    {
        /// <summary>
        /// Read once, when the type is initialised, with a case-insensitive match. When it is
        /// false, every timing variable below stays zero and no log entry is written.
        /// </summary>
        private static readonly bool TimingEnabled = string.Equals(
            Environment.GetEnvironmentVariable(GetResourceString(173596)),
            GetResourceString(124864),
            StringComparison.OrdinalIgnoreCase);

        public override ImageKind Kind => ImageKind.Raw;

        /// <summary>
        /// Decodifica o buffer e publica o resultado na janela de imagem.
        /// </summary>
        public override bool TryValidate(ImageBuffer buffer, ImageDockContent content, out string error)
        {
            error = null;
            long totalStart = TimingEnabled ? LogWriter.StartStopwatchTicks() : 0L;
            // A rejected buffer returns before any sample decoding or window state changes.
            if (!CanValidate(buffer, content))
            {
                error = GetResourceString(259122);
                return false;
            }

            long stepStart = TimingEnabled ? LogWriter.StartStopwatchTicks() : 0L;
            ushort[] samples;
            // The palette array is used as the sample array only when it holds at least one value
            // per pixel; a shorter or null palette falls through to decoding.
            if (buffer.GetPalette() != null && buffer.GetPalette().Length >= buffer.Width * buffer.Height)
            {
                samples = buffer.GetPalette();
            }
            else
            {
                // The window supplies a scratch array of Width*Height elements to decode into, so
                // repeated validations can reuse storage; a decode failure returns with the
                // decoder's error.
                ushort[] scratch = content.GetScratchBuffer(buffer.Width * buffer.Height);
                if (!PixelDecoder.TryDecodeInto(buffer, scratch, out samples, out error))
                    return false;
            }
            double decodeMs = TimingEnabled ? LogWriter.ElapsedMillisecondsSince(stepStart) : 0d;

            // Window state is filled before any render attempt, so every path below, including the
            // direct render, sees this frame's samples and settings.
            content.PreviewOwner = samples;
            content.Rows(buffer.BitDepth);
            content.Index(buffer.GetChannels());
            content.ResetState();
            // Each of these three option values is filled from the buffer only when it is zero or
            // negative, so a positive value already in the options is kept. BlackLevel below is
            // always overwritten.
            if (content.Options.RawHeight <= 0)
                content.Options.RawHeight = buffer.Width;
            if (content.Options.TopMargin <= 0)
                content.Options.TopMargin = buffer.Height;
            if (content.Options.RawWidth <= 0)
                content.Options.RawWidth = buffer.BitDepth;
            if (!string.IsNullOrEmpty(buffer.GetCompression()))
                content.Options.Make = buffer.GetCompression();
            content.Options.BlackLevel = buffer.GetPlanes();
            FilterPanel.BayerPattern pattern;
            // The pattern is replaced only when StorageFormat parses as a BayerPattern name,
            // ignoring case; Enum.TryParse also accepts a numeric string. An unparsable format
            // leaves the previous pattern in place.
            if (!string.IsNullOrEmpty(buffer.StorageFormat)
                && Enum.TryParse(buffer.StorageFormat, true, out pattern))
                content.Options.Pattern = pattern;
            // The palette is set together with a header parsed from the buffer and the options
            // updated just above, so the options must be filled before this call.
            content.SetPalette(samples, global::Imaging.Metadata.ImageDescriptor.ParseHeader(buffer, content.Options));

            // The request built from the window is then overwritten with the buffer's geometry,
            // channel layout, black level and, when present, compression and pattern. The
            // conversion paths below therefore use this frame's values rather than the ones
            // ExtractSettings returned for these fields.
            FilterPanel.DecodeRequest request = ImageCodec.ExtractSettings(content, true);
            request.RawHeight = buffer.Width;
            request.TopMargin = buffer.Height;
            request.RawWidth = buffer.BitDepth;
            request.ColorCount = buffer.GetChannels();
            request.BlackLevel = buffer.GetPlanes();
            if (!string.IsNullOrEmpty(buffer.GetCompression()))
                request.Make = buffer.GetCompression();
            if (!string.IsNullOrEmpty(buffer.StorageFormat)
                && Enum.TryParse(buffer.StorageFormat, true, out pattern))
                request.Pattern = pattern;

            stepStart = TimingEnabled ? LogWriter.StartStopwatchTicks() : 0L;
            string directError;
            // When the window renders the samples itself, no bitmap is built here and the other
            // three paths are skipped.
            if (content.TryRenderDirect(samples, out directError))
            {
                if (TimingEnabled)
                    LogWriter.WriteLogEntry(string.Format(GetResourceString(259226), buffer.GetFrameIndex(), decodeMs,
                        LogWriter.ElapsedMillisecondsSince(stepStart), LogWriter.ElapsedMillisecondsSince(totalStart)));
                return true;
            }
            // This time covers only the failed direct attempt and is logged by each later path.
            double directMs = TimingEnabled ? LogWriter.ElapsedMillisecondsSince(stepStart) : 0d;

            Bitmap bitmap;
            uint[] pixels;
            stepStart = TimingEnabled ? LogWriter.StartStopwatchTicks() : 0L;
            // This path succeeds only for a selected window with a color profile and one of three
            // demosaic modes; otherwise it returns false and the local fallbacks run.
            if (TryConvertWithAdjustments(buffer, content, request, samples, out bitmap, out error))
            {
                content.ActiveImage(bitmap);
                pixels = ImageDockContent.ReadPixels(bitmap);
                content.SetImageWithPixelData(bitmap, pixels, true);
                content.SetSourceData(samples);
                if (TimingEnabled)
                    LogWriter.WriteLogEntry(string.Format(GetResourceString(259420), buffer.GetFrameIndex(), decodeMs, directMs,
                        LogWriter.ElapsedMillisecondsSince(stepStart), LogWriter.ElapsedMillisecondsSince(totalStart)));
                return true;
            }

            // stepStart is not restarted here, so the time logged for the demosaic path also
            // includes the adjusted attempt that just failed. Unlike the adjusted path, this one
            // also sets the window's DisabledImage.
            if (RequiresDemosaic(request)
                && TryDemosaic(buffer, samples, request, out bitmap, out pixels, out error))
            {
                content.ActiveImage(bitmap);
                content.DisabledImage(bitmap);
                content.SetImageWithPixelData(bitmap, pixels, true);
                content.SetSourceData(samples);
                if (TimingEnabled)
                    LogWriter.WriteLogEntry(string.Format(GetResourceString(259658), buffer.GetFrameIndex(), decodeMs, directMs,
                        LogWriter.ElapsedMillisecondsSince(stepStart), LogWriter.ElapsedMillisecondsSince(totalStart)));
                return true;
            }

            // Final fallback for non-color profiles, or when both color attempts failed; the timer
            // restarts so the logged step covers only this render.
            stepStart = TimingEnabled ? LogWriter.StartStopwatchTicks() : 0L;
            if (!TryRenderBitmap(buffer, samples, request, true, out bitmap, out pixels, out error))
                return false;
            // Which window image slot receives the bitmap depends on the window's own profile, not
            // on the request.
            ApplyPreviewImage(content, bitmap);
            content.SetImageWithPixelData(bitmap, pixels, true);
            content.SetSourceData(samples);
            if (TimingEnabled)
                LogWriter.WriteLogEntry(string.Format(GetResourceString(259918), buffer.GetFrameIndex(), decodeMs, directMs,
                    LogWriter.ElapsedMillisecondsSince(stepStart), LogWriter.ElapsedMillisecondsSince(totalStart)));
            return true;
        }

        /// <summary>
        /// Decodifica o buffer em um bitmap em tons de cinza, sem ajustes de nível.
        /// </summary>
        public static bool TryDecodeBitmap(object source, out Bitmap bitmap, out string error)
        {
            // With useRequest false, no request levels are read: each sample is shifted down to 8
            // bits, so the default request passed below is never inspected.
            bitmap = null;
            ushort[] samples;
            if (!TryDecodeSamples(source, out samples, out error))
                return false;
            uint[] pixels;
            return TryRenderBitmap((ImageBuffer)source, samples, default(FilterPanel.DecodeRequest), false, out bitmap, out pixels, out error);
        }

        /// <summary>
        /// Decodifica o buffer usando os níveis da requisição informada.
        /// </summary>
        public static bool TryOpenBitmap(object source, FilterPanel.DecodeRequest request, out Bitmap bitmap, out string error)
        {
            // Same as the grayscale variant, but the request's per-channel black and white levels
            // and its Mosaic profile are applied.
            bitmap = null;
            ushort[] samples;
            if (!TryDecodeSamples(source, out samples, out error))
                return false;
            uint[] pixels;
            return TryRenderBitmap((ImageBuffer)source, samples, request, true, out bitmap, out pixels, out error);
        }

        /// <summary>
        /// Decodifica o buffer com demosaico quando a requisição pede imagem colorida.
        /// </summary>
        public static bool TryDecodePixels(object source, FilterPanel.DecodeRequest request, out Bitmap bitmap, out string error)
        {
            // Unlike TryValidate, settings come from CopyState on the caller's request. The same
            // buffer-derived fields are then overwritten, so the buffer's geometry and layout win
            // over the request's.
            bitmap = null;
            ushort[] samples;
            if (!TryDecodeSamples(source, out samples, out error))
                return false;

            var buffer = (ImageBuffer)source;
            FilterPanel.DecodeRequest settings = ImageCodec.CopyState(request, true);
            settings.RawHeight = buffer.Width;
            settings.TopMargin = buffer.Height;
            settings.RawWidth = buffer.BitDepth;
            settings.ColorCount = buffer.GetChannels();
            settings.BlackLevel = buffer.GetPlanes();
            if (!string.IsNullOrEmpty(buffer.GetCompression()))
                settings.Make = buffer.GetCompression();
            FilterPanel.BayerPattern pattern;
            if (!string.IsNullOrEmpty(buffer.StorageFormat)
                && Enum.TryParse(buffer.StorageFormat, true, out pattern))
                settings.Pattern = pattern;

            uint[] pixels;
            // Order of attempts: external converter, then the local 3x3 demosaic, then the plain
            // render. Each failed attempt's error is replaced by the next one's.
            if (RequiresDemosaic(settings))
            {
                BitmapConverter.BitmapResult result;
                bool converted;
                // Simple mode uses the plain raw-to-bitmap dispatch; every other mode goes through
                // the adjusted dispatch, whose descriptor is discarded here.
                if (settings.Exif != DemosaicMode.Simple)
                {
                    App.Rendering.ImageDescriptor descriptor;
                    converted = BitmapConverter.RunAdjustedBitmapDispatch(settings, samples, out bitmap, out descriptor, out result, out error);
                }
                else
                {
                    converted = BitmapConverter.RunRawToBitmapDispatch(settings, samples, out bitmap, out result, out error);
                }
                // A converter report of success with a null bitmap is treated as a failure, and
                // the next attempt runs.
                if (converted && bitmap != null)
                    return true;
                if (TryDemosaic(buffer, samples, settings, out bitmap, out pixels, out error))
                    return true;
            }
            // Reached for non-color profiles, for ColorCount outside 0..3, or when both color
            // attempts failed.
            return TryRenderBitmap(buffer, samples, settings, true, out bitmap, out pixels, out error);
        }

        /// <summary>
        /// Shared precondition check for the static entry points: the source must be a Raw buffer
        /// with pixel data and positive width and height before the decoder runs. Each failed check
        /// sets its own resource error.
        /// </summary>
        private static bool TryDecodeSamples(object source, out ushort[] samples, out string error)
        {
            samples = null;
            error = null;
            if (source == null || ((ImageBuffer)source).Kind != ImageKind.Raw)
            {
                error = GetResourceString(260156);
                return false;
            }
            var buffer = (ImageBuffer)source;
            if (buffer.GetPixelData() == null)
            {
                error = GetResourceString(260214);
                return false;
            }
            if (buffer.Width <= 0 || buffer.Height <= 0)
            {
                error = GetResourceString(260286);
                return false;
            }
            return PixelDecoder.TryDecode(source, out samples, out error);
        }

        /// <summary>
        /// Returns false with a null error, rather than throwing, when the window is null or not
        /// selected, ColorCount is 4 or more, the profile is not one of the three color modes, or
        /// the demosaic mode is not Default, Simple or HighQuality. TryValidate then moves on to
        /// the local demosaic.
        /// </summary>
        private static bool TryConvertWithAdjustments(ImageBuffer buffer, ImageDockContent content, FilterPanel.DecodeRequest request,
            ushort[] samples, out Bitmap bitmap, out string error)
        {
            bitmap = null;
            error = null;
            if (content == null || !content.IsSelected() || request.ColorCount >= 4)
                return false;

            RenderMode mode = request.Profile;
            if (mode != RenderMode.Color && mode != RenderMode.ColorFast && mode != RenderMode.ColorSmooth)
                return false;

            DemosaicMode demosaic = request.Exif;
            if (demosaic != DemosaicMode.Default && demosaic != DemosaicMode.Simple && demosaic != DemosaicMode.HighQuality)
                return false;

            try
            {
                // BlackLevel is taken from the buffer, but the Make and compression fields are not
                // set here.
                FilterPanel.DecodeRequest settings = request;
                settings.RawHeight = buffer.Width;
                settings.TopMargin = buffer.Height;
                settings.RawWidth = buffer.BitDepth;
                settings.ColorCount = buffer.GetChannels();
                FilterPanel.BayerPattern pattern;
                if (!string.IsNullOrEmpty(buffer.StorageFormat)
                    && Enum.TryParse(buffer.StorageFormat, true, out pattern))
                    settings.Pattern = pattern;
                settings.BlackLevel = buffer.GetPlanes();

                App.Rendering.ImageDescriptor descriptor = null;
                BitmapConverter.BitmapResult result;
                bool converted;
                if (settings.Exif != DemosaicMode.Simple)
                    converted = BitmapConverter.RunAdjustedBitmapDispatch(settings, samples, out bitmap, out descriptor, out result, out error);
                else
                    converted = BitmapConverter.RunRawToBitmapDispatch(settings, samples, out bitmap, out result, out error);

                // Only the adjusted dispatch produces a descriptor, so metadata changes only for
                // non-Simple modes that succeed.
                if (converted && descriptor != null)
                    content.CurrentMetadata = descriptor;
                return converted;
            }
            catch (Exception ex)
            {
                // An exception becomes an error string, and any bitmap already produced is
                // disposed, so the caller never receives a partly built image.
                error = GetResourceString(260356) + ex.Message;
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                return false;
            }
        }

        /// <summary>
        /// Renderiza as amostras em 24 bpp: tons de cinza ou o mosaico Bayer colorido.
        /// </summary>
        private static bool TryRenderBitmap(ImageBuffer buffer, ushort[] samples, FilterPanel.DecodeRequest request, bool useRequest,
            out Bitmap bitmap, out uint[] pixels, out string error)
        {
            // The sample array must have at least Width*Height entries; extra entries are ignored.
            bitmap = null;
            pixels = null;
            error = null;
            if (samples == null || samples.Length < buffer.Width * buffer.Height)
            {
                error = GetResourceString(260406);
                return false;
            }

            // RawImage supplies per-channel black levels and CurveTable supplies white levels;
            // neither is read when useRequest is false.
            ushort[] blackLevels = useRequest ? request.RawImage : null;
            ushort[] whiteLevels = useRequest ? request.CurveTable : null;
            // Bit depth is clamped to 1..16, so the default white level is 2^bits-1. For example,
            // 12 bits gives 4095, and a depth of 0 gives bits 1 and white level 1.
            int bits = Math.Max(1, Math.Min(16, buffer.BitDepth));
            int whiteLevel = (1 << bits) - 1;
            // A null, empty or all-zero white table makes the default white level the
            // 95th-percentile estimate from the samples instead of the bit-depth maximum.
            if (useRequest && IsAllZero(whiteLevels))
                whiteLevel = EstimateWhiteLevel(samples);

            int width = buffer.Width;
            int height = buffer.Height;
            Bitmap target = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = null;
            try
            {
                Rectangle rect = new Rectangle(0, 0, target.Width, target.Height);
                data = target.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                int stride = data.Stride;
                int byteCount = Math.Abs(stride) * height;
                byte[] bytes = new byte[byteCount];
                uint[] values = new uint[width * height];
                // GetChannels is used as the Bayer layout selector: 0..3 pick a pattern in
                // GetBayerChannel, and any other value maps every pixel to channel 0.
                bool mosaic = useRequest && request.Profile == RenderMode.Mosaic;
                int layout = buffer.GetChannels();

                for (int row = 0; row < height; row++)
                {
                    int sampleRow = row * width;
                    // rowOffset finds each image row in the byte buffer; with a negative stride
                    // the rows are counted from the end of the buffer.
                    int rowOffset = stride >= 0 ? row * stride : (height - 1 - row) * -stride;
                    for (int col = 0; col < width; col++)
                    {
                        int value = samples[sampleRow + col];
                        byte level;
                        if (useRequest)
                        {
                            int channel = GetBayerChannel(layout, col, row);
                            int black = GetChannelLevel(blackLevels, channel, 0);
                            int white = GetChannelLevel(whiteLevels, channel, whiteLevel);
                            level = ScaleToByte(value, black, white);
                        }
                        else
                        {
                            // Without request levels, samples deeper than 8 bits are
                            // right-shifted, so a 12-bit 4095 becomes 4095 >> 4 = 255. At 8 bits
                            // or fewer the value is clamped to 255.
                            int shift = bits > 8 ? bits - 8 : 0;
                            level = shift > 0 ? (byte)(value >> shift) : (byte)Math.Min(255, value);
                        }

                        int offset = rowOffset + col * 3;
                        byte red = level;
                        byte green = level;
                        byte blue = level;
                        if (mosaic)
                        {
                            // In mosaic view each pixel keeps only the color of its Bayer site:
                            // channel 0 is red, 1 and 2 are green, 3 is blue, and the other two
                            // components are zero.
                            int channel = GetBayerChannel(layout, col, row);
                            red = channel == 0 ? level : (byte)0;
                            green = channel == 1 || channel == 2 ? level : (byte)0;
                            blue = channel == 3 ? level : (byte)0;
                        }
                        // GDI+ 24bpp rows store blue, green, red in that order, while the parallel
                        // values array packs the same pixel as 0xRRGGBB.
                        bytes[offset] = blue;
                        bytes[offset + 1] = green;
                        bytes[offset + 2] = red;
                        values[sampleRow + col] = (uint)red << 16 | (uint)green << 8 | blue;
                    }
                }

                // All rows are written to a managed array first and copied to the locked bitmap in
                // one call, then unlocked. data is set to null so the catch block does not unlock
                // it twice.
                Marshal.Copy(bytes, 0, data.Scan0, byteCount);
                target.UnlockBits(data);
                data = null;
                bitmap = target;
                pixels = values;
                return true;
            }
            catch (Exception ex)
            {
                // On failure the bitmap is unlocked if still locked and disposed, and bitmap and
                // pixels stay null.
                error = GetResourceString(260486) + ex.Message;
                if (data != null)
                    target.UnlockBits(data);
                target.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Demosaico simples: interpola cada canal pela média dos vizinhos 3x3.
        /// </summary>
        private static bool TryDemosaic(ImageBuffer buffer, ushort[] samples, FilterPanel.DecodeRequest request,
            out Bitmap bitmap, out uint[] pixels, out string error)
        {
            // Rejects ColorCount outside 0..3, matching RequiresDemosaic, as well as missing or
            // undersized samples and non-positive dimensions.
            bitmap = null;
            pixels = null;
            error = null;
            if (buffer == null || samples == null || samples.Length < buffer.Width * buffer.Height
                || buffer.Width <= 0 || buffer.Height <= 0
                || request.ColorCount < 0 || request.ColorCount >= 4)
            {
                error = GetResourceString(260548);
                return false;
            }

            try
            {
                ushort[] blackLevels = request.RawImage;
                ushort[] whiteLevels = request.CurveTable;
                int bits = Math.Max(1, Math.Min(16, buffer.BitDepth));
                int whiteLevel = (1 << bits) - 1;
                // The same white-level rule as the plain render: an all-zero or missing CurveTable
                // falls back to the 95th-percentile estimate.
                if (IsAllZero(whiteLevels))
                    whiteLevel = EstimateWhiteLevel(samples);

                int width = buffer.Width;
                int height = buffer.Height;
                int layout = buffer.GetChannels();
                // First pass: each sample is scaled to a byte using its own site's black and white
                // levels, so the neighbour averaging below works on already-normalised 8-bit
                // values.
                byte[] plane = new byte[width * height];
                for (int i = 0; i < plane.Length; i++)
                {
                    int channel = GetBayerChannel(layout, i % width, i / width);
                    int black = GetChannelLevel(blackLevels, channel, 0);
                    int white = GetChannelLevel(whiteLevels, channel, whiteLevel);
                    plane[i] = ScaleToByte(samples[i], black, white);
                }

                Bitmap target = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData data = null;
                try
                {
                    Rectangle rect = new Rectangle(0, 0, width, height);
                    data = target.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    int stride = data.Stride;
                    int byteCount = Math.Abs(stride) * height;
                    byte[] bytes = new byte[byteCount];
                    uint[] values = new uint[width * height];

                    for (int row = 0; row < height; row++)
                    {
                        int rowOffset = stride >= 0 ? row * stride : (height - 1 - row) * -stride;
                        for (int col = 0; col < width; col++)
                        {
                            int index = row * width + col;
                            int channel = GetBayerChannel(layout, col, row);
                            // Each pixel keeps its own plane value for its site's color and takes
                            // the other two colors from the averages of matching neighbours. Sites
                            // 1 and 2 both count as green.
                            byte red = channel == 0 ? plane[index] : AverageNeighbors(plane, width, height, layout, col, row, 0);
                            byte green = channel == 1 || channel == 2 ? plane[index] : AverageNeighbors(plane, width, height, layout, col, row, 1);
                            byte blue = channel == 3 ? plane[index] : AverageNeighbors(plane, width, height, layout, col, row, 3);
                            int offset = rowOffset + col * 3;
                            bytes[offset] = blue;
                            bytes[offset + 1] = green;
                            bytes[offset + 2] = red;
                            values[index] = (uint)red << 16 | (uint)green << 8 | blue;
                        }
                    }

                    Marshal.Copy(bytes, 0, data.Scan0, byteCount);
                    target.UnlockBits(data);
                    data = null;
                    bitmap = target;
                    pixels = values;
                    return true;
                }
                catch
                {
                    if (data != null)
                        target.UnlockBits(data);
                    target.Dispose();
                    throw;
                }
            }
            catch (Exception ex)
            {
                error = GetResourceString(260624) + ex.Message;
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                pixels = null;
                return false;
            }
        }

        /// <summary>
        /// Averages the matching channel over the 3x3 window, with coordinates clamped to the
        /// image. At borders a clamped position can be counted more than once; at (0,0), offsets -1
        /// and 0 both read column 0. For an interior red site in layout 0, green averages the 4
        /// edge neighbours and blue the 4 diagonals.
        /// </summary>
        private static byte AverageNeighbors(byte[] plane, int width, int height, int layout, int x, int y, int channel)
        {
            int sum = 0;
            int count = 0;
            for (int dy = -1; dy <= 1; dy++)
            {
                int row = Math.Min(Math.Max(0, y + dy), height - 1);
                for (int dx = -1; dx <= 1; dx++)
                {
                    int col = Math.Min(Math.Max(0, x + dx), width - 1);
                    int neighbor = GetBayerChannel(layout, col, row);
                    bool matches = channel == 1 ? (neighbor == 1 || neighbor == 2) : neighbor == channel;
                    if (matches)
                    {
                        sum += plane[row * width + col];
                        count++;
                    }
                }
            }
            // When no neighbour matches, as with an unknown layout where every site is channel 0,
            // the pixel's own plane value is returned, so a missing color copies the red value.
            if (count > 0)
                return (byte)(sum / count);
            return plane[y * width + x];
        }

        /// <summary>
        /// Mosaic bitmaps go to NormalImage and grayscale bitmaps to HoverImage; any other profile
        /// leaves both slots unchanged.
        /// </summary>
        private static void ApplyPreviewImage(ImageDockContent content, Bitmap bitmap)
        {
            if (content == null || bitmap == null)
                return;
            if (content.Options.Profile == RenderMode.Mosaic)
                content.NormalImage(bitmap);
            else if (content.Options.Profile == RenderMode.Grayscale)
                content.HoverImage(bitmap);
        }

        /// <summary>
        /// A null, empty or all-zero table yields the fallback. Otherwise a channel index inside
        /// the table selects its entry, and any index past the end uses entry 0, so a one-entry
        /// table applies the same level to all channels. Zero entries in a table that is not all
        /// zero are used as they are.
        /// </summary>
        private static int GetChannelLevel(ushort[] levels, int channel, int fallback)
        {
            if (levels == null || levels.Length == 0 || IsAllZero(levels))
                return fallback;
            if (channel >= 0 && channel < levels.Length)
                return levels[channel];
            return levels[0];
        }

        /// <summary>
        /// Null and empty arrays count as all zero, which lets callers treat a missing level table
        /// like an unset one.
        /// </summary>
        private static bool IsAllZero(ushort[] values)
        {
            if (values == null || values.Length == 0)
                return true;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Estima o nível de branco pelo percentil 95 do histograma das amostras.
        /// </summary>
        private static int EstimateWhiteLevel(ushort[] samples)
        {
            // An empty or null sample set gives 1, so a white level used later is never zero.
            if (samples == null || samples.Length == 0)
                return 1;

            // One bin per possible ushort value, filled in one pass that also records the maximum,
            // which bounds the cumulative scan.
            int[] histogram = new int[65536];
            int maxValue = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                ushort value = samples[i];
                histogram[value]++;
                if (value > maxValue)
                    maxValue = value;
            }

            // Returns the smallest level whose cumulative count reaches ceil(0.95*n), and at least
            // 1. For example, 100 samples give a threshold of 95, and the level where the
            // 95th-lowest sample falls is returned.
            long threshold = Math.Max(1L, (long)Math.Ceiling(samples.Length * 0.95));
            long cumulative = 0L;
            for (int level = 0; level <= maxValue; level++)
            {
                cumulative += histogram[level];
                if (cumulative >= threshold)
                    return Math.Max(1, level);
            }
            return Math.Max(1, maxValue);
        }

        /// <summary>
        /// Linear map from [black, white] to 0..255 with rounding to nearest and clamping. For
        /// example, black 64, white 1023 and value 543 give (479*255+479)/959 = 127. When white is
        /// not above black, values at or below black give 0 and all others give 255.
        /// </summary>
        private static byte ScaleToByte(int value, int black, int white)
        {
            int range = white - black;
            if (range <= 0)
                return value <= black ? (byte)0 : (byte)255;

            int scaled = ((value - black) * 255 + range / 2) / range;
            if (scaled <= 0)
                return 0;
            if (scaled >= 255)
                return 255;
            return (byte)scaled;
        }

        /// <summary>
        /// Índice do canal (0 = R, 1/2 = G, 3 = B) na posição do padrão Bayer.
        /// </summary>
        private static int GetBayerChannel(int pattern, int x, int y)
        {
            // Sites are 0 = R, 1 and 2 = G, 3 = B, chosen by row and column parity. Layout 0 is R
            // G over G B; 1 is B G over G R; 2 is G R over B G; 3 is G B over R G. Even rows are
            // listed first.
            bool evenX = (x & 1) == 0;
            bool evenY = (y & 1) == 0;
            switch (pattern)
            {
                case 0:
                    if (evenY)
                        return evenX ? 0 : 1;
                    return evenX ? 2 : 3;
                case 1:
                    if (evenY)
                        return evenX ? 3 : 2;
                    return evenX ? 1 : 0;
                case 2:
                    if (evenY)
                        return evenX ? 1 : 0;
                    return evenX ? 3 : 2;
                case 3:
                    if (evenY)
                        return evenX ? 2 : 3;
                    return evenX ? 0 : 1;
                // Any other layout value puts every pixel on channel 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A demosaic is wanted only for ColorCount 0..3 with one of the three color profiles; the
        /// Mosaic and Grayscale profiles never qualify.
        /// </summary>
        private static bool RequiresDemosaic(FilterPanel.DecodeRequest request)
        {
            if (request.ColorCount < 0 || request.ColorCount >= 4)
                return false;
            return request.Profile == RenderMode.Color
                || request.Profile == RenderMode.ColorFast
                || request.Profile == RenderMode.ColorSmooth;
        }

        private static string GetResourceString(int id)
        {
            return ResourceStrings.GetString(id);
        }
    }
}
