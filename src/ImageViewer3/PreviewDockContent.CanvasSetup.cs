/*
 * A custom-painted canvas control that tracks which document it shows and redraws only the parts
 * of the screen that change. Changing the document or the view clears the cached image state, and
 * a document change also resets offsets, dragging, preview bounds, animation, mouse capture and
 * cursor. The selection area is redrawn using the union of its old and new rectangles. Preview
 * renders are handed off to a work item: only the newest request is kept under previewLock, and
 * renderPending stops more than one work item being queued at a time.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using ImageProcessing;

namespace ImageViewer3
{
    public partial class PreviewDockContent : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private sealed partial class ImageCanvas : Control
        {
            private static readonly Color ClearColor;
            private static readonly Color AccentColor;
            private readonly object dragContext;
            private object activeContent;
            private object lastInput;
            private object cachedBitmap;
            private Size cachedSize;
            private object cachedKey;
            private object pendingImage;
            private Size cachedSize2;
            private readonly object previewLock;
            private object pendingRequest;
            private object pendingRequest2;
            private object pendingJob;
            private bool renderPending;
            private bool isStopped;
            private bool isReady;
            private int activeCount;
            private long lastTimestamp;
            private int cachedWidth;
            private int cachedHeight;
            private RectangleF previewBounds;
            private Rectangle invalidBounds;
            private bool hasPreviewBounds;
            private bool isDragging;
            private object animationTimer;
            private float horizontalOffset;
            private float startOffsetY;
            private float mouseStartX;
            private float mouseStartY;
            private object moveCursor;
            private object selectCursor;

            /// <summary>Instance hook; nothing implements it.</summary>
            static partial void ConfigureControl(ImageCanvas instance);

            public ImageCanvas(MainForm host)
            {
                InitializeResources();
                cachedKey = string.Empty;
                previewLock = new object();
                invalidBounds = Rectangle.Empty;
                moveCursor = GetSizeAllCursor();
                selectCursor = GetSizeAllCursor();
                ConfigureControl(this);
                dragContext = host;
                // These styles let the control do all its own painting in WM_PAINT with double
                // buffering, which avoids flicker, and ResizeRedraw repaints the whole client area
                // after a resize.
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                BackColor = ClearColor;
            }

            public ImageDockContent Document
            {
                get => (ImageDockContent)activeContent;
                set
                {
                    activeContent = value;
                    ResetImage();
                    ClearCachedState();
                    isDragging = false;
                    hasPreviewBounds = false;
                    invalidBounds = Rectangle.Empty;
                    horizontalOffset = 0f;
                    startOffsetY = 0f;
                    StopAnimation();
                    // Releasing mouse capture here ends any drag that was in progress on the
                    // previous document, matching isDragging being cleared above.
                    Capture = false;
                    Cursor = (Cursor)GetArrowCursor();
                    Invalidate();
                }
            }

            /// <summary>
            /// Unlike the Document setter, this keeps the offsets, drag state, preview bounds and
            /// animation, and only drops the cached image and the remembered dirty rectangle.
            /// </summary>
            public void ResetView()
            {
                ResetImage();
                ClearCachedState();
                invalidBounds = Rectangle.Empty;
                Invalidate();
            }

            public void InvalidateSelection()
            {
                // The timestamp is read only when the diagnostic flag is set, so normal redraws
                // skip the timing call.
                bool logging = GetEnvironmentFlag();
                long start = logging ? GetTimestampTicks() : 0L;
                Rectangle bounds = GetSelectionBounds();
                // The old and new rectangles are combined so that the area the selection has left
                // is also repainted. invalidBounds then stores the new one for the next call.
                Rectangle dirty = bounds;
                if (!invalidBounds.IsEmpty)
                    dirty = UnionRectangles(dirty, invalidBounds);
                invalidBounds = bounds;
                if (dirty.IsEmpty)
                {
                    Invalidate();
                    return;
                }
                // The rectangle is grown by 3 pixels on each side to cover edge pixels, then
                // clipped to the control. For example, (10,10,20,20) becomes (7,7,26,26) and stays
                // that way inside a 100×100 client area. A result left empty by clipping falls
                // back to a full repaint.
                dirty.Inflate(3, 3);
                dirty.Intersect(ClientRectangle);
                if (dirty.IsEmpty)
                    Invalidate();
                else
                    Invalidate(dirty, false);
                if (logging)
                    WriteDiagnostic(FormatString(GetResourceString(270136), new object[] { ConvertToObject(ConvertToDouble(start)), bounds, dirty, ClientRectangle }));
            }

            public void SetPreviewBounds(RectangleF bounds)
            {
                previewBounds = bounds;
                // A RectangleF with zero or negative width or height counts as empty, so passing
                // one turns the preview off.
                hasPreviewBounds = !bounds.IsEmpty;
                InvalidateSelection();
                // Update paints the area just invalidated right away instead of waiting for the
                // message queue.
                Update();
            }

            public void ClearPreviewBounds()
            {
                // The check skips the repaint when there was no preview to clear.
                if (hasPreviewBounds)
                {
                    hasPreviewBounds = false;
                    InvalidateSelection();
                }
            }

            public void QueuePreview(ImageDockContent document, byte[] pixels, int width, int height, int index, int count, int[,] tag, ImageAdjustments adjustments)
            {
                // The target size is read with Volatile.Read before validation, and a size of zero
                // in either dimension rejects the request.
                int targetWidth = Volatile.Read(ref cachedWidth);
                int targetHeight = Volatile.Read(ref cachedHeight);
                if (document == null || pixels == null || pixels.Length == 0)
                    return;
                if (height <= 0 || index <= 0 || targetWidth <= 0 || targetHeight <= 0)
                    return;
                PreviewRequest request = new PreviewRequest
                {
                    Source = document,
                    Target = pixels,
                    Width = width,
                    Height = height,
                    Index = index,
                    Count = count,
                    Info = document.Metrics,
                    Tag = tag,
                    State = adjustments,
                    Size = new Size(targetWidth, targetHeight),
                    Flags = (uint)(int)GetTileSource(document),
                    IsReady = HasTransparency(document),
                    IsCancelled = IsAnimated(document)
                };
                bool schedule = false;
                lock (previewLock)
                {
                    // activeCount gives each request a rising sequence number in Retries. Only the
                    // latest request stays in pendingRequest, so calls that arrive before it is
                    // picked up are overwritten.
                    activeCount++;
                    request.Retries = activeCount;
                    pendingRequest = request;
                    if (!renderPending)
                    {
                        renderPending = true;
                        schedule = true;
                    }
                }
                // Queueing happens outside the lock. While renderPending stays true, later calls
                // only replace pendingRequest and do not queue another RenderPreview.
                if (schedule)
                    QueueWorkItem(new WaitCallback(RenderPreview));
            }
        }
    }
}
