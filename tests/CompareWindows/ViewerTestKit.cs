using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Tests.CompareWindows
{
    /// <summary>Bitmaps, events and private state of the viewer windows for the compare-window tests.</summary>
    internal static class ViewerTestKit
    {
        /// <summary>A bitmap whose pixel (x, y) encodes its own coordinates, so a pixel read tells where it came from.</summary>
        public static Bitmap Gradient(int width, int height, int tint = 0)
        {
            Bitmap bitmap = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(x * 255 / width, y * 255 / height, tint));
            return bitmap;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)FindField(target.GetType(), name).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            FindField(target.GetType(), name).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return method.Invoke(target, args);
        }

        /// <summary>Raises a control's event the way Windows Forms does, through its protected On... method.</summary>
        public static void Raise(Control control, string onMethod, EventArgs args)
        {
            MethodInfo method = typeof(Control).GetMethod(onMethod, BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(control, new object[] { args });
        }

        /// <summary>Raises a toolbar item's mouse event through its protected On... method.</summary>
        public static void RaiseItem(ToolStripItem item, string onMethod, EventArgs args)
        {
            MethodInfo method = typeof(ToolStripItem).GetMethod(onMethod, BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(item, new object[] { args });
        }

        /// <summary>The colour a control paints at its centre.</summary>
        public static Color PaintedCentre(Control control)
        {
            using (Bitmap shot = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(shot, new Rectangle(Point.Empty, control.Size));
                return shot.GetPixel(control.Width / 2, control.Height / 2);
            }
        }

        public static Bitmap Solid(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// With red on the left and blue on the right: holding the button, or Enter from the
        /// keyboard, shows the right side on the left until it comes up.
        /// </summary>
        public static void AssertHoldingShowsTheRightOnTheLeft(Form viewer, Control left, ToolStripItem button)
        {
            Xunit.Assert.Equal(Color.Red.ToArgb(), PaintedCentre(left).ToArgb());
            RaiseItem(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
            Xunit.Assert.Equal(Color.Blue.ToArgb(), PaintedCentre(left).ToArgb());
            RaiseItem(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
            Xunit.Assert.Equal(Color.Red.ToArgb(), PaintedCentre(left).ToArgb());
            Press(viewer, Keys.Return);
            Xunit.Assert.Equal(Color.Blue.ToArgb(), PaintedCentre(left).ToArgb());
            Raise(viewer, "OnKeyUp", new KeyEventArgs(Keys.Return));
            Xunit.Assert.Equal(Color.Red.ToArgb(), PaintedCentre(left).ToArgb());
        }

        public static void Press(Form form, Keys key)
        {
            MethodInfo method = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(form, new object[] { new KeyEventArgs(key) });
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }
    }
}
