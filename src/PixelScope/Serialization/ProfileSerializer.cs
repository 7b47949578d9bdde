/*
 * Converts parameter profiles to and from indented JSON and reads and writes them as UTF-8 files.
 * Output goes through dictionary projections of each section, which leave out null sections, and
 * is then re-indented by FormatJson. Input is size-checked, deserialized, normalized and
 * validated; any failure on the way is raised as InvalidDataException. SaveProfile validates
 * before writing, then writes a temporary file beside the target and swaps it into place.
 * ParseProfileOrNull runs an in-memory profile through the same JSON round trip, keeping its
 * tone-curve LUT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using ParameterValidation;
using ProfileCodec;

namespace PixelScope.Serialization
{
    internal static class ProfileSerializer
    {
        /// <summary>
        /// 16777216 is 16 × 1024 × 1024. It caps the serializer's string length in characters and
        /// also caps a file's size in bytes in LoadProfile.
        /// </summary>
        private const int MaxJsonLength = 16777216;
        /// <summary>
        /// Passed to the serializer as its RecursionLimit, so deeply nested input fails to
        /// deserialize instead of recursing without bound.
        /// </summary>
        private const int MaxRecursionDepth = 128;

        public static string ProfileToJson(PixelScopeParameterProfile value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // The LUT is left out here, so SaveProfile never writes it to disk, even when the
            // profile carries one.
            return SerializeProfile(value, includeLut: false);
        }
        private static string SerializeProfile(PixelScopeParameterProfile value, bool includeLut)
        {
            var serializer = CreateSerializer();
            // The serializer emits compact JSON from the dictionaries, and FormatJson adds the
            // line breaks and indentation afterwards.
            string json = serializer.Serialize(ToSerializable(value, includeLut));
            return FormatJson(json);
        }

        public static PixelScopeParameterProfile ParseProfileJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new InvalidDataException("Profile JSON is empty.");
            // This length is counted in UTF-16 characters and is checked before any parsing work
            // is done.
            if (json.Length > MaxJsonLength)
                throw new InvalidDataException("Profile JSON is too large.");

            var serializer = CreateSerializer();
            PixelScopeParameterProfile profile;
            try
            {
                profile = serializer.Deserialize<PixelScopeParameterProfile>(json);
            }
            catch (Exception ex)
            {
                // Any serializer failure, including a breach of MaxJsonLength or RecursionLimit,
                // surfaces as InvalidDataException with the original exception kept as the inner
                // exception.
                throw new InvalidDataException("Profile JSON cannot be parsed.", ex);
            }

            string reason;
            // Normalization runs first, and a null return means rejection with the message in
            // reason. Validation then checks the normalized values, not the raw parsed ones.
            profile = ProfileNormalizer.NormalizeProfile(profile, out reason);
            if (profile == null) throw new InvalidDataException(reason);
            if (!ProfileValidator.ValidateParameters(profile, out reason)) throw new InvalidDataException(reason);
            return profile;
        }

        public static PixelScopeParameterProfile LoadProfile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Path is empty.", nameof(path));

            var fi = new FileInfo(path);
            if (!fi.Exists)
                throw new FileNotFoundException("Profile file was not found.", path);
            // FileInfo.Length is in bytes. Every UTF-8 character takes at least one byte, so a
            // file that passes here also passes the character-count check in ParseProfileJson, and
            // oversized files are rejected before they are read into memory.
            if (fi.Length > MaxJsonLength)
                throw new InvalidDataException("Profile JSON is too large.");

            return ParseProfileJson(File.ReadAllText(path, Encoding.UTF8));
        }

        public static void SaveProfile(string path, PixelScopeParameterProfile profile)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Path is empty.", nameof(path));
            string reason;
            // Validation comes before any file-system work, so an invalid profile leaves the
            // target and its directory untouched.
            if (!ProfileValidator.ValidateParameters(profile, out reason)) throw new InvalidDataException(reason);

            string json = ProfileToJson(profile);
            // GetBytes emits no byte-order mark, so the file starts directly with the JSON text.
            byte[] bytes = new UTF8Encoding(false).GetBytes(json);

            // Resolving to a full path makes GetDirectoryName return the working directory for a
            // bare name such as "p.json". It yields null or empty only for a root path.
            string fullPath = Path.GetFullPath(path);
            string dir = Path.GetDirectoryName(fullPath);
            if (string.IsNullOrEmpty(dir))
                throw new InvalidDataException("Profile directory cannot be determined.");
            Directory.CreateDirectory(dir);

            // The temporary file sits in the same directory so that File.Replace or File.Move
            // stays on one volume. The GUID in "N" form gives 32 hex digits, producing a name like
            // "p.json.tmp-" followed by those digits.
            string tmp = Path.Combine(dir,
                Path.GetFileName(fullPath) + ".tmp-" + Guid.NewGuid().ToString("N"));
            try
            {
                // CreateNew throws if the name already exists rather than overwriting it.
                // WriteThrough together with Flush(true) pushes the bytes to disk before the swap.
                using (var fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write,
                                               FileShare.None, 4096, FileOptions.WriteThrough))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush(true);
                }

                // Prefer atomic replace; falls back to move if target missing.
                if (File.Exists(fullPath))
                    File.Replace(tmp, fullPath, null, true);
                else
                    File.Move(tmp, fullPath);
            }
            finally
            {
                // If replace failed, clean up the temp file (best-effort).
                if (File.Exists(tmp))
                {
                    // Deletion errors are swallowed so that an exception from writing or replacing
                    // propagates unchanged out of the finally block.
                    try { File.Delete(tmp); } catch { /* ignore */ }
                }
            }
        }

        /// <summary>
        /// Returns null only for null input. Any other profile is serialized with its LUT, then
        /// parsed, normalized and validated again, so invalid content throws InvalidDataException
        /// just as a loaded file would.
        /// </summary>
        public static PixelScopeParameterProfile ParseProfileOrNull(PixelScopeParameterProfile value)
        {
            if (value == null) return null;
            return ParseProfileJson(SerializeProfile(value, includeLut: true));
        }

        /// <summary>
        /// A fresh serializer with the shared limits is created for each call, and nothing is kept
        /// between calls.
        /// </summary>
        private static JavaScriptSerializer CreateSerializer()
        {
            var s = new JavaScriptSerializer();
            s.MaxJsonLength = MaxJsonLength;
            s.RecursionLimit = MaxRecursionDepth;
            return s;
        }
        /// <summary>
        /// The six header fields are always added, so a null value becomes a JSON null. Null
        /// sections get no key at all, and sharpen is handed to the serializer as an object instead
        /// of through a projection.
        /// </summary>
        private static IDictionary<string, object> ToSerializable(PixelScopeParameterProfile profile, bool includeLut)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("format", profile.format);
            result.Add("formatVersion", profile.formatVersion);
            result.Add("appVersion", profile.appVersion);
            result.Add("name", profile.name);
            result.Add("createdUtc", profile.createdUtc);
            result.Add("includedSections", profile.includedSections);
            if (profile.rawDecode != null) result.Add("rawDecode", ToSerializable(profile.rawDecode));
            if (profile.rawDemosaic != null) result.Add("rawDemosaic", ToSerializable(profile.rawDemosaic));
            if (profile.yuvDecode != null) result.Add("yuvDecode", ToSerializable(profile.yuvDecode));
            if (profile.levels != null) result.Add("levels", ToSerializable(profile.levels));
            if (profile.whiteBalance != null) result.Add("whiteBalance", ToSerializable(profile.whiteBalance));
            // Only the tone curve depends on includeLut; every other section serializes the same
            // either way.
            if (profile.toneCurve != null) result.Add("toneCurve", ToSerializable(profile.toneCurve, includeLut));
            if (profile.sharpen != null) result.Add("sharpen", profile.sharpen);
            return result;
        }
        /// <summary>
        /// Copies the raw-decode fields one for one under keys matching the member names, which the
        /// deserializer maps back onto the profile type.
        /// </summary>
        private static IDictionary<string, object> ToSerializable(RawDecodeProfile profile)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("width", profile.width);
            result.Add("height", profile.height);
            result.Add("bitDepth", profile.bitDepth);
            result.Add("bayerPattern", profile.bayerPattern);
            result.Add("byteOrder", profile.byteOrder);
            result.Add("storageFormat", profile.storageFormat);
            result.Add("headerOffset", profile.headerOffset);
            result.Add("rowStrideMode", profile.rowStrideMode);
            result.Add("rowStrideBytes", profile.rowStrideBytes);
            result.Add("framesPerSecond", profile.framesPerSecond);
            return result;
        }
        private static IDictionary<string, object> ToSerializable(YuvDecodeProfile profile)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("width", profile.width);
            result.Add("height", profile.height);
            result.Add("format", profile.format);
            result.Add("yRowStrideMode", profile.yRowStrideMode);
            result.Add("yRowStrideBytes", profile.yRowStrideBytes);
            result.Add("uvRowStrideMode", profile.uvRowStrideMode);
            result.Add("uvRowStrideBytes", profile.uvRowStrideBytes);
            result.Add("standard", profile.standard);
            result.Add("manualMatrix", profile.manualMatrix);
            result.Add("matrix", profile.matrix);
            result.Add("framesPerSecond", profile.framesPerSecond);
            return result;
        }
        private static IDictionary<string, object> ToSerializable(RawDemosaicProfile profile)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("renderMode", profile.renderMode);
            result.Add("demosaicMode", profile.demosaicMode);
            result.Add("edge", profile.edge);
            return result;
        }
        private static IDictionary<string, object> ToSerializable(LevelsProfile profile)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("enabled", profile.enabled);
            result.Add("black", profile.black);
            result.Add("white", profile.white);
            return result;
        }
        private static IDictionary<string, object> ToSerializable(WhiteBalanceProfile profile)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("enabled", profile.enabled);
            result.Add("red", profile.red);
            result.Add("green", profile.green);
            result.Add("blue", profile.blue);
            return result;
        }
        private static IDictionary<string, object> ToSerializable(ToneCurveProfile profile, bool includeLut)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            result.Add("enabled", profile.enabled);
            result.Add("gamma", profile.gamma);
            result.Add("mode", profile.mode);
            result.Add("uiMode", profile.uiMode);
            result.Add("lutBitDepth", profile.lutBitDepth);
            result.Add("interpolationVersion", profile.interpolationVersion);
            result.Add("controlPoints", profile.controlPoints);
            // The LUT is written only when it is requested and present, so ProfileToJson output
            // never contains a "lut" key.
            if (includeLut && profile.lut != null)
                result.Add("lut", profile.lut);
            return result;
        }
        /// <summary>
        /// Walks the compact JSON one character at a time. Outside string literals it drops
        /// whitespace, breaks lines after opening brackets and commas and before closing brackets,
        /// and writes a space after each colon. Inside literals it copies characters verbatim. For
        /// example, {"a":[1,2]} becomes "{", then "  \"a\": [", then "    1,", then "    2", then "
        /// ]", then "}".
        /// </summary>
        private static string FormatJson(string json)
        {
            if (string.IsNullOrEmpty(json)) return json;
            var sb = new StringBuilder(json.Length + 256);
            int indent = 0;
            bool inString = false, escape = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (!inString)
                {
                    if (char.IsWhiteSpace(c)) continue;
                    switch (c)
                    {
                        case '{':
                        case '[':
                            sb.Append(c);
                            sb.AppendLine();
                            AppendIndentation(sb, ++indent);
                            break;
                        case '}':
                        case ']':
                            sb.AppendLine();
                            // Clamping at zero keeps an unbalanced closing bracket from producing
                            // a negative indent.
                            indent = Math.Max(0, indent - 1);
                            AppendIndentation(sb, indent);
                            sb.Append(c);
                            break;
                        case ',':
                            sb.Append(c);
                            sb.AppendLine();
                            AppendIndentation(sb, indent);
                            break;
                        case ':':
                            sb.Append(": ");
                            break;
                        default:
                            sb.Append(c);
                            // An opening quote switches to string mode, so braces, commas and
                            // colons inside names or values are not reformatted.
                            if (c == '"') inString = true;
                            break;
                    }
                    continue;
                }

                sb.Append(c);
                // The character after a backslash is consumed without interpretation. In "a\\" the
                // second backslash clears the flag, so the quote that follows still ends the
                // string.
                if (escape) escape = false;
                else if (c == '\\') escape = true;
                else if (c == '"') inString = false;
            }
            // The trailing line break makes the saved file end with a newline.
            sb.AppendLine();
            return sb.ToString();
        }

        private static void AppendIndentation(StringBuilder sb, int count)
        {
            // Each indent level is two spaces; a negative count yields no spaces.
            sb.Append(' ', Math.Max(0, count) * 2);
        }
    }
}
