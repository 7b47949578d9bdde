using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Threading;

namespace Imaging
{
    /// <summary>
    /// Computes a fingerprint of image adjustment settings.
    /// </summary>
    internal static class FingerprintHasher
    {
        /// <summary>
        /// Shared by all threads. It is only changed through Interlocked in NextErrorCode.
        /// </summary>
        private static int errorCodeCounter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint NextErrorCode() { uint e = (uint)Interlocked.Increment(ref errorCodeCounter); return (0xC0000000u | (e & 0x0FFFFFFFu)); }

        /// <summary>
        /// Fingerprint of one adjustment settings object. Equal field values give equal results,
        /// but different settings can still collide, so a changed value proves a change while an
        /// equal value does not prove sameness.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ComputeHash(object e)
        {
            int h = 0; int x;
            int y;
            // Null and any object rejected by IsMarkedObject both give 0, so neither can be told
            // apart from a settings object whose mix happens to be 0.
            if (e == null) { return 0; }
            // Every Read* helper below casts to ImageAdjustments without checking. This check is
            // the only guard before those casts.
            if (!IsMarkedObject(e)) { return 0; }
            // Standard 17/31 polynomial mixing. Each step is h * 31 + fieldHash and wraps on int
            // overflow. This relies on unchecked arithmetic: if the project enables checked
            // arithmetic, the multiplications throw OverflowException. The order of the steps
            // below is part of the value, so reordering, adding or removing a field changes every
            // fingerprint. Any fingerprints that were stored or compared earlier would then no
            // longer match.
            h = 17;
            h = h * 31 + ReadFlagA(e).GetHashCode();
            // Double and float GetHashCode hash the stored value, so settings that print alike but
            // differ in low bits give different fingerprints.
            h = h * 31 + ReadExposureValue(e).GetHashCode();
            h = h * 31 + ReadContrastValue(e).GetHashCode();
            h = h * 31 + ReadInvertFlag(e).GetHashCode();
            h = h * 31 + ReadRedGain(e).GetHashCode();
            h = h * 31 + ReadGreenGain(e).GetHashCode();
            h = h * 31 + ReadBlueGain(e).GetHashCode();
            h = h * 31 + ReadSaturationFlag(e).GetHashCode();
            h = h * 31 + ReadGamma(e).GetHashCode();
            // An int's own value is its hash, so adding it directly matches calling GetHashCode.
            h = h * 31 + ReadLevelA(e);
            h = h * 31 + ReadLevelB(e);
            // When the table is null it contributes nothing at all, not even a length of 0. Its
            // absence is therefore folded in only through the fields around it.
            if (ReadPayload(e) != null)
            {
                // Mixing in the length first lets tables that share sampled values but differ in
                // length give different results. ReadPayload is called again on every access here,
                // so the table getter runs several times per hash.
                h = h * 31 + ((System.Array)ReadPayload(e)).Length;
                // Samples at most about 17 elements instead of the whole table. For a length of 40
                // the stride is 40 / 16 = 2, so indices 0, 2, ... 38 are hashed. For a length
                // below 16 the stride is clamped to 1 and every element is hashed. Changes to
                // elements between the samples leave the fingerprint unchanged.
                x = MaxOf(1, ((System.Array)ReadPayload(e)).Length / 16);
                for (y = 0; y < ((System.Array)ReadPayload(e)).Length; y += x)
                {
                    h = h * 31 + ((System.Char[])ReadPayload(e))[y];
                }
                // The last element is always mixed in, even when the stride skips it. This read
                // is skipped for an empty table. The cast requires the table to be a char[]
                // and throws InvalidCastException for any other array type.
                if (((System.Array)ReadPayload(e)).Length > 0)
                {
                    h = h * 31 + ((System.Char[])ReadPayload(e))[((System.Array)ReadPayload(e)).Length - 1];
                }
            }
            h = h * 31 + ReadEdgeFlag(e).GetHashCode();
            h = h * 31 + ReadRadiusA(e).GetHashCode();
            h = h * 31 + ReadRadiusB(e).GetHashCode();
            h = h * 31 + ReadSharpenRadiusLimit(e).GetHashCode();
            h = h * 31 + ReadOffsetA(e).GetHashCode();
            h = h * 31 + ReadBypassFlag(e).GetHashCode();
            h = h * 31 + ReadCountA(e);
            h = h * 31 + ReadWeightA(e).GetHashCode();
            h = h * 31 + ReadWeightB(e).GetHashCode();
            h = h * 31 + ReadWeightC(e).GetHashCode();
            h = h * 31 + ReadMaskFlag(e).GetHashCode();
            // Values of the non-primitive setting types contribute through their own GetHashCode,
            // so the fingerprint is only as stable as those implementations.
            h = h * 31 + ReadProfile(e).GetHashCode();
            h = h * 31 + ReadWeightD(e).GetHashCode();
            h = h * 31 + ReadScaleA(e).GetHashCode();
            h = h * 31 + ReadScaleB(e).GetHashCode();
            h = h * 31 + ReadScaleC(e).GetHashCode();
            h = h * 31 + ReadRegion(e).GetHashCode();
            h = h * 31 + ReadClipFlag(e).GetHashCode();
            h = h * 31 + ReadEnabledFlag(e).GetHashCode();
            h = h * 31 + ReadThresholdA(e).GetHashCode();
            h = h * 31 + ReadTrackFlag(e).GetHashCode();
            h = h * 31 + ReadCountB(e).GetHashCode();
            h = h * 31 + ReadCountC(e).GetHashCode();
            h = h * 31 + ReadBounds(e).GetHashCode();
            h = h * 31 + ReadIndexA(e).GetHashCode();
            h = h * 31 + ReadIndexB(e).GetHashCode();
            h = h * 31 + ReadThresholdB(e).GetHashCode();
            h = h * 31 + ReadIndexC(e).GetHashCode();
            h = h * 31 + ReadIndexD(e).GetHashCode();
            h = h * 31 + ReadTint(e).GetHashCode();
            h = h * 31 + ReadIndexE(e).GetHashCode();
            h = h * 31 + ReadIndexF(e).GetHashCode();
            h = h * 31 + ReadThresholdC(e).GetHashCode();
            h = h * 31 + ReadOpacity(e).GetHashCode();
            h = h * 31 + ReadIndexG(e).GetHashCode();
            h = h * 31 + ReadIndexH(e).GetHashCode();
            h = h * 31 + ReadIndexI(e).GetHashCode();
            // Part of the fingerprint as well, even though it is an output setting rather than an
            // image adjustment.
            h = h * 31 + ReadDelay(e).GetHashCode();
            h = h * 31 + ReadIndexJ(e).GetHashCode();
            h = h * 31 + ReadIndexK(e).GetHashCode();
            h = h * 31 + ReadIndexL(e).GetHashCode();
            h = h * 31 + ReadIndexM(e).GetHashCode();
            h = h * 31 + ReadIndexN(e).GetHashCode();
            h = h * 31 + ReadIndexO(e).GetHashCode();
            h = h * 31 + ReadIndexP(e).GetHashCode();
            h = h * 31 + ReadIndexQ(e).GetHashCode();
            h = h * 31 + ReadIndexR(e).GetHashCode();
            h = h * 31 + ReadIndexS(e).GetHashCode();
            h = h * 31 + ReadIndexT(e).GetHashCode();
            h = h * 31 + ReadIndexU(e).GetHashCode();
            h = h * 31 + ReadIndexV(e).GetHashCode();
            h = h * 31 + ReadPalette(e).GetHashCode();
            h = h * 31 + ReadFlagB(e).GetHashCode();
            h = h * 31 + ReadCurve(e).GetHashCode();
            h = h * 31 + ReadSpread(e).GetHashCode();
            h = h * 31 + ReadHeight(e).GetHashCode();
            h = h * 31 + ReadWidth(e).GetHashCode();
            h = h * 31 + ReadFlagC(e).GetHashCode();
            h = h * 31 + ReadFlagD(e).GetHashCode();
            h = h * 31 + ReadFlagE(e).GetHashCode();
            h = h * 31 + ReadFlagF(e).GetHashCode();
            h = h * 31 + ReadFlagG(e).GetHashCode();
            h = h * 31 + ReadFlagH(e).GetHashCode();
            h = h * 31 + ReadFlagI(e).GetHashCode();
            h = h * 31 + ReadFlagJ(e).GetHashCode();
            h = h * 31 + ReadFlagK(e).GetHashCode();
            h = h * 31 + ReadLevelC(e).GetHashCode();
            h = h * 31 + ReadFlagL(e).GetHashCode();
            h = h * 31 + ReadAmountA(e).GetHashCode();
            h = h * 31 + ReadAmountB(e).GetHashCode();
            h = h * 31 + ReadAmountC(e).GetHashCode();
            return h;
        }

