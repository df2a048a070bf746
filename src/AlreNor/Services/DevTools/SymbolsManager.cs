/*
 * Keeps a list of standalone symbol strings and a key-to-symbol map, stored as JSON in streaming
 * assets with an in-memory cache in front. Get checks the cache first, then loads the file. If
 * loading fails, it creates an empty instance and saves it. The batch methods and the map methods
 * save after each change, while the single-symbol add and remove change only memory until Save is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using RSG;
using AlreNor.Tools.Unity;

namespace AlreNor.Services.DevTools
{
    public class SymbolsManager : JSONBasedClass
    {
        private const string CACHE_KEY = "SYMBOLS";
        private const string FILE_PATH = "symbols.json";

        private readonly List<string> _independentSymbols;
        private readonly Dictionary<string, string> _dependentSymbols;

        public SymbolsManager()
        {
            _independentSymbols = new List<string>();
            _dependentSymbols = new Dictionary<string, string>();
        }

        public SymbolsManager(JSONObject json) : this()
        {
            Init(json);
        }

        public static IPromise<SymbolsManager> Get()
        {
            SymbolsManager cachedData = DataCache.GetOne<SymbolsManager>(CACHE_KEY);
            if (cachedData != null)
            {
                return Promise<SymbolsManager>.Resolved(cachedData);
            }

            // A successful load does not call Save, so the result is not cached and each Get
            // re-reads the file until something saves.
            return StreamingAssets.GetObject(FILE_PATH)
                .Then(json => { return Promise<SymbolsManager>.Resolved(new SymbolsManager(json.AsObject)); })
                .Catch(error =>
                {
                    // Any rejection from the file read or from building the instance ends up here
                    // and writes an empty file in its place.
                    SymbolsManager result = new SymbolsManager();
                    result.Save();
                    return Promise<SymbolsManager>.Resolved(result);
                });
        }

        public override void Init(JSONObject json)
        {
            // A missing key leaves the matching collection as it was instead of clearing it.
            JSONArray independentSymbols = json["independentSymbols"] != null ? json["independentSymbols"].AsArray : null;
            JSONObject dependentSymbols = json["dependentSymbols"] != null ? json["dependentSymbols"].AsObject : null;
            if (independentSymbols != null)
            {
                _independentSymbols.Clear();
                foreach (JSONNode symbol in independentSymbols)
                {
                    _independentSymbols.Add(symbol.AsString);
                }
            }
            if (dependentSymbols != null)
            {
                _dependentSymbols.Clear();
                foreach (string key in dependentSymbols.Keys)
                {
                    _dependentSymbols.Add(key, dependentSymbols[key]);
                }
            }
        }

        public override JSONObject ToJSON()
        {
            // Writes the same two keys that Init reads, so ToJSON then Init gives back the same
            // contents.
            JSONArray independentSymbols = new JSONArray();
            JSONObject dependentSymbols = new JSONObject();

            foreach (string symbol in _independentSymbols)
            {
                independentSymbols.Add(symbol);
            }

            foreach (var kvp in _dependentSymbols)
            {
                dependentSymbols[kvp.Key] = kvp.Value;
            }

            JSONObject result = new JSONObject();
            result.Add("independentSymbols", independentSymbols);
            result.Add("dependentSymbols", dependentSymbols);
            return result;
        }

        public void Save()
        {
            DataCache.CacheOne(CACHE_KEY, this);
            StreamingAssets.SaveObject(FILE_PATH, ToJSON());
        }

        public void AddIndependentSymbol(string symbol)
        {
            AffectIndependentSymbol(symbol, true);
        }

        public void RemoveIndependentSymbol(string symbol)
        {
            AffectIndependentSymbol(symbol, false);
        }

        public void AddIndependentSymbols(IEnumerable<string> symbols)
        {
            // ToDictionary throws on repeated input, so passing ["A", "A"] fails before anything
            // changes.
            AffectIndependentSymbols(symbols.ToDictionary(symbol => symbol, symbol => true));
        }

        public void RemoveIndependentSymbols(IEnumerable<string> symbols)
        {
            AffectIndependentSymbols(symbols.ToDictionary(symbol => symbol, symbol => false));
        }

        /// <summary>
        /// The Contains checks keep the list free of duplicates and make repeated calls no-ops.
        /// Symbols keep their insertion order.
        /// </summary>
        public void AffectIndependentSymbol(string symbol, bool isActive)
        {
            if (isActive && !_independentSymbols.Contains(symbol))
            {
                _independentSymbols.Add(symbol);
            }
            if (!isActive && _independentSymbols.Contains(symbol))
            {
                _independentSymbols.Remove(symbol);
            }
        }

        public void AffectIndependentSymbols(Dictionary<string, bool> symbols)
        {
            foreach (var kvp in symbols)
            {
                AffectIndependentSymbol(kvp.Key, kvp.Value);
            }
            // Saves once after the whole batch instead of once per symbol.
            Save();
        }

        public bool ContainsIndependentSymbol(string symbol)
        {
            return _independentSymbols.Contains(symbol);
        }

        public void SetDependentSymbol(string key, string symbol)
        {
            // A null or empty symbol means removal. That path saves twice, once inside
            // RemoveDependentSymbol and once below.
            if (string.IsNullOrEmpty(symbol))
            {
                RemoveDependentSymbol(key);
            }
            else
            {
                _dependentSymbols[key] = symbol;
            }
            Save();
        }

        public void RemoveDependentSymbol(string key)
        {
            // Removing an absent key does nothing, but the save still runs.
            _dependentSymbols.Remove(key);
            Save();
        }

        public string GetDependentSymbol(string key)
        {
            // Absent keys give an empty string. Values set through SetDependentSymbol are never
            // empty, so an empty result means the key is missing.
            return !_dependentSymbols.ContainsKey(key) ? string.Empty : _dependentSymbols[key];
        }
    }
}
