namespace ImageViewer2
{
    using ScrollablePanels;

    partial class ImageViewerForm
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageViewerForm));
            this.secondPageHandle = new System.Windows.Forms.ToolStripPanel();
            this.horizontalScrollBar = new System.Windows.Forms.ToolStripPanel();
            this.verticalScrollBar = new System.Windows.Forms.ToolStripPanel();
            this.leftScrollHandle = new System.Windows.Forms.ToolStripPanel();
            this.rightScrollHandle = new System.Windows.Forms.ToolStripContentPanel();
            this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.FallbackControl = new System.Windows.Forms.SplitContainer();
            this.LeftPlaceholder = new FlickerFreePanel();
            this.RightPlaceholder = new FlickerFreePanel();
            this.FailureTarget = new System.Windows.Forms.ToolStrip();
            this.ReleaseTarget = new System.Windows.Forms.ToolStrip();
            this.footerToolStrip = new System.Windows.Forms.ToolStrip();
            this.iconHandle = new System.Windows.Forms.ToolStripButton();
            this.copyItem = new System.Windows.Forms.ToolStripButton();
            this.cursorHandle = new System.Windows.Forms.ToolStripLabel();
            this.labelHandle = new System.Windows.Forms.ToolStripButton();
            this.footerControl = new System.Windows.Forms.ToolStripLabel();
            this.bannerControl = new System.Windows.Forms.ToolStripLabel();
            this.checkHandle = new System.Windows.Forms.ToolStripSeparator();
            this.printItem = new System.Windows.Forms.ToolStripButton();
            this.gripHandle = new System.Windows.Forms.ToolStripButton();
            this.fullscreenItem = new System.Windows.Forms.ToolStripButton();
            this.exitItem = new System.Windows.Forms.ToolStripButton();
            this.canvasHandle = new System.Windows.Forms.ToolStripButton();
            this.openItem = new System.Windows.Forms.ToolStripLabel();
            this.addressItem = new System.Windows.Forms.ToolStripButton();
            this.backButton = new System.Windows.Forms.ToolStripButton();
            this.forwardButton = new System.Windows.Forms.ToolStripButton();
            this.panelHandle = new System.Windows.Forms.ToolStripButton();
            this.homeButton = new System.Windows.Forms.ToolStripLabel();
            this.buttonHandle = new System.Windows.Forms.ToolStripButton();
            this.groupHandle = new System.Windows.Forms.ToolStripButton();
            this.borderControl = new System.Windows.Forms.ToolStripLabel();
            this.accentControl = new System.Windows.Forms.ToolStripLabel();
            this.penHandle = new System.Windows.Forms.ToolStripButton();
            this.countField = new System.Windows.Forms.ToolStripButton();
            this.brushHandle = new System.Windows.Forms.ToolStripLabel();
            this.editHandle = new System.Windows.Forms.ToolStripButton();
            this.ActiveHost = new System.Windows.Forms.ToolStripContainer();
            ((System.ComponentModel.ISupportInitialize)(this.FallbackControl)).BeginInit();
            this.FallbackControl.Panel1.SuspendLayout();
            this.FallbackControl.Panel2.SuspendLayout();
            this.FallbackControl.SuspendLayout();
            this.ReleaseTarget.SuspendLayout();
            this.FailureTarget.SuspendLayout();
            this.footerToolStrip.SuspendLayout();
            this.ActiveHost.ContentPanel.SuspendLayout();
            this.mainLayout.SuspendLayout();
            this.ActiveHost.SuspendLayout();
            this.SuspendLayout();
            // 
            // secondPageHandle
            // 
            this.secondPageHandle.Location = new System.Drawing.Point(0, 0);
            this.secondPageHandle.Name = ResolveResourceId(115908);
            this.secondPageHandle.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.secondPageHandle.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.secondPageHandle.Size = new System.Drawing.Size(0, 0);
            // 
            // horizontalScrollBar
            // 
            this.horizontalScrollBar.Location = new System.Drawing.Point(0, 0);
            this.horizontalScrollBar.Name = ResolveResourceId(115952);
            this.horizontalScrollBar.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.horizontalScrollBar.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.horizontalScrollBar.Size = new System.Drawing.Size(0, 0);
            // 
            // verticalScrollBar
            // 
            this.verticalScrollBar.Location = new System.Drawing.Point(0, 0);
            this.verticalScrollBar.Name = ResolveResourceId(115990);
            this.verticalScrollBar.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.verticalScrollBar.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.verticalScrollBar.Size = new System.Drawing.Size(0, 0);
            // 
            // leftScrollHandle
            // 
            this.leftScrollHandle.Location = new System.Drawing.Point(0, 0);
            this.leftScrollHandle.Name = ResolveResourceId(116032);
            this.leftScrollHandle.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.leftScrollHandle.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.leftScrollHandle.Size = new System.Drawing.Size(0, 0);
            // 
            // rightScrollHandle
            // 
            this.rightScrollHandle.AutoScroll = true;
            this.rightScrollHandle.Size = new System.Drawing.Size(813, 603);
            // 
            // mainLayout
            // 
            this.mainLayout.ColumnCount = 3;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mainLayout.Controls.Add(this.FailureTarget, 0, 0);
            this.mainLayout.Controls.Add(this.footerToolStrip, 1, 0);
            this.mainLayout.Controls.Add(this.ReleaseTarget, 2, 0);
            this.mainLayout.Dock = System.Windows.Forms.DockStyle.Top;
            this.mainLayout.Location = new System.Drawing.Point(0, 0);
            this.mainLayout.Margin = new System.Windows.Forms.Padding(0);
            this.mainLayout.Name = ResolveResourceId(121156);
            this.mainLayout.Padding = new System.Windows.Forms.Padding(0);
            this.mainLayout.RowCount = 1;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.mainLayout.Size = new System.Drawing.Size(803, 25);
            this.mainLayout.TabIndex = 1;
            // 
            // FallbackControl
            // 
            this.FallbackControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FallbackControl.IsSplitterFixed = true;
            this.FallbackControl.Location = new System.Drawing.Point(0, 25);
            this.FallbackControl.Name = ResolveResourceId(116072);
            // 
            // FallbackControl.Panel1
            // 
            this.FallbackControl.Panel1.Controls.Add(this.LeftPlaceholder);
            this.FallbackControl.Panel1.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.HandleMouseMove);
            // 
            // FallbackControl.Panel2
            // 
            this.FallbackControl.Panel2.Controls.Add(this.RightPlaceholder);
            this.FallbackControl.Panel2.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.HandleMouseMove);
            this.FallbackControl.Size = new System.Drawing.Size(803, 551);
            this.FallbackControl.SplitterDistance = 401;
            this.FallbackControl.SplitterWidth = 1;
            this.FallbackControl.TabIndex = 0;
            // 
            // LeftPlaceholder
            // 
            this.LeftPlaceholder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LeftPlaceholder.Location = new System.Drawing.Point(0, 0);
            this.LeftPlaceholder.Name = ResolveResourceId(119788);
            this.LeftPlaceholder.Size = new System.Drawing.Size(401, 551);
            this.LeftPlaceholder.TabIndex = 0;
            this.LeftPlaceholder.Paint += new System.Windows.Forms.PaintEventHandler(this.PaintPrimary);
            this.LeftPlaceholder.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.HandleMaximizeClick);
            this.LeftPlaceholder.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnViewMouseDown);
            this.LeftPlaceholder.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnViewMouseMove);
            this.LeftPlaceholder.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnViewMouseUp);
            // 
            // RightPlaceholder
            // 
            this.RightPlaceholder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RightPlaceholder.Location = new System.Drawing.Point(0, 0);
            this.RightPlaceholder.Name = ResolveResourceId(121678);
            this.RightPlaceholder.Size = new System.Drawing.Size(401, 551);
            this.RightPlaceholder.TabIndex = 0;
            this.RightPlaceholder.Paint += new System.Windows.Forms.PaintEventHandler(this.PaintSecondary);
            this.RightPlaceholder.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.HandleFullscreenClick);
            this.RightPlaceholder.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDown);
            this.RightPlaceholder.MouseMove += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDrag2);
            this.RightPlaceholder.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleMouseUp2);
            // 
            // FailureTarget
            // 
            this.FailureTarget.CanOverflow = false;
            this.FailureTarget.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FailureTarget.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.FailureTarget.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.FailureTarget.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.iconHandle,
            this.copyItem,
            this.cursorHandle,
            this.labelHandle,
            this.footerControl,
            this.bannerControl});
            this.FailureTarget.Location = new System.Drawing.Point(0, 0);
            this.FailureTarget.Margin = new System.Windows.Forms.Padding(0);
            this.FailureTarget.Name = ResolveResourceId(121206);
            this.FailureTarget.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.FailureTarget.Size = new System.Drawing.Size(401, 25);
            this.FailureTarget.TabIndex = 1;
            // 
            // footerToolStrip
            // 
            this.footerToolStrip.CanOverflow = false;
            this.footerToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.footerToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.footerToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.footerToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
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
            this.groupHandle});
            this.footerToolStrip.Location = new System.Drawing.Point(271, 0);
            this.footerToolStrip.Margin = new System.Windows.Forms.Padding(0);
            this.footerToolStrip.Name = ResolveResourceId(121042);
            this.footerToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.footerToolStrip.Size = new System.Drawing.Size(214, 25);
            this.footerToolStrip.TabIndex = 2;
            // 
            // ReleaseTarget
            // 
            this.ReleaseTarget.CanOverflow = false;
            this.ReleaseTarget.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ReleaseTarget.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ReleaseTarget.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ReleaseTarget.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.countField,
            this.penHandle,
            this.brushHandle,
            this.editHandle,
            this.borderControl,
            this.accentControl});
            this.ReleaseTarget.Location = new System.Drawing.Point(531, 0);
            this.ReleaseTarget.Margin = new System.Windows.Forms.Padding(0);
            this.ReleaseTarget.Name = ResolveResourceId(116106);
            this.ReleaseTarget.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ReleaseTarget.Size = new System.Drawing.Size(401, 25);
            this.ReleaseTarget.TabIndex = 0;
            // 
            // iconHandle
            // 
            this.iconHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.iconHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(126862))));
            this.iconHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.iconHandle.Name = ResolveResourceId(126902);
            this.iconHandle.Size = new System.Drawing.Size(23, 22);
            this.iconHandle.Text = ResolveResourceId(121398);
            this.iconHandle.ToolTipText = ResolveResourceId(126930);
            this.iconHandle.Click += new System.EventHandler(this.OnBackStep);
            // 
            // copyItem
            // 
            this.copyItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.copyItem.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(126978))));
            this.copyItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copyItem.Name = ResolveResourceId(127018);
            this.copyItem.Size = new System.Drawing.Size(23, 22);
            this.copyItem.Text = ResolveResourceId(121398);
            this.copyItem.ToolTipText = ResolveResourceId(127046);
            this.copyItem.Click += new System.EventHandler(this.OnForwardStep);
            // 
            // cursorHandle
            // 
            this.cursorHandle.AutoSize = false;
            this.cursorHandle.Name = ResolveResourceId(127086);
            this.cursorHandle.Size = new System.Drawing.Size(70, 22);
            this.cursorHandle.Text = ResolveResourceId(127112);
            this.cursorHandle.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelHandle
            // 
            this.labelHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.labelHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116178))));
            this.labelHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.labelHandle.Name = ResolveResourceId(116212);
            this.labelHandle.Size = new System.Drawing.Size(23, 22);
            this.labelHandle.Text = ResolveResourceId(116234);
            this.labelHandle.ToolTipText = ResolveResourceId(116270);
            this.labelHandle.Click += new System.EventHandler(this.HandleFitToWindow);
            // 
            // footerControl
            // 
            this.footerControl.Name = ResolveResourceId(116130);
            this.footerControl.Size = new System.Drawing.Size(87, 22);
            this.footerControl.Text = ResolveResourceId(116130);
            // 
            // bannerControl
            // 
            this.bannerControl.Name = ResolveResourceId(116154);
            this.bannerControl.Size = new System.Drawing.Size(75, 22);
            this.bannerControl.Text = ResolveResourceId(116154);
            // 
            // checkHandle
            // 
            this.checkHandle.Name = ResolveResourceId(116322);
            this.checkHandle.Size = new System.Drawing.Size(6, 25);
            // 
            // printItem
            // 
            this.printItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.printItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.printItem.Name = ResolveResourceId(127134);
            this.printItem.Size = new System.Drawing.Size(23, 22);
            this.printItem.Text = ResolveResourceId(127134);
            this.printItem.ToolTipText = ResolveResourceId(127158);
            this.printItem.Click += new System.EventHandler(this.OnResizeEnd);
            // 
            // gripHandle
            // 
            this.gripHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.gripHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(127214))));
            this.gripHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.gripHandle.Name = ResolveResourceId(127248);
            this.gripHandle.Size = new System.Drawing.Size(23, 22);
            this.gripHandle.Text = ResolveResourceId(121398);
            this.gripHandle.ToolTipText = ResolveResourceId(127270);
            this.gripHandle.Click += new System.EventHandler(this.OnLoadComplete);
            // 
            // fullscreenItem
            // 
            this.fullscreenItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fullscreenItem.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(127344))));
            this.fullscreenItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fullscreenItem.Name = ResolveResourceId(127368);
            this.fullscreenItem.Size = new System.Drawing.Size(23, 22);
            this.fullscreenItem.Text = ResolveResourceId(121398);
            this.fullscreenItem.ToolTipText = ResolveResourceId(127380);
            this.fullscreenItem.Click += new System.EventHandler(this.OnUpdateTick);
            // 
            // exitItem
            // 
            this.exitItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exitItem.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(127424))));
            this.exitItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exitItem.Name = ResolveResourceId(127458);
            this.exitItem.Size = new System.Drawing.Size(23, 22);
            this.exitItem.Text = ResolveResourceId(127458);
            this.exitItem.ToolTipText = ResolveResourceId(127480);
            this.exitItem.Click += new System.EventHandler(this.OnVisibleChanged);
            // 
            // canvasHandle
            // 
            this.canvasHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.canvasHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.canvasHandle.Name = ResolveResourceId(127548);
            this.canvasHandle.Size = new System.Drawing.Size(23, 22);
            this.canvasHandle.Text = ResolveResourceId(127548);
            this.canvasHandle.ToolTipText = ResolveResourceId(127572);
            this.canvasHandle.Click += new System.EventHandler(this.OnActivated2);
            // 
            // openItem
            // 
            this.openItem.AutoSize = false;
            this.openItem.Name = ResolveResourceId(127624);
            this.openItem.Size = new System.Drawing.Size(68, 22);
            this.openItem.Text = ResolveResourceId(126758);
            this.openItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // addressItem
            // 
            this.addressItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addressItem.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116364))));
            this.addressItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addressItem.Name = ResolveResourceId(116408);
            this.addressItem.Size = new System.Drawing.Size(23, 22);
            this.addressItem.Text = ResolveResourceId(116234);
            this.addressItem.ToolTipText = ResolveResourceId(116440);
            this.addressItem.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDownCapture);
            this.addressItem.MouseLeave += new System.EventHandler(this.OnClosing2);
            this.addressItem.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleMouseUpRelease);
            // 
            // backButton
            // 
            this.backButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.backButton.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116656))));
            this.backButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.backButton.Name = ResolveResourceId(116684);
            this.backButton.Size = new System.Drawing.Size(23, 22);
            this.backButton.Text = ResolveResourceId(116234);
            this.backButton.ToolTipText = ResolveResourceId(5422);
            this.backButton.Click += new System.EventHandler(this.UpdateLayout);
            // 
            // forwardButton
            // 
            this.forwardButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.forwardButton.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116700))));
            this.forwardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.forwardButton.Name = ResolveResourceId(116730);
            this.forwardButton.Size = new System.Drawing.Size(23, 22);
            this.forwardButton.Text = ResolveResourceId(116234);
            this.forwardButton.ToolTipText = ResolveResourceId(5440);
            this.forwardButton.Click += new System.EventHandler(this.ClampOffsets);
            // 
            // panelHandle
            // 
            this.panelHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.panelHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116748))));
            this.panelHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.panelHandle.Name = ResolveResourceId(116786);
            this.panelHandle.Size = new System.Drawing.Size(23, 22);
            this.panelHandle.Text = ResolveResourceId(116234);
            this.panelHandle.ToolTipText = ResolveResourceId(5460);
            this.panelHandle.Click += new System.EventHandler(this.RecalculateLayout);
            // 
            // homeButton
            // 
            this.homeButton.Name = ResolveResourceId(116812);
            this.homeButton.Size = new System.Drawing.Size(40, 22);
            this.homeButton.Text = ResolveResourceId(116834);
            // 
            // buttonHandle
            // 
            this.buttonHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116846))));
            this.buttonHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonHandle.Name = ResolveResourceId(121874);
            this.buttonHandle.Size = new System.Drawing.Size(23, 22);
            this.buttonHandle.Text = ResolveResourceId(121874);
            this.buttonHandle.ToolTipText = ResolveResourceId(4504);
            this.buttonHandle.Click += new System.EventHandler(this.HandleSaveImage);
            // 
            // groupHandle
            // 
            this.groupHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.groupHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(116846))));
            this.groupHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.groupHandle.Name = ResolveResourceId(116234);
            this.groupHandle.Size = new System.Drawing.Size(23, 22);
            this.groupHandle.Text = ResolveResourceId(116234);
            this.groupHandle.ToolTipText = ResolveResourceId(116894);
            this.groupHandle.Click += new System.EventHandler(this.HandleShowInfo);
            // 
            // borderControl
            // 
            this.borderControl.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.borderControl.Name = ResolveResourceId(116978);
            this.borderControl.Size = new System.Drawing.Size(84, 22);
            this.borderControl.Text = ResolveResourceId(116978);
            // 
            // accentControl
            // 
            this.accentControl.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.accentControl.Name = ResolveResourceId(117002);
            this.accentControl.Size = new System.Drawing.Size(75, 22);
            this.accentControl.Text = ResolveResourceId(117002);
            // 
            // penHandle
            // 
            this.penHandle.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.penHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.penHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(127658))));
            this.penHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.penHandle.Name = ResolveResourceId(127698);
            this.penHandle.Size = new System.Drawing.Size(23, 22);
            this.penHandle.Text = ResolveResourceId(121398);
            this.penHandle.ToolTipText = ResolveResourceId(127726);
            this.penHandle.Click += new System.EventHandler(this.OnPreviousTail);
            // 
            // countField
            // 
            this.countField.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.countField.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.countField.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(127776))));
            this.countField.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.countField.Name = ResolveResourceId(127816);
            this.countField.Size = new System.Drawing.Size(23, 22);
            this.countField.Text = ResolveResourceId(121398);
            this.countField.ToolTipText = ResolveResourceId(127844);
            this.countField.Click += new System.EventHandler(this.OnNextTail);
            // 
            // brushHandle
            // 
            this.brushHandle.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.brushHandle.AutoSize = false;
            this.brushHandle.Name = ResolveResourceId(127886);
            this.brushHandle.Size = new System.Drawing.Size(70, 17);
            this.brushHandle.Text = ResolveResourceId(127912);
            this.brushHandle.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // editHandle
            // 
            this.editHandle.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.editHandle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editHandle.Image = ((System.Drawing.Image)(resources.GetObject(ResolveResourceId(117026))));
            this.editHandle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editHandle.Name = ResolveResourceId(117062);
            this.editHandle.Size = new System.Drawing.Size(23, 20);
            this.editHandle.Text = ResolveResourceId(116234);
            this.editHandle.ToolTipText = ResolveResourceId(117086);
            this.editHandle.Click += new System.EventHandler(this.HandleActualSize);
            // 
            // ActiveHost
            // 
            // 
            // ActiveHost.ContentPanel
            // 
            this.ActiveHost.ContentPanel.AutoScroll = true;
            this.ActiveHost.ContentPanel.Controls.Add(this.FallbackControl);
            this.ActiveHost.ContentPanel.Controls.Add(this.mainLayout);
            this.ActiveHost.ContentPanel.Size = new System.Drawing.Size(803, 578);
            this.ActiveHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ActiveHost.Location = new System.Drawing.Point(0, 0);
            this.ActiveHost.Name = ResolveResourceId(117140);
            this.ActiveHost.Size = new System.Drawing.Size(803, 603);
            this.ActiveHost.TabIndex = 2;
            this.ActiveHost.Text = ResolveResourceId(117140);
            // 
            // ImageViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(803, 603);
            this.Controls.Add(this.ActiveHost);
            this.KeyPreview = true;
            this.Name = ResolveResourceId(127934);
            this.Text = ResolveResourceId(121940);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.FallbackControl.Panel1.ResumeLayout(false);
            this.FallbackControl.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.FallbackControl)).EndInit();
            this.FallbackControl.ResumeLayout(false);
            this.FailureTarget.ResumeLayout(false);
            this.FailureTarget.PerformLayout();
            this.ReleaseTarget.ResumeLayout(false);
            this.ReleaseTarget.PerformLayout();
            this.footerToolStrip.ResumeLayout(false);
            this.footerToolStrip.PerformLayout();
            this.mainLayout.ResumeLayout(false);
            this.mainLayout.PerformLayout();
            this.ActiveHost.ContentPanel.ResumeLayout(false);
            this.ActiveHost.ResumeLayout(false);
            this.ActiveHost.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
