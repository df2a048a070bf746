/*
 * Maps the device language that Unity reports through Application.systemLanguage to a short
 * language code. It uses two tables: a small one returned by GetSystemLanguageFormatedForBack and
 * a larger one returned by GetSystemLanguageFormated. Both tables are built together the first
 * time either lookup runs. Any language missing from the chosen table falls back to that table's
 * English entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.Language
{
    public static class LanguageConverter
    {
        /// <summary>
        /// Holds only French and English, so every other language resolves to the English code
        /// here; null until Initialize runs.
        /// </summary>
        private static Dictionary<SystemLanguage, string> supportedLanguageByBack;

        /// <summary>
        /// Covers many more languages and also lists Unknown; null until Initialize runs.
        /// </summary>
        private static Dictionary<SystemLanguage, string> supportedLanguageLocal;

        public static SystemLanguage SystemLanguage
        {
            get
            {
                return Application.systemLanguage;
            }
        }

        public static string GetSystemLanguageFormatedForBack()
        {
            return GetFromDictionnary(false);
        }

        public static string GetSystemLanguageFormated()
        {
            return GetFromDictionnary(true);
        }

        /// <summary>
        /// Reads the current language, builds both tables if the requested one is still null, then
        /// tries a direct lookup. Example: with German, the local table returns "de", while the
        /// Back table has no entry and returns "en" through the fallback.
        /// </summary>
        static private string GetFromDictionnary(bool local)
        {
            SystemLanguage lang = SystemLanguage;

            string toReturn = null;

            if (GetDictionary(local) == null)
                Initialize();

            if (GetDictionary(local).TryGetValue(lang, out toReturn))
            {
                return toReturn;
            }
            else
            {
                // Indexing directly would throw KeyNotFoundException if English were absent, so
                // both init methods must keep an English entry.
                return GetDictionary(local)[SystemLanguage.English];
            }
        }

        private static Dictionary<SystemLanguage, string> GetDictionary(bool local)
        {
            return local ? supportedLanguageLocal : supportedLanguageByBack;
        }

        /// <summary>
        /// Rebuilds both tables at once, which is why checking only the requested one for null is
        /// enough before a lookup in either.
        /// </summary>
        private static void Initialize()
        {
            BackInit();
            LocalInit();
        }

        private static void BackInit()
        {
            supportedLanguageByBack = new Dictionary<SystemLanguage, string>();

            // Adding a language here makes GetSystemLanguageFormatedForBack return it instead of
            // the English fallback.
            supportedLanguageByBack[SystemLanguage.French] = "fr";
            supportedLanguageByBack[SystemLanguage.English] = "en";
        }

        private static void LocalInit()
        {
            supportedLanguageLocal = new Dictionary<SystemLanguage, string>();

            supportedLanguageLocal[SystemLanguage.Afrikaans] = "af";
            supportedLanguageLocal[SystemLanguage.Arabic] = "ar";
            supportedLanguageLocal[SystemLanguage.Basque] = "eu";
            supportedLanguageLocal[SystemLanguage.Belarusian] = "be";
            supportedLanguageLocal[SystemLanguage.Bulgarian] = "bg";
            supportedLanguageLocal[SystemLanguage.Catalan] = "ca";
            supportedLanguageLocal[SystemLanguage.Chinese] = "zh";
            supportedLanguageLocal[SystemLanguage.Czech] = "cs";
            supportedLanguageLocal[SystemLanguage.Danish] = "da";
            supportedLanguageLocal[SystemLanguage.Dutch] = "nl";
            supportedLanguageLocal[SystemLanguage.English] = "en";
            supportedLanguageLocal[SystemLanguage.Estonian] = "et";
            supportedLanguageLocal[SystemLanguage.Faroese] = "fo";
            supportedLanguageLocal[SystemLanguage.Finnish] = "fi";
            supportedLanguageLocal[SystemLanguage.French] = "fr";
            supportedLanguageLocal[SystemLanguage.German] = "de";
            supportedLanguageLocal[SystemLanguage.Greek] = "el";
            supportedLanguageLocal[SystemLanguage.Hebrew] = "iw";
            supportedLanguageLocal[SystemLanguage.Hungarian] = "hu";
            supportedLanguageLocal[SystemLanguage.Icelandic] = "is";
            supportedLanguageLocal[SystemLanguage.Indonesian] = "in";
            supportedLanguageLocal[SystemLanguage.Italian] = "it";
            supportedLanguageLocal[SystemLanguage.Japanese] = "ja";
            supportedLanguageLocal[SystemLanguage.Korean] = "ko";
            supportedLanguageLocal[SystemLanguage.Latvian] = "lv";
            supportedLanguageLocal[SystemLanguage.Lithuanian] = "lt";
            supportedLanguageLocal[SystemLanguage.Norwegian] = "no";
            supportedLanguageLocal[SystemLanguage.Polish] = "pl";
            supportedLanguageLocal[SystemLanguage.Portuguese] = "pt";
            supportedLanguageLocal[SystemLanguage.Romanian] = "ro";
            supportedLanguageLocal[SystemLanguage.Russian] = "ru";
            supportedLanguageLocal[SystemLanguage.SerboCroatian] = "sh";
            supportedLanguageLocal[SystemLanguage.Slovak] = "sk";
            supportedLanguageLocal[SystemLanguage.Slovenian] = "sl";
            supportedLanguageLocal[SystemLanguage.Spanish] = "es";
            supportedLanguageLocal[SystemLanguage.Swedish] = "sv";
            supportedLanguageLocal[SystemLanguage.Thai] = "th";
            supportedLanguageLocal[SystemLanguage.Turkish] = "tr";
            supportedLanguageLocal[SystemLanguage.Ukrainian] = "uk";
            // Unknown is mapped explicitly, so an unrecognised device language yields "en" without
            // going through the fallback.
            supportedLanguageLocal[SystemLanguage.Unknown] = "en";
            supportedLanguageLocal[SystemLanguage.Vietnamese] = "vi";
        }
    }
}
