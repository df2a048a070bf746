/*
 * Static registry that holds every DataSaveModule under a string key and moves their data between
 * memory, the local DataCache and the server. AddModule registers a module and restores it from
 * the cache at once. Pull posts the registered keys, loads the returned data into matching
 * modules, caches them and then waits on each module's CustomInit. Push writes modules to the
 * cache before posting them. A GlobalSaveModule under "default" is created on first use and backs
 * the typed Set/Get helpers.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Services.CustomUserData
{
    [Obsolete("UserDataSaver module has been deprecated. Please use DataSave", true)]
    public static class UserDataSaver
    {
        private static readonly string PullRoute = "/custom_user_data/get";
        private static readonly string PushRoute = "/custom_user_data/send";


        /// <summary>
        /// Prefix for local cache keys: GetCacheKey("score") gives "USER_DATA_score".
        /// </summary>
        private static readonly string KEY_CACHE = "USER_DATA";
        private static Dictionary<string, DataSaveModule> modules = new Dictionary<string, DataSaveModule>();

        public static Dictionary<string, DataSaveModule> Modules
        {
            get => modules;

            // Replacing the dictionary drops every registered module from Pull, Push and Cache.
            set => modules = value;
        }


        /// <summary>
        /// Registry key of the global store. Registering a different module type under "default"
        /// makes every global helper throw an InvalidCastException.
        /// </summary>
        private static readonly string GLOBAL_KEY = "default";

        public static T AddModule<T>(string key) where T : DataSaveModule, new()
        {
            // An existing entry is returned as is, cast to T. Reusing a key with another type
            // throws InvalidCastException, and a second call does not read the cache again.
            if (modules.ContainsKey(key))
                return (T) modules[key];
            var module = new T();
            modules.Add(key, module);
            // The module must be in the dictionary before this call, because RestoreFromCache
            // looks it up by key.
            RestoreFromCache(key);
            return (T) modules[key];
        }

        public static T GetModule<T>(string key) where T : DataSaveModule
        {
            // A missing key gives null; a module of another type throws on the cast.
            return modules.TryGetValue(key, out var module) ? (T) module : default;
        }

        private static GlobalSaveModule GetGlobalSave()
        {
            return AddModule<GlobalSaveModule>(GLOBAL_KEY);
        }

        public static bool GlobalDataHasKey(string key)
        {
            // GetGlobalSave registers and restores the global store on first use, so any helper
            // here may read the cache.
            return GetGlobalSave().HasKey(key);
        }

        public static void DeleteGlobalData(string key)
        {
            GetGlobalSave().DeleteKey(key);
        }

        public static void DeleteGlobalData()
        {
            // Empties the global store in memory only; the cache and server keep the old data
            // until Cache or Push.
            GetGlobalSave().Reset();
        }

        private static void SetNode(string key, JSONNode value)
        {
            GetGlobalSave().Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            // string, int and float convert implicitly to JSONNode, and back again in the Get
            // helpers below.
            SetNode(key, value);
        }

        public static void SetInt(string key, int value)
        {
            SetNode(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            SetNode(key, value);
        }

        private static JSONNode GetNode(string key, JSONNode defaultValue)
        {
            return GetGlobalSave().Get(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = null)
        {
            return GetNode(key, defaultValue);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // A missing key returns defaultValue; for example, GetInt("coins") with no entry
            // yields 0.
            return GetNode(key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return GetNode(key, defaultValue);
        }

        public static IPromise<bool> Pull()
        {
            var data = new JSONObject();
            var containersId = new JSONArray();
            // Only registered keys are requested, so modules must be added before Pull to receive
            // server data.
            foreach (var key in modules.Keys) containersId.Add(key);

            data.Add("containers_id", containersId);
            return RequestHandler.Post(PullRoute, data).Then(response =>
            {
                var responseData = response.Data;

                // A response without custom_user_data rejects the returned promise, and the
                // modules stay as they were.
                if (!responseData.Has("custom_user_data")) return Promise<bool>.Rejected(new Exception("No Custom User Data"));

                Init(responseData["custom_user_data"].AsObject);
                var customInits = new List<IPromise<bool>>();
                foreach (var module in modules.Values) customInits.Add(module.CustomInit());

                // Settles only after every module's CustomInit, and yields true whatever values
                // those promises resolved with.
                return Promise<bool>.All(customInits).Then(results => true);
            });
        }

        public static IPromise<APIResponse> Push()
        {
            // Caches first so the local copy matches what is sent.
            Cache();
            var data = new JSONObject
            {
                {"custom_user_data", ToJSON()}
            };
            return RequestHandler.Post(PushRoute, data);
        }

        public static IPromise<APIResponse> Push(string key)
        {
            return Push(new[] {key});
        }

        public static IPromise<APIResponse> Push(string[] keys)
        {
            // Unknown keys are skipped both when caching and in the payload.
            Cache(keys);
            var data = new JSONObject
            {
                {"custom_user_data", ToJSON(keys)}
            };
            return RequestHandler.Post(PushRoute, data);
        }

        public static void Reset(string key)
        {
            // Unknown keys are ignored; the reset is not cached or pushed here.
            if (modules.TryGetValue(key, out var module)) module.Reset();
        }

        public static string GetCacheKey(string key)
        {
            return KEY_CACHE + "_" + key;
        }


        public static void Cache()
        {
            foreach (var element in modules)
            {
                var module = element.Value;
                module.Cache(GetCacheKey(element.Key));
            }
        }

        public static void Cache(DataSaveModule module)
        {
            // Lookup is by value through a linear search. If one instance is registered under two
            // keys, only the first key found is cached.
            if (!modules.ContainsValue(module)) return;
            foreach (var pair in modules)
            {
                if (!pair.Value.Equals(module)) continue;
                pair.Value.Cache(GetCacheKey(pair.Key));
                break;
            }
        }

        public static void Cache(string key)
        {
            if (!modules.ContainsKey(key)) return;
            modules[key].Cache(GetCacheKey(key));
        }

        public static void Cache(string[] keys)
        {
            foreach (var key in keys)
                Cache(key);
        }

        public static void RestoreFromCache(bool forceReset = false)
        {
            foreach (var key in modules.Keys)
                RestoreFromCache(key, forceReset);
        }

        public static void RestoreFromCache(string key, bool forceReset = false)
        {
            // forceReset is passed to DataCache.GetJSONObject unchanged; unregistered keys do
            // nothing.
            if (modules.ContainsKey(key))
                modules[key].Restore(GetCacheKey(key), forceReset);
        }

        private static void Init(JSONObject json)
        {
            foreach (var key in json.Keys)
            {
                // Keys the server sends for unregistered modules are skipped.
                if (!modules.ContainsKey(key)) continue;
                var module = modules[key];
                // Reset runs before Init so fields missing from the server data fall back to
                // defaults.
                module.Reset();
                module.Init(json[key].AsObject);
            }

            // Writes every registered module to the cache, including ones the response did not
            // contain.
            Cache();
        }

        private static JSONObject ToJSON()
        {
            var json = new JSONObject();
            foreach (var element in modules)
            {
                var module = element.Value;
                json.Add(element.Key, module.ToJSON());
            }

            return json;
        }

        private static JSONObject ToJSON(string[] keys)
        {
            var json = new JSONObject();
            foreach (var key in keys)
            {
                if (!modules.ContainsKey(key)) continue;
                var module = modules[key];
                json.Add(key, module.ToJSON());
            }

            return json;
        }
    }
}
