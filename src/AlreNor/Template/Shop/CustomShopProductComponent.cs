/*
 * Shop tile for one product: Init shows its id as title, loads its icon asynchronously, then
 * rebuilds the purchase buttons, one CustomPurchaseButtonComponent per currency the product is
 * priced in.
 */
using System;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Tools.Extensions;

namespace AlreNor.Template.Shop
{
    public class CustomShopProductComponent : ShopProductComponent
    {
        public Text ProductTitle;
        public Image ProductImage;
        public GameObject PurchaseButtonPrefab;
        public GameObject PurchaseButtonsContainer;
        public Image ProductPlaceHolder;

        public CustomShopProductComponent(ShopProduct product) : base(product)
        {
        }

        public override void Init(ShopProduct product)
        {
            base.Init(product);
            if (ProductTitle != null) ProductTitle.text = Product.ProductId;
            // The placeholder remains until the icon resolves; a failed load is only logged,
            // leaving the placeholder shown.
            Product.GetIcon().Then((sprite) =>
            {
                if(ProductPlaceHolder != null) ProductPlaceHolder.gameObject.SetActive(false);
                if(ProductImage != null)
                {
                    ProductImage.gameObject.SetActive(true);
                    ProductImage.sprite = sprite;
                }
            }).Catch(Debug.Log);
            // Old buttons are removed so a second Init on a reused tile does not stack a new set
            // beside the previous one.
            if (PurchaseButtonsContainer != null)
            {
                foreach (var child in PurchaseButtonsContainer.GetChildren())
                {
                    Destroy(child);
                }
            }

            if (PurchaseButtonPrefab != null && PurchaseButtonsContainer != null)
            {
                foreach (var shopProductPrice in Product.GetPrices().Values)
                {
                    // A zero amount means no price in that currency: with amounts 100 and 0 in two
                    // currencies, only the first gets a button.
                    if (shopProductPrice.Amount == 0)
                    {
                        continue;
                    }
                    var purchaseButton = Instantiate(PurchaseButtonPrefab, PurchaseButtonsContainer.transform);
                    var purchaseButtonComponent = purchaseButton.GetComponent<CustomPurchaseButtonComponent>();
                    if (purchaseButtonComponent == null)
                    {
                        throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
                    }
                    // This tile's own GameObject is passed as the parent, which is where the
                    // button looks up the ShopProductComponent.
                    purchaseButtonComponent.Init(gameObject, shopProductPrice.Currency);
                }
            }
        }
    }
}
