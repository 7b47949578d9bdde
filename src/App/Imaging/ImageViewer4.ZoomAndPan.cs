/*
 * Zooms and pans two scrollable views of the image: ScrollHost shows BackupImage at MinScale, and
 * ViewportControl shows CurrentImage at ZoomScale. Each view's scroll extent is its image size
 * times its scale. The wheel and the zoom buttons pick a scale from the preset table currentItem
 * and track it in zoomIndex, while the fit button computes its own scale. Each zoom path
 * recomputes scroll positions so a chosen image point stays put, resets the extents, invalidates
 * both views and calls completedHandler. Panning records the pointer and the scroll positions on
 * mouse-down, and mouse-move scrolls relative to those saved values.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.CompilerServices;

namespace App.Imaging
{
	public partial class ImageViewer4 : Form
	{
		/// <summary>
		/// updates the image dimensions and the scroll extents of both views
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateSizes()
		{
			// The host extent comes from BackupImage and the viewport extent from CurrentImage, so
			// the two images may differ in size and each view keeps its own pair of dimensions.
			this.imageWidth = this.BackupImage.Width;
			this.imageHeight = this.BackupImage.Height;
			this.NaturalWidth = this.CurrentImage.Width;
			this.NaturalHeight = this.CurrentImage.Height;
			// An extent is the pixel size times the scale, truncated to int; for example, 800 px
			// at 1.5 gives 1200.
			this.ScrollHost.AutoScrollMinSize = new Size((int)((float)this.imageWidth * this.MinScale), (int)((float)this.imageHeight * this.MinScale));
			this.ViewportControl.AutoScrollMinSize = new Size((int)((float)this.NaturalWidth * this.ZoomScale), (int)((float)this.NaturalHeight * this.ZoomScale));
		}

		/// <summary>
		/// updates the scroll extents of ScrollHost and ViewportControl only
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplySizes()
		{
			// Computes the same extents as UpdateSizes without rereading the image sizes, for
			// callers that only changed a scale.
			this.ScrollHost.AutoScrollMinSize = new Size((int)((float)this.imageWidth * this.MinScale), (int)((float)this.imageHeight * this.MinScale));
			this.ViewportControl.AutoScrollMinSize = new Size((int)((float)this.NaturalWidth * this.ZoomScale), (int)((float)this.NaturalHeight * this.ZoomScale));
		}

		/// <summary>
		/// shows the current zoom in percent
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateZoomLabels(object sender, EventArgs e)
		{
			// Rounds half up, so 0.333 gives 33.3 + 0.5 = 33.8, which truncates to 33. Both labels
			// show the host scale.
			int percent = (int)(this.MinScale * 100f + 0.5);
			this.lengthLabel.Text = percent.ToString() + eha(115902);
			this.rateLabel.Text = percent.ToString() + eha(115902);
			this.ResizeStrips();
		}

		/// <summary>
		/// lines up the two views
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CenterViewport()
		{
			// For each axis where the scaled image is larger than the client area, the position
			// becomes half the overflow; for example, extent 1200 and client 800 give 200.
			Rectangle bounds = new Rectangle(new Point(0, 0), this.ScrollHost.ClientSize);
			Point position = this.ScrollHost.AutoScrollPosition;
			int width = (int)((float)this.imageWidth * this.MinScale);
			int height = (int)((float)this.imageHeight * this.MinScale);
			if (bounds.Width < width)
			{
				position.X = width - bounds.Width >> 1;
			}
			if (bounds.Height < height)
			{
				position.Y = height - bounds.Height >> 1;
			}
			this.ScrollHost.AutoScrollPosition = position;

			// Repeats the centring for the viewport, using its own image size and ZoomScale.
			bounds = new Rectangle(new Point(0, 0), this.ViewportControl.ClientSize);
			position = this.ViewportControl.AutoScrollPosition;
			width = (int)((float)this.NaturalWidth * this.ZoomScale);
			height = (int)((float)this.NaturalHeight * this.ZoomScale);
			if (bounds.Width < width)
			{
				position.X = width - bounds.Width >> 1;
			}
			if (bounds.Height < height)
			{
				position.Y = height - bounds.Height >> 1;
			}
			this.ViewportControl.AutoScrollPosition = position;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnViewportMouseDown(object sender, MouseEventArgs e)
		{
			// Without ClickPending no pan state is recorded, so the move handler ignores the drag.
			if (!this.ClickPending)
			{
				return;
			}
			Point imagePoint;
			if (e.Button == MouseButtons.Left)
			{
				this.IsPanning = true;
				this.IsDragging = true;
				// Only the out offsets are kept: DragOrigin is the reference that mouse-move
				// subtracts from, and the image point is discarded.
				this.ComputeViewOffset(new Point(e.X, e.Y), out imagePoint, out this.DragOrigin);
				this.ComputeFitOffset(new Point(e.X, e.Y), out imagePoint, out this.PointerAnchor);
				Point location = this.ScrollHost.AutoScrollPosition;
				// AutoScrollPosition reads back negative, so it is negated to get the positive
				// offset that the move handler adds to and then writes back.
				int originX = -location.X;
				location = this.ScrollHost.AutoScrollPosition;
				int originY = -location.Y;
				location = this.ViewportControl.AutoScrollPosition;
				int offsetX = -location.X;
				location = this.ViewportControl.AutoScrollPosition;
				int offsetY = -location.Y;
				this.ScrollOrigin = new Point(originX, originY);
				this.ScrollOffset = new Point(offsetX, offsetY);
				this.ScrollHost.Cursor = this.ClickHandle;
			}
			else if (e.Button == MouseButtons.Right)
			{
				// With the right button IsDragging stays false, so only the host scrolls and
				// ScrollOffset is not refreshed.
				this.IsPanning = true;
				this.IsDragging = false;
				this.ComputeViewOffset(new Point(e.X, e.Y), out imagePoint, out this.DragOrigin);
				Point location = this.ScrollHost.AutoScrollPosition;
				int originX = -location.X;
				location = this.ScrollHost.AutoScrollPosition;
				int originY = -location.Y;
				this.ScrollOrigin = new Point(originX, originY);
				this.ScrollHost.Cursor = this.ClickHandle;
			}
		}

		/// <summary>
		/// coordinates panning for both views
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnViewportMouseMove(object sender, MouseEventArgs e)
		{
			if (!this.IsPanning)
			{
				return;
			}
			if (this.IsDragging)
			{
				Rectangle hostBounds = new Rectangle(new Point(0, 0), this.ScrollHost.ClientSize);
				int hostWidth = (int)((float)this.imageWidth * this.MinScale);
				int hostHeight = (int)((float)this.imageHeight * this.MinScale);
				Point imagePoint;
				Point pointer;
				this.ComputeViewOffset(new Point(e.X, e.Y), out imagePoint, out pointer);
				// The pointer goes through the same ComputeViewOffset call as on mouse-down, so
				// the delta is measured in matching coordinates.
				int deltaX = pointer.X - this.DragOrigin.X;
				int deltaY = pointer.Y - this.DragOrigin.Y;
				// The new position is the saved origin minus the pointer delta, kept at or below
				// extent minus client. For example, origin 300 and a pointer moved 50 right give
				// 250.
				int hostX = Math.Min(hostWidth - hostBounds.Width, Math.Max(-deltaX + this.ScrollOrigin.X, 0));
				int hostY = Math.Min(hostHeight - hostBounds.Height, Math.Max(-deltaY + this.ScrollOrigin.Y, 0));
				Rectangle viewBounds = new Rectangle(new Point(0, 0), this.ViewportControl.ClientSize);
				int viewWidth = (int)((float)this.NaturalWidth * this.ZoomScale);
				int viewHeight = (int)((float)this.NaturalHeight * this.ZoomScale);
				// The same pixel delta is applied to the viewport from its own saved offset, so
				// both views shift by equal screen distances whatever their scales.
				int viewX = Math.Min(viewWidth - viewBounds.Width, Math.Max(-deltaX + this.ScrollOffset.X, 0));
				int viewY = Math.Min(viewHeight - viewBounds.Height, Math.Max(-deltaY + this.ScrollOffset.Y, 0));
				this.ScrollHost.AutoScrollPosition = new Point(hostX, hostY);
				this.ViewportControl.AutoScrollPosition = new Point(viewX, viewY);
				this.UpdateScrollState(true, true);
			}
			else
			{
				Rectangle hostBounds = new Rectangle(new Point(0, 0), this.ScrollHost.ClientSize);
				int hostWidth = (int)((float)this.imageWidth * this.MinScale);
				int hostHeight = (int)((float)this.imageHeight * this.MinScale);
				Point imagePoint;
				Point pointer;
				this.ComputeViewOffset(new Point(e.X, e.Y), out imagePoint, out pointer);
				int hostX = Math.Min(hostWidth - hostBounds.Width, Math.Max(-(pointer.X - this.DragOrigin.X) + this.ScrollOrigin.X, 0));
				int hostY = Math.Min(hostHeight - hostBounds.Height, Math.Max(-(pointer.Y - this.DragOrigin.Y) + this.ScrollOrigin.Y, 0));
				this.ScrollHost.AutoScrollPosition = new Point(hostX, hostY);
				this.UpdateScrollState(true, false);
			}
		}

		/// <summary>
		/// Triggered when a mouse button is released over a view
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnViewportMouseUp(object sender, MouseEventArgs e)
		{
			// Panning ends only while ClickPending is still set, and the cursor returns to
			// PaintHandle.
			if (this.IsPanning && this.ClickPending)
			{
				this.ScrollHost.Cursor = this.PaintHandle;
				this.IsPanning = false;
			}
			// IsDragging is cleared only when IsZoomEnabled is set.
			if (this.IsDragging && this.IsZoomEnabled)
			{
				this.ViewportControl.Cursor = this.PaintHandle;
				this.IsDragging = false;
			}
		}

		/// <summary>
		/// zooms both views to the next preset level around the mouse pointer
		/// triggered when a view is scrolled with the mouse
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseWheel(object sender, MouseEventArgs e)
		{
			// The wheel is wired to the split panels, so the left panel counts as the host view.
			bool isHost = sender == this.ScrollHost || sender == this.previousButton.Panel1;
			// The anchor image point comes from whichever view received the wheel, and both views
			// are then zoomed about that same point.
			Point imagePoint;
			Point anchor;
			if (isHost)
			{
				this.ComputeViewOffset(new Point(e.X, e.Y), out imagePoint, out anchor);
			}
			else
			{
				this.ComputeFitOffset(new Point(e.X, e.Y), out imagePoint, out anchor);
			}

			// Wheel up moves to the next preset and stops at the last one.
			if (e.Delta > 0)
			{
				this.zoomIndex = ((this.zoomIndex + 1 > this.currentItem.Length - 1) ? (this.currentItem.Length - 1) : (this.zoomIndex + 1));
			}
			else if (this.MinScale <= this.currentItem[this.zoomIndex])
			{
				// Wheel down steps back only when MinScale is at or below the current preset. With
				// presets 0.5 and 0.75, index at 0.5 and MinScale 0.6 after a fit, the index stays
				// and the zoom snaps to 0.5.
				this.zoomIndex = ((this.zoomIndex - 1 < 0) ? 0 : (this.zoomIndex - 1));
			}
			float scale = this.currentItem[this.zoomIndex];
			if (!(scale <= this.currentItem[this.currentItem.Length - 1]))
			{
				return;
			}

			// The pointer coordinates belong to the view that got the wheel event. For the other
			// view they are clamped into its client area, so its anchor lies inside it.
			int hostPointerX = isHost ? e.X : Math.Min(Math.Max(0, e.X), this.ScrollHost.ClientSize.Width - 1);
			int hostPointerY = isHost ? e.Y : Math.Min(Math.Max(0, e.Y), this.ScrollHost.ClientSize.Height - 1);
			int viewPointerX = isHost ? Math.Min(Math.Max(0, e.X), this.ViewportControl.ClientSize.Width - 1) : e.X;
			int viewPointerY = isHost ? Math.Min(Math.Max(0, e.Y), this.ViewportControl.ClientSize.Height - 1) : e.Y;

			// The scroll position is image point times scale minus pointer, which keeps the point
			// under the pointer. For example, point 400 at scale 2 with pointer 100 gives 700,
			// limited to between 0 and extent minus client.
			int hostX = (int)Math.Round(imagePoint.X * scale - hostPointerX);
			int hostY = (int)Math.Round(imagePoint.Y * scale - hostPointerY);
			int hostMaxX = Math.Max(0, (int)((float)this.imageWidth * scale) - this.ScrollHost.ClientSize.Width);
			int hostMaxY = Math.Max(0, (int)((float)this.imageHeight * scale) - this.ScrollHost.ClientSize.Height);
			hostX = Math.Min(Math.Max(0, hostX), hostMaxX);
			hostY = Math.Min(Math.Max(0, hostY), hostMaxY);
			this.MinScale = scale;

			int viewX = (int)Math.Round(imagePoint.X * scale - viewPointerX);
			int viewY = (int)Math.Round(imagePoint.Y * scale - viewPointerY);
			int viewMaxX = Math.Max(0, (int)((float)this.NaturalWidth * scale) - this.ViewportControl.ClientSize.Width);
			int viewMaxY = Math.Max(0, (int)((float)this.NaturalHeight * scale) - this.ViewportControl.ClientSize.Height);
			viewX = Math.Min(Math.Max(0, viewX), viewMaxX);
			viewY = Math.Min(Math.Max(0, viewY), viewMaxY);
			this.ZoomScale = scale;

			this.ScrollHost.Invalidate();
			this.ScrollHost.AutoScrollMinSize = new Size((int)((float)this.imageWidth * this.MinScale), (int)((float)this.imageHeight * this.MinScale));
			this.ScrollHost.AutoScrollPosition = new Point(hostX, hostY);
			this.ViewportControl.Invalidate();
			this.ViewportControl.AutoScrollMinSize = new Size((int)((float)this.NaturalWidth * this.ZoomScale), (int)((float)this.NaturalHeight * this.ZoomScale));
			this.ViewportControl.AutoScrollPosition = new Point(viewX, viewY);
			// The handler is called with null event data after both views have their new scale,
			// extent and position.
			if (this.completedHandler != null)
			{
				this.completedHandler(this, null);
			}
			this.Refresh();
		}

		/// <summary>
		/// the + button: both views one preset up, about the centre of each view
		/// </summary>
		private void ArrangeImageLayout(object sender, EventArgs e)
		{
			// At the last preset, + reapplies the same scale.
			this.zoomIndex = Math.Min(this.zoomIndex + 1, this.currentItem.Length - 1);
			this.StepZoom(this.currentItem[this.zoomIndex]);
		}

		/// <summary>
		/// the - button; a zoom between two presets first snaps down to the lower one
		/// </summary>
		private void ZoomOut(object sender, EventArgs e)
		{
			if (this.MinScale <= this.currentItem[this.zoomIndex])
			{
				this.zoomIndex = Math.Max(this.zoomIndex - 1, 0);
			}
			this.StepZoom(this.currentItem[this.zoomIndex]);
		}

		/// <summary>
		/// the 100 % button (level 8 of the zoom table)
		/// </summary>
		private void UpdateCanvasLayout(object sender, EventArgs e)
		{
			// The index is set directly, so the table needs at least nine entries.
			this.zoomIndex = 8;
			this.StepZoom(this.currentItem[this.zoomIndex]);
		}

		/// <summary>
		/// the fit button: the scale at which the left image fits the smaller view, for both views
		/// </summary>
		private void FitToWindow(object sender, EventArgs e)
		{
			// Each axis uses the smaller of the two client sizes but only the host image size. For
			// example, 800×600 against 1600×900 gives ratios 0.5 and about 0.67, and 0.5 fits.
			Size viewSize = new Size(Min(GetClientSize(this.ScrollHost).Width, GetClientSize(this.ViewportControl).Width), Min(GetClientSize(this.ScrollHost).Height, GetClientSize(this.ViewportControl).Height));
			this.MinScale = MinOfFloats((float)viewSize.Width / (float)this.imageWidth, (float)viewSize.Height / (float)this.imageHeight);
			this.ZoomScale = this.MinScale;
			// A fit scale usually falls between presets, so the index points at the lower one; the
			// next - then snaps to it and + goes to the preset above.
			this.FindNearestZoomIndex();
			this.RaiseZoomChanged();
		}

		/// <summary>
		/// the preset interval [level i, level i+1) that holds MinScale; outside the table the index stays
		/// </summary>
		private void FindNearestZoomIndex()
		{
			// The loop stops one short of the end, so index + 1 stays valid. With presets 0.5 and
			// 0.75, MinScale 0.6 selects the 0.5 entry.
			for (int index = 0; index < this.currentItem.Length - 1; index++)
			{
				if (this.currentItem[index] <= this.MinScale && this.MinScale < this.currentItem[index + 1])
				{
					this.zoomIndex = index;
					return;
				}
			}
		}

		/// <summary>
		/// sets both views to the scale and keeps the image point at the centre of each view in place
		/// </summary>
		private void StepZoom(float scale)
		{
			// Both positions are computed from the old scales before the scales are overwritten.
			Point host = ZoomedCentre(this.ScrollHost, this.imageWidth, this.imageHeight, this.MinScale, scale);
			Point view = ZoomedCentre(this.ViewportControl, this.NaturalWidth, this.NaturalHeight, this.ZoomScale, scale);
			this.MinScale = scale;
			this.ZoomScale = scale;
			// The extents grow before the positions are set, so the positions are not clamped
			// against the old extents.
			this.ApplySizes();
			this.ScrollHost.AutoScrollPosition = host;
			this.ViewportControl.AutoScrollPosition = view;
			this.RaiseZoomChanged();
		}

		/// <summary>
		/// the scroll position that keeps the point at the view's centre under it at the new scale;
		/// zooming in past the fit scale measures from the fit scale, where the image was centred
		/// </summary>
		private static Point ZoomedCentre(ScrollableControl control, int width, int height, float oldScale, float newScale)
		{
			Size client = control.ClientSize;
			Point scroll = control.AutoScrollPosition;
			// fitX is the scale at which the image width equals the client width. Below it the
			// image is drawn centred with no scroll, so the ratio is taken from the fit scale,
			// where the centred image meets the client edges.
			float fitX = client.Width / (float)width;
			float fitY = client.Height / (float)height;
			// For example, client 800, width 1600, old scale 0.25 and new scale 1 give fitX 0.5
			// and ratio 2. With scroll 0 that yields x = 400·2 − 400 = 400, which centres the 1600
			// extent.
			float ratioX = newScale > fitX && fitX > oldScale ? newScale / fitX : newScale / oldScale;
			float ratioY = newScale > fitY && fitY > oldScale ? newScale / fitY : newScale / oldScale;
			// The content point at the client centre is the positive scroll plus half the client.
			// It is scaled by the ratio, half the client is taken off, and +0.5 rounds it.
			int x = (int)((-scroll.X + client.Width / 2d) * ratioX - client.Width / 2d + 0.5);
			int y = (int)((-scroll.Y + client.Height / 2d) * ratioY - client.Height / 2d + 0.5);
			// The position is clamped to between 0 and the rounded new extent minus the client
			// size.
			x = Math.Min(Math.Max(0, x), Math.Max(0, (int)(width * newScale + 0.5) - client.Width));
			y = Math.Min(Math.Max(0, y), Math.Max(0, (int)(height * newScale + 0.5) - client.Height));
			return new Point(x, y);
		}

		/// <summary>
		/// applies the current zoom to both views and notifies listeners
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseZoomChanged()
		{
			// FitToWindow relies on this to set the extents, since it does not call ApplySizes.
			this.ScrollHost.AutoScrollMinSize = new Size((int)((float)this.imageWidth * this.MinScale), (int)((float)this.imageHeight * this.MinScale));
			this.ViewportControl.AutoScrollMinSize = new Size((int)((float)this.NaturalWidth * this.ZoomScale), (int)((float)this.NaturalHeight * this.ZoomScale));
			this.ScrollHost.Invalidate();
			this.ViewportControl.Invalidate();
			if (this.completedHandler != null)
			{
				this.completedHandler(this, null);
			}
			this.Refresh();
		}

		/// <summary>
		/// draws the scaled image into the scroll host
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PaintImage(object sender, PaintEventArgs e)
		{
			// Once IsLoaded is set, the host's layout routine runs instead of drawing the image.
			if (this.IsLoaded)
			{
				this.ApplyControlLayout((Control)this.ScrollHost, true);
				return;
			}
			if (this.BackupImage == null || this.CurrentImage == null)
			{
				return;
			}
			Graphics graphics = e.Graphics;
			Rectangle bounds = new Rectangle(new Point(0, 0), this.ScrollHost.ClientSize);
			int width = (int)((float)this.imageWidth * this.MinScale);
			int height = (int)((float)this.imageHeight * this.MinScale);
			// When the scaled image is wider than the client, x is the non-positive scroll
			// position, so the drawing moves with scrolling. Otherwise it is centred; for example,
			// client 800 and image 600 give x = 100.
			int x = (bounds.Width < width) ? this.ScrollHost.AutoScrollPosition.X : ((bounds.Width - width) / 2);
			int y = (bounds.Height < height) ? this.ScrollHost.AutoScrollPosition.Y : ((bounds.Height - height) / 2);
			// Bilinear filtering smooths reductions, and nearest neighbour at 100 % or more shows
			// source pixels as solid blocks.
			if (this.MinScale < 1f)
			{
				graphics.InterpolationMode = InterpolationMode.Bilinear;
			}
			else
			{
				graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			}
			// Half-pixel offset lines up the nearest-neighbour blocks with the destination pixel
			// grid.
			graphics.PixelOffsetMode = PixelOffsetMode.Half;
			graphics.DrawImage(this.BackupImage, x, y, width, height);
		}
	}
}
