/*
 * Reports level and medal progress to native game services as leaderboard scores and threshold
 * achievements, and reads the player's own two leaderboard scores back as a promise. A successful
 * login answer loads the achievement list and rebuilds the leaderboards list, which holds the
 * levels board at index 0 and the medals board at index 1; GetCurrentGCScores depends on that
 * order. Every reporting, showing and loading method returns early unless isLoggedIn holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoxelBusters.NativePlugins;
using RSG;
using AlreNor.Services;
using Sirenix.OdinInspector;
using UnityEngine;

public class GameCenterManager : Singleton<GameCenterManager>
{
    [Header("Ids")]
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly")]
    public const string TotalLevelsLeaderboardName = "com.tortaro.grap1.leaderboard.levels";
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly")]
    public const string TotalMedalsLeaderboardName = "com.tortaro.grap1.leaderboard.medals";
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly")]
    public const string FinishedLevelAchievementNamePrefix = "com.tortaro.grap1.achievement.finished.levels";
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly")]
    public const string SkinsUnlockedAchievementNamePrefix = "com.tortaro.grap1.achievement.skins.unlocked";
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly")]
    public const string MedalsEarnedAchievementNamePrefix = "com.tortaro.grap1.achievement.medals.earned";
    [Header("Achievements thresholds")]
    public int[] levelsAchievementThresholds;
    public int[] skinsUnlockedAchievementsThresholds;
    public int[] medalsEarnedAchievementsThresholds;

    /// <summary>
    /// Set true in Awake and by each login answer that gets past the early return in
    /// OnLoggingAnswer.
    /// </summary>
    public bool GCLoginAnswered;

    /* __ Getters __ */
    public bool isLoggedIn => false;

    /* Leaderboards */
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly"), PropertySpace(16)]
    public List<Leaderboard> leaderboards { get; private set; }
    /* Achievements */
    [ShowInInspector, ReadOnly, BoxGroup("ReadOnly")]
    public List<Achievement> achievements { get; private set; }

    /* __ Unity Methods __ */
    private void Awake()
    {
        leaderboards = new List<Leaderboard>();
        achievements = new List<Achievement>();
        
        GCLoginAnswered = true;
    }


    /* __ Callbacks __ */
    private void OnLoggingAnswer(bool success, string error)
    {
        // A failed answer is ignored once an answer has been recorded; because Awake already sets
        // the flag, a failure arriving after Awake returns here without being logged.
        if (!success && GCLoginAnswered)
        {
            return;
        }

        GCLoginAnswered = true;

        if (success)
        {
            Log.Debug("GameCenter: Logged in: " + NPBinding.GameServices.LocalUser.Identifier);
        }
        else
        {
            Log.Warning("GameCenter: Error Loggin in: " + error);
        }

        if (!success)
        {
            return;
        }



        // Achievements arrive asynchronously and replace the whole list when they come.
        NPBinding.GameServices.LoadAchievements((achievements, errorAchievement) =>
        {
            this.achievements = achievements.ToList();
        });
        LoadAllLeaderboards();
    }

    public void SendLevelFinished(int levelNb) {
        if(!isLoggedIn) {
            return;
        }

        NPBinding.GameServices.ReportScoreWithID(TotalLevelsLeaderboardName, levelNb, (success, error) => { });

        // Example: thresholds {5, 10, 20} with levelNb 12 report the achievements whose IDs end in
        // 5 and 10 at full progress (100) and stop at 20; each ID is the prefix with the threshold
        // appended.
        for(var i = 0; i < levelsAchievementThresholds.Length && levelsAchievementThresholds[i] <= levelNb; i++)
        {
            NPBinding.GameServices.ReportProgressWithID(FinishedLevelAchievementNamePrefix + levelsAchievementThresholds[i], 100, (success, error) =>
            {
            });
        }
    }
    
    public void SendTotalMedals(int medals) {
        if(!isLoggedIn) {
            return;
        }

        NPBinding.GameServices.ReportScoreWithID(TotalMedalsLeaderboardName, medals, (success, error) => { });

        // Same threshold walk as for levels, keyed by the medal total.
        for(var i = 0; i < medalsEarnedAchievementsThresholds.Length && medalsEarnedAchievementsThresholds[i] <= medals; i++)
        {
            NPBinding.GameServices.ReportProgressWithID(MedalsEarnedAchievementNamePrefix + medalsEarnedAchievementsThresholds[i], 100, (success, error) =>
            {
            });
        }

    }

    public void SendUnlockedSkinAchievement()
    {
        if(!isLoggedIn) {
            return;
        }

        // The count is read from the shop at call time, so it reflects the unlocks made before
        // this call.
        var nbUnlocked = GameManager.Instance.shopManager.nbUnlocked;
        for(var i = 0; i < skinsUnlockedAchievementsThresholds.Length && skinsUnlockedAchievementsThresholds[i] <= nbUnlocked; i++)
        {
            NPBinding.GameServices.ReportProgressWithID(SkinsUnlockedAchievementNamePrefix + skinsUnlockedAchievementsThresholds[i], 100, (success, error) =>
            {
            });
        }
    }

    public void ShowLeaderBoards() {
        if(!isLoggedIn) {
            return;
        }
    }

    public void ShowAchievements()
    {
    }

    public IPromise<GameCenterData> GetCurrentGCScores()
    {
        if(!isLoggedIn) {
            Debug.Log("GameCenter: Not Logged in.");
            // When not logged in, this resolves at once with zero levels and zero medals.
            return Promise<GameCenterData>.Resolved(new GameCenterData(0, 0));
        }
        Promise<GameCenterData> prm = new Promise<GameCenterData>();

        // Fewer than two boards means the index-0 and index-1 lookups below cannot run yet, so a
        // reload is started.
        if(leaderboards == null || leaderboards.Count < 2)
        {
            Debug.Log("GameCenter: Loading Leaderboards...");
            LoadAllLeaderboards();
        }

        // The continuation is handed to this.Wait with the same two-board condition, so index 0
        // (levels) and index 1 (medals) exist when it runs.
        this.Wait(() => leaderboards != null && leaderboards.Count >= 2, () =>
        {
            Debug.Log("GameCenter: Leaderboards ready");
            leaderboards[0].LoadPlayerCenteredScores((scores, myScore, error) =>
            {
                Debug.Log("GameCenter: Levels answered");
                if(!string.IsNullOrEmpty(error))
                {
                    Debug.Log("GameCenter: Levels error: " + error);
                    prm.Reject(new Exception(error));
                    return;
                }
                Debug.Log("GameCenter: Levels ok");
                // Medals are requested only after levels succeed; an error from either request
                // rejects the promise and the other result is dropped.
                leaderboards[1].LoadPlayerCenteredScores((scores2, myScore2, error2) =>
                {
                Debug.Log("GameCenter: Medals answered");
                    if(!string.IsNullOrEmpty(error2))
                    {
                        Debug.Log("GameCenter: Medals error: " + error2);
                        prm.Reject(new Exception(error2));
                        return;
                    }
                Debug.Log("GameCenter: Medals ok");

                // A missing score or one below 1 becomes 1 for levels and 0 for medals; e.g. a
                // levels value of 0 yields 1, while a medals value of 37 stays 37.
                var levels = myScore != null && myScore.Value >= 1 ? (int) myScore.Value : 1;
                var medals = myScore2 != null && myScore2.Value >= 1 ? (int) myScore2.Value : 0;
                Debug.Log("GameCenter: Scores fetched: " + levels + ", " + medals);
                prm.Resolve(new GameCenterData(levels, medals));
                });
            });
        });

        return prm;
    }

    private void LoadAllLeaderboards()
    {
        if(!isLoggedIn) {
            return;
        }

        // The list is replaced before re-adding, so repeated loads do not keep stale boards.
        leaderboards = new List<Leaderboard>();

        AlreNor.Services.DevTools.Sequence.Create().AddAction(() =>
        {
            // Levels is added before medals, which puts it at index 0 as GetCurrentGCScores
            // expects.
            LoadLeaderboard(TotalLevelsLeaderboardName);
            LoadLeaderboard(TotalMedalsLeaderboardName);
        }).Run();
    }

    private void LoadLeaderboard(string boardName)
    {
        Leaderboard board = NPBinding.GameServices.CreateLeaderboardWithID(boardName);
        // Limits each board to a single result.
        board.MaxResults = 1;
        // The board is registered right after creation and reported as a success without waiting
        // for any load.
        OnLeaderboardLoaded(board, true);
    }

    private void OnLeaderboardLoaded(Leaderboard board, bool success)
    {
        if (!success)
        {
            Debug.LogError("GC: Failed to load '" + board.GlobalIdentifier + "'");
            return;
        }
        
        // Contains keeps the same board object from being added twice.
        if (!leaderboards.Contains(board))
        {
            leaderboards.Add(board);
        }
    }

    /// <summary>
    /// Value pair returned by GetCurrentGCScores.
    /// </summary>
    public class GameCenterData
    {
        public int levels;
        public int medals;
        public GameCenterData(int levels, int medals)
        {
            this.levels = levels;
            this.medals = medals;
        }
    }

}
