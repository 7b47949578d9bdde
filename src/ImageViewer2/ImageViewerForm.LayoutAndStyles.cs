/*
 * Builds and styles the toolbar row and image area of the viewer form. BuildLayout creates two
 * more tool strips and fills them and the footer strip with items. It then places five strips side
 * by side in one row of mainLayout and hooks layout, splitter and resize handlers. ApplyColors
 * paints a dark scheme over the form, strips, split container and placeholders, runs
 * ConfigureToolStrip on each strip, then calls ApplyItemStyles, which sets icons and ends with
 * LayoutToolbar. WireMouseEvents adds a hidden ColorPanel to each side of FallbackControl and
 * subscribes its mouse handlers; it reads the placeholder colors, so running it after ApplyColors
 * gives the panels the darker panel background.
 */
namespace ImageViewer2 {
    using App.Docking4;
    using ScrollablePanels;
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using IconKind = App.Docking4.MainForm.IconKind;

    /// <summary>
    /// Image viewer form.
    /// </summary>
    public partial class ImageViewerForm : Form {
        /// <summary>
        /// Build the tool strips and the main layout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildLayout() {
            // Returns with nothing built if any of the four host controls is missing, so the
            // layout is never half assembled.
            if (this.mainLayout == null || this.footerToolStrip == null || this.ReleaseTarget == null || this.FailureTarget == null) {
                return;
            }
            // Only when both strips already exist is the call a no-op, which keeps items and
            // handlers from being added a second time; if just one exists, both are replaced by
            // new strips.
            if (this.lastError != null && this.lastWarning != null) {
                return;
            }

            // Width 0 and height 25: the width is not used, because ConfigureToolStrip later docks
            // each strip to Fill inside its table cell.
            this.lastError = new ToolStrip();
            this.lastError.Name = (string)ResolveResourceId(121076);
            this.lastError.Size = new Size(0, 25);

            this.lastWarning = new ToolStrip();
            this.lastWarning.Name = (string)ResolveResourceId(121112);
            this.lastWarning.Size = new Size(0, 25);

            // Paired with ResumeLayout(true) in the finally block, so layout resumes and runs once
            // even if a step below throws.
            this.mainLayout.SuspendLayout();

            try {
                // Clearing first leaves the footer with exactly the four items added next.
                this.footerToolStrip.Items.Clear();
                this.footerToolStrip.Items.AddRange(new ToolStripItem[] {
                    this.backButton,
                    this.forwardButton,
                    this.panelHandle,
                    this.homeButton
                });
                // lastError holds only the address item, and lastWarning receives the next eight
                // items.
                this.lastError.Items.AddRange(new ToolStripItem[] {
                    this.addressItem
                });
                this.lastWarning.Items.AddRange(new ToolStripItem[] {
                    this.openItem,
                    this.printItem,
                    this.gripHandle,
                    this.fullscreenItem,
                    this.exitItem,
                    this.canvasHandle,
                    this.buttonHandle,
                    this.groupHandle
                });
                // Gets all thirteen items of the three strips above, in the same order, with left
                // alignment.
                this.AddAlignedItems(ToolStripItemAlignment.Left, new ToolStripItem[] {
                    this.backButton,
                    this.forwardButton,
                    this.panelHandle,
                    this.homeButton,
                    this.addressItem,
                    this.openItem,
                    this.printItem,
                    this.gripHandle,
                    this.fullscreenItem,
                    this.exitItem,
                    this.canvasHandle,
                    this.buttonHandle,
                    this.groupHandle
                });

                // The controls and column styles are rebuilt from scratch. As set here, columns 0
                // to 3 are absolute and zero wide, and column 4 takes 100 percent, so
                // ReleaseTarget starts with all the width. Any other column widths must come from
                // code run later.
                this.mainLayout.Controls.Clear();
                this.mainLayout.ColumnStyles.Clear();
                this.mainLayout.ColumnCount = 5;
                this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
                this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                // Placement is row 0, left to right: FailureTarget, footerToolStrip, lastError,
                // lastWarning, ReleaseTarget.
                this.mainLayout.Controls.Add(this.FailureTarget, 0, 0);
                this.mainLayout.Controls.Add(this.footerToolStrip, 1, 0);
                this.mainLayout.Controls.Add(this.lastError, 2, 0);
                this.mainLayout.Controls.Add(this.lastWarning, 3, 0);
                this.mainLayout.Controls.Add(this.ReleaseTarget, 4, 0);

                // These subscriptions run once per full build; the guard at the top keeps them
                // from doubling while both strips stay set.
                AttachHandler(this.mainLayout, new EventHandler(this.RefreshLayout));
                this.FallbackControl.SplitterMoved += new SplitterEventHandler(this.HandleSplitterMoved);
                AttachHandler(this.FallbackControl, new EventHandler(this.HandleResize));
            } finally {
                this.mainLayout.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Get the string
        /// </summary>
        /// <param name="value">Element</param>
        /// <returns>String</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToStringSafe(
            object value) {
            // Null or empty input yields an empty string without calling Translate.
            if (IsNullOrEmptyValue(value)) {
                return string.Empty;
            }
            // An empty translation or any exception falls back to the input cast to string, so the
            // value is expected to be a string already.
            try {
                var text = (string)Translate(value);

                if (IsNullOrEmptyValue(text)) {
                    return (string)value;
                }
                return text;
            } catch {
                return (string)value;
            }
        }

