/*
 * Part of the main form: it checks lists of entries against fixed resource strings, and it writes
 * timestamped lines to three log files in the entry assembly's directory. It also runs two
 * scripted startup runs that open every input path as a docked image document, lay out the panel,
 * can save an image of it, and then close the program. Each log writer is gated by its own
 * instance flag: traceEnabled, ignoreErrors or isContentDirty. The exit helpers set an exit code
 * and then end the process, falling back to a plain ExitProcess call when that step throws. Both
 * runs share inputPaths, contentList, dockPanel and contentStateCache, end through RequestClose on
 * success and through ReportShutdown with code 4 on failure.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Cryptography;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

using Hosting;

namespace App.Docking4
{
    public partial class MainForm : Form, IImageHost
    {
        /// <summary>
        /// Returns true at the first entry that is neither empty (per IsEmptyEntry) nor ordinally
        /// equal to resource string 177236. A null argument, an empty array or an array of only
        /// such skipped entries gives false. The argument must be an object[], or the cast throws.
        /// </summary>
        private static bool IsIgnoredEntry(object entries)
        {
            if (entries == null)
            {
                return false;
            }
            object[] items = (object[])entries;
            for (int index = 0; index < items.Length; index++)
            {
                if (IsEmptyEntry(items[index]))
                {
                    continue;
                }
                if (TextEquals(items[index], (string)LoadString(177236), StringComparison.Ordinal))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same skip rule as IsIgnoredEntry, then returns true at the first remaining
        /// entry for which IsExistingEntry holds. Each item is cast to string, so a non-string item
        /// throws.
        /// </summary>
        private static bool IsKnownEntry(object entries)
        {
            if (entries == null)
            {
                return false;
            }
            object[] items = (object[])entries;
            for (int index = 0; index < items.Length; index++)
            {
                string entry = (string)items[index];
                if (IsEmptyEntry(entry))
                {
                    continue;
                }
                if (TextEquals(entry, (string)LoadString(177236), StringComparison.Ordinal))
                {
                    continue;
                }
                if (IsExistingEntry(entry))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when at least one entry survives the skip rule and every surviving
        /// entry passes IsSpecialSetting. For example, an empty string plus one special name gives
        /// true, while an empty array gives false.
        /// </summary>
        private static bool HasUnsupportedItem(object entries)
        {
            if (entries == null)
            {
                return false;
            }
            bool found = false;
            object[] items = (object[])entries;
            for (int index = 0; index < items.Length; index++)
            {
                string entry = (string)items[index];
                if (IsEmptyEntry(entry))
                {
                    continue;
                }
                if (TextEquals(entry, (string)LoadString(177236), StringComparison.Ordinal))
                {
                    continue;
                }
                // Records that a real entry was checked, so a list holding only skipped entries
                // returns false instead of a vacuous true.
                found = true;
                if (!IsSpecialSetting(entry))
                {
                    return false;
                }
            }
            return found;
        }

        /// <summary>
        /// Compares the entry's name from GetEntryName, ignoring case, against seven resource
        /// strings in turn and stops at the first match.
        /// </summary>
        private static bool IsSpecialSetting(object entry)
        {
            string name = (string)GetEntryName(entry);
            if (TextEquals(name, (string)LoadString(117344), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (TextEquals(name, (string)LoadString(117332), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (TextEquals(name, (string)LoadString(117416), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (TextEquals(name, (string)LoadString(117356), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (TextEquals(name, (string)LoadString(117368), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (TextEquals(name, (string)LoadString(117430), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return TextEquals(name, (string)LoadString(117380), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Empty values and the resource 177236 value are never flagged. Otherwise the syntax,
        /// alias and keyword checks are tried in that order, and the first one that holds decides.
        /// </summary>
        private static bool IsFlaggedValue(object value)
        {
            if (IsEmptyEntry(value))
            {
                return false;
            }
            if (TextEquals(value, (string)LoadString(177236), StringComparison.Ordinal))
            {
                return false;
            }
            if (IsFlagSyntax(value))
            {
                return true;
            }
            if (IsFlagAlias(value))
            {
                return true;
            }
            return IsFlagKeyword(value);
        }

        private static bool MatchesConfigName(object entry)
        {
            return TextEquals((string)GetEntryName(entry), (string)LoadString(117392), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the name matches either of two resource names, ignoring case.
        /// </summary>
        private static bool IsAlternateName(object entry)
        {
            string name = (string)GetEntryName(entry);
            return TextEquals(name, (string)LoadString(117404), StringComparison.OrdinalIgnoreCase) || TextEquals(name, (string)LoadString(117444), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The three path readers each join the entry assembly's directory with a different
        /// resource file name, and they are recomputed on every log write.
        /// </summary>
        private static string ReadStartupPath()
        {
            return (string)CombinePath(GetAssemblyDirectory(GetEntryAssembly()), (string)LoadString(214376));
        }

        private static string ReadDataPath()
        {
            return (string)CombinePath(GetAssemblyDirectory(GetEntryAssembly()), (string)LoadString(214424));
        }

        private static string ReadLogPath()
        {
            return (string)CombinePath(GetAssemblyDirectory(GetEntryAssembly()), (string)LoadString(214482));
        }

        /// <summary>
        /// Appends one line to the startup path: the current time formatted with resource format
        /// 125708, a separator, the message and a newline. Nothing is written while traceEnabled is
        /// false.
        /// </summary>
        private void TraceLine(string message)
        {
            if (!traceEnabled)
            {
                return;
            }
            AppendLogText(ReadStartupPath(), string.Concat(CurrentTime().ToString((string)LoadString(125708)), (string)LoadString(8688), message, NewLineText()));
        }

        /// <summary>
        /// Uses the same line format as TraceLine, but writes to the data path and is gated by
        /// ignoreErrors.
        /// </summary>
        private void LogInfo(string message)
        {
            if (!ignoreErrors)
            {
                return;
            }
            AppendLogText(ReadDataPath(), string.Concat(CurrentTime().ToString((string)LoadString(125708)), (string)LoadString(8688), message, NewLineText()));
        }

        /// <summary>
        /// Uses the same line format again, but writes to the log path and is gated by
        /// isContentDirty.
        /// </summary>
        private void LogWarning(string message)
        {
            if (!isContentDirty)
            {
                return;
            }
            AppendLogText(ReadLogPath(), string.Concat(CurrentTime().ToString((string)LoadString(125708)), (string)LoadString(8688), message, NewLineText()));
        }

        private void LogMessage(string message)
        {
            LogMessageAt(message, 0);
        }

        /// <summary>
        /// Acts only while isContentDirty is set. It logs the message with the exit code, sets that
        /// code, logs a second line and ends the process.
        /// </summary>
        private void LogMessageAt(string message, int exitCode)
        {
            if (!isContentDirty)
            {
                return;
            }
            LogWarning(string.Concat((string)LoadString(214540), message, (string)LoadString(214574), exitCode.ToString()));
            SetExitCode(exitCode);
            try
            {
                LogWarning(string.Concat((string)LoadString(214590), message));
                ExitProcess(exitCode);
            }
            catch
            {
                // If the second log write or ExitProcess throws, ExitProcess is tried once more
                // and any further exception is swallowed, so the method can still return.
                try
                {
                    ExitProcess(exitCode);
                }
                catch
                {
                }
            }
        }

        private void LogInfoMessage(string message)
        {
            LogInfoMessageAt(message, 0);
        }

        /// <summary>
        /// Mirrors LogMessageAt, but logs to the data path and is gated by ignoreErrors.
        /// </summary>
        private void LogInfoMessageAt(string message, int exitCode)
        {
            if (!ignoreErrors)
            {
                return;
            }
            LogInfo(string.Concat((string)LoadString(214540), message, (string)LoadString(214574), exitCode.ToString()));
            SetExitCode(exitCode);
            try
            {
                LogInfo(string.Concat((string)LoadString(214590), message));
                ExitProcess(exitCode);
            }
            catch
            {
                try
                {
                    ExitProcess(exitCode);
                }
                catch
                {
                }
            }
        }

        public void RequestClose(string reason)
        {
            RequestCloseAfter(reason, 0);
        }

        /// <summary>
        /// The reporter carries the owner and the reason into the delegate or timer handler that
        /// later shows the error and exits. When traceEnabled is false, the method returns before
        /// any trace, exit code or close happens.
        /// </summary>
        public void RequestCloseAfter(string reason, int delay)
        {
            MainForm.ErrorReporter reporter = new MainForm.ErrorReporter();
            reporter.owner = this;
            reporter.reason = reason;
            if (!traceEnabled)
            {
                return;
            }
            TraceLine(string.Concat((string)LoadString(214540), reporter.reason));
            SetExitCode(0);
            // With a positive delay, a WinForms timer fires after that many milliseconds and hands
            // the reporter to OnExitTimerTick. A zero or negative delay, or an exception while
            // setting up the timer, falls through to the immediate path.
            if (delay > 0)
            {
                try
                {
                    MainForm.ExitTimerHandler handler = new MainForm.ExitTimerHandler();
                    handler.errorReporter = reporter;
                    handler.exitTimer = new System.Windows.Forms.Timer();
                    handler.exitTimer.Interval = delay;
                    handler.exitTimer.Tick += new EventHandler(handler.OnExitTimerTick);
                    handler.exitTimer.Start();
                    // Returning here keeps the immediate close from also running once the timer is
                    // armed.
                    return;
                }
                catch
                {
                }
            }
            try
            {
                // ShowErrorAndExit runs through InvokeOnControl on this form. If that throws, the
                // process is ended directly with code 0.
                InvokeOnControl(this, new MethodInvoker(reporter.ShowErrorAndExit));
            }
            catch
            {
                try
                {
                    ExitProcess(0);
                }
                catch
                {
                }
            }
        }

        private void ReportShutdown(string reason, int exitCode)
        {
            // Works like RequestCloseAfter without a delay, but the reporter also carries the exit
            // code that it sets and shows. Both runs call this with code 4 when they fail.
            MainForm.ExitReporter reporter = new MainForm.ExitReporter();
            reporter.owner = this;
            reporter.reason = reason;
            reporter.exitCode = exitCode;
            if (!traceEnabled)
            {
                return;
            }
            TraceLine(string.Concat((string)LoadString(214540), reporter.reason, (string)LoadString(214574), reporter.exitCode.ToString()));
            SetExitCode(reporter.exitCode);
            try
            {
                InvokeOnControl(this, new MethodInvoker(reporter.ShowExitMessage));
            }
            catch
            {
                try
                {
                    ExitProcess(reporter.exitCode);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// With tracing off, the name goes to ShowError and the result is false. With tracing on,
        /// it is only traced and the result is true.
        /// </summary>
        private bool TryQueueName(string name)
        {
            if (!traceEnabled)
            {
                ShowError(name);
                return false;
            }
            TraceLine(string.Concat((string)LoadString(214616), name));
            return true;
        }

        private void RestoreContents()
        {
            try
            {
                // Opens the inputs in array order: each becomes an ImageDockContent titled with
                // its file name, is docked into dockPanel, configured, subscribed and traced. A
                // null inputPaths throws here and ends in the catch with code 4.
                for (int index = 0; index < ((Array)inputPaths).Length; index++)
                {
                    string path = (string)((object[])inputPaths)[index];
                    TraceLine(string.Concat((string)LoadString(216330), path));
                    ImageDockContent content = new ImageDockContent(path, (IDockHost)this, this);
                    SetControlText(content, GetFileName(path));
                    ShowInDockPanel(content, dockPanel);
                    ConfigureContent(content);
                    SubscribeDocumentEvents(content);
                    OpenTrace(content);
                    TraceLine(string.Concat((string)LoadString(216368), GetCaptionText(content), (string)LoadString(181062), GetContentSource(content)));
                }
                // FinishLoading runs once, after every document is docked and before the active
                // document is read.
                FinishLoading();
                // The command and flash options are steps on the opened document; the compare, page
                // and export options then take over the run and end the program themselves.
                ImageDockContent opened = GetActiveContent(dockPanel) as ImageDockContent;
                // HandleCommand runs only when currentName is set. FlashTarget always runs, with a
                // null argument when the active content is not an ImageDockContent.
                if (currentName != null)
                {
                    HandleCommand(opened);
                }
                FlashTarget(opened);
                // The order of these checks sets precedence: compare, then floating refresh, then
                // export. At most one of them runs, and each returns before the default layout and
                // close.
                if (isShowingDiff || isDiffAllowed)
                {
                    RunCompareSequence();
                    return;
                }
                if (isFloatingResizable)
                {
                    RefreshDocuments(opened);
                    return;
                }
                if (dockStateCache != null)
                {
                    ExportDocumentImage(opened);
                    return;
                }
                // The default path applies the rearranged layout, then traces the document names
                // and the active caption, or resource 180264 when nothing is active.
                ApplyRearrangeLayout(null, EventArgs.Empty);
                TraceLine(string.Concat((string)LoadString(216396), GetDocumentNames(contentList), (string)LoadString(183400), GetActiveContent(dockPanel) == null ? (string)LoadString(180264) : GetCaptionText((DockContent)GetActiveContent(dockPanel))));
                ImageDockContent active = GetActiveContent(dockPanel) as ImageDockContent;
                // Without an active image document the layout is applied again. Otherwise that
                // document becomes PreviewContent and is refreshed and updated before the layout
                // is reapplied, so the next trace shows the final state.
                if (active == null)
                {
                    ApplyRearrangeLayout(null, EventArgs.Empty);
                }
                else
                {
                    PreviewContent = active;
                    ApplyAction(active, fa.ActionKind.Refresh);
                    ApplyAction(active, fa.ActionKind.Refresh);
                    UpdateControl(active);
                    TraceLine(string.Concat((string)LoadString(216454), GetCaptionText(active), (string)LoadString(181062), GetContentSource(active)));
                    ApplyRearrangeLayout(null, EventArgs.Empty);
                }
                TraceLine(string.Concat((string)LoadString(216514), GetDocumentNames(contentList), (string)LoadString(183400), GetActiveContent(dockPanel) == null ? (string)LoadString(180264) : GetCaptionText((DockContent)GetActiveContent(dockPanel))));
                // When contentStateCache holds a path, dockPanel is rendered to that file and the
                // true or false result is traced.
                if (!IsNullOrEmptyText(contentStateCache))
                {
                    bool saved = SaveControlImage((Control)dockPanel, (string)contentStateCache);
                    TraceLine(string.Concat((string)LoadString(216574), saved.ToString(), (string)LoadString(215382), contentStateCache));
                }
                // Normal end of the run: RequestClose sets exit code 0 and closes without delay,
                // provided tracing is on.
                RequestClose((string)LoadString(214898));
            }
            catch (Exception error)
            {
                // Any exception from loading, layout or saving is traced with its type name and
                // message, and the run then shuts down with exit code 4.
                TraceLine(string.Concat((string)LoadString(216670), GetTypeName(GetExceptionType(error)), (string)LoadString(123126), GetExceptionMessage(error)));
                ReportShutdown((string)LoadString(216722), 4);
            }
        }

        /// <summary>
        /// This differs from RestoreContents only in using the full layout, in logging pane sizes
        /// instead of the active document, and in taking no option steps or runs.
        /// </summary>
        private void RebuildLayout()
        {
            try
            {
                for (int index = 0; index < ((Array)inputPaths).Length; index++)
                {
                    string path = (string)((object[])inputPaths)[index];
                    TraceLine(string.Concat((string)LoadString(216330), path));
                    ImageDockContent content = new ImageDockContent(path, (IDockHost)this, this);
                    SetControlText(content, GetFileName(path));
                    ShowInDockPanel(content, dockPanel);
                    ConfigureContent(content);
                    SubscribeDocumentEvents(content);
                    OpenTrace(content);
                    TraceLine(string.Concat((string)LoadString(216368), GetCaptionText(content), (string)LoadString(181062), GetContentSource(content)));
                }
                FinishLoading();
                // The full layout is applied once. The trace then lists the documents followed by
                // the dock panes, and LogContentSizes records each pane's size.
                ApplyFullLayout(null, EventArgs.Empty);
                TraceLine(string.Concat((string)LoadString(216772), GetDocumentNames(contentList), (string)LoadString(215272), GetDocumentNames(DockPanes)));
                LogContentSizes((string)LoadString(216814), DockPanes);
                // Uses the same optional save step as RestoreContents, with its own trace text.
                if (!IsNullOrEmptyText(contentStateCache))
                {
                    bool saved = SaveControlImage((Control)dockPanel, (string)contentStateCache);
                    TraceLine(string.Concat((string)LoadString(216846), saved.ToString(), (string)LoadString(215382), contentStateCache));
                }
                // Closes with its own resource reason, so the two runs can be told apart in the
                // startup log.
                RequestClose((string)LoadString(214954));
            }
            catch (Exception error)
            {
                // A failure is traced the same way as in RestoreContents and shuts down with exit
                // code 4, using this run's own reason string.
                TraceLine(string.Concat((string)LoadString(216938), GetTypeName(GetExceptionType(error)), (string)LoadString(123126), GetExceptionMessage(error)));
                ReportShutdown((string)LoadString(216986), 4);
            }
        }
    }
}
