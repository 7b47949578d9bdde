/*
 * Switches the histogram panel between three sources: an image document held in cachedImage, a
 * document held in channelSet, or a rendered image held in addressBox. Each public entry point
 * resets the fields of the other sources and sets IsLive, hasLegend and HasData to match. It then
 * either rebuilds and refreshes the display or clears the bitmap when given nothing.
 * LoadChannelData reads per-channel statistics only from cachedImage, through FindChannel2.
 * DecodePixelChannels is a static, bounds-checked reader that returns one pixel's luma and two
 * chroma bytes from a raw buffer in one of twelve layouts.
 */
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using App.Rendering;
using App.Ui2;
using App.Docking3;
using Metrics;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Makes the document the cachedImage source and drops any rendered image, channelSet
        /// document and pending image. PendingCount and the nameBox, emailBox and phoneBox fields
        /// are left as they were. A null document leaves the panel with no source and an empty
        /// bitmap.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetActiveDocument(ImageDescriptor document)
        {
            cachedImage = document;
            addressBox = null;
            channelSet = null;
            detailSeries = null;
            pendingImage = null;
            IsLive = false;
            hasLegend = false;
            HasData = false;
            if (document != null)
            {
                PopulateFormatItems(false, false);
                UpdateDisplay();
            }
            else
            {
                SetBitmap(null);
            }
        }

        /// <summary>
        /// Scans cachedImage.Channels in order and returns the first channel whose name matches by
        /// TextEquals, so with duplicate names the earliest wins. It returns null when there is no
        /// cachedImage or nothing matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private LatencyStats FindChannel2(string channelName)
        {
            if (cachedImage == null)
                return null;
            for (int index = 0; index < GetListCount(((ImageDescriptor)cachedImage).Channels); index++)
            {
                if (TextEquals(GetName(((ImageDescriptor)cachedImage).Channels[index]), channelName))
                    return ((ImageDescriptor)cachedImage).Channels[index];
            }
            return null;
        }

        /// <summary>
        /// All four channels are looked up before any branch runs, because the fallbacks below need
        /// them whatever name was asked for. A requested name is shown only if that channel exists,
        /// using colour slots 0 to 3 in lookup order. ChannelColors therefore needs four entries
        /// whenever the fourth channel is drawn. After QueueDocument or SetPixels, cachedImage is
        /// null, so every lookup fails and the method draws nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadChannelData(string channelName)
        {
            LatencyStats firstChannel = FindChannel2((string)LookupString(149912));
            LatencyStats secondChannel = FindChannel2((string)LookupString(174948));
            LatencyStats thirdChannel = FindChannel2((string)LookupString(174954));
            LatencyStats extraChannel = FindChannel2((string)LookupString(174960));

            if (TextEquals(channelName, LookupString(149912)) && firstChannel != null)
            {
                ApplyStatistics(firstChannel, ((Color[])ChannelColors)[0]);
                return;
            }
            if (TextEquals(channelName, LookupString(174948)) && secondChannel != null)
            {
                ApplyStatistics(secondChannel, ((Color[])ChannelColors)[1]);
                return;
            }
            if (TextEquals(channelName, LookupString(174954)) && thirdChannel != null)
            {
                ApplyStatistics(thirdChannel, ((Color[])ChannelColors)[2]);
                return;
            }
            if (TextEquals(channelName, LookupString(174960)) && extraChannel != null)
            {
                ApplyStatistics(extraChannel, ((Color[])ChannelColors)[3]);
                return;
            }
            // This is reached when the name matched none of the four channels, or matched one that
            // is missing. With the first three channels present, they are drawn together as one
            // three-colour chart. The summary metrics come from the first channel alone, and the
            // requested name is ignored.
            if (firstChannel != null && secondChannel != null && thirdChannel != null)
            {
                ApplyChartData((long[])GetBins(firstChannel), (long[])GetBins(secondChannel), (long[])GetBins(thirdChannel), new Color[] { ((Color[])ChannelColors)[0], ((Color[])ChannelColors)[1], ((Color[])ChannelColors)[2] }, GetElapsedTicks(cachedImage));
                UpdateMetrics(GetMean(firstChannel), GetStandardDeviation(firstChannel), GetMedian(firstChannel), GetMinimum(firstChannel), GetMaximum(firstChannel));
                return;
            }
            // With only the fourth channel present, it is shown as the fallback. If none of the
            // four exist, the panel is left unchanged.
            if (extraChannel != null)
                ApplyStatistics(extraChannel, ((Color[])ChannelColors)[3]);
        }

        /// <summary>
        /// Renders raw 16-bit samples into the addressBox image and makes it the live source,
        /// discarding both document sources and the three text boxes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetPixels(ushort[] pixels, int width, int height, int stride, Rectangle bounds, int bitDepth)
        {
            // Invalid input only clears the rendered image and bitmap; the flags and the other
            // sources keep their previous values.
            if (pixels == null || width <= 0 || height <= 0)
            {
                addressBox = null;
                SetBitmap(null);
                return;
            }
            IsLive = true;
            hasLegend = false;
            HasData = true;
            cachedImage = null;
            channelSet = null;
            // The export depth is capped at 16 bits, so a bitDepth of 24 gives 16 and a bitDepth
            // of 12 stays 12.
            exportMode = bitDepth > 16 ? 16 : bitDepth;
            detailSeries = null;
            nameBox = null;
            emailBox = null;
            phoneBox = null;
            // Rendering runs between enabling and disabling capture on this panel, and
            // pendingImage is cleared inside that span.
            SetCaptureEnabled(this, true);
            addressBox = RenderRegion(pixels, width, height, bitDepth, stride, bounds, 256);
            pendingImage = null;
            SetCaptureEnabled(this, false);
            UpdateDisplay((ColorPanel)addressBox);
        }

        /// <summary>
        /// Renders a tile of the given content and hands it on as a channelSet document. A null
        /// result clears the panel, while a result of another type fails the cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadDocument(ImageDockContent content, Rectangle bounds, gg.ImageOptions options)
        {
            QueueDocument((ImageDescriptor)RenderTile(content, bounds, options));
        }

        /// <summary>
        /// Makes the document the channelSet source, with hasLegend set, and clears cachedImage,
        /// the rendered image, the pending image and PendingCount. Because cachedImage is cleared
        /// here, LoadChannelData finds no channels afterwards.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void QueueDocument(ImageDescriptor document)
        {
            cachedImage = null;
            addressBox = null;
            detailSeries = null;
            PendingCount = 0;
            pendingImage = null;
            IsLive = false;
            hasLegend = true;
            HasData = false;
            channelSet = document;
            if (channelSet != null)
            {
                PopulateFormatItems(false, false);
                UpdateDisplay();
            }
            else
            {
                SetBitmap(null);
            }
        }

        /// <summary>
        /// Returns false when the buffer is null, the coordinate is outside width by height, any
        /// read falls outside the array, or the format is unknown. Outputs read before a failing
        /// read keep their values, and the rest stay 0. The luma plane, where one exists, is
        /// width*height bytes starting at offset, and chroma offsets are derived from that plane
        /// size.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool DecodePixelChannels(byte[] data, int offset, int width, int height, int format, int x, int y, out int luma, out int chromaU, out int chromaV)
        {
            luma = chromaU = chromaV = 0;
            if (data == null || x < 0 || y < 0 || x >= width || y >= height)
                return false;

            int planeSize = width * height;
            int index;
            switch (format)
            {
                // Luma only: both chroma outputs are set to the neutral value 128.
                case 0:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    chromaU = 128;
                    chromaV = 128;
                    return true;
                // Planar format with chroma halved in both directions, U plane then V plane. For
                // width 4, height 4 and pixel (3,2): planeSize is 16 and index is 1*2+1=3, so U is
                // read at offset+19 and V at offset+23.
                case 1:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = y / 2 * (width / 2) + x / 2;
                    if (!TryReadByte(data, offset + planeSize + index, out chromaU))
                        return false;
                    return TryReadByte(data, offset + planeSize + planeSize / 4 + index, out chromaV);
                // Same layout as format 1, but the V plane comes before the U plane.
                case 2:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = y / 2 * (width / 2) + x / 2;
                    if (!TryReadByte(data, offset + planeSize + index, out chromaV))
                        return false;
                    return TryReadByte(data, offset + planeSize + planeSize / 4 + index, out chromaU);
                // Luma plane followed by one plane of interleaved U,V pairs, halved in both
                // directions. For width 4 and pixel (3,2), index is 16+1*4+2=22, so U is read at
                // 22 and V at 23.
                case 3:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = planeSize + y / 2 * width + x / 2 * 2;
                    if (!TryReadByte(data, offset + index, out chromaU))
                        return false;
                    return TryReadByte(data, offset + index + 1, out chromaV);
                // Same as format 3 with each pair stored V then U.
                case 4:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = planeSize + y / 2 * width + x / 2 * 2;
                    if (!TryReadByte(data, offset + index, out chromaV))
                        return false;
                    return TryReadByte(data, offset + index + 1, out chromaU);
                // Packed two pixels per four bytes in Y,U,Y,V order, where x & -2 rounds x down to
                // the pair start. For x=5 the pair begins at pixel 4 and luma is read at byte +2.
                case 5:
                    index = offset + (y * width + (x & -2)) * 2;
                    if (!TryReadByte(data, index + x % 2 * 2, out luma))
                        return false;
                    if (!TryReadByte(data, index + 1, out chromaU))
                        return false;
                    return TryReadByte(data, index + 3, out chromaV);
                // Same as format 5 with the chroma order swapped to Y,V,Y,U.
                case 6:
                    index = offset + (y * width + (x & -2)) * 2;
                    if (!TryReadByte(data, index + x % 2 * 2, out luma))
                        return false;
                    if (!TryReadByte(data, index + 1, out chromaV))
                        return false;
                    return TryReadByte(data, index + 3, out chromaU);
                // Packed pairs in U,Y,V,Y order, so luma sits at byte +1 for even x and +3 for odd
                // x.
                case 7:
                    index = offset + (y * width + (x & -2)) * 2;
                    if (!TryReadByte(data, index, out chromaU))
                        return false;
                    if (!TryReadByte(data, index + 1 + x % 2 * 2, out luma))
                        return false;
                    return TryReadByte(data, index + 2, out chromaV);
                // Planar format with chroma halved horizontally only. Each chroma plane is
                // planeSize/2 bytes, with U first.
                case 8:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = y * (width / 2) + x / 2;
                    if (!TryReadByte(data, offset + planeSize + index, out chromaU))
                        return false;
                    return TryReadByte(data, offset + planeSize + planeSize / 2 + index, out chromaV);
                // Same as format 8 with the V plane first.
                case 9:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = y * (width / 2) + x / 2;
                    if (!TryReadByte(data, offset + planeSize + index, out chromaV))
                        return false;
                    return TryReadByte(data, offset + planeSize + planeSize / 2 + index, out chromaU);
                // Luma plane followed by interleaved U,V pairs halved horizontally only, so each
                // chroma row is width bytes long.
                case 10:
                    if (!TryReadByte(data, offset + y * width + x, out luma))
                        return false;
                    index = planeSize + y * width + x / 2 * 2;
                    if (!TryReadByte(data, offset + index, out chromaU))
                        return false;
                    return TryReadByte(data, offset + index + 1, out chromaV);
                // Three full-size planes in Y, U, V order, sharing one index.
                case 11:
                    index = y * width + x;
                    if (!TryReadByte(data, offset + index, out luma))
                        return false;
                    if (!TryReadByte(data, offset + planeSize + index, out chromaU))
                        return false;
                    return TryReadByte(data, offset + planeSize * 2 + index, out chromaV);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets value to 0 and returns false for a null array or an out-of-range index, so every
        /// read in DecodePixelChannels stays inside the buffer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool TryReadByte(byte[] data, int index, out int value)
        {
            value = 0;
            if (data == null || index < 0 || index >= data.Length)
                return false;
            value = data[index];
            return true;
        }

        /// <summary>
        /// The image is stored before the null check, so a null image still clears addressBox and
        /// channelSet but leaves the flags unchanged. Unlike SetPixels, it leaves cachedImage and
        /// pendingImage as they were.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetImage(ColorPanel image)
        {
            addressBox = image;
            channelSet = null;
            if (image == null)
            {
                SetBitmap(null);
                return;
            }
            IsLive = true;
            hasLegend = false;
            HasData = true;
            // Uses the same 16-bit cap as SetPixels, applied to the bit depth taken from the
            // image's model.
            exportMode = GetBitDepth(GetModel(image)) > 16 ? 16 : GetBitDepth(GetModel(image));
            detailSeries = null;
            PendingCount = 0;
            nameBox = null;
            emailBox = null;
            phoneBox = null;
            UpdateDisplay(image);
        }
    }
}
