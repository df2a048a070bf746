/*
 * Inventory shelf for one category: Init stores the category id and runs the base setup, and
 * GetProducts resolves to every product in that category, with no buyable filtering, after writing
 * the category name into the optional label.
 */
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory
{
    public class CustomInventoryShelfComponent : ShopShelfComponent
    {
        public string CategoryId;
        public Text CategoryNameView;

        public void Init(string categoryId)
        {
            CategoryId = categoryId;
            // CategoryId is assigned first so any GetProducts call made by the base Init reads the
            // new id.
            Init();
        }

        protected override IPromise<List<ShopProduct>> GetProducts()
        {
            return ShopController.GetCategory(CategoryId)
                .Then((category) =>
                {
                    if (CategoryNameView != null)
                    {
                        CategoryNameView.text = category.Name;
                    }

                    var resultList = new List<ShopProduct>();
                    foreach (var product in category.Products.Values)
                    {
                        resultList.Add(product);
                    }

                    return Promise<List<ShopProduct>>.Resolved(resultList);
                });
        }
    }
}
