/*
 * Keeps recorded ghosts in a nested map from level to difficulty to list, adds new ones from the
 * last cached recording when saveReplay is on, and picks a random ghost for a race. For any
 * difficulty, the difficulties present for a level are put into a random order weighted by
 * RaceGhostsManager's medal-based weights and tried in turn until one has a ghost on the requested
 * spawn point. A maintenance button converts every ghost outside level 0 to the per-level file
 * format, one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "GhostSaver")]
public class GhostSaver : SerializedScriptableObject
{
    [Header("Save to persistent data")]
    public bool saveReplay;

    [HideInInspector]
    public string nameToSave = "PlayerReplaySave";
    [Header("Saving vars")]
    [CustomValueDrawer("SpawnSlider")]
    public int spawnPointToSave = 1;

    [Header("Force race")]
    public bool forceLevelRace;
    public int levelToSave;
    [BoxGroup("Save Ghost")]
    public GhostDifficulty difficultyToSave;

    [Header("Saves")]
    public Dictionary<int, Dictionary<GhostDifficulty, List<GhostSave>>> saves;

    public void Init()
    {
        // Turns saving off, so no recording is kept until saveReplay is set again.
        saveReplay = false;
    }

    public string StartGhost(string name)
    {
        return string.Empty;
    }

    public void StopGhost(string name = "")
    {
    }

    public void SaveGhostWithData(string name, byte[] data, float duration)
    {
        if(!saveReplay)
        {
            return;
        }

        // Level and difficulty containers are created on first use, keyed by levelToSave and
        // difficultyToSave rather than by the level being played.
        if(!saves.ContainsKey(levelToSave))
        {
            saves[levelToSave] = new Dictionary<GhostDifficulty, List<GhostSave>>();
        }
        if(!saves[levelToSave].ContainsKey(difficultyToSave))
        {
            saves[levelToSave][difficultyToSave] = new List<GhostSave>();
        }

        var path = "Ghosts/" + levelToSave + "/" + difficultyToSave + "/";
        // The skin stored is the one selected in the shop at save time.
        var saveData = new GhostSave(name, data, spawnPointToSave, GameManager.Instance.shopManager.selected.GetScriptable(), duration, path);

        saves[levelToSave][difficultyToSave].Add(saveData);
    }

    public GhostSave GetRandomSaveForRace(int level, int spawnPoint, GhostDifficulty diff = GhostDifficulty.Any)
    {
        if(!saves.ContainsKey(level))
        {
            return null;
        }

        // Any tries each difficulty in weighted random order by calling back into this method with
        // that concrete difficulty, and returns the first hit.
        if(diff == GhostDifficulty.Any)
        {
            var diffs = SortDifficultiesWithWeight(saves[level].Keys.ToArray());
            foreach(var difficulty in diffs)
            {
                var g = GetRandomSaveForRace(level, spawnPoint, difficulty);
                if(g != null)
                {
                    return g;
                }
            }
            return null;
        }

        if(!saves[level].ContainsKey(diff) || saves[level][diff] == null)
        {
            return null;
        }
        // Shuffling first makes the pick random among the ghosts that share the spawn point; the
        // result is null when none match.
        var list = saves[level][diff].Shuffled();
        foreach(var ghost in list)
        {
            if(ghost.spawnPoint == spawnPoint)
            {
                return ghost;
            }
        }

        return null;
    }

    [Button, GUIColor(0, 1, 0, 1), PropertySpace(32), BoxGroup("Save Ghost")]
    public void SaveLastReplay()
    {
        if(!Application.isPlaying) {
            Debug.LogError("GhostSaver:Can not save while not playing!");
            return;
        }

        // The cached recording under NameToRecord is loaded for its duration and saved under
        // nameToSave, and its bytes are then shared and stored.
        var name = GhostTool2D.instance.loadReplay(PlayerGhostController.NameToRecord);
        var duration = GhostTool2D.instance.getReplayDuration(name);
        GhostTool2D.instance.saveRecordingFromCache(PlayerGhostController.NameToRecord, true, nameToSave);
        var data = GhostTool2D.instance.shareReplay(nameToSave);
        SaveGhostWithData(nameToSave, data, duration);
    }

    private List<GhostDifficulty> SortDifficultiesWithWeight(GhostDifficulty[] diffs)
    {
        var diffToWeight = RaceGhostsManager.Instance.GetWeightFromMedals();
        List<GhostDifficulty> weightList = new List<GhostDifficulty>();
        // Each difficulty appears as many times as its weight, so its chance of being drawn is
        // proportional to that weight.
        foreach(var key in diffs)
        {
            var weight = diffToWeight[key];
            for(var x = 0; x < weight; x++)
            {
                weightList.Add(key);
            }
        }

        var items = new List<GhostDifficulty>();
        // Each draw removes every copy of the drawn difficulty, so it comes up only once; e.g.
        // weights Easy 3 and Hard 1 give [E,E,E,H], and Easy comes first with chance 3/4, then
        // Hard.
        for(var i = 0; i < diffs.Length; i++)
        {
            var picked = weightList.Random();
            weightList.RemoveAll(a => a == picked);
            items.Add(picked);
        }
        return items;
    }

    [PropertySpace(32), GUIColor(0.6272724f, 1, 1, 1), Button]
    private void RandomSkin()
    {
        var shopManager = GameManager.Instance.shopManager;
        var skin = shopManager.skins.Random();
        skin.Select();
    }

    [GUIColor(1, 0, 0, 1), Button, PropertySpace(32)]
    private void FixData()
    {
        List<GhostSave> items = new List<GhostSave>();
        foreach(var lev in saves.Keys.ToList())
        {
            // Ghosts stored under level 0 are left as they are.
            if(lev == 0)
            {
                continue;
            }
            foreach(var diff in saves[lev].Keys.ToList())
            {
                foreach(var ghost in saves[lev][diff])
                {
                    items.Add(ghost);
                }
            }
        }

        SubFixData(items, 0);
    }

    private IPromise<bool> SubFixData(List<GhostSave> l, int index)
    {
        if(index >= l.Count)
        {
            Debug.LogWarning("FINISHED !");
            return Promise<bool>.Resolved(true);
        }

        Promise<bool> prm = new Promise<bool>();

        // The level comes from the second path segment, e.g. "Ghosts/3/Easy/x.ghost" gives 3.
        var split = l[index].path.Split(new char[1] { '/'});
        var level = short.Parse(split[1]);

        
        l[index].ConvertToNexFormatPromise(level).Then(b =>
        {
            Debug.LogWarning("Ghost: " + l[index].name + " Fixed");
            // The next ghost starts only after this one converts, and the chain's promise resolves
            // after the last one; a failure rejects and stops the rest.
            SubFixData(l, index + 1).Then(prm.Resolve).Catch(prm.Reject);
        }).Catch(e =>
        {
            Debug.LogError(e);
            prm.Reject(e);
        });

        return prm;
    }
}
