/*
 * A product whose "content" JSON array lists references to other products. It extends the base
 * JSON round trip, cloning and updating with that list. Clone and Update are overridden so that
 * copies and updates keep the pack type and its content.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
namespace AlreNor.Services.MetaGame.Shop
{
    public class ShopProductPack : ShopProduct
    {

        #region getters
        public List<ShopProductRef> Content { get; private set; }
        #endregion

        #region Constructors
        public ShopProductPack()
            : base()
        {
            Content = new List<ShopProductRef>();
        }

        /// <summary>
        /// The base constructor chains to ShopProduct() rather than the parameterless
        /// ShopProductPack() constructor, so Content is assigned only by the Init override that the
        /// base constructor calls.
        /// </summary>
        public ShopProductPack(JSONObject json, ShopCategory category)
            : base(json, category)
        {
        }
        #endregion

        #region JSONBasedClass implementation
        public override void Init(JSONObject json, ShopCategory category)
        {
            base.Init(json, category);
            // The base Init has already returned early for null JSON; the empty object lets
            // Content still be assigned.
            if (json == null)
            {
                json = new JSONObject();
            }

            JSONArray contentJSON = json["content"].AsArray;
            Content = contentJSON.ConvertIntoList<ShopProductRef>();
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = base.ToJSON();
            // Added after the base fields, so it overwrites any category field named "content".
            json["content"] = Content.ConvertIntoJSONArray<ShopProductRef>();
            return json;
        }
        #endregion

        #region ICloneable implementation
        public override object Clone()
        {
            return new ShopProductPack(ToJSON(), Category);
        }
        #endregion

        #region JSONBasedClass
        /// <summary>
        /// Runs the base update with keepUserData false, then syncs Content. other must be a
        /// ShopProductPack: a plain ShopProduct passes the null check but makes the cast throw.
        /// </summary>
        public override bool Update(JSONBasedClass other)
        {
            ShopProduct product = other as ShopProduct;
            if (product == null)
            {
                return false;
            }
            bool hasChanged = base.Update(product);
            ShopProductPack productPack = (ShopProductPack)product;
            List<string> autoUpdatedFields = new List<string>()
            {
                "Content"
            };
            foreach (string autoUpdatedField in autoUpdatedFields)
            {
                PropertyInfo autoUpdatedPropertyInfo = productPack.GetType().GetProperty(autoUpdatedField);
                if (autoUpdatedPropertyInfo == null)
                {
                    continue;
                }

                object autoUpdatedValue = autoUpdatedPropertyInfo.GetValue(product, null);
                object localValue = autoUpdatedPropertyInfo.GetValue(this, null);
                // The == here compares object references, so any different list instance replaces
                // Content and marks a change.
                if (autoUpdatedValue == null ||
                    autoUpdatedValue == localValue)
                {
                    continue;
                }
                hasChanged = true;
                autoUpdatedPropertyInfo.SetValue(this, autoUpdatedValue, null);
            }
            return hasChanged;
        }
        #endregion
    }
}
