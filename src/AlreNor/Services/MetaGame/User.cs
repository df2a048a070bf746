/*
 * A player as the server describes it: ids, names, gender, birthdate and the profile picture, which is
 * downloaded through Media. SelfUser (the signed-in player) and UserRank (a leaderboard line) build on
 * it. A user is cached under CACHE_KEY plus its id.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame
{
	public class User : JSONBasedClass
	{
		public const string CACHE_KEY = "UserAccount_";

		public User() { }

		public User(JSONObject json) : this()
		{
			Init(json);
		}

		public string Id { get; private set; }
		public string UserName { get; private set; }
		public string Slug { get; private set; }
		public string FirstName { get; private set; }
		public string LastName { get; private set; }
		public int Gender { get; private set; }
		public string Birthdate { get; private set; }
		public string FacebookId { get; private set; }
		public string Picture { get; private set; }

		/// <summary>
		/// The profile picture, downloaded from its url (rejected when the user has none).
		/// </summary>
		public IPromise<Sprite> ProfilePicture
		{
			get { return Picture == null ? Promise<Sprite>.Rejected(new Exception("No profile picture.")) : Media.GetSprite(Picture); }
		}

		public override void Init(JSONObject json)
		{
			Id = json["id"];
			UserName = json["username"];
			Slug = json["slug"];
			FirstName = json["firstname"];
			LastName = json["lastname"];
			Gender = json["gender"];
			Birthdate = json["birthdate"];
			FacebookId = json["facebook_id"];
			Picture = json["picture"];
		}

		public override JSONObject ToJSON()
		{
			return new JSONObject()
				.SafeAccumulate("id", Id)
				.SafeAccumulate("username", UserName)
				.SafeAccumulate("slug", Slug)
				.SafeAccumulate("firstname", FirstName)
				.SafeAccumulate("lastname", LastName)
				.Accumulate("gender", Gender)
				.SafeAccumulate("birthdate", Birthdate)
				.SafeAccumulate("facebook_id", FacebookId)
				.SafeAccumulate("picture", Picture);
		}

		/// <summary>
		/// Takes the values of another copy of this user that are set and differ; saves when something changed and saveIfUpdated.
		/// </summary>
		public bool Update(JSONBasedClass other, bool saveIfUpdated)
		{
			User user = other as User;
			if (user == null) { return false; }

			bool isUpdated = user.Gender != Gender;
			string Take(string mine, string theirs)
			{
				if (theirs == null || theirs == mine) { return mine; }
				isUpdated = true;
				return theirs;
			}
			UserName = Take(UserName, user.UserName);
			Slug = Take(Slug, user.Slug);
			FirstName = Take(FirstName, user.FirstName);
			LastName = Take(LastName, user.LastName);
			Birthdate = Take(Birthdate, user.Birthdate);
			FacebookId = Take(FacebookId, user.FacebookId);
			Picture = Take(Picture, user.Picture);
			Gender = user.Gender;

			if (isUpdated && saveIfUpdated) { Save(); }
			return isUpdated;
		}

		public virtual void Save()
		{
			DataCache.CacheOne(CACHE_KEY + Id, this, 2, TIME_UNIT.Hours);
		}
	}
}
