/*
 * Looks up named assets in a bundle and returns false without loading anything when the name is
 * absent.
 */
using UnityEngine;

namespace AlreNor.Tools.Extensions {
    public static class AssetBundleExtensions {
        public static bool TryGetObject<T>(this AssetBundle bundle, string name, out T asset) where T : Object {
            if (!bundle.Contains(name)) {
                asset = null;
                return false;
            }
            // The as cast means a true result can still carry a null asset when the stored object
            // is not a T.
            asset = bundle.LoadAsset(name, typeof(T)) as T;
            return true;
        }

        public static bool TryGetObjectAsync(this AssetBundle bundle, string name, out AssetBundleRequest request) {
            if (!bundle.Contains(name)) {
                request = null;
                return false;
            }
            // The request has no type filter, and its asset is ready only after the request
            // completes.
            request = bundle.LoadAssetAsync(name);
            return true;
        }
    }
}
