/*
 * Handles crop selection and frame paging for an image document. Crop handles 1 to 8 choose a
 * resize cursor and clamp a dragged rectangle to the image. UpdateDocumentStates switches the
 * document between crop mode and drop mode and keeps two toolbar buttons in step.
 * RefreshDockLayout runs a crop dialog and either crops pixels or records the region as a node.
 * The paging methods all reach RefreshContent with a step of plus or minus one, which wraps
 * ItemCount within 1..FrameLimit, decodes that frame and swaps in the new image.
 */
using AForge.Imaging;
using AForge.Imaging.Filters;
using Layout2;
using ImageCropper;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking4;
using App.Docking5;


namespace App.Docking3
{
	public partial class ImageDockContent : DockContent, IDockContentListImageProvider
	{
		/// <summary>
		/// Handle numbers follow ComputeDragRectangle's layout, so opposite corners 1 and 8 share
		/// one diagonal cursor, as do 3 and 6.
		/// </summary>
		private Cursor GetResizeCursor(int handle)
		{
			switch (handle)
			{
				case 1:
				case 8:
					return GetSizeNWSECursor();
				case 2:
				case 7:
					return GetSizeNSCursor();
				case 3:
				case 6:
					return GetSizeNESWCursor();
				case 4:
				case 5:
					return GetSizeWECursor();
				default:
					return GetDefaultCursor();
			}
		}

		/// <summary>
		/// Moves only the edges the handle owns, then clamps. For example, bounds (10,10)-(50,50),
		/// handle 1, location (60,5) gives left 60, which is pushed back to 49. The result is
		/// (49,5)-(50,50).
		/// </summary>
		private Rectangle ComputeDragRectangle(Rectangle bounds, int handle, Point location)
		{
			if (SourceImage == null)
				return bounds;
			if (handle < 1 || handle > 8)
				return bounds;

			int left = bounds.Left;
			int top = bounds.Top;
			int right = bounds.Right;
			int bottom = bounds.Bottom;

			// Handles run 1-2-3 across the top, 4 and 5 at the sides, and 6-7-8 across the bottom.
			bool moveLeft = handle == 1 || handle == 4 || handle == 6;
			bool moveRight = handle == 3 || handle == 5 || handle == 8;
			bool moveTop = handle == 1 || handle == 2 || handle == 3;
			bool moveBottom = handle == 6 || handle == 7 || handle == 8;

			if (moveLeft)
				left = location.X;
			if (moveRight)
				right = location.X;
			if (moveTop)
				top = location.Y;
			if (moveBottom)
				bottom = location.Y;

			int minWidth = 1;
			int minHeight = 1;

			// A dragged edge that crosses its fixed partner stops one pixel short of it, and the
			// fixed edge stays put.
			if (moveLeft && right - left < minWidth)
				left = right - minWidth;
			if (moveRight && right - left < minWidth)
				right = left + minWidth;
			if (moveTop && bottom - top < minHeight)
				top = bottom - minHeight;
			if (moveBottom && bottom - top < minHeight)
				bottom = top + minHeight;

			// Clamping to the image can close the gap again, so the moved edge's partner is pushed
			// to restore the one-pixel minimum.
			if (left < 0)
			{
				left = 0;
				if (moveLeft && right - left < minWidth)
					right = left + minWidth;
			}
			if (top < 0)
			{
				top = 0;
				if (moveTop && bottom - top < minHeight)
					bottom = top + minHeight;
			}

			if (right > GetImageWidth(SourceImage))
			{
				right = GetImageWidth(SourceImage);
				if (moveRight && right - left < minWidth)
					left = right - minWidth;
			}
			if (bottom > GetImageHeight(SourceImage))
			{
				bottom = GetImageHeight(SourceImage);
				if (moveBottom && bottom - top < minHeight)
					top = bottom - minHeight;
			}

			// These final passes keep the origin non-negative and, where the image has room, the
			// size at least one pixel.
			if (left < 0)
				left = 0;
			if (top < 0)
				top = 0;

			if (right <= left)
				right = Min(GetImageWidth(SourceImage), left + minWidth);
			if (bottom <= top)
				bottom = Min(GetImageHeight(SourceImage), top + minHeight);

			return CreateRectangle(left, top, right, bottom);
		}

