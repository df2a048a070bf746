/*
 * Offers a random unowned rewarded skin in a popup, but only on every NbOfGamesToShow-th call that
 * passes the gating checks. The count is kept in DataCache. ShowRandomRewarded picks the skin, and
 * ShowRewardedSkin applies the checks, loads the image and dance animator, and triggers the
 * animator. WatchRewarded uses the stored toShow skin: it hides the popup and, on success, opens
 * the shop at that skin's page.
 */
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Ads;
using UnityEngine.UI;
using AlreNor.Services.DevTools.Cache;

public class RewardedSkinPopupManager : Singleton<RewardedSkinPopupManager>
{
    public Animator animator;
    public Image img;
    public Animator danceAnimator;

    private Skin toShow;

    public static string NbOfGamesToShowKey = "NbOfGamesToShowRewardedPopup";
    public int NbOfGamesToShow = 3;

    public void ShowRandomRewarded()
    {
        Skin skinSelected = null;

        if (!AdsCenter.Instance.IsRewardedReady)
            return;

        List<Skin> all = GameManager.Instance.shopManager.skins;
        // Shuffle is called on the shop manager's own list, not a copy, so the first match depends
        // on the shuffled order.
        all.Shuffle();

        foreach (var skin in all)
        {
            if (skin.GetType() == SkinType.Rewarded && !skin.product.IsOwned)
            {
                skinSelected = skin;
                break;
            }
        }

        if (skinSelected == null)
            return;

        ShowRewardedSkin(skinSelected);
    }

    void ShowRewardedSkin(Skin s)
    {
        // These checks return before the counter is read, so blocked calls do not count toward the
        // next showing.
        if (!AdsCenter.Instance.IsRewardedReady || GameManager.Instance.adsManager.hasNoAds ||
            GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy)
            return;

        // toShow is stored even when the type or ownership check below returns early.
        toShow = s;

        if (s.GetType() != SkinType.Rewarded || s.product.IsOwned)
            return;

        // With NbOfGamesToShow at 3 and nothing stored, calls store 1 and then 2; the third call
        // reaches 3, resets the count to 0 and shows the popup.
        int nbOfGames = (int)DataCache.GetValue(NbOfGamesToShowKey, 0) + 1;
        if (nbOfGames < NbOfGamesToShow)
        {
            DataCache.CacheValue(NbOfGamesToShowKey, nbOfGames);
            return;
        }

        DataCache.CacheValue(NbOfGamesToShowKey, 0);

        GameManager.Instance.analyticsManager.SendShowRewardedPopup(toShow);

        s.GetImage().Then(sprite =>
        {
            img.sprite = sprite;
        });

        danceAnimator.runtimeAnimatorController = s.GetFinishAnimatorController();

        animator.SetTrigger("Show");
    }

    public void Hide()
    {
        animator.SetTrigger("Hide");
    }

    public void WatchRewarded()
    {
        GameManager.Instance.shopManager.WatchRewarded(toShow, b =>
        {
            Hide();

            if (!b)
                return;

            var shop = GameManager.Instance.shopManager;
            int page = toShow.GetPageIndex();
            // JumpOnPage is set before the shop opens, and the page change runs again after a 0.5
            // s delay.
            shop.JumpOnPage = page;

            GameManager.Instance.uiManager.GoToShop();

            Sequence.Create().AddDelay(0.5f).AddAction(() =>
            {
                shop.shopScrollView.ChangePage(page);
            }).Run();
        });
    }
}
