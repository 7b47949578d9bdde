/*
 * Handles a mouse press and its matching release on an image document in the main form's dock
 * panel. When the host has preview locked and this document is its preview content, both handlers
 * first pass the event to every other ImageDockContent document, so they follow the same gesture.
 * The press handler records DragStart and CurrentPoint and sets mode flags (IsDragging, IsSizing,
 * IsSplitterDragging, IsLocked) according to IsDragCanceled, CropEnabled and AllowDrop. The
 * release handler reads those same flags to choose between applying a Crop filter, committing a
 * resized or moved node, and ending a drop gesture, so it relies on a press having set them first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking4;
using DockingEvents;
using Layout2;

namespace App.Docking3
{
    /// <summary>
    /// 图像文档界面类，继承自VS2015风格的内容面板，实现图像的显示与交互
    /// </summary>
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// 鼠标事件处理方法
        /// </summary>
        /// <param name="e">事件发送者对象</param>
        /// <param name="h">鼠标事件参数</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessMouseMove(object e, MouseEventArgs h)
        {
            // A left press whose sender is this control itself calls DetachContent before any
            // other handling.
            if (GetMouseButton(h) == MouseButtons.Left && e == (object)this)
            {
                DetachContent(dockHost2, this);
            }
            // Mirroring to other documents is skipped while a left-button drop gesture, crop mode
            // or IsDragCanceled selection is active, so those modes act on this document alone.
            if (((MainForm)dockHost2).IsPreviewLocked
                && ((MainForm)dockHost2).PreviewContent == this
                && !(AllowDrop && GetMouseButton(h) == MouseButtons.Left)
                && !CropEnabled
                && !IsDragCanceled)
            {
                IEnumerator<IDockContent> enumerator = ((DockPanel)((MainForm)dockHost2).dockPanel).Documents.GetEnumerator();
                try
                {
                    // The enumerator is disposed in the finally block even if forwarding to
                    // another document throws.
                    while (MoveNextEnumerator(enumerator))
                    {
                        DockContent dockContent = (DockContent)enumerator.Current;
                        if (dockContent != this && dockContent is ImageDockContent other)
                        {
                            ProcessMouseEvent(other, e, h);
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeEnumerator(enumerator);
                    }
                }
            }
            // A right press on the preview content starts no drag. In crop or drop mode the item
            // under the pointer becomes DropTarget, and the button states show whether one was
            // found. RaiseImageChanged then runs and the handler returns.
            if (GetMouseButton(h) == MouseButtons.Right && ((MainForm)dockHost2).PreviewContent == this)
            {
                if (CropEnabled || AllowDrop)
                {
                    ComputeImagePoint(new Point(MouseX(h), MouseY(h)), out Point imagePoint, out Point _);
                    DropTarget = GetRenderedItem(ActiveTool, imagePoint.X, imagePoint.Y);
                    UpdateButtonStates(DropTarget != null);
                }
                RaiseImageChanged();
                return;
            }
            // Only the left button goes on to start a gesture.
            if (GetMouseButton(h) != MouseButtons.Left)
            {
                return;
            }
            if (((MainForm)dockHost2).PreviewContent == this)
            {
                // Starts a free rubber-band selection. AnchorPoint and DragOffset begin equal to
                // the start points, so the selection stays empty until the pointer moves.
                if (IsDragCanceled)
                {
                    IsDragging = true;
                    SetMouseCapture(this, true);
                    ComputeImagePoint(new Point(MouseX(h), MouseY(h)), out DragStart, out CurrentPoint);
                    AnchorPoint = DragStart;
                    DragOffset = CurrentPoint;
                }
                if (CropEnabled)
                {
                    SetMouseCapture(this, true);
                    ComputeImagePoint(new Point(MouseX(h), MouseY(h)), out DragStart, out CurrentPoint);
                    // Hit testing in crop mode runs in a fixed order. First a node edge within
                    // GetCellStep is tried (index picks the resize cursor and edge), then a node
                    // body to move, and otherwise a new selection.
                    SpatialNode node = SpatialNode.FindNodeInGap(ActiveTool, DragStart.X, DragStart.Y, GetCellStep(), out int index);
                    if (node != null)
                    {
                        SetControlCursor(this, GetResizeCursor(index));
                        IsDragging = false;
                        IsSplitterDragging = false;
                        IsSizing = true;
                        DragIndex = index;
                        DropTarget = node;
                        DropArea = GetNodeBounds(node);
                        if (CurrentPane != null)
                        {
                            // Tells CurrentPane the grabbed node's location and size.
                            RaiseEvent(CurrentPane, this, new PositionEventArgs(GetNodeBounds(DropTarget).Location, GetNodeBounds(DropTarget).Size));
                        }
                    }
                    else
                    {
                        IsSizing = false;
                        DragIndex = 0;
                        SpatialNode hit = (SpatialNode)GetRenderedItem(ActiveTool, DragStart.X, DragStart.Y);
                        if (hit != null)
                        {
                            SetControlCursor(this, GetSizeAllCursor());
                            IsDragging = false;
                            IsSplitterDragging = true;
                            DropTarget = hit;
                            // Keeps the node's original top-left corner for the move.
                            LeftOffset = GetNodeBounds(hit).Left;
                            TopOffset = GetNodeBounds(hit).Top;
                            if (CurrentPane != null)
                            {
                                RaiseEvent(CurrentPane, this, new PositionEventArgs(GetNodeBounds(DropTarget).Location, GetNodeBounds(DropTarget).Size));
                            }
                        }
                        else
                        {
                            // An empty area starts a new selection. IsPressed is cleared so the
                            // release can tell a plain click from a drag.
                            IsSplitterDragging = false;
                            DropTarget = null;
                            IsDragging = true;
                            IsPressed = false;
                            AnchorPoint = DragStart;
                            DragOffset = CurrentPoint;
                        }
                    }
                }
            }
            // Drop setup runs whenever AllowDrop is set, including after the crop branch above.
            if (!AllowDrop)
            {
                return;
            }
            IsLocked = true;
            IsPendingDrop = false;
            SetMouseCapture(this, true);
            SetControlCursor(this, PendingDockState);
            ComputeImagePoint(new Point(MouseX(h), MouseY(h)), out DragStart, out CurrentPoint);
            // GrabPoint keeps the raw control coordinates of the press, while DragStart holds the
            // image coordinates; OffsetPoint stores the origin at press time.
            GrabPoint = new Point(MouseX(h), MouseY(h));
            OffsetPoint = ComputeOrigin();
        }

        /// <summary>
        /// 鼠标释放事件处理方法
        /// </summary>
        /// <param name="e">事件发送者对象</param>
        /// <param name="h">鼠标事件参数</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessMouseRelease(object e, MouseEventArgs h)
        {
            // Unlike the press handler, mirroring on release checks IsLocked instead of AllowDrop
            // and the button.
            if (((MainForm)dockHost2).IsPreviewLocked
                && ((MainForm)dockHost2).PreviewContent == this
                && !IsLocked
                && !CropEnabled
                && !IsDragCanceled)
            {
                IEnumerator<IDockContent> enumerator = ((DockPanel)((MainForm)dockHost2).dockPanel).Documents.GetEnumerator();
                try
                {
                    while (MoveNextEnumerator(enumerator))
                    {
                        DockContent dockContent = (DockContent)enumerator.Current;
                        if (dockContent != this && dockContent is ImageDockContent other)
                        {
                            ProcessMouseUp(other, e, h);
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeEnumerator(enumerator);
                    }
                }
            }
            // Ends an IsDragCanceled selection, crops to it and then switches the document into
            // drop mode.
            if (IsDragCanceled && IsDragging && ((MainForm)dockHost2).PreviewContent == this)
            {
                Rectangle bounds = GetSelectionBounds();
                IsDragCanceled = false;
                IsDragging = false;
                SetMouseCapture(this, false);
                if (!bounds.IsEmpty)
                {
                    // Grows the repainted area by 2 pixels on each side beyond the selection
                    // bounds.
                    bounds.Inflate(2, 2);
                    InvalidateRegion(this, bounds);
                }
                NormalizePoints(ref DragStart, ref AnchorPoint);
                // The crop size excludes the anchor pixel. For example, DragStart (10,20) and
                // AnchorPoint (50,60) give a 40 by 40 crop.
                ApplyFilter2(new AForge.Imaging.Filters.Crop(new Rectangle(DragStart.X, DragStart.Y, AnchorPoint.X - DragStart.X, AnchorPoint.Y - DragStart.Y)));
                AllowDrop = true;
                SetControlCursor(this, PendingContent);
                return;
            }
            if (CropEnabled && ((MainForm)dockHost2).PreviewContent == this)
            {
                if (IsDragging)
                {
                    Rectangle selection = GetSelectionBounds();
                    // The gesture counts as moved if IsPressed was set or the anchor differs from
                    // the start point. A click with no movement clears CropArea and stops there.
                    bool moved = IsPressed || DragStart.X != AnchorPoint.X || DragStart.Y != AnchorPoint.Y;
                    IsDragging = false;
                    IsPressed = false;
                    CropEnabled = true;
                    SetMouseCapture(this, false);
                    if (!selection.IsEmpty)
                    {
                        selection.Inflate(2, 2);
                        InvalidateRegion(this, selection);
                    }
                    if (!moved)
                    {
                        CropArea = Rectangle.Empty;
                        RefreshHandles();
                        return;
                    }
                    NormalizePoints(ref DragStart, ref AnchorPoint);
                    // This size includes the anchor pixel. For example, (10,20) to (50,60) gives
                    // 41 by 41.
                    CropArea = new Rectangle(DragStart.X, DragStart.Y, AnchorPoint.X - DragStart.X + 1, AnchorPoint.Y - DragStart.Y + 1);
                    // A degenerate area returns before any filter or node is added.
                    if (CropArea.Width < 1 || CropArea.Height < 1)
                    {
                        return;
                    }
                    ApplyFilter(new AForge.Imaging.Filters.Crop(CropArea));
                    // The new node is added to ActiveTool and becomes DropTarget, so a later press
                    // can resize or move it.
                    SpatialNode node = new SpatialNode(CropArea, false);
                    AddToArrayList(ActiveTool, node);
                    DropTarget = node;
                }
                else if (IsSizing)
                {
                    // After a resize the crop is reapplied from the node's final bounds, and the
                    // node is marked visible.
                    if (DropTarget != null)
                    {
                        CropArea = GetNodeBounds(DropTarget);
                        SetVisibleState(DropTarget, true);
                        ApplyFilter(new AForge.Imaging.Filters.Crop(CropArea));
                    }
                    IsSizing = false;
                    DragIndex = 0;
                }
                else if (IsSplitterDragging)
                {
                    // A moved node's new bounds become CropArea and are applied as a crop.
                    CropArea = GetNodeBounds(DropTarget);
                    SetVisibleState(DropTarget, true);
                    ApplyFilter(new AForge.Imaging.Filters.Crop(CropArea));
                    IsSplitterDragging = false;
                }
                // Every crop-mode path reaches this call except the degenerate-area return.
                RefreshHandles();
                if (dockHost2 != null)
                {
                    // The document is registered with the host and then unregistered, in that
                    // order.
                    RegisterContent(dockHost2, this);
                    UnregisterContent(dockHost2, this);
                }
                return;
            }
            // A drop release is handled only when the press set IsLocked.
            if (!AllowDrop || !IsLocked)
            {
                return;
            }
            IsLocked = false;
            IsPendingDrop = false;
            // The image host is notified only when it exists and IsHostUnavailable reports it as
            // usable.
            if (dockHost2 != null && GetImageHost(dockHost2) != null && !IsHostUnavailable(GetImageHost(dockHost2)))
            {
                NotifyContentAdded(GetImageHost(dockHost2), this);
            }
            SetMouseCapture(this, false);
            SetControlCursor(this, PendingContent);
            // Without IsAutoHideActive no document rearrangement is needed.
            if (!IsAutoHideActive)
            {
                return;
            }
            // Both flags are read before they are reset, so ArrangeDocuments gets their earlier
            // values.
            bool locked = IsLocked2;
            bool editing = isLayoutPending;
            IsAutoHideActive = false;
            IsLocked2 = false;
            isLayoutPending = false;
            ArrangeDocuments(locked, editing);
        }
    }
}
