/*
 * The game's skin shop. At start it makes one Skin per product of the catalogue's skins category,
 * in their order, with the PlayerSkinScriptable whose asset name is the product id, loads their
 * unlock values, takes the activated skin as the selected one (else the first owned) and puts one
 * PlayerCell per skin on the shop page of its kind. UpdateShopUI counts the unlocked skins,
 * refreshes the cells and saves the catalogue, so quantities added by the game's callers are kept.
 * It also previews a skin, opens the shop on the asked page, and unlocks a rewarded skin once
 * enough ads are watched (and tells the server through ShopController).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// The catalogue category whose products are the skins.
    /// </summary>
    public const string SKINS_CATEGORY = "skins";

    [Header("Skins")]
    public List<PlayerSkinScriptable> skinScriptables = new List<PlayerSkinScriptable>();
    public PlayerCell cellPrefab;

    [Header("UI")]
    public TextMeshProUGUI nbUnlockedText;
    /// <summary>
    /// One page per SkinType, in the enum's order; the cells go on them.
    /// </summary>
    public PagedScrollView shopScrollView;
    public Animator previewAnimator;

    /// <summary>
    /// The page the shop opens on next, or -1 for the selected skin's page.
    /// </summary>
    public int JumpOnPage = -1;

    /// <summary>
    /// Null until the catalogue is loaded.
    /// </summary>
    public List<Skin> skins { get; private set; }
    public Skin selected;
    public Skin previewSkin;
    public int nbUnlocked;

    private ShopCatalogue catalogue;
    private bool shopShown;

    private void Start()
    {
        ShopController.GetCatalogue().Then(c =>
        {
            catalogue = c;
            var list = new List<Skin>();
            foreach (ShopProduct product in c.Catalogue[SKINS_CATEGORY].Products.Values.OrderBy(p => p.Order))
            {
                list.Add(new Skin(product, skinScriptables.Find(s => ((UnityEngine.Object)s).name == product.ProductId)));
            }
            return Promise<bool>.All(list.ConvertAll(s => s.LoadThreshold())).Then(loaded => list);
        })
        .Then(list =>
        {
            skins = list;
            selected = skins.Find(s => s.product.IsOwned && s.product.Activated) ?? skins.Find(s => s.product.IsOwned);
            foreach (Skin skin in skins)
            {
                skin.cell = Instantiate(cellPrefab, shopScrollView.content.GetChild(skin.GetPageIndex()));
                skin.cell.skin = skin;
            }
            UpdateShopUI();
        })
        .Catch(err => Debug.LogError("Shop: " + err));
    }

    /// <summary>
    /// When the shop comes into view, it shows the selected skin and opens on JumpOnPage, or on
    /// the selected skin's page.
    /// </summary>
    private void Update()
    {
        bool shown = shopScrollView.gameObject.activeInHierarchy;
        if (shown && !shopShown && selected != null)
        {
            Preview(selected);
            shopScrollView.ChangePage(JumpOnPage >= 0 ? JumpOnPage : selected.GetPageIndex());
            JumpOnPage = -1;
        }
        shopShown = shown;
    }

    /// <summary>
    /// Counts the owned skins into nbUnlocked and its text, refreshes every cell and saves the
    /// catalogue.
    /// </summary>
    public void UpdateShopUI()
    {
        if (skins == null) return;
        nbUnlocked = skins.FindAll(s => s.product.IsOwned).Count;
        nbUnlockedText.text = nbUnlocked + "/" + skins.Count;
        foreach (Skin skin in skins)
        {
            if (skin.cell != null) skin.cell.UpdateUI();
        }
        catalogue.Save();
    }

    /// <summary>
    /// The skin of this product id, or null.
    /// </summary>
    public Skin GetSkinWithId(string id)
    {
        return skins == null ? null : skins.Find(s => s.product.ProductId == id);
    }

    /// <summary>
    /// Shows the skin in the shop's preview, dancing.
    /// </summary>
    public void Preview(Skin skin)
    {
        previewSkin = skin;
        previewAnimator.runtimeAnimatorController = skin.GetFinishAnimatorController();
    }

    /// <summary>
    /// Plays a rewarded ad for the skin; a watched ad counts for it and the last one needed unlocks
    /// it. onDone gets whether the ad was watched (false on an error).
    /// </summary>
    public void WatchRewarded(Skin skin, Action<bool> onDone = null)
    {
        GameManager.Instance.adsManager.StartRewarded("RewardedSkin").Then(shown =>
        {
            if (!shown) return Promise<bool>.Resolved(false);
            skin.CountWatchedAd();
            if (skin.GetRemainingThreshold() > 0)
            {
                UpdateShopUI();
                return Promise<bool>.Resolved(true);
            }
            return skin.product.AddQuantity(1).Then(quantity =>
            {
                UpdateShopUI();
                // The server is told too (here the catalogue already has it), so that a later catalogue from it agrees.
                ShopController.Give(skin.product, 1);
                GameManager.Instance.analyticsManager.SendUnlock(skin.product);
                return true;
            });
        })
        .Then(watched => { if (onDone != null) onDone(watched); })
        .Catch(err =>
        {
            Debug.LogWarning("Rewarded skin: " + err);
            if (onDone != null) onDone(false);
        });
    }
}
