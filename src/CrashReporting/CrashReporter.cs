/*
 * Stores exception reports as JSON files in a queue directory under the primary license store,
 * then posts them to the license server from thread-pool workers. SaveCrashReport builds a
 * payload, writes one file per report and schedules FlushQueued, while QueueFlush schedules a
 * flush without a new report. FlushQueued sends queued files in sorted name order and deletes a
 * file only after a 2xx response, so failed reports stay queued for a later flush. An interlocked
 * flag lets one flush run at a time, and catch-all blocks keep SaveCrashReport and the flush from
 * throwing to their callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using Licensing.Client;
using Licensing.Model;
using Licensing2;
using Licensing3;
using MachineId;
using Resources2;

namespace CrashReporting
{
    internal static class CrashReporter
    {
        /// <summary>
        /// Shared by SaveCrashReport when writing queue files and by SendToEndpoint when reading
        /// them back.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();
        /// <summary>
        /// 1 while a flush runs and 0 otherwise, changed only through Interlocked.Exchange in
        /// FlushQueued.
        /// </summary>
        private static int _flushInProgress;

        public static string GetReportDirectory()
        {
            // The path is rebuilt on each call, so saving and flushing agree only while the store
            // directory stays the same.
            return Path.Combine(LicenseStore.BuildPrimaryStoreDirectory(), LookupString(249570));
        }

        public static void SaveCrashReport(object ex, object ctx)
        {
            // A null exception writes nothing and schedules no flush.
            if (ex == null) return;
            try
            {
                var dataDir = GetReportDirectory();
                Directory.CreateDirectory(dataDir);

                // A non-Exception argument throws here, and the empty catch below turns that into
                // a silent no-op.
                Dictionary<string, object> payload = CreatePayload((Exception)ex, ctx);

                // The fixed-width UTC stamp makes name order match creation order, and eight hex
                // digits from a new GUID keep two reports in the same millisecond from overwriting
                // each other.
                var filePath = Path.Combine(
                    dataDir,
                    string.Concat(
                        "crash_queue_",
                        DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff"),
                        "_",
                        Guid.NewGuid().ToString("N").Substring(0, 8),
                        ".json"));

                var json = Serializer.Serialize(payload);
                File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);

                // If a flush is already running, this one returns at once, and a file written
                // after that flush listed the directory waits for the next flush.
                ThreadPool.QueueUserWorkItem(delegate { FlushQueued(); });
            }
            catch
            {
            }
        }

        public static void QueueFlush()
        {
            ThreadPool.QueueUserWorkItem(delegate { FlushQueued(); });
        }

        internal static string LookupString(int id)
        {
            return ResourceStrings.GetString(id);
        }

        private static Dictionary<string, object> CreatePayload(Exception ex, object ctx)
        {
            // With no current license, the two license-derived fields below are null.
            LicenseInfo license = LicenseManager.GetCurrentLicense();

            // "machine_id" and "machine_name" hold the license's customer and email values, and
            // "bios_serial" holds the machine hash. Memory in MB is truncated by integer division,
            // e.g. 5,500,000 bytes gives 5, and "user_action" and "recent_operations" are always
            // empty.
            return new Dictionary<string, object>
            {
                { "app_name", "PixelScope" },
                { "app_version", typeof(CrashReporter).Assembly.GetName().Version.ToString() },
                { "machine_id", (license == null ? null : license.GetCustomer()) },
                { "machine_name", (license == null ? null : license.GetEmail()) },
                { "bios_serial", GetMachineHash() },
                { "report_id", Guid.NewGuid().ToString("N") },
                { "timestamp_utc", DateTime.UtcNow.ToString("O") },
                { "exception_type", ex.GetType().FullName },
                { "exception_message", SanitizeMessage(ex.Message) },
                { "stack_trace", SanitizeStackTrace(ex.ToString()) },
                { "ctx", ctx },
                { "os_version", Environment.OSVersion.VersionString },
                { "dotnet_version", Environment.Version.ToString() },
                { "total_memory_mb", GC.GetTotalMemory(false) / 1024 / 1024 },
                { "user_action", string.Empty },
                { "recent_operations", new string[0] }
            };
        }

        private static string GetMachineHash()
        {
            try
            {
                return MachineIdentity.ComputeMachineHash();
            }
            catch
            {
                // A failed hash computation yields an empty string, so the report is still saved.
                return string.Empty;
            }
        }

        private static void FlushQueued()
        {
            // A call that finds the flag already set returns before the try, so it leaves the
            // queue and the flag untouched.
            if (Interlocked.Exchange(ref _flushInProgress, 1) == 1) return;

            try
            {
                var dataDir = GetReportDirectory();
                if (!Directory.Exists(dataDir)) return;

                var files = Directory.GetFiles(dataDir, "crash_queue_*.json");
                // Oldest reports are sent first because names start with the time stamp.
                Array.Sort(files);

                for (var i = 0; i < files.Length; i++)
                {
                    // A failed send leaves the file in place and the loop moves on, and a file
                    // that can't be deleted is sent again on the next flush.
                    if (SendToEndpoint(files[i]))
                    {
                        try
                        {
                            File.Delete(files[i]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Cleared in finally so that an exception in the loop cannot block every later
                // flush.
                Interlocked.Exchange(ref _flushInProgress, 0);
            }
        }

        private static bool SendToEndpoint(string filePath)
        {
            try
            {
                // The stored JSON is parsed and re-wrapped under a "payload" key, and a file that
                // fails to parse returns false and stays queued.
                var payload = Serializer.DeserializeObject(File.ReadAllText(filePath, System.Text.Encoding.UTF8));

                var body = new Dictionary<string, object>
                {
                    { "payload", payload },
                };

                var serialized = Serializer.Serialize(body);

                var client = new LicenseClient();
                // Trailing slashes are trimmed so the base URL and the path join with exactly one
                // slash.
                var uri = client.GetBaseUrl().TrimEnd('/') + "/api/recodex/crashes/report";

                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/json";
                // Five-second limits on the request and on stream reads and writes keep a worker
                // thread from hanging on an unreachable server.
                request.Timeout = 5000;
                request.ReadWriteTimeout = 5000;

                var bytes = System.Text.Encoding.UTF8.GetBytes(serialized);
                // The length is the UTF-8 byte count, not the character count, e.g. "é" counts as
                // 2.
                request.ContentLength = bytes.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Only a 2xx status counts as delivered, and any exception also gives false,
                    // which keeps the file queued.
                    return (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
                }
            }
            catch
            {
                return false;
            }
        }

        private static string SanitizeStackTrace(string text)
        {
            string sanitized;
            string[] lines;
            int idx, n;

            if (string.IsNullOrEmpty(text)) return string.Empty;
            // Message sanitizing runs first, so the user-name replacement and the 6000-character
            // cap also apply to the trace.
            sanitized = SanitizeMessage(text);

            lines = sanitized.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            for (idx = 0; idx < lines.Length; idx++)
            {
                // Each line is cut just before its first ordinal "Window" match, e.g. "at
                // App.WindowHost.Run()" becomes "at App.".
                n = lines[idx].IndexOf("Window", StringComparison.Ordinal);
                if (n >= 0)
                    lines[idx] = lines[idx].Substring(0, n);
            }

            return string.Join(Environment.NewLine, lines);
        }

        private static string SanitizeMessage(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // Every occurrence of the current user name is replaced, then a second resource-string
            // substitution is applied.
            var result = text.Replace(Environment.UserName, LookupString(250166));
            result = result.Replace(LookupString(165238), LookupString(124080));
            return result.Length > 6000 ? result.Substring(0, 6000) : result;
        }
    }
}
