/* Stands in for Unity's asset bundles as data holders: a bundle is a set of named objects put in
 * by the host; loads return them, and an async load is done at once. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundleManifest : Object { }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        /// <summary>Driver: the bundle's objects by name.</summary>
        public Dictionary<string, Object> assets { get; } = new Dictionary<string, Object>();

        /// <summary>A bundle read from its bytes: the stand-in reads no bundle format, so it is empty (null for no bytes).</summary>
        public static AssetBundle LoadFromMemory(byte[] binary) => binary == null || binary.Length == 0 ? null : new AssetBundle();

        public bool Contains(string name) => assets.ContainsKey(name);

        public Object LoadAsset(string name, Type type) => assets.TryGetValue(name, out var o) && type.IsInstanceOfType(o) ? o : null;

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            var request = new AssetBundleRequest { asset = LoadAsset(name, typeof(Object)) };
            request.Complete();
            return request;
        }
    }
}
