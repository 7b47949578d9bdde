/*
 * Shows one bitmap in a window with zoom, pan and close controls, and ShowOnScreen can make that
 * window borderless and cover a whole screen. The constructor picks the starting zoom from a fixed
 * table and builds the controls. The Shown event then queues RevealViewer, which paints first and
 * raises the opacity from zero only after that. The toolbar handlers, the mouse wheel and
 * FitToWindow all share zoom, zoomIndex and the panel's scroll range, and each zoom change raises
 * ZoomChanged to refresh the percentage label. Painting and panning place the image the same way:
 * an axis larger than the panel follows the scroll offset, and a smaller one is centered.
 */
namespace ImageViewer4 {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using App.Docking4;
    using ControlTheming;
    using Localization;
    using Resources2;
    using ScrollablePanels;
    using Ui.Flags;
    
    
    public partial class ImageViewerForm : System.Windows.Forms.Form {
        
        /// <summary>
        /// Passed as the bar argument of ShowScrollBar, where 3 selects both the horizontal and
        /// vertical bar (Win32 SB_BOTH).
        /// </summary>
        private const int ScrollBarBoth = 3;
        
        private System.Drawing.Bitmap image;
        
        private bool disposeImageOnClose;
        
        /// <summary>
        /// Cached copy of the bitmap's width, which every zoom, paint and pan computation uses.
        /// Only UpdateScrollSize refreshes it.
        /// </summary>
        private int imageWidth;
        
        private int imageHeight;
        
        /// <summary>
        /// Current scale factor, where 1 is actual size. FitToWindow can leave it between two
        /// entries of zoomLevels, so it is not always equal to zoomLevels[zoomIndex].
        /// </summary>
        private float zoom;
        
        /// <summary>
        /// Screen position where a pan started, snapped to the zoomed pixel grid by MapToImage.
        /// </summary>
        private System.Drawing.Point dragStartPoint;
        
        private bool panEnabled;
        
        private bool isDragging;
        
        /// <summary>
        /// Scroll offset when the pan started, stored as positive numbers, unlike the negative
        /// values the AutoScrollPosition getter returns.
        /// </summary>
        private System.Drawing.Point dragStartScroll;
        
        /// <summary>
        /// Ascending scale steps from 1/16 to 16; index 8 is 1 (actual size). The zoom buttons and
        /// the wheel move one entry at a time and stop at both ends.
        /// </summary>
        private float[] zoomLevels;
        
        /// <summary>
        /// Index of the table entry at or just below zoom. SyncZoomIndex realigns it after a free
        /// zoom.
        /// </summary>
        private int zoomIndex;
        
        private string title;
        
        private Cursor handCursor;
        
        private Cursor dragCursor;
        
        private TableLayoutPanel layoutTable;
        
        /// <summary>
        /// Opacity that RevealViewer applies. Only ShowOnScreen raises it to 1, so a form shown
        /// without that call keeps its default of 0 and stays invisible.
        /// </summary>
        private double targetOpacity;
        
        /// <summary>
        /// One static renderer instance shared by every viewer's toolbar.
        /// </summary>
        private static readonly ToolStripRenderer ToolbarRenderer = new ViewerToolStripRenderer();
        
        private static readonly Color ToolbarBackColor = Color.FromArgb(32, 32, 32);
        
        private static readonly Color ViewerForeColor = Color.Gainsboro;
        
        private static readonly Color ViewerBackColor = Color.FromArgb(20, 20, 20);
        
        private IContainer components;
        
        private FlickerFreePanel viewPanel;
        
        private ToolStripContainer toolStripContainer;
        
        private ToolStrip toolStrip;
        
        private ToolStripLabel zoomLabel;
        
        private ToolStripButton zoomInButton;
        
        private ToolStripButton zoomOutButton;
        
        private ToolStripButton actualSizeButton;
        
        private ToolStripButton fitButton;
        
        private ToolStripSeparator toolStripSeparator1;
        
        private ToolStripButton closeButton;
        
        private ToolStripLabel sizeLabel;
        
        private ToolStripLabel titleLabel;
        
        private ToolStripSeparator toolStripSeparator2;
        
        public event System.EventHandler ZoomChanged;
        
        private static string Localize(object key) {
            // Passes the key through CultureSettings.ResolveCultureName and casts the result to
            // string.
            return (string)CultureSettings.ResolveCultureName(key);
        }
        
        private static string LookUpString(int id) {
            // Returns the resource string stored under the numeric id. Every name, label text and
            // resource key in this form comes from here.
            return (string)ResourceStrings.agwv(id);
        }
        
        /// <summary>The cursor files are not among the resources: a missing one falls back to the hand.</summary>
        private static Cursor LoadCursor(System.IO.Stream stream) {
            // A null stream means GetManifestResourceStream found no resource by that name.
            return stream == null ? Cursors.Hand : new Cursor(stream);
        }
        
        public Bitmap Image {
            get {
                // Setting this only swaps the reference. imageWidth, imageHeight and the scroll
                // range change only when UpdateScrollSize next runs, which ShowOnScreen calls.
                return image;
            }
            set {
                image = value;
            }
        }
        
        public ImageViewerForm(System.Drawing.Bitmap image, string title) : 
                this(image, title, false) {
        }
        
        /// <summary>
        /// Opens at 100 % (level 8 of the zoom table) with panning on; with disposeImageOnClose the
        /// form owns the bitmap and disposes it when closed.
        /// </summary>
        public ImageViewerForm(System.Drawing.Bitmap image, string title, bool disposeImageOnClose) {
            // A null image is allowed here; InitializeViewer replaces it with a 1x1 bitmap.
            this.image = image;
            this.title = title;
            this.disposeImageOnClose = disposeImageOnClose;
            zoomLevels = new float[] { 1f / 16f, 1f / 12f, 1f / 8f, 1f / 6f, 1f / 4f, 1f / 3f, 1f / 2f, 2f / 3f, 1f, 1.5f, 2f, 3f, 4f, 6f, 8f, 12f, 16f };
            zoomIndex = 8;
            zoom = zoomLevels[zoomIndex];
            panEnabled = true;
            InitializeViewer();
        }
        
