/*
 * Defines a flat, owner-drawn toggle button that paints its own background, border, glyph and
 * label from three flags: checked, hovered and pressed. The constructor sets fixed styling and
 * starts in the checked state. The mouse overrides flip the hover and press flags and request a
 * repaint. SetAdjustmentVisualState switches the checked look from outside. OnPaint resolves every
 * colour from the flags, then draws either a line-art tool glyph (Details host) or a single
 * character from an icon font loaded once in the static constructor. The many small static helpers
 * each cast an object argument to the expected WinForms or GDI+ type and forward one call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Diagnostics2;
using Palette;
using Resources2;
using Ui.Fonts;

namespace Controls2
{
	public partial class CheckToggleButton : Button, bb.AdjustmentSlider
	{
		/// <summary>
		/// What the button stands for in its host: Details draws the tool glyph in blue, the
		/// others the font glyph in the text colour.
		/// </summary>
		public enum OwnerHost
		{
			Details,
			ZoomIn,
			ZoomOut,
			Auto,
			Reset
		}

		/// <summary>
		/// Fixed at construction; chooses between the tool glyph and the font glyph and whether the
		/// icon gets its own blue palette.
		/// </summary>
		private readonly CheckToggleButton.OwnerHost host;

		private bool hovered;

		private bool pressed;

		/// <summary>
		/// Starts true in the constructor, so a new button paints in its active palette until
		/// SetAdjustmentVisualState(false) is called.
		/// </summary>
		private bool isChecked;

		/// <summary>
		/// Held as object and filled once by the static constructor; DrawTextGlyph passes it to
		/// GraphicsPath.AddString, where it is cast to FontFamily.
		/// </summary>
		private static readonly object iconFontFamily;

		public CheckToggleButton(CheckToggleButton.OwnerHost host)
		{
			EnsureInitialized();
			isChecked = true;
			PrepareControl(this);
			this.host = host;
			// UserPaint with AllPaintingInWmPaint and double buffering hands all drawing to
			// OnPaint without flicker; ResizeRedraw repaints the whole face when the size changes,
			// because the border and text width depend on ClientSize.
			SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			SetFlatStyle(this, FlatStyle.Flat);
			SetUseVisualStyleBackColor(this, false);
			SetBackColor(this, ThemeColors.Gray44);
			SetForeColor(this, ThemeColors.Gray162);
			SetFont(this, GetDefaultFont());
			SetMargin(this, System.Windows.Forms.Padding.Empty);
			SetCursor(this, GetHandCursor());
			SetTabStop(this, false);
			SetHeight(this, 24);
		}

		/// <summary>
		/// Reserves 34 px beyond the measured text, with a floor of 52. For example, text measuring
		/// 40 px gives 74, and text measuring 10 px gives 44, which is raised to 52.
		/// </summary>
		public int GetPreferredWidth()
		{
			System.Drawing.Size textSize = MeasureText(GetText(this), GetFont(this));
			return MaxOf(52, textSize.Width + 34);
		}

		public void SetAdjustmentVisualState(bool active)
		{
			// Returns early when the state is unchanged, so repeated calls with the same value
			// neither reset the colours nor trigger a repaint.
			if (isChecked == active)
			{
				return;
			}
			isChecked = active;
			SetBackColor(this, active ? ThemeColors.Gray44 : ThemeColors.Gray38Secondary);
			SetForeColor(this, active ? ThemeColors.Gray162 : ThemeColors.Gray138);
			InvalidateControl(this);
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			hovered = true;
			InvalidateControl(this);
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			hovered = false;
			// Pressed is cleared as well, so dragging out with the button held does not leave the
			// pressed look behind once the pointer is gone.
			pressed = false;
			InvalidateControl(this);
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			pressed = true;
			InvalidateControl(this);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			pressed = false;
			InvalidateControl(this);
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			SetSmoothingMode(GetPaintGraphics(e), SmoothingMode.AntiAlias);

			// Colour priority is the same in each chain below: unchecked wins over pressed, and
			// pressed wins over hovered. An unchecked button therefore ignores the mouse for its
			// background and border.
			System.Drawing.Color backColor;
			if (!isChecked)
			{
				backColor = ThemeColors.Gray40;
			}
			else if (pressed)
			{
				backColor = MakeColor(45, 45, 45);
			}
			else if (hovered)
			{
				backColor = MakeColor(39, 39, 39);
			}
			else
			{
				backColor = ThemeColors.Gray48;
			}

			System.Drawing.Color borderColor;
			if (!isChecked)
			{
				borderColor = ThemeColors.Gray56;
			}
			else if (pressed)
			{
				borderColor = ThemeColors.Gray92;
			}
			else if (hovered)
			{
				borderColor = MakeColor(74, 74, 74);
			}
			else
			{
				borderColor = MakeColor(50, 50, 50);
			}

			System.Drawing.Color textColor;
			if (!isChecked)
			{
				textColor = ThemeColors.Gray138;
			}
			else if (hovered || pressed)
			{
				textColor = ThemeColors.Gray208;
			}
			else
			{
				textColor = ThemeColors.Gray162;
			}

			System.Drawing.Color iconColor;
			// Only the Details host has a separate icon palette; every other host draws its icon
			// in the resolved text colour.
			if (host != CheckToggleButton.OwnerHost.Details)
			{
				iconColor = textColor;
			}
			else if (!isChecked)
			{
				iconColor = ThemeColors.NavyBlue;
			}
			else if (hovered || pressed)
			{
				iconColor = MakeColor(145, 180, 230);
			}
			else
			{
				iconColor = ThemeColors.BlueSteel;
			}

			using (SolidBrush backBrush = new SolidBrush(backColor))
			{
				using (Pen borderPen = new Pen(borderColor))
				{
					FillRect(GetPaintGraphics(e), backBrush, GetClientRectangle(this));
					Size clientSize = GetClientSize(this);
					// Width and height are both reduced by one because DrawRectangle strokes one
					// pixel past the given size, so the border lands on the last client column and
					// row.
					int right = clientSize.Width - 1;
					clientSize = GetClientSize(this);
					DrawRect(GetPaintGraphics(e), borderPen, 0, 0, right, clientSize.Height - 1);
				}
			}

			// The glyph occupies x 6 to 24 and y 2 to 20; the label starts at x 28, after a 4 px
			// gap.
			Rectangle glyphBounds = new Rectangle(6, 2, 18, 18);
			if (host == CheckToggleButton.OwnerHost.Details)
			{
				DrawToolGlyph((System.Drawing.Graphics)GetPaintGraphics(e), glyphBounds, iconColor);
			}
			else
			{
				DrawTextGlyph((System.Drawing.Graphics)GetPaintGraphics(e), glyphBounds, iconColor);
			}

			using (SolidBrush textBrush = new SolidBrush(textColor))
			{
				using (StringFormat format = new StringFormat())
				{
					SetAlignment(format, StringAlignment.Near);
					SetLineAlignment(format, StringAlignment.Center);
					SetTrimming(format, StringTrimming.EllipsisCharacter);
					SetFormatFlags(format, StringFormatFlags.NoWrap);
					Size size = GetClientSize(this);
					// Leaves 28 px on the left for the glyph and 4 px on the right, clamped at
					// zero so a very narrow button gets an empty layout box instead of a negative
					// width.
					int textWidth = MaxOf(0, size.Width - 32);
					size = GetClientSize(this);
					// NoWrap and EllipsisCharacter keep the label on one line, vertically centred
					// and cut with an ellipsis when it exceeds this box.
					Rectangle textBounds = new Rectangle(28, 1, textWidth, size.Height - 2);
					DrawText(GetPaintGraphics(e), GetText(this), GetFont(this), textBrush, ToRectangleF(textBounds), format);
				}
			}
		}

		private void DrawToolGlyph(System.Drawing.Graphics graphics, Rectangle bounds, System.Drawing.Color color)
		{
			// Fill and outline colours follow the same unchecked, then hover-or-press, then idle
			// order as OnPaint, but they are computed here and are not passed in.
			System.Drawing.Color fillColor;
			if (!isChecked)
			{
				fillColor = MakeColor(70, 70, 70);
			}
			else if (hovered || pressed)
			{
				fillColor = MakeColor(210, 210, 210);
			}
			else
			{
				fillColor = MakeColor(150, 150, 150);
			}

			System.Drawing.Color outlineColor;
			if (!isChecked)
			{
				outlineColor = ThemeColors.Gray138;
			}
			else if (hovered || pressed)
			{
				outlineColor = MakeColor(224, 224, 224);
			}
			else
			{
				outlineColor = MakeColor(188, 188, 188);
			}

			using (Pen linePen = new Pen(color, 1.5f))
			{
				using (Pen outlinePen = new Pen(outlineColor, 1.2f))
				{
					using (SolidBrush fillBrush = new SolidBrush(fillColor))
					{
						SetStartCap(linePen, LineCap.Round);
						SetEndCap(linePen, LineCap.Round);
						SetStartCap(outlinePen, LineCap.Round);
						SetEndCap(outlinePen, LineCap.Round);
						float left = bounds.Left;
						float top = bounds.Top;
						// Coordinates are offsets inside the 18 px bounds. With the bounds at (6,
						// 2), the first stroke runs from (10, 16) to (18, 8).
						DrawLineSegment(graphics, linePen, left + 4f, top + 14f, left + 12f, top + 6f);
						DrawLineSegment(graphics, linePen, left + 10f, top + 6f, left + 12f, top + 8f);
						DrawLineSegment(graphics, linePen, left + 11f, top + 5f, left + 13f, top + 7f);
						// Draws a small plus centred at (left + 4, top + 6) with arms of 2 px,
						// which is (10, 8) with the usual bounds.
						DrawCrossAt(graphics, linePen, left + 4f, top + 6f, 2f);
						RectangleF dot = new RectangleF(left + 11.5f, top + 11.2f, 5.8f, 5.8f);
						// The dot is filled first and then outlined, so the 1.2 px outline sits on
						// top of the fill edge.
						FillEllipseShape(graphics, fillBrush, dot);
						DrawEllipseShape(graphics, outlinePen, dot);
					}
				}
			}
		}

		private void DrawTextGlyph(System.Drawing.Graphics graphics, Rectangle bounds, System.Drawing.Color color)
		{
			GraphicsPath path = new GraphicsPath();
			try
			{
				SolidBrush brush = new SolidBrush(color);
				try
				{
					// The alignment changes are made on a clone, which this method then disposes
					// in its finally block.
					StringFormat format = (StringFormat)CloneFormat(GetGenericTypographic());
					try
					{
						SetAlignment(format, StringAlignment.Near);
						SetLineAlignment(format, StringAlignment.Near);
						// The glyph is first laid out at the origin at 16 em with style 0
						// (regular), so its real extent can be measured before it is positioned.
						AddStringToPath(path, LoadString(138960), iconFontFamily, 0, 16f, Point.Empty, format);
						System.Drawing.RectangleF pathBounds = GetPathBounds(path);
						System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
						try
						{
							// Moves the path's measured box to the centre of bounds, plus half a
							// pixel down. For example, with bounds (6, 2, 18, 18) and a path box
							// starting at x 1 with width 12, the x offset is 6 + 3 - 1 = 8.
							TranslateMatrix(matrix, (float)bounds.Left + (float)(bounds.Width - pathBounds.Width) / 2f - pathBounds.Left, (float)bounds.Top + (float)(bounds.Height - pathBounds.Height) / 2f - pathBounds.Top + 0.5f);
							TransformPath(path, matrix);
						}
						finally
						{
							if (matrix != null)
							{
								DisposeObject(matrix);
							}
						}
						FillPathShape(graphics, brush, path);
						// The return still runs every enclosing finally block, so the format,
						// brush and path are disposed after the fill.
						return;
					}
					finally
					{
						if (format != null)
						{
							DisposeObject(format);
						}
					}
				}
				finally
				{
					if (brush != null)
					{
						DisposeObject(brush);
					}
				}
			}
			finally
			{
				if (path != null)
				{
					DisposeObject(path);
				}
			}
		}

		/// <summary>
		/// Returns GenericSansSerif when the FontFamily constructor throws, for example because the
		/// named family is not available. The static constructor therefore always gets a family.
		/// </summary>
		private static FontFamily LoadIconFontFamily()
		{
			try
			{
				return new FontFamily((string)LoadString(138966));
			}
			catch
			{
				return (FontFamily)GetDefaultFontFamily();
			}
		}

		/// <summary>
		/// Draws a plus sign of two strokes, each 2 × radius long, crossing at (x, y).
		/// </summary>
		private static void DrawCross(object graphics, object pen, float x, float y, float radius)
		{
			DrawLineSegment(graphics, pen, x - radius, y, x + radius, y);
			DrawLineSegment(graphics, pen, x, y - radius, x, y + radius);
		}

		internal static void EnsureInitialized()
		{
			Bootstrapper.Initialize();
		}

		/// <summary>
		/// The cast to CheckToggleButton is needed because SetStyle is protected and can only be
		/// reached from inside the class.
		/// </summary>
		internal static void SetControlStyle(object control, ControlStyles styles, bool value)
		{
			((CheckToggleButton)control).SetStyle(styles, value);
		}

		internal static void SetFlatStyle(object control, FlatStyle style)
		{
			((ButtonBase)control).FlatStyle = style;
		}

		internal static void SetUseVisualStyleBackColor(object control, bool value)
		{
			((ButtonBase)control).UseVisualStyleBackColor = value;
		}

		internal static void SetBackColor(object control, System.Drawing.Color color)
		{
			((Control)control).BackColor = color;
		}

		internal static void SetForeColor(object control, System.Drawing.Color color)
		{
			((Control)control).ForeColor = color;
		}

		internal static object GetDefaultFont()
		{
			return AppFonts.CreateRegularFont();
		}

		internal static void SetFont(object control, object font)
		{
			((Control)control).Font = (System.Drawing.Font)font;
		}

		internal static void SetMargin(object control, System.Windows.Forms.Padding margin)
		{
			((Control)control).Margin = margin;
		}

		internal static object GetHandCursor()
		{
			return System.Windows.Forms.Cursors.Hand;
		}

		internal static void SetCursor(object control, object cursor)
		{
			((Control)control).Cursor = (System.Windows.Forms.Cursor)cursor;
		}

		internal static void SetTabStop(object control, bool value)
		{
			((Control)control).TabStop = value;
		}

		internal static void SetHeight(object control, int height)
		{
			((Control)control).Height = height;
		}

		internal static object GetText(object control)
		{
			return ((Control)control).Text;
		}

		internal static object GetFont(object control)
		{
			return ((Control)control).Font;
		}

		/// <summary>
		/// Measures with TextRenderer (GDI), while OnPaint draws with Graphics.DrawString (GDI+).
		/// The result only feeds GetPreferredWidth.
		/// </summary>
		internal static Size MeasureText(object text, object font)
		{
			return TextRenderer.MeasureText((string)text, (System.Drawing.Font)font);
		}

		internal static int MaxOf(int first, int second)
		{
			return Math.Max(first, second);
		}

		internal static void InvalidateControl(object control)
		{
			((Control)control).Invalidate();
		}

		internal static object GetPaintGraphics(object args)
		{
			return ((PaintEventArgs)args).Graphics;
		}

		internal static void SetSmoothingMode(object graphics, System.Drawing.Drawing2D.SmoothingMode mode)
		{
			((System.Drawing.Graphics)graphics).SmoothingMode = mode;
		}

		internal static System.Drawing.Color MakeColor(int red, int green, int blue)
		{
			return System.Drawing.Color.FromArgb(red, green, blue);
		}

		internal static Rectangle GetClientRectangle(object control)
		{
			return ((Control)control).ClientRectangle;
		}

		internal static void FillRect(object graphics, object brush, Rectangle rect)
		{
			((System.Drawing.Graphics)graphics).FillRectangle((System.Drawing.Brush)brush, rect);
		}

		internal static System.Drawing.Size GetClientSize(object control)
		{
			return ((Control)control).ClientSize;
		}

		internal static void DrawRect(object graphics, object pen, int x, int y, int width, int height)
		{
			((System.Drawing.Graphics)graphics).DrawRectangle((Pen)pen, x, y, width, height);
		}

		/// <summary>
		/// Throws InvalidCastException if the value does not implement IDisposable; callers pass
		/// only GDI+ objects here.
		/// </summary>
		internal static void DisposeObject(object value)
		{
			((IDisposable)value).Dispose();
		}

		internal static void SetAlignment(object format, StringAlignment alignment)
		{
			((StringFormat)format).Alignment = alignment;
		}

		internal static void SetLineAlignment(object format, StringAlignment alignment)
		{
			((StringFormat)format).LineAlignment = alignment;
		}

		internal static void SetTrimming(object format, StringTrimming trimming)
		{
			((StringFormat)format).Trimming = trimming;
		}

		internal static void SetFormatFlags(object format, StringFormatFlags flags)
		{
			((StringFormat)format).FormatFlags = flags;
		}

		/// <summary>
		/// Relies on the implicit Rectangle to RectangleF conversion; the integer edges carry over
		/// unchanged.
		/// </summary>
		internal static System.Drawing.RectangleF ToRectangleF(Rectangle rect)
		{
			return rect;
		}

		internal static void DrawText(object graphics, object text, object font, object brush, System.Drawing.RectangleF layout, object format)
		{
			((System.Drawing.Graphics)graphics).DrawString((string)text, (System.Drawing.Font)font, (System.Drawing.Brush)brush, layout, (StringFormat)format);
		}

		internal static void SetStartCap(object pen, System.Drawing.Drawing2D.LineCap cap)
		{
			((Pen)pen).StartCap = cap;
		}

		internal static void SetEndCap(object pen, System.Drawing.Drawing2D.LineCap cap)
		{
			((Pen)pen).EndCap = cap;
		}

		internal static void DrawLineSegment(object graphics, object pen, float x1, float y1, float x2, float y2)
		{
			((System.Drawing.Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
		}

		internal static void DrawCrossAt(object graphics, object pen, float x, float y, float radius)
		{
			DrawCross(graphics, pen, x, y, radius);
		}

		internal static void FillEllipseShape(object graphics, object brush, System.Drawing.RectangleF rect)
		{
			((System.Drawing.Graphics)graphics).FillEllipse((System.Drawing.Brush)brush, rect);
		}

		internal static void DrawEllipseShape(object graphics, object pen, System.Drawing.RectangleF rect)
		{
			((System.Drawing.Graphics)graphics).DrawEllipse((Pen)pen, rect);
		}

		/// <summary>
		/// The caller clones this value before changing its alignment.
		/// </summary>
		internal static object GetGenericTypographic()
		{
			return StringFormat.GenericTypographic;
		}

		internal static object CloneFormat(object format)
		{
			return ((StringFormat)format).Clone();
		}

		internal static object LoadString(int id)
		{
			return ResourceStrings.GetString(id);
		}

		/// <summary>
		/// The style is the integer form of FontStyle, and the emSize is in world units, not
		/// points.
		/// </summary>
		internal static void AddStringToPath(object path, object text, object family, int style, float emSize, Point origin, object format)
		{
			((System.Drawing.Drawing2D.GraphicsPath)path).AddString((string)text, (System.Drawing.FontFamily)family, style, emSize, origin, (StringFormat)format);
		}

		internal static System.Drawing.RectangleF GetPathBounds(object path)
		{
			return ((System.Drawing.Drawing2D.GraphicsPath)path).GetBounds();
		}

		/// <summary>
		/// Translate prepends to the matrix by default, but the matrix is new, so the result is the
		/// plain offset.
		/// </summary>
		internal static void TranslateMatrix(object matrix, float offsetX, float offsetY)
		{
			((System.Drawing.Drawing2D.Matrix)matrix).Translate(offsetX, offsetY);
		}

		internal static void TransformPath(object path, object matrix)
		{
			((GraphicsPath)path).Transform((System.Drawing.Drawing2D.Matrix)matrix);
		}

		internal static void FillPathShape(object graphics, object brush, object path)
		{
			((System.Drawing.Graphics)graphics).FillPath((System.Drawing.Brush)brush, (GraphicsPath)path);
		}

		internal static object GetDefaultFontFamily()
		{
			return FontFamily.GenericSansSerif;
		}

		internal static object GetFontFamilyValue()
		{
			return CheckToggleButton.LoadIconFontFamily();
		}

		/// <summary>
		/// Runs once before any instance member or static field is used, so iconFontFamily is ready
		/// before the first DrawTextGlyph. Initialization runs here and again in each instance
		/// constructor.
		/// </summary>
		static CheckToggleButton()
		{
			EnsureInitialized();
			iconFontFamily = GetFontFamilyValue();
		}

		internal static void PrepareControl(object control)
		{
			Diagnostics2.Bootstrapper.agzk();
		}
	}
}
