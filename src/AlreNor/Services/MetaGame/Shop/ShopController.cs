/*
 * The public calls of the shop, on the user's catalogue (the internal ShopSDK loads and caches it).
 * Buying pays first (MoneyController for coins, premium and soft currency, the store through IAPManager
 * for IAP), then adds the quantity to the catalogue's product, saves the catalogue and tells the server
 * (/shop/product/add) so that a later catalogue from it agrees. Activating marks the product, and unmarks
 * the others of its category when the category allows one activation. Without the server, everything
 * works on the local catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
    public static class ShopController
    {
        /// <summary>
        /// The catalogue; one read from the file (server away) is cached too, so that every later call shares it.
        /// </summary>
        public static IPromise<ShopCatalogue> GetCatalogue(bool reset = false)
        {
            return ShopSDK.GetCatalogue(false, reset).Then(catalogue =>
            {
                if (!DataCache.HasDataKey(ShopCatalogue.CACHE_KEY)) catalogue.Save();
                return catalogue;
            });
        }

        public static IPromise<ShopCategory> GetCategory(string categoryId)
        {
            return GetCatalogue().Then(catalogue => ShopSDK.GetCategory(categoryId, false));
        }

        /// <summary>
        /// The products of the category that the user owns: the server's list of owned products, merged in, or without an
        /// answer the owned ones known here; in a category that does not stack (chests, each with its own ownership), a
        /// product comes once per unit owned.
        /// </summary>
        public static IPromise<List<ShopProduct>> GetMineCategory(string categoryId)
        {
            return Send("/shop/product/get/owned", new JSONObject { { "category_id", categoryId } })
                .Then(data => data == null ? Promise<List<ShopProduct>>.Resolved(null) : UpdateProducts(data["products"].AsArray.ConvertIntoList<ShopProduct>()))
                .Then(merged => GetCategory(categoryId).Then(category => category == null ? new List<ShopProduct>()
                    : (merged ?? category.GetOwnedProducts().Values.ToList())
                    .SelectMany(product => Enumerable.Repeat(product, category.Stacked ? 1 : product.Quantity)).ToList()));
        }

        /// <summary>
        /// Pays quantity times the product's price in currency, then gives the product to the user.
        /// </summary>
        public static IPromise<ShopProduct> Buy(ShopProduct product, CURRENCY currency, int quantity = 1)
        {
            if (product.NotBuyable || !product.GetPrices().ContainsKey(currency) || quantity < 1)
            {
                return Promise<ShopProduct>.Rejected(new Exception(product.ProductId + " cannot be bought with " + currency));
            }
            return product.CheckAuthorizedToAddQuantity().Then(canAdd =>
            {
                if (!canAdd)
                {
                    return Promise<ShopProduct>.Rejected(new Exception(product.ProductId + " is already owned"));
                }
                IPromise paid = currency == CURRENCY.IAP
                    ? IAPManager.Instance.BuyProductID(product.ProductId).Then(result => { })
                    : MoneyController.Pay(currency, product.GetPrice(currency) * quantity).Then(wallet => { });
                return paid.Then(() => Give(product, quantity));
            });
        }

        /// <summary>
        /// Marks an owned product of an activable category as activated.
        /// </summary>
        public static IPromise<ShopProduct> ActivateProduct(ShopProduct product)
        {
            return GetCategory(product.CategoryId).Then(category =>
            {
                ShopProduct local = category != null && category.Products.ContainsKey(product.ProductId) ? category.Products[product.ProductId] : null;
                if (local == null || !local.IsOwned || !category.Activable)
                {
                    return Promise<ShopProduct>.Rejected(new Exception(product.ProductId + " cannot be activated"));
                }
                if (category.MultiActivations <= 1)
                {
                    foreach (ShopProduct other in category.Products.Values) other.Activated = false;
                }
                local.Activated = true;
                return GetCatalogue()
                    .Then(catalogue =>
                    {
                        catalogue.Save();
                        return Send("/shop/product/activate", new JSONObject { { "category_id", local.CategoryId }, { "product_id", local.ProductId } });
                    })
                    .Then(data => local);
            });
        }

        /// <summary>
        /// Merges the products into the catalogue and returns the catalogue's instances.
        /// </summary>
        public static IPromise<List<ShopProduct>> UpdateProducts(List<ShopProduct> products)
        {
            return GetCatalogue().Then(catalogue =>
            {
                List<ShopProduct> merged = new List<ShopProduct>();
                foreach (ShopProduct product in products ?? new List<ShopProduct>())
                {
                    if (!catalogue.Catalogue.ContainsKey(product.CategoryId))
                    {
                        merged.Add(product);
                        continue;
                    }
                    ShopCategory category = catalogue.Catalogue[product.CategoryId];
                    category.AddProduct(product);
                    merged.Add(category.Products[product.ProductId]);
                }
                catalogue.Save();
                return merged;
            });
        }

        /// <summary>
        /// Gives the product to the user without payment (a reward): adds the quantity in the catalogue when it may (a
        /// single-ownership product is owned once), saves it and tells the server. Resolves the catalogue's product.
        /// </summary>
        public static IPromise<ShopProduct> Give(ShopProduct product, int quantity)
        {
            ShopProductRef productRef = new ShopProductRef { CategoryId = product.CategoryId, ProductId = product.ProductId, Quantity = quantity };
            return GetCatalogue()
                .Then(catalogue => catalogue.AddProductQuantity(productRef))
                .Then(given => Send("/shop/product/add", productRef.ToJSON()).Then(data => given));
        }

        /// <summary>
        /// Posts to the server; resolves the reply's data, or null when the server cannot be reached or refuses.
        /// </summary>
        private static IPromise<JSONObject> Send(string route, JSONObject body)
        {
            return RequestHandler.Post(route, body).Then(response => response.Data).Catch(error => Promise<JSONObject>.Resolved(null));
        }
    }
}
