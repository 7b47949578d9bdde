using System;
using cz;
using da;
using db;
using dc;
using dd;
using de;

namespace ImageProcessing
{
    /// <summary>
    /// The adjustments of one document: levels, white balance, tone curve and the sharpen
    /// (deconvolution) settings. The renderers read them through the getters; the editor panel and
    /// the profile mapping write them. The sharpen settings are public properties sharing one
    /// prefix, which PropertyMapper turns into the keys of a profile's sharpen section.
    /// </summary>
    public sealed class ImageAdjustments
    {
        private bool autoLevels;
        /// <summary>
        /// With the black point at 0 and the white point at 1 by default, HasLumaWeights is false
        /// until one of them moves inward.
        /// </summary>
        private double lumaRed;
        private double lumaGreen = 1.0;
        private bool clipHighlights;
        private bool denoise;
        private int noiseLevel;
        private int noiseRadius = 1;
        /// <summary>
        /// HasCurveData reads this table only when noiseLevel is 1. In any other mode it tests
        /// Gamma instead.
        /// </summary>
        private ushort[] curveTable;
        private int curveSize;
        /// <summary>
        /// Clone2 copies this array only when deep is set. Otherwise the clone shares it.
        /// </summary>
        private float[] kernelWeights;

        /// <summary>White balance gains; 1.0 leaves a channel unchanged.</summary>
        public double RedGain { get; set; } = 1.0;
        public double GreenGain { get; set; } = 1.0;
        public double BlueGain { get; set; } = 1.0;
        /// <summary>Tone curve gamma; 1.0 is the identity.</summary>
        public float Gamma { get; set; } = 1f;

        /// <summary>Levels enabled.</summary>
        public bool GetAutoLevels() => autoLevels;
        public void SetAutoLevels(bool value) => autoLevels = value;
        /// <summary>Levels black point, 0..1.</summary>
        public double GetLumaRed() => lumaRed;
        public void SetLumaRed(double value) => lumaRed = value;
        /// <summary>Levels white point, 0..1.</summary>
        public double GetLumaGreen() => lumaGreen;
        public void SetLumaGreen(double value) => lumaGreen = value;
        /// <summary>White balance enabled.</summary>
        public bool GetClipHighlights() => clipHighlights;
        public void SetClipHighlights(bool value) => clipHighlights = value;
        /// <summary>Tone curve enabled.</summary>
        public bool GetDenoise() => denoise;
        public void SetDenoise(bool value) => denoise = value;
        /// <summary>Tone curve mode: 0 gamma, 1 lookup table.</summary>
        public int GetNoiseLevel() => noiseLevel;
        public void SetNoiseLevel(int value) => noiseLevel = value;
        /// <summary>Tone curve editor mode (-1 table only, 1 gamma, 2 to 4 control-point curves).</summary>
        public int GetNoiseRadius() => noiseRadius;
        public void SetNoiseRadius(int value) => noiseRadius = value;
        /// <summary>Tone curve lookup table, indexed by the input sample.</summary>
        public ushort[] GetCurveTable() => curveTable;
        public void SetCurveTable(ushort[] value) => curveTable = value;
        /// <summary>Bit depth of the lookup table.</summary>
        public int GetCurveSize() => curveSize;
        public void SetCurveSize(int value) => curveSize = value;
        /// <summary>Tone curve control points as flat x,y pairs in 0..1.</summary>
        public float[] GetKernelWeights() => kernelWeights;
        public void SetKernelWeights(float[] value) => kernelWeights = value;

