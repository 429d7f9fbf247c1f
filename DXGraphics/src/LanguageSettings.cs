/*
 * Defines the accepted language codes as string constants and checks whether a given string is
 * exactly one of them, ignoring case.
 */
using System;

namespace DXGraphics
{
    class LanguageSettings
    {
        public const string EN = "en";   // English (default)
        public const string FR = "fr";   // French
        public const string DE = "de";   // German
        public const string ES = "es";   // Spanish
        public const string IT = "it";   // Italian
        public const string PL = "pl";   // Polish
        public const string PT = "pt";   // Portuguese
        public const string TR = "tr";   // Turkish
        public const string RU = "ru";   // Russian
        public const string SC = "sc";   // Simplified Chinese
        public const string TC = "tc";   // Traditional Chinese
        public const string KO = "ko";   // Korean
        public const string JP = "jp";   // Japanese

        /// <summary>
        /// Returns false for null; otherwise lowercases the input and compares it with each code in
        /// turn. "FR" and "Fr" pass, but " fr" or "fr-CA" fail because the match must be exact.
        /// </summary>
        public static bool validate(string lang)
        {
            if (lang == null)
                return false;

            lang = lang.ToLower();

            if (lang == EN ) return true;
            if (lang == FR) return true;
            if (lang == DE) return true;
            if (lang == ES) return true;
            if (lang == IT ) return true;
            if (lang == PL ) return true;
            if (lang == PT) return true;
            if (lang == TR) return true;
            if (lang == RU) return true;
            if (lang == SC) return true;
            if (lang == TC) return true;
            if (lang == KO) return true;
            if (lang == JP) return true;

            return false;
        }
    }
}
