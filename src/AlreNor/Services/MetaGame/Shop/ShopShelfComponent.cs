/*
 * Base for a shelf that lists products chosen by a subclass. Init checks the prefab, removes the
 * container's children, instantiates the prefab once per product from GetProducts, and passes each
 * instance its product. The component never calls Init itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    public abstract class ShopShelfComponent : MonoBehaviour
    {
        public GameObject ProductsContainer;
        public GameObject ShopProductPrefab;

		protected abstract RSG.IPromise<List<ShopProduct>> GetProducts();

		public void Init()
        {
            if (ShopProductPrefab == null)
            {
                throw new Exception("ShopProduct Prefab was not defined");
            }
            foreach (GameObject go in AlreNor.Tools.Extensions.GameObjectExtensions.GetChildren(ProductsContainer))
            {
                Destroy(go);
            }
			// An exception thrown by InitProduct inside this callback rejects the chain and
			// reaches the Catch, which only logs it; products already placed stay on the shelf.
			GetProducts().Then(shopProducts =>
            {
                foreach (ShopProduct shopProduct in shopProducts)
                {
                    InitProduct(shopProduct);
                }
            }).Catch(Debug.Log);
        }

        private void InitProduct(ShopProduct product)
        {
            GameObject item = Instantiate(ShopProductPrefab, ProductsContainer.transform);
            ShopProductComponent productComponent = item.GetComponent<ShopProductComponent>();
            if (productComponent == null)
            {
                throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
            }
            productComponent.Init(product);
        }

    }
}