        // Sharpen settings, in the order the renderers read them.
        public bool SharpenEnabled { get; set; }
        public bool GetSharpenEnabled() => SharpenEnabled;
        public void SetSharpenEnabled(bool value) => SharpenEnabled = value;
        public float SharpenAmount { get; set; } = 100f;
        public float GetSharpenAmount() => SharpenAmount;
        public void SetSharpenAmount(float value) => SharpenAmount = value;
        public float SharpenThreshold { get; set; } = 1f;
        public float GetSharpenThreshold() => SharpenThreshold;
        public void SetSharpenThreshold(float value) => SharpenThreshold = value;
        /// <summary>
        /// Unlike its neighbours this setting has no Get/Set pair, so it is read and written only
        /// as the property.
        /// </summary>
        public bool SharpenRadiusLimit5x5 { get; set; }
        public float SharpenEdgeStrength { get; set; } = 1f;
        public float GetEdgeStrength() => SharpenEdgeStrength;
        public void SetEdgeStrength(float value) => SharpenEdgeStrength = value;
        public bool SharpenEdgeEnabled { get; set; }
        public bool GetEdgeEnabled() => SharpenEdgeEnabled;
        public void SetEdgeEnabled(bool value) => SharpenEdgeEnabled = value;
        public int SharpenEdgeRadius { get; set; } = 10;
        public int GetEdgeRadius() => SharpenEdgeRadius;
        public void SetEdgeRadius(int value) => SharpenEdgeRadius = value;
        public float SharpenSaturation { get; set; }
        public float GetSaturation() => SharpenSaturation;
        public void SetSaturation(float value) => SharpenSaturation = value;
        public float SharpenHueShift { get; set; }
        public float GetHueShift() => SharpenHueShift;
        public void SetHueShift(float value) => SharpenHueShift = value;
        public float SharpenContrast { get; set; }
        public float GetContrast() => SharpenContrast;
        public void SetContrast(float value) => SharpenContrast = value;
        public bool SharpenVignetteEnabled { get; set; }
        public bool GetVignetteEnabled() => SharpenVignetteEnabled;
        public void SetVignetteEnabled(bool value) => SharpenVignetteEnabled = value;
        public AnchorSide SharpenVignetteMask { get; set; }
        public AnchorSide GetVignetteMask() => SharpenVignetteMask;
        public void SetVignetteMask(AnchorSide value) => SharpenVignetteMask = value;
        public float SharpenVignetteStrength { get; set; } = 0.5f;
        public float GetVignetteStrength() => SharpenVignetteStrength;
        public void SetVignetteStrength(float value) => SharpenVignetteStrength = value;
        public float SharpenVignetteRadius { get; set; } = 4f;
        public float GetVignetteRadius() => SharpenVignetteRadius;
        public void SetVignetteRadius(float value) => SharpenVignetteRadius = value;
        public float SharpenBrightness { get; set; }
        public float GetBrightness() => SharpenBrightness;
        public void SetBrightness(float value) => SharpenBrightness = value;
        public float SharpenExposure { get; set; } = 1f;
        public float GetExposure() => SharpenExposure;
        public void SetExposure(float value) => SharpenExposure = value;
        public ChannelMap SharpenOutputFormat { get; set; }
        public ChannelMap GetOutputFormat() => SharpenOutputFormat;
        public void SetOutputFormat(ChannelMap value) => SharpenOutputFormat = value;
        public bool SharpenDither { get; set; }
        public bool GetDither() => SharpenDither;
        public void SetDither(bool value) => SharpenDither = value;
        public bool SharpenInvert { get; set; }
        public bool GetInvert() => SharpenInvert;
        public void SetInvert(bool value) => SharpenInvert = value;
        public float SharpenTint { get; set; }
        public float GetTint() => SharpenTint;
        public void SetTint(float value) => SharpenTint = value;
        public bool SharpenGrayscale { get; set; }
        public bool GetGrayscale() => SharpenGrayscale;
        public void SetGrayscale(bool value) => SharpenGrayscale = value;
        public int SharpenBlurRadius { get; set; }
        public int GetBlurRadius() => SharpenBlurRadius;
        public void SetBlurRadius(int value) => SharpenBlurRadius = value;
        public int SharpenBlurPasses { get; set; }
        public int GetBlurPasses() => SharpenBlurPasses;
        public void SetBlurPasses(int value) => SharpenBlurPasses = value;
        public BoundsBox SharpenLutPalette { get; set; }
        public BoundsBox GetLutPalette() => SharpenLutPalette;
        public void SetLutPalette(BoundsBox value) => SharpenLutPalette = value;
        public int SharpenLutSize { get; set; }
        public int GetLutSize() => SharpenLutSize;
        public void SetLutSize(int value) => SharpenLutSize = value;
        public int SharpenLutOffset { get; set; } = 1;
        public int GetLutOffset() => SharpenLutOffset;
        public void SetLutOffset(int value) => SharpenLutOffset = value;
        public float SharpenLutScale { get; set; } = 1f;
        public float GetLutScale() => SharpenLutScale;
        public void SetLutScale(float value) => SharpenLutScale = value;
        public int SharpenBorderWidth { get; set; }
        public int GetBorderWidth() => SharpenBorderWidth;
        public void SetBorderWidth(int value) => SharpenBorderWidth = value;
        public int SharpenBorderStyle { get; set; }
        public int GetBorderStyle() => SharpenBorderStyle;
        public void SetBorderStyle(int value) => SharpenBorderStyle = value;
        public ColorSpace SharpenMetadataBlock { get; set; }
        public ColorSpace GetMetadataBlock() => SharpenMetadataBlock;
        public void SetMetadataBlock(ColorSpace value) => SharpenMetadataBlock = value;
        public int SharpenTileWidth { get; set; }
        public int GetTileWidth() => SharpenTileWidth;
        public void SetTileWidth(int value) => SharpenTileWidth = value;
        public int SharpenTileHeight { get; set; } = 1;
        public int GetTileHeight() => SharpenTileHeight;
        public void SetTileHeight(int value) => SharpenTileHeight = value;
        public float SharpenScaleX { get; set; } = 1f;
        public float GetScaleX() => SharpenScaleX;
        public void SetScaleX(float value) => SharpenScaleX = value;
        public float SharpenScaleY { get; set; }
        public float GetScaleY() => SharpenScaleY;
        public void SetScaleY(float value) => SharpenScaleY = value;
        public int SharpenRotation { get; set; }
        public int GetRotation() => SharpenRotation;
        public void SetRotation(int value) => SharpenRotation = value;
        public int SharpenCropLeft { get; set; }
        public int GetCropLeft() => SharpenCropLeft;
        public void SetCropLeft(int value) => SharpenCropLeft = value;
        public int SharpenCropTop { get; set; } = 1;
        public int GetCropTop() => SharpenCropTop;
        public void SetCropTop(int value) => SharpenCropTop = value;
        public float SharpenJpegQuality { get; set; } = 1f;
        public float GetJpegQuality() => SharpenJpegQuality;
        public void SetJpegQuality(float value) => SharpenJpegQuality = value;
        public int SharpenPngLevel { get; set; }
        public int GetPngLevel() => SharpenPngLevel;
        public void SetPngLevel(int value) => SharpenPngLevel = value;
        public int SharpenThreadCount { get; set; } = 1;
        public int GetThreadCount() => SharpenThreadCount;
        public void SetThreadCount(int value) => SharpenThreadCount = value;
        public int SharpenPassCount { get; set; }
        public int GetPassCount() => SharpenPassCount;
        public void SetPassCount(int value) => SharpenPassCount = value;
        public int SharpenSeedValue { get; set; }
        public int GetSeedValue() => SharpenSeedValue;
        public void SetSeedValue(int value) => SharpenSeedValue = value;
        public int SharpenFrameIndex { get; set; } = 1;
        public int GetFrameIndex() => SharpenFrameIndex;
        public void SetFrameIndex(int value) => SharpenFrameIndex = value;
        public int SharpenFrameCount { get; set; }
        public int GetFrameCount() => SharpenFrameCount;
        public void SetFrameCount(int value) => SharpenFrameCount = value;
        public int SharpenChannelOrder { get; set; }
        public int GetChannelOrder() => SharpenChannelOrder;
        public void SetChannelOrder(int value) => SharpenChannelOrder = value;
        public int SharpenBitDepth { get; set; } = 1;
        public int GetBitDepth() => SharpenBitDepth;
        public void SetBitDepth(int value) => SharpenBitDepth = value;
        public int SharpenMaxWidth { get; set; }
        public int GetMaxWidth() => SharpenMaxWidth;
        public void SetMaxWidth(int value) => SharpenMaxWidth = value;
        public int SharpenMaxHeight { get; set; }
        public int GetMaxHeight() => SharpenMaxHeight;
        public void SetMaxHeight(int value) => SharpenMaxHeight = value;
        public int SharpenMinWidth { get; set; }
        public int GetMinWidth() => SharpenMinWidth;
        public void SetMinWidth(int value) => SharpenMinWidth = value;
        public int SharpenMinHeight { get; set; }
        public int GetMinHeight() => SharpenMinHeight;
        public void SetMinHeight(int value) => SharpenMinHeight = value;
        public int SharpenPixelStride { get; set; } = 1;
        public int GetPixelStride() => SharpenPixelStride;
        public void SetPixelStride(int value) => SharpenPixelStride = value;
        public ChannelValue SharpenProfileSource { get; set; }
        public ChannelValue GetProfileSource() => SharpenProfileSource;
        public void SetProfileSource(ChannelValue value) => SharpenProfileSource = value;
        public bool SharpenOutputEnabled { get; set; }
        public bool GetOutputEnabled() => SharpenOutputEnabled;
        public void SetOutputEnabled(bool value) => SharpenOutputEnabled = value;
        public BlendMode SharpenProgressSink { get; set; }
        public BlendMode GetProgressSink() => SharpenProgressSink;
        public void SetProgressSink(BlendMode value) => SharpenProgressSink = value;
        public float SharpenOffsetX { get; set; } = 1f;
        public float GetOffsetX() => SharpenOffsetX;
        public void SetOffsetX(float value) => SharpenOffsetX = value;
        public float SharpenOffsetY { get; set; } = 1f;
        public float GetOffsetY() => SharpenOffsetY;
        public void SetOffsetY(float value) => SharpenOffsetY = value;
        public float SharpenPadding { get; set; } = 1f;
        public float GetPadding() => SharpenPadding;
        public void SetPadding(float value) => SharpenPadding = value;
        public bool SharpenFlipHorizontal { get; set; }
        public bool GetFlipHorizontal() => SharpenFlipHorizontal;
        public void SetFlipHorizontal(bool value) => SharpenFlipHorizontal = value;
        public bool SharpenFlipVertical { get; set; }
        public bool GetFlipVertical() => SharpenFlipVertical;
        public void SetFlipVertical(bool value) => SharpenFlipVertical = value;
        public bool SharpenPreserveAlpha { get; set; }
        public bool GetPreserveAlpha() => SharpenPreserveAlpha;
        public void SetPreserveAlpha(bool value) => SharpenPreserveAlpha = value;
        public bool SharpenPremultiply { get; set; }
        public bool GetPremultiply() => SharpenPremultiply;
        public void SetPremultiply(bool value) => SharpenPremultiply = value;
        public bool SharpenClampRange { get; set; }
        public bool GetClampRange() => SharpenClampRange;
        public void SetClampRange(bool value) => SharpenClampRange = value;
        public bool SharpenSmoothEdges { get; set; }
        public bool GetSmoothEdges() => SharpenSmoothEdges;
        public void SetSmoothEdges(bool value) => SharpenSmoothEdges = value;
        public bool SharpenRoundCorners { get; set; }
        public bool GetRoundCorners() => SharpenRoundCorners;
        public void SetRoundCorners(bool value) => SharpenRoundCorners = value;
        public bool SharpenUseCache { get; set; }
        public bool GetUseCache() => SharpenUseCache;
        public void SetUseCache(bool value) => SharpenUseCache = value;
        public bool SharpenParallelExecution { get; set; }
        public bool GetParallelExecution() => SharpenParallelExecution;
        public void SetParallelExecution(bool value) => SharpenParallelExecution = value;
        public float SharpenNoiseAmount { get; set; }
        public float GetNoiseAmount() => SharpenNoiseAmount;
        public void SetNoiseAmount(float value) => SharpenNoiseAmount = value;
        public bool SharpenDebugOverlay { get; set; }
        public bool GetDebugOverlay() => SharpenDebugOverlay;
        public void SetDebugOverlay(bool value) => SharpenDebugOverlay = value;
        public float SharpenBlendRatio { get; set; } = 0.01f;
        public float GetBlendRatio() => SharpenBlendRatio;
        public void SetBlendRatio(float value) => SharpenBlendRatio = value;
        public float SharpenGammaCurve { get; set; } = 0.05f;
        public float GetGammaCurve() => SharpenGammaCurve;
        public void SetGammaCurve(float value) => SharpenGammaCurve = value;
        public float SharpenFalloff { get; set; }
        public float GetFalloff() => SharpenFalloff;
        public void SetFalloff(float value) => SharpenFalloff = value;

