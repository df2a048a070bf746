using System;
using AlreNor.Services.DevTools;
using AlreNor.Libs.JSON;

using UnityEngine;

using RSG;
namespace AlreNor.Services.MetaGame.Shop
{
    /// <summary>
    /// A shop product asset. An asset can be a video, a 2D image, a 3D model (as asset bundle), ... Every asset can have multiple extensions.
    /// </summary>
    public class ShopProductAsset : JSONBasedClass
    {

        #region getters
        public string AssetId { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string URLJson { get; private set; }
        public string URLImage { get; private set; }
        public string URLAssetBundle { get; private set; }
        #endregion

        #region helpers
        public bool HasJSON { get { return URLJson != null; } }
        public bool HasImage { get { return URLImage != null; } }
        public bool HasAssetBundle { get { return URLAssetBundle != null; } }
        #endregion


        #region Constructor
        public ShopProductAsset() { }
        #endregion

        #region JSONBasedClass implementation
        /// <summary>
        /// Inits the object from JSON.
        /// Don't redefine this function, for JSONBasedClass implimentations always use the 2 param Init
        /// </summary>
        /// <param name="json">JSON.</param>
        public override void Init(JSONObject json)
        {
            Width = json["width"];
            Height = json["height"];
            URLJson = json["json"];
            URLImage = json["image"];
            URLAssetBundle = json["assetbundle"];
        }

        public override void Init(JSONObject json, string id)
        {
            Init(json);
            AssetId = id;
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            if (Width != 0)
            {
                json.Add("width", Width);
            }
            if (Height != 0)
            {
                json.Add("height", Height);
            }
            json.SafeAccumulate("json", URLJson)
                .SafeAccumulate("image", URLImage)
                .SafeAccumulate("assetbundle", URLAssetBundle);
            return json;
        }
        #endregion

        /// <summary>
        /// Gets the AssetBundle. Returns a promise that will resolve the assetbundle object.
        /// </summary>
        /// <returns>A Promise.</returns>
        public IPromise<AssetBundle> GetAssetBundle()
        {
            if (!HasAssetBundle)
            {
                return Promise<AssetBundle>.Rejected(new Exception("This asset is not an AssetBundle."));
            }
            return Media.GetAssetBundle(URLAssetBundle);
        }

        /// <summary>
        /// Gets the JSON. Returns a promise that will resolve an empty json object.
        /// </summary>
        /// <returns>A Promise.</returns>
        public IPromise<JSONObject> GetJSON()
        {
            if (!HasJSON)
            {
                return Promise<JSONObject>.Rejected(new Exception("This asset has not a json."));
            }
            return Promise<JSONObject>.Resolved(new JSONObject());
        }

        /// <summary>
        /// Gets the sprite. Returns a promise that will resolve the sprite object.
        /// </summary>
        /// <returns>A Promise.</returns>
        public IPromise<Sprite> GetSprite()
        {
            if (!HasImage)
            {
                return Promise<Sprite>.Rejected(new Exception("This asset has not a image."));
            }
            return Media.GetSprite(URLImage);
        }
    }
}
