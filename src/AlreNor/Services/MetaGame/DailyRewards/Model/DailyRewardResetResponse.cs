/*
 * Parses and serialises a daily reward reset reply that carries a list of shop products and an
 * action token. Init turns the "products" array into ShopProduct objects and wraps the
 * "action_token" object. ToJSON writes both back under the same keys. SetProducts lets callers
 * replace the list after parsing.
 */
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.Security;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
    public class DailyRewardResetResponse : JSONBasedClass
    {
        public DailyRewardResetResponse()
        {
        }

        /// <summary>
        /// Delegates to Init, so a null json leaves both Products and ActionToken unset.
        /// </summary>
        public DailyRewardResetResponse(JSONObject json)
        {
            Init(json);
        }

        // ############################################################################################
        // # Properties.
        // ############################################################################################

        public List<ShopProduct> Products { get; private set; }

        public ActionToken ActionToken { get; private set; }

        // ############################################################################################
        // # Interface.
        // ############################################################################################

        public override void Init(JSONObject json)
        {
            // Null input returns early and leaves any values from an earlier Init untouched.
            if (json == null)
            {
                return;
            }

            Products = json["products"].AsArray.ConvertIntoList<ShopProduct>();

            ActionToken = new ActionToken(json["action_token"].AsObject);
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "products", Products.ConvertIntoJSONArray() },
                { "action_token", ActionToken }
            };
        }

        // ############################################################################################
        // # Methods.
        // ############################################################################################

        public void SetProducts(List<ShopProduct> products)
        {
            // Replaces the list reference, so the next ToJSON call serialises the new products.
            this.Products = products;
        }
    }
}
