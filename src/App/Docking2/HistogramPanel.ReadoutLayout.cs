/*
 * Builds the panel's readout area and a row of item buttons, and tracks one image document for
 * change events. BuildLayout moves existing controls down, fills a group box with an overlay, two
 * centered labels and three caption/value tables, then adds a drag strip and a divider whose mouse
 * and paint events go to handlers of this class. BuildItemButtons2 mirrors ItemList's entries as
 * buttons in ItemTree; a button click selects the index held in the button's tag, and
 * CollectMatchingButtons styles each button by whether that tag equals the current selection.
 * SetTarget moves the change-handler subscription from the old target to the new one and resets
 * the stored point.
 */
namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// Creates only the 5-pixel divider, wires its mouse, visibility, enabled and paint events,
        /// and parents it to ActivePanel when one exists, otherwise to the panel itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializePanels()
        {
            DividerPanel = new System.Windows.Forms.Panel();

            SetExtent(DividerPanel, 5);

            SetBackColor(DividerPanel, MakeColor(43, 43, 43));

            SetCursor(DividerPanel, GetPanelCursor());

            AddMouseDownHandler(DividerPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseDown));

            AddMouseMoveHandler(DividerPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseMove));

            AddMouseUpHandler(DividerPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseUp));

            AddVisibleChangedHandler(DividerPanel, new System.EventHandler(HandleVisibilityChanged));

            AddEnabledChangedHandler(DividerPanel, new System.EventHandler(HandleEnabledChanged));

            AddPaintHandler(DividerPanel, new System.Windows.Forms.PaintEventHandler(PaintPanel));

            if (ActivePanel != null)
            {
                AddChild(GetChildControls(ActivePanel), DividerPanel);
            }
            else
            {
                AddChild(GetOwnControls(this), DividerPanel);
            }

            // Raising the divider to the top of its parent's z-order keeps it drawn and clickable
            // above its siblings.
            BringControlToFront(DividerPanel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildLayout()
        {
            // Every own control whose offset is 38 or more moves down by 268 to make room for the
            // group box; for example offset 40 becomes 308, while offset 20 stays. The new
            // controls are added only after this loop, so they are not shifted.
            for (var i = 0; i < GetControlCount(GetOwnControls(this)); i++)
            {
                var control = GetControlAt(GetOwnControls(this), i);
                if (GetOffset(control) < 38) continue;

                SetOffset(control, GetOffset(control) + 268);
            }

            // The group box sits at (5, 86) and is 258 by 212; it is not a tab stop.
            ContentHost = new System.Windows.Forms.GroupBox();

            SetControlText(ContentHost, LookupString(4562));

            SetLocation(ContentHost, new System.Drawing.Point(5, 86));

            SetSize(ContentHost, new System.Drawing.Size(258, 212));

            SetTabStop(ContentHost, false);

            // The overlay is 246 wide, leaving 6 pixels on each side of the 258-wide box, and is
            // anchored left and right so it stretches horizontally when the box resizes.
            HeaderPanel = new CropOverlay();

            SetLocation(HeaderPanel, new System.Drawing.Point(6, 15));

            SetSize(HeaderPanel, new System.Drawing.Size(246, 110));

            SetAnchor(HeaderPanel, System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right);

            AddChild(GetChildControls(ContentHost), HeaderPanel);

            // The overlay ends at y 125 (15 + 110), so the two 15-pixel labels stack directly
            // below it at y 128 and 143.
            StatusLabel = CreateValueLabel(new System.Drawing.Point(6, 128));

            HeaderLabel = CreateValueLabel(new System.Drawing.Point(6, 143));

            AddChild(GetChildControls(ContentHost), StatusLabel);

            AddChild(GetChildControls(ContentHost), HeaderLabel);

            // These nine labels fill the value column of the three tables below, three per table,
            // taken in row order.
            NameLabel = CreateLabel();

            ValueLabel = CreateLabel();

            UnitLabel = CreateLabel();

            CaptionLabel = CreateLabel();

            CaptionValueLabel = CreateLabel();

            CaptionUnitLabel = CreateLabel();

            TitleLabel2 = CreateLabel();

            TitleValueLabel = CreateLabel();

            TitleUnitLabel = CreateLabel();

            // Each row-table call needs three captions and three labels, because CreateRowTable
            // indexes both arrays from 0 to 2.
            FooterPanel = CreateRowTable(
                new string[] { (string)LookupString(149912), (string)LookupString(174948), (string)LookupString(174954) },
                new System.Windows.Forms.Label[] { (System.Windows.Forms.Label)NameLabel, (System.Windows.Forms.Label)ValueLabel, (System.Windows.Forms.Label)UnitLabel });

            FooterTable = CreateRowTable(
                new string[] { (string)LookupString(177136), (string)LookupString(136618), (string)LookupString(176992) },
                new System.Windows.Forms.Label[] { (System.Windows.Forms.Label)CaptionLabel, (System.Windows.Forms.Label)CaptionValueLabel, (System.Windows.Forms.Label)CaptionUnitLabel });

            var titleTable = CreateRowTable(
                new string[] { (string)LookupString(177142), (string)LookupString(177148), (string)LookupString(177154) },
                new System.Windows.Forms.Label[] { (System.Windows.Forms.Label)TitleLabel2, (System.Windows.Forms.Label)TitleValueLabel, (System.Windows.Forms.Label)TitleUnitLabel });

            // The tables are 80 wide at x 6, 89 and 172, giving 3-pixel gaps; the last one ends at
            // 252, inside the 258-wide box.
            SetLocation(FooterPanel, new System.Drawing.Point(6, 160));

            SetLocation(FooterTable, new System.Drawing.Point(89, 160));

            SetLocation(titleTable, new System.Drawing.Point(172, 160));

            AddChild(GetChildControls(ContentHost), FooterPanel);

            AddChild(GetChildControls(ContentHost), FooterTable);

            AddChild(GetChildControls(ContentHost), titleTable);

            // Only FooterPanel and FooterTable get click handlers and the click cursor; titleTable
            // gets neither. These calls come after the tables are filled, because the hook reaches
            // only children that already exist.
            HookClicksRecursive((System.Windows.Forms.Control)FooterPanel, new System.EventHandler(HandleRgbModeClicked));

            HookClicksRecursive((System.Windows.Forms.Control)FooterTable, new System.EventHandler(HandleHsbModeClicked));

            AddChild(GetOwnControls(this), ContentHost);

            // A 4-pixel strip whose mouse-down and mouse-move go to the tab handlers and whose
            // mouse-up goes to HandleMouseLeave.
            ContentPanel = new System.Windows.Forms.Panel();

            SetExtent(ContentPanel, 4);

            SetBackColor(ContentPanel, MakeColor(42, 42, 42));

            SetCursor(ContentPanel, GetPanelCursor());

            AddMouseDownHandler(ContentPanel, new System.Windows.Forms.MouseEventHandler(OnTabMouseDown));

            AddMouseMoveHandler(ContentPanel, new System.Windows.Forms.MouseEventHandler(OnTabMouseMove));

            AddMouseUpHandler(ContentPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseLeave));

            AddChild(GetOwnControls(this), ContentPanel);

            // The divider is set up exactly as in InitializePanels: same extent, color, cursor,
            // handlers and choice of parent.
            DividerPanel = new System.Windows.Forms.Panel();

            SetExtent(DividerPanel, 5);

            SetBackColor(DividerPanel, MakeColor(43, 43, 43));

            SetCursor(DividerPanel, GetPanelCursor());

            AddMouseDownHandler(DividerPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseDown));

            AddMouseMoveHandler(DividerPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseMove));

            AddMouseUpHandler(DividerPanel, new System.Windows.Forms.MouseEventHandler(HandleMouseUp));

            AddVisibleChangedHandler(DividerPanel, new System.EventHandler(HandleVisibilityChanged));

            AddEnabledChangedHandler(DividerPanel, new System.EventHandler(HandleEnabledChanged));

            AddPaintHandler(DividerPanel, new System.Windows.Forms.PaintEventHandler(PaintPanel));

            if (ActivePanel != null)
            {
                AddChild(GetChildControls(ActivePanel), DividerPanel);
            }
            else
            {
                AddChild(GetOwnControls(this), DividerPanel);
            }

            // Each call lifts one control to the top, so the final order from the top down is
            // DividerPanel, ActivePanel (when present), ContentPanel, then ContentHost.
            BringControlToFront(ContentHost);

            BringControlToFront(ContentPanel);

            if (ActivePanel != null)
            {
                BringControlToFront(ActivePanel);
            }

            BringControlToFront(DividerPanel);

            // ClearLabels runs last, after every label it could touch has been created.
            ClearLabels();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Windows.Forms.Label CreateValueLabel(System.Drawing.Point location)
        {
            // The label is 246 wide, the same width as the overlay, and its text is centered.
            var label = new System.Windows.Forms.Label();

            SetSize(label, new System.Drawing.Size(246, 15));

            SetTextAlign(label, System.Drawing.ContentAlignment.MiddleCenter);

            SetLocation(label, location);
            return label;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Windows.Forms.Label CreateLabel()
        {
            // Right-aligned text, Fill docking and zero margin make the label fill its table cell,
            // with values lined up against the right edge.
            var label = new System.Windows.Forms.Label();

            SetTextAlign(label, System.Drawing.ContentAlignment.MiddleRight);

            SetDock(label, System.Windows.Forms.DockStyle.Fill);

            SetAutoSize(label, true);

            SetMargin(label, new System.Windows.Forms.Padding(0));
            return label;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Windows.Forms.TableLayoutPanel CreateRowTable(string[] captions, System.Windows.Forms.Label[] valueLabels)
        {
            // Three absolute 15-pixel rows give the table's 45-pixel height. The first column is a
            // fixed 18 pixels for captions, and the second takes the rest, 62 of the 80 pixels.
            var table = new System.Windows.Forms.TableLayoutPanel();

            SetSize(table, new System.Drawing.Size(80, 45));

            SetColumnCount(table, 2);

            SetRowCount(table, 3);

            SetMargin(table, new System.Windows.Forms.Padding(0));

            AddColumnStyle(GetColumnStyles(table), new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 18f));

            AddColumnStyle(GetColumnStyles(table), new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));

            for (var i = 0; i < 3; i++)
            {

                AddRowStyle(GetRowStyles(table), new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15f));


                var caption = new System.Windows.Forms.Label();

                SetControlText(caption, captions[i]);

                SetTextAlign(caption, System.Drawing.ContentAlignment.MiddleLeft);

                SetDock(caption, System.Windows.Forms.DockStyle.Fill);

                SetMargin(caption, new System.Windows.Forms.Padding(0));

                // Row i holds the caption in column 0 and valueLabels[i] in column 1.
                AddCell(GetTableControls(table), caption, 0, i);

                AddCell(GetTableControls(table), valueLabels[i], 1, i);
            }

            return table;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HookClicksRecursive(System.Windows.Forms.Control control, System.EventHandler handler)
        {

            // The handler and click cursor are applied depth-first to the control and to each
            // descendant, so a click on any caption or value label fires the same handler as the
            // table.
            AddClickHandler(control, handler);

            SetCursor(control, GetClickCursor());

            foreach (System.Windows.Forms.Control child in GetChildControls(control))
            {
                HookClicksRecursive(child, handler);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildItemButtons2()
        {
            // If either the button host or the item list is missing, nothing is rebuilt and no
            // styling is applied.
            if (ItemTree == null || ItemList == null)
            {
                return;
            }

            // Layout is suspended while the old buttons are cleared and new ones added, and
            // EndLayout resumes it without an immediate layout pass.
            BeginLayout(ItemTree);

            ClearControls(GetChildControls(ItemTree));

            // offset is the next button's x position. With button widths of 50 and 60, the buttons
            // land at x 0 and 54, and offset ends at 118.
            var offset = 0;
            for (var i = 0; i < GetItemCount(GetComboItems(ItemList)); i++)
            {
                // The button's caption comes from the entry's ToString text, passed through
                // ResolveKeyName; the loop index i is what gets passed to CreateItemButton.
                var itemKey = GetItemAt(GetComboItems(ItemList), i).ToString();
                var buttonText = ResolveKeyName(itemKey);

                var button = CreateItemButton(buttonText, i, OnItemButtonClick);

                SetLocation(button, new System.Drawing.Point(offset, 1));

                AddChild(GetChildControls(ItemTree), button);

                offset += GetWidth(button) + 4;
            }

            EndLayout(ItemTree, false);

            // Restyling runs after the rebuild so the button for the current selection is marked.
            CollectMatchingButtons();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ResolveKeyName(string key)
        {
            // Two specific keys map to fixed display strings. Any other key is shown with every
            // occurrence of a third string removed.
            if (MatchesKey(key, LookupString(177072)))
            {
                return (string)LookupString(171408);
            }

            if (MatchesKey(key, LookupString(177098)))
            {
                return (string)LookupString(157534);
            }

            return (string)ReplaceText(key, LookupString(177124), "");
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnItemButtonClick(object sender, System.EventArgs e)
        {
            var btn = sender as System.Windows.Forms.Button;

            if (btn == null || ItemList == null)
            {
                return;
            }

            // The tag must hold a boxed int, or this unboxing cast throws.
            var idx = (int)GetTag(btn);

            // A tag outside the list's current range is ignored, for example when the list has
            // shrunk since the buttons were built.
            if (idx < 0 || idx >= GetItemCount(GetComboItems(ItemList))) return;

            SetSelectedIndex(ItemList, idx);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CollectMatchingButtons()
        {
            if (ItemTree == null || ItemList == null)
            {
                return;
            }

            foreach (System.Windows.Forms.Control c in GetChildControls(ItemTree))
            {
                var b = c as System.Windows.Forms.Button;
                if (b == null)
                {
                    continue;
                }

                // The style flag is true only for the button whose tag equals the list's selected
                // index.
                var e = (int)GetTag(b) == GetSelectedIndex(ItemList);
                ApplyButtonStyle(b, e);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetTarget(App.Docking3.ImageDockContent target)
        {
            // A non-null target is refused when ShouldIgnoreTarget reports true for the owner. A
            // null target always passes this check, so detaching still works.
            if (target != null && OwnerDocument != null && ShouldIgnoreTarget(OwnerDocument))
            {
                return;
            }

            // For the same target, the existing subscription is kept and the last point is
            // reapplied, so the handler is never added twice.
            if (HandlerTarget == (object)target)
            {

                ApplyHitPoint(LastPoint);
                return;
            }

            if (HandlerTarget != null)
            {

                // The old target is unsubscribed before the field is overwritten; after that line,
                // no reference to the old target remains for removing the handler.
                RemoveChangeHandler(HandlerTarget, new App.Docking3.ImageDockContent.ChangeHandler(HandleMouseMove));
            }

            HandlerTarget = target;

            if (HandlerTarget != null)
            {

                AddChangeHandler(HandlerTarget, new App.Docking3.ImageDockContent.ChangeHandler(HandleMouseMove));
            }

            // (-1, -1) stands for having no point yet; it is applied at once so the readouts
            // reflect the new target.
            LastPoint = new System.Drawing.Point(-1, -1);

            ApplyHitPoint(LastPoint);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private App.Docking3.ImageDockContent ResolveTarget()
        {
            // Each missing link returns null: no owner, or no dock panel. OwnerDocument must be a
            // MainForm, or the cast throws. The final 'as' gives null when the active document is
            // not an ImageDockContent.
            if (OwnerDocument == null)
            {
                return null;
            }
            if (((App.Docking4.MainForm)OwnerDocument).dockPanel == null)
            {
                return null;
            }
            return GetActiveDocument(((App.Docking4.MainForm)OwnerDocument).dockPanel) as App.Docking3.ImageDockContent;
        }
    }
}
