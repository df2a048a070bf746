/*
 * Describes one in-app product by identifier and product type, with optional store-specific
 * subscription identifiers, and registers it on a Unity Purchasing ConfigurationBuilder.
 */
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

namespace AlreNor.Services.ExternalServices.IAP
{
    public class IAPProduct
    {
        private readonly string bundleId;
        private readonly ProductType type;

        private string appleSubscription = string.Empty;
        private string androidSubscription = string.Empty;

        public IAPProduct(string bundleId, ProductType type) {
            this.bundleId = bundleId;
            this.type = type;
        }

        /// <summary>
        /// Only used by AddToBuilder when the type is Subscription, so it has to be called before
        /// AddToBuilder for those identifiers to be registered.
        /// </summary>
        public void SetSubscription(string appleSubscription, string androidSubscription) {
            this.appleSubscription = appleSubscription;
            this.androidSubscription = androidSubscription;
        }

        /// <summary>
        /// Subscriptions are added with an IDs map binding the Apple identifier to the App Store
        /// and the Android one to Google Play. Other types are added under the bundle identifier
        /// alone. The same builder is returned so calls can be chained.
        /// </summary>
        public ConfigurationBuilder AddToBuilder(ConfigurationBuilder builder) {
            if (type == ProductType.Subscription) {
                _ = builder.AddProduct(bundleId, type, new IDs
                {
            { appleSubscription, AppleAppStore.Name} ,
            { androidSubscription, GooglePlay.Name} ,
                });
            } else {
                _ = builder.AddProduct(bundleId, type);
            }
            return builder;
        }
    }
}
