using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using ImageFilters2;
using Resources2;
using Settings;
using Common;
using Common2;
using App.Docking2;
using ImageViewer3;
using gg;
using App.Media2;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    /// <summary>
    /// Short helpers over framework and document calls, as the other pieces of the main window
    /// call them.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// The object parameters of these wrappers are cast, not converted. A null passes on as a
        /// null string, while a value of any other type throws InvalidCastException. The same holds
        /// for the cast wrappers further down.
        /// </summary>
        internal static bool IsNullOrEmptyString(object text) => string.IsNullOrEmpty((string)text);
        /// <summary>
        /// string.Concat treats a null part as empty, so ConcatTexts(null, "a", null, "b") gives
        /// "ab".
        /// </summary>
        internal static object ConcatTexts(object a, object b, object c, object d) => string.Concat((string)a, (string)b, (string)c, (string)d);
        internal static object ConcatTexts(object a, object b, object c) => string.Concat((string)a, (string)b, (string)c);
        internal static int GetLengthOfText(object text) => ((string)text).Length;
        /// <summary>
        /// Throws IndexOutOfRangeException for an index below 0 or at or past the length.
        /// </summary>
        internal static char CharAt(object text, int index) => ((string)text)[index];
        /// <summary>
        /// char.IsDigit accepts every Unicode decimal digit, not only '0' to '9'. Text that passes
        /// it can still fail int.Parse, which reads only ASCII digits.
        /// </summary>
        internal static bool IsDigit(char c) => char.IsDigit(c);
        /// <summary>
        /// Throws ArgumentOutOfRangeException when start plus length passes the end. For "abcd",
        /// (1, 2) gives "bc" and (3, 2) throws.
        /// </summary>
        internal static object GetSubstring(object text, int start, int length) => ((string)text).Substring(start, length);
        internal static object TrimStartChars(object text, char[] chars) => ((string)text).TrimStart(chars);
        /// <summary>
        /// Only the sign of the result carries meaning. A null string sorts before any other
        /// string.
        /// </summary>
        internal static int CompareStrings(object a, object b, StringComparison comparison) => string.Compare((string)a, (string)b, comparison);
        /// <summary>
        /// The invariant mapping keeps a culture such as Turkish from changing how 'I' is lowered.
        /// </summary>
        internal static char ToLowerChar(char c) => char.ToLowerInvariant(c);
        internal static Guid NewGuid() => Guid.NewGuid();
        /// <summary>
        /// Throws FormatException when the format names an index past the end of args, such as
        /// "{2}" with two arguments.
        /// </summary>
        internal static object FormatWithArgs(object format, object[] args) => string.Format((string)format, args);
        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file does not exist.
        /// </summary>
        internal static long GetFileLength(object file) => ((FileInfo)file).Length;
        /// <summary>
        /// Gives the part after the last directory separator, so "C:\img\a.png" gives "a.png".
        /// </summary>
        internal static object GetFileName(object path) => Path.GetFileName((string)path);
        internal static object GetErrorMessage(object exception) => ((Exception)exception).Message;
        internal static object TranslateText(object text) => Localization.CultureSettings.ResolveCultureName(text);

        /// <summary>
        /// Throws InvalidCastException for an object that does not implement IDisposable.
        /// </summary>
        internal static void DisposeObject(object target) => ((IDisposable)target).Dispose();
        internal static void SetControlText(object control, object text) => ((Control)control).Text = (string)text;
        internal static bool GetControlVisible(object control) => ((Control)control).Visible;
        internal static void HideDockContent(object content) => ((DockContent)content).Hide();
        internal static object GetDockPanel(object content) => ((DockContent)content).DockPanel;
        internal static bool IsContentHidden(object content) => ((DockContent)content).IsHidden;
        internal static DockState GetContentDockState(object content) => ((DockContent)content).DockState;
        internal static void ShowInDockPanel(object content, object dockPanel) => ((DockContent)content).Show((DockPanel)dockPanel);
        internal static void ShowInDockPanel(object content, object dockPanel, DockState state) => ((DockContent)content).Show((DockPanel)dockPanel, state);
        internal static void ShowDocked(object content, object dockPanel, DockState state) => ((DockContent)content).Show((DockPanel)dockPanel, state);

        // The progress window of a batch of raw files (Installer.SetupForm).
        internal static int GetProgressValue(object bar) => ((ProgressBar)bar).Value;
        internal static int GetProgressMaximum(object bar) => ((ProgressBar)bar).Maximum;
        /// <summary>
        /// ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum to Maximum. When
        /// the range grows, the maximum has to be set before the new value.
        /// </summary>
        internal static void SetProgressValue(object bar, int value) => ((ProgressBar)bar).Value = value;
        internal static void SetProgressMaximum(object bar, int maximum) => ((ProgressBar)bar).Maximum = maximum;
        internal static void SetEnabled(object control, bool enabled) => ((Control)control).Enabled = enabled;
        internal static void ShowFormWindow(object form) => ((Form)form).Show();
        internal static void SetFormOwner(object form, object owner) => ((Form)form).Owner = (Form)owner;
        internal static void SetStartPosition(object form, FormStartPosition position) => ((Form)form).StartPosition = position;
        internal static void RefreshForm(object form) => ((Form)form).Refresh();
        // Each image of a batch of raw files is saved as it is counted.
        internal static object GetPngFormat() => System.Drawing.Imaging.ImageFormat.Png;
        /// <summary>
        /// Save writes in the format given, whatever extension the path has.
        /// </summary>
        internal static void SaveImageAs(object image, object path, object format) => ((Image)image).Save((string)path, (System.Drawing.Imaging.ImageFormat)format);

        /// <summary>The cursor shows the work in progress until EndWork.</summary>
        private void BeginWork() => Cursor.Current = Cursors.WaitCursor;

        private void EndWork() => Cursor.Current = Cursors.Default;

        // The raw-open dialog (FilterPanel) and what a document takes over from it.
        internal static bool TryValidateSource(object panel, bool showErrors) => ((FilterPanel)panel).TryValidateSource(showErrors);
        internal static object ExportImageFiles(object panel, FilterPanel.DecodeRequest request) => ((FilterPanel)panel).ExportImageFiles(request);
        internal static void RunExport(object panel, FilterPanel.DecodeRequest request) => ((FilterPanel)panel).RunExport(request);
        internal static void RefreshPanelDisplay(object panel) => ((FilterPanel)panel).RefreshDisplay2();
        internal static int ValidateConfiguration(object panel) => ((FilterPanel)panel).ValidateConfiguration();
        /// <summary>
        /// A FilterPanel yields its overlay bitmap. Anything else must be an AnimatedImagePanel, or
        /// the cast throws.
        /// </summary>
        internal static object GetPanelImage(object panel) => panel is FilterPanel filter ? filter.OverlayBitmap : ((AnimatedImagePanel)panel).Image;
        internal static object GetPanelPreviewBitmap(object panel) => ((FilterPanel)panel).PreviewBitmap;
        internal static object GetPanelOverlayBitmap(object panel) => ((FilterPanel)panel).OverlayBitmap;
        internal static object GetPanelMaskBitmap(object panel) => ((FilterPanel)panel).MaskBitmap;
        internal static object GetPanelHost(object panel) => ((FilterPanel)panel).PixelData;
        internal static object GetPanelMetadata(object panel) => ((FilterPanel)panel).ColorTable;
        internal static object GetPanelScaledPixels(object panel) => ((FilterPanel)panel).ScaledPixels;
        internal static object ParseSource(FilterPanel.DecodeRequest request) => global::Imaging.Metadata.ImageDescriptor.ParseSource(request);
        internal static void SetDocumentImage(object content, object image) => ((ImageDockContent)content).NormalImage((Bitmap)image);
        internal static void SetContentImage(object content, object image) => ((ImageDockContent)content).Image = (Image)image;
        internal static void SetDocumentOriginal(object content, object image) => ((ImageDockContent)content).SourceImage = image;
        internal static void SetHoverImage(object content, object image) => ((ImageDockContent)content).HoverImage((Bitmap)image);
        internal static void SetDisabledImage(object content, object image) => ((ImageDockContent)content).DisabledImage((Bitmap)image);
        internal static void SetPressedImage(object content, object image) => ((ImageDockContent)content).PressedImage((Bitmap)image);
        /// <summary>the document takes the decoded samples; it describes them itself from its Options</summary>
        internal static void SetSourceData(object content, object pixels, object descriptor) => ((ImageDockContent)content).SetSourceData((ushort[])pixels);
        internal static void SetDocumentFlag(object content, bool value) => ((ImageDockContent)content).IsSelected(value);
        internal static void SetColorCount(object content, int count) => ((ImageDockContent)content).Index(count);
        internal static void SetRawWidth(object content, int width) => ((ImageDockContent)content).Rows(width);
        internal static void SetDocumentLabel(object content, object path) => ((ImageDockContent)content).SetLabel((string)path);
        internal static string GetDocumentLabel(object content) => ((ImageDockContent)content).GetLabel();
        internal static bool IsDocumentSelected(object content) => ((ImageDockContent)content).IsSelected();
        internal static void AttachSource(object content, object player, bool deferOutputReady) => ((ImageDockContent)content).AttachSource((Rendering2.AnimationPlayer)player, deferOutputReady);

        /// <summary>Shows one of the program's own images (by resource name) as the document's icon.</summary>
        internal static void SetIconFromResource(object content, object name)
        {
            // The as cast gives null for a missing resource or one that is not a bitmap, and the
            // form then keeps its icon. content has to be a Form.
            Bitmap image = PixelScope.Properties.Resources.ResourceManager.GetObject((string)name) as Bitmap;
            if (image != null)
            {
                ((Form)content).Icon = Icon.FromHandle(image.GetHicon());
            }
        }

        internal static hp.ImageKind GetSourceKind(object source) => ((hu.FrameSource)source).Kind;
        internal static int GetSourceFrameCount(object source) => ((hu.FrameSource)source).FrameCount;
        internal static int GetPaletteSize(object header) => ((Imaging7.ImageHeader)header).GetPaletteSize();
        internal static int GetByteCount(object header) => ((Imaging7.ImageHeader)header).GetByteCount();
        internal static object ConvertToString(object value) => Convert.ToString(value);

        /// <summary>Applies the settings a series of files shares, once its first file was accepted.</summary>
        private void LoadOptions(FormOptions options)
        {
            // Nothing is applied for a series whose options were never saved, since only
            // SaveOptions sets IsEnabled.
            if (options != null && options.IsEnabled)
            {
                GetToolbarRenderer().State = ImageCodec.CopyState(options.Configuration, true);
            }
        }

        /// <summary>Keeps the accepted settings, so the other files of the series open with them.</summary>
        private void SaveOptions(FormOptions options)
        {
            if (options != null)
            {
                // Configuration is written before IsEnabled, so once the flag is on, the stored
                // configuration is already in place for LoadOptions.
                options.Configuration = ImageCodec.CopyState(GetToolbarRenderer().State, true);
                options.IsEnabled = true;
            }
        }

        internal static string xwr(int id) => ResourceStrings.GetString(id);
        internal static string ConcatTexts(object a, object b) => string.Concat((string)a, (string)b);
        internal static bool FileExists(object path) => File.Exists((string)path);
        internal static bool StringsEqual(object a, object b) => string.Equals((string)a, (string)b);
        internal static bool StringsEqual(object a, object b, StringComparison comparison) => string.Equals((string)a, (string)b, comparison);
        internal static string TypeToString(Type type) => type.ToString();
        internal static string GetPathExtension(object path) => Path.GetExtension((string)path);
        internal static Color GetAppWorkspaceColor() => SystemColors.AppWorkspace;
        /// <summary>
        /// The tick difference is scaled before dividing, so the sub-second part survives integer
        /// division. With a Frequency of 10,000,000, a difference of 25,000,000 ticks gives 2500
        /// ms, where dividing first would give 2000.
        /// </summary>
        internal static long ElapsedMilliseconds(long start) => (Stopwatch.GetTimestamp() - start) * 1000 / Stopwatch.Frequency;
        internal static string FormatWithValue(object format, object value) => string.Format((string)format, value);
        /// <summary>
        /// DoEvents handles the queued messages now, so event handlers, this window's WndProc
        /// included, can run before it returns.
        /// </summary>
        internal static void DoApplicationEvents() => Application.DoEvents();

        /// <summary>The file holds at least the bytes before the image that its settings skip.</summary>
        internal static bool IsFileLongerThan(object path, int offset, object name) => File.Exists((string)path) && new FileInfo((string)path).Length > offset;

        /// <summary>A licensed feature: true when the licence covers it, else the licence message shows.</summary>
        internal static bool EnsureDockState(object owner, fu.DockState2 state) => Session.SessionGuard.ShowConfirmation(owner, state);

        private bool HasDockState(fu.DockState2 state) => EnsureDockState(this, state);

        private bool IsInDockState(fu.DockState2 state) => EnsureDockState(this, state);

        /// <summary>
        /// Each suspend needs a matching ResumeDockLayout, or the dock panel's layout stays
        /// suspended.
        /// </summary>
        private void SuspendDockLayout() => ((DockPanel)dockPanel).SuspendLayout(true);

        private void ResumeDockLayout() => ((DockPanel)dockPanel).ResumeLayout(true, true);

        internal static void SetContentText(object content, object text) => ((DockContent)content).Text = (string)text;
        internal static void AddDockStateChangedHandler(object content, EventHandler handler) => ((DockContent)content).DockStateChanged += handler;
        internal static void AddSettingsChangedHandler(object content, EventHandler handler) => ((DockContent)content).VisibleChanged += handler;
        internal static void SetActiveItem(object panel, object files) => ((AnimatedImagePanel)panel).SetActiveItem((string[])files);

        // A document's own events, subscribed when it opens and removed when it closes.
        internal static void AddDocumentDocked(object document, EventHandler handler) => ((DockContent)document).DockStateChanged += handler;
        /// <summary>
        /// Each remove has to get the same delegate instance that was added, or the handler stays
        /// subscribed. The same holds for every Add and Remove pair below.
        /// </summary>
        internal static void RemoveDocumentDocked(object document, EventHandler handler) => ((DockContent)document).DockStateChanged -= handler;
        internal static void AddDocumentResized(object document, EventHandler handler) => ((ImageDockContent)document).AddResized(handler);
        internal static void RemoveDocumentResized(object document, EventHandler handler) => ((ImageDockContent)document).RemoveResized(handler);
        // The pointer handler follows the drawn selection; the preview's hover (OnContentDragged) the cell under the mouse.
        internal static void AddDocumentActivated(object document, ImageDockContent.ChangeHandler handler) => ((ImageDockContent)document).ExchangeTrailItemLoop(handler);
        internal static void RemoveDocumentActivated(object document, ImageDockContent.ChangeHandler handler) => ((ImageDockContent)document).ExchangeTrailItem(handler);
        internal static void AddDocumentStateChanged(object document, ImageDockContent.ChangeHandler handler) => ((ImageDockContent)document).AddStateChanged(handler);
        internal static void RemoveDocumentDropped(object document, ImageDockContent.ChangeHandler handler) => ((ImageDockContent)document).RemoveStateChanged(handler);
        internal static void AddDocumentClosing(object document, ImageDockContent.ChangeHandler handler) => ((ImageDockContent)document).AddClosing(handler);
        internal static void RemoveDocumentPosition(object document, ImageDockContent.ChangeHandler handler) => ((ImageDockContent)document).RemoveClosing(handler);

        /// <summary>A document with several layers was activated: menus and toolbar follow it.</summary>
        private void HandlePointer(object sender, DockingEvents.PositionEventArgs e) => Activate(sender as ImageDockContent);

        // What a document is asked to do as it opens.
        // The compare windows are refreshed by bringing them to the front.
        internal static void RefreshDocument(object document)
        {
            // Image documents refresh their content. Any other document must be a Form, which is
            // brought to the front, or the cast throws.
            if (document is ImageDockContent content)
                content.RefreshContent();
            else
                ((Form)document).Activate();
        }
        internal static void CenterImage(object document) => ((ImageDockContent)document).CenterImage();
        internal static void InvalidateDocument(object document) => ((Control)document).Invalidate();
        internal static void ResetDirty(object document) => ((ImageDockContent)document).ResetDirty();
        internal static void ClearPendingFlags(object document) => ((ImageDockContent)document).ClearPendingFlags();
        internal static bool HasFrameSource(object document) => ((ImageDockContent)document).FrameSource != null;
        internal static bool TryQueueLoad(object document, bool useCache) => ((ImageDockContent)document).TryQueueLoad(false, null);
        internal static void UpdateDocumentState(object document) => ((ImageDockContent)document).UpdateState();
        internal static void ActivateDockContent(object document) => ((DockContent)document).Activate();
        internal static void ApplyRenderer(object document, object renderer) => ((ImageDockContent)document).ActiveImage((Bitmap)renderer);
        internal static object GetDefaultRenderer(object document) => ((ImageDockContent)document).NormalImage();
        internal static object GetPrimaryRenderer(object document) => ((ImageDockContent)document).HoverImage();
        internal static object GetSecondaryRenderer(object document) => ((ImageDockContent)document).PressedImage();

        internal static string LookupString(int id) => ResourceStrings.GetString(id);
        internal static string Translate(object text) => (string)Localization.CultureSettings.ResolveCultureName(text);

        internal static void ShowError(object message) =>
            MessageDialogs.ShowMessage((string)message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand, true);

        /// <summary>
        /// Offsets and count are in bytes, and a range past either array's end throws
        /// ArgumentException.
        /// </summary>
        internal static void CopyBytes(byte[] source, int sourceIndex, byte[] target, int targetIndex, int count) =>
            Buffer.BlockCopy(source, sourceIndex, target, targetIndex, count);

        /// <summary>
        /// Blocks the calling thread, so on the UI thread no messages are handled during the wait.
        /// </summary>
        internal static void WaitMilliseconds(int milliseconds) => System.Threading.Thread.Sleep(milliseconds);
        /// <summary>
        /// A value that is not a string also counts as blank, because the as cast turns it into
        /// null.
        /// </summary>
        internal static bool IsBlank(object value) => value == null || string.IsNullOrEmpty(value as string);
        internal static void SetText(object item, object text) => ((ToolStripItem)item).Text = (string)text;
        internal static void StopTimer(object timer) => ((Timer)timer).Stop();

        /// <summary>The paths sorted by name, or an empty list for none.</summary>
        internal static string[] SortedOrEmpty(string[] paths, bool descending)
        {
            // A null input gives a new empty array, so callers never get null back.
            if (paths == null)
                return new string[0];
            // Sorting a clone leaves the caller's array in its original order.
            string[] sorted = (string[])paths.Clone();
            Array.Sort(sorted, StringComparer.OrdinalIgnoreCase);
            // Reversing after the case-insensitive sort gives descending order. "b", "A", "c"
            // sorts to A, b, c and reverses to c, b, A.
            if (descending)
                Array.Reverse(sorted);
            return sorted;
        }

        // The YUV panel (AnimatedImagePanel) and the frame settings it works with.
        internal static int GetBufferSize(AnimatedImagePanel.DeviceState state) => (int)AnimatedImagePanel.ComputeLength(state);
        internal static int LoadImageData(object panel, byte[] data, AnimatedImagePanel.DeviceState state) => ((AnimatedImagePanel)panel).RenderFromBytes(data, state);
        internal static object GetPanelPath(object panel) => ((AnimatedImagePanel)panel).Device.FilePath;
        internal static void ResetPanel(object panel) => ((AnimatedImagePanel)panel).ComputeScale();
        internal static void SetPanelAttachments(object panel, int count, string[] attachments) => ((AnimatedImagePanel)panel).ApplyLevelWithFilters(count, attachments);
        internal static void ApplyPanelSettings(object panel) => ((AnimatedImagePanel)panel).LoadSettings();
        internal static void PreparePanel(object panel) => ((AnimatedImagePanel)panel).ComputeScale();
        internal static void PrepareFile(object path) => AnimatedImagePanel.RemoveMatching(path);
        internal static int GetDecodedSize(object decoder) => ((Decoding2.ImageDecoder)decoder).GetBufferSize();

        /// <summary>
        /// A FilePath of "C:\clips\a.yuv" with three file names gives "a.yuv (3)". A null FileNames
        /// counts as 0.
        /// </summary>
        internal static string GetSettingsTitle(AnimatedImagePanel.DeviceState state) =>
            string.Concat(Path.GetFileName(state.FilePath), " (", state.FileNames == null ? 0 : state.FileNames.Length, ")");

        /// <summary>
        /// Gives "path: expected / actual", for example "a.yuv: 460800 / 460000".
        /// </summary>
        internal static string FormatSizeMismatch(AnimatedImagePanel.DeviceState state, long expected, long actual) =>
            string.Concat(state.FilePath, ": ", expected.ToString(), " / ", actual.ToString());

        // A session of a series of YUV files: the settings of its first file serve the others.
        private void RestoreItemState(ImageSession session)
        {
            // The stored model is applied only when the session holds changes.
            if (session != null && session.IsDirty)
                GetDockTheme().Device = session.Model;
        }

        private static void SetItemSource(ImageSession session, object text)
        {
            // Without a session the text is dropped.
            if (session == null)
                return;
            session.Model.FilePath = (string)text;
        }

        private static bool ShouldRetry(ImageSession session, object text) => session == null || !session.IsDirty;

        private static void ResetSession(ImageSession session)
        {
            if (session != null)
                session.IsDirty = false;
        }

        // The document of a YUV file.
        internal static void SetContentCaption(object content, object text) => ((DockContent)content).TabText = (string)text;
        internal static void SetContentLoaded(object content, bool value) => ((ImageDockContent)content).IsPinned(value);
        internal static void SetContentData(object content, byte[] data) => ((ImageDockContent)content).SetBuffer(data, 1);
        internal static void SetContentMultiFrame(object content, bool value) => ((ImageDockContent)content).IsActive(value);
        internal static void ClearContentFrames(object content) => ((ImageDockContent)content).RecycleFrames();
        internal static void AddContentFrame(object content, byte[] data, int index) => ((ImageDockContent)content).SetBuffer(data, index);
        /// <summary>
        /// False for null, for anything that is not a Timer, and for a stopped timer.
        /// </summary>
        internal static bool ShouldRefreshPreview(object timer) => timer is Timer t && t.Enabled;
        /// <summary>a document redraws its content; the preview pane shows the active document again</summary>
        internal static void RefreshPreview(object content)
        {
            if (content is PreviewDockContent preview)
            {
                // The preview is given null when it is not docked, or when the active document is
                // not an image document.
                preview.SetActivePane(preview.DockPanel == null ? null : preview.DockPanel.ActiveDocument as ImageDockContent);
                preview.Refresh();
            }
            else
            {
                ((ImageDockContent)content).RefreshContent();
            }
        }
        internal static void StopPreview(object content) => ((ImageDockContent)content).DetachSource();
        internal static void ResetContent(object content) => ((ImageDockContent)content).ResetState();
        internal static void UpdateContentLayout(object content) => ((ImageDockContent)content).RefreshDockLayout();
        /// <summary>
        /// IsDisposed is tested first and the || stops there, so IsActive is never asked of a
        /// disposed document.
        /// </summary>
        internal static bool NeedsNewContent(object content) => ((ImageDockContent)content).IsDisposed || !((ImageDockContent)content).IsActive();
        /// <summary>
        /// Content that was never shown has no DockPanel and counts as not shown.
        /// </summary>
        internal static bool IsContentShown(object content) => ((DockContent)content).DockPanel != null && !((DockContent)content).IsHidden;
        private void ShowContentDocked(object content) => ((DockContent)content).Show((DockPanel)dockPanel, DockState.Document);
        internal static void FocusContent(object content) => ((Control)content).Focus();

        private void SetBusy(bool busy) => UseWaitCursor = busy;

        /// <summary>
        /// Forces a full, blocking collection of every generation.
        /// </summary>
        private void ReleaseBuffers() => GC.Collect();

        // Capturing the dock area into an image file (CaptureToFile).
        private Rectangle ComputeDockBounds() => ((Control)dockPanel).RectangleToScreen(((Control)dockPanel).ClientRectangle);
        /// <summary>
        /// Copies what is on screen at those screen coordinates, so any window lying over that area
        /// ends up in the image too.
        /// </summary>
        internal static void CopyScreenRegion(object graphics, Point source, Point target, Size size) => ((Graphics)graphics).CopyFromScreen(source, target, size);
        internal static void SetDialogCaption(object dialog, object text) => ((FileDialog)dialog).Title = (string)text;
        /// <summary>
        /// A filter text that is no valid pattern (the hidden strings' stand-in gives none) leaves
        /// the dialog showing all files.
        /// </summary>
        internal static void SetDialogFilter(object dialog, object filter)
        {
            // The Filter setter rejects text whose '|'-separated parts are odd in number, such as
            // "Images", and the previous filter stays. "Images|*.png" is accepted.
            try
            {
                ((FileDialog)dialog).Filter = (string)filter;
            }
            catch (ArgumentException)
            {
            }
        }
        internal static void SetDialogExtension(object dialog, object extension) => ((FileDialog)dialog).DefaultExt = (string)extension;
        internal static void SetDialogOption(object dialog, bool value) => ((FileDialog)dialog).AddExtension = value;
        internal static DialogResult ShowDialogFor(object dialog, object owner) => ((CommonDialog)dialog).ShowDialog((IWin32Window)owner);
        internal static object GetDialogFileName(object dialog) => ((FileDialog)dialog).FileName;
        internal static void SaveImage(object image, object path, ImageFormat format) => ((Image)image).Save((string)path, format);
        internal static ImageFormat GetSaveFormat() => ImageFormat.Png;

        /// <summary>
        /// Returns the button's image object itself. WndProc compares it by reference.
        /// </summary>
        internal static object GetItemState(object button) => ((ButtonBase)button).Image;
        internal static void SetImage(object item, object image) => ((ToolStripItem)item).Image = (Image)image;
        internal static Image GetIcon(IconKind kind) => RenderIcon(kind);
        /// <summary>
        /// Each component must lie in 0 to 255, or FromArgb throws ArgumentException.
        /// </summary>
        internal static Color ColorFromRgb(int red, int green, int blue) => Color.FromArgb(red, green, blue);
        internal static Color ColorWithAlpha(int alpha, Color color) => Color.FromArgb(alpha, color);
        /// <summary>
        /// Coordinates outside the bitmap throw ArgumentOutOfRangeException.
        /// </summary>
        internal static Color GetPixelColor(object bitmap, int x, int y) => ((Bitmap)bitmap).GetPixel(x, y);
        /// <summary>
        /// Besides out-of-range coordinates, SetPixel also throws for bitmaps with an indexed pixel
        /// format.
        /// </summary>
        internal static void SetPixelColor(object bitmap, int x, int y, Color color) => ((Bitmap)bitmap).SetPixel(x, y, color);
        internal static void SetSmoothingMode(object graphics, SmoothingMode mode) => ((Graphics)graphics).SmoothingMode = mode;
        internal static void SetInterpolationMode(object graphics, InterpolationMode mode) => ((Graphics)graphics).InterpolationMode = mode;
        internal static void SetPixelOffsetMode(object graphics, PixelOffsetMode mode) => ((Graphics)graphics).PixelOffsetMode = mode;
        internal static Color GetClearColor() => Color.Transparent;
        internal static void DrawImageRect(object graphics, object image, Rectangle target, Rectangle source, GraphicsUnit unit) => ((Graphics)graphics).DrawImage((Image)image, target, source, unit);

        // The images of the program's resources (blank where the art is missing).
        internal static object ResourceImage(string name) => PixelScope.Properties.Resources.ResourceManager.GetObject(name);
        /// <summary>
        /// ResourceManager.GetObject gives null for a name with no resource, so these getters may
        /// return null.
        /// </summary>
        internal static object GetSlot90Image() => ResourceImage("slot90");
        internal static object GetSlot91Image() => ResourceImage("slot91");
        internal static object GetSlot92Image() => ResourceImage("slot92");
        internal static object GetSlot93Image() => ResourceImage("slot93");
        internal static object GetSlot111Image() => ResourceImage("slot111");
        internal static object GetSlot113Image() => ResourceImage("slot113");
        internal static object GetSlot114Image() => ResourceImage("slot114");
        internal static object GetSlot116Image() => ResourceImage("slot116");
        internal static object GetBlockImage() => ResourceImage("block");
        internal static object GetAuthorImage() => ResourceImage("author");

        // The language of the texts (Help menu).
        internal static string ToDisplayString(object value) => value == null ? string.Empty : value.ToString();
        internal static string GetBaseText() => Localization.CultureSettings.GetUiCultureName();
        /// <summary>
        /// Culture names are compared ordinally without regard to case, so "en-US" matches "en-us".
        /// </summary>
        internal static bool CombineText(object current, object name) => string.Equals((string)current, (string)name, StringComparison.OrdinalIgnoreCase);
        internal static void ApplyStateValue(object cultureName) => Localization.CultureSettings.ApplyCulture(cultureName);
        internal static void SaveStateValue(object cultureName) => Localization.CultureSettings.PersistCulture(cultureName);

        internal static string CombinePath(object directory, object name) => Path.Combine((string)directory, (string)name);
        internal static string GetDirectoryName(object path) => Path.GetDirectoryName((string)path);
        internal static string GetExecutablePath() => Application.ExecutablePath;
        /// <summary>
        /// Spans every monitor. X and Y are negative when a monitor sits left of or above the
        /// primary one.
        /// </summary>
        internal static Rectangle GetVirtualScreenBounds() => SystemInformation.VirtualScreen;
        internal static bool IsNullOrEmptyText(object text) => string.IsNullOrEmpty((string)text);
        internal static bool TextEquals(object a, object b, StringComparison comparison) => string.Equals((string)a, (string)b, comparison);
        internal static string GetDeviceName(object screen) => ((Screen)screen).DeviceName;
        internal static int MinOf(int a, int b) => Math.Min(a, b);
        internal static int MaxOf(int a, int b) => Math.Max(a, b);
        /// <summary>
        /// Form.Opacity clamps the value into 0.0 to 1.0.
        /// </summary>
        internal static void SetOpacity(object form, double opacity) => ((Form)form).Opacity = opacity;
        internal static double GetFormOpacity(object form) => ((Form)form).Opacity;
        internal static bool IsFormDisposed(object form) => ((Form)form).IsDisposed;
        internal static bool IsFormMinimized(object form) => ((Form)form).WindowState == FormWindowState.Minimized;
        internal static bool IsFormVisible(object form) => ((Form)form).Visible;
        internal static void SuspendFormLayout(object form) => ((Form)form).SuspendLayout();
        internal static void ResumeFormLayout(object form) => ((Form)form).ResumeLayout();
        internal static void SetFormBounds(object form, Rectangle bounds) => ((Form)form).Bounds = bounds;
        /// <summary>
        /// Reading Handle creates the window handle when none exists yet.
        /// </summary>
        internal static IntPtr GetWindowHandle(object control) => ((Control)control).Handle;
        internal static void ShowForm(object form, bool visible) => ((Form)form).Visible = visible;
        /// <summary>
        /// BeginInvoke queues the action and returns at once. It throws InvalidOperationException
        /// when the control has no handle yet.
        /// </summary>
        internal static void BeginInvokeAction(object control, Action action) => ((Control)control).BeginInvoke(action);

        // The view buttons of the bottom tool strip (one a BitmapCacheKey).
        internal static int GetButtonCount(List<ToolStripButton> list) => list.Count;
        internal static void ClearButtonList(List<ToolStripButton> list) => list.Clear();
        internal static object GetItemOwner(object item) => ((ToolStripItem)item).Owner;
        internal static ToolStripItemCollection GetStripItems(object strip) => ((ToolStrip)strip).Items;
        internal static void RemoveItem(ToolStripItemCollection items, object item) => items.Remove((ToolStripItem)item);
        internal static int IndexOfItem(ToolStripItemCollection items, object item) => items.IndexOf((ToolStripItem)item);
        internal static void InsertItem(ToolStripItemCollection items, int index, object item) => items.Insert(index, (ToolStripItem)item);
        internal static void SetItemName(object item, object name) => ((ToolStripItem)item).Name = (string)name;
        internal static void SetDisplayStyle(object item, ToolStripItemDisplayStyle style) => ((ToolStripItem)item).DisplayStyle = style;
        internal static void SetItemAutoSize(object item, bool autoSize) => ((ToolStripItem)item).AutoSize = autoSize;
        internal static void SetItemSize(object item, Size size) => ((ToolStripItem)item).Size = size;
        internal static void SetItemMargin(object item, Padding margin) => ((ToolStripItem)item).Margin = margin;
        internal static void SetItemPadding(object item, Padding padding) => ((ToolStripItem)item).Padding = padding;
        internal static void SetButtonText(object item, object text) => ((ToolStripItem)item).Text = (string)text;
        internal static void SetAccessibleName(object item, object text) => ((ToolStripItem)item).AccessibleName = (string)text;
        internal static void SetToolTipText(object item, object text) => ((ToolStripItem)item).ToolTipText = (string)text;
        internal static void SetItemTag(object item, object tag) => ((ToolStripItem)item).Tag = tag;
        internal static object GetItemTag(object item) => ((ToolStripItem)item).Tag;
        internal static void SetCheckOnClick(object button, bool checkOnClick) => ((ToolStripButton)button).CheckOnClick = checkOnClick;
        internal static void SetItemAlignment(object item, ToolStripItemAlignment alignment) => ((ToolStripItem)item).Alignment = alignment;
        internal static void SetButtonChecked(object button, bool isChecked) => ((ToolStripButton)button).Checked = isChecked;
        internal static void AddClickHandler(object item, EventHandler handler) => ((ToolStripItem)item).Click += handler;
        internal static void AddItemPaintHandler(object item, PaintEventHandler handler) => ((ToolStripItem)item).Paint += handler;
        internal static int GetToolItemWidth(object item) => ((ToolStripItem)item).Width;
        internal static int GetToolItemHeight(object item) => ((ToolStripItem)item).Height;
        internal static bool IsItemPressed(object item) => ((ToolStripItem)item).Pressed;
        internal static bool IsItemSelected(object item) => ((ToolStripItem)item).Selected;
        /// <summary>
        /// Menu items are read as such. Anything else must be a ToolStripButton.
        /// </summary>
        internal static bool IsItemChecked(object button) => button is ToolStripMenuItem item ? item.Checked : ((ToolStripButton)button).Checked;
        internal static object GetGraphics(PaintEventArgs args) => args.Graphics;
        internal static void ApplySmoothingMode(object graphics, SmoothingMode mode) => ((Graphics)graphics).SmoothingMode = mode;
        internal static void ApplyPixelOffsetMode(object graphics, PixelOffsetMode mode) => ((Graphics)graphics).PixelOffsetMode = mode;
        internal static Color RgbColor(int red, int green, int blue) => Color.FromArgb(red, green, blue);
        internal static void FillRectangle(object graphics, object brush, Rectangle bounds) => ((Graphics)graphics).FillRectangle((Brush)brush, bounds);
        internal static void DrawRectangle(object graphics, object pen, Rectangle bounds) => ((Graphics)graphics).DrawRectangle((Pen)pen, bounds);
        /// <summary>
        /// Each side moves out by dx and dy, so (10, 10, 20, 20) inflated by 2, 2 becomes (8, 8,
        /// 24, 24). Negative values shrink the rectangle.
        /// </summary>
        internal static Rectangle InflateRectangle(Rectangle bounds, int dx, int dy) => Rectangle.Inflate(bounds, dx, dy);
        internal static int Max(int a, int b) => Math.Max(a, b);
        internal static object AppendText(object builder, object text) => ((System.Text.StringBuilder)builder).Append((string)text);
        internal static object AppendCharacter(object builder, char c) => ((System.Text.StringBuilder)builder).Append(c);

        /// <summary>Width of a view button: the colour strips of the three-channel views are wider.</summary>
        internal static Size GetViewButtonSize(BitmapCacheKey kind) => kind == BitmapCacheKey.Rgb || kind == BitmapCacheKey.Bayer ? new Size(30, 20) : new Size(20, 20);

        internal static string GetViewKindName(BitmapCacheKey kind) => kind.ToString();

        /// <summary>
        /// Gives, for example, "Red - photo.png", or only the kind name without a document.
        /// </summary>
        private string GetTooltipText(ImageDockContent content, BitmapCacheKey kind) =>
            content == null ? kind.ToString() : string.Concat(kind.ToString(), " - ", content.Text);

        /// <summary>The colour a single-colour view button is filled with.</summary>
        internal static Color GetViewButtonColor(BitmapCacheKey kind)
        {
            // Plane0 shares Red's colour and Plane3 shares Blue's. Kinds not listed get a mid
            // grey.
            switch (kind)
            {
                case BitmapCacheKey.Red: return Color.FromArgb(220, 70, 70);
                case BitmapCacheKey.Green: return Color.FromArgb(70, 205, 80);
                case BitmapCacheKey.Blue: return Color.FromArgb(90, 130, 235);
                case BitmapCacheKey.Plane0: return Color.FromArgb(220, 70, 70);
                case BitmapCacheKey.Plane1: return Color.FromArgb(155, 220, 115);
                case BitmapCacheKey.Plane2: return Color.FromArgb(95, 210, 185);
                case BitmapCacheKey.Plane3: return Color.FromArgb(90, 130, 235);
                default: return Color.FromArgb(120, 120, 120);
            }
        }

        /// <summary>The gradient of a grey, alpha or heat map view button.</summary>
        internal static void FillViewButtonGradient(object graphics, Rectangle bounds, BitmapCacheKey kind)
        {
            // The heat map runs from blue to red and the other kinds from black to white, left to
            // right.
            Color start = kind == BitmapCacheKey.Heatmap ? Color.FromArgb(40, 60, 200) : Color.Black;
            Color end = kind == BitmapCacheKey.Heatmap ? Color.FromArgb(230, 60, 40) : Color.White;
            // LinearGradientBrush throws ArgumentException for bounds of zero width or height.
            using (LinearGradientBrush brush = new LinearGradientBrush(bounds, start, end, LinearGradientMode.Horizontal))
            {
                ((Graphics)graphics).FillRectangle(brush, bounds);
            }
        }

        /// <summary>The views a document offers: the channels of a colour image, the filter planes of a raw one, the comparisons of an overlay.</summary>
        private BitmapCacheKey[] GetAvailableViews(ImageDockContent content)
        {
            // No document gives an empty list, which ResolveKind turns into Rgb.
            if (content == null)
                return new BitmapCacheKey[0];
            // The checks run in this order: an overlay wins over a raw document, and a raw
            // document wins over the pixel format of its image.
            if (HasOverlay(content))
                return new[] { BitmapCacheKey.SplitLeft, BitmapCacheKey.SplitTop, BitmapCacheKey.SplitRight, BitmapCacheKey.SplitBottom, BitmapCacheKey.Difference, BitmapCacheKey.Blend };
            if (IsDocumentSelected(content))
                return new[] { BitmapCacheKey.Bayer, BitmapCacheKey.Plane0, BitmapCacheKey.Plane1, BitmapCacheKey.Plane2, BitmapCacheKey.Plane3 };
            Image image = GetDisplayedImage(content) as Image;
            // Any 8-bit indexed image counts as grey here, whatever its palette holds.
            if (image != null && (image.PixelFormat == PixelFormat.Format8bppIndexed || image.PixelFormat == PixelFormat.Format16bppGrayScale))
                return new[] { BitmapCacheKey.Grayscale, BitmapCacheKey.Heatmap };
            // Alpha is offered only for pixel formats that carry an alpha channel.
            if (image != null && Image.IsAlphaPixelFormat(image.PixelFormat))
                return new[] { BitmapCacheKey.Rgb, BitmapCacheKey.Red, BitmapCacheKey.Green, BitmapCacheKey.Blue, BitmapCacheKey.Alpha };
            return new[] { BitmapCacheKey.Rgb, BitmapCacheKey.Red, BitmapCacheKey.Green, BitmapCacheKey.Blue };
        }

        /// <summary>The view chosen for the document in its current render mode, else its first view.</summary>
        private BitmapCacheKey ResolveKind(ImageDockContent content)
        {
            if (content == null)
                return BitmapCacheKey.Rgb;
            Dictionary<Rendering4.RenderMode, BitmapCacheKey> byMode;
            BitmapCacheKey kind;
            // Lookup order: the kind stored for the document's current render profile, then the
            // last kind stored for it under any profile, then its first offered view.
            if (contentToolStateMap.TryGetValue(content, out byMode) && byMode.TryGetValue(content.Options.Profile, out kind))
                return kind;
            if (contentToolMap.TryGetValue(content, out kind))
                return kind;
            BitmapCacheKey[] kinds = GetAvailableViews(content);
            return kinds.Length == 0 ? BitmapCacheKey.Rgb : kinds[0];
        }

        private void StoreKind(ImageDockContent content, BitmapCacheKey kind)
        {
            // Both maps are written, so the kind is found under its profile and also serves as the
            // fallback for profiles that have none stored.
            contentToolMap[content] = kind;
            Dictionary<Rendering4.RenderMode, BitmapCacheKey> byMode;
            if (!contentToolStateMap.TryGetValue(content, out byMode))
            {
                byMode = new Dictionary<Rendering4.RenderMode, BitmapCacheKey>();
                contentToolStateMap[content] = byMode;
            }
            byMode[content.Options.Profile] = kind;
        }

        // What a document shows and how (the view of BitmapCacheKey).
        internal static object GetDisplayedImage(object content) => ((ImageDockContent)content).ActiveImage();
        internal static void SetDisplayedImage(object content, object image) => ((ImageDockContent)content).ActiveImage((Bitmap)image);
        internal static bool HasOverlay(object content) => ((ImageDockContent)content).HasMultipleLayers();
        internal static bool IsLayoutReady(object content) => ((ImageDockContent)content).IsReady();
        internal static bool IsPinned(object content) => ((ImageDockContent)content).IsPinned();
        internal static bool IsDisplaySuspended(object content) => ((ImageDockContent)content).IsUpdateSuspended();
        internal static bool IsSplitMode(object content) => ((ImageDockContent)content).Panel != ImageDockContent.DockPanel2.None;
        internal static void SetColorAdjustment(object content, ImageDockContent.ColorAdjustment adjustment) => ((ImageDockContent)content).SetView(adjustment, ((ImageDockContent)content).Panel);
        internal static void InvalidateContent(object content) => ((Control)content).Invalidate();
        internal static int GetDockWidth(object content) => ((ImageDockContent)content).Metrics.Width;
        internal static object GetOverlayImage(object content) => ((ImageDockContent)content).HoverImage();
        internal static object GetDifferenceImage(object content) => ((ImageDockContent)content).PressedImage();
        internal static object GetBaseImage(object content) => ((ImageDockContent)content).NormalImage();
        internal static void UpdateCompareImages(object content) => ((ImageDockContent)content).UpdateDisplay();
        internal static bool HasMetrics(object content) => ((ImageDockContent)content).IsEngaged();

        /// <summary>The views shown straight from the document's own rendering, with at most a colour adjustment.</summary>
        internal static bool IsDirectKind(BitmapCacheKey kind) =>
            kind == BitmapCacheKey.Rgb || kind == BitmapCacheKey.Grayscale || kind == BitmapCacheKey.Bayer || kind == BitmapCacheKey.Composite;

        /// <summary>The bitmap of a view, rendered once and kept per view (bitmapByKind).</summary>
        private Bitmap LoadBitmapFor(ImageDockContent content, Bitmap icon, BitmapCacheKey kind)
        {
            Bitmap bitmap;
            // The cache is keyed by kind alone, so a bitmap cached for a kind is returned whatever
            // content or icon is passed.
            if (bitmapByKind.TryGetValue(kind, out bitmap) && bitmap != null)
                return bitmap;
            bitmap = ConvertToRgb24(icon, kind);
            // A failed conversion is not cached, so the next call tries again.
            if (bitmap != null)
                bitmapByKind[kind] = bitmap;
            return bitmap;
        }

        /// <summary>Drops the cached bitmaps of the other views, keeping the one now shown.</summary>
        private void PruneBitmapCache(BitmapCacheKey kind, Bitmap keep)
        {
            // Keys are gathered first, because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            List<BitmapCacheKey> stale = new List<BitmapCacheKey>();
            foreach (KeyValuePair<BitmapCacheKey, Bitmap> entry in bitmapByKind)
            {
                // Entries holding the kept bitmap itself stay, even under another kind.
                if (entry.Key != kind && entry.Value != keep)
                    stale.Add(entry.Key);
            }
            foreach (BitmapCacheKey key in stale)
            {
                Bitmap bitmap = bitmapByKind[key];
                bitmapByKind.Remove(key);
                // cachedSlot105 and cachedBitmap are taken out of the cache but not disposed,
                // since those fields still hold them.
                if (bitmap != null && (object)bitmap != cachedSlot105 && (object)bitmap != cachedBitmap)
                    bitmap.Dispose();
            }
        }

        // Moving the borderless window by its menu strip, and the trace of it.
        internal static DateTime CurrentTime() => DateTime.Now;
        internal static string NewLineText() => Environment.NewLine;
        internal static string GetApplicationPath() => Application.ExecutablePath;
        internal static string GetParentDirectory(object path) => Path.GetDirectoryName((string)path);
        internal static string CombinePaths(object directory, object name) => Path.Combine((string)directory, (string)name);
        /// <summary>
        /// Creates the file when it is missing. The directory has to exist already.
        /// </summary>
        internal static void AppendAllText(object path, object text) => File.AppendAllText((string)path, (string)text);
        internal static string ConcatParts(string[] parts) => string.Concat(parts);
        internal static Point GetEventLocation(MouseEventArgs args) => args.Location;
        internal static MouseButtons GetEventButton(MouseEventArgs args) => args.Button;
        internal static int GetClickCount(MouseEventArgs args) => args.Clicks;
        internal static int GetEventX(MouseEventArgs args) => args.X;
        internal static int GetEventY(MouseEventArgs args) => args.Y;
        internal static string ReadControlName(object control) => ((Control)control).Name;
        internal static void ActivateForm(object form) => ((Form)form).Activate();
        internal static Point ScreenToClientPoint(object control, Point point) => ((Control)control).PointToClient(point);
        internal static Point ToClientPoint(object control, Point point) => ((Control)control).PointToClient(point);
        internal static void UpdateControlNow(object control) => ((Control)control).Update();
        internal static object GetStripItemAt(object strip, Point point) => ((ToolStrip)strip).GetItemAt(point);
        internal static bool IsControlShown(object control) => ((Control)control).Visible;
        internal static object ScreenFromPoint(Point point) => Screen.FromPoint(point);
        internal static Rectangle GetClientArea(object control) => ((Control)control).ClientRectangle;
        /// <summary>
        /// Reads the button state at the moment of the call, not as of a mouse event.
        /// </summary>
        internal static bool IsLeftMouseButtonDown() => (Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left;
        internal static void SetInterval(object timer, int interval) => ((Timer)timer).Interval = interval;
        internal static void AddTickHandler(object timer, EventHandler handler) => ((Timer)timer).Tick += handler;
        internal static void StartTicking(object timer) => ((Timer)timer).Start();
        internal static void StopTicking(object timer) => ((Timer)timer).Stop();
        internal static bool HasBeenDisposed(object control) => ((Control)control).IsDisposed;
        internal static bool HasHandle(object control) => ((Control)control).IsHandleCreated;
        internal static Point GetMousePosition() => Control.MousePosition;
        internal static IntPtr GetHandle(object control) => ((Control)control).Handle;
        /// <summary>
        /// Hex digits are upper case with no padding, so a handle of 6699 gives "0x1A2B".
        /// </summary>
        internal static string DescribeWindow(IntPtr handle) => "0x" + handle.ToInt64().ToString("X");

        private void SetStripToolTip(Control control, string text)
        {
            // Without an OverflowItem nothing happens.
            if (OverflowItem != null)
                OverflowItem.SetToolTip(control, text);
        }

        internal static bool IsObjectDisposed(object control) => ((Control)control).IsDisposed;
        internal static bool IsFormDisposing(object form) => ((Form)form).Disposing;
        internal static void ShowForm(object form) => ((Form)form).Show();
        /// <summary>
        /// The fallback is used only when ActiveContent is null.
        /// </summary>
        internal static object GetActiveContent(object dockPanel) => (object)((DockPanel)dockPanel).ActiveContent ?? MonoActiveDocument(dockPanel);

        // Under Mono the docking library tracks no focus: ActiveContent stays null and ActiveDocument keeps the first
        // document, so the content shown in the document pane stands in for both there.
        internal static readonly bool IsRunningOnMono = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// IsRunningOnMono comes from Type.GetType, which gives null for a type that does not
        /// exist, so outside Mono this yields null. A disposing or disposed document is never
        /// returned.
        /// </summary>
        internal static object MonoActiveDocument(object dockPanel) =>
            IsRunningOnMono && ((DockPanel)dockPanel).ActiveDocumentPane?.ActiveContent is DockContent document
                && !document.Disposing && !document.IsDisposed ? document : null;
        internal static string GetTypeName(Type type) => type.Name;
        internal static Type GetExceptionType(object exception) => exception.GetType();
        internal static string GetExceptionMessage(object exception) => ((Exception)exception).Message;
        internal static void SetDock(object control, DockStyle dock) => ((Control)control).Dock = dock;
        internal static Control.ControlCollection GetControls(object control) => ((Control)control).Controls;
        internal static void SetShowInTaskbar(object form, bool value) => ((Form)form).ShowInTaskbar = value;
        internal static void SetTimerInterval(object timer, int interval) => ((Timer)timer).Interval = interval;
        internal static void AddTimerTick(object timer, EventHandler handler) => ((Timer)timer).Tick += handler;
        internal static void SetItemEnabled(object item, bool enabled) => ((ToolStripItem)item).Enabled = enabled;
        internal static void SetItemChecked(object item, bool isChecked)
        {
            if (item is ToolStripMenuItem menuItem)
                menuItem.Checked = isChecked;
            else
                ((ToolStripButton)item).Checked = isChecked;
        }
        internal static void InvalidateItem(object item) => ((ToolStripItem)item).Invalidate();
        internal static void SetItemImage(object item, object image) => ((ToolStripItem)item).Image = (Image)image;
        internal static bool IsItemEnabled(object item) => ((ToolStripItem)item).Enabled;

        // The status pane (ToolDockContent) shows the details of the current image (FileDetailsForm).
        internal static void AttachElement(object form, object content) => ((FileTools.FileDetailsForm)form).UpdateFileDetails((ImageDockContent)content);
        internal static void ClearStatus(object pane) => ((Control)((App.Docking.ToolDockContent)pane).Body).Controls.Clear();
        internal static void RefreshStatus(object pane) => ((Control)pane).Refresh();
        internal static bool IsDocument(object content) => ((DockContent)content).DockState == DockState.Document;
        /// <summary>
        /// True only for content that sits in a dock panel and is not floating.
        /// </summary>
        internal static bool IsEmbedded(object content) => ((DockContent)content).DockPanel != null && !((DockContent)content).IsFloat;
        internal static object GetImageSource(object content) => ((ImageDockContent)content).SourceImage;
        internal static bool CanFitPage(object content) => ((ImageDockContent)content).ActiveImage() != null;
        internal static bool CanRotate(object content) => ((ImageDockContent)content).ActiveImage() != null;

        /// <summary>The pane selected before the given one, in the order they were last selected.</summary>
        private ImageDockContent FindPreviousPane(ImageDockContent content)
        {
            // An index of 0, or -1 for a pane not in the list, gives null.
            int index = DockPanes.IndexOf(content);
            return index > 0 ? DockPanes[index - 1] : null;
        }

        // Documents as the compare windows and the raw tools read them.
        internal static object GetDocumentBitmap(object document) => ((ImageDockContent)document).LoadBitmap(true);
        internal static string GetDocumentName(object document) => ((Control)document).Text;
        internal static void ReleaseBitmap(object bitmap) => ((IDisposable)bitmap).Dispose();
        internal static bool IsRawDocument(object document) => ((ImageDockContent)document).IsSelected();
        internal static bool IsFrameDocument(object document) => ((ImageDockContent)document).HasFrame();
        internal static object GetPlainBitmap(object document) => ((ImageDockContent)document).GetBitmap();
        internal static object GetClip(object document) => ((ImageDockContent)document).Frame();
        internal static hp.ImageKind GetImageKind(object clip) => ((Animation.AnimationClip)clip).Kind;
        internal static int GetFrameCount(object clip) => ((Animation.AnimationClip)clip).FrameCount;
        internal static Rendering5.MatchMode GetMatchMode(object clip) => ((Animation.AnimationClip)clip).GetSheet();
        internal static object GetPatternNames(object clip) => ((Animation.AnimationClip)clip).GetTags();
        /// <summary>
        /// Array.Clone is shallow, so reference elements are shared with the source array.
        /// </summary>
        internal static object CloneArray(object array) => ((Array)array).Clone();
        /// <summary>
        /// A value that is not a string counts as empty here and as unsupported in IsSupported, so
        /// each is the exact negation of the other.
        /// </summary>
        internal static bool IsEmptyValue(object value) => string.IsNullOrEmpty(value as string);
        internal static bool IsSupported(object value) => !string.IsNullOrEmpty(value as string);
        internal static bool HasSource(object source) => source != null;
        internal static string LoadString(int id) => ResourceStrings.GetString(id);
        internal static string ConcatAll(string[] parts) => string.Concat(parts);
        internal static DialogResult ShowModal(object form) => ((Form)form).ShowDialog();
        internal static gq.BitmapSource GetBitmapSource(object document) => Factories.AdapterFactory.Create(document);
        internal static object GetPixels(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).GetSamples();
        internal static int GetWidth(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).Width;
        internal static int GetHeight(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).Height;
        internal static int GetBayerPattern(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).GetStorageFormat();
        internal static int GetBitDepth(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).BitDepth;
        internal static double Power(double x, double y) => Math.Pow(x, y);
        /// <summary>
        /// The value is clamped to 0 to maximum. LimitTo(255, 300) gives 255 and LimitTo(255, -5)
        /// gives 0. With a negative maximum the result is always that maximum.
        /// </summary>
        internal static double LimitTo(double maximum, double value) => Math.Min(maximum, Math.Max(0d, value));
        internal static PixelFormat GetPixelFormat(object image) => ((Image)image).PixelFormat;

        /// <summary>The gains are usable when each lies above 0 and at most 16 times unity (1024).</summary>
        internal static int ValidateGains(CodeEntryDialog dialog) =>
            dialog.value1 > 0 && dialog.value2 > 0 && dialog.value3 > 0 && dialog.value4 > 0
            && dialog.value1 <= 16384 && dialog.value2 <= 16384 && dialog.value3 <= 16384 && dialog.value4 <= 16384 ? 0 : -1;

        /// <summary>The black levels entered as text are whole numbers of at least 0.</summary>
        internal static int ValidateLevels(CodeEntryDialog dialog)
        {
            // Commas, semicolons and spaces all separate entries, and empty entries are dropped,
            // so "0, 64;;128" yields 0, 64 and 128. Text with no entries passes.
            foreach (string part in dialog.Levels.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int level;
                // int.TryParse allows a leading sign and surrounding white space, so "+5" passes
                // while "5.0" fails.
                if (!int.TryParse(part, out level) || level < 0)
                    return -1;
            }
            return 0;
        }

        /// <summary>Writes the new raw samples (16-bit, low byte first) back to the raw document and reloads it.</summary>
        private void ApplyRawData(string command, byte[] output)
        {
            ImageDockContent document = GetActiveDocument(dockPanel) as ImageDockContent;
            // Without an active image document nothing is written.
            if (document == null)
                return;
            // The buffer goes in before the reload, so ReloadImage reads the new samples.
            document.SetBuffer(output, 0);
            document.ReloadImage();
        }

        /// <summary>Turns the document's image into an 8-bit indexed image of its grey levels.</summary>
        private static void ConvertToIndexed(ImageDockContent document)
        {
            Bitmap source = document.ActiveImage();
            if (source == null)
                return;
            Bitmap indexed = new Bitmap(source.Width, source.Height, PixelFormat.Format8bppIndexed);
            // Palette returns a copy, so the entries are filled on that copy and the whole palette
            // is assigned back.
            ColorPalette palette = indexed.Palette;
            // Entry i is the grey (i, i, i), so each byte value stands for its own grey level.
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            indexed.Palette = palette;
            BitmapData data = indexed.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                // The row buffer spans the full stride. The padding bytes past the width stay zero
                // and are copied with each row.
                byte[] row = new byte[data.Stride];
                for (int y = 0; y < source.Height; y++)
                {
                    for (int x = 0; x < source.Width; x++)
                    {
                        Color c = source.GetPixel(x, y);
                        // The weights add up to 1000, so pure white stays 255. (200, 100, 50)
                        // gives (59800 + 58700 + 5700) / 1000 = 124.
                        row[x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
                    // Scan0 plus y times the stride addresses row y of the locked data.
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                }
            }
            finally
            {
                // Unlocked in finally, so a throwing GetPixel still releases the lock.
                indexed.UnlockBits(data);
            }
            document.ActiveImage(indexed);
            document.Invalidate();
        }

        internal static string DecodeString(int id) => ResourceStrings.GetString(id);
        /// <summary>
        /// Null when the variable is not set.
        /// </summary>
        internal static string ReadSetting(object name) => Environment.GetEnvironmentVariable((string)name);
        internal static string Concat(string[] parts) => string.Concat(parts);
        internal static bool ShouldTrace(object element) => element != null;
        internal static bool HasFocus(object control) => ((Control)control).ContainsFocus;
        internal static Size GetElementSize(object control) => ((Control)control).Size;
        internal static string GetKindName(object element) => element.GetType().Name;
        internal static void FocusElement(object control) => ((Control)control).Focus();
        internal static void PrepareActivation(object content) => ((DockContent)content).Activate();
        private bool IsInputCaptured() => Capture;
        /// <summary>
        /// FromHandle gives null when no control owns the handle. FromChildHandle also walks up the
        /// parent windows until it finds a control.
        /// </summary>
        internal static object ControlFromHandle(IntPtr handle) => Control.FromHandle(handle);
        internal static object ControlFromChildHandle(IntPtr handle) => Control.FromChildHandle(handle);
        internal static object GetParent(object control) => ((Control)control).Parent;

        // The playback keys: a clip plays or steps, a document of several images browses.
        internal static bool IsPlayable(ImageDockContent element) => new Playback.FramePlayer(element).IsAnimated();
        // A document browses the frames of its player (RequestNext, RequestPrevious, Prepare, RequestLast, Refresh);
        // a navigation record is browsable when it offers the frame buttons.
        internal static bool IsBrowsable(object element) => element is App.Media2.OptionSet options ? options.IsOptionA()
            : ((ImageDockContent)element).Frame() is Animation.AnimationClip clip && clip.FrameCount > 1;

        internal static void TogglePlayback(Playback.FramePlayer player) => player.Pause();
        internal static void StepBackward(Playback.FramePlayer player) => player.Rewind();
        internal static void StepForward(Playback.FramePlayer player) => player.Stop();
        internal static void GoToFirstFrame(Playback.FramePlayer player) => player.Play();
        internal static void GoToLastFrame(Playback.FramePlayer player) => player.Complete();
        internal static void ActivateImage(ImageDockContent element) => element.Refresh();
        internal static void ShowPreviousImage(ImageDockContent element) => element.RequestPrevious();
        internal static void ShowNextImage(ImageDockContent element) => element.RequestNext();
        internal static void ShowFirstImage(ImageDockContent element) => element.Prepare();
        internal static void ShowLastImage(ImageDockContent element) => element.RequestLast();

        internal static bool IsContentSelected(object content) => ((ImageDockContent)content).IsSelected();
        internal static string FormatArray(object format, object[] args) => string.Format((string)format, args);
        internal static string FormatText(object format, object value) => string.Format((string)format, value);
        internal static string FormatValue(object format, object value) => string.Format((string)format, value);
        internal static string FormatValues(object format, object first, object second) => string.Format((string)format, first, second);
        internal static string FormatValues(object format, object first, object second, object third) => string.Format((string)format, first, second, third);
        internal static object GetPixelData(object buffer) => ((App.Reporting2.ImageBuffer)buffer).GetPixelData();
        internal static string ToDisplayText(object value) => value == null ? string.Empty : value.ToString();
        internal static object GetResultReport(object result) => ((global::Imaging3.BitmapConverter.BitmapResult)result).BuildReport();
        internal static int GetCropValue(FilterPanel.DecodeRequest request) => request.CropY;
        internal static object ToArrayObject(List<string> list) => list.ToArray();
        /// <summary>
        /// Stop before Start restarts the countdown, so the next Tick comes a full Interval later.
        /// </summary>
        internal static void RestartTimer(object timer)
        {
            ((Timer)timer).Stop();
            ((Timer)timer).Start();
        }
        internal static void SetLabelText(object item, object text) => ((ToolStripItem)item).Text = (string)text;
        internal static string ConcatText(object a, object b, object c, object d) => string.Concat((string)a, (string)b, (string)c, (string)d);
        internal static void SetControlTextItem(object item, object text) => ((ToolStripItem)item).Text = (string)text;
        internal static void SetToolStripItemVisible(object item, bool visible) => ((ToolStripItem)item).Visible = visible;
        internal static void UpdateControl(object control) => ((Control)control).Update();
        internal static void PerformControlLayout(object control) => ((Control)control).PerformLayout();
        internal static bool IsContentFloating(object content) => ((DockContent)content).IsFloat;

        /// <summary>The layout a raw document is shown with: fitted to its pane.</summary>
        internal static object ComputeLayout(object document) => ((ImageDockContent)document).GetScale();
        /// <summary>
        /// The scale arrives boxed as a double and is unboxed before narrowing. A boxed float would
        /// throw InvalidCastException here.
        /// </summary>
        internal static void ApplyLayout(object document, object scale) => ((ImageDockContent)document).Scale = (float)(double)scale;

        // A new current document reaches the side panes.
        internal static void AddContentToCollection(object histogram, object content) => ((App.Docking2.HistogramPanel)histogram).SetActiveElement((ImageDockContent)content);
        /// <summary>the tool pane (pane) shows the details of the document</summary>
        private void AddContentToContainer(object pane, object content) => ShowCurrentImage((ImageDockContent)content);
        internal static void AttachHostContent(object panel, object content) => ((global::Docking.Views.DocumentPanel)panel).UpdateItem((ImageDockContent)content);

        // Start-up of the type and the strings, images and messages of the window's self-test.
        internal static void InitializeRuntime() => Diagnostics2.Bootstrapper.EnsureInitialized();
        internal static string GetText(int id) => ResourceStrings.GetString(id);
        internal static string GetText(object control) => ((Control)control).Text;
        /// <summary>the full path of a settings or data file of that name in the per-user data folder</summary>
        internal static string ResolveValue(object text) => (string)AppStorage.StorageLocator.GetStoragePath(text);
        internal static Image GetCursorBrush() => RenderIcon(IconKind.Close);
        internal static Image GetHighlightBrush() => RenderIcon(IconKind.FullScreen);
        internal static Image GetOverlayFont() => RenderIcon(IconKind.Restore);
        internal static Image GetBorderPen() => RenderIcon(IconKind.Back);
        internal static Image GetFillBrush() => RenderIcon(IconKind.Settings);
        internal static Image GetLogoImage() => LoadDefaultIcon();
        internal static string NormalizeText(object text) => ((string)text).Trim();
        internal static string ToLowerText(object text) => ((string)text).ToLowerInvariant();
        internal static string ToUpperText(object text) => ((string)text).ToUpperInvariant();
        internal static string GetSuffix(object path) => Path.GetExtension((string)path);
        /// <summary>
        /// Only invariant digits are read. A null throws ArgumentNullException, and "1,000" throws
        /// FormatException.
        /// </summary>
        internal static int ParseInt(object text) => int.Parse((string)text, System.Globalization.CultureInfo.InvariantCulture);
        internal static FilterPanel.BayerPattern CreatePattern(int bitDepth) => FilterPanel.ToDepthClass(bitDepth);
        /// <summary>
        /// The largest sample of the bit depth, so 12 bits give 4095 and 16 bits give 65535.
        /// </summary>
        internal static int ReadPixel(FilterPanel.BayerPattern depthClass, int bitDepth) => (1 << bitDepth) - 1;
        /// <summary>
        /// Valid black levels run from 0 to one below 2 to the power of the depth, so 0 to 4095 for
        /// 12 bits.
        /// </summary>
        internal static bool HasSample(FilterPanel.DecodeRequest request, int bitDepth) => request.BlackLevel >= 0 && request.BlackLevel < (1 << bitDepth);
        /// <summary>
        /// Case is ignored, and the comparison is ordinal.
        /// </summary>
        internal static bool ContainsText(object text, object part) => ((string)text).IndexOf((string)part, StringComparison.OrdinalIgnoreCase) >= 0;
        internal static bool IsShown(object control) => ((Control)control).Visible;
        internal static void ActivateWindow(object form) => ((Form)form).Activate();
        private bool IsCaptureMode() => captureActive;
        internal static void RunOnUiThread(object control, Action action) => ((Control)control).BeginInvoke(action);
        internal static void ApplyThemeTo(object form) => ((MainForm)form).ApplyColorsToControls();
        internal static void DisposeTimer(object timer) => ((IDisposable)timer).Dispose();
        internal static string GetCaption(object content) => ((DockContent)content).TabText;
        internal static DockState GetPageState(object content) => ((DockContent)content).DockState;
        internal static string DescribeObject(object content) => ((Control)content).Name;
        internal static void SendKeysWait(object keys) => SendKeys.SendWait((string)keys);
        internal static void ShowPage(object content) => ((DockContent)content).Show();
        internal static void ActivatePage(object content) => ((DockContent)content).Activate();
        internal static void FocusPage(object content) => ((Control)content).Focus();

        /// <summary>Orders file names as people read them: digit runs by their value.</summary>
        private static int CompareNames(string left, string right) => CompareEntries(left, right);

        // The overlay shown while the window changes state (OverlayWindow).
        private string ResolveString(int id) => ResourceStrings.GetString(id);

        /// <summary>The snapshot of a pane kept from before, taken out of the list of closed records.</summary>
        private DockRecord FindSnapshot(IntPtr handle)
        {
            // Only the first record with that handle is taken, and it leaves the list, so a second
            // lookup for the same handle gives null.
            for (int i = 0; i < closedRecords.Count; i++)
            {
                if (closedRecords[i].Handle == handle)
                {
                    DockRecord record = closedRecords[i];
                    closedRecords.RemoveAt(i);
                    return record;
                }
            }
            return null;
        }

        private Bitmap CaptureControlImage(Control control)
        {
            // The Bitmap constructor throws ArgumentException for a zero width or height, so such
            // controls give null instead. The caller owns the bitmap returned.
            if (control.Width <= 0 || control.Height <= 0)
                return null;
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        /// <summary>Takes the snapshots of the panes beside the active document for the new picture.</summary>
        private void CaptureDockPanes(Bitmap capture) => UpdateOverlayLayout();

        /// <summary>Draws the picture of the window, then the pane snapshots beside the active document.</summary>
        private void PaintContent(object sender, PaintEventArgs e)
        {
            // Nothing is drawn until the window picture exists.
            if (cachedSlot4 == null)
                return;
            Rectangle area = new Rectangle(Point.Empty, cachedSlot4.Size);
            if (cachedSlot5 != null)
                ArrangeItems(e.Graphics, cachedSlot4, cachedSlot5, area, new Rectangle(Point.Empty, activeContent2.Size));
            else
                e.Graphics.DrawImage(cachedSlot4, area);
            // Snapshots are drawn after the picture, so they cover it where they overlap. Each one
            // draws its Bounds part into WorkArea in pixels, and records without an image are
            // skipped.
            foreach (DockRecord record in dockRecords)
            {
                if (record.Owner != null)
                    e.Graphics.DrawImage(record.Owner, record.WorkArea, record.Bounds, GraphicsUnit.Pixel);
            }
        }

        /// <summary>A hidden overlay lets go of its picture.</summary>
        private void UpdateActiveState(object sender, EventArgs e)
        {
            if (activeContent2 != null && !activeContent2.Visible && cachedSlot4 != null)
                ReleaseBitmaps();
        }

        // Opening a sequence of raw frames through the image options dialog (App.Imaging5.ImageHeader).
        internal static object CopyArray(object array) => ((Array)array).Clone();
        internal static string GetFileExtension(object path) => Path.GetExtension((string)path);
        internal static int GetHeaderWidth(object header) => ((App.Imaging5.ImageHeader)header).Width;
        internal static int GetHeaderHeight(object header) => ((App.Imaging5.ImageHeader)header).Height;
        internal static string GetHeaderCompression(object header) => ((App.Imaging5.ImageHeader)header).GetCompression();
        internal static int GetHeaderBitDepth(object header) => ((App.Imaging5.ImageHeader)header).BitDepth;
        internal static int GetHeaderStride(object header) => ((App.Imaging5.ImageHeader)header).Stride;
        internal static bool IsHeaderPlanar(object header) => ((App.Imaging5.ImageHeader)header).Planar;
        internal static long GetHeaderDataSize(object header) => ((App.Imaging5.ImageHeader)header).GetDataSize();
        internal static Rendering5.MatchMode GetDialogPalette(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).GetPalette();
        internal static int GetDialogScale(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).GetScale();
        internal static bool GetDialogRepeat(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).Repeat;
        internal static int GetDialogWidth(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).GetWidth();
        internal static int GetDialogHeight(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).GetHeight();
        internal static int GetDialogBitDepth(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).BitDepth;
        internal static string GetDialogFormat(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).GetFormat();
        internal static int GetDialogStride(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).Stride;
        internal static bool IsDialogPlanar(object dialog) => ((ImageDialogs.ImageOptionsDialog)dialog).Planar;
        /// <summary>
        /// Only the first file's name is used, so the array must not be empty. "f001.raw" with 120
        /// frames gives "f001.raw (120)".
        /// </summary>
        internal static string GetSequenceTitle(string[] files, Rendering5.MatchMode mode, int frameCount) =>
            string.Concat(Path.GetFileName(files[0]), " (", frameCount.ToString(), ")");
        internal static void AttachPlayer(object content, object player) => ((ImageDockContent)content).Attach((Rendering2.AnimationPlayer)player);
        internal static void SeekToNow(object player) => ((Rendering2.AnimationPlayer)player).SeekToNow();
        /// <summary>
        /// An invalid pattern throws ArgumentException. No match gives a Match whose Success is
        /// false, never null.
        /// </summary>
        internal static object MatchRegex(object text, object pattern) => System.Text.RegularExpressions.Regex.Match((string)text, (string)pattern);
        internal static bool IsMatchSuccess(object match) => ((System.Text.RegularExpressions.Match)match).Success;
        internal static object GetMatchGroups(object match) => ((System.Text.RegularExpressions.Match)match).Groups;
        /// <summary>
        /// Group 0 is the whole match, and the numbered groups follow.
        /// </summary>
        internal static object GetGroup(object groups, int index) => ((System.Text.RegularExpressions.GroupCollection)groups)[index];
        internal static object GetGroupValue(object group) => ((System.Text.RegularExpressions.Group)group).Value;

        // Following the panes and floating windows of the dock panel.

        internal static bool IsControlVisible(object control) => ((Control)control).Visible;
        internal static int GetControlWidth(object control) => ((Control)control).Width;
        internal static object GetActiveAutoHideContent(object dockPanel) => ((DockPanel)dockPanel).ActiveAutoHideContent;
        internal static Rectangle GetClientBounds(object control) => ((Control)control).ClientRectangle;
        internal static Rectangle ToScreenBounds(object control, Rectangle bounds) => ((Control)control).RectangleToScreen(bounds);
        internal static Rectangle ToClientBounds(object control, Rectangle bounds) => ((Control)control).RectangleToClient(bounds);
        internal static bool BoundsMatch(Rectangle a, Rectangle b) => a == b;
        /// <summary>
        /// Union does not skip empty rectangles, so combining with Rectangle.Empty stretches the
        /// result to the origin.
        /// </summary>
        internal static Rectangle CombineBounds(Rectangle a, Rectangle b) => Rectangle.Union(a, b);
        internal static void InvalidateControl(object control, bool children) => ((Control)control).Invalidate(children);
        internal static void InvalidateRegion(object control, Rectangle area, bool children) => ((Control)control).Invalidate(area, children);
        /// <summary>
        /// True from the start of disposal on, not only once disposal has finished.
        /// </summary>
        internal static bool IsShuttingDown(object form) => ((Form)form).Disposing || ((Form)form).IsDisposed;
        internal static void PostAction(object control, Action action) => ((Control)control).BeginInvoke(action);
        internal static bool PropertyEquals(System.Reflection.PropertyInfo a, System.Reflection.PropertyInfo b) => a == b;
        /// <summary>
        /// index is null for a property without parameters.
        /// </summary>
        internal static object GetPropertyValue(System.Reflection.PropertyInfo property, object target, object[] index) => property.GetValue(target, index);
        internal static void DetachContentHandler(object content, EventHandler handler) => ((DockContent)content).DockStateChanged -= handler;
        internal static void DetachReleaseHandler(object component, EventHandler handler) => ((System.ComponentModel.Component)component).Disposed -= handler;
        internal static void AttachReleaseHandler(object component, EventHandler handler) => ((System.ComponentModel.Component)component).Disposed += handler;
        internal static void AttachActivatedHandler(object form, EventHandler handler) => ((Form)form).Activated += handler;
        internal static void DetachActivatedHandler(object form, EventHandler handler) => ((Form)form).Activated -= handler;
        internal static void AttachDeactivateHandler(object form, EventHandler handler) => ((Form)form).Deactivate += handler;
        internal static void DetachDeactivateHandler(object form, EventHandler handler) => ((Form)form).Deactivate -= handler;
        internal static DockState GetDockState(object content) => ((DockContent)content).DockState;
        internal static object GetContentPane(object content) => ((DockContent)content).Pane;
        internal static object GetFloatWindow(object pane) => ((DockPane)pane).FloatWindow;
        internal static void SetControlVisible(object item, bool visible)
        {
            // Tool strip items and controls both carry Visible but share no base type for it,
            // hence the two branches.
            if (item is ToolStripItem toolItem)
                toolItem.Visible = visible;
            else
                ((Control)item).Visible = visible;
        }
        /// <summary>
        /// Gives the screen holding the largest part of the control, or the nearest screen when the
        /// control lies on none.
        /// </summary>
        internal static object ScreenFromControl(object control) => Screen.FromControl((Control)control);
        internal static Size GetFrameBorderSize() => SystemInformation.FrameBorderSize;
        internal static void ResizePane(object content, int size) => ((DockContent)content).AutoHidePortion = size;

        // The start-up arguments and the trace of a layout run.
        internal static bool IsEmptyEntry(object entry) => string.IsNullOrWhiteSpace((string)entry);
        /// <summary>
        /// A path counts when it names an existing file or folder. File.Exists gives false, not an
        /// error, for paths it cannot check.
        /// </summary>
        internal static bool IsExistingEntry(object entry) => File.Exists((string)entry) || Directory.Exists((string)entry);
        internal static string GetEntryName(object entry) => Path.GetExtension((string)entry);
        /// <summary>
        /// "-" also matches "--", so code that tells the two apart has to test IsFlagKeyword first.
        /// </summary>
        internal static bool IsFlagSyntax(object value) => ((string)value).StartsWith("-", StringComparison.Ordinal);
        internal static bool IsFlagAlias(object value) => ((string)value).StartsWith("/", StringComparison.Ordinal);
        internal static bool IsFlagKeyword(object value) => ((string)value).StartsWith("--", StringComparison.Ordinal);
        /// <summary>
        /// GetEntryAssembly is null when the process did not start from a managed entry point, and
        /// this assembly is used then.
        /// </summary>
        internal static System.Reflection.Assembly GetEntryAssembly() => System.Reflection.Assembly.GetEntryAssembly() ?? typeof(MainForm).Assembly;
        internal static string GetAssemblyDirectory(System.Reflection.Assembly assembly) => Path.GetDirectoryName(assembly.Location);
        internal static void AppendLogText(object path, object text) => File.AppendAllText((string)path, (string)text);
        /// <summary>
        /// ExitCode takes effect only when the process ends on its own. ExitProcess ends it at once
        /// with the code.
        /// </summary>
        internal static void SetExitCode(int code) => Environment.ExitCode = code;
        internal static void ExitProcess(int code) => Environment.Exit(code);
        /// <summary>
        /// Invoke blocks until the method has run on the control's thread. Called on that thread,
        /// it runs directly.
        /// </summary>
        internal static void InvokeOnControl(object control, MethodInvoker method) => ((Control)control).Invoke(method);
        internal static void ConfigureContent(object content) => ((ImageDockContent)content).Prepare();
        internal static string GetContentSource(object content) => ((ImageDockContent)content).FilePath;
        internal static string GetCaptionText(object content) => ((Control)content).Text;
        internal static void FinishLoading() => Application.DoEvents();
        internal static void ApplyAction(object content, fa.ActionKind action) => ((ImageDockContent)content).HandleChange(action);

        internal static DockContentCollection GetContents(object dockPanel) => ((DockPanel)dockPanel).Contents;
        internal static int GetCount(DockContentCollection contents) => contents.Count;
        internal static object GetItem(DockContentCollection contents, int index) => contents[index];
        internal static void CloseContent(object content) => ((DockContent)content).Close();
        internal static void ClearItems(List<ImageDockContent> list) => list.Clear();

        /// <summary>Ctrl+O: the chosen files open as the files given to the window do.</summary>
        private void ImportFiles()
        {
            // Set before every showing, so the dialog always allows several files. Cancel opens
            // nothing.
            cachedSlot8.Multiselect = true;
            if (cachedSlot8.ShowDialog(this) == DialogResult.OK)
                ProcessFiles(cachedSlot8.FileNames);
        }

        internal static object GetCursorTarget(object item) => ((ToolStripItem)item).Owner;
        internal static object GetDefaultCursor() => Cursors.Default;
        internal static void SetLabelLink(object label, bool isLink) => ((ToolStripLabel)label).IsLink = isLink;
        internal static string GetItemText(object item) => ((ToolStripItem)item).Text;
        internal static bool DirectoryExists(object path) => Directory.Exists((string)path);
        internal static bool UsesRecord(object content) => ((ImageDockContent)content).IsEngaged();
        internal static object GetAnimation(object content) => ((ImageDockContent)content).Frame();
        /// <summary>
        /// Only clips of kind Animated can play.
        /// </summary>
        internal static bool CanAnimate(object clip) => ((Animation.AnimationClip)clip).Kind == hp.ImageKind.Animated;
        internal static bool IsAnimationPaused(object clip) => ((Animation.AnimationClip)clip).IsPaused();
        internal static object GetViewer(object content) => ((ImageDockContent)content).PreviewOwner;
        internal static bool HasOptions(object content) => ((ImageDockContent)content).IsSelected();

        // Documents named, picked and saved with the window.
        private void SetDocumentName(ImageDockContent document, string name)
        {
            // Both are set, so the window caption and the tab agree.
            document.Text = name;
            document.TabText = name;
        }

        /// <summary>A name fit for a document title: the characters a file name cannot hold are dropped.</summary>
        private string NormalizeDocumentName(string name)
        {
            // "a:b?.png" becomes "ab.png". The trim comes last, so spaces left at the ends by the
            // removal go too. The result may have no characters left.
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), string.Empty);
            return name.Trim();
        }

        private Bitmap GetContentImage(ImageDockContent content) => content.ActiveImage();
        private void SetPickerTitle(SelectionDialogs.ItemPickerForm picker, string caption) => picker.HeaderText = caption;
        private void SetPickerItems(SelectionDialogs.ItemPickerForm picker, System.Collections.ArrayList names) => picker.Items = names;
        private void CommitSession(object panel) => ((FilterPanel)panel).LoadSettings();
        private void CommitRecord(object panel) => ((AnimatedImagePanel)panel).CommitInputs();
        private Rectangle GetFormBounds(object form) => ((Form)form).Bounds;
        private void SaveSettings(object settings, object path) => ((WindowSettings)settings).Save((string)path);
        private void SaveDockLayout(object dockPanel, object path) => ((DockPanel)dockPanel).SaveAsXml((string)path);

        // What the histogram pane and the status pane keep between sessions.
        private int ReadMaxRetries(object pane) => ((App.Docking2.HistogramPanel)pane).RedValue;
        private int ReadBaseDelay(object pane) => ((App.Docking2.HistogramPanel)pane).GreenValue;
        private int ReadSecondaryDelay(object pane) => ((App.Docking2.HistogramPanel)pane).BlueValue;
        private int ReadTertiaryDelay(object pane) => ((App.Docking2.HistogramPanel)pane).AlphaValue;
        private double ReadAspectRatio(object pane) => ((App.Docking2.HistogramPanel)pane).Scale;
        private bool ReadIsEnhanced(object pane) => ((App.Docking2.HistogramPanel)pane).IsReadOnly;
        private string ReadCaptionText(object pane) => ((App.Docking2.HistogramPanel)pane).FirstText;
        private string ReadHeaderText(object pane) => ((App.Docking2.HistogramPanel)pane).ThirdText;
        private string ReadFooterText(object pane) => ((ImageViewer3.PreviewDockContent)pane).PrimaryState;
        private string ReadPrefixText(object pane) => ((ImageViewer3.PreviewDockContent)pane).SecondaryState;

        // Documents opened from a stack of files (MainForm.FileStackOpening).
        internal static object GetContentFrameSource(object content) => ((ImageDockContent)content).FrameSource;
        internal static string GetContentText(object content) => ((Control)content).Text;
        internal static object GetPanelActiveDocument(object dockPanel) => ((DockPanel)dockPanel).ActiveDocument;
        internal static string GetContentLabel(object content) => ((ImageDockContent)content).GetLabel();
        internal static string ReadEnvironmentVariable(object name) => Environment.GetEnvironmentVariable((string)name);
        /// <summary>
        /// Accepts "1", or "true" in any case. Null, "yes" and "0" are false.
        /// </summary>
        internal static bool IsTrueSetting(object value) => string.Equals((string)value, "1", StringComparison.Ordinal) || string.Equals((string)value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        internal static int GetRasterWidth(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).Width;
        internal static int GetRasterHeight(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).Height;
        internal static int GetRasterBitDepth(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).BitDepth;
        internal static int GetRasterStorageFormat(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).GetStorageFormat();
        internal static object GetRasterSamples(object raster) => ((global::Imaging.Raster.RasterBuffer)raster).GetSamples();
        /// <summary>
        /// One file gives its name, and more give "name (count)", such as "a.raw (3)". An empty
        /// array throws.
        /// </summary>
        internal static string FormatStackTitle(string[] files, Rendering5.MatchMode mode) =>
            files.Length == 1 ? Path.GetFileName(files[0]) : string.Concat(Path.GetFileName(files[0]), " (", files.Length.ToString(), ")");
        internal static int GetShutterCount(FilterPanel.DecodeRequest request) => request.ShutterCount;
        internal static bool HasRequestThumbnail(FilterPanel.DecodeRequest request) => request.HasThumbnail;

        // Drawing on the 16-unit icon grid (BeginIconState).
        internal static object SaveGraphics(object graphics) => ((Graphics)graphics).Save();
        internal static void RestoreGraphics(object graphics, GraphicsState state) => ((Graphics)graphics).Restore(state);
        internal static void TranslateGraphics(object graphics, float x, float y) => ((Graphics)graphics).TranslateTransform(x, y);
        internal static void ScaleGraphics(object graphics, float x, float y) => ((Graphics)graphics).ScaleTransform(x, y);
        /// <summary>
        /// A width of 1.65 in the units of whatever transform the Graphics has when the pen is
        /// used.
        /// </summary>
        internal static object CreatePen(Color color) => new Pen(color, 1.65f);
        internal static void SetPenStartCap(object pen, LineCap cap) => ((Pen)pen).StartCap = cap;
        internal static void SetPenEndCap(object pen, LineCap cap) => ((Pen)pen).EndCap = cap;
        internal static void SetPenLineJoin(object pen, LineJoin join) => ((Pen)pen).LineJoin = join;
        internal static void DrawPenLine(object graphics, object pen, float x1, float y1, float x2, float y2) => ((Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
        internal static void DrawPenLines(object graphics, object pen, PointF[] points) => ((Graphics)graphics).DrawLines((Pen)pen, points);
        internal static void DrawPenRect(object graphics, object pen, float x, float y, float width, float height) => ((Graphics)graphics).DrawRectangle((Pen)pen, x, y, width, height);
        internal static void DrawPenEllipse(object graphics, object pen, float x, float y, float width, float height) => ((Graphics)graphics).DrawEllipse((Pen)pen, x, y, width, height);
        internal static void DrawPenArc(object graphics, object pen, float x, float y, float width, float height, float start, float sweep) => ((Graphics)graphics).DrawArc((Pen)pen, x, y, width, height, start, sweep);
        internal static void FillRect(object graphics, object brush, float x, float y, float width, float height) => ((Graphics)graphics).FillRectangle((Brush)brush, x, y, width, height);
        internal static void FillPolygon(object graphics, object brush, PointF[] points) => ((Graphics)graphics).FillPolygon((Brush)brush, points);

        internal static void FillTriangle(object graphics, PointF[] points, Color color)
        {
            // The brush is disposed as soon as the triangle is filled.
            using (SolidBrush brush = new SolidBrush(color))
            {
                ((Graphics)graphics).FillPolygon(brush, points);
            }
        }

        internal static void StartPathFigure(object path) => ((GraphicsPath)path).StartFigure();
        internal static void AddPathLine(object path, float x1, float y1, float x2, float y2) => ((GraphicsPath)path).AddLine(x1, y1, x2, y2);
        internal static void AddPathBezier(object path, float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4) => ((GraphicsPath)path).AddBezier(x1, y1, x2, y2, x3, y3, x4, y4);
        internal static void AddPathBezierPoints(object path, PointF p1, PointF p2, PointF p3, PointF p4) => ((GraphicsPath)path).AddBezier(p1, p2, p3, p4);
        internal static void DrawPenPath(object graphics, object pen, object path) => ((Graphics)graphics).DrawPath((Pen)pen, (GraphicsPath)path);
        internal static void FillPath(object graphics, object brush, object path) => ((Graphics)graphics).FillPath((Brush)brush, (GraphicsPath)path);
        internal static Color WithAlpha(int alpha, Color color) => Color.FromArgb(alpha, color);
        internal static int Min(int a, int b) => Math.Min(a, b);
        internal static int GetToolItemCount(ToolStripItemCollection items) => items.Count;

        // The icons of the tool buttons whose art the other icon routines do not draw.
        private static void DrawViewImageIcon(Graphics g, Rectangle rect, bool list, Color stroke, Color fill)
        {
            // Every icon routine hands the state from BeginIconState back to Restore at the end,
            // so the grid transform does not stay on the caller's Graphics.
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 2f, 3f, 12f, 10f);
                if (list)
                {
                    g.DrawLine(pen, 4.5f, 6f, 11.5f, 6f);
                    g.DrawLine(pen, 4.5f, 8f, 11.5f, 8f);
                    g.DrawLine(pen, 4.5f, 10f, 11.5f, 10f);
                }
                else
                {
                    g.DrawLines(pen, new[] { new PointF(3f, 12f), new PointF(7f, 7.5f), new PointF(9.5f, 10f), new PointF(11f, 8.5f), new PointF(13f, 11f) });
                }
            }
            g.Restore(state);
        }

        private static void DrawToolWindowsIcon(Graphics g, Rectangle rect, Color stroke, Color fill, Color accent)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 2f, 2.5f, 12f, 11f);
                g.DrawLine(pen, 10f, 2.5f, 10f, 13.5f);
            }
            g.Restore(state);
        }

        private static void DrawMeasureRulerIcon(Graphics g, Rectangle rect, Color stroke, Color fill, Color accent)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 1.5f, 5.5f, 13f, 5f);
                // Ticks fall at x = 4, 6.5, 9 and 11.5, and 14 ends the loop.
                for (float x = 4f; x < 14f; x += 2.5f)
                    g.DrawLine(pen, x, 5.5f, x, 8f);
            }
            g.Restore(state);
        }

        private static void DrawCropRegionIcon(Graphics g, Rectangle rect, bool crop, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                if (crop)
                {
                    // Two corner brackets that cross each other.
                    g.DrawLines(pen, new[] { new PointF(4.5f, 1.5f), new PointF(4.5f, 11.5f), new PointF(14.5f, 11.5f) });
                    g.DrawLines(pen, new[] { new PointF(1.5f, 4.5f), new PointF(11.5f, 4.5f), new PointF(11.5f, 14.5f) });
                }
                else
                {
                    g.DrawLine(pen, 2.5f, 13.5f, 13.5f, 2.5f);
                }
            }
            g.Restore(state);
        }

        private static void DrawPenDotIcon(Graphics g, Rectangle rect, Color stroke, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            using (SolidBrush brush = new SolidBrush(fill))
            {
                g.DrawLine(pen, 3f, 13f, 11f, 5f);
                g.FillEllipse(brush, 10.5f, 2f, 3.5f, 3.5f);
            }
            g.Restore(state);
        }

        private static void DrawMarkerIcon(Graphics g, Rectangle rect, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawLine(pen, 8f, 2f, 8f, 14f);
                g.DrawLine(pen, 2f, 8f, 14f, 8f);
                g.DrawEllipse(pen, 5f, 5f, 6f, 6f);
            }
            g.Restore(state);
        }

        private static void DrawRecorderIcon(Graphics g, Rectangle rect, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 1.5f, 4.5f, 9f, 7f);
                g.DrawPolygon(pen, new[] { new PointF(10.5f, 8f), new PointF(14.5f, 5f), new PointF(14.5f, 11f) });
            }
            g.Restore(state);
        }

        private static void DrawTriggerIcon(Graphics g, Rectangle rect, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawLines(pen, new[] { new PointF(9f, 1.5f), new PointF(4.5f, 8.5f), new PointF(8f, 8.5f), new PointF(7f, 14.5f), new PointF(11.5f, 7f), new PointF(8f, 7f), new PointF(9f, 1.5f) });
            }
            g.Restore(state);
        }

        private static void DrawRectangleShapeIcon(Graphics g, Rectangle rect, bool focus, Color stroke, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 2.5f, 3.5f, 11f, 9f);
                if (focus)
                    g.DrawRectangle(pen, 6.5f, 6.5f, 3f, 3f);
            }
            g.Restore(state);
        }

        private static void DrawCircleShapeIcon(Graphics g, Rectangle rect, bool channels, Color stroke, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                if (channels)
                {
                    g.DrawEllipse(pen, 1.5f, 2f, 8f, 8f);
                    g.DrawEllipse(pen, 6.5f, 2f, 8f, 8f);
                    g.DrawEllipse(pen, 4f, 6f, 8f, 8f);
                }
                else
                {
                    g.DrawEllipse(pen, 2.5f, 2.5f, 11f, 11f);
                }
            }
            g.Restore(state);
        }

        private static void DrawGridIcon(Graphics g, Rectangle rect, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 2f, 2f, 12f, 12f);
                g.DrawLine(pen, 6f, 2f, 6f, 14f);
                g.DrawLine(pen, 10f, 2f, 10f, 14f);
                g.DrawLine(pen, 2f, 6f, 14f, 6f);
                g.DrawLine(pen, 2f, 10f, 14f, 10f);
            }
            g.Restore(state);
        }

        private static void DrawNightVisionIcon(Graphics g, Rectangle rect, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (SolidBrush brush = new SolidBrush(fill))
            using (SolidBrush cut = new SolidBrush(Color.FromArgb(48, 48, 48)))
            {
                g.FillEllipse(brush, 2f, 2f, 12f, 12f);
                // The second ellipse is filled over the first in a fixed dark grey, so only a
                // crescent of the fill colour stays visible.
                g.FillEllipse(cut, 5.5f, 0.5f, 10f, 10f);
            }
            g.Restore(state);
        }

        private static void DrawPseudocolorIcon(Graphics g, Rectangle rect, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (LinearGradientBrush brush = new LinearGradientBrush(new RectangleF(2f, 2f, 12f, 12f), Color.FromArgb(40, 60, 200), Color.FromArgb(230, 60, 40), LinearGradientMode.Horizontal))
            {
                g.FillRectangle(brush, 2f, 4f, 12f, 8f);
            }
            g.Restore(state);
        }

        private static void DrawImageLabIcon(Graphics g, Rectangle rect, Color stroke, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawLines(pen, new[] { new PointF(6f, 1.5f), new PointF(6f, 6f), new PointF(2f, 14f), new PointF(14f, 14f), new PointF(10f, 6f), new PointF(10f, 1.5f) });
                g.DrawLine(pen, 4.5f, 1.5f, 11.5f, 1.5f);
            }
            g.Restore(state);
        }

        private static void DrawProcessingProfileIcon(Graphics g, Rectangle rect, Color stroke, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawLine(pen, 2f, 4f, 14f, 4f);
                g.DrawLine(pen, 2f, 8f, 14f, 8f);
                g.DrawLine(pen, 2f, 12f, 14f, 12f);
                g.DrawEllipse(pen, 4f, 2.5f, 3f, 3f);
                g.DrawEllipse(pen, 9f, 6.5f, 3f, 3f);
                g.DrawEllipse(pen, 6f, 10.5f, 3f, 3f);
            }
            g.Restore(state);
        }

        private static void DrawPixelFormatIcon(Graphics g, Rectangle rect, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                g.DrawRectangle(pen, 2f, 2f, 5f, 5f);
                g.DrawRectangle(pen, 9f, 2f, 5f, 5f);
                g.DrawRectangle(pen, 2f, 9f, 5f, 5f);
                g.DrawRectangle(pen, 9f, 9f, 5f, 5f);
            }
            g.Restore(state);
        }

        private static void DrawResetViewIcon(Graphics g, Rectangle rect, Color stroke)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                // GDI+ measures angles clockwise from the x axis. Starting at 300 degrees and
                // sweeping 300 ends at 240, which leaves a 60 degree gap at the top for the arrow
                // head.
                g.DrawArc(pen, 2.5f, 2.5f, 11f, 11f, 300f, 300f);
                g.DrawLines(pen, new[] { new PointF(10.5f, 1.5f), new PointF(11.5f, 4.5f), new PointF(8.5f, 5f) });
            }
            g.Restore(state);
        }

        private static void DrawRectangleSelectionIcon(Graphics g, Rectangle rect, Color stroke, Color fill)
        {
            GraphicsState state = BeginIconState(g, rect);
            using (Pen pen = CreateOutlinePen(stroke))
            {
                // The dashes mark a selection frame instead of a solid shape.
                pen.DashStyle = DashStyle.Dash;
                g.DrawRectangle(pen, 2.5f, 3.5f, 11f, 9f);
            }
            g.Restore(state);
        }

        // The compare windows (ImageViewer2.ImageViewerForm, App.Imaging.ImageViewer4).
        internal static void ShowMessageBox(object text) =>
            MessageDialogs.ShowMessage((string)text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
        internal static object GetFrameLayout(object document) => App.Layout.FrameLayout.FromHandle(document);
        // What the texture compare window takes from each document: the native renderer's cached
        // texture, the image size, its stamp, rotation and the two flips.
        internal static bool HasStampSource(object document) => ((ImageDockContent)document).HasStampSource();
        internal static uint GetCacheStamp(object document) => ((ImageDockContent)document).CacheStamp();
        internal static Size GetDocumentPreferredSize(object document) => ((ImageDockContent)document).PreferredSize();
        internal static uint GetDocumentStamp(object document) => (uint)((ImageDockContent)document).GetStamp();
        internal static int GetDocumentDragState(object document) => (int)((ImageDockContent)document).DragState();
        internal static bool IsDocumentDragging(object document) => ((ImageDockContent)document).IsDragging2();
        internal static bool IsDocumentResizing(object document) => ((ImageDockContent)document).IsResizing();
        /// <summary>
        /// Only the file paths decide, compared without regard to case. Two documents with no path
        /// count as the same.
        /// </summary>
        internal static bool HaveSameFilePath(object left, object right, object leftSource, object rightSource) =>
            string.Equals(((ImageDockContent)left).FilePath, ((ImageDockContent)right).FilePath, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// A single frame is no sequence. Only more than one counts.
        /// </summary>
        internal static bool HasMultipleSourceFrames(object source) => ((Reading.IFrameSource)source).FrameCount > 1;
        internal static void FocusControl(object control) => ((Control)control).Focus();
        internal static void ShowControl(object control) => ((Control)control).Show();
        internal static void SetTopMost(object form, bool value) => ((Form)form).TopMost = value;
        internal static void DisposeImage(object image)
        {
            // Null is ignored.
            if (image != null)
                ((Image)image).Dispose();
        }
        internal static void AddFormClosed(object form, FormClosedEventHandler handler) => ((Form)form).FormClosed += handler;
        internal static bool GetFrameSequence(object source) => ((Reading.IFrameSource)source).FrameCount > 1;
        internal static int GetFrameCount(Reading.IFrameSource source) => source.FrameCount;

        // The values of a frame sequence's descriptor (Imaging.Metadata.ImageDescriptor) in the trace.
        internal static object GetMetadataValue1(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Manufacturer;
        internal static object GetMetadataValue2(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Compression;
        internal static object GetMetadataValue3(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Planes;
        internal static object GetMetadataValue4(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Height;
        internal static object GetMetadataValue5(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Stride;
        internal static object GetMetadataValue6(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Alignment;
        internal static object GetMetadataValue7(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Offset;
        internal static object GetMetadataValue8(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Layout;
        internal static object GetMetadataValue9(object metadata) => ((global::Imaging.Metadata.ImageDescriptor)metadata).Frames;
        internal static bool SaveBitmapSource(gq.BitmapSource source, string path, ImageFormat format) => source.TrySaveBitmap(path, format);
        internal static bool IsDeviceDocument(object document) => ((ImageDockContent)document).IsEngaged();

        // The side panes: created on demand, labelled, and given back the settings they had.
        internal static bool CanApplyOptions(object content) => ((ImageDockContent)content).IsSelected();
        internal static bool CanApplyMetrics(object content) => ((ImageDockContent)content).IsEngaged();
        internal static void RefreshImagePanel(object panel) => ((AnimatedImagePanel)panel).SyncSettings();
        internal static void SetContentName(object control, object name) => ((Control)control).Name = (string)name;
        internal static void AddChangedHandler(object content, EventHandler handler) => ((DockContent)content).DockStateChanged += handler;
        internal static void AddVisibilityHandler(object control, EventHandler handler) => ((Control)control).VisibleChanged += handler;
        internal static void BindHistogram(object pane, object content) => ((App.Docking2.HistogramPanel)pane).SetTarget((ImageDockContent)content);
        internal static void BindPreview(object pane, object content) => ((ImageViewer3.PreviewDockContent)pane).SetActivePane((ImageDockContent)content);

        internal static void ApplyDockSettings(object pane, int maxRetries, int baseDelay, int secondaryDelay, int tertiaryDelay,
            object captionText, object labelText, object headerText, double aspectRatio, bool isEnhanced)
        {
            ((App.Docking2.HistogramPanel)pane).ApplySettings(maxRetries, baseDelay, secondaryDelay, tertiaryDelay, (string)captionText, (string)labelText, (string)headerText, aspectRatio, isEnhanced);
        }

        internal static void SetCaptionFormat(object pane, object footerText, object prefixText)
        {
            ((ImageViewer3.PreviewDockContent)pane).SetStates((string)footerText, (string)prefixText);
        }

        internal static void SetItemText(object item, object text)
        {
            // ToolStripItem and Control share no base type for Text, hence the two branches.
            if (item is ToolStripItem toolItem)
                toolItem.Text = (string)text;
            else
                ((Control)item).Text = (string)text;
        }

        internal static void SetMenuText(object dialog, object text) => ((FileDialog)dialog).Title = (string)text;

        /// <summary>The tabs show the documents' own titles in the current language.</summary>
        internal static void RefreshDockTexts(object dockPanel)
        {
            foreach (IDockContent content in ((DockPanel)dockPanel).Contents)
            {
                DockContent dockContent = content as DockContent;
                // Contents without a title keep their current tab text. Contents that are not
                // DockContent are skipped.
                if (dockContent != null && !string.IsNullOrEmpty(dockContent.Text))
                    dockContent.TabText = dockContent.Text;
            }
        }

        internal static object GetBoundItem(object item) => ((ToolStripItem)item).Tag;

        internal static void OpenBoundItem(object item, bool activate)
        {
            if (item is Form form)
            {
                // The form is shown before Activate, so activation applies to a visible form.
                // Anything that is not a Form is ignored.
                form.Show();
                if (activate)
                    form.Activate();
            }
        }

        internal static string GetString(int id) => ResourceStrings.GetString(id);

        // Overloads the callers use beside the existing forms.
        internal static Rectangle GetWorkingArea(object screen) => ((Screen)screen).WorkingArea;
        internal static void ShowContent(object content, object dockPanel, DockState state) => ((DockContent)content).Show((DockPanel)dockPanel, state);
        internal static void ActivateContent(object content) => ((DockContent)content).Activate();
        internal static void SetBorderStyle(object form, FormBorderStyle style) => ((Form)form).FormBorderStyle = style;
        internal static void ApplyDockState(object content, ImageDockContent.ColorAdjustment adjustment, ImageDockContent.DockPanel2 side) => ((ImageDockContent)content).SetView(adjustment, side);
        internal static Bitmap RenderIcon(ImageDockContent content, BitmapCacheKey kind) => content.LoadBitmap(true);
        internal static void RefreshDisplay(ImageDockContent content) => content.UpdateDisplay();

        // Documents in the dock panel (Ctrl+Tab, the restore of the window).
        internal static Keys GetModifierKeysNow() => Control.ModifierKeys;
        internal static void RelayoutControl(object control) => ((Control)control).PerformLayout();
        internal static bool NeedsClosing(object content) => ((ImageDockContent)content).IsClosing;
        internal static Size MeasureDocument(object content) => ((Control)content).Size;
        internal static bool UsesHandleScreen(object form) => ((Control)form).IsHandleCreated;
        internal static object ScreenFromHandle(IntPtr handle) => Screen.FromHandle(handle);
        internal static Size GetFallbackSize(object form) => SystemInformation.PrimaryMonitorSize;
        internal static object GetDocumentPane(object dockPanel) => ((DockPanel)dockPanel).ActiveDocumentPane;
        /// <summary>
        /// A null pane counts as holding no contents.
        /// </summary>
        internal static int GetContentCount(object pane) => pane == null ? 0 : ((DockPane)pane).Contents.Count;
        internal static int IndexOfContent(object pane, object content) => ((DockPane)pane).Contents.IndexOf((IDockContent)content);
        internal static object GetContentAt(object pane, int index) => ((DockPane)pane).Contents[index];
        internal static int GetDocumentsCount(object dockPanel) => ((DockPanel)dockPanel).DocumentsCount;
        internal static string LoadText(int id) => ResourceStrings.GetString(id);
        internal static string ConcatPair(object a, object b) => string.Concat((string)a, (string)b);
        internal static bool HandlesDiffer(IntPtr a, IntPtr b) => a != b;
        internal static bool HandlesEqual(IntPtr a, IntPtr b) => a == b;
        internal static IntPtr ToHandle(int value) => new IntPtr(value);
        internal static void SetControlBounds(object control, Rectangle bounds) => ((Control)control).Bounds = bounds;
        internal static void SetFormFlag(object form, bool value) => ((Form)form).TopMost = value;
        /// <summary>
        /// Any nonzero hit code counts, HTCLIENT (1) included.
        /// </summary>
        internal static bool IsModeActive(int hitCode) => hitCode != 0;
        internal static void SetTracking(object control, bool value) => ((Control)control).Capture = value;

        /// <summary>The bounds kept inside the virtual screen.</summary>
        internal static Rectangle ClampBounds(Rectangle bounds)
        {
            // Width and height are cut to the virtual screen first, then the corner is moved so
            // the whole rectangle fits. On a 0, 0, 1920 by 1080 screen, (1800, 100, 400, 300)
            // moves to X 1520, and a width of 2500 becomes 1920 at X 0.
            Rectangle screen = SystemInformation.VirtualScreen;
            bounds.Width = Math.Min(bounds.Width, screen.Width);
            bounds.Height = Math.Min(bounds.Height, screen.Height);
            bounds.X = Math.Max(screen.Left, Math.Min(bounds.X, screen.Right - bounds.Width));
            bounds.Y = Math.Max(screen.Top, Math.Min(bounds.Y, screen.Bottom - bounds.Height));
            return bounds;
        }

        /// <summary>The bounds widened by the frame, so the client area keeps its size once the border shows.</summary>
        internal static Rectangle AdjustBounds(Rectangle bounds) => Rectangle.Inflate(bounds, SystemInformation.FrameBorderSize.Width, SystemInformation.FrameBorderSize.Height);

        private void ApplyDocumentSize(ImageDockContent content, Size size) => content.ClientSize = size;
        private void CompleteCapture(ImageDockContent content) => content.Invalidate(true);

        // The layouts of the documents (MainForm.FullScreenAndArrange) and the side panes shown beside them.
        internal static int CountItems<T>(List<T> list) => list.Count;
        internal static void SetGridCell(int[,] grid, int row, int column, int value) => grid[row, column] = value;
        internal static int GetGridCell(int[,] grid, int row, int column) => grid[row, column];
        internal static void ShowBesidePane(object content, object pane, DockAlignment alignment, double proportion) => ((DockContent)content).Show((DockPane)pane, alignment, proportion);
        internal static object GetOwningPane(object content) => ((DockContent)content).Pane;
        internal static bool IsContentVisible(object content) => ((DockContent)content).Visible && !((DockContent)content).IsHidden;
        internal static bool NeedsInvoke(object control) => ((Control)control).InvokeRequired;
        internal static void RunAction(Action action) => action();
        /// <summary>
        /// The four auto-hide states. Docked, document and floating states give false.
        /// </summary>
        internal static bool IsAutoHideState(DockState state) =>
            state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide || state == DockState.DockTopAutoHide || state == DockState.DockBottomAutoHide;
        /// <summary>
        /// Null and disposed panes are ruled out before DockState is read.
        /// </summary>
        internal static bool IsPaneShown(object content) =>
            content != null && !((Control)content).IsDisposed && ((DockContent)content).DockState != DockState.Hidden && ((DockContent)content).DockState != DockState.Unknown;
        internal static bool ShouldHide(object content) => ((ImageDockContent)content).ShouldAutoHide(false);
        internal static void HideImageContent(object content) => ((ImageDockContent)content).HideWithEffect();

        private void ReleasePrimaryView()
        {
            if (pendingContent != null && !pendingContent.IsDisposed)
                pendingContent.SetTarget(null);
        }

        // The navigation buttons of the bottom strip follow the navigation options built from the
        // current document's frames (FrameLabelFormatter.BuildNavigation sets them).
        internal static string JoinText(object a, object b, object c) => string.Concat((string)a, (string)b, (string)c);
        internal static bool CanMoveNext(OptionSet options) => options.IsOptionG();
        internal static bool CanMovePrevious(OptionSet options) => options.IsOptionF();
        internal static bool CanMoveLast(OptionSet options) => options.IsOptionE();
        internal static bool IsSlot85Available(OptionSet options) => options.IsOptionB();
        internal static bool IsSlot82Available(OptionSet options) => options.IsOptionD();
        internal static bool GetCaptionFlag(OptionSet options) => options.IsOptionH();
        internal static bool GetViewModeFlag(OptionSet options) => options.IsOptionC();
        internal static bool IsElementEmpty(object content) => ((ImageDockContent)content).ActiveImage() == null;
        internal static object GetElementSource(object content) => ((ImageDockContent)content).SourceImage;
        /// <summary>
        /// Null or any non-image gives true, as does an image with a zero side.
        /// </summary>
        internal static bool IsSourceEmpty(object source) => !(source is Image image) || image.Width == 0 || image.Height == 0;

        internal static FormBorderStyle ReadBorderStyle(object form) => ((Form)form).FormBorderStyle;
        internal static Rectangle ReadFormBounds(object form) => ((Form)form).Bounds;
        internal static bool IsFormTopMost(object form) => ((Form)form).TopMost;
        internal static void ApplyTopMost(object form, bool topMost) => ((Form)form).TopMost = topMost;

        // The colours, images and handlers the window is built with (InitializeLayout2).
        internal static Color GetPanelColor() => Charcoal;
        internal static Color GetImageKeyColor() => Color.Magenta;
        internal static Color GetSeparatorColor() => InactiveCaptionColor;
        internal static Color GetAccentColor() => Color.FromArgb(0, 122, 204);
        internal static object GetIconResource() => LoadDefaultIcon();

        internal static Icon LoadIcon(object image)
        {
            try
            {
                // A null image, or one that GetHicon rejects, throws here, and the application
                // icon is returned instead.
                return Icon.FromHandle(((Bitmap)image).GetHicon());
            }
            catch (Exception)
            {
                return SystemIcons.Application;
            }
        }

        /// <summary>Printing is not offered: the button does nothing.</summary>
        private void OnNoOp(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The strip's items have no Click handlers of their own: the four transform buttons turn or
        /// mirror the current image (the cached transforms, through ApplyToCurrent), Save runs the
        /// Ctrl+S item's export, the first and last frame buttons take the Home and End keys' steps,
        /// the others hand the active document its action (ImageDockContent.HandleChange).
        /// </summary>
        private void OnToolbarItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            object item = GetClickedItem(e);
            WriteLog((string)GetToolItemName(item));
            // None of these branches returns, so the document lookup below still runs after them
            // without matching again. Each transform delegate is made on first use and kept in
            // CachedCallbacks, so later clicks reuse it.
            if (item == FitWidthButton)
                ApplyToCurrent(CachedCallbacks.FirstTransform ?? (CachedCallbacks.FirstTransform = CachedCallbacks.Instance.RunFirstTransform));
            else if (item == ActualSizeButton)
                ApplyToCurrent(CachedCallbacks.SecondTransform ?? (CachedCallbacks.SecondTransform = CachedCallbacks.Instance.RunSecondTransform));
            else if (item == FitPageButton)
                ApplyToCurrent(CachedCallbacks.ThirdTransform ?? (CachedCallbacks.ThirdTransform = CachedCallbacks.Instance.RunThirdTransform));
            else if (item == RotateLeftButton)
                ApplyToCurrent(CachedCallbacks.FourthTransform ?? (CachedCallbacks.FourthTransform = CachedCallbacks.Instance.RunFourthTransform));
            else if (item == SaveButton)
                RunExportFlow();
            else if (item == CachedSlot82)
                HandleNavigationKey(Keys.Home);
            else if (item == LastButton)
                HandleNavigationKey(Keys.End);
            // The second group needs a host document. Without one the click ends here.
            ImageDockContent document = FindHostContent();
            if (document == null)
                return;
            // Zoom in one level; crop mode on (74) and off (79), whose checks the document keeps opposite; the frame steps and play.
            if (item == ZoomInButton) ApplyAction(document, fa.ActionKind.ArrangeAll);
            else if (item == CachedSlot74) ApplyAction(document, fa.ActionKind.Activate);
            else if (item == CachedSlot79) ApplyAction(document, fa.ActionKind.ResetLayout);
            else if (item == NextButton) ApplyAction(document, fa.ActionKind.StepForward);
            else if (item == PreviousButton) ApplyAction(document, fa.ActionKind.StepBackward);
            else if (item == CachedSlot85) ApplyAction(document, fa.ActionKind.Advance);
        }

        // Two documents compared (UpdateLayout2 and its picking of the two panes).
        private ImageDockContent ResolvePane(ImageDockContent content) =>
            content != null && !content.IsDisposed && content.DockPanel != null ? content : null;

        /// <summary>The left of a comparison: the document set as left, else the last selected one.</summary>
        private ImageDockContent GetActivePane() => ResolvePane(activePane as ImageDockContent) ?? ResolvePane(LastSelected as ImageDockContent);

        /// <summary>The right of a comparison: the document set as right, else the one selected before.</summary>
        private ImageDockContent GetDefaultPane() => ResolvePane(floatingCache as ImageDockContent) ?? ResolvePane(ActiveContent2 as ImageDockContent);

        /// <summary>Starts the comparison of two documents (ImageCompareStateMachine), which opens the compare window that suits them.</summary>
        private void AnimateDocks(ImageDockContent left, ImageDockContent right)
        {
            // The machine is a struct set up here, and state -1 means it has not started yet.
            ImageCompareStateMachine machine = default(ImageCompareStateMachine);
            machine.builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
            machine.owner = this;
            machine.leftDoc = left;
            machine.rightDoc = right;
            machine.state = -1;
            // Start runs the first step on this thread up to the first await that does not
            // complete. With AsyncVoidMethodBuilder, an exception surfaces on the synchronization
            // context, not in this caller.
            machine.builder.Start(ref machine);
        }

        internal static bool IsVisibleContent(object content) => IsContentVisible(content);

        /// <summary>Two documents can be laid over each other when their images have the same size.</summary>
        internal static bool HaveSameImageSize(ImageDockContent first, ImageDockContent second) =>
            first.ActiveImage() != null && second.ActiveImage() != null && first.ActiveImage().Size == second.ActiveImage().Size;

        internal static void ApplyShowInTaskbar(object form, bool value) => ((Form)form).ShowInTaskbar = value;
        internal static void SetAutoLevels(ImageProcessing.ImageAdjustments adjustments, bool value) => adjustments.SetAutoLevels(value);
        internal static void SetDenoise(ImageProcessing.ImageAdjustments adjustments, bool value) => adjustments.SetDenoise(value);
        internal static void SetSharpenEnabled(ImageProcessing.ImageAdjustments adjustments, bool value) => adjustments.SetSharpenEnabled(value);

        // Reading a raw document again from its source (MainForm.RawDecoding).
        internal static long GetSourceOffset(object content) => ((ImageDockContent)content).Options.CropX;
        internal static void UpdateStatusItem(object control) => ((Control)control).Invalidate();
        internal static void ChangePaneState(object content) => ((ImageDockContent)content).UpdateState();

        internal static object GetImageResourceOne() => ResourceImage("ribbon1");
        internal static object GetImageResourceTwo() => ResourceImage("ribbon2");
        internal static object GetImageResourceThree() => ResourceImage("ribbon3");
        internal static object GetImageResourceFour() => ResourceImage("ribbon4");
        internal static object GetImageResourceFive() => ResourceImage("ribbon5");
        internal static object GetImageResourceSix() => ResourceImage("ribbon6");
        internal static object GetImageResourceSeven() => ResourceImage("ribbon7");
        internal static object GetImageResourceEight() => ResourceImage("ribbon8");
        internal static object GetImageResourceNine() => ResourceImage("ribbon9");

        // Stopping what other documents play or render (TraverseAndActivate).
        internal static bool IsContentRunning(object content) => ((ImageDockContent)content).IsRunning();
        internal static void DetachContentSource(object content) => ((ImageDockContent)content).DetachSource();
        internal static void ReleaseContentResources(object content) => ((ImageDockContent)content).ReleaseResources();
        internal static bool IsPlayerRunning(object player) => ((Rendering2.AnimationPlayer)player).IsRunning();
        internal static void RefreshPane(object pane) => ((Control)pane).Refresh();
        /// <summary>
        /// Null content gives false before the cast.
        /// </summary>
        internal static bool HasActiveImage(object content) => content != null && ((ImageDockContent)content).ActiveImage() != null;

        internal static void CloseContentForm(object form) => ((Form)form).Close();
        internal static object GetInnerControl(object container) => ((ToolStripContainer)container).ContentPanel;
        private Control FindHostControl() => FindPropertyControl("AutoHideStripControl");

        private void LayoutContent(Size size)
        {
            // The size is set only when it differs, so an equal size causes no resize.
            // LayoutContents runs either way.
            if (Size != size)
                Size = size;
            LayoutContents();
        }

        /// <summary>The documents whose layout was held back are redrawn once the window is laid out again.</summary>
        private void ApplyCandidateDocuments(List<ImageDockContent> documents)
        {
            foreach (ImageDockContent document in documents)
            {
                // Null and disposed documents are skipped, and the list is cleared in any case, so
                // no document is redrawn a second time.
                if (document != null && !document.IsDisposed)
                    RefreshDocument(document);
            }
            documents.Clear();
        }

        /// <summary>Lets go of what a finished or dropped work item holds.</summary>
        internal static void StopWorker(object entry) => ReleaseEntryBitmap(entry);

        /// <summary>The luma plane of a YUV frame (8 bits a sample, the first plane), drawn grey.</summary>
        internal static unsafe void ProcessTileRequest(object buffer, AnimatedImagePanel.DeviceState state, BitmapCacheKey key, object target)
        {
            byte[] samples = (byte[])buffer;
            BitmapData data = (BitmapData)target;
            // Three bytes are written per pixel, so the target must be locked at 24 bits per
            // pixel. Rows are reached through its stride.
            byte* scan0 = (byte*)data.Scan0.ToPointer();
            for (int y = 0; y < data.Height; y++)
            {
                byte* row = scan0 + y * data.Stride;
                for (int x = 0; x < data.Width; x++)
                {
                    // The samples are read as one byte per pixel with no row padding, so a 640 by
                    // 480 frame needs 307,200 bytes. Pixels beyond the buffer are drawn black.
                    int index = y * data.Width + x;
                    byte value = index < samples.Length ? samples[index] : (byte)0;
                    row[x * 3] = value;
                    row[x * 3 + 1] = value;
                    row[x * 3 + 2] = value;
                }
            }
        }

        // Sequences of frames behind a document (AnimationClip).
        internal static Rendering5.MatchMode GetClipSheet(object clip) => ((Animation.AnimationClip)clip).GetSheet();
        internal static object GetClipTags(object clip) => ((Animation.AnimationClip)clip).GetTags();
        internal static bool ClipHasMultipleFrames(object clip) => ((Animation.AnimationClip)clip).FrameCount > 1;
        internal static int GetContentIndex(object content) => ((ImageDockContent)content).CurrentIndex;
        internal static int ReadImageWidth(object image) => ((Image)image).Width;
        internal static int ReadImageHeight(object image) => ((Image)image).Height;

        // Start-up (OnFormLoad): the settings and the dock layout of the last session.
        internal static void SetDockPanelTheme(object dockPanel, object theme) => ((DockPanel)dockPanel).Theme = (ThemeBase)theme;
        internal static bool IsSameSettings(object settings, object path) => ((WindowSettings)settings).Load((string)path);
        /// <summary>
        /// A null or empty array means no start-up files.
        /// </summary>
        internal static bool HasStartupFiles(object args) => args != null && ((string[])args).Length > 0;
        internal static bool HasSavedLayout(object path) => File.Exists((string)path);
        internal static void LoadDockLayout(object dockPanel, object path, object deserialize) =>
            ((DockPanel)dockPanel).LoadFromXml((string)path, (DeserializeDockContent)deserialize);
        private bool ShouldToggleFirst(object args) => IsCoveringScreen();
        private bool IsVerboseOpen(object args) => traceEnabled;

        // Closing: what the window let go of (MainForm.EdgeResizeAndDispose).
        internal static void DetachTick(object timer, EventHandler handler) => ((Timer)timer).Tick -= handler;
        internal static void DetachHostResize(object control, EventHandler handler) => ((Control)control).Resize -= handler;
        internal static void DetachHostLocation(object control, EventHandler handler) => ((Control)control).LocationChanged -= handler;
        internal static void DetachHostVisibility(object control, EventHandler handler) => ((Control)control).VisibleChanged -= handler;

        /// <summary>A message filter leaves the application's filters; anything else is disposed.</summary>
        internal static void DisposeListener(object listener)
        {
            // A listener that is both a filter and disposable is first removed from the filters,
            // then disposed.
            if (listener is IMessageFilter filter)
                Application.RemoveMessageFilter(filter);
            if (listener is IDisposable disposable)
                disposable.Dispose();
        }

        // The queue of files handed to the window (OpenFiles, ProcessQueue).
        private void OnRunScheduled()
        {
            // Interlocked.Exchange makes the reset visible to other threads before RunLoop starts.
            System.Threading.Interlocked.Exchange(ref actionIndex, 0);
            RunLoop();
        }

        private void OnActionTimerTick(object sender, EventArgs e) => ProcessQueue();

        internal static string[] FilterAndSort(string[] paths)
        {
            List<string> folders = new List<string>();
            foreach (string path in paths)
            {
                // Only existing folders are kept, so files and missing paths drop out. The rest
                // sort by name without regard to case.
                if (Directory.Exists(path))
                    folders.Add(path);
            }
            folders.Sort(StringComparer.OrdinalIgnoreCase);
            return folders.ToArray();
        }

        internal static string[] CollectMatchingPaths(string[] paths) => Array.FindAll(paths, File.Exists);

        internal static string[] CollectOtherPaths(string[] paths) => Array.FindAll(paths, IsOtherPath);

        /// <summary>A source that is neither a file nor a folder, such as a device address.</summary>
        internal static bool IsOtherPath(string path) => !string.IsNullOrWhiteSpace(path) && !File.Exists(path) && !Directory.Exists(path);

        /// <summary>Several other sources are opened together when the user agrees; one opens on its own.</summary>
        internal static bool ConfirmReplace(string[] others, out bool cancelled)
        {
            cancelled = false;
            // Fewer than two sources open without a question, and cancelled stays false.
            if (others.Length < 2)
                return false;
            DialogResult result = MessageDialogs.ShowMessage(LoadString(231658), Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, true);
            // No gives false with cancelled false. Only Cancel sets cancelled.
            cancelled = result == DialogResult.Cancel;
            return result == DialogResult.Yes;
        }

        /// <summary>A document opened from a file is refreshed and joins the window's document events, as AddPage joins a new one.</summary>
        private void OnDocumentShown(ImageDockContent content)
        {
            // Refreshed before AddPage takes the document in.
            RefreshDocument(content);
            AddPage(content);
        }

        // The self-test trace (MainForm.FormOverridesAndTrace).
        internal static string GetHandleState(object control) => ((Control)control).IsHandleCreated.ToString();
        internal static string GetFocusState(object control) => ((Control)control).ContainsFocus.ToString();
        internal static TimeSpan GetElapsed(object clock) => ((Stopwatch)clock).Elapsed;

        // Start-up arguments and the logs of a layout run (MainForm.ArgumentParsing).
        internal static string DescribePath(object path) => (string)path;
        /// <summary>
        /// On a single-processor machine, the requested mode gives way to Bilinear.
        /// </summary>
        internal static ei.DemosaicMode ResolveDemosaicMode(ei.DemosaicMode mode) =>
            Environment.ProcessorCount > 1 ? mode : ei.DemosaicMode.Bilinear;

        // Events of the caption buttons and the walk over the child controls.
        internal static void SetTabStop(object control, bool value) => ((Control)control).TabStop = value;
        internal static void AddMouseDownHandler(object control, MouseEventHandler handler) => ((Control)control).MouseDown += handler;
        internal static void AddMouseUpHandler(object control, MouseEventHandler handler) => ((Control)control).MouseUp += handler;
        internal static object GetChildControls(object control) => ((Control)control).Controls;
        internal static object GetCollectionEnumerator(object collection) => ((System.Collections.IEnumerable)collection).GetEnumerator();
        internal static bool MoveEnumeratorNext(object enumerator) => ((System.Collections.IEnumerator)enumerator).MoveNext();
        internal static object GetEnumeratorCurrent(object enumerator) => ((System.Collections.IEnumerator)enumerator).Current;
        internal static void ClearContentList(List<ImageDockContent> list) => list.Clear();

        // Drawing the window's picture in parts (MainForm.WindowPictureDrawing).
        internal static Rectangle IntersectBounds(Rectangle a, Rectangle b) => Rectangle.Intersect(a, b);
        internal static void DrawImageWithUnit(object graphics, object image, Rectangle target, Rectangle source, GraphicsUnit unit) => ((Graphics)graphics).DrawImage((Image)image, target, source, unit);
        internal static void DrawImageRegion(object graphics, object image, Rectangle target, Rectangle source) => ((Graphics)graphics).DrawImage((Image)image, target, source, GraphicsUnit.Pixel);
        internal static void DrawImageRegionFromSource(object graphics, object image, Rectangle source, Rectangle target) => ((Graphics)graphics).DrawImage((Image)image, target, source, GraphicsUnit.Pixel);
        internal static void PaintContentOutsideArea(object content, object graphics, Rectangle frame, Rectangle area) => ((ImageDockContent)content).PaintOutsideArea((Graphics)graphics, frame, area);
        /// <summary>fit to screen: every open document is fitted to its window and refreshed</summary>
        private void FitAllToScreen() => TerminateItems(allContents);

        /// <summary>set while the borderless or maximized style is applied, so the events it raises don't re-enter</summary>
        private bool isChangingWindowState;

        private Point GetStartLocation() => ComputeCenteredBounds().Location;

        /// <summary>the document's tab blinks three times: its back colour swaps with the highlight on every tick</summary>
        private void OnFlashTick(object sender, EventArgs e)
        {
            ImageDockContent document = imageCache as ImageDockContent;
            flashCount++;
            // Tick 7 ends the flashing. Ticks 1, 3 and 5 show the highlight and 2, 4 and 6 the
            // saved colour, which makes three blinks.
            if (document == null || document.IsDisposed || flashCount > 6)
            {
                // The timer is stopped before it is disposed. The saved colour is put back if the
                // document still exists.
                flashTimer.Stop();
                flashTimer.Dispose();
                if (document != null && !document.IsDisposed)
                    document.BackColor = flashBackColor;
                return;
            }
            // The colour is saved on the first tick, before anything changes it.
            if (flashCount == 1)
                flashBackColor = document.BackColor;
            document.BackColor = flashCount % 2 == 1 ? SystemColors.Highlight : flashBackColor;
        }

        private Color flashBackColor;

        internal static string FormatRectangle(Rectangle rectangle)
        {
            // (10, 20, 300, 200) gives "10,20,300x200".
            return rectangle.X + "," + rectangle.Y + "," + rectangle.Width + "x" + rectangle.Height;
        }

        private void ReportRectangle(string label, Rectangle rectangle) => WriteLog(label + FormatRectangle(rectangle));

        private static bool IsMouseHeld() => (Control.MouseButtons & MouseButtons.Left) != 0;

        /// <summary>whether the drag poll timer runs</summary>
        private static bool IsMenuVisible(object pollTimer) => ((Timer)pollTimer).Enabled;

        /// <summary>the choices made in the open dialog become the remembered source state for the next open</summary>
        private void ApplyFileSettings(string path)
        {
            FilterPanel.DecodeRequest state = ImageCodec.CopyState(GetToolbarRenderer().State, true);
            // cachedDocument keeps this result, and SourceState below gets its own CopyState
            // result rather than the same instance.
            cachedDocument = state;
            ((WindowSettings)Binder).SourceState = ImageCodec.CopyState(state, true);
        }

        /// <summary>a hidden histogram pane drops its document and computes nothing</summary>
        private void SuspendHistogram()
        {
            if (pendingContent != null && !pendingContent.IsDisposed)
                pendingContent.QueueDocument(null);
        }

        /// <summary>
        /// The histogram pane shows the document's statistics from the source its combo names,
        /// which offers the sources the document has: the decoded frame (of the crop area when
        /// one is set), the raw result per Bayer site, else the shown image. Nothing happens
        /// while isActive is set or without a live pane.
        /// </summary>
        public void RenderElement(ImageDockContent document)
        {
            // When isActive is set or the pane is missing or disposed, this returns before the
            // document is looked at.
            if (isActive || pendingContent == null || pendingContent.IsDisposed)
                return;
            if (document == null || document.IsDisposed)
            {
                // A null or disposed document clears the pane.
                pendingContent.QueueDocument(null);
                return;
            }
            ImageOptions mode = GetCropMode(document);
            ApplyDockState(pendingContent, document.IsSelected(), document.IsEngaged());
            // Header and back button are enabled only when the document is selected or engaged.
            pendingContent.Header.Enabled = pendingContent.BackButton.Enabled = document.IsSelected() || document.IsEngaged();
            // The branches run in this order, so a floating pane with an engaged document wins
            // over a visible pane with a selected one. Every other case shows the preview bitmap.
            if (IsDockPanelFloating(pendingContent) && document.IsEngaged())
                pendingContent.LoadDocument(document, GetCropRectangle(document, mode), mode);
            else if (IsDockPanelVisible(pendingContent) && document.IsSelected())
                SetDockDocument(pendingContent, GetCachedResult(document, GetCropRectangle(document, mode), mode));
            else
                SetDockBitmap(pendingContent, GetPreviewBitmap(document));
        }

        /// <summary>the preview pane shows the active document again; none while the window is torn down and disposes its documents</summary>
        private void ResetSource()
        {
            if (activeContent == null || activeContent.IsDisposed || !activeContent.Visible)
                return;
            // While the form is disposing, the preview is given no document.
            activeContent.SetActivePane(Disposing ? null : dockPanel.ActiveDocument as ImageDockContent);
            activeContent.Refresh();
        }

        /// <summary>
        /// Ordinal and case-sensitive. Two nulls count as equal.
        /// </summary>
        internal static bool StringsDiffer(string first, string second) => !string.Equals(first, second);

        internal static bool IsControlDisposing(object control) => ((Control)control).Disposing;

        private ImageOptions GetImageOptions(ImageDockContent document) => GetCropMode(document);

        private Rectangle GetSourceRegion(ImageDockContent document, ImageOptions mode) => GetCropRectangle(document, mode);

        private App.Rendering.ImageDescriptor GetScaledBitmap(ImageDockContent document, Rectangle region, ImageOptions mode) => GetTileDescriptor(document, region, mode);

        internal static object GetContentActiveImage(object content) => GetDisplayedImage(content);

        /// <summary>the raw-open dialog, made on first use</summary>
        private FilterPanel GetOrCreateOptionsDialog()
        {
            // Made again after the previous dialog was disposed.
            if (activeSession == null || activeSession.IsDisposed)
                activeSession = new FilterPanel(this);
            return activeSession;
        }

        /// <summary>the multi-frame YUV panel, made on first use</summary>
        private AnimatedImagePanel GetOrCreateLayoutWindow()
        {
            if (currentRecord == null || currentRecord.IsDisposed)
                currentRecord = new AnimatedImagePanel(this);
            return currentRecord;
        }

        /// <summary>the colour of the displayed image at a pixel of the document; false outside it</summary>
        public bool TryResolveColor(ImageDockContent document, Point cell, out Color color)
        {
            color = Color.Empty;
            Bitmap bitmap = document == null || document.IsDisposed ? null : GetPreviewBitmap(document);
            // Valid cells run from 0 to one less than the width and the height. Outside them color
            // stays Color.Empty.
            if (bitmap == null || cell.X < 0 || cell.Y < 0 || cell.X >= bitmap.Width || cell.Y >= bitmap.Height)
                return false;
            color = bitmap.GetPixel(cell.X, cell.Y);
            return true;
        }

        /// <summary>a licensed feature check for the panes (the licence message shows when it fails)</summary>
        public bool IsInState(fu.DockState2 state) => IsInDockState(state);

        /// <summary>true when both images of a comparison are chosen and open</summary>
        public bool HasActivePaneChanged()
        {
            // Both must resolve to open documents, and they must be different documents.
            return ResolvePane(activePane as ImageDockContent) != null && ResolvePane(floatingCache as ImageDockContent) != null && activePane != floatingCache;
        }

        /// <summary>the title of the image chosen as the left of a comparison, or empty</summary>
        public string GetActiveTitle() => ResolvePane(activePane as ImageDockContent) == null ? string.Empty : ((ImageDockContent)activePane).Text;

        /// <summary>the title of the image chosen as the right of a comparison, or empty</summary>
        public string GetDefaultTitle() => ResolvePane(floatingCache as ImageDockContent) == null ? string.Empty : ((ImageDockContent)floatingCache).Text;

        /// <summary>a press on a document makes it the active one</summary>
        public void ActivatePane(ImageDockContent document)
        {
            if (document == null || document.IsDisposed || document.DockPanel == null)
                return;
            // Activated only when it is not already the active document, so the activation events
            // are not raised again.
            if (((DockPanel)dockPanel).ActiveDocument != document)
                document.Activate();
        }
                internal static object ConcatStrings(string[] parts) => string.Concat(parts);

                internal static string ConcatStrings(object first, object second, object third, object fourth) => string.Concat((string)first, (string)second, (string)third, (string)fourth);

                internal static string JoinStrings(string[] parts) => string.Concat(parts);

                internal static void SetTopLevel(object form, bool value) => ((Form)form).TopLevel = value;

                private static bool IsDocumentLocked(object document) => ((ImageDockContent)document).IsBoundsLocked;

                private static bool IsSourceReady(at.FrameSourceBase source) => source.IsSpecialKind();

                private static Image GetDocumentImage(object document) => ((ImageDockContent)document).ActiveImage();
                /// <summary>the caption and status text follow the active content</summary>
                private void UpdateCaption() => UpdateCaption(dockPanel == null ? null : ((DockPanel)dockPanel).ActiveContent as DockContent);
                internal static void StartTimer(object timer) => ((Timer)timer).Start();

                /// <summary>
                /// The cast selects the string overload. Without it the call would resolve to this
                /// method itself.
                /// </summary>
                private void WriteLog(object message) => WriteLog((string)message);

                /// <summary>a side pane (not a document) is hidden</summary>
                private static void HideContent(DockContent pane) => pane.Hide();

                /// <summary>
                /// SetDesktopBounds takes desktop coordinates, which are relative to the working
                /// area, unlike Bounds.
                /// </summary>
                internal static void SetDesktopBounds(object form, Rectangle bounds) => ((Form)form).SetDesktopBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
    }
}
