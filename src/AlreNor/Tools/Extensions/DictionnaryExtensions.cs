/*
 * Merges dictionaries, prints them as text, converts string-keyed dictionaries to JSON objects and
 * empties list-valued dictionaries in place. Fuse builds a new dictionary and keeps the first
 * value seen for each key, while Add changes the target and overwrites only when asked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlreNor.Libs.JSON;

namespace AlreNor.Tools.Extensions {
    public static class DictionnaryExtensions {
        public static Dictionary<X, Y> Fuse<X, Y>(this IEnumerable<Dictionary<X, Y>> dict) {
            var res = new Dictionary<X, Y>();
            // Each step rebuilds a dictionary from the running result plus the next one and keeps
            // a key's first value; fusing {a:1} and then {a:2, b:3} gives {a:1, b:3}.
            return dict.Aggregate(res, (current, subDict) => current.Concat(subDict)
                                                                    .GroupBy(d => d.Key)
                                                                    .ToDictionary(d => d.Key,
                                                                                  d => d.First().Value));
        }

        /// <summary>
        /// Existing keys keep their value unless replace is true; new keys are always added.
        /// </summary>
        public static void Add<X, Y>(this Dictionary<X, Y> dict, Dictionary<X, Y> other, bool replace = false) {
            foreach (var kv in other) {
                if (dict.ContainsKey(kv.Key)) {
                    if(replace)
                        dict[kv.Key] = kv.Value;
                }
                else {
                    dict.Add(kv.Key, kv.Value);
                }
            }
        }

        public static string IntoString<X, Y>(this Dictionary<X, Y> dir) {
            var sb = new StringBuilder();
            sb.Append($"Directory<{typeof(X)}, {typeof(Y)}> :");
            foreach (var kv in dir) {
                sb.Append("\nKey : ").Append(kv.Key).Append(" - Value : ").Append(kv.Value);
            }
            return sb.ToString();
        }

        public static JSONObject ConvertToJSON<T>(this Dictionary<string, T> dictionary) {
            if (dictionary == null)
                return null;

            var json = new JSONObject();

            foreach (var kvp in dictionary) {
                // Values that FromObject turns into null are left out rather than stored.
                var val = JSONNode.FromObject(kvp.Value);
                if (val == null) {
                    continue;
                }
                json.Add(kvp.Key, val);
            }

            return json;
        }

        public static JSONObject ConvertToJSON<T>(this Dictionary<string, List<T>> dictionary) where T : JSONBasedClass {
            var res = new JSONObject();

            foreach (var key in dictionary.Keys) {
                var json = new JSONArray();
                foreach (var value in dictionary[key]) {
                    // Each list becomes a JSON array of its items' ToJSON output, in list order.
                    json.Add(value.ToJSON());
                }

                res.Add(key, json);
            }

            return res;
        }

        /// <summary>
        /// Only the lists are emptied, and every key stays mapped to its now empty list.
        /// </summary>
        public static void DeepClear<X, Y>(this Dictionary<X, List<Y>> dir) {
            foreach (var key in dir.Keys) {
                dir[key].Clear();
            }
        }
    }
}
