/*
 * Contract for an ad backend: it is initialized with Apple and Android ids, loads and shows
 * interstitial, rewarded and banner ads, and tracks GDPR consent, returning asynchronous results
 * as RSG promises.
 */
using static AlreNor.Services.ExternalServices.Analytics.GDPREvents;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Services.ExternalServices.Ads
{
	interface IAdsProvider
	{
		void Init(string appleId, string androidId);
		bool IsInterstitialReady { get; }
		bool IsRewardedReady { get; }
		IPromise<bool> DisplayInterstitial();
		IPromise<string> DisplayRewarded();
		void DisplayBanner();
		void RefreshAds();
		void HideBanner();
		bool IsSDKInitialized();
		void SetGDPRConsent(CONSENT_TYPE type);
		CONSENT_TYPE GetGDPRConsent();
		IPromise<bool> ShowGDPRPopUp(bool force = false);
		bool CanShowPopUp();
		IPromise<bool> LoadInterstitial();
		IPromise<bool> LoadRewarded();
	}
}