        protected override void OnFormClosed(FormClosedEventArgs e) {
            // Clearing the field afterwards makes ViewPanel_Paint take its null branch if a
            // repaint still arrives.
            if (disposeImageOnClose && image != null) {
                image.Dispose();
                image = null;
            }
            base.OnFormClosed(e);
        }
        
        protected override void WndProc(ref Message m) {
            // The base call comes first. Then, after every message the form handles, both panel
            // scroll bars are hidden again with show = 0. AutoScroll still tracks the scroll
            // range, but no bar is drawn.
            base.WndProc(ref m);
            if (viewPanel != null && viewPanel.IsHandleCreated) {
                // The two catches keep the viewer working where user32 or its ShowScrollBar entry
                // point cannot be loaded.
                try { ShowScrollBar(viewPanel.Handle, ScrollBarBoth, 0); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
            }
        }
        
        [DllImport("USER32.DLL", EntryPoint="ShowScrollBar")]
        private static extern int ShowScrollBar(IntPtr hWnd, int bar, int show);
        
        private void InitializeViewer() {
            // The form paints itself double-buffered in WM_PAINT only, which avoids flicker when
            // repainting on resize.
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.ResizeRedraw 
                        | System.Windows.Forms.ControlStyles.SupportsTransparentBackColor | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint 
                        | System.Windows.Forms.ControlStyles.DoubleBuffer | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            ThemeApplier.ThemeFormWindow(this);
            BackColor = ViewerBackColor;
            // Starts fully transparent so the half-built window is never seen; RevealViewer sets
            // the final opacity.
            Opacity = 0.0;
            InitializeComponent();
            // Colors are re-applied after each step that builds or wraps controls, so these colors
            // are the last ones set, whatever InitializeComponent or WrapAsThemedForm assign.
            ApplyColors();
            ThemeApplier.WrapAsThemedForm(this);
            ApplyColors();
            ZoomChanged += new System.EventHandler(UpdateZoomLabel);
            System.Reflection.Assembly assembly = GetType().Assembly;
            // Both cursors are loaded from this assembly's embedded resources; LoadCursor falls
            // back to the hand cursor when a resource is absent.
            handCursor = LoadCursor(assembly.GetManifestResourceStream(LookUpString(8098)));
            dragCursor = LoadCursor(assembly.GetManifestResourceStream(LookUpString(8170)));
            viewPanel.Cursor = handCursor;
            // Lets the form see Escape in ImageViewerForm_KeyDown before the focused child control
            // gets it.
            KeyPreview = true;
            viewPanel.AutoScroll = true;
            // The wheel handler is attached to the content panel, not to viewPanel, and takes
            // e.X/e.Y as the zoom anchor in viewPanel coordinates.
            toolStripContainer.ContentPanel.MouseWheel += new System.Windows.Forms.MouseEventHandler(ContentPanel_MouseWheel);
            viewPanel.VerticalScroll.Enabled = true;
            viewPanel.HorizontalScroll.Enabled = true;
            viewPanel.VerticalScroll.Visible = true;
            viewPanel.HorizontalScroll.Visible = true;
            if (image == null) {
                // The 1x1 placeholder gives every later division by imageWidth or imageHeight a
                // nonzero size.
                image = new System.Drawing.Bitmap(1, 1);
            }
            sizeLabel.Text = image.Size.Width.ToString() + LookUpString(115682) + image.Size.Height.ToString();
            titleLabel.Text = title ?? string.Empty;
            StyleToolbar();
            BuildLayout();
            ApplyColors();
            ApplyToolTips();
            AddAccessibleTitle();
            // Must run before the first paint, because ViewPanel_Paint reads the cached size this
            // sets.
            UpdateScrollSize();
        }
        
        private void AddAccessibleTitle() {
            // The hidden caption box is added only when FeatureFlags.IsDisabled returns true;
            // otherwise nothing is added.
            if (!FeatureFlags.IsDisabled()) {
                return;
            }
            TextBox captionBox = new TextBox();
            captionBox.Name = LookUpString(119572);
            captionBox.AccessibleName = LookUpString(119572);
            captionBox.Text = LookUpString(119628) + (title ?? string.Empty);
            // Placed far outside the client area at 1x1, read-only and out of the tab order, so it
            // is never seen or focused but still carries an accessible name and the title text.
            captionBox.Location = new Point(-10000, -10000);
            captionBox.Size = new System.Drawing.Size(1, 1);
            captionBox.ReadOnly = true;
            captionBox.TabStop = false;
            Controls.Add(captionBox);
        }
        
        private void ApplyToolTips() {
            zoomInButton.ToolTipText = Localize(LookUpString(1166));
            zoomOutButton.ToolTipText = Localize(LookUpString(2090));
            actualSizeButton.ToolTipText = Localize(LookUpString(712));
            fitButton.ToolTipText = Localize(LookUpString(119674));
            closeButton.ToolTipText = Localize(LookUpString(119724));
        }
        
        private void BuildLayout() {
            // Returns without changes before InitializeComponent has created these controls.
            if (toolStripContainer == null || toolStrip == null || viewPanel == null) {
                return;
            }
            // Moves the toolbar and the view panel out of the content panel, where
            // InitializeComponent put them side by side, into a two-row table: a fixed 25-pixel
            // toolbar row over a panel that fills the rest. The method can run again, as
            // ShowOnScreen does: the table is created once, reused, and re-parented only when
            // needed.
            ToolStripContentPanel content = toolStripContainer.ContentPanel;
            content.SuspendLayout();
            try {
                content.AutoScroll = false;
                content.Padding = System.Windows.Forms.Padding.Empty;
                if (layoutTable == null) {
                    layoutTable = new System.Windows.Forms.TableLayoutPanel();
                    layoutTable.ColumnCount = 1;
                    layoutTable.RowCount = 2;
                    layoutTable.Dock = DockStyle.Fill;
                    layoutTable.Margin = System.Windows.Forms.Padding.Empty;
                    layoutTable.Padding = System.Windows.Forms.Padding.Empty;
                    layoutTable.BackColor = ViewerBackColor;
                    layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100));
                    layoutTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
                    layoutTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                }
                // Detaching both controls from their current parents first avoids adding a control
                // that still belongs to another container.
                if (toolStrip.Parent != null) {
                    toolStrip.Parent.Controls.Remove(toolStrip);
                }
                if (viewPanel.Parent != null) {
                    viewPanel.Parent.Controls.Remove(viewPanel);
                }
                if (layoutTable.Parent != content) {
                    if (layoutTable.Parent != null) {
                        layoutTable.Parent.Controls.Remove(layoutTable);
                    }
                    content.Controls.Add(layoutTable);
                }
                layoutTable.SuspendLayout();
                try {
                    // Clearing and re-adding makes repeated calls give the same two cells instead
                    // of stacking extra controls.
                    layoutTable.Controls.Clear();
                    // Reset on every call so the row always matches the 25-pixel toolbar height
                    // set in StyleToolStrip.
                    layoutTable.RowStyles[0].Height = 25;
                    toolStrip.Dock = DockStyle.Fill;
                    toolStrip.Margin = System.Windows.Forms.Padding.Empty;
                    viewPanel.Dock = DockStyle.Fill;
                    viewPanel.Margin = System.Windows.Forms.Padding.Empty;
                    viewPanel.BackColor = ViewerBackColor;
                    layoutTable.Controls.Add(toolStrip, 0, 0);
                    layoutTable.Controls.Add(viewPanel, 0, 1);
                }
                finally {
                    layoutTable.ResumeLayout(true);
                }
            }
            finally {
                content.ResumeLayout(true);
            }
        }
        
