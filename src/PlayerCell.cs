/*
 * Drives one shop cell for a single skin. UpdateUI picks a display mode from the current
 * selection, ownership and skin type; SetMode then shows the matching overlay and fills in its
 * lock text, and the skin image is loaded once. For unowned rewarded skins, Start listens for
 * rewarded-ad load and start events, dimming the cell and showing a loader while no ad is ready.
 * Select handles a tap. It starts the game or previews when the skin is already selected, and
 * offers an ad or the no-ads purchase for locked rewarded or premium skins. It previews other
 * locked skins and selects owned ones, giving haptic feedback.
 */
using UnityEngine;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Ads;
using UnityEngine.UI;
using AlreNor.Services.GameTools.FeedbackHaptic;
using TMPro;
using Sirenix.OdinInspector;

public class PlayerCell : MonoBehaviour
{
    /// <summary>
    /// Each mode maps to exactly one overlay object in SetMode.
    /// </summary>
    private enum Mode
    {
        LockedLevel,
        LockedRewarded,
        Unlocked,
        Selected,
        LockedChallenge,
        LockedRace,
        LockedPremium
    }

    [Header("Levels")]

    public Text levelUnlockText;
    public GameObject levelLockedObj;

    [Header("Rewarded")]

    public TextMeshProUGUI adUnlockText;
    public GameObject adLockedObj;
    public Image adBgImg;
    public Color noRewardedReadyColor;
    public GameObject loader;

    [Header("Challenge")]

    public Text challengeUnlockText;
    public GameObject challengeLockedObj;

    [Header("Race")]

    public GameObject raceLockedObj;
    public Text raceUnlockText;

    [Header("Premium")]

    public GameObject premiumLockedObj;

    [Header("General")]

    public GameObject unlockedObj;
    public GameObject selectedObj;
    public Image playerImg;

    public Skin skin;

    /// <summary>
    /// Set only when GetImage resolves, so calls to UpdateUI made before that each start another
    /// image load.
    /// </summary>
    private bool imageSet;

    public void Start()
    {
        imageSet = false;

        UpdateUI();

        // Only unowned rewarded skins subscribe, and the subscriptions are passed gameObject so
        // they are tied to this cell.
        if (skin.GetType() == SkinType.Rewarded && !skin.product.IsOwned)
        {
            EventListenerCenter.Default.SubscribeUntilDestroy(AdsCenter.Notif_Rewarded_Loaded, gameObject,
                (bool result) =>
                {
                    SetRewardedReady(true);
                });
            EventListenerCenter.Default.SubscribeUntilDestroy(AdsCenter.Notif_Rewarded_Started, gameObject,
                (bool result) =>
                {
                    SetRewardedReady(false);
                });

            // Sets the starting state from current readiness, because a load event may have fired
            // before the subscription.
            SetRewardedReady(AdsCenter.Instance.IsRewardedReady);
        }
    }

    public void UpdateUI()
    {
        var selected = GameManager.Instance.shopManager.selected;
        // Selection is matched by ProductId, not by object reference.
        if (selected != null && selected.product.ProductId == skin.product.ProductId)
        {
            SetMode(Mode.Selected);
        }
        else if (skin.product.IsOwned)
        {
            SetMode(Mode.Unlocked);
        }
        else
        {
            switch (skin.GetType())
            {
                case SkinType.Race:
                    SetMode(Mode.LockedRace);
                    break;
                case SkinType.Challenges:
                    SetMode(Mode.LockedChallenge);
                    break;
                case SkinType.Rewarded:
                    SetMode(Mode.LockedRewarded);
                    break;
                case SkinType.Levels:
                    SetMode(Mode.LockedLevel);
                    break;
                case SkinType.Premium:
                    SetMode(Mode.LockedPremium);
                    break;
                default:
                    // An unhandled skin type removes the cell and clears the skin's
                    // back-reference; the return skips the image load on a destroyed object.
                    if (skin != null)
                    {
                        skin.cell = null;
                    }

                    Destroy(gameObject);
                    return;
            }
        }

        if (imageSet)
            return;

        // The falling sprite is shown as a placeholder while GetImage is pending.
        if (skin.img == null && skin.GetScriptable() != null)
        {
            playerImg.sprite = skin.GetFallinSprite();
        }

        skin.GetImage().Then(s =>
        {
            playerImg.sprite = s;
            imageSet = true;
        });
    }