		public void UpdateDocumentStates(bool enabled)
		{
			MainForm mainForm = (MainForm)dockHost2;
			// If the preview is locked and showing, it is hidden and every image document gets the
			// same pending flag.
			if (mainForm.IsPreviewLocked && mainForm.IsPreviewVisible)
			{
				mainForm.IsPreviewVisible = false;
				foreach (DockContent content in ((DockPanel)mainForm.dockPanel).Documents)
				{
					if (content is ImageDockContent)
						SetPendingFlag((ImageDockContent)content, enabled);
				}
			}

			// Crop mode turns off drop and shows a cross cursor. Leaving it restores drop and sets
			// the cursor to PendingContent.
			if (enabled)
			{
				CropEnabled = true;
				AllowDrop = false;
				IsDragCanceled = false;
				SetControlCursor(this, GetCrossCursor());
			}
			else
			{
				AllowDrop = true;
				CropEnabled = false;
				IsDragCanceled = false;
				SetControlCursor(this, PendingContent);
			}

			// Only the current document syncs the toolbar: button 74 mirrors the enabled value and
			// button 79 shows its inverse.
			if (!IsCurrentDocument(dockHost2, this))
				return;

			if (IsToolStripButtonChecked(mainForm.CachedSlot74) != enabled)
				SetToolStripButtonChecked(mainForm.CachedSlot74, enabled);
			if (IsToolStripButtonChecked(mainForm.CachedSlot79) == enabled)
				SetToolStripButtonChecked(mainForm.CachedSlot79, !enabled);
		}

		/// <summary>
		/// Toggles IsDragCanceled. The first call turns off crop and drop, and the next call
		/// restores the default cursor.
		/// </summary>
		private void ProcessVisibilityChange()
		{
			if (IsDragCanceled)
			{
				IsDragCanceled = false;
				SetControlCursor(this, GetDefaultCursor());
			}
			else
			{
				IsDragCanceled = true;
				CropEnabled = false;
				AllowDrop = false;
				SetControlCursor(this, GetCrossCursor());
			}
		}

		public void RefreshDockLayout()
		{
			CropDialog dialog = new CropDialog();
			SetStartPosition(dialog, FormStartPosition.CenterParent);

			if (SourceImage != null)
			{
				// The dialog is preset from DropTarget, or else from the last region in
				// ActiveTool.
				SpatialNode node = (SpatialNode)DropTarget;
				if (node == null && GetListCount(ActiveTool) > 0)
					node = (SpatialNode)GetListItem(ActiveTool, GetListCount(ActiveTool) - 1);

				Rectangle region = node != null ? GetNodeBounds(node) : Rectangle.Empty;
				LayoutContent(dialog, new Size(GetImageWidth(SourceImage), GetImageHeight(SourceImage)), region, node != null);
			}

			if (ShowDialogModal(dialog) != DialogResult.OK)
				return;

			CompleteLayout(dialog);
			CropArea = dialog.CropRegion;

			// The region must lie inside the image. For example, with a width of 100, X 60 and
			// width 50 reach 110 and are rejected with a message.
			if (CropArea.X < 0 || CropArea.Y < 0
				|| CropArea.Width > GetImageWidth(SourceImage)
				|| CropArea.Height > GetImageHeight(SourceImage)
				|| CropArea.X + CropArea.Width > GetImageWidth(SourceImage)
				|| CropArea.Y + CropArea.Height > GetImageHeight(SourceImage))
			{
				ShowMessageBox(Localize(GetString(184962)));
				return;
			}

			if (CropArea.Width < 1 || CropArea.Height < 1)
				return;

			// A pixel crop clears the recorded regions and leaves crop mode. Otherwise the region
			// is stored as a new node, becomes the drop target, and crop mode stays on.
			if (dialog.PixelsChosen)
			{
				ApplyFilter2(new Crop(CropArea));
				ClearList(ActiveTool);
				DropTarget = null;
				UpdateDocumentStates(false);
			}
			else
			{
				ApplyFilter(new Crop(CropArea));
				SpatialNode cropNode = new SpatialNode(CropArea, false);
				AddToArrayList(ActiveTool, cropNode);
				DropTarget = cropNode;
				UpdateDocumentStates(true);
			}
		}

