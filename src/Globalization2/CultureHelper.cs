/*
 * Chooses a default or a localized text depending on whether the current thread's UI culture name
 * starts with a prefix read from the resource string table.
 */
using System;
using System.Threading;

namespace Globalization2
{
    internal static class CultureHelper
    {
        public static bool MatchesCurrentLocale()
        {
            string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            // The match is ordinal and ignores case, so the casing of the culture name makes no
            // difference.
            return cultureName.StartsWith((string)Resources2.ResourceStrings.GetString(66), StringComparison.OrdinalIgnoreCase);
        }

        public static string SelectByLocale(object defaultText, object localizedText)
        {
            if (!MatchesCurrentLocale())
            {
                return (string)defaultText;
            }
            return (string)localizedText;
        }
    }
}
