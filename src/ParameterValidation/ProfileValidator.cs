/*
 * Checks a parameter profile object before use and reports the first problem as a message through
 * an out string. ValidateParameters checks the profile's format tag, version and list of section
 * names, then hands each named section to ValidateSection. ValidateSection applies range and
 * consistency rules to that section's data. For the raw and YUV sections it also builds a request
 * or state value and lets ImageHeader or ImageInfo confirm it. Every failure message is built from
 * two looked-up strings joined by ComposeMessage, sometimes followed by detail text, and checking
 * stops at the first failure.
 */
using System;
using System.Collections.Generic;
using App.Docking5;
using Globalization2;
using ImageFilters2;
using Imaging7;
using Imaging9;
using Localization2;
using PixelScope;
using PropertyMapping;
using Rendering4;
using Rendering5;
using Resources2;

namespace ParameterValidation
{
    internal static class ProfileValidator
    {
        public static bool ValidateParameters(object parameters, out string error)
        {
            // The out parameter must be assigned on every path, so it starts as null and stays
            // null when the whole profile passes.
            error = null;
            if (parameters == null)
            {
                return Fail(ComposeMessage(LookupString(150302), LookupString(150368)), out error);
            }

            // A non-null object of another type throws InvalidCastException here instead of
            // producing an error message.
            var profile = (PixelScopeParameterProfile)parameters;
            if (!string.Equals(profile.format, LookupString(152006), StringComparison.Ordinal))
            {
                return Fail(ComposeMessage(LookupString(152062), LookupString(152172)), out error);
            }

            if (profile.formatVersion != 4)
            {
                return Fail(ComposeMessage(LookupString(152878), LookupString(152976)), out error);
            }

            // The profile passes only with at least one section, because an empty list is rejected
            // like a missing one.
            var sections = (object[])profile.includedSections;
            if (sections == null || sections.Length == 0)
            {
                return Fail(ComposeMessage(LookupString(153002), LookupString(153126)), out error);
            }

            // Ordinal comparison means names differing only in case count as distinct here. The
            // known-name check and the exact matches in ValidateSection decide whether such a name
            // is accepted.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (int index = 0; index < sections.Length; index++)
            {
                // Sections are checked in list order, and the first bad, repeated or failing name
                // ends validation. A null entry gets a substitute string in its message, because
                // null cannot be concatenated into useful text.
                string section = (string)sections[index];
                if (!MessageLookup.IsKnownName(section))
                {
                    return Fail(ComposeMessage(LookupString(153156), LookupString(153210)) + (section ?? LookupString(153226)), out error);
                }

                if (!seen.Add(section))
                {
                    return Fail(ComposeMessage(LookupString(153242), LookupString(153300)) + section, out error);
                }

                // ValidateSection has already written its own message into error, so only false is
                // returned here.
                if (!ValidateSection(profile, section, out error))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ValidateSection(PixelScopeParameterProfile profile, string section, out string error)
        {
            error = null;
            if (section == null)
            {
                // Guards direct calls, since ValidateParameters has already rejected null names
                // through IsKnownName.
                return Fail(ComposeMessage(LookupString(153156), LookupString(153210)) + section, out error);
            }

            if (section == LookupString(128196))
            {
                RawDecodeProfile raw = profile.rawDecode;
                if (raw == null)
                {
                    return Fail(ComposeMessage(LookupString(153316), LookupString(153414)), out error);
                }

                FilterPanel.BayerPattern pattern;
                if (raw.width < 1 || raw.width > 65536
                    || raw.height < 1 || raw.height > 65536
                    || raw.bitDepth < 1 || raw.bitDepth > 24
                    || raw.bayerPattern < 0 || raw.bayerPattern > 4
                    || raw.byteOrder < 0 || raw.byteOrder > 1
                    || raw.headerOffset < 0
                    || !IsValidRowStride(raw.rowStrideMode, raw.rowStrideBytes)
                    || raw.framesPerSecond < 1 || raw.framesPerSecond > 300
                    || !Enum.TryParse<FilterPanel.BayerPattern>(raw.storageFormat, true, out pattern))
                {
                    return Fail(ComposeMessage(LookupString(153462), LookupString(153540)), out error);
                }

                var request = default(FilterPanel.DecodeRequest);
                request.RawHeight = raw.width;
                request.TopMargin = raw.height;
                request.RawWidth = raw.bitDepth;
                request.Pattern = pattern;
                // The stride value is passed on only when the row-stride mode matches this
                // looked-up mode name. Otherwise 0 is passed even if rowStrideBytes is set.
                request.LeftMargin = string.Equals(raw.rowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase) ? raw.rowStrideBytes : 0;

                ImageHeader header;
                string headerError;
                // ImageHeader.TryCreate gives a second, structural check beyond the ranges above.
                // Its own error text is appended to the message.
                if (!ImageHeader.TryCreate(request, default(MatchMode), out header, out headerError))
                {
                    return Fail(ComposeMessage(LookupString(153568), LookupString(153712)) + headerError, out error);
                }

                return true;
            }

            if (section == LookupString(128234))
            {
                YuvDecodeProfile yuv = profile.yuvDecode;
                if (yuv == null
                    || yuv.width < 1 || yuv.width > 65536
                    || yuv.height < 1 || yuv.height > 65536
                    || yuv.format < 0 || yuv.format > 11
                    || yuv.standard < 0 || yuv.standard > 2
                    || !IsFiniteNumber(yuv.framesPerSecond)
                    || !IsValidRowStride(yuv.yRowStrideMode, yuv.yRowStrideBytes)
                    || !IsValidRowStride(yuv.uvRowStrideMode, yuv.uvRowStrideBytes)
                    || yuv.framesPerSecond < 1d || yuv.framesPerSecond > 300d
                    || !IsValidColorMatrix(yuv.matrix))
                {
                    return Fail(ComposeMessage(LookupString(153868), LookupString(153974)), out error);
                }

                var state = default(AnimatedImagePanel.DeviceState);
                state.Width = yuv.width;
                state.Height = yuv.height;
                state.Format = yuv.format;
                state.YRowStride = string.Equals(yuv.yRowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase) ? yuv.yRowStrideBytes : 0;
                // Which stride fields get the UV value depends on the format. For example, format
                // 4 with a matching UV mode and 512 bytes sets UvRowStride to 512 and leaves
                // ChromaRowStride and VRowStride at 0. Format 9 does the reverse.
                state.UvRowStride = IsSupportedYuvFormat(yuv.format) && string.Equals(yuv.uvRowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase) ? yuv.uvRowStrideBytes : 0;
                state.ChromaRowStride = IsSupportedStandard(yuv.format) && string.Equals(yuv.uvRowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase) ? yuv.uvRowStrideBytes : 0;
                state.VRowStride = IsSupportedStandard(yuv.format) && string.Equals(yuv.uvRowStrideMode, LookupString(152574), StringComparison.OrdinalIgnoreCase) ? yuv.uvRowStrideBytes : 0;

                ImageInfo info;
                string infoError;
                if (!ImageInfo.TryParseHeader(state, out info, out infoError))
                {
                    return Fail(ComposeMessage(LookupString(154014), LookupString(154158)) + infoError, out error);
                }

                return true;
            }

            if (section == LookupString(128272))
            {
                RawDemosaicProfile demosaic = profile.rawDemosaic;
                RenderMode renderMode;
                ei.DemosaicMode demosaicMode;
                // Both mode strings must name members of their enums, case-insensitively, and the
                // edge value must be finite and within 0 to 100 inclusive.
                if (demosaic == null
                    || !Enum.TryParse<RenderMode>(demosaic.renderMode, true, out renderMode)
                    || !Enum.TryParse<ei.DemosaicMode>(demosaic.demosaicMode, true, out demosaicMode)
                    || !IsFiniteSingle(demosaic.edge)
                    || demosaic.edge < 0f
                    || demosaic.edge > 100f)
                {
                    return Fail(ComposeMessage(LookupString(153754), LookupString(153836)), out error);
                }

                return true;
            }

            if (section == LookupString(128314))
            {
                LevelsProfile levels = profile.levels;
                if (levels == null
                    || !IsFiniteNumber(levels.black)
                    || !IsFiniteNumber(levels.white)
                    || levels.black < 0d
                    || levels.white > 1d
                    || levels.black >= levels.white)
                {
                    return Fail(ComposeMessage(LookupString(154200), LookupString(154298)), out error);
                }

                return true;
            }

            if (section == LookupString(128344))
            {
                WhiteBalanceProfile whiteBalance = profile.whiteBalance;
                if (whiteBalance == null
                    || !IsWithinGainRange(whiteBalance.red)
                    || !IsWithinGainRange(whiteBalance.green)
                    || !IsWithinGainRange(whiteBalance.blue))
                {
                    return Fail(ComposeMessage(LookupString(154330), LookupString(154442)), out error);
                }

                return true;
            }

            if (section == LookupString(128386))
            {
                ToneCurveProfile toneCurve = profile.toneCurve;
                if (toneCurve == null
                    || !IsFiniteSingle(toneCurve.gamma)
                    || toneCurve.gamma < 0.1f
                    || toneCurve.gamma > 10f
                    || (toneCurve.mode != 0 && toneCurve.mode != 1)
                    || toneCurve.uiMode < -1
                    || toneCurve.uiMode > 4
                    || toneCurve.lutBitDepth < 0
                    || toneCurve.lutBitDepth > 16
                    || toneCurve.interpolationVersion != 1
                    || !IsValidToneCurve(toneCurve))
                {
                    return Fail(ComposeMessage(LookupString(154476), LookupString(154582)), out error);
                }

                return true;
            }

            if (section == LookupString(128422))
            {
                if (profile.sharpen == null)
                {
                    return Fail(ComposeMessage(LookupString(154618), LookupString(154710)), out error);
                }

                return PropertyMapper.TryValidate(profile.sharpen, out error);
            }

            return Fail(ComposeMessage(LookupString(153156), LookupString(153210)) + section, out error);
        }

        /// <summary>
        /// Returns the rule for the curve's source, given that the caller has already limited
        /// lutBitDepth to 0–16. Mode 0 passes whatever the LUT fields hold. uiMode 1 needs only a
        /// positive bit depth. uiMode 2–4 with valid control points also needs only a positive bit
        /// depth. Every other case, including uiMode 2–4 with bad points, needs a LUT of at least
        /// two entries and a positive bit depth.
        /// </summary>
        private static bool IsValidToneCurve(ToneCurveProfile toneCurve)
        {
            if (toneCurve.mode == 0)
            {
                return true;
            }

            if (toneCurve.uiMode == 1)
            {
                return toneCurve.lutBitDepth > 0;
            }

            if (toneCurve.uiMode >= 2 && toneCurve.uiMode <= 4 && IsValidControlPoints(toneCurve.controlPoints))
            {
                return toneCurve.lutBitDepth > 0;
            }

            if (toneCurve.lut == null || ((Array)toneCurve.lut).Length < 2)
            {
                return false;
            }

            return toneCurve.lutBitDepth > 0;
        }

        private static bool IsValidControlPoints(float[] points)
        {
            // Points are stored as flat x,y pairs, so the length must be even and at least 4,
            // which means at least two points.
            if (points == null || points.Length < 4 || points.Length % 2 != 0)
            {
                return false;
            }

            float previousX = -1f;
            for (int i = 0; i < points.Length; i += 2)
            {
                float x = points[i];
                float y = points[i + 1];
                if (!IsFiniteSingle(x) || !IsFiniteSingle(y))
                {
                    return false;
                }

                if (x < 0f || x > 1f || y < 0f || y > 1f)
                {
                    return false;
                }

                // x must strictly increase. For example, [0,0, 0.5,0.6, 0.5,0.7, 1,1] fails at the
                // second 0.5.
                if (i > 0 && x <= previousX)
                {
                    return false;
                }

                previousX = x;
            }

            // The curve must span the full input range, with the first x at 0 and the last x at 1,
            // each within 1e-6. For example, [0,0, 0.5,0.6, 1,1] passes, but a last x of 0.99
            // fails.
            return Math.Abs(points[0]) <= 1e-06f
                && Math.Abs(points[points.Length - 2] - 1f) <= 1e-06f;
        }

        private static bool IsValidColorMatrix(double[] matrix)
        {
            // Exactly nine values are required, matching a 3×3 matrix, and each must be finite and
            // within -16 to 16 inclusive.
            if (matrix == null || matrix.Length != 9)
            {
                return false;
            }

            for (int i = 0; i < matrix.Length; i++)
            {
                if (!IsFiniteNumber(matrix[i]) || matrix[i] < -16d || matrix[i] > 16d)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsWithinGainRange(double gain)
        {
            // A gain of 0 is accepted, because both bounds are inclusive.
            return IsFiniteNumber(gain) && gain >= 0d && gain <= 16d;
        }

        /// <summary>
        /// An empty or null mode, or one matching the first looked-up name, accepts any
        /// non-negative byte count, including 0. The mode used for explicit strides elsewhere needs
        /// a positive count. Any other mode string fails.
        /// </summary>
        private static bool IsValidRowStride(string mode, int bytes)
        {
            if (string.IsNullOrEmpty(mode) || string.Equals(mode, LookupString(152866), StringComparison.OrdinalIgnoreCase))
            {
                return bytes >= 0;
            }

            if (string.Equals(mode, LookupString(152574), StringComparison.OrdinalIgnoreCase))
            {
                return bytes > 0;
            }

            return false;
        }

        private static bool IsSupportedYuvFormat(int format)
        {
            return format == 3 || format == 4 || format == 10;
        }

        private static bool IsSupportedStandard(int format)
        {
            return format == 1 || format == 2 || format == 8 || format == 9 || format == 11;
        }

        private static bool IsFiniteNumber(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        private static bool IsFiniteSingle(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Lets each failure site set the message and return false in a single expression.
        /// </summary>
        private static bool Fail(string message, out string error)
        {
            error = message;
            return false;
        }

        internal static string LookupString(int id)
        {
            // Passes the id to ResourceStrings.agwv and casts the result. The cast throws if that
            // result is not a string.
            return (string)ResourceStrings.agwv(id);
        }

        internal static string ComposeMessage(object first, object second)
        {
            // Both parts go to CultureHelper.SelectByLocale, and the result is cast to string for
            // use in error messages.
            return (string)CultureHelper.SelectByLocale(first, second);
        }
    }
}