        /// <summary>
        /// Copy of these adjustments. With deep set, the lookup table and the control points are
        /// copied too, so edits to the copy's arrays never reach this instance.
        /// </summary>
        public ImageAdjustments Clone2(bool deep)
        {
            // MemberwiseClone copies every field as it stands. Without deep, both instances share
            // the curveTable and kernelWeights arrays, so writing an entry through either one
            // shows in both. Assigning a new array through a setter affects only that instance.
            ImageAdjustments copy = (ImageAdjustments)MemberwiseClone();
            // Deep copying covers only these two arrays. Every other member keeps what
            // MemberwiseClone gave it.
            if (deep)
            {
                // A null array stays null rather than becoming an empty one, so HasCurveData gives
                // the copy the same answer as the source.
                copy.curveTable = curveTable == null ? null : (ushort[])curveTable.Clone();
                copy.kernelWeights = kernelWeights == null ? null : (float[])kernelWeights.Clone();
            }
            return copy;
        }

        /// <summary>Levels are on.</summary>
        public static bool HasAutoLevels(object adjustments) => ((ImageAdjustments)adjustments).autoLevels;

        /// <summary>Levels move the black or the white point away from the full range.</summary>
        public static bool HasLumaWeights(object adjustments)
        {
            // The cast throws InvalidCastException for any other type. A null argument passes the
            // cast and then fails at the field read. The same holds for every static Has* helper
            // here.
            ImageAdjustments a = (ImageAdjustments)adjustments;
            // Both tests are strict, so 0 and 1 count as the full range. For example, a black
            // point of 0 with a white point of 0.999 returns true.
            return a.lumaRed > 0.0 || a.lumaGreen < 1.0;
        }

