/*
 * Gates a licensed feature area. Access depends only on whether LicenseManager reports an active
 * license. When it does not, the user is shown a warning naming the area and may then open the
 * license form. The warning combines the license manager's status text, or a resource fallback,
 * with a description of the DockState2 value. Each internal helper forwards a single call, and
 * every literal is a ResourceStrings.agwv id.
 */
using System;
using Resources2;
using System.Windows.Forms;
using LicensingUi;
using Licensing2;
using Common;
using fu;
using System.Runtime.CompilerServices;
namespace Session
{
  internal static class SessionGuard
  {
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool CheckSessionAccess(DockState2 state)
	{
	  // The expiration message is requested and then discarded. The answer comes only from
	  // HasActiveLicense, whatever state is passed in.
	  GetSessionState();
	  return IsSessionValid();
	}

	/// <summary>
	/// Returns true at once when access is allowed. Otherwise it shows an OK/Cancel warning and
	/// returns false whether the user cancels or opens and closes the license form. A caller that
	/// wants to go on after activation must run the check again.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool ShowConfirmation(object owner, DockState2 state)
	{
	  if (CanAccess(state))
	  {
		return true;
	  }
	  string text = (string)GetErrorMessage(state);
	  DialogResult dialogResult = MessageDialogs.ShowMessage(text, LoadResource(159064), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, true);
	  if (dialogResult != DialogResult.OK)
	  {
		return false;
	  }
	  LicenseForm form = new LicenseForm();
	  try
	  {
		// The owner is used only when it is a live control; a null or disposed owner falls back to
		// an ownerless modal dialog. A non-null owner that is not a Control throws
		// InvalidCastException in the disposed check.
		if (owner != null && !IsControlDisposed(owner))
		{
		  ShowDialogWithOwner(form, owner);
		}
		else
		{
		  ShowDialogModal(form);
		}
	  }
	  finally
	  {
		// The form is disposed even if showing it throws.
		if (form != null)
		{
		  DisposeObject(form);
		}
	  }
	  return false;
	}

	/// <summary>
	/// Uses the license manager's status text, or a resource fallback when that text is null or
	/// empty. It then appends a resource fragment, the area description and a closing resource
	/// fragment.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string BuildErrorMessage(DockState2 state)
	{
	  string text = (string)GetStoredValue();
	  if (IsEmptyString(text))
	  {
		text = (string)LoadResource(250884);
	  }
	  return (string)ConcatFour(text, LoadResource(251004), GetStatusDescription(state), LoadResource(251030));
	}

	/// <summary>
	/// Eight DockState2 values map to resource strings. Any other value falls back to its enum
	/// name, or to its number if the value is not defined in the enum.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string DescribeStatus(DockState2 state)
	{
	  switch (state)
	  {
		case DockState2.General:
		  return (string)LoadResource(251110);
		case DockState2.init_pg:
		  return (string)LoadResource(251132);
		case DockState2.Video_Capture:
		  return (string)LoadResource(4504);
		case DockState2.Measurement:
		  return (string)LoadResource(251154);
		case DockState2.Export:
		  return (string)LoadResource(251172);
		case DockState2.Analysis:
		  return (string)LoadResource(251192);
		case DockState2.init_pc:
		  return (string)LoadResource(246814);
		case DockState2.Video_Playback:
		  return (string)LoadResource(251218);
		default:
		  return state.ToString();
	  }
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetSessionState()
	{
	  return LicenseManager.GetExpirationMessage();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsSessionValid()
	{
	  return LicenseManager.HasActiveLicense();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool CanAccess(DockState2 state)
	{
	  return CheckSessionAccess(state);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetErrorMessage(DockState2 state)
	{
	  return BuildErrorMessage(state);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object LoadResource(int id)
	{
	  return ResourceStrings.agwv(id);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsControlDisposed(object control)
	{
	  return ((Control)control).IsDisposed;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowDialogWithOwner(object form, object owner)
	{
	  return ((Form)form).ShowDialog((IWin32Window)owner);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowDialogModal(object form)
	{
	  return ((Form)form).ShowDialog();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeObject(object value)
	{
	  ((IDisposable)value).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetStoredValue()
	{
	  return LicenseManager.GetStatusMessage();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsEmptyString(object value)
	{
	  return string.IsNullOrEmpty((string)value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetStatusDescription(DockState2 state)
	{
	  return DescribeStatus(state);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatFour(object first, object second, object third, object fourth)
	{
	  return string.Concat((string)first, (string)second, (string)third, (string)fourth);
	}
  }
}
