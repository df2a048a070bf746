/*
 * Holds a JSON payload with a lifetime and a stored timestamp, and treats it as valid while data
 * exists and the lifetime has not run out by DataCache.GetTimeStamp. Init rebuilds an entry from
 * its serialized keys, marks it as loaded from cache and reshapes the payload into an array;
 * ToJSON writes the same three keys back. The getters turn cached nodes into typed objects on
 * first use and then clear FromCache.
 */
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.DevTools.Cache
{
    public class CachedData : JSONBasedClass
    {
        internal CachedData() { }
        internal CachedData(JSONObject obj) { Init(obj); }
        /// <summary>
        /// Entries built here count as fresh, so the getters take Data as already holding typed
        /// objects.
        /// </summary>
        internal CachedData(JSONNode data, long lifetime, double date)
        {
            Data = data;
            _lifetime = lifetime;
            _date = date;
            FromCache = false;
        }

        #region LOCAL_VARIABLES
        private long _lifetime = 0;
        private double _date = 0;
        #endregion

        #region USED_METHODS
        public bool IsValid()
        {
            var ts = DataCache.GetTimeStamp();
            // A negative lifetime never expires. For example, with date 100 and lifetime 50, the
            // entry is valid at ts 149 but not at 150.
            return Data != null && (_lifetime < 0 || ts - _date < _lifetime);
        }

        public bool IsValid(out JSONNode data)
        {
            if (IsValid())
            {
                data = Data;
                return true;
            }
            data = null;
            return false;
        }
        #endregion

        #region JSON_ENCODER
        public override void Init(JSONObject json)
        {
            Data = json["data"];
            _lifetime = json["lifetime"];
            _date = json["date"];
            FromCache = true;

            if (Data == null)
                return;
            // A lone object is wrapped in a one-element array so that Extract and ConvertToList
            // can index it as an array.
            if (Data.AsObject != null)
            {
                var wrapper = new JSONArray();
                wrapper.Add(Data);
                Data = wrapper;
            }
            else if (Data.AsArray == null && Data.AsString != null)
            {
                Data = JSONNode.Parse(Data.AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            var ret = new JSONObject();
            ret.Add("data", Data);
            ret.Add("lifetime", _lifetime);
            ret.Add("date", _date);
            return ret;
        }
        #endregion

        #region DATA
        public JSONNode Data { get; internal set; }
        public bool FromCache { get; internal set; }
        #endregion

        #region GETTER
        public JSONArray GetJSONArray()
        {
            return Data.IsArray ? Data.AsArray : null;
        }

        public List<T> ConvertToList<T>() where T : JSONBasedClass, new()
        {
            if (!Data.IsArray)
                return null;
            // Cached nodes are plain JSON and need ConvertIntoList, while fresh data goes through
            // SetIntoList. Clearing FromCache makes the conversion happen only once.
            var ret = FromCache ? Data.AsArray.ConvertIntoList<T>() : Data.AsArray.SetIntoList<T>();
            FromCache = false;
            return ret;
        }

        public T Extract<T>(string id = null) where T : JSONBasedClass, new()
        {
            if (Data == null || Data.AsArray == null || Data.AsArray.Count == 0)
                return null;

            var ret = FromCache ? Data.AsArray[0].AsObject.ConvertInto<T>(id) : Data.AsArray[0] as T;
            // The typed result is written back into slot 0, so later calls take the cast branch.
            Data.AsArray[0] = ret;
            FromCache = false;
            return ret;
        }
        #endregion
    }
}
