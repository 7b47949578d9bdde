/*
 * Sets up a dockable image view, routes view actions, works out the image's size and centring,
 * draws it and applies image filters to it. InitializeView configures docking, painting styles,
 * cursors and scrolling, then adds a hidden child panel. HandleChange sends each action value to
 * one handler. A size is chosen from a priority chain in GetImageSize, and RaiseImageChanged
 * refreshes it. Drawing goes either into a plain rectangle or onto three mapped corner points,
 * with PaintOutsideArea filling the background around it. ApplyFilter picks a source bitmap,
 * filters it, stores the result as Bitmap and then calls RaiseImageChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

using AForge.Imaging;
using AForge.Imaging.Filters;

using App.Docking2;
using fa;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        #region Methodes
        private void InitializeView()
        {
            InitializeMenu();
            DockAreas = DockAreas.Float | DockAreas.Document;
            AttachHandlers();
            UpdateStyles();
            LoadLabels();
            BackColor = ActiveTabColor;
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer makes the control do
            // all its drawing in the paint pass, without a separate background erase, which limits
            // flicker. ResizeRedraw repaints the whole client area on every resize, so a centred
            // or scaled image never keeps stale edges.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            Assembly assembly = GetType().Assembly;
            // The resource names come from ReadString keys. GetManifestResourceStream returns null
            // when the assembly has no resource of that name.
            PendingContent = LoadCursor(assembly.GetManifestResourceStream(ReadString(8098)));
            PendingDockState = LoadCursor(assembly.GetManifestResourceStream(ReadString(8170)));
            DoubleBuffered = true;

            // Both built-in scrollbars are disabled and hidden, so the form never scrolls itself;
            // the image position is set through ComputeOrigin and ApplyLocation, as in
            // CenterImage.
            AutoScroll = false;
            VerticalScroll.Enabled = false;
            HorizontalScroll.Enabled = false;
            VerticalScroll.Visible = false;
            HorizontalScroll.Visible = false;

            isAutoHide = true;
            cachedLocation = Point.Empty;
            UpdateDocumentStates(false);
            // If the current image size is not positive, UpdateDefaultSize leaves contentWidth and
            // contentHeight as they are.
            UpdateDefaultSize();

            // The panel takes the active tab colour but stays hidden, undocked and out of the tab
            // order, so it neither covers the painted image nor takes keyboard focus.
            Source = new BlankPanel();
            Source.Dock = DockStyle.None;
            Source.BackColor = ActiveTabColor;
            Source.TabStop = false;
            Source.Visible = false;
            Controls.Add(Source);
        }

        private void LoadLabels()
        {
            copyItem.Text = Translate(ReadString(183968));
            curveBinding.Text = Translate(ReadString(184010));
            curveListener.Text = Translate(ReadString(184056));
            curveSubscriber.Text = Translate(ReadString(148758));
            curveObserver.Text = Translate(ReadString(432));
            curveFilter.Text = Translate(ReadString(184110));
            closeItem.Text = Translate(ReadString(184150));
            curveMarker.Text = Translate(ReadString(184192));
            // Tooltips are refreshed after the item texts are set.
            RefreshTooltips();
        }

        /// <summary>
        /// Each listed ActionKind runs exactly one method and returns. Any other value falls
        /// through the switch and does nothing.
        /// </summary>
        public void HandleChange(ActionKind action)
        {
            switch (action)
            {
                case ActionKind.UpdateFilter:
                    UpdateFilterTarget();
                    return;
                case ActionKind.ToggleVisibility:
                    ProcessVisibilityChange();
                    return;
                case ActionKind.ArrangeAll:
                    ArrangeAllContents();
                    return;
                case ActionKind.Layout:
                    LayoutImage();
                    return;
                case ActionKind.ArrangeDocked:
                    ArrangeDockedContents();
                    return;
                case ActionKind.FitToViewport:
                    FitToViewport();
                    return;
                case ActionKind.ResetLayout:
                    ResetLayoutFlag();
                    return;
                case ActionKind.StepBackward:
                    StepBackward();
                    return;
                case ActionKind.Advance:
                    AdvanceState();
                    return;
                case ActionKind.StepForward:
                    StepForward();
                    return;
                case ActionKind.Grayscale:
                    ConvertToGrayscale();
                    return;
                case ActionKind.FilterDialog:
                    ApplyFilterFromDialog();
                    return;
                case ActionKind.RotateClockwise:
                    RotateClockwise();
                    return;
                case ActionKind.Activate:
                    RequestActivation();
                    return;
                case ActionKind.RefreshDockLayout:
                    RefreshDockLayout();
                    return;
            }
        }

        /// <summary>
        /// The cached image is cleared before the size is recomputed, so neither the new size nor
        /// the repaint uses the old image. The repaint is skipped while updates are suspended.
        /// OnShown is raised in both cases, with null event args, so its handlers must not read the
        /// args.
        /// </summary>
        public void RaiseImageChanged()
        {
            ClearCachedImageLocked();
            UpdateDefaultSize();
            if (!IsUpdateSuspended())
            {
                Invalidate();
            }
            if (OnShown != null)
            {
                OnShown(this, null);
            }
        }

        /// <summary>
        /// The scaled size is the base size times Scale, truncated to an int. Example: base 800x600
        /// at Scale 0.5 gives 400x300. In a 300x400 client the width overflows, so X = (400 - 300)
        /// &gt;&gt; 1 = 50. The height fits, so Y keeps the value from ComputeOrigin.
        /// </summary>
        public void CenterImage()
        {
            Rectangle displayRectangle = new Rectangle(new Point(0, 0), ClientSize);
            Point point = ComputeOrigin();
            Size logoSize = GetBaseSize();
            int w = (int)(logoSize.Width * Scale);
            int h = (int)(logoSize.Height * Scale);
            if (displayRectangle.Width < w)
            {
                point.X = (w - displayRectangle.Width) >> 1;
            }
            if (displayRectangle.Height < h)
            {
                point.Y = (h - displayRectangle.Height) >> 1;
            }
            ApplyLocation(point);
        }

        /// <summary>
        /// An empty or negative size returns early and keeps the previous contentWidth and
        /// contentHeight. This makes them the fallback that GetImageSize returns last.
        /// </summary>
        private void UpdateDefaultSize()
        {
            Size imageSize = GetImageSize();
            if (imageSize.Width <= 0 || imageSize.Height <= 0)
            {
                return;
            }
            contentWidth = imageSize.Width;
            contentHeight = imageSize.Height;
            ApplyScrollState(ScaleSize(Scale), ComputeOrigin());
        }

        /// <summary>
        /// Sources are tried in this order: the Options values, SourceImage, Metrics, then the
        /// stored content size. Options.RawHeight is used as the width and Options.TopMargin as the
        /// height. Example: with applyOnResize set and those values at 640 and 480, the result is
        /// 640x480 even when SourceImage exists.
        /// </summary>
        private Size GetImageSize()
        {
            if (applyOnResize && Options.RawHeight > 0 && Options.TopMargin > 0)
            {
                return new Size(Options.RawHeight, Options.TopMargin);
            }
            if (SourceImage != null)
            {
                return new Size(GetImageWidth(SourceImage), GetImageHeight(SourceImage));
            }
            if (IsEngaged() && Metrics.Width > 0 && Metrics.Height > 0)
            {
                return new Size(Metrics.Width, Metrics.Height);
            }
            return new Size(contentWidth, contentHeight);
        }
        #endregion

        /// <summary>
        /// A crop is applied only when applyOnResize, CropEnabled and a non-zero tool state all
        /// hold. It goes through ApplyFilter, so it gets the same source choice, wait cursor and
        /// change notification.
        /// </summary>
        public void ApplyCrop()
        {
            if (applyOnResize && CropEnabled && GetToolState(ActiveTool) != 0)
            {
                ApplyFilter(new Crop(CropArea));
            }
        }
        public void ReloadView()
        {
            Invalidate();
        }
        public void ResetView()
        {
            Invalidate();
        }
        /// <summary>
        /// When HasActiveState is true, the image is drawn onto three destination points:
        /// upper-left, upper-right and lower-left of a parallelogram. Otherwise it fills
        /// displayRectangle. With a colour adjustment, a colour matrix is applied over the whole
        /// source area in pixels. The ImageAttributes object is disposed in finally, including on
        /// the early returns.
        /// </summary>
        private void DrawImage(Graphics graphics, Bitmap bitmap, Rectangle displayRectangle)
        {
            PointF[] destPara = null;
            ImageAttributes imageAttributes;
            if ((graphics == null) || (bitmap == null)) return;
            if (HasActiveState())
            {
                destPara = GetCornerPoints(displayRectangle);
            }
            if (Pane == ColorAdjustment.None)
            {
                if (destPara == null)
                {
                    graphics.DrawImage(bitmap, displayRectangle);
                    return;
                }
                graphics.DrawImage(bitmap, destPara);
                return;
            }

            imageAttributes = new ImageAttributes();
            try
            {
                imageAttributes.SetColorMatrix(GetColorMatrix(Pane));
                if (destPara == null)
                {
                    graphics.DrawImage(bitmap, displayRectangle, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, imageAttributes);
                    return;
                }
                graphics.DrawImage(bitmap, destPara, new RectangleF(0f, 0f, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel, imageAttributes);
            }
            finally
            {
                if (imageAttributes != null) imageAttributes.Dispose();
            }
        }
        /// <summary>
        /// The content corners (0,0), (contentWidth,0) and (0,contentHeight) are mapped and then
        /// scaled. Their order must stay as it is, because the three-point DrawImage reads the
        /// points as upper-left, upper-right and lower-left.
        /// </summary>
        private PointF[] GetCornerPoints(Rectangle displayRectangle)
        {
            PointF uprightLocation, downLeftLocation, downRightLocation;
            uprightLocation = MapPointToSide(new PointF(0f, 0f));
            downRightLocation = MapPointToSide(new PointF(contentWidth, 0f));
            downLeftLocation = MapPointToSide(new PointF(0f, contentHeight));

            return new PointF[] { ScalePoint(uprightLocation, displayRectangle), ScalePoint(downRightLocation, displayRectangle), ScalePoint(downLeftLocation, displayRectangle) };
        }
        /// <summary>
        /// Each axis factor is the display size divided by the base size; a base of zero or less
        /// gives a factor of 1. Example: a rectangle at (10,20) sized 400x300 with base 800x600
        /// gives factors of 0.5, so the point (800,0) maps to (410,20).
        /// </summary>
        private PointF ScalePoint(PointF point, Rectangle displayRectangle)
        {
            Size logoSize = GetBaseSize();
            float ScaleFactorWidth;
            if (logoSize.Width > 0)
            {
                ScaleFactorWidth = (float)displayRectangle.Width / logoSize.Width;
            }
            else
            {
                ScaleFactorWidth = 1f;
            }
            float ScaleFactorHeight;
            if (logoSize.Height > 0)
            {
                ScaleFactorHeight = (float)displayRectangle.Height / logoSize.Height;
            }
            else
            {
                ScaleFactorHeight = 1f;
            }

            return new PointF(displayRectangle.X + point.X * ScaleFactorWidth, displayRectangle.Y + point.Y * ScaleFactorHeight);
        }
        /// <summary>
        /// Draws the same way as DrawImage but never applies a colour matrix.
        /// </summary>
        public void PaintImage(Graphics graphics, Bitmap bitmap, Rectangle displayRectangle)
        {
            if (graphics == null) return;
            if (bitmap == null) return;

            if (HasActiveState())
            {
                graphics.DrawImage(bitmap, GetCornerPoints(displayRectangle));
                return;
            }
            graphics.DrawImage(bitmap, displayRectangle);
        }
        /// <summary>
        /// Fills the background in two stages. First it fills the client area outside rectB, then
        /// the part of rectB outside its overlap with the visible rectangle. The top and bottom
        /// bands span the full width, while the side bands use only the inner height, so no band
        /// overlaps another. Example: client 0,0,500,400 with rectB 100,50,300,200 gives the bands
        /// 0,0,500,50 / 0,250,500,150 / 0,50,100,200 / 400,50,100,200.
        /// </summary>
        internal void PaintOutsideArea(Graphics graphics, Rectangle rectB, Rectangle visibleRectangle)
        {
            if (graphics == null) return;
            if (rectB.Width <= 0 || rectB.Height <= 0) return;

            Rectangle rectA = IntersectRectangles(rectB, visibleRectangle);
            SolidBrush solidBrush = null;
            try
            {
                solidBrush = new SolidBrush(BackColor);
                Rectangle clientRectangle = GetClientRectangle(this);
                if (!clientRectangle.IsEmpty && RectanglesDiffer(clientRectangle, rectB))
                {
                    if (rectB.Top > clientRectangle.Top)
                    {
                        FillRectangleOn(graphics, solidBrush, clientRectangle.Left, clientRectangle.Top, clientRectangle.Width, rectB.Top - clientRectangle.Top);
                    }

                    if (rectB.Bottom < clientRectangle.Bottom)
                    {
                        FillRectangleOn(graphics, solidBrush, clientRectangle.Left, rectB.Bottom, clientRectangle.Width, clientRectangle.Bottom - rectB.Bottom);
                    }

                    if (rectB.Left > clientRectangle.Left)
                    {
                        FillRectangleOn(graphics, solidBrush, clientRectangle.Left, rectB.Top, rectB.Left - clientRectangle.Left, rectB.Height);
                    }

                    if (rectB.Right < clientRectangle.Right)
                    {
                        FillRectangleOn(graphics, solidBrush, rectB.Right, rectB.Top, clientRectangle.Right - rectB.Right, rectB.Height);
                    }
                }

                // With no overlap, all of rectB is background. The brush is still disposed in
                // finally.
                if (rectA.IsEmpty)
                {
                    graphics.FillRectangle(solidBrush, rectB);
                    return;
                }

                if (rectA.Top > rectB.Top)
                {
                    FillRectangleOn(graphics, solidBrush, rectB.Left, rectB.Top, rectB.Width, rectA.Top - rectB.Top);
                }

                if (rectA.Bottom < rectB.Bottom)
                {
                    FillRectangleOn(graphics, solidBrush, rectB.Left, rectA.Bottom, rectB.Width, rectB.Bottom - rectA.Bottom);
                }

                if (rectA.Left > rectB.Left)
                {
                    FillRectangleOn(graphics, solidBrush, rectB.Left, rectA.Top, rectA.Left - rectB.Left, rectA.Height);
                }

                if (rectA.Right < rectB.Right)
                {
                    FillRectangleOn(graphics, solidBrush, rectA.Right, rectA.Top, rectB.Right - rectA.Right, rectA.Height);
                }
            }
            finally
            {
                if (solidBrush != null) solidBrush.Dispose();
            }
        }
        #region OnClick
        protected override void OnClick(EventArgs e)
        {
            FocusControl(this);
        }
        #endregion

        /// <summary>
        /// The current cursor is saved and restored in finally, so it comes back even on the early
        /// returns or a caught exception. The cached bitmap is the source only when the view is
        /// selected, the histogram header's selected index is 1 and the cached bitmap is valid;
        /// otherwise a bitmap is loaded.
        /// </summary>
        public void ApplyFilter(IFilter filter)
        {
            Cursor curCursor = (Cursor)GetControlCursor(this);
            try
            {
                SetControlCursor(this, GetWaitCursor());
                Bitmap liveBitmap = null;
                if (IsSelected()
                    && dockHost2 != null
                    && FetchState(dockHost2) != null
                    && ((HistogramPanel)FetchState(dockHost2)).Header != null
                    && GetSelectedIndex(((HistogramPanel)FetchState(dockHost2)).Header) == 1
                    && IsValidBitmap(cachedBitmap2))
                {
                    liveBitmap = (Bitmap)cachedBitmap2;
                }
                else
                {
                    liveBitmap = LoadCurrentBitmap();
                }

                // An invalid source leaves Bitmap unchanged.
                if (IsValidBitmap(liveBitmap) == false)
                    return;
                Bitmap LocalBitmap = (Bitmap)ApplyFilter(filter, liveBitmap);
                // A fresh processed copy from LoadCurrentBitmap is no longer needed once filtered.
                if ((object)liveBitmap != cachedBitmap2 && IsSelected() && IsRenderable(SourceImage) && (object)liveBitmap != SourceImage)
                    liveBitmap.Dispose();
                // A null filter result leaves the displayed image unchanged, and no change
                // notification is raised.
                if (LocalBitmap == null)
                    return;
                Bitmap = LocalBitmap;
                RaiseImageChanged();
            }
            catch (System.ArgumentException)
            {
                return;
            }
            finally
            {
                SetControlCursor(this, curCursor);
            }
        }
    }
}
