/*
 * The Gaming Cloud application the game runs as: its slug (sent with requests), its name and the
 * configuration of its modules (such as the number of chest slots).
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.GamingCloud
{
	public class Application : JSONBasedClass
	{
		public string Slug { get; private set; }
		public string Name { get; private set; }
		public JSONNode ModulesConfig { get; private set; } = new JSONObject();

		public override void Init(JSONObject json)
		{
			Slug = json["slug"];
			Name = json["name"];
			ModulesConfig = json["modules_config"].AsObject ?? new JSONObject();
		}

		public override JSONObject ToJSON()
		{
			return new JSONObject()
				.SafeAccumulate("slug", Slug)
				.SafeAccumulate("name", Name)
				.Accumulate("modules_config", ModulesConfig);
		}
	}
}
