using System;
using FileManifests;

namespace ep
{
    /// <summary>
    /// Commands the program runs at start instead of opening its window; the process then ends
    /// with the command's exit code. The one command writes a file manifest: it hands a long list
    /// of paths to another start of the program as one short argument, and prints the manifest's
    /// path (stale manifests are removed first).
    /// </summary>
    internal static class StartupCommands
    {
        internal const string CreateManifestCommand = "--create-manifest";

        private static int exitCode;

        /// <summary>
        /// Runs the command named by the first argument. False when the arguments hold no command,
        /// so the start goes on.
        /// </summary>
        internal static bool TryRunCommand(string[] args)
        {
            if (args == null || args.Length == 0 || !string.Equals(args[0], CreateManifestCommand, StringComparison.OrdinalIgnoreCase))
                return false;

            try
            {
                FileManifest.CleanupOldManifests();
                string[] paths = new string[args.Length - 1];
                Array.Copy(args, 1, paths, 0, paths.Length);
                Console.Out.WriteLine(FileManifest.CreateManifest(paths));
                exitCode = 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                exitCode = 1;
            }
            return true;
        }

        /// <summary>
        /// The exit code of the command that TryRunCommand ran: 0 on success, 1 on failure.
        /// </summary>
        internal static int GetExitCode()
        {
            return exitCode;
        }
    }
}
