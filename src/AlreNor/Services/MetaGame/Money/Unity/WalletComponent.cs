/*
 * Keeps a currency display in step with the local wallet. On Awake it passes its Currency to the
 * linked AmountCurrencyComponent and fills the text once. After that it re-reads the wallet
 * whenever a "<currency>WalletChanged" event fires.
 */
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Money.Unity
{
    public class WalletComponent : ComponentListenerRef
    {
        public CURRENCY Currency;
        public AmountCurrencyComponent AmountCurrencyComponent;

        private void Awake()
        {
            if (AmountCurrencyComponent != null)
            {
                // Awake runs before Start, so the display's own Init, called from Start, already
                // sees this currency.
                AmountCurrencyComponent.Currency = Currency;
            }
            Refresh();

            EventDispatcher.Listen(this, Currency + "WalletChanged", (WalletView wallet) =>
            {
                // The event's payload is ignored, and the wallet is read again through
                // MoneyController.
                Refresh();
            });
        }

        private void Refresh()
        {
            if (AmountCurrencyComponent == null)
                return;

            MoneyController.GetWallet(Currency).Then((wallet) =>
            {
                if (AmountCurrencyComponent.CurrencyAmount != null)
                {
                    AmountCurrencyComponent.CurrencyAmount.text = wallet.Amount.ToString();
                }
                
                if (AmountCurrencyComponent.CurrencyName != null)
                {
                    AmountCurrencyComponent.CurrencyName.text = wallet.Currency.ToString();
                }
            }).Catch(Debug.Log);
        }

    }
}
