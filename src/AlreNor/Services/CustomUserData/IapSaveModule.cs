/*
 * Holds one purchase flag, NoAds, under the JSON key "noads". Reset clears it to false, and
 * nothing here writes it out when it changes, so callers cache or push the module afterwards.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.CustomUserData
{
    public class IapSaveModule : DataSaveModule
    {
        public bool NoAds;

        public IapSaveModule() : base(-1, TIME_UNIT.Seconds, false)
        {
        }

        public override void Init(JSONObject json)
        {
            NoAds = json["noads"].AsBool;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                {"noads", NoAds}
            };
        }

        public override void Reset()
        {
            base.Reset();
            NoAds = false;
        }
    }
}
