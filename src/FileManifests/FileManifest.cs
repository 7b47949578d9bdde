/*
 * Stores a list of file paths in a small manifest file under the user's local application data
 * folder and reads it back, so a long path list can be handed over through a single argument.
 * CreateManifest writes the file as four parts: a header line, a GUID line, a count line, then one
 * Base64 line for each UTF-8 path. TryParseArguments finds a switch in an argument array, reads
 * the manifest named after it through TryReadManifest, and splices the stored paths into the
 * arguments. DeleteManifest and CleanupOldManifests remove manifests, and every read or delete
 * first goes through IsManifestPath, which limits these operations to manifest files inside that
 * one directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FileManifests
{
    internal static class FileManifest
    {
        /// <summary>
        /// Builds the directory from the local application data folder plus three resource-string
        /// segments, so a writer and a reader running as the same user resolve the same folder.
        /// </summary>
        private static string GetManifestDirectoryPath()
        {
            return (string)CombinePaths(GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData), LookUpString(161126), LookUpString(6846), LookUpString(161150));
        }

        /// <summary>
        /// Returns the path of the new manifest. Blank entries are skipped and the rest are made
        /// absolute, so relative paths are fixed against the writer's current directory.
        /// Path.GetFullPath can throw on a malformed path before anything is written. Empty input
        /// and more than 16384 paths both throw; the reader enforces the same limit.
        /// </summary>
        internal static string CreateManifest(IEnumerable<string> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException((string)LookUpString(161172));
            }

            List<string> fullPaths = new List<string>();
            foreach (string path in paths)
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    fullPaths.Add(Path.GetFullPath(path));
                }
            }
            if (fullPaths.Count == 0)
            {
                throw new InvalidOperationException((string)LookUpString(161186));
            }
            if (fullPaths.Count > 16384)
            {
                throw new InvalidOperationException((string)LookUpString(161296));
            }

            Directory.CreateDirectory(GetManifestDirectoryPath());
            // The GUID is formatted with the same resource format string that TryReadManifest uses
            // when it re-formats the parsed id, so both sides produce the same id text.
            string id = Guid.NewGuid().ToString((string)LookUpString(150940));
            string manifestPath = Path.Combine(GetManifestDirectoryPath(), id + LookUpString(161394));
            string tempPath = manifestPath + LookUpString(150946);
            StringBuilder builder = new StringBuilder();
            builder.AppendLine((string)LookUpString(161410));
            builder.AppendLine(id);
            builder.AppendLine(fullPaths.Count.ToString(CultureInfo.InvariantCulture));
            for (int index = 0; index < fullPaths.Count; index++)
            {
                // Base64 keeps each path on exactly one line even if it contains a line break,
                // which the line-based reader depends on.
                builder.AppendLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(fullPaths[index])));
            }

            // The content goes to a temporary name first and is then moved into place, so a reader
            // that sees the manifest name never sees a half-written file. File.Move throws if the
            // target already exists, which the fresh GUID name avoids.
            File.WriteAllText(tempPath, builder.ToString(), new UTF8Encoding(false));
            File.Move(tempPath, manifestPath);
            return manifestPath;
        }

        /// <summary>
        /// Returns true with the id and absolute paths, or false with the exception message. On
        /// failure, manifestId is null and filePaths is empty. Checks run in order: path inside the
        /// manifest directory with the manifest extension, file exists, size between 1 byte and 16
        /// MiB, exact header, GUID line, count line. Lines after the counted paths are ignored.
        /// </summary>
        internal static bool TryReadManifest(object manifestPath, out string manifestId, out string[] filePaths, out string error)
        {
            manifestId = null;
            filePaths = new string[0];
            error = null;
            try
            {
                if (!IsValidPath(manifestPath))
                {
                    throw new InvalidDataException((string)LookUpString(161474));
                }
                FileInfo info = new FileInfo((string)manifestPath);
                if (!FileExists(info))
                {
                    throw new FileNotFoundException((string)LookUpString(161614), (string)manifestPath);
                }
                if (GetFileLength(info) <= 0L || GetFileLength(info) > 16777216L)
                {
                    throw new InvalidDataException((string)LookUpString(161688));
                }
                // Byte order mark detection is on, so a file with a BOM still reads correctly even
                // though CreateManifest writes none.
                StreamReader reader = new StreamReader((string)manifestPath, (Encoding)GetUtf8Encoding(), true);
                using (reader)
                {
                    // A missing header line reads as null, fails the ordinal comparison and is
                    // rejected here.
                    if (!StringEquals(ReadLine3(reader), LookUpString(161410), StringComparison.Ordinal))
                    {
                        throw new InvalidDataException((string)LookUpString(161774));
                    }
                    String idLine = (String)ReadLine3(reader);
                    if (!Guid.TryParse(idLine, out var parsedId))
                    {
                        throw new InvalidDataException((string)LookUpString(161864));
                    }
                    manifestId = parsedId.ToString((string)LookUpString(150940));
                    // NumberStyles.None accepts digits only, so a sign, spaces or thousands
                    // separators fail. For example, "3" passes, while " 3" and "+3" are rejected.
                    // The count must be 1 to 16384, as in CreateManifest.
                    if (!int.TryParse((string)ReadLine3(reader), NumberStyles.None, (System.IFormatProvider)GetInvariantCulture(), out var count) || count <= 0 || count > 16384)
                    {
                        throw new InvalidDataException((string)LookUpString(161962));
                    }
                    string[] paths = new string[count];
                    int index = 0;
                    while (index < count)
                    {
                        string line;
                        if ((line = (string)ReadLine3(reader)) == null)
                        {
                            throw new EndOfStreamException((string)LookUpString(162060));
                        }
                        // Each line is Base64-decoded and read as UTF-8, then made absolute again.
                        // Malformed Base64 throws and is caught below, like any other error.
                        paths[index++] = (string)GetFullPath(DecodeBytes(GetUtf8Encoding(), DecodeBase64(line)));
                    }

                    filePaths = paths;
                }

                return true;
            }
            catch (Exception exception)
            {
                error = (string)GetExceptionMessage(exception);
                manifestId = null;
                filePaths = new string[0];
                return false;
            }
        }

        /// <summary>
        /// With no switch present, expandedArgs is a copy of args and manifestPath stays null. Only
        /// the first switch, matched ignoring case, is expanded; later ones are copied unchanged.
        /// For example, [a, switch, m, b] with m holding p1 and p2 becomes [a, marker, p1, p2, b],
        /// where marker is the resource string added at the switch position.
        /// </summary>
        internal static bool TryParseArguments(object args, out string[] expandedArgs, out string manifestPath, out string error)
        {
            expandedArgs = args == null ? new string[0] : (string[])CloneArray(args);
            manifestPath = null;
            error = null;
            if (args == null)
            {
                return true;
            }

            List<string> result = null;
            for (int index = 0; index < ((Array)args).Length; index++)
            {
                if (!StringEquals(((object[])args)[index], LookUpString(162172), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The switch needs a following, non-blank argument to serve as the manifest path.
                // A switch in last position is an error, not a silent no-op.
                if (index + 1 >= ((Array)args).Length || IsBlank(((object[])args)[index + 1]))
                {
                    error = (string)LookUpString(162218);
                    return false;
                }

                // When reading fails, error already holds TryReadManifest's message and
                // expandedArgs remains the unchanged copy.
                if (!TryReadManifest(((object[])args)[index + 1], out _, out var manifestPaths, out error))
                {
                    return false;
                }

                result = new List<string>();
                for (int position = 0; position < ((Array)args).Length; position++)
                {
                    if (position == index)
                    {
                        result.Add((string)LookUpString(158562));
                        continue;
                    }

                    if (position == index + 1)
                    {
                        for (int pathIndex = 0; pathIndex < manifestPaths.Length; pathIndex++)
                        {
                            result.Add(manifestPaths[pathIndex]);
                        }

                        continue;
                    }

                    result.Add((string)((object[])args)[position]);
                }

                expandedArgs = (string[])ToArray2(result);
                // manifestPath reports the raw argument as given, not its full path, so the caller
                // can pass it to DeleteManifest afterwards.
                manifestPath = (string)((object[])args)[index + 1];
                return true;
            }

            return true;
        }

        /// <summary>
        /// Any path outside the manifest directory, or without the manifest extension, is ignored,
        /// and delete errors are swallowed. Calling it twice, or on a path that is already gone, is
        /// harmless.
        /// </summary>
        internal static void DeleteManifest(object manifestPath)
        {
            if (!IsValidPath(manifestPath))
            {
                return;
            }

            try
            {
                DeleteFile(manifestPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes files matching the resource pattern whose last write time is more than two days
        /// before now in UTC. The inner catch lets one locked or vanished file be skipped without
        /// stopping the loop; the outer catch keeps enumeration errors from reaching the caller.
        /// </summary>
        internal static void CleanupOldManifests()
        {
            try
            {
                if (!DirectoryExists(GetManifestDirectory()))
                {
                    return;
                }

                DateTime threshold = GetUtcNow().AddDays(-2d);
                string[] files = (string[])GetFiles(GetManifestDirectory(), LookUpString(162338));
                for (int index = 0; index < files.Length; index++)
                {
                    try
                    {
                        if (IsBefore(GetLastWriteTimeUtc(files[index]), threshold))
                        {
                            DeleteFile(files[index]);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The directory is normalized to end in exactly one separator before the prefix test, so a
        /// sibling folder whose name merely begins with the manifest folder's name does not match.
        /// Both the prefix and the extension are compared ignoring case. Any exception from path
        /// normalization counts as not a manifest.
        /// </summary>
        private static bool IsManifestPath(object path)
        {
            if (IsBlank(path))
            {
                return false;
            }

            try
            {
                String fullPath = (String)GetFullPath(path);
                String directoryPrefix = (String)ConcatStrings(TrimTrailingSeparators(GetFullPath(GetManifestDirectory()), new char[]
                {
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar
                }), Path.DirectorySeparatorChar.ToString());
                if (!StartsWithText(fullPath, directoryPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return StringEquals(GetFileExtension(fullPath), LookUpString(161394), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The wrappers below cast their object arguments back to concrete types, so passing a
        /// value of the wrong type throws InvalidCastException inside the wrapper.
        /// </summary>
        internal static object GetSpecialFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        internal static object LookUpString(int id)
        {
            return Resources2.ResourceStrings.agwv(id);
        }

        internal static object CombinePaths(object first, object second, object third, object fourth)
        {
            return Path.Combine((string)first, (string)second, (string)third, (string)fourth);
        }

        internal static bool IsReady()
        {
            return true;
        }

        internal static bool IsDisabled()
        {
            return false;
        }

        /// <summary>
        /// IsValidPath is the check used by TryReadManifest and DeleteManifest, and it only
        /// forwards to IsManifestPath.
        /// </summary>
        internal static bool IsValidPath(object path)
        {
            return IsManifestPath(path);
        }

        internal static bool FileExists(object info)
        {
            return ((FileInfo)info).Exists;
        }

        internal static long GetFileLength(object info)
        {
            return ((FileInfo)info).Length;
        }

        internal static object GetUtf8Encoding()
        {
            return Encoding.UTF8;
        }

        /// <summary>
        /// Returns null at end of stream, which TryReadManifest treats as a truncated manifest when
        /// paths are still expected.
        /// </summary>
        internal static object ReadLine3(object reader)
        {
            return ((TextReader)reader).ReadLine();
        }

        internal static bool StringEquals(object first, object second, StringComparison comparison)
        {
            return string.Equals((string)first, (string)second, comparison);
        }

        internal static object GetInvariantCulture()
        {
            return CultureInfo.InvariantCulture;
        }

        internal static object DecodeBase64(object text)
        {
            return Convert.FromBase64String((string)text);
        }

        internal static object DecodeBytes(object encoding, object bytes)
        {
            return ((Encoding)encoding).GetString((byte[])bytes);
        }

        internal static object GetFullPath(object path)
        {
            return Path.GetFullPath((string)path);
        }

        internal static void DisposeObject(object value)
        {
            ((IDisposable)value).Dispose();
        }

        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }

        internal static object CloneArray(object array)
        {
            return ((Array)array).Clone();
        }

        /// <summary>
        /// A null string counts as blank, which lets TryParseArguments test a missing value and an
        /// empty one the same way.
        /// </summary>
        internal static bool IsBlank(object text)
        {
            return string.IsNullOrWhiteSpace((string)text);
        }

        internal static object ToArray2(object list)
        {
            return ((List<string>)list).ToArray();
        }

        internal static void DeleteFile(object path)
        {
            File.Delete((string)path);
        }

        internal static object GetManifestDirectory()
        {
            return GetManifestDirectoryPath();
        }

        internal static bool DirectoryExists(object path)
        {
            return Directory.Exists((string)path);
        }

        internal static DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        internal static object GetFiles(object directory, object pattern)
        {
            return Directory.GetFiles((string)directory, (string)pattern);
        }

        internal static DateTime GetLastWriteTimeUtc(object path)
        {
            return File.GetLastWriteTimeUtc((string)path);
        }

        internal static bool IsBefore(DateTime first, DateTime second)
        {
            return first < second;
        }

        /// <summary>
        /// Removes every trailing separator of either kind, not just one, before IsManifestPath
        /// appends a single separator.
        /// </summary>
        internal static object TrimTrailingSeparators(object text, object separators)
        {
            return ((string)text).TrimEnd((char[])separators);
        }

        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static bool StartsWithText(object text, object prefix, StringComparison comparison)
        {
            return ((string)text).StartsWith((string)prefix, comparison);
        }
        /// <summary>
        /// Returns the extension including its leading dot, or an empty string when there is none,
        /// so an extensionless path never equals the manifest extension.
        /// </summary>
        internal static object GetFileExtension(object path)
        {
            return Path.GetExtension((string)path);
        }
    }
}
