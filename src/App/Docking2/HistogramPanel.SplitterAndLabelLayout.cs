/*
 * Handles the panel's drag-to-resize divider, positions its footer boxes, scale label, chart and
 * statistic captions and values, and loads a single histogram series into the display. A
 * left-button press starts a drag and captures the mouse on DividerPanel. Each move then
 * recomputes CurrentPosition and AspectRatio and runs LayoutControls and ResetDockControls;
 * release ends the drag and lays out once more. IsSuspended and IsSelecting decide how bright
 * PaintPanel draws the divider line. The label layouts all go through LayoutLabelPairs, which
 * sizes a caption column from the measured caption text and gives the rest of each column's width
 * to the values.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing.Drawing2D;
using AForge.Imaging;
using AForge.Imaging.Filters;
using Charting;
using Metrics;

using DateTime = System.DateTime;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Ends a drag tracked by IsDragging, not IsSelecting: it releases capture on ContentPanel
        /// and lays out again so the final size is applied.
        /// </summary>
        private void HandleMouseLeave(object e, MouseEventArgs h)
        {
            if ( IsDragging ) {
                IsDragging = false;
                if ( ContentPanel != null ) {
                    SetMouseCapture(ContentPanel, false);
                }
                LayoutControls();
                ResetDockControls();
            }
        }

        private void HandleMouseDown(object e, MouseEventArgs h)
        {
            if ( h.Button == MouseButtons.Left ) {
                IsSelecting = true;
                // The press point and the size at press time form the baseline; later moves add
                // only the vertical distance from here.
                SourceOffsetY = ToClientPoint(this, GetMousePosition()).Y;
                PreviousPosition = CurrentPosition;
                // The chart width is read once per drag and floored at 1, so the ratio in
                // HandleMouseMove never divides by zero. With no ValueSource it is 0, and the move
                // handler floors it to 1 again.
                MinimumWidth = (ValueSource != null ? MaxOf(1, GetWidth(ValueSource)) : 0);
                if ( DividerPanel != null ) {
                    SetMouseCapture(DividerPanel, true);
                }
            }
        }

        private void HandleMouseMove(object e, MouseEventArgs h)
        {
            if ( IsSelecting ) {
                Point pos = ToClientPoint(this, GetMousePosition());
                // Example: PreviousPosition 150, press at Y 200, mouse now at Y 120 gives 150 - 80
                // = 70, which is raised to the 90 floor.
                CurrentPosition = MaxOf(90, PreviousPosition + pos.Y - SourceOffsetY);
                int width = MaxOf(1, MinimumWidth);
                // The height-to-width ratio is clamped to 0.25 to 1.6. Height 300 over width 150
                // gives 2.0, which is stored as 1.6.
                AspectRatio = MaxOf(0.25, MinOf(1.6, (double)CurrentPosition / (double)width));
                LayoutControls();
                ResetDockControls();
            }
        }

        private void HandleMouseUp(object e, MouseEventArgs h)
        {
            if ( IsSelecting ) {
                IsSelecting = false;
                if ( DividerPanel != null ) {
                    SetMouseCapture(DividerPanel, false);
                }
                LayoutControls();
                ResetDockControls();
            }
        }

        private void HandleVisibilityChanged(object e, EventArgs h)
        {
            IsSuspended = true;
            if ( DividerPanel != null ) {
                InvalidateControl(DividerPanel);
            }
        }

        private void HandleEnabledChanged(object e, EventArgs h)
        {
            // The divider keeps its highlighted state while a drag is in progress.
            if ( IsSelecting ) {
                return;
            }
            IsSuspended = false;
            if ( DividerPanel != null ) {
                InvalidateControl(DividerPanel);
            }
        }

        private void PaintPanel(object e, PaintEventArgs h)
        {
            Panel panel = e as Panel;
            if ( panel != null ) {
                h.Graphics.Clear(panel.BackColor);
                // The lighter grey marks the divider while it is suspended or being dragged;
                // otherwise it is drawn darker.
                Color color = ((IsSuspended || IsSelecting) ? Color.FromArgb(78, 78, 78) : Color.FromArgb(54, 54, 54));
                // The pen is disposed in the finally block, so it is released even if drawing
                // throws.
                Pen pen = new Pen(color);
                try {
                    int cy = MaxOf(0, panel.Height / 2);
                    h.Graphics.DrawLine(pen, 0, cy, MaxOf(0, panel.Width - 1), cy);
                }
                finally {
                    if ( pen != null ) {
                        pen.Dispose();
                    }
                }
            }
        }

        private void LayoutControls2()
        {
            Control box;
            int len, top;
            if ( FooterPanel == null || FooterTable == null || TitleLabel2 == null ) return;
            box = (Control)GetHostedControl(TitleLabel2);
            // Splits the host width into three equal boxes with 6 px gaps. Width 300 gives len 92,
            // placed at x 6, 104 and 202, and each box is at least 60 wide.
            len = MaxOf(60, (GetClientSize(ContentHost).Width - 24) / 3);
            // The boxes sit 52 px above the host bottom, but never higher than 4 px below
            // HeaderLabel.
            top = MaxOf(GetBottom(HeaderLabel) + 4, GetClientSize(ContentHost).Height - 52);
            SetControlBounds(FooterPanel, 6, top, len, 45);
            SetControlBounds(FooterTable, 12 + len, top, len, 45);
            // FooterPanel and FooterTable are placed even when TitleLabel2 has no hosted control;
            // only the third box is skipped.
            if ( box == null ) return;
            SetControlBounds(box, 18 + len * 2, top, len, 45);
        }

        private void PositionScaleLabel(int x, int y, int l)
        {
            if ( ScaleLabel != null ) {
                // The left edge is fixed at 6; x, y and l go into the slots that LayoutControls2
                // fills with top, width and height, and the last one is floored at 16.
                SetControlBounds(ScaleLabel, 6, x, y, MaxOf(16, l));
                ShowControl(ScaleLabel);
            }
        }

        private void PositionResetButton(int x, int y, int l)
        {
            if ( DividerPanel != null) {
                SetControlBounds(DividerPanel, 6, x, y, MaxOf(4, l));
                ShowControl(DividerPanel);
            }
        }

        private void PositionElement ( SparkChart dg, int x, int y, int l )
        {
            // The chart is at least 90 high, and the margins set below are floored at 1.
            int height = MaxOf(90, l);
            SetControlBounds(dg, 6, x, y, height);
            SetLeftMargin(dg, MaxOf(1, y));
            SetTopMargin(dg, MaxOf(1, height));
            ShowControl(dg);
        }

        private void LayoutLabelGrid(int ry, int nx)
        {
            int col, rowh, fh, rx;
            // Below 360 px the two label groups stack in one column. Otherwise they sit side by
            // side, each (nx - 18) / 2 wide, for example 191 when nx is 400.
            col = (nx < 360 ? 1 : 2);    // # columns
            fh = MaxOf(80, (nx - 18) / col);
            rowh = 15;
            rx = 6;
            ry = ry + 1;
            LayoutLabelPairs(rx, ry, fh, rowh,
                new Label[]{ OkButton, RowTwoCaption, RowThreeCaption, RowFourCaption, RowFiveCaption },
                new Label[]{ RowOneValue, RowTwoValue, RowThreeValue, RowFourValue, RowFiveValue } );

            if ( col <= 1 ) {
                // In one column, the second group starts five 15 px rows plus 2 px below the
                // first.
                LayoutLabelPairs(rx, ry + rowh * 5 + 2, fh, rowh,
                    new Label[]{ AltRowOneCaption, AltRowTwoCaption, AltRowThreeCaption, AltRowFourCaption, AltRowFiveCaption },
                    new Label[]{ AltRowOneValue, AltRowTwoValue, AltRowThreeValue, AltRowFourValue, AltRowFiveValue } );
            }
            else {
                LayoutLabelPairs(rx + fh + 8, ry, fh, rowh,
                    new Label[]{ AltRowOneCaption, AltRowTwoCaption, AltRowThreeCaption, AltRowFourCaption, AltRowFiveCaption },
                    new Label[]{ AltRowOneValue, AltRowTwoValue, AltRowThreeValue, AltRowFourValue, AltRowFiveValue } );
            }
        }

        private void LayoutLabelRow(int ry,
            Label label1, Label label2, Label label3, Label label4,
            Label label5, Label label6, Label label7, Label label8,
            Label label9, Label label10, Label label11, Label label12,
            Label label13, Label label14, Label label15, Label label16, int nx )
        {
            int fh, ch, rx, column;
            // Same scheme as LayoutLabelGrid but with a 320 px threshold. The sixteen labels
            // alternate caption and value and form two groups of four pairs.
            column = (nx < 320 ? 1 : 2);
            fh = MaxOf(80, (nx - 18) / column);
            ch = 15;
            rx = 6;
            ry = ry + 1;
            LayoutLabelPairs(rx, ry, fh, ch,
                new Label[]{ label1, label3, label5, label7 },
                new Label[]{ label2, label4, label6, label8 } );

            if ( column <= 1 ) {
                LayoutLabelPairs(rx, ry + ch * 5 + 2, fh, ch,
                    new Label[]{ label9, label11, label13, label15 },
                    new Label[]{ label10, label12, label14, label16 } );
            }
            else {
                LayoutLabelPairs(rx + fh + 8, ry, fh, ch,
                    new Label[]{ label9, label11, label13, label15 },
                    new Label[]{ label10, label12, label14, label16 } );
            }
        }

        private void LayoutLabelPairs(int x, int ry, int fh, int ch,
            Label[] l1, Label[] l2)
        {
            // The caption width starts at 44 and grows to the widest measured caption plus 2. Null
            // captions are not measured.
            int textw = 44;
            for ( int k = 0; k < l1.Length; k++ ) {
                if ( l1[k] != null ) {
                    Size size = MeasureTextSize(GetControlText(l1[k]), GetFont(l1[k]));
                    textw = MaxOf(textw, size.Width + 2);
                }
            }

            int gap = 6;
            int minValueWidth = 48;
            // Captions are capped at 78 px. If that leaves values less than 48 px, the caption
            // shrinks, but not below 44. Example: fh 120 and a widest caption of 90 give lw 78,
            // then 66, and value width 48 starting at x + 72.
            int lw = MinOf(78, textw);
            if ( lw + gap + minValueWidth > fh ) {
                lw = MaxOf(44, fh - gap - minValueWidth);
            }
            int cr = x + lw + gap;
            int vw = MaxOf(36, fh - lw - gap);

            // l2 is indexed by the same i, so it must be at least as long as l1.
            for ( int i = 0; i < l1.Length; i++ ) {
                Label a = l1[i];
                Label b = l2[i];

                // Captions are left-aligned in grey and values right-aligned in near-white.
                // StyleLabel skips null entries.
                StyleLabel(a, x, ry + i*ch, lw, ContentAlignment.MiddleLeft,
                        Color.FromArgb(170,170,170));

                StyleLabel(b, cr, ry + i*ch, vw, ContentAlignment.MiddleRight,
                        Color.FromArgb(232,232,232));
            }
        }

        private void StyleLabel(Label label, int x, int y, int w,
            ContentAlignment ca, Color tc)
        {
            if ( label != null ) {
                // The 15 px height matches the 15 px row pitch the callers use, and widths below
                // 32 are raised to 32.
                SetControlBounds(label, x, y, Math.Max(32,w), 15 );
                SetTextAlign(label, ca);
                SetForeColor(label, tc);
                SetLabelFont(label, GetStatisticsFont());
                SetAutoEllipsis(label, true);
                ShowControl(label);
            }
        }

        private void PlaceLabel ( Label label, int x, int y, int w )
        {
            if ( label != null )
            {
                // Only sets the bounds. Unlike StyleLabel it leaves alignment, colours, font and
                // visibility unchanged.
                SetControlBounds(label, x, y, Math.Max(32,w), 15 );
            }
        }

        private void ApplyStatistics (LatencyStats rec, Color tc)
        {
            ApplyDataSeries((long[])GetBins(rec), tc,
                GetMean(rec), GetStandardDeviation(rec),
                GetMedian(rec), GetMinimum(rec), GetMaximum(rec),
                GetPixelTotal(rec), GetPeakLevel(rec));
        }

        private void ApplyValues(long[] data, Color tc,
            double xred, double xred_,
            int lx, int hx, int ly, long records)
        {
            // The last argument of ApplyDataSeries is filled here by FindPeakIndex on the bins.
            // ApplyStatistics uses the record's peak level instead.
            ApplyDataSeries(data, tc, xred, xred_, lx, hx, ly, records, FindPeakIndex(data) );
        }

        private void ApplyDataSeries(long[] data, Color tc,
            double xred, double xred_,
            int lx, int hx, int ly, long records, int num)
        {
            if ( SeriesPanel != null ) {
                // Showing one series hides SeriesPanel and disables the tertiary and quaternary
                // controls at the end.
                SetControlVisible(SeriesPanel, false);
            }
            SetPrimaryControlsEnabled(true);
            SetDataMatrix(ValueSource, null);
            SetPlotColor(ValueSource, tc);
            SetDataArray(ValueSource, data);
            // Slot 0 holds this series with its record count. Slots 1 and 2 and their totals are
            // cleared, so only one series remains.
            SeriesValues[0] = data;
            SeriesValues[1] = null;
            SeriesValues[2] = null;
            SeriesTotals[0] = records;
            SeriesTotals[1] = 0;
            SeriesTotals[2] = 0;
            DisplayMetrics(xred, xred_, lx, hx, ly, num);
            SetTertiaryControlsEnabled(false);
            SetQuaternaryControlsEnabled(false);
            // Refresh redraws the panel after all values and enabled states are set.
            Refresh();
        }
    }
}
