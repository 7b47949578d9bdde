/*
 * Implements the view commands of a two-panel image form: resetting and fitting the zoom, saving a
 * screenshot, temporarily swapping in the overlay image while the mouse is held, opening either
 * image in a borderless window, and paging through a grid of frames. The zoom state in zoomFactor,
 * RightZoom and zoomIndex is shared by these methods. RecalculateLayout rescales each panel's
 * scroll position itself, while the fit handlers set the zoom directly and then rely on
 * FindZoomStepIndex and ApplyLayout. StartDragOperation and FinishDragOperation are meant to run
 * as a pair, linked by ShowGuides, cachedThumbnail and two pending flags.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ScrollablePanels;

namespace ImageViewer2
{
	public partial class ImageViewerForm : Form
	{
		/// <summary>
		/// Resets both panels to a 1:1 zoom (step index 8) and rescales each scroll offset so that
		/// the same content stays under the panel centre. The fit ratios are the zooms at which
		/// each image would exactly fill its panel on that axis.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RecalculateLayout(object sender, EventArgs e)
		{
			Size clientSize = GetClientSize(LeftPlaceholder);
			float leftFitX = (float)clientSize.Width / (float)sourceWidth;
			clientSize = GetClientSize(LeftPlaceholder);
			float leftFitY = (float)clientSize.Height / (float)sourceHeight;
			clientSize = GetClientSize(RightPlaceholder);
			float rightFitX = (float)clientSize.Width / (float)RightMarginX;
			clientSize = GetClientSize(RightPlaceholder);
			float rightFitY = (float)clientSize.Height / (float)RightMarginY;
			float newZoom = 1f;
			zoomIndex = 8;
			float leftScaleX;
			float leftScaleY;
			float rightScaleX;
			float rightScaleY;
			// When zooming in, an axis whose fit ratio lies between the old and new zoom scales
			// from that ratio instead of from the old zoom. For example, with zoomFactor 0.5 and
			// leftFitX 0.8, leftScaleX is 1/0.8 = 1.25 rather than 2.
			if (newZoom > zoomFactor || newZoom > RightZoom)
			{
				leftScaleX = (newZoom > leftFitX && leftFitX > zoomFactor) ? newZoom / leftFitX : newZoom / zoomFactor;
				leftScaleY = (newZoom > leftFitY && leftFitY > zoomFactor) ? newZoom / leftFitY : newZoom / zoomFactor;
				rightScaleX = (newZoom > rightFitX && rightFitX > RightZoom) ? newZoom / rightFitX : newZoom / RightZoom;
				rightScaleY = (newZoom > rightFitY && rightFitY > RightZoom) ? newZoom / rightFitY : newZoom / RightZoom;
			}
			else
			{
				leftScaleX = newZoom / zoomFactor;
				leftScaleY = newZoom / zoomFactor;
				rightScaleX = newZoom / RightZoom;
				rightScaleY = newZoom / RightZoom;
			}
			float[] steps = (float[])zoomSteps;
			// Stops before any zoom or layout is changed when 1 exceeds the largest zoom step.
			if (!(newZoom <= steps[steps.Length - 1]))
			{
				return;
			}
			Point scroll = GetScrollPosition(LeftPlaceholder);
			clientSize = GetClientSize(LeftPlaceholder);
			// The content position at the panel centre is the negated scroll plus half the width.
			// Scaling it and subtracting half the width again re-centres it, and adding 0.5 rounds
			// the result. For example, with scroll.X -100, width 400 and scale 2: (100 + 200) * 2
			// - 200 = 400.
			int leftX = (int)((-scroll.X + clientSize.Width / 2d) * leftScaleX - clientSize.Width / 2d + 0.5);
			scroll = GetScrollPosition(LeftPlaceholder);
			clientSize = GetClientSize(LeftPlaceholder);
			int leftY = (int)((-scroll.Y + clientSize.Height / 2d) * leftScaleY - clientSize.Height / 2d + 0.5);
			clientSize = GetClientSize(LeftPlaceholder);
			// Clamps the offset to the range from 0 to the zoomed content size minus the viewport.
			// For example, a 1000-pixel source at zoom 1 in a 400-pixel panel allows 0..600, and
			// content smaller than the panel pins the offset to 0.
			leftX = MinInt(MaxInt(0, leftX), MaxInt(0, (int)(sourceWidth * newZoom + 0.5) - clientSize.Width));
			clientSize = GetClientSize(LeftPlaceholder);
			leftY = MinInt(MaxInt(0, leftY), MaxInt(0, (int)(sourceHeight * newZoom + 0.5) - clientSize.Height));
			zoomFactor = newZoom;
			scroll = GetScrollPosition(RightPlaceholder);
			clientSize = GetClientSize(RightPlaceholder);
			int rightX = (int)((-scroll.X + clientSize.Width / 2d) * rightScaleX - clientSize.Width / 2d + 0.5);
			scroll = GetScrollPosition(RightPlaceholder);
			clientSize = GetClientSize(RightPlaceholder);
			int rightY = (int)((-scroll.Y + clientSize.Height / 2d) * rightScaleY - ReadControlHeight(RightPlaceholder) / 2d + 0.5);
			clientSize = GetClientSize(RightPlaceholder);
			rightX = MinInt(MaxInt(0, rightX), MaxInt(0, (int)(RightMarginX * newZoom + 0.5) - clientSize.Width));
			clientSize = GetClientSize(RightPlaceholder);
			rightY = MinInt(MaxInt(0, rightY), MaxInt(0, (int)(RightMarginY * newZoom + 0.5) - clientSize.Height));
			RightZoom = newZoom;
			// Both zooms are stored before the panels are laid out. Content sizes here are
			// truncated, while the clamp limits above are rounded.
			ApplyPanelLayout((FlickerFreePanel)LeftPlaceholder, new Size((int)(sourceWidth * zoomFactor), (int)(sourceHeight * zoomFactor)), new Point(leftX, leftY));
			ApplyPanelLayout((FlickerFreePanel)RightPlaceholder, new Size((int)(RightMarginX * RightZoom), (int)(RightMarginY * RightZoom)), new Point(rightX, rightY));
			// The event is raised only when a handler is attached, and the view is refreshed
			// either way.
			if (zoomChanged != null)
			{
				InvokeEventHandler(zoomChanged, this, null);
			}
			UpdateView();
		}

		/// <summary>
		/// Sets zoomIndex to the step interval [steps[i], steps[i+1]) that contains zoomFactor.
		/// With steps {0.5, 1, 2} and a zoom of 1.5, the index becomes 1. A zoom below the first
		/// step, or at or above the last, leaves zoomIndex unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FindZoomStepIndex()
		{
			float[] steps = (float[])zoomSteps;
			for (int index = 0; index < steps.Length - 1; index++)
			{
				if (steps[index] <= zoomFactor && zoomFactor < steps[index + 1])
				{
					zoomIndex = index;
					return;
				}
			}
		}

		/// <summary>
		/// Fits the source image into the smaller width and the smaller height of the two panels,
		/// so that it fits in both at the same zoom. For example, an 800x600 area and a 1600x900
		/// source give min(0.5, 0.667) = 0.5.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleFitToWindow(object sender, EventArgs e)
		{
			Size size = new Size(MinInt(GetClientSize(LeftPlaceholder).Width, GetClientSize(RightPlaceholder).Width), MinInt(GetClientSize(LeftPlaceholder).Height, GetClientSize(RightPlaceholder).Height));
			Rectangle rectangle = new Rectangle(new Point(0, 0), size);
			zoomFactor = MinSingle((float)rectangle.Width / (float)sourceWidth, (float)rectangle.Height / (float)sourceHeight);
			RightZoom = zoomFactor;
			FindZoomStepIndex();
			ApplyLayout();
		}

		/// <summary>
		/// Works like the fit handler but measures against the RightMarginX and RightMarginY
		/// dimensions instead of the source size.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleActualSize(object sender, EventArgs e)
		{
			Size size = new Size(MinInt(GetClientSize(LeftPlaceholder).Width, GetClientSize(RightPlaceholder).Width), MinInt(GetClientSize(LeftPlaceholder).Height, GetClientSize(RightPlaceholder).Height));
			Rectangle rectangle = new Rectangle(new Point(0, 0), size);
			zoomFactor = MinSingle((float)rectangle.Width / (float)RightMarginX, (float)rectangle.Height / (float)RightMarginY);
			RightZoom = zoomFactor;
			FindZoomStepIndex();
			ApplyLayout();
		}

		/// <summary>
		/// Captures the form's client area straight from the screen and saves it as PNG to the
		/// chosen file. Anything drawn over the form on screen is captured as well.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleSaveImage(object sender, EventArgs e)
		{
			// Does nothing unless CheckEntry accepts this form with the given document state.
			if (!CheckEntry(this, fu.DockState2.Document))
			{
				return;
			}
			// The button text is cleared and the form repainted before the dialog opens, and the
			// text is restored at the end, including when the dialog is cancelled.
			if (buttonHandle != null)
			{
				SetItemText(buttonHandle, string.Empty);
			}
			RefreshControl(this);
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			try
			{
				SetDialogTitle(saveFileDialog, Translate(ResolveResourceId(1506)));
				SetDialogFilter(saveFileDialog, Translate(ResolveResourceId(2186)));
				// Overwrite confirmation is turned off, so an existing file is replaced without
				// asking.
				SetOverwritePrompt(saveFileDialog, false);
				if (ShowDialogOf(saveFileDialog) == DialogResult.OK)
				{
					try
					{
						Rectangle rectangle = ToScreenRectangle(this, GetClientBounds(this));
						Bitmap item = new Bitmap(rectangle.Width, rectangle.Height);
						try
						{
							Graphics graphics = (Graphics)CreateGraphicsFromImage(item);
							try
							{
								CopyScreenPixels(graphics, rectangle.Left, rectangle.Top, 0, 0, GetImageSize(item));
								SaveImageAs(item, GetDialogFileName(saveFileDialog), GetPngFormat());
							}
							finally
							{
								if (graphics != null)
								{
									DisposeObject(graphics);
								}
							}
						}
						finally
						{
							if (item != null)
							{
								DisposeObject(item);
							}
						}
					}
					catch (Exception ex)
					{
						// Capture or save failures are reported to the user, and disposal still
						// runs through the finally blocks.
						ShowPromptDialog(GetExceptionMessage(ex));
					}
				}
			}
			finally
			{
				if (saveFileDialog != null)
				{
					DisposeObject(saveFileDialog);
				}
			}
			if (buttonHandle != null)
			{
				SetItemText(buttonHandle, Translate(ResolveResourceId(120968)));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMouseDownCapture(object sender, MouseEventArgs e)
		{
			StartDragOperation();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMouseUpRelease(object sender, MouseEventArgs e)
		{
			FinishDragOperation();
		}

		/// <summary>
		/// ShowGuides blocks re-entry until FinishDragOperation clears it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartDragOperation()
		{
			if (ShowGuides)
			{
				return;
			}
			// When the right region is hidden, the overlay image must exist. EnsureSourceLoaded
			// renders it if needed, and the press is ignored if that fails.
			bool flag = IsRightRegionVisible();
			if (!flag && !EnsureSourceLoaded())
			{
				return;
			}
			cachedThumbnail = sourceImage;
			ShowGuides = true;
			// With the right region visible and both images loaded, LeftImage is shown on top with
			// FailureTarget above it, and its earlier visibility is kept in isTargetValid.
			if (flag && BothImagesLoaded)
			{
				hasPendingChange = true;
				isTargetValid = LeftImage != null && IsControlVisible(LeftImage);
				if (LeftImage != null)
				{
					SetControlVisible(LeftImage, true);
					BringControlToFront(LeftImage);
					BringControlToFront(FailureTarget);
				}
				RenderAll();
				return;
			}
			// Otherwise the overlay replaces sourceImage for the duration of the press. LeftImage
			// is hidden if it was showing, and isReadyToCommit records that.
			sourceImage = loadedImage;
			isReadyToCommit = BothImagesLoaded && LeftImage != null && IsControlVisible(LeftImage);
			if (isReadyToCommit)
			{
				SetControlVisible(LeftImage, false);
			}
			InvalidateControl(LeftPlaceholder);
			UpdateControl(LeftPlaceholder);
		}

		/// <summary>
		/// Restores the image stashed by StartDragOperation. The branch taken follows the flag that
		/// the start step set, and LeftImage visibility is reapplied according to the left region.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FinishDragOperation()
		{
			if (!ShowGuides)
			{
				return;
			}
			ShowGuides = false;
			sourceImage = cachedThumbnail;
			cachedThumbnail = null;
			if (hasPendingChange)
			{
				hasPendingChange = false;
				if (LeftImage != null)
				{
					// LeftImage becomes visible again only if it was visible before the press and
					// the left region is still visible.
					SetControlVisible(LeftImage, isTargetValid && IsLeftRegionVisible());
				}
				isTargetValid = false;
				RefreshView();
			}
			else if (isReadyToCommit)
			{
				isReadyToCommit = false;
				if (LeftImage != null)
				{
					SetControlVisible(LeftImage, IsLeftRegionVisible());
				}
				RefreshView();
			}
			else
			{
				RenderAll();
			}
			InvalidateControl(LeftPlaceholder);
			UpdateControl(LeftPlaceholder);
		}

		/// <summary>
		/// Returns true at once if the overlay already exists; otherwise renders it and reports
		/// whether that produced one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool EnsureSourceLoaded()
		{
			if (loadedImage != null)
			{
				return true;
			}
			RenderOverlay();
			return loadedImage != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleShowInfo(object sender, EventArgs e)
		{
			// Closes the form.
			CloseForm(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMaximizeClick(object sender, MouseEventArgs e)
		{
			SetWindowMode(1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleFullscreenClick(object sender, MouseEventArgs e)
		{
			SetWindowMode(2);
		}

		/// <summary>
		/// Mode 1 shows sourceImage titled with firstPath, and any other mode shows loadedImage
		/// titled with bannerText. The new window is borderless, maximized and topmost. No window
		/// opens when no bitmap can be obtained.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetWindowMode(int mode)
		{
			Bitmap bitmap = LoadModeBitmap(mode);
			if (bitmap == null)
			{
				return;
			}
			object title = (mode == 1) ? firstPath : bannerText;
			ImageViewer4.ImageViewerForm viewer = new ImageViewer4.ImageViewerForm(bitmap, (string)title);
			SetBorderStyle(viewer, FormBorderStyle.None);
			SetWindowState(viewer, FormWindowState.Maximized);
			SetTopMost(viewer, true);
			ShowControl(viewer);
		}

		/// <summary>
		/// Tries to decode the needed image first and renders it only if decoding fails. The result
		/// can still be null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Bitmap LoadModeBitmap(int mode)
		{
			if (mode == 1)
			{
				if (sourceImage == null && !TryDecodeMain())
				{
					RenderFrame();
				}
				return (Bitmap)sourceImage;
			}
			if (loadedImage == null && !TryDecodeOverlay())
			{
				RenderOverlay();
			}
			return (Bitmap)loadedImage;
		}

		/// <summary>
		/// Steps one position back through a multi-page source. isClosing is held true around
		/// Startup and AdvanceFrame and is reset in finally even if they throw.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshViewNegative()
		{
			if (!IsMultiPage())
			{
				return;
			}
			isClosing = true;
			try
			{
				Startup();
				ShiftOffsets(-1);
				AdvanceFrame(true, true);
			}
			finally
			{
				isClosing = false;
			}
		}

		/// <summary>
		/// Steps one position forward, using the same isClosing guard as the backward step.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshViewPositive()
		{
			if (!IsMultiPage())
			{
				return;
			}
			isClosing = true;
			try
			{
				Startup();
				ShiftOffsets(1);
				AdvanceFrame(true, true);
			}
			finally
			{
				isClosing = false;
			}
		}

		/// <summary>
		/// Jumps to column 0, row 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshViewAtOrigin()
		{
			if (!IsMultiPage())
			{
				return;
			}
			isClosing = true;
			try
			{
				Startup();
				currentColumn = 0;
				currentRow = 0;
				AdvanceFrame(true, true);
			}
			finally
			{
				isClosing = false;
			}
		}

		/// <summary>
		/// Jumps to the last column and to the row given by bufferLength - 1. MaxInt keeps zero
		/// counts at 0, so columns = 0 gives column 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshViewScrolled()
		{
			if (!IsMultiPage())
			{
				return;
			}
			isClosing = true;
			try
			{
				Startup();
				currentColumn = MaxInt(0, columns - 1);
				currentRow = MaxInt(0, bufferLength - 1);
				AdvanceFrame(true, true);
			}
			finally
			{
				isClosing = false;
			}
		}
	}
}
