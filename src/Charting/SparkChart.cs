/*
 * Draws a small fixed-size chart inside a Windows Forms control, centred horizontally at the top
 * of its client area. The data is either one array of longs (Values) or several arrays (Series).
 * Each setter clears the other source and recomputes the maximum that every drawing path scales
 * against. OnPaint fills the frame and draws a quarter grid, then an optional drag highlight. It
 * then draws one of four renderings, chosen by the data source and the Stacked flag: a line per
 * series, a red/green/blue composite of the first three series, a filled area, or bars. The border
 * goes on last. When Selectable is set, the mouse handlers map pixels to data indices, track a
 * drag between selectionStart and selectionEnd, and raise SelectionChanged while hovering and
 * RangeChanged while dragging.
 */
#region  

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Ranges;

#endregion

namespace Charting
{
	public partial class SparkChart : Control
	{
		/// <summary>
		/// Colour used for every Values drawing, and for any stacked series that has no entry in
		/// seriesColors.
		/// </summary>
		private Color lineColor;

		/// <summary>
		/// Size in pixels of the framed plot, height below; the drawable area inside it is one
		/// pixel smaller on each side (see InsetRectangle).
		/// </summary>
		private int plotWidth;

		private int plotHeight;

		private bool logScale;

		/// <summary>
		/// When true, line and area drawing plot running totals normalised by each array's own sum,
		/// and OnPaint picks lines or area over the composite or bars.
		/// </summary>
		private bool stacked;

		/// <summary>
		/// After either setter runs, at most one of values and series is non-null; OnPaint checks
		/// series first.
		/// </summary>
		private long[] values;

		private long[][] series;

		/// <summary>
		/// Colour per series index for stacked series lines; the default has three entries.
		/// </summary>
		private Color[] seriesColors;

		/// <summary>
		/// Running totals of values: for [3, 5, 2] this holds [3, 8, 10]. It is set to null when
		/// Series is assigned.
		/// </summary>
		private long[] cumulativeValues;

		/// <summary>
		/// Largest sample in the current data and the top of the linear scale; it stays 0 when no
		/// sample is positive, and ScaleValue and GetPoint then draw everything on the baseline.
		/// </summary>
		private int maxValue;

		/// <summary>
		/// log10 of maxValue and the top of the log scale; a maximum of 1 makes it 0, and log
		/// drawing then puts every sample on the baseline.
		/// </summary>
		private double logMaxValue;

		/// <summary>
		/// When false, mouse down, move and leave return at once, so no drag starts, the cursor is
		/// not changed and no event is raised.
		/// </summary>
		private bool selectable;

		/// <summary>
		/// The four static colours are assigned in the static constructor and shared by all
		/// instances.
		/// </summary>
		private static readonly Color plotBackColor;

		private static readonly Color borderColor;

		private static readonly Color gridColor;

		private static readonly Color selectionColor;

		/// <summary>
		/// Pens owned by the control and released in Dispose; borderPen outlines the frame in
		/// OnPaint.
		/// </summary>
		private Pen borderPen;

		private Pen whitePen;

		private Pen linePen;

		/// <summary>
		/// True from an accepted mouse down until the next mouse up; while it is true OnPaint draws
		/// the highlight and mouse moves update selectionEnd.
		/// </summary>
		private bool dragging;

		/// <summary>
		/// Records that the pointer is over the plot, so that moving out raises SelectionChanged
		/// with -1 only once.
		/// </summary>
		private bool hovering;

		/// <summary>
		/// Data indices, not pixels; a drag to the left leaves selectionEnd below selectionStart,
		/// so readers take the min and max.
		/// </summary>
		private int selectionStart;

		private int selectionEnd;

		/// <summary>
		/// Setting disposes the old pen before creating the new one, so linePen always matches
		/// lineColor and no pen is left undisposed.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		public Color Color
		{
			get
			{
				return this.lineColor;
			}
			set
			{
				this.lineColor = value;
				SparkChart.DisposePen(this.linePen);
				this.linePen = new Pen(this.lineColor);
				SparkChart.InvalidateControl(this);
			}
		}

		/// <summary>
		/// Setting only repaints; every paint and mouse event recomputes the frame from this width.
		/// </summary>
		[DefaultValue(256)]
		public int PlotWidth
		{
			get
			{
				return this.plotWidth;
			}
			set
			{
				this.plotWidth = value;
				SparkChart.InvalidateControl(this);
			}
		}

		[DefaultValue(150)]
		public int PlotHeight
		{
			get
			{
				return this.plotHeight;
			}
			set
			{
				this.plotHeight = value;
				SparkChart.InvalidateControl(this);
			}
		}

		/// <summary>
		/// No repaint is needed because the flag changes only how mouse input is handled.
		/// </summary>
		[DefaultValue(false)]
		public bool Selectable
		{
			get
			{
				return this.selectable;
			}
			set
			{
				this.selectable = value;
			}
		}

		/// <summary>
		/// Used by ScaleValue and by GetPoint when not stacked; stacked curves ignore it.
		/// </summary>
		[DefaultValue(false)]
		public bool LogScale
		{
			get
			{
				return this.logScale;
			}
			set
			{
				this.logScale = value;
				SparkChart.InvalidateControl(this);
			}
		}

		[DefaultValue(false)]
		public bool Stacked
		{
			get
			{
				return this.stacked;
			}
			set
			{
				this.stacked = value;
				SparkChart.InvalidateControl(this);
			}
		}

		/// <summary>
		/// Write-only. Assigning clears Series and rescans for the maximum: for [3, 5, 2], maxValue
		/// becomes 5 and logMaxValue becomes log10(5) ≈ 0.699. Assigning null leaves both sources
		/// null, so only the frame and grid are drawn.
		/// </summary>
		[Browsable(false)]
		public long[] Values
		{
			set
			{
				this.values = value;
				this.series = null;
				if (this.values != null)
				{
					this.maxValue = 0;
					long total = 0L;
					this.cumulativeValues = new long[this.values.Length];
					for (int index = 0; index < this.values.Length; index++)
					{
						long current = this.values[index];
						total += current;
						this.cumulativeValues[index] = total;
						if (current > this.maxValue)
						{
							this.maxValue = (int)current;
							this.logMaxValue = SparkChart.ComputeLog10((double)this.maxValue);
						}
					}
				}
				SparkChart.InvalidateControl(this);
			}
		}

		/// <summary>
		/// Write-only. Assigning clears Values and takes one maximum across all arrays, so every
		/// series shares the same vertical scale.
		/// </summary>
		[Browsable(false)]
		public long[][] Series
		{
			set
			{
				this.series = value;
				this.values = null;
				this.UpdateSeriesMaximum();
				SparkChart.InvalidateControl(this);
			}
		}

