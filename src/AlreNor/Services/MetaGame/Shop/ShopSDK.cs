/*
 * Loads the shop catalogue through DataLoader, using admin or player routes and separate cache
 * keys, and fills in missing parts on demand. Category, level, tag and product lookups first check
 * the catalogue held locally and fetch from the server only what is incomplete or missing. They
 * merge fetched data with AddCategory or AddProduct, then answer from the catalogue entry.
 * GetCatalogue retries once with a forced reset when the result is incomplete, and GetCategories
 * calls it with allowIncomplete so the two cannot loop.
 */
using System.Collections.Generic;

using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;

using RSG;


namespace AlreNor.Services.MetaGame.Shop
{
    static class ShopSDK
    {

        /// <summary>
        /// Merges the bundled shop_catalogue.json over the fetched catalogue with Update's second
        /// argument set to true, then saves the result for this admin mode.
        /// </summary>
        public static IPromise<ShopCatalogue> Init(bool isAdmin)
        {
            IPromise<ShopCatalogue> getCatalogue = GetCatalogue(isAdmin);
            return getCatalogue.Then(shopCatalogue => StreamingAssets.GetObject("shop_catalogue.json")
            .Then(streamingAssetsCatalogueArray =>
            {
                // Fix automatic : deep cloning fix
                ShopCatalogue streamingAssetsCatalogue = streamingAssetsCatalogueArray.ConvertInto<ShopCatalogue>();
                shopCatalogue.Update( streamingAssetsCatalogue, true);
                shopCatalogue.Save(isAdmin);
                return shopCatalogue;
            }));
        }

        public static IPromise<ShopCatalogue> SyncCatalogue(bool isAdmin)
        {
            return GetCatalogue(isAdmin, true);
        }

        public static IPromise<ShopCatalogue> GetCatalogue(bool isAdmin, bool forceReset = false, bool allowIncomplete = false)
        {
            string route = isAdmin ? "/admin/shop/product/get/all" : "/shop/product/get/all/ownership";
            string cacheKey = isAdmin ? "SHOP_ADMIN_CATALOGUE" : "SHOP_CATALOGUE";

            // Holds the result between the chained steps, because the category step resolves to a
            // promise without a value.
            ShopCatalogue catalogue = null;

            return DataLoader.GetOne<ShopCatalogue>
			(
				route,
				strip: "products",
				cacheKey: cacheKey,
				byPassCache: true,
				isAdmin: isAdmin,
				forceReset: forceReset,
				streamingAssetsName: "shop_catalogue.json"
			)
            .Then(newCatalogue =>
            {
                // Example: an incomplete first result makes this call itself with forceReset and
                // allowIncomplete true; that inner call resolves whatever it gets, so there is at
                // most one retry.
                return newCatalogue.IsComplete || allowIncomplete ? Promise<ShopCatalogue>.Resolved(newCatalogue) : GetCatalogue(isAdmin, true, true);
            })
			.Then(newCatalogue =>
			{
				catalogue = newCatalogue;
				// This check also runs on the outer call after a retry: a catalogue that skipped
				// empty categories has its categories loaded and is then marked complete.
				if (catalogue != null && catalogue.SkippedEmptyCategories && !allowIncomplete)
				{
					return GetCategories(isAdmin).Then(categories =>
					{
						catalogue.SetToComplete(true);
					});
				}

				return Promise.Resolved(); ;
			})
			.Then(()=>Promise<ShopCatalogue>.Resolved(catalogue));
        }

        /// <summary>
        /// Answers from memory only when the catalogue is complete and skipped no empty category;
        /// otherwise it fetches the full category list and adds each category to the catalogue
        /// before returning the fetched list.
        /// </summary>
        public static IPromise<List<ShopCategory>> GetCategories(bool isAdmin)
        {
            return GetCatalogue(isAdmin, allowIncomplete: true).Then(catalogue =>
            {
                if (catalogue.IsComplete && !catalogue.SkippedEmptyCategories)
                {
                    List<ShopCategory> categories = new List<ShopCategory>();
                    foreach (ShopCategory category in catalogue.Catalogue.Values)
                    {
                        categories.Add(category);
                    }
                    return Promise<List<ShopCategory>>.Resolved(categories);
                }
                string route = (isAdmin ? "/admin" : "") + "/shop/category/get/all";
                return DataLoader.GetList<ShopCategory>
				(
					route,
					strip: "categories",
					isAdmin: isAdmin
				).Then(categories =>
				{
					foreach (ShopCategory category in categories)
					{
						catalogue.AddCategory(category, isAdmin);
					}
					return categories;
				});
            });
        }

        /// <summary>
        /// Returns the catalogue's entry after merging rather than the fetched object, and resolves
        /// null when the server returns no category.
        /// </summary>
        public static IPromise<ShopCategory> GetCategory(string categoryId, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetLocalCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then(localCategory =>
            {
                if (localCategory != null && localCategory.IsComplete)
                {
                    return Promise<ShopCategory>.Resolved(localCategory);
                }
                JSONObject body = new JSONObject() { { "category_id", categoryId } };
                string route = isAdmin ? "/admin/shop/category/get/one" : "/shop/product/get/category";
                // Only the admin response is unwrapped from a category field.
                string strip = (isAdmin ? "category" : null);
				return DataLoader.GetOne<ShopCategory>
				(
					route, strip: strip,
					body: body,
					isAdmin: isAdmin
				).Then(category =>
				{
					if (category == null)
					{
						return Promise<ShopCategory>.Resolved(null);
					}
					return GetCatalogue(isAdmin).Then(shopCatalogue =>
					{
						shopCatalogue.AddCategory(category, isAdmin);
						return shopCatalogue.Catalogue[categoryId];
					});
				});
            });
        }

