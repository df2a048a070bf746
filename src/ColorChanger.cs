/*
 * Applies a level colour theme to the camera background, shared materials and the skip button. In
 * normal play the theme is picked from progress in Normal mode and remembered in DataCache, which
 * Awake reads back. Challenge and race use their own fixed themes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Services.DevTools.Cache;
using Sirenix.OdinInspector;

public class ColorChanger : MonoBehaviour
{
	[ReadOnly]
	public int selectedSkin;

	public List<LevelColors> levelColors;

	[Header ("Challenge")]
	public LevelColors challengeLevelColor;
	[Header ("Race")]
	public LevelColors raceLevelColor;

	[Header ("Camera/Images/Materials")]
	public Camera cameraBackground;
	public Material fadeBackGroundMaterial;
	public Material shadowsMaterial;
	public Material targetsBackgroundMaterial;
	public Material finishLightMaterial;
	public Material wallsReflectionMaterial;
	public Image skipButtonBG;

	public int NbLevelsToChange = 10;
	string selectedStringKey = "SelectedStringKey";

	void Awake ()
	{
		selectedSkin = (int)DataCache.GetValue (selectedStringKey, 0);
		SetLevelColor (selectedSkin);
	}

	public void SetLevelColor (int i = -1, bool force = false)
	{
		// levelColors must not be empty, since the index below is taken modulo its count.
		bool noSelect = i < 0 || i >= levelColors.Count;
		if (noSelect) {
			int currentModeLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel() - 1;
			// The theme changes every NbLevelsToChange levels and then cycles: with 10 and 5 themes,
			// level 23 gives 22 / 10 % 5 = 2 and level 51 gives 0.
			i = (currentModeLevel / NbLevelsToChange) % levelColors.Count;
			// Skips reapplying an unchanged theme unless force is set.
			if (i == selectedSkin && !force) {
				return;
			}
			selectedSkin = i;
			DataCache.CacheValue (selectedStringKey, i);
		}

		// An in-range i is applied directly, without caching it or changing selectedSkin.
		LevelColors selectedColor = GetSelectedLevelColor (noSelect ? selectedSkin : i);

		SubSetLevelColor (selectedColor);
	}

	public void SetChallengeColor()
	{
		SubSetLevelColor (challengeLevelColor);
	}

	public void SetRaceColor()
	{
		SubSetLevelColor (raceLevelColor);
	}

	/// <summary>
	/// Sets colours on the Material objects themselves, so every renderer sharing them changes.
	/// </summary>
	void SubSetLevelColor(LevelColors level)
	{
		cameraBackground.backgroundColor = level.CameraBackgroundColor;
		fadeBackGroundMaterial.color = level.EffectBackgroundColor;
		shadowsMaterial.color = level.ShadowColor;
		targetsBackgroundMaterial.color = level.TargetsBackgroundColor;
		finishLightMaterial.color = level.FinishLightColor;
		wallsReflectionMaterial.color = level.WallsReflectionColor;
		skipButtonBG.color = level.SkipButtonBGColor;
	}

	public LevelColors GetSelectedLevelColor (int i = -1)
	{
		// -1 means the stored selection; other values are clamped into range, so with 5 themes 9
		// gives 4 and -2 gives 0.
		return levelColors[Mathf.Max(0, Mathf.Min(levelColors.Count - 1, i != -1 ? i : selectedSkin))];
	}
}

/// <summary>
/// One theme, holding a colour for each element that SubSetLevelColor paints.
/// </summary>
[System.Serializable]
public class LevelColors
{
	public Color CameraBackgroundColor;
	public Color EffectBackgroundColor;
	public Color ShadowColor;
	public Color TargetsBackgroundColor;
	public Color FinishLightColor;
	public Color WallsReflectionColor;
	public Color SkipButtonBGColor;
}
