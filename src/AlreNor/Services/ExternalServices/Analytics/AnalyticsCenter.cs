/*
 * Fans analytics events out to several providers picked by a flag mask. The public static helpers
 * build an event key and a parameter dictionary, and each ends in SendEvent. SendEvent schedules
 * the WaitForInstance coroutine through MainThreadExecutor, so delivery happens later rather than
 * inside the call. The coroutine creates the lazily built singleton when needed, waits until every
 * registered provider reports IsReady, then gives each provider in the mask its own copy of the
 * parameters. SendTransaction alone also calls the Tenjin provider directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class AnalyticsCenter
    {
        /// <summary>
        /// ALL is 63, bits 0 to 5, so it covers every listed flag. The common default ALL &amp;
        /// ~TENJIN is 63 &amp; ~4 = 59. The base DefineProviders registers no provider for WEB_GL
        /// or ANSWERS, so those bits select nothing.
        /// </summary>
        [Flags]
        public enum PROVIDERS
        {
            NONE = 0,
            ALL = 63,
            UNITY = 1 << 0,
            FACEBOOK = 1 << 1,
            TENJIN = 1 << 2,
            WEB_GL = 1 << 3,
            ANSWERS = 1 << 4,
            GAME_ANALYTICS = 1 << 5,
        }

        /// <summary>
        /// Registers providers by flag and then calls Init on each one. Dictionary.Add throws on a
        /// repeated key, so each flag can map to one provider only. tenjinProvider must be set here
        /// because SendTransaction dereferences it without a null check.
        /// </summary>
        protected virtual void DefineProviders()
        {
            _providers = new Dictionary<PROVIDERS, IAnalyticsProvider>();
            _providers.Add(PROVIDERS.UNITY, new UnityAnalytics());
            _providers.Add(PROVIDERS.FACEBOOK, new FacebookAnalytics());

            GameObject tenjinGo = new GameObject("Tenjin");
            tenjinProvider = tenjinGo.AddComponent<TenjinProvider>();
            _providers.Add(PROVIDERS.TENJIN, tenjinProvider);
            // The Tenjin provider is a component, so its GameObject is kept across scene loads to
            // outlive the scene that created it.
            GameObject.DontDestroyOnLoad(tenjinGo);

            _providers.Add(PROVIDERS.GAME_ANALYTICS, new GameAnalyticsProvider());


            foreach (var provider in _providers.Values)
            {
                provider.Init();
            }
        }

        private static AnalyticsCenter _instance;
        private Dictionary<PROVIDERS, IAnalyticsProvider> _providers;
        private TenjinProvider tenjinProvider;

        /// <summary>
        /// The constructor is private, so instances come only from Init.
        /// </summary>
        private AnalyticsCenter()
        {
            DefineProviders();
        }

        /// <summary>
        /// Replaces _instance unconditionally. Every caller checks for null first, so providers are
        /// not registered twice.
        /// </summary>
        private static void Init()
        {
            _instance = new AnalyticsCenter();
        }

        // EVENTS
        public static void SendShowPage(string page)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"Page", page}
            };

            // Page views go to every provider except Tenjin, with the page name in "Page".
            SendEvent("SHOW_PAGE", parameters, PROVIDERS.ALL & ~PROVIDERS.TENJIN);
        }

        public static void SendInterstitialPrint(string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            PrintAds(AdsCenter.ADS_TYPE.Interstitial, location, parameters, providersMask);
        }

        public static void SendRewardedPrint(string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            PrintAds(AdsCenter.ADS_TYPE.Rewarded, location, parameters, providersMask);
        }


        /// <summary>
        /// Public entry points for the "print" ad event. The Interstitial and Rewarded wrappers
        /// above only fix the type argument.
        /// </summary>
        public static void PrintAds(AdsCenter.ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsEvent("print", type, location, parameters, providersMask);
        }

        public static void SendInterstitialShown(string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsShown(AdsCenter.ADS_TYPE.Interstitial, location, parameters, providersMask);
        }

        public static void SendRewardedShown(string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsShown(AdsCenter.ADS_TYPE.Rewarded, location, parameters, providersMask);
        }

        public static void AdsShown(AdsCenter.ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsEvent("shown", type, location, parameters, providersMask);
        }

        public static void InterstitialRequestAds(Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            RequestAds(AdsCenter.ADS_TYPE.Interstitial, parameters, providersMask);
        }

        public static void RewardedRequestAds(Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            RequestAds(AdsCenter.ADS_TYPE.Rewarded, parameters, providersMask);
        }

        public static void RequestAds(AdsCenter.ADS_TYPE type, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            // Request, fail and no-fill events pass a null location, so their keys never get a
            // ":location" suffix.
            AdsEvent("request", type, null, parameters, providersMask);
        }

        public static void InterstitialAdsRequestFailed(Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsRequestFailed(AdsCenter.ADS_TYPE.Interstitial, parameters, providersMask);
        }

        public static void RewardedAdsRequestFailed(Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsRequestFailed(AdsCenter.ADS_TYPE.Rewarded, parameters, providersMask);
        }

        public static void AdsRequestFailed(AdsCenter.ADS_TYPE type, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsEvent("fail", type, null, parameters, providersMask);
        }

        public static void NoFillInterstitialAds(Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            NoFillAdsRequest(AdsCenter.ADS_TYPE.Interstitial, parameters, providersMask);
        }

        public static void NoFillRewardedAds(Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            NoFillAdsRequest(AdsCenter.ADS_TYPE.Rewarded, parameters, providersMask);
        }

        public static void NoFillAdsRequest(AdsCenter.ADS_TYPE type, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            AdsEvent("no fill", type, null, parameters, providersMask);
        }

        /// <summary>
        /// Builds the key as "&lt;baseKey&gt; &lt;type&gt;[:location]". For example, "print",
        /// Rewarded and "shop" give "print Rewarded:shop", while a null or empty location gives
        /// "print Rewarded". The caller's parameters go through the Add extension into a new
        /// dictionary rather than being sent as given.
        /// </summary>
        private static void AdsEvent(string baseKey, AdsCenter.ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            string key = baseKey + " ";
            Dictionary<string, object> adParameters = new Dictionary<string, object>();
            key += type.ToString();
            if (!string.IsNullOrEmpty(location))
                key += ":" + location;

            if (parameters != null)
                adParameters.Add(parameters, false);

            SendEvent(key, adParameters, providersMask);
        }

        /// <summary>
        /// Unlike the other senders, this calls Tenjin synchronously before any IsReady wait. It
        /// only makes sure the singleton exists.
        /// </summary>
        public static void SendTransaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId = null, string receipt = null, string signature = null, PROVIDERS providersMask = PROVIDERS.ALL)
        {
            if (_instance == null)
                Init();

            // Quantity, unit price, transaction id, receipt and signature reach only Tenjin. The
            // generic "IAP" event below carries just the product id and currency code.
            _instance.tenjinProvider.TenjinInstance.Transaction(productId, currencyCode, quantity, unitPrice, transactionId, receipt, signature);

            Dictionary<string, object> parameters = new Dictionary<string, object>()
                {
                    {"ID", productId},
                    {"CurrencyCode", currencyCode}
                };

            // The default mask here is ALL, so Tenjin receives the "IAP" event as well as the
            // direct Transaction call.
            SendEvent("IAP", parameters, providersMask);
        }

        /// <summary>
        /// Wraps a single number as the "value" parameter and then follows the normal dictionary
        /// path.
        /// </summary>
        public static void SendEvent(string key, float value, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"value", value}
            };

            SendEvent(key, parameters, providersMask);
        }

        public static void SendEvent(string key, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL & ~PROVIDERS.TENJIN)
        {
            MainThreadExecutor.ExecuteCoroutine(WaitForInstance(key, parameters, providersMask));
        }

        /// <summary>
        /// Every caller passes providersMask, so the ALL default here is never used. The loop has
        /// no timeout: if any provider never becomes ready, this coroutine keeps polling and its
        /// event is never sent.
        /// </summary>
        private static IEnumerator WaitForInstance(string key, Dictionary<string, object> parameters, PROVIDERS providersMask = PROVIDERS.ALL)
        {
            bool ready = false;
            while (!ready)
            {
                // Creating the instance runs DefineProviders. The coroutine then waits a frame and
                // checks again instead of testing readiness at once.
                if (_instance == null)
                {
                    Init();
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                ready = true;
                // Readiness requires every registered provider, including those outside the mask.
                // If any provider is not ready, the check repeats every 0.05 seconds.
                foreach (var provider in _instance._providers.Values)
                {
                    if (!provider.IsReady)
                    {
                        ready = false;
                    }
                }
                if (!ready)
                    yield return new WaitForSeconds(0.05f);
            }

            // A null dictionary becomes an empty one, so providers never receive null.
            if (parameters == null)
                parameters = new Dictionary<string, object>();

            foreach (var pair in _instance._providers)
            {
                // For example, mask 59 & TENJIN 4 gives 0, so Tenjin is skipped.
                if ((providersMask & pair.Key) == 0)
                    continue;

                // Each provider gets a fresh copy, so one provider changing its dictionary cannot
                // affect the next provider.
                pair.Value.SendEvent(key, new Dictionary<string, object>(parameters));
            }
        }
    }
}
