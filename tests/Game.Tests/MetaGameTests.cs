/*
 * The meta-game against the game server stand-in: money (S15), the shop and its admin (S16) with the asset
 * bundle it adds (S28), achievements (S17), daily rewards (S18), chests (S19), ranks (S20) and the Facebook
 * friends import (S21), and the rules they rest on (the local catalogue and achievements when the server is
 * away, claims that give nothing).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Chest;
using AlreNor.Services.MetaGame.DailyReward;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Services.MetaGame.Ranking;
using AlreNor.Services.MetaGame.Shop;
using Application = UnityEngine.Application;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test runs the meta-game controllers against the server that ServerTest provides and
    /// checks both the local objects and what the server reports.
    /// </summary>
    public class MetaGameTests : ServerTest
    {
        /// <summary>
        /// The SDK init must succeed; every test except the offline one calls it before using the
        /// controllers.
        /// </summary>
        static void Start() => Assert.True(Await(SDK.Init(true, false)));

        /// <summary>
        /// Reads the coin balance from a profile reloaded from the server, not from the local
        /// wallet.
        /// </summary>
        static int ServerCoins() => Await(Account.GetProfile(true)).GetWallet(CURRENCY.COINS).Amount;

        /// <summary>Earns coins and waits until the server has them too (its transaction is sent in the background).</summary>
        static void Earn(int coins)
        {
            Await(MoneyController.Earn(CURRENCY.COINS, coins));
            // The wait compares the server total with the amount just earned, so it fits only a
            // wallet that was empty before; each call here is made when that holds (the second
            // Earn in the chest test comes after 100 coins were spent).
            RunUntil(() => ServerCoins() == coins);
        }

        [Fact]
        public void MoneyEarnThenPayAndPayingMoreThanTheBalanceFails()
        {
            Start();
            Earn(100);
            // Pay returns the wallet after paying: 100 - 30 = 70.
            Assert.Equal(70, Await(MoneyController.Pay(CURRENCY.COINS, 30)).Amount);
            // 71 is more than the 70 left; the failed payment leaves the balance at 70 on the
            // server and locally, as the next lines check.
            Assert.ThrowsAny<Exception>(() => Await(MoneyController.Pay(CURRENCY.COINS, 71)));
            RunUntil(() => ServerCoins() == 70);
            Assert.Equal(70, Await(MoneyController.GetWallet(CURRENCY.COINS)).Amount);
            // A payment transaction carries a negative amount, and its date is read from a Unix
            // timestamp.
            Transaction paid = new Transaction(JSONNode.Parse("{\"coins\": 70, \"coins_transaction\": {\"amount\": -30, \"date\": 1700000000}}").AsObject);
            Assert.Equal((-30, 2023), (paid.Amount, paid.Date.Year));
        }

        [Fact]
        public void BuyABoosterWithCoinsAndActivateIt()
        {
            Start();
            Earn(100);
            ShopProduct shield = Await(ShopController.GetCategory("boosters")).Products["shield"];
            // Buy returns the same product object, updated in place: 2 shields for 100 coins, 50
            // each, empty the wallet.
            Assert.Same(shield, Await(ShopController.Buy(shield, CURRENCY.COINS, 2)));
            Assert.Equal(2, shield.Quantity);
            Assert.Equal(0, Await(MoneyController.GetWallet(CURRENCY.COINS)).Amount);
            // A further shield with an empty wallet fails.
            Assert.ThrowsAny<Exception>(() => Await(ShopController.Buy(shield, CURRENCY.COINS)));
            Assert.True(Await(ShopController.ActivateProduct(shield)).Activated);

            // GetCatalogue(true) reloads from the server, which agrees on the quantity and the
            // activation.
            ShopProduct onServer = Await(ShopController.GetCatalogue(true)).Catalogue["boosters"].Products["shield"];
            Assert.Equal((2, true), (onServer.Quantity, onServer.Activated));
            // Update(null) on the cached catalogue reports that nothing changed.
            Assert.False(Await(ShopController.GetCatalogue()).Update(null));
        }

        [Fact]
        public void PassingAThresholdGivesItsSkinOnce()
        {
            Start();
            // A value of 4 is below the first levels threshold, so SetUserValue returns false.
            Assert.False(Await(AchievementsController.SetUserValue("levels", 4)));
            // A value of 7 passes the threshold of 5; the claim gives only the ninja skin, the
            // same object the shop category holds, now owned.
            AchievementReward reward = Await(AchievementsController.SetUserValueAndClaim("levels", 7, false));
            ShopProduct ninja = Assert.Single(reward.Products);
            Assert.Same(Await(ShopController.GetCategory("skins")).Products["ninja"], ninja);
            Assert.True(ninja.IsOwned);
            Achievement levels = Await(AchievementsController.GetOne("levels"));
            // With 7 reached, the next threshold is 15.
            Assert.Equal((7, 15), (levels.UserValue, levels.GetNextThreshold().ThresholdValue));
            // Claiming the same achievement again gives no products.
            Assert.Empty(Await(AchievementsController.ClaimReward("levels")).Products);
            // GetAll(true) returns a different object from the controller's GetAll.
            Assert.NotSame(Await(AchievementsController.GetAll()), Await(AchievementsSDK.GetAll(true)));
        }

        [Fact]
        public void WithoutTheServerTheLocalCatalogueAndAchievementsServe()
        {
            // With the server gone, the catalogue and achievements below come from local data.
            Server.Dispose();
            ShopCategory skins = Await(ShopController.GetCatalogue(true)).Catalogue["skins"];
            // The local catalogue lists 16 skins, and basic is owned and activated.
            Assert.Equal(16, skins.Products.Count);
            Assert.True(skins.Products["basic"].IsOwned && skins.Products["basic"].Activated);

            // For challenges, 2 passes no threshold while 6 does.
            Assert.False(Await(AchievementsController.SetUserValue("challenges", 2)));
            Assert.True(Await(AchievementsController.SetUserValue("challenges", 6)));
            // With false as the last argument this claim gives no products; the same call with
            // true gives the two skins of the passed threshold.
            Assert.Empty(Await(AchievementsController.SetUserValueAndClaim("challenges", 6, false)).Products);
            List<ShopProduct> given = Await(AchievementsController.SetUserValueAndClaim("challenges", 6, true)).Products;
            Assert.Equal(new[] { "cowboy", "pirate" }, given.Select(p => p.ProductId).OrderBy(id => id));
            ShopProduct pirate = skins.Products["pirate"];
            // The products given are the catalogue's own objects, not copies.
            Assert.Contains(pirate, given);
            Assert.Null(pirate.GetAsset("model")); // the local catalogue lists no assets
            // A second claim gives nothing.
            Assert.Empty(Await(AchievementsController.ClaimReward("challenges")).Products);
            // Activating pirate leaves basic no longer activated.
            Assert.True(Await(ShopController.ActivateProduct(pirate)).Activated);
            Assert.False(skins.Products["basic"].Activated);
        }

        [Fact]
        public void AnAssetBundleTheShopAdminAddsLoadsFromItsLocalCopy()
        {
            // Creating a member opens the member session that the shop admin call needs.
            Await(MemberController.Create("ann@studio.test", "secret", "Ann", "Lee"));
            Start();
            ShopProduct ninja = Await(ShopController.GetCategory("skins")).Products["ninja"];
            string file = Path.Combine(Application.persistentDataPath, "ninja.assetbundle");
            // The bundle file holds just three bytes written by the test.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            // Once AddAsset has uploaded it, the written file is gone and a copy sits under
            // StreamingAssets/medias, in the folder and file name that GetAssetBundleInfos derives
            // from the asset's URL.
            ShopProductAsset model = Await(ShopAdmin.AddAsset(ninja, "model", "assetbundle", new FormFile(file))).GetAsset("model");
            Tuple<string, string> local = Media.GetAssetBundleInfos(model.URLAssetBundle);
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(Path.Combine(Application.streamingAssetsPath, "medias", local.Item1, local.Item2 + ".assetbundle")));
            // With the server gone, GetAssetBundle still resolves from the local copy.
            Server.Dispose();
            Assert.NotNull(Await(model.GetAssetBundle()));
        }

        [Fact]
        public void DailyRewardCheckInListAndClaim()
        {
            Start();
            // A fresh profile gets seven days: the first claimable and the rest unavailable.
            List<DailyRewardProduct> days = Await(DailyRewardController.Get());
            Assert.Equal(7, days.Count);
            Assert.Equal(DailyRewardProduct.STATE.CLAIMABLE, days[0].State);
            Assert.All(days.Skip(1), day => Assert.Equal(DailyRewardProduct.STATE.UNAVAILABLE, day.State));

            // Day one gives one shield, and a reload from the server shows that day as claimed.
            ShopProduct prize = Await(DailyRewardController.Claim(days[0]));
            Assert.Equal(("shield", 1), (prize.ProductId, prize.Quantity));
            Assert.Equal(DailyRewardProduct.STATE.CLAIMED, Await(DailyRewardController.Get(true))[0].State);
            DataCache.RemoveOne("DAILY_REWARD_CHECK_IN"); // as on a new install of a profile that checked in today
            // ClaimAll returns null when the check-in has to be redone and nothing is open.
            Assert.Null(Await(DailyRewardController.ClaimAll()));

            // Each day that passes opens the next day, which is claimed in turn until all seven
            // are taken.
            for (int day = 1; day < days.Count; day++)
            {
                Server.PassDays(1);
                Await(DailyRewardController.Claim(Await(DailyRewardController.Get())[day]));
            }
            Server.PassDays(2); // the last day claimed, then a day missed: the next cycle starts
            // GetActive then offers day one's shield again.
            Assert.Equal("shield", Await(DailyRewardController.GetActive()).Product.ProductId);
        }

        [Fact]
        public void AMissedDayIsRestoredForCoinsThenClaimAllGivesEveryOpenDay()
        {
            Start();
            // The first Get checks in; with no missed day, Restore fails.
            Await(DailyRewardController.Get());
            Assert.ThrowsAny<Exception>(() => Await(DailyRewardController.Restore(CURRENCY.COINS)));
            // Two days later, day one is still claimable and day two is missed.
            Server.PassDays(2);
            List<DailyRewardProduct> days = Await(DailyRewardController.Get());
            Assert.Equal((DailyRewardProduct.STATE.CLAIMABLE, DailyRewardProduct.STATE.MISSED), (days[0].State, days[1].State));
            Assert.True(DailyRewardController.ShouldRestore());
            Earn(100);
            // The restore costs the 100 coins, leaving 0 on the server, and ShouldRestore turns
            // false.
            Assert.NotNull(Await(DailyRewardController.Restore(CURRENCY.COINS)));
            Assert.Equal((false, 0), (DailyRewardController.ShouldRestore(), ServerCoins()));

            // ClaimAll returns null yet claims both open days: both show as claimed and the
            // boosters hold one magnet and one shield.
            Assert.Null(Await(DailyRewardController.ClaimAll()));
            Assert.False(DailyRewardController.ShouldClaim());
            Assert.All(Await(DailyRewardController.Get(true)).Take(2), day => Assert.Equal(DailyRewardProduct.STATE.CLAIMED, day.State));
            Assert.Equal(new[] { ("magnet", 1), ("shield", 1) },
                Await(ShopController.GetMineCategory("boosters")).Select(p => (p.ProductId, p.Quantity)).OrderBy(p => p.ProductId));
        }

        [Fact]
        public void ResetAfterAMissedDayStartsTheStrikeAgain()
        {
            Start();
            Await(DailyRewardController.Get());
            // Reset fails while no day has been missed.
            Assert.ThrowsAny<Exception>(() => Await(DailyRewardController.Reset()));
            // Three days later, Get records the missed days, and Reset gives day one's shield, the
            // catalogue's own object, with the cycle back at its start.
            Server.PassDays(3);
            Await(DailyRewardController.Get());
            DailyRewardResetResponse reset = Await(DailyRewardController.Reset());
            Assert.Same(Await(ShopController.GetCategory("boosters")).Products["shield"], reset.Products[0]);
            Assert.False(DailyRewardController.ShouldRestore());
            List<DailyRewardProduct> days = Await(DailyRewardController.Get(true));
            Assert.Equal(DailyRewardProduct.STATE.CLAIMABLE, days[0].State);
            Assert.All(days.Skip(1), day => Assert.Equal(DailyRewardProduct.STATE.UNAVAILABLE, day.State));
        }

        [Fact]
        public void DailyRewardAdminChangesTheRewardsAndRestorePrices()
        {
            // The admin calls need the member session this creates.
            Await(MemberController.Create("ann@studio.test", "secret", "Ann", "Lee"));
            Start();
            var config = Await(DailyRewardAdmin.Get());
            // The defaults are 7 rewards and a coin restore price of 100.
            Assert.Equal((7, 100f), (config.Rewards.Count, config.GetSingleRestorePrice(CURRENCY.COINS).Price));
            // The config is copied through its JSON text so that it can be edited as JSON; Update
            // returns the changed config.
            JSONObject json = JSONNode.Parse(config.ToJSON().ToString()).AsObject;
            json["rewards"][0]["product_id"] = "magnet";
            json["restore_price"]["coins"]["price"] = 50;
            config = Await(DailyRewardAdmin.Update(json));
            Assert.Equal(("magnet", 50f), (config.Rewards[0].ProductId, config.GetSingleRestorePrice(CURRENCY.COINS).Price));
            // Day one for the player now gives a magnet.
            Assert.Equal("magnet", Await(DailyRewardController.Get())[0].Product.ProductId);
        }

        [Fact]
        public void BuyActivateAndOpenAChest()
        {
            Start();
            Earn(100);
            // The wood chest costs 100 coins, the whole wallet.
            ChestProduct wood = Await(ChestController.GetChest("wood_chest"));
            UserChest bought = Assert.Single(Await(ChestController.Buy(wood, CURRENCY.COINS, 1)));
            // The free chest joins the bought one, so the player has two chests.
            UserChest free = Await(ChestController.ClaimFreeOne());
            Assert.Equal(2, Await(ShopController.GetMineCategory("chests")).Count);

            // ActivateOne returns the player's chests, and the activated one is picked by
            // IsActivated.
            UserChest activated = Await(ChestController.ActivateOne(bought)).Single(c => c.IsActivated);
            // An activated chest whose timer has not run out can be neither opened nor claimed.
            Assert.ThrowsAny<Exception>(() => Await(ChestController.OpenOne(activated)));
            Assert.ThrowsAny<Exception>(() => Await(ChestController.ClaimOne(activated)));
            // Accelerating with an ad token returns a single element, and the boosters then total
            // 2.
            Assert.Single(Await(ChestController.AccelerateOne(activated, "ad-token")));
            Assert.Equal(2, Await(ShopController.GetMineCategory("boosters")).Sum(p => p.Quantity));
            // The free chest is activated and accelerated the same way.
            Await(ChestController.AccelerateOne(Await(ChestController.ActivateOne(free)).Single(c => c.IsActivated), "ad-token"));
            Assert.Empty(Await(ShopController.GetMineCategory("chests"))); // opened chests take no slot

            Earn(500);
            Assert.ThrowsAny<Exception>(() => Await(ChestController.Buy(wood, CURRENCY.COINS, 5))); // more chests than slots
            // The failed purchase takes no coins; two chests then cost 200, leaving 300.
            Assert.Equal(500, Await(MoneyController.GetWallet(CURRENCY.COINS)).Amount);
            Assert.Equal(2, Await(ChestController.Buy(wood, CURRENCY.COINS, 2)).Count);
            Assert.Equal(300, Await(MoneyController.GetWallet(CURRENCY.COINS)).Amount);
        }

        [Fact]
        public void ChestAdminCreatesUpdatesAndRemovesAChest()
        {
            Await(MemberController.Create("ann@studio.test", "secret", "Ann", "Lee"));
            Start();
            // The new chest has an activation time of 30 and no icon.
            JSONObject iron = new JSONObject { { "product_id", "iron_chest" }, { "name", "Iron chest" }, { "activationTime", 30 } };
            ChestProduct created = Await(ChestAdmin.CreateChest(iron, null));
            Assert.Equal(("iron_chest", 30), (created.ProductId, created.ActivationTime));
            Assert.Equal("Iron chest", Await(ChestAdmin.GetChest("iron_chest")).Name);

            string icon = Path.Combine(Application.persistentDataPath, "iron.png");
            File.WriteAllBytes(icon, new byte[] { 1, 2, 3 });
            // An update that carries only a name keeps the activation time, and the uploaded icon
            // gets a URL under the server's /media/.
            ChestProduct updated = Await(ChestAdmin.UpdateChest(new JSONObject { { "product_id", "iron_chest" }, { "name", "Iron" } }, new FormFile(icon)));
            Assert.Equal(("Iron", 30), (updated.Name, updated.ActivationTime));
            Assert.StartsWith(Server.Url + "/media/", updated.IconURL);

            Await(ChestAdmin.RemoveChest(updated));
            // After the removal only the two original chests remain.
            Assert.Equal(new[] { "gold_chest", "wood_chest" }, Await(ChestAdmin.GetChests()).Select(c => c.ProductId).OrderBy(id => id));
            // With wood_chest's activation time at 0, a free chest can be claimed right after
            // activation, and the claimed chest leaves GetMine empty.
            Await(ChestAdmin.UpdateChest(new JSONObject { { "product_id", "wood_chest" }, { "activationTime", 0 } }, null));
            Await(ChestController.ClaimOne(Await(ChestController.ActivateOne(Await(ChestController.ClaimFreeOne()))).Single()));
            Assert.Empty(Await(ChestController.GetMine()));
        }

        [Fact]
        public void FacebookImportRejectsWhileLoggedOutAndImportedIdsBecomeFriends()
        {
            Start();
            // While logged out of Facebook the import fails, with an error that names the
            // /me/friends request.
            Assert.Contains("/me/friends", Assert.ThrowsAny<Exception>(() => Await(Friendship.ImportAllFacebookFriends(true))).Message);
            // An empty array returns the shared success response object.
            Assert.Same(APIResponse.SuccessResponse, Await(Friendship.AddFacebookFriends(new JSONArray(), true)));
            // Adding one id reports one added, and the profile's friend count becomes 1.
            Assert.Equal(1, Await(Friendship.AddFacebookFriend("fb_alice", false)).Data["added"].AsInt);
            Assert.Equal(1, Await(Account.GetProfile(true)).NbFriends);
        }

        [Fact]
        public void SendScoresAndReadTheGlobalRanksInOrder()
        {
            Start();
            // Another device's score of 120 is posted to the server directly over HTTP, outside
            // the SDK.
            using (HttpClient http = new HttpClient())
                http.PostAsync(Server.Url + "/ranking/send/score", new FormUrlEncodedContent(new Dictionary<string, string>
                    { ["device_id"] = "other-player", ["score"] = "120", ["rank_id"] = "levels" })).Result.EnsureSuccessStatusCode();
            // This player sends 80 and then 50; only the best, 80, is listed, so the board has two
            // rows.
            Await(Ranks.Send(80, "levels"));
            Await(Ranks.Send(50, "levels"));

            RankResponse ranks = Await(Ranks.GetGlobalRanks("levels"));
            Assert.Equal(new[] { 120, 80 }, ranks.Ranks.Select(r => r.BestScore));
            Assert.Equal(new[] { 1, 2 }, ranks.Ranks.Select(r => r.Rank));
            // MyRank is this session's user, in second place.
            Assert.Equal((Session.Instance.Id, 2), (ranks.MyRank.Id, ranks.MyRank.Rank));
            // With "1" as the extra argument only the row with 80 comes back.
            Assert.Equal(new[] { 80 }, Await(Ranks.GetGlobalRanks("levels", "1")).Ranks.Select(r => r.BestScore));
        }
    }
}
