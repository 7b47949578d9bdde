/*
 * Exports the active document to an image file and keeps the side panels in step with docking
 * events. The export path runs ResolveFormatName, GetFormatIndex and GetImageFormat to preset the
 * save dialog. The extension the user types then decides the final format, which is stored back in
 * SelectedFormat for the next export before the processed image goes to WriteBitmap. The event
 * handlers check that their sender is the expected panel or document and is visible or active
 * before they re-render. SetMinimumExtent and HasHiddenExtent share LastExtent as a tick-count
 * deadline that mutes drag handling until it passes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Common;
using App.Docking2;
using App.Docking3;
using DockingEvents;
using Hosting;
using ImageViewer3;
using PropertyGridDocking;
using Settings;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Export goes ahead only when IsInDockState reports the Float state and a document is
        /// active; if either check fails, the method returns with no dialog.
        /// </summary>
        private void RunExportFlow()
        {
            if (!IsInDockState(fu.DockState2.Float))
                return;

            DockContent content = (DockContent)dockPanel.ActiveDocument;
            if (content == null)
                return;

            // The suggested name joins the file's stem with the resolved extension: FilePath
            // scan.tif with SelectedFormat ".BMP" gives scan.bmp. Documents without a file path
            // use their tab text instead.
            string formatName = ResolveFormatName();
            if (content is ImageDockContent && ((ImageDockContent)content).FilePath != null)
                ImageWriter.FileName = Path.GetFileNameWithoutExtension(((ImageDockContent)content).FilePath) + formatName;
            else
                ImageWriter.FileName = Path.GetFileNameWithoutExtension(content.Text) + formatName;

            ImageWriter.FilterIndex = GetFormatIndex(formatName);
            ImageWriter.DefaultExt = formatName.TrimStart(new char[] { '.' });
            // This format is only a preset; the branch below replaces it based on the chosen file
            // name.
            ImageFormat format = GetImageFormat(formatName);

            if (ImageWriter.ShowDialog(this) != DialogResult.OK)
                return;

            // The typed extension wins over the dialog filter, so picking the BMP filter but
            // typing photo.png saves a PNG. Each branch also writes SelectedFormat so the next
            // export starts from this choice, and an unknown extension such as .gif falls back to
            // PNG.
            string ext = Path.GetExtension(ImageWriter.FileName).ToLower();
            if (ext == ".jpg" || ext == "<unreadable>")
            {
                format = ImageFormat.Jpeg;
                ImageWriter.FilterIndex = 1;
                SelectedFormat = ".jpg";
            }
            else if (ext == ".png")
            {
                format = ImageFormat.Png;
                ImageWriter.FilterIndex = 2;
                SelectedFormat = ".png";
            }
            else if (ext == ".bmp")
            {
                format = ImageFormat.Bmp;
                ImageWriter.FilterIndex = 3;
                SelectedFormat = ".bmp";
            }
            else
            {
                format = ImageFormat.Png;
                ImageWriter.FilterIndex = 2;
                SelectedFormat = ".png";
            }

            ImageDockContent imageContent = content as ImageDockContent;
            Bitmap bitmap = null;
            try
            {
                if (imageContent != null)
                {
                    // The returned bitmap is disposed here if anything fails, and by the using
                    // block below after writing. A null result is turned into an exception so it
                    // reaches the same error message.
                    bitmap = imageContent.CloneImageProcessed(true);
                    if (bitmap == null)
                        throw new InvalidOperationException(Translate("<unreadable>"));
                }
            }
            catch (Exception ex)
            {
                if (bitmap != null)
                    bitmap.Dispose();
                MessageDialogs.ShowMessage(Translate("<unreadable>") + ex.Message, Translate("<unreadable>"), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return;
            }

            try
            {
                // The bitmap is disposed whether or not the write succeeds; write errors are shown
                // to the user and not rethrown.
                using (bitmap)
                {
                    WriteBitmap(bitmap, ImageWriter.FileName, format);
                }
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowMessage(Translate("保存失敗： ") + ex.Message, Translate("<unreadable>"), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Reduces SelectedFormat, ignoring case, to one of three extensions: null or empty gives
        /// .png, the second JPEG spelling maps to .jpg, and any other unknown value also becomes
        /// .png.
        /// </summary>
        private string ResolveFormatName()
        {
            string name = string.IsNullOrEmpty(SelectedFormat) ? ".png" : SelectedFormat.ToLowerInvariant();

            if (name == "<unreadable>")
                return ".jpg";
            if (name == ".jpg" || name == ".png" || name == ".bmp")
                return name;
            return ".png";
        }

        /// <summary>
        /// Maps an extension to the dialog's 1-based filter position, in the same order the export
        /// branches set: JPEG 1, PNG 2, BMP 3. Null and unknown values land on PNG.
        /// </summary>
        private static int GetFormatIndex(string formatName)
        {
            string name = (formatName ?? string.Empty).ToLowerInvariant();

            if (name == ".jpg" || name == "<unreadable>")
                return 1;
            if (name == ".bmp")
                return 3;
            return 2;
        }

        /// <summary>
        /// Uses the same tests and the same PNG fallback as GetFormatIndex, so the preset filter
        /// and the preset format agree.
        /// </summary>
        private static ImageFormat GetImageFormat(string formatName)
        {
            string name = (formatName ?? string.Empty).ToLowerInvariant();

            if (name == ".jpg" || name == "<unreadable>")
                return ImageFormat.Jpeg;
            if (name == ".bmp")
                return ImageFormat.Bmp;
            return ImageFormat.Png;
        }

        private static void WriteBitmap(Image image, string path, ImageFormat format)
        {
            if (image == null)
                throw new ArgumentNullException("sourceBitmap");

            // Formats other than JPEG, and images already in 24-bit RGB, are saved as they are.
            // JPEG holds no alpha channel, so images in other pixel formats are first drawn onto
            // an opaque 24-bit canvas.
            if (format == null || format.Guid != ImageFormat.Jpeg.Guid || image.PixelFormat == PixelFormat.Format24bppRgb)
            {
                image.Save(path, format);
                return;
            }

            using (Bitmap converted = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics gfx = Graphics.FromImage(converted))
                {
                    // Clearing to white first makes transparent pixels come out white rather than
                    // black in the JPEG.
                    gfx.Clear(Color.White);
                    gfx.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                }
                converted.Save(path, format);
            }
        }

        private void OnContentActivated(object sender, EventArgs e)
        {
            HistogramPanel panel = sender as HistogramPanel;
            // Only a visible HistogramPanel is refreshed; a hidden one suspends histogram work
            // instead, and any other sender is ignored.
            if (panel == null || !panel.Visible)
            {
                if (panel != null)
                    SuspendHistogram();
                return;
            }

            DockContent content = (DockContent)dockPanel.ActiveDocument;
            if (content != null && content is ImageDockContent)
            {
                // Header and back button are enabled only while the active document has a
                // source besides its image: its raw data or its samples.
                if (((ImageDockContent)content).IsSelected() || ((ImageDockContent)content).IsEngaged())
                {
                    panel.Header.Enabled = true;
                    panel.BackButton.Enabled = true;
                }
                else
                {
                    panel.Header.Enabled = false;
                    panel.BackButton.Enabled = false;
                }
                // Focus moves to the OK button each time an image document is active.
                panel.ActiveControl = panel.OkButton;
            }

            // RenderElement also runs when the active document is not an image, and then receives
            // null.
            RenderElement(dockPanel.ActiveDocument as ImageDockContent);
        }

        private void OnContentHidden(object sender, EventArgs e)
        {
            PreviewDockContent preview = sender as PreviewDockContent;

            // The toolbar check mirrors the preview's hidden state, and it is set before the
            // visibility check can return.
            if (ToolbarHost != null && preview != null)
                ToolbarHost.Checked = preview.IsHidden;

            if (preview == null || !preview.Visible)
                return;

            DockContent content = (DockContent)dockPanel.ActiveDocument;
            // A non-image active document is passed as null.
            preview.SetActivePane(content as ImageDockContent);
            preview.Refresh();
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // hasPane sets three things at once, and each update is skipped while ActiveContent is
            // null.
            bool hasPane = HasDocumentPane();

            if (SizeHost != null && ActiveContent != null)
                SizeHost.Enabled = hasPane;

            if (VisibilityHost != null && ActiveContent != null)
                VisibilityHost.Checked = hasPane;

            if (ActiveContent != null)
                ((WindowSettings)Binder).ShowStatus = hasPane;

            // RefreshLayout runs only when content is active and no document pane exists.
            if (ActiveContent == null || hasPane)
                return;

            RefreshLayout();
        }

        private void OnPanelShown(object sender, EventArgs e)
        {
            PropertyGridPanel panel = sender as PropertyGridPanel;
            if (panel == null || !panel.Visible)
                return;

            // The grid layout is updated only while the panel is visible, and receives null when
            // the active document is not an image.
            UpdateLayout(dockPanel.ActiveDocument as ImageDockContent);
        }

        private void OnContentDocked(object sender, EventArgs e)
        {
            // While isActive is set, docking changes are ignored, so the render, layout and
            // caption updates below do not run.
            if (isActive)
                return;

            // A document leaves the panel (Unknown) as it is disposed, its image already gone.
            ImageDockContent content = sender as ImageDockContent;
            if (!IsActiveElement(content) || content.DockState == DockState.Unknown)
                return;

            RenderElement(content);
            UpdateLayout(content);
            UpdateCaption(content);
        }

        private void OnContentClosed(object sender, EventArgs e)
        {
            ImageDockContent content = sender as ImageDockContent;
            // Only the active element's zoom label is refreshed on close.
            if (IsActiveElement(content))
                UpdateZoomLabel(content);
        }

        private void OnContentDragged(object sender, PositionEventArgs e)
        {
            // Mouse moves are forwarded only if every guard passes: live, visible active content,
            // no pending LastExtent deadline, no lock, isActive unset, and a sender that is the
            // active image document.
            if (activeContent == null || activeContent.IsDisposed || !activeContent.Visible)
                return;

            if (HasHiddenExtent())
                return;

            if (IsLocked || isActive)
                return;

            ImageDockContent content = sender as ImageDockContent;
            if (content == null || !IsActiveElement(content))
                return;

            // When IsEntryVisible is true, the real cursor position is replaced by (-1, -1), a
            // point outside any image.
            if (!IsEntryVisible(content))
                GetMainMenuSource().HandleMouseMove(content, e.Location);
            else
                GetMainMenuSource().HandleMouseMove(content, new Point(-1, -1));
        }

        internal void SetMinimumExtent(int duration)
        {
            // Moves the deadline later but does not pull a later one earlier, and Math.Max makes a
            // zero or negative duration count as 1 ms. The difference test copes with TickCount
            // wrapping: with LastExtent near int.MaxValue and until wrapped to a negative value,
            // until - LastExtent still overflows to a small positive number.
            int until = Environment.TickCount + Math.Max(1, duration);
            if (until - LastExtent > 0)
                LastExtent = until;
        }

        internal bool HasHiddenExtent()
        {
            // Stays true until TickCount reaches LastExtent; the subtraction form keeps this
            // working when TickCount wraps around.
            return LastExtent - Environment.TickCount > 0;
        }
    }
}
