/*
 * A closed set of shared event names. Each static instance wraps one fixed string, and the
 * implicit conversion lets an instance be passed wherever a string key is expected, such as
 * AnalyticsCenter.SendEvent.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public sealed class CommonEventName
    {
        private string _eventName;

        /// <summary>
        /// The constructor is private, so only the static fields below can create names.
        /// </summary>
        private CommonEventName(string eventName)
        {
            _eventName = eventName;
        }

        /// <summary>
        /// Converting a null reference throws NullReferenceException, because the field is read
        /// without a check.
        /// </summary>
        public static implicit operator string(CommonEventName e)
        {
            return e._eventName;
        }

        /// <summary>
        /// Each field holds the exact string that providers receive as the event key.
        /// </summary>
        public static CommonEventName StartGame = new CommonEventName("START_GAME");
        public static CommonEventName EndGame = new CommonEventName("END_GAME");

        public static CommonEventName ShowInterstitial = new CommonEventName("SHOW_INTERSTITIAL");
        public static CommonEventName ShowRewarded = new CommonEventName("SHOW_REWARDED");
        public static CommonEventName BuyProduct = new CommonEventName("BUY_PRODUCT");
        public static CommonEventName InAppTransactionLaunched = new CommonEventName("IAP_LAUNCHED");
        public static CommonEventName InAppTransactionSucceeded = new CommonEventName("IAP_SUCCEEDED");
        public static CommonEventName InAppTransactionFailed = new CommonEventName("IAP_FAILED");
        public static CommonEventName EarnedExperience = new CommonEventName("EARNED_EXPERIENCE");
        public static CommonEventName EarnedResources = new CommonEventName("EARNED_RESOURCES");
        public static CommonEventName SpentResources = new CommonEventName("SPENT_RESOURCES");
    }
}
