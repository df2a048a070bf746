/*
 * Each time its object is enabled, this switches back to Normal mode and refreshes the level color
 * and the challenge and race UI.
 */
using UnityEngine;

public class MainMenuEnabler : MonoBehaviour
{
    private void OnEnable()
    {
        if (GameManager.Instance == null) { return; }
        GameManager.Instance.levelManager.gameMode = LevelsManager.GameMode.Normal;
        GameManager.Instance.colorChanger.SetLevelColor(-1, true);
        GameManager.Instance.uiManager.UpdateChallengeUI();
        GameManager.Instance.uiManager.UpdateRaceUI();
    }
}
