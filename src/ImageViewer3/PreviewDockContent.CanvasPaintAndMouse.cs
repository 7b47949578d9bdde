/*
 * Paints a fitted, centred copy of the active document's picture and a border over the part its
 * selection covers, and lets a left-button drag pan that selection. OnPaint works out the fitted
 * rectangle and publishes its width and height with Volatile.Write. LoadImage reads that size with
 * Volatile.Read, scales a copy to it and leaves it in pendingImage. ResolveBitmap then prefers
 * that copy over one it scales itself. The mouse handlers keep a snapshot of the selection in
 * previewBounds while a drag runs, and paint uses that snapshot instead of the document's bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using Control = System.Windows.Forms.Control;

namespace ImageViewer3;
public partial class PreviewDockContent : WeifenLuo.WinFormsUI.Docking.DockContent
{
    private sealed partial class ImageCanvas : Control
    {
        /// <summary>
        /// Only the low two bits of orientation count, so 5 turns like 1 (90°) and 4 does not turn
        /// at all. The turn is applied before either flip. Rotate180FlipX is the same GDI+
        /// transform as a vertical flip.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RotateImage(object image, uint orientation, bool flipHorizontal, bool flipVertical)
        {
            // A null image leaves nothing to transform, so the call does nothing.
            if (image == null)
            {
                return;
            }
            switch (orientation & 3u)
            {
                case 1u:
                    RotateFlipImage(image, RotateFlipType.Rotate90FlipNone);
                    break;
                case 2u:
                    RotateFlipImage(image, RotateFlipType.Rotate180FlipNone);
                    break;
                case 3u:
                    RotateFlipImage(image, RotateFlipType.Rotate270FlipNone);
                    break;
            }
            if (flipHorizontal)
            {
                RotateFlipImage(image, RotateFlipType.RotateNoneFlipX);
            }
            if (flipVertical)
            {
                RotateFlipImage(image, RotateFlipType.Rotate180FlipX);
            }
        }
        /// <summary>
        /// Makes a copy scaled to the size the last paint recorded and hands it to the next paint.
        /// It gives up quietly if the content is no longer the active one, is busy or has no
        /// source, or if no paint has recorded a positive size yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadImage(ImageDockContent content, int revision)
        {
            // These reads pair with the Volatile.Write calls in OnPaint, so this method sees the
            // size that paint last stored.
            int width = System.Threading.Volatile.Read(ref cachedWidth);
            int height = System.Threading.Volatile.Read(ref cachedHeight);
            // ReferenceEquals drops the work if another document became active after this call was
            // set up, so its picture is never shown for the wrong document.
            if (content == null || !ReferenceEquals(content, activeContent)) return;
            if (IsBusy(content)) return;
            if (ReadSource(content) == null) return;
            if (width <= 0 || height <= 0) return;
            Bitmap bitmap = null;
            try
            {
                // A failed scale ends the call without touching the current cached state.
                bitmap = DrawScaledBitmap((Bitmap)ReadSource(content), new Size(width, height));
            }
            catch
            {
                if (bitmap != null) { DisposeImage(bitmap); }
                return;
            }
            if (bitmap == null) return;
            ClearCachedState();
            // The copy is stored together with the size it was made for. ResolveBitmap hands it
            // out only for that exact size: a copy made at 400x300 is ignored when a paint asks
            // for 410x300.
            pendingImage = bitmap;
            cachedSize2 = new Size(width, height);
            InvalidateControl(this);
        }
        /// <summary>
        /// The fitted copy of the picture: the preview a worker made when it has this size, else a
        /// copy scaled here and kept until the picture, the size or the document's key changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap ResolveBitmap(Bitmap bitmap, Size size)
        {
            // The pending copy wins only when the requested size matches exactly.
            if (pendingImage != null && SizesEqual(cachedSize2, size))
                return (Bitmap)pendingImage;
            object key = GetName(activeContent);
            // The copy is rebuilt when any of the four inputs changes. lastInput is compared by
            // reference, so a different Bitmap object with the same pixels still causes a rebuild.
            if (cachedBitmap == null || lastInput != bitmap || !SizesEqual(cachedSize, size) || !StringsEqual(cachedKey, key))
            {
                ResetImage();
                cachedBitmap = DrawScaledBitmap(bitmap, size);
                lastInput = bitmap;
                cachedSize = size;
                cachedKey = key;
            }
            return (Bitmap)cachedBitmap;
        }

        /// <summary>
        /// Returns null for a null source or a size that is not positive. Otherwise it returns a
        /// new bitmap of exactly that size with the whole source stretched into it. Aspect ratio is
        /// not kept here, so callers pass a size that is already fitted. The caller owns the
        /// result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Bitmap DrawScaledBitmap(Bitmap source, Size size)
        {
            if (source == null || size.Width <= 0 || size.Height <= 0)
                return null;
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(source, new Rectangle(Point.Empty, size));
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPaint(PaintEventArgs e)
        {
            bool diagnostics = GetEnvironmentFlag();
            // Timing and diagnostic output happen only when the environment flag is set.
            long startTicks = diagnostics ? GetTimestampTicks() : 0L;
            Rectangle bounds = Rectangle.Empty;
            bool drewCached = false;
            bool drewDirect = false;
            RaisePaint(this, e);
            Graphics graphics = (Graphics)GetPaintGraphics(e);
            ClearGraphics(graphics, ClearColor);
            if (activeContent == null || ReadSource(activeContent) == null)
            {
                PaintBackground(graphics);
                if (diagnostics)
                {
                    WriteDiagnostic(FormatText(GetResourceString(270290), ConvertToObject(ConvertToDouble(startTicks)), BoxRectangle(GetPaintClipRect(e))));
                }
                return;
            }
            Bitmap bitmap = (Bitmap)ReadSource(activeContent);
            // The bitmap from GetTag replaces the source only when the content is neither ready
            // and active, nor loaded, nor able to load. If reading the tag throws one of the
            // listed exceptions, the source bitmap is used instead.
            bool ready = IsReady(activeContent) && IsActive(activeContent);
            bool loaded = GetSourceObject(activeContent) != null && IsLoaded(GetSourceObject(activeContent));
            bool canLoad = HasImage(activeContent) && CanLoad(activeContent);
            if (!ready && !loaded && !canLoad)
            {
                try
                {
                    Bitmap tagged = (Bitmap)GetTag(activeContent);
                    if (tagged != null)
                    {
                        bitmap = tagged;
                    }
                }
                catch (InvalidOperationException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (ExternalException)
                {
                }
            }
            // A bitmap that cannot be rendered also resets the cached copy, so a later paint does
            // not reuse a copy made from it.
            if (!CanRender(bitmap))
            {
                ResetImage();
                PaintBackground(graphics);
                return;
            }
            bounds = GetCenteredBounds(bitmap);
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                PaintBackground(graphics);
                if (diagnostics)
                {
                    WriteDiagnostic(FormatText(GetResourceString(270396), ConvertToObject(ConvertToDouble(startTicks)), BoxRectangle(GetPaintClipRect(e))));
                }
                return;
            }
            // These writes publish the fitted size that LoadImage reads.
            System.Threading.Volatile.Write(ref cachedWidth, bounds.Width);
            System.Threading.Volatile.Write(ref cachedHeight, bounds.Height);
            Bitmap scaled = ResolveBitmap(bitmap, bounds.Size);
            // The scaled copy already has the size of bounds, so it is drawn one to one.
            // Nearest-neighbour with a half-pixel offset copies pixels without resampling them
            // again.
            SetInterpolationMode(graphics, InterpolationMode.NearestNeighbor);
            SetPixelOffsetMode(graphics, PixelOffsetMode.Half);
            if (scaled != null)
            {
                drewCached = true;
                DrawImageAt(graphics, scaled, bounds.Location);
            }
            else
            {
                // Without a copy, RenderBitmap scales the picture during paint with bicubic
                // filtering. If it throws ArgumentException, the paint ends with only the
                // background, with no border and no diagnostics.
                drewDirect = true;
                SetInterpolationMode(graphics, InterpolationMode.HighQualityBicubic);
                SetPixelOffsetMode(graphics, PixelOffsetMode.HighQuality);
                try
                {
                    RenderBitmap(activeContent, graphics, bitmap, bounds);
                }
                catch (ArgumentException)
                {
                    PaintBackground(graphics);
                    return;
                }
            }
            PaintBackground(graphics);
            // During a drag the snapshot taken at mouse-down is shown. Otherwise the document's
            // own bounds are used.
            RectangleF selection = ((!hasPreviewBounds) ? GetBounds(activeContent) : previewBounds);
            if (TryComputeCrop(bitmap, bounds, selection, out var crop, out var coversImage))
            {
                // The border rectangle is rounded outward with ToCeilingRectangle and kept in
                // invalidBounds. When there is no crop, invalidBounds becomes empty.
                invalidBounds = ToCeilingRectangle(crop);
                DrawBorder(graphics, crop, coversImage);
            }
            else
            {
                invalidBounds = Rectangle.Empty;
            }
            if (diagnostics)
            {
                WriteDiagnostic(FormatString(GetResourceString(270504), new object[] { ConvertToObject(ConvertToDouble(startTicks)), BoxRectangle(GetPaintClipRect(e)), BoxRectangle(bounds), drewCached, drewDirect, IsVisible(activeContent) }));
            }
        }
        /// <summary>
        /// The numbers are formatted with the invariant culture, so the text does not change with
        /// the user's locale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FormatRectangle(Rectangle rect)
        {
            return (string)ConcatStrings(new string[] { rect.X.ToString((IFormatProvider)GetInvariantCulture()), (string)GetResourceString(7648), rect.Y.ToString((IFormatProvider)GetInvariantCulture()), (string)GetResourceString(7648), rect.Width.ToString((IFormatProvider)GetInvariantCulture()), (string)GetResourceString(115682), rect.Height.ToString((IFormatProvider)GetInvariantCulture()) });
        }
        /// <summary>
        /// A drag starts only on the left button, when there is an image and IsContentFullyVisible
        /// returns false. If the drag context is a MainForm whose preview is locked, this content
        /// becomes its preview content first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseDown(MouseEventArgs e)
        {
            RaiseMouseDown(this, e);
            if (GetMouseButton(e) != MouseButtons.Left)
            {
                return;
            }
            if (activeContent == null || GetImage(activeContent) == null || IsContentFullyVisible())
            {
                return;
            }
            if (dragContext != null && ((MainForm)dragContext).IsPreviewLocked)
            {
                ((MainForm)dragContext).PreviewContent = activeContent;
            }
            isDragging = true;
            previewBounds = GetBounds(activeContent);
            // An empty snapshot leaves hasPreviewBounds false, so paint keeps reading the
            // document's bounds.
            hasPreviewBounds = !previewBounds.IsEmpty;
            horizontalOffset = 0f;
            startOffsetY = 0f;
            mouseStartX = GetMouseX(e);
            mouseStartY = GetMouseY(e);
            // Mouse capture keeps move and up events coming to this control while the pointer is
            // outside it.
            SetCapture(this, true);
            SetCursor(this, selectCursor);
        }
        /// <summary>
        /// While dragging, the pixel movement is divided by the fit scale to get image units. At
        /// scale 0.5, a 10-pixel move becomes 20. The start point is reset after each move, so
        /// every event passes only the new movement. A scale of zero or less skips the step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseMove(MouseEventArgs e)
        {
            RaiseMouseMove(this, e);
            if (activeContent == null || GetImage(activeContent) == null)
            {
                SetCursor(this, GetArrowCursor());
                return;
            }
            if (isDragging)
            {
                float scale = GetFitScale((Bitmap)GetImage(activeContent));
                if (scale > 0f) {
                    float deltaX = (GetMouseX(e) - mouseStartX) / scale;
                    float deltaY = (GetMouseY(e) - mouseStartY) / scale;
                    PointF offset = ComputePreviewOffset(deltaX, deltaY);
                    AdvanceScroll(offset.X, offset.Y);
                    mouseStartX = GetMouseX(e);
                    mouseStartY = GetMouseY(e);
                }
                SetCursor(this, selectCursor);
                return;
            }
            // Outside a drag, the move cursor shows only where HitTestPreview reports a hit.
            SetCursor(this, HitTestPreview(GetMouseLocation(e)) ? moveCursor : GetArrowCursor());
        }
        /// <summary>
        /// Any button release ends a drag. Clearing hasPreviewBounds sends the next paint back to
        /// the document's bounds, and the invalidate redraws the border there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseUp(MouseEventArgs e)
        {
            RaiseMouseUp(this, e);
            if (isDragging)
            {
                isDragging = false;
                ResetOffsets();
                hasPreviewBounds = false;
                SetCapture(this, false);
                SetCursor(this, GetArrowCursor());
                InvalidateControl(this);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseLeave(EventArgs e)
        {
            RaiseMouseLeave(this, e);
            // During a drag the select cursor stays while the pointer is outside the control.
            if (!(isDragging))
            {
                SetCursor(this, GetArrowCursor());
            }
        }
        /// <summary>
        /// Returns true only when the selection covers the whole thumbnail to within half a pixel.
        /// For a 200x100 thumbnail, (0.3, 0, 199.6, 100) passes, but (1, 0, 199, 100) fails because
        /// X is above 0.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsSelectionValid(RectangleF selection, Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return false;
            }
            if (selection.IsEmpty)
            {
                return false;
            }
            Size size = ((activeContent != null) ? GetThumbnailSize(activeContent) : Size.Empty);
            if (size.Width <= 0)
            {
                return false;
            }
            if (size.Height <= 0)
            {
                return false;
            }
            if (!(selection.X <= 0.5f))
            {
                return false;
            }
            if (!(selection.Y <= 0.5f))
            {
                return false;
            }
            if (!(selection.Width >= (float)size.Width - 0.5f))
            {
                return false;
            }
            return selection.Height >= (float)size.Height - 0.5f;
        }
        /// <summary>
        /// Repeats the selection part of paint without drawing. It returns the same rounded-out
        /// rectangle, or an empty one when there is no source, no room or no crop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Rectangle GetSelectionBounds()
        {
            if (activeContent == null || ReadSource(activeContent) == null)
            {
                return Rectangle.Empty;
            }
            Bitmap bitmap = (Bitmap)ReadSource(activeContent);
            Rectangle rectangle = GetCenteredBounds(bitmap);
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return Rectangle.Empty;
            }
            RectangleF selection = ((!hasPreviewBounds) ? GetBounds(activeContent) : previewBounds);
            if (!TryComputeCrop(bitmap, rectangle, selection, out var crop, out var _))
            {
                return Rectangle.Empty;
            }
            return ToCeilingRectangle(crop);
        }
        /// <summary>
        /// Maps the selection from image units to control pixels: the origin is offset by bounds
        /// and every value is multiplied by the fit scale. The out values start empty and false, so
        /// every early return leaves them defined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryComputeCrop(Bitmap bitmap, Rectangle bounds, RectangleF selection, out RectangleF crop, out bool coversImage)
        {
            crop = RectangleF.Empty;
            coversImage = false;
            if (bitmap == null)
            {
                return false;
            }
            if (selection.IsEmpty)
            {
                return false;
            }
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return false;
            }
            coversImage = IsSelectionValid(selection, bitmap);
            if (coversImage)
            {
                // A selection that covers the whole image takes bounds exactly, with no rounding
                // from the scale.
                crop = new RectangleF(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
                return true;
            }
            float scale = GetFitScale(bitmap);
            // With bounds (50, 20, 400, 300), scale 0.5 and selection (100, 40, 600, 400), crop is
            // (100, 40, 300, 200). The width limit is 450 − 100 = 350, so 300 stays. The height
            // limit is 320 − 40 = 280, so 200 stays.
            crop = new RectangleF(bounds.Left + selection.X * scale, bounds.Top + selection.Y * scale, selection.Width * scale, selection.Height * scale);
            crop.Width = MinFloat(crop.Width, bounds.Right - crop.Left);
            crop.Height = MinFloat(crop.Height, bounds.Bottom - crop.Top);
            crop = AdjustDockBounds(crop, bounds, 1f);
            // The result counts only if AdjustDockBounds leaves a non-empty rectangle.
            return !crop.IsEmpty;
        }
    }
}
