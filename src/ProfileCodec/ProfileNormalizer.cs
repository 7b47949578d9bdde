/*
 * Checks an untyped parameter profile and upgrades it step by step to format version 4, changing
 * the same object. NormalizeProfile rejects null, an unexpected format tag, or a version outside 1
 * to 4: it sets error from looked-up strings joined by CombineText and returns null. Each upgrade
 * stage raises the version by one, so later stages run in the same call. Version 4 input passes
 * through untouched.
 */
using System;
using System.Globalization;
using PixelScope;

namespace ProfileCodec
{
    /// <summary>Validates parameter profiles and upgrades older format versions in place.</summary>
    internal static class ProfileNormalizer
    {
        public static PixelScopeParameterProfile NormalizeProfile(object value, out string error)
        {
            error = null;
            if (value == null)
            {
                error = CombineText(LookupString(150302), LookupString(150368));
                return null;
            }
            // The cast throws if value is not a PixelScopeParameterProfile; only null gets an
            // error result.
            var profile = (PixelScopeParameterProfile)value;

            if (!string.Equals(profile.format, LookupString(152006), StringComparison.Ordinal))
            {
                error = CombineText(LookupString(152062), LookupString(152172));
                return null;
            }
            if (profile.formatVersion <= 0)
            {
                error = CombineText(LookupString(152232), LookupString(152318));
                return null;
            }
            if (profile.formatVersion > 4)
            {
                error = string.Format(CultureInfo.InvariantCulture,
                    CombineText(LookupString(152344), LookupString(152498)), profile.formatVersion);
                return null;
            }

            if (profile.formatVersion == 1)
            {
                // Only a non-positive interpolation version is reset to 1; positive values are
                // kept.
                if (profile.toneCurve != null && profile.toneCurve.interpolationVersion <= 0)
                    profile.toneCurve.interpolationVersion = 1;
                profile.formatVersion = 2;
            }

            if (profile.formatVersion == 2)
            {
                if (profile.yuvDecode != null && profile.yuvDecode.matrix != null)
                {
                    var matrix = profile.yuvDecode.matrix;
                    // Each matrix element is divided by 1024, so 512 becomes 0.5; the version
                    // moves to 3 right after, so this scaling runs once.
                    for (var index = 0; index < matrix.Length; index++)
                        matrix[index] /= 1024d;
                }
                profile.formatVersion = 3;
            }

            // Version 4 profiles return here unchanged; only version 3, whether loaded or just
            // upgraded, reaches the stride merge.
            if (profile.formatVersion != 3)
                return profile;

            var decode = profile.yuvDecode;
            // Separate U and V stride settings are folded into one shared uvRowStride pair, for
            // formats 1, 2, 8, 9 and 11 only.
            if (decode != null && IsVersionSupported(decode.format))
            {
                var uMatches = string.Equals(decode.uRowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase);
                var vMatches = string.Equals(decode.vRowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase);
                // When both planes use the matching mode, their byte strides must agree: 128 and
                // 128 passes, but 128 and 256 fails.
                if (uMatches && vMatches && decode.uRowStrideBytes != decode.vRowStrideBytes)
                {
                    error = CombineText(LookupString(152590), LookupString(152796));
                    return null;
                }
                if (uMatches || vMatches)
                {
                    decode.uvRowStrideMode = LookupString(152574);
                    // If only one plane matches, its stride is used, so a matching V of 96 bytes
                    // gives 96.
                    decode.uvRowStrideBytes = uMatches ? decode.uRowStrideBytes : decode.vRowStrideBytes;
                }
                else
                {
                    decode.uvRowStrideMode = LookupString(152866);
                    decode.uvRowStrideBytes = 0;
                }
            }
            // The version becomes 4 even when decode is null or its format skips the merge.
            profile.formatVersion = 4;
            return profile;
        }

        private static bool IsRowStrideFormat(int format)
        {
            return format == 1 || format == 2 || format == 8 || format == 9 || format == 11;
        }

        internal static string LookupString(int id)
        {
            return (string)Resources2.ResourceStrings.agwv(id);
        }

        internal static string CombineText(object first, object second)
        {
            return (string)Globalization2.CultureHelper.SelectByLocale(first, second);
        }

        internal static bool IsVersionSupported(int format)
        {
            return IsRowStrideFormat(format);
        }
    }
}