        /// <summary>
        /// Level completeness is tracked per category; after merging, the level is recorded as
        /// complete, so later calls for it are served locally.
        /// </summary>
        public static IPromise<Dictionary<string, ShopProduct>> GetCategoryLevel(string categoryId, ShopProduct.LEVELS level, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetLocalCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then(localCategory =>
            {
                if (localCategory != null && localCategory.IsLevelComplete(level))
                {
                    return Promise<Dictionary<string, ShopProduct>>.Resolved(localCategory.ExtractLevel(level));
                }
                JSONObject body = new JSONObject() { { "category_id", categoryId }, { "level", (int)level } };
                string route = (isAdmin ? "/admin" : "") + "/shop/product/get/category/level";
				return DataLoader.GetOne<ShopCategory>
				(
					route,
					strip: null,
					body: body,
					isAdmin: isAdmin
				).Then(category =>
				{
					if (category == null)
					{
						return Promise<Dictionary<string, ShopProduct>>.Resolved(null);
					}
					return GetCatalogue(isAdmin).Then(shopCatalogue =>
					{
						shopCatalogue.AddCategory(category, isAdmin);
						shopCatalogue.Catalogue[categoryId].AddCompletedLevel(level);
						return shopCatalogue.Catalogue[categoryId].ExtractLevel(level);
					});
				});
            });
        }

        /// <summary>
        /// Both tag lookups load the category through GetCategory first, then read the tag view
        /// from the catalogue entry; a missing category resolves null.
        /// </summary>
        public static IPromise<Dictionary<string, ShopProduct>> GetCategoryTag(string categoryId, string tag, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then(category =>
            {
                if (category == null)
                {
                    return Promise<Dictionary<string, ShopProduct>>.Resolved(null);
                }
                return GetCatalogue(isAdmin).Then(shopCatalogue => shopCatalogue.Catalogue[categoryId].ExtractTag(tag));
            });
        }

        public static IPromise<Dictionary<string, Dictionary<string, ShopProduct>>> GetCategoryByTag(string categoryId, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then(category =>
            {
                if (category == null)
                {
                    return Promise<Dictionary<string, Dictionary<string, ShopProduct>>>.Resolved(null);
                }
                return GetCatalogue(isAdmin).Then(shopCatalogue => shopCatalogue.Catalogue[categoryId].GroupByTag());
            });
        }

        /// <summary>
        /// Fonction utilisée pour récupérer un unique produit en fonction de son identifiant.
        /// </summary>
        /// <param name="categoryId">category id, use to identify which product list we want</param>
        /// <param name="productId">product id, use to identify which product we want</param>
        /// <param name="isAdmin">is the game an backoffice one ? True if BO  else False</param>
        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId, bool isAdmin)
        {
            return GetProduct<ShopProduct>(categoryId, productId, isAdmin);
        }

        /// <summary>
        /// The second step runs even on a local hit, adding the product again and rereading it from
        /// the catalogue; the stored entry must be a T for the cast.
        /// </summary>
        public static IPromise<T> GetProduct<T>(string categoryId, string productId, bool isAdmin) where T : ShopProduct, new()
        {
            return GetCategory(categoryId, isAdmin, requestingProduct: null).Then(category =>
            {
                if (category != null)
                {
                    if (category.Products.ContainsKey(productId))
                    {
                        return Promise<T>.Resolved((T)category.Products[productId]);
                    }
                    // Marking the category incomplete makes the next GetCategory refetch it, since
                    // one of its products was missing.
                    category.SetToIncomplete();
                }
                JSONObject body = new JSONObject() { { "category_id", categoryId }, { "product_id", productId } };
                string route = (isAdmin ? "/admin" : "") + "/shop/product/get/one";
				return DataLoader.GetOne<T>
				(
					route,
					strip: "product",
					body: body,
					isAdmin: isAdmin
				);
            }).Then(product =>
            {
                return GetCatalogue(isAdmin).Then(shopCatalogue =>
                {
                    shopCatalogue.AddProduct(product, isAdmin);
                    return (T)(shopCatalogue.Catalogue[categoryId].Products[productId]);
                });
            });
        }

        /// <summary>
        /// Reads and patches only the catalogue returned by GetCatalogue. A missing category is
        /// built from fallbackJSON or resolves null, requestingProduct is added if absent, and the
        /// catalogue is saved only when one of those changes it.
        /// </summary>
        public static IPromise<ShopCategory> GetLocalCategory(string categoryId, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetCatalogue(isAdmin).Then(shopCatalogue =>
            {
                bool change = false;
                if (!shopCatalogue.Catalogue.ContainsKey(categoryId))
                {
                    if (fallbackJSON != null)
                    {
                        change = true;
                        shopCatalogue.Catalogue.Add(categoryId, new ShopCategory(fallbackJSON));
                    }
                    else
                    {
                        return null;
                    }
                }
                ShopCategory category = shopCatalogue.Catalogue[categoryId];
                if (requestingProduct != null && !category.Products.ContainsKey(requestingProduct.ProductId))
                {
                    change = true;
                    category.Products.Add(requestingProduct.ProductId, requestingProduct);
                }
                if (change)
                {
                    shopCatalogue.Save(isAdmin);
                }
                return category;
            });
        }

        /// <summary>
        /// Removes both cached catalogues and the streaming-asset file that Init and GetCatalogue
        /// use.
        /// </summary>
        public static void Reset()
        {
            DataCache.RemoveOne("SHOP_CATALOGUE");
            DataCache.RemoveOne("SHOP_ADMIN_CATALOGUE");
            StreamingAssets.RemoveFile("shop_catalogue.json");
        }
    }
}
