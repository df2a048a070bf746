/*
 * Loads, reloads and unloads levels for three game modes, each backed by a pattern spawner taken
 * from the mode manager one frame after Awake. SubLoadLevel resets UI, camera and time scale,
 * clears the old level and player, and picks a level index from the mode's saved progress, or a
 * forced or random one for races. It then asks the spawner to build the level asynchronously. When
 * that promise resolves, it sets camera bounds, finds or creates the spawn object and frames it,
 * and half a second later spawns the player, going through the race manager first in race mode.
 * The gameMode field is shared state read by GetPatternSpawner and SetupSpawnPoints, so SetMode
 * must run before them.
 */
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using Sirenix.OdinInspector;
using AlreNor.Services.GameTools.PatternSpawner;
using AlreNor.Services.DevTools;
using RSG;
using UnityEngine.UI;
using System;
using AlreNor;

public class LevelsManager : SerializedMonoBehaviour
{
    public enum GameMode
    {
        Normal = 0,
        Challenge = 1,
        Race = 2,
    }

    [BoxGroup("ReadOnly"), ReadOnly][Header("ReadOnly")]
    public GameMode gameMode;

    private static string currentLevelKey = "CurrentLoadedLevel";
    private static string currentChallengeLevelKey = "CurrentLoadedChallengeLevel";

    [ReadOnly][Header("Managers")]
    public Dictionary<GameMode, PatternSpawnerManager> patternManagers;
    
    /// <summary>
    /// Each time a player is spawned, these cinematic targets are destroyed and the list is
    /// emptied.
    /// </summary>
    List<CinematicTarget> targets;

    public CameraBoundariesSetter cameraBoundariesSetter;

    [BoxGroup("ReadOnly"), ReadOnly, ShowInInspector]
    private PatternSpawnerManager currentPattern { get { return GetPatternSpawner(); } }

    private void Awake()
    {
        cameraBoundariesSetter = GetComponent<CameraBoundariesSetter>();

        // The dictionary is filled one frame after Awake; until then patternManagers is null and
        // any spawner lookup throws.
        Sequence.Create()
            .AddFrameDelay()
            .AddAction(() =>
            {
                patternManagers = new Dictionary<GameMode, PatternSpawnerManager>();
                var modeDic = GameManager.Instance.modeManager.unlockModes;
                foreach (var key in modeDic.Keys)
                {
                    patternManagers[key] = modeDic[key].patternSpawner;
                }
            })
            .Run();
    }

    /// <summary>
    /// Normal mode only stores the mode and leaves the current colors as they are.
    /// </summary>
    public void SetMode(GameMode mode)
    {
        gameMode = mode;

        if(mode == GameMode.Challenge)
        {
            GameManager.Instance.colorChanger.SetChallengeColor();
        }
        else if(mode == GameMode.Race)
        {
            GameManager.Instance.colorChanger.SetRaceColor();
        }
    }

    [BoxGroup("ReadOnly"), ReadOnly, ShowInInspector]
    public int nbChallengeLevels { get { return patternManagers[GameMode.Challenge].secondLaw.LevelDefinitions.Count; } }

    /// <summary>
    /// Rewritten on every load: "Spawn" for Normal and Challenge, and for example "Spawn2" for a
    /// race that got spawn index 2.
    /// </summary>
    public static string currentSpawnName = "Spawn";

    public void LoadLevel()
    {
        SubLoadLevel(GameMode.Normal);
    }

    public void LoadChallengeLevel()
    {
        SubLoadLevel(GameMode.Challenge);
    }

    public void LoadRaceLevel()
    {
        SubLoadLevel(GameMode.Race);
    }

