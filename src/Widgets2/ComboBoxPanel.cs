/*
 * Builds a fixed-height row with a caption label on the left and an owner-drawn drop-down list on
 * the right, and re-raises the list's selection changes as its own selectionChanged notification.
 * The constructor creates both children, fills the list and selects the first item, and only then
 * hooks selection changes. LayoutControls then sizes the list through
 * TextWidthCalculator.ComputeSlot and gives the label the space to its left. DrawComboItem paints
 * every row itself, choosing colours from the adjustmentActive flag and showing customText in the
 * closed box when it is set. Nearly every framework access goes through small static helpers that
 * take object and cast to the expected control type.
 */
namespace Widgets2 {
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using Palette;
    using bb;
    using Ui.WheelMessages;
    using Ui.Input;
    using TextLayout;

    /// <summary>
    /// Labelled, owner-drawn combo box that follows the adjustment visual state.
    /// </summary>
    public partial class ComboBoxPanel : UserControl, AdjustmentSlider {

        /// <summary>
        /// Both children are stored as object and reach the framework only through the static
        /// helpers below, which cast them to Label, Control, ComboBox or ListControl as each call
        /// needs.
        /// </summary>
        private readonly object captionLabel;
        private readonly object comboBox;
        /// <summary>
        /// While non-empty, this text is drawn in the closed box in place of the selected item;
        /// SetItems resets it to null when the list ends up empty.
        /// </summary>
        private object customText;
        /// <summary>
        /// Selects between the two colour sets in SetAdjustmentVisualState and DrawComboItem; the
        /// constructor sets it to true and paints the matching active colours directly.
        /// </summary>
        private bool adjustmentActive;
        /// <summary>
        /// Subscriber list for selection changes; it is changed only through the compare-and-swap
        /// loops below and read once per raise in OnComboSelectedIndexChanged.
        /// </summary>
        private EventHandler selectionChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSelectionChanged(EventHandler value) {
            // Lock-free subscribe: combine against a snapshot and publish only if the field still
            // holds that snapshot; if another thread replaced it in between, CompareExchange
            // returns the newer list and the loop retries with it, so no concurrent subscription
            // is lost.
            EventHandler h = this.selectionChanged;
            EventHandler h2;
            do {
                h2 = h;
                EventHandler value2 = (EventHandler)CombineHandlers(h2, value);
                h = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, h2);
            }
            while ((object)h != (object)h2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveSelectionChanged(EventHandler value) {
            // Same retry loop as AddSelectionChanged; removing a handler that was never added
            // leaves the list as it was, and removing the last one leaves the field null.
            EventHandler h = this.selectionChanged;
            EventHandler h2;
            do {
                h2 = h;
                EventHandler value2 = (EventHandler)RemoveHandler(h2, value);
                h = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, h2);
            }
            while ((object)h != (object)h2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ComboBoxPanel(string labelText, string[] items) {

            // Both InitializeApp here and EnsureRuntimeLoaded below call Bootstrapper.agzk before
            // any control property is touched.
            InitializeApp();
            adjustmentActive = true;
            EnsureRuntimeLoaded(this);
            // Changing Height can raise OnResize before either child exists; LayoutControls
            // returns early while a field is still null.
            SetHeight(this, 26);
            SetBackColor(this, ThemeColors.Gray48);
            SetForeColor(this, ThemeColors.Gray162);

            captionLabel = new Label();
            SetText(captionLabel, labelText);
            SetAutoSize(captionLabel, false);
            SetTextAlign(captionLabel, ContentAlignment.MiddleLeft);
            SetForeColor(captionLabel, ThemeColors.Gray162);
            // Only the position and height stick; LayoutControls overwrites the 100 width on every
            // layout pass.
            SetLocation(captionLabel, new Point(0, 2));
            SetSize(captionLabel, new Size(100, 22));

            // Created as WheelMessageControl, but every helper casts it to ComboBox or
            // ListControl, so that type has to derive from ComboBox.
            comboBox = new WheelMessageControl();
            // DropDownList lets the user pick only listed items, and OwnerDrawFixed hands every
            // row and the closed box to DrawComboItem.
            SetDropDownStyle(comboBox, ComboBoxStyle.DropDownList);
            SetBackColor(comboBox, ThemeColors.Gray44);
            SetForeColor(comboBox, ThemeColors.Gray208);
            SetFlatStyle(comboBox, FlatStyle.Flat);
            SetDrawMode(comboBox, DrawMode.OwnerDrawFixed);
            AddDrawItemHandler(comboBox, new DrawItemEventHandler(DrawComboItem));

            object itemCollection = GetItems(comboBox);
            // A null array becomes an empty one; AddItems casts to object[], which a string[]
            // satisfies through array covariance.
            object itemArray = items ?? new string[0];
            AddItems(itemCollection, itemArray);
            // ApplyFont receives the array exactly as passed, null included, together with the
            // panel's current font.
            ApplyFont(items, GetFont(this));

            // Selecting the first item when there is one makes GetSelectedItemText return it
            // instead of an empty string.
            if (CountItems(GetItems(comboBox)) > 0) {
                SetListSelectedIndex(comboBox, 0);
            }

            // Hooked after the initial selection, so setting index 0 above raises no
            // selectionChanged; later changes, including those made by SetItems and
            // SetSelectedIndex, do.
            AddListSelectedIndexChanged(comboBox, new EventHandler(OnComboSelectedIndexChanged));
            AddControl(GetControls(this), captionLabel);
            AddControl(GetControls(this), comboBox);
            LayoutControls();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSelectedItemText() {
            // SelectedItem is null when nothing is selected, for example with an empty list, and
            // the method then returns an empty string.
            object selectedItem = GetSelectedItem(comboBox);
            return selectedItem != null ? selectedItem.ToString() : string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyName(string displayValue) {

            // Names the inner list rather than the panel, so name lookups and accessibility tools
            // see the list itself.
            SetName(comboBox, displayValue);
            SetAccessibleName(comboBox, displayValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCustomText() => (string)customText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCustomText(string value) {

            // Ordinal comparison in which two nulls count as equal, so setting the same value
            // again causes no repaint.
            if (StringEquals(customText, value, StringComparison.Ordinal)) {
                return;
            }

            customText = value;
            // Only the list is repainted, because customText affects nothing but the edit portion
            // drawn by DrawComboItem.
            InvalidateControl(comboBox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSelectedIndex() => GetListSelectedIndex(comboBox);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSelectedIndex(int value) {

            // Out-of-range values, -1 included, are silently ignored rather than clearing the
            // selection or throwing; with 3 items, 3 is dropped and 2 is applied.
            if (value < 0 || value >= CountItems(GetItems(comboBox))) {
                return;
            }

            SetListSelectedIndex(comboBox, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetItemCount() => CountItems(GetItems(comboBox));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCaption() => captionLabel != null ? (string)GetText(captionLabel) : string.Empty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCaption(string value) {

            if (this.captionLabel != null) {
                SetText(captionLabel, value ?? string.Empty);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetItems(string[] value) {

            int selectedIndex;

            // Read before Clear, which leaves nothing selected.
            selectedIndex = GetListSelectedIndex(comboBox);
            // BeginUpdate and EndUpdate keep the list from redrawing while it is cleared and
            // refilled.
            BeginItemUpdate(comboBox);
            ClearItems(GetItems(comboBox));

            object items = GetItems(comboBox);
            object itemArray = value ?? new string[0];
            AddItems(items, itemArray);

            EndItemUpdate(comboBox);
            ApplyFont(value, GetFont(this));

            if (CountItems(GetItems(comboBox)) > 0) {
                // Clamps the old index into the new range: old 5 with 3 new items gives Max(0,
                // Min(5, 2)) = 2, and old -1 gives Max(0, -1) = 0, so a non-empty list always ends
                // with a selection.
                SetListSelectedIndex(comboBox, Maximum(0, Minimum(selectedIndex, CountItems(GetItems(comboBox)) - 1)));
            }
            else {
                // With no items there is nothing for custom text to stand in for, so it is
                // dropped.
                customText = null;
            }

            LayoutControls();
            // Passing true repaints the label and list along with the panel.
            InvalidateWithChildren(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAdjustmentVisualState(bool value) {

            // Repeated calls with the same value do nothing; because the constructor starts at
            // true, a first call with true repaints nothing.
            if (adjustmentActive == value) {
                return;
            }

            adjustmentActive = value;

            // The true branch repeats the colours the constructor applies, so both states can be
            // entered and left any number of times.
            SetBackColor(this, value ? ThemeColors.Gray48 : ThemeColors.Gray40);
            SetForeColor(this, value ? ThemeColors.Gray162 : ThemeColors.Gray138);

            if (captionLabel != null) {
                SetForeColor(captionLabel, value ? ThemeColors.Gray162 : ThemeColors.Gray138);
            }

            if (comboBox != null) {
                // Setting the colours alone does not repaint the owner-drawn rows; the invalidate
                // makes DrawComboItem run again with the new adjustmentActive value.
                SetBackColor(comboBox, value ? ThemeColors.Gray44 : ThemeColors.Gray38Secondary);
                SetForeColor(comboBox, value ? ThemeColors.Gray208 : ThemeColors.Gray138);
                InvalidateControl(comboBox);
            }

            InvalidateWithChildren(this, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            // Re-runs layout on every size change so the list keeps its right-aligned slot.
            this.LayoutControls();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseWheel(MouseEventArgs e) {
            // base.OnMouseWheel is not called; the delta goes to MouseWheelRouter.RouteWheel with
            // the panel as the source.
            ScrollByWheel(this, GetWheelDelta(e));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutControls() {

            // Guards the call OnResize can make from inside the constructor before both children
            // are assigned.
            if (captionLabel == null || comboBox == null) {
                return;
            }

            Size clientSize = GetClientSize(this);
            // Worked example: a 300 client width for which ComputeSlot returns 180 puts the list
            // at x = 120, width 180, y = 1, height 22, and the label then gets Max(40, 116) = 116.
            int comboWidth = GetScaledValue(clientSize.Width);

            SetBounds5(comboBox, GetClientSize(this).Width - comboWidth, 1, comboWidth, 22);
            // The label keeps a 4 gap before the list but never narrows below 40, even if that
            // makes it overlap the list.
            SetWidth(captionLabel, Maximum(40, GetLeft(comboBox) - 4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawComboItem(object sender, DrawItemEventArgs e) {

            Color backColor;
            Color foreColor;
            SolidBrush backBrush;
            bool isEditPortion;

            // Index is -1 when there is no item to draw, such as the closed box with nothing
            // selected; nothing, not even the background, is painted then.
            if (GetItemIndex(e) < 0) {
                return;
            }

            bool selected = (GetItemState(e) & DrawItemState.Selected) == DrawItemState.Selected;

            // In the inactive state selection is not highlighted: every row gets the same
            // background and text colour.
            if (adjustmentActive) {
                backColor = selected ? ThemeColors.Gray52 : ThemeColors.Gray44;
                foreColor = selected ? ThemeColors.Gray208 : ThemeColors.Gray162;
            }
            else {
                backColor = ThemeColors.Gray38Secondary;
                foreColor = ThemeColors.Gray138;
            }

            // A fresh brush per row, released in the finally block even if painting throws.
            backBrush = new SolidBrush(backColor);

            try {

                object graphics = GetGraphics(e);

                FillBackground(graphics, backBrush, GetBounds(e));

                // ComboBoxEdit marks the closed box rather than a row of the open list; only there
                // may custom text replace the item.
                isEditPortion = (GetItemState(e) & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit;

                // Falls back to the item's own ToString whenever customText is null or empty, and
                // always for rows in the open list.
                string text = isEditPortion && !IsEmptyText(customText)
                    ? (string)customText
                    : GetItemAt(GetItems(comboBox), GetItemIndex(e)).ToString();

                // Insets the text 6 on the left and 2 on the right: bounds (0, 0, 120, 20) give a
                // text area of (6, 0, 112, 20).
                Rectangle textBounds = new Rectangle(
                    GetBounds(e).Left + 6,
                    GetBounds(e).Top,
                    GetBounds(e).Width - 8,
                    GetBounds(e).Height);

                // Text that does not fit ends in an ellipsis and is centred vertically in the row.
                DrawItemText(graphics, text, GetItemFont(e), textBounds, foreColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            }

            finally {
                DisposeResource(backBrush);
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnComboSelectedIndexChanged(object sender, EventArgs e) {

            // Copied to a local first, so an unsubscribe on another thread between the null check
            // and the call cannot make the invoke hit null.
            EventHandler handler = this.selectionChanged;
            if (handler == null) {
                return;
            }

            // Subscribers see the panel as sender, not the inner list, and always get
            // EventArgs.Empty.
            InvokeHandler(handler, this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CombineHandlers(object p1, object p2) =>
            Delegate.Combine((Delegate)p1, (Delegate)p2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object RemoveHandler(object p1, object p2) =>
            Delegate.Remove((Delegate)p1, (Delegate)p2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeApp() => Diagnostics2.Bootstrapper.agzk();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetHeight(object p1, int p2) {
            ((Control)p1).Height = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBackColor(object p1, Color p2) {
            ((Control)p1).BackColor = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetForeColor(object p1, Color p2) {
            ((Control)p1).ForeColor = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetText(object p1, object p2) {
            ((Control)p1).Text = (string)p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoSize(object p1, bool p2) {
            ((Control)p1).AutoSize = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTextAlign(object p1, ContentAlignment p2) {
            ((Label)p1).TextAlign = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLocation(object p1, Point p2) {
            ((Control)p1).Location = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSize(object p1, Size p2) {
            ((Control)p1).Size = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDropDownStyle(object p1, ComboBoxStyle p2) {
            ((ComboBox)p1).DropDownStyle = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFlatStyle(object p1, FlatStyle p2) {
            ((ComboBox)p1).FlatStyle = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDrawMode(object p1, DrawMode p2) {
            ((ComboBox)p1).DrawMode = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddDrawItemHandler(object p1, object p2) {
            ((ComboBox)p1).DrawItem += (DrawItemEventHandler)p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItems(object p1) =>
            ((ComboBox)p1).Items;

        /// <summary>
        /// Appends rather than replaces; SetItems clears the collection first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddItems(object p1, object p2) {
            ((ComboBox.ObjectCollection)p1).AddRange((object[])p2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFont(object p1) =>
            ((Control)p1).Font;

        /// <summary>
        /// Forwards the item array and font unchanged to TextWidthCalculator.UpdateMaxWidth.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyFont(object p1, object p2) =>
            TextWidthCalculator.UpdateMaxWidth(p1, p2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int CountItems(object p1) =>
            ((ComboBox.ObjectCollection)p1).Count;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetListSelectedIndex(object p1, int p2) {
            ((ListControl)p1).SelectedIndex = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddListSelectedIndexChanged(object p1, object p2) {
            ((ComboBox)p1).SelectedIndexChanged += (EventHandler)p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetControls(object p1) =>
            ((Control)p1).Controls;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddControl(object p1, object p2) {
            ((Control.ControlCollection)p1).Add((Control)p2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSelectedItem(object p1) =>
            ((ComboBox)p1).SelectedItem;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetName(object p1, object p2) {
            ((Control)p1).Name = (string)p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAccessibleName(object p1, object p2) {
            ((Control)p1).AccessibleName = (string)p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object p1, object p2, StringComparison p3) =>
            string.Equals((string)p1, (string)p2, p3);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvalidateControl(object p1) {
            ((Control)p1).Invalidate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetListSelectedIndex(object p1) =>
            ((ListControl)p1).SelectedIndex;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetText(object p1) =>
            ((Control)p1).Text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginItemUpdate(object p1) {
            ((ComboBox)p1).BeginUpdate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearItems(object p1) {
            ((ComboBox.ObjectCollection)p1).Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EndItemUpdate(object p1) {
            ((ComboBox)p1).EndUpdate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Minimum(int p1, int p2) =>
            Math.Min(p1, p2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Maximum(int p1, int p2) =>
            Math.Max(p1, p2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvalidateWithChildren(object p1, bool p2) {
            ((Control)p1).Invalidate(p2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetWheelDelta(object p1) =>
            ((MouseEventArgs)p1).Delta;

        /// <summary>
        /// Forwards the panel and raw wheel delta to MouseWheelRouter.RouteWheel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ScrollByWheel(object p1, int p2) =>
            MouseWheelRouter.RouteWheel(p1, p2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Size GetClientSize(object p1) =>
            ((Control)p1).ClientSize;

        /// <summary>
        /// Its result becomes the list width in LayoutControls, measured from the panel's right
        /// edge.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetScaledValue(int p1) =>
            TextWidthCalculator.ComputeSlot(p1);

        /// <summary>
        /// Sets position and size in one call, so the list is laid out once instead of once per
        /// property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBounds5(object p1, int p2, int p3, int p4, int p5) {
            ((Control)p1).SetBounds(p2, p3, p4, p5);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetLeft(object p1) =>
            ((Control)p1).Left;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWidth(object p1, int p2) {
            ((Control)p1).Width = p2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetItemIndex(object p1) =>
            ((DrawItemEventArgs)p1).Index;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DrawItemState GetItemState(object p1) =>
            ((DrawItemEventArgs)p1).State;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGraphics(object p1) =>
            ((DrawItemEventArgs)p1).Graphics;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Rectangle GetBounds(object p1) =>
            ((DrawItemEventArgs)p1).Bounds;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FillBackground(object p1, object p2, Rectangle p3) {
            ((Graphics)p1).FillRectangle((Brush)p2, p3);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEmptyText(object p1) =>
            string.IsNullOrEmpty((string)p1);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemAt(object p1, int p2) =>
            ((ComboBox.ObjectCollection)p1)[p2];

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemFont(object p1) =>
            ((DrawItemEventArgs)p1).Font;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DrawItemText(object p1, object p2, object p3, Rectangle p4, Color p5, TextFormatFlags p6) {
            // TextRenderer draws through GDI and takes the colour directly, so no brush is needed
            // for the text.
            TextRenderer.DrawText((IDeviceContext)p1, (string)p2, (Font)p3, p4, p5, p6);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeResource(object p1) {
            ((IDisposable)p1).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeHandler(object p1, object p2, object p3) {
            ((EventHandler)p1).Invoke(p2, (EventArgs)p3);
        }

        /// <summary>
        /// The control argument is not used; the call is the same Bootstrapper.agzk that
        /// InitializeApp makes.
        /// </summary>
        internal static void EnsureRuntimeLoaded(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
