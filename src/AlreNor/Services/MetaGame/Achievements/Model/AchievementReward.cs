/*
 * Holds what an achievement grants, a list of shop products and a user profile, and reads and
 * writes them under the same "products" and "profile" keys, so a reward written by ToJSON can be
 * rebuilt by Init.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class AchievementReward : JSONBasedClass
    {
        public AchievementReward() { }
        
        public AchievementReward(List<ShopProduct> products, SelfUser user)
        {
            Products = products;
            User = user;
        }

        public List<ShopProduct> Products { get; private set; }
        public SelfUser User { get; private set; }

        /// <summary>
        /// Both keys are read without a presence check, so the JSON must contain a products array
        /// and a profile object.
        /// </summary>
        public override void Init(JSONObject json)
        {
            Products = json["products"].AsArray.ConvertIntoList<ShopProduct>();
            User = json["profile"].AsObject.ConvertInto<SelfUser>();
        }

        public override JSONObject ToJSON()
        {
            JSONArray productsArray = new JSONArray();

            foreach (ShopProduct product in Products)
            {
                productsArray.Add(product);
            }

            return new JSONObject
            {
                {"products", productsArray},
                {"profile", User}
            };
        }
    }
}
