/*
 * Queues argument sets (mostly paths) as commands and runs them one at a time on the form's own
 * thread, the thread whose managed id is held in actionLimit. EnqueueItem stamps each command with
 * a rising sequence number. ScheduleStart posts OnRunScheduled through BeginInvoke, and the
 * actionIndex flag keeps more than one post from being pending. ProcessQueue puts work off on a
 * timer while another command, nesting depth or retry count is active; otherwise it dequeues one
 * command, brings the window forward and opens each path. The queue and the running flag are read
 * under cacheLock, and after each command Finish restarts the timer if work remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Docking3;
using Common;
using Hosting;
using Rendering5;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Casts the input to object[] and each item to string, so any other type throws
        /// InvalidCastException. Null or empty input gives an empty array. Null or empty items are
        /// dropped, as is any item ordinally equal to the loaded string; for example {"a", "",
        /// null, "b"} gives {"a", "b"} if neither matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string[] CollectStrings(object values)
        {
            if (values == null)
            {
                return new string[0];
            }
            object[] items = (object[])values;
            if (items.Length == 0)
            {
                return new string[0];
            }
            List<string> result = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                string item = (string)items[i];
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                if (string.Equals(item, LoadString(177236), StringComparison.Ordinal))
                {
                    continue;
                }
                result.Add(item);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Pre-increments actionTimestamp, so a counter at 0 hands out 1, then 2. The counter is
        /// not locked here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private long NextSequence()
        {
            actionTimestamp++;
            return actionTimestamp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnqueueItem(CaptureSource source, string[] args)
        {
            // The sequence is taken at enqueue time and the queue is first-in first-out, so
            // commands are dequeued in arrival order.
            pendingActions.Enqueue(new QueuedCommand(NextSequence(), source, args));
        }

        /// <summary>
        /// Removes at most one command under cacheLock; when the queue is empty it returns false
        /// and leaves command null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryDequeue(out QueuedCommand command)
        {
            command = null;
            lock (cacheLock)
            {
                if (pendingActions.Count <= 0)
                {
                    return false;
                }
                command = pendingActions.Dequeue();
                return true;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasQueuedItems()
        {
            lock (cacheLock)
            {
                return pendingActions.Count > 0;
            }
        }

        /// <summary>
        /// Reports work while a command is marked running or any command is still queued. Both
        /// values are read under the same lock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasPendingWork()
        {
            lock (cacheLock)
            {
                if (isActionRunning)
                {
                    return true;
                }
                return pendingActions.Count > 0;
            }
        }

        /// <summary>
        /// Also reports the three busy states (isActionQueued, actionRetries, actionDepth) that
        /// make ProcessQueue reschedule instead of dequeue. Any one of them is enough to return
        /// true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool NeedsRetry()
        {
            if (HasPendingWork())
            {
                return true;
            }
            if (isActionQueued)
            {
                return true;
            }
            if (actionRetries > 0)
            {
                return true;
            }
            return actionDepth > 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Start()
        {
            ScheduleStart();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ScheduleStart()
        {
            // Without a live handle BeginInvoke cannot post, so the call quietly does nothing.
            if (IsDisposed || Disposing || !IsHandleCreated)
            {
                return;
            }
            if (!HasPendingWork())
            {
                return;
            }
            // Only the caller that flips actionIndex from 0 to 1 posts a run; later callers
            // return, which keeps at most one posted run pending. After a successful post the flag
            // stays 1 in this method.
            if (Interlocked.CompareExchange(ref actionIndex, 1, 0) != 0)
            {
                return;
            }
            try
            {
                BeginInvoke(new Action(OnRunScheduled));
            }
            catch (ObjectDisposedException)
            {
                // The handle went away between the check and the post. Clearing the flag lets a
                // later ScheduleStart try again.
                Interlocked.Exchange(ref actionIndex, 0);
            }
            catch (InvalidOperationException)
            {
                Interlocked.Exchange(ref actionIndex, 0);
            }
        }

        /// <summary>
        /// Creates the single timer lazily, with a 200 ms default. Tick is wired only once, because
        /// creation happens only while actionTarget is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnsureTimer()
        {
            if (actionTarget != null)
            {
                return;
            }
            actionTarget = new System.Windows.Forms.Timer();
            actionTarget.Interval = 200;
            actionTarget.Tick += new EventHandler(OnActionTimerTick);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetTimer(int delay)
        {
            // A call from any other thread leaves the timer alone and goes through ScheduleStart
            // instead.
            if (Thread.CurrentThread.ManagedThreadId != actionLimit)
            {
                ScheduleStart();
                return;
            }
            EnsureTimer();
            // Stopping first makes the countdown restart from the new interval instead of
            // continuing the old one.
            actionTarget.Stop();
            // Clamps the interval to at least 1 ms; for example, a delay of 0 becomes 1.
            actionTarget.Interval = Math.Max(1, delay);
            Trace.WriteLine(string.Concat(LoadString(236906), actionTarget.Interval.ToString()));
            actionTarget.Start();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RunLoop()
        {
            // Runs the queue directly only on the form's thread; any other thread goes through
            // BeginInvoke via ScheduleStart.
            if (Thread.CurrentThread.ManagedThreadId == actionLimit)
            {
                Trace.WriteLine(LoadString(236978));
                ProcessQueue();
            }
            else
            {
                ScheduleStart();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessQueue()
        {
            if (IsDisposed || Disposing)
            {
                return;
            }
            if (Thread.CurrentThread.ManagedThreadId != actionLimit)
            {
                ScheduleStart();
                return;
            }
            // While the native window is disabled, the timer is stopped and nothing is rescheduled
            // here. Processing resumes only when something later calls ScheduleStart or starts the
            // timer.
            if (IsHandleCreated && !IsWindowEnabled(Handle))
            {
                if (actionTarget != null)
                {
                    actionTarget.Stop();
                }
                Trace.WriteLine(LoadString(237088));
                return;
            }
            // isActionQueued is true while this method is inside a command. A nested call retries
            // after 300 ms instead of starting a second command.
            if (isActionQueued)
            {
                Trace.WriteLine(LoadString(237198));
                ResetTimer(300);
                return;
            }
            // A positive nesting depth also puts the next command off by 300 ms.
            if (actionDepth > 0)
            {
                Trace.WriteLine(string.Concat(LoadString(237304), actionDepth.ToString()));
                ResetTimer(300);
                return;
            }
            // ProcessFiles raises actionRetries for its whole run, so a call made during it is put
            // off as well.
            if (actionRetries > 0)
            {
                Trace.WriteLine(string.Concat(LoadString(237410), actionRetries.ToString()));
                ResetTimer(300);
                return;
            }
            QueuedCommand command;
            // With nothing queued, the timer is stopped so it does not keep ticking while idle.
            if (!TryDequeue(out command))
            {
                if (actionTarget != null)
                {
                    actionTarget.Stop();
                }
                Trace.WriteLine(LoadString(237506));
                return;
            }
            // The timer is stopped before the command runs so a tick cannot start another command
            // part way through.
            if (actionTarget != null)
            {
                actionTarget.Stop();
            }
            // The payload is cast to string[]; any other payload type throws here.
            string[] args = (string[])GetRequestPayload(command);
            Trace.WriteLine(string.Concat(new string[] { LoadString(237596), GetRequestSequence(command).ToString(), LoadString(125636), GetRequestSource(command).ToString(), LoadString(237682), GetRequestPriority(command).ToString() }));
            // Set before the try and cleared in finally, so an exception from the window step or
            // ProcessFiles still clears the flag. Finish then schedules the rest of the queue.
            isActionQueued = true;
            try
            {
                ApplyWindowState3();
                ProcessFiles(args);
            }
            finally
            {
                isActionQueued = false;
                // If commands remain, the next one is started by the timer about 50 ms later.
                Finish(50);
            }
        }

        /// <summary>
        /// Only restarts the timer, and only when commands remain and the form is alive; it never
        /// runs a command itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Finish(int delay)
        {
            if (Thread.CurrentThread.ManagedThreadId != actionLimit)
            {
                ScheduleStart();
                return;
            }
            if (!HasQueuedItems())
            {
                return;
            }
            if (IsDisposed || Disposing)
            {
                return;
            }
            ResetTimer(delay);
        }

        /// <summary>
        /// Makes the form visible and in front before opening files. A minimized window is restored
        /// through WM_SYSCOMMAND/SC_RESTORE. A hidden window is shown maximized or with SW_SHOWNA
        /// (shown without activation): allowResize forces normal, an already maximized state stays
        /// maximized, and otherwise isCaptureEnabled decides. Activate is the fallback when
        /// SetForegroundWindow returns false or there is no handle.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyWindowState3()
        {
            const int WM_SYSCOMMAND = 0x0112;
            const int SC_RESTORE = 0xF120;
            const int SW_MAXIMIZE = 3;
            const int SW_SHOWNA = 8;

            if (AllowRedraw && !isPending)
            {
                ToggleMaximize();
            }
            if (IsHandleCreated)
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    SendMessage(Handle, WM_SYSCOMMAND, SC_RESTORE, 0);
                }
                else if (!Visible)
                {
                    bool maximize;
                    if (allowResize)
                    {
                        maximize = false;
                    }
                    else if (WindowState == FormWindowState.Maximized)
                    {
                        maximize = true;
                    }
                    else
                    {
                        maximize = isCaptureEnabled;
                    }
                    ShowWindow(Handle, maximize ? SW_MAXIMIZE : SW_SHOWNA);
                }
            }
            // Covers a form that ShowWindow did not make visible, or that has no handle yet.
            if (!Visible)
            {
                Show();
            }
            bool activated = false;
            if (IsHandleCreated)
            {
                activated = SetForegroundWindow(Handle);
                Trace.WriteLine(string.Concat(LoadString(237700), activated.ToString()));
            }
            if (!activated)
            {
                Activate();
            }
        }

        /// <summary>
        /// Returns without any other change unless the dock state check passes. It sets
        /// cacheInvalid and clears isCancelled even when args is null. actionRetries is raised for
        /// the run and lowered in finally, so ProcessQueue puts work off while files are opening.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessFiles(string[] args)
        {
            if (!HasDockState(fu.DockState2.None))
            {
                return;
            }
            cacheInvalid = true;
            isCancelled = false;
            if (args == null)
            {
                return;
            }
            string[] paths = CollectStrings(args);
            // Saves only when at least one path survived CollectStrings.
            if (paths.Length != 0)
            {
                SaveDocument();
            }
            actionRetries++;
            ApplyPendingState(paths.Length);
            try
            {
                int fileCount = 0;
                bool folderHandled = false;
                bool fileHandled = false;
                bool otherHandled = false;
                string[] folders = FilterAndSort(paths);
                // The session and options are created only when their list is non-empty. One
                // instance is shared by every path of that kind in this call.
                ImageSession session = folders.Length != 0 ? new ImageSession() : null;
                string[] files = CollectMatchingPaths(paths);
                FormOptions options = files.Length != 0 ? new FormOptions() : null;
                string[] others = CollectOtherPaths(paths);
                bool cancelled;
                // A cancel here ends the call before any path is opened; the finally block still
                // runs.
                bool replace = ConfirmReplace(others, out cancelled);
                if (cancelled)
                {
                    return;
                }
                // fileCount counts paths that exist as files, and every OpenDocument call receives
                // it; for example, three paths of which two are files give 2.
                for (int k = 0; k < paths.Length; k++)
                {
                    if (File.Exists(paths[k]))
                    {
                        fileCount++;
                    }
                }
                for (int index = 0; index < paths.Length; index++)
                {
                    string path = paths[index];
                    // Paths that are blank after trimming are skipped without changing the current
                    // item.
                    if (path.Trim() != "")
                    {
                        ImageDockContent content = null;
                        try
                        {
                            if (File.Exists(path))
                            {
                                if (fileHandled)
                                {
                                    SetCurrentItem(null);
                                    continue;
                                }
                                OpenDocument(ref content, path, fileCount, files, options);
                                // isCancelled is checked after each open; returning skips the
                                // remaining paths, and the finally block still runs.
                                if (isCancelled)
                                {
                                    return;
                                }
                                // When several files arrive and the dialog's Contrast is 2, the first
                                // OpenDocument call handles the whole set. The remaining file
                                // paths are then skipped with a null current item.
                                if (files != null && files.Length > 1 && GetToolbarRenderer() != null && GetToolbarRenderer().State.Contrast == 2)
                                {
                                    fileHandled = true;
                                }
                            }
                            else if (Directory.Exists(path))
                            {
                                if (folderHandled)
                                {
                                    SetCurrentItem(null);
                                    continue;
                                }
                                GetDockTheme().SetActiveItem(null);
                                ProcessImageCore(ref content, path, folders, index, session);
                                if (isCancelled)
                                {
                                    return;
                                }
                                // Device mode 2 behaves the same way for folders: the first folder
                                // call covers the others in folders.
                                if (GetDockTheme().Device.Mode == 2)
                                {
                                    folderHandled = true;
                                }
                            }
                            else if (IsOtherPath(path))
                            {
                                // In replace mode the first such path opens all of others with
                                // MatchMode.All, and later ones are skipped. Otherwise each path
                                // is opened alone with MatchMode.Exact. Either failure shows the
                                // error and stops the whole batch.
                                if (replace)
                                {
                                    if (otherHandled)
                                    {
                                        SetCurrentItem(null);
                                        continue;
                                    }
                                    string error;
                                    if (!TryOpenFromArguments(others, MatchMode.All, true, out content, out error))
                                    {
                                        MessageDialogs.ShowMessage(error, Translate(LoadString(231658)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                                        return;
                                    }
                                    otherHandled = true;
                                }
                                else
                                {
                                    string error;
                                    if (!TryOpenFromArguments(new string[] { path }, MatchMode.Exact, true, out content, out error))
                                    {
                                        MessageDialogs.ShowMessage(error, Translate(LoadString(231706)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // A path that is not a file, folder or other path still gets plain
                                // content titled with its file name.
                                content = new ImageDockContent(path, this, this);
                                content.Text = Path.GetFileName(path);
                            }
                        }
                        catch (ApplicationException ex)
                        {
                            // The error is shown for this path only and the loop moves on. content
                            // keeps whatever value the call left in it through ref.
                            MessageDialogs.ShowMessage(ex.Message, Translate(LoadString(167254)), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                        }
                        if (content != null)
                        {
                            // Opened content is shown, selected, given the fixed loaded name and
                            // made current; a path that yields nothing clears the current item.
                            ShowDocumentWithCallback(content, new Action<ImageDockContent>(OnDocumentShown));
                            ToggleItemSelection(content);
                            content.Name = LoadString(231748);
                            SetCurrentItem(content);
                        }
                        else
                        {
                            SetCurrentItem(null);
                        }
                    }
                }
            }
            finally
            {
                ResetState();
                // Undoes the increment made before the try, after ResetState has run.
                actionRetries--;
                Finish(50);
            }
        }

        /// <summary>
        /// Forwards straight to TraverseAndActivate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessItem(ImageDockContent item)
        {
            TraverseAndActivate(item);
        }
    }
}
