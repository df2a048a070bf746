/*
 * The public calls of the achievements: the catalogue, one achievement, setting the user's value and
 * claiming the prizes of the reached thresholds. Each change is sent to the server (/achievements/set,
 * /achievements/claim), whose answer replaces the local achievement; when the server cannot be reached
 * the same rules run on the cached catalogue. A claim gives the prizes (the shop catalogue's products) to
 * the user and returns those it gave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements
{
    public static class AchievementsController
    {
        public static IPromise<AchievementsCatalogue> GetAll()
        {
            return AchievementsSDK.GetAll(false);
        }

        public static IPromise<Achievement> GetOne(string id)
        {
            return GetAll().Then(catalogue => catalogue.Achievements.ContainsKey(id)
                ? Promise<Achievement>.Resolved(catalogue.Achievements[id])
                : Promise<Achievement>.Rejected(new Exception("Achievement not found: " + id)));
        }

        /// <summary>
        /// Sets the user's value; resolves true when a threshold of the achievement can be claimed.
        /// </summary>
        public static IPromise<bool> SetUserValue(string id, int value)
        {
            return SetUserValue(id, value, false);
        }

        /// <summary>
        /// Sets the user's value and claims; claimFromScratch also claims the thresholds passed before.
        /// </summary>
        public static IPromise<AchievementReward> SetUserValueAndClaim(string id, int value, bool claimFromScratch)
        {
            return SetUserValue(id, value, claimFromScratch).Then(claimable => Claim(id, claimFromScratch));
        }

        /// <summary>
        /// Claims every claimable threshold of the achievement.
        /// </summary>
        public static IPromise<AchievementReward> ClaimReward(string id)
        {
            return Claim(id, true);
        }

        private static IPromise<bool> SetUserValue(string id, int value, bool fromScratch)
        {
            return Send("/achievements/set", new JSONObject { { "achievement_id", id }, { "value", value } })
                .Then(data => GetOne(id).Then(achievement =>
                {
                    bool claimable = data != null ? Apply(achievement, data).Thresholds.Exists(t => t.IsComplete)
                        : achievement.UpdateUserValueAndCheckReward(value, fromScratch);
                    achievement.Save();
                    return claimable;
                }));
        }

        private static IPromise<AchievementReward> Claim(string id, bool fromScratch)
        {
            return Send("/achievements/claim", new JSONObject { { "achievement_id", id }, { "claim_from_scratch", fromScratch } })
                .Then(data => GetOne(id).Then(achievement =>
                {
                    if (data != null) Apply(achievement, data);
                    IPromise<List<ShopProduct>> given = data != null
                        ? ShopController.UpdateProducts(data["products"].AsArray.ConvertIntoList<ShopProduct>()) : ClaimLocally(achievement, fromScratch);
                    return given.Then(products =>
                    {
                        achievement.Save();
                        SelfUser user = data != null ? data["profile"].AsObject.ConvertInto<SelfUser>() : Account.GetMyLocalProfile();
                        return new AchievementReward(products, user);
                    });
                }));
        }

        /// <summary>
        /// Clears the tokens of the claimable thresholds passed by the last update (all of them fromScratch) and gives their
        /// prizes; only the products whose quantity grew are returned.
        /// </summary>
        private static IPromise<List<ShopProduct>> ClaimLocally(Achievement achievement, bool fromScratch)
        {
            List<AchievementThreshold> claimed = achievement.Thresholds.FindAll(t => t.IsComplete && (fromScratch || t.ThresholdValue > achievement.PreviousUserValue));
            claimed.ForEach(t => t.ClearActionToken());
            return ShopController.GetCatalogue()
                .Then(catalogue => Promise<ShopProduct>.All(claimed.Where(t => t.Prize != null).Select(t => catalogue.AddProductQuantity(t.Prize, true, false, true))))
                .Then(products => products.Where(p => p != null).ToList());
        }

        /// <summary>
        /// Takes the server's copy of the achievement (user value and tokens included).
        /// </summary>
        private static Achievement Apply(Achievement achievement, JSONObject data)
        {
            achievement.Update(new Achievement(data["achievement"].AsObject, achievement.Id, true), false);
            return achievement;
        }

        private static IPromise<JSONObject> Send(string route, JSONObject body)
        {
            return RequestHandler.Post(route, body).Then(response => response.Data).Catch(error => Promise<JSONObject>.Resolved(null));
        }
    }
}
