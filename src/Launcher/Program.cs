/*
 * Starts the desktop application and makes sure only one instance runs per install folder. It sets
 * up an optional startup trace, runs one-shot commands, parses the arguments and applies the
 * stored culture. It then uses a named mutex, a named ready event and named pipes to decide
 * whether to become the primary instance or to hand its arguments to one that is already running.
 * The primary instance runs license activation, builds the main window and runs pipe listeners.
 * These listeners queue forwarded arguments and pass them to the window one at a time on the UI
 * thread. A finally block takes all of this down in order once the message loop ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Docking4;
using AppStorage;
using Cache.Refresh;
using Common;
using CrashReporting;
using FileManifests;
using LicenseVerification;
using Licensing2;
using Localization;

namespace Launcher
{
    /* Program 注释
     * 应用启动入口，负责启动跟踪日志、启动参数处理、单实例协调、授权检查以及主窗口的创建与运行。
     */
    static partial class Program
    {
        // 进程退出码
        private static int exitCode;

        // 是否为转发启动
        private static bool isSecondaryLaunch;

        // 用于区分安装目录的实例后缀
        private static readonly string instanceSuffix;

        // 是否使用固定名称
        private static readonly bool useFallbackNames;

        // 单实例互斥量名称
        private static readonly string mutexName;

        // 跨会话共享管道名称
        private static readonly string sharedPipeName;

        // 当前会话专属管道名称
        private static readonly string sessionPipeName;

        // 主进程就绪事件名称
        private static readonly string readyEventName;

        // 是否写入启动跟踪日志
        private static bool traceEnabled;

        // 启动跟踪日志路径
        private static string traceLogPath;

        // 启动跟踪计时器
        private static readonly Stopwatch traceStopwatch;

        // 上一次跟踪记录的计时刻度
        private static long lastTraceTicks;

        // 启动跟踪写入锁
        private static readonly object traceLock;

        /// <summary>
        /// ForwardOrExit uses this to end the process at once with a given code, which skips the
        /// shutdown work that Environment.Exit would run.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool TerminateProcess(IntPtr processHandle, uint exitCode);

        /// <summary>
        /// Returns the process id of whoever owns the server end of a connected pipe. The
        /// same-session check and the foreground grant both use it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeServerProcessId(IntPtr pipe, out uint serverProcessId);

        /// <summary>
        /// Windows restricts which processes may bring a window to the front; a launcher calls this
        /// to pass that right to the instance that receives its arguments.
        /// </summary>
        [DllImport("USER32.DLL", SetLastError = true)]
        private static extern bool AllowSetForegroundWindow(uint processId);

        /* Program 静态构造注释
         * 根据安装目录后缀和当前会话生成互斥量、管道与就绪事件名称
         */
        static Program()
        {
            // Defaults to 1, so a later ForwardOrExit(exitCode) reports failure unless SetExitCode
            // stored another value first.
            exitCode = 1;
            instanceSuffix = (string)StorageLocator.GetAppFolderName();
            useFallbackNames = StorageLocator.IsFallbackFolderName();
            // With fallback folder names the names are fixed. Otherwise the folder suffix is
            // appended, so installs in different folders get separate mutexes and pipes and never
            // forward to each other. The mutex and shared pipe names carry no session id.
            mutexName = useFallbackNames ? ir.ResourceStrings.agwv(160752) : ir.ResourceStrings.agwv(160684) + instanceSuffix;
            sharedPipeName = useFallbackNames ? ir.ResourceStrings.agwv(160884) : ir.ResourceStrings.agwv(160818) + instanceSuffix;
            // The session pipe is the shared name plus a separator and the session id; for
            // example, session 2 gives sharedPipeName + separator + "2". Each session therefore
            // listens on its own pipe.
            sessionPipeName = string.Concat(sharedPipeName, ir.ResourceStrings.agwv(160948), GetCurrentSessionId().ToString());
            string readyEventBase = useFallbackNames ? ir.ResourceStrings.agwv(161048) : ir.ResourceStrings.agwv(160968) + instanceSuffix;
            // The ready event is built the same way, so a launcher only waits on the readiness of
            // an instance in its own session.
            readyEventName = string.Concat(readyEventBase, ir.ResourceStrings.agwv(160948), GetCurrentSessionId().ToString());
            // The stopwatch starts during type initialisation, so trace times count from just
            // before Main runs.
            traceStopwatch = Stopwatch.StartNew();
            traceLock = new object();
        }

        /* Program.GetCurrentSessionId 注释
         * 返回:
         *   int 当前进程所在的会话编号
         */
        private static int GetCurrentSessionId()
        {
            // The Process object is disposed right after SessionId is read. The constructor calls
            // this twice, and IsServerInSameSession calls it again.
            using (Process process = Process.GetCurrentProcess())
            {
                return process.SessionId;
            }
        }

        /* Program.SetExitCode 注释
         * 参数:
         *   code defaultValue 退出码
         */
        internal static void SetExitCode(int code)
        {
            // The field feeds later ForwardOrExit calls; Environment.ExitCode is what the process
            // reports when a void Main returns normally.
            exitCode = code;
            Environment.ExitCode = code;
        }

        /* Program.ForwardOrExit 注释
         * 记录退出码、刷新控制台输出后结束进程；转发启动时直接终止当前进程
         * 参数:
         *   code defaultValue 退出码
         */
        internal static void ForwardOrExit(int code)
        {
            SetExitCode(code);

            // 刷新控制台输出
            try
            {
                // The flush comes first because TerminateProcess ends the process without the
                // runtime flushing buffered console writers.
                Console.Out.Flush();
                Console.Error.Flush();
            }
            catch
            {
            }

            if (isSecondaryLaunch)
            {
                try
                {
                    // Only a secondary launch terminates itself directly. If the call returns
                    // false or throws, control falls through to Environment.Exit.
                    if (TerminateProcess(Process.GetCurrentProcess().Handle, (uint)code))
                        return;
                }
                catch
                {
                }
            }

            // This is the normal exit path; it runs the runtime's regular shutdown with the stored
            // code.
            Environment.Exit(code);
        }

        /* Program.WriteLogEntry 注释
         * 写入一条启动跟踪记录，包含累计耗时和距上一条记录的耗时
         * 参数:
         *   message defaultValue 记录内容
         */
        internal static void WriteLogEntry(string message)
        {
            // Returns before any formatting, so untraced runs pay almost nothing per call.
            if (!traceEnabled)
                return;

            try
            {
                // The lock keeps the read and update of lastTraceTicks together with the file
                // append, so entries from the UI and listener threads keep their order and their
                // deltas stay correct.
                lock (traceLock)
                {
                    long ticks = traceStopwatch.ElapsedTicks;
                    double elapsedMilliseconds = traceStopwatch.Elapsed.TotalMilliseconds;
                    // A lastTraceTicks of 0 means no earlier entry, so the delta equals the total.
                    // For example, with a Frequency of 10,000,000, entries at ticks 30,000,000 and
                    // 30,025,000 give 25,000 * 1000 / 10,000,000 = 2.5 ms.
                    double deltaMilliseconds = lastTraceTicks == 0L
                        ? elapsedMilliseconds
                        : (ticks - lastTraceTicks) * 1000d / Stopwatch.Frequency;
                    lastTraceTicks = ticks;

                    // Each line holds a timestamp, the total ms, the ms since the previous entry,
                    // and the message, in that order.
                    string line = string.Concat(new string[]
                    {
                        DateTime.Now.ToString(ir.ResourceStrings.agwv(125708)),
                        ir.ResourceStrings.agwv(158162),
                        elapsedMilliseconds.ToString(ir.ResourceStrings.agwv(158038)),
                        ir.ResourceStrings.agwv(158180),
                        deltaMilliseconds.ToString(ir.ResourceStrings.agwv(158038)),
                        ir.ResourceStrings.agwv(158202),
                        message,
                        Environment.NewLine
                    });
                    AppendTrace(line);
                }
            }
            catch
            {
            }
        }

        /* Program.InitializeStartupTrace 注释
         * 根据环境变量或启动参数决定是否开启启动跟踪，并写入首行信息
         * 参数:
         *   args defaultValue 启动参数数组
         */
        private static void InitializeStartupTrace(string[] args)
        {
            // Tracing turns on if either environment variable holds an accepted value or the
            // arguments contain the trace switch. This is evaluated once, so later changes have no
            // effect.
            traceEnabled = IsEnvironmentFlagSet(ir.ResourceStrings.agwv(158212))
                || IsEnvironmentFlagSet(ir.ResourceStrings.agwv(158264))
                || ArrayContainsFlag(args, ir.ResourceStrings.agwv(158326));
            if (!traceEnabled)
                return;

            // The log goes next to the executable at first; AppendTrace may move it to the temp
            // folder.
            traceLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ir.ResourceStrings.agwv(158370));

            // The header records the base folder, the executable path and the arguments joined
            // together; null arguments join as an empty list.
            string header = string.Concat(new string[]
            {
                DateTime.Now.ToString(ir.ResourceStrings.agwv(125708)),
                ir.ResourceStrings.agwv(158418),
                AppDomain.CurrentDomain.BaseDirectory,
                ir.ResourceStrings.agwv(158496),
                Application.ExecutablePath,
                ir.ResourceStrings.agwv(158514),
                string.Join(ir.ResourceStrings.agwv(8688), args ?? new string[0]),
                ir.ResourceStrings.agwv(158534),
                Environment.NewLine
            });
            AppendTrace(header);
        }

        /* Program.IsEnvironmentFlagSet 注释
         * 参数:
         *   variableName defaultValue 环境变量名称
         * 返回:
         *   bool 环境变量是否为开启值
         */
        private static bool IsEnvironmentFlagSet(string variableName)
        {
            string value = Environment.GetEnvironmentVariable(variableName);
            // An unset variable yields null and matches none of the three accepted values, so the
            // result is false. Matching ignores case.
            return string.Equals(value, ir.ResourceStrings.agwv(124864), StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, ir.ResourceStrings.agwv(158540), StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, ir.ResourceStrings.agwv(158552), StringComparison.OrdinalIgnoreCase);
        }

        /* Program.ArrayContainsFlag 注释
         * 参数:
         *   args defaultValue 启动参数数组
         *   flag defaultValue 要查找的开关
         * 返回:
         *   bool 参数中是否包含该开关（忽略大小写）
         */
        private static bool ArrayContainsFlag(string[] args, string flag)
        {
            // Null arguments or an empty flag give false instead of throwing.
            if (args == null || string.IsNullOrEmpty(flag))
                return false;

            for (int index = 0; index < args.Length; index++)
            {
                // The whole argument must equal the flag, ignoring case; a form such as flag=value
                // does not match.
                if (string.Equals(args[index], flag, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /* Program.ContainsStartupFlag 注释
         * 参数:
         *   args defaultValue 启动参数数组
         * 返回:
         *   bool 参数中是否包含启动开关
         */
        internal static bool ContainsStartupFlag(string[] args)
        {
            // This is a whole-argument, case-insensitive test for a single switch, done through
            // ArrayContainsFlag.
            return ArrayContainsFlag(args, ir.ResourceStrings.agwv(158562));
        }

        /* Program.AppendTrace 注释
         * 追加写入启动跟踪日志，程序目录不可写时改写到临时目录
         * 参数:
         *   text defaultValue 日志内容
         */
        private static void AppendTrace(string text)
        {
            // 如果路径为空使用程序目录
            if (string.IsNullOrEmpty(traceLogPath))
                traceLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ir.ResourceStrings.agwv(158370));

            // 写入到文件
            try
            {
                // File.AppendAllText creates the file if it is missing. An unwritable program
                // folder throws and leads to the temp fallback.
                File.AppendAllText(traceLogPath, text);
            }
            catch
            {
                // 改为写入临时目录
                try
                {
                    // The fallback uses a different file name in the temp folder. traceLogPath
                    // keeps this value, so later entries go straight there without trying the
                    // program folder again.
                    traceLogPath = Path.Combine(Path.GetTempPath(), ir.ResourceStrings.agwv(158598));
                    File.AppendAllText(traceLogPath, text);
                }
                catch
                {
                }
            }
        }

        /* Program.Main 注释
         * 应用入口，负责启动跟踪、启动命令、单实例协调、授权检查和主窗口运行
         * 参数:
         *   args defaultValue 启动参数数组
         */
        [STAThread]
        static void Main(string[] args)
        {
            // The outer try also catches exceptions thrown from the inner finally. It writes a
            // diagnostic file and either shows the error or exits.
            try
            {
                // 单实例协调器，用于接收其他启动进程转发的参数
                PipeCoordinator singleInstanceCoordinator;
                // 主进程就绪后发出的信号
                EventWaitHandle singleInstanceReadyEvent;
                // Shell 传入的启动清单路径
                string shellOpenManifestPath;
                // 主窗口
                MainForm mainForm;

                // Tracing is set up before anything else so every later step can log.
                InitializeStartupTrace(args);

                // 程序启动的最初诊断记录
                WriteLogEntry(ir.ResourceStrings.agwv(158668));

                // 处理只需执行命令后退出的启动方式
                if (ep.StartupCommands.TryRunCommand(args))
                {
                    // One-shot commands exit here, before any mutex, pipe or window exists; the
                    // exit code comes from StartupCommands.
                    Environment.ExitCode = ep.StartupCommands.GetExitCode();
                    return;
                }

                // 解析启动参数和启动清单，失败时提示并退出
                string[] og;
                string startupBaselineMessage;
                // On success, og holds the arguments to use and a shell manifest path may be
                // returned. On failure the message is shown and Main returns before any
                // single-instance object is created.
                if (!FileManifest.TryParseArguments(args, out og, out shellOpenManifestPath, out startupBaselineMessage))
                {
                    MessageDialogs.ShowMessage(startupBaselineMessage, ir.ResourceStrings.agwv(6846), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, true);
                    return;
                }
                // Everything after this point, including forwarding to a running instance, uses
                // the parsed arguments.
                args = og;

                WriteLogEntry(ir.ResourceStrings.agwv(158708));
                // 应用保存的界面语言
                CultureSettings.ApplyStoredCulture();

                WriteLogEntry(ir.ResourceStrings.agwv(158758));

                // 判断本次启动是否为转发启动
                isSecondaryLaunch = IsSecondaryLaunch(args);

                // 单实例互斥量对象
                Mutex mutex = null;
                // These start as null so the finally block can tell what was actually created.
                singleInstanceReadyEvent = null;

                // 当前进程是否持有单实例互斥量
                bool ownsMutex = false;
                // 刷新定时器是否已启动
                bool refreshStarted = false;
                // It stays null for secondary launches and whenever the mutex was not acquired,
                // which stops the closing and ready-event wiring below.
                singleInstanceCoordinator = null;
                try
                {
                    // 授权检查结果
                    LicenseCheckResult subFileResult;

                    if (!isSecondaryLaunch)
                    {
                        // 创建互斥量
                        mutex = new Mutex(false, mutexName);

                        // 创建主进程就绪事件
                        singleInstanceReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, readyEventName);

                        // 获取单实例或把参数转交给已运行的实例
                        InstanceResult singleInstanceResult = AcquireSingleInstance(mutex, singleInstanceReadyEvent, args);

                        // 参数已转交给已运行的实例
                        if (singleInstanceResult == InstanceResult.Forwarded)
                        {
                            // The arguments were delivered to the running instance, so this
                            // process removes the shell manifest before it returns.
                            FileManifest.DeleteManifest(shellOpenManifestPath);
                            return;
                        }

                        // 如果获取失败，退出程序
                        if (singleInstanceResult != InstanceResult.Acquired)
                        {
                            // Any result other than Acquired or Forwarded shows a warning and
                            // returns; the finally block then disposes the handles.
                            MessageDialogs.ShowMessage(ir.ResourceStrings.agwv(158804), ir.ResourceStrings.agwv(6846), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, true);
                            return;
                        }

                        // Set only after Acquired. The finally block uses it to call ReleaseMutex
                        // only on a mutex this thread owns, because releasing one it does not own
                        // throws.
                        ownsMutex = true;

                        // 启动接收其他进程参数的管道服务
                        singleInstanceCoordinator = new PipeCoordinator(sessionPipeName, sharedPipeName);
                        // Listening starts before the window exists. A message that arrives now is
                        // queued but answered with a rejection until SetMessageHandler runs. If
                        // the first pipe stream cannot be created, the exception reaches the outer
                        // catch.
                        singleInstanceCoordinator.StartServers();
                    }

                    #region 初始化界面与授权
                    // 启用视觉样式必须发生在创建主窗口之前
                    Application.EnableVisualStyles();

                    // 设置文本呈现兼容
                    Application.SetCompatibleTextRenderingDefault(false);

                    // 设置应用程序级异常处理（捕获 UI线程异常）
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                    Diagnostics2.Bootstrapper.agzk();

                    // 订阅应用程序异常
                    Application.ThreadException += OnThreadException;

                    // 订阅非UI线程异常
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                    // It stays null when no license check ran, so the background monitor below is
                    // skipped.
                    subFileResult = null;

                    // 仅主实例执行授权检查
                    if (!isSecondaryLaunch)
                    {
                        // The trace entries around activation make its duration appear as the
                        // delta of the following entry.
                        WriteLogEntry(ir.ResourceStrings.agwv(158988));
                        // 执行授权激活流程
                        subFileResult = LicenseManager.RunActivationFlow();
                        WriteLogEntry(ir.ResourceStrings.agwv(159028));

                        // 授权检查失败时退出
                        if (!subFileResult.GetSuccess())
                        {
                            // A cached failure returns with no dialog. Returning still runs the
                            // finally block, which stops the pipes and releases the mutex, so a
                            // launcher blocked in AcquireSingleInstance can then take ownership.
                            if (!subFileResult.GetCached())
                            {
                                MessageDialogs.ShowMessage(subFileResult.GetMessage(), ir.ResourceStrings.agwv(159064), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, true);
                            }
                            return;
                        }

                        WriteLogEntry(ir.ResourceStrings.agwv(159104));
                        // 提示授权到期信息
                        string migrationWarning = LicenseManager.GetLicenseExpiryText(subFileResult.GetLicense());
                        // The notice is shown only when GetLicenseExpiryText returns text.
                        if (!string.IsNullOrEmpty(migrationWarning))
                        {
                            MessageDialogs.ShowMessage(migrationWarning, ir.ResourceStrings.agwv(159174), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, true);
                        }

                        // 启动刷新定时器
                        RefreshScheduler.StartRefreshTimer();
                        // The flag is set right after the timer starts, so the finally block
                        // releases the timer only when it was actually started.
                        refreshStarted = true;

                        // 提交崩溃报告队列
                        CrashReporter.QueueFlush();

                        WriteLogEntry(ir.ResourceStrings.agwv(159222));
                    }

                    WriteLogEntry(ir.ResourceStrings.agwv(159288));
                    // 创建主窗口
                    mainForm = new MainForm(args);
                    // The two trace entries around the MainForm constructor show how long building
                    // the window took.
                    WriteLogEntry(ir.ResourceStrings.agwv(159330));

                    // 主窗口创建完成后启动后台授权检查
                    if (!isSecondaryLaunch && subFileResult != null && subFileResult.GetLicense() != null)
                    {
                        // The monitor starts only once the window exists, because its callback
                        // marshals messages onto that window.
                        StartLicenseMonitor(mainForm);
                    }
                    #endregion

                    // 只有持有单实例互斥量的当前进程接收转发参数
                    if (singleInstanceCoordinator != null)
                    {
                        // 窗口加载或显示后开始处理转发参数，并发出就绪信号
                        EventHandler handleForm = (sender, ev) =>
                        {
                            // This runs on both Load and Shown. Each run records the UI
                            // SynchronizationContext and posts any queued messages. Setting the
                            // ready event then wakes launchers that are waiting, so they retry
                            // their send.
                            singleInstanceCoordinator.SetMessageHandler(new Action<string[]>(mainForm.OpenFiles));
                            singleInstanceReadyEvent.Set();
                        };
                        // Subscribing to both events makes the handler run again if the window is
                        // shown without a fresh Load; a repeated SetMessageHandler only replaces
                        // the handler and context and re-dispatches.
                        mainForm.Load += handleForm;
                        mainForm.Shown += handleForm;

                        // Cleanup is wired up only when the shell passed a manifest path.
                        if (!string.IsNullOrEmpty(shellOpenManifestPath))
                        {
                            // 窗口加载后删除已接收的启动清单
                            EventHandler deleteAcceptedStartupManifest = null;
                            deleteAcceptedStartupManifest = (sender, ev) =>
                            {
                                // The handler removes itself first, so the manifest is deleted
                                // only once.
                                mainForm.Load -= deleteAcceptedStartupManifest;
                                FileManifest.DeleteManifest(shellOpenManifestPath);
                            };
                            mainForm.Load += deleteAcceptedStartupManifest;
                        }

                        // This decides whether the window may close while forwarded arguments may
                        // still be queued.
                        FormClosingEventHandler handleClosing = (sender, ev) =>
                        {
                            // Clearing readiness first makes launchers that arrive now wait
                            // instead of sending while the decision is made.
                            singleInstanceReadyEvent.Reset();

                            // 关闭已被取消时恢复处理队列
                            if (ev.Cancel)
                            {
                                // Another handler already cancelled the close. StopServers clears
                                // the closing flag and re-posts the queue, and readiness is
                                // signalled again.
                                singleInstanceCoordinator.StopServers();
                                singleInstanceReadyEvent.Set();
                                return;
                            }

                            // TryBeginDispatch marks the coordinator as closing, which makes
                            // TryEnqueue reject and stops Dispatch and ProcessNext. It returns
                            // whether the queue was empty at that moment.
                            bool queueEmpty = singleInstanceCoordinator.TryBeginDispatch();
                            bool closeAllowed = !mainForm.NeedsRetry();
                            // If the close goes ahead, the coordinator stays marked as closing and
                            // the ready event stays reset. New launchers then wait until the
                            // finally block releases the mutex.
                            if (queueEmpty && closeAllowed)
                                return;

                            // 仍有待处理的参数时取消关闭并继续运行
                            ev.Cancel = true;
                            // The close was cancelled, so StopServers clears the closing flag and
                            // resumes dispatching the remaining queue.
                            singleInstanceCoordinator.StopServers();
                            // Start is called before readiness is signalled again.
                            mainForm.Start();
                            // Waiting launchers can retry their send again from here.
                            singleInstanceReadyEvent.Set();
                        };
                        mainForm.FormClosing += handleClosing;
                    }

                    // 进入消息循环前的诊断信息
                    WriteLogEntry(ir.ResourceStrings.agwv(159368));

                    // 运行主窗口
                    Application.Run(mainForm);

                    // 消息循环结束的诊断信息
                    WriteLogEntry(ir.ResourceStrings.agwv(159414));
                }
                finally
                {
                    // 关闭单实例协调器
                    if (singleInstanceCoordinator != null)
                    {
                        try
                        {
                            // The pipe listeners are stopped before the mutex is released, so a
                            // launcher that takes ownership next does not find a half-closed
                            // listener.
                            singleInstanceCoordinator.ShutdownServers();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorLog(ex);
                        }
                    }

                    // 只有持有互斥量的主进程清除就绪信号
                    if (ownsMutex && singleInstanceReadyEvent != null)
                    {
                        try
                        {
                            // The named event is shared with other processes; resetting it stops
                            // waiting launchers from retrying sends against an instance that is
                            // shutting down.
                            singleInstanceReadyEvent.Reset();
                        }
                        catch
                        {
                        }
                    }

                    // 停止刷新定时器
                    if (refreshStarted)
                    {
                        try
                        {
                            // The timer is released only when refreshStarted shows it was started.
                            RefreshScheduler.ReleaseTimer();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorLog(ex);
                        }
                    }

                    // 释放互斥量
                    if (ownsMutex && mutex != null)
                    {
                        try
                        {
                            // The release runs on the same main thread that acquired the mutex in
                            // AcquireSingleInstance. It wakes a launcher blocked in WaitAny with
                            // index 1.
                            mutex.ReleaseMutex();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorLog(ex);
                        }
                    }

                    // 释放互斥量句柄
                    if (mutex != null)
                    {
                        try
                        {
                            // The handle is disposed whether or not this process owned the mutex.
                            mutex.Dispose();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorLog(ex);
                        }
                    }

                    // 释放就绪事件句柄
                    if (singleInstanceReadyEvent != null)
                    {
                        // This closes this process's handle; the named event lasts as long as
                        // other processes still hold it.
                        singleInstanceReadyEvent.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // 写入启动失败诊断文件
                try
                {
                    // WriteAllText overwrites, so the file holds only the latest startup failure,
                    // unlike the append-only error logs.
                    string diagnosticPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ir.ResourceStrings.agwv(159456));
                    File.WriteAllText(diagnosticPath, ex.ToString());
                }
                catch
                {
                }
                // A secondary launch exits with code 1 and shows no dialog.
                if (isSecondaryLaunch)
                {
                    ForwardOrExit(1);
                    return;
                }
                // A primary launch shows the full exception text, including the stack trace.
                MessageDialogs.ShowMessage(ex.ToString(), ir.ResourceStrings.agwv(159494), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, true);
            }
        }

        /* Program.StartLicenseMonitor 注释
         * 启动后台授权检查，检查返回提示信息时在UI线程显示
         * 参数:
         *   form defaultValue 主窗口
         */
        static void StartLicenseMonitor(Form form)
        {
            // The lambda captures this local and checks it before using it.
            Form owner = form;

            WriteLogEntry(ir.ResourceStrings.agwv(159546));

            // LicenseManager calls the callback, possibly on a background thread, so nothing in it
            // touches the window directly.
            LicenseManager.StartBackgroundCheck(new Action<string>(message =>
            {
                // 没有提示信息时不处理
                if (string.IsNullOrEmpty(message))
                    return;

                // 窗口不可用时不处理
                if (owner == null || owner.IsDisposed)
                    return;

                // BeginInvoke throws when the window handle is missing or already destroyed; that
                // case is ignored.
                try
                {
                    // 切换到UI线程显示提示
                    owner.BeginInvoke(new MethodInvoker(() =>
                    {
                        // The check is repeated because the window may close between posting the
                        // call and running it.
                        if (!owner.IsDisposed)
                            MessageDialogs.ShowMessage(message, ir.ResourceStrings.agwv(159064), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    }));
                }
                catch
                {
                }
            }));
        }

        /* Program.OnThreadException 注释
         * UI线程异常处理函数，记录并上报异常后提示用户
         * 参数:
         *   sender defaultValue 事件发送者
         *   e defaultValue UI线程异常数据
         */
        static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // 写入错误日志
            WriteErrorLog(e.Exception);

            // 保存崩溃报告
            CrashReporter.SaveCrashReport(e.Exception, ir.ResourceStrings.agwv(159624));

            // 转发启动遇到可忽略的异常时直接退出
            if (isSecondaryLaunch && IsIgnorableException(e.Exception))
            {
                // The process exits with whatever exitCode currently holds, which is 1 unless
                // SetExitCode changed it.
                ForwardOrExit(exitCode);
                return;
            }

            // 提示错误
            MessageDialogs.ShowMessage(e.Exception.ToString(), ir.ResourceStrings.agwv(159632), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
        }

        /* Program.OnUnhandledException 注释
         * 应用程序非UI线程异常处理函数，记录并上报异常
         * 参数:
         *   sender defaultValue 事件发送者
         *   e defaultValue 应用程序非UI线程异常数据
         */
        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // 获取异常对象
            Exception ex = e.ExceptionObject as Exception;

            // 写入错误日志
            WriteErrorLog(ex);

            // 保存崩溃报告
            CrashReporter.SaveCrashReport(ex, ir.ResourceStrings.agwv(159694));
        }

        /* Program.WriteErrorLog 注释
         * 参数:
         *   error defaultValue 异常对象
         */
        private static void WriteErrorLog(object error)
        {
            // Null is ignored; for example, OnUnhandledException passes null when ExceptionObject
            // is not an Exception.
            if (error == null)
                return;

            try
            {
                // Each entry is a timestamp, the text and a blank line, appended to a log beside
                // the executable. Write errors are ignored.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ir.ResourceStrings.agwv(159716));
                File.AppendAllText(path, string.Concat(new string[]
                {
                    DateTime.Now.ToString(ir.ResourceStrings.agwv(125708)),
                    Environment.NewLine,
                    error.ToString(),
                    Environment.NewLine,
                    Environment.NewLine
                }));
            }
            catch
            {
            }
        }

        /* Program.IsSecondaryLaunch 注释
         * 参数:
         *   args defaultValue 启动参数数组
         * 返回:
         *   bool 是否为转发启动
         */
        private static bool IsSecondaryLaunch(string[] args)
        {
            return false;
        }

        /* Program.IsIgnorableException 注释
         * 参数:
         *   error defaultValue 异常对象
         * 返回:
         *   bool 异常文本是否包含可忽略的特征
         */
        private static bool IsIgnorableException(Exception error)
        {
            // A null exception is not ignorable.
            if (error == null)
                return false;

            string text = error.ToString();
            // The search covers the whole ToString output, including type, message and stack
            // trace. It is ordinal and case-sensitive, and any one of the three markers is enough.
            return text.IndexOf(ir.ResourceStrings.agwv(159766), StringComparison.Ordinal) >= 0
                || text.IndexOf(ir.ResourceStrings.agwv(159842), StringComparison.Ordinal) >= 0
                || text.IndexOf(ir.ResourceStrings.agwv(159908), StringComparison.Ordinal) >= 0;
        }

        /* Program.AcquireSingleInstance 注释
         * 获取单实例互斥量，或把启动参数转交给已运行的主实例
         * 参数:
         *   mutex defaultValue 单实例互斥量
         *   readyEvent defaultValue 主进程就绪事件
         *   args defaultValue 启动参数数组
         * 返回:
         *   InstanceResult 获取结果
         */
        private static InstanceResult AcquireSingleInstance(Mutex mutex, EventWaitHandle readyEvent, string[] args)
        {
            // A zero timeout checks ownership without blocking. The named ready event may still be
            // set from an earlier holder, so the new owner resets it until its own window signals
            // readiness.
            if (TryWaitOnHandle(mutex, 0))
            {
                readyEvent.Reset();
                return InstanceResult.Acquired;
            }

            // The same id is used for every attempt, so the receiving instance can recognise a
            // repeated request.
            string requestId = Guid.NewGuid().ToString(ir.ResourceStrings.agwv(150940));
            Exception sendError;
            // The session pipe is tried first. The shared pipe is tried only when NotConnected
            // shows nothing answered on the session pipe. Rejected or Failed go straight to
            // waiting.
            PipeSendResult sendResult = SendToSessionPipe(requestId, args, out sendError);
            if (sendResult == PipeSendResult.Accepted)
                return InstanceResult.Forwarded;
            if (sendResult == PipeSendResult.NotConnected && SendToSharedPipe(args, out sendError))
                return InstanceResult.Forwarded;

            while (true)
            {
                try
                {
                    // With no timeout this blocks until the ready event (index 0) or the mutex
                    // (index 1) is signalled. Index 1 means this thread now owns the mutex.
                    int signaled = WaitHandle.WaitAny(new WaitHandle[] { readyEvent, mutex });
                    if (signaled == 1)
                    {
                        readyEvent.Reset();
                        return InstanceResult.Acquired;
                    }
                }
                catch (AbandonedMutexException)
                {
                    // An abandoned mutex means the previous owner ended without releasing it;
                    // ownership still passes to this thread.
                    readyEvent.Reset();
                    return InstanceResult.Acquired;
                }

                // 主进程就绪后重新尝试转交参数
                sendResult = SendToSessionPipe(requestId, args, out sendError);
                if (sendResult == PipeSendResult.Accepted)
                    return InstanceResult.Forwarded;
                if (sendResult == PipeSendResult.NotConnected && SendToSharedPipe(args, out sendError))
                    return InstanceResult.Forwarded;

                // If the retry fails, the mutex is checked again in case the owner released it
                // meanwhile.
                if (TryWaitOnHandle(mutex, 0))
                {
                    readyEvent.Reset();
                    return InstanceResult.Acquired;
                }

                // The ready event is manual-reset and may stay set, so WaitAny can return index 0
                // at once each time. The 25 ms sleep paces the loop.
                Thread.Sleep(25);
            }
        }

        /* Program.TryWaitOnHandle 注释
         * 参数:
         *   handle defaultValue 等待句柄
         *   timeout defaultValue 超时毫秒数
         * 返回:
         *   bool 是否获得信号，被遗弃的互斥量也视为获得
         */
        private static bool TryWaitOnHandle(WaitHandle handle, int timeout)
        {
            // A missing handle counts as not signalled.
            if (handle == null)
                return false;

            try
            {
                // On a mutex, a true result means the calling thread now owns it.
                return handle.WaitOne(timeout, false);
            }
            catch (AbandonedMutexException)
            {
                // Abandonment still hands ownership to the caller, so it counts as success.
                return true;
            }
        }

        /* Program.SendToSessionPipe 注释
         * 通过当前会话管道发送带请求标识的参数，并等待主实例确认
         * 参数:
         *   requestId defaultValue 请求标识
         *   args defaultValue 启动参数数组
         *   error defaultValue 发送失败时的异常
         * 返回:
         *   PipeSendResult 发送结果
         */
        private static PipeSendResult SendToSessionPipe(string requestId, string[] args, out Exception error)
        {
            // connected separates "no server answered" (NotConnected) from "server answered but
            // the exchange failed" (Failed).
            error = null;
            bool connected = false;
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(ir.ResourceStrings.agwv(119428), sessionPipeName, PipeDirection.InOut))
                {
                    // Connect throws if no server instance becomes available within 100 ms, which
                    // leaves connected false.
                    client.Connect(100);
                    connected = true;
                    // The foreground right is granted before writing, so the instance can raise
                    // its window when it handles the arguments.
                    TryAllowForegroundForPipe(client);

                    // leaveOpen keeps the pipe open after the writer is disposed so the reply can
                    // be read. UTF-8 without a BOM matters because the server's reader does not
                    // detect a BOM and would otherwise see it in front of the header line.
                    using (StreamWriter writer = new StreamWriter(client, new UTF8Encoding(false), 1024, true))
                    {
                        // The layout is a header line, the request id, the argument count, and
                        // then one Base64 line per argument.
                        writer.WriteLine(ir.ResourceStrings.agwv(159952));
                        writer.WriteLine(requestId);
                        WriteArgumentArray(writer, args);
                        writer.Flush();
                    }

                    using (StreamReader reader = new StreamReader(client, Encoding.UTF8, false, 1024, true))
                    {
                        // Waiting at most 5000 ms keeps a stalled server from blocking the
                        // launcher; a timeout gives Failed.
                        Task<string> readTask = reader.ReadLineAsync();
                        if (!readTask.Wait(5000))
                            return PipeSendResult.Failed;

                        string response = readTask.Result;
                        // Acceptance counts only if the reply echoes this exact request id. Any
                        // other line, or end of stream, gives Failed unless it is the rejection
                        // token.
                        if (string.Equals(response, ir.ResourceStrings.agwv(160014) + requestId, StringComparison.Ordinal))
                            return PipeSendResult.Accepted;
                        if (string.Equals(response, ir.ResourceStrings.agwv(160026), StringComparison.Ordinal))
                            return PipeSendResult.Rejected;
                        return PipeSendResult.Failed;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                // Any exception thrown after Connect succeeded is reported as Failed instead of
                // NotConnected.
                return connected ? PipeSendResult.Failed : PipeSendResult.NotConnected;
            }
        }

        /* Program.SendToSharedPipe 注释
         * 通过共享管道发送参数，仅当管道服务端位于当前会话时发送
         * 参数:
         *   args defaultValue 启动参数数组
         *   error defaultValue 发送失败时的异常
         * 返回:
         *   bool 是否发送成功
         */
        private static bool SendToSharedPipe(string[] args, out Exception error)
        {
            error = null;
            try
            {
                // Out-only and fire-and-forget: the shared pipe gets the format with no header,
                // and no reply is read.
                using (NamedPipeClientStream client = new NamedPipeClientStream(ir.ResourceStrings.agwv(119428), sharedPipeName, PipeDirection.Out))
                {
                    client.Connect(100);
                    // Throwing sends control to the catch, so a server in another session receives
                    // nothing and the result is false.
                    if (!IsServerInSameSession(client))
                        throw new IOException(ir.ResourceStrings.agwv(160040));

                    TryAllowForegroundForPipe(client);

                    using (StreamWriter writer = new StreamWriter(client, new UTF8Encoding(false)))
                    {
                        // With no header line, the server reads the first line as a bare count and
                        // accepts plain-text arguments.
                        WriteArgumentArray(writer, args);
                        writer.Flush();
                    }
                }
                // True means the data was written, not that the instance processed it.
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }
        }

        /* Program.IsServerInSameSession 注释
         * 参数:
         *   pipe defaultValue 已连接的管道
         * 返回:
         *   bool 管道服务端进程是否位于当前会话
         */
        private static bool IsServerInSameSession(PipeStream pipe)
        {
            // A pipe that is missing or not connected cannot be checked, so the result is false.
            if (pipe == null || !pipe.IsConnected)
                return false;

            SafeHandle handle = pipe.SafePipeHandle;
            if (handle == null || handle.IsInvalid)
                return false;

            try
            {
                uint serverProcessId;
                // A failed call or a process id of 0 means the owner is unknown, which counts as
                // not the same session.
                if (!GetNamedPipeServerProcessId(handle.DangerousGetHandle(), out serverProcessId) || serverProcessId == 0u)
                    return false;

                // GetProcessById throws if the server has already exited; the catch turns that
                // into false.
                using (Process serverProcess = Process.GetProcessById((int)serverProcessId))
                {
                    return serverProcess.SessionId == GetCurrentSessionId();
                }
            }
            catch
            {
                return false;
            }
        }

        /* Program.WriteArgumentArray 注释
         * 写入参数个数，再逐行写入 Base64 编码的参数
         * 参数:
         *   writer defaultValue 写入器
         *   args defaultValue 参数数组
         */
        private static void WriteArgumentArray(TextWriter writer, string[] args)
        {
            // For example, args {"a b"} writes "1" and then "YSBi"; a null array writes just "0".
            int count = args == null ? 0 : args.Length;
            writer.WriteLine(count);
            if (args == null)
                return;

            for (int index = 0; index < args.Length; index++)
            {
                // A null element is written as an empty string, so the count always matches the
                // number of lines.
                string value = args[index] ?? string.Empty;
                writer.WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
            }
        }

        /* Program.TryAllowForegroundForPipe 注释
         * 允许管道服务端进程把窗口切换到前台
         * 参数:
         *   pipe defaultValue 已连接的管道
         */
        private static void TryAllowForegroundForPipe(PipeStream pipe)
        {
            if (pipe == null || !pipe.IsConnected)
                return;

            SafeHandle handle = pipe.SafePipeHandle;
            if (handle == null || handle.IsInvalid)
                return;

            try
            {
                uint processId;
                // If the pipe does not reveal the server process, the code falls back to searching
                // for another process started from the same executable.
                bool resolved = GetNamedPipeServerProcessId(handle.DangerousGetHandle(), out processId);
                if (!resolved || processId == 0u)
                {
                    processId = GetRunningInstanceId();
                    resolved = processId != 0u;
                }
                // Permission is granted only when a non-zero process id was found.
                bool allowed = resolved && processId != 0u && AllowSetForegroundWindow(processId);
                // The trace line records the process id, whether it was resolved, and whether the
                // grant succeeded.
                WriteLogEntry(string.Concat(new string[]
                {
                    ir.ResourceStrings.agwv(160366),
                    processId.ToString(),
                    ir.ResourceStrings.agwv(160444),
                    resolved.ToString(),
                    ir.ResourceStrings.agwv(160462),
                    allowed.ToString()
                }));
            }
            catch (EntryPointNotFoundException)
            {
                // The API is not present on this system; this is logged and nothing else happens.
                WriteLogEntry(ir.ResourceStrings.agwv(160484));
            }
            catch (DllNotFoundException)
            {
                // The DLL could not be loaded; the trace logs it and no exception escapes.
                WriteLogEntry(ir.ResourceStrings.agwv(160584));
            }
        }

        /* Program.GetRunningInstanceId 注释
         * 返回:
         *   uint 同一程序文件的其他运行进程编号，未找到时为 0
         */
        private static uint GetRunningInstanceId()
        {
            string executablePath;
            try
            {
                // Full paths make the comparison below independent of how the path was written.
                executablePath = Path.GetFullPath(Application.ExecutablePath);
            }
            catch
            {
                return 0u;
            }

            int currentProcessId = Process.GetCurrentProcess().Id;
            string processName = Path.GetFileNameWithoutExtension(executablePath);
            // Processes are matched by name first and then by full path, so a same-named program
            // from another folder is not chosen.
            Process[] candidates = Process.GetProcessesByName(processName);

            for (int index = 0; index < candidates.Length; index++)
            {
                Process candidate = candidates[index];
                try
                {
                    // Reading MainModule can throw for processes of other users or another
                    // bitness. The catch skips those candidates.
                    if (candidate.Id == currentProcessId || candidate.MainModule == null)
                        continue;

                    string candidatePath = Path.GetFullPath(candidate.MainModule.FileName);
                    if (string.Equals(candidatePath, executablePath, StringComparison.OrdinalIgnoreCase))
                        return (uint)candidate.Id;
                }
                catch
                {
                }
                finally
                {
                    // Each candidate that is examined is disposed.
                    candidate.Dispose();
                }
            }
            return 0u;
        }

        /* InstanceResult 注释
         * 单实例获取结果
         */
        private enum InstanceResult
        {
            /// <summary>
            /// Acquired means the calling thread owns the single-instance mutex.
            /// </summary>
            Acquired = 0,
            /// <summary>
            /// Forwarded means a running instance accepted or received the arguments.
            /// </summary>
            Forwarded = 1
        }

        /* PipeSendResult 注释
         * 管道发送结果
         */
        private enum PipeSendResult
        {
            /// <summary>
            /// The instance echoed the request id.
            /// </summary>
            Accepted = 0,
            /// <summary>
            /// The instance answered with its rejection token.
            /// </summary>
            Rejected = 1,
            /// <summary>
            /// Used only when Connect failed, meaning nothing answered on the session pipe; only
            /// this result lets the shared pipe be tried.
            /// </summary>
            NotConnected = 2,
            /// <summary>
            /// Connected but timed out, got an unexpected reply, or hit an error after connecting.
            /// </summary>
            Failed = 3
        }

        /* PipeCoordinator 注释
         * 主实例端的管道协调器，接收转发参数并在UI线程逐条交给处理方法
         */
        private sealed partial class PipeCoordinator : IDisposable
        {
            /// <summary>
            /// A single lock guards every mutable field below; handler calls and Post are made
            /// outside it.
            /// </summary>
            private readonly object syncRoot;
            private readonly Queue<QueuedMessage> pendingMessages;
            /// <summary>
            /// Request ids already received. seenOrder keeps their arrival order so the set can be
            /// trimmed.
            /// </summary>
            private readonly HashSet<string> seenNames;
            private readonly Queue<string> seenOrder;
            /// <summary>
            /// Ids whose messages are still queued. RememberName never forgets these.
            /// </summary>
            private readonly HashSet<string> pendingNames;
            private readonly string primaryPipeName;
            private readonly string secondaryPipeName;
            private PipeServer primaryServer;
            private PipeServer secondaryServer;
            private SynchronizationContext context;
            private Action<string[]> messageHandler;
            /// <summary>
            /// True while a ProcessNext is posted and has not finished, so at most one runs at a
            /// time.
            /// </summary>
            private bool dispatchScheduled;
            private bool started;
            /// <summary>
            /// Set by TryBeginDispatch during window closing; while it is set, new messages are
            /// rejected and dispatch stops.
            /// </summary>
            private bool closing;
            /// <summary>
            /// Set by ShutdownServers and never cleared.
            /// </summary>
            private bool disposed;

            internal PipeCoordinator(string primaryPipeName, string secondaryPipeName)
            {
                syncRoot = new object();
                pendingMessages = new Queue<QueuedMessage>();
                // Request ids are compared ordinally and case-sensitively.
                seenNames = new HashSet<string>(StringComparer.Ordinal);
                seenOrder = new Queue<string>();
                pendingNames = new HashSet<string>(StringComparer.Ordinal);
                this.primaryPipeName = primaryPipeName;
                this.secondaryPipeName = secondaryPipeName;
            }

            /* PipeCoordinator.StartServers 注释
             * 启动会话管道服务，名称不同时再启动共享管道服务
             */
            internal void StartServers()
            {
                // Only the flags are locked; a second call does nothing, and a call after shutdown
                // throws.
                lock (syncRoot)
                {
                    if (started)
                        return;
                    if (disposed)
                        throw new ObjectDisposedException(typeof(PipeCoordinator).FullName);
                    started = true;
                }

                // The primary server throws if its first pipe stream cannot be created, so Main
                // fails fast.
                primaryServer = new PipeServer(primaryPipeName, this);
                primaryServer.StartListening(true);

                // The secondary server is created only for a different name. Its creation errors
                // are logged, not thrown.
                if (!string.Equals(primaryPipeName, secondaryPipeName, StringComparison.Ordinal))
                {
                    secondaryServer = new PipeServer(secondaryPipeName, this);
                    secondaryServer.StartListening(false);
                }
            }

            /* PipeCoordinator.TryBeginDispatch 注释
             * 标记窗口正在关闭
             * 返回:
             *   bool 待处理队列是否为空
             */
            internal bool TryBeginDispatch()
            {
                // The closing flag is set only before disposal; the result reflects the queue at
                // this moment.
                lock (syncRoot)
                {
                    if (!disposed)
                        closing = true;
                    return pendingMessages.Count == 0;
                }
            }

            /* PipeCoordinator.StopServers 注释
             * 取消关闭标记并继续处理队列
             */
            internal void StopServers()
            {
                // After disposal nothing is reopened.
                lock (syncRoot)
                {
                    if (disposed)
                        return;
                    closing = false;
                }
                // The queue is re-posted because ProcessNext stopped while the closing flag was
                // set.
                Dispatch();
            }

            /* PipeCoordinator.SetMessageHandler 注释
             * 参数:
             *   handler defaultValue 参数处理方法，在当前同步上下文中调用
             */
            internal void SetMessageHandler(Action<string[]> handler)
            {
                // A null handler throws ArgumentNullException.
                if (handler == null)
                    throw new ArgumentNullException(ir.ResourceStrings.agwv(268338));

                // Called from Load or Shown, this is the UI thread's context. Off a UI thread a
                // new WindowsFormsSynchronizationContext is created instead.
                SynchronizationContext current = SynchronizationContext.Current;
                if (current == null)
                    current = new WindowsFormsSynchronizationContext();

                lock (syncRoot)
                {
                    if (disposed)
                        return;
                    messageHandler = handler;
                    context = current;
                }
                // Dispatch runs right away, so messages queued before the handler existed start
                // flowing.
                Dispatch();
            }

            /* PipeCoordinator.TryEnqueue 注释
             * 参数:
             *   message defaultValue 收到的消息
             * 返回:
             *   bool 消息是否已被接受并可派发
             */
            private bool TryEnqueue(IncomingMessage message)
            {
                bool canDispatch;
                lock (syncRoot)
                {
                    // Messages are refused after disposal, while closing, or when null;
                    // HandleConnection turns this into a rejection reply.
                    if (disposed || closing || message == null)
                        return false;

                    // 已收到的同名请求不重复入队
                    if (!message.IsNamed || !seenNames.Contains(message.Name))
                    {
                        // Once 512 messages are waiting, new ones are rejected.
                        if (pendingMessages.Count >= 512)
                            return false;

                        pendingMessages.Enqueue(new QueuedMessage(message.Name, message.Arguments));
                        if (message.IsNamed)
                        {
                            pendingNames.Add(message.Name);
                            RememberName(message.Name);
                        }
                    }

                    // A message can be queued yet still get false here when no handler or context
                    // is set; it stays queued and is delivered later.
                    canDispatch = context != null && messageHandler != null;
                }

                if (!canDispatch)
                    return false;
                // Dispatch returns true unless the coordinator is closing, disposed, or Post
                // failed; a duplicate id also reaches here and is accepted.
                return Dispatch();
            }

            /* PipeCoordinator.RememberName 注释
             * 记录已收到的请求标识，超过上限时移除最早且不在队列中的标识
             */
            private void RememberName(string name)
            {
                seenNames.Add(name);
                seenOrder.Enqueue(name);
                // At most 8192 ids are kept. The oldest are dropped first, but queued ones go back
                // to the end. This loop always ends, because at most 512 ids can be queued at
                // once.
                while (seenOrder.Count > 8192)
                {
                    string oldest = seenOrder.Dequeue();
                    if (pendingNames.Contains(oldest))
                        seenOrder.Enqueue(oldest);
                    else
                        seenNames.Remove(oldest);
                }
            }

            /* PipeCoordinator.Dispatch 注释
             * 需要时向同步上下文投递一次队列处理
             * 返回:
             *   bool 是否可继续接收
             */
            private bool Dispatch()
            {
                SynchronizationContext target;
                lock (syncRoot)
                {
                    // False tells TryEnqueue to reply with a rejection.
                    if (disposed || closing)
                        return false;
                    // True with nothing posted covers the cases where a ProcessNext is already
                    // pending, the queue is empty, or no target is set yet.
                    if (dispatchScheduled || pendingMessages.Count == 0 || context == null || messageHandler == null)
                        return true;

                    dispatchScheduled = true;
                    target = context;
                }

                try
                {
                    // ProcessNext runs later on the UI thread, one message per post.
                    target.Post(new SendOrPostCallback(ProcessNext), null);
                    return true;
                }
                catch (Exception ex)
                {
                    lock (syncRoot)
                    {
                        // Clearing the flag lets a later Dispatch try again; the message stays
                        // queued.
                        dispatchScheduled = false;
                    }
                    ReportException(ex);
                    return false;
                }
            }

            /* PipeCoordinator.ProcessNext 注释
             * 在UI线程处理队首消息，完成后出队并继续派发
             */
            private void ProcessNext(object state)
            {
                QueuedMessage next;
                Action<string[]> handler;
                lock (syncRoot)
                {
                    // When processing cannot go on, the scheduled flag is cleared so a later
                    // Dispatch can post again.
                    if (disposed || closing || pendingMessages.Count == 0 || messageHandler == null)
                    {
                        dispatchScheduled = false;
                        return;
                    }
                    // The head is peeked, not removed, so a handler exception leaves the message
                    // queued for a later attempt.
                    next = pendingMessages.Peek();
                    handler = messageHandler;
                }

                try
                {
                    // GetArguments returns a copy, so the handler cannot change the queued data.
                    handler(next.GetArguments());
                }
                catch (Exception ex)
                {
                    lock (syncRoot)
                    {
                        // After a handler exception there is no automatic retry; the next enqueue
                        // or StopServers posts the queue again.
                        dispatchScheduled = false;
                    }
                    ReportException(ex);
                    return;
                }

                lock (syncRoot)
                {
                    // The message is removed only if it is still the head, and its id is then
                    // released for trimming.
                    if (pendingMessages.Count > 0 && pendingMessages.Peek() == next)
                    {
                        pendingMessages.Dequeue();
                        if (!string.IsNullOrEmpty(next.Key))
                            pendingNames.Remove(next.Key);
                    }
                    dispatchScheduled = false;
                }
                // Continues with the next message, if any, through a fresh post.
                Dispatch();
            }

            /* PipeCoordinator.HandleConnection 注释
             * 读取一次连接中的消息，带请求标识的消息回复处理结果
             */
            internal void HandleConnection(Stream stream)
            {
                // This runs on a listener thread, one connection at a time.
                bool expectsReply = false;
                IncomingMessage message = null;
                try
                {
                    message = ReadMessage(stream, out expectsReply);
                }
                catch (Exception ex)
                {
                    ReportException(ex);
                }

                if (message == null)
                {
                    // If reading failed after the header line was seen, the sender is still
                    // waiting, so a rejection is sent. For example, a valid header followed by a
                    // bad GUID ends here.
                    if (expectsReply)
                        WriteResponse(stream, ir.ResourceStrings.agwv(160026));
                    return;
                }

                bool accepted = TryEnqueue(message);
                // Only messages that carry an id get a reply. The accept reply echoes the name,
                // which the client compares with the id it sent.
                if (message.IsNamed)
                    WriteResponse(stream, accepted ? ir.ResourceStrings.agwv(160014) + message.Name : ir.ResourceStrings.agwv(160026));
            }

            /* PipeCoordinator.ReadMessage 注释
             * 读取带请求标识的新格式消息，或只有参数的旧格式消息
             * 参数:
             *   stream defaultValue 管道流
             *   expectsReply defaultValue 发送方是否等待回复
             * 返回:
             *   IncomingMessage 消息，流为空时为 null
             */
            private static IncomingMessage ReadMessage(Stream stream, out bool expectsReply)
            {
                expectsReply = false;
                // leaveOpen keeps the stream usable for WriteResponse after reading.
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                {
                    string firstLine = reader.ReadLine();
                    if (firstLine == null)
                        return null;

                    // The header line marks the format that carries an id and expects a reply.
                    if (string.Equals(firstLine, ir.ResourceStrings.agwv(159952), StringComparison.Ordinal))
                    {
                        expectsReply = true;

                        string idLine = reader.ReadLine();
                        Guid requestId;
                        if (!Guid.TryParse(idLine, out requestId))
                            throw new InvalidDataException(ir.ResourceStrings.agwv(268358));
                        // The parsed GUID is reformatted with the same format string the sender
                        // used, so the echoed name matches its id.
                        string name = requestId.ToString(ir.ResourceStrings.agwv(150940));

                        string countLine = reader.ReadLine();
                        int count;
                        // A count outside 0 to 16384 throws, which bounds the array allocation.
                        if (!int.TryParse(countLine, out count) || count < 0 || count > 16384)
                            throw new InvalidDataException(ir.ResourceStrings.agwv(268432));

                        return new IncomingMessage(true, name, ReadArgumentArray(reader, count, false));
                    }

                    int legacyCount;
                    // Any first line that is not the header is read as a bare count with no reply
                    // expected.
                    if (!int.TryParse(firstLine, out legacyCount) || legacyCount < 0 || legacyCount > 16384)
                        throw new InvalidDataException(ir.ResourceStrings.agwv(268432));

                    return new IncomingMessage(false, null, ReadArgumentArray(reader, legacyCount, true));
                }
            }

            /* PipeCoordinator.ReadArgumentArray 注释
             * 参数:
             *   reader defaultValue 读取器
             *   count defaultValue 参数个数
             *   allowPlainText defaultValue 不是 Base64 时是否按原文接受
             */
            private static string[] ReadArgumentArray(TextReader reader, int count, bool allowPlainText)
            {
                // A count of 0 returns an empty array without reading.
                string[] result = new string[count];
                for (int index = 0; index < count; index++)
                {
                    string line = reader.ReadLine();
                    // A stream that ends early throws, so a partial argument list is never queued.
                    if (line == null)
                        throw new EndOfStreamException(ir.ResourceStrings.agwv(268514));

                    try
                    {
                        // Each line is Base64 of UTF-8 bytes, matching WriteArgumentArray.
                        result[index] = Encoding.UTF8.GetString(Convert.FromBase64String(line));
                    }
                    catch (FormatException)
                    {
                        // The format with an id rejects non-Base64 lines. The format without one
                        // keeps such lines as plain text.
                        if (!allowPlainText)
                            throw;
                        result[index] = line;
                    }
                }
                return result;
            }

            /// <summary>
            /// Sends one line on the same stream; errors are ignored because the client may already
            /// be gone.
            /// </summary>
            private static void WriteResponse(Stream stream, string response)
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                    {
                        writer.WriteLine(response);
                        writer.Flush();
                    }
                }
                catch
                {
                }
            }

            /* PipeCoordinator.ShutdownServers 注释
             * 停止接收和派发，并关闭全部管道服务
             */
            internal void ShutdownServers()
            {
                lock (syncRoot)
                {
                    if (disposed)
                        return;
                    // Marking disposal first makes TryEnqueue, Dispatch and ProcessNext stop, even
                    // one that is already posted.
                    disposed = true;
                    context = null;
                    messageHandler = null;
                    dispatchScheduled = false;
                }

                // The secondary server is stopped before the primary; each Stop waits briefly for
                // its listener thread.
                if (secondaryServer != null)
                {
                    try
                    {
                        secondaryServer.Stop();
                    }
                    catch (Exception ex)
                    {
                        ReportException(ex);
                    }
                }

                if (primaryServer != null)
                {
                    try
                    {
                        primaryServer.Stop();
                    }
                    catch (Exception ex)
                    {
                        ReportException(ex);
                    }
                }
            }

            /// <summary>
            /// Dispose does the same as ShutdownServers and can be called more than once.
            /// </summary>
            public void Dispose()
            {
                ShutdownServers();
            }

            private static void ReportException(object error)
            {
                if (error == null)
                    return;

                try
                {
                    // This log file is separate from the one Program.WriteErrorLog appends to.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ir.ResourceStrings.agwv(268606));
                    File.AppendAllText(path, string.Concat(new string[]
                    {
                        DateTime.Now.ToString(ir.ResourceStrings.agwv(125708)),
                        Environment.NewLine,
                        error.ToString(),
                        Environment.NewLine,
                        Environment.NewLine
                    }));
                }
                catch
                {
                }
            }

            /* QueuedMessage 注释
             * 等待派发的参数
             */
            internal sealed class QueuedMessage
            {
                internal readonly string Key;
                private readonly string[] arguments;

                internal QueuedMessage(string key, string[] arguments)
                {
                    Key = key;
                    // The constructor copies its input, and GetArguments copies again, so each
                    // delivery attempt sees the original arguments.
                    this.arguments = arguments == null ? new string[0] : (string[])arguments.Clone();
                }

                internal string[] GetArguments()
                {
                    return (string[])arguments.Clone();
                }
            }

            /* IncomingMessage 注释
             * 从管道读取的消息
             */
            internal sealed class IncomingMessage
            {
                internal readonly bool IsNamed;
                internal readonly string Name;
                internal readonly string[] Arguments;

                internal IncomingMessage(bool isNamed, string name, string[] arguments)
                {
                    IsNamed = isNamed;
                    Name = name;
                    // Copies the arguments, turning null into an empty array.
                    Arguments = arguments == null ? new string[0] : (string[])arguments.Clone();
                }
            }

            /* PipeServer 注释
             * 在后台线程循环等待管道连接，并把连接交给协调器处理
             */
            internal sealed partial class PipeServer
            {
                private readonly string pipeName;
                private readonly PipeCoordinator owner;
                private readonly object syncRoot;
                /// <summary>
                /// Signalled by Stop to cut short the retry wait in AcceptLoop.
                /// </summary>
                private readonly ManualResetEvent stopEvent;
                /// <summary>
                /// Non-null once Stop has run; it is checked before creating, tracking or handling
                /// each connection.
                /// </summary>
                private object stopRequest;
                private Thread listenerThread;
                /// <summary>
                /// The stream currently waiting for a client, so Stop can dispose it.
                /// </summary>
                private NamedPipeServerStream currentServer;
                /// <summary>
                /// Stops repeated creation failures from filling the log until a stream is created
                /// again.
                /// </summary>
                private bool errorReported;

                internal PipeServer(string pipeName, PipeCoordinator owner)
                {
                    syncRoot = new object();
                    stopEvent = new ManualResetEvent(false);
                    this.pipeName = pipeName;
                    this.owner = owner;
                }

                /* PipeServer.StartListening 注释
                 * 参数:
                 *   throwOnError defaultValue 创建管道失败时是否抛出异常
                 */
                internal void StartListening(bool throwOnError)
                {
                    NamedPipeServerStream firstServer = null;
                    try
                    {
                        // The first stream is created on the calling thread, so the pipe name can
                        // be connected to as soon as StartListening returns and a primary failure
                        // reaches the caller.
                        firstServer = CreateServerStream();
                    }
                    catch (Exception ex)
                    {
                        if (throwOnError)
                            throw;
                        errorReported = true;
                        PipeCoordinator.ReportException(ex);
                        return;
                    }

                    // If Stop has already run, the new stream is discarded instead of listened on.
                    if (firstServer != null && !TrackServer(firstServer))
                    {
                        firstServer.Dispose();
                        return;
                    }

                    listenerThread = new Thread(() => AcceptLoop(firstServer));
                    // A background thread does not keep the process alive after Main returns.
                    listenerThread.IsBackground = true;
                    listenerThread.Name = ir.ResourceStrings.agwv(274110) + pipeName;
                    listenerThread.Start();
                }

                private void AcceptLoop(NamedPipeServerStream server)
                {
                    // Creation retries wait 250, 500, 1000, 2000 and 4000 ms, then stay at 5000
                    // ms; a success resets the delay to 250.
                    int retryDelay = 250;
                    while (stopRequest == null)
                    {
                        if (server == null)
                        {
                            try
                            {
                                // A fresh stream is needed after each connection, because each
                                // stream serves a single client.
                                server = CreateServerStream();
                                errorReported = false;
                                retryDelay = 250;
                            }
                            catch (Exception ex)
                            {
                                if (!errorReported)
                                {
                                    errorReported = true;
                                    PipeCoordinator.ReportException(ex);
                                }
                                // Stop sets stopEvent, which ends the wait early and leaves the
                                // loop.
                                if (stopEvent.WaitOne(retryDelay))
                                    return;
                                retryDelay = Math.Min(5000, retryDelay * 2);
                                continue;
                            }

                            if (!TrackServer(server))
                            {
                                server.Dispose();
                                return;
                            }
                        }

                        try
                        {
                            using (NamedPipeServerStream connection = server)
                            {
                                // Blocks until a client connects. The wake-up connection made by
                                // Stop also ends this wait; stopRequest is then set, so that
                                // connection is not handled.
                                connection.WaitForConnection();
                                if (stopRequest == null)
                                    owner.HandleConnection(connection);
                            }
                        }
                        catch (IOException)
                        {
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (Exception ex)
                        {
                            PipeCoordinator.ReportException(ex);
                        }
                        finally
                        {
                            // The stream is disposed by the using block and untracked in any case,
                            // so Stop never disposes a stream that is already finished.
                            UntrackServer(server);
                            server = null;
                        }
                    }
                }

                private NamedPipeServerStream CreateServerStream()
                {
                    // At most one server instance is allowed per name, so a client that arrives
                    // between connections waits within its own Connect timeout.
                    return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None);
                }

                private bool TrackServer(NamedPipeServerStream server)
                {
                    lock (syncRoot)
                    {
                        // Returns false once Stop has been requested, telling the caller to
                        // dispose the new stream.
                        if (stopRequest != null)
                            return false;
                        currentServer = server;
                        return true;
                    }
                }

                private void UntrackServer(NamedPipeServerStream server)
                {
                    lock (syncRoot)
                    {
                        // Clears the field only if it still refers to this stream.
                        if (currentServer == server)
                            currentServer = null;
                    }
                }

                /* PipeServer.Stop 注释
                 * 停止接收连接：标记停止，唤醒等待中的连接调用，并等待后台线程结束
                 */
                internal void Stop()
                {
                    NamedPipeServerStream server;
                    lock (syncRoot)
                    {
                        // A second Stop call returns at once.
                        if (stopRequest != null)
                            return;
                        stopRequest = new object();
                        server = currentServer;
                    }

                    // The retry wait ends on the stop event; a listener blocked in
                    // WaitForConnection returns once the wake-up client connects, or once its
                    // stream is closed where no client can connect.
                    stopEvent.Set();
                    // The wake-up connection is made before the stream is disposed.
                    WakeListener();
                    if (server != null)
                    {
                        try
                        {
                            server.Dispose();
                        }
                        catch
                        {
                        }
                    }
                    // The join is skipped when Stop runs on the listener thread itself, and lasts
                    // at most one second.
                    if (listenerThread != null && listenerThread != Thread.CurrentThread)
                        listenerThread.Join(1000);
                }

                /* PipeServer.WakeListener 注释
                 * 连接一次自身管道，使等待中的连接调用返回
                 */
                private void WakeListener()
                {
                    try
                    {
                        using (NamedPipeClientStream client = new NamedPipeClientStream(ir.ResourceStrings.agwv(119428), pipeName, PipeDirection.Out))
                        {
                            // The client is closed right after connecting and sends nothing.
                            client.Connect(100);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
