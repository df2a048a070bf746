/*
 * The single front of the ad backend (MoPubProvider). Init creates the instance at once and starts the
 * provider; the instance then shows interstitial, rewarded and banner ads, paces interstitials by a
 * minimum and maximum delay, a number of games between them and the first-game flag, and asks for GDPR
 * consent through the custom popup when one was set, otherwise through the provider's own dialog. The
 * provider posts the Notif_* keys with a bool payload on EventListenerCenter.Default.
 */
using AlreNor.Services.Security;
using RSG;
using UnityEngine;
using static AlreNor.Services.ExternalServices.Analytics.GDPREvents;

namespace AlreNor.Services.ExternalServices.Ads
{
    public class AdsCenter
    {
        public enum ADS_TYPE
        {
            Interstitial,
            Rewarded
        }

        public static readonly string Notif_Interstitial_Loaded = "AdsCenter.Interstitial.Loaded";
        public static readonly string Notif_Interstitial_LoadFailed = "AdsCenter.Interstitial.LoadFailed";
        public static readonly string Notif_Interstitial_Started = "AdsCenter.Interstitial.Started";
        public static readonly string Notif_Interstitial_Clicked = "AdsCenter.Interstitial.Clicked";
        public static readonly string Notif_Interstitial_Closed = "AdsCenter.Interstitial.Closed";
        public static readonly string Notif_Rewarded_Loaded = "AdsCenter.Rewarded.Loaded";
        public static readonly string Notif_Rewarded_LoadFailed = "AdsCenter.Rewarded.LoadFailed";
        public static readonly string Notif_Rewarded_Started = "AdsCenter.Rewarded.Started";
        public static readonly string Notif_Rewarded_Clicked = "AdsCenter.Rewarded.Clicked";
        public static readonly string Notif_Rewarded_Error = "AdsCenter.Rewarded.Error";
        public static readonly string Notif_Rewarded_Reward = "AdsCenter.Rewarded.Reward";
        public static readonly string Notif_Rewarded_Closed = "AdsCenter.Rewarded.Closed";

        private static GDPRPopup _customPopup;
        private static Transform _customPopupParent;

        private readonly IAdsProvider _provider;
        private readonly float _minDelay;
        private readonly float _maxDelay;
        private readonly int _nbGamesBetween;
        private readonly bool _adOnFirstGame;
        private float _lastInterstitialTime;
        private int _gamesSinceInterstitial;
        private bool _interstitialShown;

        /// <summary>
        /// The instance made by Init; null before.
        /// </summary>
        public static AdsCenter Instance { get; private set; }

        /// <summary>
        /// True once Init ran and the provider's SDK is up.
        /// </summary>
        public static bool IsInitialized
        {
            get { return Instance != null && Instance._provider != null && Instance._provider.IsSDKInitialized(); }
        }

