/*
 * Admin operations on chest products: reads go through ChestSDK with its flag set to true, while
 * remove, update and create post to admin endpoints with the cache bypassed.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Shop;
using RSG;

namespace AlreNor.Services.MetaGame.Chest
{
    public static class ChestAdmin
    {
        public static IPromise<List<ChestProduct>> GetChests()
        {
            return ChestSDK.GetChests(true);
        }
        
        public static IPromise<ChestProduct> GetChest(string productId)
        {
            return ChestSDK.GetChest(productId, true);
        }
        
        /// <summary>
        /// Sends only the product id; the response is discarded, and the shop catalogue is resynced
        /// before the returned promise resolves.
        /// </summary>
        public static IPromise RemoveChest(ChestProduct chest)
        {
            JSONObject request = new JSONObject
            {
                {"product_id", chest.ProductId},
            };
            
            return DataLoader.GetOne<JSONObjectClass>("/admin/chest/remove", "chests", request, byPassCache:true, timeUnit:TIME_UNIT.Hours).Then(result =>
            {
                return ShopSDK.SyncCatalogue(true).Then(catalog =>
                {
                    return Promise.Resolved();
                });
            });
        }
        
        /// <summary>
        /// Unlike create and remove, update does not resync the shop catalogue afterwards.
        /// </summary>
        public static IPromise<ChestProduct> UpdateChest(JSONObject chestObject, FormFile file)
        {
            return DataLoader.GetOne<ChestProduct>("/admin/chest/update", "product", chestObject, byPassCache:true, timeUnit:TIME_UNIT.Hours, file:file);
        }

        /// <summary>
        /// The created chest is passed on only after the shop catalogue resync finishes, and a
        /// failed resync rejects the whole call.
        /// </summary>
        public static IPromise<ChestProduct> CreateChest(JSONObject chestObject, FormFile file)
        {
            return DataLoader.GetOne<ChestProduct>("/admin/chest/create", "chest", chestObject, byPassCache:true, timeUnit:TIME_UNIT.Hours, file:file).Then(chest =>
            {
                return ShopSDK.SyncCatalogue(true).Then(catalog =>
                {
                    return chest;
                });
            });
        }
    }
}