        /// <summary>White balance is on.</summary>
        public static bool HasClipHighlights(object adjustments) => ((ImageAdjustments)adjustments).clipHighlights;

        /// <summary>At least one white balance gain differs from 1.</summary>
        public static bool HasNonUnitGains(object adjustments)
        {
            ImageAdjustments a = (ImageAdjustments)adjustments;
            // The comparison is exact with no tolerance, unlike the Gamma test in HasCurveData. A
            // gain of 1.0000001 counts as non-unit.
            return a.RedGain != 1.0 || a.GreenGain != 1.0 || a.BlueGain != 1.0;
        }

        /// <summary>The tone curve is on.</summary>
        public static bool HasDenoise(object adjustments) => ((ImageAdjustments)adjustments).denoise;

        /// <summary>
        /// The tone curve changes something: a gamma other than 1 in gamma mode, or a lookup
        /// table with entries in table mode.
        /// </summary>
        public static bool HasCurveData(object adjustments)
        {
            ImageAdjustments a = (ImageAdjustments)adjustments;
            // Only the value 1 selects the table. Any other mode value, including ones outside the
            // documented range, falls through to the gamma test.
            if (a.noiseLevel == 1)
            {
                // Any table with entries counts, even one that maps every input to itself.
                // curveSize is not consulted.
                return a.curveTable != null && a.curveTable.Length > 0;
            }
            // The tolerance absorbs float noise. For example, a Gamma of 1.0000001f is treated as
            // the identity.
            return Math.Abs(a.Gamma - 1f) > 1e-6f;
        }

