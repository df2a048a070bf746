/*
 * Manages the player's account through the Session singleton, the SDK and a keyed data cache.
 * Every online operation returns an already rejected promise, so only logout, profile reads and
 * merging edits into one's own profile do any work. Profile reads first run SDK.Init, then fetch
 * through DataLoader under the key "UserAccount_" plus the user id. GetMyLocalProfile reads that
 * same cache entry without touching the SDK, and UpdateUserData builds on GetProfile.
 */
using RSG;
using System;


using UnityEngine;

using AlreNor;

using AlreNor.Services.MetaGame;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;

using AlreNor.Libs.JSON;


namespace AlreNor.Services.MetaGame
{
	public static class Account
	{
		/// <summary>
		/// Like the other disabled operations, this rejects at once with the same "OFFLINE
		/// SELECTED" exception, so callers only ever reach their failure handler.
		/// </summary>
		public static IPromise<LoginResponse> Create(string mail, string password, string firstName, string lastName, string slug)
		{
			return Promise<LoginResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<LoginResponse> CreateAnonymous(JSONObject parameters = null)
		{
			return Promise<LoginResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<LoginResponse> Login(string mail, string password)
		{
			return Promise<LoginResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<LoginResponse> LoginWithFacebook(JSONObject json)
		{
			return Promise<LoginResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<LoginResponse> LoginWithFacebook(string mail, string facebookId, string firstName, string lastName, int gender, string birthdate, string locationId, string locationName, string accessToken)
		{
			return Promise<LoginResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<APIResponse> Authentify()
		{
			return Promise<APIResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<APIResponse> AskForgottenPassword(string mail)
		{
			return Promise<APIResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<bool> CheckSlugAvailable(string slug)
		{
			return Promise<bool>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<APIResponse> Resume()
		{
			return Promise<APIResponse>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static void Logout()
		{
			// The session is closed before the SDK cache is cleared, so nothing can key a cache
			// lookup on the old session id afterwards.
			Session.Instance.Close();
			SDK.ClearCache();
		}

		public static IPromise<SelfUser> UpdateUserName(string name)
		{
			return Promise<SelfUser>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<User> UpdateUser(string slug, string firstName, string lastName, int gender, string birthdate, Sprite image)
		{
			// Only the sprite's texture is passed on, and it reaches a method that rejects anyway.
			return UpdateUser(slug, firstName, lastName, gender, birthdate, image.texture);
		}

		public static IPromise<User> UpdateUser(string slug, string firstName, string lastName, int gender, string birthdate, Texture2D image)
		{
			return Promise<User>.Rejected(new Exception("OFFLINE SELECTED"));
		}

		public static IPromise<SelfUser> ReloadMyself(bool isSDKInit = false)
		{
			// During SDK initialisation this checks for a missing session up front, before
			// SDK.Init runs.
			if (isSDKInit && !Session.Instance.IsOpen)
				return Promise<SelfUser>.Rejected(new Exception("You are not logged in"));

			return SDK.Init(force: true, isSDKInit: isSDKInit).Then((res) =>
			{
				// forceReset is always true here, so the profile is reloaded instead of being read
				// from the cache.
				return GetProfile(forceReset: true, isSDKInit: isSDKInit);
			});
		}

		public static SelfUser GetMyLocalProfile()
		{
			// Without an open session a blank SelfUser is returned and nothing is cached.
			if (!Session.Instance.IsOpen)
				return new SelfUser();

			CachedData cachedUser = null;
			string userKey = "UserAccount_" + Session.Instance.Id;
			DataCache.GetOne<SelfUser>(userKey, out cachedUser);

			// On a cache miss an empty SelfUser is cached under the key, so later calls in the
			// same session get that stored entry back.
			if (cachedUser == null)
			{
				SelfUser newUser = new SelfUser();
				DataCache.CacheOne<SelfUser>(userKey, newUser);
				return newUser;
			}
			return cachedUser.Extract<SelfUser>();
		}

		public static IPromise<SelfUser> GetProfile(bool forceReset = false, bool isSDKInit = false)
		{
			return SDK.Init(force: true, isSDKInit: isSDKInit).Then((res) =>
			{
				return GetProfile(Session.Instance.Id, forceReset: forceReset, isSDKInit: isSDKInit).Then((me) =>
				{
					return me as SelfUser;
				});
			});
		}

		public static IPromise<User> GetProfile(string userId, bool forceReset = false, bool isSDKInit = false)
		{
			return SDK.Init(force: true, isSDKInit: isSDKInit).Then((res) =>
			{
				// Only the signed-in user's own profile is loaded as a SelfUser. Any other id is
				// loaded as a plain User.
				bool isSelfProfile = userId.Equals(Session.Instance.Id);
				string userKey = "UserAccount_" + userId;

				JSONObject userInfo = new JSONObject();
				userInfo.Add("user_id", userId);
				if (isSelfProfile)
				{
					// Local caching is turned off while the SDK is initialising, but global
					// caching is always on.
					return DataLoader.GetOne<SelfUser>(url: "/user/get/profile", strip: "profile", body: userInfo, cacheKey: userKey, byPassCache: true, forceReset: forceReset, needSDKInitialized: !isSDKInit)
						.Then((selfUser) =>
						{
							return selfUser as User;
						});
				}
				else
				{
					return DataLoader.GetOne<User>(url: "/user/get/profile", strip: "profile", body: userInfo, cacheKey: userKey, byPassCache: true, forceReset: forceReset, needSDKInitialized: !isSDKInit);
				}
			});
		}

		public static IPromise<SelfUser> UpdateUserData(SelfUser userData)
		{
			// Only profiles whose Id matches the session id can be updated. Any other id is
			// rejected before anything is loaded.
			bool isSelfProfile = userData.Id.Equals(Session.Instance.Id);
			if (!isSelfProfile)
			{
				return Promise<SelfUser>.Rejected(new Exception("Cannot update another user than yourself"));
			}

			// GetProfile is called without forceReset, so the merge may be applied to the cached
			// profile object.
			return Account.GetProfile().Then<SelfUser>((selfUser) =>
			{
				selfUser.Update(userData);
				return selfUser;
			});
		}

	}
}
