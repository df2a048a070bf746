/*
 * Holds the balance of one currency and hands out read-only WalletView snapshots.
 */
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.DevTools;
using System;
namespace AlreNor.Services.MetaGame.Money
{
    public class Wallet : IViewable<WalletView>
    {
        public readonly CURRENCY Currency;
        public Wallet(CURRENCY currency, int amount = 0)
        {
            Currency = currency;
            Amount = amount;
        }

        public int Amount { get; private set; }

        /// <summary>
        /// Sets the balance without the below-zero check that AddAmount applies.
        /// </summary>
        public int SetBalance(int amount)
        {
            Amount = amount;
            return Amount;
        }

        public int AddAmount(int amount)
        {
            // Rejects any change that would go below zero. With Amount 20, AddAmount(-30) throws
            // and leaves 20, while AddAmount(-20) gives 0.
            if (Amount + amount < 0)
            {
                throw new Exception("You don't have enough " + Currency);
            }

            Amount += amount;
            return Amount;
        }

        public WalletView GetView()
        {
            return new WalletView(Currency, Amount);
        }
    }
}
