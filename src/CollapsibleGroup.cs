using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Palette;

/// <summary>
/// Pairs a fixed 160-pixel caption on the left with a CheckIndicator pinned to the right edge, and
/// re-raises the indicator's change notifications with this control as sender.
/// </summary>
public class LabeledToggle : UserControl {
    private readonly Label _caption;
    private readonly CheckIndicator _btn;
    private EventHandler _checkedChanged;
    public void AddCheckedChanged(EventHandler handler) { _checkedChanged += handler; }
    public void RemoveCheckedChanged(EventHandler handler) { _checkedChanged -= handler; }
    public LabeledToggle(string caption, bool isChecked) {
        Height = 28; BackColor = ThemeColors.Gray48; ForeColor = ThemeColors.Gray162;
        _caption = new Label { Text = caption, AutoSize = false,
                               TextAlign = ContentAlignment.MiddleLeft,
                               ForeColor = ThemeColors.Gray162,
                               Location = new Point(0, 3),
                               Size = new Size(160, 22) };
        // The initial state is set before the forwarding handler below is attached, so
        // constructing the control raises no change event.
        _btn = new CheckIndicator { Checked = isChecked };
        // Forwards every real change of the indicator, whether from a click or from SetChecked, to
        // subscribers of this control.
        _btn.AddCheckedChanged(delegate(object s, EventArgs e) {
            EventHandler h = _checkedChanged;
            if (h != null) h(this, EventArgs.Empty);
        });
        Controls.Add(_caption);
        Controls.Add(_btn);
        Layout();
    }
    public bool GetChecked() { return _btn.Checked; }
    public void SetChecked(bool value) { _btn.Checked = value; }
    protected override void OnResize(EventArgs e) { base.OnResize(e); Layout(); }
    private void Layout() {
        // Setting Height in the constructor raises a resize before the child fields are assigned,
        // so Layout must tolerate them being null.
        if (_caption == null || _btn == null) return;
        _btn.Location = new Point(ClientSize.Width - _btn.Width, 3);
        // The caption fills the space up to a 6-pixel gap before the indicator, but never shrinks
        // below 40. For example, width 200 with a 30-wide indicator gives Left 170 and caption
        // width 164.
        _caption.Width = Math.Max(40, _btn.Left - 6);
    }
}

public class CheckIndicator : Control {
    private bool _checked;
    private EventHandler _checkedChanged;
    public void AddCheckedChanged(EventHandler handler) { _checkedChanged += handler; }
    public void RemoveCheckedChanged(EventHandler handler) { _checkedChanged -= handler; }
    [DefaultValue(false)]
    public bool Checked {
        get { return _checked; }
        // Assigning the current value does nothing, so it neither repaints nor raises the event.
        set { if (_checked != value) { _checked = value; Invalidate();
            EventHandler h = _checkedChanged; if (h != null) h(this, EventArgs.Empty); } }
    }
    public CheckIndicator() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Size = new Size(30, 20); Cursor = Cursors.Hand;
    }
    /// <summary>
    /// A left click toggles through the setter, so it repaints and notifies like a programmatic
    /// change.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (e.Button == MouseButtons.Left) Checked = !Checked; }
    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        Color c = Checked ? ThemeColors.Gray208 : ThemeColors.Gray126;
        // The circle sits 2 pixels below centre. At the default 30x20 size, the centre is (15, 12)
        // and the box spans 9.5 to 20.5 horizontally.
        float cx = Width / 2f; float cy = Height / 2f + 2f;
        float r = 11f;
        RectangleF box = new RectangleF(cx - r / 2f, cy - r / 2f, r, r);
        using (Pen p = new Pen(c, 1.8f)) {
            p.StartCap = p.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            p.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            g.DrawLine(p, cx, 4f, cx, 8f);
            // GDI+ angles run clockwise from the x-axis. Starting at 320 and sweeping 260 ends at
            // 220, which leaves a gap centred at the top for the vertical stroke.
            g.DrawArc(p, box, 320f, 260f);
        }
    }
}
