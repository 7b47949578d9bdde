/*
 * Supports MainForm with three nested helpers: a keyboard message filter, a factory for floating
 * dock windows, and a ToolStrip renderer that paints menus and toolbars in flat colors. The filter
 * and the factory each keep a reference to the form and call back into it. The filter asks the
 * form whether a key belongs to a text input or interactive window before letting the form handle
 * it. The factory builds every floating window through the form, which sizes and registers it
 * before the dock panel gets it. The renderer stands alone and only uses the three colors given to
 * its constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        private sealed partial class MessageFilter : IMessageFilter
        {
            /// <summary>
            /// Form whose document pane, window checks and key handling the filter calls into.
            /// </summary>
            private readonly MainForm form;

            public MessageFilter(MainForm form)
            {
                this.form = form;
            }

            /// <summary>
            /// Sees key presses meant for any window of the application, floating panes included:
            /// Ctrl+J toggles the document panel, and the playback keys step or play the current
            /// document unless a text box or the editor has them.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                // WM_KEYDOWN from Win32. Alt combinations arrive as WM_SYSKEYDOWN, so this check
                // lets them through untouched.
                const int WmKeyDown = 0x0100;
                // Returning false lets the message reach its window as usual. The disposed check
                // stops key presses from calling into a form that is already gone.
                if (m.Msg != WmKeyDown || form.IsDisposed)
                {
                    return false;
                }
                // WParam holds the virtual key code. Casting through long reads it on both 32 and
                // 64 bit processes, and the KeyCode mask strips any modifier bits.
                Keys keys = (Keys)(int)(long)m.WParam & Keys.KeyCode;
                // Modifiers come from the live keyboard state, not from the message.
                Keys modifiers = Control.ModifierKeys;
                // Matches only Control on its own, so Ctrl+Shift+J does not toggle the pane.
                if (modifiers == Keys.Control && keys == Keys.J)
                {
                    // Passes the opposite of the current state. Returning true consumes the
                    // message, so the focused control never sees Ctrl+J.
                    SetHostFlag(form, !form.HasDocumentPane());
                    return true;
                }
                // Plain navigation keys reach the form only when this whole chain is false. Any
                // modifier, a key outside the host set, or a target handle that is a text input or
                // interactive window lets the message go on. The || short-circuits, so the handle
                // checks run only for unmodified host keys.
                if (modifiers != Keys.None || !IsHostKey(keys)
                    || TryHandleMessage(form, m.HWnd) || TryHandleSecondaryMessage(form, m.HWnd))
                {
                    return false;
                }
                // The form's handler decides whether the key is consumed. If it returns false, the
                // message is still dispatched.
                return TryHandleKey(form, keys);
            }

            /// <summary>
            /// These helpers take object and cast it to MainForm. Passing any other type throws
            /// InvalidCastException.
            /// </summary>
            internal static void SetHostFlag(object form, bool value)
            {
                ((MainForm)form).UpdateDocumentPane(value);
            }

            internal static bool IsHostKey(Keys keys)
            {
                return MainForm.IsNavigationKey(keys);
            }

            internal static bool TryHandleMessage(object form, IntPtr handle)
            {
                return ((MainForm)form).IsTextInputHandle(handle);
            }

            internal static bool TryHandleSecondaryMessage(object form, IntPtr handle)
            {
                return ((MainForm)form).IsInteractiveHandle(handle);
            }

            internal static bool TryHandleKey(object form, Keys keys)
            {
                return ((MainForm)form).HandleNavigationKey(keys);
            }
        }

        /// <summary>
        /// Only forwards both base constructors, which gives the factory a concrete floating window
        /// type to create.
        /// </summary>
        private class DockFloatWindow : WeifenLuo.WinFormsUI.Docking.FloatWindow
        {
            public DockFloatWindow(WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel, WeifenLuo.WinFormsUI.Docking.DockPane pane) : base(dockPanel, pane)
            {
            }

            public DockFloatWindow(WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel, WeifenLuo.WinFormsUI.Docking.DockPane pane, Rectangle bounds) : base(dockPanel, pane, bounds)
            {
            }
        }

        /// <summary>
        /// The DockPanel Suite calls this factory whenever a pane is floated. Both overloads
        /// register the new window with the form before returning it.
        /// </summary>
        private sealed class FloatWindowFactory : WeifenLuo.WinFormsUI.Docking.DockPanelExtender.IFloatWindowFactory
        {
            private readonly MainForm form;

            public FloatWindowFactory(WeifenLuo.WinFormsUI.Docking.DockPanelExtender.IFloatWindowFactory _baseFactory, MainForm form)
            {
                this.form = form;
            }

            /// <summary>
            /// Without given bounds, the window is built first and then resized by the form for the
            /// pane, and only after that are its handlers tracked.
            /// </summary>
            public WeifenLuo.WinFormsUI.Docking.FloatWindow CreateFloatWindow(WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel, WeifenLuo.WinFormsUI.Docking.DockPane pane)
            {
                WeifenLuo.WinFormsUI.Docking.FloatWindow floatWindow = new MainForm.DockFloatWindow(dockPanel, pane);
                this.form.ApplyFloatPaneSize(floatWindow, pane);
                this.form.TrackFormHandlers(floatWindow);
                return floatWindow;
            }

            public WeifenLuo.WinFormsUI.Docking.FloatWindow CreateFloatWindow(WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel, WeifenLuo.WinFormsUI.Docking.DockPane pane, Rectangle bounds)
            {
                // With given bounds, the form adjusts them before construction, so no resize is
                // needed afterwards.
                bounds = this.form.GetPreferredBounds(pane, bounds);
                WeifenLuo.WinFormsUI.Docking.FloatWindow floatWindow = new MainForm.DockFloatWindow(dockPanel, pane, bounds);
                this.form.TrackFormHandlers(floatWindow);
                return floatWindow;
            }
        }

        private sealed partial class ColorScheme : ToolStripProfessionalRenderer
        {
            /// <summary>
            /// Fill color for strip backgrounds, idle items, the image margin, check-mark
            /// backgrounds and separators.
            /// </summary>
            private readonly Color backColor;
            /// <summary>
            /// Fill for hovered or pressed menu items and ordinary items, and for hovered overflow
            /// and drop-down buttons.
            /// </summary>
            private readonly Color selectedColor;
            /// <summary>
            /// Color for item text, arrows, check marks and the overflow chevron.
            /// </summary>
            private readonly Color foreColor;

            public ColorScheme(Color background, Color onhovercolor, Color foreColor)
            {
                this.backColor = background;
                this.selectedColor = onhovercolor;
                this.foreColor = foreColor;
            }

            /// <summary>
            /// Fills only the affected region with the background color, which replaces the base
            /// gradient.
            /// </summary>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                SolidBrush solidBrush = new SolidBrush(this.backColor);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, e.AffectedBounds);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
            }

            /// <summary>
            /// Left empty so strips are drawn without the base class border.
            /// </summary>
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
            {
            }

            protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
            {
                // Item rendering uses item-local coordinates, so the fill starts at the origin and
                // covers the item's full size.
                Rectangle rectangle = new Rectangle(Point.Empty, e.Item.Size);
                Color color;
                if (e.Item.Selected || e.Item.Pressed)
                {
                    color = this.selectedColor;
                }
                else
                {
                    color = this.backColor;
                }
                SolidBrush solidBrush = new SolidBrush(color);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, rectangle);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
            }

            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                // Only ToolStripButtons with DisplayStyle None get custom painting. Other items
                // and other styles go to the base professional renderer.
                ToolStripButton toolStripButton = e.Item as ToolStripButton;
                if (toolStripButton == null || toolStripButton.DisplayStyle != ToolStripItemDisplayStyle.None)
                {
                    base.OnRenderButtonBackground(e);
                    return;
                }
                Rectangle rectangle = new Rectangle(Point.Empty, e.Item.Size);
                Color color;
                // Checked beats Pressed, which beats Selected, so a checked button that is hovered
                // keeps the checked shade. These fixed shades do not depend on the constructor
                // colors.
                if (toolStripButton.Checked)
                {
                    color = Color.FromArgb(68, 78, 90);
                }
                else if (toolStripButton.Pressed)
                {
                    color = Color.FromArgb(78, 88, 100);
                }
                else if (toolStripButton.Selected)
                {
                    color = Color.FromArgb(58, 64, 72);
                }
                else
                {
                    color = this.backColor;
                }
                SolidBrush solidBrush = new SolidBrush(color);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, rectangle);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
            }

            protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
            {
                Rectangle rectangle = new Rectangle(Point.Empty, e.Item.Size);
                Color color;
                // Pressed is tested before Selected, because a held button is usually also hovered
                // and should show the pressed shade.
                if (e.Item.Pressed)
                {
                    color = Color.FromArgb(78, 88, 100);
                }
                else if (e.Item.Selected)
                {
                    color = this.selectedColor;
                }
                else
                {
                    color = this.backColor;
                }
                SolidBrush solidBrush = new SolidBrush(color);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, rectangle);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
                // The chevron is drawn after the fill so it sits on top of the background.
                DrawChevron(e.Graphics, rectangle, this.foreColor);
            }

            /// <summary>
            /// Same fills as the overflow button but without a chevron. The arrow comes from
            /// OnRenderArrow.
            /// </summary>
            protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
            {
                Rectangle rectangle = new Rectangle(Point.Empty, e.Item.Size);
                Color color;
                if (e.Item.Pressed)
                {
                    color = Color.FromArgb(78, 88, 100);
                }
                else if (e.Item.Selected)
                {
                    color = this.selectedColor;
                }
                else
                {
                    color = this.backColor;
                }
                SolidBrush solidBrush = new SolidBrush(color);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, rectangle);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
            }

            protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
            {
                // Setting the color before calling base makes the base drawing use foreColor.
                e.ArrowColor = this.foreColor;
                base.OnRenderArrow(e);
            }

            protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
            {
                Rectangle rectangle = new Rectangle(Point.Empty, e.Item.Size);
                Color color;
                if (e.Item.Selected || e.Item.Pressed)
                {
                    color = this.selectedColor;
                }
                else
                {
                    color = this.backColor;
                }
                SolidBrush solidBrush = new SolidBrush(color);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, rectangle);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
            }

            /// <summary>
            /// Replaces the base image margin with a flat fill, so menu item backgrounds and the
            /// margin look the same.
            /// </summary>
            protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
            {
                SolidBrush solidBrush = new SolidBrush(this.backColor);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, e.AffectedBounds);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
            }

            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
            {
                e.TextColor = this.foreColor;
                // Only text on top-level menu bar items moves down one pixel. Drop-down and
                // toolbar text keeps its base position.
                if (e.Item.Owner is MenuStrip)
                {
                    Rectangle textRectangle = e.TextRectangle;
                    textRectangle.Offset(0, 1);
                    e.TextRectangle = textRectangle;
                }
                base.OnRenderItemText(e);
            }

            protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
            {
                Rectangle rect = e.ImageRectangle;
                SolidBrush solidBrush = new SolidBrush(this.backColor);
                try
                {
                    // Clears the image area first so the base check background does not show under
                    // the mark.
                    e.Graphics.FillRectangle(solidBrush, rect);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
                int size = 10;
                // Centers a 10 pixel box in the image rectangle. For a 16x16 rectangle at (2,3), x
                // = 2 + 3 = 5 and y = 3 + 3 = 6, so the check points are (5,11), (9,15) and
                // (15,6).
                int x = rect.Left + (rect.Width - size) / 2;
                int y = rect.Top + (rect.Height - size) / 2;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Pen pen = new Pen(this.foreColor, 1.8f);
                try
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    Point[] points = new Point[]
                    {
                        new Point(x, y + 5),
                        new Point(x + 4, y + 9),
                        new Point(x + 10, y)
                    };
                    e.Graphics.DrawLines(pen, points);
                }
                finally
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                    }
                }
            }

            protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
            {
                // Fills the whole separator so the line sits on the background color and not on
                // the base rendering.
                Rectangle rect = new Rectangle(Point.Empty, e.Item.Size);
                SolidBrush solidBrush = new SolidBrush(this.backColor);
                try
                {
                    e.Graphics.FillRectangle(solidBrush, rect);
                }
                finally
                {
                    if (solidBrush != null)
                    {
                        solidBrush.Dispose();
                    }
                }
                Pen pen = new Pen(Color.FromArgb(112, 112, 112), 1f);
                try
                {
                    // A vertical separator gets a line at the horizontal center, inset 5 pixels at
                    // the top and 6 at the bottom. A horizontal one is inset 8 pixels on each
                    // side. For example, width 100 and height 7 gives a line from (8,3) to (92,3).
                    if (e.Vertical)
                    {
                        int x = rect.Width / 2;
                        e.Graphics.DrawLine(pen, x, 5, x, rect.Height - 6);
                    }
                    else
                    {
                        int y = rect.Height / 2;
                        e.Graphics.DrawLine(pen, 8, y, rect.Width - 8, y);
                    }
                }
                finally
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                    }
                }
            }

            private static void DrawChevron(Graphics graphics, Rectangle bounds, Color color)
            {
                // A zero or negative size leaves nothing to draw, so the method returns before
                // touching the Graphics state.
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    return;
                }
                // Width is Width-4 clamped to 5..8, and height is Height/4 clamped to 3..5. For
                // bounds (0,0,12,24), width = 8 and height = 5, the center is (6,12), and integer
                // halving gives the points left (2,10), bottom (6,14) and right (10,10).
                int width = Math.Min(8, Math.Max(5, bounds.Width - 4));
                int height = Math.Min(5, Math.Max(3, bounds.Height / 4));
                int centerX = bounds.Left + bounds.Width / 2;
                int centerY = bounds.Top + bounds.Height / 2;
                Point left = new Point(centerX - width / 2, centerY - height / 2);
                Point bottom = new Point(centerX, centerY + height / 2);
                Point right = new Point(centerX + width / 2, centerY - height / 2);
                // The old smoothing mode is saved and put back after drawing, so later painting on
                // the same Graphics is not anti-aliased because of the chevron.
                SmoothingMode smoothingMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Pen pen = new Pen(color, 1.6f);
                try
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    graphics.DrawLine(pen, left, bottom);
                    graphics.DrawLine(pen, right, bottom);
                }
                finally
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                    }
                }
                graphics.SmoothingMode = smoothingMode;
            }
        }
    }
}
