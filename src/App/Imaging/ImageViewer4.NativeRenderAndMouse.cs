/*
 * Shows a zoomable image in two scrollable controls, ScrollHost at MinScale and ViewportControl at
 * ZoomScale, and lets the mouse drag their scroll positions. When IsLoaded is set, each control is
 * presented through PixelScopeInterop.PresentCachedTexture by ApplyControlLayout. Otherwise
 * ViewportControl is painted with GDI+ and controls are invalidated. Mouse down records anchors
 * and starting scroll positions, mouse move turns pointer travel into clamped scroll values and
 * redraws through UpdateScrollState, and mouse up clears the drag flags.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PixelScope2;

namespace App.Imaging
{
	public partial class ImageViewer4 : Form
	{
		/// <summary>
		/// Paint handler for ViewportControl. With IsLoaded the native path redraws it and GDI+
		/// drawing is skipped; without both images nothing is drawn.
		/// </summary>
		private void PaintImage2(object sender, PaintEventArgs e)
		{
			if (IsLoaded)
			{
				ApplyControlLayout((Control)ViewportControl, false);
				return;
			}
			if (BackupImage == null || CurrentImage == null)
			{
				return;
			}
			Graphics graphics = e.Graphics;
			Rectangle rectangle = new Rectangle(new Point(0, 0), GetClientSize(ViewportControl));
			Pen pen = new Pen(Color.FromArgb(0, 0, 0));
			// The scaled picture is centred when it fits and follows the scroll position when it
			// is larger. Example: client width 800 and scaled width 500 give left (800-500)/2 =
			// 150.
			int width = (int)(NaturalWidth * ZoomScale);
			int height = (int)(NaturalHeight * ZoomScale);
			int left;
			if (rectangle.Width < width)
			{
				left = GetAutoScrollPosition(ViewportControl).X;
			}
			else
			{
				left = (rectangle.Width - width) / 2;
			}
			int top;
			if (rectangle.Height < height)
			{
				top = GetAutoScrollPosition(ViewportControl).Y;
			}
			else
			{
				top = (rectangle.Height - height) / 2;
			}
			// Shrinking uses bilinear filtering, while 1:1 or enlarging uses nearest neighbour so
			// pixels stay crisp.
			if (ZoomScale < 1f)
			{
				graphics.InterpolationMode = InterpolationMode.Bilinear;
			}
			else
			{
				graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			}
			graphics.PixelOffsetMode = PixelOffsetMode.Half;
			DrawScaledImage(graphics, CurrentImage, left, top, width, height);
			DisposePen(pen);
		}

		/// <summary>
		/// Computes the same placement as the paint handler and hands it to the native presenter.
		/// Zero-sized, disposed or handle-less controls are skipped.
		/// </summary>
		private void ApplyControlLayout(Control control, bool useHost)
		{
			if (control == null || IsSurfaceDisposed(control) || !IsHandleReady(control))
			{
				return;
			}
			Size size = GetClientSize(control);
			if (size.Width <= 0)
			{
				return;
			}
			size = GetClientSize(control);
			if (size.Height <= 0)
			{
				return;
			}
			// When useHost is false, showGrid is forced false and primary is false, so the
			// viewport always takes the B colours and ShowHint/ShowTitle.
			bool showGrid = useHost ? ShowGrid : false;
			bool primary = useHost && !showGrid;
			uint borderColor = primary ? BorderColorA : BorderColorB;
			uint fillColor = primary ? FillColorA : FillColorB;
			uint textColor = primary ? TextColorA : TextColorB;
			bool showBorder = primary ? ShowBorder : ShowHint;
			bool showLabel = primary ? ShowLabel : ShowTitle;
			// useHost picks the host geometry (imageWidth, imageHeight, MinScale, ScrollHost);
			// otherwise the viewport geometry is used. Max keeps each size at least 1.
			int sourceWidth = useHost ? imageWidth : NaturalWidth;
			int sourceHeight = useHost ? imageHeight : NaturalHeight;
			float scale = useHost ? MinScale : ZoomScale;
			Point scrollPosition = GetAutoScrollPosition(useHost ? ScrollHost : ViewportControl);
			int width = Max(1, (int)(sourceWidth * scale));
			int height = Max(1, (int)(sourceHeight * scale));
			size = GetClientSize(control);
			int left;
			if (size.Width < width)
			{
				left = scrollPosition.X;
			}
			else
			{
				size = GetClientSize(control);
				left = (size.Width - width) / 2;
			}
			size = GetClientSize(control);
			int top;
			if (size.Height < height)
			{
				top = scrollPosition.Y;
			}
			else
			{
				size = GetClientSize(control);
				top = (size.Height - height) / 2;
			}
			int filterLevel;
			// Lower scales pick a higher filter level. Example: scale 0.3 fails the first test and
			// passes the second, giving 4.
			if (scale < 0.25f)
			{
				filterLevel = 6;
			}
			else if (scale < 0.5f)
			{
				filterLevel = 4;
			}
			else
			{
				filterLevel = 0;
			}
			IntPtr handle = GetHandle(control);
			size = GetClientSize(control);
			int controlWidth = size.Width;
			size = GetClientSize(control);
			string message;
			// The scale < 1 flag and the control's back colour as ARGB are passed along with the
			// computed destination rectangle.
			PixelScopeInterop.PresentCachedTexture(borderColor, handle, controlWidth, size.Height, new RectangleF((float)left, (float)top, (float)width, (float)height), out message, scale < 1f, ToArgbValue(GetBackColor(control)), (uint)filterLevel, fillColor, textColor, showBorder, showLabel);
		}

		/// <summary>
		/// With the native renderer each requested control is presented directly; otherwise they
		/// are handed to InvalidateControl and the form to elp.
		/// </summary>
		private void UpdateScrollState(bool updateHost, bool updateViewport)
		{
			if (IsLoaded)
			{
				if (updateHost)
				{
					ApplyControlLayout((Control)ScrollHost, true);
				}
				if (updateViewport)
				{
					ApplyControlLayout((Control)ViewportControl, false);
				}
				return;
			}
			if (updateHost)
			{
				InvalidateControl(ScrollHost);
			}
			if (updateViewport)
			{
				InvalidateControl(ViewportControl);
			}
			ForceControlUpdate(this);
		}

		/// <summary>
		/// The image references are released and cleared only when IsLoaded is set, before base
		/// handling runs.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (IsLoaded)
			{
				object backup = BackupImage;
				if (backup != null)
				{
					ReleaseImage(backup);
				}
				object current = CurrentImage;
				if (current != null)
				{
					ReleaseImage(current);
				}
				BackupImage = null;
				CurrentImage = null;
			}
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Maps a mouse location to image pixel coordinates in the ScrollHost view, then maps that
		/// pixel back to screen coordinates. The location is first clamped into the drawn
		/// rectangle. Example: client width 800, imageWidth 1000, MinScale 0.5 give width 500 and
		/// left 150. X 400 becomes image x (400-150)/0.5 = 500 and screen x from 500*0.5+150 = 400.
		/// </summary>
		private void ComputeViewOffset(Point location, out Point imagePoint, out Point clientPoint)
		{
			Rectangle rectangle = new Rectangle(new Point(0, 0), GetClientSize(ScrollHost));
			int width = (int)(imageWidth * MinScale);
			int height = (int)(imageHeight * MinScale);
			int left;
			if (rectangle.Width < width)
			{
				left = GetAutoScrollPosition(ScrollHost).X;
			}
			else
			{
				left = (rectangle.Width - width) / 2;
			}
			int top;
			if (rectangle.Height < height)
			{
				top = GetAutoScrollPosition(ScrollHost).Y;
			}
			else
			{
				top = (rectangle.Height - height) / 2;
			}
			int x = Min(Max(left, location.X), left + width - 1);
			int y = Min(Max(top, location.Y), top + height - 1);
			x = (int)((x - left) / MinScale);
			y = (int)((y - top) / MinScale);
			imagePoint = new Point(x, y);
			clientPoint = ConvertPointToScreen(this, new Point((int)(x * MinScale + left), (int)(y * MinScale + top)));
		}

		/// <summary>
		/// Same mapping as ComputeViewOffset, but for ViewportControl with
		/// NaturalWidth/NaturalHeight and ZoomScale.
		/// </summary>
		private void ComputeFitOffset(Point location, out Point imagePoint, out Point clientPoint)
		{
			Rectangle rectangle = new Rectangle(new Point(0, 0), GetClientSize(ViewportControl));
			int width = (int)(NaturalWidth * ZoomScale);
			int height = (int)(NaturalHeight * ZoomScale);
			int left;
			if (rectangle.Width < width)
			{
				left = GetAutoScrollPosition(ViewportControl).X;
			}
			else
			{
				left = (rectangle.Width - width) / 2;
			}
			int top;
			if (rectangle.Height < height)
			{
				top = GetAutoScrollPosition(ViewportControl).Y;
			}
			else
			{
				top = (rectangle.Height - height) / 2;
			}
			int x = Min(Max(left, location.X), left + width - 1);
			int y = Min(Max(top, location.Y), top + height - 1);
			x = (int)((x - left) / ZoomScale);
			y = (int)((y - top) / ZoomScale);
			imagePoint = new Point(x, y);
			clientPoint = ConvertPointToScreen(this, new Point((int)(x * ZoomScale + left), (int)(y * ZoomScale + top)));
		}

		/// <summary>
		/// Does nothing unless IsZoomEnabled. The left button starts a drag that scrolls both
		/// controls; the right button drags ViewportControl only.
		/// </summary>
		private void HandleMouseDown(object sender, MouseEventArgs e)
		{
			if (!IsZoomEnabled)
			{
				return;
			}
			Point imagePoint;
			Point scrollPosition;
			if (e.Button == MouseButtons.Left)
			{
				IsPanning = true;
				IsDragging = true;
				// DragOrigin comes from the host mapping, while PointerAnchor comes from the
				// viewport mapping. Mouse move measures travel against PointerAnchor for both
				// controls.
				ComputeViewOffset(new Point(e.X, e.Y), out imagePoint, out DragOrigin);
				ComputeFitOffset(new Point(e.X, e.Y), out imagePoint, out PointerAnchor);
				scrollPosition = GetAutoScrollPosition(ScrollHost);
				// Scroll positions are stored negated, so mouse move can subtract pointer travel
				// from them and clamp at 0.
				int hostX = -scrollPosition.X;
				scrollPosition = GetAutoScrollPosition(ScrollHost);
				int hostY = -scrollPosition.Y;
				scrollPosition = GetAutoScrollPosition(ViewportControl);
				int viewX = -scrollPosition.X;
				scrollPosition = GetAutoScrollPosition(ViewportControl);
				int viewY = -scrollPosition.Y;
				ScrollOrigin = new Point(hostX, hostY);
				ScrollOffset = new Point(viewX, viewY);
				SetCursor(ViewportControl, ClickHandle);
				return;
			}
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			IsPanning = false;
			IsDragging = true;
			ComputeFitOffset(new Point(e.X, e.Y), out imagePoint, out PointerAnchor);
			scrollPosition = GetAutoScrollPosition(ViewportControl);
			int offsetX = -scrollPosition.X;
			scrollPosition = GetAutoScrollPosition(ViewportControl);
			int offsetY = -scrollPosition.Y;
			ScrollOffset = new Point(offsetX, offsetY);
			SetCursor(ViewportControl, ClickHandle);
		}

		/// <summary>
		/// Pointer travel in screen pixels is subtracted from the scroll values recorded at mouse
		/// down. Example: viewport scaled width 2000, client 800, ScrollOffset.X 300 and a
		/// 100-pixel drag right give min(1200, max(200, 0)) = 200.
		/// </summary>
		private void HandleMouseMove(object sender, MouseEventArgs e)
		{
			if (IsPanning && IsDragging)
			{
				Rectangle hostRect = new Rectangle(new Point(0, 0), GetClientSize(ScrollHost));
				int hostWidth = (int)(imageWidth * MinScale);
				int hostHeight = (int)(imageHeight * MinScale);
				Point imagePoint;
				Point clientPoint;
				ComputeFitOffset(new Point(e.X, e.Y), out imagePoint, out clientPoint);
				int deltaX = clientPoint.X - PointerAnchor.X;
				int deltaY = clientPoint.Y - PointerAnchor.Y;
				// Each scroll value is clamped between 0 and the picture's excess over the
				// control; Max runs first, so when the picture is smaller the upper bound wins and
				// can go negative.
				int hostX = Min(hostWidth - hostRect.Width, Max(-deltaX + ScrollOrigin.X, 0));
				int hostY = Min(hostHeight - hostRect.Height, Max(-deltaY + ScrollOrigin.Y, 0));
				Rectangle viewRect = new Rectangle(new Point(0, 0), GetClientSize(ViewportControl));
				int viewWidth = (int)(NaturalWidth * ZoomScale);
				int viewHeight = (int)(NaturalHeight * ZoomScale);
				int viewX = Min(viewWidth - viewRect.Width, Max(-deltaX + ScrollOffset.X, 0));
				int viewY = Min(viewHeight - viewRect.Height, Max(-deltaY + ScrollOffset.Y, 0));
				SetAutoScrollPosition(ScrollHost, new Point(hostX, hostY));
				SetAutoScrollPosition(ViewportControl, new Point(viewX, viewY));
				UpdateScrollState(true, true);
				return;
			}
			// A right-button drag, with IsPanning false, reaches here and moves only
			// ViewportControl, then redraws just that control.
			if (!IsDragging)
			{
				return;
			}
			Rectangle rectangle = new Rectangle(new Point(0, 0), GetClientSize(ViewportControl));
			int width = (int)(NaturalWidth * ZoomScale);
			int height = (int)(NaturalHeight * ZoomScale);
			Point point;
			Point pointer;
			ComputeFitOffset(new Point(e.X, e.Y), out point, out pointer);
			int x = Min(width - rectangle.Width, Max(-(pointer.X - PointerAnchor.X) + ScrollOffset.X, 0));
			int y = Min(height - rectangle.Height, Max(-(pointer.Y - PointerAnchor.Y) + ScrollOffset.Y, 0));
			SetAutoScrollPosition(ViewportControl, new Point(x, y));
			UpdateScrollState(false, true);
		}

		/// <summary>
		/// The cursor reset and the clearing of IsPanning also need ClickPending. IsDragging is
		/// cleared only while IsZoomEnabled.
		/// </summary>
		private void HandleMouseUp(object sender, MouseEventArgs e)
		{
			if (IsPanning && ClickPending)
			{
				SetCursor(ScrollHost, PaintHandle);
				IsPanning = false;
			}
			if (IsDragging && IsZoomEnabled)
			{
				SetCursor(ViewportControl, PaintHandle);
				IsDragging = false;
			}
		}
	}
}