    /// <summary>
    /// Shared body of the three Load methods; the level itself arrives later through the spawner's
    /// promise.
    /// </summary>
    public void SubLoadLevel(GameMode mode)
    {
        var challengeMode = mode == GameMode.Challenge;

        SetMode(mode);

        GameManager.Instance.uiManager.levelClearedText.gameObject.SetActive(false);
        GameManager.Instance.uiManager.skipButtonAnimator.gameObject.SetActive(true);
        GameManager.Instance.uiManager.pauseButton.gameObject.SetActive(true);

        Extensions.SetTimeScale(1);

        // The zoom is restored only if one was recorded, meaning a camera exists and the stored
        // size is positive.
        if(PlayerController.camera != null && PlayerController.initialCameraZoom > 0)
        {
            PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
        }

        ProCamera2D.Instance.GetComponent<ProCamera2DNumericBoundaries>().enabled = true;
        GameManager.Instance.uiManager.ResetProgressBar();
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
        ProCamera2D.Instance.RemoveAllCameraTargets();

        // SetMode has already run, so this resets the spawner of the mode being loaded.
        UnloadLevel();
        if (PlayerController.player != null)
        {
            Destroy(PlayerController.player.gameObject);
        }

        var patternManager = GetPatternSpawner();

        var modeDic = GameManager.Instance.modeManager.unlockModes;
        // Saved levels are 1-based, so saved level 3 becomes index 2.
        var currentLevelIndex = modeDic[mode].GetCurrentLevel() - 1;
        var spawnIndex = 0;
        // With 10 challenge definitions, saved level 11 gives index 10, which is not below 10, so
        // the game returns home and nothing is spawned.
        if (challengeMode && currentLevelIndex >= modeDic[GameMode.Challenge].patternSpawner.secondLaw.LevelDefinitions.Count)
        {
            GameManager.Instance.uiManager.GoToHome();
            return;
        }


        // The level is forced to levelToSave when recording a replay or when a race level is
        // forced; otherwise it is random in [0, count).
        if(mode == GameMode.Race)
        {
            //Random race index
            // whatever it is, this value is n-1 to the actual in game level hierarchy
            currentLevelIndex = RaceGhostsManager.Instance.saver.saveReplay || RaceGhostsManager.Instance.saver.forceLevelRace ? RaceGhostsManager.Instance.saver.levelToSave : 
                UnityEngine.Random.Range(0, modeDic[GameMode.Race].patternSpawner.secondLaw.LevelDefinitions.Count);
            spawnIndex = RaceGhostsManager.Instance.Init(currentLevelIndex);
        }

        // Max turns index -1, from a saved level of 0, into index 0.
        patternManager
            .SpawnLevel(Mathf.Max(currentLevelIndex, 0))
            .Then(spawned =>
            {
                cameraBoundariesSetter.SetCameraBoundaries();

                // Outside race mode, or while saving a replay, this returns null and touches no
                // spawn objects.
                var countText = SetupSpawnPoints(spawnIndex);
                currentSpawnName = "Spawn" + (mode == GameMode.Race && spawnIndex != 0 ? spawnIndex.ToString() : string.Empty);
                var spawnPos = GameManager.Instance.playerPrefab.GetComponent<PlayerController>().startingPos;
                var spawn = GameObject.Find(currentSpawnName);

                if (spawn != null)
                {
                    spawnPos = (Vector2)spawn.transform.position;
                }
                else
                {
                    // no spawn point in the level: one at the player's starting position, held by the level
                    // so it goes with it
                    spawn = new GameObject(currentSpawnName);
                    spawn.transform.SetParent(patternManager.SpawnedPatterns[0].transform);
                    spawn.transform.position = spawnPos;
                }
                // The camera is reset again now that the level exists, and it frames the spawn
                // point until the player appears.
                ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
                ProCamera2D.Instance.RemoveAllCameraTargets();
                ProCamera2D.Instance.AddCameraTarget(spawn.transform, 1f, 1, 0);                

                if (mode == GameMode.Race) //cinematic
                {
                    RaceGhostsManager.Instance.SetupStartingUI((Vector2)spawn.transform.position, countText);
                }

                // During the delay the level can be unloaded, which destroys the spawn held by it;
                // the IsDestroyed check then skips spawning.
                Sequence.Create()
                    .AddDelay(0.5f)
                    .AddAction(() =>
                    {
                    System.Action todo = () =>
                    {
                        if (spawn.IsDestroyed()) return;
                        ProCamera2D.Instance.RemoveCameraTarget(spawn.transform);
                        SpawnPlayer(spawn.transform);
                        GameManager.Instance.uiManager.ResetProgressBar(true);
                        GameManager.Instance.uiManager.updateProgressBar = true;
                    };

                        if (mode == GameMode.Race)
                        {
                            // In a race the spawn step is handed to the race manager instead of
                            // running at once.
                            RaceGhostsManager.Instance.StartRace(todo);
                        }
                        else
                        {
                            todo();
                        }
                    })
                .Run();
            })
            .Catch(err => {
                // On failure the error is only logged, and the UI stays reset with no player
                // spawned.
                Debug.LogError(err.Message);
            });
    }

    /// <summary>
    /// Old cinematic targets are removed one frame later, while the new player is created at once.
    /// </summary>
    public void SpawnPlayer(Transform spawn)
    {
        Sequence.Create()
            .AddFrameDelay()
            .AddAction(() =>
            {
                if (targets != null && targets.Count > 0)
                {
                    foreach (CinematicTarget item in targets)
                    {
                        Destroy(item.TargetTransform.gameObject);
                    }

                    // The list is replaced only when it held targets.
                    targets = new List<CinematicTarget>();
                }
            })
            .Run();

        Instantiate(GameManager.Instance.playerPrefab, spawn.position, Quaternion.identity);
    }

