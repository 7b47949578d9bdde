/*
 * Provides an editable transfer curve over the unit square, drawn as a square plot, together with
 * the lookup tables built from it. Users add, drag and delete control points with the mouse. The
 * point list feeds one of three interpolators (natural cubic spline, Catmull-Rom sampling, or
 * chained quadratic Bezier sampling), and the result is used both to draw the curve and to fill
 * ushort tables. Catmull-Rom and Bezier sample lists are cached and rebuilt only while
 * samplesDirty is set, and every point mutation sets it. A gamma or sRGB preset mode replaces the
 * points entirely and locks editing until ParseCurve leaves it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Localization;
using Palette;
using Ui.Input;

namespace CurveControls
{
    /// <summary>
    /// A WinForms control whose state is the ordered point list plus at most one active preset.
    /// Drags raise ValueChanged on each move and EditFinished once when the drag ends.
    /// </summary>
    public class ConversionHelper : UserControl, bb.AdjustmentSlider
    {
        private readonly string title;
        private readonly ToolTip toolTip;
        /// <summary>
        /// Control points in normalized [0,1] coordinates. X increases along the list, and the
        /// first and last points are kept at X = 0 and X = 1 by every method that rebuilds or moves
        /// them.
        /// </summary>
        private readonly List<PointF> points;
        private CurveKind curveKind = CurveKind.CatmullRom;
        /// <summary>
        /// Index of the point under an active drag, or -1. A value of 0 or more is also what the
        /// mouse handlers treat as "a drag is in progress".
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Index of the point under the cursor while not dragging, or -1. It only enlarges that
        /// point's marker.
        /// </summary>
        private int hoverIndex = -1;
        /// <summary>
        /// Mouse position and point value at the start of a drag. Ctrl-drags measure their small
        /// offsets from these rather than from the current cursor.
        /// </summary>
        private Point dragStartMouse;
        private PointF dragStartPoint;
        /// <summary>
        /// Y of the dashed snap guide in normalized units, set by SnapY while Shift is held and
        /// cleared when a move or drag ends.
        /// </summary>
        private float? snapGuideY;
        /// <summary>
        /// Parallel lists filled by the Catmull-Rom or Bezier rebuilders: sample X, sample Y, and
        /// (Bezier only) the slope from each sample to the next.
        /// </summary>
        private readonly List<double> sampleX = new List<double>();
        private readonly List<double> sampleY = new List<double>();
        private readonly List<double> sampleSlopes = new List<double>();
        /// <summary>
        /// True after any change to points or curve kind. The rebuild methods skip work only when
        /// this is false and samples already exist.
        /// </summary>
        private bool samplesDirty = true;
        /// <summary>
        /// Preset flags. SetGamma, EndInteraction and ParseCurve each set one of them and clear the
        /// other, so at most one is true at a time.
        /// </summary>
        private bool gammaMode;
        private bool srgbMode;
        private bool visualActive = true;
        /// <summary>
        /// Gamma for the gamma preset, kept within 0.1 to 10 by SetGamma. The curve is t raised to
        /// 1/gamma.
        /// </summary>
        private decimal gamma = 1.0m;

        public event EventHandler ValueChanged;

        public event EventHandler EditFinished;

        /// <summary>
        /// Starts with the identity diagonal (0,0)-(1,1) and Catmull-Rom kind. The double-buffer
        /// and user-paint styles let OnPaint draw everything itself without flicker.
        /// </summary>
        public ConversionHelper(string title)
        {
            this.title = title;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Initial height only. OnResize recomputes it from the width as soon as the control is
            // laid out.
            Height = 210;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;
            Cursor = Cursors.Cross;
            toolTip = new ToolTip();
            UpdateToolTip(Localize(139238));
            points = new List<PointF> { new PointF(0f, 0f), new PointF(1f, 1f) };
        }

        public bool IsDragging
        {
            get { return gammaMode; }
        }

        public bool HasSelection
        {
            get { return selectedIndex >= 0; }
        }

        /// <summary>
        /// Releases the tooltip this control created before the base class disposes the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && toolTip != null)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Switches the dimmed or normal palette. It returns early when nothing changes, which
        /// avoids a needless repaint.
        /// </summary>
        public void SetAdjustmentVisualState(bool active)
        {
            if (visualActive == active)
            {
                return;
            }
            visualActive = active;
            BackColor = active ? ThemeColors.Gray48 : ThemeColors.Gray40;
            ForeColor = active ? ThemeColors.Gray162 : ThemeColors.Gray138;
            Invalidate();
        }

        /// <summary>
        /// Selects the interpolation kind by matching the trimmed name against two groups of
        /// resource strings, and leaves any preset mode. A null, empty or unmatched name falls
        /// through to the natural cubic spline. The tooltip text follows the chosen kind. The
        /// points are kept, and only the cached samples are marked stale.
        /// </summary>
        public void ParseCurve(string value)
        {
            gammaMode = false;
            srgbMode = false;
            Cursor = Cursors.Cross;
            string key = (value ?? string.Empty).Trim();
            if (key == LookupString(131276) || key == LookupString(139282) || key == LookupString(139324) || key == LookupString(139380))
            {
                curveKind = CurveKind.CatmullRom;
                UpdateToolTip(Localize(139610));
            }
            else if (key == LookupString(131292) || key == LookupString(139352) || key == LookupString(139400) || key == LookupString(139444) || key == LookupString(139474))
            {
                curveKind = CurveKind.Bezier;
                UpdateToolTip(Localize(139658));
            }
            else
            {
                curveKind = CurveKind.Spline;
                UpdateToolTip(Localize(139708));
            }
            samplesDirty = true;
            Invalidate();
        }

        /// <summary>
        /// Flattens the points as x0, y0, x1, y1, and so on, so the array length is twice the point
        /// count. SetPointCoordinates accepts this layout back.
        /// </summary>
        public float[] GetPointCoordinates()
        {
            float[] coordinates = new float[points.Count * 2];
            for (int k = 0; k < points.Count; k++)
            {
                coordinates[k * 2] = points[k].X;
                coordinates[k * 2 + 1] = points[k].Y;
            }
            return coordinates;
        }

        /// <summary>
        /// Rejects null input, odd-length arrays and arrays with fewer than two pairs by resetting
        /// to the diagonal. Otherwise it clamps each value into [0,1] and forces X to increase: for
        /// [0,0, 0.5,0.3, 0.4,0.8, 1,1] the third X of 0.4 becomes 0.5001. No change event is
        /// raised.
        /// </summary>
        public void SetPointCoordinates(float[] coordinates)
        {
            if (coordinates == null || coordinates.Length < 4 || coordinates.Length % 2 != 0)
            {
                EnsureEndpoints();
                return;
            }
            points.Clear();
            for (int k = 0; k < coordinates.Length; k += 2)
            {
                float x = Clamp01(coordinates[k]);
                float y = Clamp01(coordinates[k + 1]);
                if (points.Count > 0 && x <= points[points.Count - 1].X)
                {
                    // A small nudge past the previous X keeps X ordered, which the segment search
                    // and the spline divisions rely on. It is capped at 1 so clamping still holds.
                    x = Math.Min(1f, points[points.Count - 1].X + 0.0001f);
                }
                points.Add(new PointF(x, y));
            }
            // The ends are pinned to X = 0 and X = 1 whatever X values were supplied, so the curve
            // always spans the full input range.
            points[0] = new PointF(0f, points[0].Y);
            points[points.Count - 1] = new PointF(1f, points[points.Count - 1].Y);
            ResetInteraction();
        }

        /// <summary>
        /// Approximates a table with nine evenly spaced points at x = 0, 0.125, ... 1. Each point
        /// reads the nearest table entry, and that entry is divided by the table's full-scale
        /// value. For a 256-entry table, x = 0.125 reads index round(31.875) = 32. A null table, or
        /// one with fewer than two entries, resets to the diagonal.
        /// </summary>
        public void BuildPointsFromTable(ushort[] table, int bits)
        {
            if (table == null || table.Length < 2)
            {
                EnsureEndpoints();
                return;
            }
            // Full scale is 2^bits - 1 for 1 to 15 bits. Zero, negative and 16 or more bits all
            // use 65535, so 16-bit tables also map onto [0,1].
            int maxValue = (bits <= 0 || bits >= 16) ? 65535 : (1 << bits) - 1;
            int pointCount = 9;
            points.Clear();
            for (int k = 0; k < pointCount; k++)
            {
                float x = (float)k / (float)(pointCount - 1);
                int index = Math.Max(0, Math.Min(table.Length - 1, (int)Math.Round(x * (table.Length - 1))));
                float y = Clamp01((float)table[index] / (float)Math.Max(1, maxValue));
                points.Add(new PointF(x, y));
            }
            ResetInteraction();
        }

        /// <summary>
        /// Resets to the two-point diagonal, which evaluates linearly as y = x.
        /// </summary>
        public void EnsureEndpoints()
        {
            points.Clear();
            points.Add(new PointF(0f, 0f));
            points.Add(new PointF(1f, 1f));
            ResetInteraction();
        }

        /// <summary>
        /// Clears selection, hover and the snap guide after the point list is replaced, since the
        /// old indices may no longer exist. It also marks samples stale and repaints.
        /// </summary>
        private void ResetInteraction()
        {
            selectedIndex = -1;
            hoverIndex = -1;
            snapGuideY = null;
            samplesDirty = true;
            Invalidate();
        }

        /// <summary>
        /// Enters the gamma preset. The value is clamped, so 12 becomes 10 and 0.05 becomes 0.1.
        /// The selection is dropped and the default cursor shown, because the mouse handlers ignore
        /// input while a preset is active.
        /// </summary>
        public void SetGamma(decimal value)
        {
            gamma = ClampDecimal(value, 0.1m, 10.0m);
            gammaMode = true;
            srgbMode = false;
            UpdateToolTip(Localize(139760));
            selectedIndex = -1;
            hoverIndex = -1;
            snapGuideY = null;
            samplesDirty = true;
            Cursor = Cursors.Default;
            Invalidate();
        }

        /// <summary>
        /// Enters the sRGB preset with the same selection reset and cursor change as SetGamma. The
        /// point list stays intact for when ParseCurve leaves the preset.
        /// </summary>
        public void EndInteraction()
        {
            gammaMode = false;
            srgbMode = true;
            UpdateToolTip(Localize(139812));
            selectedIndex = -1;
            hoverIndex = -1;
            snapGuideY = null;
            samplesDirty = true;
            Cursor = Cursors.Default;
            Invalidate();
        }

        private void UpdateToolTip(string text)
        {
            if (toolTip != null)
            {
                toolTip.SetToolTip(this, text);
            }
        }

        /// <summary>
        /// Returns the gamma in preset mode. Otherwise it derives the gamma g for which 0.5^(1/g)
        /// equals the curve's value at 0.5, as g = ln 0.5 / ln y. For y = 0.73 this gives -0.693 /
        /// -0.315 = about 2.2. Midpoints within 0.001 of 0 or 1 return 1, and the result is clamped
        /// to 0.1 to 10.
        /// </summary>
        public float ComputeMidpointGamma()
        {
            if (gammaMode)
            {
                return (float)gamma;
            }
            float middle = Clamp01(Evaluate(0.5f));
            if (middle <= 0.001f || middle >= 0.999f)
            {
                return 1f;
            }
            double estimate = Math.Log(0.5) / Math.Log(middle);
            if (double.IsNaN(estimate) || double.IsInfinity(estimate))
            {
                return 1f;
            }
            return (float)Math.Max(0.1, Math.Min(10.0, estimate));
        }

        /// <summary>
        /// Builds a table through a temporary control. It supports only one channel and 1 to 16
        /// bits, and returns null for anything else. Kind 1 yields the sRGB encoding without
        /// coordinates. Kinds 2 to 4 need a float[] of coordinates, choose a curve name for
        /// ParseCurve and load the points.
        /// </summary>
        internal static ushort[] CreateLookupTable(int kind, object coordinates, int bits, int channels)
        {
            if (channels != 1 || bits < 1 || bits > 16)
            {
                return null;
            }
            if (kind != 1 && (kind < 2 || kind > 4 || coordinates == null))
            {
                return null;
            }
            ConversionHelper helper = new ConversionHelper(string.Empty);
            try
            {
                if (kind == 1)
                {
                    helper.EndInteraction();
                }
                else
                {
                    string curveName = kind == 3 ? LookupString(131276) : kind == 2 ? LookupString(130564) : LookupString(131292);
                    helper.ParseCurve(curveName);
                    helper.SetPointCoordinates((float[])coordinates);
                }
                // The finally block disposes the temporary control, including its tooltip, even if
                // building the table throws.
                return helper.BuildLookupTable(bits);
            }
            finally
            {
                helper.Dispose();
            }
        }

        /// <summary>
        /// Fills 2^bits entries (bits clamped to 1 to 16), sampling the active mode at t = k /
        /// (size - 1). With 8 bits, entry 128 uses t = 0.502, and under gamma 2.2 stores
        /// round(0.502^(1/2.2) * 255) = 187. Each value is clamped to [0,1] before scaling, and the
        /// rounded result is clamped again to fit the ushort range.
        /// </summary>
        public ushort[] BuildLookupTable(int bits)
        {
            int clampedBits = Math.Max(1, Math.Min(16, bits));
            int size = 1 << clampedBits;
            int maxValue = size - 1;
            ushort[] table = new ushort[size];
            for (int k = 0; k < size; k++)
            {
                float t = (float)k / (float)maxValue;
                double value;
                if (gammaMode)
                {
                    double clampedGamma = Math.Max(0.1, Math.Min(10.0, (double)gamma));
                    value = Math.Pow(t, 1.0 / clampedGamma);
                }
                else if (srgbMode)
                {
                    value = EncodeSrgb(t);
                }
                else
                {
                    value = Evaluate(t);
                }
                table[k] = (ushort)Math.Max(0, Math.Min(maxValue, (int)Math.Round(Clamp01(value) * maxValue)));
            }
            return table;
        }

        /// <summary>
        /// True only when the table has exactly 2^bits entries (bits clamped to 1 to 16) and every
        /// entry equals its own index, meaning the mapping leaves values unchanged.
        /// </summary>
        internal static bool IsIdentityTable(object table, int bits)
        {
            int size = 1 << Math.Max(1, Math.Min(16, bits));
            if (table == null || ((Array)table).Length != size)
            {
                return false;
            }
            ushort[] values = (ushort[])table;
            for (int k = 0; k < size; k++)
            {
                if (values[k] != (ushort)k)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the height tied to the width so the square plot fits: max(150, min(260, width -
        /// 12) + 30). A width of 212 gives 230 and a width of 100 gives 150. Height is assigned
        /// only on a change, which avoids further resize churn.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int desiredHeight = Math.Max(150, Math.Min(260, ClientSize.Width - 12) + 30);
            if (Height != desiredHeight)
            {
                Height = desiredHeight;
            }
        }

        /// <summary>
        /// Ignored while a preset is active. A right-click on an interior point deletes it, while
        /// the end points cannot be removed. A left-click on a point starts dragging it. A
        /// left-click on empty plot area inserts a point in X order and immediately begins dragging
        /// it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (IsPresetActive())
            {
                return;
            }
            Rectangle plot = GetPlotBounds();
            // The hit test runs for every button. Paths that do not start a drag reset
            // selectedIndex to -1 so later mouse moves do not treat it as an active drag.
            selectedIndex = HitTest(e.Location, plot);
            if (e.Button == MouseButtons.Right)
            {
                if (selectedIndex <= 0 || selectedIndex >= points.Count - 1)
                {
                    selectedIndex = -1;
                    return;
                }
                points.RemoveAt(selectedIndex);
                samplesDirty = true;
                selectedIndex = -1;
                Invalidate();
                RaiseValueChanged();
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                selectedIndex = -1;
                return;
            }
            if (selectedIndex >= 0)
            {
                Capture = true;
                dragStartMouse = e.Location;
                dragStartPoint = points[selectedIndex];
                // The point is snapped to the cursor straight away, so a plain click with no
                // movement still positions it and raises ValueChanged.
                MovePoint(selectedIndex, e.Location, plot);
                return;
            }
            if (!plot.Contains(e.Location))
            {
                return;
            }
            PointF added = ToNormalized(e.Location, plot);
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                // With Ctrl held, the new point is placed on the current curve, so adding it does
                // not change the curve's shape at that X.
                added.Y = Evaluate(added.X);
            }
            int insertAt = FindInsertIndex(added.X);
            // FindInsertIndex returns at least 1, so this guard rejects lists too short to have an
            // interior slot.
            if (insertAt <= 0 || insertAt >= points.Count)
            {
                return;
            }
            points.Insert(insertAt, added);
            selectedIndex = insertAt;
            dragStartMouse = e.Location;
            dragStartPoint = added;
            Capture = true;
            samplesDirty = true;
            Invalidate();
            RaiseValueChanged();
        }

        /// <summary>
        /// While dragging, every move repositions the selected point. Otherwise it updates the
        /// hover highlight, repainting only when the hovered index changes, and picks a cursor: a
        /// hand over a point, a crosshair inside the plot, and the default cursor elsewhere.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsPresetActive())
            {
                Cursor = Cursors.Default;
                return;
            }
            Rectangle plot = GetPlotBounds();
            if (selectedIndex >= 0)
            {
                MovePoint(selectedIndex, e.Location, plot);
                return;
            }
            int hit = HitTest(e.Location, plot);
            if (hit != hoverIndex)
            {
                hoverIndex = hit;
                Invalidate();
            }
            if (hit >= 0)
            {
                Cursor = Cursors.Hand;
            }
            else if (plot.Contains(e.Location))
            {
                Cursor = Cursors.Cross;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Finishes a drag with one last move at the release position. EditFinished is raised only
        /// if a drag was actually in progress.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bool wasDragging = selectedIndex >= 0;
            if (wasDragging)
            {
                MovePoint(selectedIndex, e.Location, GetPlotBounds());
            }
            // selectedIndex is cleared before capture is released, so OnMouseCaptureChanged sees
            // no active drag and does not raise EditFinished a second time.
            selectedIndex = -1;
            snapGuideY = null;
            Capture = false;
            Invalidate();
            if (wasDragging)
            {
                RaiseEditFinished();
            }
        }

        /// <summary>
        /// Handles capture lost in the middle of a drag without a mouse-up. It ends the drag and
        /// reports EditFinished, but skips the repaint and event while the control is being
        /// disposed.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            base.OnMouseCaptureChanged(e);
            if (selectedIndex < 0 || Capture)
            {
                return;
            }
            selectedIndex = -1;
            snapGuideY = null;
            if (IsDisposed || Disposing)
            {
                return;
            }
            Invalidate();
            RaiseEditFinished();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The base handler is not called. The wheel delta is passed to the shared router, and
            // the control itself does nothing with it.
            MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        /// <summary>
        /// Paints in layers: plot background and border, title, quarter grid, then either the
        /// preset curve or the user curve. Bezier kind adds its control polygon. Point markers and
        /// the snap guide are drawn only outside preset mode, so presets return early.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            Rectangle plot = GetPlotBounds();

            Color backgroundColor = visualActive ? ThemeColors.Gray44 : ThemeColors.Gray38Secondary;
            Color borderColor = visualActive ? ThemeColors.Gray68 : ThemeColors.Gray56;
            Color textColor = visualActive ? ThemeColors.Gray162 : ThemeColors.Gray138;
            Color gridColor = visualActive ? ThemeColors.Gray58Secondary : ThemeColors.Gray50;
            Color curveColor = visualActive ? ThemeColors.Gray198 : ThemeColors.Gray112;
            Color presetColor = visualActive ? ThemeColors.Gray138Secondary : ThemeColors.Gray112;
            Color pointColor = visualActive ? ThemeColors.Gray198Secondary : ThemeColors.Gray112;
            Color activePointColor = visualActive ? ThemeColors.Cream : ThemeColors.Gray112;
            Color outlineColor = visualActive ? ThemeColors.Gray38 : ThemeColors.Gray40;

            using (SolidBrush backgroundBrush = new SolidBrush(backgroundColor))
            using (Pen borderPen = new Pen(borderColor))
            {
                graphics.FillRectangle(backgroundBrush, plot);
                graphics.DrawRectangle(borderPen, plot);
            }

            using (SolidBrush textBrush = new SolidBrush(textColor))
            {
                graphics.DrawString(title, Font, textBrush, new PointF(0f, 2f));
            }

            using (Pen gridPen = new Pen(gridColor))
            {
                for (int step = 1; step < 4; step++)
                {
                    // Steps 1 to 3 draw the three interior lines each way, splitting the plot into
                    // quarters.
                    int gridX = plot.Left + plot.Width * step / 4;
                    int gridY = plot.Top + plot.Height * step / 4;
                    graphics.DrawLine(gridPen, gridX, plot.Top, gridX, plot.Bottom);
                    graphics.DrawLine(gridPen, plot.Left, gridY, plot.Right, gridY);
                }
            }

            if (IsPresetActive())
            {
                List<PointF> presetPath = gammaMode ? BuildGammaPath(plot) : BuildSrgbPath(plot);
                if (presetPath.Count >= 2)
                {
                    using (Pen presetPen = new Pen(presetColor, 2f))
                    {
                        presetPen.StartCap = LineCap.Round;
                        presetPen.EndCap = LineCap.Round;
                        presetPen.LineJoin = LineJoin.Round;
                        graphics.DrawLines(presetPen, presetPath.ToArray());
                    }
                }
            }
            else
            {
                List<PointF> curvePath = BuildCurvePath(plot);
                if (curvePath.Count >= 2)
                {
                    using (Pen curvePen = new Pen(curveColor, 2f))
                    {
                        curvePen.StartCap = LineCap.Round;
                        curvePen.EndCap = LineCap.Round;
                        curvePen.LineJoin = LineJoin.Round;
                        graphics.DrawLines(curvePen, curvePath.ToArray());
                    }
                }
            }

            // For Bezier kind the interior points act as control points rather than points on the
            // curve, so lines between consecutive points show the control polygon the curve is
            // drawn from.
            if (!IsPresetActive() && curveKind == CurveKind.Bezier && points.Count >= 2)
            {
                using (Pen controlPen = new Pen(visualActive ? ThemeColors.Gray92 : ThemeColors.Gray56, 1f))
                {
                    for (int k = 1; k < points.Count; k++)
                    {
                        graphics.DrawLine(controlPen, MapToScreen(points[k - 1], plot), MapToScreen(points[k], plot));
                    }
                }
            }

            if (IsPresetActive())
            {
                return;
            }

            if (snapGuideY.HasValue)
            {
                int guideY = MapToScreen(new PointF(0f, snapGuideY.Value), plot).Y;
                using (Pen guidePen = new Pen(visualActive ? ThemeColors.Gray126 : ThemeColors.Gray138))
                {
                    guidePen.DashStyle = DashStyle.Dash;
                    graphics.DrawLine(guidePen, plot.Left, guideY, plot.Right, guideY);
                }
            }

            using (SolidBrush pointBrush = new SolidBrush(pointColor))
            using (SolidBrush activeBrush = new SolidBrush(activePointColor))
            using (Pen outlinePen = new Pen(outlineColor))
            {
                for (int k = 0; k < points.Count; k++)
                {
                    Point center = MapToScreen(points[k], plot);
                    bool highlighted = k == selectedIndex || k == hoverIndex;
                    // Selected or hovered points are drawn one pixel larger and in the active
                    // colour.
                    int radius = highlighted ? 5 : 4;
                    Rectangle marker = new Rectangle(center.X - radius, center.Y - radius, radius * 2, radius * 2);
                    graphics.FillEllipse(highlighted ? activeBrush : pointBrush, marker);
                    graphics.DrawEllipse(outlinePen, marker);
                }
            }
        }

        /// <summary>
        /// A square plot whose side is the smaller of width - 12 and height - 30, but at least 80
        /// pixels. It sits 24 pixels from the top to leave room for the title and is centred
        /// horizontally with at least a 6-pixel margin.
        /// </summary>
        private Rectangle GetPlotBounds()
        {
            int size = Math.Max(80, Math.Min(ClientSize.Width - 12, ClientSize.Height - 30));
            int left = Math.Max(6, (ClientSize.Width - size) / 2);
            return new Rectangle(left, 24, size, size);
        }

        /// <summary>
        /// Insets 1.25 pixels on each side, so values at 0 and 1 map inside the border line rather
        /// than onto it. Every mapping to and from screen goes through this rectangle.
        /// </summary>
        private static RectangleF GetInnerBounds(Rectangle bounds)
        {
            float width = Math.Max(1f, bounds.Width - 2.5f);
            float height = Math.Max(1f, bounds.Height - 2.5f);
            return new RectangleF(bounds.Left + 1.25f, bounds.Top + 1.25f, width, height);
        }

        /// <summary>
        /// Returns the first point within 9 pixels (81 = 9 squared) of the cursor, in list order,
        /// or -1 when none is that close.
        /// </summary>
        private int HitTest(Point location, Rectangle plot)
        {
            for (int k = 0; k < points.Count; k++)
            {
                Point center = MapToScreen(points[k], plot);
                int dx = location.X - center.X;
                int dy = location.Y - center.Y;
                if (dx * dx + dy * dy <= 81)
                {
                    return k;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves a point to the cursor. With Ctrl held it instead uses 5% of the cursor offset from
        /// the drag start: a 100-pixel move across a 200-pixel plot shifts X by 0.025. End points
        /// keep their fixed X. Interior X stays at least 0.02 inside its neighbours, so point order
        /// never changes.
        /// </summary>
        private void MovePoint(int index, Point location, Rectangle plot)
        {
            RectangleF inner = GetInnerBounds(plot);
            PointF target;
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                float offsetX = (location.X - dragStartMouse.X) / Math.Max(1f, inner.Width) * 0.05f;
                float offsetY = -(location.Y - dragStartMouse.Y) / Math.Max(1f, inner.Height) * 0.05f;
                target = new PointF(dragStartPoint.X + offsetX, dragStartPoint.Y + offsetY);
            }
            else
            {
                target = ToNormalized(location, plot);
            }
            snapGuideY = null;
            if (index == 0)
            {
                points[index] = new PointF(0f, SnapY(index, 0f, target.Y, plot));
            }
            else if (index == points.Count - 1)
            {
                points[index] = new PointF(1f, SnapY(index, 1f, target.Y, plot));
            }
            else
            {
                float minX = points[index - 1].X + 0.02f;
                float maxX = points[index + 1].X - 0.02f;
                // If the neighbours are closer than 0.04 apart, minX exceeds maxX and the outer
                // Max makes minX win.
                float x = Math.Max(minX, Math.Min(maxX, Clamp01(target.X)));
                points[index] = new PointF(x, SnapY(index, x, target.Y, plot));
            }
            samplesDirty = true;
            Invalidate();
            RaiseValueChanged();
        }

        private void RaiseValueChanged()
        {
            EventHandler handler = ValueChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, EventArgs.Empty);
        }

        private void RaiseEditFinished()
        {
            EventHandler handler = EditFinished;
            if (handler == null)
            {
                return;
            }
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Without Shift, this only clamps Y. With Shift, it snaps to the nearest candidate closer
        /// than the threshold: 0, 1, the diagonal at this X, either neighbour's Y, or the straight
        /// line between the neighbours. The threshold is 8 pixels in normalized units with a floor
        /// of 0.01, so a 200-pixel plot gives 0.04.
        /// </summary>
        private float SnapY(int index, float x, float y, Rectangle plot)
        {
            float value = Clamp01(y);
            if ((ModifierKeys & Keys.Shift) != Keys.Shift)
            {
                return value;
            }
            float threshold = Math.Max(0.01f, 8f / Math.Max(1, plot.Height));
            float snapped = value;
            float bestDistance = threshold;
            ConsiderSnap(0f, value, ref snapped, ref bestDistance);
            ConsiderSnap(1f, value, ref snapped, ref bestDistance);
            ConsiderSnap(x, value, ref snapped, ref bestDistance);
            if (index > 0)
            {
                ConsiderSnap(points[index - 1].Y, value, ref snapped, ref bestDistance);
            }
            if (index < points.Count - 1)
            {
                ConsiderSnap(points[index + 1].Y, value, ref snapped, ref bestDistance);
            }
            if (index > 0 && index < points.Count - 1)
            {
                PointF previous = points[index - 1];
                PointF next = points[index + 1];
                float span = Math.Max(0.0001f, next.X - previous.X);
                float ratio = (x - previous.X) / span;
                ConsiderSnap(previous.Y + (next.Y - previous.Y) * ratio, value, ref snapped, ref bestDistance);
            }
            // snapped is either the unchanged value or lies within the threshold, so the guide
            // shows the resulting Y whenever Shift is held.
            if (Math.Abs(snapped - value) <= threshold)
            {
                snapGuideY = snapped;
            }
            return Clamp01(snapped);
        }

        /// <summary>
        /// Replaces the current choice only when a candidate is strictly closer. Candidates exactly
        /// at the threshold distance therefore never snap, and on equal distances the earlier
        /// candidate wins.
        /// </summary>
        private static void ConsiderSnap(float candidate, float value, ref float snapped, ref float bestDistance)
        {
            float distance = Math.Abs(candidate - value);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                snapped = Clamp01(candidate);
            }
        }

        /// <summary>
        /// Maps pixels back to unit coordinates with Y flipped upward. Results are not clamped, so
        /// positions just outside the inner area give values slightly below 0 or above 1.
        /// </summary>
        private PointF ToNormalized(Point location, Rectangle plot)
        {
            RectangleF inner = GetInnerBounds(plot);
            float x = (location.X - inner.Left) / Math.Max(1f, inner.Width);
            float y = (inner.Bottom - location.Y) / Math.Max(1f, inner.Height);
            return new PointF(x, y);
        }

        /// <summary>
        /// Returns the index of the first point whose X exceeds x. It starts at 1 because X = 0
        /// belongs to the first point, and falls back to the last index for x at or beyond the
        /// final point.
        /// </summary>
        private int FindInsertIndex(float x)
        {
            for (int k = 1; k < points.Count; k++)
            {
                if (x < points[k].X)
                {
                    return k;
                }
            }
            return points.Count - 1;
        }

        /// <summary>
        /// Two points draw as a straight segment. Catmull-Rom reuses the dense cached samples. The
        /// other kinds evaluate the curve twice per plot pixel, so a 200-pixel plot takes 401
        /// evaluations. Under the spline kind each evaluation recomputes the second derivatives.
        /// </summary>
        private List<PointF> BuildCurvePath(Rectangle plot)
        {
            List<PointF> path = new List<PointF>();
            if (points.Count < 2)
            {
                return path;
            }
            if (points.Count == 2)
            {
                path.Add(MapToScreenF(points[0], plot));
                path.Add(MapToScreenF(points[1], plot));
                return path;
            }
            if (curveKind == CurveKind.CatmullRom)
            {
                RebuildCatmullRomSamples();
                return BuildSampledPath(plot);
            }
            int steps = Math.Max(2, plot.Width * 2);
            for (int k = 0; k <= steps; k++)
            {
                float t = (float)k / (float)steps;
                float value = Evaluate(t);
                path.Add(MapToScreenF(new PointF(t, Clamp01(value)), plot));
            }
            return path;
        }

        /// <summary>
        /// Gamma 1 is the identity, so two end points suffice. Other values are sampled twice per
        /// plot pixel as t^(1/gamma), matching BuildLookupTable.
        /// </summary>
        private List<PointF> BuildGammaPath(Rectangle plot)
        {
            List<PointF> path = new List<PointF>();
            double clampedGamma = Math.Max(0.1, Math.Min(10.0, (double)gamma));
            if (Math.Abs(clampedGamma - 1.0) < 0.0001)
            {
                path.Add(MapToScreenF(new PointF(0f, 0f), plot));
                path.Add(MapToScreenF(new PointF(1f, 1f), plot));
                return path;
            }
            double exponent = 1.0 / clampedGamma;
            int steps = Math.Max(2, plot.Width * 2);
            for (int k = 0; k <= steps; k++)
            {
                double t = (double)k / (double)steps;
                double value = Math.Pow(t, exponent);
                path.Add(MapToScreenF(new PointF((float)t, (float)Clamp01(value)), plot));
            }
            return path;
        }

        private List<PointF> BuildSrgbPath(Rectangle plot)
        {
            List<PointF> path = new List<PointF>();
            int steps = Math.Max(2, plot.Width * 2);
            for (int k = 0; k <= steps; k++)
            {
                double t = (double)k / (double)steps;
                double value = EncodeSrgb(t);
                path.Add(MapToScreenF(new PointF((float)t, (float)Clamp01(value)), plot));
            }
            return path;
        }

        private bool IsPresetActive()
        {
            return gammaMode || srgbMode;
        }

        /// <summary>
        /// The piecewise sRGB encoding: a linear part of 12.92 * v up to 0.0031308, then 1.055 *
        /// v^(1/2.4) - 0.055. The two parts meet near 0.0405 on the output scale.
        /// </summary>
        private static double EncodeSrgb(double value)
        {
            value = Clamp01(value);
            if (value <= 0.0031308)
            {
                return 12.92 * value;
            }
            return 1.055 * Math.Pow(value, 0.4166666666666667) - 0.055;
        }

        /// <summary>
        /// Thins the tens of thousands of Catmull-Rom samples to points at least 0.35 pixels apart
        /// in X or Y. The first and last samples are always kept, so the drawn path reaches both
        /// ends.
        /// </summary>
        private List<PointF> BuildSampledPath(Rectangle plot)
        {
            List<PointF> path = new List<PointF>();
            for (int k = 0; k < sampleX.Count && k < sampleY.Count; k++)
            {
                PointF point = MapToScreenF(new PointF((float)Clamp01(sampleX[k]), (float)Clamp01(sampleY[k])), plot);
                if (path.Count == 0 || IsFarEnough(path[path.Count - 1], point) || k == sampleX.Count - 1)
                {
                    path.Add(point);
                }
            }
            return path;
        }

        private static bool IsFarEnough(PointF previous, PointF current)
        {
            return Math.Abs(previous.X - current.X) >= 0.35f || Math.Abs(previous.Y - current.Y) >= 0.35f;
        }

        /// <summary>
        /// Input is clamped to [0,1] first. Any two-point list is linear regardless of kind. The
        /// spline branch solves for second derivatives on every call, while the other two kinds
        /// read their cached samples.
        /// </summary>
        private float Evaluate(float value)
        {
            value = Clamp01(value);
            if (points.Count == 2)
            {
                return EvaluateLinear(value);
            }
            if (curveKind == CurveKind.CatmullRom)
            {
                return EvaluateCatmullRom(value);
            }
            if (curveKind == CurveKind.Bezier)
            {
                return EvaluateBezier(value);
            }
            double[] secondDerivatives = ComputeSecondDerivatives();
            return (float)Clamp01(InterpolateSpline(value, secondDerivatives));
        }

        /// <summary>
        /// Linear interpolation within the segment found by FindSegment. The denominator is floored
        /// at 0.0001 so points sharing an X cannot divide by zero.
        /// </summary>
        private float EvaluateLinear(float value)
        {
            int segment = FindSegment(value);
            PointF start = points[segment];
            PointF end = points[segment + 1];
            float ratio = (value - start.X) / Math.Max(0.0001f, end.X - start.X);
            return Clamp01(start.Y + (end.Y - start.Y) * ratio);
        }

        private float EvaluateCatmullRom(float value)
        {
            RebuildCatmullRomSamples();
            return EvaluateCatmullRomSamples(value);
        }

        private float EvaluateBezier(float value)
        {
            if (points.Count <= 2)
            {
                return EvaluateLinear(value);
            }
            RebuildBezierSamples();
            return EvaluateBezierSamples(value);
        }

        /// <summary>
        /// Regenerates Catmull-Rom samples only when stale. Each segment gets about 65000 samples
        /// per unit of X width, with a minimum of 2: a segment 0.25 wide gets 16250. Phantom points
        /// extrapolated past each end stand in for the missing outer neighbours of the first and
        /// last segments.
        /// </summary>
        private void RebuildCatmullRomSamples()
        {
            if (!samplesDirty && sampleX.Count > 0)
            {
                return;
            }
            sampleX.Clear();
            sampleY.Clear();
            sampleSlopes.Clear();
            if (points.Count <= 2)
            {
                samplesDirty = false;
                return;
            }
            PointF leading = Extrapolate(points[1], points[0]);
            PointF trailing = Extrapolate(points[points.Count - 2], points[points.Count - 1]);
            int density = 65000;
            int segmentCount = points.Count - 1;
            for (int k = 0; k < segmentCount; k++)
            {
                PointF p0 = k == 0 ? leading : points[k - 1];
                PointF p1 = points[k];
                PointF p2 = points[k + 1];
                PointF p3 = k == segmentCount - 1 ? trailing : points[k + 2];
                int steps = Math.Max((int)(density * (p2.X - p1.X) + 0.5), 2);
                AddCatmullRomSegment(steps, p0, p1, p2, p3);
            }
            samplesDirty = false;
        }

        /// <summary>
        /// Turns the points into chained quadratic Bezier segments. Interior points become control
        /// points, and the midpoints between consecutive interior points become the joins. Four
        /// points give (p0, p1, mid12) and (mid12, p2, p3). About 1000 + n - 2 samples in total are
        /// shared out by each segment's control-polygon length.
        /// </summary>
        private void RebuildBezierSamples()
        {
            if (!samplesDirty && sampleX.Count > 0)
            {
                return;
            }
            sampleX.Clear();
            sampleY.Clear();
            sampleSlopes.Clear();
            if (points.Count <= 2)
            {
                samplesDirty = false;
                return;
            }
            // Every segment after the first takes two fresh entries (its start midpoint is also
            // the previous end), so n points need n + 2(n - 3) entries. Three points give 3 and
            // four give 6.
            int length = points.Count + (points.Count - 3) * 2;
            double[] xs = new double[length];
            double[] ys = new double[length];
            double[] segmentLengths = new double[points.Count + 2];
            double totalLength = 0.0;
            int index = 0;
            int segment = 0;
            int source = 0;
            while (source < points.Count - 1)
            {
                if (source == 0)
                {
                    xs[index] = points[source].X;
                    ys[index] = points[source].Y;
                    index++;
                    source++;
                }
                else
                {
                    xs[index] = (points[source - 1].X + points[source].X) / 2.0;
                    ys[index] = (points[source - 1].Y + points[source].Y) / 2.0;
                    index++;
                }
                xs[index] = points[source].X;
                ys[index] = points[source].Y;
                source++;
                double dx = xs[index] - xs[index - 1];
                double dy = ys[index] - ys[index - 1];
                double segmentLength = Math.Sqrt(dx * dx + dy * dy);
                index++;
                if (source != points.Count - 1)
                {
                    xs[index] = (points[source - 1].X + points[source].X) / 2.0;
                    ys[index] = (points[source - 1].Y + points[source].Y) / 2.0;
                }
                else
                {
                    xs[index] = points[source].X;
                    ys[index] = points[source].Y;
                }
                dx = xs[index] - xs[index - 1];
                dy = ys[index] - ys[index - 1];
                segmentLength += Math.Sqrt(dx * dx + dy * dy);
                index++;
                segmentLengths[segment++] = segmentLength;
                totalLength += segmentLength;
            }
            // Adds a flat leading sample at X = 0 if the first point sits to the right of zero, so
            // lookups near 0 have a sample below them.
            if (points[0].X > 0f)
            {
                sampleX.Add(0.0);
                sampleY.Add(points[0].Y);
            }
            int lastIndex = index - 1;
            for (int start = 0; start < lastIndex; start += 3)
            {
                int steps = (int)((1000 + points.Count - 2) * segmentLengths[start / 3] / totalLength);
                AddBezierSegment(Math.Max(steps, 2), xs[start], ys[start], xs[start + 1], ys[start + 1], xs[start + 2], ys[start + 2], start == 0);
            }
            sampleX.Add(3.0);
            sampleY.Add(points[points.Count - 1].Y);
            ComputeSampleSlopes();
            samplesDirty = false;
        }

        /// <summary>
        /// Returns the Y of whichever sample lies nearer in X, with no interpolation. The density
        /// of about 65000 per unit makes the step error tiny. Inputs past the last sample return
        /// its Y.
        /// </summary>
        private float EvaluateCatmullRomSamples(float value)
        {
            if (sampleX.Count == 0)
            {
                return EvaluateLinear(value);
            }
            int index = LowerBound(sampleX, value);
            if (index >= sampleX.Count)
            {
                return Clamp01((float)sampleY[sampleY.Count - 1]);
            }
            if (index + 1 < sampleX.Count && value - sampleX[index] > sampleX[index + 1] - value)
            {
                index++;
            }
            return Clamp01((float)sampleY[index]);
        }

        /// <summary>
        /// Interpolates linearly between the two samples around the input, using the stored slope
        /// of the lower one. Indices are clamped to [1, count - 1], so inputs beyond either end
        /// extend the first or last slope before the result is clamped.
        /// </summary>
        private float EvaluateBezierSamples(float value)
        {
            if (sampleX.Count < 2 || sampleSlopes.Count == 0)
            {
                return EvaluateLinear(value);
            }
            int upper = LowerBound(sampleX, value);
            if (upper <= 0)
            {
                upper = 1;
            }
            else if (upper >= sampleX.Count)
            {
                upper = sampleX.Count - 1;
            }
            int lower = upper - 1;
            return Clamp01((float)(sampleY[lower] + (value - sampleX[lower]) * sampleSlopes[lower]));
        }

        /// <summary>
        /// Binary search for the first index whose value is at least the target, or the count if
        /// none is. For [0, 0.5, 1] and a target of 0.6 it returns 2. It assumes the list is sorted
        /// ascending.
        /// </summary>
        private static int LowerBound(List<double> values, double target)
        {
            int low = 0;
            int high = values.Count;
            while (low < high)
            {
                int middle = low + (high - low) / 2;
                if (values[middle] < target)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }

        /// <summary>
        /// Makes a phantom point 1% of the neighbour vector beyond the endpoint, on the line
        /// through both points. For the endpoint (0,0) and neighbour (0.25,0.5) this gives
        /// (-0.0025, -0.005). When dx is not above 1e-5, the slope is undefined and the Y is held
        /// flat.
        /// </summary>
        private static PointF Extrapolate(PointF neighbor, PointF endpoint)
        {
            double dx = neighbor.X - endpoint.X;
            double dy = neighbor.Y - endpoint.Y;
            double x = endpoint.X - dx * 0.01;
            double y;
            if (!(dx > 1e-05))
            {
                y = endpoint.Y;
            }
            else
            {
                y = dy / dx * (x - endpoint.X) + endpoint.Y;
            }
            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Samples one Catmull-Rom segment between p1 and p2 using the pyramid of linear blends
        /// over non-uniform knots. Both end points are written, so adjacent segments share a
        /// duplicated boundary sample.
        /// </summary>
        private void AddCatmullRomSegment(int steps, PointF p0, PointF p1, PointF p2, PointF p3)
        {
            double t0 = 0.0;
            double t1 = NextKnot(t0, p0, p1);
            double t2 = NextKnot(t1, p1, p2);
            double t3 = NextKnot(t2, p2, p3);
            double step = (t2 - t1) / steps;
            sampleX.Add(p1.X);
            sampleY.Add(p1.Y);
            // If both ends sit exactly at 0 or exactly at 1, the segment is filled with a constant
            // Y. This keeps it flat instead of letting the spline bow away from the boundary.
            bool flat = Math.Abs(p1.Y - p2.Y) < 1e-07 && (Math.Abs(p1.Y) < 1e-07 || Math.Abs(p1.Y - 1f) < 1e-07);
            if (flat)
            {
                for (int k = 1; k < steps - 1; k++)
                {
                    double x = p1.X + step * k;
                    if (x >= p2.X)
                    {
                        break;
                    }
                    sampleX.Add(x);
                    sampleY.Add(p1.Y);
                }
            }
            else
            {
                for (int k = 1; k < steps - 1; k++)
                {
                    double t = t1 + step * k;
                    CurvePoint a1 = InterpolatePoint(p0, p1, t0, t1, t);
                    CurvePoint a2 = InterpolatePoint(p1, p2, t1, t2, t);
                    CurvePoint a3 = InterpolatePoint(p2, p3, t2, t3, t);
                    CurvePoint b1 = InterpolateCurvePoint(a1, a2, t0, t2, t);
                    CurvePoint b2 = InterpolateCurvePoint(a2, a3, t1, t3, t);
                    CurvePoint c = InterpolateCurvePoint(b1, b2, t1, t2, t);
                    sampleX.Add(c.X);
                    sampleY.Add(c.Y);
                }
            }
            sampleX.Add(p2.X);
            sampleY.Add(p2.Y);
        }

        /// <summary>
        /// Knot spacing is the chord length raised to 0.375, so longer chords get more parameter
        /// space, but less than in proportion to their length.
        /// </summary>
        private static double NextKnot(double knot, PointF from, PointF to)
        {
            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            return Math.Pow(Math.Sqrt(dx * dx + dy * dy), 0.375) + knot;
        }

        /// <summary>
        /// Linear blend of two points weighted by where t falls between their knots. With t equal
        /// to startKnot it returns from, and with t equal to endKnot it returns to.
        /// </summary>
        private static CurvePoint InterpolatePoint(PointF from, PointF to, double startKnot, double endKnot, double t)
        {
            double fromWeight = (endKnot - t) / (endKnot - startKnot);
            double toWeight = (t - startKnot) / (endKnot - startKnot);
            return new CurvePoint(fromWeight * from.X + toWeight * to.X, fromWeight * from.Y + toWeight * to.Y);
        }

        private static CurvePoint InterpolateCurvePoint(CurvePoint from, CurvePoint to, double startKnot, double endKnot, double t)
        {
            double fromWeight = (endKnot - t) / (endKnot - startKnot);
            double toWeight = (t - startKnot) / (endKnot - startKnot);
            return new CurvePoint(fromWeight * from.X + toWeight * to.X, fromWeight * from.Y + toWeight * to.Y);
        }

        /// <summary>
        /// Samples a quadratic Bezier, (1-t)^2 S + 2(1-t)t C + t^2 E, at steps evenly spaced t
        /// values including both ends. With steps = 4 the interior t values are 1/3 and 2/3. The
        /// start sample is written only for the first segment, because each later segment begins at
        /// the previous end.
        /// </summary>
        private void AddBezierSegment(int steps, double startX, double startY, double controlX, double controlY, double endX, double endY, bool first)
        {
            double stepSize = 1.0 / (steps - 1);
            if (first)
            {
                sampleX.Add(startX);
                sampleY.Add(startY);
            }
            for (int k = 1; k < steps - 1; k++)
            {
                double t = k * stepSize;
                double tSquared = t * t;
                double inverse = 1.0 - t;
                double inverseSquared = inverse * inverse;
                double middle = inverse * 2.0 * t;
                sampleX.Add(inverseSquared * startX + middle * controlX + tSquared * endX);
                sampleY.Add(inverseSquared * startY + middle * controlY + tSquared * endY);
            }
            sampleX.Add(endX);
            sampleY.Add(endY);
        }

        /// <summary>
        /// Slope from each sample to the next. Pairs less than 1e-7 apart in X get slope 0 instead
        /// of dividing by almost nothing.
        /// </summary>
        private void ComputeSampleSlopes()
        {
            sampleSlopes.Clear();
            for (int k = 0; k < sampleX.Count - 1; k++)
            {
                double dx = sampleX[k + 1] - sampleX[k];
                double dy = sampleY[k + 1] - sampleY[k];
                sampleSlopes.Add(Math.Abs(dx) < 1e-07 ? 0.0 : dy / dx);
            }
        }

        /// <summary>
        /// Returns the first segment whose right end is at or past the value. Values left of the
        /// first point use segment 0, and values past the last use the final segment.
        /// </summary>
        private int FindSegment(float value)
        {
            if (value <= points[0].X)
            {
                return 0;
            }
            for (int k = 0; k < points.Count - 1; k++)
            {
                if (value <= points[k + 1].X)
                {
                    return k;
                }
            }
            return points.Count - 2;
        }

        /// <summary>
        /// Solves the tridiagonal system for a natural cubic spline, with zero second derivative at
        /// both ends, by forward elimination then back substitution. It needs at least three points
        /// with strictly increasing X; equal X values would divide by zero.
        /// </summary>
        private double[] ComputeSecondDerivatives()
        {
            int count = points.Count;
            double[] result = new double[count];
            double[] temp = new double[count - 1];
            result[0] = 0.0;
            temp[0] = 0.0;
            for (int j = 1; j < count - 1; j++)
            {
                double span = points[j + 1].X - points[j - 1].X;
                double sigma = (points[j].X - points[j - 1].X) / span;
                double pivot = sigma * result[j - 1] + 2.0;
                result[j] = (sigma - 1.0) / pivot;
                double slopeAfter = (points[j + 1].Y - points[j].Y) / (points[j + 1].X - points[j].X);
                double slopeBefore = (points[j].Y - points[j - 1].Y) / (points[j].X - points[j - 1].X);
                temp[j] = (6.0 * (slopeAfter - slopeBefore) / span - sigma * temp[j - 1]) / pivot;
            }
            result[count - 1] = 0.0;
            for (int k = count - 2; k >= 0; k--)
            {
                result[k] = result[k] * result[k + 1] + temp[k];
            }
            return result;
        }

        /// <summary>
        /// Values outside the point range return the end Ys. Otherwise it finds the bracketing pair
        /// by bisection and adds the cubic correction from the second derivatives to the
        /// straight-line blend of the two Ys.
        /// </summary>
        private double InterpolateSpline(double value, double[] secondDerivatives)
        {
            int count = points.Count;
            if (value <= points[0].X)
            {
                return points[0].Y;
            }
            if (value >= points[count - 1].X)
            {
                return points[count - 1].Y;
            }
            int low = 0;
            int high = count - 1;
            while (high > low + 1)
            {
                int middle = (high + low) / 2;
                if (points[middle].X > value)
                {
                    high = middle;
                }
                else
                {
                    low = middle;
                }
            }
            double width = points[high].X - points[low].X;
            double a = (points[high].X - value) / width;
            double b = (value - points[low].X) / width;
            return a * points[low].Y + b * points[high].Y + ((a * a * a - a) * secondDerivatives[low] + (b * b * b - b) * secondDerivatives[high]) * (width * width) / 6.0;
        }

        /// <summary>
        /// Unit coordinates to pixels inside the inner bounds, with Y flipped so 1 is at the top.
        /// Inputs are clamped first, so out-of-range values land on the border.
        /// </summary>
        private static Point MapToScreen(PointF value, Rectangle plot)
        {
            RectangleF inner = GetInnerBounds(plot);
            int x = (int)Math.Round(inner.Left + Clamp01(value.X) * inner.Width);
            int y = (int)Math.Round(inner.Bottom - Clamp01(value.Y) * inner.Height);
            return new Point(x, y);
        }

        private static PointF MapToScreenF(PointF value, Rectangle plot)
        {
            RectangleF inner = GetInnerBounds(plot);
            float x = inner.Left + Clamp01(value.X) * inner.Width;
            float y = inner.Bottom - Clamp01(value.Y) * inner.Height;
            return new PointF(x, y);
        }

        private static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            if (value > 1f)
            {
                return 1f;
            }
            return value;
        }

        private static decimal ClampDecimal(decimal value, decimal min, decimal max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        private static double Clamp01(double value)
        {
            if (value < 0.0)
            {
                return 0.0;
            }
            if (value > 1.0)
            {
                return 1.0;
            }
            return value;
        }

        private static string LookupString(int id)
        {
            // Fetches a resource string by numeric id. The strings are used both as curve-name
            // keys and as tooltip text.
            return (string)Resources2.ResourceStrings.agwv(id);
        }

        private static string Localize(int id)
        {
            // Passes the looked-up string through the culture resolver before it is shown as
            // tooltip text.
            return (string)CultureSettings.ResolveCultureName(LookupString(id));
        }

        /// <summary>
        /// Spline is the fallback for unrecognized names in ParseCurve. CatmullRom is the initial
        /// kind.
        /// </summary>
        private enum CurveKind
        {
            Spline = 0,
            CatmullRom = 1,
            Bezier = 2
        }

        /// <summary>
        /// Double-precision point used for the intermediate Catmull-Rom blends, which are computed
        /// in double precision before being added to the sample lists.
        /// </summary>
        private struct CurvePoint
        {
            public readonly double X;
            public readonly double Y;

            public CurvePoint(double x, double y)
            {
                X = x;
                Y = y;
            }
        }
    }
}