        /// <summary>
        /// Format the size of an image.
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="defaultWidth">Width used without an image</param>
        /// <param name="defaultHeight">Height used without an image</param>
        /// <returns>String</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FormatValue(
            object image,
            int defaultWidth,
            int defaultHeight) {
            // Each dimension comes from the image when there is one, otherwise from the matching
            // default. Both are raised to at least 1, so a null image with defaults 0 and 600
            // gives "1", the resolved separator, then "600".
            int width;

            if (image == null) {
                width = defaultWidth;
            } else {
                width = GetImageWidth(image);
            }

            var height = image != null ? GetImageHeight(image) : defaultHeight;
            var widthText = MaxInt(1, width).ToString();
            var separator = ResolveResourceId(115682);

            return (string)ConcatThree(widthText, separator, MaxInt(1, height).ToString());
        }

        /// <summary>
        /// Define styles and colors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyColors() {
            // background (32,32,32) goes to the form, strips and layout; the darker
            // panelBackground (20,20,20) goes to the split panels and placeholders.
            Color

                background = Color.FromArgb(32, 32, 32),
                panelBackground = Color.FromArgb(20, 20, 20),
                foreground = GetTextColor();

            this.BackColor = background;
            this.ForeColor = foreground;
            SetHostColor(this.ActiveHost, background);
            this.ReleaseTarget.BackColor = background;
            this.ReleaseTarget.ForeColor = foreground;
            this.FailureTarget.BackColor = background;
            this.FailureTarget.ForeColor = foreground;
            this.footerToolStrip.BackColor = background;
            this.footerToolStrip.ForeColor = foreground;

            // lastError and lastWarning are checked for null because they exist only after
            // BuildLayout; the other fields are used unchecked and must already be set.
            if (this.lastError != null) {
                this.lastError.BackColor = background;
                this.lastError.ForeColor = foreground;
            }
            if (this.lastWarning != null) {
                this.lastWarning.BackColor = background;
                this.lastWarning.ForeColor = foreground;
            }

            GetHostPanel(this.ActiveHost).BackColor = background;
            this.mainLayout.BackColor = background;
            // Repaints the layout table so the new background shows at once.
            InvalidateControl(this.mainLayout);
            this.FallbackControl.BackColor = background;
            this.FallbackControl.Panel1.BackColor = panelBackground;
            this.FallbackControl.Panel2.BackColor = panelBackground;
            this.LeftPlaceholder.BackColor = panelBackground;
            this.RightPlaceholder.BackColor = panelBackground;

            // These controls get only the text color; their backgrounds are left as they are.
            this.cursorHandle.ForeColor = foreground;
            this.brushHandle.ForeColor = foreground;
            this.footerControl.ForeColor = foreground;
            this.borderControl.ForeColor = foreground;
            this.bannerControl.ForeColor = foreground;
            this.accentControl.ForeColor = foreground;
            this.homeButton.ForeColor = foreground;
            this.openItem.ForeColor = foreground;
            // Fixes the home button to a centered width computed in AlignPanelText.
            AlignPanelText(this.homeButton);

