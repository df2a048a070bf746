/*
 * Publishes app shortcuts that start the next Normal, Challenge or Race level and starts the
 * matching mode when one is used. Start fills each shortcut's subtitle with its mode's current
 * level and publishes the list filtered by unlock state, then handles any pending shortcut;
 * resuming from pause handles it again. PlayNow waits for the splash to go before starting.
 */
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuickActionsManager : Singleton<QuickActionsManager>
{
    public DynamicShortcut[] shortcuts;

    private void Start()
    {
        enableDynamicActions();
        HandleQuickAction();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus) HandleQuickAction();
    }

    public void HandleQuickAction()
    {
        // Null when no shortcut is pending, in which case nothing happens; unknown types are also
        // ignored.
        var quickAction = QuickActionsPlugin.GetShortcut();
        if (quickAction == null)
            return;
        if (quickAction.type == "StartNextLevel")
            PlayNow(LevelsManager.GameMode.Normal);
        else if (quickAction.type == "StartNextLevelHardcore")
            PlayNow(LevelsManager.GameMode.Challenge);
        else if (quickAction.type == "StartNextLevelRace")
            PlayNow(LevelsManager.GameMode.Race);
    }

    public void enableDynamicActions()
    {
        var nextLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel(false);
        UpdatePlayNowAction(nextLevel);

        var nextLevelHardcore = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge]
            .GetCurrentLevel(false);
        UpdatePlayNowHardcoreAction(nextLevelHardcore);

        var nextLevelRace = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race]
            .GetCurrentLevel(false);
        UpdatePlayNowRaceAction(nextLevelRace);

        UpdateQuickActions();
    }

    /// <summary>
    /// Renames only the first shortcut of this type, then republishes. Example: nextLevel 12 gives
    /// "Level 12".
    /// </summary>
    public void UpdatePlayNowAction(int nextLevel)
    {
        foreach (var shortcut in shortcuts)
            if (shortcut.type == "StartNextLevel")
            {
                shortcut.subtitle = "Level " + nextLevel;
                break;
            }

        UpdateQuickActions();
    }

    public void UpdatePlayNowHardcoreAction(int nextLevel)
    {
        foreach (var shortcut in shortcuts)
            if (shortcut.type == "StartNextLevelHardcore")
            {
                shortcut.subtitle = "Challenge " + nextLevel;
                break;
            }

        UpdateQuickActions();
    }

    public void UpdatePlayNowRaceAction(int nextLevel)
    {
        foreach (var shortcut in shortcuts)
            if (shortcut.type == "StartNextLevelRace")
            {
                shortcut.subtitle = "Race " + nextLevel;
                break;
            }

        UpdateQuickActions();
    }


    /// <summary>
    /// The Challenge shortcut is listed only while that mode is unlocked and not finished, the Race
    /// one only while unlocked, and every other type always.
    /// </summary>
    private void UpdateQuickActions()
    {
        var shortCutList = new List<DynamicShortcut>();
        foreach (var shortcut in shortcuts)
        {
            if (shortcut.type == "StartNextLevelHardcore")
            {
                if (GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].isUnlocked() &&
                    !GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].isFinished())
                    shortCutList.Add(shortcut);
            }
            else if (shortcut.type == "StartNextLevelRace")
            {
                if (GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].isUnlocked())
                    shortCutList.Add(shortcut);
            }
            else
            {
                shortCutList.Add(shortcut);
            }
        }

        QuickActionsPlugin.SetDynamicShortcuts(shortCutList);
    }

    /// <summary>
    /// Polls until no object named "Splash" exists, then drops the request if no skin is selected
    /// or a game is already running.
    /// </summary>
    public void PlayNow(LevelsManager.GameMode mode)
    {
        this.Wait(() => GameObject.Find("Splash") == null, () =>
        {
            if (GameManager.Instance.shopManager.selected == null) return;
            if (GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy) return;
            GameManager.Instance.uiManager.StartGame(mode);
        });
    }
}