        /// <summary>
        /// Decides whether ComputeHash reads fields at all. A false result makes the hash 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsMarkedObject(object e)
        {
            return ImageFilters.GuidedFilter.IsSupportedValue(e);
        }
        /// <summary>
        /// Each reader below casts its argument directly. Passing anything that is not
        /// ImageAdjustments throws InvalidCastException, so call them only after IsMarkedObject has
        /// passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetAutoLevels(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadExposureValue(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLumaRed(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadContrastValue(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLumaGreen(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadInvertFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetClipHighlights(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadRedGain(object e) { return ((ImageProcessing.ImageAdjustments)e).RedGain; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadGreenGain(object e) { return ((ImageProcessing.ImageAdjustments)e).GreenGain; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadBlueGain(object e) { return ((ImageProcessing.ImageAdjustments)e).BlueGain; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadSaturationFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetDenoise(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadGamma(object e) { return ((ImageProcessing.ImageAdjustments)e).Gamma; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadLevelA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetNoiseLevel(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadLevelB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetCurveSize(); }

        /// <summary>
        /// Returned as object and cast by the caller. ComputeHash treats it as char[].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadPayload(object e) { return ((ImageProcessing.ImageAdjustments)e).GetCurveTable(); }

        /// <summary>
        /// Math.Max of the two arguments. ComputeHash uses it to keep the sampling stride at 1 or
        /// more.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int MaxOf(int e, int h) { return System.Math.Max(e, h); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadEdgeFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetSharpenEnabled(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadRadiusA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetSharpenAmount(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadRadiusB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetSharpenThreshold(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadSharpenRadiusLimit(object e) { return ((ImageProcessing.ImageAdjustments)e).SharpenRadiusLimit5x5; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadOffsetA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetEdgeStrength(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadBypassFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetEdgeEnabled(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadCountA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetEdgeRadius(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadWeightA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetSaturation(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadWeightB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetHueShift(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadWeightC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetContrast(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMaskFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetVignetteEnabled(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static da.AnchorSide ReadProfile(object e) { return ((ImageProcessing.ImageAdjustments)e).GetVignetteMask(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadWeightD(object e) { return ((ImageProcessing.ImageAdjustments)e).GetVignetteStrength(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadScaleA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetVignetteRadius(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadScaleB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBrightness(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadScaleC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetExposure(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static db.ChannelMap ReadRegion(object e) { return ((ImageProcessing.ImageAdjustments)e).GetOutputFormat(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadClipFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetDither(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadEnabledFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetInvert(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadThresholdA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetTint(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadTrackFlag(object e) { return ((ImageProcessing.ImageAdjustments)e).GetGrayscale(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadCountB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBlurRadius(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadCountC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBlurPasses(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static de.BoundsBox ReadBounds(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLutPalette(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLutSize(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLutOffset(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadThresholdB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLutScale(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBorderWidth(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexD(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBorderStyle(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static dd.ColorSpace ReadTint(object e) { return ((ImageProcessing.ImageAdjustments)e).GetMetadataBlock(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexE(object e) { return ((ImageProcessing.ImageAdjustments)e).GetTileWidth(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexF(object e) { return ((ImageProcessing.ImageAdjustments)e).GetTileHeight(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadThresholdC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetScaleX(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadOpacity(object e) { return ((ImageProcessing.ImageAdjustments)e).GetScaleY(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexG(object e) { return ((ImageProcessing.ImageAdjustments)e).GetRotation(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexH(object e) { return ((ImageProcessing.ImageAdjustments)e).GetCropLeft(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexI(object e) { return ((ImageProcessing.ImageAdjustments)e).GetCropTop(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadDelay(object e) { return ((ImageProcessing.ImageAdjustments)e).GetJpegQuality(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexJ(object e) { return ((ImageProcessing.ImageAdjustments)e).GetPngLevel(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexK(object e) { return ((ImageProcessing.ImageAdjustments)e).GetThreadCount(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexL(object e) { return ((ImageProcessing.ImageAdjustments)e).GetPassCount(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexM(object e) { return ((ImageProcessing.ImageAdjustments)e).GetSeedValue(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexN(object e) { return ((ImageProcessing.ImageAdjustments)e).GetFrameIndex(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexO(object e) { return ((ImageProcessing.ImageAdjustments)e).GetFrameCount(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexP(object e) { return ((ImageProcessing.ImageAdjustments)e).GetChannelOrder(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexQ(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBitDepth(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexR(object e) { return ((ImageProcessing.ImageAdjustments)e).GetMaxWidth(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexS(object e) { return ((ImageProcessing.ImageAdjustments)e).GetMaxHeight(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexT(object e) { return ((ImageProcessing.ImageAdjustments)e).GetMinWidth(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexU(object e) { return ((ImageProcessing.ImageAdjustments)e).GetMinHeight(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadIndexV(object e) { return ((ImageProcessing.ImageAdjustments)e).GetPixelStride(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static cz.ChannelValue ReadPalette(object e) { return ((ImageProcessing.ImageAdjustments)e).GetProfileSource(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetOutputEnabled(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static dc.BlendMode ReadCurve(object e) { return ((ImageProcessing.ImageAdjustments)e).GetProgressSink(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadSpread(object e) { return ((ImageProcessing.ImageAdjustments)e).GetOffsetX(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadHeight(object e) { return ((ImageProcessing.ImageAdjustments)e).GetOffsetY(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadWidth(object e) { return ((ImageProcessing.ImageAdjustments)e).GetPadding(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetFlipHorizontal(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagD(object e) { return ((ImageProcessing.ImageAdjustments)e).GetFlipVertical(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagE(object e) { return ((ImageProcessing.ImageAdjustments)e).GetPreserveAlpha(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagF(object e) { return ((ImageProcessing.ImageAdjustments)e).GetPremultiply(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagG(object e) { return ((ImageProcessing.ImageAdjustments)e).GetClampRange(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagH(object e) { return ((ImageProcessing.ImageAdjustments)e).GetSmoothEdges(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagI(object e) { return ((ImageProcessing.ImageAdjustments)e).GetRoundCorners(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagJ(object e) { return ((ImageProcessing.ImageAdjustments)e).GetUseCache(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagK(object e) { return ((ImageProcessing.ImageAdjustments)e).GetParallelExecution(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadLevelC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetNoiseAmount(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadFlagL(object e) { return ((ImageProcessing.ImageAdjustments)e).GetDebugOverlay(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadAmountA(object e) { return ((ImageProcessing.ImageAdjustments)e).GetBlendRatio(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadAmountB(object e) { return ((ImageProcessing.ImageAdjustments)e).GetGammaCurve(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadAmountC(object e) { return ((ImageProcessing.ImageAdjustments)e).GetFalloff(); }

    }
}
