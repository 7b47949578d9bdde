/*
 * Builds parameter profiles from an image view control and answers questions about which named
 * sections apply to it. GetSupportedSections decides which sections are available, and every
 * builder filters its keys through it before reading any values. CreateProfileFromSections reads
 * the control's current settings into one profile part per section and validates the result.
 * CreateProfile and ReadProfileSection use the same section layout but fill it from a newly
 * constructed ImageAdjustments, and ExtractProfile starts from CreateProfile. Section keys are
 * resource strings compared ordinally, and the small internal members at the end wrap casts, field
 * stores and library calls.
 */
using System;
using System.Runtime.CompilerServices;

namespace ProfileBridge
{
    internal static partial class ProfileMapper
    {
        /// <summary>
        /// Keeps the requested sections that the control supports, in the order given by
        /// MessageLookup.ExactNames, then fills one profile part per kept key from the control's
        /// current state. A null sections argument means every supported section. Duplicates
        /// collapse in the HashSet, and unsupported keys are dropped without error. Throws
        /// InvalidOperationException when the control is null or disposed, when nothing survives
        /// the filtering, or when the validator rejects the finished profile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PixelScope.PixelScopeParameterProfile CreateProfileFromSections(object control, System.Collections.Generic.IEnumerable<string> sections, object name)
        {
            // The cast throws InvalidCastException for a non-null object that is not a WinForms
            // Control; short-circuit || makes the null test run first.
            if (control == null || ((System.Windows.Forms.Control)control).IsDisposed)
            {
                throw new InvalidOperationException(Globalization2.CultureHelper.SelectByLocale(Resources2.ResourceStrings.GetString(134792), Resources2.ResourceStrings.GetString(156050)));
            }

            // The ordinal comparer means a key that differs only in letter case does not match.
            var set = sections == null ? GetSupportedSections(control) : new System.Collections.Generic.HashSet<string>(sections, StringComparer.Ordinal);
            var list = new System.Collections.Generic.List<string>();
            // Walking ExactNames instead of the set fixes the output order. If a caller passes B
            // then A, and ExactNames lists A before B, includedSections comes out A, B. Each
            // element must be a string, or the foreach cast throws.
            foreach (string item in (object[])Localization2.MessageLookup.ExactNames)
            {
                // IsSectionSupported rebuilds the supported set on every call, so this repeats
                // GetSupportedSections once per name. The check only filters anything when the
                // caller passed explicit sections, because a null argument already produced only
                // supported keys.
                if (set.Contains(item) && IsSectionSupported(control, item))
                {
                    list.Add(item);
                }
            }

            // An empty list can come from a null or disposed control, from no overlap with the
            // supported set, or from keys absent from ExactNames.
            if (list.Count == 0)
            {
                throw new InvalidOperationException(Globalization2.CultureHelper.SelectByLocale(Resources2.ResourceStrings.GetString(156076), Resources2.ResourceStrings.GetString(156170)));
            }

            // The header records the filtered list. A kept key that matches none of the branches
            // below therefore still appears in includedSections, but it fills no part.
            var profile = CreateProfileHeader(name, list);
            // Values come from the control's Source2 when it is set; otherwise a
            // default-constructed ImageAdjustments supplies them, so the parts are still filled.
            // Both casts throw if the control or Source2 has a different type.
            var adjustments = (ImageProcessing.ImageAdjustments)(((App.Docking3.ImageDockContent)control).Source2 ?? new ImageProcessing.ImageAdjustments());

            for (int i = 0; i < list.Count; i++)
            {
                string section = list[i];
                // Keys are matched with string ==, which is ordinal. At most one branch fires per
                // key.
                if (IsSameString(section, LookupString(128196)))
                {
                    var src = ((App.Docking3.ImageDockContent)control).Options;
                    // A non-positive LeftMargin selects resource 152866 as rowStrideMode and
                    // stores 0 bytes; a positive one selects 152574 and stores the value. For
                    // example, LeftMargin 4096 gives 4096 bytes and LeftMargin -1 gives 0. Pattern
                    // is stored by its ToString name.
                    profile.rawDecode = new PixelScope.RawDecodeProfile
                    {
                        width = src.RawHeight,
                        height = src.TopMargin,
                        bitDepth = src.RawWidth,
                        bayerPattern = src.ColorCount,
                        byteOrder = src.BlackLevel,
                        storageFormat = src.Pattern.ToString(),
                        headerOffset = src.CropX,
                        rowStrideMode = src.LeftMargin <= 0 ? Resources2.ResourceStrings.GetString(152866) : Resources2.ResourceStrings.GetString(152574),
                        rowStrideBytes = Math.Max(0, src.LeftMargin),
                        framesPerSecond = ImageFilters2.FilterPanel.GetClampedDuration(src)
                    };
                }
                else if (IsSameString(section, LookupString(128272)))
                {
                    // Both enum settings are stored as their ToString names rather than as
                    // numbers.
                    var src = ((App.Docking3.ImageDockContent)control).Options;
                    profile.rawDemosaic = new PixelScope.RawDemosaicProfile
                    {
                        renderMode = src.Profile.ToString(),
                        demosaicMode = src.Exif.ToString(),
                        edge = src.Saturation
                    };
                }
                else if (IsSameString(section, LookupString(128234)))
                {
                    // The YUV part is built from the control's Metrics state.
                    // CreateYuvDecodeProfile applies the stride and frame-rate rules.
                    profile.yuvDecode = CreateYuvDecodeProfile(((App.Docking3.ImageDockContent)control).Metrics);
                }
                else if (IsSameString(section, LookupString(128314)))
                {
                    // enabled comes from GetAutoLevels, black from GetLumaRed and white from
                    // GetLumaGreen. ReadProfileSection, CreateProfile and the Read helpers near
                    // the end use the same pairings, so a change here should be made there as
                    // well.
                    profile.levels = new PixelScope.LevelsProfile
                    {
                        enabled = adjustments.GetAutoLevels(),
                        black = adjustments.GetLumaRed(),
                        white = adjustments.GetLumaGreen()
                    };
                }
                else if (IsSameString(section, LookupString(128344)))
                {
                    // enabled comes from GetClipHighlights; the three gains are copied unchanged.
                    profile.whiteBalance = new PixelScope.WhiteBalanceProfile
                    {
                        enabled = adjustments.GetClipHighlights(),
                        red = adjustments.RedGain,
                        green = adjustments.GreenGain,
                        blue = adjustments.BlueGain
                    };
                }
                else if (IsSameString(section, LookupString(128386)))
                {
                    // The curve table is exported only when mode is 1 and uiMode is negative. Mode
                    // 1 with uiMode -1 copies the table. Mode 1 with uiMode 0, or mode 2 with
                    // uiMode -1, leaves lut null.
                    var lutPresent = adjustments.GetNoiseLevel() == 1 && adjustments.GetNoiseRadius() < 0;
                    // The LUT and control points are cloned, so later edits to the live
                    // adjustments arrays do not reach a profile that is already built.
                    // interpolationVersion is set to 1 by every builder in this class.
                    profile.toneCurve = new PixelScope.ToneCurveProfile
                    {
                        enabled = adjustments.GetDenoise(),
                        gamma = adjustments.Gamma,
                        mode = adjustments.GetNoiseLevel(),
                        uiMode = adjustments.GetNoiseRadius(),
                        lut = lutPresent ? CloneLut(adjustments.GetCurveTable()) : null,
                        lutBitDepth = adjustments.GetCurveSize(),
                        interpolationVersion = 1,
                        controlPoints = CloneControlPoints(adjustments.GetKernelWeights())
                    };
                }
                else if (IsSameString(section, LookupString(128422)))
                {
                    // The sharpen part is a dictionary that PropertyMapper.ToDictionary builds
                    // from the whole adjustments object, not from chosen fields.
                    profile.sharpen = PropertyMapping.PropertyMapper.ToDictionary(adjustments);
                }
            }

            // Validation runs only after every part is filled. On failure the validator's message
            // becomes the exception text and no profile is returned.
            if (!ParameterValidation.ProfileValidator.ValidateParameters(profile, out var error))
            {
                throw new InvalidOperationException(error);
            }

            return profile;
        }
        /// <summary>
        /// Builds a profile with one section for a renderable key that the control supports, and
        /// returns null for anything else. Values come from a newly constructed ImageAdjustments
        /// rather than from the control, so the result carries constructor values. The tone curve
        /// part gets no LUT and no control points, and no validator runs here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PixelScope.PixelScopeParameterProfile ReadProfileSection(object control, object section)
        {
            // The same null covers two cases, a key outside the four renderable ones and a key the
            // control does not currently support, so callers cannot tell them apart.
            if (!IsRenderableSection(section) || !MatchesSection(control, section))
            {
                return null;
            }

            var adjustments = new ImageProcessing.ImageAdjustments();
            // Both name candidates passed to FormatText join the described section name with a
            // resource string, placed before it in the first and after it in the second.
            // includedSections holds only this key, and the cast throws if section is not a
            // string.
            var profile = CreateProfileHeader(
                FormatText(JoinStrings(LookupString(156196), ResolveSectionName(section)), JoinStrings(ResolveSectionName(section), LookupString(156216))),
                new System.Collections.Generic.List<string> { (string)section });

            if (IsSameString(section, LookupString(128314)))
            {
                profile.levels = new PixelScope.LevelsProfile
                {
                    enabled = adjustments.GetAutoLevels(),
                    black = adjustments.GetLumaRed(),
                    white = adjustments.GetLumaGreen()
                };
            }
            else if (IsSameString(section, LookupString(128344)))
            {
                profile.whiteBalance = new PixelScope.WhiteBalanceProfile
                {
                    enabled = adjustments.GetClipHighlights(),
                    red = adjustments.RedGain,
                    green = adjustments.GreenGain,
                    blue = adjustments.BlueGain
                };
            }
            else if (IsSameString(section, LookupString(128386)))
            {
                profile.toneCurve = new PixelScope.ToneCurveProfile
                {
                    enabled = adjustments.GetDenoise(),
                    gamma = adjustments.Gamma,
                    mode = adjustments.GetNoiseLevel(),
                    uiMode = adjustments.GetNoiseRadius(),
                    lut = null,
                    lutBitDepth = adjustments.GetCurveSize(),
                    interpolationVersion = 1,
                    controlPoints = null
                };
            }
            else if (IsSameString(section, LookupString(128422)))
            {
                profile.sharpen = PropertyMapping.PropertyMapper.ToDictionary(adjustments);
            }

            return profile;
        }
        /// <summary>
        /// Returns a profile of default settings for the renderable sections the control supports,
        /// or for the sharpen key alone when sharpenOnly is set. Returns null for a null or
        /// disposed control, or when no candidate is supported. Exceptions from
        /// CreateProfileFromSections, such as a failed validation, pass through to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PixelScope.PixelScopeParameterProfile CreateProfile(object control, bool sharpenOnly)
        {
            if (control == null || IsControlDisposed(control))
            {
                return null;
            }

            var sections = new System.Collections.Generic.List<string>();
            // With sharpenOnly true and a failing license check, GetSupportedSections leaves out
            // the sharpen key. The list then stays empty and the method returns null.
            if (sharpenOnly)
            {
                if (MatchesSection(control, LookupString(128422)))
                {
                    sections.Add((string)LookupString(128422));
                }
            }
            else
            {
                // The order here only decides which keys are requested; CreateProfileFromSections
                // reorders them by ExactNames.
                var candidates = new[]
                {
                    (string)LookupString(128314),
                    (string)LookupString(128344),
                    (string)LookupString(128386),
                    (string)LookupString(128422)
                };

                for (int i = 0; i < candidates.Length; i++)
                {
                    if (MatchesSection(control, candidates[i]))
                    {
                        sections.Add(candidates[i]);
                    }
                }
            }

            // Returning null here avoids the InvalidOperationException that
            // CreateProfileFromSections would throw for an empty list.
            if (GetSectionCount(sections) == 0)
            {
                return null;
            }

            // CreateProfileFromSections first fills each part from the control's current values.
            // The blocks below then overwrite every included part with values from a fresh
            // ImageAdjustments.
            var profile = CreateProfileFromSections(control, sections, sharpenOnly
                ? FormatText(LookupString(156280), LookupString(156314))
                : FormatText(LookupString(156226), LookupString(156268)));
            var defaults = new ImageProcessing.ImageAdjustments();

            // HasSection reads includedSections, which lists exactly the keys whose parts were
            // filled above, so the levels, whiteBalance and toneCurve dereferences below find
            // objects.
            if (HasSection(profile, LookupString(128314)))
            {
                profile.levels.enabled = defaults.GetAutoLevels();
                profile.levels.black = defaults.GetLumaRed();
                profile.levels.white = defaults.GetLumaGreen();
            }

            if (HasSection(profile, LookupString(128344)))
            {
                profile.whiteBalance.enabled = defaults.GetClipHighlights();
                profile.whiteBalance.red = defaults.RedGain;
                profile.whiteBalance.green = defaults.GreenGain;
                profile.whiteBalance.blue = defaults.BlueGain;
            }

            // These defaults match ReadProfileSection: no LUT, no control points and
            // interpolationVersion 1.
            if (HasSection(profile, LookupString(128386)))
            {
                profile.toneCurve.enabled = defaults.GetDenoise();
                profile.toneCurve.gamma = defaults.Gamma;
                profile.toneCurve.mode = defaults.GetNoiseLevel();
                profile.toneCurve.uiMode = defaults.GetNoiseRadius();
                profile.toneCurve.lut = null;
                profile.toneCurve.lutBitDepth = defaults.GetCurveSize();
                profile.toneCurve.interpolationVersion = 1;
                profile.toneCurve.controlPoints = null;
            }

            if (HasSection(profile, LookupString(128422)))
            {
                // The sharpen dictionary is replaced as a whole rather than edited in place.
                profile.sharpen = PropertyMapping.PropertyMapper.ToDictionary(defaults);
            }

            return profile;
        }
        /// <summary>
        /// Starts from CreateProfile's default profile of all renderable sections and gives it a
        /// fixed name. When the control reports IsSelected, it also adds a demosaic part holding
        /// default enum values and edge 100. A null from CreateProfile is passed on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PixelScope.PixelScopeParameterProfile ExtractProfile(object control)
        {
            var profile = (PixelScope.PixelScopeParameterProfile)CreateProfileFromControl(control, false);
            if (profile == null)
            {
                return null;
            }

            // This name replaces the one that CreateProfileFromSections set.
            SetProfileName(profile, FormatText(LookupString(156326), LookupString(3066)));
            // Without a selected source, the profile keeps only its adjustment sections.
            if (control == null || !HasSourceImage(control))
            {
                return profile;
            }

            // includedSections is copied into a list so the demosaic key can go first. A key that
            // is already present keeps its position and is not duplicated.
            var sections = new System.Collections.Generic.List<string>((string[])GetIncludedSections(profile));
            if (!sections.Contains((string)LookupString(128272)))
            {
                sections.Insert(0, (string)LookupString(128272));
            }

            // The section list and rawDemosaic are set together, so HasIncludedSection for the
            // demosaic key agrees with the part being present. default(...) gives each enum's zero
            // value, which is stored by name.
            profile.includedSections = sections.ToArray();
            profile.rawDemosaic = new PixelScope.RawDemosaicProfile
            {
                renderMode = default(Rendering4.RenderMode).ToString(),
                demosaicMode = default(ei.DemosaicMode).ToString(),
                edge = 100f
            };
            return profile;
        }
        /// <summary>
        /// Narrows the supported set to the four renderable keys and returns a new ordinal set. For
        /// example, a selected control with a passing license yields the keys that fill levels,
        /// whiteBalance, toneCurve and sharpen, but not the raw decode or demosaic keys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Collections.Generic.HashSet<string> GetAvailableSections(object control)
        {
            var set = GetSupportedSections(control);
            var list = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);

