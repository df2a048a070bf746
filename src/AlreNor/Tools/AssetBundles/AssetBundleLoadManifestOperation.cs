/*
 * Drives a manifest load one frame at a time: each Update advances the base asset load, and once
 * the request is done it stores the manifest in AssetBundleManager and returns false, returning
 * true while it is still pending.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles {
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, Type type) : base(bundleName, assetName, type) { }

        public override bool Update() {
            base.Update();

            if (m_Request != null && m_Request.isDone) {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }

            return true;
        }
    }
}
