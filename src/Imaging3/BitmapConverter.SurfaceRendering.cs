/*
 * Turns decoded raw image data and cached textures into native render surfaces, and copies
 * native-side results back into GDI+ bitmaps, all through native entry points on the shared
 * nativeHandle. ReadOptions clamps an adjustment object and packs it into a flat AdjustmentParams
 * struct. RecognizeImageCore passes that struct to the native side together with a ParameterBlock
 * built from the target size and region. The processing, presentation and capture calls run while
 * holding stateLock, and a non-zero native status becomes the error text the native side wrote
 * into a StringBuilder. RecognizeImageCore and RecognizeRegion call TryInitialize first, while the
 * two capture methods instead require an existing nativeHandle and isBusy set.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ImageFilters2;

namespace Imaging3
{
    internal static partial class BitmapConverter
    {
        /// <summary>
        /// Builds the AdjustmentParams block for the native processing calls, clamping each getter
        /// into a fixed range so out-of-range settings never reach native code. It returns the
        /// all-zero default when options is null, or when sharpen is off and the environment
        /// override is not set. A non-null object of another type makes the cast throw, and since
        /// RecognizeImageCore calls this before its try block, that exception reaches its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AdjustmentParams ReadOptions(object options)
        {
            AdjustmentParams result = default(AdjustmentParams);
            // Any non-blank value in the environment variable named by this resource forces the
            // full block to be filled even with sharpen disabled; the null check below still wins.
            bool forcedByEnvironment = !IsBlankText(GetEnvironmentValue(GetResourceString(157544)));
            if (options == null)
            {
                return result;
            }
            ImageProcessing.ImageAdjustments source = (ImageProcessing.ImageAdjustments)options;
            if (!source.GetSharpenEnabled() && !forcedByEnvironment)
            {
                return result;
            }

            // Value01 and Value14 are set to 1 only on this path, so a zero in them tells the
            // native side that the block was left at default.
            result.Value01 = 1u;
            result.Value14 = 1u;
            result.Value15 = MaxSingle(0f, MinSingle(5000f, source.GetSharpenAmount()));
            result.Value16 = MaxSingle(0.25f, MinSingle(5f, source.GetSharpenThreshold()));
            result.Value17 = MaxSingle(0.25f, MinSingle(5f, source.GetEdgeStrength()));
            result.Value18 = (uint)MaxInt(1, MinInt(100, source.GetEdgeRadius()));
            result.Value19 = MaxSingle(0f, MinSingle(100f, source.GetSaturation()));
            result.Value20 = MaxSingle(0f, MinSingle(200f, source.GetHueShift()));
            result.Value30 = MaxSingle(0f, MinSingle(5f, source.GetContrast()));
            // Brightness is capped just under 1 so that Value32 below always has room to sit at
            // least 0.001 above it.
            float threshold = MaxSingle(0f, MinSingle(0.999f, source.GetBrightness()));
            // With the vignette mask anchored at End, Value31 carries the clamped vignette
            // strength; otherwise it repeats the clamped brightness.
            result.Value31 = source.GetVignetteMask() == da.AnchorSide.End ? MaxSingle(0f, MinSingle(1f, source.GetVignetteStrength())) : threshold;
            // Exposure is raised to at least threshold + 0.001; for example brightness 0.5 and
            // exposure 0.2 give Value32 = 0.501.
            result.Value32 = MaxSingle(threshold + 0.001f, MinSingle(1f, source.GetExposure()));
            result.Value33 = (uint)(source.GetGrayscale() ? 1 : 0);
            result.Value34 = (uint)MaxInt(0, MinInt(256, source.GetBlurRadius()));
            result.Value35 = (uint)MaxInt(0, MinInt(256, source.GetBlurPasses()));
            result.Value36 = (uint)MaxInt(0, MinInt(2, (int)source.GetLutPalette()));
            result.Value37 = (uint)MaxInt(0, MinInt(100, source.GetLutSize()));
            result.Value38 = (uint)MaxInt(1, MinInt(1024, source.GetLutOffset()));
            result.Value39 = MaxSingle(0.1f, MinSingle(4f, source.GetLutScale()));
            result.Value40 = (uint)MaxInt(0, MinInt(256, source.GetBorderWidth()));
            result.Value41 = (uint)MaxInt(0, MinInt(256, source.GetBorderStyle()));
            result.Value42 = (uint)MaxInt(0, MinInt(2, (int)source.GetMetadataBlock()));
            result.Value43 = (uint)MaxInt(0, MinInt(100, source.GetTileWidth()));
            result.Value44 = (uint)MaxInt(1, MinInt(1024, source.GetTileHeight()));
            result.Value45 = MaxSingle(0.1f, MinSingle(4f, source.GetScaleX()));
            result.Value46 = MaxSingle(0.1f, MinSingle(4f, source.GetJpegQuality()));
            result.Value47 = (uint)MaxInt(0, MinInt(255, source.GetPngLevel()));
            result.Value48 = (uint)MaxInt(1, MinInt(255, source.GetThreadCount()));
            result.Value49 = (uint)MaxInt(0, MinInt(2047, source.GetPassCount()));
            result.Value50 = (uint)MaxInt(0, MinInt(255, source.GetSeedValue()));
            result.Value51 = (uint)MaxInt(1, MinInt(255, source.GetFrameIndex()));
            result.Value52 = (uint)MaxInt(0, MinInt(2047, source.GetFrameCount()));
            result.Value53 = (uint)MaxInt(0, MinInt(999, source.GetChannelOrder()));
            result.Value54 = (uint)MaxInt(1, MinInt(1000, source.GetBitDepth()));
            result.Value55 = (uint)MaxInt(0, MinInt(100, source.GetMaxWidth()));
            result.Value56 = (uint)MaxInt(0, MinInt(100, source.GetMaxHeight()));
            result.Value57 = (uint)MaxInt(0, MinInt(8, source.GetMinWidth()));
            result.Value58 = (uint)MaxInt(0, MinInt(2047, source.GetMinHeight()));
            result.Value59 = (uint)MaxInt(1, MinInt(2047, source.GetPixelStride()));
            result.Value60 = MaxSingle(0f, MinSingle(0.5f, source.GetScaleY()));
            result.Value61 = (uint)MaxInt(0, MinInt(100, source.GetRotation()));
            result.Value62 = (uint)MaxInt(0, MinInt(99, source.GetCropLeft()));
            // Crop top is forced above crop left: with crop left 50 and crop top 10 the result is
            // 51. Crop left is capped at 99 so the result never exceeds 100.
            result.Value63 = MaxUnsigned(result.Value62 + 1u, (uint)MaxInt(1, MinInt(100, source.GetCropTop())));
            result.Value21 = (uint)(source.GetOutputEnabled() ? 1 : 0);
            result.Value22 = MaxSingle(0f, MinSingle(100f, source.GetOffsetX()));
            result.Value23 = MaxSingle(0f, MinSingle(100f, source.GetOffsetY()));
            result.Value24 = MaxSingle(0.8f, MinSingle(4f, source.GetPadding()));
            result.Value25 = MaxSingle(0.005f, MinSingle(0.08f, source.GetBlendRatio()));
            result.Value26 = MaxSingle(0.02f, MinSingle(0.2f, source.GetGammaCurve()));
            result.Value27 = MaxSingle(0f, MinSingle(0.05f, source.GetFalloff()));
            // Bit flags from the boolean getters. Bit 32 is always set, and bit 1024 depends on
            // the progress sink comparing equal to Multiply.
            result.Value28 = (uint)((source.GetFlipHorizontal() ? 1 : 0)
                | (source.GetFlipVertical() ? 2 : 0)
                | (source.GetPreserveAlpha() ? 4 : 0)
                | (source.GetPremultiply() ? 8 : 0)
                | (source.GetClampRange() ? 16 : 0)
                | (source.GetSmoothEdges() ? 64 : 0)
                | (source.GetRoundCorners() ? 128 : 0)
                | (source.GetUseCache() ? 256 : 0)
                | (source.GetParallelExecution() ? 512 : 0)
                | (source.GetProgressSink() == dc.BlendMode.Multiply ? 1024 : 0)
                | 32);

            // Low bits of Value29: 1, 4, 8, 16, 32 and 64 come from these settings, and bit 2 is
            // never set here.
            int flags = (source.GetProfileSource() == cz.ChannelValue.Luminance ? 1 : 0)
                | (source.GetVignetteEnabled() ? 4 : 0)
                | (source.GetDither() ? 8 : 0)
                | (source.GetInvert() ? 16 : 0)
                | (source.SharpenRadiusLimit5x5 ? 32 : 0)
                | (source.GetEdgeEnabled() ? 64 : 0);
            // Set for End or Both and shifted into bit 7; startAnchored below uses bit 24 for
            // Start or Both, so Both sets both bits.
            int endAnchored = (source.GetVignetteMask() == da.AnchorSide.End || source.GetVignetteMask() == da.AnchorSide.Both) ? 1 : 0;
            // Tint is rounded and clamped to 0..100, which fits bits 8 to 14. Bit 15 is the debug
            // overlay. Noise is scaled by 100 and clamped to 0..150 in bits 16 to 23, so a noise
            // amount of 0.5 stores 50 there.
            int packed = flags
                | endAnchored << 7
                | MaxInt(0, MinInt(100, (int)RoundDouble(source.GetTint()))) << 8
                | (source.GetDebugOverlay() ? 1 : 0) << 15
                | MaxInt(0, MinInt(150, (int)RoundDouble(source.GetNoiseAmount() * 100f))) << 16;
            int startAnchored = (source.GetVignetteMask() == da.AnchorSide.Start || source.GetVignetteMask() == da.AnchorSide.Both) ? 1 : 0;
            // The output format enum value starts at bit 25. Vignette radius is stored as steps of
            // 0.2 above 3, clamped to 0..20, from bit 27; a radius of 4 gives (4 - 3) / 0.2 = 5,
            // so 5 << 27.
            result.Value29 = (uint)(packed | startAnchored << 24)
                | (uint)(int)source.GetOutputFormat() << 25
                | (uint)(MaxInt(0, MinInt(20, (int)RoundDouble((source.GetVignetteRadius() - 3f) / 0.2f))) << 27);
            return result;
        }

        /// <summary>
        /// Convenience entry that forwards every argument to RecognizeImageCore with setting18
        /// fixed at 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RecognizeImage(FilterPanel.DecodeRequest request, object rawData, nint surface, int width, int height, RectangleF region, bool setting07, uint setting10, uint setting08, uint setting09, object curveSource, uint mode, bool setting12, bool setting13, object adjustmentSource, uint setting14, out string errorMessage)
        {
            return RecognizeImageCore(request, rawData, surface, width, height, region, setting07, setting10, setting08, setting09, curveSource, mode, setting12, setting13, adjustmentSource, setting14, 0u, out errorMessage);
        }

        /// <summary>
        /// Renders raw sensor data into the native surface. It validates the inputs, builds an
        /// optional lookup table, the processing state and the parameter blocks, then picks one
        /// native entry point by the request's demosaic mode. It returns true on native status 0;
        /// otherwise errorMessage holds the reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RecognizeImageCore(FilterPanel.DecodeRequest request, object rawData, nint surface, int width, int height, RectangleF region, bool setting07, uint setting10, uint setting08, uint setting09, object curveSource, uint mode, bool setting12, bool setting13, object adjustmentSource, uint setting14, uint setting18, out string errorMessage)
        {
            errorMessage = null;
            // Every dimension must be positive and the surface non-null; any failure reports the
            // same resource message. rawData is read as an Array here and later cast to ushort[]
            // or passed to the buffer conversion.
            if (rawData == null
                || ((Array)rawData).Length == 0
                || request.RawHeight <= 0
                || request.TopMargin <= 0
                || IsSamePointer(surface, IntPtr.Zero)
                || width <= 0
                || height <= 0
                || region.Width <= 0f
                || region.Height <= 0f)
            {
                errorMessage = (string)GetResourceString(173524);
                return false;
            }
            if (!TryInitialize(out errorMessage))
            {
                return false;
            }

            ushort[] lookup = null;
            // A lookup table is needed only in flash mode 1 or when exposure differs from 1 by at
            // least 0.001; otherwise null is passed with length 0.
            bool needsLookup = request.FlashMode == 1 || AbsoluteSingle(request.Exposure - 1f) >= 0.001f;
            if (needsLookup)
            {
                lookup = (ushort[])BuildLookupTable(request, 16);
            }
            OcrHandle handle = CreateProcessingState(request);
            OcrBuffer buffer = CreateSourceInfo(request, 14);

            ParameterBlock parameters = default(ParameterBlock);
            parameters.Setting01 = (uint)width;
            parameters.Setting02 = (uint)height;
            parameters.Setting03 = region.X;
            parameters.Setting04 = region.Y;
            parameters.Setting05 = region.Width;
            parameters.Setting06 = region.Height;
            parameters.Setting07 = (uint)(setting07 ? 1 : 0);
            parameters.Setting08 = setting08;
            parameters.Setting09 = setting09;
            parameters.Setting10 = setting10;
            // Only the low two bits of mode are kept, so mode 6 becomes 2.
            parameters.Setting11 = mode & 3u;
            parameters.Setting12 = (uint)(setting12 ? 1 : 0);
            parameters.Setting13 = (uint)(setting13 ? 1 : 0);
            parameters.Setting14 = setting14;
            parameters.Setting18 = setting18;
            FillCurveData(ref parameters, curveSource);
            // Built outside the try below, so failures in ReadOptions are not turned into
            // errorMessage.
            AdjustmentParams adjustments = ReadOptions(adjustmentSource);

            try
            {
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int status;
                // The lockTaken form of Monitor.Enter lets the finally release the lock only if it
                // was actually acquired, even when the enter itself is interrupted.
                object sync = stateLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(sync, ref lockTaken);
                    if (request.Exif == ei.DemosaicMode.Simple)
                    {
                        status = DmscProcessDecodedRawSimpleToSurface(nativeHandle, (ushort[])rawData, ref handle, surface, ref parameters, lookup, (uint)(lookup == null ? 0 : lookup.Length), ref adjustments, message, GetBuilderCapacity(message));
                    }
                    else if (request.Exif == ei.DemosaicMode.DcbVng)
                    {
                        // The DCB/VNG path takes its geometry from the request; saturation is
                        // mapped from a percentage to 0..1, so 75 becomes 0.75 and 150 is clamped
                        // to 1.
                        AdvanceDcbParams dcb = new AdvanceDcbParams
                        {
                            Offset01 = (uint)request.RawHeight,
                            Offset02 = (uint)request.TopMargin,
                            Offset03 = (uint)request.ColorCount,
                            Offset04 = MaxSingle(0f, MinSingle(1f, request.Saturation / 100f))
                        };
                        // If the native library lacks the decoded-raw DCB/VNG entry point, the raw
                        // data is first converted to RawHeight * TopMargin float samples and sent
                        // to the older sample-based entry point with the same parameter blocks.
                        try
                        {
                            status = DmscProcessDecodedRawAdvanceDcbVngToSurface(nativeHandle, (ushort[])rawData, ref handle, ref dcb, surface, ref parameters, lookup, (uint)(lookup == null ? 0 : lookup.Length), ref adjustments, message, GetBuilderCapacity(message));
                        }
                        catch (EntryPointNotFoundException)
                        {
                            int sampleCount = request.RawHeight * request.TopMargin;
                            float[] samples = (float[])ApplyBufferOperation(request, rawData, sampleCount);
                            status = DmscProcessAdvanceDcbVngToSurface(nativeHandle, samples, ref dcb, surface, ref parameters, lookup, (uint)(lookup == null ? 0 : lookup.Length), ref adjustments, message, GetBuilderCapacity(message));
                        }
                    }
                    else
                    {
                        // Every demosaic mode other than Simple and DcbVng takes this general
                        // path, which also receives the source buffer description built from the
                        // request.
                        status = DmscProcessDecodedRawToSurface(nativeHandle, (ushort[])rawData, ref handle, ref buffer, surface, ref parameters, lookup, (uint)(lookup == null ? 0 : lookup.Length), ref adjustments, message, GetBuilderCapacity(message));
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitMonitor(sync);
                    }
                }

                // A non-zero status means the native side wrote its error text into the builder,
                // which is passed with its capacity so the write stays within bounds.
                if (status != 0)
                {
                    errorMessage = message.ToString();
                    return false;
                }
                // Stage statistics are reported only when the named environment variable matches
                // the resource value case-insensitively and the stats query itself returns 0. This
                // query runs after stateLock has been released.
                if (StringsEqual(GetEnvironmentValue(GetResourceString(173596)), GetResourceString(124864), StringComparison.OrdinalIgnoreCase)
                    && DmscGetLastYuvStageStats(nativeHandle, out YuvStageStats stats) == 0)
                {
                    ReportMessage(FormatWithArray(GetResourceString(173672), new object[] { stats.Coefficient1, stats.Coefficient2, stats.Coefficient4, stats.Coefficient5 }));
                }
                return true;
            }
            catch (DllNotFoundException ex)
            {
                errorMessage = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                errorMessage = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the last presentation thumbnail from the native handle into a GDI+ bitmap. It
        /// returns false with errorMessage left null when the bitmap is null, no native handle
        /// exists, isBusy is false, or the format or size is unsupported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RecognizeBitmap(object bitmap, uint rotation, bool firstFlag, bool secondFlag, out string errorMessage)
        {
            errorMessage = null;
            if (bitmap == null || IsSamePointer(nativeHandle, IntPtr.Zero) || !isBusy)
            {
                return false;
            }

            // Only 32bpp RGB, 32bpp ARGB (4 bytes) and 24bpp RGB (3 bytes) are accepted; any other
            // format maps to 0 and is rejected below.
            int bytesPerPixel;
            if (GetImagePixelFormat(bitmap) == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4;
            }
            else if (GetImagePixelFormat(bitmap) == PixelFormat.Format32bppArgb)
            {
                bytesPerPixel = 4;
            }
            else if (GetImagePixelFormat(bitmap) == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3;
            }
            else
            {
                bytesPerPixel = 0;
            }
            uint pixelSize = (uint)bytesPerPixel;
            if (pixelSize == 0u || GetImageWidth(bitmap) <= 0 || GetImageHeight(bitmap) <= 0)
            {
                return false;
            }

            // The whole bitmap is locked write-only in its own pixel format, so the native side
            // writes straight into Scan0 using the bitmap's stride and the pixel size found above.
            BitmapData data = (BitmapData)LockBitmapBits(bitmap, new Rectangle(0, 0, GetImageWidth(bitmap), GetImageHeight(bitmap)), ImageLockMode.WriteOnly, GetImagePixelFormat(bitmap));
            try
            {
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int status;
                object sync = stateLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(sync, ref lockTaken);
                    // Only the low two bits of rotation are passed, giving values 0 to 3.
                    status = DmscCaptureLastPresentationThumbnailToBitmap(nativeHandle, (uint)GetImageWidth(bitmap), (uint)GetImageHeight(bitmap), GetBitmapDataScan0(data), GetBitmapDataStride(data), pixelSize, rotation & 3u, (uint)(firstFlag ? 1 : 0), (uint)(secondFlag ? 1 : 0), message, GetBuilderCapacity(message));
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitMonitor(sync);
                    }
                }
                if (status != 0)
                {
                    errorMessage = message.ToString();
                    return false;
                }
                return true;
            }
            finally
            {
                UnlockBitmapBits(bitmap, data);
            }
        }

        /// <summary>
        /// Copies the last presented YUV surface for sourceSurface into a GDI+ bitmap, with the
        /// same preconditions, format rules and null errorMessage on rejected input as
        /// RecognizeBitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RecognizeNativeBitmap(nint sourceSurface, object bitmap, out string errorMessage)
        {
            errorMessage = null;
            if (IsSamePointer(sourceSurface, IntPtr.Zero) || bitmap == null || IsSamePointer(nativeHandle, IntPtr.Zero) || !isBusy)
            {
                return false;
            }

            int bytesPerPixel;
            if (GetImagePixelFormat(bitmap) == PixelFormat.Format32bppRgb)
            {
                bytesPerPixel = 4;
            }
            else if (GetImagePixelFormat(bitmap) == PixelFormat.Format32bppArgb)
            {
                bytesPerPixel = 4;
            }
            else if (GetImagePixelFormat(bitmap) == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3;
            }
            else
            {
                bytesPerPixel = 0;
            }
            uint pixelSize = (uint)bytesPerPixel;
            if (pixelSize == 0u || GetImageWidth(bitmap) <= 0 || GetImageHeight(bitmap) <= 0)
            {
                return false;
            }

            BitmapData data = (BitmapData)LockBitmapBits(bitmap, new Rectangle(0, 0, GetImageWidth(bitmap), GetImageHeight(bitmap)), ImageLockMode.WriteOnly, GetImagePixelFormat(bitmap));
            try
            {
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int status;
                object sync = stateLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(sync, ref lockTaken);
                    // Unlike the thumbnail capture, no width or height is passed; the native side
                    // receives only the locked buffer, its stride and the pixel size.
                    status = DmscCaptureLastYuvPresentedSurfaceToBitmap(nativeHandle, sourceSurface, GetBitmapDataScan0(data), GetBitmapDataStride(data), pixelSize, message, GetBuilderCapacity(message));
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitMonitor(sync);
                    }
                }
                if (status != 0)
                {
                    errorMessage = message.ToString();
                    return false;
                }
                return true;
            }
            finally
            {
                UnlockBitmapBits(bitmap, data);
            }
        }

        /// <summary>
        /// Presents a texture that was already adjusted and cached on the native side onto target,
        /// using a ParameterBlock built from the size, region and optional settings. Rejected input
        /// returns false with errorMessage null, unlike RecognizeImageCore, which supplies a
        /// message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RecognizeRegion(uint textureId, nint target, int width, int height, RectangleF region, out string errorMessage, bool setting07 = false, uint setting08 = 0u, uint setting09 = 0u, uint setting10 = 0u, uint mode = 0u, bool setting12 = false, bool setting13 = false)
        {
            errorMessage = null;
            if (textureId == 0u
                || IsSamePointer(target, IntPtr.Zero)
                || width <= 0
                || height <= 0
                || region.Width <= 0f
                || region.Height <= 0f)
            {
                return false;
            }
            if (!TryInitialize(out errorMessage))
            {
                return false;
            }

            // Setting14 and Setting18 stay at zero here because this path has no arguments for
            // them, and no curve data or adjustments are filled in.
            ParameterBlock parameters = default(ParameterBlock);
            parameters.Setting01 = (uint)width;
            parameters.Setting02 = (uint)height;
            parameters.Setting03 = region.X;
            parameters.Setting04 = region.Y;
            parameters.Setting05 = region.Width;
            parameters.Setting06 = region.Height;
            parameters.Setting07 = (uint)(setting07 ? 1 : 0);
            parameters.Setting08 = setting08;
            parameters.Setting09 = setting09;
            parameters.Setting10 = setting10;
            // As in RecognizeImageCore, only the low two bits of mode reach the native side.
            parameters.Setting11 = mode & 3u;
            parameters.Setting12 = (uint)(setting12 ? 1 : 0);
            parameters.Setting13 = (uint)(setting13 ? 1 : 0);

            try
            {
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int status;
                object sync = stateLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(sync, ref lockTaken);
                    status = DmscPresentCachedAdjustedTexture(nativeHandle, textureId, target, ref parameters, message, GetBuilderCapacity(message));
                }
                finally
                {
                    if (lockTaken)
                    {
                        ExitMonitor(sync);
                    }
                }
                // Status 0 is success; any other value leaves the native error text in the
                // builder.
                if (status == 0)
                {
                    return true;
                }
                errorMessage = message.ToString();
                return false;
            }
            catch (DllNotFoundException ex)
            {
                errorMessage = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                errorMessage = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = (string)GetExceptionMessage(ex);
                return false;
            }
        }
    }
}