        private AdsCenter(float minDelay, float maxDelay, int nbGamesBetween, bool adOnFirstGame)
        {
            if (MoPubProvider.Instance != null)
                _provider = MoPubProvider.Instance;
            _minDelay = minDelay;
            _maxDelay = maxDelay;
            _nbGamesBetween = nbGamesBetween;
            _adOnFirstGame = adOnFirstGame;
            _lastInterstitialTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Creates the instance over MoPubProvider.Instance and starts the provider with the store ids.
        /// </summary>
        public static void Init(float minDelay, float maxDelay, int nbGamesBetween, bool adOnFirstGame, string appleId = null, string androidId = null)
        {
            Instance = new AdsCenter(minDelay, maxDelay, nbGamesBetween, adOnFirstGame);
            Instance.Provider.Init(appleId, androidId);
        }

        /// <summary>
        /// Sets the popup that ShowGDPRPopUp instantiates under parent instead of the provider's dialog.
        /// </summary>
        public static void SetCustomGDPR(GDPRPopup popup, Transform parent)
        {
            _customPopup = popup;
            _customPopupParent = parent;
        }

        private IAdsProvider Provider
        {
            get
            {
                if (_provider == null)
                    throw new ProviderNotSetupException();
                return _provider;
            }
        }

        public bool IsInterstitialReady { get { return Provider.IsInterstitialReady; } }

        public bool IsRewardedReady { get { return Provider.IsRewardedReady; } }

        /// <summary>
        /// Counts one more game and tells whether an interstitial is due: on the first games before any
        /// ad when adOnFirstGame is set; never on the first game otherwise; then once minDelay seconds
        /// passed since the last one, when nbGamesBetween games were played or maxDelay seconds passed.
        /// </summary>
        public bool ShouldPlayInterstitial()
        {
            _gamesSinceInterstitial++;
            if (!_interstitialShown)
            {
                if (_adOnFirstGame)
                    return true;
                if (_gamesSinceInterstitial <= 1)
                    return false;
            }
            float elapsed = Time.realtimeSinceStartup - _lastInterstitialTime;
            return elapsed >= _minDelay && (elapsed >= _maxDelay || _gamesSinceInterstitial >= _nbGamesBetween);
        }

        /// <summary>
        /// Shows an interstitial; resolves whether it was shown (false at once when none is loaded).
        /// </summary>
        public IPromise<bool> DisplayInterstitial()
        {
            if (!Provider.IsInterstitialReady)
                return Promise<bool>.Resolved(false);

            return Provider.DisplayInterstitial().Then(shown =>
            {
                if (shown)
                {
                    _interstitialShown = true;
                    _gamesSinceInterstitial = 0;
                    _lastInterstitialTime = Time.realtimeSinceStartup;
                }
                return shown;
            });
        }

        /// <summary>
        /// At the end of a game: shows an interstitial when the pacing allows it.
        /// </summary>
        public IPromise<bool> DisplayEndGameInterstitial()
        {
            return ShouldPlayInterstitial() ? DisplayInterstitial() : Promise<bool>.Resolved(false);
        }

        /// <summary>
        /// Shows a rewarded ad; resolves a DISPLAY_REWARDED token when the player earned the reward, null otherwise.
        /// </summary>
        public IPromise<ActionToken> DisplayRewarded()
        {
            if (!Provider.IsRewardedReady)
                return Promise<ActionToken>.Resolved(null);

            return Provider.DisplayRewarded().Then(reward => reward == null ? null : new ActionToken(ACTION_ID.DISPLAY_REWARDED.ToString()));
        }

        public void DisplayBanner()
        {
            Provider.DisplayBanner();
        }

        public void HideBanner()
        {
            Provider.HideBanner();
        }

        /// <summary>
        /// Asks for GDPR consent when the provider says it is needed, or always with force; resolves true when
        /// the player accepted. Without a popup to show, the ads are loaded at once.
        /// </summary>
        public IPromise<bool> ShowGDPRPopUp(bool force = false)
        {
            if (!force && !Provider.CanShowPopUp())
            {
                LoadInterstitial();
                LoadRewarded(false);
                return Promise<bool>.Resolved(Provider.GetGDPRConsent() == CONSENT_TYPE.ACCEPTED);
            }

            SendGDPRPopupShowEvent(_customPopup != null);
            if (_customPopup != null)
                return Object.Instantiate(_customPopup, _customPopupParent).GetCallBack();

            return Provider.ShowGDPRPopUp(force).Then(accepted =>
            {
                SendGDPRStatusChangedEvent(accepted ? CONSENT_TYPE.ACCEPTED : CONSENT_TYPE.DENIED);
                return accepted;
            });
        }

        /// <summary>
        /// Hands the player's answer to the provider (which reloads the ads) and to analytics.
        /// </summary>
        public void SetGDPRConsent(CONSENT_TYPE type)
        {
            Provider.SetGDPRConsent(type);
            SendGDPRStatusChangedEvent(type);
        }

        public IPromise<bool> LoadInterstitial()
        {
            return Provider.LoadInterstitial();
        }

        /// <summary>
        /// Loads a rewarded ad; without force, one already loaded is kept.
        /// </summary>
        public IPromise<bool> LoadRewarded(bool force)
        {
            if (!force && Provider.IsRewardedReady)
                return Promise<bool>.Resolved(true);
            return Provider.LoadRewarded();
        }
    }
}
