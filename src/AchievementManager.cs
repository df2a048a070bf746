/*
 * Wraps achievement calls in promise-returning methods for the game. Init loads the achievement
 * catalogue in the background, and isReady reports whether it has arrived. Each Send method posts
 * a value under a fixed key ("premium", "levels", "challenges" or "medals") and resolves with the
 * products of the returned reward. Level and medal sends also report to GameCenterManager first.
 * Medal sends and GetNbMedals store the latest medal count in lastSavedMedals, which
 * GetNbMedalsNoPromise returns without waiting.
 */
using System.Collections.Generic;
using JSON = AlreNor.Libs.JSON.JSONNode;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    private AchievementsCatalogue catalogue;
    private int lastSavedMedals;

    public void Init()
    {
        // catalogue stays null until this promise resolves, so isReady returns false until then.
        AchievementsController.GetAll().Then(c => catalogue = c);
    }

    public bool isReady()
    {
        return catalogue != null;
    }

    public RSG.IPromise<bool> SendPremiumAchievement()
    {
        return AchievementsController.SetUserValueAndClaim("premium", 1, true)
            .Then(reward => 
            {
                var prods = reward.Products;
                // A null or empty product list adds no quantities, and the promise still resolves
                // to true.
                if (prods != null && prods.Count > 0)
                    foreach (var prod in prods)
                    {
                        var product = prod;
                        // Each product's quantity goes up by one, and analytics and the shop UI
                        // refresh only after that product's increment resolves; the returned
                        // promise does not wait for these and yields true first.
                        prod.AddQuantity(1).Then(i =>
                        {
                            GameManager.Instance.analyticsManager.SendUnlock(product);
                            GameManager.Instance.shopManager.UpdateShopUI();
                        });
                    }
                return true;
            });
    }

    public RSG.IPromise<List<AlreNor.Services.MetaGame.Shop.ShopProduct>> SendLevelAchievement(int level, bool claimFromScratch = false)
    {
        Singleton<GameCenterManager>.Instance.SendLevelFinished(level);
        // claimFromScratch is passed through as the third argument.
        return AchievementsController.SetUserValueAndClaim("levels", level, claimFromScratch)
            .Then(reward => RSG.Promise<List<AlreNor.Services.MetaGame.Shop.ShopProduct>>.Resolved(reward.Products));
    }

    public RSG.IPromise<List<AlreNor.Services.MetaGame.Shop.ShopProduct>> SendChallengeAchievement(int level, bool claimFromScratch = false)
    {
        return AchievementsController.SetUserValueAndClaim("challenges", level, claimFromScratch)
            .Then(reward => RSG.Promise<List<AlreNor.Services.MetaGame.Shop.ShopProduct>>.Resolved(reward.Products));
    }

    public RSG.IPromise<List<AlreNor.Services.MetaGame.Shop.ShopProduct>> SendMedalsAchievement(int medals, bool claimFromScratch = false)
    {
        Singleton<GameCenterManager>.Instance.SendTotalMedals(medals);
        return AchievementsController.SetUserValueAndClaim("medals", medals, claimFromScratch)
            .Then(reward => 
            {
                // The cache changes only after a successful send, so a failed send keeps the
                // earlier count.
                lastSavedMedals = medals;
                return RSG.Promise<List<AlreNor.Services.MetaGame.Shop.ShopProduct>>.Resolved(reward.Products);
            });
    }

    public RSG.IPromise<int> GetNbMedals()
    {
        return AchievementsController.GetOne("medals")
            .Then(a =>
            {
                lastSavedMedals = a.UserValue;
                return RSG.Promise<int>.Resolved(a.UserValue);
            })
            .Catch(RSG.Promise<int>.Rejected);
    }

    public int GetNbMedalsNoPromise()
    {
        // Returns 0 until a medal send or GetNbMedals has resolved at least once.
        return lastSavedMedals;
    }
}
