using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using App.Reporting2;
using Reading;
using Imaging10;
using Hosting;
using ImageFilters2;
using ImageProcessing;
using ImageViewer2;
using Rendering5;
using at;
using fa;
using gq;
using hp;
using ir;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Saves a decoded buffer to disk and reports each outcome through the log callback. It
        /// returns true only when the written file exists and is non-empty. Every failure path,
        /// including any exception caught at the bottom, logs a message and returns false instead
        /// of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveBitmapToFile(ImageBuffer buffer, FilterPanel.DecodeRequest request, string path, Action<string> log)
        {
            try
            {
                // A null buffer is rejected before anything else, so none of the later steps has
                // to handle it.
                if (buffer == null)
                {
                    log.Invoke(ResourceStrings.GetString(224182));
                    return false;
                }
                // Only hardware-surface buffers get past this check. Any other kind is logged with
                // its kind appended and rejected before any decoding is attempted.
                if (buffer.Kind != ImageKind.HardwareSurface)
                {
                    log.Invoke(ResourceStrings.GetString(224310) + buffer.Kind);
                    return false;
                }
                // TryOpenBitmap returns the bitmap and an error text. On failure, that error text
                // is appended to the log line.
                if (!BitmapCodec.TryOpenBitmap(buffer, request, out Bitmap bitmap, out string error))
                {
                    log.Invoke(ResourceStrings.GetString(224254) + error);
                    return false;
                }
                // The bitmap is disposed only after the save and the log line, because the log
                // line reads its Width and Height.
                using (bitmap)
                {
                    // For a bare file name with no folder part, GetDirectoryName returns an empty
                    // string. In that case no folder is created and the file lands in the current
                    // directory.
                    string directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // Bmp is the fallback format. The extension is compared case-insensitively
                    // with three resource strings: a match on the first selects Png, a match on
                    // either of the other two selects Jpeg, and any other extension (or none)
                    // keeps Bmp.
                    ImageFormat format = ImageFormat.Bmp;
                    string extension = Path.GetExtension(path);
                    if (string.Equals(extension, ResourceStrings.GetString(117356), StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Png;
                    }
                    else if (string.Equals(extension, ResourceStrings.GetString(117332), StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ResourceStrings.GetString(117416), StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Jpeg;
                    }
                    bitmap.Save(path, format);
                    // The size is read back from the file system after Save. If the file is not
                    // there, the size counts as 0 and the method returns false even though Save
                    // did not throw.
                    long length = File.Exists(path) ? new FileInfo(path).Length : 0L;
                    log.Invoke(ResourceStrings.GetString(224028) + path + ResourceStrings.GetString(224086) + length + ResourceStrings.GetString(224104) + bitmap.Width + ResourceStrings.GetString(115682) + bitmap.Height);
                    return length > 0L;
                }
            }
            catch (Exception ex)
            {
                // Only the exception type name and message are logged. The stack trace is dropped,
                // and the caller just sees false.
                log.Invoke(ResourceStrings.GetString(224120) + ex.GetType().Name + ResourceStrings.GetString(123126) + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Describes an array by its first element, or by a placeholder string when the array is
        /// null or empty. In Green mode the element count is appended as well. For example, a
        /// three-element array in Green mode gives the first element's text, then a separator, "3"
        /// and a closing string. The value must be castable to Array, and the first-element read
        /// casts it to object[].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DescribeArrayValue(object value, MatchMode mode)
        {
            string text;
            if (value == null || ((Array)value).Length == 0)
            {
                text = ResourceStrings.GetString(224400);
            }
            else
            {
                text = Convert.ToString(((object[])value)[0]);
            }
            // The second null test stops Green mode from calling Length on a null value. A null
            // value therefore returns only the placeholder, whatever the mode.
            if (mode != MatchMode.Green || value == null)
            {
                return text;
            }
            return string.Concat(text, ResourceStrings.GetString(224428), ((Array)value).Length.ToString(), ResourceStrings.GetString(124074));
        }
        /// <summary>
        /// Builds one line from nine metadata values, each preceded by its own label string and
        /// turned to text with ToString. A null metadata object returns a single placeholder string
        /// instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DescribeMetadata(object metadata)
        {
            if (metadata == null)
            {
                return ResourceStrings.GetString(180264);
            }
            return string.Concat(new string[] { ResourceStrings.GetString(190638), GetMetadataValue1(metadata).ToString(), ResourceStrings.GetString(187876), GetMetadataValue2(metadata).ToString(), ResourceStrings.GetString(124080), GetMetadataValue3(metadata).ToString(), ResourceStrings.GetString(213280), GetMetadataValue4(metadata).ToString(), ResourceStrings.GetString(186886), GetMetadataValue5(metadata).ToString(), ResourceStrings.GetString(224452), GetMetadataValue6(metadata).ToString(), ResourceStrings.GetString(224474), GetMetadataValue7(metadata).ToString(), ResourceStrings.GetString(224496), GetMetadataValue8(metadata).ToString(), ResourceStrings.GetString(186656), GetMetadataValue9(metadata).ToString() });
        }
        /// <summary>
        /// Writes the image behind a dock document to the path held in dockStateCache, then closes
        /// through RequestClose with a status string. RequestClose is reached on every path,
        /// including errors. The extension-to-format rule is the same as in SaveBitmapToFile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportDocumentImage(ImageDockContent document)
        {
            try
            {
                // A missing document and a missing bitmap source both trace a reason and close
                // with the same failure status.
                if (document == null)
                {
                    TraceLine(ResourceStrings.GetString(224522));
                    RequestClose(ResourceStrings.GetString(219440));
                    return;
                }
                // The cache field is cast straight to string. If it holds any other type, the
                // InvalidCastException is caught below and the method closes with the error
                // status.
                string path = (string)dockStateCache;
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                ImageFormat format = ImageFormat.Bmp;
                string extension = Path.GetExtension(path);
                if (string.Equals(extension, ResourceStrings.GetString(117356), StringComparison.OrdinalIgnoreCase))
                {
                    format = ImageFormat.Png;
                }
                else if (string.Equals(extension, ResourceStrings.GetString(117332), StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ResourceStrings.GetString(117416), StringComparison.OrdinalIgnoreCase))
                {
                    format = ImageFormat.Jpeg;
                }
                BitmapSource source = GetBitmapSource(document);
                if (source == null)
                {
                    TraceLine(ResourceStrings.GetString(224604));
                    RequestClose(ResourceStrings.GetString(219440));
                    return;
                }
                bool saved = SaveBitmapSource(source, path, format);
                // The file size is measured only when SaveBitmapSource reports success. Otherwise
                // 0 is traced.
                long length = saved && File.Exists(path) ? new FileInfo(path).Length : 0L;
                TraceLine(string.Concat(new string[] { ResourceStrings.GetString(224690), saved ? ResourceStrings.GetString(224748) : ResourceStrings.GetString(224732), ResourceStrings.GetString(215382), path, ResourceStrings.GetString(224086), length.ToString(), ResourceStrings.GetString(181062), GetCaptionText(document) }));
                // The close status depends only on the save result, not on the measured size.
                RequestClose(saved ? ResourceStrings.GetString(224756) : ResourceStrings.GetString(219440));
            }
            catch (Exception ex)
            {
                TraceLine(string.Concat(ResourceStrings.GetString(224120), ex.GetType().Name, ResourceStrings.GetString(123126), ex.Message));
                RequestClose(ResourceStrings.GetString(224796));
            }
        }
        /// <summary>
        /// Tests the Duplicate action by counting dock contents just before and just after it runs.
        /// Success means only that the count grew; for example, 2 before and 3 after counts as
        /// success. A duplicate added later, after ApplyAction returns, would not be counted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportDocumentCounts(ImageDockContent document)
        {
            try
            {
                if (document == null)
                {
                    TraceLine(ResourceStrings.GetString(224856));
                    RequestClose(ResourceStrings.GetString(224940));
                    return;
                }
                // Counts include every dock content, not just image documents.
                int countBefore = dockPanel.Contents.Count;
                ApplyAction(document, ActionKind.Duplicate);
                int countAfter = dockPanel.Contents.Count;
                bool increased = countAfter > countBefore;
                TraceLine(string.Concat(new string[] { ResourceStrings.GetString(224996), increased ? ResourceStrings.GetString(224748) : ResourceStrings.GetString(224732), ResourceStrings.GetString(225040), countBefore.ToString(), ResourceStrings.GetString(195638), countAfter.ToString(), ResourceStrings.GetString(181062), GetCaptionText(document) }));
                RequestClose(increased ? ResourceStrings.GetString(225060) : ResourceStrings.GetString(224940));
            }
            catch (Exception ex)
            {
                TraceLine(string.Concat(ResourceStrings.GetString(225102), ex.GetType().Name, ResourceStrings.GetString(123126), ex.Message));
                RequestClose(ResourceStrings.GetString(225166));
            }
        }
        /// <summary>
        /// Compares the first two live image documents in dock-panel order. If both are device
        /// documents, isShowingDiff is checked first and starts the shortcut compare; otherwise
        /// isDiffAllowed opens the mismatch window. If neither applies, OpenCompareWindow is tried.
        /// Only when that returns false does the method fall back to tracing bitmap availability
        /// and closing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunCompareSequence()
        {
            try
            {
                List<ImageDockContent> documents = new List<ImageDockContent>();
                for (int index = 0; index < dockPanel.Contents.Count; index++)
                {
                    ImageDockContent document = dockPanel.Contents[index] as ImageDockContent;
                    // Disposed documents are skipped, so they neither count toward the
                    // two-document minimum nor get picked as left or right.
                    if (document != null && !document.IsDisposed)
                    {
                        documents.Add(document);
                    }
                }
                // With fewer than two usable documents, the count is traced and the method closes
                // with the failure status. For example, one image plus several tool windows gives
                // a count of 1.
                if (documents.Count < 2)
                {
                    TraceLine(string.Concat(ResourceStrings.GetString(225228), documents.Count.ToString()));
                    RequestClose(ResourceStrings.GetString(225290));
                    return;
                }
                ImageDockContent left = documents[0];
                ImageDockContent right = documents[1];
                // Both documents must be device documents. If only one is, control drops through
                // to OpenCompareWindow.
                if (IsDeviceDocument(left) && IsDeviceDocument(right))
                {
                    if (isShowingDiff)
                    {
                        StartShortcutCompare(left, right, documents);
                        return;
                    }
                    if (isDiffAllowed)
                    {
                        OpenMismatchWindow(left, right);
                        return;
                    }
                }
                // A true result means the compare window handled the request, either by opening or
                // by reporting a shutdown after an error, so the fallback below is skipped.
                if (OpenCompareWindow(left, right, documents.Count))
                {
                    return;
                }
                // These bitmaps are fetched only for the diagnostic trace and the close status,
                // and are disposed right after the trace.
                Bitmap leftBitmap = GetContentBitmap(left);
                Bitmap rightBitmap = GetContentBitmap(right);
                bool bothAvailable = leftBitmap != null && rightBitmap != null;
                TraceLine(string.Concat(new string[] { ResourceStrings.GetString(225332), documents.Count.ToString(), ResourceStrings.GetString(220078), bothAvailable.ToString(), ResourceStrings.GetString(125014), GetCaptionText(left), ResourceStrings.GetString(123942), GetCaptionText(right), ResourceStrings.GetString(225396), IsDeviceDocument(left).ToString(), ResourceStrings.GetString(225426), IsDeviceDocument(right).ToString(), ResourceStrings.GetString(225458), leftBitmap != null ? string.Concat(leftBitmap.Width.ToString(), ResourceStrings.GetString(115682), leftBitmap.Height.ToString()) : ResourceStrings.GetString(180264), ResourceStrings.GetString(225482), rightBitmap != null ? string.Concat(rightBitmap.Width.ToString(), ResourceStrings.GetString(115682), rightBitmap.Height.ToString()) : ResourceStrings.GetString(180264) }));
                if (leftBitmap != null)
                {
                    leftBitmap.Dispose();
                }
                if (rightBitmap != null)
                {
                    rightBitmap.Dispose();
                }
                // The close status depends only on whether both bitmaps could be obtained.
                RequestClose(bothAvailable ? ResourceStrings.GetString(225508) : ResourceStrings.GetString(225290));
            }
            catch (Exception ex)
            {
                TraceLine(string.Concat(ResourceStrings.GetString(225550), ex.GetType().Name, ResourceStrings.GetString(123126), ex.Message));
                RequestClose(ResourceStrings.GetString(225600));
            }
        }
        /// <summary>
        /// Opens a full-screen viewer on the frame sources of two documents. It first stores in a
        /// CompareContext the values the context's timer handler can check against the viewer. It
        /// returns false only when either source lookup fails, so the caller can fall back. On an
        /// exception it reports a shutdown and returns true, so the fallback does not also run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool OpenCompareWindow(ImageDockContent left, ImageDockContent right, int documentCount)
        {
            CompareContext context = new CompareContext();
            context.Owner = this;
            context.docCount = documentCount;
            context.leftDoc = left;
            context.rightDoc = right;
            IFrameSource leftSource = null;
            IFrameSource rightSource = null;
            ImageViewerForm viewer = null;
            try
            {
                string leftInfo = null;
                string rightInfo = null;
                // The || short-circuits: if the left lookup fails, the right one is never tried
                // and its source stays null. Any source already obtained is disposed here, because
                // no viewer will take it.
                if (!TryGetContentInfo(context.leftDoc, out leftSource, out leftInfo) || !TryGetContentInfo(context.rightDoc, out rightSource, out rightInfo))
                {
                    TraceLine(string.Concat(new string[] { ResourceStrings.GetString(225648), context.docCount.ToString(), ResourceStrings.GetString(125014), GetCaptionText(context.leftDoc), ResourceStrings.GetString(123942), GetCaptionText(context.rightDoc), ResourceStrings.GetString(225742), leftInfo ?? string.Empty, ResourceStrings.GetString(225768), rightInfo ?? string.Empty }));
                    if (leftSource != null)
                    {
                        leftSource.Dispose();
                    }
                    if (rightSource != null)
                    {
                        rightSource.Dispose();
                    }
                    return false;
                }
                // The expected frame count is the largest of 1, the left count and the right
                // count. For example, 0 and 5 give 5, and 0 and 0 give 1.
                context.expectedEffective = Math.Max(Math.Max(1, GetFrameCount(leftSource)), GetFrameCount(rightSource));
                // Flags unequal frame counts, such as 1 against 5.
                context.expectedMismatch = GetFrameCount(leftSource) != GetFrameCount(rightSource);
                context.leftSequence = GetFrameSequence(leftSource);
                context.rightSequence = GetFrameSequence(rightSource);
                // Set only when both sources derive from FrameSourceBase.
                context.expectedGpuSurface = leftSource is FrameSourceBase && rightSource is FrameSourceBase;
                viewer = new ImageViewerForm(leftSource, rightSource, this, FindPane(context.leftDoc), FindPane(context.rightDoc));
                // From here on the viewer owns both sources. Clearing the locals keeps the catch
                // block from disposing sources the viewer is already using.
                leftSource = null;
                rightSource = null;
                // Borderless, sized to the bounds of the screen that holds the main form, then
                // maximized, so the viewer covers that monitor.
                viewer.FormBorderStyle = FormBorderStyle.None;
                viewer.StartPosition = FormStartPosition.CenterScreen;
                Screen screen = Screen.FromControl(this);
                viewer.DesktopBounds = screen.Bounds;
                viewer.WindowState = FormWindowState.Maximized;
                viewer.Show();
                viewer.Activate();
                viewer.Focus();
                context.compareForTimer = viewer;
                // A Windows Forms timer raises Tick on the UI thread. Its interval is
                // autoHideWidth, raised to 100 ms when smaller.
                context.compareTimer = new Timer();
                context.compareTimer.Interval = Math.Max(100, autoHideWidth);
                context.compareTimer.Tick += new EventHandler(context.OnCompareTick);
                context.compareTimer.Start();
                return true;
            }
            catch (Exception ex)
            {
                // Sources are disposed here only if the viewer never took them. A viewer that was
                // created is closed.
                if (leftSource != null)
                {
                    leftSource.Dispose();
                }
                if (rightSource != null)
                {
                    rightSource.Dispose();
                }
                if (viewer != null && !viewer.IsDisposed)
                {
                    viewer.Close();
                }
                TraceLine(string.Concat(ResourceStrings.GetString(225796), ex.GetType().Name, ResourceStrings.GetString(123126), ex.Message));
                // Status code 3 goes with this shutdown report. The method then returns true.
                ReportShutdown(ResourceStrings.GetString(225862), 3);
                return true;
            }
        }
        /// <summary>
        /// Opens a full-screen viewer built from device state copied out of both documents'
        /// Metrics, then starts a timer whose Tick runs the mismatch context's handler. Both
        /// documents are stored in the context before DisposeContents runs. Failures are not
        /// returned to the caller; they end in ReportShutdown with code 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenMismatchWindow(ImageDockContent left, ImageDockContent right)
        {
            MismatchContext context = new MismatchContext();
            context.leftDoc = left;
            context.rightDoc = right;
            context.Owner = this;
            ImageViewerForm viewer = null;
            try
            {
                DisposeContents();
                // Each device-state field is reset to its default before CopySettings fills it by
                // reference, so CopySettings starts from a default value.
                leftDocument = default(AnimatedImagePanel.DeviceState);
                GetDockTheme().CopySettings(context.leftDoc.Metrics, ref leftDocument);
                rightDocument = default(AnimatedImagePanel.DeviceState);
                GetDockTheme().CopySettings(context.rightDoc.Metrics, ref rightDocument);
                viewer = new ImageViewerForm(leftDocument, rightDocument, this);
                viewer.FormBorderStyle = FormBorderStyle.None;
                viewer.StartPosition = FormStartPosition.CenterScreen;
                Screen screen = Screen.FromControl(this);
                viewer.DesktopBounds = screen.Bounds;
                viewer.WindowState = FormWindowState.Maximized;
                viewer.Show();
                viewer.Activate();
                viewer.Focus();
                context.compareForTimer = viewer;
                context.mismatchTimer = new Timer();
                // Uses the same interval rule as the compare window: autoHideWidth, with a floor
                // of 100 ms.
                context.mismatchTimer.Interval = Math.Max(100, autoHideWidth);
                context.mismatchTimer.Tick += new EventHandler(context.OnMismatchTick);
                context.mismatchTimer.Start();
            }
            catch (Exception ex)
            {
                if (viewer != null && !viewer.IsDisposed)
                {
                    viewer.Close();
                }
                TraceLine(string.Concat(ResourceStrings.GetString(225926), ex.GetType().Name, ResourceStrings.GetString(123126), ex.Message));
                ReportShutdown(ResourceStrings.GetString(225984), 3);
            }
        }
        /// <summary>
        /// Sets up the viewer the same way as the mismatch window, copying device state from the
        /// two documents. The difference is that the context keeps the whole document list, not
        /// just the pair, and the timer runs OnShortcutTick. Errors close any viewer that was
        /// created and report a shutdown with code 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartShortcutCompare(ImageDockContent left, ImageDockContent right, List<ImageDockContent> documents)
        {
            ShortcutContext context = new ShortcutContext();
            context.docs = documents;
            context.Owner = this;
            ImageViewerForm viewer = null;
            try
            {
                DisposeContents();
                leftDocument = default(AnimatedImagePanel.DeviceState);
                GetDockTheme().CopySettings(left.Metrics, ref leftDocument);
                rightDocument = default(AnimatedImagePanel.DeviceState);
                GetDockTheme().CopySettings(right.Metrics, ref rightDocument);
                // The viewer is built from the two device-state fields just filled. Those fields
                // live on the form, so a later compare overwrites them.
                viewer = new ImageViewerForm(leftDocument, rightDocument, this);
                viewer.FormBorderStyle = FormBorderStyle.None;
                viewer.StartPosition = FormStartPosition.CenterScreen;
                Screen screen = Screen.FromControl(this);
                viewer.DesktopBounds = screen.Bounds;
                viewer.WindowState = FormWindowState.Maximized;
                viewer.Show();
                viewer.Activate();
                viewer.Focus();
                context.compareForTimer = viewer;
                context.shortcutTimer = new Timer();
                context.shortcutTimer.Interval = Math.Max(100, autoHideWidth);
                context.shortcutTimer.Tick += new EventHandler(context.OnShortcutTick);
                context.shortcutTimer.Start();
            }
            catch (Exception ex)
            {
                if (viewer != null && !viewer.IsDisposed)
                {
                    viewer.Close();
                }
                TraceLine(ResourceStrings.GetString(226040) + ex.GetType().Name + ResourceStrings.GetString(123126) + ex.Message);
                ReportShutdown(ResourceStrings.GetString(226098), 3);
            }
        }
        /// <summary>
        /// Maps the six named modes to the codes 1 through 6, in the order of the cases. For
        /// example, SwapLeft gives 4. Any other value, including an integer cast to the enum
        /// without a name, gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint MapViewModeToFlag(BitmapCacheKey mode)
        {
            switch (mode)
            {
                case BitmapCacheKey.FadeOut:
                    return 1u;
                case BitmapCacheKey.FadeIn:
                    return 2u;
                case BitmapCacheKey.Alternate:
                    return 3u;
                case BitmapCacheKey.SwapLeft:
                    return 4u;
                case BitmapCacheKey.SwapRight:
                    return 5u;
                case BitmapCacheKey.Load:
                    return 6u;
                default:
                    return 0u;
            }
        }
    }
}
