/*
 * Holds one restore-price entry for daily rewards: whether it is active, its price, and optional
 * currency and SKU strings. Init fills the fields from JSON, and ToJSON writes all four keys back.
 * Currency and sku are written even when they were absent from the input.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
    public class DailyRewardRestorePriceSingleInfos : JSONBasedClass
    {
        public DailyRewardRestorePriceSingleInfos()
        {
        }

        public DailyRewardRestorePriceSingleInfos(JSONObject json)
        {
            Init(json);
        }

        // ############################################################################################
        // # Properties.
        // ############################################################################################

        public bool Active { get; private set; }

        public float Price { get; private set; }

        public string Currency { get; private set; }

        public string Sku { get; private set; }

        // ############################################################################################
        // # Interface.
        // ############################################################################################

        public override void Init(JSONObject json)
        {
            // Null input keeps the defaults: Active false, Price 0, and Currency and Sku null.
            if (json == null)
            {
                return;
            }

            // These two keys are read without a presence check, unlike currency and sku below.
            Active = json["active"].AsBool;
            Price = json["price"].AsFloat;

            // Optional keys are assigned only when present, so a missing key keeps whatever value
            // the property already held.
            if (json.Has("currency"))
            {
                Currency = json["currency"].AsString;
            }

            if (json.Has("sku"))
            {
                Sku = json["sku"].AsString;
            }
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "active", Active },
                { "price", Price },
                { "currency", Currency },
                { "sku", Sku }
            };
        }
    }
}
