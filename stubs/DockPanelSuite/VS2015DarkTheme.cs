// Stand-in for VS2015DarkTheme of the DockPanelSuite VS2015 theme package, which is not served here.
// DockPanelSuite 3.1.1 refuses its own internal default theme, whose factories draw no tabs, so this
// theme brings small factories of its own: a tab strip for documents and tool panes, a tool pane
// caption with a close button, dock windows with a dragging splitter, an auto-hide strip and plain
// drop indicators. Where the library's public defaults serve (dock pane, float window, auto-hide
// window, pane splitter, dock indicator) it uses them.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class VS2015DarkTheme : ThemeBase
    {
        internal static readonly Color Background = Color.FromArgb(45, 45, 48);
        internal static readonly Color ActiveTab = Color.FromArgb(0, 122, 204);
        internal static readonly Color InactiveTab = Color.FromArgb(63, 63, 70);
        internal static readonly Color Text = Color.FromArgb(241, 241, 241);
        internal static readonly Color DimText = Color.FromArgb(160, 160, 160);

        public VS2015DarkTheme()
        {
            Skin = new DockPanelSkin();
            PaintingService = new DarkPaintingService();
            Measures.SplitterSize = 4;
            Measures.AutoHideSplitterSize = 3;
            Measures.DockPadding = 2;
            Extender.DockPaneStripFactory = new DarkFactory();
            Extender.DockPaneCaptionFactory = new DarkFactory();
            Extender.DockWindowFactory = new DarkFactory();
            Extender.WindowSplitterControlFactory = new DarkFactory();
            Extender.DockPaneSplitterControlFactory = new DarkFactory();
            Extender.AutoHideStripFactory = new DarkFactory();
            Extender.AutoHideWindowFactory = new DarkFactory();
            Extender.DockOutlineFactory = new DarkFactory();
            Extender.DockIndicatorFactory = new DarkFactory();
            Extender.PaneIndicatorFactory = new DarkFactory();
            Extender.PanelIndicatorFactory = new DarkFactory();
        }

        public override void CleanUp(DockPanel dockPanel)
        {
            PaintingService.CleanUp();
            base.CleanUp(dockPanel);
        }

        /// <summary>Draws a small cross, the close glyph of tabs and captions.</summary>
        internal static void DrawClose(Graphics g, Rectangle r, Color color)
        {
            using (Pen pen = new Pen(color, 1.5f))
            {
                g.DrawLine(pen, r.Left + 3, r.Top + 3, r.Right - 4, r.Bottom - 4);
                g.DrawLine(pen, r.Left + 3, r.Bottom - 4, r.Right - 4, r.Top + 3);
            }
        }

        private sealed class DarkPaintingService : IPaintingService
        {
            private readonly Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();
            private readonly Dictionary<KeyValuePair<Color, int>, Pen> pens = new Dictionary<KeyValuePair<Color, int>, Pen>();

            public Pen GetPen(Color color, int thickness)
            {
                KeyValuePair<Color, int> key = new KeyValuePair<Color, int>(color, thickness);
                if (!pens.TryGetValue(key, out Pen pen))
                {
                    pens[key] = pen = new Pen(color, thickness);
                }
                return pen;
            }

            public SolidBrush GetBrush(Color color)
            {
                if (!brushes.TryGetValue(color, out SolidBrush brush))
                {
                    brushes[color] = brush = new SolidBrush(color);
                }
                return brush;
            }

            public void CleanUp()
            {
                foreach (Pen pen in pens.Values) pen.Dispose();
                foreach (SolidBrush brush in brushes.Values) brush.Dispose();
                pens.Clear();
                brushes.Clear();
            }
        }

        private sealed class DarkFactory :
            DockPanelExtender.IDockPaneStripFactory, DockPanelExtender.IDockPaneCaptionFactory,
            DockPanelExtender.IDockWindowFactory, DockPanelExtender.IWindowSplitterControlFactory,
            DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IAutoHideStripFactory,
            DockPanelExtender.IAutoHideWindowFactory, DockPanelExtender.IDockOutlineFactory,
            DockPanelExtender.IDockIndicatorFactory, DockPanelExtender.IPaneIndicatorFactory,
            DockPanelExtender.IPanelIndicatorFactory
        {
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) => new DarkDockPaneStrip(pane);
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) => new DarkDockPaneCaption(pane);
            public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) => new DarkDockWindow(dockPanel, dockState);
            public SplitterBase CreateSplitterControl(ISplitterHost host) => new DarkSplitter(host);
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) => new DockPane.SplitterControlBase(pane);
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) => new DarkAutoHideStrip(panel);
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) => new DarkAutoHideWindow(panel);
            public DockOutlineBase CreateDockOutline() => new DarkDockOutline();
            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler handler) => new DockPanel.DockDragHandler.DockIndicator(handler);
            /// <summary>
            /// Every pane indicator here offers only Fill. The library's pane indicator also offers
            /// the four sides of the pane.
            /// </summary>
            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) => new DarkIndicator(DockStyle.Fill);
            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) => new DarkIndicator(style);
        }

        private sealed class DarkDockWindow : DockWindow
        {
            public DarkDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState)
            {
                BackColor = Background;
            }
        }

        /// <summary>The window an auto-hidden pane slides out in: the pane fills it beside the splitter on its inner edge.</summary>
        private sealed class DarkAutoHideWindow : DockPanel.AutoHideWindowControl
        {
            public DarkAutoHideWindow(DockPanel panel) : base(panel)
            {
                BackColor = Background;
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                switch (DockState)
                {
                    case DockState.DockLeftAutoHide: m_splitter.Dock = DockStyle.Right; break;
                    case DockState.DockRightAutoHide: m_splitter.Dock = DockStyle.Left; break;
                    case DockState.DockTopAutoHide: m_splitter.Dock = DockStyle.Bottom; break;
                    case DockState.DockBottomAutoHide: m_splitter.Dock = DockStyle.Top; break;
                }
                if (ActivePane != null)
                {
                    ActivePane.Bounds = DisplayingRectangle;
                }
                base.OnLayout(levent);
            }
        }

        /// <summary>The splitter beside a dock window or an auto-hide window; dragging it resizes the window.</summary>
        private sealed class DarkSplitter : SplitterBase
        {
            private readonly ISplitterHost host;

            public DarkSplitter(ISplitterHost host)
            {
                this.host = host;
                BackColor = Background;
            }

            protected override int SplitterSize =>
                host.IsDockWindow ? host.DockPanel.Theme.Measures.SplitterSize : host.DockPanel.Theme.Measures.AutoHideSplitterSize;

            protected override void StartDrag()
            {
                if (host is ISplitterDragSource source)
                {
                    host.DockPanel.BeginDrag(source, ((Control)host).RectangleToScreen(Bounds));
                }
            }
        }

        /// <summary>Shows the drop target while a pane is dragged, as a translucent form over it.</summary>
        private sealed class DarkDockOutline : DockOutlineBase
        {
            private Form outline;

            protected override void OnShow()
            {
                Rectangle bounds = FloatWindowBounds;
                if (DockTo is DockPane pane)
                {
                    bounds = pane.RectangleToScreen(pane.DisplayingRectangle);
                }
                else if (DockTo is DockPanel panel)
                {
                    bounds = panel.RectangleToScreen(panel.DocumentWindowBounds);
                }
                if (outline == null)
                {
                    outline = new Form
                    {
                        FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopMost = true,
                        BackColor = ActiveTab, Opacity = 0.4, StartPosition = FormStartPosition.Manual,
                    };
                }
                outline.Bounds = bounds;
                outline.Show();
            }

            protected override void OnClose()
            {
                outline?.Dispose();
                outline = null;
            }
        }

        /// <summary>A square drop indicator: the whole square stands for its dock side.</summary>
        private sealed class DarkIndicator : Panel, DockPanel.IPaneIndicator, DockPanel.IPanelIndicator
        {
            private readonly DockStyle side;

            public DarkIndicator(DockStyle side)
            {
                this.side = side;
                Size = new Size(24, 24);
                BackColor = ActiveTab;
            }

            /// <summary>
            /// Status is only stored here. The library's indicators use it to highlight the hovered
            /// side.
            /// </summary>
            public DockStyle Status { get; set; }

            public GraphicsPath DisplayingGraphicsPath
            {
                get
                {
                    GraphicsPath path = new GraphicsPath();
                    path.AddRectangle(ClientRectangle);
                    return path;
                }
            }

            public DockStyle HitTest(Point pt) => Visible && RectangleToScreen(ClientRectangle).Contains(pt) ? side : DockStyle.None;
        }
    }
}
