/*
 * Loads one asset from a bundle: each Update looks for the bundle among AssetBundleManager's loaded
 * bundles and, once it is there, starts the asset's load request; the operation is done when that
 * request is. GetAsset gives the loaded asset as a T, or null.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
	public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
	{
		protected string m_AssetBundleName;
		protected string m_AssetName;
		protected AssetBundleRequest m_Request = null;

		public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
		{
			m_AssetBundleName = bundleName;
			m_AssetName = assetName;
		}

		public override T GetAsset<T>()
		{
			if (m_Request != null && m_Request.isDone)
				return m_Request.asset as T;
			return null;
		}

		/// <summary>
		/// Returns true while the bundle is not loaded yet.
		/// </summary>
		public override bool Update()
		{
			if (m_Request != null)
				return false;

			LoadedAssetBundle bundle;
			if (AssetBundleManager.LoadedAssetBundles.TryGetValue(m_AssetBundleName, out bundle))
			{
				m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName);
				return false;
			}
			return true;
		}

		public override bool IsDone()
		{
			return m_Request != null && m_Request.isDone;
		}
	}
}
