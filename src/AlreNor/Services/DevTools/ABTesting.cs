/*
 * Picks and remembers an A/B test group per key, then returns that group's configuration. A single
 * static instance loads saved key-to-group choices from DataCache when it is created. GetMyConfig
 * fetches the test's JSON from LiveOps and chooses a group index. It logs the chosen configuration
 * to analytics, saves all choices back to the cache, and resolves with the chosen config.
 */
using System;
using AlreNor.Libs.JSON;
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Analytics;

namespace AlreNor.Services.DevTools {
    public class ABTesting {
        /// <summary>
        /// Built when the type loads, so saved groups are read before the first GetMyConfig call.
        /// </summary>
        static ABTesting Instance = new ABTesting();

        const string CACHE_KEY_AB_GROUP = "ABTestGroup";

        Dictionary<string, int> AbGroups;

        public ABTesting() {
            AbGroups = new Dictionary<string, int>();

            JSONObject savedGroups = DataCache.GetJSONObject(CACHE_KEY_AB_GROUP);

            if (savedGroups != null) {
                foreach (var groupsKey in savedGroups.Keys) {
                    AbGroups.Add(groupsKey, savedGroups[groupsKey]);
                }
            }
        }

        public static RSG.IPromise<AlreNor.Libs.JSON.JSONObject> GetMyConfig(string key) {
            return LiveOps.GetJsonObject(key).Then(
                (abConfig) => {
                if (abConfig == null)
                    return RSG.Promise<AlreNor.Libs.JSON.JSONObject>.Rejected(new Exception("No data for ab " + key));

                int group;
                // A live-ops GROUP of 2 forces group 2 and overwrites any stored choice; a GROUP
                // of -1 or no GROUP falls back to the stored group or a new random one.
                if (abConfig["GROUP"] != null && abConfig["GROUP"] != -1) {
                    // Override data by live ops
                    group = abConfig["GROUP"].AsInt;
                    Instance.AbGroups[key] = group;

                } else if (!Instance.AbGroups.TryGetValue(key, out group) && abConfig["CONFIGS"] != null) {
                    // Pick random data if not having data before
                    var random = new System.Random();
                    // With three CONFIGS entries, Next(3) yields 0, 1 or 2.
                    group = random.Next(abConfig["CONFIGS"].Count);
                    Instance.AbGroups[key] = group;
                }
                if (abConfig["CONFIGS"] == null || abConfig["CONFIGS"][group] == null)
                    return RSG.Promise<JSONObject>.Rejected(new Exception("No configuration found for group " + group));

                var result = abConfig["CONFIGS"][group].AsObject;

                Dictionary<string, object> param = new Dictionary<string, object>();

                foreach (var k in result.Keys) {
                    param.Add(k, result[k].Stringified);
                }

                var groups = new JSONObject();
                // The whole map is written back on each call, not only this key.
                foreach (var kvp in Instance.AbGroups) {
                    groups.Add(kvp.Key, kvp.Value);
                }
                AnalyticsCenter.SendEvent("ABTEST_" + key, param);
                DataCache.CacheJSONObject(CACHE_KEY_AB_GROUP, groups, -1);
                return RSG.Promise<JSONObject>.Resolved(result);
            });
        }
    }
}
