using System;
using System.IO;

namespace AppStorage
{
    /// <summary>
    /// Names the folder this copy of the program is installed in and the per-user folder that
    /// holds its settings and data. Separate install folders get separate names, so their
    /// settings, mutexes and pipes stay apart.
    /// </summary>
    internal static class StorageLocator
    {
        // Used when the install folder has no name of its own (a drive or file-system root).
        private const string FallbackFolderName = "Program";

        /// <summary>
        /// The name of the folder the program runs from, or the fallback name when it has none.
        /// </summary>
        internal static object GetAppFolderName()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string name = Path.GetFileName(baseDirectory);
            return string.IsNullOrEmpty(name) ? FallbackFolderName : name;
        }

        internal static bool IsFallbackFolderName()
        {
            return string.Equals((string)GetAppFolderName(), FallbackFolderName, StringComparison.Ordinal);
        }

        /// <summary>
        /// The per-user data folder of this install, created when missing.
        /// </summary>
        internal static string ResolveAppDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), (string)GetAppFolderName());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The full path of a settings or data file of the given name in the per-user data folder.
        /// </summary>
        internal static object GetStoragePath(object name)
        {
            return Path.Combine(ResolveAppDataPath(), (string)name);
        }
    }
}
