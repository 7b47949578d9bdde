/*
 * Turns the active image document and its decode request into display text. FindActiveDocument
 * picks the selected ImageDockContent from the main form's dock panel. BuildSummary joins decode
 * settings into one separated line, while BuildFileInfoRows and BuildStatsRows produce name/value
 * ReportRow arrays. Labels and format strings come from resource ids through GetLocalizedText,
 * some also passed through Localize. Missing or non-positive values become a dash or a fallback
 * label instead of a number.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using App.Docking3;
using App.Docking4;
using Diagnostics2;
using ImageFilters2;
using Localization;
using Resources2;

namespace App.Reporting
{
    internal static class ReportBuilder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageDockContent FindActiveDocument(object content)
        {
            if (content == null) return null;
            // Any non-null content must be a MainForm; another type makes this cast throw.
            MainForm form = (MainForm)content;
            if (form.dockPanel == null) return null;
            ImageDockContent document = ((WeifenLuo.WinFormsUI.Docking.DockPanel)form.dockPanel).ActiveDocument as ImageDockContent;
            // A document that is active but does not report itself selected is treated as no
            // document.
            if (document == null || !document.IsSelected()) return null;
            return document;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildSummary(FilterPanel.DecodeRequest request)
        {
            // Both values must be positive to be shown around the joiner text; e.g. RawHeight 4000
            // and TopMargin 3000 give 4000, the joiner, then 3000, while a zero in either gives
            // the fallback label.
            string dimensions = request.RawHeight > 0 && request.TopMargin > 0
                ? string.Concat(request.RawHeight.ToString(), GetLocalizedText(115682), request.TopMargin.ToString())
                : GetLocalizedText(157630);
            string level = GetLevelLabel(request.ColorCount);
            string width = request.RawWidth > 0
                ? string.Concat(request.RawWidth.ToString(), GetLocalizedText(157684))
                : GetLocalizedText(157658);
            // The label follows the pattern FilterPanel derives from the whole request, not a
            // single request field.
            string mode = GetModeLabel(FilterPanel.GetEffectiveDepth(request));
            // Only a BlackLevel of exactly 1 picks the first label; every other value, 0 and
            // negatives included, picks the second.
            string blackLevel = request.BlackLevel == 1
                ? GetLocalizedText(157702)
                : GetLocalizedText(157694);
            string separator = GetLocalizedText(157710);
            // One separator sits between each pair of the five parts, with none at either end.
            return string.Concat(new string[] { dimensions, separator, level, separator, width, separator, mode, separator, blackLevel });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileNameOrEmpty(object content)
        {
            // Non-null content must be an ImageDockContent; a null content or an empty label gives
            // an empty string.
            if (content == null || string.IsNullOrEmpty(((ImageDockContent)content).GetLabel())) return string.Empty;
            return Path.GetFileName(((ImageDockContent)content).GetLabel());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReportRow[] BuildFileInfoRows(object content)
        {
            // Every value starts empty, so anything not found reaches FormatOrDash and shows as
            // the dash.
            string fileName = string.Empty;
            string directoryPath = string.Empty;
            string extension = string.Empty;
            string size = string.Empty;
            string resolution = string.Empty;

            if (content != null)
            {
                ImageDockContent document = (ImageDockContent)content;
                string filePath = document.GetLabel();
                if (!string.IsNullOrEmpty(filePath))
                {
                    fileName = Path.GetFileName(filePath);
                    directoryPath = Path.GetDirectoryName(filePath);
                    extension = Path.GetExtension(filePath);
                    // The dot is removed and the rest upper-cased, e.g. .jpeg becomes JPEG.
                    if (!string.IsNullOrEmpty(extension))
                        extension = extension.TrimStart(new char[] { '.' }).ToUpperInvariant();
                    // A positive stamp is taken as the byte size; otherwise the file on disk is
                    // measured when it exists, and a size still zero or less formats as empty.
                    long length = document.GetStamp();
                    if (length <= 0L && File.Exists(filePath))
                        length = new FileInfo(filePath).Length;
                    size = FormatBytes(length);
                }

                // The snapshot's size wins; the request's RawHeight and TopMargin are used only
                // without a snapshot and when both are positive.
                if (document.ImageSnapshot != null)
                    resolution = FormatDimensionsText(document.ImageSnapshot.Width, document.ImageSnapshot.Height);
                else if (document.Options.RawHeight > 0 && document.Options.TopMargin > 0)
                    resolution = FormatDimensionsText(document.Options.RawHeight, document.Options.TopMargin);
            }

            // Always five rows in this fixed order, with empty values replaced by the dash.
            return new ReportRow[]{
                new ReportRow(GetLocalizedText(117696), FormatOrDash(fileName)),
                new ReportRow(GetLocalizedText(117762), FormatOrDash(directoryPath)),
                new ReportRow(GetLocalizedText(117820), FormatOrDash(extension)),
                new ReportRow(GetLocalizedText(117862), FormatOrDash(size)),
                new ReportRow(GetLocalizedText(117904), FormatOrDash(resolution))
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReportRow[] BuildStatsRows(FilterPanel.DecodeRequest request)
        {
            // Fetched once and reused for each missing value below.
            string dash = GetLocalizedText(157720);
            // Most rows need a positive value, but CropX shows 0 and gives the dash only when
            // negative. The last row's label skips Localize, and GetBitCount is called twice for
            // it.
            return new ReportRow[]{
                new ReportRow(Localize(GetLocalizedText(138802)), request.RawHeight > 0 ? request.RawHeight.ToString() : dash),
                new ReportRow(Localize(GetLocalizedText(138830)), request.TopMargin > 0 ? request.TopMargin.ToString() : dash),
                new ReportRow(Localize(GetLocalizedText(129036)), GetLevelLabel(request.ColorCount)),
                new ReportRow(Localize(GetLocalizedText(129192)), request.BlackLevel == 1 ? Localize(GetLocalizedText(129274)) : Localize(GetLocalizedText(129228))),
                new ReportRow(Localize(GetLocalizedText(129362)), request.RawWidth > 0 ? string.Concat(request.RawWidth.ToString(), GetLocalizedText(157726)) : dash),
                new ReportRow(Localize(GetLocalizedText(129584)), GetModeLabel(FilterPanel.GetEffectiveDepth(request))),
                new ReportRow(Localize(GetLocalizedText(129782)), request.CropX >= 0 ? string.Concat(request.CropX.ToString(), GetLocalizedText(157738)) : dash),
                new ReportRow(GetLocalizedText(157754), FilterPanel.GetBitCount(request) > 0 ? FilterPanel.GetBitCount(request).ToString() : dash)
            };
        }

        /// <summary>
        /// Each of the eight listed patterns has its own label; any other value falls back to the
        /// same label as Rggb.
        /// </summary>
        private static string GetModeLabel(FilterPanel.BayerPattern pattern)
        {
            switch (pattern)
            {
                case FilterPanel.BayerPattern.Bggr:
                    return Localize(GetLocalizedText(129614));
                case FilterPanel.BayerPattern.Rggb:
                    return Localize(GetLocalizedText(129650));
                case FilterPanel.BayerPattern.Grbg:
                    return Localize(GetLocalizedText(129688));
                case FilterPanel.BayerPattern.Gbrg:
                    return Localize(GetLocalizedText(138140));
                case FilterPanel.BayerPattern.XTrans:
                    return Localize(GetLocalizedText(138174));
                case FilterPanel.BayerPattern.Monochrome:
                    return Localize(GetLocalizedText(138208));
                case FilterPanel.BayerPattern.Quad:
                    return Localize(GetLocalizedText(138244));
                case FilterPanel.BayerPattern.Linear:
                    return Localize(GetLocalizedText(138280));
                default:
                    return Localize(GetLocalizedText(129650));
            }
        }

        /// <summary>
        /// Sizes of at least 1048576 bytes are shown in megabytes and smaller ones in kilobytes,
        /// each followed by the exact byte count; e.g. 2097152 gives 2 megabytes plus 2097152. Zero
        /// or less returns empty, which FormatOrDash shows as the dash.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes <= 0L) return string.Empty;
            double megabytes = bytes / 1048576d;
            if (megabytes >= 1d)
                return string.Concat(megabytes.ToString(GetLocalizedText(157784)), GetLocalizedText(157792), bytes.ToString(), GetLocalizedText(157806));
            double kilobytes = bytes / 1024d;
            return string.Concat(kilobytes.ToString(GetLocalizedText(157784)), GetLocalizedText(157824), bytes.ToString(), GetLocalizedText(157806));
        }

        private static string FormatDimensionsText(int width, int height)
        {
            if (width <= 0 || height <= 0) return string.Empty;
            // Multiplying as doubles keeps large sizes from overflowing int; e.g. 6000 by 4000
            // gives 24 megapixels.
            double megapixels = (double)width * (double)height / 1000000d;
            return string.Concat(new string[]{
                width.ToString(), GetLocalizedText(157838), height.ToString(), GetLocalizedText(157848),
                megapixels.ToString(GetLocalizedText(157784)), GetLocalizedText(157856)
            });
        }

        private static string FormatOrDash(string value)
        {
            if (!string.IsNullOrEmpty(value)) return value;
            return GetLocalizedText(157720);
        }

        /// <summary>
        /// Levels 0 through 4 have their own labels; any other value, negatives included, becomes a
        /// prefix followed by the number.
        /// </summary>
        private static string GetLevelLabel(int level)
        {
            switch (level)
            {
                case 0:
                    return GetLocalizedText(129078);
                case 1:
                    return GetLocalizedText(129090);
                case 2:
                    return GetLocalizedText(129102);
                case 3:
                    return GetLocalizedText(129114);
                case 4:
                    return GetLocalizedText(129126);
                default:
                    return string.Concat(GetLocalizedText(157868), level.ToString());
            }
        }

        private static string GetLocalizedText(int id)
        {
            return ResourceStrings.agwv(id);
        }

        private static string Localize(string text)
        {
            return CultureSettings.ResolveCultureName(text);
        }

        /// <summary>
        /// One name/value line of a report, filled by the builders above.
        /// </summary>
        internal struct ReportRow
        {
            public string Name;
            public string Value;

            public ReportRow(string name, string value)
            {
                // Runs on every construction, before either field is set.
                Bootstrapper.agzk();
                Name = name;
                Value = value;
            }
        }
    }
}
