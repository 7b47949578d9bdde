/*
 * Draws a two-pixel accent border and pans a preview rectangle across a thumbnail, repainting only
 * the screen area the move touches. Scroll deltas are summed in fields and applied to the active
 * content by a 16 ms timer, which stops once no drag is active. A hit test maps the preview
 * rectangle onto the scaled image on screen. A background loop takes the newest pending preview
 * request under a lock and resolves a bitmap outside it. It throws away results that became
 * outdated and posts the rest to the UI thread.
 */
using System;

using System.Drawing;

using System.Drawing.Drawing2D;

using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

namespace ImageViewer3
{
	public partial class PreviewDockContent : DockContent
	{
		private sealed partial class ImageCanvas : Control
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void DrawBorder(Graphics graphics, RectangleF bounds, bool selected)
			{
				// Smoothing is turned off so the four fill strips land on whole pixels.
				SetSmoothingMode(graphics, SmoothingMode.None);
				Rectangle rect = ToRoundedRectangle(bounds);
				int thickness = 2;
				// The brush is disposed in the finally block, so it is released even if a fill
				// throws.
				Brush brush = new SolidBrush(AccentColor);
				try
				{
					FillRect(graphics, brush, rect.Left, rect.Top, rect.Width, thickness);
					// MaxInt stops the bottom strip from starting above the top edge. With height
					// 1, Bottom - 2 is Top - 1, which is clamped back to Top.
					FillRect(graphics, brush, rect.Left, MaxInt(rect.Top, rect.Bottom - thickness), rect.Width, thickness);
					FillRect(graphics, brush, rect.Left, rect.Top, thickness, rect.Height);
					FillRect(graphics, brush, MaxInt(rect.Left, rect.Right - thickness), rect.Top, thickness, rect.Height);
				}
				finally
				{
					if (brush != null)
					{
						DisposeObject(brush);
					}
				}
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private RectangleF AdjustDockBounds(RectangleF bounds, Rectangle area, float margin)
			{
				float left = area.Left + margin;
				float top = area.Top + margin;
				float right = area.Right - margin;
				float bottom = area.Bottom - margin;
				// Width and height are first raised to at least 1, then capped by the area inside
				// the margin. With area 0..100 and margin 10, left is 10, right is 90 and the cap
				// is 80, so a width of 120 becomes 80.
				float maxWidth = MaxFloat(1f, right - left);
				float maxHeight = MaxFloat(1f, bottom - top);
				bounds.Width = MinFloat(MaxFloat(1f, bounds.Width), maxWidth);
				bounds.Height = MinFloat(MaxFloat(1f, bounds.Height), maxHeight);
				// Because the width never exceeds right - left, the upper limit never falls below
				// left. Continuing the example, X 50 becomes min(50, 90 - 80) = 10.
				bounds.X = MinFloat(MaxFloat(left, bounds.X), right - bounds.Width);
				bounds.Y = MinFloat(MaxFloat(top, bounds.Y), bottom - bounds.Height);
				return bounds;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private PointF ComputePreviewOffset(float deltaX, float deltaY)
			{
				if (activeContent == null)
				{
					return PointF.Empty;
				}
				if (GetImage(activeContent) == null)
				{
					return PointF.Empty;
				}
				// previewBounds is read lazily from the content and cached. Empty bounds leave the
				// flag false, so the next call tries to read them again.
				if (!hasPreviewBounds)
				{
					previewBounds = GetBounds(activeContent);
					hasPreviewBounds = !previewBounds.IsEmpty;
				}
				if (!hasPreviewBounds)
				{
					return PointF.Empty;
				}
				// The selection is captured before the move so that both the old and the new
				// screen areas get repainted.
				Rectangle oldSelection = GetSelectionBounds();
				float oldX = previewBounds.X;
				float oldY = previewBounds.Y;
				Size size = GetThumbnailSize(activeContent);
				// X stays within 0..(thumbnail width - preview width). For a thumbnail width of
				// 200, a preview width of 50, X 140 and deltaX 20, X stops at 150 and the method
				// returns 10, not 20.
				float maxX = MaxFloat(0f, size.Width - previewBounds.Width);
				float maxY = MaxFloat(0f, size.Height - previewBounds.Height);
				previewBounds.X = MinFloat(MaxFloat(0f, previewBounds.X + deltaX), maxX);
				previewBounds.Y = MinFloat(MaxFloat(0f, previewBounds.Y + deltaY), maxY);
				Rectangle newSelection = GetSelectionBounds();
				UpdateClipBounds(oldSelection, newSelection);
				return new PointF(previewBounds.X - oldX, previewBounds.Y - oldY);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void UpdateClipBounds(Rectangle oldBounds, Rectangle newBounds)
			{
				// The region to repaint is the union of whichever rectangles are non-empty. If
				// there is none, or none remains after clipping to the client area, the whole
				// control is invalidated.
				Rectangle region = Rectangle.Empty;
				if (!oldBounds.IsEmpty)
				{
					region = oldBounds;
				}
				if (!newBounds.IsEmpty)
				{
					region = region.IsEmpty ? newBounds : UnionRectangles(region, newBounds);
				}
				if (region.IsEmpty)
				{
					InvalidateControl(this);
					return;
				}
				invalidBounds = newBounds;
				// The region is grown by 4 pixels on each side so that pixels just outside both
				// rectangles are repainted too.
				region.Inflate(4, 4);
				region.Intersect(GetClientRectangle(this));
				if (region.IsEmpty)
				{
					InvalidateControl(this);
					return;
				}
				InvalidateRegion(this, region, false);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void AdvanceScroll(float deltaX, float deltaY)
			{
				// Deltas only accumulate here. They are applied on the next timer tick, so several
				// scroll events within 16 ms become one SetOffset call.
				horizontalOffset += deltaX;
				startOffsetY += deltaY;
				if (animationTimer == null)
				{
					// The timer is created once and reused. A timer that is already running is
					// left alone, so no tick is duplicated.
					animationTimer = new System.Windows.Forms.Timer();
					SetTimerInterval(animationTimer, 16);
					AddTimerTick(animationTimer, new EventHandler(OnAnimationTick));
				}
				if (IsTimerEnabled(animationTimer))
				{
					return;
				}
				StartTimer(animationTimer);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void OnAnimationTick(object sender, EventArgs e)
			{
				ResetOffsets();
				// The timer keeps running during a drag so later deltas keep flowing. Otherwise it
				// stops after this flush.
				if (!isDragging)
				{
					StopAnimation();
				}
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void StopAnimation()
			{
				if (animationTimer != null)
				{
					StopTimer(animationTimer);
				}
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void ResetOffsets()
			{
				if (activeContent == null)
				{
					return;
				}
				if (horizontalOffset == 0f && startOffsetY == 0f)
				{
					return;
				}
				float offsetX = horizontalOffset;
				float offsetY = startOffsetY;
				// The fields are cleared before SetOffset, so each accumulated delta is applied
				// exactly once.
				horizontalOffset = 0f;
				startOffsetY = 0f;
				SetOffset(activeContent, offsetX, offsetY);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private bool IsContentFullyVisible()
			{
				if (activeContent == null)
				{
					return true;
				}
				if (GetImage(activeContent) == null)
				{
					return true;
				}
				RectangleF bounds = GetBounds(activeContent);
				Size size = GetThumbnailSize(activeContent);
				if (bounds.IsEmpty)
				{
					return true;
				}
				// A half-pixel tolerance absorbs float rounding. No content, no image or empty
				// bounds all count as fully visible, which turns off the hit test.
				if (!(bounds.X <= 0.5f))
				{
					return false;
				}
				if (!(bounds.Y <= 0.5f))
				{
					return false;
				}
				if (!(bounds.Width >= size.Width - 0.5f))
				{
					return false;
				}
				return bounds.Height >= size.Height - 0.5f;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private bool HitTestPreview(Point location)
			{
				if (IsContentFullyVisible())
				{
					return false;
				}
				Bitmap image = (Bitmap)GetImage(activeContent);
				Rectangle imageBounds = GetCenteredBounds(image);
				float scale = GetFitScale(image);
				RectangleF bounds = GetBounds(activeContent);
				// Thumbnail coordinates are scaled and shifted into screen space, with 6 pixels of
				// padding on each side. At scale 0.5 and bounds X 40, the left edge is imageLeft +
				// 20 - 6.
				RectangleF hitArea = new RectangleF(imageBounds.Left + bounds.X * scale - 6f, imageBounds.Top + bounds.Y * scale - 6f, bounds.Width * scale + 12f, bounds.Height * scale + 12f);
				return hitArea.Contains(new PointF(location.X, location.Y));
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void RenderPreview(object state)
			{
				while (true)
				{
					PreviewState job = new PreviewState();
					job.Host = this;
					object syncRoot = previewLock;
					bool lockTaken = false;
					try
					{
						System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
						// Only the newest request is kept. Taking it and setting the field to null
						// under the lock means each request is handled once, and renderPending is
						// cleared only when nothing is left.
						job.request = (PreviewRequest)pendingRequest;
						pendingRequest = null;
						if (job.request == null)
						{
							renderPending = false;
							return;
						}
					}
					finally
					{
						if (lockTaken)
						{
							ExitLock(syncRoot);
						}
					}
					if (job.request.Source == null)
					{
						continue;
					}
					if (IsBusy(job.request.Source))
					{
						continue;
					}
					job.preview = (Bitmap)Resolve(job.request);
					bool outdated;
					object syncRoot2 = previewLock;
					bool lockTaken2 = false;
					try
					{
						System.Threading.Monitor.Enter(syncRoot2, ref lockTaken2);
						// A result is outdated if a newer request arrived while it resolved, or if
						// its Retries no longer matches activeCount. An outdated bitmap is
						// disposed instead of shown.
						outdated = pendingRequest != null || job.request.Retries != activeCount;
					}
					finally
					{
						if (lockTaken2)
						{
							ExitLock(syncRoot2);
						}
					}
					if (outdated)
					{
						if (job.preview != null)
						{
							DisposeImage(job.preview);
						}
						continue;
					}
					if (job.preview == null)
					{
						continue;
					}
					try
					{
						if (!IsControlDisposed(this) && IsHandleCreated(this))
						{
							// On success, ApplyPreview on the UI thread takes the bitmap. If the
							// control is gone or posting throws, the bitmap is disposed here.
							BeginInvokeDelegate(this, new MethodInvoker(job.ApplyPreview));
						}
						else
						{
							DisposeImage(job.preview);
						}
					}
					catch
					{
						DisposeImage(job.preview);
					}
				}
			}
		}
	}
}
