/*
 * Writes the player's current Normal level into its text each time it is enabled; LevelsManager
 * also calls OnEnable after the level is changed.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LevelNumberTextInit : MonoBehaviour
{
    public void OnEnable()
    {
        if (GameManager.Instance == null) { return; }
        int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel();
        GetComponent<TextMeshProUGUI>().text = "LEVEL " + level;
    }
}
