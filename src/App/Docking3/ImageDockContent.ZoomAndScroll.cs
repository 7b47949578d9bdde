/*
 * Handles zoom, scrolling and visible-region math for a scrollable image view, plus showing or
 * hiding a layered source. Scale times a rotation-aware base size gives the scrolled content size,
 * and every scroll location is clamped to the range 0 to content minus visible size. RefreshLayout
 * stores a clamped origin and sets isAutoHide; after that, ComputeOrigin returns cachedLocation
 * and GetBoundsForSize predicts scrollbar space through ComputeClientBounds instead of using the
 * live client rectangle. GetVisibleArea uses CenterWithin to find where the image sits on screen,
 * then maps the part that shows back into unscaled coordinates.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Animation;
using App.Docking4;

namespace App.Docking3
{
	public partial class ImageDockContent : DockContent, IDockContentListImageProvider
	{
		/// <summary>
		/// Returns the visibility the source had before the call and hides the source only if it
		/// was visible. Returns false when there is a single layer, no source, or a disposed
		/// source.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryHideContent()
		{
			if (!this.HasMultipleLayers())
			{
				return false;
			}
			if (this.Source == null)
			{
				return false;
			}
			if (IsSourceDisposed(this.Source))
			{
				return false;
			}
			bool result = GetSourceVisible(this.Source);
			if (verboseLogging)
			{
				WriteTrace(JoinText(GetString(185690), result.ToString()));
			}
			if (result)
			{
				SetSourceVisible(this.Source, false);
			}
			return result;
		}

		/// <summary>
		/// Only a true value does anything; false returns at once and never hides the source.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplyVisibility(bool value)
		{
			if (!value)
			{
				return;
			}
			if (!this.HasMultipleLayers())
			{
				return;
			}
			if (this.Source == null)
			{
				return;
			}
			if (IsSourceDisposed(this.Source))
			{
				return;
			}
			this.UpdateClientBounds();
			SetSourceVisible(this.Source, true);
			ShowSource(this.Source);
			if (verboseLogging)
			{
				WriteTrace(JoinText(GetString(185750), GetSourceVisible(this.Source).ToString()));
			}
		}

		/// <summary>
		/// WinForms reports AutoScrollPosition as negative offsets, so negating them gives the
		/// scroll origin, e.g. (-120,-40) becomes (120,40). While isAutoHide is set, the cached
		/// location is returned instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Point ComputeOrigin()
		{
			if (this.isAutoHide)
			{
				return this.cachedLocation;
			}
			return new Point(Math.Max(0, -GetAutoScrollPosition(this).X), Math.Max(0, -GetAutoScrollPosition(this).Y));
		}

		/// <summary>
		/// With content 800x600 and a visible area of 500x400, the limits are (300,200), so a
		/// location of (350,-10) becomes (300,0).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Point ClampLocation(Point location, Size contentSize)
		{
			Size size = this.GetBoundsForSize(contentSize).Size;
			int maxX = Math.Max(0, contentSize.Width - size.Width);
			int maxY = Math.Max(0, contentSize.Height - size.Height);
			return new Point(Math.Min(Math.Max(0, location.X), maxX), Math.Min(Math.Max(0, location.Y), maxY));
		}

		/// <summary>
		/// Takes effect only on the first call while isAutoHide is false. The origin must be read
		/// before the flag is set, because ComputeOrigin returns cachedLocation afterwards. Setting
		/// the flag first also makes ClampLocation measure through ComputeClientBounds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshLayout(bool redraw = true)
		{
			if (this.isAutoHide)
			{
				return;
			}
			Point point = this.ComputeOrigin();
			this.isAutoHide = true;
			this.cachedLocation = this.ClampLocation(point, this.ScaleSize(this.Scale));
			this.SuspendRedraw(redraw);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyZoom(float value, Point location, Size contentSize)
		{
			// The 0.0001 tolerance stops float noise from raising ImageChanged when the scale did
			// not really change.
			bool changed = GetAbsoluteValue(this.Scale - value) > 0.0001f;
			this.Scale = value;
			// An empty contentSize falls back to the size computed from the new scale.
			Size size = contentSize.IsEmpty ? this.ScaleSize(value) : contentSize;
			Size visible = this.GetBoundsForSize(size).Size;
			int maxX = Math.Max(0, size.Width - visible.Width);
			int maxY = Math.Max(0, size.Height - visible.Height);
			location = new Point(Math.Min(Math.Max(0, location.X), maxX), Math.Min(Math.Max(0, location.Y), maxY));
			// isHeaderVisible is forced true while the scroll extent and position are set, and the
			// finally block restores it even if either call throws.
			bool previous = this.isHeaderVisible;
			try
			{
				this.isHeaderVisible = true;
				SetAutoScrollMinSize(this, size);
				SetAutoScrollPosition(this, location);
			}
			finally
			{
				this.isHeaderVisible = previous;
			}
			if (this.Buffer != null)
			{
				this.UpdateClientBounds();
			}
			if (changed && this.ImageChanged != null)
			{
				this.ImageChanged(this, null);
			}
		}

		/// <summary>
		/// Truncates each side and keeps it at least 1. A 1000x500 base at 0.25 gives 250x125; at
		/// 0.0005 it gives 1x1.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Size ScaleSize(float z)
		{
			Size size = this.GetBaseSize();
			return new Size(Math.Max(1, (int)(size.Width * z)), Math.Max(1, (int)(size.Height * z)));
		}

		/// <summary>
		/// At 90 or 270 degrees, width and height are swapped so the size matches the rotated
		/// image.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Size GetBaseSize()
		{
			if (this.Rotation == ImageDockContent.DockAlignment.Rotate90 || this.Rotation == ImageDockContent.DockAlignment.Rotate270)
			{
				return new Size(this.contentHeight, this.contentWidth);
			}
			return new Size(this.contentWidth, this.contentHeight);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Rectangle GetScaledBounds()
		{
			return this.GetBoundsForSize(this.ScaleSize(this.Scale));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Rectangle GetBoundsForSize(Size contentSize)
		{
			if (this.isAutoHide)
			{
				return this.ComputeClientBounds(contentSize);
			}
			return GetClientRectangle(this);
		}

		/// <summary>
		/// Scrollbars that are already visible are already left out of the client rectangle, so it
		/// is returned as it is. Otherwise two passes are made because one bar can make the other
		/// necessary. For example, with client 500x400, content 495x410 and a 17-pixel vertical
		/// bar, pass one needs only the vertical bar; pass two then finds 495 &gt; 483, so the
		/// horizontal bar is needed as well.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Rectangle ComputeClientBounds(Size contentSize)
		{
			Rectangle result = GetClientRectangle(this);
			if (result.Width <= 0 || result.Height <= 0)
			{
				return result;
			}
			if (IsScrollVisible(GetHorizontalScroll(this)) || IsScrollVisible(GetVerticalScroll(this)))
			{
				return result;
			}
			bool needHorizontal = false;
			bool needVertical = false;
			for (int pass = 0; pass < 2; pass++)
			{
				int width = result.Width - (needVertical ? this.GetVerticalScrollBarWidth() : 0);
				int height = result.Height - (needHorizontal ? this.GetHorizontalScrollBarHeight() : 0);
				needHorizontal = contentSize.Width > Math.Max(1, width);
				needVertical = contentSize.Height > Math.Max(1, height);
			}
			if (needVertical)
			{
				result.Width = Math.Max(1, result.Width - this.GetVerticalScrollBarWidth());
			}
			if (needHorizontal)
			{
				result.Height = Math.Max(1, result.Height - this.GetHorizontalScrollBarHeight());
			}
			return result;
		}

		/// <summary>
		/// On an axis where the image is larger than rect, it is shifted by the negative scroll
		/// origin; otherwise it is centered. For example, a 400-wide image in a 600-wide rect gets
		/// x = 100.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Rectangle CenterWithin(Rectangle rect)
		{
			Size size = this.ScaleSize(this.Scale);
			int width = size.Width;
			int height = size.Height;
			Point location = this.ComputeOrigin();
			int x = (rect.Width < width) ? -location.X : (rect.Width - width) / 2;
			int y = (rect.Height < height) ? -location.Y : (rect.Height - height) / 2;
			return new Rectangle(x, y, width, height);
		}

		/// <summary>
		/// The result of UnmapRectangle is clamped into contentWidth by contentHeight, so negative
		/// or overflowing parts are cut off.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RectangleF GetVisibleRegion()
		{
			RectangleF area = this.GetVisibleArea();
			if (area.IsEmpty)
			{
				return RectangleF.Empty;
			}
			RectangleF result = this.UnmapRectangle(area);
			result.X = Math.Min(Math.Max(0f, result.X), this.contentWidth);
			result.Y = Math.Min(Math.Max(0f, result.Y), this.contentHeight);
			result.Width = Math.Min(Math.Max(0f, result.Width), this.contentWidth - result.X);
			result.Height = Math.Min(Math.Max(0f, result.Height), this.contentHeight - result.Y);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RectangleF GetVisibleArea()
		{
			if (this.SourceImage == null || this.contentWidth <= 0 || this.contentHeight <= 0)
			{
				return RectangleF.Empty;
			}
			if (this.Scale <= 0f)
			{
				return RectangleF.Empty;
			}
			Size size = this.GetBaseSize();
			Rectangle bounds = this.GetScaledBounds();
			Rectangle rectangle = this.CenterWithin(bounds);
			// When the whole image fits inside the bounds, the full base size is returned without
			// any intersection math.
			if (rectangle.Left >= bounds.Left && rectangle.Top >= bounds.Top && rectangle.Right <= bounds.Right && rectangle.Bottom <= bounds.Bottom)
			{
				return new RectangleF(0f, 0f, (float)size.Width, (float)size.Height);
			}
			Rectangle overlap = IntersectRectangles(bounds, rectangle);
			if (overlap.IsEmpty)
			{
				return RectangleF.Empty;
			}
			// Screen offsets are divided by Scale to get image units. At Scale 2 with the image at
			// x = -300 and bounds from 0 to 500 wide, x = 150 and width = 250.
			float x = (overlap.Left - rectangle.Left) / this.Scale;
			float y = (overlap.Top - rectangle.Top) / this.Scale;
			float width = overlap.Width / this.Scale;
			float height = overlap.Height / this.Scale;
			x = Math.Min(Math.Max(0f, x), size.Width);
			y = Math.Min(Math.Max(0f, y), size.Height);
			width = Math.Min(Math.Max(0f, width), size.Width - x);
			height = Math.Min(Math.Max(0f, height), size.Height - y);
			return new RectangleF(x, y, width, height);
		}

		/// <summary>
		/// On each axis, if width or height fits within size, the region covers the whole base
		/// extent from 0. Otherwise it starts at offset/Scale and spans min(extent, size)/Scale,
		/// clamped to the base size.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private RectangleF ComputeRegion(int x, int y, int width, int height, Size size)
		{
			if (this.SourceImage == null || this.contentWidth <= 0 || this.contentHeight <= 0)
			{
				return RectangleF.Empty;
			}
			if (this.Scale <= 0f || width <= 0 || height <= 0)
			{
				return RectangleF.Empty;
			}
			Size baseSize = this.GetBaseSize();
			if (baseSize.Width <= 0 || baseSize.Height <= 0)
			{
				return RectangleF.Empty;
			}
			float left = (width <= size.Width) ? 0f : x / this.Scale;
			float top = (height <= size.Height) ? 0f : y / this.Scale;
			float regionWidth = (width <= size.Width) ? baseSize.Width : Math.Min(width, Math.Max(1, size.Width)) / this.Scale;
			float regionHeight = (height <= size.Height) ? baseSize.Height : Math.Min(height, Math.Max(1, size.Height)) / this.Scale;
			left = Math.Min(Math.Max(0f, left), baseSize.Width);
			top = Math.Min(Math.Max(0f, top), baseSize.Height);
			regionWidth = Math.Min(Math.Max(0f, regionWidth), baseSize.Width - left);
			regionHeight = Math.Min(Math.Max(0f, regionHeight), baseSize.Height - top);
			return new RectangleF(left, top, regionWidth, regionHeight);
		}

		/// <summary>
		/// With multiple layers, the result is true when IsActive2 is false. With a single layer, a
		/// missing or unready frame gives true, a non-animated kind gives false, and an animated
		/// kind gives true only with no pending change.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CanAutoHide()
		{
			if (this.HasMultipleLayers())
			{
				return !this.IsActive2();
			}
			AnimationClip frame = this.Frame();
			if (frame == null)
			{
				return true;
			}
			if (!IsClipReady(frame))
			{
				return true;
			}
			if (GetKind(frame) != hp.ImageKind.Animated)
			{
				return false;
			}
			return !HasPendingChange(frame);
		}

		/// <summary>
		/// The deltas are in unscaled units and are multiplied by Scale, with 0.5 added before
		/// truncation. From origin (100,0) with x = 10 at Scale 1.5, the new x is 115.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ScrollBy(float x, float y)
		{
			if (this.SourceImage == null || this.contentWidth <= 0 || this.contentHeight <= 0)
			{
				return;
			}
			if (this.Scale <= 0f)
			{
				return;
			}
			Rectangle rectangle = this.GetScaledBounds();
			Size size = this.ScaleSize(this.Scale);
			int maxX = Math.Max(0, size.Width - rectangle.Width);
			int maxY = Math.Max(0, size.Height - rectangle.Height);
			Point point = this.ComputeOrigin();
			int newX = (int)((float)point.X + x * this.Scale + 0.5f);
			int newY = (int)((float)point.Y + y * this.Scale + 0.5f);
			newX = Math.Min(Math.Max(0, newX), maxX);
			newY = Math.Min(Math.Max(0, newY), maxY);
			// When clamping leaves the position unchanged, nothing is applied or invalidated.
			if (newX == point.X && newY == point.Y)
			{
				return;
			}
			this.ApplyLocation(new Point(newX, newY));
			// The control is invalidated here only when there is no Overlay.
			if (this.Overlay == null)
			{
				InvalidateContent(this);
			}
			// The extra layout update runs only when the host's preview is locked and its preview
			// content is this instance.
			if (this.dockHost2 != null && ((MainForm)this.dockHost2).IsPreviewLocked && (object)((MainForm)this.dockHost2).PreviewContent == this)
			{
				this.UpdateLayout(false, true);
			}
		}

		/// <summary>
		/// Raises OnResized with EventArgs.Empty, but only when a handler is attached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseRefreshRequested()
		{
			if (this.OnResized != null)
			{
				this.OnResized(this, EventArgs.Empty);
			}
		}
	}
}
