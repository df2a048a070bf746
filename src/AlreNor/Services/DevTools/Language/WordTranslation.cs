/*
 * Stores one word's translations as pairs of language key and text, read from every key of a JSON
 * object. A lookup returns the text for the requested language, or the "en" text when that key is
 * absent.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Language {
    public class WordTranslation : JSONBasedClass {
        private Dictionary<string, string> translations;

        public WordTranslation(JSONObject json) {
            Init(json);
        }

        public string TryGetTranslation(string key) {
            if (translations.TryGetValue(key, out var translation)) {
                return translation;
            }
            // If "en" is also missing, this indexer throws KeyNotFoundException.
            return translations["en"];
        }

        public override void Init(JSONObject json) {
            translations = new Dictionary<string, string>();
            foreach (var key in json.Keys) {
                translations.Add(key, (string) json[key]);
            }
        }

        public override string ToString() {
            var result = string.Empty;
            foreach (var keyValuePair in translations) {
                // For example, this produces "{en, Hello} {fr, Bonjour} " with a trailing space.
                result += "{" + keyValuePair.Key + ", " + keyValuePair.Value + "} ";
            }

            return result;
        }
    }
}
