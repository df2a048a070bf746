/*
 * Loads, merges and persists the full set of achievements keyed by id. Get resolves one
 * process-wide catalogue by trying, in order, the in-memory instance, per-achievement cache
 * entries, an older single-entry cache format, the network and a local file. It sets the shared
 * Instance and admin flag whenever one of these sources yields data. Init builds or merges
 * Achievement objects from a JSON object keyed by id. Save writes each achievement, the id list
 * and the full JSON back, so the next Get can find them without the network.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using UnityEngine;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class AchievementsCatalogue : JSONBasedClass
    {
        public const string KEYS_CACHE_KEY = "ACHIEVEMENT_KEYS";
        public const string CACHE_KEY = "ACHIEVEMENTS";
        public const string ADMIN_CACHE_KEY = "ACHIEVEMENTS_ADMIN";
        public const string FILE_PATH = "achievements.json";

        /// <summary>
        /// Keyed by achievement id; readonly, so Init clears and refills this same dictionary
        /// rather than replacing it.
        /// </summary>
        public readonly Dictionary<string, Achievement> Achievements;
        
        /// <summary>
        /// Shared across calls to Get; InstanceIsAdmin records which mode it was loaded for, so
        /// switching mode forces a reload.
        /// </summary>
        private static AchievementsCatalogue Instance;
        private static bool InstanceIsAdmin;
        
        public AchievementsCatalogue()
        {
            Achievements = new Dictionary<string, Achievement>();
            IsEmpty = true;
            IsOutDated = false;
        }

        public AchievementsCatalogue(JSONObject json) : this()
        {
            Init(json);
        }
        
        public AchievementsCatalogue(JSONObject json, bool sortThresholds) : this()
        {
            Init(json, sortThresholds);
        }

        public bool IsEmpty { get; private set; }
        public bool IsOutDated { get; private set; }

        /// <summary>
        /// Cached entries resolve at once unless isInit is set, and an empty or stale cache starts
        /// a network fetch; forceReset skips the in-memory instance but still reads the cache.
        /// </summary>
        public static IPromise<AchievementsCatalogue> Get(bool isAdmin, bool forceReset = false, bool isInit = false)
        {
            if (Instance != null && InstanceIsAdmin == isAdmin && !forceReset) return Promise<AchievementsCatalogue>.Resolved(Instance);

            AchievementsCatalogue catalogue = new AchievementsCatalogue();
            
            CachedData cachedAchievementsKeys;
            DataCache.GetJSONArray(KEYS_CACHE_KEY, out cachedAchievementsKeys);

            // Each id in the key list has its own entry, named with the admin or regular key plus
            // an underscore and the id; a missing or invalid entry marks the catalogue stale, but
            // any entry found still makes it non-empty.
            if (cachedAchievementsKeys != null && cachedAchievementsKeys.Data != null && cachedAchievementsKeys.Data.AsArray != null)
            {
                JSONArray achievementsKeys = cachedAchievementsKeys.Data.AsArray;
                
                for (int i = 0; i < achievementsKeys.Count; i++)
                {
                    string id = achievementsKeys[i];
                    string cacheKey = (!isAdmin ? CACHE_KEY : ADMIN_CACHE_KEY) + "_" + id;

                    CachedData cachedAchievement;
                    DataCache.GetOne<Achievement>(cacheKey, out cachedAchievement);
                    
                    if (cachedAchievement == null)
                    {
                        catalogue.IsOutDated = true;
                    }
                    else
                    {
                        if(!cachedAchievement.IsValid()) catalogue.IsOutDated = true;
                        
                        catalogue.Achievements[id] = cachedAchievement.Extract<Achievement>(id);
                        catalogue.IsEmpty = false;
                    }
                }
            }

            // Tries to get old cache format
            try
            {
                // Runs only when the per-id cache gave nothing: a whole catalogue stored under the
                // plain key is loaded and passed to Save, which stores the key list and each
                // achievement.
                if (catalogue.IsEmpty)
                {
                    CachedData cachedAchievements;
                    DataCache.GetOne<AchievementsCatalogue>(!isAdmin ? CACHE_KEY : ADMIN_CACHE_KEY, out cachedAchievements);
                    if (cachedAchievements != null && cachedAchievements.Data != null)
                    {
                        AchievementsCatalogue achievementsCatalogue = cachedAchievements.Extract<AchievementsCatalogue>();

                        if (achievementsCatalogue != null)
                        {
                            catalogue = achievementsCatalogue;
                            catalogue.IsEmpty = false;
                            catalogue.Save(isAdmin);

                            // Set after Save so that a stale old entry still triggers the network
                            // fetch below.
                            catalogue.IsOutDated = !cachedAchievements.IsValid();
                        }
                    }
                }
            }
            catch
            {
                Debug.LogWarning("Could not load old achievement data format");
            }

            IPromise<AchievementsCatalogue> internetPromise = null;
            
            // The network result replaces Instance and is saved whenever it arrives, even after a
            // cached catalogue has already been returned, so later calls to Get see the new
            // object.
            if (catalogue.IsEmpty || catalogue.IsOutDated)
            {
                string url = !isAdmin ? "/achievements/get" : "/admin/achievements/get";
                
                internetPromise = DataLoader.GetOne<AchievementsCatalogue>(
                        url,
                        "achievements",
                        null,
                        null,
                        true,
                        null,
                        isAdmin,
                        false,
                        false,
                        true,
                        null,
                        3,
                        TIME_UNIT.Hours
                    )
                    .Then(internetCatalogue =>
                    {
                        Instance = internetCatalogue;
                        InstanceIsAdmin = isAdmin;
                        Instance.Save(isAdmin);

                        return Promise<AchievementsCatalogue>.Resolved(Instance);
                    });
            }

            // A cached catalogue is published at once; during init the code goes on to the local
            // file so it can be merged in with user data kept.
            if(!catalogue.IsEmpty)
            {
                Instance = catalogue;
                InstanceIsAdmin = isAdmin;
                
                // Do not wait internet on init
                if(!isInit) return Promise<AchievementsCatalogue>.Resolved(Instance);
            }

            // File read errors are logged and turned into null so the chain goes on.
            return StreamingAssets.GetObject(FILE_PATH)
                .Catch(error => {
                    Debug.Log(error);
                    
                    return Promise<JSONObject>.Resolved(null);
                })
                .Then(achievementCatalogueJSON =>
                {
                    // Wait local and internet fetch
                    if (achievementCatalogueJSON == null && catalogue.IsEmpty && internetPromise != null) return internetPromise;
                    
                    // keepUserData follows isInit, so during init the cached achievements are
                    // updated from the file instead of being cleared.
                    catalogue.Init(achievementCatalogueJSON, true, isInit);
                    
                    Instance = catalogue;
                    InstanceIsAdmin = isAdmin;
                    Instance.Save(isAdmin);
                    
                    return Promise<AchievementsCatalogue>.Resolved(Instance);
                    
                });
        }

        public override void Init(JSONObject json)
        {
            Init(json, true);
        }
        
        public void Init(JSONObject json, bool sortThresholds, bool keepUserData = false)
        {
            // Null input leaves both the entries and IsEmpty unchanged.
            if (json == null) return;
            
            // Clear catalogue
            if(!keepUserData) Achievements.Clear();
            
            // Init catalogue
            foreach (string achievementId in json.Keys)
            {
                if (json[achievementId] == null || json[achievementId].AsObject == null) continue;
                
                JSONObject achievementObject = json[achievementId].AsObject;
                // Writes the id into the source object, so the input JSON is changed.
                achievementObject["id"] = achievementId;
                
                Achievement achievement = new Achievement(achievementObject, achievementId, sortThresholds);

                // if achievement already exists, update definitions but keep user data
                if (Achievements.ContainsKey(achievementId))
                {
                    Achievements[achievementId].Update(achievement, keepUserData);
                }
                // Else if new, add achievement
                else
                {
                    Achievements[achievementId] = achievement;
                }
            }
            
            IsEmpty = false;
        }

        public void UpdateWithUserValues(JSONObject json)
        {
            if (json == null) return;
            
            foreach (string achievementId in json.Keys)
            {
                // Skips ids not in the catalogue and any value whose AsString is not null; the
                // rest are read with AsInt.
                if (!Achievements.ContainsKey(achievementId) || json[achievementId].AsString != null) continue;
                
                Achievements[achievementId].UpdateUserValueAndCheckReward(json[achievementId].AsInt, false);
            }
        }

        /// <summary>
        /// An unknown id is logged and ignored; the index is passed unchanged to the achievement.
        /// </summary>
        public void RegisterActionToken(string achievementId, string actionId, string actionToken, int thresholdIndex)
        {
            if (!Achievements.ContainsKey(achievementId))
            {
                Debug.Log("Achievement not found with id : " + achievementId);
                return;
            }
            
            Achievements[achievementId].RegisterActionToken(actionId, actionToken, thresholdIndex);
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();

            foreach (Achievement achievement in Achievements.Values)
            {
                json[achievement.Id] = achievement.ToJSON();
            }

            return json;
        }

        /// <summary>
        /// Writes the same data in two places: the cache entries that Get reads first, and
        /// FILE_PATH, which Get reads as its local fallback.
        /// </summary>
        public void Save(bool isAdmin = false)
        {
            JSONArray achievementsKeys = new JSONArray();
            
            foreach (string achievementId in Achievements.Keys)
            {
                achievementsKeys.Add(achievementId);
                Achievements[achievementId].Save(isAdmin);
            }
            
            DataCache.CacheJSONArray(KEYS_CACHE_KEY, achievementsKeys);
            
            // Save state to local file
            StreamingAssets.SaveObject(FILE_PATH, ToJSON());
        }
    }
}
