/*
 * Wraps the MoPub Android plugin as an IAdsProvider. A persistent singleton MonoBehaviour picks a
 * per-device set of ad unit ids and starts the SDK, and a coroutine loads the rewarded,
 * interstitial and banner units once the SDK reports it is ready. Load and display calls send SDK
 * requests and return RSG promises kept in fields. The static MoPubManager events, subscribed in
 * OnEnable, later settle those promises, update the ready flags and post notifications through
 * EventListenerCenter. A banner that was visible before a full-screen ad is hidden and then
 * recreated when the ad is dismissed or closed, and GDPR consent is read, written and prompted
 * through the same plugin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.DevTools.EventListener;
using RSG;
using UnityEngine;
using static AlreNor.Services.ExternalServices.Analytics.AnalyticsCenter;
using DeviceDetector = AlreNor.Tools.DeviceDetector;
using GDPREvents = AlreNor.Services.ExternalServices.Analytics.GDPREvents;
namespace AlreNor.Services.ExternalServices.Ads
{
    /// <summary>
    /// Inspector-set ad configuration for one device class. Only the first entry of each id array
    /// is read, and a set with isActive false is dropped by SelectPlateform, so loads for it
    /// reject.
    /// </summary>
    [Serializable]
    internal class MoPubPlateformIds
    {
        [SerializeField] internal bool isActive;

        [SerializeField] internal MoPubBase.BannerType bannerType;

        [SerializeField] internal MoPubBase.AdPosition bannerPosition;

        [SerializeField] internal string[] rewardedIds = {"REWARDED_ID"};

        [SerializeField] internal string[] interstitialIds = {"INTER_ID"};

        [SerializeField] internal string[] bannerIds = {"BANNER_ID"};
    }

    /// <inheritdoc cref="IAdsProvider" />
    /// <summary>
    ///     Provides all methods of MoPub to IADsProvider
    /// </summary>
    public class MoPubProvider : MonoBehaviour, IAdsProvider
    {
        /// <summary>
        /// Each id is the first entry of the chosen set's array, or null when no set is chosen. An
        /// empty array throws IndexOutOfRangeException here.
        /// </summary>
        private string RewardedAdUnitId => _choosenMoPubPlateform?.rewardedIds[0];
        private string InterstitialAdUnitId => _choosenMoPubPlateform?.interstitialIds[0];
        private string BannerAdUnitId => _choosenMoPubPlateform?.bannerIds[0];

        /// <summary>
        /// Assigned by the first instance to run Awake and kept for the life of the app.
        /// </summary>
        internal static MoPubProvider Instance;
        [SerializeField] private MoPubPlateformIds iPhone;

        [SerializeField] private MoPubPlateformIds iPad;

        [SerializeField] private MoPubPlateformIds androidPhone;

        [SerializeField] private MoPubPlateformIds androidTablet;
        /// <summary>
        /// A non-null value means a load request is out, so LoadInterstitial and LoadRewarded
        /// return this same promise instead of sending another request.
        /// </summary>
        private Promise<bool> _loadingInterstitialPromise;
        private Promise<bool> _loadingRewardedPromise;
        /// <summary>
        /// Set by SelectPlateform during Init. It is null before Init or when the matching set is
        /// inactive, and then both load methods reject.
        /// </summary>
        private MoPubPlateformIds _choosenMoPubPlateform;
        /// <summary>
        /// Records at display time whether a banner was up, so the dismiss or close callback knows
        /// to recreate it.
        /// </summary>
        private bool wasShowingBanner;
        /// <summary>
        /// Set only at the end of InitCoroutine, after the plugins for all three ad units are
        /// loaded.
        /// </summary>
        private bool adUnitsInitialized;
        private bool isInterstitialReady;

        public bool IsInterstitialReady
        {
            get { return isInterstitialReady; }
        }

        /// <summary>
        /// Replaced on every DisplayInterstitial call and resolved with true by
        /// onInterstitialDismissedEvent.
        /// </summary>
        private Promise<bool> interPromise;

        private bool loadingInterstitial;

        private bool showingBanner;

        public bool IsRewardedReady
        {
            get { return rewardedReady; }
        }

        /// <summary>
        /// Replaced on every DisplayRewarded call and resolved in onRewardedVideoClosedEvent with
        /// the current videoRewarded value.
        /// </summary>
        private Promise<string> rewardedPromise;

        /// <summary>
        /// Reset to null when a rewarded ad is shown and set to a fresh GUID string only by the
        /// reward callback. A close without a reward therefore resolves the promise with null.
        /// </summary>
        private string videoRewarded;

        private bool loadingRewarded;

        private bool rewardedReady;

        /// <summary>
        /// Promise for the consent popup. While it is pending, further ShowGDPRPopUp calls share
        /// it.
        /// </summary>
        private Promise<bool> _gdprPromise;

        public bool IsSDKInitialized()
        {
            // Returns true only after the native SDK reports it is initialized and InitCoroutine
            // has also finished loading the ad-unit plugins.
            return MoPubAndroid.IsSdkInitialized && adUnitsInitialized;
        }

        /// <summary>
        /// Must run before any load or display, because it chooses the id set. The interstitial id
        /// is passed as the SDK configuration unit, so it is null when the chosen set is inactive.
        /// </summary>
        public void Init(string appleId, string androidId)
        {
            SelectPlateform();
            MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration
            {
                AdUnitId = InterstitialAdUnitId,
                NetworksToInit = new []
                {

                    MoPubBase.RewardedNetwork.AppLovin, 
                    MoPubBase.RewardedNetwork.Unity, 
                    MoPubBase.RewardedNetwork.Vungle, 
                    MoPubBase.RewardedNetwork.IronSource, 
                    MoPubBase.RewardedNetwork.Facebook, 
                    MoPubBase.RewardedNetwork.Chartboost, 

                    MoPubBase.RewardedNetwork.AdMob
                }
            });
            // Initialization finishes asynchronously, so the ad-unit plugins are loaded from a
            // coroutine instead of here.
            StartCoroutine(InitCoroutine());
        }

        /// <summary>
        /// Wait for MoPub to dispatch all ads config and load all ad units
        /// </summary>
        /// <returns></returns>
        IEnumerator InitCoroutine()
        {
            // Polls every 0.2 s of real time, so a Time.timeScale of zero does not stall the wait.
            while (!MoPubAndroid.IsSdkInitialized)
            {
                yield return new WaitForSecondsRealtime(0.2f);
            }
            
            // Each call receives a one-element array holding only the first configured id for that
            // format.
            MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(new[] {RewardedAdUnitId});
            MoPubAndroid.LoadInterstitialPluginsForAdUnits(new[] {InterstitialAdUnitId});
            MoPubAndroid.LoadBannerPluginsForAdUnits(new[] {BannerAdUnitId});
            
            adUnitsInitialized = true;
        }

        /// <summary>
        /// Keeps a single provider. The first instance survives scene loads, and any later one
        /// destroys its own GameObject.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                return;
            }

            if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void SelectPlateform()
        {
            // Tablets get the androidTablet set and every other device type gets androidPhone.
            _choosenMoPubPlateform = DeviceDetector.GetDeviceType() == DeviceDetector.DEVICE_TYPE.TABLET ? androidTablet : androidPhone;

            // An inactive set is treated the same as no set, so the id properties return null.
            if (_choosenMoPubPlateform != null && !_choosenMoPubPlateform.isActive)
            {
                _choosenMoPubPlateform = null;
            }
        }

        /// <summary>
        /// The MoPubManager events are static, so each subscription here has a matching removal in
        /// OnDisable. Without it, a disabled or destroyed provider would still receive callbacks.
        /// </summary>
        private void OnEnable()
        {
            // Listen to all impression-tracking events.
            MoPubManager.OnAdLoadedEvent += onAdLoadedEvent;
            MoPubManager.OnAdFailedEvent += onAdFailedEvent;
            MoPubManager.OnAdClickedEvent += onAdClickedEvent;
            MoPubManager.OnAdExpandedEvent += onAdExpandedEvent;
            MoPubManager.OnAdCollapsedEvent += onAdCollapsedEvent;

            // Listen to all interstitial events.
            MoPubManager.OnInterstitialLoadedEvent += onInterstitialLoadedEvent;
            MoPubManager.OnInterstitialFailedEvent += onInterstitialFailedEvent;
            MoPubManager.OnInterstitialShownEvent += onInterstitialShownEvent;
            MoPubManager.OnInterstitialClickedEvent += onInterstitialClickedEvent;
            MoPubManager.OnInterstitialDismissedEvent += onInterstitialDismissedEvent;
            MoPubManager.OnInterstitialExpiredEvent += onInterstitialExpiredEvent;
            
            // Listen to all rewarded video events.
            MoPubManager.OnRewardedVideoLoadedEvent += onRewardedVideoLoadedEvent;
            MoPubManager.OnRewardedVideoFailedEvent += onRewardedVideoFailedEvent;
            MoPubManager.OnRewardedVideoExpiredEvent += onRewardedVideoExpiredEvent;
            MoPubManager.OnRewardedVideoShownEvent += onRewardedVideoShownEvent;
            MoPubManager.OnRewardedVideoClickedEvent += onRewardedVideoClickedEvent;
            MoPubManager.OnRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlayEvent;
            MoPubManager.OnRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedRewardEvent;
            MoPubManager.OnRewardedVideoClosedEvent += onRewardedVideoClosedEvent;
            MoPubManager.OnRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplicationEvent;

            //GDPR
            MoPubManager.OnConsentDialogFailedEvent += GDPRConstentFailed;
            MoPubManager.OnConsentDialogLoadedEvent += GDPRConstentLoaded;
            MoPubManager.OnConsentDialogShownEvent += GDPRConstentShown;
            MoPubManager.OnConsentStatusChangedEvent += GDPRConstentStatusChanged;
        }

        private void OnDisable()
        {
            // Remove all listeners
            MoPubManager.OnAdLoadedEvent -= onAdLoadedEvent;
            MoPubManager.OnAdFailedEvent -= onAdFailedEvent;
            MoPubManager.OnAdClickedEvent -= onAdClickedEvent;
            MoPubManager.OnAdExpandedEvent -= onAdExpandedEvent;
            MoPubManager.OnAdCollapsedEvent -= onAdCollapsedEvent;
            MoPubManager.OnInterstitialLoadedEvent -= onInterstitialLoadedEvent;
            MoPubManager.OnInterstitialFailedEvent -= onInterstitialFailedEvent;
            MoPubManager.OnInterstitialShownEvent -= onInterstitialShownEvent;
            MoPubManager.OnInterstitialClickedEvent -= onInterstitialClickedEvent;
            MoPubManager.OnInterstitialDismissedEvent -= onInterstitialDismissedEvent;
            MoPubManager.OnInterstitialExpiredEvent -= onInterstitialExpiredEvent;
            MoPubManager.OnRewardedVideoLoadedEvent -= onRewardedVideoLoadedEvent;
            MoPubManager.OnRewardedVideoFailedEvent -= onRewardedVideoFailedEvent;
            MoPubManager.OnRewardedVideoExpiredEvent -= onRewardedVideoExpiredEvent;
            MoPubManager.OnRewardedVideoShownEvent -= onRewardedVideoShownEvent;
            MoPubManager.OnRewardedVideoClickedEvent -= onRewardedVideoClickedEvent;
            MoPubManager.OnRewardedVideoFailedToPlayEvent -= onRewardedVideoFailedToPlayEvent;
            MoPubManager.OnRewardedVideoReceivedRewardEvent -= onRewardedVideoReceivedRewardEvent;
            MoPubManager.OnRewardedVideoClosedEvent -= onRewardedVideoClosedEvent;
            MoPubManager.OnRewardedVideoLeavingApplicationEvent -= onRewardedVideoLeavingApplicationEvent;
            MoPubManager.OnConsentDialogFailedEvent -= GDPRConstentFailed;
            MoPubManager.OnConsentDialogLoadedEvent -= GDPRConstentLoaded;
            MoPubManager.OnConsentDialogShownEvent -= GDPRConstentShown;
            MoPubManager.OnConsentStatusChangedEvent -= GDPRConstentStatusChanged;
        }

        /// <summary>
        ///     Displays an Interstitial. Returns it result,a Promise<bool>
        /// </summary>
        /// <returns></returns>
        public IPromise<bool> DisplayInterstitial()
        {
            try
            {
                // A new promise is made before showing. If an earlier one was never settled, it is
                // dropped rather than resolved.
                interPromise = new Promise<bool>();
                // The banner is hidden while the interstitial covers the screen and is restored in
                // onInterstitialDismissedEvent.
                wasShowingBanner = showingBanner;
                if (wasShowingBanner)
                {
                    HideBanner();
                }
                // Showing is asynchronous. The returned promise settles only when the dismissed
                // callback fires.
                MoPubAndroid.ShowInterstitialAd(InterstitialAdUnitId);
                return interPromise;
            }
            catch (Exception error)
            {
                Debug.LogError("Error displaying interstitial: " + error.Message);
                // If starting the ad throws, the caller gets an already-resolved false instead of
                // a pending promise.
                return Promise<bool>.Resolved(false);
            }
        }

        /// <summary>
        ///     Displays a Rewarded ad. Returns a promise of the reward id, which is null when the
        ///     user was not rewarded.
        /// </summary>
        /// <returns></returns>
        public IPromise<string> DisplayRewarded()
        {
            try
            {
                rewardedPromise = new Promise<string>();
                wasShowingBanner = showingBanner;
                // Clearing the reward marker makes a close without a reward callback resolve with
                // null.
                videoRewarded = null;
                if (wasShowingBanner)
                {
                    HideBanner();
                }
                MoPubAndroid.ShowRewardedVideo(RewardedAdUnitId);

                return rewardedPromise;
            }
            catch (Exception error)
            {
                Debug.LogError("Error displaying rewarded: " + error.Message);
                return Promise<string>.Resolved(null);
            }
        }

        /// <summary>
        ///     Displays a Banner.
        /// </summary>
        public void DisplayBanner()
        {
            try
            {
                if (!showingBanner)
                {
                    // If no id set is chosen, reading bannerPosition throws. The catch below logs
                    // it and showingBanner stays false.
                    MoPubAndroid.CreateBanner(BannerAdUnitId,
                        _choosenMoPubPlateform.bannerPosition);
                    // The flag makes repeated calls no-ops until HideBanner clears it.
                    showingBanner = true;
                }
            }
            catch (Exception error)
            {
                Debug.LogError("Error displaying banner: " + error.Message);
            }
        }

        /// <summary>
        /// Hides and show the banner again
        /// </summary>
        public void RefreshAds()
        {
            // If no banner is up, HideBanner returns at once and this simply creates one.
            // Otherwise the old banner is destroyed and a new one is created.
            HideBanner();
            DisplayBanner();
        }

        /// <summary>
        ///     Hides the currently visible ad.
        /// </summary>
        public void HideBanner()
        {
            if (!showingBanner)
            {
                return;
            }
            // The banner is hidden and then destroyed, so DisplayBanner always creates a new
            // native banner instead of reshowing the old one.
            MoPubAndroid.ShowBanner(BannerAdUnitId, false);
            MoPubAndroid.DestroyBanner(BannerAdUnitId);
            showingBanner = false;
        }

#region MoPub Callbacks

        // Events for Interstitial ads
        private void onInterstitialLoadedEvent(string adUnitId)
        {
            Debug.Log("onInterstitialLoadedEvent: " + adUnitId);
            // Marks the interstitial as ready and settles the pending load. The promise field is
            // left set, so LoadInterstitial keeps returning this resolved promise until a shown,
            // dismissed or expired event clears it.
            isInterstitialReady = true;
            loadingInterstitial = false;
            _loadingInterstitialPromise.Resolve(true);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Loaded, true);
        }

        private void onInterstitialFailedEvent(string errorMsg, string s)
        {
            Debug.Log("onInterstitialFailedEvent: " + errorMsg);
            isInterstitialReady = false;
            loadingInterstitial = false;
            // Reports the failed request with the same provider mask as InterstitialRequestAds.
            AnalyticsCenter.InterstitialAdsRequestFailed(null, PROVIDERS.UNITY | PROVIDERS.FACEBOOK | PROVIDERS.WEB_GL | PROVIDERS.ANSWERS | PROVIDERS.GAME_ANALYTICS);
            _loadingInterstitialPromise.Resolve(false);
            // Clearing the field lets the next LoadInterstitial call send a new request.
            _loadingInterstitialPromise = null;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_LoadFailed, true);
        }

        private void onInterstitialShownEvent(string adUnitId)
        {
            Debug.Log("onInterstitialShownEvent: " + adUnitId);
            isInterstitialReady = false;
            // The loaded ad has been used up, so the dedupe field is cleared for the next request.
            _loadingInterstitialPromise = null;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Started, true);
        }

        private void onInterstitialClickedEvent(string adUnitId)
        {
            Debug.Log("onInterstitialClickedEvent: " + adUnitId);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Clicked, true);
        }

        private void onInterstitialDismissedEvent(string adUnitId)
        {
            Debug.Log("onInterstitialDismissedEvent: " + adUnitId);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Closed, true);
            isInterstitialReady = false;
            _loadingInterstitialPromise = null;
            // The next interstitial is requested as soon as this one closes. The display promise
            // is then resolved with true, whatever the user did.
            LoadInterstitial();
            interPromise.Resolve(true);
            // The banner is recreated only if DisplayInterstitial hid it.
            if (!wasShowingBanner)
            {
                return;
            }
            DisplayBanner();
            wasShowingBanner = false;
        }

        private void onInterstitialExpiredEvent(string adUnitId)
        {
            Debug.Log("onInterstitialExpiredEvent: " + adUnitId);
            isInterstitialReady = false;
            _loadingInterstitialPromise = null;
        }

        /// <summary>
        /// Forces interstitial ad load
        /// </summary>
        public IPromise<bool> LoadInterstitial()
        {
            // An unset or inactive id set gives an already-rejected promise, and no SDK request is
            // sent.
            if (_choosenMoPubPlateform == null || !_choosenMoPubPlateform.isActive)
            {
                return Promise<bool>.Rejected(new InactivePlatformException());
            }
            if (_loadingInterstitialPromise != null)
            {
                return _loadingInterstitialPromise;
            }
            AnalyticsCenter.InterstitialRequestAds(null, PROVIDERS.UNITY | PROVIDERS.FACEBOOK | PROVIDERS.WEB_GL | PROVIDERS.ANSWERS | PROVIDERS.GAME_ANALYTICS);
            // Records the analytics request, sends the SDK request and stores a new pending
            // promise. That promise is settled by the loaded or failed callback.
            MoPubAndroid.RequestInterstitialAd(InterstitialAdUnitId);
            loadingInterstitial = true;
            _loadingInterstitialPromise = new Promise<bool>();
            return _loadingInterstitialPromise;
        }

        // Events for banner ads
        private void onAdLoadedEvent(string adUnitId, float height)
        {
            // The banner callbacks only log, so banner state is tracked entirely by showingBanner.
            Debug.Log("onAdLoadedEvent. height: " + height);
        }

        private void onAdFailedEvent(string errorMsg, string s)
        {
            Debug.Log("onAdFailedEvent: " + errorMsg);
        }

        private void onAdClickedEvent(string adUnitId)
        {
            Debug.Log("onAdClickedEvent: " + adUnitId);
        }

        private void onAdExpandedEvent(string adUnitId)
        {
            Debug.Log("onAdExpandedEvent: " + adUnitId);
        }

        private void onAdCollapsedEvent(string adUnitId)
        {
            Debug.Log("onAdCollapsedEvent: " + adUnitId);
        }

        // Events for Rewarded video ads
        private void onRewardedVideoLoadedEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoLoadedEvent: " + adUnitId);
            // Unlike the interstitial path, a successful rewarded load clears the field at once,
            // so the next LoadRewarded call sends a new request.
            _loadingRewardedPromise.Resolve(true);
            _loadingRewardedPromise = null;
            loadingRewarded = false;
            rewardedReady = true;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Loaded, true);
        }

        private void onRewardedVideoFailedEvent(string errorMsg, string s)
        {
            Debug.Log("onRewardedVideoFailedEvent: " + errorMsg);
            _loadingRewardedPromise.Resolve(false);
            _loadingRewardedPromise = null;
            loadingRewarded = false;
            rewardedReady = false;
            AnalyticsCenter.RewardedAdsRequestFailed(null, PROVIDERS.UNITY | PROVIDERS.FACEBOOK | PROVIDERS.WEB_GL | PROVIDERS.ANSWERS | PROVIDERS.GAME_ANALYTICS);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_LoadFailed, true);
        }

        private void onRewardedVideoExpiredEvent(string adUnitId)
        {
            rewardedReady = false;
            // The null-conditional covers an expiry that arrives when no load is pending.
            _loadingRewardedPromise?.Resolve(false);
            _loadingRewardedPromise = null;
            Debug.Log("onRewardedVideoExpiredEvent: " + adUnitId);
        }

        private void onRewardedVideoShownEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoShownEvent: " + adUnitId);
            rewardedReady = false;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Started, true);
        }

        private void onRewardedVideoClickedEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoClickedEvent: " + adUnitId);
            rewardedReady = false;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Clicked, true);
        }

        private void onRewardedVideoFailedToPlayEvent(string errorMsg, string s)
        {
            Debug.Log("onRewardedVideoFailedToPlayEvent: " + errorMsg);
            rewardedReady = false;
            // Sends a game-analytics event whose name holds the SDK error text. The error is then
            // posted to listeners.
            AnalyticsCenter.SendEvent("fail rewarded:" + errorMsg, null, PROVIDERS.GAME_ANALYTICS);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Error, true);
        }

        private void onRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
        {
            Debug.Log("onRewardedVideoReceivedRewardEvent: " + adUnitId + " -> " + label + " -> " + amount);
            // A new GUID per reward gives the caller a distinct reward id for each ad watched.
            videoRewarded = Guid.NewGuid().ToString();
            rewardedReady = false;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Reward, true);
        }

        private void onRewardedVideoClosedEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoClosedEvent: " + adUnitId);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Closed, true);
            // Resolves with the GUID from the reward callback, or null if no reward arrived after
            // DisplayRewarded cleared it. The next rewarded ad is then requested.
            rewardedPromise.Resolve(videoRewarded);
            rewardedReady = false;
            LoadRewarded();
            // Restores the banner only when DisplayRewarded hid it, then clears the flag.
            if (!wasShowingBanner)
            {
                return;
            }
            DisplayBanner();
            wasShowingBanner = false;
        }

        private void onRewardedVideoLeavingApplicationEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoLeavingApplicationEvent: " + adUnitId);
        }

        /// <summary>
        /// Forces rewarded ad load
        /// </summary>
        public IPromise<bool> LoadRewarded()
        {
            if (_choosenMoPubPlateform == null || !_choosenMoPubPlateform.isActive)
            {
                return Promise<bool>.Rejected(new InactivePlatformException());
            }
            if(_loadingRewardedPromise != null)
            {
                return _loadingRewardedPromise;
            }
            AnalyticsCenter.RewardedRequestAds(null, PROVIDERS.UNITY | PROVIDERS.FACEBOOK | PROVIDERS.WEB_GL | PROVIDERS.ANSWERS | PROVIDERS.GAME_ANALYTICS);
            MoPubAndroid.RequestRewardedVideo(RewardedAdUnitId);
            loadingRewarded = true;
            _loadingRewardedPromise = new Promise<bool>();
            return _loadingRewardedPromise;
        }

#endregion

        public void SetGDPRConsent(GDPREvents.CONSENT_TYPE type)
        {
            // ACCEPTED grants consent and DENIED revokes it. Any other value, including UNKNOWN,
            // also grants consent.
            switch (type)
            {
                case GDPREvents.CONSENT_TYPE.ACCEPTED:
                    MoPubAndroid.PartnerApi.GrantConsent();
                    break;
                case GDPREvents.CONSENT_TYPE.DENIED:
                    MoPubAndroid.PartnerApi.RevokeConsent();
                    break;
                default:
                    MoPubAndroid.PartnerApi.GrantConsent();
                    break;
            }
        }

        public GDPREvents.CONSENT_TYPE GetGDPRConsent()
        {
            return GetGDPRConsent(MoPubAndroid.CurrentConsentStatus);
        }

        /// <summary>
        /// Maps the plugin's consent status to the game's enum. Statuses other than Consented and
        /// Denied become UNKNOWN.
        /// </summary>
        private static GDPREvents.CONSENT_TYPE GetGDPRConsent(MoPubBase.Consent.Status status)
        {
            switch (status)
            {
                case MoPubBase.Consent.Status.Consented:
                    return GDPREvents.CONSENT_TYPE.ACCEPTED;
                case MoPubBase.Consent.Status.Denied:
                    return GDPREvents.CONSENT_TYPE.DENIED;
                default:
                    return GDPREvents.CONSENT_TYPE.UNKNOWN;
            }
        }

        /// <summary>
        /// Loading the dialog is the first of three steps: GDPRConstentLoaded shows it, and
        /// GDPRConstentStatusChanged or GDPRConstentFailed settles the promise.
        /// </summary>
        public IPromise<bool> ShowGDPRPopUp(bool force = false)
        {
            // A popup already waiting for an answer is reused, so a second caller gets the same
            // promise and no second dialog is loaded.
            if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
            {
                return _gdprPromise;
            }

            _gdprPromise = new Promise<bool>();
            MoPubAndroid.LoadConsentDialog();
            return _gdprPromise;
        }

        private void GDPRConstentFailed(string error)
        {
            // A failed dialog rejects the popup promise and still requests both ad formats, so ads
            // are loaded even without a consent answer.
            _gdprPromise.Reject(new Exception(error));
            LoadInterstitial();
            LoadRewarded();
        }

        private void GDPRConstentLoaded()
        {
            // Shows the dialog as soon as it finishes loading, which is the second step of
            // ShowGDPRPopUp.
            MoPubAndroid.ShowConsentDialog();
        }

        private void GDPRConstentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollect)
        {
            // Consent changes that arrive before initialization completes are ignored, and any
            // pending popup promise stays pending.
            if (!IsSDKInitialized())
            {
                return;
            }
            if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
            {
                // Resolves with true only when the new status is Consented.
                _gdprPromise.Resolve(newStatus == MoPubBase.Consent.Status.Consented);
            }
            // Reloads go through AdsCenter rather than this provider's own load methods.
            AdsCenter.Instance.LoadInterstitial();
            AdsCenter.Instance.LoadRewarded(false);
        }

        private void GDPRConstentShown()
        {
        }

        public bool CanShowPopUp()
        {
            // When the plugin cannot tell whether GDPR applies (null), it is treated as
            // applicable, so the popup then depends only on ShouldShowConsentDialog.
            bool isApplicable = MoPubAndroid.IsGdprApplicable ?? true;
            bool isConsentRequired = MoPubAndroid.ShouldShowConsentDialog;
            return isApplicable && isConsentRequired;
        }
    }
}
