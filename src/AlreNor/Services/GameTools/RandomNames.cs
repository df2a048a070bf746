/*
 * Keeps a pool of bot names fetched from a server endpoint through DataLoader with caching, and
 * hands them out without repeats. FetchRandomUserNames fills availableNames, and GetRandomName
 * moves a random name from availableNames to usedNames. When the available list runs low, Init
 * puts the used names back and starts a new fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.GameTools {
    public static class RandomNames {
        private const string FILE_PATH = "bot_names.json";
        private const string CACHE_KEY = "BOT_NAMES";
        
        /// <summary>
        /// Request parameters built on the first fetch and reused by every later call, so later
        /// exclude, limit and cache-time arguments don't change the request.
        /// </summary>
        private static JSONObject appParameters;
        
        public static List<string> availableNames {private set; get; }
        public static List<string> usedNames {private  set; get; }

        
        public static void Init(
            int nbCacheTime = 8, TIME_UNIT timeUnit = TIME_UNIT.Hours, int nbNames = 50,
            List<string> exclude = null, List<string> prefixExclude = null) {
            
            if (availableNames == null) availableNames = new List<string>();
            if (usedNames == null) usedNames = new List<string>();
            
            // Recycling used names lets GetRandomName keep working while the new fetch is pending;
            // the fetch's promise is not awaited.
            foreach (var name in usedNames) {
                availableNames.Add(name);
            }
            usedNames.Clear();
            
            FetchRandomUserNames(nbCacheTime, timeUnit, nbNames, exclude, prefixExclude);
        }

        public static IPromise<List<string>> FetchRandomUserNames(int nbCacheTime = 8, TIME_UNIT timeUnit = TIME_UNIT.Hours, int nbNames = 50,
            List<string> exclude = null, List<string> prefixExclude = null, bool forceReset = false) {
            if (availableNames == null) availableNames = new List<string>();
            if (usedNames == null) usedNames = new List<string>();


            var excludeArray = GetJSONArrayExclude(exclude);
            var prefixExcludeArray = GetJSONArrayExclude(prefixExclude);

            var param = appParameters ?? new JSONObject {
                {"exclude", excludeArray},
                {"excludePrefix",prefixExcludeArray},
                {"limit", nbNames},
                {"nbCacheTime", nbCacheTime},
                {"timeUnit", (int)timeUnit},
            };

            appParameters = param;
            
            // Cache key, file path and cache duration are passed so DataLoader can serve stored
            // results; forceReset is forwarded unchanged.
            return DataLoader.GetJSONArray(
                uri:"/public/user/get/usernames", dataKey:"usernames", parameters:param, 
                
                cache_key:CACHE_KEY, returnAsync:true
                ,file_path:FILE_PATH, 
                forceReset : forceReset,
                nbCacheTime:param["nbCacheTime"].AsInt, 
                timeUnit: (TIME_UNIT)param["timeUnit"].AsInt)
            .Then(namesArray => {
                // A successful fetch replaces both lists: fetched names become available and used
                // names are forgotten.
                availableNames.Clear();
                usedNames.Clear();
                for (var i = 0; i < namesArray.Count; i++) {
                    availableNames.Add(namesArray[i].AsString);
                }

                return Promise<List<string>>.Resolved(availableNames);
            }).Catch(err => {
                // Errors are logged and passed on as a rejection, leaving the lists as they were.
                Debug.LogWarning("Fetching random names error: " + err);
                return Promise<List<string>>.Rejected(err);
            });
        }
        
        public static string GetRandomName() {
            if (availableNames == null) availableNames = new List<string>();
            // At one or zero names left Init runs, which refills synchronously only from
            // usedNames; fetched names arrive later.
            if (availableNames.Count <= 1) Init();
            
            // Throws when Init had nothing to recycle, e.g. when no fetch has resolved yet and no
            // names were used.
            if (availableNames.Count == 0) throw new Exception("RandomName: No available name.");
            var name = availableNames.GetRandomElement();
            // Moving the name to usedNames keeps it from being picked again until Init recycles
            // it.
            availableNames.Remove(name);
            usedNames.Add(name);
            return name;
        }
    
        /// <summary>
        /// A null or empty list becomes a one-element array holding "Bot"; otherwise each value is
        /// added as a JSON string.
        /// </summary>
        private static JSONArray GetJSONArrayExclude(List<string> list) {
            if (list == null) list = new List<string>();

            JSONArray jsonArray;
            if (list.Count > 0) {
                jsonArray = new JSONArray();
                foreach (var value in list) {
                    jsonArray.Add(new JSONString(value));
                }
            } else {
                jsonArray = new JSONArray(){"Bot"};
            }
            
            return jsonArray;
        }
    }
}
