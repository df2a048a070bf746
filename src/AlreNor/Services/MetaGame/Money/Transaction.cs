/*
 * Models the server's record of one currency transaction: the new balance of one currency plus the
 * amount, source and date of the change. Init picks the currency from whichever balance key is
 * present and reads the details from the nested "coins_transaction" object. ToJSON writes the
 * details into a nested object, converting the date to whole Unix seconds, and adds a single
 * balance key for the stored currency.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.GamingCloud;
using RSG;
using AlreNor.Services.MetaGame.Shop;

namespace AlreNor.Services.MetaGame.Money
{
    public class Transaction : JSONBasedClass
    {
        public Transaction() {}

        public Transaction(JSONObject json)
        {
            Init(json);
        }

        // ############################################################################################
        // # Properties.
        // ############################################################################################

        public CURRENCY Currency { get; private set; }

        public int Balance { get; private set; }

        public int Amount { get; private set; }

        public TransactionSource TransactionSource { get; private set; }

        public DateTime Date { get; private set; }

        // ############################################################################################
        // # Interface.
        // ############################################################################################

        public override void Init(JSONObject json)
        {
            // Each key's node is converted to bool only to test whether that balance is present.
            bool hasCoins = json["coins"];
            bool hasPremium = json["premium_currency"];
            bool hasSoft = json["soft_currency"];

            // The checks run in order coins, premium, soft, so when coins and premium are both
            // present the currency becomes COINS. When none is present, Currency and Balance keep
            // their previous values.
            if (hasCoins)
            {
                Balance = json["coins"].AsInt;
                Currency = CURRENCY.COINS;
            }
            else if (hasPremium)
            {
                Balance = json["premium_currency"].AsInt;
                Currency = CURRENCY.PREMIUM;
            }
            else if (hasSoft)
            {
                Balance = json["soft_currency"].AsInt;
                Currency = CURRENCY.SOFT;
            }

            JSONObject transaction = json["coins_transaction"].AsObject;

            Amount = transaction["amount"].AsInt;
            TransactionSource = (TransactionSource)transaction["source"].AsInt;
            // The date is whole seconds after 1970-01-01, so 86400 gives 1970-01-02 00:00.
            Date = new DateTime(1970, 1, 1).AddSeconds(transaction["date"].AsInt);
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject
            {
                {
                    "coin_transactions", new JSONObject
                    {
                        { "amount", Amount },
                        { "source", (int) TransactionSource },
                        { "date", (int) Date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds }
                    }
                }
            };

            // Exactly one balance key is written, the one that matches Currency.
            if (Currency == CURRENCY.COINS)
            {
                json["coins"] = Balance;
            }

            if (Currency == CURRENCY.PREMIUM)
            {
                json["premium_currency"] = Balance;
            }

            if (Currency == CURRENCY.SOFT)
            {
                json["soft_currency"] = Balance;
            }

            return json;
        }
    }
}
