/*
 * Shared state of the asset-bundle loads: the bundles loaded so far, by name, and the manifest
 * that AssetBundleLoadManifestOperation stores once it is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
	public static class AssetBundleManager
	{
		/// <summary>
		/// The loaded bundles, by bundle name.
		/// </summary>
		public static Dictionary<string, LoadedAssetBundle> LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();

		public static AssetBundleManifest AssetBundleManifestObject { get; set; }
	}
}
