// Part of the VS2015DarkTheme stand-in (see VS2015DarkTheme.cs): the tab strip of a dock pane.
// Documents show a tab each, with a close cross on the active tab; tool panes show tabs at the
// bottom once they hold more than one pane. A click switches, the cross or a middle click closes.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    internal sealed class DarkDockPaneStrip : DockPaneStripBase
    {
        private const int MaxTabWidth = 200;
        private const int CloseSize = 14;

        public DarkDockPaneStrip(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = VS2015DarkTheme.Background;
        }

        private bool IsDocument => Appearance == DockPane.AppearanceStyle.Document;

        protected override int MeasureHeight()
        {
            if (!IsDocument && Tabs.Count <= 1)
            {
                return 0;
            }
            return Font.Height + 8;
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        protected override void EnsureTabVisible(IDockContent content)
        {
            // Tabs shrink to share the strip, so every tab is always visible.
            Invalidate();
            // Mono has no focus hook, so the panel learns of a switched document here, where a
            // pane's shown content changes: resuming focus tracking refreshes its active document.
            if (IsDocument && DockPane.DockPanel != null && Type.GetType("Mono.Runtime") != null)
            {
                DockPane.DockPanel.SuspendLayout(true);
                DockPane.DockPanel.ResumeLayout(false, true);
            }
        }

        private Rectangle GetTabRectangle(int index)
        {
            int count = Math.Max(1, Tabs.Count);
            int width = Math.Min(MaxTabWidth, Math.Max(1, ClientSize.Width - 2) / count);
            return new Rectangle(2 + index * width, 0, width - 1, ClientSize.Height);
        }

        private Rectangle GetCloseRectangle(int index)
        {
            Rectangle tab = GetTabRectangle(index);
            return new Rectangle(tab.Right - CloseSize - 3, tab.Top + (tab.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        private bool HasCloseButton(int index)
        {
            IDockContent content = Tabs[index].Content;
            return IsDocument && content == DockPane.ActiveContent && content.DockHandler.CloseButton && content.DockHandler.CloseButtonVisible;
        }

        protected override int HitTest(Point point)
        {
            if (!ClientRectangle.Contains(point))
            {
                return -1;
            }
            for (int i = 0; i < Tabs.Count; i++)
            {
                if (GetTabRectangle(i).Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            return GetTabRectangle(Tabs.IndexOf(tab));
        }

        public override GraphicsPath GetOutline(int index)
        {
            GraphicsPath path = new GraphicsPath();
            Rectangle tab = RectangleToScreen(GetTabRectangle(Math.Max(0, index)));
            Rectangle pane = DockPane.RectangleToScreen(DockPane.DisplayingRectangle);
            path.AddRectangle(tab);
            path.AddRectangle(pane);
            return path;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = HitTest(e.Location);
            if (e.Button == MouseButtons.Left && index >= 0 && HasCloseButton(index) && GetCloseRectangle(index).Contains(e.Location))
            {
                TryCloseTab(index);
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(VS2015DarkTheme.Background);
            for (int i = 0; i < Tabs.Count; i++)
            {
                IDockContent content = Tabs[i].Content;
                Rectangle tab = GetTabRectangle(i);
                bool active = content == DockPane.ActiveContent;
                Color back = active ? (DockPane.IsActivated || IsDocument ? VS2015DarkTheme.ActiveTab : VS2015DarkTheme.InactiveTab) : VS2015DarkTheme.Background;
                using (SolidBrush brush = new SolidBrush(back))
                {
                    g.FillRectangle(brush, tab);
                }
                Rectangle text = new Rectangle(tab.X + 6, tab.Y, tab.Width - 8 - (HasCloseButton(i) ? CloseSize + 4 : 0), tab.Height);
                TextRenderer.DrawText(g, content.DockHandler.TabText, Font, text,
                    active ? VS2015DarkTheme.Text : VS2015DarkTheme.DimText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                if (HasCloseButton(i))
                {
                    VS2015DarkTheme.DrawClose(g, GetCloseRectangle(i), VS2015DarkTheme.Text);
                }
            }
            if (IsDocument)
            {
                using (SolidBrush brush = new SolidBrush(DockPane.IsActiveDocumentPane ? VS2015DarkTheme.ActiveTab : VS2015DarkTheme.InactiveTab))
                {
                    g.FillRectangle(brush, 0, ClientSize.Height - 2, ClientSize.Width, 2);
                }
            }
        }
    }

    /// <summary>The caption of a tool pane: its title, and a close cross on the right.</summary>
    internal sealed class DarkDockPaneCaption : DockPaneCaptionBase
    {
        private const int CloseSize = 14;

        public DarkDockPaneCaption(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override int MeasureHeight()
        {
            return Font.Height + 6;
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        private Rectangle CloseRectangle =>
            new Rectangle(ClientSize.Width - CloseSize - 4, (ClientSize.Height - CloseSize) / 2, CloseSize, CloseSize);

        private bool CanClose => DockPane.ActiveContent != null && DockPane.ActiveContent.DockHandler.CloseButton;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && CanClose && CloseRectangle.Contains(e.Location))
            {
                DockPane.CloseActiveContent();
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(DockPane.IsActivated ? VS2015DarkTheme.ActiveTab : VS2015DarkTheme.Background);
            Rectangle text = new Rectangle(4, 0, ClientSize.Width - CloseSize - 12, ClientSize.Height);
            TextRenderer.DrawText(g, DockPane.CaptionText, Font, text, VS2015DarkTheme.Text,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            if (CanClose)
            {
                VS2015DarkTheme.DrawClose(g, CloseRectangle, VS2015DarkTheme.Text);
            }
        }
    }

    /// <summary>The strips along the edges that hold the tabs of auto-hidden panes; a tab click or hover shows the pane.</summary>
    internal sealed class DarkAutoHideStrip : AutoHideStripBase
    {
        private const int TabLength = 120;

        public DarkAutoHideStrip(DockPanel panel) : base(panel)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = VS2015DarkTheme.Background;
        }

        protected override int MeasureHeight()
        {
            return Font.Height + 6;
        }

        // The strip spans the whole dock panel and relies on its Region to let the dock windows show
        // through. Mono ignores a control's Region, so the strip stays behind the dock windows,
        // where only the padding that the dock panel keeps free for it shows.
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            SendToBack();
        }

        protected override void OnRefreshChanges()
        {
            SendToBack();
            Invalidate();
        }

        private static readonly DockState[] States =
            { DockState.DockLeftAutoHide, DockState.DockRightAutoHide, DockState.DockTopAutoHide, DockState.DockBottomAutoHide };

        private Rectangle GetTabRectangle(DockState state, int position)
        {
            Rectangle strip = GetTabStripRectangle(state);
            bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
            return vertical
                ? new Rectangle(strip.X, strip.Y + position * TabLength, strip.Width, TabLength - 2)
                : new Rectangle(strip.X + position * TabLength, strip.Y, TabLength - 2, strip.Height);
        }

        private void ForEachTab(Func<DockState, Tab, Rectangle, bool> visit)
        {
            foreach (DockState state in States)
            {
                int position = 0;
                foreach (Pane pane in GetPanes(state))
                {
                    foreach (Tab tab in pane.AutoHideTabs)
                    {
                        if (visit(state, tab, GetTabRectangle(state, position++)))
                        {
                            return;
                        }
                    }
                }
            }
        }

        protected override IDockContent HitTest(Point point)
        {
            IDockContent found = null;
            ForEachTab((state, tab, bounds) =>
            {
                if (bounds.Contains(point))
                {
                    found = tab.Content;
                }
                return found != null;
            });
            return found;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            Rectangle result = Rectangle.Empty;
            ForEachTab((state, candidate, bounds) =>
            {
                if (candidate == tab)
                {
                    result = bounds;
                }
                return !result.IsEmpty;
            });
            return result;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(VS2015DarkTheme.Background);
            ForEachTab((state, tab, bounds) =>
            {
                bool active = DockPanel.ActiveAutoHideContent == tab.Content;
                using (SolidBrush brush = new SolidBrush(active ? VS2015DarkTheme.ActiveTab : VS2015DarkTheme.InactiveTab))
                {
                    g.FillRectangle(brush, bounds);
                }
                using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
                using (SolidBrush text = new SolidBrush(VS2015DarkTheme.Text))
                {
                    // The tabs of the left and right strips are upright, so their text runs down.
                    if (state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide)
                    {
                        format.FormatFlags |= StringFormatFlags.DirectionVertical;
                    }
                    format.Alignment = format.LineAlignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.EllipsisCharacter;
                    g.DrawString(tab.Content.DockHandler.TabText, Font, text, bounds, format);
                }
                return false;
            });
        }
    }
}
