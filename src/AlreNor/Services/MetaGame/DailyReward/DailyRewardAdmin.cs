/*
 * Admin-side fetch and update of the daily reward configuration through DevTools.DataLoader.
 * Update posts the edited JSON and then chains into Get with forceReset set, so its promise
 * resolves with the reloaded model rather than the update response.
 */
using AlreNor.Libs.JSON;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.DailyReward
{
    public class DailyRewardAdmin
    {
        /// <summary>
        /// forceReset is passed straight to the loader, and Update passes true here after a write.
        /// </summary>
        public static IPromise<DailyRewards.Model.DailyReward> Get(bool forceReset = false)
        {
            return DevTools.DataLoader.GetOne<DailyRewards.Model.DailyReward>(url: "/admin/daily_reward/get",
                strip: "daily_reward",
                body: null,
                cacheKey: "DAILY_REWARD_ADMIN",
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: forceReset,
                needSDKInitialized: true,
                fallback: null,
                lifetime: 3,
                timeUnit: DevTools.Cache.TIME_UNIT.Hours,
                file: default);
        }
        
        public static IPromise<DailyRewards.Model.DailyReward> Update(JSONObject dailyRewardsJson)
        {
            // The update response is read as a generic JSONObjectClass and then discarded by the
            // continuation below.
            return DevTools.DataLoader.GetOne<JSONObjectClass>(url: "/admin/application/module/update",
                strip: null,
                body: dailyRewardsJson,
                streamingAssetsName: null,
                byPassCache: true,
                cacheKey: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                fallback: null,
                lifetime: 3,
                timeUnit: DevTools.Cache.TIME_UNIT.Hours,
                file: default)
                .Then(dailyRewards =>
                {
                    // Returning a promise from Then flattens the chain, so callers of Update
                    // receive the re-fetched DailyReward.
                    return Get(true);
                });
        }
    }
}