            var candidates = new[]
            {
                Resources2.ResourceStrings.GetString(128314),
                Resources2.ResourceStrings.GetString(128344),
                Resources2.ResourceStrings.GetString(128386),
                Resources2.ResourceStrings.GetString(128422)
            };

            for (int i = 0; i < candidates.Length; i++)
            {
                if (set.Contains(candidates[i]))
                {
                    list.Add(candidates[i]);
                }
            }

            return list;
        }
        /// <summary>
        /// Removes the keys that fill rawDecode and yuvDecode and keeps everything else, including
        /// the demosaic key. Mutating the set is harmless because GetSupportedSections returns a
        /// new set on every call, and Remove on an absent key does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Collections.Generic.HashSet<string> GetNonRawSections(object control)
        {
            var set = GetSupportedSections(control);
            set.Remove(Resources2.ResourceStrings.GetString(128196));
            set.Remove(Resources2.ResourceStrings.GetString(128234));
            return set;
        }
        /// <summary>
        /// Computes the supported keys from the control's current state on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Collections.Generic.HashSet<string> GetSupportedSections(object control)
        {
            var set = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
            // For a null or disposed control the set is empty. Callers that require sections then
            // throw or return null.
            if (control == null || ((System.Windows.Forms.Control)control).IsDisposed)
            {
                return set;
            }

            var content = (App.Docking3.ImageDockContent)control;
            // A control that is engaged but not selected, with a failing license, gets the
            // YUV-decode key plus the levels, white-balance and tone-curve keys, four entries in
            // all.
            if (content.IsSelected())
            {
                set.Add(Resources2.ResourceStrings.GetString(128196));
                set.Add(Resources2.ResourceStrings.GetString(128272));
            }

            if (content.IsEngaged())
            {
                set.Add(Resources2.ResourceStrings.GetString(128234));
            }

            // A non-null Image alone is enough to enable the adjustment keys.
            if (content.IsSelected() || content.IsEngaged() || content.Image != null)
            {
                set.Add(Resources2.ResourceStrings.GetString(128314));
                set.Add(Resources2.ResourceStrings.GetString(128344));
                set.Add(Resources2.ResourceStrings.GetString(128386));
                // The license check affects only the sharpen key and is repeated on each call.
                if (App.Licensing.LicenseChecks.CheckLicense())
                {
                    set.Add(Resources2.ResourceStrings.GetString(128422));
                }
            }

            return set;
        }
        /// <summary>
        /// Rebuilds the full set on each call, and the cast throws if section is not a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSectionSupported(object control, object section)
        {
            return GetSupportedSections(control).Contains((string)section);
        }
        /// <summary>
        /// Searches includedSections linearly with ordinal comparison. A null profile or a null
        /// array gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasIncludedSection(object profile, object section)
        {
            if (profile == null || GetIncludedSections(profile) == null)
            {
                return false;
            }

            string[] sections = (string[])GetIncludedSections(profile);
            for (int i = 0; i < sections.Length; i++)
            {
                if (!EqualsOrdinal(sections[i], section, StringComparison.Ordinal))
                {
                    continue;
                }

                return true;
            }

            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasRenderableSection(object section)
        {
            return IsSameString(section, LookupString(128314)) || IsSameString(section, LookupString(128344))
                || IsSameString(section, LookupString(128386)) || IsSameString(section, LookupString(128422));
        }
        /// <summary>
        /// formatVersion is fixed at 4. A null, empty or whitespace name falls back to a choice
        /// between two resource strings; any other name is trimmed. createdUtc is formatted with
        /// the invariant culture, so the text does not depend on the user's locale. The sections
        /// are copied into a new array, so later changes to the caller's list do not reach the
        /// profile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PixelScope.PixelScopeParameterProfile CreateProfileHeader(object name, System.Collections.Generic.IList<string> sections)
        {
            return new PixelScope.PixelScopeParameterProfile
            {
                format = Resources2.ResourceStrings.GetString(152006),
                formatVersion = 4,
                appVersion = Versioning.VersionInfo.GetVersionString(),
                name = string.IsNullOrWhiteSpace((string)name)
                    ? Globalization2.CultureHelper.SelectByLocale(Resources2.ResourceStrings.GetString(155012), Resources2.ResourceStrings.GetString(155048))
                    : ((string)name).Trim(),
                createdUtc = DateTime.UtcNow.ToString(Resources2.ResourceStrings.GetString(156344), System.Globalization.CultureInfo.InvariantCulture),
                includedSections = new System.Collections.Generic.List<string>(sections).ToArray()
            };
        }
        /// <summary>
        /// Codes 3, 4 and 10 make CreateYuvDecodeProfile use UvRowStride.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsYuvFormatCode(int format)
        {
            return format == 3 || format == 4 || format == 10;
        }
        /// <summary>
        /// Codes 1, 2, 8, 9 and 11 use ChromaRowStride. A code in neither group gets a UV stride of
        /// 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsRawLayoutFormatCode(int format)
        {
            return format == 1 || format == 2 || format == 11
                   || format == 8 || format == 9;
        }
        /// <summary>
        /// Copies the device state into a YUV decode part, with the same rule for both strides as
        /// the raw part: a stride of 0 or below selects resource 152866 and 0 bytes. For example,
        /// Format 4 with UvRowStride 1920 gives resource 152574 and 1920 bytes, while Format 5
        /// gives a UV stride of 0. A FrameRate of 0 or below becomes 30.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PixelScope.YuvDecodeProfile CreateYuvDecodeProfile(App.Docking5.AnimatedImagePanel.DeviceState state)
        {
            // The matrix is either a new array built from ColorMatrix or the value a default
            // YuvDecodeProfile holds.
            double[] matrix = (double[])GetYuvPlane(state);
            int uvStride = IsYuvCodec(state.Format)
                ? state.UvRowStride
                : IsRawLayoutCode(state.Format) ? state.ChromaRowStride : 0;

            return new PixelScope.YuvDecodeProfile
            {
                width = state.Width,
                height = state.Height,
                format = state.Format,
                yRowStrideMode = state.YRowStride <= 0 ? (string)LookupString(152866) : (string)LookupString(152574),
                yRowStrideBytes = Max(0, state.YRowStride),
                uvRowStrideMode = uvStride <= 0 ? (string)LookupString(152866) : (string)LookupString(152574),
                uvRowStrideBytes = Max(0, uvStride),
                standard = state.MatrixPreset,
                manualMatrix = state.ManualMatrix,
                matrix = matrix,
                framesPerSecond = state.FrameRate <= 0.0 ? 30.0 : state.FrameRate
            };
        }
        /// <summary>
        /// The state's 3x3 matrix, stored in fixed point with 10 fractional bits, as nine
        /// row-major coefficients; a state without one gives the profile default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double[] ComputeYuvMatrix(App.Docking5.AnimatedImagePanel.DeviceState state)
        {
            if (state.ColorMatrix == null)
            {
                // A null ColorMatrix yields whatever a default-constructed YuvDecodeProfile holds
                // in matrix.
                return new PixelScope.YuvDecodeProfile().matrix;
            }
            double[] matrix = new double[9];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    // Each entry is divided by 1024, so 1024 becomes 1.0, 512 becomes 0.5 and -256
                    // becomes -0.25. Row 1, column 2 lands at index 1*3+2 = 5. The double divisor
                    // keeps the fraction even for integer entries.
                    matrix[row * 3 + column] = state.ColorMatrix[row, column] / 1024d;
                }
            }
            return matrix;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort[] CloneLut(object lut)
        {
            // Array.Clone makes a new array of the same length, which for ushort elements is a
            // full copy. Null passes through, and the cast throws for any type other than
            // ushort[].
            return lut == null ? null : (ushort[])CloneArray(lut);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float[] CloneControlPoints(object points)
        {
            // Same as CloneLut for float[] control points: null passes through, and other element
            // types throw.
            return points == null ? null : (float[])CloneArray(points);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsRenderableSection(object e) { return HasRenderableSection(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MatchesSection(object e, object h) { return IsSectionSupported(e, h); }
        /// <summary>
        /// Returns object, so callers cast to string wherever a string is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupString(int e) { return Resources2.ResourceStrings.GetString(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ResolveSectionName(object e) { return Localization2.MessageLookup.Describe(e); }
        /// <summary>
        /// String concatenation treats a null operand as empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object JoinStrings(object e, object h) { return (string)e + (string)h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatText(object e, object h) { return Globalization2.CultureHelper.SelectByLocale(e, h); }
        /// <summary>
        /// Ordinal equality through string ==, where two nulls count as equal. The casts throw for
        /// non-string arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSameString(object e, object h) { return (string)e == (string)h; }
        /// <summary>
        /// Each Read helper takes an ImageAdjustments and each Set helper takes the matching
        /// profile part. They use the same getter pairings as the builders above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadLevelsEnabled(object e) { return ((ImageProcessing.ImageAdjustments)e).GetAutoLevels(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLevelsEnabled(object e, bool value) { ((PixelScope.LevelsProfile)e).enabled = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadLevelsBlack(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLumaRed(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLevelsBlack(object e, double value) { ((PixelScope.LevelsProfile)e).black = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadLevelsWhite(object e) { return ((ImageProcessing.ImageAdjustments)e).GetLumaGreen(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLevelsWhite(object e, double value) { ((PixelScope.LevelsProfile)e).white = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLevels(object e, object h) { ((PixelScope.PixelScopeParameterProfile)e).levels = (PixelScope.LevelsProfile)h; }
        /// <summary>
        /// As in the builders, white balance enabled comes from GetClipHighlights.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadWhiteBalanceEnabled(object e) { return ((ImageProcessing.ImageAdjustments)e).GetClipHighlights(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWhiteBalanceEnabled(object e, bool value) { ((PixelScope.WhiteBalanceProfile)e).enabled = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadRedGain(object e) { return ((ImageProcessing.ImageAdjustments)e).RedGain; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRedGain(object e, double value) { ((PixelScope.WhiteBalanceProfile)e).red = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadGreenGain(object e) { return ((ImageProcessing.ImageAdjustments)e).GreenGain; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGreenGain(object e, double value) { ((PixelScope.WhiteBalanceProfile)e).green = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadBlueGain(object e) { return ((ImageProcessing.ImageAdjustments)e).BlueGain; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBlueGain(object e, double value) { ((PixelScope.WhiteBalanceProfile)e).blue = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWhiteBalance(object e, object h) { ((PixelScope.PixelScopeParameterProfile)e).whiteBalance = (PixelScope.WhiteBalanceProfile)h; }
        /// <summary>
        /// As in the builders, enabled comes from GetDenoise, mode from GetNoiseLevel, uiMode from
        /// GetNoiseRadius and lutBitDepth from GetCurveSize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadToneCurveEnabled(object e) { return ((ImageProcessing.ImageAdjustments)e).GetDenoise(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetToneCurveEnabled(object e, bool value) { ((PixelScope.ToneCurveProfile)e).enabled = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadGamma(object e) { return ((ImageProcessing.ImageAdjustments)e).Gamma; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGamma(object e, float value) { ((PixelScope.ToneCurveProfile)e).gamma = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadToneMode(object e) { return ((ImageProcessing.ImageAdjustments)e).GetNoiseLevel(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetToneMode(object e, int value) { ((PixelScope.ToneCurveProfile)e).mode = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadUiMode(object e) { return ((ImageProcessing.ImageAdjustments)e).GetNoiseRadius(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUiMode(object e, int value) { ((PixelScope.ToneCurveProfile)e).uiMode = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLut(object e, object h) { ((PixelScope.ToneCurveProfile)e).lut = (ushort[])h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadLutBitDepth(object e) { return ((ImageProcessing.ImageAdjustments)e).GetCurveSize(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLutBitDepth(object e, int value) { ((PixelScope.ToneCurveProfile)e).lutBitDepth = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetInterpolationVersion(object e, int value) { ((PixelScope.ToneCurveProfile)e).interpolationVersion = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlPoints(object e, object h) { ((PixelScope.ToneCurveProfile)e).controlPoints = (float[])h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetToneCurve(object e, object h) { ((PixelScope.PixelScopeParameterProfile)e).toneCurve = (PixelScope.ToneCurveProfile)h; }
        /// <summary>
        /// There is no null check here; CreateProfile tests for null before calling it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsControlDisposed(object e) { return ((System.Windows.Forms.Control)e).IsDisposed; }
        /// <summary>
        /// The argument must be a List&lt;string&gt;, or the cast throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetSectionCount(object e) { return ((System.Collections.Generic.List<string>)e).Count; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasSection(object e, object h) { return HasIncludedSection(e, h); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLevels(object e) { return ((PixelScope.PixelScopeParameterProfile)e).levels; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetWhiteBalance(object e) { return ((PixelScope.PixelScopeParameterProfile)e).whiteBalance; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetToneCurve(object e) { return ((PixelScope.PixelScopeParameterProfile)e).toneCurve; }
        /// <summary>
        /// h is passed through as CreateProfile's sharpenOnly flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateProfileFromControl(object e, bool h) { return CreateProfile(e, h); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetProfileName(object e, object h) { ((PixelScope.PixelScopeParameterProfile)e).name = (string)h; }
        /// <summary>
        /// True exactly when IsSelected is true, the same condition that adds the raw decode and
        /// demosaic keys in GetSupportedSections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasSourceImage(object e) { return ((App.Docking3.ImageDockContent)e).IsSelected(); }
        /// <summary>
        /// Returns the profile's own array, not a copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetIncludedSections(object e) { return ((PixelScope.PixelScopeParameterProfile)e).includedSections; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToStringArray(object e) { return ((System.Collections.Generic.List<string>)e).ToArray(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIncludedSections(object e, object h) { ((PixelScope.PixelScopeParameterProfile)e).includedSections = (string[])h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRenderMode(object e, object h) { ((PixelScope.RawDemosaicProfile)e).renderMode = (string)h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDemosaicMode(object e, object h) { ((PixelScope.RawDemosaicProfile)e).demosaicMode = (string)h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetEdge(object e, float value) { ((PixelScope.RawDemosaicProfile)e).edge = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRawDemosaic(object e, object h) { ((PixelScope.PixelScopeParameterProfile)e).rawDemosaic = (PixelScope.RawDemosaicProfile)h; }
        /// <summary>
        /// Delegates to string.Equals with the given comparison, where two nulls compare equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool EqualsOrdinal(object e, object h, System.StringComparison i) { return string.Equals((string)e, (string)h, i); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetYuvPlane(App.Docking5.AnimatedImagePanel.DeviceState e) { return ComputeYuvMatrix(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsYuvCodec(int e) { return IsYuvFormatCode(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsRawLayoutCode(int e) { return IsRawLayoutFormatCode(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetYuvWidth(object e, int value) { ((PixelScope.YuvDecodeProfile)e).width = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetYuvHeight(object e, int value) { ((PixelScope.YuvDecodeProfile)e).height = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetYuvFormat(object e, int value) { ((PixelScope.YuvDecodeProfile)e).format = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetYRowStrideMode(object e, object h) { ((PixelScope.YuvDecodeProfile)e).yRowStrideMode = (string)h; }
        /// <summary>
        /// Used to clamp negative strides to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Max(int e, int h) { return Math.Max(e, h); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetYRowStrideBytes(object e, int value) { ((PixelScope.YuvDecodeProfile)e).yRowStrideBytes = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUvRowStrideMode(object e, object h) { ((PixelScope.YuvDecodeProfile)e).uvRowStrideMode = (string)h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUvRowStrideBytes(object e, int value) { ((PixelScope.YuvDecodeProfile)e).uvRowStrideBytes = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStandard(object e, int value) { ((PixelScope.YuvDecodeProfile)e).standard = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetManualMatrix(object e, bool value) { ((PixelScope.YuvDecodeProfile)e).manualMatrix = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMatrix(object e, object h) { ((PixelScope.YuvDecodeProfile)e).matrix = (double[])h; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFramesPerSecond(object e, double value) { ((PixelScope.YuvDecodeProfile)e).framesPerSecond = value; }
        /// <summary>
        /// RuntimeHelpers.InitializeArray fills the array from the static data behind the field
        /// handle. GetArrayLength returns the length of dimension h, and CloneArray makes a shallow
        /// copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeArray(object e, System.RuntimeFieldHandle h) { RuntimeHelpers.InitializeArray((Array)e, h); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetArrayLength(object e, int h) { return ((Array)e).GetLength(h); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CloneArray(object e) { return ((Array)e).Clone(); }
    }
}
