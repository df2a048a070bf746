/*
 * One skin of the game's shop: a product of the shop catalogue's skins category and the
 * PlayerSkinScriptable of the same asset name, which holds its animations and falling sprite. Its
 * kind is the first product tag naming a SkinType. Its unlock value is the achievement threshold
 * whose prize it is, loaded once, or for a rewarded skin the number of ads to watch, whose count is
 * kept in the cache. Select activates the product, which saves the choice, and refreshes the shop.
 */
using System;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine;

public class Skin
{
    public ShopProduct product;
    /// <summary>
    /// The product's icon, once fetched.
    /// </summary>
    public Sprite img;
    /// <summary>
    /// The shop cell showing this skin, null when it has none.
    /// </summary>
    public PlayerCell cell;

    private readonly PlayerSkinScriptable scriptable;
    private int threshold;

    public Skin(ShopProduct product, PlayerSkinScriptable scriptable)
    {
        this.product = product;
        this.scriptable = scriptable;
    }

    private string WatchedAdsKey
    {
        get { return "RewardedSkinWatchedAds_" + product.ProductId; }
    }

    /// <summary>
    /// The kind of unlock: the first tag that names a SkinType (for example "levels"), else None.
    /// </summary>
    public new SkinType GetType()
    {
        foreach (string tag in product.Tags)
        {
            SkinType type;
            if (Enum.TryParse(tag, true, out type)) return type;
        }
        return SkinType.None;
    }

    public PlayerSkinScriptable GetScriptable()
    {
        return scriptable;
    }

    public Sprite GetFallinSprite()
    {
        return scriptable == null ? null : scriptable.fallingSprite;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return scriptable == null ? null : scriptable.animatorController;
    }

    public RuntimeAnimatorController GetFinishAnimatorController()
    {
        return scriptable == null ? null : scriptable.danceAnimatorController;
    }

    /// <summary>
    /// The product's icon; the falling sprite when the icon cannot be fetched.
    /// </summary>
    public IPromise<Sprite> GetImage()
    {
        if (img != null) return Promise<Sprite>.Resolved(img);
        return product.GetIcon()
            .Then(sprite => { img = sprite; return sprite; })
            .Catch(err => Promise<Sprite>.Resolved(GetFallinSprite()));
    }

    /// <summary>
    /// Makes this owned skin the player's: the product is activated (and saved), then the shop
    /// shows it. Rejects when the product cannot be activated, for example when it is not owned.
    /// </summary>
    public IPromise<bool> Select()
    {
        return ShopController.ActivateProduct(product).Then(activated =>
        {
            ShopManager shop = GameManager.Instance.shopManager;
            shop.selected = this;
            GameManager.Instance.analyticsManager.SendSelect(product);
            shop.Preview(this);
            shop.UpdateShopUI();
            return true;
        });
    }

    /// <summary>
    /// Reads the unlock value from the achievement threshold whose prize this skin is; resolves
    /// false, keeping 0, when there is none.
    /// </summary>
    internal IPromise<bool> LoadThreshold()
    {
        return product.GetAchievementThreshold()
            .Then(t => { threshold = t.ThresholdValue; return true; })
            .Catch(err => Promise<bool>.Resolved(false));
    }

    /// <summary>
    /// The unlock value: the level, challenge or medals count, or the ads to watch for a rewarded
    /// skin (its custom "ads" value).
    /// </summary>
    public int GetThreshold()
    {
        return GetType() == SkinType.Rewarded ? (int)product.CustomData["ads"] : threshold;
    }

    /// <summary>
    /// The ads still to watch before a rewarded skin unlocks; 0 once enough were watched.
    /// </summary>
    public int GetRemainingThreshold()
    {
        return Mathf.Max(0, GetThreshold() - (int)DataCache.GetValue(WatchedAdsKey, 0));
    }

    /// <summary>
    /// Counts one more rewarded ad watched for this skin.
    /// </summary>
    internal void CountWatchedAd()
    {
        DataCache.CacheValue(WatchedAdsKey, (int)DataCache.GetValue(WatchedAdsKey, 0) + 1);
    }

    /// <summary>
    /// The shop page of this skin: one page per SkinType; a None skin goes on the first page.
    /// </summary>
    public int GetPageIndex()
    {
        return Mathf.Max(0, (int)GetType());
    }
}
