/*
 * Starts the meta-game SDK: reads the workspace settings, restores the player's Session (opening one
 * on the server when none is kept and force is set), loads the application, then the shop catalogue
 * and the achievements, and replays the requests pooled while offline. Every caller shares one run;
 * a call made by that run itself (isSDKInit) answers at once instead of waiting for it.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using RSG;

namespace AlreNor.Services.MetaGame
{
	public static class SDK
	{
		private const string SESSION_ROUTE = "/user/session/create";

		private static IPromise<bool> _init;

		/// <summary>
		/// True once Init has run to its end with an open session.
		/// </summary>
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Initialises the SDK once (again after a logout). force opens a session when none is kept;
		/// without it and without a session, Init answers false. isAdmin loads the admin catalogues.
		/// </summary>
		public static IPromise<bool> Init(bool force, bool isSDKInit, bool isAdmin = false)
		{
			if (IsInitialized && Session.Instance.IsOpen) { return Promise<bool>.Resolved(true); }
			if (_init != null) { return isSDKInit ? Promise<bool>.Resolved(Session.Instance.IsOpen) : _init; }

			IsInitialized = false;
			Promise<bool> init = new Promise<bool>();
			_init = init;
			WorkspaceSettings.Get()
				.Then(settings => Session.Instance.IsOpen || !force ? Promise<bool>.Resolved(Session.Instance.IsOpen) : OpenSession())
				.Then(isOpen => !isOpen ? Promise<bool>.Resolved(false) : ApplicationController.GetSelectedApplication()
					.Then(application => ShopSDK.Init(isAdmin))
					.Then(catalogue => AchievementsCatalogue.Get(isAdmin, isInit: true))
					.Then(achievements => new RequestsPool().Flush(true))
					.Then(flushed => true))
				.Then(isOpen =>
				{
					if (_init == init) { _init = null; IsInitialized = isOpen; }
					init.Resolve(isOpen);
				})
				.Catch(error =>
				{
					if (_init == init) { _init = null; }
					init.Reject(error);
				});
			return init;
		}

		/// <summary>
		/// Drops the cached data that is not kept on logout, so that the next Init starts afresh (a run
		/// still going is left to end on its own).
		/// </summary>
		public static void ClearCache()
		{
			DataCache.RemoveAll(keepOnLogout: true);
			IsInitialized = false;
			_init = null;
		}

		// Opens the session on the server for this device and caches the profile that comes with it.
		private static IPromise<bool> OpenSession()
		{
			JSONObject body = new JSONObject { { "device_id", Session.Instance.DeviceId } };
			return RequestHandler.Post(SESSION_ROUTE, body, false).Then(response =>
			{
				Session.Instance.Init(response.Data);
				new SelfUser(response.Data["profile"].AsObject).Save();
				return Session.Instance.IsOpen;
			});
		}
	}
}
