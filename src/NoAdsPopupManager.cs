/*
 * Shows and hides the no-ads popup through its animator's Show and Hide triggers, and runs the
 * no-ads purchase. An unforced show is skipped when ads are already removed or a game canvas is
 * active. Otherwise it is throttled by a games counter kept in DataCache under
 * RewardedSkinPopupManager's key.
 */
using AlreNor.Services.DevTools.Cache;
using RSG;
using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;
using UnityEngine.Purchasing;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine.Events;
using static AlreNor.Services.GameTools.Easings;
using AlreNor.Services.DevTools;

public class NoAdsPopupManager : Singleton<NoAdsPopupManager>
{
    #region Private Vars
    public Animator animator;
    #endregion Private Vars

    #region Methods

    public void ShowNoAds()
    {
        SubShowNoAds(false);
    }

    /// <summary>
    /// A forced show skips the ownership, in-game and counter checks.
    /// </summary>
    [Button]
    public void ForceShowNoAds()
    {
        SubShowNoAds(true);
    }

    private void SubShowNoAds(bool force = false)
    {
        if (!force) 
        {
            // No Ads already bought
            if (GameManager.Instance.adsManager.hasNoAds
                // Cross Promo
                || GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy)
            {
                return;
            }
            
            // The counter goes up once per call; the popup shows on every NbOfGamesToShow-th call
            // and the counter resets. Example: with 3, calls store 1, then 2, then show and write
            // 0.
            var nbOfGames = (int)DataCache.GetValue(RewardedSkinPopupManager.NbOfGamesToShowKey, 0, false) + 1;
            if (nbOfGames < Singleton<RewardedSkinPopupManager>.Instance.NbOfGamesToShow)
            {
                DataCache.CacheValue(RewardedSkinPopupManager.NbOfGamesToShowKey, nbOfGames);
                return;
            }
            DataCache.CacheValue(RewardedSkinPopupManager.NbOfGamesToShowKey, 0);   
            
        }
        GameManager.Instance.analyticsManager.SendShowNoAdsPopup();
        animator.SetTrigger("Show");
    }

    public void Hide() 
    {
		animator.SetTrigger("Hide");
    }

    public void BuyNoAds()
    {
        // The popup hides whatever the result. On success, JumpOnPage is set to the last shop page
        // before the shop opens, and 0.5 s later the scroll view moves to that page.
        GameManager.Instance.adsManager.buyNoAds().Then((b) =>
        {
            Hide();
            if (!b)
            {
                // NO FEEDBACK
                return;
            }
            var shop = GameManager.Instance.shopManager;
            int page = shop.shopScrollView._screens - 1;
            shop.JumpOnPage = page;
            GameManager.Instance.uiManager.GoToShop();
            Sequence.Create().AddDelay(0.5f).AddAction(() =>
            {
                shop.shopScrollView.ChangePage(page);
            }).Run();
        }).Catch(Debug.LogError);
    }

    #endregion Methods
}
