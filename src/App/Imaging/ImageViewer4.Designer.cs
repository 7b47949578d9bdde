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
            ent(previousButton);
            eil(ehm(previousButton));
            eil(eho(previousButton));
            eil(previousButton);
            eil(footerStrip);
            eil(helpButton);
            eil(eik(contentHost));
            eil(contentHost);
            enu(this);

            eia(messageLabel, new Point(0, 0));
            ehy(messageLabel, eha(115908));
            env(messageLabel, Orientation.Horizontal);
            enw(messageLabel, new Padding(3, 0, 0, 0));
            eib(messageLabel, new Size(0, 0));

            eia(modeLabel, new Point(0, 0));
            ehy(modeLabel, eha(115952));
            env(modeLabel, Orientation.Horizontal);
            enw(modeLabel, new Padding(3, 0, 0, 0));
            eib(modeLabel, new Size(0, 0));

            eia(themeLabel, new Point(0, 0));
            ehy(themeLabel, eha(115990));
            env(themeLabel, Orientation.Horizontal);
            enw(themeLabel, new Padding(3, 0, 0, 0));
            eib(themeLabel, new Size(0, 0));

            eia(zoomLabel, new Point(0, 0));
            ehy(zoomLabel, eha(116032));
            env(zoomLabel, Orientation.Horizontal);
            enw(zoomLabel, new Padding(3, 0, 0, 0));
            eib(zoomLabel, new Size(0, 0));

            ehn(pathLabel, true);
            eib(pathLabel, new Size(813, 603));

            ejh(previousButton, DockStyle.Fill);
            eia(previousButton, new Point(0, 0));
            ehy(previousButton, eha(116072));
            ehx(eim(ehm(previousButton)), footerStrip);
            ehx(eim(ehm(previousButton)), ScrollHost);
            enx(ehm(previousButton), new MouseEventHandler(OnMouseWheel));
            ehx(eim(eho(previousButton)), helpButton);
            ehx(eim(eho(previousButton)), ViewportControl);
            enx(eho(previousButton), new MouseEventHandler(OnMouseWheel));
            eib(previousButton, new Size(831, 578));
            eny(previousButton, 415);
            enz(previousButton, 1);
            eoa(previousButton, 0);

            eiv(ScrollHost, DockStyle.Fill);
            eia(ScrollHost, new Point(0, 0));
            ehy(ScrollHost, eha(119788));
            eib(ScrollHost, new Size(415, 578));
            eoa(ScrollHost, 0);
            eob(ScrollHost, new ScrollEventHandler(HandlePanelScroll));
            eoc(ScrollHost, new PaintEventHandler(PaintImage));
            eod(ScrollHost, new MouseEventHandler(HandleFullscreenOn));
            eoe(ScrollHost, new MouseEventHandler(OnViewportMouseDown));
            eof(ScrollHost, new MouseEventHandler(OnViewportMouseMove));
            eog(ScrollHost, new MouseEventHandler(OnViewportMouseUp));

            ejy(footerStrip, ToolStripGripStyle.Hidden);
            eke(footerStrip, new Size(20, 20));
            ejd(ejb(footerStrip), new ToolStripItem[] {
                widthLabel, sizeLabel, countLabel, depthLabel, rateLabel, noteLabel, dimensionLabel, centerLabel, offsetLabel, captionLabel});
            eia(footerStrip, new Point(0, 0));
            ehy(footerStrip, eha(121206));
            ejz(footerStrip, ToolStripRenderMode.System);
            eib(footerStrip, new Size(415, 27));
            eoa(footerStrip, 1);

            eoh(widthLabel, ToolStripItemDisplayStyle.Image);
            eoj(widthLabel, (Image)eoi(resources, eha(121230)));
            eol(widthLabel, eok());
            eom(widthLabel, eha(121278));
            eon(widthLabel, new Size(24, 24));
            ehc(widthLabel, eha(121278));
            eij(widthLabel, eha(5422));
            eoo(widthLabel, new System.EventHandler(ArrangeImageLayout));

            eoh(sizeLabel, ToolStripItemDisplayStyle.Image);
            eoj(sizeLabel, (Image)eoi(resources, eha(121314)));
            eol(sizeLabel, eok());
            eom(sizeLabel, eha(121362));
            eon(sizeLabel, new Size(24, 24));
            ehc(sizeLabel, eha(121362));
            eij(sizeLabel, eha(5440));
            eoo(sizeLabel, new System.EventHandler(ZoomOut));

            eoh(countLabel, ToolStripItemDisplayStyle.Image);
            eoj(countLabel, (Image)eoi(resources, eha(116178)));
            eol(countLabel, eok());
            eom(countLabel, eha(116212));
            eon(countLabel, new Size(24, 24));
            ehc(countLabel, eha(121398));
            eij(countLabel, eha(116270));
            eoo(countLabel, new System.EventHandler(FitToWindow));

            eoh(depthLabel, ToolStripItemDisplayStyle.Image);
            eoj(depthLabel, (Image)eoi(resources, eha(121434)));
            eol(depthLabel, eok());
            eom(depthLabel, eha(121398));
            eon(depthLabel, new Size(24, 24));
            ehc(depthLabel, eha(121398));
            eij(depthLabel, eha(5460));
            eoo(depthLabel, new System.EventHandler(UpdateCanvasLayout));

            eom(rateLabel, eha(121482));
            eon(rateLabel, new Size(40, 24));
            ehc(rateLabel, eha(116834));
            eij(rateLabel, eha(121506));

            eom(noteLabel, eha(116322));
            eon(noteLabel, new Size(6, 27));

            eom(dimensionLabel, eha(121530));
            eon(dimensionLabel, new Size(84, 24));
            ehc(dimensionLabel, eha(121530));
            eij(dimensionLabel, eha(121554));

            eom(centerLabel, eha(116154));
            eon(centerLabel, new Size(75, 24));
            ehc(centerLabel, eha(116154));
            eij(centerLabel, eha(121596));

            eje(offsetLabel, ToolStripItemAlignment.Right);
            eoh(offsetLabel, ToolStripItemDisplayStyle.Image);
            eoj(offsetLabel, (Image)eoi(resources, eha(116364)));
            eol(offsetLabel, eok());
            eom(offsetLabel, eha(116408));
            eon(offsetLabel, new Size(24, 24));
            ehc(offsetLabel, eha(121642));
            eij(offsetLabel, eha(116440));
            eop(offsetLabel, new MouseEventHandler(HandleMouseDown2));
            eoq(offsetLabel, new System.EventHandler(HandleFocusChange));
            eor(offsetLabel, new MouseEventHandler(HandleMouseUp2));

            eom(captionLabel, eha(119850));
            eon(captionLabel, new Size(6, 27));

            eiv(ViewportControl, DockStyle.Fill);
            eia(ViewportControl, new Point(0, 0));
            ehy(ViewportControl, eha(121678));
            eib(ViewportControl, new Size(415, 578));
            eoa(ViewportControl, 0);
            eob(ViewportControl, new ScrollEventHandler(HandlePictureScroll));
            eoc(ViewportControl, new PaintEventHandler(PaintImage2));
            eod(ViewportControl, new MouseEventHandler(HandleFullscreenOff));
            eoe(ViewportControl, new MouseEventHandler(HandleMouseDown));
            eof(ViewportControl, new MouseEventHandler(HandleMouseMove));
            eog(ViewportControl, new MouseEventHandler(HandleMouseUp));

            ejy(helpButton, ToolStripGripStyle.Hidden);
            eke(helpButton, new Size(20, 20));
            ejd(ejb(helpButton), new ToolStripItem[] {
                newButton, nameLabel, hintLabel, saveButton, lengthLabel, authorLabel, headerLabel, footerLabel, exitButton, helpButton2, tipLabel});
            eia(helpButton, new Point(0, 0));
            ehy(helpButton, eha(116106));
            ejz(helpButton, ToolStripRenderMode.System);
            eib(helpButton, new Size(415, 27));
            eoa(helpButton, 0);

            eoh(newButton, ToolStripItemDisplayStyle.Image);
            eoj(newButton, (Image)eoi(resources, eha(116656)));
            eol(newButton, eok());
            eom(newButton, eha(116684));
            eon(newButton, new Size(24, 24));
            ehc(newButton, eha(116234));
            eij(newButton, eha(5422));
            eoo(newButton, new System.EventHandler(ArrangeImageLayout));

            eoh(nameLabel, ToolStripItemDisplayStyle.Image);
            eoj(nameLabel, (Image)eoi(resources, eha(116700)));
            eol(nameLabel, eok());
            eom(nameLabel, eha(116730));
            eon(nameLabel, new Size(24, 24));
            ehc(nameLabel, eha(116234));
            eij(nameLabel, eha(5440));
            eoo(nameLabel, new System.EventHandler(ZoomOut));

            eoh(hintLabel, ToolStripItemDisplayStyle.Image);
            eoj(hintLabel, (Image)eoi(resources, eha(117026)));
            eol(hintLabel, eok());
            eom(hintLabel, eha(117062));
            eon(hintLabel, new Size(24, 24));
            ehc(hintLabel, eha(116234));
            eij(hintLabel, eha(117086));
            eoo(hintLabel, new System.EventHandler(HandleLayout));

            eoh(saveButton, ToolStripItemDisplayStyle.Image);
            eoj(saveButton, (Image)eoi(resources, eha(116748)));
            eol(saveButton, eok());
            eom(saveButton, eha(116786));
            eon(saveButton, new Size(24, 24));
            ehc(saveButton, eha(116234));
            eij(saveButton, eha(5460));
            eoo(saveButton, new System.EventHandler(UpdateCanvasLayout));

            eom(lengthLabel, eha(116812));
            eon(lengthLabel, new Size(40, 24));
            ehc(lengthLabel, eha(116834));
            eij(lengthLabel, eha(121506));

            eom(authorLabel, eha(121698));
            eon(authorLabel, new Size(6, 27));

            eom(headerLabel, eha(116978));
            eon(headerLabel, new Size(84, 24));
            ehc(headerLabel, eha(116978));
            eij(headerLabel, eha(121740));

            eom(footerLabel, eha(117002));
            eos(footerLabel, RightToLeft.Yes);
            eot(footerLabel, true);
            eon(footerLabel, new Size(75, 24));
            ehc(footerLabel, eha(117002));
            eij(footerLabel, eha(121784));

            eje(exitButton, ToolStripItemAlignment.Right);
            eoh(exitButton, ToolStripItemDisplayStyle.Image);
            eoj(exitButton, (Image)eoi(resources, eha(116846)));
            eol(exitButton, eok());
            eom(exitButton, eha(116234));
            eon(exitButton, new Size(24, 24));
            ehc(exitButton, eha(116234));
            eij(exitButton, eha(116894));
            eoo(exitButton, new System.EventHandler(HandleExitRequest));

            eje(helpButton2, ToolStripItemAlignment.Right);
            eoh(helpButton2, ToolStripItemDisplayStyle.Image);
            eoj(helpButton2, (Image)eoi(resources, eha(121832)));
            eol(helpButton2, eok());
            eom(helpButton2, eha(121874));
            eon(helpButton2, new Size(24, 24));
            ehc(helpButton2, eha(121642));
            eij(helpButton2, eha(4504));
            eoo(helpButton2, new System.EventHandler(SaveImageAs));

            eje(edgeLabel, ToolStripItemAlignment.Right);
            eoh(edgeLabel, ToolStripItemDisplayStyle.Image);
            eoj(edgeLabel, (Image)eoi(resources, eha(121904)));
            eol(edgeLabel, eok());
            eom(edgeLabel, eha(121928));
            eon(edgeLabel, new Size(24, 24));
            ehc(edgeLabel, eha(121928));

            eom(tipLabel, eha(116936));
            eon(tipLabel, new Size(6, 27));

            ehn(eik(contentHost), true);
            ehx(eim(eik(contentHost)), previousButton);
            eib(eik(contentHost), new Size(831, 578));
            eiv(contentHost, DockStyle.Fill);
            eia(contentHost, new Point(0, 0));
            ehy(contentHost, eha(117140));
            eib(contentHost, new Size(831, 603));
            eoa(contentHost, 2);
            eie(contentHost, eha(117140));

            eou(this, new SizeF(6f, 12f));
            eov(this, AutoScaleMode.Font);
            eow(this, new Size(831, 603));
            eox(this, false);
            ehx(ehw(this), contentHost);
            eoy(this, FormBorderStyle.None);
            ehk(this, true);
            eoz(this, eha(121940));
            epa(this, new System.EventHandler(OnCommandClicked));
            epb(this, new KeyEventHandler(HandleEscapeKey));
            epc(this, new KeyEventHandler(HandleEnterKey));

            ejj(ehm(previousButton), false);
            ekk(ehm(previousButton));
            ejj(eho(previousButton), false);
            ekk(eho(previousButton));
            epd(previousButton);
            ejj(previousButton, false);
            ejj(footerStrip, false);
            ekk(footerStrip);
            ejj(helpButton, false);
            ekk(helpButton);
            ejj(eik(contentHost), false);
            ejj(contentHost, false);
            ekk(contentHost);
            epe(this, false);
        }
    }
}