        private void StyleToolbar() {
            StyleToolStrip(toolStrip);
            ApplyColors();
            zoomLabel.ForeColor = ViewerForeColor;
            titleLabel.ForeColor = ViewerForeColor;
            sizeLabel.ForeColor = ViewerForeColor;
            FitZoomLabel(zoomLabel);
        }
        
        private void ApplyColors() {
            // Skips each control that is still null, so this can be called before and after
            // InitializeComponent and BuildLayout.
            BackColor = ViewerBackColor;
            if (toolStripContainer != null) {
                toolStripContainer.BackColor = ViewerBackColor;
                toolStripContainer.TopToolStripPanel.BackColor = ToolbarBackColor;
                toolStripContainer.BottomToolStripPanel.BackColor = ViewerBackColor;
                toolStripContainer.LeftToolStripPanel.BackColor = ViewerBackColor;
                toolStripContainer.RightToolStripPanel.BackColor = ViewerBackColor;
                toolStripContainer.ContentPanel.BackColor = ViewerBackColor;
            }
            if (layoutTable != null) {
                layoutTable.BackColor = ViewerBackColor;
            }
            if (toolStrip != null) {
                toolStrip.BackColor = ToolbarBackColor;
            }
            if (viewPanel != null) {
                viewPanel.BackColor = ViewerBackColor;
            }
        }
        
        private static void FitZoomLabel(ToolStripItem label) {
            if (label == null) {
                return;
            }
            // The label gets a fixed width measured once from a sample string plus 8 pixels, and
            // at least 48. Changing percentages therefore do not resize it or shift the items
            // after it.
            System.Drawing.Size textSize = TextRenderer.MeasureText(LookUpString(119772), label.Font);
            label.AutoSize = false;
            label.Width = Math.Max(48, textSize.Width + 8);
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }
        
        private void StyleToolStrip(System.Windows.Forms.ToolStrip strip) {
            if (strip == null) {
                return;
            }
            strip.BackColor = ToolbarBackColor;
            strip.ForeColor = ViewerForeColor;
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.RenderMode = ToolStripRenderMode.Professional;
            strip.Renderer = ToolbarRenderer;
            // With AutoSize off and overflow disabled, the strip stays exactly 25 pixels high to
            // fill the table row, and no item moves into an overflow menu.
            strip.AutoSize = false;
            strip.CanOverflow = false;
            strip.Stretch = true;
            strip.Dock = DockStyle.Fill;
            strip.ImageScalingSize = new System.Drawing.Size(20, 20);
            strip.Padding = new System.Windows.Forms.Padding(0);
            strip.Margin = new System.Windows.Forms.Padding(0);
            strip.Height = 25;
            // The button icons come from MainForm.StyleToolButton, which replaces the images
            // loaded in InitializeComponent.
            MainForm.StyleToolButton(zoomInButton, MainForm.IconKind.ZoomIn);
            MainForm.StyleToolButton(zoomOutButton, MainForm.IconKind.ZoomOut);
            MainForm.StyleToolButton(fitButton, MainForm.IconKind.FitToWindow);
            MainForm.StyleToolButton(actualSizeButton, MainForm.IconKind.ActualSize);
            MainForm.StyleToolButton(closeButton, MainForm.IconKind.Close);
        }
        
