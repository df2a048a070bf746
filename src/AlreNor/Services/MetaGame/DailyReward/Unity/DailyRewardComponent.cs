/*
 * Stores the daily reward product and its position that one reward entry shows, so subclasses can
 * override Init to build their view from them.
 */
using AlreNor.Services.MetaGame.DailyRewards.Model;
using UnityEngine;

namespace AlreNor.Services.MetaGame.DailyReward.Unity
{
	public abstract class DailyRewardComponent : MonoBehaviour
	{
		public DailyRewardComponent(DailyRewardProduct dailyRewardProduct, int index)
		{
			Init(dailyRewardProduct, index);
		}

		public DailyRewardProduct DailyRewardProduct { get; private set; }

		public int Index { get; private set; }

		/// <summary>
		/// The container calls this right after instantiating the prefab, and it passes a 1-based
		/// index.
		/// </summary>
		public virtual void Init(DailyRewardProduct dailyRewardProduct, int index)
		{
			DailyRewardProduct = dailyRewardProduct;
			Index = index;
		}
	}
}
