/*
 * Static adapters, each with one job, take loosely typed object arguments, cast them to a concrete
 * WinForms, GDI+, stream, marshalling or ImageInfo type, and do one property access, event
 * subscription or library call. A wrong argument type fails at the cast with InvalidCastException.
 * A null argument to a member access fails with NullReferenceException. Every member carries
 * NoInlining, so each stays its own call frame. No member shares state with another. The order of
 * calls matters only across some pairs: LockBitmapBits must come before GetBitmapStride,
 * GetBitmapScan0 and UnlockBitmapBits, and GCHandle values from AllocGcHandle must be freed by the
 * caller. HandleRefreshRequest is the only instance member: it is an event handler that ignores
 * its sender and arguments and calls NotifyHandleChanged.
 */
using App.Imaging4;
using ControlTheming;
using Diagnostics2;
using Imaging9;
using Localization;
using Resources2;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ToggleControls;
using Ui.Fonts;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5;

public partial class AnimatedImagePanel : DockContent
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleRefreshRequest(object sender, EventArgs e)
	{
		NotifyHandleChanged();
	}

	/// <summary>
	/// The constant results of AlwaysTrue and AlwaysFalse sit behind non-inlined calls, so callers
	/// see a call rather than a literal.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool AlwaysTrue()
	{
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool AlwaysFalse()
	{
		return false;
	}

	/// <summary>
	/// Passes the key straight to CultureSettings.ResolveCultureName and hands back its result
	/// without a cast, so the caller must know the real type.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetGlobalValue(object key)
	{
		return CultureSettings.ResolveCultureName(key);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ForwardGetValue(object value)
	{
		return ToText(value);
	}

	/// <summary>
	/// Assigning a null string is passed through unchanged; how the control treats it is up to the
	/// control.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlText(object control, object text)
	{
		((Control)control).Text = (string)text;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetToolTipText(object toolTip, object control, object text)
	{
		((ToolTip)toolTip).SetToolTip((Control)control, (string)text);
	}


	/// <summary>
	/// GetExStyle and SetExStyle work as a read-modify-write pair on CreateParams, for example
	/// reading 0x0, OR-ing a flag, and writing the sum back; writing without reading first would
	/// drop bits already set.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetExStyle(object createParams)
	{
		return ((CreateParams)createParams).ExStyle;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetExStyle(object createParams, int exStyle)
	{
		((CreateParams)createParams).ExStyle = exStyle;
	}

	/// <summary>
	/// Returns the result of ImageInfo.GetMiddle as is; nothing is cached, so every call queries
	/// the object again.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int ReadBufferInt(object image)
	{
		return ((ImageInfo)image).GetMiddle();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ComputeWithPageState(DeviceState state, object value)
	{
		return FilterNames(state, value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long GetPageStateLength(DeviceState state)
	{
		return ComputeLength(state);
	}

	/// <summary>
	/// string.Format throws FormatException when a placeholder index exceeds the supplied
	/// arguments: "{0}-{2}" with two arguments fails, while "{0}-{1}" with 3 and 4 gives "3-4".
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object FormatThreeArgs(object format, object arg0, object arg1)
	{
		return string.Format((string)format, arg0, arg1);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object FormatFourArgs(object format, object arg0, object arg1, object arg2)
	{
		return string.Format((string)format, arg0, arg1, arg2);
	}

	/// <summary>
	/// Casting to object[] makes the array itself the argument list, so element 0 fills {0},
	/// element 1 fills {1}, and so on; a non-array argument throws at the cast.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object FormatWithArray(object format, object args)
	{
		return string.Format((string)format, (object[])args);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object FormatWithObject(object format, object arg0)
	{
		return string.Format((string)format, arg0);
	}

	/// <summary>
	/// Stream.Length throws NotSupportedException on streams that cannot seek, such as many network
	/// streams.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long GetStreamLength(object stream)
	{
		return ((Stream)stream).Length;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeObject(object disposable)
	{
		((IDisposable)disposable).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ResetEngine()
	{
		Bootstrapper.agzk();
	}

	/// <summary>
	/// RuntimeHelpers.InitializeArray copies a static data blob into the array; the element type
	/// and length of the array must match the blob named by the field handle, or the runtime
	/// throws.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void InitializeArray(object array, RuntimeFieldHandle fieldHandle)
	{
		RuntimeHelpers.InitializeArray((Array)array, fieldHandle);
	}

	/// <summary>
	/// Only hands the form to ThemeApplier.ThemeFormWindow; nothing is released in this method.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void FreeNativeObject(object form)
	{
		ThemeApplier.ThemeFormWindow(form);
	}

	/// <summary>
	/// SetStyle and UpdateStyles are protected Control members, reachable here only because the
	/// cast targets this class; style bits set with SetControlStyle take effect on an existing
	/// window after UpdateControlStyles runs.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlStyle(object control, ControlStyles styles, bool value)
	{
		((AnimatedImagePanel)control).SetStyle(styles, value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UpdateControlStyles(object control)
	{
		((AnimatedImagePanel)control).UpdateStyles();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetFormShowIcon(object form, bool value)
	{
		((Form)form).ShowIcon = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetFormIcon(object form, object icon)
	{
		((Form)form).Icon = (Icon)icon;
	}

	/// <summary>
	/// A button with a DialogResult other than None sets the owning modal form's DialogResult when
	/// clicked, which closes that form.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetButtonDialogResult(object button, DialogResult result)
	{
		((Button)button).DialogResult = result;
	}

	/// <summary>
	/// Each call adds another subscription; subscribing the same handler twice makes it run twice
	/// per click, and no matching removal helper is provided here.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddClickHandler(object control, object handler)
	{
		((Control)control).Click += (System.EventHandler)handler;
	}

	/// <summary>
	/// The wrapper object from ThemeApplier.WrapAsThemedForm is returned untyped; callers cast it
	/// themselves.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetNativeValue(object form)
	{
		return ThemeApplier.WrapAsThemedForm(form);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddHandleCreatedHandler(object control, object handler)
	{
		((Control)control).HandleCreated += (System.EventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddShownHandler(object form, object handler)
	{
		((Form)form).Shown += (System.EventHandler)handler;
	}

	/// <summary>
	/// Forwards the integer unchanged to GetScaleFactor and returns its double result.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static double GetScaleFactor3(int value)
	{
		return GetScaleFactor(value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetFormClientSize(object form, Size size)
	{
		((Form)form).ClientSize = size;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlLocation(object control, Point location)
	{
		((Control)control).Location = location;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlSize(object control, Size size)
	{
		((Control)control).Size = size;
	}

	/// <summary>
	/// GetControls and GetChildControls return the same Controls collection of the control.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetControls(object control)
	{
		return ((Control)control).Controls;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddControl(object controls, object control)
	{
		((Control.ControlCollection)controls).Add((Control)control);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlName(object control, object name)
	{
		((Control)control).Name = (string)name;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetAccessibleName(object control, object name)
	{
		((Control)control).AccessibleName = (string)name;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetComboDropDownStyle(object comboBox, ComboBoxStyle style)
	{
		((ComboBox)comboBox).DropDownStyle = style;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetFormattingEnabled(object listControl, bool value)
	{
		((ListControl)listControl).FormattingEnabled = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetComboItems(object comboBox)
	{
		return ((ComboBox)comboBox).Items;
	}

	/// <summary>
	/// The values must arrive as an object[]; AddRange appends them in array order after any
	/// existing items.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddComboItems(object items, object values)
	{
		((ComboBox.ObjectCollection)items).AddRange((object[])values);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddSelectedIndexChangedHandler(object comboBox, object handler)
	{
		((ComboBox)comboBox).SelectedIndexChanged += (System.EventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetChildControls(object control)
	{
		return ((Control)control).Controls;
	}

	/// <summary>
	/// Remove detaches the control from its parent but does not dispose it, so the caller keeps
	/// ownership of it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void RemoveControl(object controls, object control)
	{
		((Control.ControlCollection)controls).Remove((Control)control);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetAutoSize(object control, bool value)
	{
		((Control)control).AutoSize = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static BorderStyle GetTextBoxBorderStyle(object textBox)
	{
		return ((TextBoxBase)textBox).BorderStyle;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetTextBoxBorderStyle(object textBox, BorderStyle style)
	{
		((TextBoxBase)textBox).BorderStyle = style;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static Color GetBackColor(object control)
	{
		return ((Control)control).BackColor;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetBackColor(object control, Color color)
	{
		((Control)control).BackColor = color;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static Color GetForeColor(object control)
	{
		return ((Control)control).ForeColor;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetForeColor(object control, Color color)
	{
		((Control)control).ForeColor = color;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetFont(object control)
	{
		return ((Control)control).Font;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetFont(object control, object font)
	{
		((Control)control).Font = (Font)font;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlBounds(object control, int x, int y, int width, int height)
	{
		((Control)control).SetBounds(x, y, width, height);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetVisible(object control, bool value)
	{
		((Control)control).Visible = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetPanelBorderStyle(object panel, BorderStyle style)
	{
		((Panel)panel).BorderStyle = style;
	}

	/// <summary>
	/// Returns AppFonts.CreateRegularFont's result each time it is called, with no caching in this
	/// method.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetDefaultInstance()
	{
		return AppFonts.CreateRegularFont();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetLabelTextAlign(object label, ContentAlignment alignment)
	{
		((Label)label).TextAlign = alignment;
	}

	/// <summary>
	/// BringToFront only reorders the control among its siblings in the parent's z-order.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void BringControlToFront(object control)
	{
		((Control)control).BringToFront();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlWidth(object control, int width)
	{
		((Control)control).Width = width;
	}

	/// <summary>
	/// The range must be a Control[]; the controls are added in array order.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddControlRange(object controls, object range)
	{
		((Control.ControlCollection)controls).AddRange((Control[])range);
	}

	/// <summary>
	/// Subscribes to ToggleButton.CheckedChanged; SetStateFlag below raises this event when it
	/// changes the Checked value.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddStateHandler(object toggle, object handler)
	{
		((ToggleButton)toggle).CheckedChanged += (System.EventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddTextChangedHandler(object control, object handler)
	{
		((Control)control).TextChanged += (System.EventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetStateFlag(object toggle, bool value)
	{
		((ToggleButton)toggle).Checked = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int MaxOfInts(int first, int second)
	{
		return Math.Max(first, second);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool GetStateFlag(object toggle)
	{
		return ((ToggleButton)toggle).Checked;
	}

	/// <summary>
	/// GetSampleCount, GetChannelCount, GetBitDepth and the ImageInfo readers further down each
	/// return one getter result unchanged, under the name of the getter they call.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetSampleCount(object image)
	{
		return ((ImageInfo)image).GetOuter();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetChannelCount(object image)
	{
		return ((ImageInfo)image).GetBaseValue();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetBitDepth(object image)
	{
		return ((ImageInfo)image).GetSpan();
	}

	/// <summary>
	/// SelectedIndex is -1 when nothing is selected.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetListSelectedIndex(object listControl)
	{
		return ((ListControl)listControl).SelectedIndex;
	}

	/// <summary>
	/// Forwards the control and flag to ThemeApplier.ApplyReadOnlyToggle.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetNativeFlag(object control, bool value)
	{
		ThemeApplier.ApplyReadOnlyToggle(control, value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetControlText(object control)
	{
		return ((Control)control).Text;
	}

	/// <summary>
	/// Disposes the value through DisposeObject, so a value that does not implement IDisposable
	/// fails at that cast.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ProcessPendingState(object value)
	{
		DisposeObject(value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetParentControl(object control)
	{
		return ((Control)control).Parent;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeComponent(object component)
	{
		((System.ComponentModel.Component)component).Dispose();
	}

	/// <summary>
	/// Reading Control.Handle creates the native window when it does not exist yet, so this call
	/// can have that side effect.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static IntPtr GetControlHandle(object control)
	{
		return ((Control)control).Handle;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsHandleDifferent(IntPtr first, IntPtr second)
	{
		return first != second;
	}

	/// <summary>
	/// The returned GCHandle stays allocated until the caller calls Free on it; a Pinned handle
	/// also keeps the object fixed in memory, and pinning requires blittable data.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static GCHandle AllocGcHandle(object value, GCHandleType type)
	{
		return GCHandle.Alloc(value, type);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsHandleEqual(IntPtr first, IntPtr second)
	{
		return first == second;
	}

	/// <summary>
	/// FreeHGlobal is only valid for memory that came from Marshal.AllocHGlobal; freeing the same
	/// pointer twice corrupts the native heap.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void FreeHGlobalMemory(IntPtr memory)
	{
		Marshal.FreeHGlobal(memory);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetImageWidth(object image)
	{
		return ((Image)image).Width;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetImageHeight(object image)
	{
		return ((Image)image).Height;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static PixelFormat GetImagePixelFormat(object image)
	{
		return ((Image)image).PixelFormat;
	}

	/// <summary>
	/// The bitmap stays locked until UnlockBitmapBits is called with the returned BitmapData;
	/// Stride and Scan0 read through it are valid only while the lock is held.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object LockBitmapBits(object bitmap, Rectangle rectangle, ImageLockMode lockMode, PixelFormat format)
	{
		return ((Bitmap)bitmap).LockBits(rectangle, lockMode, format);
	}

	/// <summary>
	/// Stride is the number of bytes per row, including padding, and is negative for bottom-up
	/// bitmaps; a 10-pixel 24-bit row takes 30 bytes but has a stride of 32.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetBitmapStride(object bitmapData)
	{
		return ((BitmapData)bitmapData).Stride;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static IntPtr GetBitmapScan0(object bitmapData)
	{
		return ((BitmapData)bitmapData).Scan0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsSupportedFormat(int format)
	{
		return YuvConverter.IsAccelerationAvailable(format);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UnlockBitmapBits(object bitmap, object bitmapData)
	{
		((Bitmap)bitmap).UnlockBits((BitmapData)bitmapData);
	}

	/// <summary>
	/// Casts both arguments to Bitmap and hands them to ConvertBitmapPixels.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ProcessImageData(object source, object destination)
	{
		ConvertBitmapPixels((Bitmap)source, (Bitmap)destination);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeImage(object image)
	{
		((Image)image).Dispose();
	}

	/// <summary>
	/// Copies length bytes from the native pointer into the array starting at startIndex;
	/// startIndex plus length must not exceed the array length, or ArgumentOutOfRangeException is
	/// thrown.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void CopyNativeToBytes(IntPtr source, object destination, int startIndex, int length)
	{
		Marshal.Copy(source, (byte[])destination, startIndex, length);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetRowCount(object image)
	{
		return ((ImageInfo)image).GetEnd();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetRowStride(object image)
	{
		return ((ImageInfo)image).GetMark();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetPixelOffset(object image)
	{
		return ((ImageInfo)image).GetRank();
	}

	/// <summary>
	/// Casts both buffers to byte[] and passes offsets, strides and dimensions unchanged to
	/// CopyRows, which does the row copying.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ProcessRegion(object source, int sourceOffset, int sourceStride, object destination, int destinationOffset, int destinationStride, int width, int height)
	{
		CopyRows((byte[])source, sourceOffset, sourceStride, (byte[])destination, destinationOffset, destinationStride, width, height);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsEnabledFlag(object image)
	{
		return ((ImageInfo)image).GetIsPending();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetLeftValue(object image)
	{
		return ((ImageInfo)image).GetLead();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetTopValue(object image)
	{
		return ((ImageInfo)image).GetCursor();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetRightValue(object image)
	{
		return ((ImageInfo)image).GetIndex();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsDirtyFlag(object image)
	{
		return ((ImageInfo)image).GetIsClosed();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetBottomValue(object image)
	{
		return ((ImageInfo)image).GetTrail();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetHeightValue(object image)
	{
		return ((ImageInfo)image).GetAnchor();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetWidthValue(object image)
	{
		return ((ImageInfo)image).GetInner();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetDepthValue(object image)
	{
		return ((ImageInfo)image).GetLimit();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetLengthValue(object image)
	{
		return ((ImageInfo)image).GetBound();
	}

	/// <summary>
	/// Buffer.BlockCopy counts offsets and count in bytes, not elements: copying two ints takes
	/// count 8.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void BlockCopyArray(object source, int sourceOffset, object destination, int destinationOffset, int count)
	{
		Buffer.BlockCopy((Array)source, sourceOffset, (Array)destination, destinationOffset, count);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsRadioChecked(object radioButton)
	{
		return ((RadioButton)radioButton).Checked;
	}

	/// <summary>
	/// int.Parse uses the current culture and throws FormatException on text like "12a",
	/// OverflowException beyond the int range, and ArgumentNullException on null.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int ParseInt(object text)
	{
		return int.Parse((string)text);
	}

	/// <summary>
	/// double.Parse reads with the current culture, so "1,5" is one and a half under a
	/// comma-decimal culture but a different number or an error elsewhere.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static double ParseDouble(object text)
	{
		return double.Parse((string)text);
	}

	/// <summary>
	/// Setting -1 clears the selection; any other index outside the item list throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetListSelectedIndex(object listControl, int index)
	{
		((ListControl)listControl).SelectedIndex = index;
	}

	/// <summary>
	/// Math.Round uses banker's rounding by default: 2.5 becomes 2 and 3.5 becomes 4.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static double RoundValue(double value)
	{
		return Math.Round(value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int MinOfInts(int first, int second)
	{
		return Math.Min(first, second);
	}

	/// <summary>
	/// Checking a radio button with AutoCheck on unchecks the other radio buttons in the same
	/// container.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetRadioChecked(object radioButton, bool value)
	{
		((RadioButton)radioButton).Checked = value;
	}

	/// <summary>
	/// Disabling a control also disables all of its child controls.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlEnabled(object control, bool value)
	{
		((Control)control).Enabled = value;
	}
}
