/*
 * Submits scores and fetches three kinds of leaderboard (mixed, global and friends) for a named
 * board. Every read goes through DataLoader.GetOne, a first page under a cache key that GetCacheKey
 * builds from the board id and kind (a later page is not cached). Before posting, Send deletes all
 * three of those keys for its board, so a read after a submission cannot be served from an entry
 * cached earlier. The public getters differ only in route and kind, and all of them go through
 * SubGetRanks.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using RSG;
using static AlreNor.Services.DevTools.Cache.DataCache;

namespace AlreNor.Services.MetaGame.Ranking {
    public static class Ranks {
        public static IPromise<APIResponse> Send(int score, string rankId = "default") {
            JSONObject body = new JSONObject {
                { "score", score }
            };
            // The timestamp is captured once, so the value sent in the body is exactly the one
            // passed with the score to Encryption.Encrypt to build scoreKey.
            double timestamp;
            body.Add("timestamp", timestamp = DataCache.GetTimeStamp());
            body.Add("scoreKey", Encryption.Encrypt(score, timestamp));
            body.Add("rank_id", rankId);

            // Only the keys for this rankId are dropped; cached boards for other ids stay in
            // place.
            DataCache.RemoveOne(GetCacheKey(rankId, RANKS_TYPE.FRIENDS));
            DataCache.RemoveOne(GetCacheKey(rankId, RANKS_TYPE.GLOBAL));
            DataCache.RemoveOne(GetCacheKey(rankId, RANKS_TYPE.MIXED));

            return RequestHandler.Post("/ranking/send/score",
                                       body,
                                       true);
        }

        /// <summary>
        /// Builds the key from rankId and kind alone: rankId "default" with GLOBAL gives
        /// "RANKS_default_global". It holds the first page only: a request with a startIndex is
        /// not cached.
        /// </summary>
        private static string GetCacheKey(string rankId, RANKS_TYPE type) {
            string cacheKey = $"RANKS_{rankId}_";
            switch (type) {
                case RANKS_TYPE.FRIENDS: {
                        cacheKey += "friends";
                        break;
                    }
                case RANKS_TYPE.GLOBAL: {
                        cacheKey += "global";
                        break;
                    }
                case RANKS_TYPE.MIXED: {
                        cacheKey += "mixed";
                        break;
                    }
            }
            return cacheKey;
        }

        public static IPromise<RankResponse> GetRanks(string rankId = "default", string startIndex = null) {
            return SubGetRanks(route: "/ranking/get",
                               type: RANKS_TYPE.MIXED,
                               rankId: rankId,
                               startIndex: startIndex);
        }

        public static IPromise<RankResponse> GetGlobalRanks(string rankId = "default", string startIndex = null) {
            return SubGetRanks(route: "/ranking/get/global",
                               type: RANKS_TYPE.GLOBAL,
                               rankId: rankId,
                               startIndex: startIndex);
        }

        public static IPromise<RankResponse> GetFriendsRanks(string rankId = "default", string startIndex = null) {
            return SubGetRanks(route: "/ranking/get/friends",
                               type: RANKS_TYPE.FRIENDS,
                               rankId: rankId,
                               startIndex: startIndex);
        }
        private static IPromise<RankResponse> SubGetRanks(string route, RANKS_TYPE type, string rankId = "default", string startIndex = null) {
            JSONObject filters = new JSONObject {
                { "rank_id", rankId }
            };

            // startIndex is added to the filters only when it is supplied, so a request without it
            // carries just rank_id.
            if (startIndex != null) {
                filters.Add("startIndex", startIndex);
            }

            // The cache key passed here is the same one Send clears, which is what ties a score
            // submission to fresh reads; a later page gets none.
            return DataLoader.GetOne<RankResponse>(route,
                                                    null,
                                                    filters,
                                                    startIndex == null ? GetCacheKey(rankId, type) : null,
                                                    true,
                                                    null,
                                                    false,
                                                    false,
                                                    false,
                                                    true,
                                                    null,
                                                    3,
                                                    TIME_UNIT.Hours);
        }
    }
}
