/*
 * Builds the whole main window in code: every control, menu item, dialog and helper component is
 * constructed first, then each one's properties are set, its events wired and its place fixed in a
 * single control tree. That tree runs from the form to activeContent3 (a ToolStripContainer with
 * all side panels hidden), then auxiliaryControl, then layoutPanel. layoutPanel holds the menu
 * strip, two tool strips, three small top-right buttons, the DockPanel, the StatusItem panel and a
 * hidden status strip. Layout is suspended on the containers before any property is set and
 * resumed only at the end, so the many dock and size changes cost one layout pass. Names, captions
 * and tooltips all come from DecodeString by number, and WriteLog records a marker after each
 * block.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{

    public partial class MainForm
    {
        /// <summary>
        /// Meant to run once per form: every handler is attached with +=, so a second call would
        /// rebuild every control and wire each event a second time on the new ones.
        /// </summary>
        private void InitializeLayout2()
        {
            // Every object is constructed up front, before any property is set, because the
            // Controls.Add, Items.AddRange and DropDownItems.AddRange calls below take items
            // created further down this list; moving a construction below its first use would pass
            // a null reference into those calls. The Container built first is handed to the
            // extender, context menu and image list, so disposing that container disposes them
            // too.
            cachedSlot26 = new Container();
            auxiliaryControl = new Panel();
            layoutPanel = new Panel();
            StatusItem = new Panel();
            dockPanel = new DockPanel();
            BottomControl = new ToolStrip();
            cachedSlot123 = new ToolStripLabel();
            cachedSlot124 = new ToolStripLabel();
            cachedSlot125 = new ToolStripLabel();
            cachedSlot126 = new ToolStripLabel();
            cachedSlot127 = new ToolStripLabel();
            cachedSlot128 = new ToolStripLabel();
            cachedSlot129 = new ToolStripLabel();
            PublicSlot130 = new ToolStripLabel();
            HeaderLabel = new ToolStripLabel();
            cachedSlot132 = new ToolStripButton();
            cachedSlot142 = new ToolStripLabel();
            cachedSlot133 = new ToolStripButton();
            cachedSlot146 = new ToolStripDropDownButton();
            cachedSlot147 = new ToolStripMenuItem();
            cachedSlot148 = new ToolStripMenuItem();
            cachedSlot149 = new ToolStripMenuItem();
            cachedSlot151 = new ToolStripMenuItem();
            autoHidePane2 = new ToolStripMenuItem();
            cachedSlot153 = new ToolStripMenuItem();
            cachedSlot152 = new ToolStripMenuItem();
            cachedSlot134 = new ToolStripButton();
            cachedSlot135 = new ToolStripButton();
            cachedSlot136 = new ToolStripButton();
            bottomPanel = new ToolStripButton();
            cachedSlot161 = new ToolStripButton();
            cachedSlot138 = new ToolStripButton();
            cachedSlot160 = new ToolStripButton();
            bottomLabel = new ToolStripButton();
            cachedSlot141 = new ToolStripLabel();
            activeContentFactory = new ToolStripButton();
            RightBadge = new NoFocusButton();
            RightControl = new NoFocusButton();
            LeftBadge = new Button();
            BottomToolStrip = new ToolStrip();
            HelpButton = new ToolStripButton();
            SettingsButton = new ToolStripButton();
            ExportButton = new ToolStripButton();
            ShareButton = new ToolStripButton();
            ShowGridButton = new ToolStripButton();
            SizeHost = new ToolStripButton();
            VisibilityHost = new ToolStripMenuItem();
            cachedSlot120 = new ToolStripSeparator();
            ZoomInButton = new ToolStripButton();
            ZoomOutButton = new ToolStripButton();
            FitWidthButton = new ToolStripButton();
            ActualSizeButton = new ToolStripButton();
            FitPageButton = new ToolStripButton();
            RotateLeftButton = new ToolStripButton();
            cachedSlot121 = new ToolStripSeparator();
            FlipButton = new ToolStripButton();
            PrintButton = new ToolStripButton();
            SaveButton = new ToolStripButton();
            OpenButton = new ToolStripButton();
            cachedSlot118 = new ToolStripSeparator();
            CachedSlot74 = new ToolStripButton();
            CachedSlot79 = new ToolStripButton();
            cachedSlot122 = new ToolStripSeparator();
            NextButton = new ToolStripButton();
            PreviousButton = new ToolStripButton();
            SearchButton = new ToolStripButton();
            CachedSlot85 = new ToolStripButton();
            CachedSlot82 = new ToolStripButton();
            LastButton = new ToolStripButton();
            ShowLabelsButton = new ToolStripButton();
            CommentButton = new ToolStripButton();
            cachedSlot102 = new ToolStripSeparator();
            // The menu strip's constructor receives the form itself; the same strip becomes the
            // form's MainMenuStrip near the end of the method.
            ContentPanel = new SystemMenuStrip(this);
            cachedSlot32 = new ToolStripMenuItem();
            cachedSlot41 = new ToolStripMenuItem();
            CachedSlot42 = new ToolStripMenuItem();
            cachedSlot43 = new ToolStripMenuItem();
            cachedSlot44 = new ToolStripMenuItem();
            cachedSlot45 = new ToolStripMenuItem();
            cachedSlot46 = new ToolStripMenuItem();
            cachedSlot52 = new ToolStripMenuItem();
            cachedSlot53 = new ToolStripMenuItem();
            cachedSlot54 = new ToolStripMenuItem();
            cachedSlot55 = new ToolStripMenuItem();
            cachedSlot56 = new ToolStripMenuItem();
            cachedSlot57 = new ToolStripMenuItem();
            cachedSlot58 = new ToolStripMenuItem();
            cachedSlot59 = new ToolStripMenuItem();
            cachedSlot60 = new ToolStripMenuItem();
            cachedSlot61 = new ToolStripMenuItem();
            cachedSlot62 = new ToolStripMenuItem();
            cachedSlot63 = new ToolStripMenuItem();
            cachedSlot33 = new ToolStripMenuItem();
            cachedSlot34 = new ToolStripMenuItem();
            authorLabel = new ToolStripMenuItem();
            cachedSlot36 = new ToolStripMenuItem();
            autoHideToggle = new ToolStripMenuItem();
            ToolbarHost = new ToolStripMenuItem();
            cachedSlot49 = new ToolStripMenuItem();
            cachedSlot51 = new ToolStripMenuItem();
            cachedSlot37 = new ToolStripMenuItem();
            cachedSlot38 = new ToolStripMenuItem();
            cachedSlot39 = new ToolStripMenuItem();
            cachedSlot40 = new ToolStripMenuItem();
            cachedSlot65 = new ToolStripMenuItem();
            cachedSlot112 = new ToolStripSeparator();
            cachedSlot93 = new ToolStripMenuItem();
            cachedSlot113 = new ToolStripMenuItem();
            cachedSlot90 = new ToolStripMenuItem();
            cachedSlot114 = new ToolStripMenuItem();
            blockLabel = new ToolStripMenuItem();
            cachedSlot91 = new ToolStripMenuItem();
            cachedSlot92 = new ToolStripMenuItem();
            cachedSlot116 = new ToolStripMenuItem();
            cachedSlot111 = new ToolStripMenuItem();
            cachedSlot117 = new ToolStripSeparator();
            cachedSlot119 = new ToolStripMenuItem();
            cachedSlot94 = new ToolStripMenuItem();
            ContentHost = new StatusStrip();
            cachedSlot11 = new ToolStripStatusLabel();
            cachedSlot17 = new ToolStripStatusLabel();
            cachedSlot12 = new ToolStripStatusLabel();
            cachedSlot18 = new ToolStripStatusLabel();
            cachedSlot13 = new ToolStripStatusLabel();
            cachedSlot19 = new ToolStripStatusLabel();
            cachedSlot14 = new ToolStripStatusLabel();
            cachedSlot20 = new ToolStripStatusLabel();
            cachedSlot15 = new ToolStripStatusLabel();
            cachedSlot21 = new ToolStripStatusLabel();
            cachedSlot16 = new ToolStripStatusLabel();
            cachedSlot22 = new ToolStripStatusLabel();
            cachedSlot23 = new ToolStripStatusLabel();
            CachedSlot24 = new ToolStripStatusLabel();
            cachedSlot8 = new OpenFileDialog();
            ImageWriter = new SaveFileDialog();
            cachedSlot154 = new ToolStripPanel();
            cachedSlot155 = new ToolStripPanel();
            cachedSlot156 = new ToolStripPanel();
            cachedSlot157 = new ToolStripPanel();
            cachedSlot158 = new ToolStripContentPanel();
            activeContent3 = new ToolStripContainer();
            // Created with cachedSlot26 like the context menu and image list after it, so all
            // three are owned by that container rather than by any control.
            cachedSlot28 = new VisualStudioToolStripExtender(cachedSlot26);
            Theme = new VS2015DarkTheme();
            cachedSlot64 = new ContextMenuStrip(cachedSlot26);
            cachedSlot68 = new ImageList(cachedSlot26);
            // First progress marker; a WriteLog(DecodeString(n)) call closes each block below, so
            // if a later step throws, the last marker in the log shows how far construction got.
            WriteLog(DecodeString(202076));
            // Layout is suspended on each container, and on the form last, before any Dock,
            // Location or Size is assigned; while suspended, those changes queue up instead of
            // each forcing a relayout. Every control suspended here is resumed at the end of the
            // method, and one left suspended would not lay out its children again.
            auxiliaryControl.SuspendLayout();
            layoutPanel.SuspendLayout();
            BottomControl.SuspendLayout();
            BottomToolStrip.SuspendLayout();
            ContentPanel.SuspendLayout();
            ContentHost.SuspendLayout();
            activeContent3.ContentPanel.SuspendLayout();
            activeContent3.SuspendLayout();
            this.SuspendLayout();

            // auxiliaryControl holds only layoutPanel; both fill their parent and start at
            // 908×495, the same as the ClientSize given to the form further down, so the initial
            // sizes already agree before the first layout pass.
            auxiliaryControl.Controls.Add(layoutPanel);
            auxiliaryControl.Dock = DockStyle.Fill;
            auxiliaryControl.Location = new Point(0, 0);
            auxiliaryControl.Name = DecodeString(117262);
            auxiliaryControl.Size = new Size(908, 495);
            auxiliaryControl.TabIndex = 2;

            // The add order fixes z-order and docking, because WinForms docks children from the
            // last added to the first. ContentPanel (a MenuStrip, docked top by default) takes
            // rows 0 to 24, BottomToolStrip (a ToolStrip, also top by default) rows 25 to 51,
            // BottomControl the 25 bottom rows from 470, and dockPanel and StatusItem both fill
            // what is left: 495 - 25 - 27 - 25 = 418 rows from y 52, matching their Location and
            // Size. ContentHost is undocked and stays where placed.
            layoutPanel.Controls.Add(StatusItem);
            layoutPanel.Controls.Add(dockPanel);
            layoutPanel.Controls.Add(BottomControl);
            // The three small buttons come before ContentPanel in the collection, so they sit
            // above it in z-order and stay visible over the right end of the menu row they share.
            layoutPanel.Controls.Add(RightBadge);
            layoutPanel.Controls.Add(RightControl);
            layoutPanel.Controls.Add(LeftBadge);
            layoutPanel.Controls.Add(BottomToolStrip);
            layoutPanel.Controls.Add(ContentPanel);
            layoutPanel.Controls.Add(ContentHost);
            layoutPanel.Dock = DockStyle.Fill;
            layoutPanel.Location = new Point(0, 0);
            layoutPanel.Name = DecodeString(202150);
            layoutPanel.Size = new Size(908, 495);
            layoutPanel.TabIndex = 3;

            // StatusItem is first in the collection and so topmost; while visible it covers
            // dockPanel, which fills the same 908×418 area. It accepts file drops, paints through
            // CountChildPaint, and OnLayoutChanged2 runs whenever its size changes.
            StatusItem.AllowDrop = true;
            StatusItem.BackgroundImageLayout = ImageLayout.Stretch;
            StatusItem.Dock = DockStyle.Fill;
            StatusItem.Location = new Point(0, 52);
            StatusItem.Name = DecodeString(202166);
            StatusItem.Size = new Size(908, 418);
            StatusItem.TabIndex = 11;
            // DragDrop is raised only if the DragEnter handler set an effect other than None, so
            // HandleFileDrop depends on OnDragEnter. The same pair is wired on dockPanel below, so
            // a drop is handled whichever of the two panels is on top.
            StatusItem.DragDrop += new DragEventHandler(HandleFileDrop);
            StatusItem.DragEnter += new DragEventHandler(OnDragEnter);
            StatusItem.Paint += new PaintEventHandler(CountChildPaint);
            StatusItem.Resize += new EventHandler(OnLayoutChanged2);

            dockPanel.AllowDrop = true;
            // Back and fore colour both come from GetPanelColor, the same call that colours
            // RightBadge and the form itself below.
            dockPanel.BackColor = GetPanelColor();
            dockPanel.BackgroundImageLayout = ImageLayout.Center;
            // A floated window opens at 760×930, larger than the form's own 908×495 client area in
            // height.
            dockPanel.DefaultFloatWindowSize = new Size(760, 930);
            dockPanel.Dock = DockStyle.Fill;
            // In this docking library a portion of 1 or more is read as pixels and a portion below
            // 1 as a fraction of the panel, so side docks open 250 pixels wide and top and bottom
            // docks 150 pixels high.
            dockPanel.DockBottomPortion = 150D;
            dockPanel.DockLeftPortion = 250D;
            dockPanel.DockRightPortion = 250D;
            dockPanel.DockTopPortion = 150D;
            dockPanel.ForeColor = GetPanelColor();
            dockPanel.Location = new Point(0, 52);
            dockPanel.Name = DecodeString(202182);
            dockPanel.Size = new Size(908, 418);
            dockPanel.TabIndex = 4;
            // On every runtime this subscription routes focus changes to SaveLayoutClick; under
            // Mono the branch below adds a second route into the same handler.
            dockPanel.ActiveContentChanged += new EventHandler(SaveLayoutClick);
            // Under Mono the library tracks no focus: it raises ActiveContentChanged never, nor a docked document's Activated.
            // ActiveDocumentChanged, raised once the switched image document (or none) is the active one, stands in for both;
            // the blank placeholder that a first document joins stays out, as before.
            if (IsRunningOnMono)
                dockPanel.ActiveDocumentChanged += (s, e) =>
                {
                    // A null ActiveDocument passes this check: when the last image document
                    // closes, SaveLayoutClick still runs, and the as-cast below yields null, so no
                    // Activated is raised. A non-null document of any other type returns here, and
                    // neither step happens.
                    if (dockPanel.ActiveDocument != null && !(dockPanel.ActiveDocument is App.Docking3.ImageDockContent))
                        return;
                    // The handler gets the panel's own sender and arguments, so it cannot tell
                    // this route from ActiveContentChanged; it runs before the document's
                    // Activated event is raised.
                    SaveLayoutClick(s, e);
                    (dockPanel.ActiveDocument as App.Docking3.ImageDockContent)?.RaiseActivated();
                };
            dockPanel.DragDrop += new DragEventHandler(HandleFileDrop);
            dockPanel.DragEnter += new DragEventHandler(OnDragEnter);
            WriteLog(DecodeString(202206));

            // BottomControl docks at the bottom of layoutPanel with its grip hidden. Its first
            // nine items are left-aligned labels, and from cachedSlot132 on every item is
            // right-aligned; right-aligned items are laid out from the right edge inward in list
            // order, so cachedSlot132 ends up rightmost and activeContentFactory leftmost of that
            // group.
            BottomControl.Dock = DockStyle.Bottom;
            BottomControl.GripStyle = ToolStripGripStyle.Hidden;
            // Position comes from this list, not from construction order: cachedSlot129,
            // PublicSlot130 and HeaderLabel sit between cachedSlot124 and cachedSlot125.
            BottomControl.Items.AddRange(new ToolStripItem[] {
                cachedSlot123,
                cachedSlot124,
                cachedSlot129,
                PublicSlot130,
                HeaderLabel,
                cachedSlot125,
                cachedSlot126,
                cachedSlot127,
                cachedSlot128,
                cachedSlot132,
                cachedSlot142,
                cachedSlot133,
                cachedSlot146,
                cachedSlot134,
                cachedSlot135,
                cachedSlot136,
                bottomPanel,
                cachedSlot161,
                cachedSlot138,
                cachedSlot160,
                bottomLabel,
                cachedSlot141,
                activeContentFactory});
            BottomControl.Location = new Point(0, 470);
            BottomControl.Name = DecodeString(121206);
            // Name and Text share one string number; AccessibleName takes a separate one, and that
            // is the name screen readers announce instead of the Text.
            BottomControl.AccessibleName = DecodeString(202290);
            BottomControl.Size = new Size(908, 25);
            BottomControl.TabIndex = 10;
            BottomControl.Text = DecodeString(121206);
            WriteLog(DecodeString(202328));

            // The left-hand labels start at zero width with empty margin and padding, so one with
            // no text takes almost no room; while AutoSize stays at its default, the width set
            // here is replaced by one measured from the text.
            cachedSlot123.Name = DecodeString(202424);
            cachedSlot123.Margin = Padding.Empty;
            cachedSlot123.Padding = Padding.Empty;
            cachedSlot123.Size = new Size(0, 22);

            cachedSlot124.Name = DecodeString(202456);
            cachedSlot124.Margin = Padding.Empty;
            cachedSlot124.Padding = Padding.Empty;
            cachedSlot124.Size = new Size(0, 22);
            // LinkBehavior only matters while IsLink is true; with it false here, the label draws
            // as plain text until IsLink is turned on.
            cachedSlot124.IsLink = false;
            cachedSlot124.LinkBehavior = LinkBehavior.HoverUnderline;
            cachedSlot124.ToolTipText = "";
            // The click and hover handlers are wired whether or not the label is a link, so they
            // fire on plain text too; OnSelectionChanged runs on mouse enter and OnPasteRequested
            // on mouse leave.
            cachedSlot124.Click += new EventHandler(OnOpenRecent);
            cachedSlot124.MouseEnter += new EventHandler(OnSelectionChanged);
            cachedSlot124.MouseLeave += new EventHandler(OnPasteRequested);

            cachedSlot125.Name = DecodeString(202490);
            cachedSlot125.Margin = Padding.Empty;
            cachedSlot125.Padding = Padding.Empty;
            cachedSlot125.Size = new Size(0, 22);
            // From cachedSlot125 on, every left-hand label starts hidden; only cachedSlot123 and
            // cachedSlot124 are visible at start.
            cachedSlot125.Visible = false;

            cachedSlot126.Name = DecodeString(202532);
            cachedSlot126.Margin = Padding.Empty;
            cachedSlot126.Padding = Padding.Empty;
            cachedSlot126.Size = new Size(0, 22);
            cachedSlot126.Visible = false;

            cachedSlot127.Name = DecodeString(202564);
            cachedSlot127.Margin = Padding.Empty;
            cachedSlot127.Padding = Padding.Empty;
            cachedSlot127.Size = new Size(0, 22);
            cachedSlot127.Visible = false;

            cachedSlot128.Name = DecodeString(202596);
            cachedSlot128.Margin = Padding.Empty;
            cachedSlot128.Padding = Padding.Empty;
            cachedSlot128.Size = new Size(0, 22);
            cachedSlot128.Visible = false;

            cachedSlot129.Name = DecodeString(202632);
            cachedSlot129.Margin = Padding.Empty;
            cachedSlot129.Padding = Padding.Empty;
            cachedSlot129.Size = new Size(0, 22);
            cachedSlot129.Visible = false;

            // PublicSlot130 and HeaderLabel also set AccessibleName, from the same number as their
            // Name.
            PublicSlot130.Name = DecodeString(202670);
            PublicSlot130.AccessibleName = DecodeString(202670);
            PublicSlot130.Margin = Padding.Empty;
            PublicSlot130.Padding = Padding.Empty;
            PublicSlot130.Size = new Size(0, 22);
            PublicSlot130.Visible = false;

            HeaderLabel.Name = DecodeString(202718);
            HeaderLabel.AccessibleName = DecodeString(202718);
            HeaderLabel.Margin = Padding.Empty;
            HeaderLabel.Padding = Padding.Empty;
            HeaderLabel.Size = new Size(0, 22);
            HeaderLabel.Visible = false;

            // The right-aligned buttons share one pattern: image only, 23×22, transparent key
            // colour from GetImageKeyColor. cachedSlot132 alone gets an image (DefaultIcon) and
            // alone starts visible; every other right-aligned item has a null image or is a label,
            // and starts hidden.
            cachedSlot132.Alignment = ToolStripItemAlignment.Right;
            // AutoToolTip false stops Text from doubling as the tooltip, so such a button shows no
            // tooltip unless ToolTipText is also set.
            cachedSlot132.AutoToolTip = false;
            cachedSlot132.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot132.Image = DefaultIcon;
            cachedSlot132.ImageTransparentColor = GetImageKeyColor();
            cachedSlot132.Name = DecodeString(116234);
            cachedSlot132.Size = new Size(23, 22);
            // The caption number is the one the F11 View menu item cachedSlot94 uses, yet a click
            // here runs HandleStateChanged, not ToggleFullScreen.
            cachedSlot132.Text = DecodeString(4906);
            cachedSlot132.Click += new EventHandler(HandleStateChanged);

            // An 11-pixel label that shares text number 149886 with cachedSlot141; both start
            // hidden, and in the list they bracket the hidden buttons between them.
            cachedSlot142.Alignment = ToolStripItemAlignment.Right;
            cachedSlot142.Name = DecodeString(202752);
            cachedSlot142.Size = new Size(11, 22);
            cachedSlot142.Text = DecodeString(149886);
            cachedSlot142.Visible = false;

            cachedSlot133.Alignment = ToolStripItemAlignment.Right;
            cachedSlot133.AutoToolTip = false;
            cachedSlot133.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot133.Image = null;
            cachedSlot133.ImageTransparentColor = GetImageKeyColor();
            cachedSlot133.Name = DecodeString(121398);
            cachedSlot133.Size = new Size(23, 22);
            cachedSlot133.Text = DecodeString(4848);
            cachedSlot133.Visible = false;
            cachedSlot133.Click += new EventHandler(HandleSelectionChanged);

            // A drop-down button with seven 107×22 entries and no images. Three entries share
            // caption number 203026 and two share 203202, so entries with the same caption differ
            // only in Name and Click handler. The list puts cachedSlot153 before cachedSlot152,
            // the reverse of the order they are set up below.
            cachedSlot146.Alignment = ToolStripItemAlignment.Right;
            cachedSlot146.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot146.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot147,
                cachedSlot148,
                cachedSlot149,
                cachedSlot151,
                autoHidePane2,
                cachedSlot153,
                cachedSlot152});
            cachedSlot146.Image = null;
            cachedSlot146.ImageTransparentColor = GetImageKeyColor();
            cachedSlot146.Name = DecodeString(202790);
            cachedSlot146.Size = new Size(29, 22);
            cachedSlot146.Text = DecodeString(202842);
            cachedSlot146.Visible = false;

            cachedSlot147.Image = null;
            cachedSlot147.Name = DecodeString(202860);
            cachedSlot147.Size = new Size(107, 22);
            cachedSlot147.Text = DecodeString(202904);
            cachedSlot147.Click += new EventHandler(HandleDetailChanged);

            cachedSlot148.Image = null;
            cachedSlot148.Name = DecodeString(202916);
            cachedSlot148.Size = new Size(107, 22);
            cachedSlot148.Text = DecodeString(202960);
            cachedSlot148.Click += new EventHandler(HandleDocumentActivated);

            cachedSlot149.Image = null;
            cachedSlot149.Name = DecodeString(202974);
            cachedSlot149.Size = new Size(107, 22);
            cachedSlot149.Text = DecodeString(203026);
            cachedSlot149.Click += new EventHandler(HandleTypeFormat);

            cachedSlot151.Image = null;
            cachedSlot151.Name = DecodeString(203038);
            cachedSlot151.Size = new Size(107, 22);
            cachedSlot151.Text = DecodeString(203026);
            cachedSlot151.Click += new EventHandler(ApplyMainLayout);

            autoHidePane2.Image = null;
            autoHidePane2.Name = DecodeString(203100);
            autoHidePane2.Size = new Size(107, 22);
            autoHidePane2.Text = DecodeString(203026);
            // Every entry of this drop-down has its own handler, even where captions repeat:
            // HandleTypeFormat, ApplyMainLayout and ApplyStackLayoutOnShow sit behind the same
            // caption number.
            autoHidePane2.Click += new EventHandler(ApplyStackLayoutOnShow);

            cachedSlot153.Image = null;
            cachedSlot153.Name = DecodeString(203160);
            cachedSlot153.Size = new Size(107, 22);
            cachedSlot153.Text = DecodeString(203202);
            cachedSlot153.Click += new EventHandler(HandleTabChanged);

            cachedSlot152.Image = null;
            cachedSlot152.Name = DecodeString(203214);
            cachedSlot152.Size = new Size(107, 22);
            cachedSlot152.Text = DecodeString(203202);
            cachedSlot152.Click += new EventHandler(ResetLayoutHandler);

            // From here to cachedSlot160 each button takes Name and Text from one string number;
            // bottomLabel further down breaks the pattern with a separate Text number.
            cachedSlot134.Alignment = ToolStripItemAlignment.Right;
            cachedSlot134.AutoToolTip = false;
            cachedSlot134.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot134.Image = null;
            cachedSlot134.ImageTransparentColor = GetImageKeyColor();
            cachedSlot134.Name = DecodeString(121278);
            cachedSlot134.Size = new Size(23, 22);
            cachedSlot134.Text = DecodeString(121278);
            cachedSlot134.Visible = false;
            cachedSlot134.Click += new EventHandler(HandleTypeChanged);

            cachedSlot135.Alignment = ToolStripItemAlignment.Right;
            cachedSlot135.AutoToolTip = false;
            cachedSlot135.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot135.Image = null;
            cachedSlot135.ImageTransparentColor = GetImageKeyColor();
            cachedSlot135.Name = DecodeString(121362);
            cachedSlot135.Size = new Size(23, 22);
            cachedSlot135.Text = DecodeString(121362);
            cachedSlot135.Visible = false;
            cachedSlot135.Click += new EventHandler(HandleDocumentChanged);

            cachedSlot136.Alignment = ToolStripItemAlignment.Right;
            cachedSlot136.AutoToolTip = false;
            cachedSlot136.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot136.Image = null;
            cachedSlot136.ImageTransparentColor = GetImageKeyColor();
            cachedSlot136.Name = DecodeString(121642);
            cachedSlot136.Size = new Size(23, 22);
            cachedSlot136.Text = DecodeString(121642);
            cachedSlot136.Visible = false;
            // ApplyReorderLayout is also the Click handler of the View menu item cachedSlot91, so
            // this hidden button and that menu entry run the same method.
            cachedSlot136.Click += new EventHandler(ApplyReorderLayout);

            bottomPanel.Alignment = ToolStripItemAlignment.Right;
            bottomPanel.AutoToolTip = false;
            bottomPanel.DisplayStyle = ToolStripItemDisplayStyle.Image;
            bottomPanel.Image = null;
            bottomPanel.ImageTransparentColor = GetImageKeyColor();
            bottomPanel.Name = DecodeString(203272);
            bottomPanel.Size = new Size(23, 22);
            bottomPanel.Text = DecodeString(203272);
            bottomPanel.Visible = false;
            // ApplySplitLayout is shared with the View menu item cachedSlot114.
            bottomPanel.Click += new EventHandler(ApplySplitLayout);

            cachedSlot161.Alignment = ToolStripItemAlignment.Right;
            cachedSlot161.AutoToolTip = false;
            cachedSlot161.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot161.Image = null;
            cachedSlot161.ImageTransparentColor = GetImageKeyColor();
            cachedSlot161.Name = DecodeString(203308);
            cachedSlot161.Size = new Size(23, 22);
            cachedSlot161.Text = DecodeString(203308);
            cachedSlot161.Visible = false;
            // Wired to ApplyStackLayoutHandler, a different method from the ApplyStackLayout
            // behind the View menu item blockLabel.
            cachedSlot161.Click += new EventHandler(ApplyStackLayoutHandler);

            cachedSlot138.Alignment = ToolStripItemAlignment.Right;
            cachedSlot138.AutoToolTip = false;
            cachedSlot138.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot138.Image = null;
            cachedSlot138.ImageTransparentColor = GetImageKeyColor();
            cachedSlot138.Name = DecodeString(203344);
            cachedSlot138.Size = new Size(23, 22);
            cachedSlot138.Text = DecodeString(203344);
            cachedSlot138.Visible = false;
            // StackContents is shared with the View menu item cachedSlot90.
            cachedSlot138.Click += new EventHandler(StackContents);

            cachedSlot160.Alignment = ToolStripItemAlignment.Right;
            cachedSlot160.AutoToolTip = false;
            cachedSlot160.DisplayStyle = ToolStripItemDisplayStyle.Image;
            cachedSlot160.Image = null;
            cachedSlot160.ImageTransparentColor = GetImageKeyColor();
            cachedSlot160.Name = DecodeString(203380);
            cachedSlot160.Size = new Size(23, 22);
            cachedSlot160.Text = DecodeString(203380);
            cachedSlot160.Visible = false;
            cachedSlot160.Click += new EventHandler(ApplyNoneLayout);

            bottomLabel.Alignment = ToolStripItemAlignment.Right;
            bottomLabel.AutoToolTip = false;
            bottomLabel.DisplayStyle = ToolStripItemDisplayStyle.Image;
            bottomLabel.Image = null;
            bottomLabel.ImageTransparentColor = GetImageKeyColor();
            bottomLabel.Name = DecodeString(203416);
            bottomLabel.Size = new Size(23, 22);
            // Its caption number is the one the View menu item cachedSlot93 uses, but a click here
            // runs HandleContentClosed rather than ResetLayout.
            bottomLabel.Text = DecodeString(203454);
            bottomLabel.Visible = false;
            bottomLabel.Click += new EventHandler(HandleContentClosed);

            cachedSlot141.Alignment = ToolStripItemAlignment.Right;
            cachedSlot141.Name = DecodeString(203504);
            cachedSlot141.Size = new Size(11, 22);
            cachedSlot141.Text = DecodeString(149886);
            cachedSlot141.Visible = false;

            // Unlike the buttons before it, this one leaves AutoToolTip at its default and sets
            // ToolTipText, so it shows a tooltip once visible.
            activeContentFactory.Alignment = ToolStripItemAlignment.Right;
            activeContentFactory.DisplayStyle = ToolStripItemDisplayStyle.Image;
            activeContentFactory.Image = null;
            activeContentFactory.ImageTransparentColor = GetImageKeyColor();
            activeContentFactory.Name = DecodeString(203542);
            activeContentFactory.Size = new Size(23, 22);
            activeContentFactory.ToolTipText = DecodeString(6242);
            activeContentFactory.Visible = false;
            activeContentFactory.Click += new EventHandler(ToggleVisibilityHandler);
            WriteLog(DecodeString(203580));

            // The three 25×25 buttons are anchored top and right, so a wider form moves them with
            // its right edge instead of leaving them at x 828, 854 and 880. Laid side by side one
            // pixel apart, the last ends at 880 + 25 = 905, three pixels inside the 908-wide
            // panel.
            RightBadge.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            RightBadge.BackColor = GetPanelColor();
            RightBadge.ForeColor = GetPanelColor();
            RightBadge.Image = DefaultRenderer;
            RightBadge.Location = new Point(828, 0);
            RightBadge.Name = DecodeString(170882);
            RightBadge.Size = new Size(25, 25);
            RightBadge.TabIndex = 9;
            // UseVisualStyleBackColor false lets the BackColor from GetPanelColor actually paint;
            // RightControl and LeftBadge keep true and draw the visual-style background instead.
            RightBadge.UseVisualStyleBackColor = false;
            RightBadge.Click += new EventHandler(OnMinimizeWindow);

            RightControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            RightControl.Image = ActivateTag;
            RightControl.Location = new Point(854, 0);
            RightControl.Name = DecodeString(7848);
            RightControl.Size = new Size(25, 25);
            RightControl.TabIndex = 8;
            RightControl.UseVisualStyleBackColor = true;
            RightControl.Click += new EventHandler(OnResetLayout);

            LeftBadge.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            LeftBadge.Image = DefaultPen;
            LeftBadge.Location = new Point(880, 0);
            LeftBadge.Name = DecodeString(7822);
            LeftBadge.Size = new Size(25, 25);
            LeftBadge.TabIndex = 7;
            LeftBadge.UseVisualStyleBackColor = true;
            LeftBadge.Click += new EventHandler(OnRefreshRequested);
            WriteLog(DecodeString(203706));

            // Zero padding and a hidden grip; it takes no Dock here, so it keeps the ToolStrip
            // default of top docking. Its 26 items fall into groups split by five separators, and
            // the order in this list, not the order of construction, decides where each appears.
            BottomToolStrip.Padding = new Padding(0);
            BottomToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            BottomToolStrip.Items.AddRange(new ToolStripItem[] {
                HelpButton,
                SettingsButton,
                ExportButton,
                ZoomInButton,
                cachedSlot120,
                FitWidthButton,
                ActualSizeButton,
                FitPageButton,
                RotateLeftButton,
                cachedSlot121,
                FlipButton,
                PrintButton,
                SaveButton,
                OpenButton,
                cachedSlot118,
                CachedSlot74,
                CachedSlot79,
                cachedSlot122,
                CommentButton,
                cachedSlot102,
                NextButton,
                PreviousButton,
                CachedSlot85,
                CachedSlot82,
                LastButton,
                ShowLabelsButton});
            BottomToolStrip.Location = new Point(0, 25);
            BottomToolStrip.Name = DecodeString(116106);
            BottomToolStrip.Size = new Size(908, 27);
            BottomToolStrip.TabIndex = 6;
            BottomToolStrip.Text = DecodeString(116106);
            // ItemClicked fires for any item in the strip, so OnToolbarItemClicked is the shared
            // entry point for its buttons; PrintButton alone also has its own Click handler,
            // OnNoOp.
            BottomToolStrip.ItemClicked += new ToolStripItemClickedEventHandler(OnToolbarItemClicked);
            BottomToolStrip.MouseDown += new MouseEventHandler(ToolStripMouseDown);
            BottomToolStrip.MouseMove += new MouseEventHandler(HandleCapturedMouseUp);
            BottomToolStrip.MouseUp += new MouseEventHandler(HandleMouseClick);
            WriteLog(DecodeString(203800));

            // HelpButton, SettingsButton, ExportButton and CommentButton are 28×24 with the
            // default margin; the other image buttons in the strip are 28×25 with a one-pixel
            // margin. Padding(4, 4, 4, 0) gives four pixels left, top and right and none at the
            // bottom.
            HelpButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            HelpButton.ImageTransparentColor = GetImageKeyColor();
            HelpButton.Name = DecodeString(203892);
            HelpButton.Padding = new Padding(4, 4, 4, 0);
            HelpButton.Size = new Size(28, 24);
            HelpButton.Text = DecodeString(203892);
            HelpButton.ToolTipText = DecodeString(5020);

            SettingsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            SettingsButton.ImageTransparentColor = GetImageKeyColor();
            SettingsButton.Name = DecodeString(203934);
            SettingsButton.Padding = new Padding(4, 4, 4, 0);
            SettingsButton.Size = new Size(28, 24);
            SettingsButton.Text = DecodeString(203934);
            SettingsButton.ToolTipText = DecodeString(5060);

            ExportButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ExportButton.ImageTransparentColor = GetImageKeyColor();
            ExportButton.Name = DecodeString(203976);
            ExportButton.Padding = new Padding(4, 4, 4, 0);
            ExportButton.Size = new Size(28, 24);
            ExportButton.Text = DecodeString(203976);
            ExportButton.ToolTipText = DecodeString(5102);

            ShareButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ShareButton.ImageTransparentColor = GetImageKeyColor();
            ShareButton.Name = DecodeString(204022);
            ShareButton.Padding = new Padding(4, 4, 4, 0);
            ShareButton.Size = new Size(28, 24);
            ShareButton.Text = DecodeString(204022);
            ShareButton.ToolTipText = DecodeString(4610);

            ShowGridButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ShowGridButton.ImageTransparentColor = GetImageKeyColor();
            ShowGridButton.Name = DecodeString(204064);
            ShowGridButton.Padding = new Padding(4, 4, 4, 0);
            ShowGridButton.Size = new Size(28, 24);
            ShowGridButton.Text = DecodeString(204064);
            ShowGridButton.ToolTipText = DecodeString(5146);

            SizeHost.DisplayStyle = ToolStripItemDisplayStyle.Text;
            SizeHost.Enabled = false;
            SizeHost.Name = DecodeString(204116);
            SizeHost.Padding = new Padding(4, 4, 4, 0);
            SizeHost.Size = new Size(51, 24);
            SizeHost.Text = DecodeString(204172);
            SizeHost.ToolTipText = DecodeString(5196);

            // Each separator is 6 pixels wide and 27 high, the full height of BottomToolStrip.
            cachedSlot120.Name = DecodeString(121698);
            cachedSlot120.Size = new Size(6, 27);

            // ZoomInButton takes its ForeColor from GetAccentColor and its transparent colour from
            // GetTransparentColor rather than GetImageKeyColor; CachedSlot85 is the only other
            // button using GetTransparentColor. ImageIndex selects from the ImageList of the
            // owning strip, so these indices stay blank while that strip has no list, and
            // inserting an image into that list shifts every button indexed after it.
            ZoomInButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ZoomInButton.ForeColor = GetAccentColor();
            ZoomInButton.ImageTransparentColor = GetTransparentColor();
            ZoomInButton.Margin = new Padding(1);
            ZoomInButton.ImageIndex = 0;
            ZoomInButton.Name = DecodeString(204188);
            ZoomInButton.Padding = new Padding(4, 4, 4, 0);
            ZoomInButton.Size = new Size(28, 25);
            ZoomInButton.Text = DecodeString(204188);
            ZoomInButton.ToolTipText = DecodeString(5250);

            ZoomOutButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ZoomOutButton.ImageTransparentColor = GetImageKeyColor();
            ZoomOutButton.Margin = new Padding(1);
            ZoomOutButton.ImageIndex = 2;
            ZoomOutButton.Name = DecodeString(204230);
            ZoomOutButton.Padding = new Padding(4, 4, 4, 0);
            ZoomOutButton.Size = new Size(28, 25);
            ZoomOutButton.Text = DecodeString(204230);
            ZoomOutButton.ToolTipText = DecodeString(5276);

            // The four fit and rotate buttons draw nothing by themselves: DisplayStyle None and
            // ImageIndex -1 leave the item blank, and AutoSize false holds the 28×25 size, as
            // there is no image or text to measure. PaintButtonFrame is shared by all four, and
            // Tag holds the IconKind value, the one setting besides name and tooltip that differs
            // between them.
            FitWidthButton.AutoSize = false;
            FitWidthButton.DisplayStyle = ToolStripItemDisplayStyle.None;
            FitWidthButton.Margin = new Padding(1);
            FitWidthButton.ImageIndex = -1;
            FitWidthButton.Name = DecodeString(204276);
            FitWidthButton.Padding = new Padding(0);
            FitWidthButton.Size = new Size(28, 25);
            FitWidthButton.Tag = IconKind.FitWidth;
            FitWidthButton.Text = DecodeString(204276);
            FitWidthButton.ToolTipText = DecodeString(5304);
            FitWidthButton.Paint += new PaintEventHandler(PaintButtonFrame);

            ActualSizeButton.AutoSize = false;
            ActualSizeButton.DisplayStyle = ToolStripItemDisplayStyle.None;
            ActualSizeButton.Margin = new Padding(1);
            ActualSizeButton.ImageIndex = -1;
            ActualSizeButton.Name = DecodeString(204330);
            ActualSizeButton.Padding = new Padding(0);
            ActualSizeButton.Size = new Size(28, 25);
            ActualSizeButton.Tag = IconKind.ActualSize;
            ActualSizeButton.Text = DecodeString(204330);
            ActualSizeButton.ToolTipText = DecodeString(5330);
            ActualSizeButton.Paint += new PaintEventHandler(PaintButtonFrame);

            FitPageButton.AutoSize = false;
            FitPageButton.DisplayStyle = ToolStripItemDisplayStyle.None;
            FitPageButton.Margin = new Padding(1);
            FitPageButton.ImageIndex = -1;
            FitPageButton.Name = DecodeString(204376);
            FitPageButton.Padding = new Padding(0);
            FitPageButton.Size = new Size(28, 25);
            FitPageButton.Tag = IconKind.FitPage;
            FitPageButton.Text = DecodeString(204376);
            FitPageButton.ToolTipText = DecodeString(5358);
            FitPageButton.Paint += new PaintEventHandler(PaintButtonFrame);

            RotateLeftButton.AutoSize = false;
            RotateLeftButton.DisplayStyle = ToolStripItemDisplayStyle.None;
            RotateLeftButton.Margin = new Padding(1);
            RotateLeftButton.ImageIndex = -1;
            RotateLeftButton.Name = DecodeString(204438);
            RotateLeftButton.Padding = new Padding(0);
            RotateLeftButton.Size = new Size(28, 25);
            RotateLeftButton.Tag = IconKind.RotateLeft;
            RotateLeftButton.Text = DecodeString(204438);
            RotateLeftButton.ToolTipText = DecodeString(5392);
            RotateLeftButton.Paint += new PaintEventHandler(PaintButtonFrame);

            cachedSlot121.Name = DecodeString(204496);
            cachedSlot121.Size = new Size(6, 27);

            FlipButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            FlipButton.ImageTransparentColor = GetImageKeyColor();
            FlipButton.Margin = new Padding(1);
            FlipButton.ImageIndex = 6;
            FlipButton.Name = DecodeString(204538);
            FlipButton.Padding = new Padding(4, 4, 4, 0);
            FlipButton.Size = new Size(28, 25);
            FlipButton.Text = DecodeString(204538);
            FlipButton.ToolTipText = DecodeString(5422);

            PrintButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            PrintButton.ImageTransparentColor = GetImageKeyColor();
            PrintButton.Margin = new Padding(1);
            PrintButton.ImageIndex = 7;
            PrintButton.Name = DecodeString(204584);
            PrintButton.Padding = new Padding(4, 4, 4, 0);
            PrintButton.Size = new Size(28, 25);
            PrintButton.Text = DecodeString(204584);
            PrintButton.ToolTipText = DecodeString(5440);
            // PrintButton is the one item in the strip with a Click handler of its own;
            // OnToolbarItemClicked still receives its clicks through ItemClicked.
            PrintButton.Click += new EventHandler(OnNoOp);

            SaveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            SaveButton.ImageTransparentColor = GetImageKeyColor();
            SaveButton.Margin = new Padding(1);
            SaveButton.ImageIndex = 8;
            SaveButton.Name = DecodeString(204632);
            SaveButton.Padding = new Padding(4, 4, 4, 0);
            SaveButton.Size = new Size(28, 25);
            // Name and Text come from different string numbers here, unlike most buttons in the
            // strip.
            SaveButton.Text = DecodeString(204690);
            SaveButton.ToolTipText = DecodeString(5460);

            OpenButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            OpenButton.ImageTransparentColor = GetImageKeyColor();
            OpenButton.Margin = new Padding(1);
            OpenButton.ImageIndex = 9;
            OpenButton.Name = DecodeString(204740);
            OpenButton.Padding = new Padding(4, 4, 4, 0);
            OpenButton.Size = new Size(28, 25);
            OpenButton.Text = DecodeString(204740);
            OpenButton.ToolTipText = DecodeString(5482);

            cachedSlot118.Name = DecodeString(116936);
            cachedSlot118.Size = new Size(6, 27);

            CachedSlot74.DisplayStyle = ToolStripItemDisplayStyle.Image;
            CachedSlot74.ImageTransparentColor = GetImageKeyColor();
            CachedSlot74.Margin = new Padding(1);
            CachedSlot74.ImageIndex = 4;
            CachedSlot74.Name = DecodeString(204796);
            CachedSlot74.Padding = new Padding(4, 4, 4, 0);
            CachedSlot74.Size = new Size(28, 25);
            CachedSlot74.Text = DecodeString(204796);
            CachedSlot74.ToolTipText = DecodeString(5512);

            CachedSlot79.DisplayStyle = ToolStripItemDisplayStyle.Image;
            CachedSlot79.ImageTransparentColor = GetImageKeyColor();
            CachedSlot79.Margin = new Padding(1);
            CachedSlot79.ImageIndex = 10;
            CachedSlot79.Name = DecodeString(204854);
            CachedSlot79.Padding = new Padding(4, 4, 4, 0);
            CachedSlot79.Size = new Size(28, 25);
            CachedSlot79.Text = DecodeString(204854);
            CachedSlot79.ToolTipText = DecodeString(5572);

            cachedSlot122.Name = DecodeString(204896);
            cachedSlot122.Size = new Size(6, 27);

            // NextButton through ShowLabelsButton all start hidden and take AccessibleName from
            // the same number as their Name; ShowLabelsButton is also disabled, so it stays inert
            // even once shown.
            NextButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            NextButton.ImageTransparentColor = GetImageKeyColor();
            NextButton.Margin = new Padding(1);
            NextButton.ImageIndex = 12;
            NextButton.Name = DecodeString(204938);
            NextButton.AccessibleName = DecodeString(204938);
            NextButton.Padding = new Padding(4, 4, 4, 0);
            NextButton.Size = new Size(28, 25);
            NextButton.Text = DecodeString(204938);
            NextButton.ToolTipText = DecodeString(5594);
            NextButton.Visible = false;

            PreviousButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            PreviousButton.ImageTransparentColor = GetImageKeyColor();
            PreviousButton.Margin = new Padding(1);
            PreviousButton.ImageIndex = 13;
            PreviousButton.Name = DecodeString(204982);
            PreviousButton.AccessibleName = DecodeString(204982);
            PreviousButton.Padding = new Padding(4, 4, 4, 0);
            PreviousButton.Size = new Size(28, 25);
            PreviousButton.Text = DecodeString(204982);
            PreviousButton.ToolTipText = DecodeString(5634);
            PreviousButton.Visible = false;

            SearchButton.AutoToolTip = false;
            SearchButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            SearchButton.Image = null;
            SearchButton.ImageTransparentColor = GetImageKeyColor();
            SearchButton.Name = DecodeString(205024);
            SearchButton.Size = new Size(23, 24);
            SearchButton.Text = DecodeString(205084);
            SearchButton.ToolTipText = DecodeString(4504);

            CachedSlot85.DisplayStyle = ToolStripItemDisplayStyle.Image;
            CachedSlot85.Image = null;
            CachedSlot85.ImageTransparentColor = GetTransparentColor();
            CachedSlot85.Margin = new Padding(1);
            CachedSlot85.ImageIndex = 14;
            CachedSlot85.Name = DecodeString(205122);
            CachedSlot85.AccessibleName = DecodeString(205122);
            CachedSlot85.Padding = new Padding(4, 4, 4, 0);
            CachedSlot85.Size = new Size(28, 25);
            CachedSlot85.Text = DecodeString(205122);
            CachedSlot85.ToolTipText = DecodeString(5692);
            CachedSlot85.Visible = false;

            CachedSlot82.DisplayStyle = ToolStripItemDisplayStyle.Image;
            CachedSlot82.ImageTransparentColor = GetImageKeyColor();
            CachedSlot82.Margin = new Padding(1);
            CachedSlot82.ImageIndex = 15;
            CachedSlot82.Name = DecodeString(205164);
            CachedSlot82.AccessibleName = DecodeString(205164);
            CachedSlot82.Padding = new Padding(4, 4, 4, 0);
            CachedSlot82.Size = new Size(28, 25);
            CachedSlot82.Text = DecodeString(205164);
            CachedSlot82.ToolTipText = DecodeString(5810);
            CachedSlot82.Visible = false;

            LastButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            LastButton.ImageTransparentColor = GetImageKeyColor();
            LastButton.Margin = new Padding(1);
            LastButton.ImageIndex = 16;
            LastButton.Name = DecodeString(205206);
            LastButton.AccessibleName = DecodeString(205206);
            LastButton.Padding = new Padding(4, 4, 4, 0);
            LastButton.Size = new Size(28, 25);
            LastButton.Text = DecodeString(205206);
            LastButton.ToolTipText = DecodeString(5862);
            LastButton.Visible = false;

            ShowLabelsButton.Enabled = false;
            ShowLabelsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ShowLabelsButton.ImageTransparentColor = GetImageKeyColor();
            ShowLabelsButton.Margin = new Padding(1);
            ShowLabelsButton.ImageIndex = 17;
            ShowLabelsButton.Name = DecodeString(205250);
            ShowLabelsButton.AccessibleName = DecodeString(205250);
            ShowLabelsButton.Padding = new Padding(4, 4, 4, 0);
            ShowLabelsButton.Size = new Size(28, 25);
            ShowLabelsButton.Text = DecodeString(205250);
            ShowLabelsButton.ToolTipText = DecodeString(205296);
            ShowLabelsButton.Visible = false;

            CommentButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            CommentButton.ImageTransparentColor = GetImageKeyColor();
            CommentButton.Name = DecodeString(205330);
            CommentButton.Padding = new Padding(4, 4, 4, 0);
            CommentButton.Size = new Size(28, 24);
            CommentButton.Text = DecodeString(205330);
            CommentButton.ToolTipText = DecodeString(5898);

            // This separator starts hidden like the buttons after it, so no trailing divider shows
            // next to CommentButton while that group is hidden.
            cachedSlot102.Name = DecodeString(205378);
            cachedSlot102.Size = new Size(6, 27);
            cachedSlot102.Visible = false;

            // Menu images are scaled to 24×24, the same size ContentHost and the context menu use.
            ContentPanel.ImageScalingSize = new Size(24, 24);
            // The two 66-pixel menus (auto-save and channel extraction) stand between the first
            // menu and the second, in the order their sections follow below.
            ContentPanel.Items.AddRange(new ToolStripItem[] {
                cachedSlot32,
                cachedSlot52,
                cachedSlot57,
                cachedSlot33,
                cachedSlot36,
                cachedSlot37});
            ContentPanel.Location = new Point(0, 0);
            ContentPanel.Name = DecodeString(205450);
            ContentPanel.RightToLeft = RightToLeft.No;
            ContentPanel.Size = new Size(908, 25);
            ContentPanel.TabIndex = 5;
            ContentPanel.Text = DecodeString(205450);
            ContentPanel.MouseDown += new MouseEventHandler(MenuMouseDown);

            // All six items in the first menu carry shortcut keys, and menu shortcuts fire while
            // the menu is closed as long as the form is active. Across the menus the keys are all
            // distinct: Ctrl+O, R, S, W, E and Alt+F4 here; Ctrl+H, N, T, J, F9 and F11 in the
            // View menu.
            cachedSlot32.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot41,
                CachedSlot42,
                cachedSlot43,
                cachedSlot44,
                cachedSlot45,
                cachedSlot46});
            cachedSlot32.Name = DecodeString(205474);
            cachedSlot32.Size = new Size(39, 21);
            cachedSlot32.Text = DecodeString(4258);

            cachedSlot41.Name = DecodeString(205520);
            cachedSlot41.ShortcutKeys = Keys.Control | Keys.O;
            cachedSlot41.Size = new Size(170, 22);
            cachedSlot41.Text = DecodeString(4270);
            cachedSlot41.Click += new EventHandler(RefreshDocuments);

            CachedSlot42.Name = DecodeString(205568);
            CachedSlot42.ShortcutKeys = Keys.Control | Keys.R;
            CachedSlot42.Size = new Size(170, 22);
            CachedSlot42.Text = DecodeString(4282);
            CachedSlot42.Click += new EventHandler(OnShowToolbar);

            cachedSlot43.Name = DecodeString(205618);
            cachedSlot43.ShortcutKeys = Keys.Control | Keys.S;
            cachedSlot43.Size = new Size(170, 22);
            cachedSlot43.Text = DecodeString(4298);
            cachedSlot43.Click += new EventHandler(OnSaveAll);

            cachedSlot44.Name = DecodeString(205664);
            cachedSlot44.ShortcutKeys = Keys.Control | Keys.W;
            cachedSlot44.Size = new Size(170, 22);
            cachedSlot44.Text = DecodeString(4310);
            cachedSlot44.Click += new EventHandler(OnActivateDocument);

            cachedSlot45.Name = DecodeString(205716);
            cachedSlot45.ShortcutKeys = Keys.Control | Keys.E;
            cachedSlot45.Size = new Size(170, 22);
            cachedSlot45.Text = DecodeString(4324);
            cachedSlot45.Click += new EventHandler(CloseAllDocuments);

            cachedSlot46.Name = DecodeString(205770);
            cachedSlot46.ShortcutKeys = Keys.Alt | Keys.F4;
            cachedSlot46.Size = new Size(170, 22);
            cachedSlot46.Text = DecodeString(4346);
            cachedSlot46.Click += new EventHandler(OnRelayout);

            // cachedSlot52 holds a single 276-pixel entry, cachedSlot56, whose click runs
            // OnToggleAutoSave.
            cachedSlot52.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot56});
            cachedSlot52.Name = DecodeString(205816);
            cachedSlot52.Size = new Size(66, 21);
            cachedSlot52.Text = DecodeString(205868);

            // cachedSlot53 is set up next to cachedSlot52 but is listed in the drop-down of
            // cachedSlot37, the last top-level menu, second after cachedSlot38; its two 180-pixel
            // sub-items run OnOpenHelp and OnOpenAbout.
            cachedSlot53.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot54,
                cachedSlot55});
            cachedSlot53.Name = DecodeString(205886);
            cachedSlot53.Size = new Size(276, 22);
            cachedSlot53.Text = DecodeString(4358);

            cachedSlot54.Name = DecodeString(205940);
            cachedSlot54.Size = new Size(180, 22);
            cachedSlot54.Text = DecodeString(3094);
            cachedSlot54.Click += new EventHandler(OnOpenHelp);

            cachedSlot55.Name = DecodeString(206008);
            cachedSlot55.Size = new Size(180, 22);
            cachedSlot55.Text = DecodeString(4378);
            cachedSlot55.Click += new EventHandler(OnOpenAbout);

            cachedSlot56.Name = DecodeString(206076);
            cachedSlot56.Size = new Size(276, 22);
            cachedSlot56.Text = DecodeString(206164);
            cachedSlot56.Click += new EventHandler(OnToggleAutoSave);

            // Six entries share one width of 111 pixels, and each has its own OnExtract handler,
            // one per channel.
            cachedSlot57.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot58,
                cachedSlot59,
                cachedSlot60,
                cachedSlot61,
                cachedSlot62,
                cachedSlot63});
            cachedSlot57.Name = DecodeString(206228);
            cachedSlot57.Size = new Size(66, 21);
            cachedSlot57.Text = DecodeString(4422);

            cachedSlot58.Name = DecodeString(206280);
            cachedSlot58.Size = new Size(111, 22);
            cachedSlot58.Text = DecodeString(4440);
            cachedSlot58.Click += new EventHandler(OnExtractBlueChannel);

            cachedSlot59.Name = DecodeString(206324);
            cachedSlot59.Size = new Size(111, 22);
            cachedSlot59.Text = DecodeString(4450);
            cachedSlot59.Click += new EventHandler(OnExtractGreenChannel);

            cachedSlot60.Name = DecodeString(206372);
            cachedSlot60.Size = new Size(111, 22);
            cachedSlot60.Text = DecodeString(4464);
            cachedSlot60.Click += new EventHandler(OnExtractRedChannel);

            cachedSlot61.Name = DecodeString(206418);
            cachedSlot61.Size = new Size(111, 22);
            cachedSlot61.Text = DecodeString(177008);
            cachedSlot61.Click += new EventHandler(OnExtractLuma);

            cachedSlot62.Name = DecodeString(206458);
            cachedSlot62.Size = new Size(111, 22);
            cachedSlot62.Text = DecodeString(206500);
            cachedSlot62.Click += new EventHandler(OnExtractChromaBlue);

            cachedSlot63.Name = DecodeString(206508);
            cachedSlot63.Size = new Size(111, 22);
            cachedSlot63.Text = DecodeString(206550);
            cachedSlot63.Click += new EventHandler(OnExtractChromaRed);

            // DropDownOpening fires each time the drop-down is about to show, so OnRefreshClicked
            // gets to update its two entries on every opening, not only once at startup.
            cachedSlot33.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot34,
                authorLabel});
            cachedSlot33.Name = DecodeString(206558);
            cachedSlot33.Size = new Size(42, 21);
            cachedSlot33.Text = DecodeString(4476);
            cachedSlot33.DropDownOpening += new EventHandler(OnRefreshClicked);

            cachedSlot34.Image = null;
            cachedSlot34.Name = DecodeString(206604);
            cachedSlot34.Size = new Size(145, 22);
            cachedSlot34.Text = DecodeString(4488);
            cachedSlot34.Click += new EventHandler(OnDocumentChanged2);

            authorLabel.Image = null;
            authorLabel.Name = DecodeString(206654);
            authorLabel.Size = new Size(145, 22);
            authorLabel.Text = DecodeString(4504);
            authorLabel.Click += new EventHandler(OnClearHistory);

            // The property grid (Ctrl+T), centre image (F9) and file details items stand in the
            // View menu in the order their sections follow below; outside a menu their shortcut
            // keys would not work.
            cachedSlot36.DropDownItems.AddRange(new ToolStripItem[] {
                autoHideToggle,
                ToolbarHost,
                cachedSlot49,
                VisibilityHost,
                cachedSlot51,
                cachedSlot65,
                cachedSlot112,
                cachedSlot93,
                cachedSlot113,
                cachedSlot90,
                blockLabel,
                cachedSlot114,
                cachedSlot91,
                cachedSlot92,
                cachedSlot116,
                cachedSlot111,
                cachedSlot117,
                cachedSlot119,
                cachedSlot94});
            cachedSlot36.Name = DecodeString(206718);
            cachedSlot36.Size = new Size(67, 21);
            cachedSlot36.Text = DecodeString(4524);
            // DropDownOpening runs OnSaveClicked whenever the drop-down is about to show, while
            // Click runs UpdateMenuChecks when the header itself is clicked.
            cachedSlot36.DropDownOpening += new EventHandler(OnSaveClicked);
            cachedSlot36.Click += new EventHandler(UpdateMenuChecks);

            // Ctrl+H runs OnToggleRuler; ShortcutKeys is set on the item itself, and the item
            // belongs to the View drop-down above.
            autoHideToggle.Name = DecodeString(206764);
            autoHideToggle.ShortcutKeys = Keys.Control | Keys.H;
            autoHideToggle.Size = new Size(227, 22);
            autoHideToggle.Text = DecodeString(4540);
            autoHideToggle.Click += new EventHandler(OnToggleRuler);

            ToolbarHost.Name = DecodeString(206820);
            ToolbarHost.ShortcutKeys = Keys.Control | Keys.N;
            ToolbarHost.Size = new Size(227, 22);
            ToolbarHost.Text = DecodeString(4562);
            ToolbarHost.Click += new EventHandler(OnToggleStatusBar);

            cachedSlot49.Name = DecodeString(206876);
            cachedSlot49.ShortcutKeys = Keys.Control | Keys.T;
            cachedSlot49.Size = new Size(227, 22);
            cachedSlot49.Text = DecodeString(206934);
            cachedSlot49.Click += new EventHandler(OnToggleGrid);

            VisibilityHost.Name = DecodeString(206958);
            VisibilityHost.ShortcutKeys = Keys.Control | Keys.J;
            VisibilityHost.Size = new Size(227, 22);
            VisibilityHost.Text = DecodeString(4584);
            VisibilityHost.Click += new EventHandler(OnToggleLineNumbers);

            cachedSlot51.Name = DecodeString(207018);
            cachedSlot51.ShortcutKeys = Keys.F9;
            cachedSlot51.Size = new Size(227, 22);
            cachedSlot51.Text = DecodeString(115368);
            cachedSlot51.Click += new EventHandler(OnCloseActive);

            cachedSlot65.Name = DecodeString(207068);
            cachedSlot65.Size = new Size(227, 22);
            cachedSlot65.Text = DecodeString(4610);
            cachedSlot65.Click += new EventHandler(OnToggleSpellCheck);

            // The two separators in this menu differ in height, 8 pixels here and 6 for
            // cachedSlot117; both are 224 wide against the 227-pixel entries.
            cachedSlot112.Name = DecodeString(119850);
            cachedSlot112.Size = new Size(224, 8);

            // The layout entries run from cachedSlot93 to cachedSlot111, between the two
            // separators; in the list blockLabel comes before cachedSlot114, the reverse of the
            // order they are set up here. cachedSlot93 shares its caption number with bottomLabel
            // in BottomControl.
            cachedSlot93.Name = DecodeString(207130);
            cachedSlot93.Size = new Size(227, 22);
            cachedSlot93.Text = DecodeString(203454);
            cachedSlot93.Click += new EventHandler(ResetLayout);

            cachedSlot113.Name = DecodeString(207160);
            cachedSlot113.Size = new Size(227, 22);
            cachedSlot113.Text = DecodeString(207202);
            cachedSlot113.Click += new EventHandler(ApplyRearrangeLayout);

            cachedSlot90.Name = DecodeString(207236);
            cachedSlot90.Size = new Size(227, 22);
            cachedSlot90.Text = DecodeString(207274);
            cachedSlot90.Click += new EventHandler(StackContents);

            cachedSlot114.Name = DecodeString(207304);
            cachedSlot114.Size = new Size(227, 22);
            cachedSlot114.Text = DecodeString(207350);
            cachedSlot114.Click += new EventHandler(ApplySplitLayout);

            blockLabel.Name = DecodeString(207384);
            blockLabel.Size = new Size(227, 22);
            blockLabel.Text = DecodeString(207426);
            blockLabel.Click += new EventHandler(ApplyStackLayout);

            cachedSlot91.Name = DecodeString(207456);
            cachedSlot91.Size = new Size(227, 22);
            cachedSlot91.Text = DecodeString(207496);
            cachedSlot91.Click += new EventHandler(ApplyReorderLayout);

            cachedSlot92.Name = DecodeString(207524);
            cachedSlot92.Size = new Size(227, 22);
            cachedSlot92.Text = DecodeString(207548);
            cachedSlot92.Click += new EventHandler(ApplyGridLayout);

            // Its caption number is the one used by cachedSlot147 in BottomControl's drop-down,
            // whose click runs HandleDetailChanged instead of ApplyFullLayout.
            cachedSlot116.Name = DecodeString(207560);
            cachedSlot116.Size = new Size(227, 22);
            cachedSlot116.Text = DecodeString(202904);
            cachedSlot116.Click += new EventHandler(ApplyFullLayout);

            cachedSlot111.Name = DecodeString(207582);
            cachedSlot111.Size = new Size(227, 22);
            // The caption number is shared with the hidden button cachedSlot133, which runs
            // HandleSelectionChanged instead of ArrangeContents.
            cachedSlot111.Text = DecodeString(4848);
            cachedSlot111.Click += new EventHandler(ArrangeContents);

            cachedSlot117.Name = DecodeString(116322);
            cachedSlot117.Size = new Size(224, 6);

            cachedSlot119.Name = DecodeString(207608);
            cachedSlot119.Size = new Size(227, 22);
            cachedSlot119.Text = DecodeString(4868);
            // ToggleVisibility is a separate method from ToggleVisibilityHandler, which
            // activeContentFactory uses.
            cachedSlot119.Click += new EventHandler(ToggleVisibility);

            cachedSlot94.Name = DecodeString(207646);
            cachedSlot94.ShortcutKeys = Keys.F11;
            cachedSlot94.Size = new Size(227, 22);
            cachedSlot94.Text = DecodeString(4906);
            cachedSlot94.Click += new EventHandler(ToggleFullScreen);

            // The last top-level menu lists cachedSlot38, the cachedSlot53 submenu, cachedSlot39
            // and cachedSlot40, and three of them run SaveLayoutToXml, SaveLayoutToBinary and
            // SaveLayoutToRegistry.
            cachedSlot37.DropDownItems.AddRange(new ToolStripItem[] {
                cachedSlot38,
                cachedSlot53,
                cachedSlot39,
                cachedSlot40});
            cachedSlot37.Name = DecodeString(207704);
            cachedSlot37.Size = new Size(44, 21);
            cachedSlot37.Text = DecodeString(4932);
            WriteLog(DecodeString(207750));

            cachedSlot38.Name = DecodeString(207824);
            cachedSlot38.Size = new Size(160, 22);
            cachedSlot38.Text = DecodeString(4944);
            cachedSlot38.Click += new EventHandler(SaveLayoutToXml);

            cachedSlot39.Name = DecodeString(207880);
            cachedSlot39.Size = new Size(160, 22);
            cachedSlot39.Text = DecodeString(4966);
            cachedSlot39.Click += new EventHandler(SaveLayoutToBinary);

            cachedSlot40.Name = DecodeString(207944);
            cachedSlot40.Size = new Size(160, 22);
            cachedSlot40.Text = DecodeString(4984);
            cachedSlot40.Click += new EventHandler(SaveLayoutToRegistry);

            // A StatusStrip docks at the bottom by default; Dock None keeps it out of the docking
            // pass that sized dockPanel, so it sits hidden at 17×22 at (193, 249) inside
            // layoutPanel until code shows it.
            ContentHost.Dock = DockStyle.None;
            ContentHost.ImageScalingSize = new Size(24, 24);
            // The items alternate: each of cachedSlot11 to cachedSlot16 is followed by one of
            // cachedSlot17 to cachedSlot22, and cachedSlot23 and CachedSlot24 trail at the end.
            ContentHost.Items.AddRange(new ToolStripItem[] {
                cachedSlot11,
                cachedSlot17,
                cachedSlot12,
                cachedSlot18,
                cachedSlot13,
                cachedSlot19,
                cachedSlot14,
                cachedSlot20,
                cachedSlot15,
                cachedSlot21,
                cachedSlot16,
                cachedSlot22,
                cachedSlot23,
                CachedSlot24});
            ContentHost.Location = new Point(193, 249);
            ContentHost.Name = DecodeString(208012);
            ContentHost.Size = new Size(17, 22);
            ContentHost.TabIndex = 5;
            ContentHost.Text = DecodeString(208012);
            ContentHost.Visible = false;
            WriteLog(DecodeString(208040));

            // The value labels start at zero width and grow with their text. The separator labels
            // between them are 11 pixels wide, coloured by GetSeparatorColor, share text number
            // 157970, and all start hidden.
            cachedSlot11.Name = DecodeString(208144);
            cachedSlot11.Size = new Size(0, 17);

            cachedSlot17.ForeColor = GetSeparatorColor();
            cachedSlot17.Name = DecodeString(208166);
            cachedSlot17.Size = new Size(11, 17);
            cachedSlot17.Text = DecodeString(157970);
            cachedSlot17.Visible = false;

            cachedSlot12.Name = DecodeString(208206);
            cachedSlot12.Size = new Size(0, 17);

            cachedSlot18.ForeColor = GetSeparatorColor();
            cachedSlot18.Name = DecodeString(208230);
            cachedSlot18.Size = new Size(11, 17);
            cachedSlot18.Text = DecodeString(157970);
            cachedSlot18.Visible = false;

            cachedSlot13.Name = DecodeString(208272);
            cachedSlot13.Size = new Size(0, 17);

            cachedSlot19.ForeColor = GetSeparatorColor();
            cachedSlot19.Name = DecodeString(208304);
            cachedSlot19.Size = new Size(11, 17);
            cachedSlot19.Text = DecodeString(157970);
            cachedSlot19.Visible = false;

            cachedSlot14.Name = DecodeString(208346);
            cachedSlot14.Size = new Size(0, 17);

            cachedSlot20.ForeColor = GetSeparatorColor();
            cachedSlot20.Name = DecodeString(208368);
            cachedSlot20.Size = new Size(11, 17);
            cachedSlot20.Text = DecodeString(157970);
            cachedSlot20.Visible = false;

            cachedSlot15.Name = DecodeString(208410);
            cachedSlot15.Size = new Size(0, 17);

            cachedSlot21.ForeColor = GetSeparatorColor();
            cachedSlot21.Name = DecodeString(208432);
            cachedSlot21.Size = new Size(11, 17);
            cachedSlot21.Text = DecodeString(157970);
            cachedSlot21.Visible = false;

            cachedSlot16.Name = DecodeString(208474);
            cachedSlot16.Size = new Size(0, 17);

            cachedSlot22.ForeColor = GetSeparatorColor();
            cachedSlot22.Name = DecodeString(208500);
            cachedSlot22.Size = new Size(11, 17);
            cachedSlot22.Text = DecodeString(157970);
            cachedSlot22.Visible = false;

            // The two trailing labels start at zero width and hidden, unlike the value labels
            // before them.
            cachedSlot23.Name = DecodeString(208542);
            cachedSlot23.Size = new Size(0, 17);
            cachedSlot23.Visible = false;

            CachedSlot24.Name = DecodeString(208570);
            CachedSlot24.Size = new Size(0, 17);
            CachedSlot24.Visible = false;

            // Both dialogs get their filter through SetDialogFilter, passing the dialog and a
            // decoded string, rather than by assigning Filter here.
            SetDialogFilter(cachedSlot8, DecodeString(208622));
            cachedSlot8.Title = DecodeString(6372);

            SetDialogFilter(ImageWriter, DecodeString(208884));
            // FilterIndex counts from 1, so 2 preselects the second description and pattern pair
            // of the save dialog's filter.
            ImageWriter.FilterIndex = 2;
            ImageWriter.InitialDirectory = DecodeString(209030);
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so picking a folder in it does not shift relative paths used elsewhere.
            ImageWriter.RestoreDirectory = true;
            ImageWriter.Title = DecodeString(6396);

            cachedSlot154.Location = new Point(0, 0);
            cachedSlot154.Name = DecodeString(115908);
            cachedSlot154.Orientation = Orientation.Horizontal;
            cachedSlot154.RowMargin = new Padding(3, 0, 0, 0);
            cachedSlot154.Size = new Size(0, 0);

            cachedSlot155.Location = new Point(0, 0);
            cachedSlot155.Name = DecodeString(115952);
            cachedSlot155.Orientation = Orientation.Horizontal;
            cachedSlot155.RowMargin = new Padding(3, 0, 0, 0);
            cachedSlot155.Size = new Size(0, 0);

            cachedSlot156.Location = new Point(0, 0);
            cachedSlot156.Name = DecodeString(115990);
            cachedSlot156.Orientation = Orientation.Horizontal;
            cachedSlot156.RowMargin = new Padding(3, 0, 0, 0);
            cachedSlot156.Size = new Size(0, 0);

            cachedSlot157.Location = new Point(0, 0);
            cachedSlot157.Name = DecodeString(116032);
            cachedSlot157.Orientation = Orientation.Horizontal;
            cachedSlot157.RowMargin = new Padding(3, 0, 0, 0);
            cachedSlot157.Size = new Size(0, 0);

            cachedSlot158.Size = new Size(150, 175);

            // All four side panels of the ToolStripContainer are hidden, so it adds no tool strip
            // areas and its ContentPanel, which holds auxiliaryControl, gets the full 908×495.
            activeContent3.BottomToolStripPanelVisible = false;
            activeContent3.ContentPanel.AutoScroll = true;
            activeContent3.ContentPanel.Controls.Add(auxiliaryControl);
            activeContent3.ContentPanel.Size = new Size(908, 495);
            activeContent3.Dock = DockStyle.Fill;
            activeContent3.LeftToolStripPanelVisible = false;
            activeContent3.Location = new Point(0, 0);
            activeContent3.Name = DecodeString(117140);
            activeContent3.RightToolStripPanelVisible = false;
            activeContent3.Size = new Size(908, 495);
            activeContent3.TabIndex = 4;
            activeContent3.Text = DecodeString(117140);
            activeContent3.TopToolStripPanelVisible = false;

            cachedSlot28.DefaultRenderer = null;

            cachedSlot64.ImageScalingSize = new Size(24, 24);
            cachedSlot64.Name = DecodeString(209040);
            cachedSlot64.Size = new Size(61, 4);

            // 16×16 images at 8-bit depth; pixels in the GetTransparentColor colour draw as
            // transparent, the same key ZoomInButton and CachedSlot85 use.
            cachedSlot68.ColorDepth = ColorDepth.Depth8Bit;
            cachedSlot68.ImageSize = new Size(16, 16);
            cachedSlot68.TransparentColor = GetTransparentColor();
            WriteLog(DecodeString(209078));

            this.AllowDrop = true;
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = GetPanelColor();
            this.ClientSize = new Size(908, 495);
            // ControlBox false removes the caption's system menu together with its minimize,
            // maximize and close buttons.
            this.ControlBox = false;
            this.Controls.Add(activeContent3);
            // Double buffering draws the form off-screen first, which keeps resizing and
            // repainting from flickering.
            this.DoubleBuffered = true;
            this.ForeColor = GetPanelColor();
            // base is needed because the class's own HelpButton field, the ToolStripButton created
            // above, hides Form.HelpButton; writing HelpButton alone here would not reach the form
            // property.
            base.HelpButton = true;
            this.Icon = LoadIcon(GetIconResource());
            // KeyPreview lets the form's own key events run before those of the focused control.
            this.KeyPreview = true;
            this.MainMenuStrip = ContentPanel;
            this.Name = DecodeString(209200);
            // Closing carries CancelEventArgs, so SaveLayoutState can set Cancel to keep the form
            // open.
            this.Closing += new CancelEventHandler(SaveLayoutState);
            this.Load += new EventHandler(OnFormLoad);
            WriteLog(DecodeString(209220));

            // ResumeLayout(false) lifts each suspension without laying out at once; the
            // PerformLayout calls that follow then lay each strip and panel out a single time with
            // all properties in place. The form is resumed last, after its children.
            auxiliaryControl.ResumeLayout(false);
            layoutPanel.ResumeLayout(false);
            layoutPanel.PerformLayout();
            BottomControl.ResumeLayout(false);
            BottomControl.PerformLayout();
            BottomToolStrip.ResumeLayout(false);
            BottomToolStrip.PerformLayout();
            ContentPanel.ResumeLayout(false);
            ContentPanel.PerformLayout();
            ContentHost.ResumeLayout(false);
            ContentHost.PerformLayout();
            activeContent3.ContentPanel.ResumeLayout(false);
            activeContent3.ResumeLayout(false);
            activeContent3.PerformLayout();
            this.ResumeLayout(false);
            // Last marker, logged only once every suspended control has been resumed; if it is
            // missing from the log, an earlier step threw.
            WriteLog(DecodeString(209316));
        }
    }
}
