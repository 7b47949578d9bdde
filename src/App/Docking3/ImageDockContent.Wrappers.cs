/*
 * Gives the rest of ImageDockContent a set of static one-line helpers that take loosely typed
 * object arguments, cast each one to a concrete WinForms, GDI+, docking-library or application
 * type, and forward to a single member or library call. Because every cast is direct, a wrong type
 * throws InvalidCastException. Null passes the cast but then fails on the member access, except
 * where the called library accepts null. The helpers keep no state of their own. Alongside them
 * sit a panel that suppresses all painting and three nested classes whose shown parts hold only
 * public fields.
 */
using App.Diagnostics;
using App.Docking4;
using App.Docking5;
using DockingEvents;
using ImageFilters2;
using ImageViewer3;
using Playback;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3;

public partial class ImageDockContent : DockContent, IDockContentListImageProvider
{
    /// <summary>
    /// Uses the runtime identity hash, so objects that override Equals/GetHashCode still hash by
    /// reference; null gives 0.
    /// </summary>
    internal static int IdentityHash(object o) => RuntimeHelpers.GetHashCode(o);
    /// <summary>
    /// Counts distinct Bitmap references under the set's comparer; any argument that is not a
    /// HashSet&lt;Bitmap&gt; throws on the cast.
    /// </summary>
    internal static int BitmapSetCount(object o) => ((HashSet<Bitmap>)o).Count;
    /// <summary>
    /// Each call returns a new Process component; PrivateMemoryOf and WorkingSetOf read from it.
    /// </summary>
    internal static object CurrentProcess() => Process.GetCurrentProcess();
    /// <summary>
    /// Null and the empty string both return true; a non-string argument throws.
    /// </summary>
    internal static bool IsEmptyText(object o) => string.IsNullOrEmpty((string)o);
    /// <summary>
    /// Returns the text after the last directory separator, so a path ending in "\a.png" gives
    /// "a.png"; null returns null.
    /// </summary>
    internal static object FileNameOf(object s) => Path.GetFileName((string)s);
    /// <summary>
    /// Process caches its counters after the first read until Refresh is called, so reading one
    /// object from CurrentProcess twice repeats the same numbers.
    /// </summary>
    internal static long PrivateMemoryOf(object s) => ((Process)s).PrivateMemorySize64;
    internal static long WorkingSetOf(object s) => ((Process)s).WorkingSet64;
    /// <summary>
    /// Converts a point in the control's client coordinates to screen coordinates.
    /// </summary>
    internal static Point ControlPointToScreen(object s, Point p) => ((Control)s).PointToScreen(p);
    /// <summary>
    /// Passes all four arguments to FramePlayer.IsAtLastFrame unchanged and in the same order.
    /// </summary>
    internal static bool CheckBoolFlags(bool prev, bool cur, int interval, int tickCount) => FramePlayer.IsAtLastFrame(prev, cur, interval, tickCount);
    internal static void AttachDocument2(object form, object content) => ((MainForm)form).TraverseAndActivate((ImageDockContent)content);
    internal static object GetImageResource() => PixelScope.Properties.Resources.adrr();
    internal static void InvalidateRegion(object o, Rectangle r) => ((Control)o).Invalidate(r);
    internal static bool IsEnabledState() => LogWriter.GetIsEnabled();
    internal static int GetIntSetting() => LogWriter.NextSequence();
    /// <summary>
    /// The return types chain: the long from here fits ConvertToScale, and its double fits
    /// ConvertFromScale.
    /// </summary>
    internal static long GetLongSetting() => LogWriter.StartStopwatchTicks();
    /// <summary>
    /// Delta is signed; one standard wheel notch is 120 and is negative when rolled toward the
    /// user.
    /// </summary>
    internal static int WheelDelta(object e) => ((MouseEventArgs)e).Delta;
    internal static void ReleaseItem(object f) => LogWriter.WriteLogEntry(f);
    internal static void ApplyIndex(object form, int extent) => ((MainForm)form).SetMinimumExtent(extent);
    internal static int MouseX(object e) => ((MouseEventArgs)e).X;
    internal static int MouseY(object e) => ((MouseEventArgs)e).Y;
    internal static double ConvertToScale(long v) => LogWriter.ElapsedMillisecondsSince(v);
    internal static object ConvertFromScale(double d) => LogWriter.FormatMilliseconds(d);
    internal static bool IsReady(object form) => ((MainForm)form).HasHiddenExtent();
    /// <summary>
    /// Clears the list in place, so every holder of the same list instance sees it empty.
    /// </summary>
    internal static void ClearContents(object list) => ((List<ImageDockContent>)list).Clear();
    internal static bool CheckPending(object c) => ((ImageDockContent)c).CanDisplayContent();
    internal static void RedrawPart(object c, float d, int i, int j, bool b) => ((ImageDockContent)c).LayoutTabStrip(d, i, j, b);
    /// <summary>
    /// The three floats and three bools go to ApplyScaledLayout in the given order.
    /// </summary>
    internal static void LayoutPart(object c, float f1, float f2, float f3, bool b, bool b1, bool b2) => ((ImageDockContent)c).ApplyScaledLayout(f1, f2, f3, b, b1, b2);
    internal static int ContentCount(object o) => ((List<ImageDockContent>)o).Count;
    internal static DockState GetDockState(object s) => ((DockContent)s).DockState;
    internal static object GetActiveContent(object s) => ((DockPane)s).ActiveContent;
    internal static object GetMenuSource(object s) => ((ContextMenuStrip)s).SourceControl;
    /// <summary>
    /// This and the next helper forward to the form's left and right auto-hide queries for the
    /// content.
    /// </summary>
    internal static bool CanDockBeside(object form, object content) => ((MainForm)form).IsLeftAutoHide((ImageDockContent)content);
    internal static bool IsRelatedContent(object form, object content) => ((MainForm)form).IsRightAutoHide((ImageDockContent)content);
    internal static bool HasPendingLayout(object form) => ((MainForm)form).HasActivePaneChanged();
    internal static object GetPrimaryTarget(object form) => ((MainForm)form).GetActiveTitle();
    internal static object GetSecondaryTarget(object form) => ((MainForm)form).GetDefaultTitle();
    internal static object CreateManager() => MainForm.LoadDefaultIcon();
    internal static Color TransparentColor() => Color.Transparent;
    internal static object GetSecondaryImage() => PixelScope.Properties.Resources.adri();
    internal static void SetPenStartCap(object p, LineCap lineCap) => ((Pen)p).StartCap = lineCap;
    internal static void SetPenEndCap(object p, LineCap lineCap) => ((Pen)p).EndCap = lineCap;
    internal static void SetPenLineJoin(object p, LineJoin lineJoin) => ((Pen)p).LineJoin = lineJoin;
    /// <summary>
    /// DrawLines joins consecutive points as one open path, so inner corners use the pen's LineJoin
    /// and the two ends use StartCap and EndCap, set by the helpers above.
    /// </summary>
    internal static void DrawPolyline(object o, object p, object p1) => ((Graphics)o).DrawLines((Pen)p, (PointF[])p1);
    /// <summary>
    /// Transforms prepend, so order matters: TranslateTransform(10,0) followed by
    /// ScaleTransform(2,2) scales first, sending (5,0) to (10,0) and then to (20,0).
    /// </summary>
    internal static void OffsetGraphics(object o, float dx, float dy) => ((Graphics)o).TranslateTransform(dx, dy);
    internal static void ScaleGraphics(object o, float sx, float sy) => ((Graphics)o).ScaleTransform(sx, sy);
    /// <summary>
    /// Coordinates are taken in the Graphics object's current transformed space, so they follow
    /// OffsetGraphics and ScaleGraphics.
    /// </summary>
    internal static void DrawOutlineRect(object o, object p, float x, float y, float width, float height) => ((Graphics)o).DrawRectangle((Pen)p, x, y, width, height);
    internal static void DrawSegment(object o, object p, float x1, float y1, float x2, float y2) => ((Graphics)o).DrawLine((Pen)p, x1, y1, x2, y2);
    internal static void FillBox(object o, object b, float x, float y, float width, float height) => ((Graphics)o).FillRectangle((Brush)b, x, y, width, height);
    internal static MouseButtons GetMouseButton(object s) => ((MouseEventArgs)s).Button;
    internal static void DetachContent(object form, object content) => ((MainForm)form).ActivatePane((ImageDockContent)content);
    internal static void ProcessMouseEvent(object c, object sender, object e) => ((ImageDockContent)c).ProcessMouseMove(sender, (MouseEventArgs)e);
    /// <summary>
    /// The hit test is left to Layout2.SpatialNode.FindNodeAt; the first argument is passed through
    /// as object without a cast.
    /// </summary>
    internal static object GetRenderedItem(object s, int x, int y) => Layout2.SpatialNode.FindNodeAt(s, x, y);
    /// <summary>
    /// While Capture is true, mouse messages keep going to this control even when the pointer
    /// leaves its bounds.
    /// </summary>
    internal static void SetMouseCapture(object s, bool value) => ((Control)s).Capture = value;
    /// <summary>
    /// Invoking a null handler throws, so callers must check for subscribers first; an args object
    /// that is not PositionEventArgs throws on the cast.
    /// </summary>
    internal static void RaiseEvent(object s, object sender, object args) => ((ChangeHandler)s).Invoke(sender, (PositionEventArgs)args);
    internal static object GetSizeAllCursor() => Cursors.SizeAll;
    internal static void ProcessMouseUp(object c, object sender, object e) => ((ImageDockContent)c).ProcessMouseRelease(sender, (MouseEventArgs)e);
    internal static void SetVisibleState(object s, bool value) => ((Layout2.SpatialNode)s).SetIsDirty(value);
    internal static void RegisterContent(object form, object content) => ((MainForm)form).RenderElement((ImageDockContent)content);
    internal static void UnregisterContent(object form, object content) => ((MainForm)form).UpdateLayout((ImageDockContent)content);
    internal static void NotifyContentAdded(object o, object content) => ((PreviewDockContent)o).ResetHover((ImageDockContent)content);
    internal static bool HasUnsavedChanges(object form) => ((MainForm)form).IsActivating();
    internal static void ProcessMouseMove(object c, object sender, object e) => ((ImageDockContent)c).ProcessMouseEvent(sender, (MouseEventArgs)e);
    internal static void NotifyRegionChanged(object o, object s, RectangleF r) => ((PreviewDockContent)o).UpdateDragRectangle((ImageDockContent)s, r);
    /// <summary>
    /// Gives the smallest rectangle that holds both, e.g. (0,0,10,10) and (5,5,10,10) give
    /// (0,0,15,15).
    /// </summary>
    internal static Rectangle UnionRect(Rectangle a, Rectangle b) => Rectangle.Union(a, b);
    internal static void ApplyBounds(object s, Rectangle r) => ((Layout2.SpatialNode)s).SetBounds(r);
    internal static void ProcessGenericEvent(object o, object s, object e) => ((ImageDockContent)o).RefreshDocumentStates(s, (EventArgs)e);
    internal static bool IsControlPressed(object e) => ((KeyEventArgs)e).Control;
    internal static bool IsShiftPressed(object e) => ((KeyEventArgs)e).Shift;
    internal static Keys GetKeyCode(object e) => ((KeyEventArgs)e).KeyCode;
    internal static void SetKeyHandled(object e, bool v) => ((KeyEventArgs)e).Handled = v;
    /// <summary>
    /// Setting SuppressKeyPress to true also sets Handled to true.
    /// </summary>
    internal static void SetSuppressKeyPress(object e, bool v) => ((KeyEventArgs)e).SuppressKeyPress = v;
    internal static Keys GetKeyModifiers(object e) => ((KeyEventArgs)e).Modifiers;
    /// <summary>
    /// Reads the live keyboard state, unlike GetKeyModifiers, which returns the modifiers recorded
    /// when the event was raised.
    /// </summary>
    internal static Keys GetCurrentModifiers() => Control.ModifierKeys;
    internal static bool ConfirmContent(object form, object c, bool v) => ((MainForm)form).TryActivateDocument((ImageDockContent)c, v);
    internal static object GetDragData(object e) => ((DragEventArgs)e).Data;
    /// <summary>
    /// With the string overload, GetDataPresent also reports formats the data can be converted to.
    /// </summary>
    internal static bool HasDragFormat(object o, object s) => ((IDataObject)o).GetDataPresent((string)s);
    internal static void SetDragEffect(object o, DragDropEffects dde) => ((DragEventArgs)o).Effect = dde;
    internal static void ActivateDockContent(object s) => ((DockContent)s).Activate();
    internal static void HandleDrop(object form, object c, object e) => ((MainForm)form).HandleFileDrop(c, (DragEventArgs)e);
    internal static ScrollOrientation GetScrollOrientation(object t) => ((ScrollEventArgs)t).ScrollOrientation;
    internal static int GetScrollNewValue(object t) => ((ScrollEventArgs)t).NewValue;
    /// <summary>
    /// Removes only the first element equal to p by Equals and does nothing when none matches.
    /// </summary>
    internal static void RemoveFromList(object o, object p) => ((ArrayList)o).Remove(p);
    internal static void EnqueueContent(object form, object c) => ((MainForm)form).SetLeftAutoHide((ImageDockContent)c);
    internal static void DequeueContent(object form, object c) => ((MainForm)form).SetRightAutoHide((ImageDockContent)c);
    internal static void ResetLayout(object form) => ((MainForm)form).UpdateLayout2();
    internal static void RefreshPanes(object form) => ((MainForm)form).CaptureToFile();
    /// <summary>
    /// Picks the screen that holds the largest part of the control.
    /// </summary>
    internal static object GetControlScreen(object s) => Screen.FromControl((Control)s);
    internal static void MoveToScreen(object a, object placementScreen) => ((ImageViewer4.ImageViewerForm)a).ShowOnScreen((Screen)placementScreen);
    internal static void ShowControl(object c) => ((Control)c).Show();
    /// <summary>
    /// Focus returns false when the control cannot take focus, for example when it is hidden or
    /// disabled.
    /// </summary>
    internal static bool FocusControl2(object c) => ((Control)c).Focus();
    internal static object GetPanelContents(object d) => ((DockPanel)d).Contents;
    /// <summary>
    /// IndexOf returns -1 when the content is not in the collection.
    /// </summary>
    internal static int IndexInCollection(object collection, object dummyContent) => ((DockContentCollection)collection).IndexOf((IDockContent)dummyContent);
    internal static int CollectionCount(object dcc) => ((DockContentCollection)dcc).Count;
    internal static void ClearContentItem(object form, object content) => ((MainForm)form).ClearAutoHide((ImageDockContent)content);
    internal static void SelectContent(object form, object c) => ((MainForm)form).RemoveContent((ImageDockContent)c);
    /// <summary>
    /// An index outside 0 to CollectionCount minus 1 throws.
    /// </summary>
    internal static object GetContentAt(object dcc, int index) => ((DockContentCollection)dcc)[index];
    internal static void ShowInPanel(object s, object d) => ((DockContent)s).Show((DockPanel)d);
    /// <summary>
    /// Calls the protected Dispose overload; true means managed resources are released as well.
    /// </summary>
    internal static void DisposeComponent(object d, bool dispose) => ((ImageDockContent)d).Dispose(dispose);
    /// <summary>
    /// The extension keeps its dot and is empty when the name has none; passed through ToLowerText,
    /// "x.PNG" gives ".png".
    /// </summary>
    internal static object GetFileExtension(object f) => Path.GetExtension((string)f);
    internal static object ToLowerText(object f) => ((string)f).ToLowerInvariant();
    internal static void PersistValue(object s, object t) => FilterPanel.RemoveCacheEntry(s, t);
    internal static void ReleaseHandle(object o) => AnimatedImagePanel.RemoveMatching(o);
    /// <summary>
    /// Forces a blocking collection of all generations.
    /// </summary>
    internal static void CollectGarbage() => GC.Collect();
    internal static object GetRootObject() => CreateCheckIcon();
    internal static void SetNamedIndex(object form, object exc, int imageIndex) => ((MainForm)form).RequestCloseAfter((string)exc, imageIndex);

