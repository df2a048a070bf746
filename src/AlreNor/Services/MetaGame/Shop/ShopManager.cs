/*
 * Fills ProductsContainer with one DefaultShopProductPrefab instance per product of the non-admin
 * catalogue, after removing existing children, and hands each instance its product through its
 * ShopProductComponent.
 */
using System;
using System.Collections.Generic;

using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    public class ShopManager : MonoBehaviour
    {
        public GameObject ProductsContainer;
        public GameObject DefaultShopProductPrefab;

        void Start()
        {
            if (DefaultShopProductPrefab == null)
            {
                throw new Exception("ShopProduct Prefab was not defined");
            }
            foreach (GameObject g in ProductsContainer.GetChildren())
            {
                Destroy(g);
            }
            // Done ends the chain, so a rejection, including an exception thrown by InitProduct
            // inside this callback, is raised instead of dropped.
            ShopController.GetCatalogue(false).Then(catalogue =>
            {
                foreach (ShopCategory category in catalogue.Catalogue.Values)
                {
                    foreach (KeyValuePair<string, ShopProduct> product in category.Products)
                    {
                        InitProduct(product.Value);
                    }
                }
            }).Done();
        }

        void InitProduct(ShopProduct product)
        {
            GameObject item = Instantiate(DefaultShopProductPrefab, ProductsContainer.transform);
            // Only the first ShopProductComponent on the instance receives the product.
            ShopProductComponent[] components = item.GetComponents<ShopProductComponent>();
            if (components.Length == 0)
            {
                throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
            }
            ShopProductComponent productComponent = components[0];
            productComponent.Init(product);
        }
    }
}
