/*
 * One buy button for a given currency: after the base setup it requires a ShopProductComponent on
 * Parent, tints its own Image with the currency's BaseColor when settings exist, shows the
 * product's price in that currency and then initialises the amount display.
 */
using System;
using AlreNor.Services.MetaGame.Money.Unity;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Shop
{
    public class CustomPurchaseButtonComponent : PurchaseButtonComponent
    {
        public AmountCurrencyComponent AmountCurrencyComponent;

        public override void Init(GameObject parent, CURRENCY currency)
        {
            base.Init(parent, currency);
            var product = Parent.GetComponent<ShopProductComponent>();
            if (product == null)
            {
                throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
            }
            AmountCurrencyComponent.Currency = currency;
            var settings = AmountCurrencyComponent.GetActiveSettings();
            if (settings != null)
            {
                Image img = gameObject.GetComponent<Image>();
                img.color = settings.BaseColor;
            }
            // The amount label is filled before AmountCurrencyComponent.Init is called.
            AmountCurrencyComponent.CurrencyAmount.text = product.Product.GetPrice(Currency).ToString();
            AmountCurrencyComponent.Init();

        }
    }
}
