/*
 * Read-only snapshot of one currency's amount, which later wallet changes do not alter.
 */
using AlreNor.Services.MetaGame.Shop;

namespace AlreNor.Services.MetaGame.Money
{
    public class WalletView
    {
        public readonly CURRENCY Currency;

        public readonly int Amount;

        public WalletView(CURRENCY currency, int amount)
        {
            Currency = currency;
            Amount = amount;
        }
    }
}
