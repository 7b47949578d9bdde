/*
 * Paints WinForms tool strips, buttons, drop-down and split buttons, menu items, item text and
 * item images with colors read from the ColorScheme in the colors field, layered over
 * ToolStripProfessionalRenderer. Each override reads its event args through small static helpers
 * that cast object parameters to concrete WinForms or GDI+ types, so a wrong argument type throws
 * InvalidCastException inside a helper. Backgrounds pick one scheme color by item state (pressed
 * or checked, then selected, then idle) and fill the item's local rectangle, while images are
 * tinted with a scheme color. SetColors must be called before painting, because a null scheme
 * makes the color helpers throw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Theming;

namespace Items
{
	public partial class ContextBinding : ToolStripProfessionalRenderer
	{
		/// <summary>
		/// When false, OnRenderItemImage passes ordinary items to the base renderer untinted; the
		/// special item type matched there is tinted either way.
		/// </summary>
		private bool useCustomColors;

		/// <summary>
		/// Read fresh on every paint call, so a scheme assigned through SetColors applies from the
		/// next repaint.
		/// </summary>
		private ColorScheme colors;

		public bool UseCustomColors()
		{
			return this.useCustomColors;
		}

		public void SetUseCustomColors(bool value)
		{
			this.useCustomColors = value;
		}

		public ColorScheme Colors()
		{
			return this.colors;
		}

		public void SetColors(ColorScheme value)
		{
			this.colors = value;
		}

		/// <summary>
		/// colorTable goes to the base renderer, which handles every drawing step these overrides
		/// delegate to base.
		/// </summary>
		public ContextBinding(ProfessionalColorTable colorTable, bool useCustomColors = true) : base(colorTable)
		{
			InitializeRenderer();
			// On by default; the caller's choice is applied on the next line.
			this.useCustomColors = true;
			this.SetUseCustomColors(useCustomColors);
		}

		/// <summary>
		/// The body is empty, so the grip and border overrides that route here draw nothing.
		/// </summary>
		private void RenderStripEdge(Graphics graphics, Rectangle bounds)
		{
		}

		/// <summary>
		/// Base is not called, which replaces the professional renderer's grip with the strip-wide,
		/// 7-pixel-high call below.
		/// </summary>
		protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
		{
			this.RenderStripEdge((Graphics)GetRenderGraphics(e), new Rectangle(0, 0, GetControlWidth(GetToolStrip(e)), 7));
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			this.RenderStripEdge((Graphics)GetRenderGraphics(e), new Rectangle(0, 0, GetControlWidth(GetToolStrip(e)), 7));
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// BackColor is assigned before the base renderer runs, using the scheme's
			// GetControlColor() result.
			SetToolStripBackColor(GetToolStrip(e), GetPrimaryColor(this.Colors()));
			base.OnRenderToolStripBackground(e);
		}

		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			Graphics graphics = (Graphics)GetItemGraphics(e);
			// Item graphics are item-local, so the rectangle starts at the origin; a 23x22 button
			// gives (0,0,23,22).
			Rectangle rectangle = new Rectangle(Point.Empty, GetItemSize(GetItem(e)));
			Color color = GetPrimaryColor(this.Colors());
			Color color2 = GetPrimaryColor(this.Colors());
			Pen pen = new Pen(GetPrimaryColor(this.Colors()));
			ToolStripButton toolStripButton = GetItem(e) as ToolStripButton;
			// Pressed or checked wins over selected; an idle button keeps the GetControlColor()
			// value. Both stops always match, so the gradient paints a solid fill.
			if (IsItemPressed(toolStripButton) || IsButtonChecked(toolStripButton))
			{
				color = GetControlColor(this.Colors());
				color2 = GetControlColor(this.Colors());
			}
			else if (IsItemSelected(toolStripButton))
			{
				color = GetAltColor(this.Colors());
				color2 = GetAltColor(this.Colors());
			}
			// The brush is disposed in finally even if the fill throws; the pen is created
			// separately and is not.
			Brush brush = new LinearGradientBrush(rectangle, color, color2, LinearGradientMode.Vertical);
			try
			{
				FillRectangleWithBrush(graphics, brush, rectangle);
			}
			finally
			{
				if (brush != null)
				{
					DisposeResource(brush);
				}
			}
			DrawPenRectangle(GetItemGraphics(e), pen, rectangle);
			DrawPenLine(graphics, pen, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Y);
			DrawPenLine(graphics, pen, rectangle.X, rectangle.Y, rectangle.X, rectangle.Height - 1);
			// Bounds are in owner coordinates, so Bottom + 1 is the first row below this button.
			// For the 23x22 example the bottom edge runs from (0,21) to (22,21) and is drawn only
			// when no ToolStripButton sits directly underneath.
			if (!(GetToolStripItemAt(GetItemOwner(toolStripButton), GetItemBounds(toolStripButton).X, GetItemBounds(toolStripButton).Bottom + 1) is ToolStripButton))
			{
				DrawPenLine(graphics, pen, rectangle.X, rectangle.Height - 1, rectangle.X + rectangle.Width - 1, rectangle.Height - 1);
			}
		}

		/// <summary>
		/// Uses the same color choice as buttons but has no checked state and draws no outline.
		/// </summary>
		protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
		{
			Rectangle rectangle = new Rectangle(Point.Empty, GetItemSize(GetItem(e)));
			Color color = GetPrimaryColor(this.Colors());
			Color color2 = GetPrimaryColor(this.Colors());
			if (IsItemPressed(GetItem(e)))
			{
				color = GetControlColor(this.Colors());
				color2 = GetControlColor(this.Colors());
			}
			else if (IsItemSelected(GetItem(e)))
			{
				color = GetAltColor(this.Colors());
				color2 = GetAltColor(this.Colors());
			}
			Brush brush = new LinearGradientBrush(rectangle, color, color2, LinearGradientMode.Vertical);
			try
			{
				FillRectangleWithBrush(GetItemGraphics(e), brush, rectangle);
			}
			finally
			{
				if (brush != null)
				{
					DisposeResource(brush);
				}
			}
		}

		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
		{
			Rectangle rectangle = new Rectangle(Point.Empty, GetItemSize(GetItem(e)));
			Color color = GetPrimaryColor(this.Colors());
			Color color2 = GetPrimaryColor(this.Colors());
			if (IsItemPressed(GetItem(e)))
			{
				color = GetControlColor(this.Colors());
				color2 = GetControlColor(this.Colors());
			}
			else if (IsItemSelected(GetItem(e)))
			{
				color = GetAltColor(this.Colors());
				color2 = GetAltColor(this.Colors());
			}
			Brush brush = new LinearGradientBrush(rectangle, color, color2, LinearGradientMode.Vertical);
			try
			{
				FillRectangleWithBrush(GetItemGraphics(e), brush, rectangle);
			}
			finally
			{
				if (brush != null)
				{
					DisposeResource(brush);
				}
			}
			// Draws a down-pointing chevron near the right edge. For a 32x22 item: left (22,9),
			// right (30,9), tip (26,13), each stroked 2 pixels wide toward the tip.
			int margin = 2;
			Size size = new Size(8, 4);
			Pen pen = new Pen(GetBorderColor(this.Colors()), 2f);
			Point left = new Point(rectangle.Width - (size.Width + margin), rectangle.Height / 2 - size.Height / 2);
			Point right = new Point(rectangle.Width - margin, rectangle.Height / 2 - size.Height / 2);
			Point tip = new Point(rectangle.Width - (size.Width / 2 + margin), rectangle.Height / 2 + size.Height / 2);
			DrawPenLinePoints(GetItemGraphics(e), pen, left, tip);
			DrawPenLinePoints(GetItemGraphics(e), pen, right, tip);
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			// Enabled items use the scheme's GetControlTextColor(), disabled ones
			// GetGrayTextColor(); the color is set before base draws the text.
			if (IsItemEnabled(GetItem(e)))
			{
				SetTextColor(e, GetHighlightColor(this.Colors()));
			}
			else
			{
				SetTextColor(e, GetBorderColor(this.Colors()));
			}
			base.OnRenderItemText(e);
		}

		protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
		{
			// Delegates unchanged, so generic items get the professional renderer's background.
			base.OnRenderItemBackground(e);
		}

		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			Graphics graphics = (Graphics)GetItemGraphics(e);
			Rectangle rectangle = new Rectangle(Point.Empty, GetItemSize(GetItem(e)));
			Color color = GetPrimaryColor(this.Colors());
			Color color2 = GetPrimaryColor(this.Colors());
			// Records whether a state color was chosen; idle menu items paint nothing here and
			// base is never called for them.
			bool flag = false;
			ToolStripItem toolStripItem = (ToolStripItem)GetItem(e);
			if (IsItemPressed(toolStripItem))
			{
				color = GetControlColor(this.Colors());
				color2 = GetControlColor(this.Colors());
				flag = true;
			}
			else if (IsItemSelected(toolStripItem))
			{
				color = GetAltColor(this.Colors());
				color2 = GetAltColor(this.Colors());
				flag = true;
			}
			if (!flag)
			{
				return;
			}
			Brush brush = new LinearGradientBrush(rectangle, color, color2, LinearGradientMode.Vertical);
			try
			{
				FillRectangleWithBrush(graphics, brush, rectangle);
			}
			finally
			{
				if (brush != null)
				{
					DisposeResource(brush);
				}
			}
		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			// Items whose runtime type full name equals the string loaded for id 8496 are always
			// tinted, ignoring UseCustomColors: ControlText when enabled, ControlLightAlt when
			// disabled.
			if (AreStringsEqual(GetItem(e).GetType().FullName, LoadStringById(8496)))
			{
				Image image = (Image)GetItemImage(e);
				Color color = IsItemEnabled(GetItem(e)) ? GetHighlightColor(this.Colors()) : GetPressedColor(this.Colors());
				Image image2 = (Image)TintImage(image, color);
				try
				{
					SetInterpolationMode(GetItemGraphics(e), InterpolationMode.HighQualityBilinear);
					// This branch uses AssumeLinear compositing where the general branch below
					// uses HighQuality; these settings stay on the shared Graphics after drawing.
					SetCompositingQuality(GetItemGraphics(e), CompositingQuality.AssumeLinear);
					SetSmoothingMode(GetItemGraphics(e), SmoothingMode.HighQuality);
					DrawItemImage(GetItemGraphics(e), image2, GetImageRectangle(e));
				}
				finally
				{
					// The tinted result is disposed after drawing, so it is treated as owned here;
					// the item's own image is left alone.
					if (image2 != null)
					{
						DisposeResource(image2);
					}
				}
				return;
			}
			// Without custom colors, or with no image to tint, the professional renderer draws the
			// image as usual.
			if (!this.UseCustomColors() || GetItemImage(e) == null)
			{
				base.OnRenderItemImage(e);
				return;
			}
			Image image3 = (Image)GetItemImage(e);
			// Ordinary enabled images take the scheme's GetGrayTextColor(), disabled ones
			// GetControlLightAltColor().
			Color color2 = IsItemEnabled(GetItem(e)) ? GetBorderColor(this.Colors()) : GetPressedColor(this.Colors());
			Image image4 = (Image)TintImage(image3, color2);
			try
			{
				SetInterpolationMode(GetItemGraphics(e), InterpolationMode.HighQualityBilinear);
				SetCompositingQuality(GetItemGraphics(e), CompositingQuality.HighQuality);
				SetSmoothingMode(GetItemGraphics(e), SmoothingMode.HighQuality);
				DrawItemImage(GetItemGraphics(e), image4, GetImageRectangle(e));
			}
			finally
			{
				if (image4 != null)
				{
					DisposeResource(image4);
				}
			}
		}

		/// <summary>
		/// Called at the start of the constructor, before either field is set.
		/// </summary>
		internal static void InitializeRenderer()
		{
			Diagnostics2.Bootstrapper.agzk();
		}

		internal static object GetRenderGraphics(object e)
		{
			return ((ToolStripRenderEventArgs)e).Graphics;
		}

		internal static object GetToolStrip(object e)
		{
			return ((ToolStripRenderEventArgs)e).ToolStrip;
		}

		internal static int GetControlWidth(object e)
		{
			return ((Control)e).Width;
		}

		/// <summary>
		/// Returns the scheme's GetControlColor() method result, which differs from the
		/// GetControlColor helper below that reads the Control property.
		/// </summary>
		internal static Color GetPrimaryColor(object e)
		{
			return ((ColorScheme)e).GetControlColor();
		}

		internal static void SetToolStripBackColor(object e, Color h)
		{
			((ToolStrip)e).BackColor = h;
		}

		internal static object GetItemGraphics(object e)
		{
			return ((ToolStripItemRenderEventArgs)e).Graphics;
		}

		internal static object GetItem(object e)
		{
			return ((ToolStripItemRenderEventArgs)e).Item;
		}

		internal static Size GetItemSize(object e)
		{
			return ((ToolStripItem)e).Size;
		}

		internal static bool IsItemPressed(object e)
		{
			return ((ToolStripItem)e).Pressed;
		}

		internal static bool IsButtonChecked(object e)
		{
			return ((ToolStripButton)e).Checked;
		}

		internal static Color GetControlColor(object e)
		{
			return ((ColorScheme)e).Control;
		}

		internal static bool IsItemSelected(object e)
		{
			return ((ToolStripItem)e).Selected;
		}

		/// <summary>
		/// Maps to the scheme's GetThemeAccentColor(), the fill used for selected items.
		/// </summary>
		internal static Color GetAltColor(object e)
		{
			return ((ColorScheme)e).GetThemeAccentColor();
		}

		internal static void FillRectangleWithBrush(object e, object h, Rectangle i)
		{
			((Graphics)e).FillRectangle((Brush)h, i);
		}

		internal static void DisposeResource(object e)
		{
			((IDisposable)e).Dispose();
		}

		internal static void DrawPenRectangle(object e, object h, Rectangle i)
		{
			((Graphics)e).DrawRectangle((Pen)h, i);
		}

		internal static void DrawPenLine(object e, object h, int i, int j, int o, int x)
		{
			((Graphics)e).DrawLine((Pen)h, i, j, o, x);
		}

		internal static object GetItemOwner(object e)
		{
			return ((ToolStripItem)e).Owner;
		}

		internal static Rectangle GetItemBounds(object e)
		{
			return ((ToolStripItem)e).Bounds;
		}

		internal static object GetToolStripItemAt(object e, int h, int i)
		{
			// ToolStrip.GetItemAt returns null when no item covers the point; null is not a
			// ToolStripButton, so the bottom edge is drawn in that case.
			return ((ToolStrip)e).GetItemAt(h, i);
		}

		/// <summary>
		/// Maps to GetGrayTextColor(), used for disabled text, the split arrow and ordinary image
		/// tints.
		/// </summary>
		internal static Color GetBorderColor(object e)
		{
			return ((ColorScheme)e).GetGrayTextColor();
		}

		internal static void DrawPenLinePoints(object e, object h, Point i, Point j)
		{
			((Graphics)e).DrawLine((Pen)h, i, j);
		}

		internal static bool IsItemEnabled(object e)
		{
			return ((ToolStripItem)e).Enabled;
		}

		internal static Color GetHighlightColor(object e)
		{
			return ((ColorScheme)e).GetControlTextColor();
		}

		internal static void SetTextColor(object e, Color h)
		{
			((ToolStripItemTextRenderEventArgs)e).TextColor = h;
		}

		internal static object LoadStringById(int e)
		{
			return Resources2.ResourceStrings.agwv(e);
		}

		internal static bool AreStringsEqual(object e, object h)
		{
			// Both arguments are cast to string, so a non-string throws; string equality is
			// ordinal by value and two nulls compare equal.
			return (string)e == (string)h;
		}

		internal static object GetItemImage(object e)
		{
			return ((ToolStripItemImageRenderEventArgs)e).Image;
		}

		/// <summary>
		/// Maps to GetControlLightAltColor(), the tint for disabled item images.
		/// </summary>
		internal static Color GetPressedColor(object e)
		{
			return ((ColorScheme)e).GetControlLightAltColor();
		}

		internal static object TintImage(object e, Color h)
		{
			return t.PanelHost.TintImage(e, h);
		}

		internal static void SetInterpolationMode(object e, InterpolationMode h)
		{
			((Graphics)e).InterpolationMode = h;
		}

		internal static void SetCompositingQuality(object e, CompositingQuality h)
		{
			((Graphics)e).CompositingQuality = h;
		}

		internal static void SetSmoothingMode(object e, SmoothingMode h)
		{
			((Graphics)e).SmoothingMode = h;
		}

		/// <summary>
		/// The image rectangle comes from the event args, so tinted images land where the base
		/// renderer would draw the original.
		/// </summary>
		internal static Rectangle GetImageRectangle(object e)
		{
			return ((ToolStripItemImageRenderEventArgs)e).ImageRectangle;
		}

		internal static void DrawItemImage(object e, object h, Rectangle i)
		{
			((Graphics)e).DrawImage((Image)h, i);
		}
	}
}
