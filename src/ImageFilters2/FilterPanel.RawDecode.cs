using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    /// <summary>
    /// The raw decode that fills Output and the bitmaps, and the demosaic helpers the float path
    /// (ProcessFrame) and the tile and VNG workers call.
    /// </summary>
    public partial class FilterPanel : DockContent
    {
        private const int TileSize = 192;
        private const int TileBorder = 10;
        private const int TileStride = TileSize + 2 * TileBorder;

        #region Raw samples

        /// <summary>
        /// Reads the file data after the offset, the cached copy when the same file and offset
        /// were read before while a panel is open.
        /// </summary>
        private static bool TryLoadFileData(object name, int offset, object variant, out byte[] data, out string error)
        {
            data = null;
            error = null;
            string key = (string)BuildCacheKey(name, variant);
            lock (cacheLock)
            {
                CacheEntry cached;
                if (!NoActiveInstances() && cacheEntries.TryGetValue(key, out cached) && cached.Counter == NonNegative(offset)
                    && cached.Timestamp == File.GetLastWriteTimeUtc((string)name))
                {
                    data = (byte[])cached.Payload;
                    return true;
                }
            }
            try
            {
                byte[] file = File.ReadAllBytes((string)name);
                int start = Math.Min(file.Length, NonNegative(offset));
                data = new byte[file.Length - start];
                Buffer.BlockCopy(file, start, data, 0, data.Length);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            if (!NoActiveInstances())
            {
                lock (cacheLock)
                {
                    cacheEntries[key] = new CacheEntry { Payload = data, Counter = NonNegative(offset), Timestamp = File.GetLastWriteTimeUtc((string)name) };
                }
            }
            return true;
        }

        /// <summary>
        /// The samples of the request's frame, 8, 16 or 32 bits a sample as stored (32-bit samples
        /// shifted down to 16 bits), rows trimmed to the image width.
        /// </summary>
        private static bool DecodeBlocks(DecodeRequest request, out ushort[] samples, out string error)
        {
            samples = null;
            byte[] data;
            if (!TryLoadFileData(request.Make, request.CropX, request.Model, out data, out error) || !TryReadBytes(data, request, out data, out error))
                return false;
            int count = request.RawHeight * request.TopMargin;
            short[] values = new short[count];
            switch (GetSampleFormat(request))
            {
                case BayerPattern.Bits8:
                    for (int i = 0; i < count; i++)
                        values[i] = data[i];
                    break;
                case BayerPattern.Bits16:
                    CopyWords(data, values, request.BlackLevel == 1);
                    break;
                case BayerPattern.Bits32:
                    CopyDWords(data, values, request.BlackLevel == 1, GetShift(request.RawWidth));
                    break;
                default:
                    error = (string)FormatText(GetText(165472), GetSampleFormat(request));
                    return false;
            }
            samples = new ushort[count];
            Buffer.BlockCopy(values, 0, samples, 0, count * 2);
            return true;
        }

        /// <summary>
        /// Mosaic cell (row parity * 2 + column parity) to level channel (red, first green,
        /// second green, blue) for patterns 0 RGGB, 1 BGGR, 2 GRBG and 3 GBRG.
        /// </summary>
        private static int[] GetChannelMap(int pattern)
        {
            switch (pattern)
            {
                case 1: return new[] { 3, 2, 1, 0 };
                case 2: return new[] { 1, 0, 3, 2 };
                case 3: return new[] { 2, 3, 0, 1 };
                default: return new[] { 0, 1, 2, 3 };
            }
        }

        /// <summary>
        /// Per channel black level, white scale (1024 = 1.0 for the full range) and white-balance
        /// gain (1024 = 1.0), from the request's levels at its bit depth.
        /// </summary>
        private static void GetLevels(DecodeRequest request, int max, out int[] black, out long[] white, out ushort[] gain)
        {
            black = new int[4];
            white = new long[4];
            gain = new ushort[4];
            for (int channel = 0; channel < 4; channel++)
            {
                int low = request.RawImage != null && channel < request.RawImage.Length ? Math.Min(request.RawImage[channel], max) : 0;
                int high = request.CurveTable != null && channel < request.CurveTable.Length ? request.CurveTable[channel] : max;
                black[channel] = low;
                white[channel] = high > low ? ((long)max << 10) / (high - low) : 1024;
                gain[channel] = request.WhiteBalance != null && channel < request.WhiteBalance.Length && request.WhiteBalance[channel] != 0 ? request.WhiteBalance[channel] : (ushort)1024;
            }
        }

        private static bool IsToneAdjusted(DecodeRequest request)
        {
            return request.FlashMode == 1 || AbsFloat(request.Exposure - 1f) >= 0.001f;
        }

        /// <summary>The raw frame scaled by the black and white levels, gains and tone curve.</summary>
        private static ushort[] ScaleFrame(FilterPanel owner, DecodeRequest request, ushort[] raw)
        {
            int bits = BitLength(request.RawWidth);
            int max = bits >= 16 ? 65535 : (1 << bits) - 1;
            ToneMapWorker worker = new ToneMapWorker();
            worker.config = request;
            worker.Owner = owner;
            worker.channelMap = GetChannelMap(request.ColorCount);
            worker.decodedRaw = raw;
            worker.outputRaw = new ushort[raw.Length];
            worker.max = max;
            worker.bit = bits;
            worker.applyToneCurveBeforeDemosaic = IsToneAdjusted(request);
            GetLevels(request, max, out worker.blackLevels, out worker.whiteGains, out worker.gain);
            if (worker.applyToneCurveBeforeDemosaic)
                owner.LoadImage(request, bits);
            Parallel.For(0, request.TopMargin, worker.ConvertRawRow);
            return worker.outputRaw;
        }

        /// <summary>The scaled samples of a frame handed in, as the decode would put them into Output.</summary>
        internal bool TryExtractPreview(DecodeRequest request, ushort[] frame, out ushort[] preview, out string error)
        {
            preview = null;
            error = null;
            if (frame == null || request.RawHeight <= 0 || request.TopMargin <= 0 || frame.Length != request.RawHeight * request.TopMargin)
            {
                error = (string)pnz(167062);
                return false;
            }
            preview = ScaleFrame(this, request, frame);
            return true;
        }

        private static bool TryDecodeReference(DecodeRequest request, out ushort[] reference, out string error)
        {
            reference = null;
            ushort[] raw;
            if (!DecodeBlocks(request, out raw, out error))
                return false;
            using (FilterPanel owner = new FilterPanel(null))
                reference = ScaleFrame(owner, request, raw);
            return true;
        }

        /// <summary>
        /// Decodes the request's file into the panel: Output gets the scaled samples, the 8-bit
        /// mosaic is demosaiced (the float DCB and VNG blend for the DCB modes, DemosaicFrame
        /// otherwise) into the colour bitmap, and the mosaic itself is kept in its colours.
        /// Returns 0, or -1 when the file cannot be read and -3 when the decode fails.
        /// </summary>
        internal static int RunPipeline(FilterPanel panel, DecodeRequest request)
        {
            ushort[] raw;
            string error;
            if (!DecodeBlocks(request, out raw, out error))
            {
                Trace.WriteLine(error);
                return -1;
            }
            return DecodeSamples(panel, request, raw);
        }

        /// <summary>The decode of RunPipeline for samples already read.</summary>
        private static int DecodeSamples(FilterPanel panel, DecodeRequest request, ushort[] raw)
        {
            int width = request.RawHeight;
            int height = request.TopMargin;
            int bits = BitLength(request.RawWidth);
            int max = bits >= 16 ? 65535 : (1 << bits) - 1;
            panel.State = request;
            panel.Output = new ushort[raw.Length];
            BitmapWriter writer = new BitmapWriter();
            writer.width = width;
            writer.Owner = panel;
            writer.channelMap = GetChannelMap(request.ColorCount);
            writer.result = new short[raw.Length];
            Buffer.BlockCopy(raw, 0, writer.result, 0, raw.Length * 2);
            writer.max = max;
            writer.bit = bits;
            writer.applyToneCurveBeforeDemosaic = IsToneAdjusted(request);
            writer.bmpBuffer = new byte[raw.Length];
            writer.previewMask = max;
            writer.shift = Math.Max(0, bits - 8);
            GetLevels(request, max, out writer.blackLevels, out writer.whiteGains, out writer.gain);
            if (writer.applyToneCurveBeforeDemosaic)
                panel.LoadImage(request, bits);
            Parallel.For(0, height, writer.WriteBitmapRow);
            GCHandle pinned = GCHandle.Alloc(writer.bmpBuffer, GCHandleType.Pinned);
            try
            {
                if (request.Exif == ei.DemosaicMode.DcbVng || request.Exif == ei.DemosaicMode.AdvancedDcbVng)
                    panel.Run(pinned.AddrOfPinnedObject(), width, height, request.ColorCount);
                else
                    panel.DemosaicFrame(pinned.AddrOfPinnedObject(), width, height, request.ColorCount);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return -3;
            }
            finally
            {
                pinned.Free();
            }
            return 0;
        }

        private static ushort[] GetOutputPixels(FilterPanel panel)
        {
            return (ushort[])panel.Output;
        }

        /// <summary>The samples kept to the given bit depth.</summary>
        private static ushort[] ExtractPlane(ushort[] samples, int bits)
        {
            int mask = BitLength(bits) >= 16 ? 65535 : (1 << BitLength(bits)) - 1;
            ushort[] result = new ushort[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                result[i] = (ushort)(samples[i] & mask);
            return result;
        }

        /// <summary>The number of samples that differ (a length difference counts too) and the largest difference.</summary>
        private static void CountDifferences(ushort[] expected, object actual, out int count, out int largest)
        {
            ushort[] other = (ushort[])actual ?? new ushort[0];
            int common = Math.Min(expected.Length, other.Length);
            count = Math.Abs(expected.Length - other.Length);
            largest = 0;
            for (int i = 0; i < common; i++)
            {
                int difference = Math.Abs(expected[i] - other[i]);
                if (difference != 0)
                {
                    count++;
                    largest = Math.Max(largest, difference);
                }
            }
        }

        #endregion

        #region Tone curve

        /// <summary>Builds the tone table (DecodedBuffer) for the request's gamma at the bit depth, once per change.</summary>
        private void LoadImage(DecodeRequest request, int bits)
        {
            if (DecodedBuffer != null && gamma == request.Exposure && currentLevel == bits)
                return;
            DecodedBuffer = BuildTable(bits, request.Exposure);
            gamma = request.Exposure;
            currentLevel = bits;
        }

        /// <summary>Applies the tone table of the request to 16-bit samples in place, when the request adjusts tone.</summary>
        private void ProcessPixels(DecodeRequest request, ushort[] pixels)
        {
            if (pixels == null || !IsToneAdjusted(request))
                return;
            LoadImage(request, 16);
            ushort[] table = (ushort[])DecodedBuffer;
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = table[pixels[i]];
        }

        private static void ApplyToneCurve(FilterPanel panel, DecodeRequest request, ushort[] pixels)
        {
            panel.ProcessPixels(request, pixels);
        }

        private static void SetOutputDepth(FilterPanel panel, DecodeRequest request, int bits)
        {
            panel.LoadImage(request, bits);
        }

        /// <summary>A 0..1 level through the gamma curve.</summary>
        private static double ApplyCurve(double level, double gammaValue)
        {
            return gammaValue > 0.0 ? Math.Pow(level, 1.0 / gammaValue) : level;
        }

        private ushort GetCorrectedValue(ushort value, int bits)
        {
            ushort[] table = (ushort[])DecodedBuffer;
            return table != null && value < table.Length ? table[value] : value;
        }

        private static long LimitValue(long value, int max)
        {
            return ClampToMax((int)Math.Min(value, int.MaxValue), max);
        }

        #endregion

        #region Float demosaic (ProcessFrame)

        /// <summary>The native DCB demosaic into the red, green and blue planes; false without the native renderer.</summary>
        private static bool SplitRgbPlanes(float[] raw, int width, int height, int pattern, float[] red, float[] green, float[] blue, out float[] rgb)
        {
            Imaging3.BitmapConverter.BitmapResult result;
            string error;
            if (!Imaging3.BitmapConverter.TryConvertToFloat(raw, width, height, pattern, out rgb, out result, out error))
                return false;
            DeinterleaveChannels(rgb, red, green, blue, width * height, true);
            return true;
        }

        /// <summary>The native VNG demosaic into the given planes; false without the native renderer.</summary>
        private static bool MergeRgbPlanes(float[] raw, int width, int height, int pattern, float[] red, float[] green, float[] blue, bool parallel, bool splitPlanes, out float[] rgb)
        {
            string error;
            if (!Imaging3.BitmapConverter.TryConvertFloatBuffer(raw, width, height, pattern, 0, out rgb, out error))
                return false;
            if (splitPlanes)
                DeinterleaveChannels(rgb, red, green, blue, width * height, parallel);
            return true;
        }

        /// <summary>A switch read from the environment: set and not "0".</summary>
        private static bool IsEnvironmentSwitchSet(object name)
        {
            string value = Environment.GetEnvironmentVariable((string)name);
            return !string.IsNullOrEmpty(value) && value != "0";
        }

        /// <summary>
        /// Edge weights of the luminance for the DCB/VNG blend: the luminance is smoothed by the
        /// recursive Gaussian (rows, then columns) unless kept sharp, and EdgeDetector maps its
        /// gradient to 0..1, centred on a threshold that falls as the strength rises.
        /// </summary>
        private static void ComputeEdgeWeights(object luminance, object blend, int width, int height, ref float strength, bool keepSharp, object scratch)
        {
            float[] weights = (float[])blend;
            float[] smoothed = (float[])scratch;
            if (keepSharp || width < 3 || height < 3)
            {
                Array.Copy((float[])luminance, smoothed, width * height);
            }
            else
            {
                ApplyOffset(luminance, weights, width, height, 1.0);
                ApplyScale(weights, smoothed, width, height, 1.0);
            }
            Array.Clear(weights, 0, width * height);
            EdgeDetector detector = new EdgeDetector();
            detector.width = width;
            detector.luminance = smoothed;
            detector.blend = weights;
            detector.scale = 1f / 65535f;
            detector.threshold = Math.Max(0.005f, 0.1f * (1f - strength));
            if (height > 4)
                Parallel.For(2, height - 2, detector.DetectEdges);
        }

        /// <summary>
        /// The DCB demosaic of a float mosaic in tiles of 192 pixels with a border of 10, each tile
        /// on its own buffers (ProcessRows).
        /// </summary>
        private static void DemosaicDcbTiles(object raw, int width, int height, int pattern, int passes, bool extraPass, object red, object green, object blue)
        {
            int tilesX = (width + TileSize - 1) / TileSize;
            int tilesY = (height + TileSize - 1) / TileSize;
            int cells = TileStride * TileStride;
            Parallel.For(0, tilesX * tilesY,
                () => new object[] { new float[cells * 3], new float[cells * 2], new float[cells * 2], new byte[cells] },
                (tile, state, buffers) =>
                {
                    ProcessRows(tile, buffers[0], buffers[1], buffers[2], buffers[3], raw, width, height, pattern, passes, extraPass, red, green, blue, tilesX, tilesY);
                    return buffers;
                },
                buffers => { });
        }

        /// <summary>
        /// The part of a tile a DCB step works on, in tile coordinates: inside the image and at
        /// least border pixels from its edges and from the tile's own edges.
        /// </summary>
        private static void ComputeRegionBounds(int width, int height, int left, int top, int border, out int colStart, out int rowStart, out int colEnd, out int rowEnd)
        {
            rowStart = Math.Max(border, border + TileBorder - top);
            colStart = Math.Max(border, border + TileBorder - left);
            rowEnd = Math.Min(TileStride - border, height - border + TileBorder - top);
            colEnd = Math.Min(TileStride - border, width - border + TileBorder - left);
        }

        /// <summary>Fills the tile with the mosaic samples, each in its own colour.</summary>
        private static void FillTileSamples(object tile, object source, int width, int height, int pattern, int left, int top)
        {
            float[] values = (float[])tile;
            float[] samples = (float[])source;
            for (int row = 0; row < TileStride; row++)
            {
                int y = top - TileBorder + row;
                if (y < 0 || y >= height)
                    continue;
                for (int col = 0; col < TileStride; col++)
                {
                    int x = left - TileBorder + col;
                    if (x >= 0 && x < width)
                        values[(row * TileStride + col) * 3 + GetMosaicColor(y, x, pattern)] = samples[y * width + x];
                }
            }
        }

        /// <summary>Near the image edge the missing colours are the means of that colour in the 3x3 neighbourhood.</summary>
        private static void FillEdgeMeans(object tile, int width, int height, int pattern, int border, int left, int top)
        {
            float[] values = (float[])tile;
            float[] sums = new float[6];
            for (int row = TileBorder; row < TileStride - TileBorder; row++)
            {
                int y = top - TileBorder + row;
                if (y >= height)
                    break;
                for (int col = TileBorder; col < TileStride - TileBorder; col++)
                {
                    int x = left - TileBorder + col;
                    if (x >= width)
                        break;
                    if (y >= border && y < height - border && x >= border && x < width - border)
                        continue;
                    Array.Clear(sums, 0, 6);
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            if (y + dy < 0 || y + dy >= height || x + dx < 0 || x + dx >= width)
                                continue;
                            int channel = GetMosaicColor(y + dy, x + dx, pattern);
                            sums[channel] += values[((row + dy) * TileStride + col + dx) * 3 + channel];
                            sums[channel + 3]++;
                        }
                    }
                    int own = GetMosaicColor(y, x, pattern);
                    for (int channel = 0; channel < 3; channel++)
                    {
                        if (channel != own && sums[channel + 3] > 0)
                            values[(row * TileStride + col) * 3 + channel] = sums[channel] / sums[channel + 3];
                    }
                }
            }
        }

        /// <summary>Keeps the red and blue planes of the tile.</summary>
        private static void SaveRedBlue(object work, object tile)
        {
            float[] kept = (float[])work;
            float[] values = (float[])tile;
            for (int cell = 0; cell < kept.Length / 2; cell++)
            {
                kept[cell * 2] = values[cell * 3];
                kept[cell * 2 + 1] = values[cell * 3 + 2];
            }
        }

        /// <summary>Puts the kept red and blue planes back.</summary>
        private static void RestoreRedBlue(object tile, object work)
        {
            float[] kept = (float[])work;
            float[] values = (float[])tile;
            for (int cell = 0; cell < kept.Length / 2; cell++)
            {
                values[cell * 3] = kept[cell * 2];
                values[cell * 3 + 2] = kept[cell * 2 + 1];
            }
        }

        /// <summary>First green at red and blue sites: the mean of the four green neighbours.</summary>
        private static void InterpolateGreenMean(object tile, int width, int height, int pattern, int left, int top)
        {
            float[] values = (float[])tile;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(width, height, left, top, 2, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    if (GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern) == 1)
                        continue;
                    int index = row * TileStride + col;
                    values[index * 3 + 1] = 0.25f * (values[(index - 1) * 3 + 1] + values[(index + 1) * 3 + 1] + values[(index - TileStride) * 3 + 1] + values[(index + TileStride) * 3 + 1]);
                }
            }
        }

        /// <summary>
        /// Green at red and blue sites from the greens two pixels away, corrected by how the site's
        /// own colour differs from that colour two pixels away.
        /// </summary>
        private static void InterpolateGreenCorrected(object tile, int width, int height, int pattern, int left, int top)
        {
            float[] values = (float[])tile;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(width, height, left, top, 2, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    int channel = GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern);
                    if (channel == 1)
                        continue;
                    int index = row * TileStride + col;
                    float greens = values[(index - 2) * 3 + 1] + values[(index + 2) * 3 + 1] + values[(index - 2 * TileStride) * 3 + 1] + values[(index + 2 * TileStride) * 3 + 1];
                    float colours = values[(index - 2) * 3 + channel] + values[(index + 2) * 3 + channel] + values[(index - 2 * TileStride) * 3 + channel] + values[(index + 2 * TileStride) * 3 + channel];
                    values[index * 3 + 1] = MaxFloat(0f, 0.25f * greens + 0.5f * (values[index * 3 + channel] - 0.25f * colours));
                }
            }
        }

        /// <summary>The direction map: 1 where green varies more across the row than down the column.</summary>
        private static void BuildDirectionMap(object tile, object map, int width, int height, int pattern, int left, int top)
        {
            float[] values = (float[])tile;
            byte[] mask = (byte[])map;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(width, height, left, top, 1, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    int index = row * TileStride + col;
                    float across = Math.Abs(values[(index - 1) * 3 + 1] - values[(index + 1) * 3 + 1]);
                    float down = Math.Abs(values[(index - TileStride) * 3 + 1] - values[(index + TileStride) * 3 + 1]);
                    mask[index] = across > down ? (byte)1 : (byte)0;
                }
            }
        }

        /// <summary>
        /// Red and blue from green and the colour differences: at red and blue sites the other
        /// colour from the four diagonals, at green sites both from the neighbours along the row
        /// and the column.
        /// </summary>
        private static void InterpolateRedBlue(object tile, int width, int height, int pattern, int left, int top)
        {
            float[] values = (float[])tile;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(width, height, left, top, 1, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    int channel = GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern);
                    if (channel == 1)
                        continue;
                    int index = row * TileStride + col;
                    int other = 2 - channel;
                    float difference = 0f;
                    foreach (int neighbour in new[] { index - TileStride - 1, index - TileStride + 1, index + TileStride - 1, index + TileStride + 1 })
                        difference += values[neighbour * 3 + other] - values[neighbour * 3 + 1];
                    values[index * 3 + other] = MaxFloat(0f, values[index * 3 + 1] + 0.25f * difference);
                }
            }
            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    if (GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern) != 1)
                        continue;
                    int index = row * TileStride + col;
                    for (int channel = 0; channel <= 2; channel += 2)
                    {
                        float difference = values[(index - 1) * 3 + channel] - values[(index - 1) * 3 + 1] + values[(index + 1) * 3 + channel] - values[(index + 1) * 3 + 1]
                            + values[(index - TileStride) * 3 + channel] - values[(index - TileStride) * 3 + 1] + values[(index + TileStride) * 3 + channel] - values[(index + TileStride) * 3 + 1];
                        values[index * 3 + channel] = MaxFloat(0f, values[index * 3 + 1] + 0.25f * difference);
                    }
                }
            }
        }

        /// <summary>
        /// Full colour from the kept samples: the colour differences (red and blue less green) at
        /// the samples are spread to the other sites, diagonals first, then along the row and
        /// column, and added to green.
        /// </summary>
        private static void ReconstructFromDifferences(object tile, int width, int height, int pattern, int left, int top, object extra)
        {
            float[] values = (float[])tile;
            float[] differences = (float[])extra;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(width, height, left, top, 2, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart - 2; row < rowEnd + 2; row++)
            {
                for (int col = colStart - 2; col < colEnd + 2; col++)
                {
                    int channel = GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern);
                    if (channel != 1)
                    {
                        int index = row * TileStride + col;
                        differences[index * 2 + channel / 2] = values[index * 3 + channel] - values[index * 3 + 1];
                    }
                }
            }
            for (int row = rowStart - 1; row < rowEnd + 1; row++)
            {
                for (int col = colStart - 1; col < colEnd + 1; col++)
                {
                    int channel = GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern);
                    if (channel == 1)
                        continue;
                    int index = row * TileStride + col;
                    int other = 1 - channel / 2;
                    differences[index * 2 + other] = 0.25f * (differences[(index - TileStride - 1) * 2 + other] + differences[(index - TileStride + 1) * 2 + other] + differences[(index + TileStride - 1) * 2 + other] + differences[(index + TileStride + 1) * 2 + other]);
                }
            }
            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    int index = row * TileStride + col;
                    if (GetMosaicColor(top - TileBorder + row, left - TileBorder + col, pattern) == 1)
                    {
                        for (int other = 0; other < 2; other++)
                            differences[index * 2 + other] = 0.25f * (differences[(index - 1) * 2 + other] + differences[(index + 1) * 2 + other] + differences[(index - TileStride) * 2 + other] + differences[(index + TileStride) * 2 + other]);
                    }
                    values[index * 3] = MaxFloat(0f, values[index * 3 + 1] + differences[index * 2]);
                    values[index * 3 + 2] = MaxFloat(0f, values[index * 3 + 1] + differences[index * 2 + 1]);
                }
            }
        }

        #endregion

        #region VNG tables

        private static readonly int[] VngRows = { -1, -1, -1, 0, 1, 1, 1, 0 };
        private static readonly int[] VngColumns = { -1, 0, 1, 1, 1, 0, -1, -1 };

        /// <summary>
        /// The tables of DecodeImageLayers for a row width and pattern (four colours, GetMosaicColorOfFour):
        /// Source and Target the bilinear taps (per 16x16 phase: eight pairs of sample offset and
        /// colour, then the three colours to fill) and their weights, Scratch one over each
        /// colour's weight sum, Output the VNG codes per row phase (of 8) and column phase (of 2):
        /// gradient terms (offset, offset, weight, direction, -1) up to int.MaxValue, then per
        /// direction the neighbour's offset and, where that neighbour is another colour and the
        /// pixel two steps on is the centre's colour, that pixel's offset (else 0).
        /// </summary>
        private static object BuildVngTables(int width, int pattern)
        {
            int[,,] taps = new int[16, 16, 19];
            float[,,] weights = new float[16, 16, 8];
            float[,,] inverse = new float[16, 16, 3];
            for (int row = 0; row < 16; row++)
            {
                for (int col = 0; col < 16; col++)
                {
                    int centre = GetMosaicColorOfFour(row, col, pattern);
                    float[] sums = new float[4];
                    int tap = 0;
                    for (int y = -1; y <= 1; y++)
                    {
                        for (int x = -1; x <= 1; x++)
                        {
                            if (y == 0 && x == 0)
                                continue;
                            int colour = GetMosaicColorOfFour(row + y, col + x, pattern);
                            float weight = y == 0 || x == 0 ? 2f : 1f;
                            taps[row, col, tap * 2] = (y * width + x) * 4 + colour;
                            taps[row, col, tap * 2 + 1] = colour;
                            weights[row, col, tap] = weight;
                            sums[colour] += weight;
                            tap++;
                        }
                    }
                    int filled = 0;
                    for (int colour = 0; colour < 4; colour++)
                    {
                        if (colour == centre)
                            continue;
                        taps[row, col, 16 + filled] = colour;
                        inverse[row, col, filled] = sums[colour] > 0f ? 1f / sums[colour] : 0f;
                        filled++;
                    }
                }
            }

            int[][][] codes = new int[8][][];
            for (int row = 0; row < 8; row++)
            {
                codes[row] = new int[2][];
                for (int col = 0; col < 2; col++)
                {
                    System.Collections.Generic.List<int> code = new System.Collections.Generic.List<int>();
                    Func<int, int, int> sample = (y, x) => (y * width + x) * 4 + GetMosaicColorOfFour(row + y, col + x, pattern);
                    for (int direction = 0; direction < 8; direction++)
                    {
                        int dy = VngRows[direction], dx = VngColumns[direction];
                        int ny = -dx, nx = dy;
                        code.AddRange(new[] { sample(0, 0), sample(2 * dy, 2 * dx), 2, direction, -1 });
                        code.AddRange(new[] { sample(dy, dx), sample(-dy, -dx), 2, direction, -1 });
                        code.AddRange(new[] { sample(dy + ny, dx + nx), sample(-dy + ny, -dx + nx), 1, direction, -1 });
                        code.AddRange(new[] { sample(dy - ny, dx - nx), sample(-dy - ny, -dx - nx), 1, direction, -1 });
                    }
                    code.Add(int.MaxValue);
                    int centre = GetMosaicColorOfFour(row, col, pattern);
                    for (int direction = 0; direction < 8; direction++)
                    {
                        int dy = VngRows[direction], dx = VngColumns[direction];
                        code.Add((dy * width + dx) * 4);
                        bool across = GetMosaicColorOfFour(row + dy, col + dx, pattern) != centre && GetMosaicColorOfFour(row + 2 * dy, col + 2 * dx, pattern) == centre;
                        code.Add(across ? (2 * dy * width + 2 * dx) * 4 + centre : 0);
                    }
                    codes[row][col] = code.ToArray();
                }
            }

            CacheNode node = new CacheNode();
            node.Source = taps;
            node.Target = weights;
            node.Scratch = inverse;
            node.Output = codes;
            return node;
        }

        #endregion

        /// <summary>
        /// Coefficients of the recursive Gaussian of the given sigma (Young and van Vliet): the
        /// feedback weights, the input gain, and the matrix (Triggs and Sdika) that continues the
        /// forward pass past the right edge, before its normalisation by the caller.
        /// </summary>
        private static void ComputeGaussianCoefficients(double sigma, out double b1, out double b2, out double b3, out double b0, object matrix)
        {
            double q = sigma >= 2.5 ? 0.98711 * sigma - 0.96330 : 3.97156 - 4.14554 * Math.Sqrt(1.0 - 0.26891 * sigma);
            double q2 = q * q, q3 = q2 * q;
            double scale = 1.57825 + 2.44413 * q + 1.4281 * q2 + 0.422205 * q3;
            b1 = (2.44413 * q + 2.85619 * q2 + 1.26661 * q3) / scale;
            b2 = -(1.4281 * q2 + 1.26661 * q3) / scale;
            b3 = 0.422205 * q3 / scale;
            b0 = 1.0 - (b1 + b2 + b3);
            double[,] m = (double[,])matrix;
            m[0, 0] = -b3 * b1 + 1.0 - b3 * b3 - b2;
            m[0, 1] = (b3 + b1) * (b2 + b3 * b1);
            m[0, 2] = b3 * (b1 + b3 * b2);
            m[1, 0] = b1 + b3 * b2;
            m[1, 1] = -(b2 - 1.0) * (b2 + b3 * b1);
            m[1, 2] = -(b3 * b1 + b3 * b3 + b2 - 1.0) * b3;
            m[2, 0] = b3 * b1 + b2 + b1 * b1 - b2 * b2;
            m[2, 1] = b1 * b2 + b3 * b2 * b2 - b1 * b3 * b3 - b3 * b3 * b3 - b3 * b2 + b3;
            m[2, 2] = b3 * (b1 + b3 * b2);
        }

        #region Workers

        /// <summary>The float planes of ProcessFrame: the mosaic, the DCB and VNG results, their luminance and blend.</summary>
        private sealed class ChannelBuffers2
        {
            public float[] rawData;
            public float[] red;
            public float[] green;
            public float[] blue;
            public float[] luminance;
            public float[] blend;
            public float[] redTarget;
            public float[] green2;
            public float[] blue2;
            public int sourceMax;

            internal void ComputeLuminance(int index)
            {
                luminance[index] = 0.212671f * red[index] + 0.71516f * green[index] + 0.072169f * blue[index];
            }

            internal void BlendChannels(int index)
            {
                float weight = blend[index];
                red[index] = Lerp(weight, red[index], redTarget[index]);
                green[index] = Lerp(weight, green[index], green2[index]);
                blue[index] = Lerp(weight, blue[index], blue2[index]);
            }
        }

        /// <summary>Raw 16-bit samples to the float mosaic.</summary>
        private sealed class ChannelBlock
        {
            public ChannelBuffers2 floatBuffers;
            public ushort[] rawLocal;

            internal void ConvertSample(int index)
            {
                floatBuffers.rawData[index] = ToWorkingRange(rawLocal[index], floatBuffers.sourceMax);
            }
        }

        /// <summary>8-bit samples to the float mosaic.</summary>
        private sealed unsafe class ByteToFloatConverter
        {
            public ChannelBuffers2 floatBuffers;
            public byte* rawLocal;

            internal void ConvertSample(int index)
            {
                floatBuffers.rawData[index] = rawLocal[index] * 257f;
            }
        }

        /// <summary>The float planes to interleaved 16-bit RGB.</summary>
        private sealed class FloatToRgb16Packer
        {
            public ChannelBuffers2 floatBuffers;
            public ushort[] rgb16Local;

            internal void PackRgb16(int index)
            {
                rgb16Local[index * 3] = ToUShortSample(floatBuffers.red[index]);
                rgb16Local[index * 3 + 1] = ToUShortSample(floatBuffers.green[index]);
                rgb16Local[index * 3 + 2] = ToUShortSample(floatBuffers.blue[index]);
            }
        }

        private sealed class InterleaveWorker
        {
            public float[] rgb;
            public float[] red;
            public float[] green;
            public float[] blue;

            internal void Interleave(int index)
            {
                rgb[index * 3] = red[index];
                rgb[index * 3 + 1] = green[index];
                rgb[index * 3 + 2] = blue[index];
            }
        }

        private sealed class DeinterleaveWorker
        {
            public float[] rgb;
            public float[] red;
            public float[] green;
            public float[] blue;

            internal void Deinterleave(int index)
            {
                red[index] = rgb[index * 3];
                green[index] = rgb[index * 3 + 1];
                blue[index] = rgb[index * 3 + 2];
            }
        }

        private sealed partial class DemosaicWorker
        {
            public int width;
            public int height;
            public int pattern;
            public float[] image;
            public float[] rawData;
            public float[] red;
            public float[] green;
            public float[] blue;
            public int[,,] lcode;
            public float[,,] mul;
            public float[,,] csum;
            public int[][][] code;
            public int prow;
            public int pcol;

            /// <summary>Puts one row of mosaic samples into their colour of the four-colour image.</summary>
            internal void MapRow(int row)
            {
                int offset = row * width;
                for (int col = 0; col < width; col++)
                    image[(offset + col) * 4 + GetMosaicColorOfFour(row, col, pattern)] = rawData[offset + col];
            }
        }

        #endregion
    }
}
