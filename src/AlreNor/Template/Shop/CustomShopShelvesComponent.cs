/*
 * Builds the shop screen: Start checks the shelf prefab, clears the container, fetches the
 * catalogue and spawns one CustomShopShelfComponent shelf per buyable category, logging any
 * failure of the chain.
 */
using System;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Template.Shop
{
    public class CustomShopShelvesComponent : MonoBehaviour
    {
        public GameObject ShelvesContainer;
        public GameObject DefaultShopShelfPrefab;

        void Start()
        {
            if (DefaultShopShelfPrefab == null)
            {
                throw new Exception("ShopProduct Prefab was not defined");
            }

            foreach (var child in ShelvesContainer.GetChildren())
            {
                Destroy(child);
            }

            ShopController.GetCatalogue().Then((catalogue) =>
            {
                foreach (var shopCategory in catalogue.Catalogue.Values)
                {
                    // Buyable is checked both here and in InitShelf, so either path skips
                    // non-buyable categories.
                    if (shopCategory.Buyable)
                    {
                        InitShelf(shopCategory);
                    }
                }
            }).Catch(Debug.Log);
        }

        private void InitShelf(ShopCategory shopCategory)
        {
            if (!shopCategory.Buyable)
            {
                return;
            }

            var shelf = Instantiate(DefaultShopShelfPrefab, ShelvesContainer.transform);
            var customShopShelfComponent = shelf.GetComponent<CustomShopShelfComponent>();
            if (customShopShelfComponent == null)
            {
                // Because InitShelf runs inside a Then callback, RSG turns this exception into a
                // rejection that the Catch in Start logs instead of letting it propagate.
                throw new Exception("The ShopSelf Prefab does not have a CustomShopShelfComponent script attached");
            }
            customShopShelfComponent.Init(shopCategory.CategoryId);
        }
    }
}
