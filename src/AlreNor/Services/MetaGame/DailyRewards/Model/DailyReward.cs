/*
 * Holds a daily reward's reward list and its restore prices. It reads them from, and writes them
 * back to, the JSON keys "rewards" and "restore_price". GetSingleRestorePrice turns a currency
 * into the key of its price entry, and any other currency falls back to the soft currency entry.
 */
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using Shell.AlreNorSDK.Services.MetaGame.Shop.Model;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	public class DailyReward : JSONBasedClass
	{
		public DailyReward() { }
		public DailyReward(JSONObject json)
		{
			Init(json);
		}

		public List<ShopProductRef> Rewards { get; private set; }
		public Dictionary<string, DailyRewardRestorePriceSingleInfos> RestorePrice { get; private set; }

		public override void Init(JSONObject json)
		{
			// With null JSON both properties stay null, and ToJSON would then work on nulls.
			if (json == null)
			{
				return;
			}
			Rewards = json["rewards"].AsArray.ConvertIntoList<ShopProductRef>();
			RestorePrice = json["restore_price"].AsObject.ConvertIntoDictionary<DailyRewardRestorePriceSingleInfos>();
		}

		public override JSONObject ToJSON()
		{
			return new JSONObject()
			{
				{ "rewards", Rewards.ConvertIntoJSONArray<ShopProductRef>() },
				{ "restore_price", RestorePrice.ConvertToJSON<DailyRewardRestorePriceSingleInfos>() }
			};
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException if the server sent no entry for the
		/// chosen key.
		/// </summary>
		public DailyRewardRestorePriceSingleInfos GetSingleRestorePrice(CURRENCY currency)
		{
			switch(currency)
			{
				case CURRENCY.COINS:
					return RestorePrice["coins"];
				case CURRENCY.IAP:
					return RestorePrice["iap"];
				case CURRENCY.PREMIUM:
					return RestorePrice["premium_currency"];
				case CURRENCY.SOFT:
					return RestorePrice["soft_currency"];
				default:
					return RestorePrice["soft_currency"];
			}
		}
	}
}
