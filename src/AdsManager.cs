/*
 * Decides when the player sees ads and handles the purchase that removes them. Start initializes
 * the ads and rating services and reads a cached flag. It then either turns ads off at once or
 * sets up in-app purchases and listens for the no-ads product to be bought. End-of-game calls
 * count finished games in the cache and use the displays table to pick an interstitial, a rate
 * popup or nothing. Direct interstitial and rewarded calls send analytics when the ad shows. Once
 * ActivateNoAds runs, hasNoAds is true and every interstitial path resolves false immediately.
 */
using RSG;
using AlreNor.Libs.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.IAP;
using UnityEngine.Purchasing;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame.Rating;
using AlreNor.Services.Security;
using AlreNor.Services.DevTools;

/// <summary>
/// ========== ADS MANAGER ==========
/// To manage ads.
/// </summary>
public class AdsManager : MonoBehaviour
{
    #region Public API
    /// <summary>
    /// Cache key of the saved no-ads flag: ActivateNoAds writes true under it and Start reads it
    /// back on later launches.
    /// </summary>
    public static string noAdsKey = "DidBuyNoAds";
    /// <summary>
    /// Product id registered with IAP as non-consumable, and matched against purchase notifications
    /// in Start.
    /// </summary>
    public static string noAdsBundle = "com.tortaro.grap1.no.ads";
    /// <summary>
    /// Cache key of the finished-game count used to index displays; changing the string loses
    /// counts already saved.
    /// </summary>
    private static string numberOfGamesFinishedKey = "nubmerOfGamesFinishedKey";
    public static string noAdsPrice = "$2.99";

    public bool adOnFirstGame;
    public GameObject[] noAdsButtons;

    [Header("GDPR")]
    public GDPRPopup gdprPopup;

    /// <summary>
    /// displays is indexed by how many games were finished before the current one; a count past its
    /// end falls back to Interstitial.
    /// </summary>
    [Header("Display according to games played")]
    public DisplayType[] displays;

    /// <summary>
    /// Interstitial calls resolve false until this many seconds of real time have passed since
    /// launch; the value is also handed to AdsCenter.Init with the max delay and the games-between
    /// count.
    /// </summary>
    public int minDelayBetweenInterstials = 10;
    public int maxDelayBetweenInterstials = 30;
    public int nbGamesBetweenInterstitials = 3;

    /// <summary>
    /// Gets a value indicating whether this instance has no ads.
    /// </summary>
    public bool hasNoAds { get; private set; }

    [Header("Rate Popup")]
    public string rateTitle = "Like Stickman Hook?";
    public string rateMessage = "Please take a second to rate the app on the store!";
    /// <summary>
    /// The number of level before showing the rate popup the first time.
    /// </summary>
    public int nbOfGamesToShowRate = 10;
    #endregion


    #region Methods
    private void Start()
    {
        AdsCenter.Init(minDelayBetweenInterstials, maxDelayBetweenInterstials, nbGamesBetweenInterstitials, adOnFirstGame);
        AdsCenter.Instance.ShowGDPRPopUp();

		// Defaults to false when nothing is cached, so a fresh install shows ads.
		hasNoAds = (bool)DataCache.GetValue(noAdsKey, false);

        RatingPopUp.Init(0);

		// IAP is only set up here while ads are still on; buyNoAds initializes it on demand if it
		// is not ready.
		if (!hasNoAds) {
            InitInAp();
            
            // Any purchase of the no-ads product that IAPManager reports turns ads off, not only
            // one started by buyNoAds; the subscription ends when this object is destroyed.
            EventListenerCenter.Default.SubscribeUntilDestroy(IAPManager.ProductPurchasedNotification, gameObject, (Product product) =>
            {
                if (product.definition.id == noAdsBundle) { ActivateNoAds(); }
            });
        }
        else
        {
            ActivateNoAds();
        }
	}