		public void RequestActivation()
		{
			((MainForm)dockHost2).IsPreviewVisible = true;
			UpdateDocumentStates(true);
		}

		private void StepBackward()
		{
			RefreshContent(-1);
		}

		private void StepForward()
		{
			RefreshContent(1);
		}

		public void MoveToPrevious()
		{
			StepBackward();
		}

		public void MoveToNext()
		{
			StepForward();
		}

		public void ResetPosition()
		{
			if (HasMultipleLayers())
			{
				// Zero plus the forward step lands on frame 1.
				ItemCount = 0;
				RefreshContent(1);
			}
		}

		public void AdvancePosition()
		{
			if (HasMultipleLayers())
			{
				// FrameLimit + 1 minus one lands on the last frame.
				ItemCount = FrameLimit + 1;
				RefreshContent(-1);
			}
		}

		private void RefreshContent(int step)
		{
			// Nothing happens if a step is already running in either direction, or if ShowPage
			// handles the step itself.
			if (!HasMultipleLayers())
				return;
			if (IsClosing3)
				return;
			if (AutoRestart)
				return;
			if (ShowPage(step))
				return;

			// The direction flag guards against reentry and is cleared in the finally block.
			bool forward = step >= 0;
			if (forward)
				IsClosing3 = true;
			else
				AutoRestart = true;

			try
			{
				if (!IsClosing)
					Shutdown();

				if (dockHost2 != null && ((MainForm)dockHost2).CachedSlot85 != null)
					SetItemImage(((MainForm)dockHost2).CachedSlot85, GetDefaultResource());

				if (forward)
				{
					int index = ItemCount;
					ItemCount = index + 1;
				}
				else
				{
					int index = ItemCount;
					ItemCount = index - 1;
				}

				// Wraps around: with FrameLimit 5, forward from 5 gives 6, which becomes 1, and
				// backward from 1 gives 0, which becomes 5.
				if (ItemCount > FrameLimit)
					ItemCount = 1;
				else if (ItemCount < 1)
					ItemCount = FrameLimit;

				int bufferSize = ComputeBufferSize(Metrics);
				if (bufferSize <= 0)
					return;

				byte[] buffer = EnsureBuffer(bufferSize);
				Initialize();
				if (!ProcessFrom(ItemCount, buffer))
					return;

				// CurrentIndex moves only after the frame has been read into the buffer.
				CurrentIndex = ItemCount;
				// If either direct path succeeds, the bitmap fallback below is skipped.
				if (TryApplyPixels(buffer, ItemCount) || TryDecodeImage(buffer, ItemCount, true))
				{
					AttachDocument();
					DetachFromPanel();
					return;
				}

				ResetView(false);
				Bitmap bitmap = GetBitmap2();
				// If encoding fails, the fresh bitmap is handed back and the current image stays.
				if (dockHost2 == null
					|| GetStateSnapshot(dockHost2) == null
					|| EncodeBitmapBytes(GetStateSnapshot(dockHost2), buffer, Metrics, bitmap) < 0)
				{
					ReturnBitmap(bitmap);
					return;
				}

				ReleaseResources();
				Bitmap previous = (Bitmap)SourceImage;
				Image = bitmap;
				// The old bitmap is returned only when it is a different object, so the displayed
				// image is never released.
				if (previous != bitmap)
					ReturnBitmap(previous);
				RefreshControl(this);
				AttachDocument();
				DetachFromPanel();
			}
			finally
			{
				if (forward)
					IsClosing3 = false;
				else
					AutoRestart = false;
			}
		}

		/// <summary>
		/// Does nothing when there is no host.
		/// </summary>
		private void DetachFromPanel()
		{
			if (dockHost2 != null)
				UpdateHost(dockHost2, this);
		}
	}
}
