using AlreNor.Libs.JSON;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.DailyReward
{
    public class DailyRewardAdmin
    {
        public static IPromise<DailyRewards.Model.DailyReward> Get(bool forceReset = false)
        {
            return DevTools.DataLoader.GetOne<DailyRewards.Model.DailyReward>(url: "/admin/daily_reward/get",
                objectName: "daily_reward",
                jsonToTreat: null,
                sectionName: "DAILY_REWARD_ADMIN",
                forceLocal: true,
                replaceAttributList: null,
                saveBackup: true,
                saveCacheOnly: false,
                autoSave: forceReset,
                autoLoad: true,
                loadingConfig: null,
                lifeTime: 3,
                unityLifeTime: DevTools.Cache.TIME_UNIT.Hours,
                environment: default);
        }
        
        public static IPromise<DailyRewards.Model.DailyReward> Update(JSONObject dailyRewardsJson)
        {
            return DevTools.DataLoader.GetOne<JSONObjectClass>(url: "/admin/application/module/update",
                objectName: null,
                jsonToTreat: dailyRewardsJson,
                replaceAttributList: null,
                forceLocal: true,
                sectionName: null,
                saveBackup: true,
                saveCacheOnly: false,
                autoSave: false,
                autoLoad: true,
                loadingConfig: null,
                lifeTime: 3,
                unityLifeTime: DevTools.Cache.TIME_UNIT.Hours,
                environment: default)
                .Then(dailyRewards =>
                {
                    return Get(true);
                });
        }
    }
}