    /// <summary>
    /// The next level loads once the end-game display settles, whether its promise resolves or
    /// rejects or the call throws.
    /// </summary>
    public void LoadNextLevel()
    {
        System.Action todo = () =>
        {
            UnloadLevel();
            SubLoadLevel(gameMode);
        };

        try
        {
            GameManager.Instance.adsManager.ShowEndGameDisplay()
                .Then(b => todo())
                .Catch(err => todo());
        }
        catch (Exception)
        {
            todo();
        }
    }

    public void UnloadLevel()
    {
        // This resets only the current mode's spawner; other modes' spawned patterns are left
        // alone.
        GetPatternSpawner().Reset();

        if (PlayerController.player != null)
        {
            Destroy(PlayerController.player.gameObject);
            PlayerController.player = null;
        }
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a mode that the mode manager did not
    /// provide.
    /// </summary>
    public PatternSpawnerManager GetPatternSpawner()
    {
        return patternManagers[gameMode];
    }

    [Button, PropertySpace(32), GUIColor(0, 1, 0, 1)]
    public void SetLevel(GameMode mode, int level)
    {
        // Level numbers are 1-based, so 0 or negative values become 1.
        if (level < 1) level = 1;

        GetComponent<ModeManager>().unlockModes[mode].SetCurrentLevel(level);
        onChangeLevel();
    }

    [Button, PropertySpace(32), GUIColor(0, 1, 0, 1)]
    public void SetMedals(int nb)
    {
        GameManager.Instance.achievementManager.SendMedalsAchievement(nb, true);
        onChangeLevel();
    }

    /// <summary>
    /// Refreshes everything that shows level or medal state after an editor change, and does
    /// nothing when no GameManager exists.
    /// </summary>
    void onChangeLevel()
    {
        if (GameManager.Instance == null) return;
        GameManager.Instance.colorChanger.SetLevelColor(-1, false);

        var texts = FindObjectsOfType<LevelNumberTextInit>();
        foreach (var item in texts)
        {
            // OnEnable is called directly so each text re-runs its initialisation without being
            // toggled.
            item.OnEnable();
        }

        GameManager.Instance.uiManager.UpdateChallengeUI();
        GameManager.Instance.uiManager.UpdateRaceUI();
    }

    [HeaderAttribute("Cinematics")]
    public float timeToStayOnFinish = 0.5f;
    public float timeToMoveOnStart = 1f;
    public float timeToStayOnStart = 0.5f;

    /// <summary>
    /// This deactivates every race spawn object; because GameObject.Find skips inactive objects,
    /// later searches will not find them.
    /// </summary>
    public void HideSpawnPoints()
    {
        SetupSpawnPoints(0, false);
    }

    /// <summary>
    /// The search covers "Spawn" as index 0 and "Spawn1" to "Spawn4". When enabling, the player's
    /// spawn shows PlayerSpawn and the others show GhostSpawn, and the player's CountText is
    /// returned. When disabling, each found spawn is deactivated.
    /// </summary>
    Text SetupSpawnPoints(int playerSpawn, bool enable = true)
    {
        if (gameMode != GameMode.Race || RaceGhostsManager.Instance.saver.saveReplay) return null;

        var spawns = new Dictionary<int, GameObject>();
        spawns[0] = GameObject.Find("Spawn");
        
        for (int i = 1; i < 5; i++)
        {
            var spawnObj = GameObject.Find("Spawn" + i);
            if (spawnObj == null) continue;
            spawns[i] = spawnObj;
        }

        Text playerCounterText = null;
        for (int i = 0; i < 5; i++)
        {
            // A level may define only some of the five spawns, so missing indices are skipped.
            if (spawns.ContainsKey(i) == false || spawns[i] == null) continue;

            if (enable == false) spawns[i].SetActive(false);
            else
            {
                spawns[i].FindChildWithName("GhostSpawn").SetActive(i != playerSpawn);

                var playerSpawnObj = spawns[i].FindChildWithName("PlayerSpawn");
                playerSpawnObj.SetActive(i == playerSpawn);
                if (i == playerSpawn)
                {
                    playerCounterText = playerSpawnObj.FindChildWithName("Canvas").FindChildWithName("CountText").GetComponent<Text>();
                }
            }
        }

        return playerCounterText;
    }
}