		[Browsable(false)]
		public Color[] SeriesColors
		{
			get
			{
				return this.seriesColors;
			}
			set
			{
				this.seriesColors = value;
				SparkChart.InvalidateControl(this);
			}
		}

		/// <summary>
		/// Raised during hover with the single index under the pointer, or with -1 when the pointer
		/// leaves the plot or the control.
		/// </summary>
		public event ChartEventHandler SelectionChanged;

		/// <summary>
		/// Raised on each mouse move during a drag, with the lower and higher selected index in
		/// that order.
		/// </summary>
		public event ChartEventHandler RangeChanged;

		/// <summary>
		/// Sets defaults that match the DefaultValue attributes (256 by 150, black line), plus a
		/// dark control background that shows around the plot frame.
		/// </summary>
		public SparkChart()
		{
			SparkChart.InitializeTheme();
			this.lineColor = SparkChart.GetDefaultLineColor();
			this.plotWidth = 256;
			this.plotHeight = 150;
			this.borderPen = new Pen(SparkChart.borderColor, 1f);
			this.whitePen = new Pen(SparkChart.GetWhiteColor(), 1f);
			this.linePen = new Pen(SparkChart.GetDefaultLineColor());
			avx(this);
			this.HookMouseEvents();
			SparkChart.SetBackColor(this, SparkChart.CreateColor(38, 40, 44));
			// Indices 0, 1 and 2 line up with the red, green and blue channels that
			// DrawChannelComposite reads.
			this.seriesColors = new Color[]
			{
				SparkChart.GetRedColor(),
				SparkChart.GetGreenColor(),
				SparkChart.GetBlueColor()
			};
			// UserPaint and AllPaintingInWmPaint send all drawing through OnPaint, and
			// DoubleBuffer buffers the repaint that each drag move triggers. ResizeRedraw repaints
			// on resize, which is needed because the plot's position depends on the client width.
			SparkChart.SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Recomputes maxValue and logMaxValue from zero and skips null arrays: for [[2, 9], null,
		/// [4]] the maximum is 9. cumulativeValues is cleared because it only describes Values.
		/// </summary>
		private void UpdateSeriesMaximum()
		{
			this.maxValue = 0;
			this.logMaxValue = 0d;
			this.cumulativeValues = null;
			if (this.series == null)
			{
				return;
			}
			for (int j = 0; j < this.series.Length; j++)
			{
				long[] array = this.series[j];
				if (array == null)
				{
					continue;
				}
				foreach (long num in array)
				{
					if (num > this.maxValue)
					{
						this.maxValue = (int)num;
						this.logMaxValue = SparkChart.ComputeLog10((double)this.maxValue);
					}
				}
			}
		}

		/// <summary>
		/// Builds two paths from the same points. fillPath runs from the bottom-left corner through
		/// every point to the bottom-right corner and closes into the area under the curve, filled
		/// at alpha 22. linePath is stroked on top with a brightened 1.6-pixel round pen. total is
		/// computed only when stacked, because GetPoint reads it only then.
		/// </summary>
		private void DrawSeriesLine(Graphics graphics, long[] data, Color color, int left, int top, int width, int height)
		{
			if (data.Length == 0)
			{
				return;
			}
			int count = data.Length;
			using (GraphicsPath linePath = new GraphicsPath())
			{
				using (GraphicsPath fillPath = new GraphicsPath())
				{
					using (Pen pen = new Pen(SparkChart.GetHighlightColor(color), 1.6f))
					{
						SparkChart.SetPenLineJoin(pen, LineJoin.Round);
						SparkChart.SetPenStartCap(pen, LineCap.Round);
						SparkChart.SetPenEndCap(pen, LineCap.Round);
						long runningTotal = 0L;
						long total = this.stacked ? SparkChart.GetTotalValue(data) : 0L;
						PointF start = new PointF((float)left, (float)(top + height - 1));
						PointF end = new PointF((float)(left + width - 1), (float)(top + height - 1));
						PointF first = this.GetPoint(data, 0, count, left, top, width, height, ref runningTotal, total);
						PointF previous = first;
						SparkChart.StartPathFigure(linePath);
						// A zero-length segment seeds the figure with the first point, so the next
						// AddLine continues from it.
						SparkChart.AddPathLine(linePath, first, first);
						SparkChart.StartPathFigure(fillPath);
						SparkChart.AddPathLine(fillPath, start, first);
						for (int index = 1; index < count; index++)
						{
							PointF point = this.GetPoint(data, index, count, left, top, width, height, ref runningTotal, total);
							SparkChart.AddPathLine(fillPath, previous, point);
							// A point accepted by IsPeak is drawn as a vertical stroke up from the
							// baseline instead of being joined to its left neighbour. The figure
							// started after it makes the next segment begin at the peak.
							if (this.IsPeak(data, index))
							{
								SparkChart.StartPathFigure(linePath);
								SparkChart.AddPathLine(linePath, new PointF(point.X, (float)(top + height - 1)), point);
								SparkChart.StartPathFigure(linePath);
								previous = point;
							}
							else
							{
								SparkChart.AddPathLine(linePath, previous, point);
								previous = point;
							}
						}
						// Dropping to the bottom-right corner and closing back to the bottom-left
						// start keeps the fill on the baseline even when there is only one point.
						SparkChart.AddPathLine(fillPath, previous, end);
						SparkChart.ClosePathFigure(fillPath);
						using (Brush brush = new SolidBrush(SparkChart.CreateTransparentColor(22, color)))
						{
							SparkChart.FillPathShape(graphics, brush, fillPath);
						}
						SparkChart.DrawPathShape(graphics, pen, linePath);
					}
				}
			}
		}

		/// <summary>
		/// Builds the paths exactly as DrawSeriesLine does; only the fill alpha differs, coming
		/// from ComputeContrastAlpha (80 for near-grey colours, 42 otherwise).
		/// </summary>
		private void DrawValuesArea(Graphics graphics, long[] data, Color color, int left, int top, int width, int height)
		{
			if (data.Length == 0)
			{
				return;
			}
			int count = data.Length;
			using (GraphicsPath linePath = new GraphicsPath())
			{
				using (GraphicsPath fillPath = new GraphicsPath())
				{
					using (Pen pen = new Pen(SparkChart.GetHighlightColor(color), 1.6f))
					{
						SparkChart.SetPenLineJoin(pen, LineJoin.Round);
						SparkChart.SetPenStartCap(pen, LineCap.Round);
						SparkChart.SetPenEndCap(pen, LineCap.Round);
						long runningTotal = 0L;
						long total = this.stacked ? SparkChart.GetTotalValue(data) : 0L;
						PointF start = new PointF((float)left, (float)(top + height - 1));
						PointF end = new PointF((float)(left + width - 1), (float)(top + height - 1));
						PointF first = this.GetPoint(data, 0, count, left, top, width, height, ref runningTotal, total);
						PointF previous = first;
						SparkChart.StartPathFigure(linePath);
						SparkChart.AddPathLine(linePath, first, first);
						SparkChart.StartPathFigure(fillPath);
						SparkChart.AddPathLine(fillPath, start, first);
						int alpha;
						for (int index = 1; index < count; index++)
						{
							PointF point = this.GetPoint(data, index, count, left, top, width, height, ref runningTotal, total);
							SparkChart.AddPathLine(fillPath, previous, point);
							if (this.IsPeak(data, index))
							{
								SparkChart.StartPathFigure(linePath);
								SparkChart.AddPathLine(linePath, new PointF(point.X, (float)(top + height - 1)), point);
								SparkChart.StartPathFigure(linePath);
								previous = point;
							}
							else
							{
								SparkChart.AddPathLine(linePath, previous, point);
								previous = point;
							}
						}
						SparkChart.AddPathLine(fillPath, previous, end);
						SparkChart.ClosePathFigure(fillPath);
						alpha = SparkChart.ComputeContrastAlpha(color);
						using (Brush brush = new SolidBrush(SparkChart.CreateTransparentColor(alpha, color)))
						{
							SparkChart.FillPathShape(graphics, brush, fillPath);
						}
						SparkChart.DrawPathShape(graphics, pen, linePath);
					}
				}
			}
		}

		/// <summary>
		/// Gives one column to each index of the longest series and reads series 0, 1 and 2 as red,
		/// green and blue heights. A missing series, or an index past the end of a shorter array,
		/// counts as 0, and further series are not drawn here. One brush is reused, with its colour
		/// changed per band.
		/// </summary>
		private void DrawChannelComposite(Graphics graphics, long[][] data, int left, int top, int width, int height)
		{
			if (data == null)
			{
				return;
			}
			if (data.Length == 0)
			{
				return;
			}
			int count = SparkChart.FindMaxSeriesLength(data);
			if (count == 0)
			{
				return;
			}
			using (SolidBrush brush = new SolidBrush(SparkChart.GetTransparentColor()))
			{
				for (int index = 0; index < count; index++)
				{
					Rectangle column = SparkChart.ComputeSegmentRectangle(index, count, left, width);
					double red = this.ScaleValue(SparkChart.ComputeSeriesValue(data, 0, index), height);
					double green = this.ScaleValue(SparkChart.ComputeSeriesValue(data, 1, index), height);
					double blue = this.ScaleValue(SparkChart.ComputeSeriesValue(data, 2, index), height);
					this.DrawChannelColumn(graphics, brush, column.Left, column.Width, top, height, red, green, blue);
				}
			}
		}

		/// <summary>
		/// Length of the longest non-null array; 0 when every array is null or empty.
		/// </summary>
		private static int GetMaxSeriesLength(long[][] data)
		{
			int length = 0;
			for (int j = 0; j < data.Length; j++)
			{
				if (data[j] != null && data[j].Length > length)
				{
					length = data[j].Length;
				}
			}
			return length;
		}

		/// <summary>
		/// Returns 0 for a series index past the end, a null array or an index past that array's
		/// length, so ragged series read as zeros.
		/// </summary>
		private static long GetSeriesValue(long[][] data, int seriesIndex, int index)
		{
			if (data == null || seriesIndex >= data.Length)
			{
				return 0L;
			}
			if (data[seriesIndex] != null && index < data[seriesIndex].Length)
			{
				return data[seriesIndex][index];
			}
			return 0L;
		}

		/// <summary>
		/// Splits a column into bands between the sorted clamped heights and colours each band by
		/// which channels reach it. Example with red 10, green 30, blue 0: the levels sort to [0,
		/// 0, 10, 30]. The 0 to 0 step is skipped. The band from 0 to 10 (midpoint 5) gets mask 3,
		/// red plus green. The band from 10 to 30 (midpoint 20) gets mask 2, green only.
		/// </summary>
		private void DrawChannelColumn(Graphics graphics, SolidBrush brush, int left, int columnWidth, int top, int height, double red, double green, double blue)
		{
			float[] levels = new float[]
			{
				0f,
				SparkChart.ComputeAxisPosition(red, height),
				SparkChart.ComputeAxisPosition(green, height),
				SparkChart.ComputeAxisPosition(blue, height)
			};
			System.Array.Sort<float>(levels);
			float previous = 0f;
			for (int index = 1; index < levels.Length; index++)
			{
				float current = levels[index];
				if (current <= previous)
				{
					continue;
				}
				// A channel is counted for a band when its height reaches the band's midpoint; the
				// unclamped height is compared, which gives the same result because levels are
				// clamped only at the top.
				float middle = (previous + current) * 0.5f;
				int mask = 0;
				if (red >= middle)
				{
					mask |= 1;
				}
				if (green >= middle)
				{
					mask |= 2;
				}
				if (blue >= middle)
				{
					mask |= 4;
				}
				if (mask != 0)
				{
					SparkChart.SetBrushColor(brush, SparkChart.ComputePaletteColor(mask));
					// Band edges are rounded outward (ceiling for the top, floor for the bottom)
					// and measured up from the bottom pixel row; each band is at least one pixel
					// tall.
					int upper = top + height - 1 - (int)SparkChart.CeilingValue((double)current);
					int lower = top + height - 1 - (int)SparkChart.FloorValue((double)previous);
					int size = SparkChart.MaxInt(1, lower - upper);
					SparkChart.FillRectangleShape(graphics, brush, left, upper, columnWidth, size);
				}
				previous = current;
			}
		}

		/// <summary>
		/// Limits a scaled height to 0..max(1, height - 1), the same range that GetPoint and
		/// GetBarRectangle use.
		/// </summary>
		private static float ClampToHeight(double value, int height)
		{
			return (float)SparkChart.MaxDouble(0d, SparkChart.MinDouble(SparkChart.MaxInt(1, height - 1), value));
		}

		/// <summary>
		/// Maps the mask built in DrawChannelColumn (red 1, green 2, blue 4) to a colour for that
		/// channel combination; for example, 5 is red plus blue. Each colour is pre-blended onto
		/// the plot background, so the bands are opaque. Mask 0, and any other value outside 1 to
		/// 7, gives Transparent.
		/// </summary>
		private static Color GetPaletteColor(int mask)
		{
			switch (mask)
			{
			case 1:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(230, 220, 54, 42));
			case 2:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(230, 42, 214, 54));
			case 3:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(230, 224, 214, 56));
			case 4:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(230, 48, 72, 230));
			case 5:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(230, 218, 60, 218));
			case 6:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(230, 42, 214, 214));
			case 7:
				return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(210, 178, 186, 190));
			default:
				return SparkChart.GetTransparentColor();
			}
		}

		/// <summary>
		/// Composites color over plotBackColor by its alpha and returns an opaque result; adding
		/// 127 before dividing by 255 rounds to nearest. For (230, 220, 54, 42) over (34, 36, 39),
		/// red is (220*230 + 34*25 + 127) / 255 = 202.
		/// </summary>
		private static Color BlendWithBackground(Color color)
		{
			int h = (int)color.A;
			int i = (int)(255 - h);
			return SparkChart.CreateArgbColor(255, ((int)color.R * h + (int)SparkChart.plotBackColor.R * i + 127) / 255, ((int)color.G * h + (int)SparkChart.plotBackColor.G * i + 127) / 255, ((int)color.B * h + (int)SparkChart.plotBackColor.B * i + 127) / 255);
		}

		/// <summary>
		/// Picks the bar fill for a line colour. A spread under 18 between the largest and smallest
		/// channel counts as grey and gets palette 7, which is what default black gets. Otherwise a
		/// dominant channel above 80 selects palette 1, 2 or 4, checked in the order red, green,
		/// blue, so a tie goes to the earlier one. Anything else, such as (60, 20, 20), is raised
		/// to at least 96 per channel and blended at alpha 210.
		/// </summary>
		private static Color GetBarColor(Color color)
		{
			int max = (int)SparkChart.MaxByte(color.R, SparkChart.MaxByte(color.G, color.B));
			int min = (int)SparkChart.MinByte(color.R, SparkChart.MinByte(color.G, color.B));
			if (max - min < 18)
			{
				return SparkChart.ComputePaletteColor(7);
			}
			if (color.R >= color.G && color.R >= color.B && color.R > 80)
			{
				return SparkChart.ComputePaletteColor(1);
			}
			if (color.G >= color.R && color.G >= color.B && color.G > 80)
			{
				return SparkChart.ComputePaletteColor(2);
			}
			if (color.B >= color.R && color.B >= color.G && color.B > 80)
			{
				return SparkChart.ComputePaletteColor(4);
			}
			return SparkChart.GetBlendedColor(SparkChart.CreateArgbColor(210, SparkChart.MaxInt((int)color.R, 96), SparkChart.MaxInt((int)color.G, 96), SparkChart.MaxInt((int)color.B, 96)));
		}

		/// <summary>
		/// Draws one filled column per sample; samples that scale to zero height get
		/// Rectangle.Empty and are skipped.
		/// </summary>
		private void DrawBars(Graphics graphics, long[] data, Color color, int left, int top, int width, int height)
		{
			if (data.Length == 0)
			{
				return;
			}
			int count = data.Length;
			using (Brush brush = new SolidBrush(SparkChart.GetFillBrushColor(color)))
			{
				for (int index = 0; index < count; index++)
				{
					Rectangle bar = this.GetBarRectangle(data, index, count, left, top, width, height);
					if (bar.Height > 0f)
					{
						SparkChart.FillRectangleArea(graphics, brush, bar);
					}
				}
			}
		}

		/// <summary>
		/// With height 100 (range 99) and maxValue 1000 on a linear scale, a sample of 10 scales to
		/// 0.99, and the ceiling turns that into a one-pixel bar, so every positive sample stays
		/// visible. A sample of 0 gives no bar.
		/// </summary>
		private Rectangle GetBarRectangle(long[] data, int index, int count, int left, int top, int width, int height)
		{
			double scaled = this.ScaleValue(data[index], height);
			int barHeight = (int)SparkChart.CeilingValue(SparkChart.MaxDouble(0d, SparkChart.MinDouble(SparkChart.MaxInt(1, height - 1), scaled)));
			if (barHeight <= 0)
			{
				return Rectangle.Empty;
			}
			Rectangle column = SparkChart.ComputeSegmentRectangle(index, count, left, width);
			int barTop = top + height - 1 - barHeight;
			return new Rectangle(column.Left, barTop, column.Width, barHeight);
		}

		/// <summary>
		/// Divides width into count columns, flooring the left edge and taking the ceiling of the
		/// right edge. For width 10 and count 3 this gives 0 to 4, 3 to 7 and 6 to 10, so
		/// neighbouring columns share one pixel. Clamping keeps each column inside the span and at
		/// least one pixel wide.
		/// </summary>
		private static Rectangle GetColumnBounds(int index, int count, int left, int width)
		{
			if (count <= 0)
			{
				return Rectangle.Empty;
			}
			if (width <= 0)
			{
				return Rectangle.Empty;
			}
			int start = left + (int)SparkChart.FloorValue((double)index * (double)width / count);
			int end = left + (int)SparkChart.CeilingValue((double)(index + 1) * (double)width / count);
			start = SparkChart.MaxInt(left, SparkChart.MinInt(left + width - 1, start));
			end = SparkChart.MaxInt(start + 1, SparkChart.MinInt(left + width, end));
			// Only Left and Width are set; callers supply their own top and height.
			return new Rectangle(start, 0, SparkChart.MaxInt(1, end - start), 0);
		}

		/// <summary>
		/// Maps a sample to a pixel height from 0 up to range. With height 100 (range 99) and a
		/// maximum of 1000, a sample of 10 gives 10*99/1000 = 0.99 on the linear scale and
		/// log10(10)*99/log10(1000) = 33 on the log scale. A zero sample, or a zero maximum, gives
		/// 0.
		/// </summary>
		private double ScaleValue(long value, int height)
		{
			int range = SparkChart.MaxInt(1, height - 1);
			if (this.logScale)
			{
				if (this.logMaxValue == 0d)
				{
					return 0d;
				}
				if (value == 0L)
				{
					return 0d;
				}
				return SparkChart.ComputeLog10((double)value) * (double)range / this.logMaxValue;
			}
			else if (this.maxValue != 0)
			{
				return (double)(value * range) / (double)this.maxValue;
			}
			return 0d;
		}

		/// <summary>
		/// Near-grey colours, with a channel spread under 18, get a denser fill (80) than saturated
		/// ones (42).
		/// </summary>
		private static int GetContrastAlpha(Color color)
		{
			int max = (int)SparkChart.MaxByte(color.R, SparkChart.MaxByte(color.G, color.B));
			int min = (int)SparkChart.MinByte(color.R, SparkChart.MinByte(color.G, color.B));
			return (max - min < 18) ? 80 : 42;
		}

		/// <summary>
		/// Scales each channel by 1.25, adds 18 and caps at 255, so black becomes (18, 18, 18) and
		/// pure red becomes (255, 18, 18).
		/// </summary>
		private static Color Brighten(Color color)
		{
			return SparkChart.CreateArgbColor(255, SparkChart.MinInt(255, (int)((double)color.R * 1.25) + 18), SparkChart.MinInt(255, (int)((double)color.G * 1.25) + 18), SparkChart.MinInt(255, (int)((double)color.B * 1.25) + 18));
		}

		/// <summary>
		/// A peak is an interior sample of at least 85% of maxValue whose neighbours are both below
		/// a quarter of it. With a maximum of 1000, the 900 in [100, 900, 200] qualifies because
		/// 400 and 800 are both below 900. Stacked mode, the end points and an all-zero maximum
		/// never qualify.
		/// </summary>
		private bool IsPeak(long[] data, int index)
		{
			if (this.stacked)
			{
				return false;
			}
			if (index <= 0)
			{
				return false;
			}
			if (index >= data.Length - 1)
			{
				return false;
			}
			if (this.maxValue <= 0)
			{
				return false;
			}
			long current = data[index];
			if (current < this.maxValue * 0.85)
			{
				return false;
			}
			long previous = data[index - 1];
			long next = data[index + 1];
			if (previous * 4L >= current)
			{
				return false;
			}
			return next * 4L < current;
		}

		/// <summary>
		/// Three horizontal and three vertical lines at the quarters; for an area 148 pixels tall
		/// starting at row 1, the first horizontal line is at row 1 + 37 = 38.
		/// </summary>
		private void DrawGrid(Graphics graphics, Rectangle area)
		{
			using (Pen pen = new Pen(SparkChart.gridColor, 1f))
			{
				for (int j = 1; j < 4; j++)
				{
					int num = area.Top + area.Height * j / 4;
					SparkChart.DrawLineShape(graphics, pen, area.Left, num, area.Right - 1, num);
				}
				for (int x = 1; x < 4; x++)
				{
					int y = area.Left + area.Width * x / 4;
					SparkChart.DrawLineShape(graphics, pen, y, area.Top, y, area.Bottom - 1);
				}
			}
		}

		/// <summary>
		/// Returns a sample's on-screen point. Stacked mode plots the running total as a share of
		/// total: [1, 1, 2] with range 99 gives heights 24.75, 49.5 and 99. The other modes scale
		/// as ScaleValue does. Samples spread evenly across the width: for width 101 and count 5, x
		/// is left plus 25 per index, and a single sample sits at left.
		/// </summary>
		private PointF GetPoint(long[] data, int index, int count, int left, int top, int width, int height, ref long runningTotal, long total)
		{
			int range = SparkChart.MaxInt(1, height - 1);
			double scaled;
			if (this.stacked)
			{
				// runningTotal is passed by ref and must start at 0 and visit the indices in
				// order, as both line builders do.
				runningTotal = runningTotal + data[index];
				if (total == 0L)
				{
					scaled = 0d;
				}
				else
				{
					scaled = (double)(runningTotal * range) / (double)total;
				}
			}
			else if (this.logScale)
			{
				scaled = 0d;
				if (this.logMaxValue != 0d && data[index] != 0L)
				{
					scaled = SparkChart.ComputeLog10((double)data[index]) * range / this.logMaxValue;
				}
			}
			else if (this.maxValue == 0)
			{
				scaled = 0d;
			}
			else
			{
				scaled = (double)(data[index] * range) / (double)this.maxValue;
			}
			float pointX;
			if (count > 1)
			{
				pointX = left + (float)index * (float)(width - 1) / (count - 1);
			}
			else
			{
				pointX = left;
			}
			// y counts up from the bottom pixel row and is clamped to the plot, so a sample above
			// the scale sits on the top edge.
			float pointY = top + height - 1 - (float)SparkChart.MaxDouble(0d, SparkChart.MinDouble(range, scaled));
			return new PointF(pointX, pointY);
		}

		/// <summary>
		/// Total used to normalise stacked curves; an empty array gives 0, which GetPoint draws as
		/// a flat baseline.
		/// </summary>
		private static long SumValues(long[] data)
		{
			long num = 0L;
			int num2;
			for (num2 = 0; num2 < data.Length; num2++)
			{
				num += data[num2];
			}
			return num;
		}

		/// <summary>
		/// Releases the three pens owned by the control; pens and brushes created during drawing
		/// are disposed where they are made.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				SparkChart.DisposePen(this.borderPen);
				SparkChart.DisposePen(this.whitePen);
				SparkChart.DisposePen(this.linePen);
			}
			base.Dispose(disposing);
		}

		private void HookMouseEvents()
		{
			SparkChart.AddMouseUpHandler(this, new MouseEventHandler(this.OnChartMouseUp));
			SparkChart.AddMouseMoveHandler(this, new MouseEventHandler(this.OnChartMouseMove));
			SparkChart.AddMouseLeaveHandler(this, new EventHandler(this.OnChartMouseLeave));
			SparkChart.AddMouseDownHandler(this, new MouseEventHandler(this.OnChartMouseDown));
		}

		/// <summary>
		/// Paints in a fixed order: frame background, grid, drag highlight, data, then border, so
		/// each later layer covers the earlier ones.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = (Graphics)SparkChart.GetPaintGraphics(e);
			Rectangle client = SparkChart.GetClientRectangle(this);
			// The mouse handlers repeat this frame computation, so any change to the plot position
			// must be made in both places.
			int plotLeft = (client.Right - this.plotWidth) / 2;
			int plotTop = 0;
			Rectangle frame = new Rectangle(plotLeft, plotTop, this.plotWidth, this.plotHeight);
			// The data is drawn into the inset area, leaving the outer pixel ring for the border.
			Rectangle plot = SparkChart.GetInsetRectangle(frame);
			using (Brush background = new SolidBrush(SparkChart.plotBackColor))
			{
				SparkChart.FillRectangleArea(graphics, background, frame);
			}
			this.DrawGrid(graphics, plot);
			if (this.series != null)
			{
				int rangeStart = SparkChart.MinInt(this.selectionStart, this.selectionEnd);
				int rangeEnd = SparkChart.MaxInt(this.selectionStart, this.selectionEnd);
				// The highlight spans both end pixels and is at least one pixel wide; it is drawn
				// only during a drag, so the repaint after mouse up removes it.
				if (this.dragging)
				{
					int startX = this.IndexToPixel(rangeStart, plot.Width);
					int endX = this.IndexToPixel(rangeEnd, plot.Width);
					Brush selectionBrush = new SolidBrush(SparkChart.selectionColor);
					SparkChart.FillRectangleShape(graphics, selectionBrush, plot.X + startX, plot.Y, SparkChart.MaxInt(1, endX - startX + 1), plot.Height);
					SparkChart.DisposeBrush(selectionBrush);
				}
				// Stacked series draw one antialiased line per non-null array. Non-stacked series
				// draw the channel composite with smoothing off. Each branch restores the previous
				// smoothing mode.
				if (this.stacked)
				{
					SmoothingMode smoothingMode = SparkChart.GetSmoothingMode(graphics);
					SparkChart.SetSmoothingMode(graphics, SmoothingMode.AntiAlias);
					for (int index = 0; index < this.series.Length; index++)
					{
						long[] data = this.series[index];
						if (data == null)
						{
							continue;
						}
						Color seriesColor;
						if (this.seriesColors != null && index < this.seriesColors.Length)
						{
							seriesColor = this.seriesColors[index];
						}
						else
						{
							seriesColor = this.lineColor;
						}
						this.DrawSeriesLine(graphics, data, seriesColor, plot.X, plot.Y, plot.Width, plot.Height);
					}
					SparkChart.SetSmoothingMode(graphics, smoothingMode);
				}
				else
				{
					SmoothingMode smoothingMode = SparkChart.GetSmoothingMode(graphics);
					SparkChart.SetSmoothingMode(graphics, SmoothingMode.None);
					this.DrawChannelComposite(graphics, this.series, plot.X, plot.Y, plot.Width, plot.Height);
					SparkChart.SetSmoothingMode(graphics, smoothingMode);
				}
			}
			else if (this.values != null)
			{
				int rangeStart = SparkChart.MinInt(this.selectionStart, this.selectionEnd);
				int rangeEnd = SparkChart.MaxInt(this.selectionStart, this.selectionEnd);
				if (this.dragging)
				{
					int startX = this.IndexToPixel(rangeStart, plot.Width);
					int endX = this.IndexToPixel(rangeEnd, plot.Width);
					Brush selectionBrush = new SolidBrush(SparkChart.selectionColor);
					SparkChart.FillRectangleShape(graphics, selectionBrush, plot.X + startX, plot.Y, SparkChart.MaxInt(1, endX - startX + 1), plot.Height);
					SparkChart.DisposeBrush(selectionBrush);
				}
				// Values mode follows the same pattern: an antialiased filled area when stacked,
				// otherwise bars without smoothing.
				if (this.stacked)
				{
					SmoothingMode smoothingMode = SparkChart.GetSmoothingMode(graphics);
					SparkChart.SetSmoothingMode(graphics, SmoothingMode.AntiAlias);
					this.DrawValuesArea(graphics, this.values, this.lineColor, plot.X, plot.Y, plot.Width, plot.Height);
					SparkChart.SetSmoothingMode(graphics, smoothingMode);
				}
				else
				{
					SmoothingMode smoothingMode = SparkChart.GetSmoothingMode(graphics);
					SparkChart.SetSmoothingMode(graphics, SmoothingMode.None);
					this.DrawBars(graphics, this.values, this.lineColor, plot.X, plot.Y, plot.Width, plot.Height);
					SparkChart.SetSmoothingMode(graphics, smoothingMode);
				}
			}
			// Drawing the outline one pixel narrower and shorter keeps its right and bottom edges
			// inside the frame.
			SparkChart.DrawRectangleShape(graphics, this.borderPen, frame.X, frame.Y, frame.Width - 1, frame.Height - 1);
			base.OnPaint(e);
		}

		/// <summary>
		/// Starts a drag only when selection is enabled, data exists and the press lands inside the
		/// inset plot.
		/// </summary>
		private void OnChartMouseDown(object sender, MouseEventArgs e)
		{
			if (!this.selectable)
			{
				return;
			}
			if (!this.HasData())
			{
				return;
			}
			Rectangle client = SparkChart.GetClientRectangle(this);
			int num = (client.Right - this.plotWidth) / 2;
			int num2 = 0;
			Rectangle rectangle = SparkChart.GetInsetRectangle(new Rectangle(num, num2, this.plotWidth, this.plotHeight));
			if (!rectangle.Contains(SparkChart.GetMouseX(e), SparkChart.GetMouseY(e)))
			{
				return;
			}
			this.dragging = true;
			this.selectionStart = this.PixelToIndex(SparkChart.GetMouseX(e) - rectangle.X, rectangle.Width);
			// Start and end are made equal, so a press without movement selects a single index;
			// capturing the mouse keeps moves coming while the pointer is outside the control.
			this.selectionEnd = this.selectionStart;
			SparkChart.SetCapture(this, true);
		}

		/// <summary>
		/// Ends a drag without checking Selectable; the last range was already reported by the
		/// final move, and the repaint clears the highlight.
		/// </summary>
		private void OnChartMouseUp(object sender, MouseEventArgs e)
		{
			if (!this.dragging)
			{
				return;
			}
			SparkChart.SetCapture(this, false);
			this.dragging = false;
			SparkChart.InvalidateControl(this);
		}

		private void OnChartMouseMove(object sender, MouseEventArgs e)
		{
			if (!this.selectable)
			{
				return;
			}
			if (!this.HasData())
			{
				return;
			}
			Rectangle client = SparkChart.GetClientRectangle(this);
			int num = (client.Right - this.plotWidth) / 2;
			int num2 = 0;
			Rectangle rectangle = SparkChart.GetInsetRectangle(new Rectangle(num, num2, this.plotWidth, this.plotHeight));
			// While dragging, the end index follows the pointer even outside the plot, because
			// PixelToIndex clamps the position to the plot width.
			if (this.dragging)
			{
				this.selectionEnd = this.PixelToIndex(SparkChart.GetMouseX(e) - rectangle.X, rectangle.Width);
				SparkChart.InvalidateControl(this);
				if (this.RangeChanged != null)
				{
					SparkChart.InvokeChartEvent(this.RangeChanged, this, new RangeEventArgs(SparkChart.MinInt(this.selectionStart, this.selectionEnd), SparkChart.MaxInt(this.selectionStart, this.selectionEnd)));
				}
			}
			else if (rectangle.Contains(SparkChart.GetMouseX(e), SparkChart.GetMouseY(e)))
			{
				this.hovering = true;
				SparkChart.SetCursor(this, SparkChart.GetCrossCursor());
				if (this.SelectionChanged != null)
				{
					SparkChart.InvokeChartEvent(this.SelectionChanged, this, new RangeEventArgs(this.PixelToIndex(SparkChart.GetMouseX(e) - rectangle.X, rectangle.Width)));
				}
			}
			else
			{
				SparkChart.SetCursor(this, SparkChart.GetDefaultCursor());
				// The default cursor is set on every move outside the plot, but -1 is sent only on
				// the first move out after hovering.
				if (!this.hovering)
				{
					return;
				}
				this.hovering = false;
				if (this.SelectionChanged != null)
				{
					SparkChart.InvokeChartEvent(this.SelectionChanged, this, new RangeEventArgs(-1));
				}
			}
		}

		private bool HasData()
		{
			return this.values != null || this.series != null;
		}

		/// <summary>
		/// Number of indices that pixels map onto: the Values length, or the longest non-null
		/// series, matching the composite's column count.
		/// </summary>
		private int GetDataLength()
		{
			int num;
			if (this.values != null)
			{
				num = this.values.Length;
			}
			else if (this.series != null)
			{
				num = 0;
				for (int i = 0; i < this.series.Length; i++)
				{
					if (this.series[i] != null && this.series[i].Length > num)
					{
						num = this.series[i].Length;
					}
				}
			}
			else
			{
				num = 0;
			}
			return num;
		}

		/// <summary>
		/// Maps a pixel offset within the plot to the nearest index. For width 101 and 11 samples,
		/// offset 50 gives round(50*10/100) = 5. Offsets outside the plot are clamped first, and
		/// fewer than two samples always give 0.
		/// </summary>
		private int PixelToIndex(int position, int width)
		{
			int count = this.GetDataLength();
			if (count <= 1)
			{
				return 0;
			}
			width = SparkChart.MaxInt(1, width);
			int clamped = SparkChart.MaxInt(0, SparkChart.MinInt(width - 1, position));
			if (width <= 1)
			{
				return 0;
			}
			int index = (int)SparkChart.RoundValue((double)(clamped * (count - 1)) / (double)(width - 1));
			return SparkChart.MaxInt(0, SparkChart.MinInt(count - 1, index));
		}

		/// <summary>
		/// Inverse of PixelToIndex over the same grid: with width 101 and 11 samples, index 5 gives
		/// round(5*100/10) = 50.
		/// </summary>
		private int IndexToPixel(int index, int width)
		{
			int count = this.GetDataLength();
			if (count <= 1)
			{
				return 0;
			}
			width = SparkChart.MaxInt(1, width);
			int clamped = SparkChart.MaxInt(0, SparkChart.MinInt(count - 1, index));
			if (width <= 1)
			{
				return 0;
			}
			int position = (int)SparkChart.RoundValue((double)(clamped * (width - 1)) / (double)(count - 1));
			return SparkChart.MaxInt(0, SparkChart.MinInt(width - 1, position));
		}

		/// <summary>
		/// Shrinks by one pixel on each side when the rectangle is wider and taller than 2 pixels;
		/// otherwise it keeps the rectangle and raises each side to at least 1.
		/// </summary>
		private static Rectangle InsetRectangle(Rectangle rectangle)
		{
			if (rectangle.Width > 2 && rectangle.Height > 2)
			{
				return new Rectangle(rectangle.Left + 1, rectangle.Top + 1, rectangle.Width - 2, rectangle.Height - 2);
			}
			return new Rectangle(rectangle.Left, rectangle.Top, SparkChart.MaxInt(1, rectangle.Width), SparkChart.MaxInt(1, rectangle.Height));
		}

		/// <summary>
		/// Reports that nothing is hovered when the pointer leaves the control, unless a drag is
		/// active; it does not reset hovering.
		/// </summary>
		private void OnChartMouseLeave(object sender, EventArgs e)
		{
			if (!this.selectable)
			{
				return;
			}
			if (!this.HasData())
			{
				return;
			}
			if (this.dragging)
			{
				return;
			}
			if (this.SelectionChanged != null)
			{
				SparkChart.InvokeChartEvent(this.SelectionChanged, this, new RangeEventArgs(-1));
			}
		}

		/// <summary>
		/// Sets the shared dark theme colours; the selection colour has alpha 70, so the data
		/// behind it shows through.
		/// </summary>
		static SparkChart()
		{
			SparkChart.InitializeTheme();
			SparkChart.plotBackColor = SparkChart.CreateColor(34, 36, 39);
			SparkChart.borderColor = SparkChart.CreateColor(76, 80, 86);
			SparkChart.gridColor = SparkChart.CreateColor(50, 54, 59);
			SparkChart.selectionColor = SparkChart.CreateArgbColor(70, 120, 128, 138);
		}

		/// <summary>
		/// This wrapper and those below cast their object arguments to the concrete framework type,
		/// so any other type throws InvalidCastException.
		/// </summary>
		internal static void DisposePen(object pen)
		{
			((Pen)pen).Dispose();
		}

		internal static void InvalidateControl(object control)
		{
			((Control)control).Invalidate();
		}

		/// <summary>
		/// Math.Log10 gives 0 for 1, negative infinity for 0 and NaN for negative input; ScaleValue
		/// and GetPoint skip zero samples before calling it.
		/// </summary>
		internal static double ComputeLog10(double value)
		{
			return Math.Log10(value);
		}

		internal static void InitializeTheme()
		{
			Diagnostics2.Bootstrapper.agzk();
		}

		internal static void avx(object chart)
		{
			Diagnostics2.Bootstrapper.agzk();
		}

		internal static Color GetDefaultLineColor()
		{
			return Color.Black;
		}

		internal static Color GetWhiteColor()
		{
			return Color.White;
		}

		internal static Color CreateColor(int red, int green, int blue)
		{
			return Color.FromArgb(red, green, blue);
		}

		internal static void SetBackColor(object control, Color color)
		{
			((Control)control).BackColor = color;
		}

		internal static Color GetRedColor()
		{
			return Color.Red;
		}

		internal static Color GetGreenColor()
		{
			return Color.Green;
		}

		internal static Color GetBlueColor()
		{
			return Color.Blue;
		}

		/// <summary>
		/// Casts to SparkChart because Control.SetStyle is protected and can be reached only from
		/// inside this class.
		/// </summary>
		internal static void SetControlStyle(object control, ControlStyles styles, bool enabled)
		{
			((SparkChart)control).SetStyle(styles, enabled);
		}

		internal static Color GetHighlightColor(Color color)
		{
			return SparkChart.Brighten(color);
		}

		internal static void SetPenLineJoin(object pen, LineJoin lineJoin)
		{
			((Pen)pen).LineJoin = lineJoin;
		}

		internal static void SetPenStartCap(object pen, LineCap lineCap)
		{
			((Pen)pen).StartCap = lineCap;
		}

		internal static void SetPenEndCap(object pen, LineCap lineCap)
		{
			((Pen)pen).EndCap = lineCap;
		}

		internal static long GetTotalValue(object data)
		{
			return SparkChart.SumValues((long[])data);
		}

		internal static void StartPathFigure(object path)
		{
			((GraphicsPath)path).StartFigure();
		}

		internal static void AddPathLine(object path, PointF from, PointF to)
		{
			((GraphicsPath)path).AddLine(from, to);
		}

		internal static void ClosePathFigure(object path)
		{
			((GraphicsPath)path).CloseFigure();
		}

		internal static Color CreateTransparentColor(int alpha, Color color)
		{
			return Color.FromArgb(alpha, color);
		}

		internal static void FillPathShape(object graphics, object brush, object path)
		{
			((Graphics)graphics).FillPath((Brush)brush, (GraphicsPath)path);
		}

		internal static void DrawPathShape(object graphics, object pen, object path)
		{
			((Graphics)graphics).DrawPath((Pen)pen, (GraphicsPath)path);
		}

		internal static int ComputeContrastAlpha(Color color)
		{
			return SparkChart.GetContrastAlpha(color);
		}

		internal static int FindMaxSeriesLength(object data)
		{
			return SparkChart.GetMaxSeriesLength((long[][])data);
		}

		internal static Color GetTransparentColor()
		{
			return Color.Transparent;
		}

		internal static Rectangle ComputeSegmentRectangle(int index, int count, int left, int width)
		{
			return SparkChart.GetColumnBounds(index, count, left, width);
		}

		internal static long ComputeSeriesValue(object data, int seriesIndex, int index)
		{
			return SparkChart.GetSeriesValue((long[][])data, seriesIndex, index);
		}

		internal static float ComputeAxisPosition(double value, int height)
		{
			return SparkChart.ClampToHeight(value, height);
		}

		internal static Color ComputePaletteColor(int mask)
		{
			return SparkChart.GetPaletteColor(mask);
		}

		internal static void SetBrushColor(object brush, Color color)
		{
			((SolidBrush)brush).Color = color;
		}

		internal static double CeilingValue(double value)
		{
			return Math.Ceiling(value);
		}

		internal static double FloorValue(double value)
		{
			return Math.Floor(value);
		}

		internal static int MaxInt(int first, int second)
		{
			return Math.Max(first, second);
		}

		internal static void FillRectangleShape(object graphics, object brush, int x, int y, int width, int height)
		{
			((Graphics)graphics).FillRectangle((Brush)brush, x, y, width, height);
		}

		internal static double MinDouble(double first, double second)
		{
			return Math.Min(first, second);
		}

		internal static double MaxDouble(double first, double second)
		{
			return Math.Max(first, second);
		}

		internal static Color CreateArgbColor(int alpha, int red, int green, int blue)
		{
			return Color.FromArgb(alpha, red, green, blue);
		}

		internal static Color GetBlendedColor(Color color)
		{
			return SparkChart.BlendWithBackground(color);
		}

		internal static byte MaxByte(byte first, byte second)
		{
			return Math.Max(first, second);
		}

		internal static byte MinByte(byte first, byte second)
		{
			return Math.Min(first, second);
		}

		internal static Color GetFillBrushColor(Color color)
		{
			return SparkChart.GetBarColor(color);
		}

		internal static void FillRectangleArea(object graphics, object brush, Rectangle rectangle)
		{
			((Graphics)graphics).FillRectangle((Brush)brush, rectangle);
		}

		internal static int MinInt(int first, int second)
		{
			return Math.Min(first, second);
		}

		internal static void DrawLineShape(object graphics, object pen, int x1, int y1, int x2, int y2)
		{
			((Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
		}

		internal static void AddMouseUpHandler(object control, object handler)
		{
			((Control)control).MouseUp += (MouseEventHandler)handler;
		}

		internal static void AddMouseMoveHandler(object control, object handler)
		{
			((Control)control).MouseMove += (MouseEventHandler)handler;
		}

		internal static void AddMouseLeaveHandler(object control, object handler)
		{
			((Control)control).MouseLeave += (EventHandler)handler;
		}

		internal static void AddMouseDownHandler(object control, object handler)
		{
			((Control)control).MouseDown += (MouseEventHandler)handler;
		}

		internal static object GetPaintGraphics(object args)
		{
			return ((PaintEventArgs)args).Graphics;
		}

		internal static Rectangle GetClientRectangle(object control)
		{
			return ((Control)control).ClientRectangle;
		}

		internal static Rectangle GetInsetRectangle(Rectangle rectangle)
		{
			return SparkChart.InsetRectangle(rectangle);
		}

		internal static void DisposeBrush(object brush)
		{
			((Brush)brush).Dispose();
		}

		internal static SmoothingMode GetSmoothingMode(object graphics)
		{
			return ((Graphics)graphics).SmoothingMode;
		}

		internal static void SetSmoothingMode(object graphics, SmoothingMode mode)
		{
			((Graphics)graphics).SmoothingMode = mode;
		}

		internal static void DrawRectangleShape(object graphics, object pen, int x, int y, int width, int height)
		{
			((Graphics)graphics).DrawRectangle((Pen)pen, x, y, width, height);
		}

		internal static int GetMouseX(object args)
		{
			return ((MouseEventArgs)args).X;
		}

		internal static int GetMouseY(object args)
		{
			return ((MouseEventArgs)args).Y;
		}

		internal static void SetCapture(object control, bool capture)
		{
			((Control)control).Capture = capture;
		}

		internal static object GetCrossCursor()
		{
			return Cursors.Cross;
		}

		internal static void SetCursor(object control, object cursor)
		{
			((Control)control).Cursor = (Cursor)cursor;
		}

		/// <summary>
		/// Calls the delegate directly, and invoking a null delegate throws NullReferenceException,
		/// so callers check the event for null first.
		/// </summary>
		internal static void InvokeChartEvent(object handler, object sender, object args)
		{
			((ChartEventHandler)handler)(sender, (RangeEventArgs)args);
		}

		internal static object GetDefaultCursor()
		{
			return Cursors.Default;
		}

		/// <summary>
		/// Math.Round without a mode rounds midpoints to even, so 2.5 becomes 2 and 3.5 becomes 4
		/// in PixelToIndex and IndexToPixel.
		/// </summary>
		internal static double RoundValue(double value)
		{
			return Math.Round(value);
		}

		/// <summary>
		/// Signature shared by SelectionChanged and RangeChanged; the chart passes itself as
		/// sender.
		/// </summary>
		public delegate void ChartEventHandler(object sender, RangeEventArgs e);
	}
}
