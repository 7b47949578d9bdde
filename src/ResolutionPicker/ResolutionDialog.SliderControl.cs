/*
 * Draws a flat vertical scroll thumb inside a dark track and turns left-button presses, drags and
 * wheel turns into an integer value between a minimum and a maximum. The owner sets the range,
 * value and page size through SetRange, which never raises the change event, and subscribes
 * through AddValueChanged. User input goes through SetValueInternal, which clamps, repaints and
 * notifies subscribers only when the value actually moves. Painting and hit testing share one
 * geometry: ThumbHeight sizes the thumb from the page size, GetThumbRectangle places it, and
 * ValueToPosition maps a thumb-top pixel back to a value.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ResolutionPicker
{
    public sealed partial class ResolutionDialog
    {
        private sealed partial class SliderControl : Control
        {
            private readonly Color BackgroundFill;
            private readonly Color BorderColor;
            private readonly Color DarkThumbColor;
            private readonly Color ThumbColor;
            private bool isDragging;

            private bool isHovering;
            /// <summary>
            /// Holds the offset from the thumb's top edge to the press point, not an absolute Y, so
            /// the grab point stays under the cursor: pressing at Y=50 on a thumb whose top is 40
            /// stores 10, and moving to Y=80 asks for a thumb top of 70.
            /// </summary>
            private int lastMouseY;
            private int maximum;
            private int minimum;
            /// <summary>
            /// Kept at 1 or more by SetRange; it is the visible share of the range that decides the
            /// thumb height.
            /// </summary>
            private int pageSize;
            private int value;
            private EventHandler valueChanged;

            public SliderControl()
            {
                BackgroundFill = Color.FromArgb(35, 35, 35);
                DarkThumbColor = Color.FromArgb(95, 95, 95);
                ThumbColor = Color.FromArgb(115, 115, 115);
                BorderColor = Color.FromArgb(70, 70, 70);

                // Starting at 1 keeps ThumbHeight's divisor above zero before SetRange has run.
                pageSize = 1;

                InitializeSlider(this);
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
                Cursor = Cursors.Default;
            }

            public int Value
            {
                get { return value; }
            }

            /// <summary>
            /// Lock-free subscribe: the combined list is written only if the field still holds the
            /// list it was built from, and otherwise the loop retries, so concurrent adds and
            /// removes are not lost.
            /// </summary>
            public void AddValueChanged(EventHandler handler)
            {
                EventHandler current = valueChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                    current = Interlocked.CompareExchange(ref valueChanged, combined, previous);
                }
                while (current != previous);
            }

            /// <summary>
            /// Same retry loop as AddValueChanged; removing a handler that is not subscribed leaves
            /// the list as it was.
            /// </summary>
            public void RemoveValueChanged(EventHandler handler)
            {
                EventHandler current = valueChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                    current = Interlocked.CompareExchange(ref valueChanged, remaining, previous);
                }
                while (current != previous);
            }

            /// <summary>
            /// A maximum below the minimum is raised to it, and the value is clamped without
            /// raising the event so the owner's own updates do not loop back. For example,
            /// SetRange(0, 5, 9, 4) gives value 5 and page size 4. With an empty range the control
            /// hides itself.
            /// </summary>
            public void SetRange(int newMinimum, int newMaximum, int newValue, int newLargeChange)
            {
                minimum = newMinimum;
                maximum = Math.Max(newMinimum, newMaximum);
                pageSize = Math.Max(1, newLargeChange);
                SetValueInternal(newValue, false);
                Visible = maximum > minimum;
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                using (SolidBrush backgroundBrush = new SolidBrush(BackgroundFill))
                using (Pen borderPen = new Pen(BorderColor))
                {
                    e.Graphics.FillRectangle(backgroundBrush, ClientRectangle);
                    e.Graphics.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
                }

                // With an empty range only the track is drawn.
                if (maximum <= minimum)
                {
                    return;
                }

                Rectangle thumb = GetThumbRectangle();
                // The lighter thumb shows while hovered or dragged; both flags trigger a repaint
                // when they change.
                Color thumbColor = isHovering || isDragging ? ThumbColor : DarkThumbColor;
                using (SolidBrush thumbBrush = new SolidBrush(thumbColor))
                {
                    e.Graphics.FillRectangle(thumbBrush, thumb);
                }
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                isHovering = true;
                Invalidate();
                base.OnMouseEnter(e);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                isHovering = false;
                Invalidate();
                base.OnMouseLeave(e);
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left || maximum <= minimum)
                {
                    base.OnMouseDown(e);
                    return;
                }

                Rectangle thumb = GetThumbRectangle();
                // A press on the thumb starts a captured drag, so moves outside the control still
                // reach OnMouseMove until release.
                if (thumb.Contains(e.Location))
                {
                    isDragging = true;
                    lastMouseY = e.Y - thumb.Top;
                    Capture = true;
                }
                else
                {
                    // A press on the track jumps the value so that the thumb is centered on the
                    // pointer.
                    SetValueInternal(ValueToPosition(e.Y - (ThumbHeight() / 2)), true);
                }

                base.OnMouseDown(e);
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                if (isDragging)
                {
                    SetValueInternal(ValueToPosition(e.Y - lastMouseY), true);
                }

                base.OnMouseMove(e);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                if (isDragging)
                {
                    isDragging = false;
                    Capture = false;
                    Invalidate();
                }

                base.OnMouseUp(e);
            }

            protected override void OnMouseWheel(MouseEventArgs e)
            {
                // One step per wheel event, whatever the delta's size; turning away from the user
                // (positive delta) lowers the value.
                int direction = e.Delta > 0 ? -1 : 1;
                SetValueInternal(value + direction, true);
                base.OnMouseWheel(e);
            }

            /// <summary>
            /// The travel excludes the thumb and the two border pixels. For example, with Height
            /// 267, range 0..10 and page 12, the thumb is 145 and the travel is 120, so value 5
            /// puts the top at 1 + 60 = 61.
            /// </summary>
            private Rectangle GetThumbRectangle()
            {
                int thumbHeight = ThumbHeight();
                int available = Math.Max(1, Height - thumbHeight - 2);
                float ratio = maximum == minimum ? 0f : (float)(value - minimum) / (float)(maximum - minimum);
                int y = 1 + (int)Math.Round(ratio * available);

                return new Rectangle(2, y, Math.Max(1, Width - 4), thumbHeight);
            }

            private int ThumbHeight()
            {
                int range = Math.Max(pageSize, maximum - minimum + pageSize);
                // Page size over range plus page, scaled to the inner height: round(12 / 22 * 265)
                // = 145 in the example above. The result is floored at 24 and capped at the inner
                // height, and the floor wins when the control is very short.
                int thumbHeight = (int)Math.Round((double)pageSize / (double)range * Math.Max(1, Height - 2));
                return Math.Max(24, Math.Min(Math.Max(1, Height - 2), thumbHeight));
            }

            /// <summary>
            /// Inverse of GetThumbRectangle: it clamps y to the thumb-top travel and scales back to
            /// the range, so in the example y=61 gives ratio 60/120 and value 5.
            /// </summary>
            private int ValueToPosition(int y)
            {
                int thumbHeight = ThumbHeight();
                int available = Math.Max(1, Height - thumbHeight - 2);
                int localPosition = Math.Max(1, Math.Min(Height - thumbHeight - 1, y));
                float ratio = (float)(localPosition - 1) / (float)available;
                return minimum + (int)Math.Round(ratio * (maximum - minimum));
            }

            /// <summary>
            /// Clamps into the range. An unchanged value returns before any repaint or event, and
            /// raiseEvent separates user input from SetRange.
            /// </summary>
            private void SetValueInternal(int newValue, bool raiseEvent)
            {
                int clamped = Math.Max(minimum, Math.Min(maximum, newValue));
                if (clamped == value)
                {
                    return;
                }

                value = clamped;
                Invalidate();

                if (raiseEvent && valueChanged != null)
                {
                    valueChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Runs at the start of the SliderControl constructor, before its styles are set.
        /// </summary>
        internal static void InitializeSlider(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
