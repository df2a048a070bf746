/*
 * The cached result of a check-in: flags that say whether a restore and a claim are due, plus an
 * optional action token. The setters let the controller clear or raise these flags before it
 * caches the object again.
 */
using AlreNor.Services.Security;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	public class DailyRewardCheckinResponse : JSONBasedClass
	{

		public DailyRewardCheckinResponse() { }
		public DailyRewardCheckinResponse(JSONObject json)
		{
			Init(json);
		}

		public bool ShouldRestore { get; private set; }
		public bool ShouldClaim { get; private set; }
		public ActionToken ActionToken { get; private set; }

		public override void Init(JSONObject json)
		{
			if (json == null)
			{
				return;
			}

			// Keys missing from the JSON leave the defaults in place (false for the flags, null
			// for the token), so a partial reply never raises a flag.
			if (json.Has("should_restore"))
			{
				ShouldRestore = json["should_restore"].AsBool;
			}
			if (json.Has("should_claim"))
			{
				ShouldClaim = json["should_claim"].AsBool;
			}
			if (json.Has("action_token"))
			{
				ActionToken = new ActionToken(json["action_token"].AsObject);
			}
		}

		public override JSONObject ToJSON()
		{
			return new JSONObject()
			{
				{ "should_restore", ShouldRestore },
				{ "should_claim", ShouldClaim },
				{ "action_token", ActionToken }
			};
		}

		public void SetShouldRestore(bool shouldRestore)
		{
			ShouldRestore = shouldRestore;
		}

		public void SetShouldClaim(bool shouldClaim)
		{
			ShouldClaim = shouldClaim;
		}
	}
}
