/*
 * Sends the SDK's requests to the Gaming Cloud server of the workspace (WorkspaceSettings) and reads
 * each reply as an APIResponse. A player request carries the Session (id, token, device id), an admin
 * request the MemberSession; both carry the application slug when it is known. A reply whose status
 * is not SUCCESS, or a server that cannot be reached, rejects the promise with an AlreNorError.
 */
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.NET;
using RSG;

namespace AlreNor.Services.DevTools.Request
{
	public static class RequestHandler
	{
		/// <summary>
		/// Posts as the player. With needSDKInitialized and no open session, SDK.Init runs first.
		/// </summary>
		public static IPromise<APIResponse> Post(string route, JSONObject parameters, bool needSDKInitialized = true, FormFile file = null)
		{
			if (needSDKInitialized && !Session.Instance.IsOpen)
				return SDK.Init(true, false).Then(ok => Post(route, parameters, false, file));

			Session session = Session.Instance;
			return WorkspaceSettings.Get().Then(settings =>
				Send(settings, settings.GetUrl(), route, parameters, session.Id, session.Token, session.DeviceId, true, file));
		}

		/// <summary>
		/// Posts as the member of the current environment. withoutSession leaves out the member's id and
		/// token (creating or logging in a member).
		/// </summary>
		public static IPromise<APIResponse> PostAsAdmin(string route, JSONObject parameters, bool useAppSlug, bool withoutSession = false,
			FormFile file = null)
		{
			MemberSession member = MemberController.SESSIONS[WorkspaceSettings.GetEnvironment()];
			return WorkspaceSettings.Get().Then(settings => Send(settings, settings.GetUrl(), route, parameters,
				withoutSession ? null : member.Id, withoutSession ? null : member.Token, member.DeviceId, useAppSlug, file));
		}

		/// <summary>
		/// Posts as the member to the STAGE and PRODUCTION servers, each with its own member session.
		/// A LOCAL workspace has one server: it is posted to once and its reply stands for both.
		/// </summary>
		public static IPromise<Dictionary<WorkspaceSettings.ENVIRONMENT, APIResponse>> PostAsAdminForStageProd(string route,
			JSONObject parameters, bool useAppSlug, bool withoutSession)
		{
			var environments = new[] { WorkspaceSettings.ENVIRONMENT.STAGE, WorkspaceSettings.ENVIRONMENT.PRODUCTION };
			return WorkspaceSettings.Get().Then(settings =>
			{
				bool isLocal = settings.Environment == WorkspaceSettings.ENVIRONMENT.LOCAL;
				var posts = (isLocal ? environments.Take(1) : environments).Select(environment =>
				{
					MemberSession member = MemberController.SESSIONS[environment];
					return Send(settings, settings.GetUrl(isLocal ? (WorkspaceSettings.ENVIRONMENT?)null : environment), route, parameters,
						withoutSession ? null : member.Id, withoutSession ? null : member.Token, member.DeviceId, useAppSlug, null);
				});
				return Promise<APIResponse>.All(posts.ToList()).Then(responses =>
				{
					List<APIResponse> list = responses.ToList();
					return environments.Select((environment, i) => new { environment, response = list[isLocal ? 0 : i] })
						.ToDictionary(pair => pair.environment, pair => pair.response);
				});
			});
		}

		private static IPromise<APIResponse> Send(WorkspaceSettings settings, string url, string route, JSONObject parameters,
			string sessionId, string token, string deviceId, bool useAppSlug, FormFile file)
		{
			// A copy, so that the caller's JSON is not changed.
			JSONObject form = new JSONObject();
			if (parameters != null)
				foreach (string key in parameters.Keys)
					form.SafeAccumulate(key, parameters[key]);
			form.SafeAccumulate("session_id", sessionId)
				.SafeAccumulate("token", token)
				.SafeAccumulate("device_id", deviceId)
				.SafeAccumulate("app_slug", useAppSlug ? ApplicationController.Application.Slug : null);

			var promise = new Promise<APIResponse>();
			WebRequest.PostRequest(url + route, form, settings.RequestTimeout, file).Then(json =>
			{
				APIResponse response = new APIResponse(json.AsObject);
				if (response.IsSuccess)
					promise.Resolve(response);
				else
					promise.Reject(response.Errors.Count > 0 ? response.Errors[0] : new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "Request failed: " + route));
			}).Catch(error => promise.Reject(error as AlreNorError ?? new AlreNorError(ERROR_STATUS.NETWORK_ERROR, error.Message)));
			return promise;
		}
	}
}
