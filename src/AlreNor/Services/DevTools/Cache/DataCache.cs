/*
 * The SDK's local cache. Each key holds one CachedData (the data, its lifetime in milliseconds and
 * the timestamp it was written at), saved as JSON in PlayerPrefs so that it survives a restart of
 * the app. A negative lifetime never expires and an expired entry reads as absent. Entries stay in
 * memory once read, so GetOne hands back the same object each time until the key is written again
 * (or PlayerPrefs holds another text for it). An index of the keys, with their keepOnLogout flag,
 * lets RemoveAll drop everything or only what is not kept on logout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Libs.JSON;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.DevTools.Cache
{
    public static class DataCache
    {
        #region CONSTANTS
        private const string INDEX_KEY = "DATA_CACHE_INDEX";
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        #endregion

        #region LOCAL_VARIABLES
        private static readonly Dictionary<string, CachedData> _entries = new Dictionary<string, CachedData>();
        private static readonly Dictionary<string, string> _savedTexts = new Dictionary<string, string>();
        #endregion

        #region TIME
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, as a whole number.
        /// </summary>
        public static double GetTimeStamp()
        {
            return Math.Floor((DateTime.UtcNow - EPOCH).TotalMilliseconds);
        }

        private static long ToMilliseconds(long lifetime, TIME_UNIT timeUnit)
        {
            if (lifetime < 0)
                return lifetime;
            switch (timeUnit)
            {
                case TIME_UNIT.Seconds: return lifetime * 1000;
                case TIME_UNIT.Minutes: return lifetime * 60 * 1000;
                case TIME_UNIT.Hours: return lifetime * 60 * 60 * 1000;
                default: return lifetime;
            }
        }
        #endregion

        #region VALUE
        /// <summary>
        /// The value cached under key, or def when there is none (or it expired).
        /// forceReset drops the entry first.
        /// </summary>
        public static JSONNode GetValue(string key, JSONNode def = null, bool forceReset = false)
        {
            var value = GetFirst(GetData(key, forceReset));
            return value == null ? def : value;
        }

        /// <summary>
        /// Caches one value. A negative lifetime never expires.
        /// </summary>
        public static void CacheValue(string key, JSONNode value, long lifetime = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds)
        {
            Save(key, Wrap(value), lifetime, timeUnit, false);
        }
        #endregion

        #region ONE
        /// <summary>
        /// The object cached under key, or null. The same instance is returned on every call.
        /// </summary>
        public static T GetOne<T>(string key) where T : JSONBasedClass, new()
        {
            var entry = GetEntry(key);
            if (entry == null || !entry.IsValid())
                return null;
            PrepareFor<T>(entry);
            var one = entry.Extract<T>();
            entry.FromCache = false;
            return one;
        }

        /// <summary>
        /// Gives the entry stored under key, expired or not (null when there is none), ready for
        /// cachedData.Extract&lt;T&gt;(). Returns whether it is still valid.
        /// </summary>
        public static bool GetOne<T>(string key, out CachedData cachedData) where T : JSONBasedClass, new()
        {
            cachedData = GetEntry(key);
            if (cachedData == null)
                return false;
            PrepareFor<T>(cachedData);
            return cachedData.IsValid();
        }

        /// <summary>
        /// Caches one object. The environment is accepted for the admin callers: the entry is the
        /// same for every environment.
        /// </summary>
        public static void CacheOne<T>(string key, T one, long lifetime = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds,
            bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass
        {
            Save(key, Wrap(one), lifetime, timeUnit, keepOnLogout);
        }
        #endregion

        #region JSON
        /// <summary>
        /// The JSONObject cached under key (also what CacheOne wrote), or null.
        /// </summary>
        public static JSONObject GetJSONObject(string key, bool forceReset = false)
        {
            var value = GetFirst(GetData(key, forceReset));
            return value == null ? null : value.AsObject;
        }

        public static void CacheJSONObject(string key, JSONObject json, long lifetime = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds,
            bool keepOnLogout = false)
        {
            Save(key, Wrap(json), lifetime, timeUnit, keepOnLogout);
        }

        /// <summary>
        /// The JSONArray cached under key, or null.
        /// </summary>
        public static JSONArray GetJSONArray(string key)
        {
            var data = GetData(key, false);
            return data == null ? null : data.AsArray;
        }

        /// <summary>
        /// Also gives the entry itself, expired or not (null when there is none).
        /// </summary>
        public static JSONArray GetJSONArray(string key, out CachedData cachedData)
        {
            cachedData = GetEntry(key);
            return cachedData != null && cachedData.IsValid() ? cachedData.GetJSONArray() : null;
        }

        public static void CacheJSONArray(string key, JSONArray array)
        {
            Save(key, array, -1, TIME_UNIT.Milliseconds, false);
        }
        #endregion

        #region LIST
        /// <summary>
        /// The list cached under key, or null. Its items are the same instances on every call.
        /// </summary>
        public static List<T> GetList<T>(string key) where T : JSONBasedClass, new()
        {
            var entry = GetEntry(key);
            if (entry == null || !entry.IsValid())
                return null;
            PrepareFor<T>(entry);
            return entry.ConvertToList<T>();
        }

        public static void CacheList<T>(string key, List<T> list, long lifetime = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds)
            where T : JSONBasedClass
        {
            var array = new JSONArray();
            foreach (var item in list)
                array.Add(item);
            Save(key, array, lifetime, timeUnit, false);
        }
        #endregion

        #region KEYS
        /// <summary>
        /// Whether a valid entry is cached under key.
        /// </summary>
        public static bool HasDataKey(string key)
        {
            var entry = GetEntry(key);
            return entry != null && entry.IsValid();
        }

        public static void RemoveOne(string key)
        {
            _entries.Remove(key);
            _savedTexts.Remove(key);
            PlayerPrefs.DeleteKey(key);
            var index = GetIndex();
            if (index.Has(key))
            {
                index.Remove(key);
                PlayerPrefs.SetString(INDEX_KEY, index.ToString());
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Removes every cached entry, or, with keepOnLogout, every entry not cached with keepOnLogout.
        /// </summary>
        public static void RemoveAll(bool keepOnLogout = false)
        {
            var index = GetIndex();
            foreach (var key in new List<string>(index.Keys))
            {
                if (keepOnLogout && index[key].AsBool)
                    continue;
                RemoveOne(key);
            }
        }
        #endregion

        #region STORAGE
        private static JSONArray Wrap(JSONNode node)
        {
            var wrapper = new JSONArray();
            wrapper.Add(node);
            return wrapper;
        }

        private static JSONNode GetFirst(JSONNode data)
        {
            return data == null || data.AsArray == null || data.AsArray.Count == 0 ? null : data.AsArray[0];
        }

        // Lets CachedData.Extract/ConvertToList convert what was read from PlayerPrefs, and hand
        // back what is already a T.
        private static void PrepareFor<T>(CachedData entry)
        {
            var array = entry.Data == null ? null : entry.Data.AsArray;
            entry.FromCache = array != null && array.Count > 0 && !(array[0] is T);
        }

        private static JSONNode GetData(string key, bool forceReset)
        {
            if (forceReset)
            {
                RemoveOne(key);
                return null;
            }
            JSONNode data;
            var entry = GetEntry(key);
            return entry != null && entry.IsValid(out data) ? data : null;
        }

        // The entry in memory, unless PlayerPrefs holds something else under the key (a reload).
        private static CachedData GetEntry(string key)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                _entries.Remove(key);
                _savedTexts.Remove(key);
                return null;
            }
            var text = PlayerPrefs.GetString(key);
            CachedData entry;
            string savedText;
            if (_entries.TryGetValue(key, out entry) && _savedTexts.TryGetValue(key, out savedText) && savedText == text)
                return entry;

            var json = JSONNode.Parse(text);
            entry = json == null || json.AsObject == null ? null : new CachedData(json.AsObject);
            _entries[key] = entry;
            _savedTexts[key] = text;
            return entry;
        }

        private static void Save(string key, JSONNode data, long lifetime, TIME_UNIT timeUnit, bool keepOnLogout)
        {
            var entry = new CachedData(data, ToMilliseconds(lifetime, timeUnit), GetTimeStamp());
            var text = entry.ToJSON().ToString();
            _entries[key] = entry;
            _savedTexts[key] = text;
            PlayerPrefs.SetString(key, text);

            var index = GetIndex();
            if (!index.Has(key) || index[key].AsBool != keepOnLogout)
            {
                index[key] = keepOnLogout;
                PlayerPrefs.SetString(INDEX_KEY, index.ToString());
            }
            PlayerPrefs.Save();
        }

        // The cached keys, each with its keepOnLogout flag.
        private static JSONObject GetIndex()
        {
            var index = PlayerPrefs.HasKey(INDEX_KEY) ? JSONNode.Parse(PlayerPrefs.GetString(INDEX_KEY)) : null;
            return index != null && index.AsObject != null ? index.AsObject : new JSONObject();
        }
        #endregion
    }
}
