/*
 * Nested helper types for the main window. OverlayWindow and NoFocusButton are controls that stay
 * out of keyboard focus, and NoFocusButton also declines window activation on click. ColorScheme
 * is a professional tool-strip renderer with static object-typed wrappers: they cast their
 * arguments to tool-strip, event-argument, graphics and pen types and forward to one property or
 * call. ToolStripColorRenderer paints strips, right-aligned buttons and the overflow button in
 * flat colours and draws its own overflow arrow. ImageSession and FormOptions are plain field
 * holders. CachedCallbacks keeps one shared instance whose methods time a native library load and
 * forward documents to the form's transform routines.
 */
namespace App.Docking4
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Threading;
    using System.Windows.Forms;
    using App.Docking5;

    public partial class MainForm : System.Windows.Forms.Form, Hosting.IDockHost
    {
        /// <summary>
        /// A still picture of the window laid over its client area while the window changes
        /// state, so the change shows without flicker. It takes no input.
        /// </summary>
        private sealed class OverlayWindow : Control
        {
            /// <summary>
            /// Double buffering with all painting in WM_PAINT and user painting draws each frame
            /// into a buffer in one pass and skips the separate background erase. Clearing
            /// Selectable keeps the control out of focus changes.
            /// </summary>
            public OverlayWindow()
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.Selectable, false);
            }
        }

        /// <summary>
        /// The main menu strip. In the borderless window it also stands where the caption would
        /// be: a press on its empty area is handed to the window (MenuMouseDown) to move it.
        /// </summary>
        private sealed class SystemMenuStrip : MenuStrip
        {
            public SystemMenuStrip(MainForm owner)
            {
            }
        }

        /// <summary>
        /// A button that can be clicked without taking keyboard focus and, through WndProc, without
        /// activating its window.
        /// </summary>
        private class NoFocusButton : System.Windows.Forms.Button
        {
            public NoFocusButton()
            {
                Diagnostics2.Bootstrapper.agzk( );
                // Selectable false and TabStop false together keep the button out of both click
                // focus and Tab navigation.
                SetStyle(ControlStyles.Selectable, false);
                TabStop = false;
            }

            /// <summary>
            /// 0x21 is the Win32 WM_MOUSEACTIVATE message. Returning 3 (MA_NOACTIVATE) and skipping
            /// base handling lets the click go through while the window is left inactive. Every
            /// other message goes to the normal Button handling.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x21)
                {
                    m.Result = new IntPtr(3);
                    return;
                }
                base.WndProc(ref m);
            }
        }

        private sealed partial class ColorScheme : System.Windows.Forms.ToolStripProfessionalRenderer
        {
            /// <summary>
            /// Each static helper takes object parameters and casts them to the concrete WinForms
            /// or GDI+ type before reading or setting a single member. A wrong type throws
            /// InvalidCastException. A null item passes the cast and then throws
            /// NullReferenceException when its member is read.
            /// </summary>
            internal static bool IsSelected(object item)
            {
                return ((ToolStripItem)item).Selected;
            }

            internal static bool IsPressed(object item)
            {
                return ((ToolStripItem)item).Pressed;
            }

            internal static object GetGraphics2(object args)
            {
                return ((ToolStripItemRenderEventArgs)args).Graphics;
            }

            internal static ToolStripItemDisplayStyle GetDisplayStyle(object item)
            {
                return ((ToolStripItem)item).DisplayStyle;
            }

            internal static bool IsChecked(object button)
            {
                return ((ToolStripButton)button).Checked;
            }

            internal static Color MakeColor(int red, int green, int blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            /// <summary>
            /// Static callers cannot reach the protected base renderer methods directly. This
            /// helper and RenderArrow and RenderItemText cast the renderer to ColorScheme and call
            /// the private bridge methods, which run the base implementation for that instance.
            /// </summary>
            internal static void RenderButtonBackground(object renderer, object args)
            {
                ((ColorScheme)renderer).RenderBaseButtonBackground((ToolStripItemRenderEventArgs)args);
            }

            /// <summary>
            /// Despite its name, this forwards to DrawChevron with the given bounds and colour; it
            /// does not fill the rectangle.
            /// </summary>
            internal static void PaintRect(object graphics, Rectangle bounds, Color color)
            {
                DrawChevron((Graphics)graphics, bounds, color);
            }

            /// <summary>
            /// Only sets the colour on the event arguments. It takes effect when those arguments
            /// are later passed to RenderArrow.
            /// </summary>
            internal static void SetArrowColor(object args, Color color)
            {
                ((ToolStripArrowRenderEventArgs)args).ArrowColor = color;
            }

            internal static void RenderArrow(object renderer, object args)
            {
                ((ColorScheme)renderer).RenderBaseArrow((ToolStripArrowRenderEventArgs)args);
            }

            internal static void SetTextColor(object args, Color color)
            {
                ((ToolStripItemTextRenderEventArgs)args).TextColor = color;
            }

            internal static object GetOwner(object item)
            {
                return ((ToolStripItem)item).Owner;
            }

            internal static Rectangle GetTextRectangle(object args)
            {
                return ((ToolStripItemTextRenderEventArgs)args).TextRectangle;
            }

            internal static void SetTextRectangle(object args, Rectangle bounds)
            {
                ((ToolStripItemTextRenderEventArgs)args).TextRectangle = bounds;
            }

            internal static void RenderItemText(object renderer, object args)
            {
                ((ColorScheme)renderer).RenderBaseItemText((ToolStripItemTextRenderEventArgs)args);
            }

            internal static Rectangle GetImageRectangle(object args)
            {
                return ((ToolStripItemImageRenderEventArgs)args).ImageRectangle;
            }

            internal static void SetSmoothingMode(object graphics, SmoothingMode mode)
            {
                ((Graphics)graphics).SmoothingMode = mode;
            }

            internal static void SetStartCap(object pen, LineCap cap)
            {
                ((Pen)pen).StartCap = cap;
            }

            internal static void SetEndCap(object pen, LineCap cap)
            {
                ((Pen)pen).EndCap = cap;
            }

            internal static void SetLineJoin(object pen, LineJoin join)
            {
                ((Pen)pen).LineJoin = join;
            }

            internal static void DrawLines2(object graphics, object pen, object points)
            {
                ((Graphics)graphics).DrawLines((Pen)pen, (Point[])points);
            }

            internal static bool IsVertical(object args)
            {
                return ((ToolStripSeparatorRenderEventArgs)args).Vertical;
            }

            internal static void DrawLineXY(object graphics, object pen, int x1, int y1, int x2, int y2)
            {
                ((Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
            }

            /// <summary>
            /// MaxOf and MinOf are plain Math.Max and Math.Min, exposed in the same object-free
            /// helper style.
            /// </summary>
            internal static int MaxOf(int first, int second)
            {
                return Math.Max(first, second);
            }

            internal static int MinOf(int first, int second)
            {
                return Math.Min(first, second);
            }

            internal static SmoothingMode GetSmoothingMode(object graphics)
            {
                return ((Graphics)graphics).SmoothingMode;
            }

            internal static void DrawLinePoints(object graphics, object pen, Point start, Point end)
            {
                ((Graphics)graphics).DrawLine((Pen)pen, start, end);
            }

            /// <summary>
            /// Calling base here runs the ToolStripProfessionalRenderer version and skips any
            /// override in this class, so the bridge cannot recurse into custom painting.
            /// </summary>
            private void RenderBaseButtonBackground(ToolStripItemRenderEventArgs args)
            {
                base.OnRenderButtonBackground(args);
            }

            private void RenderBaseArrow(ToolStripArrowRenderEventArgs args)
            {
                base.OnRenderArrow(args);
            }

            private void RenderBaseItemText(ToolStripItemTextRenderEventArgs args)
            {
                base.OnRenderItemText(args);
            }
        }

        /// <summary>
        /// A flat renderer: one back colour for strip backgrounds, a selection colour for hovered
        /// right-aligned buttons and the overflow button, and a fixed arrow colour for the overflow
        /// glyph.
        /// </summary>
        private sealed class ToolStripColorRenderer : Items.ContextBinding
        {
            private readonly Color backColor;
            private readonly Color selectedColor;
            private readonly Color arrowColor;

            /// <summary>the scheme's colours, with the flat back, selection and arrow colours of the strip</summary>
            public ToolStripColorRenderer(App.Theming.ColorScheme scheme, Color back, Color selected, Color arrow)
                : base(new ProfessionalColorTable())
            {
                // The scheme is applied first; the three flat colours are stored only for the
                // overrides below.
                SetColors(scheme);
                backColor = back;
                selectedColor = selected;
                arrowColor = arrow;
            }

            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                using (SolidBrush brush = new SolidBrush(backColor))
                {
                    // AffectedBounds limits the fill to the region being repainted, so no gradient
                    // from the professional renderer shows.
                    e.Graphics.FillRectangle(brush, e.AffectedBounds);
                }
            }

            /// <summary>
            /// Left empty so no strip border is drawn.
            /// </summary>
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
            {
            }

            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                ToolStripButton button = e.Item as ToolStripButton;
                // Only right-aligned ToolStripButtons get flat painting. Other items, including
                // non-button items where the cast yields null, keep the base look.
                if (button == null || button.Alignment != ToolStripItemAlignment.Right)
                {
                    base.OnRenderButtonBackground(e);
                    return;
                }

                // Item painting uses item-local coordinates, so the fill starts at the origin and
                // covers the whole button.
                Rectangle bounds = new Rectangle(Point.Empty, button.Size);
                // Pressed takes precedence over hover: pressed uses the form's inactive caption
                // colour, hovered uses the selection colour, and anything else blends into the
                // strip back colour.
                Color fill = button.Pressed ? MainForm.InactiveCaptionColor : (button.Selected ? selectedColor : backColor);
                using (SolidBrush brush = new SolidBrush(fill))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }

            protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
            {
                Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);
                // Same pressed, then selected, then back order as right-aligned buttons, but
                // pressed uses a fixed RGB value.
                Color fill = e.Item.Pressed ? Color.FromArgb(78, 88, 100) : (e.Item.Selected ? selectedColor : backColor);
                using (SolidBrush brush = new SolidBrush(fill))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
                // The arrow is drawn after the fill so it stays on top. The base overflow painting
                // is never called.
                DrawOverflowArrow(e.Graphics, bounds, arrowColor);
            }

            private static void DrawOverflowArrow(Graphics graphics, Rectangle bounds, Color color)
            {
                // Zero or negative bounds leave nothing to draw, so it returns before any pen or
                // smoothing change.
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    return;
                }

                // The arrow's width is clamped to 5–8 px and its height to 3–5 px. For 16×22
                // bounds at the origin, width is min(8, max(5, 12)) = 8 and height is min(5,
                // max(3, 5)) = 5. The centre is (8, 11), so the arms run from (4, 9) and (12, 9)
                // to the tip at (8, 13), forming a downward V.
                int width = Math.Min(8, Math.Max(5, bounds.Width - 4));
                int height = Math.Min(5, Math.Max(3, bounds.Height / 4));
                int centerX = bounds.Left + bounds.Width / 2;
                int centerY = bounds.Top + bounds.Height / 2;
                Point left = new Point(centerX - width / 2, centerY - height / 2);
                Point tip = new Point(centerX, centerY + height / 2);
                Point right = new Point(centerX + width / 2, centerY - height / 2);

                // The Graphics object is shared with the rest of the strip's painting, so its
                // smoothing mode is saved before anti-aliasing the arrow.
                SmoothingMode previousMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Round caps and joins on the 1.6 px pen soften the ends and the meeting point of
                // the two strokes.
                using (Pen pen = new Pen(color, 1.6f))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    graphics.DrawLine(pen, left, tip);
                    graphics.DrawLine(pen, right, tip);
                }
                // Restoring the saved mode keeps later item painting from being anti-aliased.
                graphics.SmoothingMode = previousMode;
            }
        }

        /// <summary>
        /// A holder of three public fields with no behaviour of its own beyond the constructor
        /// call.
        /// </summary>
        private sealed class ImageSession
        {
            public bool IsDirty;
            public object Payload;
            public AnimatedImagePanel.DeviceState Model;
            public ImageSession()
            {
                Diagnostics2.Bootstrapper.agzk( );
            }
        }

        /// <summary>
        /// A holder of an enabled flag and a decode request.
        /// </summary>
        private sealed class FormOptions
        {
            public bool IsEnabled;
            public ImageFilters2.FilterPanel.DecodeRequest Configuration;
            public FormOptions()
            {
                Diagnostics2.Bootstrapper.agzk( );
            }
        }

        [Serializable]
        private sealed partial class CachedCallbacks
        {
            /// <summary>
            /// Created once in the static constructor and shared. The delegate fields below are
            /// static and start out null here.
            /// </summary>
            public static readonly MainForm.CachedCallbacks Instance;
            public static System.Threading.WaitCallback WorkCallback;
            public static System.Action<App.Docking3.ImageDockContent> FirstTransform;
            public static System.Action<App.Docking3.ImageDockContent> SecondTransform;
            public static System.Action<App.Docking3.ImageDockContent> ThirdTransform;
            public static System.Action<App.Docking3.ImageDockContent> FourthTransform;

            static CachedCallbacks()
            {
                Diagnostics2.Bootstrapper.agzk( );
                Instance = new MainForm.CachedCallbacks( );
            }

            public CachedCallbacks()
            {
                Diagnostics2.Bootstrapper.agzk( );
            }

            /// <summary>
            /// The object parameter gives this method the WaitCallback signature.
            /// </summary>
            internal void TimeAndLog(object state)
            {
                Stopwatch stopwatch = Stopwatch.StartNew( );
                string error;
                bool loaded = PixelScope2.PixelScopeInterop.TryLoadNativeLibrary(out error);
                // The stopwatch is stopped before formatting, so only the native load attempt is
                // timed.
                stopwatch.Stop( );
                // The resource format receives three values: the load result, the elapsed
                // milliseconds, and the error text, with an empty string when no error was
                // returned.
                InvokeOcj(string.Format(Resources2.ResourceStrings.agwv(271168), loaded, stopwatch.Elapsed.TotalMilliseconds, error ?? string.Empty));
            }

            /// <summary>
            /// RunFirstTransform and the next three methods each hand the document unchanged to
            /// their own form routine: Uiq, Uip, Uis and Uit respectively.
            /// </summary>
            internal void RunFirstTransform(App.Docking3.ImageDockContent docToTransform)
            {
                RunDocumentUiq(docToTransform);
            }

            internal void RunSecondTransform(App.Docking3.ImageDockContent docToTransform)
            {
                RunDocumentUip(docToTransform);
            }

            internal void RunThirdTransform(App.Docking3.ImageDockContent docToTransform)
            {
                RunDocumentUis(docToTransform);
            }

            internal void RunFourthTransform(App.Docking3.ImageDockContent docToTransform)
            {
                RunDocumentUit(docToTransform);
            }
        }
    }
}