    public void Select()
    {
        if (GameManager.Instance.shopManager.selected != null &&
            GameManager.Instance.shopManager.selected.product.ProductId == skin.product.ProductId)
        {
            // A second tap on the selected skin starts the game in the current mode, unless a
            // different skin is being previewed; in that case this skin is previewed instead.
            if (GameManager.Instance.shopManager.previewSkin == null ||
                GameManager.Instance.shopManager.previewSkin == skin)
            {
                GameManager.Instance.uiManager.StartGame(GameManager.Instance.levelManager.gameMode);
            } else
            {
                GameManager.Instance.shopManager.Preview(skin);
            }
        }
        else if (!skin.product.IsOwned)
        {
            if (skin.GetType() == SkinType.Rewarded)
            {
                GameManager.Instance.shopManager.WatchRewarded(skin);
            }
            
            else if (skin.GetType() == SkinType.Premium)
            {
                GameManager.Instance.adsManager.buyNoAds();
            }

            else
            {
                // Locked level, challenge and race skins give failure feedback and are previewed
                // only.
                FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
                GameManager.Instance.shopManager.Preview(skin);
            }
        }
        else
        {
            // Owned but unselected: the bool from Select chooses success or failure haptics, and
            // errors are logged and treated as failure.
            skin.Select()
                .Then(b => FeedbackHapticHandler.Trigger(b ? FeedbackHapticType.Success : FeedbackHapticType.Failure))
                .Catch(err =>
                {
                    Debug.LogError(err);
                    FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
                });
        }
    }

    private void SetMode(Mode m)
    {
        bool selected = m == Mode.Selected;
        // Only one flag in this method is true for any mode, so exactly one overlay ends up
        // active. The activeSelf checks skip redundant SetActive calls.
        if (selectedObj.activeSelf != selected)
        {
            selectedObj.SetActive(selected);
        }

        bool unlocked = m == Mode.Unlocked;
        if (unlockedObj.activeSelf != unlocked)
        {
            unlockedObj.SetActive(unlocked);
        }

        // An owned rewarded skin is reset to full colour with the loader hidden.
        if (unlocked && skin.GetType() == SkinType.Rewarded)
        {
            SetRewardedReady(true);
        }

        bool levelLocked = m == Mode.LockedLevel;
        if (levelLockedObj.activeSelf != levelLocked)
        {
            levelLockedObj.SetActive(levelLocked);
        }

        bool rewardLocked = m == Mode.LockedRewarded;
        if (adLockedObj.activeSelf != rewardLocked)
        {
            adLockedObj.SetActive(rewardLocked);
        }

        bool challengeLocked = m == Mode.LockedChallenge;
        if (challengeLockedObj.activeSelf != challengeLocked)
        {
            challengeLockedObj.SetActive(challengeLocked);
        }

        bool raceLocked = m == Mode.LockedRace;
        if (raceLockedObj.activeSelf != raceLocked)
        {
            raceLockedObj.SetActive(raceLocked);
        }
        
        bool premiumLocked = m == Mode.LockedPremium;
        if (premiumLockedObj.activeSelf != premiumLocked)
        {
            premiumLockedObj.SetActive(premiumLocked);
        }
        

        if (rewardLocked)
        {
            int value = skin.GetRemainingThreshold();
            // For example, 2 remaining shows "2", while 0 shows an empty label.
            adUnlockText.text = value >= 1 ? value.ToString() : string.Empty;
        }
        else if (levelLocked)
        {
            // For example, a threshold of 15 gives "LEVEL 15"; challenges use two lines, such as
            // "CHALLENGE\n3".
            levelUnlockText.text = $"LEVEL {skin.GetThreshold()}";
        }
        else if (challengeLocked)
        {
            challengeUnlockText.text = $"CHALLENGE\n{skin.GetThreshold()}";
        }
        else if (raceLocked)
        {
            raceUnlockText.text = $"{skin.GetThreshold()}";
        }
    }

    [Button]
    private void SetRewardedReady(bool ready)
    {
        // Owned skins always count as ready, so an owned cell is never dimmed.
        if (skin.product.IsOwned)
        {
            ready = true;
        }

        playerImg.color = ready ? Color.white : noRewardedReadyColor;
        adBgImg.color = ready ? Color.white : noRewardedReadyColor;

        loader.SetActive(!ready);
    }
}
