/*
 * Manages parameter profiles stored as files in one directory under the app data path. The
 * directory holds one reserved "current" file plus any number of named saved files. SaveProfile
 * turns a display name into a file name, and GetProfileFileName writes to the reserved file. The
 * load methods turn read errors into false or skipped entries. The methods that take a
 * caller-supplied path go through TryResolveProfilePath first, so they only act on matching files
 * directly inside the profile directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AppStorage;
using Globalization2;
using Internal;
using PixelScope;
using PixelScope.Serialization;
using Resources2;

namespace ProfileManagement
{
    internal sealed class ProfileManager
    {
        /// <summary>
        /// The path is rebuilt on each call and the directory is not created here; GetSavedProfiles
        /// creates it.
        /// </summary>
        public string ProfileDirectory()
        {
            return Path.Combine(StorageLocator.ResolveAppDataPath(), ResourceStrings.agwv(154748));
        }

        public string CurrentProfilePath()
        {
            // SaveProfile redirects any name that would produce this reserved file name to another
            // file name.
            return Path.Combine(ProfileDirectory(), ResourceStrings.agwv(154768));
        }

        public bool HasCurrentProfile()
        {
            return File.Exists(CurrentProfilePath());
        }

        public bool IsCurrentProfile(string path)
        {
            if (!TryResolveProfilePath(path, out string fullPath))
            {
                return false;
            }

            return !string.Equals(fullPath, Path.GetFullPath(CurrentProfilePath()), StringComparison.OrdinalIgnoreCase);
        }

        public void SetCurrentProfile(string path)
        {
            if (!TryResolveProfilePath(path, out string fullPath))
            {
                throw new InvalidOperationException(CultureHelper.SelectByLocale(ResourceStrings.agwv(154796), ResourceStrings.agwv(154938)));
            }

            // The reserved current file is refused with the same message as an invalid path.
            if (string.Equals(fullPath, Path.GetFullPath(CurrentProfilePath()), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(CultureHelper.SelectByLocale(ResourceStrings.agwv(154796), ResourceStrings.agwv(154938)));
            }

            // File.Delete does not throw when the file is already missing.
            File.Delete(fullPath);
        }

        public void DeleteCurrentProfile()
        {
            File.Delete(CurrentProfilePath());
        }

        public bool TryLoadCurrentProfile(out PixelScopeParameterProfile profile)
        {
            profile = null;
            try
            {
                // A missing file gives false without going through the catch.
                if (!File.Exists(CurrentProfilePath()))
                {
                    return false;
                }

                profile = ProfileSerializer.LoadProfile(CurrentProfilePath());
                return true;
            }
            catch
            {
                // Any load failure, such as malformed content, is reported as false with profile
                // set back to null.
                profile = null;
                return false;
            }
        }

        public IList<ProfileNameFormatter> GetSavedProfiles()
        {
            List<ProfileNameFormatter> result = new List<ProfileNameFormatter>();
            string directory = ProfileDirectory();
            try
            {
                // Creating the directory first lets the listing succeed on first run instead of
                // throwing.
                Directory.CreateDirectory(directory);
                string[] files = Directory.GetFiles(directory, ResourceStrings.agwv(154996), SearchOption.TopDirectoryOnly);
                // Ordinal, case-insensitive sorting gives a stable order for the returned list.
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);

                for (int index = 0; index < files.Length; index++)
                {
                    // The reserved current file is left out of the saved-profile list.
                    if (string.Equals(Path.GetFullPath(files[index]), Path.GetFullPath(CurrentProfilePath()), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Each file is loaded on its own, so one unreadable file is skipped without
                    // losing the others.
                    try
                    {
                        ProfileNameFormatter entry = new ProfileNameFormatter();
                        entry.Label = files[index];
                        entry.Profile = ProfileSerializer.LoadProfile(files[index]);
                        result.Add(entry);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // If the directory cannot be created or listed, the entries collected so far are
            // returned, which may be an empty list.
            return result;
        }

        public string SaveProfile(PixelScopeParameterProfile profile, string name)
        {
            string profileName;
            if (profile == null)
            {
                throw new ArgumentNullException(ResourceStrings.agwv(150284));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                profileName = CultureHelper.SelectByLocale(ResourceStrings.agwv(155012), ResourceStrings.agwv(155048));
            }
            else
            {
                profileName = name.Trim();
            }

            // The caller's profile object is changed, so its name matches the saved file.
            profile.name = profileName;

            // Example: name " a/b. " trims to "a/b.", sanitizes to "a_b" ('/' is invalid, the
            // trailing dot is removed), then gets the extension. The same extension is required by
            // TryResolveProfilePath.
            string fileName = SanitizeName(profileName) + ResourceStrings.agwv(155062);
            if (string.Equals(fileName, ResourceStrings.agwv(154768), StringComparison.OrdinalIgnoreCase))
            {
                fileName = ResourceStrings.agwv(155076);
            }

            string path = Path.Combine(ProfileDirectory(), fileName);
            ProfileSerializer.SaveProfile(path, profile);
            return path;
        }

        public string GetProfileFileName(PixelScopeParameterProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(ResourceStrings.agwv(150284));
            }

            // The name is set on the object returned by ParseProfileOrNull, not on the passed
            // profile, and that object is what gets written.
            PixelScopeParameterProfile copy = ProfileSerializer.ParseProfileOrNull(profile);
            copy.name = CultureHelper.SelectByLocale(ResourceStrings.agwv(142792), ResourceStrings.agwv(142826));
            ProfileSerializer.SaveProfile(CurrentProfilePath(), copy);
            return CurrentProfilePath();
        }

        private static string SanitizeName(string name)
        {
            string text = name ?? string.Empty;

            char[] invalidChars = Path.GetInvalidFileNameChars();
            StringBuilder builder = new StringBuilder(text.Length);
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                // Control characters below space and the platform's invalid file-name characters
                // each become '_'.
                builder.Append(c >= ' ' && Array.IndexOf(invalidChars, c) < 0 ? c : '_');
            }

            // Outer whitespace and then trailing dots are stripped; a name that is left empty
            // falls back to a default.
            string result = builder.ToString().Trim().TrimEnd(new[] { '.' });
            return string.IsNullOrEmpty(result) ? ResourceStrings.agwv(155120) : result;
        }

        private bool TryResolveProfilePath(string path, out string fullPath)
        {
            fullPath = null;
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                string candidate = Path.GetFullPath(path);
                string directory = Path.GetFullPath(ProfileDirectory());
                // GetFullPath normalizes segments such as "..", so only files directly in the
                // profile directory pass, not files in subdirectories.
                if (!string.Equals(Path.GetDirectoryName(candidate), directory, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                if (!string.Equals(Path.GetExtension(candidate), ResourceStrings.agwv(155062), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                fullPath = candidate;
                return true;
            }
            catch
            {
                // A malformed path makes GetFullPath throw, which is treated here as a path that
                // is not a profile.
                return false;
            }
        }
    }
}
