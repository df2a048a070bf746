/*
 * Reads the chest catalog from the "chests" shop category through ShopSDK and forwards the admin
 * flag.
 */
namespace AlreNor.Services.MetaGame.Chest
{
  using System.Collections.Generic;
  using RSG;
  using System.Linq;
  using AlreNor.Services.MetaGame.Shop;
  using AlreNor.Services.DevTools;
  using AlreNor.Libs.JSON;
  using AlreNor.Services.GamingCloud;
  using AlreNor.Tools.Extensions;

  internal class ChestSDK
  {
    internal static IPromise<List<ChestProduct>> GetChests(bool isAdmin=false)
    {
      return ShopSDK.GetCategory("chests", isAdmin: isAdmin).Then<List<ChestProduct>>(category =>
      {
        // Keeps the category's order and casts each product to ChestProduct. A product of another
        // type causes an InvalidCastException inside the callback.
        return category.GetOrderedProducts().Select(e => (ChestProduct)e).ToList();
      });
    }

    internal static IPromise<ChestProduct> GetChest(string productId, bool isAdmin=false)
    {
			return ShopSDK.GetProduct<ChestProduct>("chests", productId, isAdmin);
    }
  }
}