    /// <summary>
    /// Registers only the no-ads product; the returned promise settles when IAPManager.Init does.
    /// </summary>
    private IPromise<ConfigurationBuilder> InitInAp()
    {
        var IAPProducts = new List<IAPProduct>();
        IAPProducts.Add(new IAPProduct(noAdsBundle, ProductType.NonConsumable));
        return IAPManager.Init(IAPProducts);
    }
    /// <summary>
    /// No-ads players and the first minDelayBetweenInterstials seconds get an immediate false, and
    /// in those cases the finished-game count does not advance.
    /// </summary>
    public IPromise<bool> ShowEndGameDisplay() {
        if (hasNoAds || Time.realtimeSinceStartup < minDelayBetweenInterstials) { return Promise<bool>.Resolved(false); }
        // For example, with three entries in displays and a stored count of 1, displays[1] is used
        // and 2 is stored; any count of 3 or more gives Interstitial.
        JSONNode val = DataCache.GetValue(numberOfGamesFinishedKey, 0);
        DisplayType display = GetDisplayType((int)val);

        // The count is saved before any ad is tried, so a failed or skipped ad still uses up its
        // slot in displays.
        DataCache.CacheValue(numberOfGamesFinishedKey, (int)val + 1, -1);

        Promise<bool> prm = new Promise<bool>();
        // Resolves prm with whether the ad showed, and ad errors resolve it false instead of
        // rejecting it.
        Action interstitialDisplay = delegate
        {
            AdsCenter.Instance.DisplayEndGameInterstitial()
                .Then(shown => {
                    prm.Resolve(shown);
                    if (shown) { IncrementAdsCount(); }
                }).Catch(err => { prm.Resolve(false); });
        };


        // None returns its own resolved promise, so prm is not returned on this path.
        if (display == DisplayType.None) { return Promise<bool>.Resolved(false); }
        if (display == DisplayType.PopupRate)
        {
            // force skips the level check. The callback gets true about 1.5 seconds after the
            // popup resolves, and false if it rejects.
            ShowRatePopup((bool shown) => {
                prm.Resolve(shown);
                
            }, true);
        }
        else if (display == DisplayType.PopupNoAds)
        {
            // PopupNoAds shows the same interstitial as the default branch.
            interstitialDisplay();
        }
        else
        {
            interstitialDisplay();
        }

        return prm;
	}

    public IPromise<bool> ShowInterstitial()
    {
        // Each guard returns a resolved false without asking the ad service to display anything,
        // so callers can always chain on the result.
        if (hasNoAds || !AdsCenter.IsInitialized || !AdsCenter.Instance.IsInterstitialReady || Time.realtimeSinceStartup < minDelayBetweenInterstials) { 
            return Promise<bool>.Resolved(false);
        }
        return AdsCenter.Instance.DisplayInterstitial()
                    .Then((shown) => { 
                        if (shown){
                            // Analytics and the shown-ads count change only when the ad actually
                            // appeared; the placement is always reported as Death.
                            AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Interstitial, "Death", null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
                            IncrementAdsCount();
                        }
                        return shown; 
                    });
    }

    void IncrementAdsCount()
    {
        // Running total of shown interstitials, kept in the cache across sessions.
        string key = "AdsShownCountKey";
        JSONNode adsShownCount = DataCache.GetValue(key, 0);
        adsShownCount = (int)adsShownCount + 1;
        DataCache.CacheValue(key, adsShownCount, -1);

        // Fires only on the call where the total reaches exactly 40, not on later ads.
        if (adsShownCount == 40) { AnalyticsCenter.SendEvent("PROFITABLE_USER");}
    }

    #region Popup
    public void ShowRatePopup(Action<bool> a = null, bool force = false) {
        // Reads the current level of Normal mode, whichever mode is being played.
        int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel();
		if (!force) {
            // For example, with nbOfGamesToShowRate 10, levels 20 and 30 pass, while 10 and 25
            // return without ever calling a.
            if (level <= nbOfGamesToShowRate ||
                level % nbOfGamesToShowRate != 0) { return; }
        }
        RatingPopUp.ShowRatePopUp(rateTitle, rateMessage)
                .Then((state) => {
                    GameManager.Instance.analyticsManager.ShowRatePopup();
                    // Success is reported 1.5 seconds after the popup's promise resolves, whatever
                    // state it reports.
                    Sequence.Create().AddDelay(1.5f)
                        .AddAction(() => {
                            if (a != null) { a(true); }

                        })
                        .Run();
                })
                .Catch(err => {
                    if (a != null) { a(false); } 
                });
    }
    /// <summary>
    /// Resolves true for a non-null token and false for a null one, and rejects with the display
    /// error.
    /// </summary>
    public IPromise<bool> StartRewarded(string location) { 
        Promise<bool> prm = new Promise<bool>();
        AdsCenter.Instance.DisplayRewarded().Then((ActionToken token) => {
            prm.Resolve(token != null);
            if (token != null)
            {
                AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Rewarded, location, null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
            }
        }).Catch((err) => { prm.Reject(err); });
        return prm;
    }

    /// <summary>
    /// Void wrapper that a UI button event can call; the promise result is discarded.
    /// </summary>
    public void RestorePurchasesNoPromise() {
        RestorePurchases();
    }
    /// <summary>
    /// Restores the purchases of In app products. Use this when the player has changed phone.
    /// </summary>
    /// <returns>The purchases.</returns>
	public IPromise<bool> RestorePurchases()
	{
        return IAPManager.Instance.RestorePurchases();
	}

