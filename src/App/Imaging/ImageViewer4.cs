/*
 * A Form that shows two images side by side in a split container, each in its own scrollable
 * panel. The images come either as two bitmaps or, with IsLoaded set, as native texture handles
 * with flags, masks and overlay switches. Both constructors store their inputs and then call
 * InitializeViewer, which fills in sizes and the zoom table, loads the cursors and fills the title
 * and size labels. It then runs BuildLayout, ApplyColors and InitializeItems in that order:
 * BuildLayout moves the header strips into a new table row, ApplyColors colours the panels it
 * created, and InitializeItems sets item icons before the strip widths are measured. The header
 * row's columns follow the splitter, so the middle toolbar strip stays centred over the divide
 * between the two views.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Docking4;

namespace App.Imaging
{
    public partial class ImageViewer4 : Form
    {
        /// <summary>The shared flat renderer of the toolbars (StyleToolStrip).</summary>
        private static readonly ToolStripRenderer StateKey = new ButtonRenderer();

        // The left view (ScrollHost) shows BackupImage at MinScale, the right one (ViewportControl)
        // CurrentImage at ZoomScale; overlayImage keeps the left image while the right one is held
        // over it.
        private Bitmap BackupImage;
        private Bitmap CurrentImage;
        private Bitmap overlayImage;
        private string imagePath;
        private string fallbackImagePath;
        /// <summary>
        /// imageWidth and imageHeight hold the left side's size and NaturalWidth and NaturalHeight
        /// the right side's, as InitializeViewer copies them from its two Size arguments.
        /// </summary>
        private int imageWidth;
        private int imageHeight;
        private int NaturalWidth;
        private int NaturalHeight;
        /// <summary>
        /// Both scales start at currentItem[zoomIndex], which is 1 for the starting index 8.
        /// </summary>
        private float MinScale;
        private float ZoomScale;
        /// <summary>
        /// currentItem is the zoom table of 17 ascending factors from 1/16 to 16; zoomIndex indexes
        /// into it, so valid indexes run from 0 to 16.
        /// </summary>
        private float[] currentItem;
        private int zoomIndex;
        /// <summary>
        /// InitializeViewer adds UpdateZoomLabels to this handler.
        /// </summary>
        private EventHandler completedHandler;
        private bool ShowGrid;

        // Panning: ClickPending and IsZoomEnabled allow it on the left and right views.
        private bool ClickPending;
        private bool IsZoomEnabled;
        private bool IsPanning;
        private bool IsDragging;
        private Point DragOrigin;
        private Point PointerAnchor;
        private Point ScrollOrigin;
        private Point ScrollOffset;
        /// <summary>
        /// PaintHandle is the cursor both views get at startup; each cursor falls back to
        /// Cursors.Hand when its resource stream is missing.
        /// </summary>
        private Cursor PaintHandle;
        private Cursor ClickHandle;

        // The native-texture mode (IsLoaded): each side's cached texture and its present flags.
        private bool IsLoaded;
        /// <summary>
        /// Left side in texture mode: BorderColorA holds the texture handle, FillColorA the present
        /// flags, TextColorA the mask, ShowBorder the overlay switch and ShowLabel the grid switch.
        /// </summary>
        private uint BorderColorA;
        private uint FillColorA;
        private uint TextColorA;
        private bool ShowBorder;
        private bool ShowLabel;
        /// <summary>
        /// Right side in texture mode, in the same order: texture handle, flags, mask, then
        /// ShowHint for the overlay and ShowTitle for the grid.
        /// </summary>
        private uint BorderColorB;
        private uint FillColorB;
        private uint TextColorB;
        private bool ShowHint;
        private bool ShowTitle;

        private System.ComponentModel.IContainer infoLabel;
        private ToolStripPanel messageLabel;
        private ToolStripPanel modeLabel;
        private ToolStripPanel themeLabel;
        private ToolStripPanel zoomLabel;
        private ToolStripContentPanel pathLabel;
        /// <summary>
        /// previousButton is the SplitContainer that holds the two views; LayoutColumns reads its
        /// splitter position to centre the toolbar strips.
        /// </summary>
        private SplitContainer previousButton;
        private ScrollablePanels.FlickerFreePanel ScrollHost;
        private ScrollablePanels.FlickerFreePanel ViewportControl;
        /// <summary>
        /// footerStrip is the left header strip (count icon, left title, left size) and helpButton
        /// the right one (hint icon, right title, right size).
        /// </summary>
        private ToolStrip footerStrip;
        private ToolStrip helpButton;
        private ToolStripButton widthLabel;
        private ToolStripButton sizeLabel;
        private ToolStripButton countLabel;
        private ToolStripButton depthLabel;
        private ToolStripButton offsetLabel;
        private ToolStripButton newButton;
        private ToolStripButton nameLabel;
        private ToolStripButton hintLabel;
        private ToolStripButton saveButton;
        private ToolStripButton exitButton;
        private ToolStripButton helpButton2;
        private ToolStripButton edgeLabel;
        private ToolStripLabel rateLabel;
        private ToolStripLabel dimensionLabel;
        private ToolStripLabel centerLabel;
        private ToolStripLabel lengthLabel;
        private ToolStripLabel headerLabel;
        private ToolStripLabel footerLabel;
        private ToolStripSeparator noteLabel;
        private ToolStripSeparator captionLabel;
        private ToolStripSeparator authorLabel;
        private ToolStripSeparator tipLabel;
        private ToolStripContainer contentHost;
        /// <summary>
        /// bodyLayout, mainLayout and the three strips below are created by BuildLayout, so they
        /// stay null if it returns early; ApplyColors and ResizeStrips check for that.
        /// </summary>
        private TableLayoutPanel bodyLayout;
        private TableLayoutPanel mainLayout;
        private ToolStrip menuPanel;
        private ToolStrip captionPanel;
        private ToolStrip bottomStrip;

        /// <summary>Compares two rendered bitmaps; the caller keeps them and disposes them on FormClosed.</summary>
        public ImageViewer4(Bitmap leftImage, Bitmap rightImage, string leftTitle, string rightTitle)
        {
            // The bitmaps are stored as given, not copied. leftImage.Size and rightImage.Size are
            // read at once, so a null bitmap throws here.
            BackupImage = leftImage;
            CurrentImage = rightImage;
            InitializeViewer(leftTitle, rightTitle, leftImage.Size, rightImage.Size);
        }

        /// <summary>
        /// Compares the documents' cached native textures: each side's texture, image size, present
        /// flags and mask, and its two overlay switches.
        /// </summary>
        public ImageViewer4(uint leftTexture, Size leftSize, uint leftFlags, uint leftMask, bool leftOverlay, bool leftGrid, uint rightTexture, Size rightSize, uint rightFlags, uint rightMask, bool rightOverlay, bool rightGrid, string leftTitle, string rightTitle)
        {
            // IsLoaded must be set before InitializeViewer runs, because it chooses between
            // ApplySizes and UpdateSizes.
            IsLoaded = true;
            BorderColorA = leftTexture;
            FillColorA = leftFlags;
            TextColorA = leftMask;
            ShowBorder = leftOverlay;
            ShowLabel = leftGrid;
            BorderColorB = rightTexture;
            FillColorB = rightFlags;
            TextColorB = rightMask;
            ShowHint = rightOverlay;
            ShowTitle = rightGrid;
            InitializeViewer(leftTitle, rightTitle, leftSize, rightSize);
        }

        /// <summary>Both views open at 100 % (level 8 of the zoom table), panning on.</summary>
        private void InitializeViewer(string leftTitle, string rightTitle, Size leftSize, Size rightSize)
        {
            imagePath = leftTitle;
            fallbackImagePath = rightTitle;
            imageWidth = leftSize.Width;
            imageHeight = leftSize.Height;
            NaturalWidth = rightSize.Width;
            NaturalHeight = rightSize.Height;
            // Seventeen factors; index 8 is 1 (100 %), indexes 0 to 7 zoom out and indexes 9 to 16
            // zoom in.
            currentItem = new float[] { 1f / 16f, 1f / 12f, 1f / 8f, 1f / 6f, 1f / 4f, 1f / 3f, 1f / 2f, 2f / 3f, 1f, 1.5f, 2f, 3f, 4f, 6f, 8f, 12f, 16f };
            zoomIndex = 8;
            MinScale = ZoomScale = currentItem[zoomIndex];
            // Panning is turned on for both the left and the right view.
            ClickPending = IsZoomEnabled = true;
            // Double buffering with all painting in WM_PAINT keeps redraws from flickering, and
            // ResizeRedraw repaints the whole form on every resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // BuildLayout2 runs before any control field is touched in the lines below.
            BuildLayout2();
            // The handler is subscribed here and also called directly at the end, so the zoom
            // labels are correct before any event is raised.
            completedHandler += new EventHandler(UpdateZoomLabels);
            System.Reflection.Assembly assembly = GetType().Assembly;
            // The manifest resource names come from the eha string lookup; a name with no matching
            // resource gives a null stream.
            PaintHandle = LoadCursor(assembly.GetManifestResourceStream(eha(8098)));
            ClickHandle = LoadCursor(assembly.GetManifestResourceStream(eha(8170)));
            ScrollHost.Cursor = PaintHandle;
            ViewportControl.Cursor = PaintHandle;
            ScrollHost.AutoScroll = true;
            ViewportControl.AutoScroll = true;
            dimensionLabel.Text = leftTitle;
            // The size label joins width, the eha(115682) string and height; for example, 640 and
            // 480 give 640, that string, then 480.
            centerLabel.Text = imageWidth + eha(115682) + imageHeight;
            headerLabel.Text = rightTitle;
            footerLabel.Text = NaturalWidth + eha(115682) + NaturalHeight;
            // BuildLayout comes after the labels have their text, and ApplyColors comes after
            // BuildLayout so that bodyLayout and mainLayout exist when they are coloured.
            BuildLayout();
            ApplyColors();
            InitializeItems();
            // Texture mode sizes the views from the stored handles through ApplySizes, and bitmap
            // mode uses UpdateSizes.
            if (IsLoaded)
                ApplySizes();
            else
                UpdateSizes();
            UpdateZoomLabels(this, EventArgs.Empty);
        }

        /// <summary>The cursor files are not among the resources: a missing one falls back to the hand.</summary>
        private static Cursor LoadCursor(System.IO.Stream stream)
        {
            return stream == null ? Cursors.Hand : new Cursor(stream);
        }

        /// <summary>
        /// Looks up a string by numeric id through Resources2.ResourceStrings.agwv; a result that
        /// is not a string makes the cast throw InvalidCastException.
        /// </summary>
        private static string eha(int id)
        {
            return (string)Resources2.ResourceStrings.agwv(id);
        }

        /// <summary>
        /// Rebuilds the header area as a two-row table: row 0 is mainLayout, a five-column row of
        /// toolbar strips, and row 1 is the split container with the two views.
        /// </summary>
        private void BuildLayout()
        {
            // The method needs these four controls; if any of them is still null it does nothing.
            if (contentHost == null || previousButton == null || helpButton == null || footerStrip == null)
                return;
            // A non-null mainLayout means the layout is already built, so a second call changes
            // nothing.
            if (mainLayout != null)
                return;

            ToolStripContentPanel content = contentHost.ContentPanel;
            // Layout stays suspended while the controls are moved, and the finally block resumes
            // it even if a step throws.
            content.SuspendLayout();
            try
            {
                content.AutoScroll = false;

                // The two header strips are taken out of the split panels, and the split container
                // is taken out of its parent, so that all of them can be re-added to the new
                // tables.
                previousButton.Panel1.Controls.Remove(footerStrip);
                previousButton.Panel2.Controls.Remove(helpButton);
                if (previousButton.Parent != null)
                    previousButton.Parent.Controls.Remove(previousButton);

                bodyLayout = new TableLayoutPanel();
                bodyLayout.Name = "";
                // The header row is fixed at 25 pixels, and the second row takes all of the
                // remaining height.
                bodyLayout.ColumnCount = 1;
                bodyLayout.RowCount = 2;
                bodyLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                bodyLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
                bodyLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                bodyLayout.Dock = DockStyle.Fill;
                bodyLayout.Margin = Padding.Empty;
                bodyLayout.Padding = Padding.Empty;

                // The three new strips are 25 pixels high; their width of 0 is replaced by
                // ResizeStrips.
                menuPanel = new ToolStrip();
                menuPanel.Name = "";
                menuPanel.Size = new System.Drawing.Size(0, 25);

                captionPanel = new ToolStrip();
                captionPanel.Name = "";
                captionPanel.Size = new System.Drawing.Size(0, 25);

                bottomStrip = new ToolStrip();
                bottomStrip.Name = "";
                bottomStrip.Size = new System.Drawing.Size(0, 25);

                mainLayout = new TableLayoutPanel();
                mainLayout.Name = "tableLayoutPanel1";
                // Column 0 holds footerStrip and is widened to push the toolbar group to the
                // centre. Columns 1 to 3 hold the toolbar strips, and column 4 holds helpButton
                // and takes the rest. All four absolute columns start at 0 until LayoutColumns
                // sets them.
                mainLayout.ColumnCount = 5;
                mainLayout.RowCount = 1;
                mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
                mainLayout.Dock = DockStyle.Fill;
                mainLayout.Margin = Padding.Empty;
                mainLayout.Padding = Padding.Empty;
                // These handlers are hooked to resizes of the header row and to moves and resizes
                // of the splitter.
                mainLayout.SizeChanged += new EventHandler(OnLayoutSizeChanged);

                previousButton.SplitterMoved += new SplitterEventHandler(OnSplitterMoved);
                previousButton.SizeChanged += new EventHandler(OnSplitSizeChanged);

                // The left header strip is cleared and refilled with the count icon, the left
                // title and the left size.
                footerStrip.Items.Clear();
                footerStrip.Items.AddRange(new ToolStripItem[] {
                    countLabel,
                    dimensionLabel,
                    centerLabel});
                menuPanel.Items.AddRange(new ToolStripItem[] {
                    newButton,
                    nameLabel,
                    saveButton,
                    lengthLabel});
                captionPanel.Items.AddRange(new ToolStripItem[] {
                    offsetLabel});
                bottomStrip.Items.AddRange(new ToolStripItem[] {
                    helpButton2,
                    exitButton});
                // Left alignment packs the toolbar items from the left edge of each strip, so each
                // strip's width is just the sum of its item widths.
                AddItemsAligned(ToolStripItemAlignment.Left, newButton, nameLabel, saveButton, lengthLabel, offsetLabel, helpButton2, exitButton);

                helpButton.Items.Clear();
                // The right header strip gets the hint icon, the right title and the right size,
                // all right-aligned so they sit at the right edge.
                helpButton.Items.AddRange(new ToolStripItem[] {
                    hintLabel,
                    headerLabel,
                    footerLabel});
                headerLabel.Alignment = ToolStripItemAlignment.Right;
                footerLabel.Alignment = ToolStripItemAlignment.Right;
                hintLabel.Alignment = ToolStripItemAlignment.Right;

                mainLayout.Controls.Add(footerStrip, 0, 0);
                mainLayout.Controls.Add(menuPanel, 1, 0);
                mainLayout.Controls.Add(captionPanel, 2, 0);
                mainLayout.Controls.Add(bottomStrip, 3, 0);
                mainLayout.Controls.Add(helpButton, 4, 0);

                previousButton.Dock = DockStyle.Fill;
                bodyLayout.Controls.Add(mainLayout, 0, 0);
                bodyLayout.Controls.Add(previousButton, 0, 1);

                content.Controls.Add(bodyLayout);
                // Bringing bodyLayout to the front makes it, as a Fill-docked control, take the
                // space left over by any other docked children of the content panel.
                bodyLayout.BringToFront();
            }
            finally
            {
                content.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Applies the dark theme: background 32,32,32 for the form and layout, 20,20,20 for the
        /// split panels and both views, and white text.
        /// </summary>
        private void ApplyColors()
        {
            System.Drawing.Color backColor = System.Drawing.Color.FromArgb(32, 32, 32);
            System.Drawing.Color panelBackColor = System.Drawing.Color.FromArgb(20, 20, 20);
            System.Drawing.Color foreColor = System.Drawing.Color.White;

            ApplyBackColor(this, backColor);
            this.ForeColor = foreColor;
            contentHost.BackColor = backColor;
            ApplyBackColor(contentHost.ContentPanel, backColor);
            ApplyBackColor(previousButton, backColor);
            // bodyLayout and mainLayout are null if BuildLayout returned early, so each is
            // coloured only if it exists.
            if (bodyLayout != null)
                ApplyBackColor(bodyLayout, backColor);
            ApplyBackColor(previousButton.Panel1, panelBackColor);
            ApplyBackColor(previousButton.Panel2, panelBackColor);
            ApplyBackColor(ScrollHost, panelBackColor);
            ApplyBackColor(ViewportControl, panelBackColor);
            if (mainLayout != null)
                ApplyBackColor(mainLayout, backColor);

            StyleToolStrip(helpButton);
            StyleToolStrip(footerStrip);
            StyleToolStrip(menuPanel);
            StyleToolStrip(captionPanel);
            StyleToolStrip(bottomStrip);

            dimensionLabel.ForeColor = foreColor;
            centerLabel.ForeColor = foreColor;
            headerLabel.ForeColor = foreColor;
            footerLabel.ForeColor = foreColor;
            lengthLabel.ForeColor = foreColor;
            rateLabel.ForeColor = foreColor;

            // The two header labels get a fixed, centred width.
            ConfigureHeader(lengthLabel);
            ConfigureHeader(rateLabel);
        }

        /// <summary>
        /// The argument is cast to Control, so null is skipped and a non-Control object throws
        /// InvalidCastException.
        /// </summary>
        private static void ApplyBackColor(object control, System.Drawing.Color color)
        {
            if (control == null)
                return;

            ((Control)control).BackColor = color;
        }

        static private void ConfigureHeader(object control_Obj)
        {
            if (control_Obj == null)
                return;

            // A non-null argument that is not a ToolStripItem makes this cast throw
            // InvalidCastException.
            ToolStripItem item = (ToolStripItem)control_Obj;

            System.Drawing.Size textSize = TextRenderer.MeasureText("", item.Font);

            item.AutoSize = false;
            // The width is the larger of 48 and the measured width plus 8; for example, a measured
            // 30 gives 48 and a measured 60 gives 68. With AutoSize off, the label keeps this
            // width when its text changes.
            item.Width = Math.Max(48, textSize.Width + 8);
            item.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        static private void StyleToolStrip(object control_Obj)
        {
            if (control_Obj == null)
                return;

            // The five header strips get identical settings, including the one shared StateKey
            // renderer instance.
            ToolStrip strip = (ToolStrip)control_Obj;

            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.RenderMode = ToolStripRenderMode.Professional;
            strip.Renderer = StateKey;
            strip.AutoSize = false;
            // With no overflow and no grip, every item stays on the strip, so the item widths
            // summed in ResizeStrips match what is drawn.
            strip.CanOverflow = false;
            strip.Stretch = true;
            strip.Dock = DockStyle.Fill;
            strip.ImageScalingSize = new System.Drawing.Size(20, 20);
            strip.Padding = Padding.Empty;
            strip.Margin = Padding.Empty;
            strip.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            strip.ForeColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// Sizes each toolbar strip to the total width of its visible items, never below its
        /// MinimumSize, then places the columns with LayoutColumns and relays out and repaints.
        /// </summary>
        private void ResizeStrips()
        {
            // menuPanel is null until BuildLayout has created it, and the method then does
            // nothing.
            if (menuPanel == null)
                return;

            // lengthLabel's fixed width is set again first, because it counts toward menuPanel's
            // measured width.
            ConfigureHeader(lengthLabel);

            int menuWidth = MeasureItemsWidth(menuPanel);
            int captionWidth = MeasureItemsWidth(captionPanel);
            int bottomWidth = MeasureItemsWidth(bottomStrip);

            menuPanel.Width = Math.Max(menuPanel.MinimumSize.Width, menuWidth);
            if (captionPanel != null)
                captionPanel.Width = Math.Max(captionPanel.MinimumSize.Width, captionWidth);
            if (bottomStrip != null)
                bottomStrip.Width = Math.Max(bottomStrip.MinimumSize.Width, bottomWidth);

            LayoutColumns(menuWidth, captionWidth, bottomWidth);

            if (mainLayout != null)
                mainLayout.PerformLayout();

            menuPanel.Invalidate();
            if (captionPanel != null)
                captionPanel.Invalidate();
            if (bottomStrip != null)
                bottomStrip.Invalidate();
        }

        /// <summary>
        /// Adds up width plus left and right margin for each visible item. For example, items 24
        /// and 48 wide with margins of 1 and 2 give 24+3+48+3 = 78. Hidden and null items add
        /// nothing, and a null strip gives 0.
        /// </summary>
        private static int MeasureItemsWidth(object control_Obj)
        {
            if (control_Obj == null)
                return 0;

            int width_sum = 0;

            foreach (ToolStripItem item in ((ToolStrip)control_Obj).Items)
            {
                if (item == null || !item.Visible)
                    continue;

                width_sum += item.Width + item.Margin.Left + item.Margin.Right;
            }

            return width_sum;
        }

        /// <summary>
        /// Sets the same alignment on each item and skips null entries and a null array.
        /// </summary>
        private static void AddItemsAligned(ToolStripItemAlignment alignment, params ToolStripItem[] items)
        {
            if (items == null)
                return;

            for (int index = 0; index < items.Length; ++index)
            {
                ToolStripItem item = items[index];

                if (item == null)
                    continue;

                item.Alignment = alignment;
            }
        }

        /// <summary>
        /// Widens column 0 so that captionPanel's midpoint lines up with the splitter's midpoint.
        /// For example, with a splitter distance of 400 and a splitter width of 4, the centre is
        /// 402; with menuWidth 120 and captionWidth 40, column 0 gets 402-120-20 = 262, so
        /// captionPanel spans 382 to 422. The width is clamped to the range from 0 to the width
        /// left after the three strips.
        /// </summary>
        private void LayoutColumns(int menuWidth, int captionWidth, int bottomWidth)
        {
            if (mainLayout == null)
                return;
            // Fewer than five column styles means BuildLayout has not built the row, so the method
            // does nothing.
            if (mainLayout.ColumnStyles.Count < 5)
                return;

            int availableWidth = Math.Max(0, mainLayout.ClientSize.Width);

            int center;
            // Without a split container the toolbar group is centred on the header row instead.
            if (previousButton != null)
                center = previousButton.SplitterDistance + previousButton.SplitterWidth / 2;
            else
                center = availableWidth / 2;

            int usedWidth = menuWidth + captionWidth + bottomWidth;
            int remainingWidth = Math.Max(0, availableWidth - usedWidth);

            int spacerWidth = Math.Max(0, center - menuWidth - captionWidth / 2);
            spacerWidth = Math.Min(spacerWidth, remainingWidth);

            mainLayout.ColumnStyles[0].SizeType = SizeType.Absolute;
            mainLayout.ColumnStyles[0].Width = spacerWidth;

            mainLayout.ColumnStyles[1].SizeType = SizeType.Absolute;
            mainLayout.ColumnStyles[1].Width = menuWidth;

            mainLayout.ColumnStyles[2].SizeType = SizeType.Absolute;
            mainLayout.ColumnStyles[2].Width = captionWidth;

            mainLayout.ColumnStyles[3].SizeType = SizeType.Absolute;
            mainLayout.ColumnStyles[3].Width = bottomWidth;

            // Column 4 takes whatever width the four absolute columns leave.
            mainLayout.ColumnStyles[4].SizeType = SizeType.Percent;
            mainLayout.ColumnStyles[4].Width = 100F;
        }

        /// <summary>
        /// Gives each toolbar and header item its icon through ApplyViewSetting; countLabel and
        /// hintLabel both use the Info icon.
        /// </summary>
        private void InitializeItems()
        {
            ApplyViewSetting(countLabel, MainForm.IconKind.Info);
            ApplyViewSetting(hintLabel, MainForm.IconKind.Info);
            ApplyViewSetting(offsetLabel, MainForm.IconKind.Offset);
            ApplyViewSetting(newButton, MainForm.IconKind.New);
            ApplyViewSetting(nameLabel, MainForm.IconKind.Label);
            ApplyViewSetting(saveButton, MainForm.IconKind.Save);
            ApplyViewSetting(helpButton2, MainForm.IconKind.Help);
            ApplyViewSetting(exitButton, MainForm.IconKind.Exit);

            // ResizeStrips runs last, so it measures the items as ApplyViewSetting left them.
            ResizeStrips();
        }
    }
}
