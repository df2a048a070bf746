/*
 * Fetches text with a GET through WebClient and posts form data through a Unity coroutine, parsing
 * each reply body as JSON and settling a promise with the parsed node or with the error.
 * PostRequest builds the form and hands the coroutine to MainThreadExecutor, so the returned
 * promise settles later, once the coroutine finishes. A second coroutine gets the same result by
 * polling a WWW object each frame. BuildQueryString joins escaped key=value pairs and appends them
 * to a URL.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;

namespace AlreNor.Tools.NET
{
	public static class WebRequest
	{
		public static IPromise<JSONNode> GetRequest(string url)
		{
			WebClient client = new WebClient();
			Promise<JSONNode> promise = new Promise<JSONNode>();

			// The handler disposes the client after settling the promise on either path, so each
			// call uses its client for one download only.
			client.DownloadStringCompleted += (s, ev) =>
			{
				if (ev.Error == null)
				{
					Debug.LogWarning("GetRequest url: " + url);
					Debug.LogWarning("GetRequest: " + ev.Result);
					promise.Resolve(JSON.Parse(ev.Result));
				}
				else promise.Reject(ev.Error);

				client.Dispose();
			};

			client.DownloadStringAsync(new Uri(url));
			return promise;
		}

		public static IPromise<JSONNode> PostRequest(string url, JSONObject parameters, int requestTimeout = 5000, FormFile file = null)
		{
			WWWForm form = new WWWForm();

			if (file != null)
			{
				form.AddBinaryData("file", file.Bytes, file.Name, file.MimeType);
				form.headers["Content-Type"] = "multipart/form-data";
			}

			if (parameters == null)
			{
				parameters = new JSONObject();
			}
			// An empty or null parameter set gets a placeholder field, so the form always carries
			// at least one field.
			if (parameters.Count == 0)
			{
				parameters.Add("Fill", "Empty");
			}

			foreach (var key in parameters.Keys)
			{
				form.AddField(key, parameters[key].Stringified);
			}

			var promise = new Promise<JSONNode>();
			MainThreadExecutor.ExecuteCoroutine(PostRequestCoroutine(url, form, promise, requestTimeout));
			return promise;
		}

		static IEnumerator PostRequestCoroutine(string url, WWWForm form, Promise<JSONNode> promise, int requestTimeout = 5000)
		{
			using (UnityWebRequest www = UnityWebRequest.Post(url, form))
			{
				// requestTimeout is in milliseconds, UnityWebRequest.timeout in seconds
				www.timeout = Mathf.CeilToInt(requestTimeout / 1000f);
				yield return www.SendWebRequest();

				if (www.isNetworkError || www.isHttpError)
				{
					promise.Reject(new Exception(www.error));
				}
				else
				{
					Debug.LogWarning("PostRequestCoroutine url: " + url);
					Debug.LogWarning("PostRequestCoroutine: " + www.downloadHandler.text);
					promise.Resolve(JSON.Parse(www.downloadHandler.text));
				}
			}
		}

		static IEnumerator PostRequestCoroutineEditor(string url, WWWForm form, Promise<JSONNode> promise)
		{
			using (WWW www = new WWW(url, form))
			{
				// Checks once per frame until the download is done.
				while (!www.isDone)
				{
					yield return null;
				}

				if (!string.IsNullOrEmpty(www.error))
				{
					promise.Reject(new Exception(www.error));
				}
				else
				{
					Debug.LogWarning("PostRequestCoroutineEditor url: " + url);
					Debug.LogWarning("PostRequestCoroutineEditor: " + www.text);
					promise.Resolve(JSON.Parse(www.text));
				}
			}
		}


		public static string BuildQueryString(string url, JSONObject queryStrings)
		{
			UriBuilder myBuilder = new UriBuilder(url);
			string queryString = string.Empty;
			string urlFinal = string.Empty;

			// pos counts keys from 1, so no '&' follows the last pair; keys a=1 and b=2 give
			// "a=1&b=2". Keys and values are escaped, so a=x&y gives "a=x%26y".
			int pos = 1;
			foreach (var key in queryStrings.Keys)
			{
				queryString += Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString((string)queryStrings[key] ?? string.Empty);
				if (queryStrings.Count != pos)
				{
					queryString += "&";
				}

				pos++;
			}

			if (myBuilder.Query != null && myBuilder.Query.Length > 1)
			{
				urlFinal = url + "&" + queryString;
			}
			else
			{
				urlFinal = url + "?" + queryString;
			}
			return urlFinal;
		}
	}
}
