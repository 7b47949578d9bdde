/*
 * Picks, applies and stores the program's culture, and looks up display texts for it.
 * ApplyStoredCulture gets a name from an XML settings file, then a plain text file, then the
 * current UI culture. SelectCultureLabel reduces that name to one of two labels, and ApplyCulture
 * sets both culture properties of the calling thread from it. PersistCulture writes a label back,
 * but only into the XML file. ResolveCultureName answers text lookups from a fixed id table first
 * and from the assembly's resources second, and the object-typed helpers at the end cast their
 * arguments and forward them to framework calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;

namespace Localization
{
    internal static class CultureSettings
    {
        /// <summary>
        /// Built in the static constructor from a base name taken from string id 6806 and this
        /// class's assembly; ResolveCultureName is its only reader.
        /// </summary>
        private static readonly ResourceManager resources;

        // key, text for the matching culture, text for any other culture
        private static readonly int[,] builtInTexts =
        {
            { 968, 3132, 4440 },
            { 74, 3022, 4258 },
            { 94, 3030, 4270 },
            { 114, 3050, 4298 },
            { 134, 3078, 4346 },
            { 154, 3148, 4464 },
            { 174, 3156, 4476 },
            { 194, 3360, 4932 },
            { 310, 3058, 4310 },
            { 332, 3140, 4450 },
            { 354, 3308, 4808 },
            { 214, 3038, 4282 },
            { 238, 3164, 4488 },
            { 262, 3184, 4524 },
            { 838, 3124, 4422 },
            { 864, 3322, 4848 },
            { 890, 3378, 4966 },
            { 916, 3418, 5020 },
            { 942, 3448, 5060 },
            { 376, 3066, 4324 },
            { 404, 3086, 4358 },
            { 432, 3176, 4504 },
            { 986, 3192, 4540 },
            { 1016, 3202, 4562 },
            { 1046, 3220, 4610 },
            { 1076, 3368, 4944 },
            { 1106, 3478, 5102 },
            { 1136, 3590, 5276 },
            { 1166, 3654, 5422 },
            { 2058, 3352, 4906 },
            { 2090, 3662, 5440 },
            { 2122, 4122, 6372 },
            { 2154, 4134, 6396 },
            { 2186, 4158, 6450 },
            { 2218, 4202, 6500 },
            { 1196, 3212, 4584 },
            { 1230, 3742, 5572 },
            { 2250, 3220, 4610 },
            { 2286, 3512, 5146 },
            { 2322, 3802, 5692 },
            { 2358, 3864, 5810 },
            { 2394, 3888, 5862 },
            { 1316, 3252, 4690 },
            { 1354, 3334, 4868 },
            { 1392, 3578, 5250 },
            { 1430, 3606, 5304 },
            { 1468, 3754, 5594 },
            { 1506, 4146, 6420 },
            { 1544, 4214, 6524 },
            { 1858, 3280, 4752 },
            { 1898, 3544, 5196 },
            { 1938, 3618, 5330 },
            { 1978, 3688, 5482 },
            { 2018, 4078, 6242 },
            { 460, 3094, 3094 },
            { 502, 3112, 4378 },
            { 544, 3240, 4662 },
            { 586, 3272, 4730 },
            { 628, 3388, 4984 },
            { 670, 3642, 5392 },
            { 712, 3670, 5460 },
            { 754, 3700, 5512 },
            { 796, 3992, 6104 },
            { 2430, 3778, 5634 },
            { 2474, 3912, 5898 },
            { 2518, 3964, 6040 },
            { 2562, 4062, 6208 },
            { 1582, 3264, 4714 },
            { 1628, 3630, 5358 },
            { 1674, 3852, 5776 },
            { 1720, 3924, 5930 },
            { 1766, 3948, 6002 },
            { 1812, 4110, 6336 },
            { 2806, 3936, 5964 },
            { 2854, 3980, 6074 },
            { 2606, 3840, 5754 },
            { 2656, 4020, 6178 },
            { 2706, 4248, 6590 },
            { 2756, 4122, 6610 },
            { 1264, 3232, 4634 },
            { 2902, 4004, 6128 },
            { 2958, 4040, 4808 }
        };

        /// <summary>
        /// Runs InitializeEnvironment before the ResourceManager is created; if either throws, the
        /// runtime wraps the exception in TypeInitializationException and every later use of the
        /// class fails.
        /// </summary>
        static CultureSettings()
        {
            InitializeEnvironment();
            resources = new ResourceManager((string)GetLocalizedString(6806), typeof(CultureSettings).Assembly);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetUiCultureName()
        {
            // Reads the UI culture straight from the current thread, so it shows what ApplyCulture
            // set only when called on the thread that ran it.
            return ((CultureInfo)((Thread)GetCurrentThread()).CurrentUICulture).Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyStoredCulture()
        {
            // A culture name the runtime doesn't know (the hidden-string stand-in's placeholder)
            // leaves the system culture in place, so the start goes on.
            try { ApplyCulture(ResolveSavedCulture()); }
            catch (CultureNotFoundException) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PersistCulture(object cultureName)
        {
            // The name is reduced to a label before saving, and WriteXmlCulture reduces it once
            // more before writing.
            var label = (string)ResolveCultureLabel(cultureName);
            // The bool from SaveCultureSetting is dropped, so a missing file or element means
            // nothing is stored and the next start reads no change.
            SaveCultureSetting(label);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyCulture(object cultureName)
        {
            // CultureInfo is built from the label, never from the raw name, so any input ends up
            // as one of SelectCultureLabel's two labels; a label the runtime doesn't know throws
            // CultureNotFoundException here.
            var culture = new CultureInfo((string)ResolveCultureLabel(cultureName));
            // Sets the formatting culture and then the UI culture on the current thread only;
            // other threads keep theirs.
            SetCurrentCulture(GetCurrentThread(), culture);
            SetUiCulture(GetCurrentThread(), culture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResolveCultureName(object key)
        {
            string text;
            // The fixed table wins over the resource file, so a key found there never reaches the
            // ResourceManager.
            if (TryGetBuiltInText(key, out text))
                return text;

            var resourceText = resources.GetString((string)key);
            // A missing or empty resource falls back to the key itself rather than to null or an
            // empty text.
            if (IsNullOrEmptyString(resourceText))
                return (string)key;

            return resourceText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetBuiltInText(object key, out string text)
        {
            text = null;
            // Null or empty keys skip the table and fall through to the resource lookup in
            // ResolveCultureName.
            if (IsNullOrEmptyString(key))
                return false;

            // The column is chosen once per call: a thread UI culture whose name begins with
            // string 66, ignoring case, takes column 1, and any other culture takes column 2. For
            // row {460, 3094, 3094} both columns hold the same id, so that text doesn't depend on
            // the culture.
            var matchesCulture = StartsWithText(GetCultureName(GetUiCulture(GetCurrentThread())), GetLocalizedString(66), StringComparison.OrdinalIgnoreCase);
            for (var index = 0; index < builtInTexts.GetLength(0); index++)
            {
                // Rows are scanned in order and each row's resolved key string is compared by
                // ordinal, case-sensitive ==, so the first match wins. Some rows share a text id,
                // such as 3220 in the rows for keys 1046 and 2250, so different keys can give the
                // same text.
                if (IsStringEqual(key, GetLocalizedString(builtInTexts[index, 0])))
                {
                    text = (string)GetLocalizedString(builtInTexts[index, matchesCulture ? 1 : 2]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collapses any name to one of two labels: 6644 when the name equals 6644, 66 or 6658,
        /// ignoring case, and 6676 for everything else. A null name matches none of the comparisons
        /// and gets 6676.
        /// </summary>
        public static string SelectCultureLabel(object cultureName)
        {
            if (EqualsText(cultureName, GetLocalizedString(6644), StringComparison.OrdinalIgnoreCase)
                || EqualsText(cultureName, GetLocalizedString(66), StringComparison.OrdinalIgnoreCase)
                || EqualsText(cultureName, GetLocalizedString(6658), StringComparison.OrdinalIgnoreCase))
                return (string)GetLocalizedString(6644);

            return (string)GetLocalizedString(6676);
        }

        private static string ResolveSavedCulture()
        {
            // Sources are tried in order and the first non-empty one wins: the XML file, then the
            // text file, then the current UI culture.
            var savedCulture = (string)GetXmlSavedCulture();
            if (!IsNullOrEmptyString(savedCulture))
                return savedCulture;

            savedCulture = (string)GetTextSavedCulture();
            if (!IsNullOrEmptyString(savedCulture))
                return savedCulture;

            // With no saved setting, a UI culture name starting with string 66 maps to label 6644
            // and any other to 6676, the same prefix rule TryGetBuiltInText uses.
            var currentName = (string)GetCultureName(GetCurrentUiCulture());
            if (StartsWithText(currentName, GetLocalizedString(66), StringComparison.OrdinalIgnoreCase))
                return (string)GetLocalizedString(6644);
            return (string)GetLocalizedString(6676);
        }

        private static string ReadXmlCulture()
        {
            // The path is resolved outside the try, so a failure from the storage locator reaches
            // the caller instead of returning null.
            var path = (string)GetXmlPath();
            try
            {
                if (!FileExists(path))
                    return null;

                var document = new XmlDocument();
                LoadXmlDocument(document, path);
                // The node comes from an XPath query with string 6690; a match that isn't an
                // element counts as absent.
                var element = SelectXmlNode(document, GetLocalizedString(6690)) as XmlElement;
                if (element == null)
                    return null;

                var value = (string)GetXmlAttribute(element, GetLocalizedString(6734));
                // An empty attribute gives null, so ResolveSavedCulture moves on to the text file;
                // a present value is reduced to a label.
                return IsNullOrEmptyString(value) ? null : (string)ResolveCultureLabel(value);
            }
            catch
            {
                // Any failure while loading or parsing is treated as no saved setting.
                return null;
            }
        }

        private static bool WriteXmlCulture(object cultureName)
        {
            var path = (string)GetXmlPath();
            try
            {
                // Only updates an existing file and element, never creating either, and reports
                // false when one is missing.
                if (!FileExists(path))
                    return false;

                var document = new XmlDocument();
                LoadXmlDocument(document, path);
                var element = SelectXmlNode(document, GetLocalizedString(6690)) as XmlElement;
                if (element == null)
                    return false;

                SetXmlAttribute(element, GetLocalizedString(6734), ResolveCultureLabel(cultureName));
                // Save rewrites the whole document at the same path.
                SaveXmlDocument(document, path);
                return true;
            }
            catch
            {
                // Any exception while loading, changing or saving ends as false.
                return false;
            }
        }

        private static string ReadTextCulture()
        {
            var path = (string)GetTextPath();
            try
            {
                // The whole trimmed file is taken as the name, so even a blank file yields
                // whatever SelectCultureLabel gives for an empty string rather than null.
                if (FileExists(path))
                    return (string)ResolveCultureLabel(TrimText(ReadFileText(path)));
            }
            catch
            {
            }
            // Reached when the file is missing or reading it throws.
            return null;
        }

        /// <summary>
        /// Both settings paths come from AppStorage.StorageLocator through GetResourceValue, keyed
        /// by a string id.
        /// </summary>
        private static string GetXmlSettingsPath() => (string)GetResourceValue(ir.ResourceStrings.agwv(6754));

        private static string GetTextSettingsPath() => (string)GetResourceValue(ir.ResourceStrings.agwv(6778));

        /// <summary>
        /// These wrappers take and return object and cast inside, so a wrong argument type throws
        /// InvalidCastException at run time.
        /// </summary>
        internal static object GetCurrentThread() => Thread.CurrentThread;

        internal static object GetUiCulture(object thread) => ((Thread)thread).CurrentUICulture;

        internal static object GetCultureName(object culture) => ((CultureInfo)culture).Name;

        internal static object ResolveCultureLabel(object cultureName) => SelectCultureLabel(cultureName);

        /// <summary>
        /// Saving goes only to the XML file; nothing in this class writes the file ReadTextCulture
        /// reads.
        /// </summary>
        internal static bool SaveCultureSetting(object cultureName) => WriteXmlCulture(cultureName);

        internal static void SetCurrentCulture(object thread, object culture) => ((Thread)thread).CurrentCulture = (CultureInfo)culture;

        internal static void SetUiCulture(object thread, object culture) => ((Thread)thread).CurrentUICulture = (CultureInfo)culture;

        /// <summary>
        /// Casts first, so a non-string argument throws instead of counting as empty.
        /// </summary>
        internal static bool IsNullOrEmptyString(object text) => string.IsNullOrEmpty((string)text);

        internal static object GetLocalizedString(int id) => ir.ResourceStrings.agwv(id);

        /// <summary>
        /// Throws NullReferenceException when text is null.
        /// </summary>
        internal static bool StartsWithText(object text, object prefix, StringComparison comparison) => ((string)text).StartsWith((string)prefix, comparison);

        /// <summary>
        /// Plain == is ordinal and case-sensitive, unlike EqualsText, which takes the comparison
        /// from its caller.
        /// </summary>
        internal static bool IsStringEqual(object left, object right) => (string)left == (string)right;

        internal static bool EqualsText(object left, object right, StringComparison comparison) => string.Equals((string)left, (string)right, comparison);

        internal static object GetXmlSavedCulture() => ReadXmlCulture();

        internal static object GetTextSavedCulture() => ReadTextCulture();

        /// <summary>
        /// Same value as GetUiCulture(GetCurrentThread()), taken through CultureInfo instead of the
        /// thread.
        /// </summary>
        internal static object GetCurrentUiCulture() => CultureInfo.CurrentUICulture;

        internal static object GetXmlPath() => GetXmlSettingsPath();

        internal static bool FileExists(object path) => File.Exists((string)path);

        internal static void LoadXmlDocument(object document, object path) => ((XmlDocument)document).Load((string)path);

        internal static object SelectXmlNode(object node, object xpath) => ((XmlNode)node).SelectSingleNode((string)xpath);

        internal static object GetXmlAttribute(object element, object name) => ((XmlElement)element).GetAttribute((string)name);

        internal static void SetXmlAttribute(object element, object name, object value) => ((XmlElement)element).SetAttribute((string)name, (string)value);

        internal static void SaveXmlDocument(object document, object path) => ((XmlDocument)document).Save((string)path);

        internal static object GetTextPath() => GetTextSettingsPath();

        internal static object ReadFileText(object path) => File.ReadAllText((string)path);

        internal static object TrimText(object text) => ((string)text).Trim();

        /// <summary>
        /// Returns a storage path from AppStorage.StorageLocator for the given name; it does not
        /// read the ResourceManager.
        /// </summary>
        internal static object GetResourceValue(object name) => AppStorage.StorageLocator.GetStoragePath(name);

        /// <summary>
        /// Called first by the static constructor, before the resources field is set.
        /// </summary>
        internal static void InitializeEnvironment() => Diagnostics2.Bootstrapper.agzk();
    }
}
