/*
 * Free-form key/value store held as a single JSONObject; UserDataSaver uses it for its
 * SetString/GetInt style helpers. Reset swaps in an empty object, Init adopts the given object and
 * ToJSON returns that same object, so reads, writes and serialisation all act on one instance.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.CustomUserData
{
    public class GlobalSaveModule : DataSaveModule
    {
        internal JSONObject values;

        public GlobalSaveModule() : base(-1, TIME_UNIT.Milliseconds, false)
        {
        }

        internal void Set(string key, JSONNode value)
        {
            // Null values are dropped, so a null cannot be stored to mark a key.
            if (value == null)
                return;
            values.Add(key, value);
        }

        internal JSONNode Get(string key, JSONNode defaultValue)
        {
            // A missing key returns defaultValue unchanged.
            return values.Has(key) ? values[key] : defaultValue;
        }

        internal bool HasKey(string key)
        {
            return values.Has(key);
        }

        internal void DeleteKey(string key)
        {
            if (key == null) return;
            values.Remove(key);
        }

        public override void Reset()
        {
            values = new JSONObject();
        }

        public override void Init(JSONObject json)
        {
            // Keeps a reference to json itself, so later Set and DeleteKey calls change that
            // object too.
            values = json;
        }

        public override JSONObject ToJSON()
        {
            return values;
        }
    }
}