	/// <summary>
	/// A panel that draws nothing: the styles below skip background erasing, and both paint
	/// overrides are empty.
	/// </summary>
	private sealed class BlankPanel : Panel
	{
		public BlankPanel()
		{
			// SetStyle is protected, so it has to be called through a member declared inside this
			// derived class; Opaque and AllPaintingInWmPaint stop the background erase, and
			// UserPaint routes painting to the empty OnPaint.
			SetPanelStyle(this, System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.Opaque | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, value: true);
		}

		/// <summary>
		/// Left empty so the base class never fills the background.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
		}

        internal static void SetPanelStyle(object v, ControlStyles v1, bool value) => ((BlankPanel)v).SetStyle(v1, value);
    }

    /// <summary>
    /// A field-only holder; none of its fields is set in the shown code, so each starts as zero,
    /// false or null, and OnCompleted must be null-checked before it is invoked.
    /// </summary>
    private sealed class LoadRequest
    {
        public long StartTicks;
        public bool IsDragging;
        public Action<bool> OnCompleted;
        public ContentSlot ContentState;
        public object Payload;
        public int StartX;
        public int StartY;
        public object SourceItem;
        public FilterPanel.DecodeRequest SourceNode;
        public object TargetItem;
        public AnimatedImagePanel.DeviceState TargetNode;
        public object Tag;
        public nint NativeHandle;
        public int Index;
        public int Depth;
        public RectangleF Bounds;
        public bool IsVisible;
        public uint StyleFlags;
        public uint ExStyleFlags;
        public uint ShowFlags;
        public uint MessageId;
        public object WindowHandle;
        public uint Timestamp;
        public bool IsCaptured;
        public bool IsEnabled;
        public uint LastPosition;
        public uint LastLength;
    }

    /// <summary>
    /// Pairs an untyped value with an int position; it has no members beyond these two fields.
    /// </summary>
    private sealed class BitmapItem
    {
        public object Value;
        public int Position;
    }

    private sealed partial class ContentHelpers
    {
        /// <summary>
        /// The shown part of this partial class holds only these three fields, which start as null,
        /// 0 and 0.0.
        /// </summary>
        public object Source;
        public int Level;
        public double Scale;
    }
}
