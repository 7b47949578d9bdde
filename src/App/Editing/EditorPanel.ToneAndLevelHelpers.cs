using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using Common2;
using ImageProcessing;
using Imaging.Raster;

namespace App.Editing
{
    /// <summary>Helpers of the tone, white balance and raw level paths.</summary>
    public partial class EditorPanel : UserControl
    {
        /// <summary>Instance hook of the section iterator; nothing implements it.</summary>
        static partial void OnItemIteratorCreated(object instance);

        /// <summary>Applies the sharpen controls to the current document.</summary>
        private void ApplySharpenControls(bool notify) { ApplyControlValues(notify); }

        /// <summary>A YUV size picked by the size guess is applied as an edit of the YUV fields.</summary>
        private bool ValidateEdit(bool commit) { OnYuvChanged(this, System.EventArgs.Empty); return IsSorted; }

        /// <summary>Applies the sharpen controls when the sharpen timer fires.</summary>
        private void CommitLayout(bool enabled) { ApplyControlValues(true); }

        /// <summary>White balance gains are held to three decimals.</summary>
        private decimal ToScale(decimal value) { return RoundAmountMode(value, 3, System.MidpointRounding.AwayFromZero); }

        /// <summary>A raw document takes its white balance in the decode request, not in its adjustments.</summary>
        private bool IsCurveContent(ImageDockContent content) { return IsReady(content); }

        private void SetAdjustmentEnabled(ImageAdjustments adjustments, bool enabled) { adjustments.SetClipHighlights(enabled); }
        private void SetLow(ImageAdjustments adjustments, double value) { adjustments.RedGain = value; }
        private void SetMid(ImageAdjustments adjustments, double value) { adjustments.GreenGain = value; }
        private void SetHigh(ImageAdjustments adjustments, double value) { adjustments.BlueGain = value; }

        private void ApplyCurveValues(ImageDockContent content, double red, double green, double blue, bool enabled)
        {
            ApplyChannelGains(content, red, green, blue, enabled);
        }

        private static ushort GainWord(double gain) { return (ushort)System.Math.Max(0d, System.Math.Min(65535d, System.Math.Round(gain * 1024d))); }

        /// <summary>Decodes the raw document again with its new gains.</summary>
        private void ApplyCurveMode(ImageDockContent content, object host, bool keepMode) { ForwardToService(content, host, keepMode); }

        private void RefreshImage(object image, object host, bool apply) { ApplyDocument((ImageDockContent)image, apply, false); }

        internal static void SetSectionCollapsible(object section, bool value) { SetAhbaFlag(section, value); }
        internal static void SetSectionCollapsed(object section, bool collapsed) { SetNodeExpanded(section, !collapsed); }
        internal static void SetSectionAutoSize(object section, bool value) { ((Control)section).AutoSize = value; }
        internal static int GetDefaultSectionWidth() { return 300; }
        internal static int MapLevelIndex(int value) { return ClampInt(value, 0, 4); }
        internal static int MapChoiceIndex(int value) { return ClampInt(value, 0, ((System.Array)SelectionKey).Length - 1); }
        internal static object GetChoiceName(int value) { return ((string[])SelectionKey)[MapChoiceIndex(value)]; }
        internal static bool IsReadOnlyItem(object control) { return !((Control)control).Enabled; }
        internal static object GetDefaultIcons() { return GetResource(128762); }
        internal static string FormatMessage(object format, object detail) { return string.Format(System.Globalization.CultureInfo.InvariantCulture, (string)format, detail); }
        internal static object GetFilterPanel(object host) { return ((MainForm)host).GetToolbarRenderer(); }
        internal static object GetButtonTag(object button) { return ((Control)button).Tag; }
        internal static object GetButtonText(object button) { return ((Control)button).Text; }
        internal static void EndNodeUpdate(object section) { ((Control)section).ResumeLayout(true); }
        internal static object GetBitmapSource(object image) { return ImageDockContent.FindBitmapSource(image); }
        internal static int GetRasterHeight(RasterBuffer raster) { return raster.Width; }
        internal static int GetRasterTopMargin(RasterBuffer raster) { return raster.Height; }
        internal static int GetRasterColorCount(RasterBuffer raster) { return raster.GetStorageFormat(); }
        internal static object GetRasterSamples(RasterBuffer raster) { return raster.GetSamples(); }
        internal static int GetRasterWidth(RasterBuffer raster) { return raster.BitDepth; }

        /// <summary>Renders raw pixels through the frame renderer into the bitmap, which has the frame's size.</summary>
        internal static int RenderPixels(object panel, byte[] pixels, AnimatedImagePanel.DeviceState state, Bitmap bitmap)
        {
            return ((AnimatedImagePanel)panel).RenderIntoBitmap(pixels, state, bitmap);
        }

        /// <summary>Writes white balance gains into the document's adjustments, and a raw document's into its decode request, one word per Bayer cell (1024 is 1.0).</summary>
        internal static void ApplyChannelGains(object image, double red, double green, double blue, bool enabled)
        {
            ImageAdjustments adjustments = GetOrCreateState(image);
            adjustments.SetClipHighlights(enabled);
            adjustments.RedGain = red;
            adjustments.GreenGain = green;
            adjustments.BlueGain = blue;
            if (!IsReady(image))
                return;
            ImageFilters2.FilterPanel.DecodeRequest request = ImageCodec.CopyState(((ImageDockContent)image).Options, true);
            request.ColorMatrix = enabled
                ? new ushort[] { GainWord(red), GainWord(green), GainWord(green), GainWord(blue) }
                : null;
            ((ImageDockContent)image).Options = request;
        }

        /// <summary>Writes raw black and white levels into all four cells of the document's request.</summary>
        internal static void ApplyRawLevels(object document, ushort black, ushort white, bool enabled)
        {
            ImageDockContent page = (ImageDockContent)document;
            ImageFilters2.FilterPanel.DecodeRequest request = ImageCodec.CopyState(page.Options, true);
            request.RawImage = enabled ? new ushort[] { black, black, black, black } : null;
            request.CurveTable = enabled ? new ushort[] { white, white, white, white } : null;
            page.Options = request;
        }
    }
}
