/*
 * Builds a dockable side panel that hosts an EditorPanel beneath a ProfileEditor and keeps the
 * editor's view active or torn down to match the panel's visibility and dock state. The
 * constructor only styles the empty panel. The child controls are created on the first BuildLayout
 * call, which UpdateItem triggers once a live ImageDockContent arrives. After that, UpdateItem
 * sends each new item to both children. The visibility, dock-state and release paths call
 * RefreshState on the editor while the panel is shown, and Teardown when it is hidden. Most static
 * helpers take plain objects and cast them to the expected WinForms or docking type before acting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using LoadEvents;
using Palette;
using RawProfileEditor;
using Ui.Fonts;
using WeifenLuo.WinFormsUI.Docking;
namespace Docking.Views {
    public partial class DocumentPanel : DockContent {
        /// <summary>
        /// The MainForm passed to the constructor, stored as object and cast back to MainForm when
        /// the editor attaches to it or the fallback item is fetched.
        /// </summary>
        private readonly object host;
        /// <summary>
        /// Stays null until BuildLayout runs; a non-null value marks the layout as built and
        /// enables every view-lifecycle call below.
        /// </summary>
        private object editor;
        private object profileEditor;
        /// <summary>
        /// Holds the last item given to UpdateItem; BuildLayout prefers it over the host's own
        /// content.
        /// </summary>
        private object currentItem;
        public DocumentPanel(MainForm mainForm) {
            Initialize();
            // Runs before host is assigned, so neither startup call can rely on the host form.
            PrepareForm(this);
            host = (object)mainForm;
            SetText(this, Translate(GetResource(1196)));
            SetControlName(this, GetResource(145752));
            SetShowHint(this, DockState.DockRight);
            SetDockAreas(this, DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight);
            // Closing the panel hides it rather than disposing it, so the built editor and its
            // subscription can survive a close and reopen.
            SetHideOnClose(this, true);
            SetFont(this, GetDefaultFont());
            SetBackColor(this, ThemeColors.DarkGray42);
            SetForeColor(this, ThemeColors.Gray162);
            SetClientSize(this, new System.Drawing.Size(320, 640));
        }
        public bool BuildLayout() {
            ImageDockContent item;
            System.Windows.Forms.TableLayoutPanel layout;
            // Acts as a one-time guard: a second call leaves the existing controls alone and
            // returns false, which tells UpdateItem to push the item itself.
            if (editor != null) {
                return false;
            }
            ReportError(GetResource(145798));
            editor = (object)new EditorPanel();
            SetFont(editor, GetDefaultFont());
            SetDock(editor, System.Windows.Forms.DockStyle.Fill);
            SetDocument(editor, host);
            item = (ImageDockContent)currentItem;
            // Falls back to the host's current content when no item has been supplied, for example
            // when BuildLayout is called directly before UpdateItem.
            if (item == null && host != null) {
                item = (ImageDockContent)GetDocumentContent(host);
            }
            // A null item still gets through, but a disposed control is never handed to the
            // editor.
            if (item == null || !IsControlDisposed(item)) {
                SetItem(editor, item);
            }
            profileEditor = new ProfileEditor((MainForm)host, (EditorPanel)editor);
            ((EditorPanel)editor).AddSelectionChanged(new System.EventHandler<LoadEventArgs>(((ProfileEditor)profileEditor).HandleFileRequest));
            layout = new System.Windows.Forms.TableLayoutPanel();
            SetPanelName(layout, GetResource(145886));
            SetDock(layout, System.Windows.Forms.DockStyle.Fill);
            SetMargin(layout, System.Windows.Forms.Padding.Empty);
            SetPadding(layout, System.Windows.Forms.Padding.Empty);
            SetBackColor(layout, ThemeColors.DarkGray42);
            SetColumnCount(layout, 1);
            SetRowCount(layout, 2);
            AddColumnStyle(GetColumnStyles(layout), new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            // Row 0 is fixed at 22 pixels for the profile editor, and row 1 takes the rest; at the
            // initial 640-pixel client height the editor gets about 618 pixels.
            AddRowStyle(GetRowStyles(layout), new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22f));
            AddRowStyle(GetRowStyles(layout), new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            SetDock(profileEditor, System.Windows.Forms.DockStyle.Fill);
            SetDock(editor, System.Windows.Forms.DockStyle.Fill);
            AddControlAt(GetControls(layout), profileEditor, 0, 0);
            AddControlAt(GetControls(layout), editor, 0, 1);
            AddChildControl(GetChildControls(this), layout);
            SetBorderStyle(editor, System.Windows.Forms.BorderStyle.None);
            // A freshly built panel that is not on screen starts torn down, so the editor does not
            // stay live while hidden.
            if (!IsVisible(this) || GetDockState(this) == DockState.Hidden || GetDockState(this) == DockState.Unknown) {
                CloseView(editor);
            } else {
                StopView(editor);
            }
            ReportError(GetResource(145946));
            return true;
        }
        public void UpdateItem(ImageDockContent item) {
            bool built = false;
            // Stored before building so BuildLayout picks this item up through currentItem instead
            // of the host's content.
            this.currentItem = (object)item;
            if (item != null && !IsControlDisposed(item)) {
                built = BuildLayout();
            }
            // When BuildLayout just ran, it has already passed the item to the editor, so this
            // skips a second hand-off. Otherwise a null or disposed item still reaches an existing
            // editor.
            if (editor != null && !built) {
                SetItem(editor, item);
            }
            // The profile editor receives every item, including null or disposed ones, once it
            // exists.
            if (profileEditor != null) {
                SetPresenterItem(profileEditor, item);
            }
        }
        public void ReleaseView() {
            // Tears down the editor regardless of the panel's visibility, unlike ReleaseResources,
            // which decides by visibility and dock state.
            if (editor != null) {
                CloseView(editor);
            }
        }
        public void ReleaseResources() {
            if (editor == null) {
                return;
            }
            // Uses the same test as the end of BuildLayout: hidden, Hidden or Unknown dock state
            // means Teardown, and anything else means RefreshState.
            if (!IsVisible(this) || GetDockState(this) == DockState.Hidden || GetDockState(this) == DockState.Unknown) {
                CloseView(editor);
            } else {
                StopView(editor);
            }
        }
        protected override void OnVisibleChanged(System.EventArgs e) {
            // The editor is updated before the base handler raises VisibleChanged, so subscribers
            // see it already refreshed or torn down.
            if (editor != null) {
                if (IsVisible(this)) {
                    StopView(editor);
                } else {
                    CloseView(editor);
                }
            }
            base.OnVisibleChanged(e);
        }
        protected override void Dispose(bool disposing) {
            // Only unsubscribes when both children exist, which is true only after BuildLayout has
            // run.
            if (disposing && editor != null && profileEditor != null) {
                ((EditorPanel)editor).RemoveSelectionChanged(new System.EventHandler<LoadEventArgs>(((ProfileEditor)profileEditor).HandleFileRequest));
            }
            base.Dispose(disposing);
        }
        protected override void OnDockStateChanged(System.EventArgs e) {
            if (editor != null) {
                // Decides by dock state alone; a Visible flag of false does not cause Teardown
                // here.
                if (GetDockState(this) == DockState.Hidden || GetDockState(this) == DockState.Unknown) {
                    CloseView(editor);
                } else {
                    StopView(editor);
                }
            }
            base.OnDockStateChanged(e);
        }
        internal static void Initialize() {
            Diagnostics2.Bootstrapper.agzk();
        }
        internal static void PrepareForm(object form) {
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }
        internal static object GetResource(int id) {
            // Returns a resource string by numeric id; callers cast the result to string where a
            // string is needed.
            return (object)Resources2.ResourceStrings.agwv(id);
        }
        internal static object Translate(object value) {
            return (object)Localization.CultureSettings.ResolveCultureName(value);
        }
        internal static void SetText(object target, object value) {
            ((Control)target).Text = (string)value;
        }
        internal static void SetControlName(object target, object value) {
            ((Control)target).Name = (string)value;
        }
        internal static void SetShowHint(object target, DockState value) {
            ((DockContent)target).ShowHint = value;
        }
        internal static void SetDockAreas(object target, DockAreas value) {
            ((DockContent)target).DockAreas = value;
        }
        internal static void SetHideOnClose(object target, bool value) {
            ((DockContent)target).HideOnClose = value;
        }
        internal static object GetDefaultFont() {
            return (object)AppFonts.CreateRegularFont();
        }
        internal static void SetFont(object target, object value) {
            ((Control)target).Font = (Font)value;
        }
        internal static void SetBackColor(object target, System.Drawing.Color value) {
            ((Control)target).BackColor = value;
        }
        internal static void SetForeColor(object target, System.Drawing.Color value) {
            ((Control)target).ForeColor = value;
        }
        internal static void SetClientSize(object target, System.Drawing.Size value) {
            ((Form)target).ClientSize = value;
        }
        /// <summary>
        /// Despite its name, this writes the message as a log entry; BuildLayout calls it at the
        /// start and end of building.
        /// </summary>
        internal static void ReportError(object message) {
            Launcher.Program.WriteLogEntry((string)message);
        }
        internal static void SetDock(object target, DockStyle value) {
            ((Control)target).Dock = value;
        }
        internal static void SetDocument(object target, object value) {
            ((EditorPanel)target).Attach((MainForm)value);
        }
        /// <summary>
        /// Supplies the fallback item BuildLayout uses when currentItem is null; the result is cast
        /// to ImageDockContent by the caller.
        /// </summary>
        internal static object GetDocumentContent(object value) {
            return (object)((MainForm)value).HostContent();
        }
        /// <summary>
        /// Throws on a null target, which is why callers test for null before asking.
        /// </summary>
        internal static bool IsControlDisposed(object target) {
            return ((Control)target).IsDisposed;
        }
        /// <summary>
        /// Hands the item to the editor's HandleEvent, with a direct cast, so a
        /// non-ImageDockContent value throws.
        /// </summary>
        internal static void SetItem(object target, object value) {
            ((EditorPanel)target).HandleEvent((ImageDockContent)value);
        }
        internal static void SetPanelName(object target, object value) {
            ((Control)target).Name = (string)value;
        }
        internal static void SetMargin(object target, System.Windows.Forms.Padding value) {
            ((Control)target).Margin = value;
        }
        internal static void SetPadding(object target, System.Windows.Forms.Padding value) {
            ((Control)target).Padding = value;
        }
        internal static void SetColumnCount(object target, int value) {
            ((TableLayoutPanel)target).ColumnCount = value;
        }
        internal static void SetRowCount(object target, int value) {
            ((TableLayoutPanel)target).RowCount = value;
        }
        internal static object GetColumnStyles(object target) {
            return ((TableLayoutPanel)target).ColumnStyles;
        }
        internal static int AddColumnStyle(object target, object value) {
            return ((TableLayoutColumnStyleCollection)target).Add((ColumnStyle)value);
        }
        internal static object GetRowStyles(object target) {
            return ((TableLayoutPanel)target).RowStyles;
        }
        internal static int AddRowStyle(object target, object value) {
            return ((TableLayoutRowStyleCollection)target).Add((RowStyle)value);
        }
        internal static object GetControls(object target) {
            return ((TableLayoutPanel)target).Controls;
        }
        /// <summary>
        /// Places the control at the given column and row of the TableLayoutPanel's control
        /// collection.
        /// </summary>
        internal static void AddControlAt(object target, object control, int column, int row) {
            ((TableLayoutControlCollection)target).Add((Control)control, column, row);
        }
        internal static object GetChildControls(object target) {
            return ((Control)target).Controls;
        }
        internal static void AddChildControl(object target, object control) {
            ((Control.ControlCollection)target).Add((Control)control);
        }
        /// <summary>
        /// Requires a UserControl, so the editor passed here must derive from it.
        /// </summary>
        internal static void SetBorderStyle(object target, BorderStyle value) {
            ((UserControl)target).BorderStyle = value;
        }
        internal static bool IsVisible(object target) {
            return ((Control)target).Visible;
        }
        internal static DockState GetDockState(object target) {
            return ((DockContent)target).DockState;
        }
        /// <summary>
        /// Backs the shown-panel branch of every lifecycle check by calling RefreshState.
        /// </summary>
        internal static void StopView(object target) {
            ((EditorPanel)target).RefreshState();
        }
        /// <summary>
        /// Backs the hidden-panel branch by calling Teardown on the editor.
        /// </summary>
        internal static void CloseView(object target) {
            ((EditorPanel)target).Teardown();
        }
        /// <summary>
        /// Forwards the item to ProfileEditor.SetDocument; UpdateItem calls it for every item once
        /// the profile editor exists.
        /// </summary>
        internal static void SetPresenterItem(object target, object value) {
            ((ProfileEditor)target).SetDocument((ImageDockContent)value);
        }
    }
}
