/*
 * Every level event first passes checkSendLevel and reads the active mode's current level from
 * GameManager's unlockModes. Respawns go to GameAnalytics as failed attempts and completions as
 * complete ones, each tagged with a stage, challenge or race suffix. The other methods send single
 * named events through AnalyticsCenter, some tagged with an uppercased product id.
 */
using UnityEngine;
using AlreNor.Services.ExternalServices.Analytics;
using System;
using AlreNor.Services.GameTools.PatternSpawner;
using AlreNor.Services.MetaGame.Shop;
using GameAnalyticsSDK;

/// <summary>
/// Sends the game's analytics events (level start and end, respawns, shop and popup events).
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
	public void SendStart () {
		if (!checkSendLevel ())
			return;

		int level = GameManager.Instance.modeManager.unlockModes[GameManager.Instance.levelManager.gameMode].GetCurrentLevel ();
		// Falls back to basic when no shop item or product is selected; the id is uppercased when
		// sent.
		string skin = (GameManager.Instance.shopManager.selected != null) && (GameManager.Instance.shopManager.selected.product != null) ? GameManager.Instance.shopManager.selected.product.ProductId : "basic";

		GameEvents.StartGame(GAME_TYPE.STAGE, level, skin.ToUpper (), GetModeSuffix ());

	}

	public void SendRespawn (float score) {
		if (!checkSendLevel ())
			return;

		int level = GameManager.Instance.modeManager.unlockModes[GameManager.Instance.levelManager.gameMode].GetCurrentLevel ();
		string suffix = GetModeSuffix ();

		// Nothing is sent before any pattern has spawned.
		var spawned = GameManager.Instance.levelManager.GetPatternSpawner ().SpawnedPatterns;
		if (spawned.Count == 0)
			return;

		// Outside challenge mode the failure is named after the second spawned pattern, or the
		// first when only one exists.
		string challengeName = suffix == "challenge" ? "Challenge" + level : spawned [spawned.Count == 1 ? 0 : 1].gameObject.name;

		// Truncates the bar's fill to a whole percent: 0.756 gives 75.
		int progress = (int)(GameManager.Instance.uiManager.progressBar.fillAmount * 100f);
		GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.FAIL, score, false, challengeName, level, progress, suffix);

	}

	public void SendEnd (bool withSkip = false, int pos = -1) {
		if (!checkSendLevel ())
			return;
		
		int level = GameManager.Instance.modeManager.unlockModes[GameManager.Instance.levelManager.gameMode].GetCurrentLevel ();

		// A completion is always sent with score 1 and progress 100, named Rewarded when withSkip
		// is set and Yourself otherwise.
		GameEvents.EndGame (GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 1, false, withSkip ? "Rewarded" : "Yourself", level, 100, GetModeSuffix ());


		// The default pos of -1 sends no rank.
		if (GameManager.Instance.levelManager.gameMode == LevelsManager.GameMode.Race && pos > 0) {
			AnalyticsCenter.SendEvent ("RACE_RANK:" + pos);
		}
	}

	public void ShowRatePopup () {
		AnalyticsCenter.SendEvent ("RATE_POPUP");
	}

	public void BuyNoAds () {
		AnalyticsCenter.SendEvent ("BUY_NO_ADS");
	}

	public void SendUnlock (ShopProduct p) {
		// Also reports the unlocked-skin achievement before sending the event.
		Singleton<GameCenterManager>.Instance.SendUnlockedSkinAchievement();
		AnalyticsCenter.SendEvent ("UNLOCK:" + p.ProductId.ToUpper());
	}


	public void SendSelect (ShopProduct p) {
		AnalyticsCenter.SendEvent ("SELECT:" + p.ProductId.ToUpper());
	}

	private bool checkSendLevel () {
		var mode = GameManager.Instance.levelManager.gameMode;
		int level = GameManager.Instance.modeManager.unlockModes[GameManager.Instance.levelManager.gameMode].GetCurrentLevel ();

		// Challenge levels are always reported. Other modes send every level up to 200 and after
		// that only multiples of 50, so 150 and 250 pass but 230 does not.
		if (mode == LevelsManager.GameMode.Challenge)
			return true;

		return level <= 200 || (level % 50) == 0;
	}

	public void SendReachability () {
		// Appends Unity's reachability enum name, for example REACHABILITY:NotReachable.
		AnalyticsCenter.SendEvent ("REACHABILITY:" + Application.internetReachability);
	}

	public void SendShowRewardedPopup (Skin s) {
		AnalyticsCenter.SendEvent ("ShowRewardedPopup:" + s.product.ProductId);
	}

	public void SendShowNoAdsPopup () {
		AnalyticsCenter.SendEvent ("ShowNoAdsPopup");
	}

	private string GetModeSuffix () {
		var mode = GameManager.Instance.levelManager.gameMode;
		// Any mode other than Normal or Challenge maps to race.
		return mode == LevelsManager.GameMode.Normal ? "stage" : 
		(mode == LevelsManager.GameMode.Challenge ? "challenge" : "race");
	}
}
