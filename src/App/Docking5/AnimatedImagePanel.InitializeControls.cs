/*
 * Creates, places and wires every child control of this docked window in one pass, and sets the
 * window's own docking and form behaviour. Control names, captions, list items, the font family
 * and the icon key all come from LookupResourceValue. Events go to handlers defined elsewhere in
 * the class. Every control is created first and layout is suspended on each group box and the
 * form. Properties are then set, children are nested into group boxes and the group boxes into the
 * form, and layout is resumed inner containers first so the form lays out only once at the end.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeControls2()
        {
            // headerLabel is a component Container; it is created before bindingSource so the
            // ToolTip can register with it and be disposed along with the container's other
            // components.
            headerLabel = new Container();
            // componentResourceManager reads resources embedded for the AnimatedImagePanel type;
            // here it is used only to load the window icon near the end of the method.
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(AnimatedImagePanel));
            commandHost = new TextBox();
            dialogHost = new Label();
            logBox = new Label();
            heightBox = new TextBox();
            firstSource = new CheckBox();
            secondSource = new CheckBox();
            backupResource = new CheckBox();
            buttonPanel = new Button();
            overlayHandle = new RadioButton();
            dropTarget = new RadioButton();
            sourceBox = new RadioButton();
            autoRefreshCheck = new Label();
            Cell20Text = new TextBox();
            Cell21Text = new TextBox();
            Cell22Text = new TextBox();
            Cell10Text = new TextBox();
            Cell11Text = new TextBox();
            Cell12Text = new TextBox();
            Cell02Text = new TextBox();
            Cell01Text = new TextBox();
            Cell00Text = new TextBox();
            groupBox = new RadioButton();
            cacheToggle = new GroupBox();
            captionLabel = new RadioButton();
            footerBar = new GroupBox();
            aspectBox = new z.ChoiceBox();
            detailPane = new GroupBox();
            closeButton = new Button();
            RefreshButton = new Button();
            cancelButton = new GroupBox();
            dropdownPanel = new GroupBox();
            countSource = new z.ChoiceBox();
            errorLabel = new GroupBox();
            iconStrip = new Label();
            noticeBar = new CheckBox();
            // Passing headerLabel ties the ToolTip's lifetime to that container instead of to any
            // single control.
            bindingSource = new ToolTip(headerLabel);
            // Layout is suspended on each group box that will receive children, and then on the
            // form, so the Controls.Add and Location/Size changes below do not each trigger a
            // layout pass.
            cacheToggle.SuspendLayout();
            footerBar.SuspendLayout();
            detailPane.SuspendLayout();
            cancelButton.SuspendLayout();
            dropdownPanel.SuspendLayout();
            errorLabel.SuspendLayout();
            this.SuspendLayout();

            // The results of LookupResourceValue are cast to string, so each key used for a Name
            // or Text must yield a string or null; any other object type makes the cast throw
            // InvalidCastException here.
            commandHost.Location = new Point(63, 20);
            commandHost.Name = (string)LookupResourceValue(245624);
            commandHost.Size = new Size(83, 21);
            commandHost.TabIndex = 1;
            commandHost.Text = (string)LookupResourceValue(167696);
            // The handler is attached after Text is assigned, so setting the initial text does not
            // raise OnWidthTextChanged during construction.
            commandHost.TextChanged += new System.EventHandler(OnWidthTextChanged);

            dialogHost.AutoSize = true;
            dialogHost.Location = new Point(14, 23);
            dialogHost.Name = (string)LookupResourceValue(7672);
            dialogHost.Size = new Size(35, 12);
            dialogHost.TabIndex = 2;
            dialogHost.Text = (string)LookupResourceValue(143300);

            logBox.AutoSize = true;
            logBox.Location = new Point(14, 48);
            logBox.Name = (string)LookupResourceValue(7698);
            logBox.Size = new Size(41, 12);
            logBox.TabIndex = 3;
            logBox.Text = (string)LookupResourceValue(143322);

            heightBox.Location = new Point(63, 45);
            heightBox.Name = (string)LookupResourceValue(245652);
            heightBox.Size = new Size(83, 21);
            heightBox.TabIndex = 4;
            heightBox.Text = (string)LookupResourceValue(167708);
            // As with commandHost, subscribing after the initial Text assignment keeps
            // OnHeightTextChanged from running while the form is still being built.
            heightBox.TextChanged += new System.EventHandler(OnHeightTextChanged);

            firstSource.AutoSize = true;
            firstSource.Checked = true;
            firstSource.CheckState = CheckState.Checked;
            firstSource.Location = new Point(22, 19);
            firstSource.Name = (string)LookupResourceValue(245682);
            firstSource.Size = new Size(30, 16);
            firstSource.TabIndex = 19;
            firstSource.Text = (string)LookupResourceValue(177008);
            firstSource.UseVisualStyleBackColor = true;
            // These checkboxes react to Click rather than CheckedChanged, so setting Checked =
            // true above raises nothing; the handlers run only on user clicks or a PerformClick
            // call.
            firstSource.Click += new System.EventHandler(OnThirdSourceChanged);

            secondSource.AutoSize = true;
            secondSource.Checked = true;
            secondSource.CheckState = CheckState.Checked;
            secondSource.Location = new Point(60, 19);
            secondSource.Name = (string)LookupResourceValue(245702);
            secondSource.Size = new Size(36, 16);
            secondSource.TabIndex = 20;
            secondSource.Text = (string)LookupResourceValue(206500);
            secondSource.UseVisualStyleBackColor = true;
            secondSource.Click += new System.EventHandler(OnFirstSourceChanged);

            backupResource.AutoSize = true;
            backupResource.Checked = true;
            backupResource.CheckState = CheckState.Checked;
            backupResource.Location = new Point(107, 20);
            backupResource.Name = (string)LookupResourceValue(245722);
            backupResource.Size = new Size(36, 16);
            backupResource.TabIndex = 21;
            backupResource.Text = (string)LookupResourceValue(206550);
            backupResource.UseVisualStyleBackColor = true;
            backupResource.Click += new System.EventHandler(OnSecondSourceChanged);

            // With DialogResult.OK, clicking this button sets the form's DialogResult when the
            // form is shown modally, which closes the dialog without a Click handler.
            buttonPanel.DialogResult = DialogResult.OK;
            buttonPanel.Location = new Point(109, 501);
            buttonPanel.Name = (string)LookupResourceValue(7848);
            buttonPanel.Size = new Size(132, 30);
            buttonPanel.TabIndex = 25;
            buttonPanel.Text = (string)LookupResourceValue(7840);
            buttonPanel.UseVisualStyleBackColor = true;

            overlayHandle.AutoSize = true;
            // overlayHandle, dropTarget and sourceBox share errorLabel as their parent, so they
            // form one mutually exclusive radio group with overlayHandle selected first.
            overlayHandle.Checked = true;
            overlayHandle.Location = new Point(22, 20);
            overlayHandle.Name = (string)LookupResourceValue(245742);
            overlayHandle.Size = new Size(77, 16);
            overlayHandle.TabIndex = 26;
            overlayHandle.TabStop = true;
            overlayHandle.Text = "连接(&S）";
            overlayHandle.UseVisualStyleBackColor = true;
            // Each radio button in this group reports through Click to its own handler; which one
            // is selected is left to the radio group, not to these handlers.
            overlayHandle.Click += new System.EventHandler(OnFirstCellChanged);

            dropTarget.AutoSize = true;
            dropTarget.Location = new Point(22, 42);
            dropTarget.Name = (string)LookupResourceValue(245764);
            dropTarget.Size = new Size(215, 16);
            dropTarget.TabIndex = 27;
            dropTarget.Text = (string)LookupResourceValue(245786);
            dropTarget.UseVisualStyleBackColor = true;
            dropTarget.Click += new System.EventHandler(OnSecondCellChanged);

            sourceBox.AutoSize = true;
            sourceBox.Location = new Point(22, 64);
            sourceBox.Name = (string)LookupResourceValue(245820);
            sourceBox.Size = new Size(233, 16);
            sourceBox.TabIndex = 29;
            sourceBox.Text = (string)LookupResourceValue(245842);
            sourceBox.UseVisualStyleBackColor = true;
            sourceBox.Click += new System.EventHandler(OnThirdCellChanged);

            noticeBar.AutoSize = true;
            // noticeBar sits at y 77 under sourceBox at y 64 with a height of 16, so the two
            // overlap by three pixels inside errorLabel.
            noticeBar.Location = new Point(22, 77);
            noticeBar.Name = (string)LookupResourceValue(245878);
            noticeBar.Size = new Size(174, 16);
            noticeBar.TabIndex = 30;
            noticeBar.Text = (string)LookupResourceValue(245932);
            noticeBar.UseVisualStyleBackColor = true;

            iconStrip.AutoSize = true;
            // Children are drawn in Controls order with the first added on top, and iconStrip is
            // added to errorLabel before dropTarget while both are placed at (22, 42).
            iconStrip.Location = new Point(22, 42);
            iconStrip.Name = (string)LookupResourceValue(245992);
            iconStrip.Size = new Size(137, 12);
            iconStrip.TabIndex = 31;
            iconStrip.Text = (string)LookupResourceValue(246024);

            autoRefreshCheck.AutoSize = true;
            autoRefreshCheck.Location = new Point(33, 341);
            autoRefreshCheck.Name = (string)LookupResourceValue(130050);
            autoRefreshCheck.Size = new Size(65, 12);
            autoRefreshCheck.TabIndex = 30;
            autoRefreshCheck.Text = (string)LookupResourceValue(246074);

            // The nine CellRCText boxes form a 3 by 3 grid inside cacheToggle that starts
            // disabled. Columns sit at x 14, 57 and 100, which is a 38 pixel box plus a 5 pixel
            // gap. Rows sit at y 38, 65 and 92, which is a 21 pixel box plus 6. For example,
            // Cell20Text is row 2, column 0, at (14, 92).
            Cell20Text.Enabled = false;
            Cell20Text.Location = new Point(14, 92);
            Cell20Text.Name = (string)LookupResourceValue(246098);
            Cell20Text.Size = new Size(38, 21);
            Cell20Text.TabIndex = 54;
            // Cell20Text, Cell10Text and Cell00Text read the same key, and Cell22Text and
            // Cell01Text share another, so those boxes start with identical text.
            Cell20Text.Text = (string)LookupResourceValue(245314);

            Cell21Text.Enabled = false;
            Cell21Text.Location = new Point(57, 92);
            Cell21Text.Name = (string)LookupResourceValue(246126);
            Cell21Text.Size = new Size(38, 21);
            Cell21Text.TabIndex = 53;
            Cell21Text.Text = (string)LookupResourceValue(245338);

            Cell22Text.Enabled = false;
            Cell22Text.Location = new Point(100, 92);
            Cell22Text.Name = (string)LookupResourceValue(246154);
            Cell22Text.Size = new Size(38, 21);
            Cell22Text.TabIndex = 52;
            Cell22Text.Text = (string)LookupResourceValue(124858);

            Cell10Text.Enabled = false;
            Cell10Text.Location = new Point(14, 65);
            Cell10Text.Name = (string)LookupResourceValue(246182);
            Cell10Text.Size = new Size(38, 21);
            Cell10Text.TabIndex = 51;
            Cell10Text.Text = (string)LookupResourceValue(245314);

            Cell11Text.Enabled = false;
            Cell11Text.Location = new Point(57, 65);
            Cell11Text.Name = (string)LookupResourceValue(246210);
            Cell11Text.Size = new Size(38, 21);
            Cell11Text.TabIndex = 50;
            Cell11Text.Text = (string)LookupResourceValue(245326);

            Cell12Text.Enabled = false;
            Cell12Text.Location = new Point(100, 65);
            Cell12Text.Name = (string)LookupResourceValue(246238);
            Cell12Text.Size = new Size(38, 21);
            Cell12Text.TabIndex = 49;
            Cell12Text.Text = (string)LookupResourceValue(245362);

            Cell02Text.Enabled = false;
            Cell02Text.Location = new Point(100, 38);
            Cell02Text.Name = (string)LookupResourceValue(246266);
            Cell02Text.Size = new Size(38, 21);
            Cell02Text.TabIndex = 48;
            Cell02Text.Text = (string)LookupResourceValue(245350);

            Cell01Text.Enabled = false;
            Cell01Text.Location = new Point(57, 38);
            Cell01Text.Name = (string)LookupResourceValue(246294);
            Cell01Text.Size = new Size(38, 21);
            Cell01Text.TabIndex = 47;
            Cell01Text.Text = (string)LookupResourceValue(124858);

            Cell00Text.Enabled = false;
            Cell00Text.Location = new Point(14, 38);
            Cell00Text.Name = (string)LookupResourceValue(246322);
            Cell00Text.Size = new Size(38, 21);
            Cell00Text.TabIndex = 46;
            Cell00Text.Text = (string)LookupResourceValue(245314);

            groupBox.AutoSize = true;
            // groupBox and captionLabel are the two radio buttons inside cacheToggle. The default
            // one starts checked and matches the disabled grid.
            groupBox.Checked = true;
            groupBox.Location = new Point(16, 16);
            groupBox.Name = (string)LookupResourceValue(246350);
            groupBox.Size = new Size(65, 16);
            groupBox.TabIndex = 55;
            groupBox.TabStop = true;
            groupBox.Text = (string)LookupResourceValue(136506);
            groupBox.UseVisualStyleBackColor = true;
            // groupBox clicks go to ResetControls and captionLabel clicks go to EnableControls, so
            // the two radio buttons in cacheToggle are the entry points that act on the disabled
            // cell grid.
            groupBox.Click += new System.EventHandler(ResetControls);

            // captionLabel is added before its properties are set; this is fine because properties
            // can be set on a child after it joins the container.
            cacheToggle.Controls.Add(captionLabel);
            // TabIndex values run downward from 54 to 46 across the cells, so keyboard order among
            // them follows those numbers, not the order they are added here.
            cacheToggle.Controls.Add(Cell20Text);
            cacheToggle.Controls.Add(groupBox);
            cacheToggle.Controls.Add(Cell21Text);
            cacheToggle.Controls.Add(Cell00Text);
            cacheToggle.Controls.Add(Cell22Text);
            cacheToggle.Controls.Add(Cell01Text);
            cacheToggle.Controls.Add(Cell10Text);
            cacheToggle.Controls.Add(Cell02Text);
            cacheToggle.Controls.Add(Cell11Text);
            cacheToggle.Controls.Add(Cell12Text);
            // cacheToggle spans y 365 to 486, under the autoRefreshCheck label at y 341 and above
            // buttonPanel at y 501.
            cacheToggle.Location = new Point(34, 365);
            cacheToggle.Name = (string)LookupResourceValue(120140);
            cacheToggle.Size = new Size(152, 121);
            cacheToggle.TabIndex = 56;
            cacheToggle.TabStop = false;
            cacheToggle.Text = (string)LookupResourceValue(246380);

            captionLabel.AutoSize = true;
            captionLabel.Location = new Point(87, 16);
            captionLabel.Name = (string)LookupResourceValue(130712);
            captionLabel.Size = new Size(59, 16);
            captionLabel.TabIndex = 56;
            captionLabel.Text = (string)LookupResourceValue(246412);
            captionLabel.UseVisualStyleBackColor = true;
            // Because captionLabel and groupBox share cacheToggle as parent, checking one clears
            // the other automatically.
            captionLabel.Click += new System.EventHandler(EnableControls);

            footerBar.Controls.Add(aspectBox);
            footerBar.Location = new Point(12, 113);
            footerBar.Name = (string)LookupResourceValue(170554);
            footerBar.Size = new Size(160, 48);
            footerBar.TabIndex = 57;
            footerBar.TabStop = false;
            footerBar.Text = (string)LookupResourceValue(143548);

            // DropDownList restricts the choice to the listed items, so HandleRefresh only ever
            // sees one of the twelve entries added below or no selection.
            aspectBox.DropDownStyle = ComboBoxStyle.DropDownList;
            aspectBox.FormattingEnabled = true;
            // Items are stored as the objects LookupResourceValue returns, uncast, so the list
            // shows whatever their ToString gives.
            aspectBox.Items.AddRange(new object[]
            {
                LookupResourceValue(138316),
                LookupResourceValue(138350),
                LookupResourceValue(138394),
                LookupResourceValue(138432),
                LookupResourceValue(138466),
                LookupResourceValue(138500),
                LookupResourceValue(138538),
                LookupResourceValue(138576),
                LookupResourceValue(138614),
                LookupResourceValue(138658),
                LookupResourceValue(138696),
                LookupResourceValue(138730)
            });
            aspectBox.Location = new Point(10, 18);
            aspectBox.Name = (string)LookupResourceValue(246428);
            aspectBox.Size = new Size(140, 20);
            aspectBox.TabIndex = 0;
            // No SelectedIndex is set here, so the list starts with nothing selected and
            // HandleRefresh does not run until the selection changes.
            aspectBox.SelectedIndexChanged += new System.EventHandler(HandleRefresh);

            detailPane.Controls.Add(closeButton);
            detailPane.Controls.Add(RefreshButton);
            detailPane.Controls.Add(heightBox);
            detailPane.Controls.Add(commandHost);
            detailPane.Controls.Add(dialogHost);
            detailPane.Controls.Add(logBox);
            // detailPane starts at x 178 and is 158 wide, so its right edge at 336 lines up with
            // errorLabel's right edge (12 + 324). Its top at y 113 matches footerBar.
            detailPane.Location = new Point(178, 113);
            detailPane.Name = (string)LookupResourceValue(170800);
            detailPane.Size = new Size(158, 158);
            detailPane.TabIndex = 78;
            detailPane.TabStop = false;
            detailPane.Text = (string)LookupResourceValue(170822);

            closeButton.Location = new Point(14, 122);
            closeButton.Name = (string)LookupResourceValue(7822);
            closeButton.Size = new Size(132, 30);
            closeButton.TabIndex = 81;
            closeButton.Text = (string)LookupResourceValue(170844);
            closeButton.UseVisualStyleBackColor = true;
            // closeButton ends at y 152 (122 + 30), inside detailPane's 158 pixel height. Its
            // clicks go to HandleCommit.
            closeButton.Click += new System.EventHandler(HandleCommit);

            RefreshButton.Location = new Point(14, 86);
            RefreshButton.Name = (string)LookupResourceValue(170882);
            RefreshButton.Size = new Size(132, 30);
            RefreshButton.TabIndex = 80;
            RefreshButton.Text = (string)LookupResourceValue(170900);
            // The tooltip text is attached only to RefreshButton; bindingSource shows no tip for
            // any other control.
            bindingSource.SetToolTip(RefreshButton, (string)LookupResourceValue(246470));
            RefreshButton.UseVisualStyleBackColor = true;
            // RefreshButton sits 36 pixels above closeButton at y 86, and its clicks go to
            // HandleRefreshRequest.
            RefreshButton.Click += new System.EventHandler(HandleRefreshRequest);

            cancelButton.Controls.Add(firstSource);
            cancelButton.Controls.Add(secondSource);
            cancelButton.Controls.Add(backupResource);
            // The left column of group boxes stacks at y 113, 170 and 223, each 48 high, leaving
            // gaps of 9 and 5 pixels between them.
            cancelButton.Location = new Point(12, 223);
            cancelButton.Name = (string)LookupResourceValue(170020);
            cancelButton.Size = new Size(160, 48);
            cancelButton.TabIndex = 81;
            cancelButton.TabStop = false;
            cancelButton.Text = (string)LookupResourceValue(246612);

            dropdownPanel.Controls.Add(countSource);
            dropdownPanel.Location = new Point(12, 170);
            dropdownPanel.Name = (string)LookupResourceValue(246650);
            dropdownPanel.Size = new Size(160, 48);
            dropdownPanel.TabIndex = 81;
            dropdownPanel.TabStop = false;
            dropdownPanel.Text = (string)LookupResourceValue(246672);

            countSource.DropDownStyle = ComboBoxStyle.DropDownList;
            countSource.FormattingEnabled = true;
            // countSource is filled the same way as aspectBox, with three entries, and its
            // selection changes go to HandleSelectionChanged2.
            countSource.Items.AddRange(new object[]
            {
                LookupResourceValue(130584),
                LookupResourceValue(130610),
                LookupResourceValue(130636)
            });
            countSource.Location = new Point(10, 18);
            countSource.Name = (string)LookupResourceValue(246718);
            countSource.Size = new Size(140, 20);
            countSource.TabIndex = 0;
            countSource.SelectedIndexChanged += new System.EventHandler(HandleSelectionChanged2);

            // errorLabel is the top band, 324 by 95 at (12, 12). It holds the three-way radio
            // group plus iconStrip and noticeBar.
            errorLabel.Controls.Add(iconStrip);
            errorLabel.Controls.Add(noticeBar);
            errorLabel.Controls.Add(overlayHandle);
            errorLabel.Controls.Add(dropTarget);
            errorLabel.Controls.Add(sourceBox);
            errorLabel.Location = new Point(12, 12);
            errorLabel.Name = (string)LookupResourceValue(170618);
            errorLabel.Size = new Size(324, 95);
            errorLabel.TabIndex = 58;
            errorLabel.TabStop = false;
            errorLabel.Text = (string)LookupResourceValue(246748);

            // AutoHidePortion sets the share of the dock area used when the content is
            // auto-hidden; with DockAreas limited to Float below, it has no visible effect unless
            // DockAreas is widened.
            this.AutoHidePortion = 0.5;
            // With AutoScaleMode.Font, these 6 by 12 design-time character dimensions are compared
            // with the runtime font's size to scale every location and size above.
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            // A 543 pixel client height leaves a 12 pixel margin below buttonPanel, which ends at
            // y 531 (501 + 30). A 348 pixel width leaves 12 beside the 336 pixel right edge of the
            // groups.
            this.ClientSize = new Size(348, 543);
            this.Controls.Add(errorLabel);
            this.Controls.Add(dropdownPanel);
            this.Controls.Add(cancelButton);
            this.Controls.Add(detailPane);
            this.Controls.Add(footerBar);
            this.Controls.Add(cacheToggle);
            this.Controls.Add(autoRefreshCheck);
            this.Controls.Add(buttonPanel);
            // DockAreas.Float together with ShowHint Float means the panel can only appear as a
            // floating window and cannot be docked to a side of the host.
            this.DockAreas = DockAreas.Float;
            this.DoubleBuffered = true;
            // The font family name comes from a lookup, and the charset byte is passed through to
            // Font unchanged. The 9 point size is the basis for the auto-scaling above.
            this.Font = new Font((string)LookupResourceValue(117278), 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // HideOnClose makes closing the window hide it instead of disposing it, so these
            // controls and their state survive being closed and shown again.
            this.HideOnClose = true;
            // The icon key is looked up first and then used as the resource name for
            // componentResourceManager, so a missing entry yields a null icon.
            this.Icon = (Icon)componentResourceManager.GetObject((string)LookupResourceValue(171306));
            // KeyPreview lets HandleKeyDown see key presses before the focused text box or button
            // does.
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = (string)LookupResourceValue(246796);
            this.ShowHint = DockState.Float;
            this.Text = (string)LookupResourceValue(246814);
            this.KeyDown += new KeyEventHandler(HandleKeyDown);
            // Inner group boxes resume first and the form last, so the single final PerformLayout
            // on the form places already-settled children. ResumeLayout(false) defers the layout
            // pass to the explicit PerformLayout calls.
            cacheToggle.ResumeLayout(false);
            cacheToggle.PerformLayout();
            footerBar.ResumeLayout(false);
            detailPane.ResumeLayout(false);
            detailPane.PerformLayout();
            cancelButton.ResumeLayout(false);
            cancelButton.PerformLayout();
            dropdownPanel.ResumeLayout(false);
            // footerBar and dropdownPanel resume without a PerformLayout call of their own; their
            // children are laid out when the form performs layout below.
            errorLabel.ResumeLayout(false);
            errorLabel.PerformLayout();
            // Resuming the form last applies all suspended changes together. PerformLayout then
            // runs one layout pass over the finished control tree.
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
