using AlreNor.Libs.JSON;

using UnityEngine;

using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
    public class ShopProductRef : JSONBasedClass
    {

        #region Constructors
        public ShopProductRef() { }

        public ShopProductRef(JSONObject json)
            : this()
        {
            Init(json);
        }
        #endregion

        public string CategoryId { get; set; }
        public string ProductId { get; set; }
        public int Quantity { get; set; }

        #region JSONBasedClass implementation
        public override void Init(JSONObject json)
        {
            CategoryId = json["category_id"];
            ProductId = json["product_id"];
            Quantity = json["quantity"];
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject() {
                {"category_id", CategoryId},
                {"product_id", ProductId},
                {"quantity", Quantity}
            };
        }
        #endregion

        /// <summary>
        /// Use the local data of this ref to get the local shopProduct content and return it
        /// </summary>
        /// <returns>A Promise.</returns>
        public IPromise<ShopProduct> GetShopProduct(bool isAdmin = false)
        {
            if (CategoryId == "product_packs")
            {
                return ShopSDK.GetProduct<ShopProductPack>(CategoryId, ProductId, isAdmin).Then<ShopProduct>(productPack => productPack);
            }
            return ShopSDK.GetProduct(CategoryId, ProductId, isAdmin);
        }

        /// <summary>
        /// Get the name of the shopProductRef.
        /// </summary>
        /// <param name="isAdmin">If set to <c>true</c> will open the call as ADMIN.</param>
        /// <returns>The local shopProduct's name.</returns>
        public IPromise<string> GetName(bool isAdmin = false)
        {
            return GetShopProduct(isAdmin)
                .Then(product => Promise<string>.Resolved(product.Name));
        }

        /// <summary>
        /// Gets the icon url of the ShopProductRef.
        /// </summary>
        /// <param name="isAdmin">If set to <c>true</c> will open the call as ADMIN.</param>
        /// <returns>The icon url</returns>
        public IPromise<string> GetIconUrl(bool isAdmin = false)
        {
            return GetShopProduct(isAdmin)
                .Then(product => Promise<string>.Resolved(product.IconURL));
        }

        /// <summary>
        /// Gets the icon of the shopProduct from this ref.
        /// </summary>
        /// <returns>The icon.</returns>
        public IPromise<Sprite> GetIcon(bool isAdmin = false)
        {
            return GetShopProduct(isAdmin)
                .Then(product => product.GetIcon());
        }
    }
}
