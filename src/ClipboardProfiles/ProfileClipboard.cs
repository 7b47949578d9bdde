/*
 * Puts a parameter profile on the system clipboard and reads it back, with an in-memory fallback.
 * CopyProfileToClipboard serializes the profile to JSON and writes it under a resource-named
 * custom format and as Unicode text. It also caches a profile object and records the clipboard
 * sequence number. TryPasteProfile reads the custom format first. If that yields nothing, it
 * serves the cache only while the sequence number is unchanged. The changed event is held in a
 * delegate field that is updated lock-free and raised after each copy.
 */
using System.Windows.Forms;
using PixelScope;
using PixelScope.Serialization;
using Globalization2;
using ProfileBridge;
using Resources2;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace ClipboardProfiles
{
	internal static class ProfileClipboard
	{
		/// <summary>
		/// Last profile copied or pasted, shared by copy and paste; it is served only while
		/// clipboardSequence still equals the live sequence number.
		/// </summary>
		private static object cachedProfile;

		/// <summary>
		/// Sequence number recorded right after this process last wrote or successfully read the
		/// clipboard; a different live number means another writer has changed it since.
		/// </summary>
		private static uint clipboardSequence;

		/// <summary>
		/// Backing delegate for the changed event; it is replaced whole on each add or remove,
		/// never mutated in place.
		/// </summary>
		private static EventHandler changedHandler;

		[DllImport("USER32.DLL", EntryPoint = "GetClipboardSequenceNumber")]
		private static extern uint GetClipboardSequenceNumberNative();

		/// <summary>
		/// The clipboard's change count; where user32 is missing (Mono) it stays 0, so the cached
		/// profile is served until this process copies again.
		/// </summary>
		private static uint GetClipboardSequenceNumber()
		{
			try
			{
				return GetClipboardSequenceNumberNative();
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			return 0;
		}

		/// <summary>
		/// Adds a subscriber with a compare-and-swap loop, so no lock is needed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddChangedHandler(object value)
		{
			EventHandler handler = ProfileClipboard.changedHandler;
			while (true)
			{
				EventHandler original = handler;
				EventHandler updated = (EventHandler)ProfileClipboard.CombineHandlers(original, value);
				// The exchange succeeds only if the field still holds the delegate read earlier;
				// otherwise the loop retries with the value another thread stored, so no
				// concurrent subscription is lost.
				handler = Interlocked.CompareExchange<EventHandler>(ref ProfileClipboard.changedHandler, updated, original);
				if ((object)handler == (object)original)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Mirror of AddChangedHandler using Delegate.Remove, with the same retry-on-contention
		/// loop.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RemoveChangedHandler(object value)
		{
			EventHandler handler = ProfileClipboard.changedHandler;
			while (true)
			{
				EventHandler original = handler;
				EventHandler updated = (EventHandler)ProfileClipboard.RemoveHandlers(original, value);
				handler = Interlocked.CompareExchange<EventHandler>(ref ProfileClipboard.changedHandler, updated, original);
				if ((object)handler == (object)original)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Serializes the profile, caches it, writes it to the clipboard, records the sequence
		/// number and notifies subscribers, in that order; a null profile throws before any state
		/// changes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CopyProfileToClipboard(object profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException((string)ProfileClipboard.GetResourceString(150284));
			}
			// Serialization runs before anything is cached, so a profile that cannot be converted
			// throws here and leaves the cache and clipboard untouched.
			string text = (string)ProfileClipboard.ConvertToString(profile);
			// The cache holds the result of ProfileSerializer.ParseProfileOrNull for this profile
			// rather than the caller's reference.
			ProfileClipboard.cachedProfile = ProfileClipboard.CloneProfile(profile);
			try
			{
				DataObject dataObject = new DataObject();
				// The same JSON goes under the custom format, which TryPasteProfile reads, and as
				// Unicode text for other applications; passing true to SetDataObject keeps the
				// data on the clipboard after the process exits.
				ProfileClipboard.SetClipboardData(dataObject, ProfileClipboard.GetResourceString(155140), false, text);
				ProfileClipboard.SetClipboardText(dataObject, text, TextDataFormat.UnicodeText);
				ProfileClipboard.SetClipboardObject(dataObject, true);
			}
			catch
			{
			}
			// Read after the write, so a later paste sees an equal number unless someone else
			// writes. If the write failed and was swallowed, the number is unchanged and the cache
			// still answers pastes.
			ProfileClipboard.clipboardSequence = ProfileClipboard.GetClipboardSequenceNumber();
			// Copying the field to a local first means a concurrent removal cannot null it between
			// the check and the call.
			EventHandler eventHandler = ProfileClipboard.changedHandler;
			if (eventHandler != null)
			{
				ProfileClipboard.RaiseHandler(eventHandler, null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Public paste entry point: on success it returns the result of a further CloneProfile
		/// call rather than the cached instance. A failure in that step turns into false, with the
		/// exception message as the error.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryGetProfileFromClipboard(out PixelScopeParameterProfile profile, out string error)
		{
			PixelScopeParameterProfile pasted;
			if (ProfileClipboard.TryPasteProfile(out pasted, out error))
			{
				try
				{
					profile = (PixelScopeParameterProfile)ProfileClipboard.CloneProfile(pasted);
					return true;
				}
				catch (Exception ex)
				{
					profile = null;
					error = (string)ProfileClipboard.GetErrorMessage(ex);
					return false;
				}
			}
			profile = null;
			return false;
		}

		/// <summary>
		/// Tries the clipboard first, then the cache, then reports an error. The sequence number is
		/// taken before reading, so a successful read records the number that matches the data just
		/// parsed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool TryPasteProfile(out PixelScopeParameterProfile profile, out string error)
		{
			profile = null;
			error = null;
			uint sequence = ProfileClipboard.GetClipboardSequenceNumber();
			try
			{
				if (ProfileClipboard.ClipboardHasData(ProfileClipboard.GetResourceString(155140)))
				{
					string text = ProfileClipboard.GetClipboardData(ProfileClipboard.GetResourceString(155140)) as string;
					// Whitespace-only text counts as no data and falls through to the cache check.
					if (!ProfileClipboard.IsBlank(text))
					{
						profile = (PixelScopeParameterProfile)ProfileClipboard.ParseProfile(text);
						ProfileClipboard.cachedProfile = profile;
						// A parsed profile replaces the cache and stamps it with the current
						// sequence, so later pastes can use it even if the clipboard read fails.
						ProfileClipboard.clipboardSequence = sequence;
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				// A parse or clipboard failure is kept but does not end the method. The cache
				// below may still return true, in which case error keeps this message.
				error = (string)ProfileClipboard.GetErrorMessage(ex);
			}
			// Example: copy records sequence 7; if a later read finds no custom format and the
			// live number is still 7, the cached profile is returned.
			if (ProfileClipboard.cachedProfile != null && sequence == ProfileClipboard.clipboardSequence)
			{
				profile = (PixelScopeParameterProfile)ProfileClipboard.cachedProfile;
				return true;
			}
			// Once another writer has bumped the sequence, the cache is dropped for good, even if
			// the numbers match again later.
			if (sequence != ProfileClipboard.clipboardSequence)
			{
				ProfileClipboard.cachedProfile = null;
			}
			// A generic locale-selected message is used only when no exception message was
			// captured.
			if (ProfileClipboard.IsEmpty(error))
			{
				error = (string)ProfileClipboard.FormatMessage(ProfileClipboard.GetResourceString(155204), ProfileClipboard.GetResourceString(155314));
			}
			return false;
		}

		/// <summary>
		/// True only when a profile can be pasted, it passes ProfileMapper.HasIncludedSection for
		/// section, and current passes ProfileMapper.IsSectionSupported; evaluation stops at the
		/// first false. The paste step may refresh the cache as a side effect.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool MatchesProfile(object current, object section)
		{
			PixelScopeParameterProfile profile;
			string error;
			return ProfileClipboard.TryPasteProfile(out profile, out error) && profile != null && ProfileClipboard.AreEquivalent(profile, section) && ProfileClipboard.IsCompatible(current, section);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CombineHandlers(object first, object second)
		{
			return Delegate.Combine((Delegate)first, (Delegate)second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object RemoveHandlers(object source, object value)
		{
			return Delegate.Remove((Delegate)source, (Delegate)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetResourceString(int id)
		{
			return ResourceStrings.agwv(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConvertToString(object profile)
		{
			return ProfileSerializer.ProfileToJson((PixelScopeParameterProfile)profile);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CloneProfile(object profile)
		{
			return ProfileSerializer.ParseProfileOrNull((PixelScopeParameterProfile)profile);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetClipboardData(object dataObject, object format, bool autoConvert, object data)
		{
			((DataObject)dataObject).SetData((string)format, autoConvert, data);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetClipboardText(object dataObject, object text, TextDataFormat format)
		{
			((DataObject)dataObject).SetText((string)text, format);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetClipboardObject(object data, bool copy)
		{
			Clipboard.SetDataObject(data, copy);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseHandler(object handler, object sender, object args)
		{
			((EventHandler)handler).Invoke(sender, (EventArgs)args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetErrorMessage(object exception)
		{
			return ((Exception)exception).Message;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ClipboardHasData(object format)
		{
			return Clipboard.ContainsData((string)format);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetClipboardData(object format)
		{
			return Clipboard.GetData((string)format);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsBlank(object text)
		{
			return string.IsNullOrWhiteSpace((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ParseProfile(object json)
		{
			return ProfileSerializer.ParseProfileJson((string)json);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEmpty(object text)
		{
			return string.IsNullOrEmpty((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatMessage(object first, object second)
		{
			return CultureHelper.SelectByLocale(first, second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreEquivalent(object profile, object section)
		{
			return ProfileMapper.HasIncludedSection(profile, section);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsCompatible(object profile, object section)
		{
			return ProfileMapper.IsSectionSupported(profile, section);
		}
	}
}
