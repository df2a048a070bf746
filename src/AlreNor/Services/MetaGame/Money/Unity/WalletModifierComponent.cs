/*
 * Turns a text field and button into a currency adjuster for the chosen CURRENCY. Start labels the
 * widget with the currency name and hooks up the button. Each click parses the field as a signed
 * whole number, crediting positive values through MoneyController.Earn and debiting negative ones
 * through MoneyController.Pay.
 */
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.Money.Unity {
    public class WalletModifierComponent : MonoBehaviour {
        public Text CurrencyName;
        public InputField InputField;
        public Button AddButton;
        public CURRENCY Currency;

        private void Start() {
            // IAP exits before the listener is added, so for that currency the button does nothing
            // and the label is not set.
            switch (Currency) {
                case CURRENCY.IAP: {
                        Debug.Log("Wallet modifiers cannot be setup for IAP");
                        return;
                    }
            }
            if (CurrencyName != null) {
                CurrencyName.text = Currency.ToString();
            }
            if (AddButton == null)
                return;
            AddButton.onClick.AddListener(() => {
                if (InputField == null) {
                    return;
                }
                // The text is read when the button is clicked, and int.Parse throws on empty or
                // non-numeric input.
                int amount = int.Parse(InputField.text);
                if (amount == 0) {
                    return;
                }
                TransactionSource source = TransactionSource.NONE;
                if (amount > 0) {
                    MoneyController.Earn(Currency, amount, source);
                } else {
                    // Pay takes the magnitude, so typing -50 debits 50; a zero entry has already
                    // returned and reaches neither call.
                    amount = -amount;
                    MoneyController.Pay(Currency, amount, source);
                }
            }
             );
        }
    }
}