	/// <summary>
	/// Buy the no ads product.
	/// </summary>
	public IPromise<bool> buyNoAds()
    {
        // Resolves false when ads are already removed.
        if (hasNoAds) { return Promise<bool>.Resolved(false); }
        Promise<bool> prm = new Promise<bool>();
        // Blocks shop scrolling while the purchase is pending; each completion and error path
        // below turns the blocker off again.
        GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(true);
        Action action = delegate
        {
            IAPManager.Instance.BuyProductID(noAdsBundle)
                .Then((result) =>
                {
                    GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
                    // Only a Complete result opens the shop's premium page, turns ads off and
                    // resolves true; any other result resolves false.
                    if (result == PurchaseProcessingResult.Complete)
                    {
                        ShowPremiumSkins();
                        ActivateNoAds();
                        prm.Resolve(true);
                        GameManager.Instance.analyticsManager.BuyNoAds();
                    }
                    else
                    {
                        prm.Resolve(false);
                    }
                })
                .Catch((e) =>
                {
                    GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
                    prm.Reject(e);
                });
        };

        // IAP is initialized first when Start skipped it or it is not ready yet, and the purchase
        // runs after that.
        if (IAPManager.Instance == null || !IAPManager.Instance.IsInitialized())
        {
            InitInAp()
                .Then(c => { 
                    action();
                })
                .Catch(e =>
                {
                    GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
                    prm.Reject(e);
                });
        }
		else
        {
            action();
        }

        return prm;
    }
    public void buyNoAdsNoPromise()
    {
        // Entries that are null, destroyed or lack a Button are left out.
        var buttons = new List<UnityEngine.UI.Button>();
        foreach (GameObject b in noAdsButtons)
        {
            if (b == null || b.IsDestroyed()) { continue; }
            var button = b.GetComponent<UnityEngine.UI.Button>();
            if (button == null) { continue; }
            buttons.Add(button);
        }
        // The buttons stay disabled during the purchase and are enabled again on false or error;
        // on success ActivateNoAds destroys them.
        foreach (UnityEngine.UI.Button b in buttons) { b.interactable = false; }


        IPromise<bool> bought = buyNoAds();

        bought
            .Then(b => { if (!b) { foreach (UnityEngine.UI.Button b2 in buttons) { b2.interactable = true; } } })
            .Catch((err) => { foreach (UnityEngine.UI.Button b in buttons) { b.interactable = true; } });
    }



    /// <summary>
    /// Activates all the changes to the in game UI if the player no longer wants ads.
    /// </summary>
    void ActivateNoAds()
    {
        // Saved so that Start turns ads off directly on later launches.
        DataCache.CacheValue(noAdsKey, true);
        hasNoAds = true;
        foreach (GameObject b in noAdsButtons)
        {
            if (b != null && !b.IsDestroyed()) { Destroy(b); }
        }

        // The end-game screen is only rearranged when it is already showing; otherwise its layout
        // is left unchanged.
        if (GameManager.Instance.uiManager.endGameCanvas.activeInHierarchy)
        {
            GameManager.Instance.uiManager.crossPromoObj.SetActive(false);
            GameManager.Instance.uiManager.middlePlayButton.SetActive(true);
            GameManager.Instance.uiManager.rightPlayButton.SetActive(false);
            GameManager.Instance.uiManager.shopButton.SetActive(false);
            GameManager.Instance.uiManager.shopButtonNoCrossPromo.SetActive(true);
        }
        GameManager.Instance.achievementManager.SendPremiumAchievement();
    }

    /// <summary>
    /// Shows the premium skins.
    /// </summary>
    void ShowPremiumSkins()
    {
        ShopManager shop = GameManager.Instance.shopManager;
		// buyNoAds jumps to shop page 4. JumpOnPage is set before GoToShop, and the page change is
		// applied again after 0.5 seconds.
		int page = (int)SkinType.Premium;
        shop.JumpOnPage = page;
        GameManager.Instance.uiManager.GoToShop();
        Sequence.Create().AddDelay(0.5f).AddAction(() => { shop.shopScrollView.ChangePage(page); }).Run();
    }
    #endregion
    #endregion
    #region Helpers

    /// <summary>
    /// Gets the display type according to the number of games finished.
    /// </summary>
    /// <returns>The display type.</returns>
    /// <param name="nbGames">Nb games.</param>
    private DisplayType GetDisplayType(int nbGames) {
        // A negative count, a count past the end, or an empty displays array falls back to
        // Interstitial.
        if (nbGames < 0 || nbGames >= displays.Length) { return DisplayType.Interstitial; }
        return displays[nbGames];
    }

    public void ShowGDPRPopup() {
        // Passes true, unlike the call made in Start.
        AdsCenter.Instance.ShowGDPRPopUp(true);
    }

    #endregion
}