        private void UpdateZoomLabel(object sender, System.EventArgs e) {
            // Rounds to the nearest percent; for example 1/3 gives 33.33 + 0.5, truncated to 33,
            // and 2/3 gives 67.
            int percent = (int)(zoom * 100f + 0.5);
            zoomLabel.Text = percent.ToString() + LookUpString(115902);
        }
        
        /// <summary>
        /// Scrolls each axis where the zoomed image is larger than the panel to half its overflow.
        /// For example, a 2000-pixel-wide image at zoom 1 in an 800-pixel panel gives X = (2000 -
        /// 800) &gt;&gt; 1 = 600. An axis that fits keeps its position, which painting ignores
        /// because it centers that axis.
        /// </summary>
        public void CenterViewport() {
            System.Drawing.Rectangle view = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), viewPanel.Size);
            System.Drawing.Point position = viewPanel.AutoScrollPosition;
            int width = (int)(imageWidth * zoom);
            int height = (int)(imageHeight * zoom);
            if (view.Width < width) {
                position.X = (width - view.Width) >> 1;
            }
            if (view.Height < height) {
                position.Y = (height - view.Height) >> 1;
            }
            viewPanel.AutoScrollPosition = position;
        }
        
        private void UpdateScrollSize() {
            imageWidth = image.Width;
            imageHeight = image.Height;
            // The minimum scroll size is the zoomed image size, so the panel can scroll exactly
            // over the part of the image that does not fit.
            viewPanel.AutoScrollMinSize = new System.Drawing.Size((int)(imageWidth * zoom), (int)(imageHeight * zoom));
        }
        
        private void ImageViewerForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape) {
                Close();
            }
        }
        
        private void ViewPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
            // Clearing first removes any old frame in the margins around a centered image.
            e.Graphics.Clear(ViewerBackColor);
            if (image == null) {
                return;
            }
            System.Drawing.Graphics graphics = e.Graphics;
            System.Drawing.Rectangle view = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), viewPanel.Size);
            int width = (int)(imageWidth * zoom);
            int height = (int)(imageHeight * zoom);
            // AutoScrollPosition is negative when scrolled, so on an overflowing axis the image is
            // drawn shifted left or up by the scroll offset. On a fitting axis it is centered, for
            // example (800 - 500) / 2 = 150.
            int left = view.Width < width ? viewPanel.AutoScrollPosition.X : (view.Width - width) / 2;
            int top = view.Height < height ? viewPanel.AutoScrollPosition.Y : (view.Height - height) / 2;
            // Below 1 the image is shrunk with bilinear filtering. At 1 and above,
            // nearest-neighbor keeps each source pixel a sharp block, and PixelOffsetMode.Half
            // lines those blocks up with pixel edges.
            if (zoom < 1f) {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            }
            else {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            }
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            graphics.DrawImage(image, left, top, width, height);
        }
        
        private void ZoomInButton_Click(object sender, System.EventArgs e) {
            System.Drawing.Size viewSize = viewPanel.Size;
            // These are the zooms at which the image would exactly fit the panel width and height.
            float fitX = viewSize.Width / (float)imageWidth;
            float fitY = viewSize.Height / (float)imageHeight;
            // Steps up one table entry, staying at the last one (16) when already there.
            zoomIndex = zoomIndex + 1 > zoomLevels.Length - 1 ? zoomLevels.Length - 1 : zoomIndex + 1;
            float newZoom = zoomLevels[zoomIndex];
            // If this step passes the fit zoom upward, the axis was centered rather than scrolled,
            // so the factor is measured from the fit zoom instead of the old zoom. For example,
            // with zoom 0.5, fitX 0.8 and newZoom 1, the factor is 1.25 rather than 2.
            float scaleX = newZoom > fitX && fitX > zoom ? newZoom / fitX : newZoom / zoom;
            float scaleY = newZoom > fitY && fitY > zoom ? newZoom / fitY : newZoom / zoom;
            if (!(newZoom <= zoomLevels[zoomLevels.Length - 1])) {
                return;
            }
            System.Drawing.Point scroll = viewPanel.AutoScrollPosition;
            // Keeps the image point under the panel center fixed. Add half the panel to the
            // positive scroll, scale, subtract half the panel, and round. For example, with an
            // 800-pixel panel, scroll 200 and factor 1.5: (200 + 400) * 1.5 - 400 = 500.
            int scrollX = (int)((-scroll.X + viewSize.Width / 2d) * scaleX - viewSize.Width / 2d + 0.5);
            int scrollY = (int)((-scroll.Y + viewSize.Height / 2d) * scaleY - viewSize.Height / 2d + 0.5);
            int maxX = (int)(imageWidth * newZoom + 0.5) - viewSize.Width;
            int maxY = (int)(imageHeight * newZoom + 0.5) - viewSize.Height;
            // The scroll is clamped to at least 0 first, then to at most the zoomed size minus the
            // panel size.
            scrollX = Math.Min(Math.Max(0, scrollX), maxX);
            scrollY = Math.Min(Math.Max(0, scrollY), maxY);
            zoom = newZoom;
            viewPanel.Invalidate();
            // The scroll range must grow before the new position is set, so the new position lies
            // inside the updated range.
            viewPanel.AutoScrollMinSize = new System.Drawing.Size((int)(imageWidth * zoom + 0.5), (int)(imageHeight * zoom + 0.5));
            viewPanel.AutoScrollPosition = new System.Drawing.Point(scrollX, scrollY);
            ZoomChanged?.Invoke(this, null);
        }
        
        private void ApplyZoom() {
            // Unlike the button handlers, this sets no scroll position; callers that need one,
            // such as ShowOnScreen and RevealViewer, call CenterViewport.
            viewPanel.Invalidate();
            viewPanel.AutoScrollMinSize = new System.Drawing.Size((int)(imageWidth * zoom + 0.5), (int)(imageHeight * zoom + 0.5));
            ZoomChanged?.Invoke(this, null);
        }
        
        private void ZoomOutButton_Click(object sender, System.EventArgs e) {
            // If zoom is on a table entry, this steps down one entry and stops at 1/16. If zoom
            // lies between entries after a fit, it snaps down to the entry at zoomIndex. For
            // example, fit zoom 0.4 has index 5, so it goes to 1/3.
            if (zoom <= zoomLevels[zoomIndex]) {
                zoomIndex = zoomIndex - 1 < 0 ? 0 : zoomIndex - 1;
            }
            float newZoom = zoomLevels[zoomIndex];
            // Zooming out never crosses the fit zoom upward, so the plain ratio of new to old zoom
            // is used on both axes.
            float scaleX = newZoom / zoom;
            float scaleY = newZoom / zoom;
            if (!(newZoom <= zoomLevels[zoomLevels.Length - 1])) {
                return;
            }
            System.Drawing.Size viewSize = viewPanel.Size;
            System.Drawing.Point scroll = viewPanel.AutoScrollPosition;
            // Same center-anchored scroll as in ZoomInButton_Click.
            int scrollX = (int)((-scroll.X + viewSize.Width / 2d) * scaleX - viewSize.Width / 2d + 0.5);
            int scrollY = (int)((-scroll.Y + viewSize.Height / 2d) * scaleY - viewSize.Height / 2d + 0.5);
            int maxX = (int)(imageWidth * newZoom + 0.5) - viewSize.Width;
            int maxY = (int)(imageHeight * newZoom + 0.5) - viewSize.Height;
            scrollX = Math.Min(Math.Max(0, scrollX), maxX);
            scrollY = Math.Min(Math.Max(0, scrollY), maxY);
            zoom = newZoom;
            viewPanel.Invalidate();
            viewPanel.AutoScrollMinSize = new System.Drawing.Size((int)(imageWidth * zoom + 0.5), (int)(imageHeight * zoom + 0.5));
            viewPanel.AutoScrollPosition = new System.Drawing.Point(scrollX, scrollY);
            ZoomChanged?.Invoke(this, null);
        }
        
        private void ActualSizeButton_Click(object sender, System.EventArgs e) {
            System.Drawing.Size viewSize = viewPanel.Size;
            float fitX = viewSize.Width / (float)imageWidth;
            float fitY = viewSize.Height / (float)imageHeight;
            float newZoom = 1f;
            // Jumps straight to the table entry for 1 so that later steps start from actual size.
            zoomIndex = 8;
            float scaleX;
            float scaleY;
            // Only an enlargement can cross the fit zoom upward, so only then is the fit-aware
            // factor from ZoomInButton_Click used.
            if (newZoom > zoom) {
                scaleX = newZoom > fitX && fitX > zoom ? newZoom / fitX : newZoom / zoom;
                scaleY = newZoom > fitY && fitY > zoom ? newZoom / fitY : newZoom / zoom;
            }
            else {
                scaleX = newZoom / zoom;
                scaleY = newZoom / zoom;
            }
            if (!(newZoom <= zoomLevels[zoomLevels.Length - 1])) {
                return;
            }
            System.Drawing.Point scroll = viewPanel.AutoScrollPosition;
            int scrollX = (int)((-scroll.X + viewSize.Width / 2d) * scaleX - viewSize.Width / 2d + 0.5);
            int scrollY = (int)((-scroll.Y + viewSize.Height / 2d) * scaleY - viewSize.Height / 2d + 0.5);
            int maxX = (int)(imageWidth * newZoom + 0.5) - viewSize.Width;
            int maxY = (int)(imageHeight * newZoom + 0.5) - viewSize.Height;
            scrollX = Math.Min(Math.Max(0, scrollX), maxX);
            scrollY = Math.Min(Math.Max(0, scrollY), maxY);
            zoom = newZoom;
            viewPanel.Invalidate();
            viewPanel.AutoScrollMinSize = new System.Drawing.Size((int)(imageWidth * zoom + 0.5), (int)(imageHeight * zoom + 0.5));
            viewPanel.AutoScrollPosition = new System.Drawing.Point(scrollX, scrollY);
            ZoomChanged?.Invoke(this, null);
        }
        
        private void SyncZoomIndex() {
            // Finds the entry where zoomLevels[index] <= zoom < zoomLevels[index + 1]. A zoom
            // below 1/16, or at or above 16, matches no entry and leaves zoomIndex unchanged.
            for (int index = 0; index < zoomLevels.Length - 1; index++) {
                if (zoomLevels[index] <= zoom && zoom < zoomLevels[index + 1]) {
                    zoomIndex = index;
                    return;
                }
            }
        }
        
        public void FitToWindow() {
            System.Drawing.Rectangle view = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), viewPanel.Size);
            // The smaller of the two ratios makes the whole image fit in both directions. The
            // result usually falls between table entries.
            zoom = Math.Min(view.Width / (float)imageWidth, view.Height / (float)imageHeight);
            SyncZoomIndex();
            ApplyZoom();
        }
        
        private void FitButton_Click(object sender, System.EventArgs e) {
            FitToWindow();
        }
        
        private void ContentPanel_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            System.Drawing.Size viewSize = viewPanel.Size;
            float fitX = viewSize.Width / (float)imageWidth;
            float fitY = viewPanel.Height / (float)imageHeight;
            float newZoom;
            float scaleX;
            float scaleY;
            // A positive wheel delta zooms in one entry, the same way as ZoomInButton_Click; any
            // other delta zooms out one entry, the same way as ZoomOutButton_Click.
            if (e.Delta > 0) {
                zoomIndex = zoomIndex + 1 > zoomLevels.Length - 1 ? zoomLevels.Length - 1 : zoomIndex + 1;
                newZoom = zoomLevels[zoomIndex];
                scaleX = newZoom > fitX && fitX > zoom ? newZoom / fitX : newZoom / zoom;
                scaleY = newZoom > fitY && fitY > zoom ? newZoom / fitY : newZoom / zoom;
            }
            else {
                if (zoom <= zoomLevels[zoomIndex]) {
                    zoomIndex = zoomIndex - 1 < 0 ? 0 : zoomIndex - 1;
                }
                newZoom = zoomLevels[zoomIndex];
                scaleX = newZoom / zoom;
                scaleY = newZoom / zoom;
            }
            if (!(newZoom <= zoomLevels[zoomLevels.Length - 1])) {
                return;
            }
            System.Drawing.Point scroll = viewPanel.AutoScrollPosition;
            // Anchors at the mouse position instead of the panel center, so the image point under
            // the cursor stays under it. Unlike the buttons, this truncates without the +0.5
            // rounding.
            int scrollX = (int)((-scroll.X + e.X) * scaleX - e.X);
            int scrollY = (int)((-scroll.Y + e.Y) * scaleY - e.Y);
            scrollX = Math.Min(Math.Max(0, scrollX), (int)(imageWidth * newZoom) - viewPanel.Size.Width);
            scrollY = Math.Min(Math.Max(0, scrollY), (int)(imageHeight * newZoom) - viewPanel.Size.Height);
            zoom = newZoom;
            viewPanel.Invalidate();
            // This size is truncated too, which can make the scroll range one pixel smaller than
            // the button handlers make it.
            viewPanel.AutoScrollMinSize = new System.Drawing.Size((int)(imageWidth * zoom), (int)(imageHeight * zoom));
            viewPanel.AutoScrollPosition = new System.Drawing.Point(scrollX, scrollY);
            ZoomChanged?.Invoke(this, null);
            // Forces the repaint now, so fast wheel turns show each step.
            Update();
        }
        
        private void CloseButton_Click(object sender, System.EventArgs e) {
            Close();
        }
        
        /// <summary>
        /// Clamps the location into the drawn image rectangle and divides by zoom to get a source
        /// pixel. It then maps that pixel back, so the second result is snapped to the pixel grid.
        /// For example, with zoom 2 and left 100, x 151 becomes pixel 25 and then 150. The form's
        /// PointToScreen is used for that second point, and pan start and pan moves both use it, so
        /// their difference is the same as if measured in panel coordinates.
        /// </summary>
        private void MapToImage(System.Drawing.Point location, out System.Drawing.Point imagePoint, out System.Drawing.Point screenPoint) {
            System.Drawing.Rectangle view = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), viewPanel.Size);
            int width = (int)(imageWidth * zoom);
            int height = (int)(imageHeight * zoom);
            int left = view.Width < width ? viewPanel.AutoScrollPosition.X : (view.Width - width) / 2;
            int top = view.Height < height ? viewPanel.AutoScrollPosition.Y : (view.Height - height) / 2;
            int x = Math.Min(Math.Max(left, location.X), left + width - 1);
            int y = Math.Min(Math.Max(top, location.Y), top + height - 1);
            x = (int)((x - left) / zoom);
            y = (int)((y - top) / zoom);
            imagePoint = new System.Drawing.Point(x, y);
            screenPoint = PointToScreen(new System.Drawing.Point((int)(x * zoom + left), (int)(y * zoom + top)));
        }
        
        private void ViewPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (!panEnabled) {
                return;
            }
            isDragging = true;
            System.Drawing.Point imagePoint;
            MapToImage(new System.Drawing.Point(e.X, e.Y), out imagePoint, out dragStartPoint);
            // Negated because the AutoScrollPosition getter returns negative offsets while its
            // setter takes positive ones.
            dragStartScroll = new System.Drawing.Point(-viewPanel.AutoScrollPosition.X, -viewPanel.AutoScrollPosition.Y);
            viewPanel.Cursor = dragCursor;
        }
        
        private void ViewPanel_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
            if (e.ScrollOrientation == System.Windows.Forms.ScrollOrientation.HorizontalScroll) {
                // e.NewValue is already positive; the other axis keeps its current offset, negated
                // into the setter's positive form.
                viewPanel.AutoScrollPosition = new System.Drawing.Point(e.NewValue, -viewPanel.AutoScrollPosition.Y);
            }
            else if (e.ScrollOrientation == System.Windows.Forms.ScrollOrientation.VerticalScroll) {
                viewPanel.AutoScrollPosition = new System.Drawing.Point(-viewPanel.AutoScrollPosition.X, e.NewValue);
            }
            viewPanel.Invalidate();
        }
        
        private void ImageViewerForm_Load(object sender, System.EventArgs e) {
        }
        
        private void ImageViewerForm_Shown(object sender, System.EventArgs e) {
            // Deferred to a queued call so revealing happens after Shown handling has finished and
            // the form has its final size.
            BeginInvoke(new System.Windows.Forms.MethodInvoker(RevealViewer));
        }
        
        public void ShowOnScreen(System.Windows.Forms.Screen screen) {
            // A null screen means the screen that currently holds this form.
            System.Windows.Forms.Screen target = screen ?? System.Windows.Forms.Screen.FromControl(this);
            targetOpacity = 1.0;
            Opacity = 0.0;
            SuspendLayout();
            try {
                // The form covers the target screen's full bounds, with no border, above other
                // windows and with no taskbar entry.
                StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                WindowState = System.Windows.Forms.FormWindowState.Normal;
                Bounds = target.Bounds;
                TopMost = true;
                ShowInTaskbar = false;
                ApplyColors();
                BuildLayout();
                UpdateScrollSize();
                // Running every layout now gives viewPanel its final size before CenterViewport
                // reads it. ResumeLayout(false) then skips a second pass.
                PerformLayout();
                if (toolStripContainer != null) {
                    toolStripContainer.PerformLayout();
                }
                if (layoutTable != null) {
                    layoutTable.PerformLayout();
                }
                CenterViewport();
            }
            finally {
                ResumeLayout(false);
            }
        }
        
        private void ViewPanel_MouseEnter(object sender, System.EventArgs e) {
        }
        
        private void ViewPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (!isDragging) {
                return;
            }
            System.Drawing.Rectangle view = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), viewPanel.Size);
            int width = (int)(imageWidth * zoom);
            int height = (int)(imageHeight * zoom);
            System.Drawing.Point imagePoint;
            System.Drawing.Point screenPoint;
            MapToImage(new System.Drawing.Point(e.X, e.Y), out imagePoint, out screenPoint);
            // Dragging the mouse right by d screen pixels scrolls left by d. The result is limited
            // to 0 through the overflow. Since both points are snapped, at zoom 4 the view moves
            // in steps of 4 pixels.
            int scrollX = Math.Min(width - view.Width, Math.Max(-(screenPoint.X - dragStartPoint.X) + dragStartScroll.X, 0));
            int scrollY = Math.Min(height - view.Height, Math.Max(-(screenPoint.Y - dragStartPoint.Y) + dragStartScroll.Y, 0));
            viewPanel.AutoScrollPosition = new System.Drawing.Point(scrollX, scrollY);
            viewPanel.Invalidate();
            Update();
        }
        
        private void ViewPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Only a drag started while panEnabled was true resets the cursor to the hand.
            if (isDragging && panEnabled) {
                isDragging = false;
                viewPanel.Cursor = handCursor;
            }
        }
        
        private void ViewPanel_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
            Close();
        }
        
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Creates the controls, then places the toolbar and the view panel directly in the content
        /// panel, where BuildLayout later moves them into its table. It also wires every mouse,
        /// paint, scroll, click, load, shown and key handler. It must run before any method that
        /// reads these fields.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageViewerForm));
            toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            viewPanel = new FlickerFreePanel();
            toolStrip = new System.Windows.Forms.ToolStrip();
            zoomLabel = new System.Windows.Forms.ToolStripLabel();
            zoomInButton = new System.Windows.Forms.ToolStripButton();
            zoomOutButton = new System.Windows.Forms.ToolStripButton();
            actualSizeButton = new System.Windows.Forms.ToolStripButton();
            fitButton = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            titleLabel = new System.Windows.Forms.ToolStripLabel();
            sizeLabel = new System.Windows.Forms.ToolStripLabel();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            closeButton = new System.Windows.Forms.ToolStripButton();
            toolStripContainer.ContentPanel.SuspendLayout();
            toolStripContainer.SuspendLayout();
            toolStrip.SuspendLayout();
            SuspendLayout();
            toolStripContainer.ContentPanel.AutoScroll = false;
            toolStripContainer.ContentPanel.BackColor = Color.FromArgb(20, 20, 20);
            toolStripContainer.ContentPanel.Controls.Add(toolStrip);
            toolStripContainer.ContentPanel.Controls.Add(viewPanel);
            toolStripContainer.ContentPanel.Size = new System.Drawing.Size(567, 543);
            toolStripContainer.Dock = DockStyle.Fill;
            toolStripContainer.Location = new System.Drawing.Point(0, 0);
            toolStripContainer.Name = LookUpString(117140);
            toolStripContainer.Size = new System.Drawing.Size(567, 543);
            toolStripContainer.TabIndex = 0;
            toolStripContainer.Text = LookUpString(117140);
            toolStripContainer.BackColor = Color.FromArgb(20, 20, 20);
            viewPanel.Dock = DockStyle.Fill;
            viewPanel.BackColor = Color.FromArgb(20, 20, 20);
            viewPanel.Location = new System.Drawing.Point(0, 0);
            viewPanel.Name = LookUpString(119788);
            viewPanel.Size = new System.Drawing.Size(567, 543);
            viewPanel.TabIndex = 0;
            viewPanel.Scroll += new System.Windows.Forms.ScrollEventHandler(ViewPanel_Scroll);
            viewPanel.Paint += new System.Windows.Forms.PaintEventHandler(ViewPanel_Paint);
            viewPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(ViewPanel_MouseDoubleClick);
            viewPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(ViewPanel_MouseDown);
            viewPanel.MouseEnter += new System.EventHandler(ViewPanel_MouseEnter);
            viewPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(ViewPanel_MouseMove);
            viewPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(ViewPanel_MouseUp);
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.BackColor = Color.FromArgb(32, 32, 32);
            toolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                        zoomInButton,
                        zoomOutButton,
                        fitButton,
                        actualSizeButton,
                        zoomLabel,
                        toolStripSeparator1,
                        titleLabel,
                        sizeLabel,
                        toolStripSeparator2,
                        closeButton});
            toolStrip.Location = new System.Drawing.Point(0, 0);
            toolStrip.Name = LookUpString(116106);
            toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            toolStrip.Size = new System.Drawing.Size(567, 25);
            toolStrip.TabIndex = 1;
            zoomLabel.Name = LookUpString(116812);
            zoomLabel.Size = new System.Drawing.Size(40, 28);
            zoomLabel.Text = LookUpString(116834);
            zoomInButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            zoomInButton.Image = (System.Drawing.Image)resources.GetObject(LookUpString(116656));
            zoomInButton.ImageTransparentColor = Color.Magenta;
            zoomInButton.Name = LookUpString(116684);
            zoomInButton.Size = new System.Drawing.Size(23, 22);
            zoomInButton.Text = LookUpString(116234);
            zoomInButton.ToolTipText = LookUpString(5422);
            zoomInButton.Click += new System.EventHandler(ZoomInButton_Click);
            zoomOutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            zoomOutButton.Image = (System.Drawing.Image)resources.GetObject(LookUpString(116700));
            zoomOutButton.ImageTransparentColor = Color.Magenta;
            zoomOutButton.Name = LookUpString(116730);
            zoomOutButton.Size = new System.Drawing.Size(28, 28);
            zoomOutButton.Text = LookUpString(116234);
            zoomOutButton.ToolTipText = LookUpString(5440);
            zoomOutButton.Click += new System.EventHandler(ZoomOutButton_Click);
            actualSizeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            actualSizeButton.Image = (System.Drawing.Image)resources.GetObject(LookUpString(116748));
            actualSizeButton.ImageTransparentColor = Color.Magenta;
            actualSizeButton.Name = LookUpString(116786);
            actualSizeButton.Size = new System.Drawing.Size(28, 28);
            actualSizeButton.Text = LookUpString(116234);
            actualSizeButton.ToolTipText = LookUpString(5460);
            actualSizeButton.Click += new System.EventHandler(ActualSizeButton_Click);
            fitButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            fitButton.Image = (System.Drawing.Image)resources.GetObject(LookUpString(116178));
            fitButton.ImageTransparentColor = Color.Magenta;
            fitButton.Name = LookUpString(116212);
            fitButton.Size = new System.Drawing.Size(28, 28);
            fitButton.Text = LookUpString(116234);
            fitButton.ToolTipText = LookUpString(119808);
            fitButton.Click += new System.EventHandler(FitButton_Click);
            toolStripSeparator1.Name = LookUpString(119850);
            toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            titleLabel.Name = LookUpString(119892);
            titleLabel.Size = new System.Drawing.Size(80, 28);
            titleLabel.Text = LookUpString(119892);
            sizeLabel.Name = LookUpString(119914);
            sizeLabel.Size = new System.Drawing.Size(31, 28);
            sizeLabel.Text = LookUpString(119936);
            toolStripSeparator2.Name = LookUpString(116322);
            toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            closeButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            closeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            closeButton.Image = (System.Drawing.Image)resources.GetObject(LookUpString(116846));
            closeButton.ImageTransparentColor = Color.Magenta;
            closeButton.Name = LookUpString(116234);
            closeButton.Size = new System.Drawing.Size(28, 28);
            closeButton.Text = LookUpString(116234);
            closeButton.ToolTipText = LookUpString(116894);
            closeButton.Click += new System.EventHandler(CloseButton_Click);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            ClientSize = new System.Drawing.Size(567, 543);
            ControlBox = false;
            Controls.Add(toolStripContainer);
            DoubleBuffered = true;
            Name = LookUpString(119948);
            Load += new System.EventHandler(ImageViewerForm_Load);
            Shown += new System.EventHandler(ImageViewerForm_Shown);
            KeyDown += new System.Windows.Forms.KeyEventHandler(ImageViewerForm_KeyDown);
            toolStripContainer.ContentPanel.ResumeLayout(false);
            toolStripContainer.ContentPanel.PerformLayout();
            toolStripContainer.ResumeLayout(false);
            toolStripContainer.PerformLayout();
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            ResumeLayout(false);
        }
        
        private void RevealViewer() {
            // The queued call can arrive after the form was closed and disposed.
            if (IsDisposed) {
                return;
            }
            ApplyColors();
            CenterViewport();
            viewPanel.Invalidate();
            viewPanel.Update();
            Refresh();
            // Opacity is raised last, after a full synchronous paint, so the first visible frame
            // is already drawn.
            Opacity = targetOpacity;
        }

        private sealed partial class ViewerToolStripRenderer : System.Windows.Forms.ToolStripProfessionalRenderer {
            
            /// <summary>
            /// Fills with the strip's own BackColor instead of the professional gradient.
            /// </summary>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
                if (e == null || e.ToolStrip == null) {
                    return;
                }
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(e.ToolStrip.BackColor)) {
                    e.Graphics.FillRectangle(brush, e.AffectedBounds);
                }
            }
            
            /// <summary>
            /// Left empty so no border line is drawn around the toolbar.
            /// </summary>
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
            }
            
            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e) {
                System.Windows.Forms.ToolStripButton button = e != null ? e.Item as System.Windows.Forms.ToolStripButton : null;
                // Only buttons whose DisplayStyle is None get the flat fills below; all other
                // items use the base renderer.
                if (button == null || button.DisplayStyle != ToolStripItemDisplayStyle.None) {
                    base.OnRenderButtonBackground(e);
                    return;
                }
                System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(System.Drawing.Point.Empty, e.Item.Size);
                System.Drawing.Color color;
                // Checked wins over Pressed, which wins over hover (Selected); an idle button uses
                // its owner strip's background.
                if (button.Checked) {
                    color = System.Drawing.Color.FromArgb(68, 78, 90);
                }
                else if (button.Pressed) {
                    color = System.Drawing.Color.FromArgb(78, 88, 100);
                }
                else if (button.Selected) {
                    color = System.Drawing.Color.FromArgb(58, 64, 72);
                }
                else {
                    color = button.Owner.BackColor;
                }
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color)) {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }
            
            public ViewerToolStripRenderer() {
                OnRendererCreated(this);
            }
            
            /// <summary>The base renderer's constructor, which C# has already run.</summary>
            private static void OnRendererCreated(object renderer) {
            }
        }
    }
}
