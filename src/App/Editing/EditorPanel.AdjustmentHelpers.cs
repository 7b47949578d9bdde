using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using CurveControls;
using ImageProcessing;

namespace App.Editing
{
    /// <summary>
    /// Adjustment helpers of the panel: each reads or writes one setting of a document's
    /// ImageAdjustments, or one value of the control that shows it.
    /// </summary>
    public partial class EditorPanel : UserControl
    {
        /// <summary>
        /// Reading through this creates and stores a new ImageAdjustments on a document that has
        /// none, so even a read changes the document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetAdjustments(object document) { return GetOrCreateState(document); }
        /// <summary>A document can carry adjustments once it has a raw source, a frame source or an image.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool HasAdjustments(object document) { return document != null && (((ImageDockContent)document).IsSelected() || ((ImageDockContent)document).IsEngaged() || ((ImageDockContent)document).Image != null); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static decimal GetSpinnerValue(object spinner) { return ((bs.PercentSpinner)spinner).Value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal int GetItemIndex(object strip) { return ((Controls.OptionStrip)strip).GetSelectedIndex(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int MinOf(int first, int second) { return Math.Min(first, second); }
        /// <summary>
        /// If either argument is NaN the result is NaN, so NaN is not replaced by the other value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float MaxFloat(float first, float second) { return Math.Max(first, second); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static decimal Clamp(decimal value, decimal min, decimal max) { return ClampDecimal(value, min, max); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsNaN(float value) { return float.IsNaN(value); }
        /// <summary>
        /// True for both positive and negative infinity, which is why GetNormalizedScale rejects
        /// both.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsInfinity(float value) { return float.IsInfinity(value); }

