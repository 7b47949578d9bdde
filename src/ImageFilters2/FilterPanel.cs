/*
 * A dockable panel that hosts filter and output option controls, together with the bitmaps and
 * decode state behind them. When its text is refreshed, each control that exists gets a localized
 * caption, the profile combo is rebuilt without losing its selection, and the view is redrawn. A
 * static counter shared by every instance records how many are registered. Marshalling helpers
 * turn structures into raw bytes and back, which lets two structures be compared byte by byte. A
 * reset routine hides and disables a fixed set of option controls and stops the OK button from
 * closing the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2;

public partial class FilterPanel : DockContent
{
	private Bitmap previewBitmap;

	private Bitmap mainBitmap;

	private Bitmap currentBitmap;

	private object packedBuffer;

	private object colorTable;

	private object overlayBitmap;

	private object bitmapCache;

	public object Output;

	public DecodeRequest State;

	public bool IsSuspended;

	public bool IsBusy;

	public object LastError;

	public int RequestedWidth;

	public int RequestedHeight;

	public int PixelBudget;

	private System.Windows.Forms.Timer PreviewTimer;

	private System.Windows.Forms.Timer ProgressTimer;

	private GroupBox locationGroup;

	private ComboBox filterCombo;

	private Label secondaryLabel;

	private TextBox countLabel;

	private GroupBox pathGroup;

	private GroupBox firstGroup;

	private ComboBox modeCombo;

	private GroupBox secondGroup;

	private TextBox firstTextBox;

	private GroupBox thirdGroup;

	private TextBox heightTarget;

	private CheckBox disableToggle;

	private Label captionLabel;

	private bool isApplying;

	private Panel headerPanel;

	private Label titleLabel;

	private Label descriptionLabel;

	private object choiceValues;

	private bool hasFrames;

	private bool isLoaded;

	private string[] resultLabel;

	private static readonly Color ActiveCaptionColor;

	private static readonly Color InactiveCaptionColor;

	private readonly Point headerLocation;

	private readonly Size headerSize;

	private readonly Point groupLocation;

	private readonly Point pathLocation;

	private readonly Point previewLocation;

	private readonly Size formSize;

	private bool IsRunning;

	private bool IsDirty;

	public object SheetSize;

	private static readonly int[] Divisors;

	private object DecodedBuffer;

	private float gamma;

	private int needsRefresh;

	private int currentLevel;

	/// <summary>
	/// Shared by every instance and changed only through Interlocked, so registering and
	/// unregistering from different threads does not lose counts.
	/// </summary>
	private static int activeInstances;

	private static readonly object primaryTable;

	private static readonly object secondaryTable;

	private static readonly object cacheLock2;

	private static object cacheHead;

	private object frameData;

	private object bufferHandle;

	private ToolTip HelpControl;

	private Control optionControl1;

	private Label widthLabel;

	private Button browseButton;

	private Control depthKey;

	private CheckBox exportCheck;

	public Button okButton;

	private Control optionControl2;

	private Control optionControl3;

	private object stopCondition;

	private object startCondition;

	private object pauseCondition;

	private CheckBox trimCheck;

	private CheckBox scaleCheck;

	private Control optionControl4;

	private CheckBox padCheck;

	private Control optionControl5;

	private Control bitrateKey;

	private Control HelpTooltip;

	private Control codecKey;

	private Control sourceBox;

	private TextBox folderTextBox;

	private Control fpsKey;

	private Label countLabel2;

	private Label sizeLabel;

	private Control formatKey;

	private GroupBox optionsGroup;

	private GroupBox detailsGroup;

	private GroupBox advancedGroup;

	private GroupBox footerGroup;

	private Label unitLabel;

	private Control HeightBox;

	private Label nameLabel;

	private Control WidthBox;

	public Button PreviewControl;

	private Control optionControl6;

	private Control optionLabel6;

	private Control optionControl7;

	private Control optionLabel7;

	private Control optionControl8;

	private Control optionLabel8;

	private Control optionControl9;

	private Control optionLabel9;

	public Label HelpLabel;

	public Label StatusLabel;

	private ComboBox channelKey;

	private ComboBox AspectBox;

	private ComboBox extraIndex;

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string ReadString(Exception e)
	{
		return e.Message;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyLocalizedText()
	{
		// Each control is null-checked before its caption is set, so this can run before all
		// controls are created. Both buttons below take the same key.
		Text = Localize("Str128826");
		if (optionsGroup != null)
		{
			optionsGroup.Text = Localize("Str129036");
		}
		if (detailsGroup != null)
		{
			detailsGroup.Text = Localize("Str129192");
		}
		if (advancedGroup != null)
		{
			advancedGroup.Text = Localize("Str129362");
		}
		if (footerGroup != null)
		{
			footerGroup.Text = Localize("Str128918");
		}
		if (firstGroup != null)
		{
			firstGroup.Text = Localize("Str129584");
		}
		// Mode items are rebound here, between the group captions, so the combo's entries follow
		// the current language.
		BindModeItems();
		if (secondGroup != null)
		{
			secondGroup.Text = Localize("Str129782");
		}
		if (thirdGroup != null)
		{
			thirdGroup.Text = Localize("Str162668");
		}
		if (disableToggle != null)
		{
			disableToggle.Text = Localize("Str162700");
		}
		if (nameLabel != null)
		{
			nameLabel.Text = Localize("Str138802");
		}
		if (unitLabel != null)
		{
			unitLabel.Text = Localize("Str138830");
		}
		if (StatusLabel != null)
		{
			StatusLabel.Text = Localize("Str162730");
		}
		if (HelpLabel != null)
		{
			HelpLabel.Text = Localize("Str162766");
		}
		if (PreviewControl != null)
		{
			PreviewControl.Text = Localize("Str7600");
		}
		if (okButton != null)
		{
			okButton.Text = Localize("Str7600");
		}
		if (channelKey != null)
		{
			PopulateItems();
		}
		if (titleLabel != null)
		{
			titleLabel.Text = Localize("Str162810");
		}
		if (locationGroup != null)
		{
			locationGroup.Text = Localize("Str162846");
		}
		if (pathGroup != null)
		{
			pathGroup.Text = Localize("Str162902");
		}
		// The view is redrawn only after every caption has changed, so the new text appears in one
		// pass.
		RefreshView();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void PopulateItems()
	{
		// The index is saved before Clear, so the user's choice survives when the two entries are
		// rebuilt in the new language. For example, a saved index of 1 is restored, while -1
		// (nothing selected) falls back to entry 0.
		int num2 = channelKey.SelectedIndex;
		channelKey.Items.Clear();
		channelKey.Items.Add(Localize("Profile_embedded"));
		channelKey.Items.Add(Localize("Profile_standard"));
		if (num2 >= 0 && num2 < channelKey.Items.Count)
		{
			channelKey.SelectedIndex = num2;
		}
		else if (channelKey.Items.Count > 0)
		{
			channelKey.SelectedIndex = 0;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void RegisterInstance()
	{
		Interlocked.Increment(ref activeInstances);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void UnregisterInstance()
	{
		Interlocked.Decrement(ref activeInstances);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool HasActiveInstances()
	{
		// Volatile.Read makes the check see the latest value written by the Interlocked calls on
		// other threads.
		return Volatile.Read(ref activeInstances) > 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string ResolveText(string? e, string h)
	{
		// With no template, the value itself is returned, and null becomes an empty string.
		// Otherwise every occurrence of the token in the template is replaced by the value. A null
		// value removes the token.
		if (string.IsNullOrEmpty(h))
		{
			return e ?? string.Empty;
		}
		return h.Replace("Str149886", e);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private int GetStoredValue()
	{
		// Text the user typed that parses as an integer is used as it stands, with no range check.
		// Only when parsing fails is the raw width clamped to 1..24; for example, 30 gives 24 and
		// 0 gives 1.
		if (int.TryParse(AspectBox.Text, out var result))
		{
			return result;
		}
		return Math.Max(1, Math.Min(24, State.RawWidth));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public byte[] ToBytes(object arg)
	{
		// The structure is copied into unmanaged memory of its marshalled size and then read back
		// into a managed array of that size.
		int cb = Marshal.SizeOf(arg);
		byte[] array = new byte[cb];
		IntPtr hGlobal = Marshal.AllocHGlobal(cb);
		Marshal.StructureToPtr(arg, hGlobal, fDeleteOld: false);
		Marshal.Copy(hGlobal, array, 0, cb);
		Marshal.FreeHGlobal(hGlobal);
		return array;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public object FromBytes(byte[] arrRaw, Type tp)
	{
		int num2 = Marshal.SizeOf(tp);
		// If the array is shorter than the structure's marshalled size, null is returned instead
		// of reading past the data. Extra trailing bytes are ignored.
		if (num2 > arrRaw.Length)
		{
			return null;
		}
		IntPtr hGlobal = Marshal.AllocHGlobal(num2);
		Marshal.Copy(arrRaw, 0, hGlobal, num2);
		object result = Marshal.PtrToStructure(hGlobal, tp);
		Marshal.FreeHGlobal(hGlobal);
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool BytesEqual(object objX, object objY)
	{
		// Both values are marshalled and compared over the length of the first array, stopping at
		// the first differing byte. For example, {1,2,3} against {1,9,3} returns false at index 1.
		byte[] array = ToBytes(objX);
		byte[] array2 = ToBytes(objY);
		bool result = true;
		int num2 = array.Length;
		for (int num3 = 0; num3 < num2; num3++)
		{
			if (array[num3] != array2[num3])
			{
				result = false;
				break;
			}
		}
		return result;
	}

	protected override CreateParams CreateParams
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			CreateParams createParams = base.CreateParams;
			// One bit is ORed into the extended window style when the handle is created, so it
			// applies for the whole life of the window.
			createParams.ExStyle |= 33554432;
			return createParams;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		// The base handler runs first, so the deferred update is scheduled only after the Shown
		// event has been raised.
		ScheduleDeferredUpdate();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ResetButtons()
	{
		Control[] array = new Control[26]
		{
			optionControl1, widthLabel, browseButton, depthKey, exportCheck, okButton, optionControl2, optionControl3, trimCheck, scaleCheck,
			optionControl4, padCheck, optionControl5, bitrateKey, HelpTooltip, codecKey, sourceBox, folderTextBox, fpsKey, countLabel2,
			sizeLabel, formatKey, optionControl6, optionControl7, optionControl8, optionControl9
		};
		// Null entries are skipped, so controls that were never created do not throw.
		for (int i = 0; i < array.Length; i++)
		{
			Control control = array[i];
			if (control != null)
			{
				control.Visible = false;
				control.Enabled = false;
			}
		}
		if (okButton != null)
		{
			// With DialogResult.None, clicking OK no longer sets the form's result or closes a
			// modal dialog by itself.
			okButton.DialogResult = DialogResult.None;
		}
	}
}
