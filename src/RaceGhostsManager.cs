/*
 * Runs ghost races: Init picks the player's spawn point and one recorded ghost save for each other
 * spawn point, then loads their replay data asynchronously; StartRace waits frame by frame until
 * loading completes, plays the countdown, starts the replays and schedules each ghost's finish
 * after its recorded duration. PlayerFinished and OnFinish share the finished counter that gives
 * each racer's place, and currentRaceKey lets StopRace or a later race void pending finish timers.
 * The class also keeps a persisted rewarded-ad multiplier for extra medals and, in the editor,
 * checks that recordings exist for every level, difficulty and spawn point.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using static AlreNor.Services.GameTools.Easings;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Sequence = AlreNor.Services.DevTools.Sequence;
using TMPro;

public partial class RaceGhostsManager: SerializedSingleton<RaceGhostsManager>
{
    /// <summary>
    /// Number of ghosts per race; there are nbOpponents + 1 spawn points, one of them taken by the
    /// player.
    /// </summary>
    public int nbOpponents = 1;
    public GhostSaver saver;

    /// <summary>
    /// Medals by finishing place, indexed by rank minus one; ranks past the end use the last entry.
    /// </summary>
    [Header("Medals earned")]
    public int[] medalsEarned;

    [Header("Difficulties' Weight")]
    public int difficultiesWeightThreshold = 200;

    /// <summary>
    /// One weight table per medal tier; GetWeightFromMedals picks the tier from medals divided by
    /// difficultiesWeightThreshold.
    /// </summary>
    public List<Dictionary<GhostDifficulty, int>> difficultiesWeightList;

    /// <summary>
    /// Multiplier steps for the extra-medals reward, indexed by the cached step counter.
    /// </summary>
    [Header("Rewarded Multiplier")]
    public List<int> rewardedMultipliers;

    private int level;
    private int playerSpawnPoint;
    [ShowInInspector, ReadOnly]
    private List<GhostSave> opponentsSaves;
    private List<string> opponentsIds;
    private bool loadedReplays = false;
    private bool racing = false;
    /// <summary>
    /// Places handed out so far in the current race, counting ghosts and the player alike.
    /// </summary>
    private int finished;
    /// <summary>
    /// Stays -1 until the player finishes, then holds the player's place.
    /// </summary>
    public int myRank { get; private set; }
    /// <summary>
    /// Ghost skins in save order, with the player's skin inserted at its finishing place.
    /// </summary>
    public List<PlayerSkinScriptable> podium { get; private set; }

    private static string CurrentRewardedMultiplierKey = "CurrentRewardedMultiplierKey";
    private string notValidGhostsRecordedText;

    [PropertySpace(64f)]
    [InfoBox("$notValidGhostsRecordedText", InfoMessageType.Error,
        nameof(CheckIfValidGhostsRecordedFalse))]
    [InfoBox("$notValidGhostsRecordedText", InfoMessageType.Info,
        nameof(CheckIfValidGhostsRecorded))]
    public bool CheckIfValidGhost;

    /// <summary>
    /// Identifies the current race; finish timers capture it and do nothing once it has changed.
    /// </summary>
    private string currentRaceKey;

    private Text countText;

    /// <summary>
    /// In recording mode returns the saver's fixed spawn point and sets up no opponents. Otherwise
    /// clears replay caches, picks the player's spawn point and starts loading opponents; StartRace
    /// must come after this.
    /// </summary>
    public int Init(int level)
    {
        if (saver.saveReplay)
        {
            return saver.spawnPointToSave;
        }

        GhostTool2D.instance.clearAllReplayingCache2D();
        loadedReplays = false;
        this.level = level;
        // Random.Range with ints excludes the maximum, so this yields 0 to nbOpponents; with
        // nbOpponents = 1 the player gets spawn 0 or 1.
        playerSpawnPoint = Random.Range(0, nbOpponents + 1);

        // Select each ghost
        getOpponents();
        return playerSpawnPoint;
    }

    /// <summary>
    /// Re-schedules itself one frame later until loadedReplays is set. The countdown only calls
    /// back once SetupStartingUI has supplied countText.
    /// </summary>
    public void StartRace(System.Action a)
    {
        if (saver.saveReplay)
        {
            a();
            return;
        }

        if (!loadedReplays)
        {
            Sequence.Create().AddFrameDelay().AddAction(() => StartRace(a)).Run();
            return;
        }

        AnimateStartingUI(() =>
        {
            // Make ghost runs
            podium = new List<PlayerSkinScriptable>();
            currentRaceKey = Time.time.ToString();
            myRank = -1;
            opponentsIds = new List<string>();
            // opponentsIds and opponentsSaves stay index-aligned, which GetSaveFromId relies on.
            for (int i = 0; i < opponentsSaves.Count; i++)
            {
                opponentsIds.Add(GhostTool2D.instance.loadReplay(opponentsSaves[i].name));
            }

            for (int i = 0; i < opponentsIds.Count; i++)
            {
                // Per-iteration copies, since the for loop variable is shared by every closure.
                var raceKey = currentRaceKey;
                var _id = opponentsIds[i];
                var _time = opponentsSaves[i].duration;
                // Fires after the ghost's recorded duration; a timer left from a stopped or newer
                // race finds a different key and is dropped.
                Sequence.Create().AddDelay(_time).AddAction(() =>
                {
                    if (currentRaceKey != raceKey)
                        return;
                    OnFinish(_id);
                }).Run();

                GhostTool2D.instance.startReplaying(opponentsIds[i]);
                podium.Add(opponentsSaves[i].skin);
            }

            finished = 0;

            GameManager.Instance.uiManager.RacePlayerFinishedText.text = string.Empty;
            GameManager.Instance.uiManager.RacePlayerFinishedText.gameObject.SetActive(true);

            racing = true;
            a();
        });
    }

    public void PlayerFinished()
    {
        // Only counts in race mode and not while recording.
        if (GameManager.Instance.levelManager.gameMode != LevelsManager.GameMode.Race || saver.saveReplay)
            return;

        var textMesh = GameManager.Instance.uiManager.RacePlayerFinishedText;
        // Pre-increment gives the player the next free place: after two ghosts have finished, the
        // player is 3rd and goes in at podium index 2.
        textMesh.text = textMesh.text + "Me: " + ++finished + "\n";
        myRank = finished;
        podium.Insert(finished - 1, GameManager.Instance.shopManager.selected.GetScriptable());

        string clearedText = finished.ToString();
        // Ordinal suffix: 1st, 2nd, 3rd, and th for the other places, such as 4th.
        switch (finished)
        {
            case 1:
                clearedText += "st";
                break;
            case 2:
                clearedText += "nd";
                break;
            case 3:
                clearedText += "rd";
                break;
            default:
                clearedText += "th";
                break;
        }

        GameManager.Instance.uiManager.levelClearedText.text = clearedText;
    }

    /// <summary>
    /// racing = false makes late OnFinish calls return, and the "." key matches no timer's captured
    /// Time.time string.
    /// </summary>
    public void StopRace()
    {
        GameManager.Instance.uiManager.RacePlayerFinishedText.text = string.Empty;
        GameManager.Instance.uiManager.RacePlayerFinishedText.gameObject.SetActive(false);
        racing = false;
        GhostTool2D.instance.StopAllReplays();
        currentRaceKey = ".";
        opponentsSaves = new List<GhostSave>();
    }

    /// <summary>
    /// Keeps the countdown text for AnimateStartingUI, which carries on from this 3.
    /// </summary>
    public void SetupStartingUI(Vector2 playerPos, Text count)
    {
        if (saver.saveReplay)
            return;
        countText = count;
        count.text = "3";
    }

    /// <summary>
    /// Fills each spawn point from 0 to nbOpponents except the player's: with nbOpponents = 2 and
    /// the player at 1, saves are requested for 0 and 2. Missing saves are logged and skipped, so
    /// the list can hold fewer than nbOpponents ghosts.
    /// </summary>
    private void getOpponents()
    {
        opponentsSaves = new List<GhostSave>();
        for (int i = 0; i <= nbOpponents; i++)
        {
            if (i == playerSpawnPoint)
            {
                continue;
            }

            GhostSave save = saver.GetRandomSaveForRace(level, i, GhostDifficulty.Any);
            if (save == null)
            {
                Debug.LogError("Could not load save for level " + level + " at spawnpoint " + i);
                continue;
            }

            opponentsSaves.Add(save);
        }

        // Order follows GhostSave.CompareTo, and the ghost skins enter podium in this order.
        opponentsSaves.Sort((a, b) => a.CompareTo(b));

        loadOpponentsReplays();
    }

    public Dictionary<GhostDifficulty, int> GetWeightFromMedals()
    {
        int medals = GameManager.Instance.achievementManager.GetNbMedalsNoPromise();

        // Integer division gives the tier, clamped into the list: with a threshold of 200, 450
        // medals pick index 2, or the last entry if the list is shorter.
        return difficultiesWeightList[Mathf.Max(0, Mathf.Min(difficultiesWeightList.Count - 1, medals / difficultiesWeightThreshold))];
    }

    int GetRewardedMultiplierIndex()
    {
        // -1 means no step has been stored yet.
        return DataCache.GetValue(CurrentRewardedMultiplierKey, -1);
    }

    public int GetRewardedMultiplier()
    {
        int index = GetRewardedMultiplierIndex();
        // Clamping maps -1 to the first multiplier and indexes past the end to the last: with [2,
        // 3], unset gives 2 and index 5 gives 3.
        return rewardedMultipliers[Mathf.Clamp(index, 0, rewardedMultipliers.Count - 1)];
    }

    public void IncrementRewardedMultiplier()
    {
        // The stored index grows without limit; the clamp on read caps its effect.
        DataCache.CacheValue(CurrentRewardedMultiplierKey, GetRewardedMultiplierIndex() + 1);
    }

    public void ResetRewardedMultiplier()
    {
        DataCache.CacheValue(CurrentRewardedMultiplierKey, -1);
    }

    /// <summary>
    /// Shows a rewarded ad when one is ready and, only if it succeeds, grants the extra medals,
    /// animates the counter and then shows skins unlocked by the new total.
    /// </summary>
    public void x2Medals(Transform t)
    {
        void onSuccess()
        {
            GameManager.Instance.achievementManager.GetNbMedals().Then((medals) =>
            {
                // Extra medals are the place reward times (multiplier - 1): 20 medals for 2nd
                // place with multiplier 2 give 20 more.
                int earned = medalsEarned[Mathf.Min(medalsEarned.Length - 1, myRank - 1)] * (GetRewardedMultiplier() - 1);
                // Resetting here makes the next reward start again from the first multiplier.
                this.ResetRewardedMultiplier();
                // Set 0.2 s after the counter animation ends, and gates the unlock popup below.
                bool animationDone = false;

                GameManager.Instance.uiManager.collectedMoneyAnimator.Animate(t,
                    GameManager.Instance.uiManager.nbMedalsImage.rectTransform, earned);

                Sequence.Create().AddDelay(1f).AddAction(() =>
                {
                    TextMeshProUGUI nbMedals = GameManager.Instance.uiManager.nbMedalsText;
                    medals.CountTo(medals + earned, 0.5f, (int val) =>
                            {
                                nbMedals.text = val.ToString();
                            }, () =>
                            {
                                Sequence.Create().AddDelay(0.2f).AddAction(() =>
                                {
                                    animationDone = true;
                                    RectTransform button = GameManager.Instance.uiManager.x2MedalsButton.GetComponent<RectTransform>();
                                    // Shrinks the x2 button, then hides it and restores its scale
                                    // for the next time it is shown.
                                    1f.CountTo(0f, 1f, scale =>
                                    {
                                        button.localScale = new Vector3(scale, scale, scale);
                                    }, () =>
                                    {
                                        button.gameObject.SetActive(false);
                                        button.localScale = Vector3.one;
                                    }, EasingFunctions.BackEaseIn);
                                }).Run();
                            });
                }).Run();

                // Reports the new total; returned rewards wait for animationDone so the popup
                // follows the count animation.
                GameManager.Instance.achievementManager.SendMedalsAchievement(medals + earned, false).Then(rewards =>
                {
                    this.Wait( () => animationDone, () =>
                    {
                        if (rewards != null && rewards.Count > 0)
                        {
                            List<Skin> unlockedSkins = new List<Skin>();
                            foreach (var reward in rewards)
                            {
                                ShopProduct product = reward;
                                reward.AddQuantity(1).Then(i =>
                                {
                                    GameManager.Instance.analyticsManager.SendUnlock(product);
                                    GameManager.Instance.shopManager.UpdateShopUI();
                                });
                                
                                // The skin is looked up at once, while AddQuantity and the
                                // analytics call resolve later.
                                unlockedSkins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
                            }

                            SkinPopupManager.Instance.ShowUnlocks(unlockedSkins);
                        }
                    });
                });
            });
        }

        // Without a ready rewarded ad, the call does nothing.
        if (AdsCenter.Instance.IsRewardedReady)
        {
            GameManager.Instance.adsManager.StartRewarded("X2_MEDALS").Then(success =>
            {
                if (success)
                    onSuccess();
            });
        }
    }

    /// <summary>
    /// Requests each save's data in parallel, counting successes and failures alike so the count
    /// reaches the list size once every promise settles; then polls once per frame and sets
    /// loadedReplays when it does. An empty list is marked loaded after one frame.
    /// </summary>
    private void loadOpponentsReplays()
    {
        int nbLoaded = 0;
        for (int i = 0; i < opponentsSaves.Count; i++)
        {
            // Copy of i for the closure, as the for loop variable is shared.
            int receiveId = i;
            opponentsSaves[i].GetData().Then(data =>
            {
                GhostTool2D.instance.receiveReplay(opponentsSaves[receiveId].name, data);
                nbLoaded++;
            }).Catch(e =>
            {
                Debug.LogError(e);
                nbLoaded++;
            });
        }

        // Declared before it is assigned so loopAction can refer to it; the two actions call each
        // other until loading is done.
        System.Action waitAction = null;
        System.Action loopAction = () =>
        {
            Sequence.Create().AddFrameDelay().AddAction(waitAction).Run();
        };

        waitAction = () =>
        {
            if (nbLoaded >= opponentsSaves.Count)
            {
                loadedReplays = true;
            }
            else
            {
                loopAction();
            }
        };

        loopAction();
    }

    /// <summary>
    /// Ignored outside a race or for unknown ids. Appends the ghost's name and place; when the
    /// count reaches nbOpponents the player is forced to finish, so with one opponent that finishes
    /// before the player, its arrival ends the player's run.
    /// </summary>
    private void OnFinish(string id)
    {
        if (!racing)
            return;

        GhostSave save = GetSaveFromId(id);
        if (save == null)
            return;

        var textMesh = GameManager.Instance.uiManager.RacePlayerFinishedText;
        textMesh.text = textMesh.text + save.skin.name + ": " + ++finished + "\n";

        if (finished == nbOpponents)
        {
            PlayerController.player.ForceFinish();
        }
    }

    private GhostSave GetSaveFromId(string id)
    {
        for (int i = 0; i < opponentsIds.Count; i++)
        {
            if (opponentsIds[i] == id)
            {
                return opponentsSaves[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Counts 2, 1, GO at 0.5 s steps, bouncing the spawn marker two parents above the text each
    /// time, calls a on GO and hides the spawn points 0.5 s later. With no countText it returns
    /// without calling a, and each step stops if the text has been destroyed.
    /// </summary>
    private void AnimateStartingUI(System.Action a)
    {
        if (!countText)
            return;
        Transform playerSpawn = countText.transform.parent.parent;

        Sequence.Create().
            AddDelay(0.5f).
            AddAction(() =>
            {
                if (!countText) return;
                BouncePlayerSpawn(playerSpawn);
                countText.text = "2";
            }).
            AddDelay(0.5f)
            .AddAction(() =>
            {
                if (!countText) return;
                BouncePlayerSpawn(playerSpawn);
                countText.text = "1";
            })
            .AddDelay(0.5f)
            .AddAction(() =>
            {
                if (!countText) return;
                BouncePlayerSpawn(playerSpawn);
                countText.text = "GO";
                a();
            }).AddDelay(0.5f).AddAction(() =>
            {
                GameManager.Instance.levelManager.HideSpawnPoints();
            }).Run();
    }

    /// <summary>
    /// Keeps each weight table complete when inspector values change: Any is removed, and missing
    /// or negative weights become 1. Casting j assumes GhostDifficulty values run from 0 to count -
    /// 1.
    /// </summary>
    void OnValidate()
    {
        int nbDiff = System.Enum.GetNames(typeof(GhostDifficulty)).Length;

        if (difficultiesWeightList == null)
        {
            difficultiesWeightList = new List<Dictionary<GhostDifficulty, int>>();
        }

        for (int i = 0; i < difficultiesWeightList.Count; i++)
        {
            for (int j = 0; j < nbDiff; j++)
            {
                GhostDifficulty difficulty = (GhostDifficulty)j;

                if (difficulty == GhostDifficulty.Any)
                {
                    if (difficultiesWeightList[i].ContainsKey(difficulty))
                    {
                        difficultiesWeightList[i].Remove(difficulty);
                    }
                }
                else if (!difficultiesWeightList[i].ContainsKey(difficulty) || difficultiesWeightList[i][difficulty] < 0)
                {
                    difficultiesWeightList[i][difficulty] = 1;
                }
            }
        }
    }

    bool CheckIfValidGhostsRecordedFalse()
    {
        return !CheckIfValidGhostsRecorded();
    }

    /// <summary>
    /// Builds a tree of what is missing for each race level, the four listed difficulties and each
    /// spawn point, as the text for the inspector info boxes; returns true and "Valid !" when
    /// nothing is missing.
    /// </summary>
    bool CheckIfValidGhostsRecorded()
    {
        if (!CheckIfValidGhost) CheckIfValidGhost = true;

        bool valid = true;

        notValidGhostsRecordedText = string.Empty;

        // Level count comes from the race mode's pattern spawner on the same object.
        int nbLevels = GetComponent<ModeManager>().unlockModes[LevelsManager.GameMode.Race].patternSpawner.secondLaw.LevelDefinitions.Count;

        List<GhostDifficulty> difficulties = new List<GhostDifficulty>()
        {
            GhostDifficulty.Beginner,
            GhostDifficulty.Amateur,
            GhostDifficulty.Good,
            GhostDifficulty.Pro
        };

        for (int level = 0; level < nbLevels; level++)
        {
            if (!saver.saves.ContainsKey(level))
            {
                notValidGhostsRecordedText += "Level " + level + ": Missing" + '\n';
                valid = false;
            }
            else
            {
                // The flags make each header print once: the level line before its first gap, then
                // a difficulty line before that difficulty's first missing spawn point.
                bool needToEndLineAtNextWrite = false;

                foreach (GhostDifficulty diff in difficulties)
                {
                    if (!saver.saves[level].ContainsKey(diff))
                    {
                        if (!needToEndLineAtNextWrite)
                        {
                            notValidGhostsRecordedText += "Level " + level + ":" + '\n';
                            needToEndLineAtNextWrite = true;
                        }

                        notValidGhostsRecordedText += "|-->" + diff + ": Missing" + '\n';
                        valid = false;
                    }
                    else
                    {
                        bool needToEndLineAtSubElementNextWrite = false;

                        for (int spawnPoint = 0; spawnPoint <= nbOpponents; spawnPoint++)
                        {
                            if (saver.GetRandomSaveForRace(level, spawnPoint, diff) == null)
                            {
                                if (!needToEndLineAtNextWrite)
                                {
                                    notValidGhostsRecordedText += "Level " + level + ":" + '\n';
                                    needToEndLineAtNextWrite = true;
                                }

                                if (!needToEndLineAtSubElementNextWrite)
                                {
                                    notValidGhostsRecordedText += "|--> " + diff + ":" + '\n';
                                    needToEndLineAtSubElementNextWrite = true;
                                }

                                notValidGhostsRecordedText += "       |---> Spawn Point" + spawnPoint + ": Missing" + '\n';
                                valid = false;
                            }
                        }
                    }
                }
            }
        }

        if (valid)
        {
            notValidGhostsRecordedText = "Valid !";
        }

        return valid;
    }
}
