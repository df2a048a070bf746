using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.CustomUserData
{
    public class GlobalSaveModule : DataSaveModule
    {
        internal JSONObject obj;

        public GlobalSaveModule() : base(-1, TIME_UNIT.Milliseconds, false)
        {
        }

        internal void Set(string key, JSONNode value)
        {
            if (value == null)
                return;
            obj.Add(key, value);
        }

        internal JSONNode Get(string key, JSONNode defaultValue)
        {
            return obj.Has(key) ? obj[key] : defaultValue;
        }

        internal bool HasKey(string key)
        {
            return obj.Has(key);
        }

        internal void DeleteKey(string key)
        {
            if (key == null) return;
            obj.Remove(key);
        }

        public override void Reset()
        {
            obj = new JSONObject();
        }

        public override void Init(JSONObject json)
        {
            obj = json;
        }

        public override JSONObject ToJSON()
        {
            return obj;
        }
    }
}