            // All five strips get the same settings, and ConfigureToolStrip skips null, so it is
            // fine to call this before BuildLayout.
            this.ConfigureToolStrip(this.ReleaseTarget);
            this.ConfigureToolStrip(this.FailureTarget);
            this.ConfigureToolStrip(this.footerToolStrip);
            this.ConfigureToolStrip(this.lastError);
            this.ConfigureToolStrip(this.lastWarning);
            this.ApplyItemStyles();
        }

        /// <summary>
        /// Set up the look of a tool strip.
        /// </summary>
        /// <param name="toolStrip">ToolStrip</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureToolStrip(
            ToolStrip toolStrip) {
            if (toolStrip == null) {
                return;
            }

            // No grip, and the shared renderer in defaultHandler draws every strip.
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.RenderMode = ToolStripRenderMode.Professional;
            toolStrip.Renderer = defaultHandler;
            // With no auto size, no overflow and Dock Fill, each strip takes the full size of its
            // table cell instead of sizing to its items.
            SetStripAutoSize(toolStrip, false);
            SetStripCanOverflow(toolStrip, false);
            SetStripStretch(toolStrip, true);
            toolStrip.Dock = DockStyle.Fill;
            // Item images scale to 20 by 20; zero padding and margin keep neighbouring strips
            // flush.
            toolStrip.ImageScalingSize = new Size(20, 20);
            SetStripPadding(toolStrip, new Padding(0));
            SetStripMargin(toolStrip, new Padding(0));
        }

        /// <summary>
        /// Size an item to its text and center the text.
        /// </summary>
        /// <param name="item">Tool strip item</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AlignPanelText(
            object item) {
            Size

                size;

            if (item == null) {
                return;
            }

            // The width comes from measuring one fixed resource string in the item's font, not the
            // item's current text. Width is max(48, measured + 8): 30 gives 48 and 60 gives 68.
            size = MeasureTextSize(ResolveResourceId(119772), GetItemFont(item));
            // Auto size is turned off so the width set next is not recalculated.
            SetItemAutoSize(item, false);
            SetItemWidth(item, MaxInt(48, size.Width + 8));
            SetItemTextAlign(item, ContentAlignment.MiddleCenter);
        }

        /// <summary>
        /// Set the images of the menu items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyItemStyles() {
            // Several items share an icon kind, for example Tool for iconHandle, penHandle and
            // gripHandle.
            ApplyIcon(this.iconHandle, IconKind.Tool);
            ApplyIcon(this.copyItem, IconKind.Copy);
            ApplyIcon(this.labelHandle, IconKind.Edit);
            ApplyIcon(this.penHandle, IconKind.Tool);
            ApplyIcon(this.countField, IconKind.Copy);
            ApplyIcon(this.editHandle, IconKind.Edit);
            ApplyIcon(this.printItem, IconKind.Print);
            ApplyIcon(this.gripHandle, IconKind.Tool);
            ApplyIcon(this.exitItem, IconKind.Copy);
            ApplyIcon(this.canvasHandle, IconKind.Canvas);
            // IsLocked true picks the FullScreen icon, while in UpdateToggleImage toggled true
            // picks Restore.
            ApplyIcon(this.fullscreenItem, this.IsLocked ? IconKind.FullScreen : IconKind.Restore);
            ApplyIcon(this.addressItem, IconKind.Address);
            ApplyIcon(this.backButton, IconKind.Back);
            ApplyIcon(this.forwardButton, IconKind.Forward);
            ApplyIcon(this.panelHandle, IconKind.Layout);
            ApplyIcon(this.buttonHandle, IconKind.Compare);
            ApplyIcon(this.groupHandle, IconKind.Group);
            // Runs after all icons are set, so the toolbar is laid out with the final images.
            this.LayoutToolbar();
        }

        /// <summary>
        /// Set the texts of the menu items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetItemTexts() {
            // Each item gets the output of Translate for a resolved resource id; homeButton and
            // openItem get no text here.
            SetItemText(this.iconHandle, Translate(ResolveResourceId(124326)));
            SetItemText(this.copyItem, Translate(ResolveResourceId(124378)));
            SetItemText(this.labelHandle, Translate(ResolveResourceId(115688)));
            SetItemText(this.printItem, Translate(ResolveResourceId(124422)));
            SetItemText(this.gripHandle, Translate(ResolveResourceId(124468)));
            SetItemText(this.fullscreenItem, Translate(ResolveResourceId(124520)));
            SetItemText(this.exitItem, Translate(ResolveResourceId(124570)));
            SetItemText(this.canvasHandle, Translate(ResolveResourceId(124614)));
            SetItemText(this.addressItem, Translate(ResolveResourceId(115746)));
            SetItemText(this.backButton, Translate(ResolveResourceId(1166)));
            SetItemText(this.forwardButton, Translate(ResolveResourceId(2090)));
            SetItemText(this.panelHandle, Translate(ResolveResourceId(712)));
            SetItemText(this.buttonHandle, Translate(ResolveResourceId(120968)));
            SetItemText(this.groupHandle, Translate(ResolveResourceId(115800)));
            SetItemText(this.penHandle, Translate(ResolveResourceId(124658)));
            SetItemText(this.countField, Translate(ResolveResourceId(124712)));
            SetItemText(this.editHandle, Translate(ResolveResourceId(115842)));
        }

        /// <summary>
        /// Update the image of the full screen item.
        /// </summary>
        /// <param name="toggled">Toggle state</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateToggleImage(
            bool

                toggled) {
            // Nothing happens before the full screen item exists.
            if (this.fullscreenItem == null) {
                return;
            }

            // toggled true shows the Restore icon and false shows FullScreen; the invalidate makes
            // the item repaint with the new image.
            ApplyIcon(this.fullscreenItem, toggled ? IconKind.Restore : IconKind.FullScreen);
            InvalidateItem(this.fullscreenItem);
        }

        /// <summary>
        /// Create the image panels and register event handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WireMouseEvents() {
            // Each call creates two new panels, one inside Panel1 and one inside Panel2 of
            // FallbackControl, colored like the placeholder on that side.
            this.LeftImage = this.CreateColorPanel(this.FallbackControl.Panel1, this.LeftPlaceholder.BackColor);
            this.RightImage = this.CreateColorPanel(this.FallbackControl.Panel2, this.RightPlaceholder.BackColor);

            // Both sides have the same five mouse events, each side wired to its own set of
            // handlers.
            this.LeftImage.MouseDown += new MouseEventHandler(this.HandleLeftMouseDown);
            this.LeftImage.MouseMove += new MouseEventHandler(this.HandleLeftMouseMove);
            this.LeftImage.MouseUp += new MouseEventHandler(this.HandleLeftMouseUp);
            this.LeftImage.MouseClick += new MouseEventHandler(this.HandleLeftMouseClick);
            this.LeftImage.MouseDoubleClick += new MouseEventHandler(this.HandleLeftMouseDoubleClick);

            this.RightImage.MouseDown += new MouseEventHandler(this.HandleRightMouseDown);
            this.RightImage.MouseMove += new MouseEventHandler(this.HandleRightMouseMove);
            this.RightImage.MouseUp += new MouseEventHandler(this.HandleRightMouseUp);
            this.RightImage.MouseClick += new MouseEventHandler(this.HandleRightMouseClick);
            this.RightImage.MouseDoubleClick += new MouseEventHandler(this.HandleRightMouseDoubleClick);

            // The left placeholder is given HandleFormShown and the right one HandleFormActivated.
            AttachHandler(this.LeftPlaceholder, new EventHandler(this.HandleFormShown));
            AttachHandler(this.RightPlaceholder, new EventHandler(this.HandleFormActivated));
        }

        /// <summary>
        /// Translate a mouse event from a panel to an image panel.
        /// </summary>
        /// <param name="e">Mouse event</param>
        /// <param name="panel">Panel the event came from</param>
        /// <param name="image">Image panel</param>
        /// <returns>Translated mouse event</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MouseEventArgs TranslateMouseEvent(
            MouseEventArgs

                e,
            Panel
                panel,
            FlickerFreePanel
                image) {
            // Moves the point from the panel's coordinates to the image's by adding the panel
            // offset and subtracting the image offset, so both must share one parent. With e.X 10,
            // panel.Left 5 and image.Left 40, X becomes -25. Button, clicks and wheel delta are
            // copied unchanged.
            return new MouseEventArgs(
                e.Button,
                e.Clicks,
                e.X + panel.Left - image.Left,
                e.Y + panel.Top - image.Top,
                e.Delta);
        }

        /// <summary>
        /// Create a panel for an image.
        /// </summary>
        /// <param name="parent">Control</param>
        /// <param name="backColor">Background color</param>
        /// <returns>Panel</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Panel CreateColorPanel(
            Control parent,
            Color

                backColor) {
            // Dock None leaves position to other code, and AutoSize lets the panel size itself.
            Panel panel = new ColorPanel();

            panel.Dock = DockStyle.None;
            panel.BackColor = backColor;
            SetPanelAutoSize(panel, true);
            SetPanelTabStop(panel, false);
            // Uses the form's historyCursor, has no tab stop, and stays hidden until other code
            // shows it; it is added to the parent before being returned.
            SetControlCursor(panel, this.historyCursor);
            SetControlVisible(panel, false);
            parent.Controls.Add(panel);

            return panel;
        }
    }
}
