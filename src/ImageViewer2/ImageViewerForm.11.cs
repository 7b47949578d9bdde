using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Common;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageViewer2
{
    public partial class ImageViewerForm : Form {
		
		/// <summary>
		/// Returns null for a control with no parent.
		/// </summary>
		internal static object ReadParentControl(object control) => ((Control)control).Parent;
		
		internal static int ReadControlHeight(object control) => ((Control)control).Height;
		
		internal static float MinSingle(float first, float second) => Math.Min(first, second);
		
		internal static bool CheckEntry(object owner, fu.DockState2 state) => global::Session.SessionGuard.ShowConfirmation(owner, state);
		
		internal static void RefreshControl(object control) => ((Control)control).Refresh();
		
		internal static void SetDialogTitle(object dialog, object title) => ((FileDialog)dialog).Title = ((string)title);
		
		internal static void SetDialogFilter(object dialog, object filter) => ((FileDialog)dialog).Filter = ((string)filter);
		
		internal static void SetOverwritePrompt(object dialog, bool value) => ((SaveFileDialog)dialog).OverwritePrompt = value;
		
		internal static DialogResult ShowDialogOf(object dialog) => ((CommonDialog)dialog).ShowDialog();
		
		internal static Rectangle GetClientBounds(object control) => ((Control)control).ClientRectangle;
		
		/// <summary>
		/// The client rectangle is in control coordinates; CopyFromScreen needs screen coordinates.
		/// </summary>
		internal static Rectangle ToScreenRectangle(object control, Rectangle rectangle) => ((Control)control).RectangleToScreen(rectangle);
		
		internal static object CreateGraphicsFromImage(object image) => Graphics.FromImage((Image)image);
		
		internal static Size GetImageSize(object image) => ((Image)image).Size;
		
		/// <summary>
		/// CopyFromScreen reads whatever is on screen at that spot, so any window overlapping the
		/// view ends up in the capture.
		/// </summary>
		internal static void CopyScreenPixels(object graphics, int sourceX, int sourceY, int destinationX, int destinationY, Size blockSize) => ((Graphics)graphics).CopyFromScreen(sourceX, sourceY, destinationX, destinationY, blockSize);
		
		internal static object GetDialogFileName(object dialog) => ((FileDialog)dialog).FileName;
		
		internal static object GetPngFormat() => ImageFormat.Png;

		/// <summary>
		/// Image.Save throws an ExternalException when GDI+ cannot write the file, for example to a
		/// locked or read-only path.
		/// </summary>
		internal static void SaveImageAs(object image, object fileName, object format) => ((Image)image).Save((string)fileName, (ImageFormat)format);
		
		internal static DialogResult ShowPromptDialog(object message) => MessageDialogs.ShowError(message);
		
		internal static void SetBorderStyle(object form, FormBorderStyle value) => ((Form)form).FormBorderStyle = value;
		
		internal static void SetWindowState(object form, FormWindowState value) => ((Form)form).WindowState = value;
		
		internal static void SetTopMost(object form, bool value) => ((Form)form).TopMost = value;
		
		internal static void ShowControl(object control) => ((Control)control).Show();
		
		internal static bool MatchesTarget(object first, object second) => IsSameTarget(first, second);
		
		internal static double LongToDouble(long value) => GetElapsedMillis(value);
		
		internal static double MinDouble(double first, double second) => Math.Min(first, second);
		
		internal static double CeilingValue(double value) => Math.Ceiling(value);
		
		internal static bool SignalEvent(object handle) => ((EventWaitHandle)handle).Set();
		
		internal static bool IsThreadAlive(object thread) => ((Thread)thread).IsAlive;
		
		/// <summary>
		/// A background thread does not keep the process alive after the last foreground thread
		/// ends.
		/// </summary>
		internal static void SetThreadBackground(object thread, bool value) => ((Thread)thread).IsBackground = value;
		
		internal static void SetThreadName(object thread, object name) => ((Thread)thread).Name = ((string)name);
		
		internal static void SetThreadPriority(object thread, ThreadPriority value) => ((Thread)thread).Priority = value;

		internal static void StartThread(object thread) => ((Thread)thread).Start();
		
		internal static bool ResetEventHandle(object handle) => ((EventWaitHandle)handle).Reset();
		
		internal static object CurrentThreadObject() => Thread.CurrentThread;
		
		/// <summary>
		/// Returns false if the thread is still running when the timeout runs out.
		/// </summary>
		internal static bool JoinThreadFor(object thread, int timeout) => ((Thread)thread).Join(timeout);
		
		internal static void SleepThread(int milliseconds) => Thread.Sleep(milliseconds);
		
		/// <summary>
		/// Returns false when no other thread was ready to run.
		/// </summary>
		internal static bool YieldThread() => Thread.Yield();
		
		/// <summary>
		/// Blocks with no timeout until the handle is signalled.
		/// </summary>
		internal static bool WaitOneHandle(object handle) => ((WaitHandle)handle).WaitOne();
		
		internal static void DisposeForm(object form, bool disposing) => ((ImageViewerForm)form).Dispose(disposing);
		
		internal static RuntimeTypeHandle ResolveTypeHandle(int token) => global::Reflection.TypeResolver.agzn(token);
		
		internal static Type TypeOfHandle(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle);
		
		internal static void BeginInitObject(object component) => ((System.ComponentModel.ISupportInitialize)component).BeginInit();
		
		internal static void SuspendControlLayout2(object control) => ((Control)control).SuspendLayout();
		
		internal static void SetControlLocation(object control, Point location) => ((Control)control).Location = location;
		
		internal static void SetPanelOrientation(object panel, Orientation value) => ((ToolStripPanel)panel).Orientation = value;
		
		internal static void SetPanelRowMargin(object panel, Padding value) => ((ToolStripPanel)panel).RowMargin = value;
		
		internal static void SetControlSize(object control, Size size) => ((Control)control).Size = size;
		
		internal static void SetRowCount(object panel, int count) => ((TableLayoutPanel)panel).RowCount = count;
		
		internal static object GetRowStyles(object panel) => ((TableLayoutPanel)panel).RowStyles;

		/// <summary>
		/// Returns the index of the added style.
		/// </summary>
		internal static int AddRowStyle(object styles, object style) => ((TableLayoutRowStyleCollection)styles).Add((RowStyle)style);

		internal static void SetTabIndex(object control, int index) => ((Control)control).TabIndex = index;

		internal static void SetSplitDock(object container, DockStyle value) => ((SplitContainer)container).Dock = value;

		internal static void SetSplitterFixed(object container, bool value) => ((SplitContainer)container).IsSplitterFixed = value;

		/// <summary>
		/// SplitterDistance throws ArgumentOutOfRangeException if the value does not fit the
		/// container's current size, so the size has to be set first.
		/// </summary>
		internal static void SetSplitterDistance(object container, int value) => ((SplitContainer)container).SplitterDistance = value;

		internal static void SetSplitterWidth(object container, int value) => ((SplitContainer)container).SplitterWidth = value;

		internal static void AddPaintHandler(object control, object handler) => ((Control)control).Paint += (PaintEventHandler)handler;

		internal static void SetDisplayStyle(object item, ToolStripItemDisplayStyle value) => ((ToolStripItem)item).DisplayStyle = value;

		/// <summary>
		/// Returns null when no resource has that name.
		/// </summary>
		internal static object GetResourceObject(object resources, object name) => ((System.Resources.ResourceManager)resources).GetObject((string)name);

		internal static void SetItemImage(object item, object image) => ((ToolStripItem)item).Image = (Image)image;

		internal static Color MagentaColor() => Color.Magenta;

		/// <summary>
		/// Pixels of this colour in the item image are drawn transparent.
		/// </summary>
		internal static void SetImageTransparentColor(object item, Color color) => ((ToolStripItem)item).ImageTransparentColor = color;

		internal static void SetItemName(object item, object name) => ((ToolStripItem)item).Name = (string)name;

		internal static void SetItemSize(object item, Size size) => ((ToolStripItem)item).Size = size;

		internal static void AddItemClickHandler(object item, object handler) => ((ToolStripItem)item).Click += (EventHandler)handler;

		internal static void AddItemMouseDownHandler(object item, object handler) => ((ToolStripItem)item).MouseDown += (MouseEventHandler)handler;

		internal static void AddItemMouseLeaveHandler(object item, object handler) => ((ToolStripItem)item).MouseLeave += (EventHandler)handler;

		internal static void AddItemMouseUpHandler(object item, object handler) => ((ToolStripItem)item).MouseUp += (MouseEventHandler)handler;

		internal static void SetAutoScaleDimensions(object control, SizeF value) => ((ContainerControl)control).AutoScaleDimensions = value;

		internal static void SetAutoScaleMode(object control, AutoScaleMode value) => ((ContainerControl)control).AutoScaleMode = value;

		internal static void SetClientSize(object form, Size size) => ((Form)form).ClientSize = size;

		internal static object GetControls2(object control) => ((Control)control).Controls;

		internal static void SetControlName2(object control, object name) => ((Control)control).Name = (string)name;

		internal static void AddKeyDownHandler(object control, object handler) => ((Control)control).KeyDown += (KeyEventHandler)handler;

		internal static void AddKeyUpHandler(object control, object handler) => ((Control)control).KeyUp += (KeyEventHandler)handler;

		internal static void EndInitObject(object component) => ((System.ComponentModel.ISupportInitialize)component).EndInit();

		/// <summary>
		/// Pass true to lay out at once the changes made while layout was suspended.
		/// </summary>
		internal static void ResumeControlLayout2(object control, bool performLayout) => ((Control)control).ResumeLayout(performLayout);

		/// <summary>
		/// Returns null when the variable is not set.
		/// </summary>
		internal static object GetEnvironmentValue(object name) => Environment.GetEnvironmentVariable((string)name);

		/// <summary>
		/// Two null strings compare as equal here.
		/// </summary>
		internal static bool EqualsWithComparison(object first, object second, StringComparison comparison) => String.Equals((string)first, (string)second, comparison);

		internal static void SetCapture(object control, bool value) => ((Control)control).Capture = value;

		sealed class ColorPanel : Panel {
			
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				public ColorPanel()
				{
					EnsureLoaded();
					// With Opaque set and both paint overrides empty, the panel neither erases nor
					// draws its area.
					SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
				}

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnPaintBackground(PaintEventArgs e) { }
				
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnPaint(PaintEventArgs e) { }

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static void EnsureLoaded() => Diagnostics2.Bootstrapper.agzk();

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static void SetControlStyle(object control, ControlStyles styles, bool value) => ((ColorPanel)control).SetStyle(styles, value);
		}

		/// <summary>
		/// Message filter that sends plain key presses to the owning form before they reach the
		/// focused control.
		/// </summary>
		sealed class HotkeyFilter : IMessageFilter {
				private const int WM_KEYDOWN = 0x0100;
				private const int WM_SYSKEYDOWN = 0x0104;

				readonly object owner;
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				public HotkeyFilter(ImageViewerForm e)
				{
					ReloadSettings();
					owner = e;
				}

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				public bool PreFilterMessage(ref Message e)
				{
					// The checks run in this order so the null and disposed tests come before any
					// other use of the owner; any rejection returns false and the message is
					// processed as usual.
					if (owner == null) { return false; }
					if (IsControlDisposed(owner)) { return false; }
					// Only the instance held in activeInstance handles keys, so a key press
					// reaches one viewer even when several are open.
					if (activeInstance != owner) { return false; }
					if (!IsControlVisible(owner)) { return false; }
					// WM_SYSKEYDOWN is accepted too because F10 arrives that way without Alt being
					// held.
					if (e.Msg != WM_KEYDOWN && e.Msg != WM_SYSKEYDOWN) { return false; }
					// Only keys pressed with no Ctrl, Shift or Alt are taken, which leaves
					// shortcut combinations to the normal menu and control handling.
					if (GetModifierKeys() != Keys.None) { return false; }
					// The virtual-key code is in the low word of WParam. For a WParam of
					// 0x00000025 this yields 0x25, which is Keys.Left.
					Keys key = (Keys)(ToIntValue(e.WParam) & 0xFFFF);
					// Keys aimed at a control that IsTextEditingControl accepts are left alone so
					// typing still works. For a window that is not a Windows Forms control,
					// FindControlByHandle returns null.
					if (IsOwnedControl(FindControlByHandle(e.HWnd))) { return false; }
					// A true result swallows the message, so the focused control never sees the
					// key.
					return ForwardKeyToOwner(owner, key);
				}

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static void ReloadSettings() => Diagnostics2.Bootstrapper.agzk();

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool IsControlDisposed(object e) => ((Control)e).IsDisposed;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool IsControlVisible(object e) => ((Control)e).Visible;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static Keys GetModifierKeys() => Control.ModifierKeys;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static int ToIntValue(IntPtr e) => (int)e;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static object FindControlByHandle(IntPtr e) => Control.FromHandle(e);

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool IsOwnedControl(object e) => IsTextEditingControl(e);

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool ForwardKeyToOwner(object e, Keys key) => ((ImageViewerForm)e).HandleCommandKey(key);
		}

		sealed partial class ButtonRenderer : ToolStripProfessionalRenderer {
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
				{
					if (e == null) { return; }
					if (GetToolStrip(e) == null) { return; }
					// Fills with the strip's own BackColor, so each toolbar shows one flat colour.
					SolidBrush brush = new SolidBrush(GetToolStripBackColor(GetToolStrip(e)));
					try
					{
						PaintRectangle(GetRenderGraphics(e), brush, GetAffectedBounds(e));
					}
					finally
					{
						// GDI brushes hold unmanaged handles; the finally block releases the brush
						// even if painting throws.
						if (brush != null) DisposeObject(brush);
					}
				}

				/// <summary>
				/// Left empty so no border line is drawn around the strip.
				/// </summary>
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) { }
		}
	}
}
