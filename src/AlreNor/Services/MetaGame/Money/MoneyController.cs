/*
 * Changes the player's currency balances locally first and then reports each change to the server.
 * Earn and Pay apply the amount to the local profile through MockEarning, with Pay negating it.
 * MockEarning raises a "<currency>WalletChanged" event and resolves at once. The server request is
 * started inside that continuation and is not awaited. When its Transaction returns,
 * SetWalletBalance overwrites the local balance with the server's figure and raises the event
 * again. GetWallet and GetWallets only read the local profile.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.DevTools.Request;
using RSG;
using AlreNor.Services.MetaGame.Shop;
using Shell.AlreNorSDK.Services.MetaGame.Shop.Model;

namespace AlreNor.Services.MetaGame.Money
{
    public static class MoneyController
    {
        public static IPromise<WalletView> Earn(CURRENCY currency, int amount, TransactionSource cause = TransactionSource.NONE)
        {
            return MockEarning(currency, amount).Then((WalletView walletView) =>
            {
                // The same timestamp is sent as a field and is also fed to Encryption.Encrypt for
                // amountKey, so the two must come from one value.
                double timestamp = DataCache.GetTimeStamp();

                JSONObject body = new JSONObject
                {
                    { "amount", amount },
                    { "source", (int)cause },
                    { "timestamp", timestamp },
                    { "amountKey", Encryption.Encrypt(amount, timestamp) },
                    { "currency", CURRENCY_METHODS.GetString(currency) }
                };

                // Callers get the locally computed view at once, and the server balance arrives
                // later only through the WalletChanged event.
                DataLoader.GetOne<Transaction>(
                    "/money_transaction/earn", 
                    "transaction", 
                    body)
                    .Then(transaction =>
                    {
                        SetWalletBalance(currency, transaction.Balance);
                    });

                return walletView;
            });
        }

        public static IPromise<WalletView> Pay(CURRENCY currency, int amount,
            TransactionSource cause = TransactionSource.NONE)
        {
            return MockPayment(currency, amount).Then((WalletView walletView) =>
            {
                double timestamp = DataCache.GetTimeStamp();

                JSONObject body = new JSONObject
                {
                    { "amount", amount },
                    { "source", (int) cause },
                    { "timestamp", timestamp },
                    { "amountKey", Encryption.Encrypt(amount, timestamp) },
                    { "currency", CURRENCY_METHODS.GetString(currency) }
                };

                DataLoader.GetOne<Transaction>(
                    "/money_transaction/pay", 
                    "transaction", 
                    body)
                    .Then(transaction =>
                    {
                        SetWalletBalance(currency, transaction.Balance);
                    });

                return walletView;
            });
        }

        public static IPromise<WalletView> MockPayment(CURRENCY currency, int amount)
        {
            // Pay(COINS, 30) becomes MockEarning(COINS, -30).
            return MockEarning(currency, -amount);
        }

        public static IPromise<WalletView> MockEarning(CURRENCY currency, int amount)
        {
            SelfUser me = Account.GetMyLocalProfile();
            me.AddToWallet(currency, amount);

            WalletView wallet = me.GetWallet(currency);

            // The event name is the enum name followed by "WalletChanged", for example
            // "COINSWalletChanged", which is the name WalletComponent listens for.
            EventDispatcher.Trigger(currency + "WalletChanged", wallet);

            return Promise<WalletView>.Resolved(wallet);
        }

        public static IPromise<WalletView> SetWalletBalance(CURRENCY currency, int balance)
        {
            SelfUser me = Account.GetMyLocalProfile();
            // Sets an absolute balance rather than adding to it, which lets the server's figure
            // replace the local estimate.
            me.SetWalletBalance(currency, balance);

            WalletView wallet = me.GetWallet(currency);

            EventDispatcher.Trigger(currency + "WalletChanged", wallet);

            return Promise<WalletView>.Resolved(wallet);
        }

        public static IPromise<WalletView> GetWallet(CURRENCY currency)
        {
            // Resolves immediately from the local profile, with no network call.
            return Promise<WalletView>.Resolved(Account.GetMyLocalProfile().GetWallet(currency));
        }

        public static IPromise<Dictionary<CURRENCY, WalletView>> GetWallets()
        {
            return Promise<Dictionary<CURRENCY, WalletView>>.Resolved(Account.GetMyLocalProfile().GetWallets());
        }
    }
}
