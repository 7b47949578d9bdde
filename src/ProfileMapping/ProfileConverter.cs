/*
 * Turns a PixelScopeParameterProfile into a ProfileFilter for a docked image page, and copies a
 * stored snapshot back onto such a page. TryCreateSnapshot checks the page and parameters, then
 * keeps the section ids that the profile includes, the caller requests and the page supports. It
 * captures the page's state and hands each chosen section to ApplySection, which writes into the
 * duplicate's Session, Options or Metadata. When the page reports IsSelected,
 * ApplyAdjustmentsToDecode then folds the Metadata adjustments into the Session decode request.
 * CopyStateToTarget goes the other way, pushing a snapshot's parts onto the page, while the small
 * internal helpers wrap casts, field reads and library calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using App.Licensing;
using Common2;
using CurveControls;
using ei;
using Globalization2;
using ImageFilters2;
using ImageProcessing;
using ParameterValidation;
using PixelScope;
using ProfileBridge;
using ProfileFiltering;
using PropertyMapping;
using Rendering4;
using Resources2;
using StateSnapshots;

namespace ProfileMapping
{
    internal static partial class ProfileConverter
    {
        /// <summary>
        /// Returns false with a message when the page is null or disposed, the parameters fail
        /// validation, no section survives selection, or a section fails to apply. On success,
        /// filter carries the capture, the edited duplicate, the applied section ids and the mode.
        /// target must be a Control and an ImageDockContent, and parameters a
        /// PixelScopeParameterProfile, or the casts throw.
        /// </summary>
        public static bool TryCreateSnapshot(
            object target,
            object parameters,
            IEnumerable<string> sectionIds,
            ImportMode mode,
            out ProfileFilter filter,
            out string errorMessage)
        {
            filter = null;
            errorMessage = null;

            // The null check comes first so the Control cast only runs on a non-null target; a
            // target that is not a Control throws InvalidCastException here.
            if (target == null || ((Control)target).IsDisposed)
            {
                errorMessage = CultureHelper.SelectByLocale(ResourceStrings.Get(134792), ResourceStrings.Get(156050));
                return false;
            }

            // ValidateParameters fills errorMessage itself, so the false return passes its text
            // through unchanged.
            if (!ProfileValidator.ValidateParameters(parameters, out errorMessage))
                return false;

            var profile = (PixelScopeParameterProfile)parameters;

            // A null sectionIds means every section the profile includes; ordinal comparison makes
            // ids case-sensitive, and duplicate ids collapse.
            var requested = sectionIds == null
                ? new HashSet<string>(profile.includedSections, StringComparer.Ordinal)
                : new HashSet<string>(sectionIds, StringComparer.Ordinal);

            HashSet<string> supported = ProfileMapper.GetSupportedSections(target);
            var selected = new HashSet<string>(StringComparer.Ordinal);

            // Walking the profile's own list keeps only ids that are included, requested and
            // supported; e.g. included {a,b,c}, requested {b,c,d} and supported {c} give {c}.
            for (int i = 0; i < profile.includedSections.Length; i++)
            {
                string id = profile.includedSections[i];
                if (requested.Contains(id) && supported.Contains(id))
                    selected.Add(id);
            }

            // AdjustmentsOnly drops the two ids that ApplySection handles as its raw-decode and
            // YUV-decode branches, leaving only the adjustment sections.
            if (mode == ImportMode.AdjustmentsOnly)
            {
                selected.Remove(ResourceStrings.Get(128196));
                selected.Remove(ResourceStrings.Get(128234));
            }

            // Also reached when AdjustmentsOnly removed every chosen section.
            if (selected.Count == 0)
            {
                errorMessage = CultureHelper.SelectByLocale(ResourceStrings.Get(156414), ResourceStrings.Get(156578));
                return false;
            }

            // Sections are written into the result of Duplicate, and this method does not touch
            // original after capture, so the filter holds the page state both before and after the
            // profile.
            ProfileSnapshot original = ProfileSnapshot.Capture(target);
            ProfileSnapshot updated = original.Duplicate();

            foreach (string id in selected)
            {
                // The first failing section aborts the whole call: filter stays null and
                // errorMessage holds that section's text. HashSet enumeration order decides which
                // sections ran before it.
                if (!ApplySection(updated, parameters, id, out errorMessage))
                    return false;
            }

            // Only for a page reporting IsSelected are the adjustments written by the levels,
            // white-balance and tone-curve sections also folded into the Session decode request.
            if (((ImageDockContent)target).IsSelected())
                ApplyAdjustmentsToDecode(updated);

            // ExcludedNames receives the set of applied section ids itself, not a copy.
            filter = new ProfileFilter
            {
                Target = original,
                Label = updated,
                ExcludedNames = selected,
                Scope = mode
            };
            return true;
        }

        /// <summary>
        /// Does nothing when either argument is null; otherwise snapshotObject must be a
        /// ProfileSnapshot and target an ImageDockContent.
        /// </summary>
        public static void CopyStateToTarget(object target, object snapshotObject)
        {
            if (target == null || snapshotObject == null)
                return;

            var page = (ImageDockContent)target;
            var snapshot = (ProfileSnapshot)snapshotObject;

            // A snapshot with no Metadata gives the page a new ImageAdjustments; otherwise the
            // page gets the result of Clone2(true) on the stored adjustments.
            page.Source2 = snapshot.Metadata == null
                ? new ImageAdjustments()
                : ((ImageAdjustments)snapshot.Metadata).Clone2(true);
            // Session goes through ImageCodec.CopyState with true rather than being assigned
            // directly.
            page.Options = ImageCodec.CopyState(snapshot.Session, true);
            page.Metrics = snapshot.Options;

            // FileNames and ColorMatrix are replaced with Array.Clone copies, which are shallow: a
            // new array holding the same elements.
            if (snapshot.Options.FileNames != null)
                page.Metrics.FileNames = (string[])CloneArray(snapshot.Options.FileNames);

            if (snapshot.Options.ColorMatrix != null)
                page.Metrics.ColorMatrix = (int[,])CloneArray(snapshot.Options.ColorMatrix);

            // ReleaseResources always runs first; ResetState follows only when the page reports
            // IsSelected.
            ResetTarget(target);

            if (HasPendingChanges(target))
                NotifyChanged(target);
        }

        /// <summary>
        /// Dispatches on sectionId by ordinal string equality against resource strings, with one
        /// branch per section kind. target must be a ProfileSnapshot and parameters a
        /// PixelScopeParameterProfile. Returns false with a message on an enum parse failure, on a
        /// sharpen mapping failure, or for an id that matches no branch.
        /// </summary>
        private static bool ApplySection(object target, object parameters, object sectionId, out string errorMessage)
        {
            var snapshot = (ProfileSnapshot)target;
            errorMessage = null;

            if (StringEquals(sectionId, GetString(128196)))
            {
                // Copies the raw-decode profile's integer fields into the session fields in the
                // pairs shown; RawWidth receives bitDepth, which ApplyAdjustmentsToDecode later
                // turns into the sample maximum.
                var rawDecode = (RawDecodeProfile)GetRawDecodeProfile(parameters);
                snapshot.Session.RawHeight = GetRawWidth(rawDecode);
                snapshot.Session.TopMargin = GetRawHeight(rawDecode);
                snapshot.Session.RawWidth = GetRawBitDepth(rawDecode);
                snapshot.Session.ColorCount = GetBayerPattern(rawDecode);
                snapshot.Session.BlackLevel = GetByteOrder(rawDecode);

                // Enum.TryParse with ignoreCase true accepts any casing of a member name and also
                // numeric strings. A null or unknown storageFormat fails the section before
                // Pattern and the later fields are written, though the five fields above are
                // already set.
                FilterPanel.BayerPattern pattern;
                if (!Enum.TryParse((string)GetStorageFormat(rawDecode), true, out pattern))
                {
                    errorMessage = (string)FormatMessage(GetString(156618), GetString(156696));
                    return false;
                }

                snapshot.Session.Pattern = pattern;
                // WhiteLevel is computed from the session as it now stands, after the fields above
                // and Pattern are set, so this line must stay after them.
                snapshot.Session.WhiteLevel = GetCurveKind(snapshot.Session);
                snapshot.Session.CropX = GetHeaderOffset(rawDecode);
                // The stride bytes count only when rowStrideMode equals resource string 152574,
                // ignoring case; any other mode, including null, gives LeftMargin 0.
                snapshot.Session.LeftMargin = StringsEqualIgnoreCase(GetRowStrideMode(rawDecode), GetString(152574), StringComparison.OrdinalIgnoreCase)
                    ? GetRowStrideBytes(rawDecode)
                    : 0;
                snapshot.Session.NoiseLevel = GetRawFramesPerSecond(rawDecode);
                return true;
            }

            if (StringEquals(sectionId, GetString(128234)))
            {
                // YUV decode writes into Options only and has no failure path here.
                ApplyYuvDecode(target, GetYuvDecode(parameters));
                return true;
            }

            if (StringEquals(sectionId, GetString(128272)))
            {
                RenderMode renderMode;
                DemosaicMode demosaicMode;
                // Both renderMode and demosaicMode must parse, ignoring case, before anything is
                // written, so a failure leaves this section's fields untouched.
                if (!Enum.TryParse((string)GetRenderMode(GetRawDemosaic(parameters)), true, out renderMode)
                    || !Enum.TryParse((string)GetDemosaicMode(GetRawDemosaic(parameters)), true, out demosaicMode))
                {
                    errorMessage = (string)FormatMessage(GetString(156726), GetString(156788));
                    return false;
                }

                snapshot.Session.Profile = renderMode;
                // The parsed demosaic mode passes through LicenseChecks.NormalizeState before it
                // is stored.
                snapshot.Session.Exif = ConvertDemosaicMode(demosaicMode);
                snapshot.Session.Saturation = GetEdge(GetRawDemosaic(parameters));
                return true;
            }

            if (StringEquals(sectionId, GetString(128314)))
            {
                // Levels black and white go to the luma-red and luma-green slots, which
                // ApplyAdjustmentsToDecode reads back as the black and white points.
                SetLevelsEnabled(snapshot.Metadata, GetLevelsEnabled(GetLevels(parameters)));
                SetBlackLevel(snapshot.Metadata, GetBlackLevel(GetLevels(parameters)));
                SetWhiteLevel(snapshot.Metadata, GetWhiteLevel(GetLevels(parameters)));
                return true;
            }

            if (StringEquals(sectionId, GetString(128344)))
            {
                // White-balance gains are stored as given; clamping and fixed-point conversion
                // only happen later, in ApplyAdjustmentsToDecode.
                SetWhiteBalanceEnabled(snapshot.Metadata, GetWhiteBalanceEnabled(GetWhiteBalance(parameters)));
                SetRedGain(snapshot.Metadata, GetRedValue(GetWhiteBalance(parameters)));
                SetGreenGain(snapshot.Metadata, GetGreenValue(GetWhiteBalance(parameters)));
                SetBlueGain(snapshot.Metadata, GetBlueValue(GetWhiteBalance(parameters)));
                return true;
            }

            if (StringEquals(sectionId, GetString(128386)))
            {
                object toneCurve = GetToneCurve(parameters);

                // Mode 1 builds a lookup table from the control points. For any other mode, or
                // when the builder returns null, the profile's stored lut is cloned if present;
                // otherwise lut stays null.
                ushort[] lut = (ushort[])(GetToneCurveMode(toneCurve) == 1
                    ? BuildToneCurve(GetToneCurveUiMode(toneCurve), GetControlPoints(toneCurve), GetLutBitDepth(toneCurve), GetInterpolationVersion(toneCurve))
                    : null);

                if (lut == null && GetLut(toneCurve) != null)
                    lut = (ushort[])CloneArray(GetLut(toneCurve));

                SetToneCurveEnabled(snapshot.Metadata, GetToneCurveEnabled(toneCurve));
                SetGamma(snapshot.Metadata, GetGamma(toneCurve));
                SetOutputWidth(snapshot.Metadata, GetToneCurveMode(toneCurve));
                // uiMode is used when it is non-negative; otherwise mode decides. For example,
                // uiMode -1 with mode 1 gives 2, and with any other mode gives 3.
                SetOutputHeight(
                    snapshot.Metadata,
                    GetToneCurveUiMode(toneCurve) >= 0
                        ? GetToneCurveUiMode(toneCurve)
                        : GetToneCurveMode(toneCurve) == 1 ? 2 : 3);
                SetLutValues(snapshot.Metadata, lut);
                SetLutBitDepth(snapshot.Metadata, GetLutBitDepth(toneCurve));
                // Control points are cloned so the adjustments do not share the profile's array; a
                // null array is passed on as null.
                SetControlPoints(
                    snapshot.Metadata,
                    GetControlPoints(toneCurve) == null ? null : (float[])CloneArray(GetControlPoints(toneCurve)));
                return true;
            }

            // The sharpen section is delegated to PropertyMapper, whose result and error message
            // are returned as they are.
            if (StringEquals(sectionId, GetString(128422)))
                return PropertyMapper.TryApplyValues(snapshot.Metadata, ((PixelScopeParameterProfile)parameters).sharpen, out errorMessage);

            // Unknown ids fail with a localized prefix followed by the id itself.
            errorMessage = (string)ConcatStrings(FormatMessage(GetString(153156), GetString(153210)), sectionId);
            return false;
        }

        /// <summary>
        /// Fills the snapshot's Options from a YUV decode profile. Row strides follow the same mode
        /// rule as the raw branch, and the UV stride goes to different fields depending on the
        /// format code.
        /// </summary>
        private static void CopyYuvDecode(object target, object yuvDecode)
        {
            var snapshot = (ProfileSnapshot)target;

            snapshot.Options.Width = GetYuvWidth(yuvDecode);
            snapshot.Options.Height = GetYuvHeight(yuvDecode);
            snapshot.Options.Format = GetYuvFormat(yuvDecode);
            snapshot.Options.YRowStride = StringsEqualIgnoreCase(GetYRowStrideMode(yuvDecode), GetString(152574), StringComparison.OrdinalIgnoreCase)
                ? GetYRowStrideBytes(yuvDecode)
                : 0;

            int uvStride = StringsEqualIgnoreCase(GetUvRowStrideMode(yuvDecode), GetString(152574), StringComparison.OrdinalIgnoreCase)
                ? GetUvRowStrideBytes(yuvDecode)
                : 0;

            // Planar codes 3, 4 and 10 put the UV stride in UvRowStride; subsampled codes 1, 2, 8,
            // 9 and 11 put it in both ChromaRowStride and VRowStride. No code is in both lists,
            // and any other format leaves all three at 0.
            snapshot.Options.UvRowStride = IsPlanar(GetYuvFormat(yuvDecode)) ? uvStride : 0;
            snapshot.Options.ChromaRowStride = IsSubsampled(GetYuvFormat(yuvDecode)) ? uvStride : 0;
            snapshot.Options.VRowStride = IsSubsampled(GetYuvFormat(yuvDecode)) ? uvStride : 0;
            snapshot.Options.MatrixPreset = GetStandard(yuvDecode);
            // ManualMatrix and PresetMatrix are always set opposite each other.
            snapshot.Options.ManualMatrix = IsManualMatrix(yuvDecode);
            snapshot.Options.PresetMatrix = !IsManualMatrix(yuvDecode);
            snapshot.Options.FrameRate = GetYuvFramesPerSecond(yuvDecode);
            snapshot.Options.Scale = GetStandardMatrix(GetYuvFormat(yuvDecode));
            // A fresh 3×3 array is allocated on each call, so any earlier ColorMatrix is replaced,
            // not edited.
            snapshot.Options.ColorMatrix = new int[3, 3];

            for (int row = 0; row < 3; row++)
            {
                // The profile matrix is read row-major as element row*3+column, so it needs at
                // least nine entries. Each entry becomes fixed point with 1024 as one; e.g. 1.402
                // gives 1435.648, which rounds to 1436.
                for (int column = 0; column < 3; column++)
                    SetMatrixElement(snapshot.Options.ColorMatrix, row, column, RoundToFixed(((double[])GetMatrix(yuvDecode))[row * 3 + column]));
            }
        }

        /// <summary>
        /// Scales by 1024 and rounds halves away from zero: an input of 0.5/1024 gives 0.5, which
        /// rounds to 1, and -1.5/1024 gives -2.
        /// </summary>
        private static int ToFixedPoint(double value)
        {
            return (int)RoundWithMode(value * 1024d, MidpointRounding.AwayFromZero);
        }

        private static bool IsPlanarFormat(int format)
        {
            return format == 3 || format == 4 || format == 10;
        }

        private static bool IsSubsampledFormat(int format)
        {
            return format == 1 || format == 2 || format == 8 || format == 9 || format == 11;
        }

        /// <summary>
        /// Folds the Metadata adjustments into the Session decode request: black and white points
        /// from the luma slots, four per-channel gains, and the gamma, counts and curve table.
        /// TryCreateSnapshot calls it only after every section has been applied.
        /// </summary>
        private static void ApplyAdjustmentsToDecode(object target)
        {
            var snapshot = (ProfileSnapshot)target;
            FilterPanel.DecodeRequest request = snapshot.Session;
            var adjustments = (ImageAdjustments)snapshot.Metadata;

            // The sample maximum comes from the bit depth stored in RawWidth; e.g. 12 bits gives
            // 4095.
            ushort maximum = GetBitMask(request.RawWidth);
            // Each point is the adjustment passed through Clamp01, scaled by the maximum, rounded
            // and kept within 0..maximum. For example, with maximum 4095 and Clamp01 leaving 0.25
            // as it is, 1023.75 rounds to 1024.
            ushort black = (ushort)Maximum(0d, Minimum(maximum, RoundToNearest(ScaleLinear(GetGainA(adjustments)) * maximum)));
            ushort white = (ushort)Maximum(0d, Minimum(maximum, RoundToNearest(ScaleLinear(GetGainB(adjustments)) * maximum)));

            // A white point not above black would leave an empty range, so white falls back to the
            // maximum.
            if (white <= black)
                white = maximum;

            // EnsureLength copies arrays that already hold four or more entries; otherwise it
            // starts a fresh array filled with 0 for RawImage and with the maximum for CurveTable.
            // Only the first four entries are then overwritten.
            request.RawImage = (ushort[])ResizeUShortArray(request.RawImage, 4, 0);
            request.CurveTable = (ushort[])ResizeUShortArray(request.CurveTable, 4, maximum);

            for (int channel = 0; channel < 4; channel++)
            {
                request.RawImage[channel] = black;
                request.CurveTable[channel] = white;
            }

            // Gains are four words in red, green, green, blue order, with the green gain used
            // twice. A fresh array starts at 1024, which is what ToFixedGain gives for a gain of
            // 1.
            request.ColorMatrix = (ushort[])ResizeUShortArray(request.ColorMatrix, 4, 1024);
            request.ColorMatrix[0] = ToGainWord(GetRedGain(adjustments));
            request.ColorMatrix[1] = ToGainWord(GetGreenGain(adjustments));
            request.ColorMatrix[2] = ToGainWord(GetGreenGain(adjustments));
            request.ColorMatrix[3] = ToGainWord(GetBlueGain(adjustments));
            // Exposure, FlashMode, Sharpness and WhiteBalance receive, in that order, the gamma,
            // the value SetOutputWidth stored, the curve bit depth and a clone of the curve table.
            request.Exposure = GetGammaValue(adjustments);
            request.FlashMode = GetCountA(adjustments);
            request.Sharpness = GetCountB(adjustments);
            request.WhiteBalance = GetLutBuffer(adjustments) == null ? null : (ushort[])CloneArray(GetLutBuffer(adjustments));

            // Writes the request back into the snapshot; if DecodeRequest is a value type, the
            // edits above were made on a copy and would be lost without this assignment.
            snapshot.Session = request;
        }

        /// <summary>
        /// Returns a clone when values already holds at least length entries, and longer arrays
        /// keep their extra entries. A null or shorter array is replaced by a new array of exactly
        /// length entries all set to fill, dropping its old contents.
        /// </summary>
        private static ushort[] EnsureLength(object values, int length, ushort fill)
        {
            if (values != null && ((Array)values).Length >= length)
                return (ushort[])CloneArray(values);

            var result = new ushort[length];
            for (int i = 0; i < result.Length; i++)
                result[i] = fill;

            return result;
        }

        /// <summary>
        /// Bit depths of 16 or more give 65535, depths of zero or below give 16383, and depths 1 to
        /// 15 give 2^bits-1; e.g. 10 gives 1023.
        /// </summary>
        private static ushort MaskForBits(int bits)
        {
            if (bits >= 16)
                return 65535;

            if (bits <= 0)
                return 16383;

            return (ushort)((1 << bits) - 1);
        }

        /// <summary>
        /// NaN and infinities become a gain of 1, and other values are clamped to 0..16, then
        /// scaled by 1024 and rounded with halves to even. For example, 1.5 gives 1536, 20 gives
        /// 16384 and -2 gives 0.
        /// </summary>
        private static ushort ToFixedGain(double value)
        {
            double gain = IsNotANumber(value) || IsInfinite(value) ? 1d : Maximum(0d, Minimum(16d, value));
            return (ushort)Maximum(0d, Minimum(65535d, RoundToNearest(gain * 1024d)));
        }

        /// <summary>
        /// Array.Clone returns a shallow copy of the same type and shape, so the casts at the call
        /// sites hold; every call site checks for null first.
        /// </summary>
        internal static object CloneArray(object array)
        {
            return ((Array)array).Clone();
        }

        internal static void SetMatrixElement(object matrix, int row, int column, int value)
        {
            ((int[,])matrix)[row, column] = value;
        }

        internal static void ResetTarget(object target)
        {
            ((ImageDockContent)target).ReleaseResources();
        }

        /// <summary>
        /// This is the same IsSelected check that TryCreateSnapshot uses to decide whether to run
        /// ApplyAdjustmentsToDecode.
        /// </summary>
        internal static bool HasPendingChanges(object target)
        {
            return ((ImageDockContent)target).IsSelected();
        }

        internal static void NotifyChanged(object target)
        {
            ((ImageDockContent)target).ResetState();
        }

        internal static object GetString(int id)
        {
            return ResourceStrings.Get(id);
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison, under which two nulls count as equal.
        /// </summary>
        internal static bool StringEquals(object left, object right)
        {
            return (string)left == (string)right;
        }

        internal static object GetRawDecodeProfile(object parameters)
        {
            return ((PixelScopeParameterProfile)parameters).rawDecode;
        }

        internal static int GetRawWidth(object profile)
        {
            return ((RawDecodeProfile)profile).width;
        }

        internal static int GetRawHeight(object profile)
        {
            return ((RawDecodeProfile)profile).height;
        }

        internal static int GetRawBitDepth(object profile)
        {
            return ((RawDecodeProfile)profile).bitDepth;
        }

        internal static int GetBayerPattern(object profile)
        {
            return ((RawDecodeProfile)profile).bayerPattern;
        }

        internal static int GetByteOrder(object profile)
        {
            return ((RawDecodeProfile)profile).byteOrder;
        }

        internal static object GetStorageFormat(object profile)
        {
            return ((RawDecodeProfile)profile).storageFormat;
        }

        /// <summary>
        /// Picks between the two texts through CultureHelper.SelectByLocale.
        /// </summary>
        internal static object FormatMessage(object first, object second)
        {
            return CultureHelper.SelectByLocale(first, second);
        }

        /// <summary>
        /// Passes the whole decode request to FilterPanel.GetBitCount.
        /// </summary>
        internal static int GetCurveKind(FilterPanel.DecodeRequest request)
        {
            return FilterPanel.GetBitCount(request);
        }

        internal static int GetHeaderOffset(object profile)
        {
            return ((RawDecodeProfile)profile).headerOffset;
        }

        internal static object GetRowStrideMode(object profile)
        {
            return ((RawDecodeProfile)profile).rowStrideMode;
        }

        /// <summary>
        /// The caller chooses the comparison; every caller in this class passes OrdinalIgnoreCase.
        /// </summary>
        internal static bool StringsEqualIgnoreCase(object left, object right, StringComparison comparison)
        {
            return string.Equals((string)left, (string)right, comparison);
        }

        internal static int GetRowStrideBytes(object profile)
        {
            return ((RawDecodeProfile)profile).rowStrideBytes;
        }

        internal static int GetRawFramesPerSecond(object profile)
        {
            return ((RawDecodeProfile)profile).framesPerSecond;
        }

        internal static object GetRawDemosaic(object parameters)
        {
            return ((PixelScopeParameterProfile)parameters).rawDemosaic;
        }

        internal static object GetRenderMode(object profile)
        {
            return ((RawDemosaicProfile)profile).renderMode;
        }

        internal static object GetDemosaicMode(object profile)
        {
            return ((RawDemosaicProfile)profile).demosaicMode;
        }

        internal static DemosaicMode ConvertDemosaicMode(DemosaicMode mode)
        {
            return LicenseChecks.NormalizeState(mode);
        }

        internal static float GetEdge(object profile)
        {
            return ((RawDemosaicProfile)profile).edge;
        }

        internal static object GetYuvDecode(object parameters)
        {
            return ((PixelScopeParameterProfile)parameters).yuvDecode;
        }

        /// <summary>
        /// The only path into CopyYuvDecode.
        /// </summary>
        internal static void ApplyYuvDecode(object target, object yuvDecode)
        {
            CopyYuvDecode(target, yuvDecode);
        }

        /// <summary>
        /// The levels and white-balance accessors below write to ImageAdjustments members with
        /// different names. The enabled flags go to SetAutoLevels and SetClipHighlights, and black
        /// and white go to SetLumaRed and SetLumaGreen.
        /// </summary>
        internal static object GetLevels(object parameters)
        {
            return ((PixelScopeParameterProfile)parameters).levels;
        }

        internal static bool GetLevelsEnabled(object profile)
        {
            return ((LevelsProfile)profile).enabled;
        }

        internal static void SetLevelsEnabled(object adjustments, bool value)
        {
            ((ImageAdjustments)adjustments).SetAutoLevels(value);
        }

        internal static double GetBlackLevel(object profile)
        {
            return ((LevelsProfile)profile).black;
        }

        internal static void SetBlackLevel(object adjustments, double value)
        {
            ((ImageAdjustments)adjustments).SetLumaRed(value);
        }

        internal static double GetWhiteLevel(object profile)
        {
            return ((LevelsProfile)profile).white;
        }

        internal static void SetWhiteLevel(object adjustments, double value)
        {
            ((ImageAdjustments)adjustments).SetLumaGreen(value);
        }

        internal static object GetWhiteBalance(object parameters)
        {
            return ((PixelScopeParameterProfile)parameters).whiteBalance;
        }

        internal static bool GetWhiteBalanceEnabled(object profile)
        {
            return ((WhiteBalanceProfile)profile).enabled;
        }

        internal static void SetWhiteBalanceEnabled(object adjustments, bool value)
        {
            ((ImageAdjustments)adjustments).SetClipHighlights(value);
        }

        internal static double GetRedValue(object profile)
        {
            return ((WhiteBalanceProfile)profile).red;
        }

        internal static void SetRedGain(object adjustments, double value)
        {
            ((ImageAdjustments)adjustments).RedGain = value;
        }

        internal static double GetGreenValue(object profile)
        {
            return ((WhiteBalanceProfile)profile).green;
        }

        internal static void SetGreenGain(object adjustments, double value)
        {
            ((ImageAdjustments)adjustments).GreenGain = value;
        }

        internal static double GetBlueValue(object profile)
        {
            return ((WhiteBalanceProfile)profile).blue;
        }

        internal static void SetBlueGain(object adjustments, double value)
        {
            ((ImageAdjustments)adjustments).BlueGain = value;
        }

        /// <summary>
        /// Tone-curve values land on ImageAdjustments as follows: enabled goes to SetDenoise, mode
        /// to SetNoiseLevel, the derived ui mode to SetNoiseRadius, the table to SetCurveTable, bit
        /// depth to SetCurveSize and control points to SetKernelWeights.
        /// </summary>
        internal static object GetToneCurve(object parameters)
        {
            return ((PixelScopeParameterProfile)parameters).toneCurve;
        }

        internal static int GetToneCurveMode(object profile)
        {
            return ((ToneCurveProfile)profile).mode;
        }

        internal static int GetToneCurveUiMode(object profile)
        {
            return ((ToneCurveProfile)profile).uiMode;
        }

        internal static object GetControlPoints(object profile)
        {
            return ((ToneCurveProfile)profile).controlPoints;
        }

        internal static int GetLutBitDepth(object profile)
        {
            return ((ToneCurveProfile)profile).lutBitDepth;
        }

        internal static int GetInterpolationVersion(object profile)
        {
            return ((ToneCurveProfile)profile).interpolationVersion;
        }

        /// <summary>
        /// The caller casts the result of ConversionHelper.CreateLookupTable to ushort[], so it
        /// must be that type or null.
        /// </summary>
        internal static object BuildToneCurve(int uiMode, object controlPoints, int bitDepth, int interpolationVersion)
        {
            return ConversionHelper.CreateLookupTable(uiMode, controlPoints, bitDepth, interpolationVersion);
        }

        internal static object GetLut(object profile)
        {
            return ((ToneCurveProfile)profile).lut;
        }

        internal static bool GetToneCurveEnabled(object profile)
        {
            return ((ToneCurveProfile)profile).enabled;
        }

        internal static void SetToneCurveEnabled(object adjustments, bool value)
        {
            ((ImageAdjustments)adjustments).SetDenoise(value);
        }

        internal static float GetGamma(object profile)
        {
            return ((ToneCurveProfile)profile).gamma;
        }

        internal static void SetGamma(object adjustments, float value)
        {
            ((ImageAdjustments)adjustments).Gamma = value;
        }

        internal static void SetOutputWidth(object adjustments, int value)
        {
            ((ImageAdjustments)adjustments).SetNoiseLevel(value);
        }

        internal static void SetOutputHeight(object adjustments, int value)
        {
            ((ImageAdjustments)adjustments).SetNoiseRadius(value);
        }

        internal static void SetLutValues(object adjustments, object values)
        {
            ((ImageAdjustments)adjustments).SetCurveTable((ushort[])values);
        }

        internal static void SetLutBitDepth(object adjustments, int value)
        {
            ((ImageAdjustments)adjustments).SetCurveSize(value);
        }

        internal static void SetControlPoints(object adjustments, object points)
        {
            ((ImageAdjustments)adjustments).SetKernelWeights((float[])points);
        }

        /// <summary>
        /// string.Concat treats a null part as empty.
        /// </summary>
        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static int GetYuvWidth(object profile)
        {
            return ((YuvDecodeProfile)profile).width;
        }

        internal static int GetYuvHeight(object profile)
        {
            return ((YuvDecodeProfile)profile).height;
        }

        /// <summary>
        /// The format code drives IsPlanar, IsSubsampled and GetStandardMatrix.
        /// </summary>
        internal static int GetYuvFormat(object profile)
        {
            return ((YuvDecodeProfile)profile).format;
        }

        internal static object GetYRowStrideMode(object profile)
        {
            return ((YuvDecodeProfile)profile).yRowStrideMode;
        }

        internal static int GetYRowStrideBytes(object profile)
        {
            return ((YuvDecodeProfile)profile).yRowStrideBytes;
        }

        internal static object GetUvRowStrideMode(object profile)
        {
            return ((YuvDecodeProfile)profile).uvRowStrideMode;
        }

        internal static int GetUvRowStrideBytes(object profile)
        {
            return ((YuvDecodeProfile)profile).uvRowStrideBytes;
        }

        internal static bool IsPlanar(int format)
        {
            return IsPlanarFormat(format);
        }

        internal static bool IsSubsampled(int format)
        {
            return IsSubsampledFormat(format);
        }

        internal static int GetStandard(object profile)
        {
            return ((YuvDecodeProfile)profile).standard;
        }

        internal static bool IsManualMatrix(object profile)
        {
            return ((YuvDecodeProfile)profile).manualMatrix;
        }

        internal static double GetYuvFramesPerSecond(object profile)
        {
            return ((YuvDecodeProfile)profile).framesPerSecond;
        }

        /// <summary>
        /// Options.Scale comes from AnimatedImagePanel.GetScaleFactor for the format code.
        /// </summary>
        internal static double GetStandardMatrix(int format)
        {
            return AnimatedImagePanel.GetScaleFactor(format);
        }

        internal static object GetMatrix(object profile)
        {
            return ((YuvDecodeProfile)profile).matrix;
        }

        /// <summary>
        /// Unlike ToGainWord, this path rounds halves away from zero.
        /// </summary>
        internal static int RoundToFixed(double value)
        {
            return ToFixedPoint(value);
        }

        internal static double RoundWithMode(double value, MidpointRounding rounding)
        {
            return Math.Round(value, rounding);
        }

        internal static ushort GetBitMask(int bits)
        {
            return MaskForBits(bits);
        }

        internal static double GetGainA(object adjustments)
        {
            return ((ImageAdjustments)adjustments).GetLumaRed();
        }

        internal static double ScaleLinear(double value)
        {
            return ImageAdjustments.Clamp01(value);
        }

        internal static double RoundToNearest(double value)
        {
            // Math.Round with no mode rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
            return Math.Round(value);
        }

        internal static double Minimum(double left, double right)
        {
            return Math.Min(left, right);
        }

        internal static double Maximum(double left, double right)
        {
            return Math.Max(left, right);
        }

        internal static double GetGainB(object adjustments)
        {
            return ((ImageAdjustments)adjustments).GetLumaGreen();
        }

        internal static object ResizeUShortArray(object values, int length, ushort fill)
        {
            return EnsureLength(values, length, fill);
        }

        internal static double GetRedGain(object adjustments)
        {
            return ((ImageAdjustments)adjustments).RedGain;
        }

        internal static ushort ToGainWord(double value)
        {
            return ToFixedGain(value);
        }

        internal static double GetGreenGain(object adjustments)
        {
            return ((ImageAdjustments)adjustments).GreenGain;
        }

        internal static double GetBlueGain(object adjustments)
        {
            return ((ImageAdjustments)adjustments).BlueGain;
        }

        internal static float GetGammaValue(object adjustments)
        {
            return ((ImageAdjustments)adjustments).Gamma;
        }

        /// <summary>
        /// Reads back the tone-curve mode that SetOutputWidth stored as the noise level.
        /// </summary>
        internal static int GetCountA(object adjustments)
        {
            return ((ImageAdjustments)adjustments).GetNoiseLevel();
        }

        /// <summary>
        /// Reads back the LUT bit depth that SetLutBitDepth stored as the curve size.
        /// </summary>
        internal static int GetCountB(object adjustments)
        {
            return ((ImageAdjustments)adjustments).GetCurveSize();
        }

        /// <summary>
        /// The curve table set by SetLutValues, which may be null when the tone curve had no table.
        /// </summary>
        internal static object GetLutBuffer(object adjustments)
        {
            return ((ImageAdjustments)adjustments).GetCurveTable();
        }

        /// <summary>
        /// ToFixedGain uses this and IsInfinite to map any non-finite gain to 1.
        /// </summary>
        internal static bool IsNotANumber(double value)
        {
            return double.IsNaN(value);
        }

        internal static bool IsInfinite(double value)
        {
            return double.IsInfinity(value);
        }
    }
}
