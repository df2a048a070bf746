/*
 * Loads the SDK's models from the server through RequestHandler, keeping each in DataCache under the
 * caller's key for the caller's lifetime. A valid cache entry can answer without a request
 * (byPassCache) and forceReset drops it first. When the server cannot be reached, the last cached value
 * answers, even expired, then the caller's StreamingAssets file, then the caller's fallback JSON; a
 * refusal of the server rejects with its error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Services.DevTools
{
	public static class DataLoader
	{
		/// <summary>
		/// One model, read from data[strip] (or data when strip is null).
		/// </summary>
		public static IPromise<T> GetOne<T>(string url, string strip = null, JSONObject body = null, string cacheKey = null,
			bool byPassCache = true, string streamingAssetsName = null, bool isAdmin = false, bool withoutSession = false,
			bool forceReset = false, bool needSDKInitialized = true, JSONNode fallback = null, long lifetime = -1,
			TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, FormFile file = null) where T : JSONBasedClass, new()
		{
			CachedData cached = null;
			if (cacheKey != null)
			{
				if (forceReset) DataCache.RemoveOne(cacheKey);
				if (DataCache.GetOne<T>(cacheKey, out cached) && byPassCache) return Promise<T>.Resolved(cached.Extract<T>());
			}

			return Load(url, strip, body, isAdmin, withoutSession, needSDKInitialized, file).Then(data =>
			{
				T one = data.AsObject.ConvertInto<T>();
				if (cacheKey != null) DataCache.CacheOne(cacheKey, one, lifetime, timeUnit);
				return one;
			}).Catch(error => IsRefusal(error) ? Promise<T>.Rejected(error) : cached != null
				? Promise<T>.Resolved(cached.Extract<T>())
				: Local(streamingAssetsName, fallback, error).Then(json => (json.AsObject ?? json[0].AsObject).ConvertInto<T>()));
		}

		/// <summary>
		/// A list of models, read from the array data[strip] (or data).
		/// </summary>
		public static IPromise<List<T>> GetList<T>(string url, string strip = null, JSONObject body = null, string cacheKey = null,
			bool byPassCache = true, string streamingAssetsName = null, bool isAdmin = false, bool withoutSession = false,
			bool forceReset = false, bool needSDKInitialized = true, JSONNode fallback = null, long lifetime = -1,
			TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, FormFile file = null) where T : JSONBasedClass, new()
		{
			CachedData cached = null;
			if (cacheKey != null)
			{
				if (forceReset) DataCache.RemoveOne(cacheKey);
				List<T> valid = DataCache.GetList<T>(cacheKey);
				if (valid != null && byPassCache) return Promise<List<T>>.Resolved(valid);
				DataCache.GetJSONArray(cacheKey, out cached);
			}

			return Load(url, strip, body, isAdmin, withoutSession, needSDKInitialized, file).Then(data =>
			{
				List<T> list = data.AsArray.ConvertIntoList<T>() ?? new List<T>();
				if (cacheKey != null) DataCache.CacheList(cacheKey, list, lifetime, timeUnit);
				return list;
			}).Catch(error => IsRefusal(error) ? Promise<List<T>>.Rejected(error) : cached != null && cached.Data != null
				? Promise<List<T>>.Resolved(cached.ConvertToList<T>())
				: Local(streamingAssetsName, fallback, error).Then(json => json.AsArray.ConvertIntoList<T>()));
		}

		/// <summary>
		/// A list of models keyed by their GetPageIndex().
		/// </summary>
		public static IPromise<Dictionary<string, T>> GetMap<T>(string url, string strip = null, JSONObject body = null,
			string cacheKey = null, bool byPassCache = true, string streamingAssetsName = null, bool isAdmin = false,
			bool withoutSession = false, bool forceReset = false, bool needSDKInitialized = true, long lifetime = -1,
			TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, FormFile file = null) where T : JSONBasedClass, new()
		{
			return GetList<T>(url, strip, body, cacheKey, byPassCache, streamingAssetsName, isAdmin, withoutSession, forceReset,
				needSDKInitialized, null, lifetime, timeUnit, file).Then(list => list.ToDictionary(one => one.GetPageIndex()));
		}

		/// <summary>
		/// A plain JSON array, read from data[dataKey]. returnAsync answers from a valid cache entry without a request.
		/// </summary>
		public static IPromise<JSONArray> GetJSONArray(string uri, string dataKey, JSONObject parameters = null, string cache_key = null,
			bool returnAsync = false, string file_path = null, bool forceReset = false, int nbCacheTime = -1,
			TIME_UNIT timeUnit = TIME_UNIT.Milliseconds)
		{
			CachedData cached = null;
			if (cache_key != null)
			{
				if (forceReset) DataCache.RemoveOne(cache_key);
				JSONArray valid = DataCache.GetValue(cache_key) as JSONArray;
				if (valid != null && returnAsync) return Promise<JSONArray>.Resolved(valid);
				DataCache.GetJSONArray(cache_key, out cached);
			}

			return Load(uri, dataKey, parameters, false, false, false, null).Then(data =>
			{
				JSONArray array = data.AsArray;
				if (cache_key != null) DataCache.CacheValue(cache_key, array, nbCacheTime, timeUnit);
				return array;
			}).Catch(error => IsRefusal(error) ? Promise<JSONArray>.Rejected(error) : cached != null && cached.Data != null
				? Promise<JSONArray>.Resolved(cached.Data[0].AsArray)
				: Local(file_path, null, error).Then(json => json.AsArray));
		}

		// The reply's data[strip], or its data.
		private static IPromise<JSONNode> Load(string url, string strip, JSONObject body, bool isAdmin, bool withoutSession,
			bool needSDKInitialized, FormFile file)
		{
			IPromise<APIResponse> request = isAdmin
				? RequestHandler.PostAsAdmin(url, body, true, withoutSession, file)
				: RequestHandler.Post(url, body, needSDKInitialized, file);
			return request.Then(response => strip == null ? response.Data : response.Data[strip]);
		}

		// The file's JSON, else the fallback, else the request's error.
		private static IPromise<JSONNode> Local(string streamingAssetsName, JSONNode fallback, Exception error)
		{
			IPromise<JSONNode> file = streamingAssetsName == null
				? Promise<JSONNode>.Rejected(error)
				: StreamingAssets.GetFileBytes(streamingAssetsName).Then(bytes => JSON.Parse(Encoding.UTF8.GetString(bytes)));
			return file.Catch(fileError => fallback != null ? Promise<JSONNode>.Resolved(fallback) : Promise<JSONNode>.Rejected(error));
		}

		// A reply of the server that refuses the request, as opposed to a server that cannot be reached.
		private static bool IsRefusal(Exception error)
		{
			return error is AlreNorError refusal && refusal.Code != ERROR_STATUS.NETWORK_ERROR;
		}
	}
}
