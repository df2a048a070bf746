/* Stands in for the MoPub ad SDK (Android flavour). Ads always fill: requests, shows, banners and the
 * consent dialog call back through MoPubManager's events on the following frames, as an ad network
 * does; the consent dialog answers with its negative choice (Denied). */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Consent status is static state on MoPubAndroid, and every callback goes through one queue on a
/// MoPubManager object made on first use. Actions added while that queue runs wait for the next
/// Update, so a show raises its shown event on the next Update and its dismissed event, or its
/// reward and closed events, on the Update after that.
/// </summary>
public class MoPubBase
{
    public enum BannerType { Size320x50, Size300x250, Size728x90 }
    public enum AdPosition { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }
    public enum RewardedNetwork { AdMob, AppLovin, Chartboost, Facebook, IronSource, Unity, Vungle }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public RewardedNetwork[] NetworksToInit;
    }

    public static class Consent
    {
        public enum Status { Unknown, Denied, Consented }
    }
}

public class MoPubAndroid : MoPubBase
{
    public static bool IsSdkInitialized { get; private set; }
    public static Consent.Status CurrentConsentStatus { get; private set; }
    /// <summary>
    /// This is true once the SDK is initialised and null before, whereas MoPub answers from the
    /// player's region and can give false.
    /// </summary>
    public static bool? IsGdprApplicable { get { return IsSdkInitialized ? true : (bool?)null; } }
    public static bool ShouldShowConsentDialog { get { return CurrentConsentStatus == Consent.Status.Unknown; } }

    public static void InitializeSdk(SdkConfiguration config)
    {
        Debug.Log("[MoPub] SDK initialised with " + (config.NetworksToInit == null ? 0 : config.NetworksToInit.Length) + " network(s)");
        IsSdkInitialized = true;
    }

    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds) { }

    public static void RequestInterstitialAd(string adUnitId) { MoPubManager.InterstitialRequested(adUnitId); }
    public static void RequestRewardedVideo(string adUnitId) { MoPubManager.RewardedRequested(adUnitId); }

    public static void ShowInterstitialAd(string adUnitId)
    {
        Debug.Log("[MoPub] showing interstitial " + adUnitId);
        MoPubManager.InterstitialShown(adUnitId);
    }

    public static void ShowRewardedVideo(string adUnitId)
    {
        Debug.Log("[MoPub] showing rewarded video " + adUnitId);
        MoPubManager.RewardedShown(adUnitId);
    }

    public static void CreateBanner(string adUnitId, AdPosition position) { MoPubManager.BannerCreated(adUnitId); }
    /// <summary>
    /// ShowBanner and DestroyBanner do nothing here, unlike MoPub, where they hide, show or remove
    /// the banner.
    /// </summary>
    public static void ShowBanner(string adUnitId, bool shouldShow) { }
    public static void DestroyBanner(string adUnitId) { }

    public static void LoadConsentDialog() { MoPubManager.ConsentDialogLoaded(); }

    /// <summary>Shows the dialog; the player's answer is the negative one.</summary>
    public static void ShowConsentDialog() { MoPubManager.ConsentDialogShown(Consent.Status.Denied); }

    internal static void SetConsent(Consent.Status status)
    {
        var old = CurrentConsentStatus;
        CurrentConsentStatus = status;
        MoPubManager.ConsentChanged(old, status);
    }

    public static class PartnerApi
    {
        public static void GrantConsent() { SetConsent(Consent.Status.Consented); }
        public static void RevokeConsent() { SetConsent(Consent.Status.Denied); }
    }
}

/// <summary>The SDK's callbacks; a hidden object raises them from the frame loop.</summary>
public class MoPubManager : MonoBehaviour
{
#pragma warning disable CS0067 // the failure, click and expiry callbacks never happen here
    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<string, string> OnAdFailedEvent;
    public static event Action<string> OnAdClickedEvent;
    public static event Action<string> OnAdExpandedEvent;
    public static event Action<string> OnAdCollapsedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, string> OnInterstitialFailedEvent;
    public static event Action<string> OnInterstitialShownEvent;
    public static event Action<string> OnInterstitialClickedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnInterstitialExpiredEvent;
    public static event Action<string> OnRewardedVideoLoadedEvent;
    public static event Action<string, string> OnRewardedVideoFailedEvent;
    public static event Action<string> OnRewardedVideoExpiredEvent;
    public static event Action<string> OnRewardedVideoShownEvent;
    public static event Action<string> OnRewardedVideoClickedEvent;
    public static event Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static event Action<string> OnRewardedVideoClosedEvent;
    public static event Action<string> OnRewardedVideoLeavingApplicationEvent;
    public static event Action<string> OnConsentDialogFailedEvent;
    public static event Action OnConsentDialogLoadedEvent;
    public static event Action OnConsentDialogShownEvent;
    public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
#pragma warning restore CS0067

    private static MoPubManager runner;
    private List<Action> queue = new List<Action>();

    /// <summary>Runs action at the next frame.</summary>
    private static void Later(Action action)
    {
        if (runner == null)
        {
            runner = new GameObject("MoPubManager").AddComponent<MoPubManager>();
            DontDestroyOnLoad(runner.gameObject);
        }
        runner.queue.Add(action);
    }

    private void Update()
    {
        var now = queue;
        queue = new List<Action>();
        foreach (var action in now) action();
    }

    internal static void InterstitialRequested(string id) { Later(() => OnInterstitialLoadedEvent?.Invoke(id)); }
    internal static void RewardedRequested(string id) { Later(() => OnRewardedVideoLoadedEvent?.Invoke(id)); }
    /// <summary>
    /// The banner-loaded event always reports a height of 50, where MoPub reports the real banner
    /// height.
    /// </summary>
    internal static void BannerCreated(string id) { Later(() => OnAdLoadedEvent?.Invoke(id, 50f)); }

    internal static void InterstitialShown(string id)
    {
        Later(() =>
        {
            OnInterstitialShownEvent?.Invoke(id);
            Later(() => OnInterstitialDismissedEvent?.Invoke(id));
        });
    }

    internal static void RewardedShown(string id)
    {
        Later(() =>
        {
            OnRewardedVideoShownEvent?.Invoke(id);
            Later(() =>
            {
                OnRewardedVideoReceivedRewardEvent?.Invoke(id, "reward", 1f);
                OnRewardedVideoClosedEvent?.Invoke(id);
            });
        });
    }

    internal static void ConsentDialogLoaded() { Later(() => OnConsentDialogLoadedEvent?.Invoke()); }

    internal static void ConsentDialogShown(MoPubBase.Consent.Status answer)
    {
        Later(() =>
        {
            OnConsentDialogShownEvent?.Invoke();
            MoPubAndroid.SetConsent(answer);
        });
    }

    internal static void ConsentChanged(MoPubBase.Consent.Status old, MoPubBase.Consent.Status now)
    {
        Later(() => OnConsentStatusChangedEvent?.Invoke(old, now, now == MoPubBase.Consent.Status.Consented));
    }
}
