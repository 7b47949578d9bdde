/*
 * Holds seven names read from the resource string table and answers two questions about a given
 * name: is it exactly one of them, and what display text goes with it. The static constructor runs
 * the shared bootstrapper first and then fills ExactNames, so every later lookup finds it ready.
 * Describe picks one of two texts for each known name by calling CultureHelper's locale test. It
 * returns any unknown name unchanged.
 */
using System;

namespace Localization2
{
    internal static class MessageLookup
    {
        /// <summary>
        /// The seven entries are in the same order as the branches of Describe.
        /// </summary>
        public static readonly string[] ExactNames;

        static MessageLookup()
        {
            // Runs before any resource lookup so that the bootstrapper is ready when ExactNames is
            // built.
            Initialize();
            ExactNames = new string[]
            {
                LookupString(128196),
                LookupString(128272),
                LookupString(128234),
                LookupString(128314),
                LookupString(128344),
                LookupString(128386),
                LookupString(128422)
            };
        }

        public static bool IsKnownName(object name)
        {
            string text = (string)name;
            // Null or empty input is rejected before the loop. The match is ordinal, so a name
            // that differs only in case counts as unknown.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            for (int i = 0; i < ExactNames.Length; i++)
            {
                if (string.Equals(ExactNames[i], text, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        public static string Describe(object name)
        {
            string text = (string)name;
            bool localized = Globalization2.CultureHelper.MatchesCurrentLocale();
            // A null name gives an empty string, and a name that matches none of the seven comes
            // back as given.
            if (text == null)
            {
                return string.Empty;
            }

            if (text == LookupString(128196))
            {
                return localized ? LookupString(150058) : LookupString(150034);
            }
            if (text == LookupString(128272))
            {
                return localized ? LookupString(150102) : LookupString(150074);
            }
            if (text == LookupString(128234))
            {
                return localized ? LookupString(150146) : LookupString(150122);
            }
            if (text == LookupString(128314))
            {
                return localized ? LookupString(150178) : LookupString(150162);
            }
            if (text == LookupString(128344))
            {
                return localized ? LookupString(150216) : LookupString(150186);
            }
            if (text == LookupString(128386))
            {
                return localized ? LookupString(150226) : LookupString(136572);
            }
            if (text == LookupString(128422))
            {
                return localized ? LookupString(150256) : LookupString(150238);
            }

            return text;
        }

        internal static string LookupString(int id)
        {
            return (string)Resources2.ResourceStrings.GetString(id);
        }

        internal static void Initialize()
        {
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }
    }
}
