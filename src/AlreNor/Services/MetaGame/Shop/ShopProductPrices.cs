/*
 * Maps each currency to the product's price in it, read from and written to JSON with one key per
 * currency. IAP is stored as a nested object holding an amount and a store currency name.
 * ShopProductPrice holds one entry, and its currency name defaults to the enum name.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Money;
namespace AlreNor.Services.MetaGame.Shop
{
    public class ShopProductPrices : JSONBasedClass
    {

        /// <summary>
        /// The reference is fixed at construction; Init clears and refills the same dictionary.
        /// </summary>
        public readonly Dictionary<CURRENCY, ShopProductPrice> Prices;
        #region Constructors
        public ShopProductPrices()
            : base()
        {
            Prices = new Dictionary<CURRENCY, ShopProductPrice>();
        }

        public ShopProductPrices(JSONObject json)
            : this()
        {
            Init(json);
        }
        #endregion

        #region JSONBasedClass
        /// <summary>
        /// Null JSON leaves the existing prices untouched. Otherwise the dictionary is cleared and
        /// one entry is added for each currency key present, so a key missing from the JSON removes
        /// that currency.
        /// </summary>
        public override void Init(JSONObject json)
        {
            if (json == null)
            {
                return;
            }
            Prices.Clear();
            // Each key is tested through the JSON library's implicit boolean conversion of the
            // node before its amount is read.
            if (json["coins"])
            {
                Prices.Add(
                    CURRENCY.COINS,
                    new ShopProductPrice(
                        json["coins"].AsInt,
                        CURRENCY.COINS
                   )
                );
            }
            if (json["premium_currency"])
            {
                Prices.Add(
                    CURRENCY.PREMIUM,
                    new ShopProductPrice(
                        json["premium_currency"].AsInt,
                        CURRENCY.PREMIUM
                   )
                );
            }
            if (json["soft_currency"])
            {
                Prices.Add(
                    CURRENCY.SOFT,
                    new ShopProductPrice(
                        json["soft_currency"].AsInt,
                        CURRENCY.SOFT
                   )
                );
            }
            // The IAP entry reads a nested object: "price" becomes Amount and "currency" becomes
            // CurrencyName, such as a store currency code.
            if (json["IAP"])
            {
                Prices.Add(
                    CURRENCY.IAP,
                    new ShopProductPrice(
                        json["IAP"].AsObject["price"],
                        CURRENCY.IAP,
                        json["IAP"].AsObject["currency"]
                   )
                );
            }
        }

        /// <summary>
        /// Writes only the currencies present, under the same keys Init reads, so passing the
        /// output back to Init rebuilds the same set of prices.
        /// </summary>
        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            if (Prices.ContainsKey(CURRENCY.COINS))
            {
                json["coins"] = Prices[CURRENCY.COINS].Amount;
            }
            if (Prices.ContainsKey(CURRENCY.PREMIUM))
            {
                json["premium_currency"] = Prices[CURRENCY.PREMIUM].Amount;
            }
            if (Prices.ContainsKey(CURRENCY.SOFT))
            {
                json["soft_currency"] = Prices[CURRENCY.SOFT].Amount;
            }
            if (Prices.ContainsKey(CURRENCY.IAP))
            {
                json["IAP"] = new JSONObject() {
                    {"price", Prices[CURRENCY.IAP].Amount },
                    {"currency", Prices[CURRENCY.IAP].CurrencyName }
                };
            }
            return json;
        }
        #endregion

        public int GetPrice(CURRENCY currency)
        {
            // Returns 0 for a currency without a price.
            if (Prices.ContainsKey(currency))
            {
                return Prices[currency].Amount;
            }
            return 0;
        }

        public string GetIAPCurrency()
        {
            // Returns null when the product has no IAP price.
            if (Prices.ContainsKey(CURRENCY.IAP))
            {
                return Prices[CURRENCY.IAP].CurrencyName;
            }
            return null;
        }
    }

    public class ShopProductPrice
    {
        public int Amount { get; private set; }
        public CURRENCY Currency { get; private set; }
        public string CurrencyName { get; private set; }

        public ShopProductPrice(int amount, CURRENCY currency, string currencyName = null)
        {
            Amount = amount;
            Currency = currency;
            // Falls back to the enum name, so CURRENCY.COINS with no name gives "COINS".
            CurrencyName = currencyName ?? Currency.ToString();
        }
    }
}
