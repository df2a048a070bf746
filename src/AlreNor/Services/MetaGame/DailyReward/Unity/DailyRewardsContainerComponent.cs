/*
 * Fills a container object with one instantiated prefab per daily reward product returned by
 * DailyRewardController. Init clears the existing children first and builds the entries once the
 * promise resolves. RefreshDailyRewardProductsList makes the same call with a different first
 * argument. It clears only after the result arrives, so the old entries stay on screen until their
 * replacements are built. The DailyRewardComponent on each entry receives its product and its
 * index.
 */
using System.Collections.Generic;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using UnityEngine;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Services.MetaGame.DailyReward.Unity
{
	public abstract class DailyRewardsContainerComponent : MonoBehaviour
	{
		public GameObject DailyRewardsContainer;
		public GameObject DailyRewardPrefab;

		public void Init()
		{
			// The prefab is checked before anything is destroyed, so a missing prefab throws and
			// the current children are left in place.
			if (DailyRewardPrefab == null)
			{
				throw new System.Exception("Daily Rewards Prefab was not defined");
			}

			foreach (GameObject child in DailyRewardsContainer.GetChildren())
			{
				Destroy(child);
			}

			GetDailyRewards().Then((dailyRewardProducts) =>
			{
				for (int dailyRewardProductIndex = 0;
				     dailyRewardProductIndex < dailyRewardProducts.Count;
				     dailyRewardProductIndex++)
				{
					// The index is shifted by one, so the product at list position 0 gets index 1
					// and the third product gets 3.
					InitProduct(dailyRewardProducts[dailyRewardProductIndex], dailyRewardProductIndex + 1);
				}
			});
		}

		private IPromise<List<DailyRewardProduct>> GetDailyRewards()
		{
			return DailyRewardController.Get(false, true);
		}

		protected virtual void InitProduct(DailyRewardProduct dailyRewardProduct, int index)
		{
			GameObject dailyRewardGameObject = Instantiate(DailyRewardPrefab, DailyRewardsContainer.transform);

			DailyRewardComponent dailyRewardComponent = dailyRewardGameObject.GetComponent<DailyRewardComponent>();

			// This throws after Instantiate has already run, so the new object stays in the
			// container without being initialised.
			if (dailyRewardComponent == null)
			{
				throw new System.Exception("The Daily Reward Prefab does not have a DailyRewardComponent script attached");
			}

			dailyRewardComponent.Init(dailyRewardProduct, index);
		}
		
		protected virtual void RefreshDailyRewardProductsList()
		{
			DailyRewardController.Get(true, true).Then((dailyRewardProducts) =>
			{
				foreach (GameObject child in DailyRewardsContainer.GetChildren())
				{
					Destroy(child);
				}
				
				for (int dailyRewardProductIndex = 0; 
				     dailyRewardProductIndex < dailyRewardProducts.Count;
				     dailyRewardProductIndex++)
				{
					InitProduct(dailyRewardProducts[dailyRewardProductIndex], dailyRewardProductIndex + 1);
				}
			});
		}
	}
}
