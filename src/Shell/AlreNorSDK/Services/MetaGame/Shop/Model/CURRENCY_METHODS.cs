/*
 * Translates a CURRENCY value into the key string the server uses for it; any value other than
 * IAP, PREMIUM or SOFT falls back to "coins".
 */
using AlreNor.Services.MetaGame.Shop;

namespace Shell.AlreNorSDK.Services.MetaGame.Shop.Model {
    public class CURRENCY_METHODS {
        public CURRENCY_METHODS() { }

        public static string GetString(CURRENCY currency) {
            switch (currency) {
                case CURRENCY.IAP:
                    return "IAP";
                case CURRENCY.PREMIUM:
                    return "premium_currency";
                case CURRENCY.SOFT:
                    return "soft_currency";
            }
            return "coins";
        }
    }
}
