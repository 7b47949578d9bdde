/*
 * Wraps a native processing handle to release cached adjusted textures and presentation surfaces,
 * compute a histogram over part of a texture, and render a decoded raw preview onto a surface from
 * a packed parameter block. The release, histogram and preview native calls pass nativeHandle and
 * run while holding stateLock. The histogram and preview paths call TryInitialize first, while the
 * release paths return early unless a handle exists and isBusy is set. A native failure comes back
 * as a nonzero result, with its text written into a StringBuilder from CreateDefaultState. The
 * remaining helpers build ushort lookup tables (identity, gamma curve, requantized channel) and
 * cache each one against the arguments that produced it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Imaging3
{
    internal static partial class BitmapConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseAdjustedTexture(uint textureId)
        {
            // A zero id, a zero native handle or a cleared isBusy means there is nothing to
            // release, so the method returns without touching native code.
            if (textureId == 0u || IsSamePointer(nativeHandle, IntPtr.Zero) || !isBusy)
                return;
            // Any exception from the native release is swallowed, so the caller never learns
            // whether the release succeeded.
            try
            {
                lock (stateLock)
                {
                    DmscReleaseCachedAdjustedTexture(nativeHandle, textureId);
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TryComputeHistogram(uint textureId, Rectangle region, out uint[] histogram, out int sampleCount, out int peakCount, out string error)
        {
            // Every out value is set before the first return, so callers see null or zero on each
            // failure path.
            histogram = null;
            sampleCount = 0;
            peakCount = 0;
            error = null;
            if (textureId == 0u)
                return false;
            if (!TryInitialize(out error))
                return false;

            // An empty or negative-sized region leaves all four bounds at zero; that case is
            // passed to native code as is.
            uint left = 0u, top = 0u, right = 0u, bottom = 0u;
            if (region.Width > 0 && region.Height > 0)
            {
                // Negative edges are clamped to 0 before the uint cast, so Rectangle(-5, 10, 20,
                // 30) becomes left 0, top 10, right 15, bottom 40.
                left = (uint)MaxInt(0, region.Left);
                top = (uint)MaxInt(0, region.Top);
                right = (uint)MaxInt(0, region.Right);
                bottom = (uint)MaxInt(0, region.Bottom);
            }

            // The managed side owns the 1024-bin buffer, and the native call fills it in place.
            uint[] bins = new uint[1024];
            uint samples, peak;
            try
            {
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int result;
                lock (stateLock)
                {
                    // The builder's capacity is passed so the native side knows how much error
                    // text it may write.
                    result = ComputeCachedAdjustedHistogram(nativeHandle, textureId, left, top, right, bottom, bins, out samples, out peak, message, GetBuilderCapacity(message));
                }
                if (result != 0)
                {
                    error = message.ToString();
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }

            histogram = bins;
            // These conversions sit outside the try, so a count above int.MaxValue throws
            // OverflowException to the caller.
            sampleCount = checked((int)samples);
            peakCount = checked((int)peak);
            // The histogram is already assigned, yet the method still returns false when there are
            // no samples or no peak.
            if (sampleCount <= 0)
                return false;
            return peakCount > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseSurface(nint surface)
        {
            // Uses the same early-return rule as texture release, plus a check for a zero surface
            // pointer.
            if (IsSamePointer(surface, IntPtr.Zero) || IsSamePointer(nativeHandle, IntPtr.Zero) || !isBusy)
                return;
            try
            {
                lock (stateLock)
                {
                    DmscReleasePresentationSurface(nativeHandle, surface);
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TryProcessPreview(ImageFilters2.FilterPanel.DecodeRequest request, object rawPixels, nint surface, int surfaceWidth, int surfaceHeight, RectangleF sourceRect, bool previewFlag, uint settingA, uint settingB, uint settingC, uint settingD, object colorMap, uint modeBits, bool optionA, bool optionB, uint sequence, out string error)
        {
            error = null;
            // TopMargin must be strictly positive, while RawHeight, the surface size and the
            // source rectangle must also be non-empty.
            if (rawPixels == null
                || ((Array)rawPixels).Length == 0
                || request.RawHeight <= 0
                || request.TopMargin <= 0
                || IsSamePointer(surface, IntPtr.Zero)
                || surfaceWidth <= 0
                || surfaceHeight <= 0
                || sourceRect.Width <= 0f
                || sourceRect.Height <= 0f)
            {
                error = (string)GetResourceString(173912);
                return false;
            }
            // Only the Mosaic and Rgb profiles reach native code.
            if (request.Profile != Rendering4.RenderMode.Mosaic && request.Profile != Rendering4.RenderMode.Rgb)
            {
                error = (string)GetResourceString(174000);
                return false;
            }
            if (!TryInitialize(out error))
                return false;

            OcrHandle state = CreateProcessingState(request);
            ParameterBlock parameters = default(ParameterBlock);
            // settingA, settingC and settingD go into the block, but settingB is passed to the
            // native call as a separate argument.
            parameters.Setting01 = (uint)surfaceWidth;
            parameters.Setting02 = (uint)surfaceHeight;
            parameters.Setting03 = sourceRect.X;
            parameters.Setting04 = sourceRect.Y;
            parameters.Setting05 = sourceRect.Width;
            parameters.Setting06 = sourceRect.Height;
            parameters.Setting07 = previewFlag ? 1u : 0u;
            parameters.Setting08 = settingC;
            parameters.Setting09 = settingD;
            parameters.Setting10 = settingA;
            // Only the low two bits of modeBits are kept, so 6 becomes 2.
            parameters.Setting11 = modeBits & 3u;
            parameters.Setting12 = optionA ? 1u : 0u;
            parameters.Setting13 = optionB ? 1u : 0u;
            parameters.Setting14 = sequence;
            // Fills the color tables, the region table and Setting15 to Setting17.
            FillCurveData(ref parameters, colorMap);
            // The mosaic flag is 1 for Mosaic and 0 for Rgb, the only two profiles that pass
            // validation.
            uint mosaic = request.Profile == Rendering4.RenderMode.Mosaic ? 1u : 0u;

            try
            {
                StringBuilder message = (StringBuilder)CreateDefaultState();
                int result;
                YuvStageStats stats;
                lock (stateLock)
                {
                    // rawPixels must really be a ushort[], because an InvalidCastException here is
                    // not caught by either catch clause.
                    result = DmscProcessDecodedRawPreviewToSurface(nativeHandle, (ushort[])rawPixels, ref state, mosaic, settingB, surface, ref parameters, message, GetBuilderCapacity(message));
                }
                if (result != 0)
                {
                    error = message.ToString();
                    return false;
                }
                // Optional diagnostics run only when an environment value matches a resource
                // string, ignoring case, and the stats query succeeds; that query runs outside
                // stateLock.
                if (StringsEqual(GetEnvironmentValue(GetResourceString(173596)), GetResourceString(124864), StringComparison.OrdinalIgnoreCase) && DmscGetLastYuvStageStats(nativeHandle, out stats) == 0)
                    ReportMessage(FormatWithArray(GetResourceString(174110), new object[] { stats.Coefficient1, stats.Coefficient2, stats.Coefficient4, stats.Coefficient5 }));
                return true;
            }
            catch (DllNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                error = (string)GetExceptionMessage(ex);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FillCurveData(ref ParameterBlock parameters, object colorMap)
        {
            // Defaults are set before the null checks, so the block carries its tables even when
            // no color map is given.
            parameters.Table01 = (float[])ColorToFloats(MakeArgbColor(0, 0, 0, 0));
            parameters.Table02 = (float[])ColorToFloats(MakeArgbColor(255, 0, 229, 255));
            parameters.Table03 = (float[])ColorToFloats(MakeArgbColor(36, 0, 229, 255));
            // The 128 floats hold up to 32 regions at four floats each.
            parameters.Table04 = new float[128];
            parameters.Setting16 = 1f;
            parameters.Setting17 = 0.14117648f;

            if (colorMap == null)
            {
                parameters.Setting15 = 0u;
                return;
            }
            PixelScope2.PixelScopeInterop.ColorMapSettings settings = (PixelScope2.PixelScopeInterop.ColorMapSettings)colorMap;
            if (settings.Regions == null || ((Array)settings.Regions).Length == 0)
            {
                parameters.Setting15 = 0u;
                return;
            }

            // At most 32 regions are used, so a map with 40 regions contributes only its first 32.
            int count = MinInt(32, ((Array)settings.Regions).Length);
            parameters.Setting15 = (uint)count;
            // ScaleFactor is raised to at least 1, and Threshold is clamped into [0, 1], so a
            // Threshold of 1.7 becomes 1.
            parameters.Setting16 = MaxSingle(1f, settings.ScaleFactor);
            parameters.Setting17 = MaxSingle(0f, MinSingle(1f, settings.Threshold));
            parameters.Table01 = (float[])ColorToFloats(settings.ClearColor);
            parameters.Table02 = (float[])ColorToFloats(settings.HighlightColor);
            parameters.Table03 = (float[])ColorToFloats(settings.MidColor);

            for (int index = 0; index < count; index++)
            {
                RectangleF region = ((RectangleF[])settings.Regions)[index];
                // Each region is stored as X, Y, Width, Height at index*4, so region 31 fills
                // slots 124 to 127.
                int offset = index * 4;
                parameters.Table04[offset] = region.X;
                parameters.Table04[offset + 1] = region.Y;
                parameters.Table04[offset + 2] = region.Width;
                parameters.Table04[offset + 3] = region.Height;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float[] ColorToFloats(Color color) => new[] { color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f };

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static StringBuilder GetThreadBuilder()
        {
            // The same builder is reused with its length reset to zero; it is created with
            // capacity 1024 on first use.
            if (threadBuilder != null)
                SetBuilderLength(threadBuilder, 0);
            else
                threadBuilder = new StringBuilder(1024);
            return threadBuilder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] BuildLookupTable(ImageFilters2.FilterPanel.DecodeRequest request, int bitDepth)
        {
            // The bit depth is clamped into [1, 16]: a bitDepth of 12 gives 4096 entries, and 20
            // is cut to 16, giving 65536.
            int bits = MaxInt(1, MinInt(16, bitDepth));
            int size = 1 << bits;
            // In flash mode 1, WhiteBalance supplies the table and Sharpness is treated as its bit
            // count; null means no table is applied.
            if (request.FlashMode == 1)
            {
                if (request.WhiteBalance == null || request.WhiteBalance.Length == 0)
                    return null;
                if (CheckFlagBit(request.WhiteBalance, request.Sharpness))
                    return null;
                // An array that already matches the size and bit count is returned directly,
                // without a copy.
                if (request.WhiteBalance.Length == size && request.Sharpness == bits)
                    return request.WhiteBalance;
                if (request.Sharpness <= 0)
                    return null;
                // Any other positive bit count is requantized through the single-entry buffer
                // cache.
                return (ushort[])GetCachedBuffer(request.WhiteBalance, request.Sharpness, bits);
            }
            // An Exposure within 0.001 of 1 needs no curve, so null is returned; otherwise
            // Exposure is used as the gamma.
            if (AbsoluteSingle(request.Exposure - 1f) < 0.001f)
                return null;
            return (ushort[])GetCachedCurveTable(bits, request.Exposure);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] GetCachedRampTable(int bits)
        {
            // The table is rebuilt only when the bit count changes.
            if (cachedRampTable == null || cachedRampSize != bits)
            {
                cachedRampTable = (ushort[])CreateIdentityTable(bits);
                cachedRampSize = bits;
            }
            return cachedRampTable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] GetCachedCurveTable(int bits, float gamma)
        {
            // A gamma differing from the cached one by more than 1e-6, or a different bit count,
            // forces a rebuild.
            if (cachedCurveTable == null || cachedCurveSize != bits || AbsoluteSingle(cachedCurveParam - gamma) > 1e-06f)
            {
                cachedCurveTable = (ushort[])CreateGammaTable(bits, gamma);
                cachedCurveSize = bits;
                cachedCurveParam = gamma;
            }
            return cachedCurveTable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] GetCachedBuffer(object source, int paramA, int paramB)
        {
            // The source is compared by reference, so a different array with equal contents
            // triggers a rebuild while the same array reuses the cached result.
            if (cachedBuffer == null || cachedBufferSource != source || cachedBufferParamA != paramA || cachedBufferParamB != paramB)
            {
                cachedBuffer = QuantizeChannel((ushort[])source, paramA, paramB);
                cachedBufferSource = (ushort[])source;
                cachedBufferParamA = paramA;
                cachedBufferParamB = paramB;
            }
            return cachedBuffer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] CreateIdentityTable(int bits)
        {
            // Each entry equals its index, so 8 bits gives the values 0 to 255.
            int size = 1 << bits;
            ushort[] table = new ushort[size];
            for (int index = 0; index < size; index++)
                table[index] = (ushort)index;
            return table;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] CreateGammaTable(int bits, float gamma)
        {
            int size = 1 << bits;
            ushort[] table = new ushort[size];
            double maxValue = size - 1;
            // Raising to 1/gamma: with 8 bits and gamma 2, index 64 gives 64/255 ≈ 0.251, its
            // square root ≈ 0.501, and 0.501 × 255 ≈ 127.75.
            double exponent = 1d / gamma;
            for (int index = 0; index < size; index++)
            {
                double normalized = index / maxValue;
                double curved = PowerDouble(normalized, exponent);
                // Adding 0.5 before the cast rounds to the nearest value, so 127.75 becomes 128.
                table[index] = (ushort)(curved * maxValue + 0.5);
            }
            return table;
        }
    }
}
