/*
 * Runs one-time data migrations at startup, each guarded by its own boolean flag in DataCache so
 * it is skipped once that flag is stored as true. StartPatching starts the level-save move, the
 * two achievement-based shop unlocks and the rewarded-skin analytics replay without waiting for
 * them, and returns only the Game Center promise. The shop patches ask the achievement manager for
 * rewards at the current level, grant each product, report it and show the unlocked skins in one
 * popup. The Game Center patch waits for the login answer, merges remote progress into the local
 * save and pushes the result back.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;

public class Patcher : MonoBehaviour
{
	/// <summary>
	/// The returned promise settles only with the Game Center step; failures in the other patches
	/// do not reach it.
	/// </summary>
	public IPromise<bool> StartPatching()
	{
		PatchCurrentLevelSave();
		PatchShop(); // more reward unlock
		PatchShopChallenges(); // unlock skins for challenge vs medals
		PatchRewardedSkinsUnlock();
		return PatchGameCenter();
	}

	private void PatchShop()
	{
		string key = "ShopAchievementLevelPatchKey2";
		// GetValue is given false as the fallback, so a missing flag means the patch has not run
		// yet.
		if (DataCache.GetValue(key , false).AsBool)
		{
			return;
		}
		
		int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel(true);
		GameManager.Instance.achievementManager.SendLevelAchievement(level, true).Then(delegate( List<ShopProduct> rewards )
		{
			if (rewards != null && rewards.Count > 0)
			{
				List<Skin> skins = new List<Skin>();
				foreach (ShopProduct reward in rewards)
				{
					var product = reward;
					// (note: can make a batch)
					reward.AddQuantity(1).Then(delegate (int i)
					{
						GameManager.Instance.analyticsManager.SendUnlock(product);
						GameManager.Instance.shopManager.UpdateShopUI();
					});
					skins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
				}
				Singleton<SkinPopupManager>.Instance.ShowUnlocks(skins);
			}
			// The flag is stored on success and also in Catch, so a failed request is not retried
			// on later launches.
			DataCache.CacheValue(key, true);
		}).Catch(_ => { DataCache.CacheValue(key, true); });
	}

	private void PatchShopChallenges()
	{
		string key = "ShopChallengeAchievementLevelPatchKey";
		if (DataCache.GetValue(key , false).AsBool)
		{
			return;
		}
		
		int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].GetCurrentLevel(false);
		// Same flow as PatchShop, but for the Challenge mode level and its achievement rewards,
		// under a separate flag.
		GameManager.Instance.achievementManager.SendChallengeAchievement(level, true).Then(delegate( List<ShopProduct> rewards )
		{
			if (rewards != null && rewards.Count > 0)
			{
				List<Skin> skins = new List<Skin>();
				foreach (ShopProduct reward in rewards)
				{
					var product = reward;
					// (note: can make a batch)
					reward.AddQuantity(1).Then(delegate (int i)
					{
						GameManager.Instance.analyticsManager.SendUnlock(product);
						GameManager.Instance.shopManager.UpdateShopUI();
					});
					skins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
				}
				Singleton<SkinPopupManager>.Instance.ShowUnlocks(skins);
			}
			DataCache.CacheValue(key, true);
		}).Catch(_ => { DataCache.CacheValue(key, true); });
	}

	private void PatchRewardedSkinsUnlock()
	{
		string key = "PatchRewardedSkinsUnlockKey";
		if (DataCache.GetValue(key, false).AsBool)
		{
			return;
		}
		List<Skin> rewards = GameManager.Instance.shopManager.skins;
		// A null list returns before the flag is stored, so the patch runs again on a later call.
		if (rewards == null)
		{
			return;
		}

		// The flag is set before the loop; each rewarded skin already owned is reported to
		// analytics once.
		DataCache.CacheValue(key, true);
		foreach (Skin reward in rewards)
		{
			if (reward.GetType() == SkinType.Rewarded && reward.product.IsOwned)
			{
				GameManager.Instance.analyticsManager.SendUnlock(reward.product);
			}	
		}
	}

	private void PatchCurrentLevelSave()
	{
		string key = "PatchCurrentLevelSaveKey";
		if (DataCache.GetValue(key, false).AsBool)
		{
			return;
		}
	
		// Move to another key:
		string oldKey = "CurrentLoadedLevel";
		// Concatenating the enum gives its name, so Normal becomes "NormalCurrentLevel".
		string newKey = LevelsManager.GameMode.Normal + "CurrentLevel";
		JSONNode val = DataCache.GetValue(oldKey, 0);
		// The value is copied only when the old key exists; the flag below is set either way, so
		// an absent old key is never checked again.
		if (DataCache.HasDataKey(oldKey)) DataCache.CacheValue(newKey, val);
		Debug.Log($"Patching: old ({oldKey}: {(string)val}) to new ({newKey}: {(string)val})");
		DataCache.CacheValue(key, true);
	}

	private IPromise<bool> PatchGameCenter()
	{
		string key = "PatchGCAndMixDataKey";
		if (DataCache.GetValue(key, false).AsBool)
		{
			return Promise<bool>.Resolved(true);
		}
		
		// Stored before the asynchronous work, so a rejected promise below does not cause a retry.
		DataCache.CacheValue(key, true);
		
		GameCenterManager GC = Singleton<GameCenterManager>.Instance;
		var prm = new Promise<bool>();
		this.Wait(() => GC.GCLoginAnswered, delegate
		{
			Debug.Log("GameCenter: Login Answered !");
			GC.GetCurrentGCScores().Then(delegate(GameCenterManager.GameCenterData data)
			{
				Log.Debug($"GameCenter: Fetched scores: Level {data.levels}, Medals: {data.medals}");

				// Retrieve user medals from GC & set them in-game
				GameManager.Instance.achievementManager.GetNbMedals().Then(delegate (int medals)
				{
					int currentLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel(false);
					int gameMedals = medals;

					// If the local game progression is less than the one from GC, set it to GC's one
					if (data.levels > currentLevel || data.medals > gameMedals)
					{
						Log.Debug("Better stats on GC !");
						currentLevel = Mathf.Max(data.levels, currentLevel);
						GameManager.Instance.levelManager.SetLevel(LevelsManager.GameMode.Normal, currentLevel);
						gameMedals = Mathf.Max(data.medals, gameMedals);
						GameManager.Instance.levelManager.SetMedals(gameMedals);
					}
					
					// Send leaderboard scores
					GC.SendLevelFinished(currentLevel);
					GC.SendTotalMedals(gameMedals);

					// Update unlocked skins achievements
					GC.SendUnlockedSkinAchievement();
					
					Log.Debug("GameCenter Resolving...");
					prm.Resolve(true);
					
				}).Catch(err =>
				{
					Log.Error($"GameCenter Medals error: {err}");
					prm.Reject(err);
				});
				
				DataCache.CacheValue(key, true);
			}).Catch(err =>
			{
				Log.Error($"GameCenter Data error: {err}");
				prm.Reject(err);
			});
		});
		return prm;
	}
}
