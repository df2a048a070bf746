/*
 * Downloads the media that the models point at: images become sprites, and asset bundles are read
 * from the copy kept in StreamingAssets/medias (where the shop admin moves them) or downloaded.
 * Downloads run as coroutines on MainThreadExecutor, so the promises settle on the main thread.
 */
using System;
using System.Collections;
using System.IO;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace AlreNor.Services.DevTools
{
	public static class Media
	{
		private static readonly Vector2 PIVOT = new Vector2(.5f, .5f);

		/// <summary>
		/// The image at url as a sprite.
		/// </summary>
		public static IPromise<Sprite> GetSprite(string url)
		{
			return Download(url).Then(bytes =>
			{
				Texture2D texture = new Texture2D(2, 2);
				if (!texture.LoadImage(bytes)) throw new Exception("Not an image: " + url);
				return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), PIVOT);
			});
		}

		/// <summary>
		/// The asset bundle at url, from its StreamingAssets copy when there is one.
		/// </summary>
		public static IPromise<AssetBundle> GetAssetBundle(string url)
		{
			Tuple<string, string> infos = GetAssetBundleInfos(url);
			string localPath = "medias/" + infos.Item1 + "/" + infos.Item2 + ".assetbundle";
			IPromise<byte[]> bytes = File.Exists(Path.Combine(Application.streamingAssetsPath, localPath))
				? StreamingAssets.GetFileBytes(localPath)
				: Download(url);
			return bytes.Then(data => AssetBundle.LoadFromMemory(data) ?? throw new Exception("Not an asset bundle: " + url));
		}

		/// <summary>
		/// The folder and the name (without extension) of an asset bundle's url: ".../skins/red.assetbundle" gives (skins, red).
		/// </summary>
		public static Tuple<string, string> GetAssetBundleInfos(string url)
		{
			string[] parts = new Uri(url).AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			string dir = parts.Length > 1 ? parts[parts.Length - 2] : "";
			return Tuple.Create(dir, Path.GetFileNameWithoutExtension(parts[parts.Length - 1]));
		}

		private static IPromise<byte[]> Download(string url)
		{
			Promise<byte[]> promise = new Promise<byte[]>();
			if (string.IsNullOrEmpty(url))
				promise.Reject(new Exception("No url to download."));
			else
				MainThreadExecutor.ExecuteCoroutine(DownloadCoroutine(url, promise));
			return promise;
		}

		private static IEnumerator DownloadCoroutine(string url, Promise<byte[]> promise)
		{
			using (UnityWebRequest www = UnityWebRequest.Get(url))
			{
				yield return www.SendWebRequest();
				if (www.isNetworkError || www.isHttpError)
					promise.Reject(new Exception(www.error));
				else
					promise.Resolve(www.downloadHandler.data);
			}
		}
	}
}
