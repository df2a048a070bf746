/*
 * Reads the live-ops configurations that the server keeps by key (A/B tests read theirs here).
 * A key with no configuration answers null.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.DevTools
{
	public static class LiveOps
	{
		/// <summary>
		/// The configuration stored under key, or null when there is none.
		/// </summary>
		public static IPromise<JSONObject> GetJsonObject(string key)
		{
			return RequestHandler.Post("/liveops/get", new JSONObject { { "key", key } })
				.Then(response => response.Data["config"].AsObject);
		}
	}
}
