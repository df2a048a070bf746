/*
 * Keeps each mode's level progress in DataCache and switches the game's canvases between menu,
 * play, pause, shop and end of level. ModeEnabler holds one mode's current level, which is read
 * from storage on first use and written back on every change. It decides from another mode's
 * progress whether its own mode is unlocked, and ModeManager maps each GameMode to its
 * ModeEnabler. UIManager reads those entries to lock, unlock or mark modes as new. When a level
 * ends, it advances the current mode's level before building the end screen from the new value,
 * then chains achievement and medal promises whose callbacks pick the popup that follows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using TMPro;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using static AlreNor.Services.GameTools.Easings;
using UnityEngine.UI;
using AlreNor.Services.MetaGame.Shop;
[System.Serializable]
public class ModeEnabler
{
    #region Public Vars 

    /// <summary>
    /// Mode whose progress this entry stores; its enum name forms the storage keys below.
    /// </summary>
    public LevelsManager.GameMode mode;

    /// <summary>
    /// Number of inMode levels that must be cleared before this mode counts as unlocked;
    /// ShowEndGame also compares the just-cleared Normal level to it to play the unlock.
    /// </summary>
    public int levelToUnlock;

    /// <summary>
    /// Mode whose progress gates this one; isUnlocked looks it up in ModeManager.unlockModes, so
    /// that dictionary needs an entry for it.
    /// </summary>
    public LevelsManager.GameMode inMode;
    /// <summary>
    /// Its secondLaw level definitions give the level count that isFinished compares against; if
    /// either is null the mode is never finished.
    /// </summary>
    public AlreNor.Services.GameTools.PatternSpawner.PatternSpawnerManager patternSpawner;

    #endregion Public Vars

    #region Private Vars
    [Sirenix.OdinInspector.ShowInInspector, Sirenix.OdinInspector.ReadOnly]
    [UnityEngine.Header("Private vars")]
    private int currentLevel = -1;
    #endregion Private Vars

    #region Shortcuts
    public string saveKey
    {
        get { return mode.ToString() + "ModeUnlockKey"; }
    }

    /// <summary>
    /// Built from the enum name, so each mode keeps its own counter; for example, Challenge gives
    /// "ChallengeCurrentLevel".
    /// </summary>
    public string currentLevelKey
    {
        get { return mode.ToString() + "CurrentLevel"; }
    }


    [Sirenix.OdinInspector.ShowInInspector, Sirenix.OdinInspector.ReadOnly]
    private bool unlocked { get { return isUnlocked(); }  }

    [Sirenix.OdinInspector.ShowInInspector, Sirenix.OdinInspector.ReadOnly]
    private bool finished { get { return isFinished();}  }

    #endregion Shortcuts

    #region Methods
    /// <summary>
    /// Forces a reload from storage and drops any value held in memory.
    /// </summary>
    public void Init()
    {
        GetCurrentLevel(true);
    }
    /// <summary>
    /// Returns the 1-based level the player is on in this mode, which is the next level to play;
    /// storage is read only when nothing valid is cached or force is set, with 1 as the default.
    /// </summary>
    public int GetCurrentLevel(bool force = false)
    {
        if (currentLevel < 1 || force)
        {
            currentLevel = DataCache.GetValue(currentLevelKey, 1, false);
        }

        // A stored value below 1 is repaired by writing 1 back, so callers always get at least 1.
        if(currentLevel < 1)
        {
            SetCurrentLevel(1);
        }

        return currentLevel;
    }

    /// <summary>
    /// Called once per cleared level; storage is written first and then the field, so both hold the
    /// same value. Example: current level 5 becomes 6.
    /// </summary>
    public void IncrementCurrentLevel()
    {
        var level = GetCurrentLevel();
        DataCache.CacheValue(currentLevelKey, level+1, -1, TIME_UNIT.Milliseconds);
        currentLevel = level + 1;
    }

    /// <summary>
    /// Values below 1 are ignored, which keeps the level at 1 or more.
    /// </summary>
    public void SetCurrentLevel(int i)
    {
        // Security
        if(i < 1)
        {
            return;
        }

        DataCache.CacheValue(currentLevelKey, i, -1, TIME_UNIT.Milliseconds);
        currentLevel = i;
    }

    /// <summary>
    /// Unlocked once the gating mode's cleared count (its current level minus one) reaches
    /// levelToUnlock. Example: levelToUnlock 10 needs inMode's current level to be 11, meaning
    /// level 10 has been cleared.
    /// </summary>
    public bool isUnlocked()
    {
        var gatingMode = GameManager.Instance.modeManager.unlockModes[inMode];
        if(gatingMode == null)
        {
            return false;
        }
        return gatingMode.GetCurrentLevel() - 1 >= levelToUnlock;
    }

    /// <summary>
    /// Finished once the current level is past the last defined level: with 20 definitions, current
    /// level 21 means all 20 are cleared.
    /// </summary>
    public bool isFinished()
    {
        if(this.patternSpawner == null || this.patternSpawner.secondLaw == null)
        {
            return false;
        }
        return GetCurrentLevel() > this.patternSpawner.secondLaw.LevelDefinitions.Count;
    }

    #endregion Methods
}

/// <summary>
/// Maps each GameMode to its ModeEnabler; Odin's serialized base class lets this dictionary be
/// filled in the inspector.
/// </summary>
public class ModeManager : Sirenix.OdinInspector.SerializedMonoBehaviour
{
    public Dictionary<LevelsManager.GameMode, ModeEnabler> unlockModes = new Dictionary<LevelsManager.GameMode, ModeEnabler>();

    /// <summary>
    /// Forces every entry to reload its level from storage.
    /// </summary>
    public void Init()
    {
        foreach(var key in unlockModes.Keys)
        {
            unlockModes[key].Init();
        }
    }

    /// <summary>
    /// Entry for the mode LevelsManager is set to; the dictionary indexer throws if that mode has
    /// no entry.
    /// </summary>
    public ModeEnabler GetCurrentMode()
    {
        return this.unlockModes[GameManager.Instance.levelManager.gameMode];
    }
} 
/// <summary>
/// Shows one canvas at a time and owns the end-of-level screen, the progress bar, the ESC key
/// handling and the mode unlock visuals.
/// </summary>
public class UIManager : MonoBehaviour
{


    //Referenced Game Objects
    #region Canvases
    [Header("Canvases")]
    public GameObject mainMenuCanvas;
    public GameObject inGameCanvas;
    public GameObject pauseCanvas;
    public GameObject endGameCanvas;
    public GameObject shopCanvas;
    #endregion

    #region EndGame Holders
    [Header("EndGame Holders")]
    public GameObject standardEndGameHolder;
    public GameObject raceEndGameHolder;
    #endregion

    #region Texts
    [Header("Texts")]
    public TextMeshProUGUI endText;         /// <value> Shows the number of the level about to start </value>
    public TextMeshProUGUI levelClearedText;    /// <value> Shows the number of the level you just cleared </value>
    #endregion

    #region UI elements
    [Header("UI elements")]
    public Image rightArrowImg;  /// <value> Button arrow to move right</value>
    public Image leftArrowImg;   /// <value> Button arrow to move left</value>

    //End Display images
    public Image progressBar;  /// <value>Visually represent how far in the level the player is</value>
    public GameObject pauseButton;

    [Header("Settings buttons")]
    public GameObject[] SettingsButtons;  /// <value> Reference to the rebind buttons of Left and Right movements</value>
    #endregion

    #region Challenge Mode Unlock
    [Header("Challenge Mode Unlock")]
    public GameObject ChallengeModeLocked;
    public Animator ChallengeModeUnlockAnimator;

    public GameObject ChallengeModeFinished;
    public GameObject ChallengeModeNewImg;
    public Text ChallengeLockedLevelText;
    public Text ChallengeFinishedLevelText;
    #endregion 

    #region Race Mode Unlock
    [Header("Race Mode Unlock")]
    public GameObject RaceModeLocked;
    public Animator RaceModeUnlockAnimator;
    public GameObject RaceModeNewImg;
    public Text RaceLockedLevelText;

    [Header("Race")]
    public TextMeshProUGUI RacePlayerFinishedText;
    public TextMeshProUGUI[] RaceEndGameRankNames;
    public TextMeshProUGUI[] RaceEndGameRankNbMedalsTexts;
    public Image[] RaceEndGameRankNbMedalsImages;
    public Animator[] RaceEndGameFinishDances;
    public TextMeshProUGUI nbMedalsText;
    public Image nbMedalsImage;
    public CollectedMoneyAnimator collectedMoneyAnimator;
    public float[] delayBetweenLinesAnimations;
    public GameObject x2MedalsButton;
    #endregion

    #region Misc
    [Header("Misc")]
    public Animator skipButtonAnimator;
    public GameObject shopScrollViewBlockerButton;
    #endregion

    #region Cross Promo
    [Header("Cross Promo")]
    public GameObject crossPromoObj;
    public GameObject crossPromoVideoObj;
    public GameObject middlePlayButton;
    public GameObject rightPlayButton;
    public GameObject shopButton;
    public GameObject shopButtonNoCrossPromo;
    #endregion

    #region Public Vars
    [HideInInspector] // Forcing code visibility while preventing clutter in inspector
    public bool updateProgressBar; /// <value>Determine whether the endGame display method get the player and end transform</value>

    #endregion

    #region Private Vars
    private Transform playerTransform; /// <value>Player's position, used for the progress bar</value>
    private Transform finishTransform;     /// <value>End level marker position, used for the progress bar</value>
    private float finishRendSizeX;     /// <value>End level marker size, used for the progress bar</value>
    private Vector2 spawnPos; /// <value>Check where the player spawns</value>
    private float posDiff;

    private string skipButtonShowKey = "Show";
    #endregion


    /// <summary>
    /// Hides the menu, game, pause and end canvases at start; shopCanvas is left in its scene
    /// state.
    /// </summary>
    private void Awake()
    {
        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
    }

    /// <summary>
    /// Handles endGame page display
    /// </summary>
    public void ShowEndGame()
    {
        GhostTool2D.instance.StopAllReplays();
        // Must run before level is read below: after this increment, GetCurrentLevel() - 1 is the
        // level just cleared. Example: a stored 5 becomes 6, so level is 5.
        GameManager.Instance.modeManager.GetCurrentMode().IncrementCurrentLevel();
             
        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        endGameCanvas.SetActive(true);

        var currMode = GameManager.Instance.levelManager.gameMode;
        int level = GameManager.Instance.modeManager.GetCurrentMode().GetCurrentLevel() -1;
        // Challenge and Race show nbChallengeLevels as the total. Normal rounds level + 1 down to
        // a multiple of NbLevelsToChange and adds one step. Example: level 12 with
        // NbLevelsToChange 5 gives 13 - 3 + 5 = 15.
        int maxLevel = currMode != LevelsManager.GameMode.Normal ? GameManager.Instance.levelManager.nbChallengeLevels :
            (level + 1) - ((level + 1) % GameManager.Instance.colorChanger.NbLevelsToChange) + GameManager.Instance.colorChanger.NbLevelsToChange;
        // set end text
        this.endText.text = "Level " + (level) + " / " + maxLevel;

        PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;  /// <value>Reset camera zoom</value>
        // Tweens the top camera boundary back to its start value linearly over 0.5 s, setting the
        // bottom boundary to the negative of the same value on each step.
        GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary.CountTo(PlayerController.initialBoundary, 0.5f, (val) =>
        {
            GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary = val;
            GameManager.Instance.levelManager.cameraBoundariesSetter.botBoundary = -val;
            
        },null, EasingFunctions.Linear);
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(new Vector2(0, 0));          /// <value>Reset camera position</value>

        // unload the level
        GameManager.Instance.levelManager.UnloadLevel();

        // Cross promo shows only while ads are not removed. Whether its video object is also
        // active picks the button layout, so exactly one button of each play pair and each shop
        // pair is visible.
        crossPromoObj.SetActive(!GameManager.Instance.adsManager.hasNoAds);
        var hasCrossPromo = !GameManager.Instance.adsManager.hasNoAds && crossPromoVideoObj.activeSelf;
        middlePlayButton.SetActive(!hasCrossPromo);
        rightPlayButton.SetActive(hasCrossPromo);
        shopButton.SetActive(hasCrossPromo);
        shopButtonNoCrossPromo.SetActive(!hasCrossPromo);

        // The podium layout is used only for a race that is not saving a replay; every other case
        // uses the standard holder.
        var hasRaceLayout = GameManager.Instance.levelManager.gameMode == LevelsManager.GameMode.Race && !RaceGhostsManager.Instance.saver.saveReplay;

        standardEndGameHolder.SetActive(!hasRaceLayout);
        raceEndGameHolder.SetActive(hasRaceLayout);

        if (hasRaceLayout)
        {
            RaceGhostsManager.Instance.StopRace();
            List<PlayerSkinScriptable> podium = RaceGhostsManager.Instance.podium;
            // Rows stop at the shorter of the podium and the UI rows. delayBetweenLinesAnimations
            // is indexed by the same i, so it needs at least as many entries as rows shown.
            for (int i = 0; i < podium.Count && i < RaceEndGameRankNames.Length; i++)
            {
                // myRank is 1-based, so rank 1 is row 0.
                var isMe = i == RaceGhostsManager.Instance.myRank - 1;
                // Ranks past the end of medalsEarned get its last value. Example: with 4 values,
                // row 6 uses index 3.
                int medal = RaceGhostsManager.Instance.medalsEarned[Mathf.Min(i, RaceGhostsManager.Instance.medalsEarned.Length - 1)];
                // Only the player's own medals are doubled when ads are removed, and that doubled
                // number takes the badge colour.
                bool hasNoAds = isMe && GameManager.Instance.adsManager.hasNoAds;
                if (hasNoAds)
                {
                    medal *= 2;
                }
                // The BGBorder child of the row marks the player's own row.
                var badge = Extensions.FindChildWithName(RaceEndGameRankNames[i].transform.parent, "BGBorder").gameObject;
                badge.SetActive(isMe);
                RaceEndGameRankNbMedalsTexts[i].text = medal.ToString();
                RaceEndGameRankNbMedalsTexts[i].color = hasNoAds ? badge.GetComponent<Image>().color : Color.white;
                RaceEndGameRankNames[i].text = podium[i].name;
                var anim = RaceEndGameRankNames[i].transform.parent.GetComponent<Animator>();
                // A row without an Animator keeps its texts but skips both the show animation and
                // the dance setup below.
                if (anim == null)
                    continue;
                Sequence.Create().AddDelay(delayBetweenLinesAnimations[i]).AddAction(()=>
                {
                    anim.SetTrigger("Show");
                }).Run();
                // Only the first three places get a dance controller, so RaceEndGameFinishDances
                // needs three entries.
                if (i < 3)
                {
                    RaceEndGameFinishDances[i].runtimeAnimatorController = podium[i].danceAnimatorController;
                }
            }
        }



        // The lambdas below capture this variable, so setting it to false in the unlock branches
        // still blocks the random popup when the achievement promises resolve later.
        bool canShowCustomPopup = true;

        // Shared handler for achievement results. Each reward gets one unit added, and only after
        // that completes is it reported to analytics and the shop UI refreshed. All rewarded skins
        // appear in one popup; with no rewards, a random popup may show instead.
        Action<List<ShopProduct> > sendAchievementThen = (List<ShopProduct> rewards) =>
        {
            if (rewards != null && rewards.Count > 0)
            {
                List<Skin> skins = new List<Skin>();
                foreach (var reward in rewards)
                {
                    var product = reward;
                    reward.AddQuantity(1).Then(
                    (int i ) =>
                    {
                        GameManager.Instance.analyticsManager.SendUnlock(product);
                        GameManager.Instance.shopManager.UpdateShopUI();
                    });
                    skins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
                }
                SkinPopupManager.Instance.ShowUnlocks(skins);
            }
            else if(canShowCustomPopup)
            {
                ShowRandomPopup();
            }
        };

        if (currMode == LevelsManager.GameMode.Normal)
        {
            // The unlock plays only when the just-cleared Normal level equals the threshold
            // exactly, which is the first level at which isUnlocked turns true.
            int unlockChallengeLevelToUnlock = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].levelToUnlock;
            bool unlockedChallengeLevel = level == unlockChallengeLevelToUnlock;
            if (unlockedChallengeLevel)
            {
                canShowCustomPopup = false;
                // An unlock blocks the random popup, hides every end button and returns home after
                // 1 s.
                MarkChallengeUnlocked();
                middlePlayButton.SetActive(false);
                rightPlayButton.SetActive(false);
                shopButton.SetActive(false);
                shopButtonNoCrossPromo.SetActive(false);
                Sequence.Create()
                    .AddDelay(1)
                    .AddAction(GameManager.Instance.uiManager.GoToHome).Run();
            }
            int unlockRaceLevelToUnlock = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].levelToUnlock;
            bool unlockedRaceLevel = level == unlockRaceLevelToUnlock;
            if (unlockedRaceLevel)
            {
                canShowCustomPopup = false;
                MarkRaceUnlocked();
                middlePlayButton.SetActive(false);
                rightPlayButton.SetActive(false);
                shopButton.SetActive(false);
                shopButtonNoCrossPromo.SetActive(false);
                Sequence.Create().AddDelay(1)
                    .AddAction(GameManager.Instance.uiManager.GoToHome).Run();
            }
            // An achievement failure is only logged and still falls back to the random popup.
            GameManager.Instance.achievementManager.SendLevelAchievement(level).Then(sendAchievementThen).
                Catch((Exception err) => {
                    Debug.LogWarning("Achievement: " + err);
                    if (canShowCustomPopup) {
                        ShowRandomPopup();
                    }
                    
                });
        }
        else if(currMode == LevelsManager.GameMode.Challenge)
        {
            GameManager.Instance.achievementManager.SendChallengeAchievement(level).Then(sendAchievementThen).
                Catch((Exception err) => 
                {
                    Debug.LogWarning("Challenge Achievement: " + err);
                    if (canShowCustomPopup)
                    {
                        ShowRandomPopup();
                    }
                });
        }
        else if(currMode == LevelsManager.GameMode.Race)
        {
            x2MedalsButton.SetActive(true);
            // The player's own 0-based row, used to pick where the medals fly from.
            int myRank = RaceGhostsManager.Instance.myRank - 1;

            // Reads the stored medal total first, because both the animation and the medals
            // achievement build on it.
            GameManager.Instance.achievementManager.GetNbMedals().Then((int medals) =>
            {
                nbMedalsText.text = medals.ToString();

                // Uses the same clamping and doubling as the podium row, so the counted amount
                // matches the number shown there.
                int earnedMedals = RaceGhostsManager.Instance.medalsEarned[Mathf.Min(myRank, RaceGhostsManager.Instance.medalsEarned.Length - 1)];
                if (GameManager.Instance.adsManager.hasNoAds)
                {
                    earnedMedals *= 2;
                }

                // Set about 4.2 s in: 2.5 s delay, 1 s delay, 0.5 s count-up, then 0.2 s more.
                bool animationDone = false;

                // Medals fly from the player's row to the total icon at 2.5 s, and the counter
                // starts counting 1 s later.
                Sequence.Create().AddDelay(2.5f).AddAction(() => {
                    collectedMoneyAnimator.Animate(RaceEndGameRankNbMedalsImages[myRank].rectTransform, nbMedalsImage.rectTransform, earnedMedals);
                }).AddDelay(1).AddAction(delegate () {
                    medals.CountTo(medals + earnedMedals, 0.5f, (val) => {
                        nbMedalsText.text = val.ToString();
                    }, ()=> { 
                        Sequence.Create().AddDelay(0.2f).AddAction(()=> {
                            animationDone = true;
                        }).Run();
                    });
                }).Run();
                // The achievement for the new total is sent at once, but Wait holds its result
                // until animationDone is true, so popups appear only after the count-up.
                GameManager.Instance.achievementManager.SendMedalsAchievement(medals + earnedMedals).Then((l) =>
                {
                    this.Wait(()=> {
                        return animationDone;
                    }, () => {
                        sendAchievementThen(l);
                    });
                }).
                Catch((Exception err) => {
                    this.Wait(()=> {
                        return animationDone;
                    }, () => {
                        Debug.LogWarning("Challenge Achievement: " + err);
                        if (canShowCustomPopup)
                        {
                            ShowRandomPopup();
                        }
                    });
                });
                
            }).Catch((Exception err) =>
            {
                // If the medal total cannot be read, no animation runs and only the fallback popup
                // may show.
                Debug.LogWarning("Race Medals: " + err);
                if (canShowCustomPopup)
                {
                    ShowRandomPopup();
                }
            });
        }
        
    }

    /// <summary>
    /// Handles shopCanvas display
    /// </summary>
    public void GoToShop()
    {
        // pauseCanvas is left as it is.
        shopCanvas.SetActive(true);
        inGameCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
        mainMenuCanvas.SetActive(false);
    }

    /// <summary>
    /// Besides switching canvases, this also calls GameManager.GoHome; the ESC paths in Update only
    /// switch canvases.
    /// </summary>
    public void GoToHome()
    {
        shopCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
        GameManager.Instance.GoHome();
        mainMenuCanvas.SetActive(true);

    }

    /// <summary>
    /// Handles individual level progress bar reset
    /// </summary>
    public void ResetProgressBar(bool resetVars = false)
    {
        // Clearing the fill is enough between attempts at the same level. resetVars also re-reads
        // the player, finish and spawn positions so that a new level's layout is used.
        progressBar.fillAmount = 0f;
        if (!resetVars)
        {
            return;
        }

        playerTransform = PlayerController.player.transform;
        // The finish marker is found by object name, with "ForceFinish" as the fallback.
        var finish = GameObject.Find("Finish");
        if (finish == null)
        {
            finish = GameObject.Find("ForceFinish");
        }
        finishTransform = finish.transform;                                    // Has to be reset for each level cause the level have move while the progress is being updating
        finishRendSizeX = finishTransform.GetComponent<SpriteRenderer>().size.x / 2;       // The finish position is the one of the pivot (middle of the square) so using size
                                                                                           // allows us to get the real end of the level (like a 200% progress bar doesnt make sens)
        spawnPos = playerTransform.GetComponent<PlayerController>().startingPos;         // Has to be reset for each level cause the level have move while the progress is bein updated
        // Distance from spawn to the finish sprite's left edge. Example: a finish at x 105 with
        // width 10 (half is 5) and spawn at 0 give 100.
        posDiff = finishTransform.position.x - finishRendSizeX - spawnPos.x;
    }

    /// <summary>
    /// Get the percentage of level complete
    /// Could have been made using trigger instead
    /// </summary>
    public float GetPercentageOfProgressBar()
    {
        // Distance covered since spawn divided by posDiff, clamped to 0..1. With the example
        // above, a player at x 50 gives 0.5, and any position behind spawn gives 0.
        float playerProgression = playerTransform.position.x - spawnPos.x;
        return Mathf.Max(0, Mathf.Min(1, playerProgression / posDiff));
    }

    /// <summary>
    /// Start the game in a mode
    /// </summary>
    public void StartGame(LevelsManager.GameMode mode = LevelsManager.GameMode.Normal)
    {
        // The mode is set first, so GetCurrentMode already returns the new mode while the level
        // loads.
        GameManager.Instance.levelManager.SetMode(mode);
        inGameCanvas.SetActive(true);
        endGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        mainMenuCanvas.SetActive(false);
        shopCanvas.SetActive(false);
        GameManager.Instance.levelManager.SubLoadLevel(mode);
    }


    private void Update()
    {
        // Runs only after ResetProgressBar(true) has set both transforms. Max keeps the bar from
        // shrinking when the player moves back.
        if (updateProgressBar && inGameCanvas.activeInHierarchy && playerTransform != null && finishTransform != null)
        {
            float progress = GetPercentageOfProgressBar();
            progressBar.fillAmount = Mathf.Max(progressBar.fillAmount, progress);
        }

        // Pause on ESC key, quit on second ESC key
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // inGame
            if (inGameCanvas.activeInHierarchy)
            {
                // pause
                if(!pauseCanvas.activeInHierarchy)
                {
                    GameManager.Instance.Pause();
                    pauseCanvas.SetActive(true);
                    pauseButton.SetActive(false);
                }
                // unpause
                else
                {
                    GameManager.Instance.UnPause();
                    pauseCanvas.SetActive(false);
                    pauseButton.SetActive(true);
                }
            }
            // endGame
            else if (endGameCanvas.activeInHierarchy)
            {
                // From the end screen, the ad display runs first, and the menu appears whether it
                // succeeds or fails.
                var backToMenu = new System.Action(() => {
                    inGameCanvas.SetActive(false);
                    pauseCanvas.SetActive(false);
                    endGameCanvas.SetActive(false);
                    mainMenuCanvas.SetActive(true);
                    shopCanvas.SetActive(false);
                });
                
                GameManager.Instance.adsManager.ShowEndGameDisplay().Then((b) => backToMenu()).Catch((err) => backToMenu()) ;
            }
            // shop
            else if (shopCanvas.activeInHierarchy)
            {
                // Leaving the shop goes straight to the menu without calling GoHome.
                inGameCanvas.SetActive(false);
                pauseCanvas.SetActive(false);
                endGameCanvas.SetActive(false);
                mainMenuCanvas.SetActive(true);
                shopCanvas.SetActive(false);
            }
            //quit
            else
            {
                
                // Reached only when the game, end and shop canvases are all inactive, for example
                // on the main menu.
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// The animator's "Show" bool moves the skip button in and out.
    /// </summary>
    public void ShowSkipButton()
    {
        skipButtonAnimator.SetBool(skipButtonShowKey, true);
    }

    public void HideSkipButton()
    {
        skipButtonAnimator.SetBool(skipButtonShowKey, false);
    }

    /// <summary>
    /// Reactivates the skip button object and, once the player has died at least
    /// nbOfDeathBeforeSkip times, shows it one frame later. Example: with a limit of 3, the third
    /// death brings it back.
    /// </summary>
    public void RestoreSkipButton()
    {
        var player = FindObjectOfType<PlayerController>();
        var showSkipButton = player.deathCount >= player.nbOfDeathBeforeSkip;
        skipButtonAnimator.gameObject.SetActive(true);
        if (showSkipButton)
        {
            Sequence.Create().AddFrameDelay(1).AddAction(ShowSkipButton).Run();
        }
    }

    /// <summary>
	/// Handles the activation and desactivation of Settings UI.
	/// </summary>
	public void ToggleSettingsButtons()
    {
        // Each button is flipped separately, so buttons that start out of step stay out of step;
        // null or destroyed entries are skipped.
        foreach (var obj in SettingsButtons)
        {
            if (obj != null && !obj.IsDestroyed())
            {
                obj.SetActive(!obj.activeSelf);
            }
        }
    }

    /// <summary>
    /// Checks run in the order locked, finished, new, so a finished mode never shows the new
    /// marker.
    /// </summary>
    public void UpdateChallengeUI()
    {
        var entry = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge];
        if (!entry.isUnlocked())
        {
            SetChallengeLocked();
            return;
        }
        if (entry.isFinished())
        {
            SetChallengeFinished();
            return;
        }
        MarkChallengeNew();
    }

    /// <summary>
    /// Passing false hides the lock overlay without touching the New image. In both cases the
    /// unlock animator is stopped and the threshold text is refreshed.
    /// </summary>
    void SetChallengeLocked(bool locked = true)
    {
        if(ChallengeModeUnlockAnimator != null)
        {
            ChallengeModeUnlockAnimator.enabled = false;
        }
        if (locked)
        {
            ChallengeModeNewImg.SetActive(false);
        }
        ChallengeModeLocked.SetActive(locked);
        ChallengeModeFinished.SetActive(false);
        ChallengeLockedLevelText.text = "LEVEL " + GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].levelToUnlock;
        
    }

    /// <summary>
    /// Re-enables the animator that SetChallengeLocked and SetChallengeFinished disable.
    /// </summary>
    public void MarkChallengeUnlocked()
    {
        if(ChallengeModeUnlockAnimator != null)
        {
            ChallengeModeUnlockAnimator.enabled = true;
        }
    }

    void MarkChallengeNew()
    {
        // "New" means no challenge level has been cleared yet (the current level is still 1).
        // Otherwise the lock and finished objects are left as they are.
        bool isNew = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].GetCurrentLevel() <= 1; 
        ChallengeModeNewImg.SetActive(isNew);

        if (isNew)
        {
            this.SetChallengeLocked(false);
        }
    }

    void SetChallengeFinished()
    {
        if(ChallengeModeUnlockAnimator != null)
        {
            ChallengeModeUnlockAnimator.enabled = false;
        }
        ChallengeModeNewImg.SetActive(false);
        ChallengeModeLocked.SetActive(false);
        ChallengeModeFinished.SetActive(true);
        // The count comes from LevelsManager's challenge pattern manager, not from the
        // ModeEnabler.patternSpawner that isFinished reads. Example: 30 definitions show "30 /
        // 30".
        var levelDefinitions = GameManager.Instance.levelManager.patternManagers[LevelsManager.GameMode.Challenge].secondLaw.LevelDefinitions;
        var levelNumber = levelDefinitions.Count;
        ChallengeFinishedLevelText.text = "" + levelNumber + " / " + levelNumber;
    }

    ////////////////////////////////////////////////////////////////////
    // RACE
    ////////////////////////////////////////////////////////////////////
    public void UpdateRaceUI()
    {
        // Race has no finished state: it is either locked or checked for the new marker.
        var entry = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race];
        if (!entry.isUnlocked())
        {
            SetRaceLocked();
            return;
        }
        
        MarkRaceNew();
    }

    /// <summary>
    /// Same as SetChallengeLocked, but there is no finished object to hide.
    /// </summary>
    void SetRaceLocked(bool locked = true)
    {
        if (RaceModeUnlockAnimator != null)
        {
            RaceModeUnlockAnimator.enabled = false;
        }
        if (locked)
        {
            RaceModeNewImg.SetActive(false);
        }
        RaceModeLocked.SetActive(locked);
        RaceLockedLevelText.text = "LEVEL " + GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].levelToUnlock;

    }

    public void MarkRaceUnlocked()
    {
        if (RaceModeUnlockAnimator != null)
        {
            RaceModeUnlockAnimator.enabled = true;
        }
    }

    void MarkRaceNew()
    {
        // "New" means no race level has been cleared yet.
        bool isNew = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].GetCurrentLevel() <= 1;
        RaceModeNewImg.SetActive(isNew);

        if (isNew)
        {
            this.SetRaceLocked(false);
        }
    }

    void ShowRandomPopup()
    {
        // Range(int, int) excludes 999, so rand is 0..998: the 500 even values show the rewarded
        // skin popup and the 499 odd values show the no-ads popup.
        int rand = UnityEngine.Random.Range(0, 999);
        if ((rand %2) == 0)
        {
            RewardedSkinPopupManager.Instance.ShowRandomRewarded();
        }
        else
        {
            NoAdsPopupManager.Instance.ShowNoAds();
        }
    }
}
