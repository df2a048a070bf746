/*
 * Keeps per-key user data as JSON strings in a lazily created singleton. Each value is mirrored
 * into DataCache under "user_data_" plus the key, and the whole in-memory set is sent to the
 * server. Set writes RAM and the cache, records the key in a list stored under the global key, and
 * triggers Push once enough Set calls have been made or enough seconds have passed. Get reads RAM
 * first and loads from DataCache on demand. Pull asks the server for the keys listed in the cache
 * and overwrites local copies with the values that come back. The push counter and timer are
 * static, and only Set resets them.
 */
using System;
using System.Collections.Generic;

using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;

using Newtonsoft.Json;

using RSG;

using UnityEngine;

using Type = System.Type;

namespace AlreNor.Services.CustomUserData
{
	public class DataSave  {

		/// <summary>
		/// Counts Set calls since the last automatic push and is compared against MAX_SET_PUSH.
		/// </summary>
		static int _currentNbSet = 0;
		/// <summary>
		/// The timer starts when the static fields are initialised, so the first Set after
		/// MAX_TIME_PUSH idle seconds pushes.
		/// </summary>
		static DateTime _lastPushDateTime = DateTime.Now;

		// Gère la clef globale de sauvegarde
		const string CACHE_KEY = "data_save_key";
		const string CACHE_USER_KEY = "user_data";

		/// <summary>
		/// Keys known in this session, in insertion order; the whole list is rewritten into the
		/// cache under CACHE_KEY each time a new key appears.
		/// </summary>
		readonly List<string> _cachedKey = new List<string>();

		readonly Dictionary<string, string> _cachedData = new Dictionary<string, string>();

		private const string PULL_URL = "/custom_user_data/get";
		private const string PUSH_URL = "/custom_user_data/send";

		public static bool TimePushEnabled { get; private set; } = true;
		public static bool SetPushEnabled { get; private set; } = true;

		private const int DEFAULT_MAX_TIME_PUSH = 30;
		private const int DEFAULT_MAX_SET_PUSH = 10;

		private DataSave()
		{
		}

		/// <summary>
		/// Seconds since the last automatic push after which a Set pushes.
		/// </summary>
		public static int MAX_TIME_PUSH
		{
			get;
			protected set;
		} = DEFAULT_MAX_TIME_PUSH;

		/// <summary>
		/// Number of Set calls after which a push happens; with the default of 10, the tenth Set
		/// since the last push sends the data.
		/// </summary>
		public static int MAX_SET_PUSH
		{
			get;
			protected set;
		} = DEFAULT_MAX_SET_PUSH;

		static DataSave _instance;
		private static DataSave _Instance
		{
			get
			{
				return _instance ?? (_instance = new DataSave());
			}
		}

		/// <summary>
		/// Returns data unchanged. The push is not awaited, so both counters reset as soon as Push
		/// is called, whatever the request's outcome. Example: with MAX_SET_PUSH 10 and 12 seconds
		/// elapsed, calls 1 to 9 only store, and call 10 pushes and resets the counter and the
		/// timer.
		/// </summary>
		public static T Set<T>(string key, T data)
		{
			// A null value serialises to the text "null", which ExistInRam treats as absent.
			_Instance._cachedData[key] = JsonConvert.SerializeObject(data);
			DataCache.CacheValue(_Instance.DataCacheKey(key), _Instance._cachedData[key]);

			if (!_Instance._cachedKey.Contains(key))
			{
				_Instance._cachedKey.Add(key);

				var jsonArray = new JSONArray();
				foreach (var cachedKey in _Instance._cachedKey)
				{
					jsonArray.Add(cachedKey);
				}

				DataCache.CacheJSONArray(CACHE_KEY, jsonArray);
			}

			_currentNbSet++;

			if ((SetPushEnabled && _currentNbSet >= MAX_SET_PUSH) || (TimePushEnabled && DateTime.Now.Subtract(_lastPushDateTime).TotalSeconds >= MAX_TIME_PUSH))
			{
				Push();
				_currentNbSet = 0;
				_lastPushDateTime = DateTime.Now;
			}

			return data;
		}

		/// <summary>
		/// Sends only what is loaded in RAM; values held only in DataCache are not included.
		/// </summary>
		public static IPromise<APIResponse> Push()
		{
			var userDataToSave = new JSONObject()
			{
				{"custom_user_data", _Instance._cachedData.ConvertToJSON()}
			};

			return DataLoader.GetOne<APIResponse>(PUSH_URL, body: userDataToSave);
		}

