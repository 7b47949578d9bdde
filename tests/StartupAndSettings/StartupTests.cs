using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App.Diagnostics;
using CrashReporting;
using ep;
using FileManifests;
using Resources2;
using Xunit;

namespace Tests.StartupAndSettings
{
    public class StartupTests
    {
        [Fact]
        public void AStartupCommandEndsTheStartWithItsExitCode()
        {
            // A plain file name and an empty argument list are not commands: TryRunCommand returns
            // false and the start goes on.
            Assert.False(StartupCommands.TryRunCommand(new[] { "frame.yuv" }));
            Assert.False(StartupCommands.TryRunCommand(new string[0]));

            // Console.Error is swapped to capture the message and restored in finally, so later
            // tests write to the real stream.
            TextWriter error = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                // No paths: the manifest cannot be made, the command fails with code 1 and says why.
                Assert.True(StartupCommands.TryRunCommand(new[] { StartupCommands.CreateManifestCommand }));
                Assert.Equal(1, StartupCommands.GetExitCode());
                Assert.Equal(ResourceStrings.agwv(161186), captured.ToString().Trim());
            }
            finally
            {
                Console.SetError(error);
            }
        }

        [Fact]
        public void ManifestArgumentsAreCheckedBeforeTheStartTakesThem()
        {
            string[] plain = { "a.yuv", "b.raw" };
            Assert.True(FileManifest.TryParseArguments(plain, out string[] expanded, out string manifestPath, out string error));
            Assert.Equal(plain, expanded);
            // The expanded arguments are a new array, not the caller's.
            Assert.NotSame(plain, expanded);
            Assert.Null(manifestPath);

            string manifestSwitch = ResourceStrings.agwv(162172);
            // The switch as the last argument, with no path after it, is refused with an error.
            Assert.False(FileManifest.TryParseArguments(new[] { "a.yuv", manifestSwitch }, out expanded, out manifestPath, out error));
            Assert.Equal(ResourceStrings.agwv(162218), error);

            // A file outside the manifest folder is refused before it is read, and not deleted.
            string outside = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(outside, "x");
            try
            {
                Assert.False(FileManifest.TryParseArguments(new[] { manifestSwitch, outside }, out expanded, out manifestPath, out error));
                Assert.Equal(ResourceStrings.agwv(161474), error);
                FileManifest.DeleteManifest(outside);
                Assert.True(File.Exists(outside));
            }
            finally
            {
                File.Delete(outside);
            }
        }

        [Fact]
        public void ACrashIsQueuedAndStaysWhenTheSendFails()
        {
            string directory = CrashReporter.GetReportDirectory();
            // Queue files from earlier runs are excluded, so only the report written here is
            // checked and deleted.
            string[] before = Directory.Exists(directory) ? Directory.GetFiles(directory, "crash_queue_*.json") : new string[0];
            string marker = "crash-" + Guid.NewGuid().ToString("N");

            CrashReporter.SaveCrashReport(new InvalidOperationException(marker), "test");
            string[] added = Directory.GetFiles(directory, "crash_queue_*.json").Except(before).ToArray();
            try
            {
                string queued = Assert.Single(added);
                string json = File.ReadAllText(queued);
                Assert.Contains(marker, json);
                Assert.Contains(typeof(InvalidOperationException).FullName, json);

                // The send goes to the hidden server address and fails, so the file stays queued.
                CrashReporter.QueueFlush();
                // The pause gives the flush time to try the send before the file is checked.
                Thread.Sleep(1000);
                Assert.True(File.Exists(queued));
            }
            finally
            {
                // Only the files this test added are removed.
                foreach (string file in added) File.Delete(file);
            }
        }

        [Fact]
        public void WithTheLogSwitchOnALineIsWritten()
        {
            // The switch is read once, when the logger starts, so a fresh application domain takes it.
            string name = ResourceStrings.agwv(158096);
            string line = "log-" + Guid.NewGuid().ToString("N");
            // The variable is set before the domain is created, so the logger in the new domain
            // starts with the switch on. It is cleared in finally.
            Environment.SetEnvironmentVariable(name, ResourceStrings.agwv(124864));
            AppDomain domain = AppDomain.CreateDomain("log", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The line crosses into the other domain through SetData. The callback is a static
                // method that reads it back with GetData and captures no local state.
                domain.SetData("line", line);
                domain.DoCallBack(WriteLine);
                string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.agwv(158046));
                Assert.Contains(line, File.ReadAllText(log));
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        private static void WriteLine()
        {
            LogWriter.WriteLogEntry(AppDomain.CurrentDomain.GetData("line"));
        }

        [Fact]
        public void WithTheTraceFlagTheStartWritesItsTraceLog()
        {
            // The trace state lives in the start's static fields, so a fresh application domain runs
            // the start's trace steps as Main calls them.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.agwv(158370));
            // The old log is removed so that the file holds only this run's lines.
            File.Delete(log);
            AppDomain domain = AppDomain.CreateDomain("trace", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(TraceTheStart);
                string[] lines = File.ReadAllLines(log);
                // The entry written before the flag was read is dropped; the header names the
                // arguments, then the entry follows with its times.
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(ResourceStrings.agwv(158514) + ResourceStrings.agwv(158326) + ResourceStrings.agwv(8688) + "frame.yuv" + ResourceStrings.agwv(158534), lines[0]);
                Assert.EndsWith(ResourceStrings.agwv(158202) + ResourceStrings.agwv(158708), lines[1]);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(log);
            }
        }

        /// <summary>
        /// Order matters: one entry before the trace is started, the start with its arguments, then
        /// one entry after.
        /// </summary>
        private static void TraceTheStart()
        {
            Launcher.Program.WriteLogEntry(ResourceStrings.agwv(158668));
            typeof(Launcher.Program).GetMethod("InitializeStartupTrace", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { new[] { ResourceStrings.agwv(158326), "frame.yuv" } });
            Launcher.Program.WriteLogEntry(ResourceStrings.agwv(158708));
        }
    }
}
