/*
 * Keeps the main window's native frame in step with its state: the window region, the corner
 * preference, the border style and the DWM caption, border and text colors. A border-style change
 * flows through UpdateLayoutState, UpdateWindowRegion and ApplyWindowHandle, and cached fields
 * stop repeated native calls for the same handle. The same partial class also subscribes dock
 * contents and hosts as they appear, sizes floating panes for known content types, and relayouts
 * the host when the dock layout changes.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Docking.Views;
using App.Docking2;
using ImageViewer3;

namespace App.Docking4
{
	/// <summary>주메인화면</summary>
	public partial class MainForm : Form, Hosting.IImageHost
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateWindowRegion()
		{
			if (!IsHandleCreated || Disposing)
			{
				return;
			}
			// While retryCount is positive or IsReady() holds, nothing is applied; isDirty2
			// records that the region still needs work.
			if (retryCount > 0 || IsReady())
			{
				isDirty2 = true;
				return;
			}
			// While hasPendingLayout stays true, every call defers here, even after the counters
			// drop to zero.
			if (deferCount > 0 || nestedSuspendCount > 0 || hasPendingLayout)
			{
				hasPendingLayout = true;
				return;
			}
			bool rounded = false;
			// Rounding is chosen only for a borderless, normal, non-resizable window that does not
			// cover the screen and has a positive size. A 0-by-N size falls back to value 1.
			if (FormBorderStyle == FormBorderStyle.None && WindowState == FormWindowState.Normal && !allowResize && !IsCoveringScreen())
			{
				Size size = Size;
				rounded = size.Width > 0 && size.Height > 0;
			}
			if (Region != null)
			{
				// The region is detached from the form before it is disposed, so the form never
				// holds a disposed Region.
				Region region = Region;
				Region = null;
				region.Dispose();
			}
			ApplyWindowHandle(rounded ? 2 : 1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBorderStyle(FormBorderStyle formBorderStyle)
		{
			this.ApplyBorderStyle(formBorderStyle, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyBorderStyle(FormBorderStyle formBorderStyle, bool invalidate)
		{
			// With an unchanged style, layout and region are still refreshed, but the message
			// pair, the SetWindowPos call and the invalidate argument are all skipped.
			if (FormBorderStyle == formBorderStyle)
			{
				UpdateLayoutState();
				UpdateWindowRegion();
				return;
			}
			bool redrawSuspended = IsHandleCreated;
			if (redrawSuspended)
			{
				SendMessage(Handle, 11, 0, 0);
			}
			try
			{
				// The style is assigned before UpdateWindowRegion, because that method reads
				// FormBorderStyle to decide on rounding.
				FormBorderStyle = formBorderStyle;
				UpdateLayoutState();
				UpdateWindowRegion();
				if (IsHandleCreated)
				{
					SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, 567u);
				}
			}
			finally
			{
				// The handle is checked again, so the closing message with 1 only goes to a window
				// that still has a handle.
				if (redrawSuspended && IsHandleCreated)
				{
					SendMessage(Handle, 11, 1, 0);
				}
			}
			if (invalidate)
			{
				Invalidate(true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshNativeFrame(IntPtr intPtr)
		{
			this.RefreshNativeFrameCore(intPtr, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshNativeFrameCore(IntPtr intPtr, bool force)
		{
			if (intPtr == IntPtr.Zero)
			{
				return;
			}
			// handleSet makes each handle get styled once. force bypasses that cache.
			if (!force && this.handleSet.Contains(intPtr))
			{
				return;
			}
			UseImmersiveDarkMode(intPtr, true);
			SetDwmBool(intPtr, DwmAttribute.TransitionsForceDisabled, true);
			if (IsHandleCreated && intPtr == Handle)
			{
				// For the main form, a border color is written only when the read gives a negative
				// value. -2 is the fallback when the read fails.
				if (GetDwmInt(intPtr, DwmAttribute.BorderColor, -2) < 0)
				{
					SetDwmColor(intPtr, DwmAttribute.BorderColor, ActiveCaptionColor);
				}
			}
			else
			{
				SetDwmColor(intPtr, DwmAttribute.BorderColor, ActiveCaptionColor);
			}
			SetDwmColor(intPtr, DwmAttribute.CaptionColor, ActiveCaptionColor);
			SetDwmColor(intPtr, DwmAttribute.TextColor, Color.FromArgb(210, 210, 210));
			// The handle is recorded only after every write. The set helpers catch no exceptions,
			// so a throwing write leaves the handle unrecorded and it is tried again on the next
			// call.
			this.handleSet.Add(intPtr);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int ToColorRef(Color color)
		{
			// Red goes in the low byte and alpha is dropped. Example: (210,210,210) gives 210 +
			// 210*256 + 210*65536 = 13816530, and pure blue gives 16711680.
			return color.R | (color.G << 8) | (color.B << 16);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetNativeColor(DwmAttribute attr, Color color)
		{
			this.SetDwmColor(this.Handle, attr, color);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDwmColor(IntPtr intPtr, DwmAttribute attr, Color color)
		{
			int vAttrValue = ToColorRef(color);
			DwmSetWindowAttribute(intPtr, attr, ref vAttrValue, 4);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetDwmInt(IntPtr intPtr, DwmAttribute attr, int vAttrValue)
		{
			int value;
			// Without dwmapi (not Windows) the read fails like an unsupported attribute.
			try
			{
				// A negative result or a missing DLL or entry point returns the caller's fallback
				// instead of throwing.
				return DwmGetWindowAttributeInt(intPtr, attr, out value, 4) >= 0 ? value : vAttrValue;
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			return vAttrValue;
		}

		[DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
		private static extern int DwmGetWindowAttributeInt(IntPtr hwnd, DwmAttribute attr, out int pvAttribute, int cbAttribute);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDwmFlag(DwmAttribute attr, bool value)
		{
			this.SetDwmBool(this.Handle, attr, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDwmBool(IntPtr intPtr, DwmAttribute attr, bool value)
		{
			int vAttrValue = (value ? 1 : 0);
			DwmSetWindowAttribute(intPtr, attr, ref vAttrValue, 4);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyWindowHandle(int intCornerRadius)
		{
			if (!IsHandleCreated)
			{
				return;
			}
			IntPtr result = Handle;
			// The call is skipped when this handle already has the requested value, or when it was
			// marked by the rejection branch below.
			if (dragHandle == result && (isAttached || dragIndex == intCornerRadius))
			{
				return;
			}
			int vAttrValue = intCornerRadius;
			int hResult = DwmSetWindowAttribute(result, DwmAttribute.WindowCornerPreference, ref vAttrValue, 4);
			if (hResult >= 0)
			{
				dragIndex = intCornerRadius;
				dragHandle = result;
				isAttached = false;
				return;
			}
			// Other failures leave the cache untouched, so the next call tries again.
			if (hResult != -2147024809)
			{
				return;
			}
			// This result code marks the handle so that no later value is sent to it.
			dragIndex = -1;
			dragHandle = result;
			isAttached = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void EnsureFloatWindowFactory()
		{
			if (floatFactoryLoaded)
			{
				return;
			}
			// floatFactoryLoaded stays false when Theme is not a ThemeBase, so a later call can
			// still wrap the factory.
			ThemeBase theme = Theme as ThemeBase;
			if (theme == null)
			{
				return;
			}
			DockPanelExtender.IFloatWindowFactory factory = theme.Extender.FloatWindowFactory;
			// The current factory is passed to the new one, and the flag then stops it being
			// wrapped a second time.
			theme.Extender.FloatWindowFactory = new FloatWindowFactory(factory, this);
			floatFactoryLoaded = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryGetPreferredSize(DockPane dockPane, out Size size)
		{
			// size is Empty whenever false is returned, including when the pane is null or
			// auto-sizing is suppressed.
			size = Size.Empty;
			if (this.isAutoSizeSuppressed || dockPane == null)
			{
				return false;
			}
			DockContent content = dockPane.ActiveContent as DockContent;
			if (content is HistogramPanel)
			{
				size = new Size(250, 500);
				return true;
			}
			if (content is PreviewDockContent)
			{
				size = new Size(250, 250);
				return true;
			}
			if (content is DocumentPanel)
			{
				size = new Size(250, 700);
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Rectangle GetPreferredBounds(DockPane dockPane, Rectangle rectangle)
		{
			if (this.TryGetPreferredSize(dockPane, out var size))
			{
				// An empty rectangle is returned as is, even when a size is known.
				if (rectangle.IsEmpty)
				{
					return rectangle;
				}
				// The location is kept and only the size changes. Example: (100,80,400,300) with a
				// HistogramPanel active gives (100,80,250,500).
				return new Rectangle(rectangle.Location, size);
			}
			return rectangle;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyFloatPaneSize(FloatWindow floatWindow, DockPane dockPane)
		{
			if (floatWindow == null)
			{
				return;
			}
			if (!this.TryGetPreferredSize(dockPane, out var size))
			{
				return;
			}
			floatWindow.Size = size;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SubscribeContent(DockContent dockContent)
		{
			if (dockContent == null || dockContent.IsDisposed)
			{
				return;
			}
			// dockedContents guards against attaching the same handlers twice when both
			// RefreshContents and OnContentChanged see one content.
			if (this.dockedContents.Contains(dockContent))
			{
				return;
			}
			this.dockedContents.Add(dockContent);
			dockContent.Deactivate += new EventHandler(this.HandleContentDeactivated);
			dockContent.Disposed += new EventHandler(this.OnContentDisposed);
			this.RegisterDockContent(dockContent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshContents()
		{
			DockPanel panel = dockPanel as DockPanel;
			if (panel == null || panel.IsDisposed)
			{
				return;
			}
			foreach (IDockContent content in panel.Contents)
			{
				// Entries that are not DockContent become null, and SubscribeContent skips them.
				this.SubscribeContent(content as DockContent);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnContentChanged(object sender, DockContentEventArgs e)
		{
			this.SubscribeContent(e.Content as DockContent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLayoutChanged2(object sender, EventArgs e)
		{
			DockPanel panel = dockPanel as DockPanel;
			if (panel == null || panel.IsDisposed)
			{
				return;
			}
			// When content is active, the host is relayouted, and the lock check and guarded
			// layout are skipped.
			if (panel.ActiveContent != null)
			{
				this.DetachHost();
				return;
			}
			if (this.IsDockStateLocked())
			{
				return;
			}
			this.RunGuardedLayout();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AttachHostEvents()
		{
			Control control = this.FindPropertyControl("");
			if (control == null)
			{
				return;
			}
			// For the same control, only its state is reset again and no handlers are added.
			if (this.hostObject == (object)control)
			{
				CopyInstanceState(control);
				return;
			}
			Control previous = (Control)this.hostObject;
			// Handlers are removed from the previous host unless it is disposed. This way a resize
			// of either control cannot call HandleParentResize twice.
			if (previous != null && !previous.IsDisposed)
			{
				previous.SizeChanged -= new EventHandler(this.HandleParentResize);
				previous.LocationChanged -= new EventHandler(this.HandleParentResize);
				previous.VisibleChanged -= new EventHandler(this.HandleParentResize);
			}
			this.hostObject = control;
			CopyInstanceState(control);
			control.SizeChanged += new EventHandler(this.HandleParentResize);
			control.LocationChanged += new EventHandler(this.HandleParentResize);
			control.VisibleChanged += new EventHandler(this.HandleParentResize);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CopyInstanceState(object obj)
		{
			if (obj == null)
			{
				return;
			}
			// Each level of the hierarchy, from the runtime type down to object, is searched with
			// its own binding flags.
			for (Type type = obj.GetType(); type != null; type = type.BaseType)
			{
				PropertyInfo propertyInfo = type.GetProperty("", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (propertyInfo != null && propertyInfo.CanWrite)
				{
					propertyInfo.SetValue(obj, false, null);
				}
				FieldInfo flagField = type.GetField("", BindingFlags.Instance | BindingFlags.NonPublic);
				if (flagField != null)
				{
					flagField.SetValue(obj, false);
				}
				FieldInfo counterField = type.GetField("", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				// Only int fields that are neither const nor readonly are reset to 0. Static ones
				// are set through a null target.
				if (counterField != null && counterField.FieldType == typeof(int) && !counterField.IsLiteral && !counterField.IsInitOnly)
				{
					counterField.SetValue(counterField.IsStatic ? null : obj, 0);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DetachHost()
		{
			// AttachHostEvents runs first, so hostObject names the current host before it is laid
			// out.
			this.AttachHostEvents();
			DockPanel panel = dockPanel as DockPanel;
			if (panel == null || panel.IsDisposed)
			{
				return;
			}
			// The panel is laid out before the host, so the host measures against the panel's
			// updated bounds.
			panel.PerformLayout();
			Control control = (Control)this.hostObject;
			if (control == null || control.IsDisposed)
			{
				return;
			}
			CopyInstanceState(control);
			control.PerformLayout();
			control.Invalidate(true);
			// Update paints right away, but only when the control is visible.
			if (control.Visible)
			{
				control.Update();
			}
		}
	}
}
