/*
 * Code-behind handlers for an image viewer form with two scrollable views. ScrollHost is tied to
 * BackupImage and imagePath, and ViewportControl to CurrentImage and fallbackImagePath. The
 * handlers keep the views' scroll positions in step and fit the zoom to the smaller view on
 * layout. A mouse press, or a key press of Return, switches into ShowGrid mode by shuffling images
 * through BackupImage and overlayImage; mouse release, focus change or Return undoes it. The form
 * can also save a screenshot of itself and open either view's image in a borderless window
 * covering the current screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using ImageViewer4;
using ScrollablePanels;
using PixelScope2;

namespace App.Imaging
{
    public partial class ImageViewer4 : Form
    {
        /// <summary>
        /// Applies the scroll event's new value to ScrollHost on the scrolled axis and keeps the
        /// other axis where it is. The read-back offset is negative in WinForms, so it is negated
        /// before being passed back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePanelScroll(object sender, ScrollEventArgs e)
        {
            if (GetScrollOrientation(e) == ScrollOrientation.HorizontalScroll)
            {
                SetAutoScrollPosition(ScrollHost, new Point(GetScrollNewValue(e), -GetAutoScrollPosition(ScrollHost).Y));
            }
            else if (GetScrollOrientation(e) == ScrollOrientation.VerticalScroll)
            {
                SetAutoScrollPosition(ScrollHost, new Point(-GetAutoScrollPosition(ScrollHost).X, GetScrollNewValue(e)));
            }
            // Repaints ScrollHost so the moved content shows at once.
            RedrawControl(ScrollHost);
        }

        /// <summary>
        /// Mirror of HandlePanelScroll: the event's value moves ViewportControl instead of
        /// ScrollHost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePictureScroll(object sender, ScrollEventArgs e)
        {
            if (GetScrollOrientation(e) == ScrollOrientation.HorizontalScroll)
            {
                SetAutoScrollPosition(ViewportControl, new Point(GetScrollNewValue(e), -GetAutoScrollPosition(ViewportControl).Y));
            }
            else if (GetScrollOrientation(e) == ScrollOrientation.VerticalScroll)
            {
                SetAutoScrollPosition(ViewportControl, new Point(-GetAutoScrollPosition(ViewportControl).X, GetScrollNewValue(e)));
            }
            RedrawControl(ViewportControl);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLayout(object sender, EventArgs e)
        {
            // Takes the smaller width and the smaller height of the two views, so the fitted image
            // fits in both.
            Size viewSize = new Size(
                Min(GetClientSize(ScrollHost).Width, GetClientSize(ViewportControl).Width),
                Min(GetClientSize(ScrollHost).Height, GetClientSize(ViewportControl).Height));
            Rectangle area = new Rectangle(new Point(0, 0), viewSize);
            // The fit scale is the tighter of the two axis ratios. Example: a view of 800x500 and
            // a natural size of 1600x2000 give 0.5 and 0.25, so MinScale is 0.25.
            MinScale = MinOfFloats((float)area.Width / (float)NaturalWidth, (float)area.Height / (float)NaturalHeight);
            // Each layout pass resets the zoom to the fit scale, then snaps the zoom index and
            // notifies listeners, in that order.
            ZoomScale = MinScale;
            FindNearestZoomIndex();
            RaiseZoomChanged();
        }

        /// <summary>
        /// Enters ShowGrid mode. The guard keeps a second press from overwriting overlayImage with
        /// the already swapped BackupImage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleMouseDown2(object sender, MouseEventArgs e)
        {
            if (!ShowGrid)
            {
                // overlayImage holds the previous BackupImage so leaving the mode can put it back,
                // while BackupImage shows CurrentImage meanwhile.
                overlayImage = BackupImage;
                BackupImage = CurrentImage;
                ShowGrid = true;
                UpdateScrollState(true, false);
            }
        }

        /// <summary>
        /// Leaves ShowGrid mode by restoring the BackupImage saved on entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleMouseUp2(object sender, MouseEventArgs e)
        {
            if (ShowGrid)
            {
                BackupImage = overlayImage;
                ShowGrid = false;
                UpdateScrollState(true, false);
            }
        }

        /// <summary>
        /// Saves a screenshot of the window (licensed documents only); the toolbar hint is hidden
        /// while the screen is copied.
        /// </summary>
        private void SaveImageAs(object sender, EventArgs e)
        {
            // Returns without doing anything unless MatchesFilter accepts the form against
            // fu.DockState2.Document.
            if (!MatchesFilter(this, fu.DockState2.Document))
            {
                return;
            }
            // The hint text is cleared and the form repainted before the screen is copied, so the
            // text is not in the screenshot. It is set again at the end.
            helpButton2.Text = string.Empty;
            RedrawControl(this);
            SaveFileDialog dialog = new SaveFileDialog();
            try
            {
                SetDialogTitle(dialog, eha(1506));
                SetDialogFilter(dialog, eha(2186));
                // With the overwrite prompt off, an existing file of the chosen name is replaced
                // without asking.
                SetOverwritePrompt(dialog, false);
                if (ShowDialogResult(dialog) == DialogResult.OK)
                {
                    try
                    {
                        // Converts the client area to screen coordinates, because the pixels are
                        // copied from the screen rather than drawn from the controls.
                        Rectangle bounds = ConvertRectangleToScreen(this, GetClientBounds(this));
                        using (Bitmap shot = new Bitmap(bounds.Width, bounds.Height))
                        {
                            Graphics graphics = (Graphics)CreateGraphicsFromImage(shot);
                            try
                            {
                                CopyScreenRegion(graphics, bounds.Left, bounds.Top, 0, 0, shot.Size);
                                SaveImageToFile(shot, GetSelectedFileName(dialog), GetPngFormat());
                            }
                            finally
                            {
                                DisposeGraphics(graphics);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed capture or save is reported in a message, and the method
                        // carries on to restore the hint text.
                        ShowConfirmation(GetExceptionMessage(ex));
                    }
                }
            }
            finally
            {
                DisposeObject(dialog);
            }
            helpButton2.Text = eha(121642);
        }

        /// <summary>Once shown, the two views are centred after the first layout has run.</summary>
        private void OnCommandClicked(object sender, EventArgs e)
        {
            // Queued through StartInvokeDelegate rather than called directly.
            StartInvokeDelegate(this, new MethodInvoker(CenterViewport));
        }

        /// <summary>The header row, the splitter and the split view keep the toolbar columns in step.</summary>
        private void OnLayoutSizeChanged(object sender, EventArgs e)
        {
            ResizeStrips();
        }

        /// <summary>
        /// Like the size-change handlers, moving the splitter recomputes the strips.
        /// </summary>
        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            ResizeStrips();
        }

        private void OnSplitSizeChanged(object sender, EventArgs e)
        {
            ResizeStrips();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleExitRequest(object sender, EventArgs e)
        {
            CloseForm(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleFullscreenOn(object sender, MouseEventArgs e)
        {
            SetFullscreen(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleFullscreenOff(object sender, MouseEventArgs e)
        {
            SetFullscreen(false);
        }

        /// <summary>
        /// useBackup picks both the source (BackupImage or ScrollHost, with imagePath) and the
        /// fallback (CurrentImage or ViewportControl, with fallbackImagePath).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFullscreen(bool useBackup)
        {
            bool captured;
            Bitmap image = CaptureImage(useBackup, out captured);
            // No viewer opens when neither the stored image nor a rendered copy is available.
            if (image == null)
            {
                return;
            }
            string path = (string)(useBackup ? imagePath : fallbackImagePath);
            ImageViewerForm viewer = new ImageViewerForm(image, path, captured);
            Screen screen = (Screen)GetScreenFromControl(this);
            // A manual start position lets the screen bounds set below take effect. The window is
            // made borderless and Normal first, then sized to the screen holding this form, then
            // maximized.
            SetStartPosition(viewer, FormStartPosition.Manual);
            SetBorderStyle(viewer, FormBorderStyle.None);
            SetWindowState(viewer, FormWindowState.Normal);
            SetControlBounds(viewer, GetScreenBounds(screen));
            SetDesktopBounds(viewer, GetScreenBounds(screen));
            SetTopMost(viewer, true);
            BringFormToFront(viewer);
            // The bounds are set again after the window is brought to the front, before it is
            // maximized on that screen.
            SetControlBounds(viewer, GetScreenBounds(screen));
            SetWindowState(viewer, FormWindowState.Maximized);
            ShowControl(viewer);
            ActivateForm(viewer);
        }

        /// <summary>
        /// captured is true only when the returned bitmap was newly rendered from a panel rather
        /// than the stored image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap CaptureImage(bool useBackup, out bool captured)
        {
            captured = false;
            Bitmap image = (Bitmap)(useBackup ? BackupImage : CurrentImage);
            // A stored image is used only if it is larger than 1x1. A 1x1 or null image falls
            // through to rendering the matching panel.
            if (IsSizeValid(image))
            {
                return image;
            }
            FlickerFreePanel panel = (FlickerFreePanel)(useBackup ? ScrollHost : ViewportControl);
            Bitmap rendered = RenderControlToBitmap(panel);
            if (rendered != null)
            {
                captured = true;
                return rendered;
            }
            // When rendering fails too, the stored image comes back as it is, which may be null or
            // tiny.
            return image;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsSizeValid(object image)
        {
            return image != null && GetImageWidth(image) > 1 && GetImageHeight(image) > 1;
        }

        /// <summary>
        /// Returns a new 32-bit ARGB bitmap the caller owns, or null if the control has no live
        /// handle, has an empty client area, or the screen copy throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap RenderControlToBitmap(Control control)
        {
            if (control == null || IsControlDisposed(control) || !IsHandleReady(control))
            {
                return null;
            }
            Size size = GetClientSize(control);
            if (size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            string error;
            // Tries the interop capture of the last presented surface first. The error text is not
            // used.
            if (PixelScopeInterop.CaptureLastPresentedSurfaceToBitmap(GetHandle(control), bitmap, out error))
            {
                return bitmap;
            }
            try
            {
                // Fallback: copies the control's client area from the screen, starting at its
                // top-left corner in screen coordinates.
                Point origin = MapPointToScreen(control, Point.Empty);
                Graphics graphics = (Graphics)CreateGraphicsFromImage(bitmap);
                try
                {
                    CopyScreenArea(graphics, origin, Point.Empty, GetClientSize(control));
                }
                finally
                {
                    if (graphics != null)
                    {
                        DisposeObject(graphics);
                    }
                }
                return bitmap;
            }
            catch
            {
                // On failure the bitmap is disposed so a half-filled image is never returned.
                DisposeImage(bitmap);
                return null;
            }
        }

        /// <summary>
        /// Losing focus leaves ShowGrid mode the same way a mouse release does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleFocusChange(object sender, EventArgs e)
        {
            if (ShowGrid)
            {
                ShowGrid = false;
                BackupImage = overlayImage;
                UpdateScrollState(true, false);
            }
        }

        /// <summary>
        /// Return only leaves ShowGrid mode here. Entering it by key is handled in HandleEscapeKey.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleEnterKey(object sender, KeyEventArgs e)
        {
            if (GetKeyCode(e) == Keys.Return && ShowGrid)
            {
                BackupImage = overlayImage;
                ShowGrid = false;
                UpdateScrollState(true, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleEscapeKey(object sender, KeyEventArgs e)
        {
            // Escape closes the form and skips the Return check.
            if (GetKeyCode(e) == Keys.Escape)
            {
                CloseForm(this);
                return;
            }
            // Return enters ShowGrid mode with the same image shuffle as a mouse press.
            if (GetKeyCode(e) == Keys.Return && !ShowGrid)
            {
                overlayImage = BackupImage;
                BackupImage = CurrentImage;
                ShowGrid = true;
                UpdateScrollState(true, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // infoLabel is disposed only on an explicit dispose, before the base form releases its
            // own components.
            if (disposing && infoLabel != null)
            {
                DisposeObject(infoLabel);
            }
            base.Dispose(disposing);
        }
    }
}
