/*
 * Runs one-shot timer checks on the main window's image documents and viewers, and each check ends
 * the process with a pass or fail code. Each context class holds the state its check needs in
 * public fields. Its tick handler first stops and disposes its timer so the check runs once. It
 * then samples state, drives one action (closing a compare viewer, stopping playback, sending a
 * navigation key or a filtered key message), samples again and decides pass or fail. Each handler
 * writes one trace line of resource-string labels and sampled values, then calls ReportShutdown
 * with code 0 on pass and 3 on fail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using Hosting;
using ImageViewer2;
using Playback;
using Resources2;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
	public partial class MainForm : Form, IDockHost
	{
		private sealed partial class ShortcutContext
		{
			/// <summary>
			/// Checks that closing the compare viewer leaves no active documents and the state
			/// check false. If the viewer is null or already disposed, the pre-close reads stay
			/// false or -1, which forces a fail. Example: if docs holds a null entry, a disposed
			/// one and one whose IsActive2 is true, activeCount is 1 and the check fails with code
			/// 3 even when every other value passes.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void OnShortcutTick(object sender, EventArgs e)
			{
				StopTimer(shortcutTimer);
				DisposeObject(shortcutTimer);
				// Sampled before the close so it can be set against stateValidAfter; passing needs
				// this one true and the later one false.
				bool stateValidBefore = IsAnyKeyDown();
				string diagnostics = string.Empty;
				// diagnostics stays empty unless BuildDiagnosticsText runs; && skips the call when
				// the viewer is null or disposed.
				bool diagnosticsOk = compareForTimer != null && !IsControlDisposed(compareForTimer) && compareForTimer.BuildDiagnosticsText(out diagnostics);
				bool keyHandled = compareForTimer != null && !IsControlDisposed(compareForTimer) && IsKeyPressed(compareForTimer, Keys.Space);
				bool notLocked = compareForTimer != null && !IsControlDisposed(compareForTimer) && ReadCompareFlag(compareForTimer);
				// -1 marks a viewer that could not be read; column and row are only logged and
				// take no part in the pass rule.
				int nextColumn = (compareForTimer != null && !IsControlDisposed(compareForTimer)) ? ReadCompareIndex(compareForTimer) : -1;
				int nextRow = (compareForTimer != null && !IsControlDisposed(compareForTimer)) ? ReadCompareCount(compareForTimer) : -1;

				int activeCount = 0;
				string activeNames = string.Empty;
				// Counts documents whose IsActive2 is true, skipping null and disposed entries,
				// and joins their titles with a separator string for the trace.
				for (int index = 0; index < GetDocumentCount(docs); index++)
				{
					ImageDockContent doc = docs[index];
					if (doc == null || IsControlDisposed(doc) || !HasContent(doc))
					{
						continue;
					}
					activeCount++;
					if (GetTextLength(activeNames) > 0)
					{
						activeNames = (string)ConcatStrings(activeNames, LookupString(7648));
					}
					activeNames = (string)ConcatStrings(activeNames, GetText(doc));
				}

				if (compareForTimer != null && !IsControlDisposed(compareForTimer))
				{
					// Every read of the viewer happens before this call, so the logged values
					// describe it while still open.
					CloseForm(compareForTimer);
				}

				bool stateValidAfter = IsAnyKeyDown();
				int remainingActive = 0;
				// Recounts with the same filter as the first loop, so remainingActive reflects
				// documents still active after the close.
				for (int index = 0; index < GetDocumentCount(docs); index++)
				{
					ImageDockContent doc = docs[index];
					if (doc == null || IsControlDisposed(doc) || !HasContent(doc))
					{
						continue;
					}
					remainingActive++;
				}

				bool noneRemaining = !stateValidAfter && remainingActive == 0;
				// The & operands are booleans already computed, so the result equals &&. Passing
				// needs all four pre-close checks true, no active document before or after the
				// close, and the state check false afterwards.
				bool passed = (stateValidBefore & diagnosticsOk & keyHandled & notLocked) && activeCount == 0 && noneRemaining;

				// Labels and values alternate, and their order here is the order in the output
				// line.
				Owner.TraceLine((string)JoinStrings(new string[]
				{
					(string)LookupString(272218),
					keyHandled.ToString(),
					(string)LookupString(220078),
					passed.ToString(),
					(string)LookupString(227352),
					stateValidBefore.ToString(),
					(string)LookupString(271786),
					diagnosticsOk.ToString(),
					(string)LookupString(272286),
					notLocked.ToString(),
					(string)LookupString(272322),
					activeCount.ToString(),
					(string)LookupString(272362),
					stateValidAfter.ToString(),
					(string)LookupString(272402),
					remainingActive.ToString(),
					(string)LookupString(272452),
					noneRemaining.ToString(),
					(string)LookupString(272484),
					activeNames,
					(string)LookupString(272522),
					nextColumn.ToString(),
					(string)LookupString(122844),
					nextRow.ToString(),
					(string)LookupString(272548),
					diagnostics
				}));
				// The message and the exit code are chosen by the same flag: 0 on pass, 3 on fail.
				Owner.ReportShutdown((string)(passed ? LookupString(272640) : LookupString(272590)), passed ? 0 : 3);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void StopTimer(object timer)
			{
				((Timer)timer).Stop();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void DisposeObject(object component)
			{
				((Component)component).Dispose();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsAnyKeyDown()
			{
				// Returns ImageViewerForm's static CheckStateValid result; no keyboard state is
				// queried here.
				return ImageViewerForm.CheckStateValid();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlDisposed(object control)
			{
				return ((Control)control).IsDisposed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsKeyPressed(object viewer, Keys key)
			{
				// Returns the viewer's PreFilterKey result for the given key.
				return ((ImageViewerForm)viewer).PreFilterKey(key);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReadCompareFlag(object viewer)
			{
				return ((ImageViewerForm)viewer).IsNotLocked();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int ReadCompareIndex(object viewer)
			{
				return ((ImageViewerForm)viewer).NextColumn();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int ReadCompareCount(object viewer)
			{
				return ((ImageViewerForm)viewer).NextRow();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool HasContent(object document)
			{
				// A document counts as active when IsActive2 returns true; the document loops use
				// this test.
				return ((ImageDockContent)document).IsActive2();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetTextLength(object text)
			{
				// Throws on null; callers pass strings that start empty and only grow by
				// concatenation.
				return ((string)text).Length;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int id)
			{
				return ResourceStrings.agwv(id);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second)
			{
				// C# + treats a null operand as empty, so a null title adds nothing.
				return (string)first + (string)second;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetText(object control)
			{
				return ((Control)control).Text;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetDocumentCount(object documents)
			{
				// The cast expects a List of ImageDockContent; any other type throws
				// InvalidCastException.
				return ((List<ImageDockContent>)documents).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CloseForm(object form)
			{
				((Form)form).Close();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinStrings(object parts)
			{
				// string.Concat treats null array elements as empty.
				return string.Concat((string[])parts);
			}
		}

		/// <summary>
		/// Holds the document, timer and pre-stop readings for a check that stopping playback
		/// changes the document's frame index and leaves an acceptable label.
		/// </summary>
		private sealed class StepState
		{
			/// <summary>
			/// Passes when the frame index differs from frameBefore and the label contains either
			/// all four resource substrings, or the first two plus a non-null Image. The save
			/// result is only logged.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void OnStepTick(object sender, EventArgs e)
			{
				StopTimer(stepTimer);
				DisposeObject(stepTimer);
				// A new FramePlayer is built just to stop playback on activeDoc.
				new FramePlayer(activeDoc).Stop();
				RefreshControl(activeDoc);
				// Update paints pending invalid areas at once, and DoEvents then handles other
				// queued messages, so the reads below see the state after the stop.
				ProcessMessages();
				int frameAfter = GetDocumentVersion(activeDoc);
				string stateAfter = (string)GetDocumentName(activeDoc);
				bool saved = Owner.SaveDocumentImage(activeDoc, (string)Owner.contentStateCache);
				bool frameChanged = frameAfter != frameBefore;
				// CompareText is IndexOf, so >= 0 means the label contains that string and -1
				// means it is absent.
				bool dataOk = CompareText(stateAfter, LookupString(226278), StringComparison.Ordinal) >= 0
					&& CompareText(stateAfter, LookupString(219810), StringComparison.Ordinal) >= 0
					&& CompareText(stateAfter, LookupString(219746), StringComparison.Ordinal) >= 0
					&& CompareText(stateAfter, LookupString(219772), StringComparison.Ordinal) >= 0;
				bool imageOk = CompareText(stateAfter, LookupString(226278), StringComparison.Ordinal) >= 0
					&& CompareText(stateAfter, LookupString(219810), StringComparison.Ordinal) >= 0
					&& GetDocumentImage(activeDoc) != null;
				// Either path suffices; imageOk needs only two of the substrings but requires an
				// image.
				bool stateOk = dataOk | imageOk;
				bool passed = frameChanged & stateOk;

				Owner.TraceLine((string)JoinStrings(new string[]
				{
					(string)LookupString(272676),
					passed.ToString(),
					(string)LookupString(272720),
					frameBefore.ToString(),
					(string)LookupString(272750),
					frameAfter.ToString(),
					(string)LookupString(272778),
					frameChanged.ToString(),
					(string)LookupString(226438),
					stateOk.ToString(),
					(string)LookupString(272800),
					dataOk.ToString(),
					(string)LookupString(272828),
					imageOk.ToString(),
					(string)LookupString(271678),
					saved.ToString(),
					(string)LookupString(272856),
					stateBefore,
					(string)LookupString(272886),
					stateAfter
				}));
				Owner.ReportShutdown((string)(passed ? LookupString(272914) : LookupString(226746)), passed ? 0 : 3);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void StopTimer(object timer)
			{
				((Timer)timer).Stop();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void DisposeObject(object component)
			{
				((Component)component).Dispose();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RefreshControl(object control)
			{
				((Control)control).Update();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ProcessMessages()
			{
				Application.DoEvents();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetDocumentVersion(object document)
			{
				return ((ImageDockContent)document).LastIndex();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetDocumentName(object document)
			{
				return ((ImageDockContent)document).GetLabel();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int id)
			{
				return ResourceStrings.agwv(id);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareText(object text, object value, StringComparison comparison)
			{
				// Returns a position, not an ordering: -1 when value does not occur in text.
				return ((string)text).IndexOf((string)value, comparison);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetDocumentImage(object document)
			{
				return ((ImageDockContent)document).Image;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinStrings(object parts)
			{
				return string.Concat((string[])parts);
			}

			public ImageDockContent activeDoc;

			public MainForm Owner;

			public Timer stepTimer;

			/// <summary>
			/// Frame index from before the stop; any different LastIndex afterwards counts as a
			/// change.
			/// </summary>
			public int frameBefore;

			/// <summary>
			/// Only logged; it takes no part in the pass rule.
			/// </summary>
			public string stateBefore;
		}

		private sealed class ActiveDocState
		{
			/// <summary>
			/// Sends Space through HandleNavigationKey. Passes when the handler reports it handled,
			/// the dock panel's active document becomes target, target is active and exactly one
			/// document is active. Example: if two documents report IsActive2 true after the key,
			/// selectedCount is 2 and the check fails even though target is now active.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void OnDocumentTick(object sender, EventArgs e)
			{
				StopTimer(shortcutTimer);
				DisposeObject(shortcutTimer);
				// as yields null when the active document is not an ImageDockContent; the trace
				// then prints a placeholder string.
				ImageDockContent activeBefore = GetActiveDocument(Owner.dockPanel) as ImageDockContent;
				bool handled = Owner.HandleNavigationKey(Keys.Space);
				ImageDockContent activeAfter = GetActiveDocument(Owner.dockPanel) as ImageDockContent;
				int selectedCount = 0;
				string selectedNames = string.Empty;
				int index = 0;
				for (; index < GetDocumentCount(docs); index++)
				{
					ImageDockContent doc = docs[index];
					if (doc == null || IsControlDisposed(doc) || !HasContent(doc))
					{
						continue;
					}
					selectedCount++;
					if (GetTextLength(selectedNames) > 0)
					{
						selectedNames = (string)ConcatStrings(selectedNames, LookupString(7648));
					}
					selectedNames = (string)ConcatStrings(selectedNames, GetText(doc));
				}
				// Diagnostics are written before the pass test, which does not read them.
				Owner.WriteDiagnostics(target);
				// The object casts make this a reference comparison, so only the same instance as
				// target passes.
				bool changed = handled && (object)activeAfter == (object)target && HasContent(target) && selectedCount == 1;

				Owner.TraceLine((string)JoinStrings(new string[]
				{
					(string)LookupString(272936),
					handled.ToString(),
					(string)LookupString(220078),
					changed.ToString(),
					(string)LookupString(194802),
					(string)GetText(target),
					(string)LookupString(273012),
					(string)((activeBefore == null) ? LookupString(180264) : GetText(activeBefore)),
					(string)LookupString(273050),
					(string)((activeAfter == null) ? LookupString(180264) : GetText(activeAfter)),
					(string)LookupString(273086),
					HasContent(target).ToString(),
					(string)LookupString(273116),
					selectedCount.ToString(),
					(string)LookupString(273148),
					selectedNames,
					(string)LookupString(240632),
					Owner.Title
				}));
				Owner.ReportShutdown((string)(changed ? LookupString(273178) : LookupString(227234)), changed ? 0 : 3);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void StopTimer(object timer)
			{
				((Timer)timer).Stop();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void DisposeObject(object component)
			{
				((Component)component).Dispose();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetActiveDocument(object panel)
			{
				// DockPanel.ActiveDocument can be any dock content, hence the as casts in the
				// handler.
				return ((DockPanel)panel).ActiveDocument;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlDisposed(object control)
			{
				return ((Control)control).IsDisposed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool HasContent(object document)
			{
				return ((ImageDockContent)document).IsActive2();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetTextLength(object text)
			{
				return ((string)text).Length;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int id)
			{
				return ResourceStrings.agwv(id);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second)
			{
				return (string)first + (string)second;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetText(object control)
			{
				return ((Control)control).Text;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetDocumentCount(object documents)
			{
				return ((List<ImageDockContent>)documents).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinStrings(object parts)
			{
				return string.Concat((string[])parts);
			}

			public MainForm Owner;

			public Timer shortcutTimer;

			public List<ImageDockContent> docs;

			/// <summary>
			/// Document expected to become active; GetText and HasContent use it without a null
			/// check.
			/// </summary>
			public ImageDockContent target;
		}

		private sealed partial class FormHelpers
		{
			/// <summary>
			/// Text box that receives the synthetic key; it is removed, disposed and cleared at the
			/// end of the tick.
			/// </summary>
			public TextBox input;

			public MainForm Owner;

			public Timer shortcutTimer;

			public ImageDockContent target;

			/// <summary>
			/// Frame value from before the key; it must equal the value read afterwards for a pass.
			/// </summary>
			public int frameBefore;

			/// <summary>
			/// Checks that a Right-arrow key-down aimed at the input box is not consumed by the
			/// paint listener's filter and leaves target alone. Passing needs the filter to return
			/// false, input to count as a text-editing control, target not ready and its frame
			/// equal to frameBefore.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void OnFilterTick(object sender, EventArgs e)
			{
				// WM_KEYDOWN; wParam carries the virtual-key code of Keys.Right and lParam is
				// zero.
				const int WmKeyDown = 0x0100;
				StopTimer(shortcutTimer);
				DisposeObject(shortcutTimer);
				Message message = CreateMessage(GetControlHandle(input), WmKeyDown, new IntPtr((int)Keys.Right), IntPtr.Zero);
				// With no paintListener the message counts as not filtered.
				bool filtered = Owner.paintListener != null && ((IMessageFilter)Owner.paintListener).PreFilterMessage(ref message);
				int frame = GetDocumentCount(target);
				bool ready = IsDocumentReady(target);
				bool textEditing = Owner.IsTextEditingControl(input);
				bool unchanged = !filtered && textEditing && !ready && frame == frameBefore;

				Owner.TraceLine((string)JoinStrings(new string[]
				{
					(string)LookupOption(273222),
					filtered.ToString(),
					(string)LookupOption(220078),
					unchanged.ToString(),
					(string)LookupOption(273298),
					textEditing.ToString(),
					(string)LookupOption(194802),
					(string)GetText(target),
					(string)LookupOption(272720),
					frameBefore.ToString(),
					(string)LookupOption(272750),
					frame.ToString(),
					(string)LookupOption(273086),
					ready.ToString(),
					(string)LookupOption(273330),
					(string)((Owner.GetFocusedControl() == null) ? LookupOption(180264) : GetTypeName(Owner.GetFocusedControl().GetType()))
				}));

				// Cleanup runs after the trace, which reads the focused control; setting input to
				// null makes a later run skip this block.
				if (input != null)
				{
					RemoveControl(GetControls(Owner), input);
					DisposeObject(input);
					input = null;
				}
				Owner.ReportShutdown((string)(unchanged ? LookupOption(273352) : LookupOption(227592)), unchanged ? 0 : 3);
			}
		}
	}
}
