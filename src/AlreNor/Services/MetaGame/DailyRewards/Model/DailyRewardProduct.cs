/*
 * One day of the daily reward calendar: a product reference, an optional action token, and a
 * state. The state strings map one-to-one to the enum values in both directions.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.Security;
using AlreNor.Services.MetaGame.Shop;
using Shell.AlreNorSDK.Services.MetaGame.Shop.Model;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	public class DailyRewardProduct : JSONBasedClass
	{
		public DailyRewardProduct() { }
		public DailyRewardProduct(JSONObject json)
		{
			Init(json);
		}

		public ShopProductRef Product { get; private set; }
		public ActionToken ActionToken { get; private set; }
		public STATE State { get; private set; }

		public enum STATE
		{
			CLAIMABLE = 0,
			CLAIMED = 1,
			UNAVAILABLE = 2,
			MISSED = 3,
		}	

		public override void Init(JSONObject json)
		{
			if (json == null)
			{
				return;
			}

			// The product is parsed from the whole object, so ToJSON starts from the product's
			// JSON and adds action_token and state to it.
			Product = new ShopProductRef(json.AsObject);
			if (json.Has("action_token"))
			{
				ActionToken = new ActionToken(json["action_token"].AsObject);
			}
			// A missing or unknown state string leaves State at its default, CLAIMABLE (0). The
			// controller later overwrites the state anyway.
			if (json.Has("state"))
			{
				if (json["state"] == "claimable")
				{
					State = STATE.CLAIMABLE;
				}
				if (json["state"] == "claimed")
				{
					State = STATE.CLAIMED;
				}
				if (json["state"] == "unavailable")
				{
					State = STATE.UNAVAILABLE;
				}
				if (json["state"] == "missed")
				{
					State = STATE.MISSED;
				}
			}
		}

		public override JSONObject ToJSON()
		{
			JSONObject json = Product.ToJSON();
			if (ActionToken != null)
			{
				json["action_token"] = ActionToken.ToJSON();
			}
			if (State == STATE.CLAIMABLE)
			{
				json["state"] = "claimable";
			}
			if (State == STATE.CLAIMED)
			{
				json["state"] = "claimed";
			}
			if (State == STATE.UNAVAILABLE)
			{
				json["state"] = "unavailable";
			}
			if (State == STATE.MISSED)
			{
				json["state"] = "missed";
			}
			return json;
		}

		public void SetState(STATE state)
		{
			State = state;
		}

		/// <summary>
		/// Looks only at the token, not at State. The controller sets every day that has a token to
		/// CLAIMABLE, so the two agree after GetList.
		/// </summary>
		public bool IsClaimable()
		{
			return ActionToken != null;
		}
	}
}
