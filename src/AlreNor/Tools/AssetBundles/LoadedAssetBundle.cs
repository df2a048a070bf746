/*
 * Pairs a loaded asset bundle with a reference count, which the constructor starts at one.
 */
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;
        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }
}
