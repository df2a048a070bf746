/*
 * Base for a button that buys a product: a click looks up the ShopProductComponent on Parent and
 * asks ShopController to buy one unit of its product in Currency, logging any purchase error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.Shop
{
    [RequireComponent(typeof(Button))]
    public abstract class PurchaseButtonComponent : MonoBehaviour
    {
        public GameObject Parent;
        public CURRENCY Currency;

        protected void Start()
        {
            Button button = gameObject.GetComponent<Button>();
            button.onClick.AddListener(OnClicked);
        }

        public virtual void Init(GameObject parent, CURRENCY currency)
		{
			Parent = parent;
            Currency = currency;
        }

        private void OnClicked()
        {
            MakePurchase();
        }

        /// <summary>
        /// Parent is read at click time, so it must be set through Init or the inspector before a
        /// click; a missing ShopProductComponent throws.
        /// </summary>
        private RSG.IPromise<ShopProduct> MakePurchase(int quantity = 1)
        {
            ShopProductComponent shopProductComponent = Parent.GetComponent<ShopProductComponent>();
            if (shopProductComponent == null)
            {
                throw new Exception("The ShopSelf Prefab does not have a ShopProductComponent script attached");
            }
            RSG.IPromise<ShopProduct> promise = ShopController.Buy(shopProductComponent.Product, Currency, quantity);
            promise.Catch(error =>
            {
				Debug.Log(error);
			});
            return promise;
        }
    }
}
