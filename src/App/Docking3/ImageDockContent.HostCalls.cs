using System;
using System.Drawing;
using System.Windows.Forms;
using AForge.Imaging.Filters;
using App.Docking2;
using App.Docking4;
using App.Docking5;
using App.Reporting2;
using Animation;
using Hosting;
using ImageFilters;
using ImageProcessing;
using ImageViewer3;
using Notifications;
using Rendering2;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    /// <summary>
    /// The document's calls into the main window, the pixel preview, the histogram, the player of
    /// multi-frame documents, the adjustments and the dialogs.
    /// </summary>
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        // The main window.
        internal static object GetActiveDocument(object dockPanel) => ((DockPanel)dockPanel).ActiveDocument;
        /// <summary>
        /// The flag and new-document calls need a host implementing IDockHost; the calls below cast
        /// to MainForm, so a host of any other type throws InvalidCastException.
        /// </summary>
        internal static bool GetCreateNewDocumentOnChange(object host) => ((IDockHost)host).CreateNewDocumentOnChange;
        internal static bool GetRememberOnChange(object host) => ((IDockHost)host).RememberOnChange;
        internal static bool NewDocumentFromBitmap(object host, Bitmap bitmap) => ((IDockHost)host).NewDocument(bitmap);
        internal static bool NewClonedDocument2(object host, Bitmap bitmap, string name) => ((IDockHost)host).NewClonedDocument(bitmap, name);
        /// <summary>
        /// IsCurrentDocument and ContainsDocument ask the same IsActiveElement question, so they
        /// always agree.
        /// </summary>
        internal static bool IsCurrentDocument(object host, object content) => ((MainForm)host).IsActiveElement((ImageDockContent)content);
        internal bool ContainsDocument(object host, object content) => ((MainForm)host).IsActiveElement((ImageDockContent)content);
        internal void SetDocumentActive(object host, object content, bool value) => ((MainForm)host).ResetControls((ImageDockContent)content);
        internal void SetDocumentVisibility(object host, object content, bool value) => ((MainForm)host).UpdateLabels((ImageDockContent)content, value);
        internal void CompleteLoad(object host, object content) => ((MainForm)host).TrackEntry((ImageDockContent)content);
        internal static void UpdateHost(object host, object content) => ((MainForm)host).UpdateStatus((ImageDockContent)content);
        internal void RemoveDocument(object host, object content) => ((MainForm)host).StopTracking((ImageDockContent)content);
        internal static void Detach(object host, object content) => ((MainForm)host).RefreshEntry((ImageDockContent)content);
        /// <summary>
        /// Works on any Control; a null host throws NullReferenceException rather than counting as
        /// released.
        /// </summary>
        internal static bool IsReleased(object host) => ((Control)host).IsDisposed;
        internal static bool IsInState(object host, fu.DockState2 state) => ((MainForm)host).IsInState(state);
        internal object GetStateSnapshot(object host) => ((MainForm)host).GetDockTheme();
        internal int EncodeBitmapBytes(object panel, byte[] data, AnimatedImagePanel.DeviceState state, Bitmap bitmap) => ((AnimatedImagePanel)panel).RenderIntoBitmap(data, state, bitmap);

        // The histogram.
        internal static object FetchState(object host) => ((MainForm)host).GetDockPanelHost();
        /// <summary>
        /// Returns the same object as FetchState.
        /// </summary>
        internal static object GetHostView(object host) => ((MainForm)host).GetDockPanelHost();
        internal static void RefreshHostView(object view) => ((Control)view).Invalidate();
        /// <summary>
        /// ComboBox gives -1 when nothing is selected, so callers must allow for it before
        /// indexing.
        /// </summary>
        internal static int GetSelectedIndex(object header) => ((ComboBox)header).SelectedIndex;

        // The pixel preview.
        internal static object GetTarget(object host) => ((MainForm)host).GetMainMenuSource();
        /// <summary>
        /// GetImageHost, GetFrameCallback and GetPane all resolve to the object from
        /// GetMainMenuSource on every call, so their results are interchangeable and none of them
        /// caches it.
        /// </summary>
        internal static object GetImageHost(object host) => GetTarget(host);
        internal static object GetFrameCallback(object host) => GetTarget(host);
        internal object GetPane(object host) => GetTarget(host);
        /// <summary>
        /// These three checks only test IsDisposed on a Control; a null target throws instead of
        /// counting as unavailable.
        /// </summary>
        internal static bool IsTargetDisposed(object target) => ((Control)target).IsDisposed;
        internal static bool IsHostUnavailable(object target) => ((Control)target).IsDisposed;
        internal bool IsPaneLocked(object target) => ((Control)target).IsDisposed;
        /// <summary>
        /// The target must be a PreviewDockContent and the content an ImageDockContent;
        /// TryClosePane forwards here unchanged.
        /// </summary>
        internal static bool TryShowFrame(object target, object content, bool force) => ((PreviewDockContent)target).CanAcceptDrop((ImageDockContent)content, force);
        internal bool TryClosePane(object target, object content, bool force) => TryShowFrame(target, content, force);
        internal static void ClearTarget(object target) => ((PreviewDockContent)target).RefreshDockLayout();
        internal void RefreshPane(object target) => ClearTarget(target);
        internal static void ShowValue(object target, object content, object value) => ((PreviewDockContent)target).UpdateHitTest((ImageDockContent)content, (ImageBuffer)value);
        /// <summary>
        /// ReportProgress and SubmitBuffer differ only in EndDragImage versus BeginDragImage; a
        /// null data passes the byte[] cast unchanged.
        /// </summary>
        internal static void ReportProgress(object target, object content, object data, int frameIndex) => ((PreviewDockContent)target).EndDragImage((ImageDockContent)content, (byte[])data, frameIndex);
        internal static void SubmitBuffer(object target, object content, byte[] data, int frameIndex) => ((PreviewDockContent)target).BeginDragImage((ImageDockContent)content, data, frameIndex);
        /// <summary>
        /// The preview is looked up through the host on every call, so a target replaced since the
        /// last call is still reached.
        /// </summary>
        internal static void EndUpdate(object host, object content) => ((PreviewDockContent)GetTarget(host)).ReleaseDrag((ImageDockContent)content);
        internal static void FinishUpdate(object host, object content) => ((PreviewDockContent)GetTarget(host)).ReleaseDrag((ImageDockContent)content);

        // The player of a multi-frame document and the frames it reports.
        internal static object GetFrame(object player) => ((AnimationPlayer)player).GetSequence();
        internal static object GetStrip(object player) => ((AnimationPlayer)player).GetSourceInfo();
        internal static object GetQueue(object player) => ((AnimationPlayer)player).GetSourceSettings();
        internal object GetLoadedImage(object player) => ((AnimationPlayer)player).GetSequence();
        internal static bool IsSourceActive(object player) => ((AnimationPlayer)player).IsRunning();
        internal static void SuspendSource(object player) => ((AnimationPlayer)player).StopPlayback();
        internal static void ResumeSource(object player) => ((AnimationPlayer)player).SeekToNow();
        internal static void NextFrame(object player) => ((AnimationPlayer)player).TryNextFrame();
        internal static void PreviousFrame(object player) => ((AnimationPlayer)player).TryPreviousFrame();
        internal static void LastFrame(object player) => ((AnimationPlayer)player).TryShowLastFrame();
        internal static bool TryPrepare(object player) => ((AnimationPlayer)player).TryShowFirstFrame();
        internal static void ReleaseSource(object player) => ((AnimationPlayer)player).Dispose();
        internal bool HasFlagAt(object player, int index) => ((AnimationPlayer)player).TryShowFrame(index);
        internal string GetCurrentValue(object player) => ((AnimationPlayer)player).GetLastMessage();
        /// <summary>
        /// A clip with zero frames counts as empty and not ready; both checks are the same test.
        /// </summary>
        internal static bool ContainsFrame(object clip) => ((AnimationClip)clip).FrameCount > 0;
        internal static bool IsClipReady(object clip) => ((AnimationClip)clip).FrameCount > 0;
        internal static bool HasPendingChange(object clip) => ((AnimationClip)clip).IsPaused();
        /// <summary>
        /// Anything that is not an AnimationClip is cast to ImageBuffer, so null reaches that
        /// branch and throws NullReferenceException, and any other type throws
        /// InvalidCastException.
        /// </summary>
        internal hp.ImageKind GetKind(object value) => value is AnimationClip clip ? clip.Kind : ((ImageBuffer)value).Kind;
        internal hp.ImageKind GetImageKind(object buffer) => ((ImageBuffer)buffer).Kind;
        internal static object GetImageData(object buffer) => ((ImageBuffer)buffer).GetPixelData();
        internal int GetFrameNumber(object buffer) => ((ImageBuffer)buffer).GetFrameIndex();
        /// <summary>
        /// GetPosition and GetCount repeat GetImageData and GetFrameNumber on the same buffer.
        /// </summary>
        internal static object GetPosition(object buffer) => ((ImageBuffer)buffer).GetPixelData();
        internal static int GetCount(object buffer) => ((ImageBuffer)buffer).GetFrameIndex();
        internal static object GetValue(ValueChangedEventArgs e) => e.GetValue();

        // The raw data behind the document.
        internal static object GetBitmapSource(object content) => Factories.AdapterFactory.Create(content);
        internal static object FindBitmapSource(object content) => Factories.AdapterFactory.Create(content);
        internal static object GetImageSource(object source) => ((gq.BitmapSource)source).GetBitmap();
        internal static object GetRasterData(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).GetSamples();
        internal static object GetBuffer(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).GetSamples();
        internal static global::Imaging.Metadata.ImageDescriptor DescribeRequest(ImageFilters2.FilterPanel.DecodeRequest request) => global::Imaging.Metadata.ImageDescriptor.ParseSource(request);
        /// <summary>
        /// Uses the == operator of ImageDescriptor, which is reference equality unless that type
        /// overloads it.
        /// </summary>
        internal static bool DescriptorsMatch(global::Imaging.Metadata.ImageDescriptor first, global::Imaging.Metadata.ImageDescriptor second) => first == second;

        // The adjustments, drawn by the managed path of the guided filter.
        internal static bool IsValidRequest(object adjustments) => GuidedFilter.IsSupportedValue(adjustments);
        /// <summary>
        /// These four checks all return IsSupportedValue; likewise the two key builders and the
        /// three renderers below each share one call.
        /// </summary>
        internal static bool HasAdjustments(object adjustments) => GuidedFilter.IsSupportedValue(adjustments);
        internal static bool IsScalingRequested(object adjustments) => GuidedFilter.IsSupportedValue(adjustments);
        internal static bool IsSet(object adjustments) => GuidedFilter.IsSupportedValue(adjustments);
        internal static object FormatRequestKey(object image, object adjustments) => GuidedFilter.DescribeSettings(image, adjustments);
        internal static object BuildScaleKey(object image, object adjustments) => GuidedFilter.DescribeSettings(image, adjustments);
        internal static object ApplyAdjustments(object image, object adjustments) => GuidedFilter.CreateLutBitmap(image, adjustments);
        internal static object RenderScaled(object image, object adjustments) => GuidedFilter.CreateLutBitmap(image, adjustments);
        internal static object CreateScaledImage(object image, object adjustments) => GuidedFilter.CreateLutBitmap(image, adjustments);
        internal static void PrepareRequest(object adjustments) => ApplyDefaults(adjustments);
        internal static void SetGrayscale(object target, bool value) => ((ImageAdjustments)target).SetGrayscale(value);
        /// <summary>
        /// Doubles are narrowed to float here and below; values beyond the float range become
        /// infinity.
        /// </summary>
        internal static void SetBrightness(object target, double value) => ((ImageAdjustments)target).SetBrightness((float)value);
        internal static void SetContrast(object target, double value) => ((ImageAdjustments)target).SetContrast((float)value);
        internal static void SetInvert(object target, bool value) => ((ImageAdjustments)target).SetInvert(value);
        internal static void SetGamma(object target, double value) => ((ImageAdjustments)target).Gamma = (float)value;
        internal static void SetSaturation(object target, double value) => ((ImageAdjustments)target).SetSaturation((float)value);
        /// <summary>
        /// Only the horizontal scale is written; GetVerticalScale reads a value this class never
        /// sets.
        /// </summary>
        internal static void SetScale(object target, double value) => ((ImageAdjustments)target).SetScaleX((float)value);
        internal static void SetSharpen(object target, bool value) => ((ImageAdjustments)target).SetSharpenEnabled(value);
        internal static void SetOpacity(object target, float value) => ((ImageAdjustments)target).SetExposure(value);
        internal static void SetRotation(object target, int value) => ((ImageAdjustments)target).SetRotation(value);
        internal static void SetCurve(object target, ushort[] value) => ((ImageAdjustments)target).SetCurveTable(value);
        internal static void SetChannel(object target, int value) => ((ImageAdjustments)target).SetChannelOrder(value);
        internal static float GetHorizontalScale(object target) => ((ImageAdjustments)target).GetScaleX();
        internal static float GetVerticalScale(object target) => ((ImageAdjustments)target).GetScaleY();
        internal static float GetDepthScale(object target) => ((ImageAdjustments)target).GetPadding();
        internal static bool IsSharpened(object target) => ((ImageAdjustments)target).GetSharpenEnabled();
        internal static int GetLevelCount(object target) => ((ImageAdjustments)target).GetLutSize();

        // The dialogs and filters.
        internal static void LayoutContent(object dialog, Size imageSize, Rectangle region, bool useRegion) => ((ImageCropper.CropDialog)dialog).UpdateSourceBounds(imageSize, region, useRegion);
        internal static void CompleteLayout(object dialog) => ((ImageCropper.CropDialog)dialog).CommitCropRegion();
        internal static void ApplySize(object dialog, Size size) => ((am.FilterDialog)dialog).ImageSize = size;
        internal static object GetLayoutState(object dialog) => ((am.FilterDialog)dialog).Filter;
        /// <summary>
        /// AForge's IFilter.Apply returns a new bitmap and leaves the input unchanged, so the
        /// result and the source are separate objects for the caller to own.
        /// </summary>
        internal static object ApplyFilter(object filter, object bitmap) => ((IFilter)filter).Apply((Bitmap)bitmap);
        /// <summary>
        /// Control.Visible reads false while any parent is hidden, so an overlay inside a hidden
        /// panel is not ready.
        /// </summary>
        internal static bool IsOverlayReady(object control) => ((Control)control).Visible;
        internal static bool ShouldAnimate() => EnableAnimation;
    }
}
