/*
 * Wraps the chest server endpoints as promise-returning calls. Catalog reads go through ChestSDK,
 * and each action on one owned chest names it by product id and ownership id in a JSON body sent
 * through DataLoader. GetMine and the list-returning actions pass the same CACHE_KEY, and ClaimOne
 * removes that key from DataCache once a claim succeeds. Buy checks the local wallet before any
 * request and charges it only after the server accepts the purchase.
 */
namespace AlreNor.Services.MetaGame.Chest
{
	using System.Collections.Generic;
  using RSG;
  using AlreNor.Services.MetaGame.Shop;
  using AlreNor.Services.DevTools;
  using AlreNor.Libs.JSON;
  using AlreNor.Services.GamingCloud;
  using AlreNor.Services.MetaGame.Money;
	using AlreNor.Tools.Extensions;

  public static class ChestController
  {
    /// <summary>
    /// Key passed to DataLoader by GetMine, ActivateOne, AccelerateOne, Buy and ClaimOne, and
    /// removed from DataCache by ClaimOne after a claim.
    /// </summary>
    private static string CACHE_KEY = "MY_CHESTS";

    public static IPromise<List<ChestProduct>> GetChests()
    {
      return ChestSDK.GetChests();
    }

    public static IPromise<ChestProduct> GetChest(string productId)
    {
      return ChestSDK.GetChest(productId);
    }

    public static IPromise<List<UserChest>> GetMine()
    {
      return DataLoader.GetList<UserChest>("/chest/get/mine", "chests", null, CACHE_KEY, true, null, false, false, false, true, null, 3, DevTools.Cache.TIME_UNIT.Hours, null);
    }

    public static IPromise<List<UserChest>> ActivateOne(UserChest chest)
    {
      JSONObject data = new JSONObject();
			data.Add("product_id", chest.ProductId);
			data.Add("user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId);
      return DataLoader.GetList<UserChest>("/chest/activate", "chests", data, CACHE_KEY, false, null, false, false, false);
    }

    public static IPromise<UserChest> ClaimOne(UserChest chest)
    {
			JSONObject data = new JSONObject();
			data.Add("product_id", chest.ProductId);
			data.Add("user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId);
      // After a successful claim the entry under CACHE_KEY is removed from DataCache, and the
      // claimed chest is passed on unchanged.
      return DataLoader.GetOne<UserChest>("/chest/claim", "chest", data, CACHE_KEY, false, null, false, false, false)
        .Then(claimed => { DevTools.Cache.DataCache.RemoveOne(CACHE_KEY); return claimed; });
    }

    public static IPromise<UserChest> OpenOne(UserChest chest)
    {
			JSONObject data = new JSONObject();
			data.Add("product_id", chest.ProductId);
			data.Add("user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId);
			// Unlike the other owned-chest actions, this passes no cache key and reads a single
			// chest under "chest".
			return DataLoader.GetOne<UserChest>("/chest/open", "chest", data);
    }

    public static IPromise<UserChest> ClaimFreeOne()
    {
      return DataLoader.GetOne<UserChest>("/chest/claim/free", "chests");
    }

    public static IPromise<List<UserChest>> AccelerateOne(UserChest chest, string actionToken)
    {
      JSONObject data = new JSONObject();
			data.Add("product_id", chest.ProductId);
			data.Add("user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId);
			data.Add("action_token", actionToken);
			// Uses the same endpoint as OpenOne, but adds the action_token and reads the reply as
			// a list under "chests".
			return DataLoader.GetList<UserChest>("/chest/open", "chests", data, CACHE_KEY, false, null, false, false, false);
    }

		public static IPromise<List<UserChest>> Buy(ChestProduct chest, CURRENCY currency, int quantity)
    {
			JSONObject data = new JSONObject();
			data.Add("product_id", chest.ProductId);
			data.Add("currency", currency.ToString().ToLower());
			data.Add("quantity", quantity);
			// Example: a price of 50 in the chosen currency and a quantity of 3 give a cost of
			// 150. A wallet holding 120 makes the promise reject before any request is sent.
			int cost = chest.GetPrice(currency) * quantity;
			if (Account.GetMyLocalProfile().GetWallet(currency).Amount < cost)
			{
				return Promise<List<UserChest>>.Rejected(new System.Exception("You don't have enough " + currency));
			}
			// MoneyController.Pay runs only after the server call resolves, so a failed request
			// leaves the local wallet untouched.
			return DataLoader.GetList<UserChest>("/chest/buy", "chests", data, CACHE_KEY, false)
				.Then(chests => { MoneyController.Pay(currency, cost, TransactionSource.NONE); return chests; });
    }
  }
}
