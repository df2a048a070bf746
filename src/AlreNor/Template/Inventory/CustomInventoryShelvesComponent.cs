/*
 * Builds the inventory screen: Start empties the container and fetches the catalogue, one shelf
 * prefab is spawned per whitelisted non-buyable category, and each product tile found under the
 * shelves gets this component as its Master. Refresh is called by a tile on click and clears the
 * selection of every other tile in that tile's category, keeping at most one selected per
 * category.
 */
using System;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace AlreNor.Template.Inventory
{
    public class CustomInventoryShelvesComponent : MonoBehaviour
    {
        public GameObject ShelvesContainer;
        public GameObject DefaultInventoryShelfPrefab;

        /// <summary>
        /// Only categories whose id is in this list get a shelf; shelf order follows the
        /// catalogue's enumeration, not this list.
        /// </summary>
        public List<string> ValidCat = new List<string>{
            ShopCatalogue.CHARACTERS_OUTFITS,
            ShopCatalogue.CHARACTERS_SPELLS,
            ShopCatalogue.MAPS,
            ShopCatalogue.CHARACTERS_FLAGS_SHAPE,
            ShopCatalogue.CHARACTERS_FLAGS_ICON,
            ShopCatalogue.CHARACTERS_SHAPES
        };

        void Start()
        {
            if (DefaultInventoryShelfPrefab == null)
            {
                throw new Exception("ShopProduct Prefab was not defined");
            }

            // Existing children are destroyed so only freshly built shelves remain; Unity performs
            // the destruction at the end of the frame.
            foreach (var child in ShelvesContainer.GetChildren())
            {
                Destroy(child);
            }

            InitCatalogue().Catch(Debug.LogError);
        }

        private IPromise InitCatalogue(bool reset = false)
        {
            // reset is passed straight to GetCatalogue; Start uses the default false.
            return ShopController.GetCatalogue(reset).Then((catalogue) =>
            {
                foreach (var shopCategory in catalogue.Catalogue.Values)
                {
                    if (ValidCat.IndexOf(shopCategory.CategoryId) <0) continue;
                    InitShelf(shopCategory);
                }
            });

        }
        private void InitShelf(ShopCategory shopCategory)
        {
            // Buyable categories belong to the shop screen, so the inventory builds shelves only
            // for non-buyable ones.
            if (shopCategory.Buyable)
            {
                return;
            }

            var shelf = Instantiate(DefaultInventoryShelfPrefab, ShelvesContainer.transform);
            var inventoryShelfComponent = shelf.GetComponent<CustomInventoryShelfComponent>();
            if (inventoryShelfComponent == null)
            {
                throw new Exception("The ShopSelf Prefab does not have a CustomShopShelfComponent script attached");
            }
            inventoryShelfComponent.Init(shopCategory.CategoryId);

            // Every shelf is walked again, not only the new one, so tiles that appeared on earlier
            // shelves since their own pass also receive Master.
            foreach (var c_shelf in ShelvesContainer.GetChildren())
            {
                CustomInventoryShelfComponent shelfComponent = c_shelf.GetComponent<CustomInventoryShelfComponent>();
                if (shelfComponent == null)
                {
                    continue;
                }
                foreach (var child in shelfComponent.ProductsContainer.GetChildren())
                {
                    CustomInventoryProductComponent c_inventory_product = child.GetComponent<CustomInventoryProductComponent>();
                    if (c_inventory_product == null)
                    {
                        continue;
                    }
                    c_inventory_product.Master = this;
                }
            }
            // Forces the container's layout to recompute now, so the new shelf gets its size in
            // this frame rather than at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)ShelvesContainer.transform);
        }

        public void Refresh(ShopCategory productCategory)
        {
            foreach (var shopShelf in ShelvesContainer.GetChildren())
            {
                CustomInventoryShelfComponent shelfComponent = shopShelf.GetComponent<CustomInventoryShelfComponent>();
                // Only shelves of the clicked product's category are touched; selections in other
                // categories stay as they are.
                if (shelfComponent == null || shelfComponent.CategoryId != productCategory.CategoryId)
                {
                    continue;
                }
                foreach (var child in shelfComponent.ProductsContainer.GetChildren())
                {
                    CustomInventoryProductComponent c_inventory_product = child.GetComponent<CustomInventoryProductComponent>();
                    if (c_inventory_product == null || !c_inventory_product.Selected)
                    {
                        continue;
                    }
                    c_inventory_product.UnSelect();
                }
            }
        }

    }
}
