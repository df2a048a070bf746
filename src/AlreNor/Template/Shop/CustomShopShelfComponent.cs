/*
 * Shop shelf for one buyable category: Init stores the category id and runs the base setup, while
 * GetProducts resolves to the category's buyable products in sorted order and rejects the promise
 * for a category that is not buyable.
 */
using System;
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Shop
{
    public class CustomShopShelfComponent : ShopShelfComponent
    {
        public string CategoryId;
        public Text CategoryNameView;

        public void Init(string categoryId)
        {
            CategoryId = categoryId;
            Init();
        }

        protected override IPromise<List<ShopProduct>> GetProducts()
        {
            return ShopController.GetCategory(CategoryId)
                .Then((category) =>
                {
                    if (!category.Buyable)
                    {
                        // Rejecting, rather than resolving an empty list, sends a non-buyable
                        // category down the promise's error path.
                        return Promise<List<ShopProduct>>.Rejected(new Exception("This Category is not buyable"));
                    }

                    if (CategoryNameView != null)
                    {
                        CategoryNameView.text = category.Name;
                    }

                    var resultList = new List<ShopProduct>();
                    foreach (var product in category.Products.Values)
                    {
                        //Skipping not buyable product
                        if (product.NotBuyable) continue;

                        resultList.Add(product);
                    }
                    // List.Sort uses ShopProduct's default comparison, so the shelf order is
                    // whatever ShopProduct defines, not the dictionary's enumeration order.
                    resultList.Sort();

                    return Promise<List<ShopProduct>>.Resolved(resultList);
                });
        }
    }
}
