/*
 * Persists license state as machine-scoped, DPAPI-protected JSON under the common application data
 * folder, using a primary and a secondary directory. Loading prefers the primary state file and
 * falls back to the secondary one. After a successful load from the secondary file, that file is
 * copied to the primary location if no primary exists. Saving writes only to the primary path,
 * through a temp-file-then-swap step. The primary directory also holds two identifier files, each
 * created with a fresh GUID when it is missing or invalid, and a flag file whose presence can be
 * tested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Licensing;

namespace Licensing3
{
    internal static class LicenseStore
    {
        /// <summary>
        /// Shared by load and save; assigned in the static constructor before any member can run.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer;

        public static string BuildPrimaryStoreDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetStringResource(161126), GetStringResource(6846));
        }

        private static string GetSecondaryStoreDirectory()
        {
            // Differs from the primary directory only in its middle segment; the last segment
            // reuses resource id 6846.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetStringResource(254874), GetStringResource(6846));
        }

        public static string BuildPrimaryStateFilePath()
        {
            return Path.Combine(BuildPrimaryStoreDirectory(), GetStringResource(254898));
        }

        private static string GetPrimaryKeyFile()
        {
            return Path.Combine(BuildPrimaryStoreDirectory(), GetStringResource(254924));
        }

        private static string GetPrimaryMarkerFile()
        {
            return Path.Combine(BuildPrimaryStoreDirectory(), GetStringResource(254958));
        }

        private static string GetPrimaryAltFile()
        {
            return Path.Combine(BuildPrimaryStoreDirectory(), GetStringResource(254994));
        }

        private static string GetSecondaryStateFile()
        {
            return Path.Combine(GetSecondaryStoreDirectory(), GetStringResource(254898));
        }

        /// <summary>
        /// Returns null instead of throwing on any failure: no state file, data that cannot be
        /// unprotected, malformed JSON, or a missing token or public key.
        /// </summary>
        public static LicenseState LoadLicenseState()
        {
            try
            {
                // When neither file exists this still yields the primary path, so the existence
                // check below handles the empty case.
                string path = GetExistingStateFile();
                if (!File.Exists(path))
                {
                    return null;
                }

                byte[] protectedBytes = File.ReadAllBytes(path);
                // LocalMachine scope lets any account on the same machine unprotect the data;
                // bytes protected on another machine fail here and end in the catch.
                byte[] plainBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.LocalMachine);
                string json = Encoding.UTF8.GetString(plainBytes);
                Dictionary<string, object> values = Serializer.Deserialize<Dictionary<string, object>>(json);

                if (values == null)
                {
                    return null;
                }

                LicenseState state = new LicenseState();
                state.LicenseToken = GetString(values, GetStringResource(255026));
                state.PublicKeyPem = GetString(values, GetStringResource(255054));
                // Missing or unparsable timestamps become DateTime.MinValue rather than failing
                // the load.
                state.LastSuccessfulOnlineCheckAtUtc = GetDateTime(values, GetStringResource(255082));
                state.SavedAtUtc = GetDateTime(values, GetStringResource(255146));

                if (string.IsNullOrEmpty(state.LicenseToken) || string.IsNullOrEmpty(state.PublicKeyPem))
                {
                    return null;
                }

                // Reached only after a full, valid parse, so a corrupt secondary file is never
                // copied to the primary location.
                SyncStateFile(path);
                return state;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike loading, failures propagate to the caller. An argument that is not a LicenseState
        /// throws InvalidCastException. The caller's object has its SavedAtUtc overwritten.
        /// </summary>
        public static void SaveLicenseState(object state)
        {
            Directory.CreateDirectory(BuildPrimaryStoreDirectory());

            LicenseState licenseState = (LicenseState)state;
            licenseState.SavedAtUtc = DateTime.UtcNow;

            Dictionary<string, object> values = new Dictionary<string, object>();
            values[GetStringResource(255026)] = licenseState.LicenseToken;
            values[GetStringResource(255054)] = licenseState.PublicKeyPem;
            // On load, GetDateTime turns these values back into DateTime through their string
            // form.
            values[GetStringResource(255082)] = licenseState.LastSuccessfulOnlineCheckAtUtc;
            values[GetStringResource(255146)] = licenseState.SavedAtUtc;

            string json = Serializer.Serialize(values);
            byte[] plainBytes = Encoding.UTF8.GetBytes(json);
            byte[] protectedBytes = ProtectedData.Protect(plainBytes, null, DataProtectionScope.LocalMachine);

            WriteFileSafely(BuildPrimaryStateFilePath(), protectedBytes);
        }

        public static string ReadPrimaryIdentifier()
        {
            return ReadIdentifierFile(GetPrimaryKeyFile());
        }

        /// <summary>
        /// Reads the marker file in the primary directory, not a file under the secondary
        /// directory. After DeletePrimaryMarkerFile, the next call generates a new identifier.
        /// </summary>
        public static string ReadSecondaryIdentifier()
        {
            return ReadIdentifierFile(GetPrimaryMarkerFile());
        }

        public static void DeletePrimaryMarkerFile()
        {
            try
            {
                if (File.Exists(GetPrimaryMarkerFile()))
                {
                    File.Delete(GetPrimaryMarkerFile());
                }
            }
            catch
            {
            }
        }

        public static bool HasPrimaryAltFile()
        {
            return File.Exists(GetPrimaryAltFile());
        }

        /// <summary>
        /// Errors are swallowed, so HasPrimaryAltFile can still return false after this call.
        /// </summary>
        public static void CreateStoreAndWriteAlt()
        {
            try
            {
                Directory.CreateDirectory(BuildPrimaryStoreDirectory());
                WriteFileSafely(GetPrimaryAltFile(), Encoding.ASCII.GetBytes(GetStringResource(255170)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// After this runs, LoadLicenseState returns null, while identifier and flag files are
        /// kept. Because both deletes share one try block, a failure on the first skips the second.
        /// </summary>
        public static void CleanUpStaleFiles()
        {
            try
            {
                if (File.Exists(BuildPrimaryStateFilePath()))
                {
                    File.Delete(BuildPrimaryStateFilePath());
                }

                if (File.Exists(GetSecondaryStateFile()))
                {
                    File.Delete(GetSecondaryStateFile());
                }
            }
            catch
            {
            }
        }

        private static string GetExistingStateFile()
        {
            // When both files exist, the primary one wins.
            if (File.Exists(BuildPrimaryStateFilePath()))
            {
                return BuildPrimaryStateFilePath();
            }

            if (File.Exists(GetSecondaryStateFile()))
            {
                return GetSecondaryStateFile();
            }

            return BuildPrimaryStateFilePath();
        }

        /// <summary>
        /// Copies only when the load came from the secondary file, compared case-insensitively, and
        /// no primary file exists. Overwrite is false, so a primary file created in between makes
        /// Copy throw, which is ignored.
        /// </summary>
        private static void SyncStateFile(string path)
        {
            if (!string.Equals(path, GetSecondaryStateFile(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (File.Exists(BuildPrimaryStateFilePath()))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(BuildPrimaryStoreDirectory());
                File.Copy(GetSecondaryStateFile(), BuildPrimaryStateFilePath(), false);
            }
            catch
            {
            }
        }

        private static string GetString(Dictionary<string, object> values, string key)
        {
            object value;

            // A missing key and a null value both yield an empty string.
            if (!values.TryGetValue(key, out value) || value == null)
            {
                return string.Empty;
            }

            return value.ToString();
        }

        /// <summary>
        /// The directory creation and the final write sit outside the try, so failures there reach
        /// the caller. Unreadable or non-GUID content is silently replaced by a new identifier.
        /// </summary>
        private static string ReadIdentifierFile(string path)
        {
            Directory.CreateDirectory(BuildPrimaryStoreDirectory());

            try
            {
                if (File.Exists(path))
                {
                    string text = File.ReadAllText(path, Encoding.ASCII).Trim();
                    Guid existing;
                    if (Guid.TryParse(text, out existing))
                    {
                        // Reformatting makes the returned text use one format however the GUID was
                        // stored in the file.
                        return existing.ToString(GetStringResource(255216));
                    }
                }
            }
            catch
            {
            }

            Guid created = Guid.NewGuid();
            string identifier = created.ToString(GetStringResource(255216));
            WriteFileSafely(path, Encoding.ASCII.GetBytes(identifier));
            return identifier;
        }

        /// <summary>
        /// Writes to a uniquely named sibling temp file, then swaps it in with File.Replace or
        /// File.Move, so the target is not left half-written. The finally block removes the temp
        /// file only if the swap failed, because a successful Replace or Move consumes it.
        /// </summary>
        private static void WriteFileSafely(string path, byte[] data)
        {
            string tempPath = string.Concat(path, GetStringResource(255222), Guid.NewGuid().ToString(GetStringResource(150940)));

            try
            {
                File.WriteAllBytes(tempPath, data);

                if (File.Exists(path))
                {
                    File.Replace(tempPath, path, null);
                    return;
                }

                File.Move(tempPath, path);
            }
            finally
            {
                try
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch
                {
                }
            }
        }

        private static DateTime GetDateTime(Dictionary<string, object> values, string key)
        {
            DateTime parsed;
            // AssumeUniversal with AdjustToUniversal treats text without an offset as UTC and
            // converts offsets. For example, "10:00" gives 10:00 UTC, and "10:00+02:00" gives
            // 08:00 UTC.
            if (!DateTime.TryParse(GetString(values, key), null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsed))
            {
                return DateTime.MinValue;
            }

            // The styles above already produce a UTC value, so this conversion leaves it
            // unchanged.
            return parsed.ToUniversalTime();
        }

        /// <summary>
        /// Runs once, before the first use of any member, so Serializer is set before any load or
        /// save.
        /// </summary>
        static LicenseStore()
        {
            Diagnostics2.Bootstrapper.agzk();

            Serializer = new JavaScriptSerializer();
        }

        /// <summary>
        /// Every path segment, JSON key and format string in this class comes through here by
        /// numeric id; a non-string result makes the cast throw.
        /// </summary>
        internal static string GetStringResource(int id)
        {
            return (string)Resources2.ResourceStrings.agwv(id);
        }
    }
}
