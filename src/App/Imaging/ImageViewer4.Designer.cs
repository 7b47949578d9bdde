namespace App.Imaging
{
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ImageViewer4 : Form
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildLayout2()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageViewer4));
            messageLabel = new ToolStripPanel();
            modeLabel = new ToolStripPanel();
            themeLabel = new ToolStripPanel();
            zoomLabel = new ToolStripPanel();
            pathLabel = new ToolStripContentPanel();
            previousButton = new SplitContainer();
            ScrollHost = new ScrollablePanels.FlickerFreePanel();
            footerStrip = new ToolStrip();
            widthLabel = new ToolStripButton();
            sizeLabel = new ToolStripButton();
            countLabel = new ToolStripButton();
            depthLabel = new ToolStripButton();
            rateLabel = new ToolStripLabel();
            noteLabel = new ToolStripSeparator();
            dimensionLabel = new ToolStripLabel();
            centerLabel = new ToolStripLabel();
            offsetLabel = new ToolStripButton();
            captionLabel = new ToolStripSeparator();
            ViewportControl = new ScrollablePanels.FlickerFreePanel();
            helpButton = new ToolStrip();
            newButton = new ToolStripButton();
            nameLabel = new ToolStripButton();
            hintLabel = new ToolStripButton();
            saveButton = new ToolStripButton();
            lengthLabel = new ToolStripLabel();
            authorLabel = new ToolStripSeparator();
            headerLabel = new ToolStripLabel();
            footerLabel = new ToolStripLabel();
            exitButton = new ToolStripButton();
            helpButton2 = new ToolStripButton();
            edgeLabel = new ToolStripButton();
            tipLabel = new ToolStripSeparator();
            contentHost = new ToolStripContainer();
            StartInitialization(previousButton);
            PauseLayout(GetPanel1(previousButton));
            PauseLayout(GetPanel2(previousButton));
            PauseLayout(previousButton);
            PauseLayout(footerStrip);
            PauseLayout(helpButton);
            PauseLayout(GetContentPanel(contentHost));
            PauseLayout(contentHost);
            PauseLayout(this);

            SetControlLocation(messageLabel, new Point(0, 0));
            SetControlName2(messageLabel, eha(115908));
            SetPanelOrientation(messageLabel, Orientation.Horizontal);
            SetPanelRowMargin(messageLabel, new Padding(3, 0, 0, 0));
            SetControlSize(messageLabel, new Size(0, 0));

            SetControlLocation(modeLabel, new Point(0, 0));
            SetControlName2(modeLabel, eha(115952));
            SetPanelOrientation(modeLabel, Orientation.Horizontal);
            SetPanelRowMargin(modeLabel, new Padding(3, 0, 0, 0));
            SetControlSize(modeLabel, new Size(0, 0));

            SetControlLocation(themeLabel, new Point(0, 0));
            SetControlName2(themeLabel, eha(115990));
            SetPanelOrientation(themeLabel, Orientation.Horizontal);
            SetPanelRowMargin(themeLabel, new Padding(3, 0, 0, 0));
            SetControlSize(themeLabel, new Size(0, 0));

            SetControlLocation(zoomLabel, new Point(0, 0));
            SetControlName2(zoomLabel, eha(116032));
            SetPanelOrientation(zoomLabel, Orientation.Horizontal);
            SetPanelRowMargin(zoomLabel, new Padding(3, 0, 0, 0));
            SetControlSize(zoomLabel, new Size(0, 0));

            SetAutoScroll(pathLabel, true);
            SetControlSize(pathLabel, new Size(813, 603));

            SetDock(previousButton, DockStyle.Fill);
            SetControlLocation(previousButton, new Point(0, 0));
            SetControlName2(previousButton, eha(116072));
            AddControl(GetControls(GetPanel1(previousButton)), footerStrip);
            AddControl(GetControls(GetPanel1(previousButton)), ScrollHost);
            AddMouseWheelHandler(GetPanel1(previousButton), new MouseEventHandler(OnMouseWheel));
            AddControl(GetControls(GetPanel2(previousButton)), helpButton);
            AddControl(GetControls(GetPanel2(previousButton)), ViewportControl);
            AddMouseWheelHandler(GetPanel2(previousButton), new MouseEventHandler(OnMouseWheel));
            SetControlSize(previousButton, new Size(831, 578));
            SetSplitterDistance(previousButton, 415);
            SetSplitterWidth(previousButton, 1);
            SetTabIndex(previousButton, 0);

            SetDock(ScrollHost, DockStyle.Fill);
            SetControlLocation(ScrollHost, new Point(0, 0));
            SetControlName2(ScrollHost, eha(119788));
            SetControlSize(ScrollHost, new Size(415, 578));
            SetTabIndex(ScrollHost, 0);
            AddScrollHandler(ScrollHost, new ScrollEventHandler(HandlePanelScroll));
            AddPaintHandler(ScrollHost, new PaintEventHandler(PaintImage));
            AddDoubleClickHandler(ScrollHost, new MouseEventHandler(HandleFullscreenOn));
            AddMouseDownHandler(ScrollHost, new MouseEventHandler(OnViewportMouseDown));
            AddMouseMoveHandler(ScrollHost, new MouseEventHandler(OnViewportMouseMove));
            AddMouseUpHandler(ScrollHost, new MouseEventHandler(OnViewportMouseUp));

            SetGripStyle(footerStrip, ToolStripGripStyle.Hidden);
            SetImageScalingSize(footerStrip, new Size(20, 20));
            AddItemRange(GetStripItems(footerStrip), new ToolStripItem[] {
                widthLabel, sizeLabel, countLabel, depthLabel, rateLabel, noteLabel, dimensionLabel, centerLabel, offsetLabel, captionLabel});
            SetControlLocation(footerStrip, new Point(0, 0));
            SetControlName2(footerStrip, eha(121206));
            SetRenderMode(footerStrip, ToolStripRenderMode.System);
            SetControlSize(footerStrip, new Size(415, 27));
            SetTabIndex(footerStrip, 1);

            SetItemDisplayStyle(widthLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(widthLabel, (Image)GetResourceObject(resources, eha(121230)));
            SetItemTransparentColor(widthLabel, GetMagentaColor());
            SetItemName(widthLabel, eha(121278));
            SetItemSize(widthLabel, new Size(24, 24));
            SetItemText(widthLabel, eha(121278));
            SetItemToolTipText(widthLabel, eha(5422));
            AddItemClickHandler(widthLabel, new System.EventHandler(ArrangeImageLayout));

            SetItemDisplayStyle(sizeLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(sizeLabel, (Image)GetResourceObject(resources, eha(121314)));
            SetItemTransparentColor(sizeLabel, GetMagentaColor());
            SetItemName(sizeLabel, eha(121362));
            SetItemSize(sizeLabel, new Size(24, 24));
            SetItemText(sizeLabel, eha(121362));
            SetItemToolTipText(sizeLabel, eha(5440));
            AddItemClickHandler(sizeLabel, new System.EventHandler(ZoomOut));

            SetItemDisplayStyle(countLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(countLabel, (Image)GetResourceObject(resources, eha(116178)));
            SetItemTransparentColor(countLabel, GetMagentaColor());
            SetItemName(countLabel, eha(116212));
            SetItemSize(countLabel, new Size(24, 24));
            SetItemText(countLabel, eha(121398));
            SetItemToolTipText(countLabel, eha(116270));
            AddItemClickHandler(countLabel, new System.EventHandler(FitToWindow));

            SetItemDisplayStyle(depthLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(depthLabel, (Image)GetResourceObject(resources, eha(121434)));
            SetItemTransparentColor(depthLabel, GetMagentaColor());
            SetItemName(depthLabel, eha(121398));
            SetItemSize(depthLabel, new Size(24, 24));
            SetItemText(depthLabel, eha(121398));
            SetItemToolTipText(depthLabel, eha(5460));
            AddItemClickHandler(depthLabel, new System.EventHandler(UpdateCanvasLayout));

            SetItemName(rateLabel, eha(121482));
            SetItemSize(rateLabel, new Size(40, 24));
            SetItemText(rateLabel, eha(116834));
            SetItemToolTipText(rateLabel, eha(121506));

            SetItemName(noteLabel, eha(116322));
            SetItemSize(noteLabel, new Size(6, 27));

            SetItemName(dimensionLabel, eha(121530));
            SetItemSize(dimensionLabel, new Size(84, 24));
            SetItemText(dimensionLabel, eha(121530));
            SetItemToolTipText(dimensionLabel, eha(121554));

            SetItemName(centerLabel, eha(116154));
            SetItemSize(centerLabel, new Size(75, 24));
            SetItemText(centerLabel, eha(116154));
            SetItemToolTipText(centerLabel, eha(121596));

            SetItemAlignment(offsetLabel, ToolStripItemAlignment.Right);
            SetItemDisplayStyle(offsetLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(offsetLabel, (Image)GetResourceObject(resources, eha(116364)));
            SetItemTransparentColor(offsetLabel, GetMagentaColor());
            SetItemName(offsetLabel, eha(116408));
            SetItemSize(offsetLabel, new Size(24, 24));
            SetItemText(offsetLabel, eha(121642));
            SetItemToolTipText(offsetLabel, eha(116440));
            AddItemMouseDownHandler(offsetLabel, new MouseEventHandler(HandleMouseDown2));
            AddItemMouseLeaveHandler(offsetLabel, new System.EventHandler(HandleFocusChange));
            AddItemMouseUpHandler(offsetLabel, new MouseEventHandler(HandleMouseUp2));

            SetItemName(captionLabel, eha(119850));
            SetItemSize(captionLabel, new Size(6, 27));

            SetDock(ViewportControl, DockStyle.Fill);
            SetControlLocation(ViewportControl, new Point(0, 0));
            SetControlName2(ViewportControl, eha(121678));
            SetControlSize(ViewportControl, new Size(415, 578));
            SetTabIndex(ViewportControl, 0);
            AddScrollHandler(ViewportControl, new ScrollEventHandler(HandlePictureScroll));
            AddPaintHandler(ViewportControl, new PaintEventHandler(PaintImage2));
            AddDoubleClickHandler(ViewportControl, new MouseEventHandler(HandleFullscreenOff));
            AddMouseDownHandler(ViewportControl, new MouseEventHandler(HandleMouseDown));
            AddMouseMoveHandler(ViewportControl, new MouseEventHandler(HandleMouseMove));
            AddMouseUpHandler(ViewportControl, new MouseEventHandler(HandleMouseUp));

            SetGripStyle(helpButton, ToolStripGripStyle.Hidden);
            SetImageScalingSize(helpButton, new Size(20, 20));
            AddItemRange(GetStripItems(helpButton), new ToolStripItem[] {
                newButton, nameLabel, hintLabel, saveButton, lengthLabel, authorLabel, headerLabel, footerLabel, exitButton, helpButton2, tipLabel});
            SetControlLocation(helpButton, new Point(0, 0));
            SetControlName2(helpButton, eha(116106));
            SetRenderMode(helpButton, ToolStripRenderMode.System);
            SetControlSize(helpButton, new Size(415, 27));
            SetTabIndex(helpButton, 0);

            SetItemDisplayStyle(newButton, ToolStripItemDisplayStyle.Image);
            SetItemImage(newButton, (Image)GetResourceObject(resources, eha(116656)));
            SetItemTransparentColor(newButton, GetMagentaColor());
            SetItemName(newButton, eha(116684));
            SetItemSize(newButton, new Size(24, 24));
            SetItemText(newButton, eha(116234));
            SetItemToolTipText(newButton, eha(5422));
            AddItemClickHandler(newButton, new System.EventHandler(ArrangeImageLayout));

            SetItemDisplayStyle(nameLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(nameLabel, (Image)GetResourceObject(resources, eha(116700)));
            SetItemTransparentColor(nameLabel, GetMagentaColor());
            SetItemName(nameLabel, eha(116730));
            SetItemSize(nameLabel, new Size(24, 24));
            SetItemText(nameLabel, eha(116234));
            SetItemToolTipText(nameLabel, eha(5440));
            AddItemClickHandler(nameLabel, new System.EventHandler(ZoomOut));

            SetItemDisplayStyle(hintLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(hintLabel, (Image)GetResourceObject(resources, eha(117026)));
            SetItemTransparentColor(hintLabel, GetMagentaColor());
            SetItemName(hintLabel, eha(117062));
            SetItemSize(hintLabel, new Size(24, 24));
            SetItemText(hintLabel, eha(116234));
            SetItemToolTipText(hintLabel, eha(117086));
            AddItemClickHandler(hintLabel, new System.EventHandler(HandleLayout));

            SetItemDisplayStyle(saveButton, ToolStripItemDisplayStyle.Image);
            SetItemImage(saveButton, (Image)GetResourceObject(resources, eha(116748)));
            SetItemTransparentColor(saveButton, GetMagentaColor());
            SetItemName(saveButton, eha(116786));
            SetItemSize(saveButton, new Size(24, 24));
            SetItemText(saveButton, eha(116234));
            SetItemToolTipText(saveButton, eha(5460));
            AddItemClickHandler(saveButton, new System.EventHandler(UpdateCanvasLayout));

            SetItemName(lengthLabel, eha(116812));
            SetItemSize(lengthLabel, new Size(40, 24));
            SetItemText(lengthLabel, eha(116834));
            SetItemToolTipText(lengthLabel, eha(121506));

            SetItemName(authorLabel, eha(121698));
            SetItemSize(authorLabel, new Size(6, 27));

            SetItemName(headerLabel, eha(116978));
            SetItemSize(headerLabel, new Size(84, 24));
            SetItemText(headerLabel, eha(116978));
            SetItemToolTipText(headerLabel, eha(121740));

            SetItemName(footerLabel, eha(117002));
            SetItemRightToLeft(footerLabel, RightToLeft.Yes);
            SetItemMirrorImage(footerLabel, true);
            SetItemSize(footerLabel, new Size(75, 24));
            SetItemText(footerLabel, eha(117002));
            SetItemToolTipText(footerLabel, eha(121784));

            SetItemAlignment(exitButton, ToolStripItemAlignment.Right);
            SetItemDisplayStyle(exitButton, ToolStripItemDisplayStyle.Image);
            SetItemImage(exitButton, (Image)GetResourceObject(resources, eha(116846)));
            SetItemTransparentColor(exitButton, GetMagentaColor());
            SetItemName(exitButton, eha(116234));
            SetItemSize(exitButton, new Size(24, 24));
            SetItemText(exitButton, eha(116234));
            SetItemToolTipText(exitButton, eha(116894));
            AddItemClickHandler(exitButton, new System.EventHandler(HandleExitRequest));

            SetItemAlignment(helpButton2, ToolStripItemAlignment.Right);
            SetItemDisplayStyle(helpButton2, ToolStripItemDisplayStyle.Image);
            SetItemImage(helpButton2, (Image)GetResourceObject(resources, eha(121832)));
            SetItemTransparentColor(helpButton2, GetMagentaColor());
            SetItemName(helpButton2, eha(121874));
            SetItemSize(helpButton2, new Size(24, 24));
            SetItemText(helpButton2, eha(121642));
            SetItemToolTipText(helpButton2, eha(4504));
            AddItemClickHandler(helpButton2, new System.EventHandler(SaveImageAs));

            SetItemAlignment(edgeLabel, ToolStripItemAlignment.Right);
            SetItemDisplayStyle(edgeLabel, ToolStripItemDisplayStyle.Image);
            SetItemImage(edgeLabel, (Image)GetResourceObject(resources, eha(121904)));
            SetItemTransparentColor(edgeLabel, GetMagentaColor());
            SetItemName(edgeLabel, eha(121928));
            SetItemSize(edgeLabel, new Size(24, 24));
            SetItemText(edgeLabel, eha(121928));

            SetItemName(tipLabel, eha(116936));
            SetItemSize(tipLabel, new Size(6, 27));

            SetAutoScroll(GetContentPanel(contentHost), true);
            AddControl(GetControls(GetContentPanel(contentHost)), previousButton);
            SetControlSize(GetContentPanel(contentHost), new Size(831, 578));
            SetDock(contentHost, DockStyle.Fill);
            SetControlLocation(contentHost, new Point(0, 0));
            SetControlName2(contentHost, eha(117140));
            SetControlSize(contentHost, new Size(831, 603));
            SetTabIndex(contentHost, 2);
            SetControlText(contentHost, eha(117140));

            SetAutoScaleDimensions(this, new SizeF(6f, 12f));
            SetAutoScaleMode(this, AutoScaleMode.Font);
            SetClientSize(this, new Size(831, 603));
            SetControlBox(this, false);
            AddControl(GetControls(this), contentHost);
            SetFormBorderStyle(this, FormBorderStyle.None);
            SetKeyPreview(this, true);
            SetControlName2(this, eha(121940));
            AddShownHandler(this, new System.EventHandler(OnCommandClicked));
            AddKeyDownHandler(this, new KeyEventHandler(HandleEscapeKey));
            AddKeyUpHandler(this, new KeyEventHandler(HandleEnterKey));

            ResumeControlLayout2(GetPanel1(previousButton), false);
            ApplyLayout(GetPanel1(previousButton));
            ResumeControlLayout2(GetPanel2(previousButton), false);
            ApplyLayout(GetPanel2(previousButton));
            FinishInitialization(previousButton);
            ResumeControlLayout2(previousButton, false);
            ResumeControlLayout2(footerStrip, false);
            ApplyLayout(footerStrip);
            ResumeControlLayout2(helpButton, false);
            ApplyLayout(helpButton);
            ResumeControlLayout2(GetContentPanel(contentHost), false);
            ResumeControlLayout2(contentHost, false);
            ApplyLayout(contentHost);
            ResumeControlLayout2(this, false);
        }
    }
}