		/// <summary>
		/// Throws UndefinedKeyException when the key is in neither RAM nor DataCache.
		/// </summary>
		public static T Get<T>(string key)
		{
			if (!ExistInRam(key) && ExistInCache(key))
			{
				RetrieveFromCache(key);
			}

			if (ExistInRam(key))
			{
				return JsonConvert.DeserializeObject<T>(_Instance._cachedData[key]);
			}

			throw new UndefinedKeyException(key);
		}

		public static T Get<T>(string key, T defaultValue)
		{
			if (!ExistInRam(key) && !ExistInCache(key))
			{
				return defaultValue;
			}
			return Get<T>(key);
		}

		/// <summary>
		/// Requests the keys recorded under CACHE_KEY in DataCache. For every key returned, the
		/// server value overwrites both RAM and cache; a response without custom_user_data changes
		/// nothing.
		/// </summary>
		public static IPromise<APIResponse> Pull()
		{
            var requestCustomDataKeys = new JSONObject();
			var cachedKeys = DataCache.GetJSONArray(CACHE_KEY);
			requestCustomDataKeys.Add("containers_id", cachedKeys);

			IPromise<APIResponse> responsePromise = RequestHandler.Post(PULL_URL, requestCustomDataKeys);

			return responsePromise.Then(response =>
			{
				var jsonResponse = response.Data;
				if (!jsonResponse.Has("custom_user_data"))
				{
					return response;
				}

				var dict = jsonResponse["custom_user_data"] as JSONObject;
				foreach (var key in dict.Keys)
				{
					if (!_Instance._cachedKey.Contains(key))
					{
						_Instance._cachedKey.Add(key);

						var jsonArray = new JSONArray();
						foreach (var cachedKey in _Instance._cachedKey)
						{
							jsonArray.Add(cachedKey);
						}

						DataCache.CacheJSONArray(CACHE_KEY, jsonArray);
					}

					_Instance._cachedData[key] = jsonResponse["custom_user_data"][key].Stringified;
					DataCache.CacheValue(_Instance.DataCacheKey(key), _Instance._cachedData[key]);
				}

				return response;
			});
		}

		/// <summary>
		/// The key stays in the key list, and Push then sends the dictionary without it.
		/// </summary>
		public static void Clear(string key)
		{
			_Instance._cachedData.Remove(key);
			DataCache.RemoveOne(_Instance.DataCacheKey(key));
			Push();
		}

		/// <summary>
		/// RAM is emptied first, so each Clear pushes an empty set: there is one push per known
		/// key, and none when no key is known.
		/// </summary>
		public static void ClearCache()
		{
			_Instance._cachedData.Clear();

			foreach (var key in _Instance._cachedKey)
			{
				Clear(key);
			}
		}

		private static string RetrieveFromCache(string cacheKey)
		{
			_Instance._cachedData[cacheKey] = (string)DataCache.GetValue(_Instance.DataCacheKey(cacheKey));
			return _Instance._cachedData[cacheKey];
		}

		private static bool ExistInCache(string key)
		{
			return DataCache.HasDataKey(_Instance.DataCacheKey(key));
		}

		private static bool ExistInRam(string key)
		{
			return _Instance._cachedData.ContainsKey(key) && _Instance._cachedData[key] != null && _Instance._cachedData[key] != "null";
		}

		private string DataCacheKey(string key)
		{
			return "user_data_" + key;
		}

		public static bool Exist(string key)
		{
			return ExistInRam(key) || ExistInCache(key);
		}

		/// <summary>
		/// int.MaxValue disables time-based pushes instead of setting a limit; any other value
		/// re-enables them, and 0 or less makes every Set push.
		/// </summary>
		public static void SetMaxTimePush(int timePush)
		{
			if (timePush == int.MaxValue)
			{
				DisableTimePush();
				return;
			}
			TimePushEnabled = true;
			MAX_TIME_PUSH = timePush;
		}

		/// <summary>
		/// Follows the same int.MaxValue rule; values of 1 or less make every Set push, because the
		/// counter is incremented before the test.
		/// </summary>
		public static void SetMaxSetPush(int setPush)
		{
			if (setPush == int.MaxValue)
			{
				DisableSetPush();
				return;
			}
			SetPushEnabled = true;
			MAX_SET_PUSH = setPush;
		}

		public static void DisableTimePush()
		{
			TimePushEnabled = false;
		}

		public static void DisableSetPush()
		{
			SetPushEnabled = false;
		}
	}
}
