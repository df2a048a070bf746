/*
 * The game's translations: Init reads the key -> WordTranslation table from localization.json in
 * StreamingAssets ({key: {en: ..., fr: ...}}) and picks the language, by default the device's
 * (LanguageConverter). GetLocalized gives a key's text in that language, or in English when the
 * key has no text for it; an unknown key gives the key itself.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Services.DevTools.Language
{
    public static class LocalizedTranslate
    {
        public const string FILE_NAME = "localization.json";

        private static Dictionary<string, WordTranslation> translations;
        private static string currentLanguage;

        /// <summary>
        /// Loads the table and sets the language (null: the device's language).
        /// </summary>
        public static void Init(string language = null)
        {
            currentLanguage = language ?? LanguageConverter.GetSystemLanguageFormated();
            StreamingAssets.GetObject(FILE_NAME).Then(json =>
            {
                translations = new Dictionary<string, WordTranslation>();
                foreach (var key in json.Keys)
                    translations[key] = new WordTranslation(json[key].AsObject);
            }).Catch(err => Debug.LogError("LocalizedTranslate: " + err.Message));
        }

        public static bool IsInitialized()
        {
            return translations != null;
        }

        /// <summary>
        /// The text of key in the given language (null: the language set by Init).
        /// </summary>
        public static string GetLocalized(string key, string language = null)
        {
            WordTranslation word;
            if (!translations.TryGetValue(key, out word))
                return key;
            return word.TryGetTranslation(language ?? currentLanguage);
        }
    }
}