        /// <summary>Clamps to 0..1; NaN gives 0.</summary>
        public static double Clamp01(double value)
        {
            // The NaN test must come first because every comparison with NaN is false. Without it,
            // NaN would also fail the test against 1.0 below and be returned unchanged.
            if (double.IsNaN(value) || value < 0.0)
            {
                return 0.0;
            }
            // Positive infinity gives 1 and negative infinity gives 0.
            return value > 1.0 ? 1.0 : value;
        }

        /// <summary>Largest sample at the bit depth (clamped to 24 bits); 0 for no bits.</summary>
        public static double MaxValueForBits(int bits)
        {
            // Zero and negative depths both give 0. NormalizeToBits relies on this to avoid
            // dividing by zero.
            if (bits <= 0)
            {
                return 0.0;
            }
            // For example, 8 bits give 255, 16 give 65535, and 24 or more give 16777215.
            return (1L << Math.Min(24, bits)) - 1L;
        }

        /// <summary>
        /// A 0..1 value as a sample of the bit depth; depths above 16 bits are held in 16 bits.
        /// </summary>
        public static ushort ToUShortChannel(double value, int bits)
        {
            // Capping the depth at 16 keeps the maximum at 65535, so the ushort cast cannot wrap.
            // Math.Round rounds halves to even: 0.5 at 8 bits is 127.5, which becomes 128. A depth
            // of 0 or less always gives 0.
            return (ushort)Math.Round(Clamp01(value) * MaxValueForBits(Math.Min(16, bits)));
        }

        /// <summary>The inverse of ToUShortChannel: a sample of the bit depth as 0..1.</summary>
        public static double NormalizeToBits(double value, int bits)
        {
            // This uses the same 16-bit cap as ToUShortChannel, so both directions use the same
            // scale. For example, 128 at 8 bits gives about 0.502, and samples above the maximum
            // clamp to 1.
            double max = MaxValueForBits(Math.Min(16, bits));
            return max <= 0.0 ? 0.0 : Clamp01(value / max);
        }
    }
}
