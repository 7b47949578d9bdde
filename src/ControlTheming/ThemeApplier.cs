/*
 * Applies one fixed dark gray color scheme to Windows Forms controls and windows. ThemeFormWindow
 * sets a form's icon and its own colors. ThemeChildTree styles a control by its type, then calls
 * itself on every child, so a whole tree is themed from the top down. WrapAsThemedForm creates a
 * host for a form and then runs both passes, and ApplyReadOnlyToggle switches a text box between
 * an editable look and a read-only look. The palette is fixed once in the static constructor. The
 * application icon is loaded lazily and kept in one static cache shared by all forms.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ControlTheming
{
    /// <summary>
    /// Most property accesses go through one-line internal helpers that take object and cast it.
    /// Passing the wrong control type therefore fails with InvalidCastException inside the helper,
    /// not at the caller. All four public entry points return early on null or disposed controls.
    /// </summary>
    internal static class ThemeApplier
    {
        /// <summary>
        /// The palette is assigned only in the static constructor, so these values stay the same
        /// for the whole process. The grays rise in brightness as DeepShade 38, BorderShade 40,
        /// DarkestShade 42, DarkShade 48, MidShade 52 and HoverShade 62. The text colors rise as
        /// DimText 138, MutedText 166 and LightText 210.
        /// </summary>
        public static readonly Color DarkestShade;
        public static readonly Color DarkShade;
        public static readonly Color MidShade;
        public static readonly Color DeepShade;
        public static readonly Color HoverShade;
        public static readonly Color BorderShade;
        public static readonly Color LightText;
        public static readonly Color MutedText;
        public static readonly Color DimText;
        public static readonly Color AccentBlue;
        /// <summary>
        /// Declared as object, this holds the loaded Icon. It stays null when both icon sources
        /// fail, so each later lookup tries both sources again.
        /// </summary>
        private static object cachedIcon;

        /// <summary>
        /// Themes only the form's own surface: the icon when ShowIcon is set, then a DarkestShade
        /// background with LightText. Child controls are left as they are; ThemeChildTree styles
        /// those.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ThemeFormWindow(object form)
        {
            if (form == null)
            {
                return;
            }

            // IsControlDisposed casts to Control, so a non-Control argument throws instead of
            // being skipped. The null check above runs first because the helper would throw on
            // null.
            if (IsControlDisposed(form))
            {
                return;
            }

            // The first call can read the icon from disk; later calls reuse the cached icon.
            ApplyIcon(form);
            SetBackColor(form, DarkestShade);
            SetForeColor(form, LightText);
        }

        /// <summary>
        /// Returns null on null or disposed input, and no host is created in that case. The cast
        /// below requires a Form, so any other control throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static t.PanelHost WrapAsThemedForm(object form)
        {
            t.PanelHost host;

            if (form == null)
            {
                return null;
            }

            if (IsControlDisposed(form))
            {
                return null;
            }

            // The host is built before theming. The form's colors are then set twice with the same
            // values: once by ThemeFormWindow, which also sets the icon, and once by the Form
            // branch of StyleControl during the tree pass.
            host = new t.PanelHost((System.Windows.Forms.Form)form, true, false);
            ApplyFormTheme(form);
            ApplyChildControlTheme(form);
            return host;
        }

        /// <summary>
        /// Walks the tree depth first and in pre-order: the control is styled before any child is
        /// visited. The CheckBox and RadioButton branches rely on this order, because they copy the
        /// parent's already themed background. Recursion runs through ApplyChildControlTheme, so
        /// the stack depth equals the nesting depth of the controls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ThemeChildTree(object control)
        {
            System.Collections.IEnumerator enumerator;

            if (control == null)
            {
                return;
            }

            if (IsControlDisposed(control))
            {
                return;
            }

            ApplyControlStyle(control);

            // Control.ControlCollection derives from ArrangedElementCollection, so that cast in
            // GetLayoutEnumerator succeeds for any control's Controls.
            enumerator = (System.Collections.IEnumerator)GetLayoutEnumerator(GetControls(control));

            try
            {
                while (MoveNextItem(enumerator))
                {
                    // Each child goes back into ThemeChildTree through ApplyChildControlTheme, so
                    // its own children are themed as well.
                    System.Windows.Forms.Control child = (System.Windows.Forms.Control)GetCurrent(enumerator);
                    ApplyChildControlTheme(child);
                }
            }
            finally
            {
                // Mirrors what foreach does: the enumerator is disposed if it supports
                // IDisposable, even when styling a child throws.
                System.IDisposable disposable = enumerator as System.IDisposable;
                if (disposable != null)
                {
                    DisposeEnumerator(disposable);
                }
            }
        }

        /// <summary>
        /// Example: editable=true gives ReadOnly=false with MidShade (52) on LightText (210).
        /// editable=false gives ReadOnly=true with DeepShade (38) on DimText (138). Text is
        /// darkened along with the background, so a locked box reads as inactive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ApplyReadOnlyToggle(object textBox, bool editable)
        {
            if (textBox == null)
            {
                return;
            }

            if (IsControlDisposed(textBox))
            {
                return;
            }

            // SetReadOnly casts to TextBoxBase, so a non-text control throws here before any color
            // changes.
            SetReadOnly(textBox, !editable);
            SetBackColor(textBox, editable ? MidShade : DeepShade);
            SetForeColor(textBox, editable ? LightText : DimText);
        }

        /// <summary>
        /// The first matching branch wins and returns, and a control that matches none keeps its
        /// colors. Order matters for subclasses. CheckBox and RadioButton derive from ButtonBase,
        /// not Button, so they pass the Button branch and get their own handling. z.ChoiceBox is
        /// tested only inside the ComboBox branch, so it receives the ComboBox styling first and
        /// then its extra call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void StyleControl(object control)
        {
            System.Windows.Forms.Button button;
            System.Windows.Forms.ComboBox comboBox;
            z.ChoiceBox choiceBox;
            System.Windows.Forms.NumericUpDown numericUpDown;
            System.Windows.Forms.DataGridView grid;
            System.Windows.Forms.PropertyGrid propertyGrid;

            // Forms get the darkest surface. The container types below all get DarkShade, so
            // panels stand slightly lighter than the form behind them (48 against 42).
            if (control is System.Windows.Forms.Form)
            {
                SetBackColor(control, DarkestShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.Panel)
            {
                SetBackColor(control, DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.TableLayoutPanel)
            {
                SetBackColor(control, DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.FlowLayoutPanel)
            {
                SetBackColor(control, DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.GroupBox)
            {
                SetBackColor(control, DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.TabPage)
            {
                SetBackColor(control, DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            // A transparent background lets a label show its parent's color whatever that color
            // is. Control.BackColor rejects Color.Transparent on controls that don't support it,
            // and this method passes it only to Label, which does.
            if (control is System.Windows.Forms.Label)
            {
                SetBackColor(control, TransparentColor());
                SetForeColor(control, MutedText);
                return;
            }

            // TextBoxBase covers TextBox, RichTextBox and MaskedTextBox, which all get the
            // input-area color MidShade.
            if (control is System.Windows.Forms.TextBoxBase)
            {
                SetBackColor(control, MidShade);
                SetForeColor(control, LightText);
                return;
            }

            // CheckBox and RadioButton are ButtonBase but not Button, so this cast is null for
            // them and they fall through to their own branches.
            button = control as System.Windows.Forms.Button;
            if (button != null)
            {
                // Turning off UseVisualStyleBackColor makes the button draw BackColor. The Flat
                // style makes the FlatAppearance colors take effect. The result brightens with
                // interaction: 52 at rest, 62 under the mouse (HoverShade), 74 while pressed.
                SetVisualStyleBackColor(button, false);
                SetButtonFlatStyle(button, System.Windows.Forms.FlatStyle.Flat);
                SetBackColor(button, MidShade);
                SetForeColor(button, LightText);
                SetBorderColor(GetFlatAppearance(button), BorderShade);
                SetMouseOverColor(GetFlatAppearance(button), HoverShade);
                SetMouseDownColor(GetFlatAppearance(button), MakeColor(74, 74, 74));
                return;
            }

            // Copies the parent's current BackColor instead of a fixed color, so the box blends
            // into its container. Example: inside a GroupBox, already set to 48,48,48 by the
            // parent pass, the CheckBox gets 48; directly on a form it gets 42. With no parent it
            // falls back to DarkShade. Under a parent type that no branch matches, whatever color
            // that parent shows is copied.
            if (control is System.Windows.Forms.CheckBox)
            {
                SetBackColor(control, GetParent(control) != null ? GetBackColor(GetParent(control)) : DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.RadioButton)
            {
                SetBackColor(control, GetParent(control) != null ? GetBackColor(GetParent(control)) : DarkShade);
                SetForeColor(control, LightText);
                return;
            }

            // The flat style is set before the colors; a combo box in the system style can draw
            // without its BackColor.
            comboBox = control as System.Windows.Forms.ComboBox;
            if (comboBox != null)
            {
                SetComboFlatStyle(comboBox, System.Windows.Forms.FlatStyle.Flat);
                SetBackColor(comboBox, MidShade);
                SetForeColor(comboBox, LightText);
                // z.ChoiceBox is a ComboBox subclass here. ApplySchemeButtonColor runs after the
                // base colors are set.
                choiceBox = comboBox as z.ChoiceBox;
                if (choiceBox != null)
                {
                    ApplyCustomTheme(choiceBox);
                }
                return;
            }

            // NumericUpDown does not derive from TextBoxBase, so it needs its own branch to get
            // the text-box colors.
            numericUpDown = control as System.Windows.Forms.NumericUpDown;
            if (numericUpDown != null)
            {
                SetBackColor(numericUpDown, MidShade);
                SetForeColor(numericUpDown, LightText);
                return;
            }

            // Grids and property grids have colored parts beyond BackColor and ForeColor, so
            // separate routines set those parts.
            grid = control as System.Windows.Forms.DataGridView;
            if (grid != null)
            {
                ApplyGridTheme(grid);
                return;
            }

            propertyGrid = control as System.Windows.Forms.PropertyGrid;
            if (propertyGrid != null)
            {
                ApplyPropertyGridTheme(propertyGrid);
                return;
            }

            // List, ListView and TreeView controls share the input-area colors of text boxes.
            if (control is System.Windows.Forms.ListBox)
            {
                SetBackColor(control, MidShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.ListView)
            {
                SetBackColor(control, MidShade);
                SetForeColor(control, LightText);
                return;
            }

            if (control is System.Windows.Forms.TreeView)
            {
                SetBackColor(control, MidShade);
                SetForeColor(control, LightText);
            }
        }

        /// <summary>
        /// The grid body uses the panel color DarkShade, headers use the lighter MidShade, and a
        /// selected cell stands out in AccentBlue. Only DataGridView reaches this, through the grid
        /// branch of StyleControl.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void StyleGrid(object grid)
        {
            // While EnableHeadersVisualStyles is true, headers are drawn with the system visual
            // style and the header cell-style colors below are ignored.
            SetHeadersVisualStyles(grid, false);
            SetGridBackground(grid, DarkShade);
            SetGridLineColor(grid, BorderShade);
            SetGridBorderStyle(grid, System.Windows.Forms.BorderStyle.FixedSingle);

            // Selected body cells show white text on AccentBlue (72,128,192), the only non-gray
            // color in the palette.
            SetCellBackColor(GetDefaultCellStyle(grid), DarkShade);
            SetCellForeColor(GetDefaultCellStyle(grid), LightText);
            SetSelectionBackColor(GetDefaultCellStyle(grid), AccentBlue);
            SetSelectionForeColor(GetDefaultCellStyle(grid), WhiteColor());

            // Alternating rows at 38 against the 48 of normal rows produce a light banding.
            SetCellBackColor(GetAlternatingRowStyle(grid), MakeColor(38, 38, 38));
            SetCellForeColor(GetAlternatingRowStyle(grid), LightText);

            // Header selection colors equal the normal header colors, so selecting cells never
            // recolors the column headers.
            SetCellBackColor(GetColumnHeaderStyle(grid), MidShade);
            SetCellForeColor(GetColumnHeaderStyle(grid), LightText);
            SetSelectionBackColor(GetColumnHeaderStyle(grid), MidShade);
            SetSelectionForeColor(GetColumnHeaderStyle(grid), LightText);

            // Row headers use MutedText, so they read quieter than the column captions.
            SetCellBackColor(GetRowHeaderStyle(grid), MidShade);
            SetCellForeColor(GetRowHeaderStyle(grid), MutedText);
            SetSelectionBackColor(GetRowHeaderStyle(grid), MidShade);
            SetSelectionForeColor(GetRowHeaderStyle(grid), LightText);
        }

        /// <summary>
        /// The property area and its grid lines take the input and border shades. The help and
        /// command panes under it take DarkShade, the same as panels.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void StylePropertyGrid(object propertyGrid)
        {
            SetBackColor(propertyGrid, MidShade);
            SetViewBackColor(propertyGrid, MidShade);
            SetViewForeColor(propertyGrid, LightText);
            SetLineColor(propertyGrid, BorderShade);
            SetCategoryForeColor(propertyGrid, LightText);
            SetHelpBackColor(propertyGrid, DarkShade);
            SetHelpForeColor(propertyGrid, MutedText);
            SetCommandsBackColor(propertyGrid, DarkShade);
            SetCommandsForeColor(propertyGrid, LightText);
        }

        /// <summary>
        /// Forms with ShowIcon off return before any icon is loaded, so they cause no file access.
        /// A null icon leaves the form's current icon in place.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ApplyIconIfShown(object form)
        {
            System.Drawing.Icon icon;

            if (form == null)
            {
                return;
            }

            if (!GetShowIcon(form))
            {
                return;
            }

            // The cast is safe for null; a null result means both icon sources failed.
            icon = (System.Drawing.Icon)GetLoadedIcon();
            if (icon != null)
            {
                SetFormIcon(form, icon);
            }
        }

        /// <summary>
        /// Tries two sources in order and caches the first icon that loads. The first is the icon
        /// associated with the running executable. The second is an icon file in the application
        /// base directory, named by a resource string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static System.Drawing.Icon LoadApplicationIcon()
        {
            if (cachedIcon != null)
            {
                return (System.Drawing.Icon)cachedIcon;
            }

            // Any exception is swallowed, so a failure here only means going on to the second
            // source.
            try
            {
                string executablePath = (string)GetExecutablePath();
                // Both the empty-path check and the existence check run first, so
                // ExtractAssociatedIcon sees only a path to an existing file.
                if (!IsEmptyPath(executablePath) && FileExists(executablePath))
                {
                    cachedIcon = ExtractExeIcon(executablePath);
                }
            }
            catch
            {
            }

            // Stops when the executable's icon loaded, so the file fallback runs only when the
            // first source gave nothing.
            if (cachedIcon != null)
            {
                return (System.Drawing.Icon)cachedIcon;
            }

            try
            {
                // Path.Combine returns the second argument unchanged when it is a rooted path, so
                // the resource string can point outside the base directory.
                string iconPath = (string)CombinePaths(GetBaseDirectory(GetCurrentDomain()), GetResourceText(146030));
                if (FileExists(iconPath))
                {
                    // The Icon constructor throws on a file it cannot read as an icon; the empty
                    // catch turns that into a null result.
                    cachedIcon = new System.Drawing.Icon(iconPath);
                }
            }
            catch
            {
            }

            // Null when both sources fail. Nothing marks the failure, so the next call tries both
            // sources again.
            return (System.Drawing.Icon)cachedIcon;
        }

        /// <summary>
        /// Runs once, before the first use of any member of this class. InitializeResources is
        /// called before the palette fields are assigned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static ThemeApplier()
        {
            InitializeResources();

            DarkestShade = MakeColor(42, 42, 42);
            DarkShade = MakeColor(48, 48, 48);
            MidShade = MakeColor(52, 52, 52);
            DeepShade = MakeColor(38, 38, 38);
            HoverShade = MakeColor(62, 62, 62);
            BorderShade = MakeColor(40, 40, 40);
            LightText = MakeColor(210, 210, 210);
            MutedText = MakeColor(166, 166, 166);
            DimText = MakeColor(138, 138, 138);
            AccentBlue = MakeColor(72, 128, 192);
        }

        /// <summary>
        /// Throws InvalidCastException for non-Control arguments and NullReferenceException for
        /// null. Every caller in this class checks for null first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsControlDisposed(object control)
        {
            return ((System.Windows.Forms.Control)control).IsDisposed;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyIcon(object form)
        {
            ApplyIconIfShown(form);
        }

        /// <summary>
        /// Every themed color is written through this helper or SetForeColor, apart from the grid,
        /// property-grid and button-appearance setters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBackColor(object control, System.Drawing.Color color)
        {
            ((System.Windows.Forms.Control)control).BackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetForeColor(object control, System.Drawing.Color color)
        {
            ((System.Windows.Forms.Control)control).ForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyFormTheme(object form)
        {
            ThemeFormWindow(form);
        }

        /// <summary>
        /// Together with ThemeChildTree this forms the mutual recursion that visits the whole
        /// control tree.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyChildControlTheme(object control)
        {
            ThemeChildTree(control);
        }

        /// <summary>
        /// Only ThemeChildTree calls this, once per visited control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyControlStyle(object control)
        {
            StyleControl(control);
        }

        /// <summary>
        /// Returns the live Control.ControlCollection, typed as object so that GetLayoutEnumerator
        /// can take it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetControls(object control)
        {
            return ((System.Windows.Forms.Control)control).Controls;
        }

        /// <summary>
        /// Control.ControlCollection derives from ArrangedElementCollection, so the cast succeeds
        /// for any Controls collection.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLayoutEnumerator(object collection)
        {
            return ((System.Windows.Forms.Layout.ArrangedElementCollection)collection).GetEnumerator();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCurrent(object enumerator)
        {
            return ((System.Collections.IEnumerator)enumerator).Current;
        }

        /// <summary>
        /// Returns false once the collection is exhausted, which ends the child loop in
        /// ThemeChildTree.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool MoveNextItem(object enumerator)
        {
            return ((System.Collections.IEnumerator)enumerator).MoveNext();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeEnumerator(object disposable)
        {
            ((System.IDisposable)disposable).Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetReadOnly(object textBox, bool readOnly)
        {
            ((System.Windows.Forms.TextBoxBase)textBox).ReadOnly = readOnly;
        }

        /// <summary>
        /// Only the Label branch uses this.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Drawing.Color TransparentColor()
        {
            return System.Drawing.Color.Transparent;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetVisualStyleBackColor(object button, bool value)
        {
            ((System.Windows.Forms.ButtonBase)button).UseVisualStyleBackColor = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetButtonFlatStyle(object button, System.Windows.Forms.FlatStyle style)
        {
            ((System.Windows.Forms.ButtonBase)button).FlatStyle = style;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFlatAppearance(object button)
        {
            return ((System.Windows.Forms.ButtonBase)button).FlatAppearance;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBorderColor(object appearance, System.Drawing.Color color)
        {
            ((System.Windows.Forms.FlatButtonAppearance)appearance).BorderColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMouseOverColor(object appearance, System.Drawing.Color color)
        {
            ((System.Windows.Forms.FlatButtonAppearance)appearance).MouseOverBackColor = color;
        }

        /// <summary>
        /// FromArgb with three components sets alpha to 255, so every palette color is opaque. Each
        /// component must be between 0 and 255, or it throws ArgumentException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Drawing.Color MakeColor(int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(red, green, blue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMouseDownColor(object appearance, System.Drawing.Color color)
        {
            ((System.Windows.Forms.FlatButtonAppearance)appearance).MouseDownBackColor = color;
        }

        /// <summary>
        /// Null for a control not yet added to a container; the CheckBox and RadioButton branches
        /// fall back to DarkShade then.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetParent(object control)
        {
            return ((System.Windows.Forms.Control)control).Parent;
        }

        /// <summary>
        /// Control.BackColor returns the parent's color when none was set on the control itself, so
        /// an unstyled parent still gives a sensible color.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Drawing.Color GetBackColor(object control)
        {
            return ((System.Windows.Forms.Control)control).BackColor;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetComboFlatStyle(object comboBox, System.Windows.Forms.FlatStyle style)
        {
            ((System.Windows.Forms.ComboBox)comboBox).FlatStyle = style;
        }

        /// <summary>
        /// Casts to z.ChoiceBox and calls its ApplySchemeButtonColor. It is reached only from the
        /// ComboBox branch of StyleControl.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyCustomTheme(object choiceBox)
        {
            ((z.ChoiceBox)choiceBox).ApplySchemeButtonColor();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyGridTheme(object grid)
        {
            StyleGrid(grid);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyPropertyGridTheme(object propertyGrid)
        {
            StylePropertyGrid(propertyGrid);
        }

        /// <summary>
        /// The StyleGrid header colors show only when this is false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetHeadersVisualStyles(object grid, bool value)
        {
            ((System.Windows.Forms.DataGridView)grid).EnableHeadersVisualStyles = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetGridBackground(object grid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.DataGridView)grid).BackgroundColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetGridLineColor(object grid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.DataGridView)grid).GridColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetGridBorderStyle(object grid, System.Windows.Forms.BorderStyle style)
        {
            ((System.Windows.Forms.DataGridView)grid).BorderStyle = style;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDefaultCellStyle(object grid)
        {
            return ((System.Windows.Forms.DataGridView)grid).DefaultCellStyle;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCellBackColor(object style, System.Drawing.Color color)
        {
            ((System.Windows.Forms.DataGridViewCellStyle)style).BackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCellForeColor(object style, System.Drawing.Color color)
        {
            ((System.Windows.Forms.DataGridViewCellStyle)style).ForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSelectionBackColor(object style, System.Drawing.Color color)
        {
            ((System.Windows.Forms.DataGridViewCellStyle)style).SelectionBackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Drawing.Color WhiteColor()
        {
            return System.Drawing.Color.White;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSelectionForeColor(object style, System.Drawing.Color color)
        {
            ((System.Windows.Forms.DataGridViewCellStyle)style).SelectionForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAlternatingRowStyle(object grid)
        {
            return ((System.Windows.Forms.DataGridView)grid).AlternatingRowsDefaultCellStyle;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetColumnHeaderStyle(object grid)
        {
            return ((System.Windows.Forms.DataGridView)grid).ColumnHeadersDefaultCellStyle;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowHeaderStyle(object grid)
        {
            return ((System.Windows.Forms.DataGridView)grid).RowHeadersDefaultCellStyle;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetViewBackColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).ViewBackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetViewForeColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).ViewForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetLineColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).LineColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCategoryForeColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).CategoryForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetHelpBackColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).HelpBackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetHelpForeColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).HelpForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCommandsBackColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).CommandsBackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCommandsForeColor(object propertyGrid, System.Drawing.Color color)
        {
            ((System.Windows.Forms.PropertyGrid)propertyGrid).CommandsForeColor = color;
        }

        /// <summary>
        /// The cast requires a Form, so ThemeFormWindow, the only path that reaches this, needs a
        /// Form and not just any control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool GetShowIcon(object form)
        {
            return ((System.Windows.Forms.Form)form).ShowIcon;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLoadedIcon()
        {
            return LoadApplicationIcon();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFormIcon(object form, object icon)
        {
            ((System.Windows.Forms.Form)form).Icon = (System.Drawing.Icon)icon;
        }

        /// <summary>
        /// Full path of the executable that started the application; LoadApplicationIcon still
        /// checks it for empty and for existence.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetExecutablePath()
        {
            return System.Windows.Forms.Application.ExecutablePath;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsEmptyPath(object path)
        {
            return string.IsNullOrEmpty((string)path);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool FileExists(object path)
        {
            return System.IO.File.Exists((string)path);
        }

        /// <summary>
        /// Returns the icon associated with the file at the path. Exceptions from the call are
        /// caught in LoadApplicationIcon.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ExtractExeIcon(object path)
        {
            return System.Drawing.Icon.ExtractAssociatedIcon((string)path);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCurrentDomain()
        {
            return System.AppDomain.CurrentDomain;
        }

        /// <summary>
        /// The directory of the current AppDomain's base; the fallback icon is looked up there.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetBaseDirectory(object domain)
        {
            return ((System.AppDomain)domain).BaseDirectory;
        }

        /// <summary>
        /// Passes the id to Resources2.ResourceStrings.agwv and returns the result. In this class
        /// it supplies only the fallback icon file name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetResourceText(int id)
        {
            return Resources2.ResourceStrings.agwv(id);
        }

        /// <summary>
        /// If the second path is rooted, Path.Combine returns it as is; a null argument throws
        /// ArgumentNullException, which the icon loader's catch absorbs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CombinePaths(object first, object second)
        {
            return System.IO.Path.Combine((string)first, (string)second);
        }

        /// <summary>
        /// Calls Diagnostics2.Bootstrapper.agzk. The static constructor calls it once, before the
        /// palette fields are set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeResources()
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