        // Sharpen settings, written in the order of the controls.
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetSharpenAmount(object target, float value) { ((ImageAdjustments)target).SetSharpenAmount(value); }
        /// <summary>
        /// Each setter in this group, including the one above, casts target to ImageAdjustments. A
        /// null target throws NullReferenceException, and any other type throws
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetSharpenThreshold(object target, float value) { ((ImageAdjustments)target).SetSharpenThreshold(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetSharpenRadiusLimit5x5(object target, bool value) { ((ImageAdjustments)target).SharpenRadiusLimit5x5 = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetEdgeStrength(object target, float value) { ((ImageAdjustments)target).SetEdgeStrength(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetEdgeEnabled(object target, bool value) { ((ImageAdjustments)target).SetEdgeEnabled(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetEdgeRadius(object target, int value) { ((ImageAdjustments)target).SetEdgeRadius(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetSaturation(object target, float value) { ((ImageAdjustments)target).SetSaturation(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetHueShift(object target, float value) { ((ImageAdjustments)target).SetHueShift(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetContrast(object target, float value) { ((ImageAdjustments)target).SetContrast(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetVignetteMask(object target, da.AnchorSide value) { ((ImageAdjustments)target).SetVignetteMask(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetVignetteStrength(object target, float value) { ((ImageAdjustments)target).SetVignetteStrength(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetVignetteRadius(object target, float value) { ((ImageAdjustments)target).SetVignetteRadius(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetBrightness(object target, float value) { ((ImageAdjustments)target).SetBrightness(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetExposure(object target, float value) { ((ImageAdjustments)target).SetExposure(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetOutputFormat(object target, db.ChannelMap value) { ((ImageAdjustments)target).SetOutputFormat(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetVignetteEnabled(object target, bool value) { ((ImageAdjustments)target).SetVignetteEnabled(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetDither(object target, bool value) { ((ImageAdjustments)target).SetDither(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetInvert(object target, bool value) { ((ImageAdjustments)target).SetInvert(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTint(object target, float value) { ((ImageAdjustments)target).SetTint(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetGrayscale(object target, bool value) { ((ImageAdjustments)target).SetGrayscale(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetJpegQuality(object target, float value) { ((ImageAdjustments)target).SetJpegQuality(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetBlurRadius(object target, int value) { ((ImageAdjustments)target).SetBlurRadius(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetBlurPasses(object target, int value) { ((ImageAdjustments)target).SetBlurPasses(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLutPalette(object target, de.BoundsBox value) { ((ImageAdjustments)target).SetLutPalette(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLutSize(object target, int value) { ((ImageAdjustments)target).SetLutSize(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLutOffset(object target, int value) { ((ImageAdjustments)target).SetLutOffset(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLutScale(object target, float value) { ((ImageAdjustments)target).SetLutScale(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetBorderWidth(object target, int value) { ((ImageAdjustments)target).SetBorderWidth(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetBorderStyle(object target, int value) { ((ImageAdjustments)target).SetBorderStyle(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetMetadataBlock(object target, dd.ColorSpace value) { ((ImageAdjustments)target).SetMetadataBlock(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTileWidth(object target, int value) { ((ImageAdjustments)target).SetTileWidth(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTileHeight(object target, int value) { ((ImageAdjustments)target).SetTileHeight(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetScaleX(object target, float value) { ((ImageAdjustments)target).SetScaleX(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetScaleY(object target, float value) { ((ImageAdjustments)target).SetScaleY(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetRotation(object target, int value) { ((ImageAdjustments)target).SetRotation(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetCropLeft(object target, int value) { ((ImageAdjustments)target).SetCropLeft(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetCropTop(object target, int value) { ((ImageAdjustments)target).SetCropTop(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetPngLevel(object target, int value) { ((ImageAdjustments)target).SetPngLevel(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetThreadCount(object target, int value) { ((ImageAdjustments)target).SetThreadCount(value); }

        // Levels, white balance and tone curve.
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLumaGreen(object target, double value) { ((ImageAdjustments)target).SetLumaGreen(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetClipHighlights(object target, bool value) { ((ImageAdjustments)target).SetClipHighlights(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetRedGain(object target, double value) { ((ImageAdjustments)target).RedGain = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetGreenGain(object target, double value) { ((ImageAdjustments)target).GreenGain = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetBlueGain(object target, double value) { ((ImageAdjustments)target).BlueGain = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetDenoise(object target, bool value) { ((ImageAdjustments)target).SetDenoise(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetGamma(object target, float value) { ((ImageAdjustments)target).Gamma = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetNoiseLevel(object target, int value) { ((ImageAdjustments)target).SetNoiseLevel(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetCurveTable(object target, ushort[] value) { ((ImageAdjustments)target).SetCurveTable(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetCurveSize(object target, int value) { ((ImageAdjustments)target).SetCurveSize(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetNoiseRadius(object target, int value) { ((ImageAdjustments)target).SetNoiseRadius(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetKernelWeights(object target, float[] value) { ((ImageAdjustments)target).SetKernelWeights(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetNoiseRadius(object target) { return ((ImageAdjustments)target).GetNoiseRadius(); }
        /// <summary>The tone curve carries an effect: a gamma other than 1 or a table.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool HasCurveData(object target) { return ImageAdjustments.HasCurveData(target); }
        /// <summary>Some setting changes the image at all.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool HasImageChanges(object target) { return ImageFilters.GuidedFilter.IsSupportedValue(target); }
        /// <summary>
        /// These follow the fields, not their names: left reads red luma, top reads green luma,
        /// right reads red gain, bottom reads green gain, and GetThreshold reads blue gain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetMarginLeft(object target) { return ((ImageAdjustments)target).GetLumaRed(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetMarginTop(object target) { return ((ImageAdjustments)target).GetLumaGreen(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetMarginRight(object target) { return ((ImageAdjustments)target).RedGain; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetMarginBottom(object target) { return ((ImageAdjustments)target).GreenGain; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetThreshold(object target) { return ((ImageAdjustments)target).BlueGain; }
        /// <summary>
        /// GetEntryScale returns Gamma and GetEntryIndex returns the noise level. GetLevel returns
        /// the same value as GetNoiseRadius.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float GetEntryScale(object target) { return ((ImageAdjustments)target).Gamma; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetEntryIndex(object target) { return ((ImageAdjustments)target).GetNoiseLevel(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLevel(object target) { return ((ImageAdjustments)target).GetNoiseRadius(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLevelIndex(object target, int mode) { return ResolveLevel(target, mode); }
        /// <summary>
        /// Returns object, so callers have to cast: the kernel weights here, and the ushort[] curve
        /// table from GetRangeStart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetPreset(object target) { return ((ImageAdjustments)target).GetKernelWeights(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetRangeStart(object target) { return ((ImageAdjustments)target).GetCurveTable(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetRangeEnd(object target) { return ((ImageAdjustments)target).GetCurveSize(); }
        /// <summary>A 0..1 level as a sample at the bit depth.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static decimal ScaleLevel(double value, int bits) { return ComputeDisplayValue(value, bits); }
        /// <summary>A white balance gain word (1024 is 1.0) at the index; a missing entry is 1.0.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static decimal GetGainAt(ushort[] gains, int index) { return gains == null || gains.Length <= index ? 1m : gains[index] / 1024m; }
        /// <summary>The green gain: the mean of the two green cells.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static decimal GetMeanGreenGain(ushort[] gains) { return (GetGainAt(gains, 1) + GetGainAt(gains, 2)) / 2m; }
        /// <summary>
        /// Clone of a ushort[] copies every element, so the copy shares nothing with the source. A
        /// null array throws, which is why BindPage checks for null first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object CloneValues(ushort[] values) { return values.Clone(); }

        // The curve editor.
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object BuildLookupTable(object curve, int bits) { return ((ConversionHelper)curve).BuildLookupTable(bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsIdentityTable(object table, int bits) { return ConversionHelper.IsIdentityTable(table, bits); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float[] GetPointCoordinates(object curve) { return ((ConversionHelper)curve).GetPointCoordinates(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ClearValue(object curve) { ((ConversionHelper)curve).EndInteraction(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ResetItem(object curve) { ((ConversionHelper)curve).EnsureEndpoints(); }
        /// <summary>
        /// points must be a float[], the same form GetPointCoordinates returns, so coordinates
        /// taken from one curve can be applied to another.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ApplyPreset(object curve, object points) { ((ConversionHelper)curve).SetPointCoordinates((float[])points); }
        /// <summary>
        /// table must be a ushort[], such as the curve table returned by GetRangeStart. Any other
        /// type throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ApplyRange(object curve, object table, int bits) { ((ConversionHelper)curve).BuildPointsFromTable((ushort[])table, bits); }
    }
}
