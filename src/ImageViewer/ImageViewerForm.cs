/*
 * Shows two bitmaps side by side in a themed WinForms window so they can be compared at one shared
 * zoom level. Both panels keep their own cached size and scroll offset, and zooming, fitting,
 * dragging and wheel input always move them together. InitializeViewer must run only after both
 * bitmaps are assigned: it reads their sizes, loads the cursors, fills the toolbar labels and sets
 * the scroll areas. Holding the compare button or the Enter key swaps the second image into the
 * left panel, and a saved reference restores the first image afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ControlTheming;
using Localization;
using Resources2;

namespace ImageViewer
{
    /// <summary>
    /// Window that draws two images by hand in two scrollable panels. It stores the zoom, the
    /// scroll origins and the compare swap in fields that every handler reads and writes.
    /// </summary>
    public class ImageViewerForm : Form
    {
        /// <summary>
        /// Image drawn in the left panel. During a compare it temporarily refers to the same bitmap
        /// as secondImage.
        /// </summary>
        private Bitmap firstImage;
        private Bitmap secondImage;
        /// <summary>
        /// Holds the real left image while a compare swap is active, so that releasing the button
        /// or key can put it back.
        /// </summary>
        private Bitmap savedFirstImage;
        /// <summary>
        /// The four cached dimensions below are read by UpdateImageSizes. Painting, mapping and
        /// zooming use them instead of the live bitmap sizes.
        /// </summary>
        private int firstWidth;
        private int firstHeight;
        private int secondWidth;
        private int secondHeight;
        /// <summary>
        /// Scale factors, where 1 is actual size. The zoom paths set both to the same value; the
        /// mouse wheel derives its step ratio from firstZoom.
        /// </summary>
        private float firstZoom;
        private float secondZoom;
        /// <summary>
        /// Drag anchors in screen coordinates, snapped to image pixel boundaries by the Map*
        /// methods.
        /// </summary>
        private Point firstDragStart;
        private Point secondDragStart;
        /// <summary>
        /// Gates the mouse-down handlers. No drag can begin while it is false.
        /// </summary>
        private bool panEnabled;
        /// <summary>
        /// One flag shared by both panels, so a drag started in either panel scrolls both.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Scroll offsets saved at drag start as positive values. WinForms reports
        /// AutoScrollPosition as negative, so the handlers negate it.
        /// </summary>
        private Point firstScrollStart;
        private Point secondScrollStart;
        private EventHandler zoomChanged;
        /// <summary>
        /// Zoom steps, walked by zoomIndex. SyncZoomIndex and the wheel logic assume they are
        /// sorted in ascending order.
        /// </summary>
        private float[] zoomLevels;
        private int zoomIndex;
        private string firstTitle;
        private string secondTitle;
        private Cursor openHandCursor;
        private Cursor grabCursor;
        /// <summary>
        /// True while the left panel shows the second image. It stops a repeated press from
        /// overwriting savedFirstImage with the second image.
        /// </summary>
        private bool comparing;
        private IContainer components;
        private ToolStripPanel toolStripPanel1;
        private ToolStripPanel toolStripPanel2;
        private ToolStripPanel toolStripPanel3;
        private ToolStripPanel toolStripPanel4;
        private ToolStripContentPanel toolStripContentPanel;
        private SplitContainer outerSplitContainer;
        private ScrollableControl firstPanel;
        private ScrollableControl secondPanel;
        private ToolStrip toolStrip;
        private ToolStripLabel zoomLabel;
        private ToolStripButton zoomInButton;
        private ToolStripButton zoomOutButton;
        private ToolStripButton actualSizeButton;
        private ToolStripButton fitFirstButton;
        private ToolStripLabel firstTitleLabel;
        private ToolStripContainer toolStripContainer;
        private ToolStripButton fitSecondButton;
        private ToolStripButton compareButton;
        private ToolStripSeparator separator1;
        private ToolStripSeparator separator2;
        private ToolStripLabel secondTitleLabel;
        private ToolStripButton closeButton;
        private ToolStripLabel firstSizeLabel;
        private ToolStripLabel secondSizeLabel;
        private SplitContainer imageSplitContainer;

        /// <summary>
        /// Win32 ShowScrollBar. Bar code 0 selects the horizontal bar, 1 the vertical bar and 3
        /// both; a show value of 0 hides them.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "ShowScrollBar")]
        private static extern int ShowScrollBar(IntPtr hWnd, int bar, int show);

        /// <summary>
        /// Raised after any zoom change. Add and remove use a compare-and-swap loop, so subscribing
        /// from several threads at once loses no handler.
        /// </summary>
        public event EventHandler ZoomChanged
        {
            add
            {
                EventHandler eventHandler = this.zoomChanged;
                while (true)
                {
                    EventHandler eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    // Writes the combined delegate only if the field still holds the value read
                    // before. Otherwise it retries with the newer value that CompareExchange
                    // returned.
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.zoomChanged, value2, eventHandler2);
                    if ((object)eventHandler == (object)eventHandler2)
                    {
                        break;
                    }
                }
            }
            remove
            {
                EventHandler eventHandler = this.zoomChanged;
                while (true)
                {
                    EventHandler eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.zoomChanged, value2, eventHandler2);
                    if ((object)eventHandler == (object)eventHandler2)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes a key to CultureSettings.ResolveCultureName and casts the result to string. Here
        /// it produces the localized tooltips.
        /// </summary>
        private static string Localize(object key)
        { return (string)CultureSettings.ResolveCultureName(key); }

        /// <summary>
        /// Looks up a string by integer token and casts the result. Every name, caption, resource
        /// name and separator in this class comes from here.
        /// </summary>
        private static string GetResource(int token)
        { return (string)ResourceStrings.agwv(token); }

        /// <summary>
        /// The setter only swaps the reference. It refreshes neither the cached dimensions nor the
        /// scroll area, and it does not repaint.
        /// </summary>
        public Bitmap FirstImage
        {
            get { return this.firstImage; }
            set { this.firstImage = value; }
        }

        public Bitmap SecondImage
        {
            get { return this.secondImage; }
            set { this.secondImage = value; }
        }

        /// <summary>
        /// Hides the horizontal bar and then the vertical bar of any control. The cast throws if
        /// the argument is not a Control.
        /// </summary>
        public static void HideScrollBars(object control)
        {
            ShowScrollBar(((Control)control).Handle, 0, 0);
            ShowScrollBar(((Control)control).Handle, 1, 0);
        }

        /// <summary>
        /// After the form processes each message, it hides both scroll bars of each image panel
        /// again. The panels stay scrollable through AutoScroll but never show bars. The handle
        /// checks stop this from forcing handle creation before the panels exist.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (this.firstPanel != null && this.firstPanel.IsHandleCreated)
            {
                ShowScrollBar(this.firstPanel.Handle, 3, 0);
            }
            if (this.secondPanel != null && this.secondPanel.IsHandleCreated)
            {
                ShowScrollBar(this.secondPanel.Handle, 3, 0);
            }
        }

        /// <summary>
        /// Applies the theme around component creation, loads the open-hand and grab cursors from
        /// manifest resources, and turns on double buffering. It then writes the titles and the
        /// "width separator height" size labels. It dereferences both bitmaps, so both must be set
        /// first.
        /// </summary>
        private void InitializeViewer()
        {
            ThemeApplier.ThemeFormWindow(this);
            this.InitializeComponent();
            ThemeApplier.WrapAsThemedForm(this);
            Assembly executingAssembly = this.GetType().Assembly;
            this.openHandCursor = new Cursor(executingAssembly.GetManifestResourceStream(GetResource(8098)));
            this.grabCursor = new Cursor(executingAssembly.GetManifestResourceStream(GetResource(8170)));
            this.firstPanel.Cursor = this.openHandCursor;
            this.secondPanel.Cursor = this.openHandCursor;
            this.KeyPreview = true;
            // Subscribes the label updater. RefreshZoom and the wheel handler raise the event only
            // when a subscriber exists.
            this.ZoomChanged += new EventHandler(this.OnZoomChanged);
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            this.outerSplitContainer.Panel1.AutoScroll = true;
            this.outerSplitContainer.Panel2.AutoScroll = true;
            this.firstPanel.AutoScroll = true;
            this.firstPanel.VerticalScroll.Enabled = true;
            this.firstPanel.VerticalScroll.Visible = true;
            this.firstPanel.HorizontalScroll.Enabled = true;
            this.firstPanel.HorizontalScroll.Visible = true;
            this.secondPanel.AutoScroll = true;
            this.secondPanel.VerticalScroll.Enabled = true;
            this.secondPanel.VerticalScroll.Visible = true;
            this.secondPanel.HorizontalScroll.Enabled = true;
            this.secondPanel.HorizontalScroll.Visible = true;
            this.firstTitleLabel.Text = this.firstTitle;
            this.secondTitleLabel.Text = this.secondTitle;
            this.firstSizeLabel.Text = string.Concat(this.firstImage.Size.Width.ToString(), GetResource(115682), this.firstImage.Size.Height.ToString());
            this.secondSizeLabel.Text = string.Concat(this.SecondImage.Size.Width.ToString(), GetResource(115682), this.secondImage.Size.Height.ToString());
            this.ApplyToolTips();
            // Sets the first scroll area at the current zoom. Nothing here centers the images;
            // HandleShown does that once the form appears.
            this.UpdateImageSizes();
        }

        private void ApplyToolTips()
        {
            this.fitFirstButton.ToolTipText = Localize(GetResource(115688));
            this.compareButton.ToolTipText = Localize(GetResource(115746));
            this.zoomInButton.ToolTipText = Localize(GetResource(1166));
            this.zoomOutButton.ToolTipText = Localize(GetResource(2090));
            this.actualSizeButton.ToolTipText = Localize(GetResource(712));
            this.closeButton.ToolTipText = Localize(GetResource(115800));
            this.fitSecondButton.ToolTipText = Localize(GetResource(115842));
        }

        /// <summary>
        /// Caches the bitmap sizes and sets each panel's scrollable area to the scaled size. For
        /// example, a 640x480 image at zoom 1.5 gives AutoScrollMinSize 960x720.
        /// </summary>
        private void UpdateImageSizes()
        {
            this.firstWidth = this.firstImage.Width;
            this.firstHeight = this.firstImage.Height;
            this.secondWidth = this.secondImage.Width;
            this.secondHeight = this.secondImage.Height;
            this.firstPanel.AutoScrollMinSize = new Size((int)(this.firstWidth * this.firstZoom), (int)(this.firstHeight * this.firstZoom));
            this.secondPanel.AutoScrollMinSize = new Size((int)(this.secondWidth * this.secondZoom), (int)(this.secondHeight * this.secondZoom));
        }

        /// <summary>
        /// Shows firstZoom as a rounded percentage followed by a resource suffix. For example,
        /// 0.756 gives 75.6 + 0.5 = 76.1, which truncates to 76.
        /// </summary>
        private void OnZoomChanged(object sender, EventArgs e)
        {
            int num = (int)(this.firstZoom * 100f + 0.5);

            this.zoomLabel.Text = string.Concat(num.ToString(), GetResource(115902));
        }

        /// <summary>
        /// Scrolls each panel so an oversized image is centered. On an axis where the image fits,
        /// the current position is kept and painting centers the image instead. For example, a
        /// scaled width of 1000 in a 600-wide client scrolls to X = (1000 - 600) &gt;&gt; 1 = 200.
        /// </summary>
        public void CenterImages()
        {
            Rectangle clientRectangle = this.firstPanel.ClientRectangle;
            // The getter returns negative offsets. The setter below expects positive ones, so any
            // axis left unchanged here gets negated again on assignment.
            Point autoScrollPosition = this.firstPanel.AutoScrollPosition;
            int width = (int)(this.firstWidth * this.firstZoom);
            int height = (int)(this.firstHeight * this.firstZoom);
            if (clientRectangle.Width < width)
            {
                autoScrollPosition.X = (width - clientRectangle.Width) >> 1;
            }
            if (clientRectangle.Height < height)
            {
                autoScrollPosition.Y = (height - clientRectangle.Height) >> 1;
            }
            this.firstPanel.AutoScrollPosition = autoScrollPosition;

            clientRectangle = this.secondPanel.ClientRectangle;
            autoScrollPosition = this.secondPanel.AutoScrollPosition;
            width = (int)(this.secondWidth * this.secondZoom);
            height = (int)(this.secondHeight * this.secondZoom);
            if (clientRectangle.Width < width)
            {
                autoScrollPosition.X = (width - clientRectangle.Width) >> 1;
            }
            if (clientRectangle.Height < height)
            {
                autoScrollPosition.Y = (height - clientRectangle.Height) >> 1;
            }
            this.secondPanel.AutoScrollPosition = autoScrollPosition;
        }

        /// <summary>
        /// Starts a drag in both panels together. It records each panel's snapped screen anchor and
        /// current positive scroll offset. The `pixel` output is discarded.
        /// </summary>
        private void OnFirstPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (!this.panEnabled)
            {
                return;
            }
            this.firstPanel.Cursor = this.grabCursor;
            this.dragging = true;
            Point pixel;
            this.MapFirstPanelPoint(new Point(e.X, e.Y), out pixel, out this.firstDragStart);
            this.MapSecondPanelPoint(new Point(e.X, e.Y), out pixel, out this.secondDragStart);
            Point autoScrollPosition = this.firstPanel.AutoScrollPosition;
            int firstX = -autoScrollPosition.X;
            int firstY = -autoScrollPosition.Y;
            autoScrollPosition = this.secondPanel.AutoScrollPosition;
            int secondX = -autoScrollPosition.X;
            int secondY = -autoScrollPosition.Y;
            this.firstScrollStart = new Point(firstX, firstY);
            this.secondScrollStart = new Point(secondX, secondY);
        }

        /// <summary>
        /// Pans both panels by the mouse movement since mouse-down. The new offset is the start
        /// offset minus the movement, clamped to at least 0 and at most the scaled size minus the
        /// client size. For example, a start offset of 100 and a move of 30 pixels right gives 70.
        /// </summary>
        private void OnFirstPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.dragging)
            {
                return;
            }
            Rectangle firstClient = this.firstPanel.ClientRectangle;
            int firstScaledWidth = (int)(this.firstWidth * this.firstZoom);
            int firstScaledHeight = (int)(this.firstHeight * this.firstZoom);
            Point pixel;
            Point firstCurrent;
            this.MapFirstPanelPoint(new Point(e.X, e.Y), out pixel, out firstCurrent);
            int firstX = Math.Min(firstScaledWidth - firstClient.Width, Math.Max(-(firstCurrent.X - this.firstDragStart.X) + this.firstScrollStart.X, 0));
            int firstY = Math.Min(firstScaledHeight - firstClient.Height, Math.Max(-(firstCurrent.Y - this.firstDragStart.Y) + this.firstScrollStart.Y, 0));
            Rectangle secondClient = this.secondPanel.ClientRectangle;
            int secondScaledWidth = (int)(this.secondWidth * this.secondZoom);
            int secondScaledHeight = (int)(this.secondHeight * this.secondZoom);
            Point secondCurrent;
            this.MapSecondPanelPoint(new Point(e.X, e.Y), out pixel, out secondCurrent);
            int secondX = Math.Min(secondScaledWidth - secondClient.Width, Math.Max(-(secondCurrent.X - this.secondDragStart.X) + this.secondScrollStart.X, 0));
            int secondY = Math.Min(secondScaledHeight - secondClient.Height, Math.Max(-(secondCurrent.Y - this.secondDragStart.Y) + this.secondScrollStart.Y, 0));
            this.firstPanel.AutoScrollPosition = new Point(firstX, firstY);
            this.secondPanel.AutoScrollPosition = new Point(secondX, secondY);
            // Invalidates both panels and updates the form at once, so the image follows the mouse
            // without waiting for idle painting.
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.Update();
        }

        /// <summary>
        /// Ends the drag and restores the open-hand cursor. Both the dragging and panEnabled checks
        /// must pass.
        /// </summary>
        private void OnFirstPanelMouseUp(object sender, MouseEventArgs e)
        {
            if (!this.dragging)
            {
                return;
            }
            if (!this.panEnabled)
            {
                return;
            }
            this.firstPanel.Cursor = this.openHandCursor;
            this.dragging = false;
        }

        /// <summary>
        /// Steps one zoom level per wheel notch and keeps the point at the centre of each panel
        /// fixed on screen. Both panels use the ratio computed from firstZoom.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            float zoom;
            double ratio;
            if (e.Delta > 0)
            {
                this.zoomIndex = ((this.zoomIndex + 1 > this.zoomLevels.Length - 1) ? (this.zoomLevels.Length - 1) : (this.zoomIndex + 1));
                zoom = this.zoomLevels[this.zoomIndex];
            }
            else
            {
                // After a fit, firstZoom can lie between two levels while zoomIndex holds the
                // level below it. The first notch down then snaps to that level instead of
                // skipping past it.
                if (this.firstZoom <= this.zoomLevels[this.zoomIndex])
                {
                    this.zoomIndex = ((this.zoomIndex - 1 < 0) ? 0 : (this.zoomIndex - 1));
                }
                zoom = this.zoomLevels[this.zoomIndex];
            }
            ratio = zoom / this.firstZoom;
            if (!(zoom <= this.zoomLevels[this.zoomLevels.Length - 1]))
            {
                return;
            }
            Point autoScrollPosition = this.firstPanel.AutoScrollPosition;
            Rectangle clientRectangle = this.firstPanel.ClientRectangle;
            // Scales the content point at the client centre and subtracts half the client again.
            // For example, offset 100, width 400 and ratio 2 give (100 + 200) * 2 - 200 = 400.
            int firstX = (int)((-autoScrollPosition.X + clientRectangle.Width / 2d) * ratio - clientRectangle.Width / 2d);
            int firstY = (int)((-autoScrollPosition.Y + clientRectangle.Height / 2d) * ratio - clientRectangle.Height / 2d);
            autoScrollPosition = this.secondPanel.AutoScrollPosition;
            clientRectangle = this.secondPanel.ClientRectangle;
            int secondX = (int)((-autoScrollPosition.X + clientRectangle.Width / 2d) * ratio - clientRectangle.Width / 2d);
            int secondY = (int)((-autoScrollPosition.Y + clientRectangle.Height / 2d) * ratio - clientRectangle.Height / 2d);
            // Zooming out near the top-left corner can give negative offsets, so they are raised
            // to 0.
            firstX = Math.Max(0, firstX);
            firstY = Math.Max(0, firstY);
            secondX = Math.Max(0, secondX);
            secondY = Math.Max(0, secondY);
            this.firstZoom = zoom;
            this.secondZoom = zoom;
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            // The scroll area is enlarged before the position is set, so the new offset is not
            // limited by the old, smaller range.
            this.firstPanel.AutoScrollMinSize = new Size((int)(this.firstWidth * this.firstZoom - 2f), (int)(this.firstHeight * this.firstZoom - 2f));
            this.firstPanel.AutoScrollPosition = new Point(firstX, firstY);
            this.secondPanel.AutoScrollMinSize = new Size((int)(this.secondWidth * this.secondZoom - 2f), (int)(this.secondHeight * this.secondZoom - 2f));
            this.secondPanel.AutoScrollPosition = new Point(secondX, secondY);
            if (this.zoomChanged == null)
            {
                return;
            }
            this.zoomChanged(this, null);
        }

        /// <summary>
        /// Applies the current zoom to both scroll areas, repaints both panels at once and raises
        /// ZoomChanged. It is the common tail of the button and fit handlers.
        /// </summary>
        private void RefreshZoom()
        {
            this.firstPanel.AutoScrollMinSize = new Size((int)(this.firstWidth * this.firstZoom) - 2, (int)(this.firstHeight * this.firstZoom) - 2);
            this.secondPanel.AutoScrollMinSize = new Size((int)(this.secondWidth * this.secondZoom) - 2, (int)(this.secondHeight * this.secondZoom) - 2);
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.firstPanel.Update();
            this.secondPanel.Update();
            if (this.zoomChanged == null)
            {
                return;
            }
            this.zoomChanged(this, null);
        }

        /// <summary>
        /// Draws the left image scaled, plus a one-pixel black frame around it. If the scaled image
        /// is larger than the client, it is offset by the scroll position; otherwise it is
        /// centered. It draws nothing unless both images are set. During a compare it draws the
        /// second bitmap into the first image's scaled rectangle.
        /// </summary>
        private void OnFirstPanelPaint(object sender, PaintEventArgs e)
        {
            if (this.firstImage == null || this.secondImage == null)
            {
                return;
            }
            Graphics graphics = e.Graphics;
            Rectangle clientRectangle = this.firstPanel.ClientRectangle;
            Pen pen = new Pen(Color.FromArgb(0, 0, 0));
            int width = (int)(this.firstWidth * this.firstZoom);
            int height = (int)(this.firstHeight * this.firstZoom);
            int left = (clientRectangle.Width < width) ? this.firstPanel.AutoScrollPosition.X : (clientRectangle.Width - width) / 2;
            int top = (clientRectangle.Height < height) ? this.firstPanel.AutoScrollPosition.Y : (clientRectangle.Height - height) / 2;
            graphics.DrawRectangle(pen, left - 1, top - 1, width + 1, height + 1);
            // Nearest-neighbour sampling with a half-pixel offset shows each source pixel as a
            // sharp block when zoomed, without blending.
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage(this.firstImage, left, top, width, height);
            pen.Dispose();
        }

        /// <summary>
        /// Same drawing as the left panel, using the second image's cached size, zoom and scroll
        /// position.
        /// </summary>
        private void OnSecondPanelPaint(object sender, PaintEventArgs e)
        {
            if (this.firstImage == null || this.secondImage == null)
            {
                return;
            }
            Graphics graphics = e.Graphics;
            Rectangle clientRectangle = this.secondPanel.ClientRectangle;
            Pen pen = new Pen(Color.FromArgb(0, 0, 0));
            int width = (int)(this.secondWidth * this.secondZoom);
            int height = (int)(this.secondHeight * this.secondZoom);
            int left = (clientRectangle.Width < width) ? this.secondPanel.AutoScrollPosition.X : (clientRectangle.Width - width) / 2;
            int top = (clientRectangle.Height < height) ? this.secondPanel.AutoScrollPosition.Y : (clientRectangle.Height - height) / 2;
            graphics.DrawRectangle(pen, left - 1, top - 1, width + 1, height + 1);
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage(this.secondImage, left, top, width, height);
            pen.Dispose();
        }

        /// <summary>
        /// Converts a panel-relative point into an image pixel and a screen point. The point is
        /// clamped inside the drawn image, divided by the zoom, and then scaled back and shifted by
        /// the image origin, which snaps it to the pixel's top-left corner. For example, zoom 2,
        /// left 10 and X 25 give pixel 7 and client X 24. PointToScreen is called on the form, not
        /// the panel.
        /// </summary>
        private void MapFirstPanelPoint(Point location, out Point pixel, out Point screenPoint)
        {
            Rectangle clientRectangle = this.firstPanel.ClientRectangle;
            int width = (int)(this.firstWidth * this.firstZoom);
            int height = (int)(this.firstHeight * this.firstZoom);
            int left = (clientRectangle.Width < width) ? this.firstPanel.AutoScrollPosition.X : (clientRectangle.Width - width) / 2;
            int top = (clientRectangle.Height < height) ? this.firstPanel.AutoScrollPosition.Y : (clientRectangle.Height - height) / 2;
            int x = Math.Min(Math.Max(left, location.X), left + width - 1);
            int y = Math.Min(Math.Max(top, location.Y), top + height - 1);
            x = (int)((x - left) / this.firstZoom);
            y = (int)((y - top) / this.firstZoom);
            pixel = new Point(x, y);
            screenPoint = this.PointToScreen(new Point((int)(x * this.firstZoom + left), (int)(y * this.firstZoom + top)));
        }

        /// <summary>
        /// Same mapping as MapFirstPanelPoint, but for the right panel's size, zoom and scroll
        /// origin.
        /// </summary>
        private void MapSecondPanelPoint(Point location, out Point pixel, out Point screenPoint)
        {
            Rectangle clientRectangle = this.secondPanel.ClientRectangle;
            int width = (int)(this.secondWidth * this.secondZoom);
            int height = (int)(this.secondHeight * this.secondZoom);
            int left = (clientRectangle.Width < width) ? this.secondPanel.AutoScrollPosition.X : (clientRectangle.Width - width) / 2;
            int top = (clientRectangle.Height < height) ? this.secondPanel.AutoScrollPosition.Y : (clientRectangle.Height - height) / 2;
            int x = Math.Min(Math.Max(left, location.X), left + width - 1);
            int y = Math.Min(Math.Max(top, location.Y), top + height - 1);
            x = (int)((x - left) / this.secondZoom);
            y = (int)((y - top) / this.secondZoom);
            pixel = new Point(x, y);
            screenPoint = this.PointToScreen(new Point((int)(x * this.secondZoom + left), (int)(y * this.secondZoom + top)));
        }

        /// <summary>
        /// Same drag start as the left panel. Both panels are anchored so they move together
        /// whichever one is grabbed.
        /// </summary>
        private void OnSecondPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (!this.panEnabled)
            {
                return;
            }
            this.secondPanel.Cursor = this.grabCursor;
            this.dragging = true;
            Point pixel;
            this.MapFirstPanelPoint(new Point(e.X, e.Y), out pixel, out this.firstDragStart);
            this.MapSecondPanelPoint(new Point(e.X, e.Y), out pixel, out this.secondDragStart);
            Point autoScrollPosition = this.firstPanel.AutoScrollPosition;
            int firstX = -autoScrollPosition.X;
            int firstY = -autoScrollPosition.Y;
            autoScrollPosition = this.secondPanel.AutoScrollPosition;
            int secondX = -autoScrollPosition.X;
            int secondY = -autoScrollPosition.Y;
            this.firstScrollStart = new Point(firstX, firstY);
            this.secondScrollStart = new Point(secondX, secondY);
        }

        /// <summary>
        /// Same paired pan as OnFirstPanelMouseMove, driven by mouse moves over the right panel.
        /// </summary>
        private void OnSecondPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.dragging)
            {
                return;
            }
            Rectangle firstClient = this.firstPanel.ClientRectangle;
            int firstScaledWidth = (int)(this.firstWidth * this.firstZoom);
            int firstScaledHeight = (int)(this.firstHeight * this.firstZoom);
            Point pixel;
            Point firstCurrent;
            this.MapFirstPanelPoint(new Point(e.X, e.Y), out pixel, out firstCurrent);
            int firstX = Math.Min(firstScaledWidth - firstClient.Width, Math.Max(-(firstCurrent.X - this.firstDragStart.X) + this.firstScrollStart.X, 0));
            int firstY = Math.Min(firstScaledHeight - firstClient.Height, Math.Max(-(firstCurrent.Y - this.firstDragStart.Y) + this.firstScrollStart.Y, 0));
            Rectangle secondClient = this.secondPanel.ClientRectangle;
            int secondScaledWidth = (int)(this.secondWidth * this.secondZoom);
            int secondScaledHeight = (int)(this.secondHeight * this.secondZoom);
            Point secondCurrent;
            this.MapSecondPanelPoint(new Point(e.X, e.Y), out pixel, out secondCurrent);
            int secondX = Math.Min(secondScaledWidth - secondClient.Width, Math.Max(-(secondCurrent.X - this.secondDragStart.X) + this.secondScrollStart.X, 0));
            int secondY = Math.Min(secondScaledHeight - secondClient.Height, Math.Max(-(secondCurrent.Y - this.secondDragStart.Y) + this.secondScrollStart.Y, 0));
            this.firstPanel.AutoScrollPosition = new Point(firstX, firstY);
            this.secondPanel.AutoScrollPosition = new Point(secondX, secondY);
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.Update();
        }

        private void OnSecondPanelMouseUp(object sender, MouseEventArgs e)
        {
            if (!this.dragging)
            {
                return;
            }
            if (!this.panEnabled)
            {
                return;
            }
            this.secondPanel.Cursor = this.openHandCursor;
            this.dragging = false;
        }

        /// <summary>
        /// Steps up one level and stops at the last one, then applies the level to both panels.
        /// </summary>
        private void OnZoomInClick(object sender, EventArgs e)
        {
            this.zoomIndex = ((this.zoomIndex + 1 > this.zoomLevels.Length - 1) ? (this.zoomLevels.Length - 1) : (this.zoomIndex + 1));
            this.firstZoom = this.zoomLevels[this.zoomIndex];
            this.secondZoom = this.firstZoom;
            this.RefreshZoom();
        }

        /// <summary>
        /// Steps down one level and stops at index 0. Unlike the wheel, it always steps, even when
        /// a fit left the zoom between levels.
        /// </summary>
        private void OnZoomOutClick(object sender, EventArgs e)
        {
            this.zoomIndex = ((this.zoomIndex - 1 < 0) ? 0 : (this.zoomIndex - 1));
            this.firstZoom = this.zoomLevels[this.zoomIndex];
            this.secondZoom = this.firstZoom;
            this.RefreshZoom();
        }

        /// <summary>
        /// Returns to 1:1. SyncZoomIndex finds the level interval that contains 1, so later steps
        /// continue from there.
        /// </summary>
        private void OnActualSizeClick(object sender, EventArgs e)
        {
            this.firstZoom = 1f;
            this.secondZoom = 1f;
            this.SyncZoomIndex();
            this.RefreshZoom();
        }

        /// <summary>
        /// Sets zoomIndex to the interval [level i, level i+1) that contains firstZoom. For
        /// example, levels {0.5, 1, 2} and zoom 1.3 give index 1. A zoom below the first level, or
        /// at or above the last, leaves the index unchanged.
        /// </summary>
        private void SyncZoomIndex()
        {
            int num = 0;
            while (num < this.zoomLevels.Length - 1)
            {
                if (this.zoomLevels[num] <= this.firstZoom && this.firstZoom < this.zoomLevels[num + 1])
                {
                    this.zoomIndex = num;
                    return;
                }
                num++;
            }
        }

        /// <summary>
        /// Fits the left image into the smaller of the two panels on each axis, leaving 2 pixels
        /// for the frame, and gives both panels that zoom. For example, a 400x300 panel and a
        /// 798x398 image give min(400/800, 300/400) = 0.5.
        /// </summary>
        private void OnFitFirstClick(object sender, EventArgs e)
        {
            Size size = new Size(Math.Min(this.firstPanel.Size.Width, this.secondPanel.Size.Width), Math.Min(this.firstPanel.Size.Height, this.secondPanel.Size.Height));
            Rectangle rectangle = new Rectangle(new Point(0, 0), size);
            this.firstZoom = Math.Min((float)rectangle.Width / (float)(this.firstWidth + 2), (float)rectangle.Height / (float)(this.firstHeight + 2));
            this.secondZoom = this.firstZoom;
            this.SyncZoomIndex();
            this.RefreshZoom();
        }

        /// <summary>
        /// Runs after the form is first displayed, when the panels have their real client sizes, so
        /// centering uses correct dimensions.
        /// </summary>
        private void HandleShown(object sender, EventArgs e)
        {
            this.CenterImages();
        }

        /// <summary>
        /// Moves one axis to the scroll bar's new value. The other axis is negated because the
        /// getter returns negative offsets and the setter takes positive ones.
        /// </summary>
        private void OnFirstPanelScroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                this.firstPanel.AutoScrollPosition = new Point(e.NewValue, -this.firstPanel.AutoScrollPosition.Y);
            }
            else if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                this.firstPanel.AutoScrollPosition = new Point(-this.firstPanel.AutoScrollPosition.X, e.NewValue);
            }
            this.firstPanel.Invalidate();
        }

        private void OnSecondPanelScroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                this.secondPanel.AutoScrollPosition = new Point(e.NewValue, -this.secondPanel.AutoScrollPosition.Y);
            }
            else if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                this.secondPanel.AutoScrollPosition = new Point(-this.secondPanel.AutoScrollPosition.X, e.NewValue);
            }
            this.secondPanel.Invalidate();
        }

        /// <summary>
        /// Same fit as OnFitFirstClick, but sized to the second image. Both panels still share the
        /// result.
        /// </summary>
        private void OnFitSecondClick(object sender, EventArgs e)
        {
            Size size = new Size(Math.Min(this.firstPanel.Size.Width, this.secondPanel.Size.Width), Math.Min(this.firstPanel.Size.Height, this.secondPanel.Size.Height));
            Rectangle rectangle = new Rectangle(new Point(0, 0), size);
            this.firstZoom = Math.Min((float)rectangle.Width / (float)(this.secondWidth + 2), (float)rectangle.Height / (float)(this.secondHeight + 2));
            this.secondZoom = this.firstZoom;
            this.SyncZoomIndex();
            this.RefreshZoom();
        }

        /// <summary>
        /// While the compare button is held, the left panel shows the second image. The original is
        /// saved first, and both panels are repainted at once.
        /// </summary>
        private void OnCompareMouseDown(object sender, MouseEventArgs e)
        {
            if (this.comparing)
            {
                return;
            }
            this.savedFirstImage = this.firstImage;
            this.firstImage = this.secondImage;
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.firstPanel.Update();
            this.secondPanel.Update();
            this.comparing = true;
        }

        /// <summary>
        /// Restores the saved left image when the button is released. The comparing guard makes a
        /// release without a matching press do nothing.
        /// </summary>
        private void OnCompareMouseUp(object sender, MouseEventArgs e)
        {
            if (!this.comparing)
            {
                return;
            }
            this.firstImage = this.savedFirstImage;
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.firstPanel.Update();
            this.secondPanel.Update();
            this.comparing = false;
        }

        private void OnCloseClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens a separate borderless, maximized, topmost viewer for the left image from another
        /// namespace. It is shown modelessly and is not tracked by this form.
        /// </summary>
        private void ShowFirstImageFullScreen(object sender, MouseEventArgs e)
        {
            ImageViewer4.ImageViewerForm viewer = new ImageViewer4.ImageViewerForm(this.firstImage, this.firstTitle);
            viewer.FormBorderStyle = FormBorderStyle.None;
            viewer.WindowState = FormWindowState.Maximized;
            viewer.TopMost = true;
            viewer.Show();
        }

        private void ShowSecondImageFullScreen(object sender, MouseEventArgs e)
        {
            ImageViewer4.ImageViewerForm viewer = new ImageViewer4.ImageViewerForm(this.secondImage, this.secondTitle);
            viewer.FormBorderStyle = FormBorderStyle.None;
            viewer.WindowState = FormWindowState.Maximized;
            viewer.TopMost = true;
            viewer.Show();
        }

        /// <summary>
        /// Leaving the button while it is held also ends the compare, so the swap cannot stay stuck
        /// if the release happens elsewhere.
        /// </summary>
        private void OnCompareMouseLeave(object sender, EventArgs e)
        {
            if (!this.comparing)
            {
                return;
            }
            this.comparing = false;
            this.firstImage = this.savedFirstImage;
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.firstPanel.Update();
            this.secondPanel.Update();
        }

        /// <summary>
        /// Releasing Enter ends the compare started by OnFormKeyDown. KeyPreview lets the form see
        /// keys even when a child control has focus.
        /// </summary>
        private void OnFormKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
            {
                return;
            }
            if (!this.comparing)
            {
                return;
            }
            this.firstImage = this.savedFirstImage;
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.firstPanel.Update();
            this.secondPanel.Update();
            this.comparing = false;
        }

        /// <summary>
        /// Escape closes the window. Enter starts the same swap as the compare button, and the
        /// comparing guard ignores auto-repeated key-down events.
        /// </summary>
        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
                return;
            }
            if (e.KeyCode != Keys.Return)
            {
                return;
            }
            if (this.comparing)
            {
                return;
            }
            this.savedFirstImage = this.firstImage;
            this.firstImage = this.secondImage;
            this.firstPanel.Invalidate();
            this.secondPanel.Invalidate();
            this.firstPanel.Update();
            this.secondPanel.Update();
            this.comparing = true;
        }

        /// <summary>
        /// Disposes the designer components container. The cursors and bitmaps are not released
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, split containers and buttons, and wires the click, compare, key and
        /// Shown handlers. Names, captions and image resource keys are fetched through GetResource.
        /// Layout is suspended throughout and resumed in order at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImageViewerForm));
            this.toolStripPanel1 = new ToolStripPanel();
            this.toolStripPanel2 = new ToolStripPanel();
            this.toolStripPanel3 = new ToolStripPanel();
            this.toolStripPanel4 = new ToolStripPanel();
            this.toolStripContentPanel = new ToolStripContentPanel();
            this.outerSplitContainer = new SplitContainer();
            this.toolStrip = new ToolStrip();
            this.firstTitleLabel = new ToolStripLabel();
            this.firstSizeLabel = new ToolStripLabel();
            this.fitFirstButton = new ToolStripButton();
            this.separator1 = new ToolStripSeparator();
            this.compareButton = new ToolStripButton();
            this.zoomInButton = new ToolStripButton();
            this.zoomOutButton = new ToolStripButton();
            this.actualSizeButton = new ToolStripButton();
            this.zoomLabel = new ToolStripLabel();
            this.closeButton = new ToolStripButton();
            this.separator2 = new ToolStripSeparator();
            this.secondTitleLabel = new ToolStripLabel();
            this.secondSizeLabel = new ToolStripLabel();
            this.fitSecondButton = new ToolStripButton();
            this.toolStripContainer = new ToolStripContainer();
            this.imageSplitContainer = new SplitContainer();
            ((ISupportInitialize)this.outerSplitContainer).BeginInit();
            this.outerSplitContainer.Panel1.SuspendLayout();
            this.outerSplitContainer.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            ((ISupportInitialize)this.imageSplitContainer).BeginInit();
            this.imageSplitContainer.SuspendLayout();
            this.SuspendLayout();

            this.toolStripPanel1.Location = new Point(0, 0);
            this.toolStripPanel1.Name = GetResource(115908);
            this.toolStripPanel1.Orientation = Orientation.Horizontal;
            this.toolStripPanel1.RowMargin = new Padding(3, 0, 0, 0);
            this.toolStripPanel1.Size = new Size(0, 0);

            this.toolStripPanel2.Location = new Point(0, 0);
            this.toolStripPanel2.Name = GetResource(115952);
            this.toolStripPanel2.Orientation = Orientation.Horizontal;
            this.toolStripPanel2.RowMargin = new Padding(3, 0, 0, 0);
            this.toolStripPanel2.Size = new Size(0, 0);

            this.toolStripPanel3.Location = new Point(0, 0);
            this.toolStripPanel3.Name = GetResource(115990);
            this.toolStripPanel3.Orientation = Orientation.Horizontal;
            this.toolStripPanel3.RowMargin = new Padding(3, 0, 0, 0);
            this.toolStripPanel3.Size = new Size(0, 0);

            this.toolStripPanel4.Location = new Point(0, 0);
            this.toolStripPanel4.Name = GetResource(116032);
            this.toolStripPanel4.Orientation = Orientation.Horizontal;
            this.toolStripPanel4.RowMargin = new Padding(3, 0, 0, 0);
            this.toolStripPanel4.Size = new Size(0, 0);

            this.toolStripContentPanel.AutoScroll = true;
            this.toolStripContentPanel.Size = new Size(813, 603);

            this.outerSplitContainer.Dock = DockStyle.Fill;
            this.outerSplitContainer.IsSplitterFixed = true;
            this.outerSplitContainer.Location = new Point(0, 0);
            this.outerSplitContainer.Name = GetResource(116072);
            this.outerSplitContainer.Panel1.Controls.Add(this.imageSplitContainer);
            this.outerSplitContainer.Size = new Size(831, 578);
            this.outerSplitContainer.SplitterDistance = 546;
            this.outerSplitContainer.SplitterWidth = 1;
            this.outerSplitContainer.TabIndex = 0;

            this.toolStrip.Dock = DockStyle.None;
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
            this.firstTitleLabel,
            this.firstSizeLabel,
            this.fitFirstButton,
            this.separator1,
            this.compareButton,
            this.zoomInButton,
            this.zoomOutButton,
            this.actualSizeButton,
            this.zoomLabel,
            this.closeButton,
            this.separator2,
            this.secondTitleLabel,
            this.secondSizeLabel,
            this.fitSecondButton});
            this.toolStrip.Location = new Point(3, 0);
            this.toolStrip.Name = GetResource(116106);
            this.toolStrip.RenderMode = ToolStripRenderMode.System;
            this.toolStrip.Size = new Size(537, 25);
            this.toolStrip.TabIndex = 0;

            this.firstTitleLabel.Name = GetResource(116130);
            this.firstTitleLabel.Size = new Size(87, 22);
            this.firstTitleLabel.Text = GetResource(116130);

            this.firstSizeLabel.Name = GetResource(116154);
            this.firstSizeLabel.Size = new Size(75, 22);
            this.firstSizeLabel.Text = GetResource(116154);

            this.fitFirstButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fitFirstButton.Image = (Image)resources.GetObject(GetResource(116178));
            this.fitFirstButton.ImageTransparentColor = Color.Magenta;
            this.fitFirstButton.Name = GetResource(116212);
            this.fitFirstButton.Size = new Size(23, 22);
            this.fitFirstButton.Text = GetResource(116234);
            this.fitFirstButton.ToolTipText = GetResource(116270);
            this.fitFirstButton.Click += new EventHandler(this.OnFitFirstClick);

            this.separator1.Name = GetResource(116322);
            this.separator1.Size = new Size(6, 25);

            this.compareButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.compareButton.Image = (Image)resources.GetObject(GetResource(116364));
            this.compareButton.ImageTransparentColor = Color.Magenta;
            this.compareButton.Name = GetResource(116408);
            this.compareButton.Size = new Size(23, 22);
            this.compareButton.Text = GetResource(116234);
            this.compareButton.ToolTipText = GetResource(116440);
            this.compareButton.MouseDown += new MouseEventHandler(this.OnCompareMouseDown);
            this.compareButton.MouseLeave += new EventHandler(this.OnCompareMouseLeave);
            this.compareButton.MouseUp += new MouseEventHandler(this.OnCompareMouseUp);

            this.zoomInButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.zoomInButton.Image = (Image)resources.GetObject(GetResource(116656));
            this.zoomInButton.ImageTransparentColor = Color.Magenta;
            this.zoomInButton.Name = GetResource(116684);
            this.zoomInButton.Size = new Size(23, 22);
            this.zoomInButton.Text = GetResource(116234);
            this.zoomInButton.ToolTipText = GetResource(5422);
            this.zoomInButton.Click += new EventHandler(this.OnZoomInClick);

            this.zoomOutButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.zoomOutButton.Image = (Image)resources.GetObject(GetResource(116700));
            this.zoomOutButton.ImageTransparentColor = Color.Magenta;
            this.zoomOutButton.Name = GetResource(116730);
            this.zoomOutButton.Size = new Size(23, 22);
            this.zoomOutButton.Text = GetResource(116234);
            this.zoomOutButton.ToolTipText = GetResource(5440);
            this.zoomOutButton.Click += new EventHandler(this.OnZoomOutClick);

            this.actualSizeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.actualSizeButton.Image = (Image)resources.GetObject(GetResource(116748));
            this.actualSizeButton.ImageTransparentColor = Color.Magenta;
            this.actualSizeButton.Name = GetResource(116786);
            this.actualSizeButton.Size = new Size(23, 22);
            this.actualSizeButton.Text = GetResource(116234);
            this.actualSizeButton.ToolTipText = GetResource(5460);
            this.actualSizeButton.Click += new EventHandler(this.OnActualSizeClick);

            this.zoomLabel.Name = GetResource(116812);
            this.zoomLabel.Size = new Size(40, 22);
            this.zoomLabel.Text = GetResource(116834);

            this.closeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.closeButton.Image = (Image)resources.GetObject(GetResource(116846));
            this.closeButton.ImageTransparentColor = Color.Magenta;
            this.closeButton.Name = GetResource(116234);
            this.closeButton.Size = new Size(23, 22);
            this.closeButton.Text = GetResource(116234);
            this.closeButton.ToolTipText = GetResource(116894);
            this.closeButton.Click += new EventHandler(this.OnCloseClick);

            this.separator2.Name = GetResource(116936);
            this.separator2.Size = new Size(6, 25);

            this.secondTitleLabel.Name = GetResource(116978);
            this.secondTitleLabel.Size = new Size(84, 22);
            this.secondTitleLabel.Text = GetResource(116978);

            this.secondSizeLabel.Name = GetResource(117002);
            this.secondSizeLabel.Size = new Size(75, 22);
            this.secondSizeLabel.Text = GetResource(117002);

            this.fitSecondButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fitSecondButton.Image = (Image)resources.GetObject(GetResource(117026));
            this.fitSecondButton.ImageTransparentColor = Color.Magenta;
            this.fitSecondButton.Name = GetResource(117062);
            this.fitSecondButton.Size = new Size(23, 22);
            this.fitSecondButton.Text = GetResource(116234);
            this.fitSecondButton.ToolTipText = GetResource(117086);
            this.fitSecondButton.Click += new EventHandler(this.OnFitSecondClick);

            this.toolStripContainer.ContentPanel.AutoScroll = true;
            this.toolStripContainer.ContentPanel.Controls.Add(this.outerSplitContainer);
            this.toolStripContainer.ContentPanel.Size = new Size(831, 578);
            this.toolStripContainer.Dock = DockStyle.Fill;
            this.toolStripContainer.Location = new Point(0, 0);
            this.toolStripContainer.Name = GetResource(117140);
            this.toolStripContainer.Size = new Size(831, 603);
            this.toolStripContainer.TabIndex = 2;
            this.toolStripContainer.Text = GetResource(117140);
            this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStrip);

            this.imageSplitContainer.Dock = DockStyle.Fill;
            this.imageSplitContainer.IsSplitterFixed = true;
            this.imageSplitContainer.Location = new Point(0, 0);
            this.imageSplitContainer.Name = GetResource(117182);
            this.imageSplitContainer.Size = new Size(546, 578);
            this.imageSplitContainer.SplitterDistance = 267;
            this.imageSplitContainer.TabIndex = 0;

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(831, 603);
            this.Controls.Add(this.toolStripContainer);
            this.KeyPreview = true;
            this.Name = GetResource(117216);
            this.Text = GetResource(117216);
            this.Shown += new EventHandler(this.HandleShown);
            this.KeyDown += new KeyEventHandler(this.OnFormKeyDown);
            this.KeyUp += new KeyEventHandler(this.OnFormKeyUp);
            this.outerSplitContainer.Panel1.ResumeLayout(false);
            ((ISupportInitialize)this.outerSplitContainer).EndInit();
            this.outerSplitContainer.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.PerformLayout();
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            ((ISupportInitialize)this.imageSplitContainer).EndInit();
            this.imageSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
