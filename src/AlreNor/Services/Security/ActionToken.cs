/*
 * Record of one action: an action id, optional JSON data, a Unix time in seconds and a random GUID
 * token. Every constructor that takes input goes through Init, so new tokens and parsed stored
 * ones share the same field mapping. ToJSON writes those four fields back.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame;

namespace AlreNor.Services.Security
{
    public class ActionToken : JSONBasedClass
    {
        public string action_id;
        public JSONObject data;
        public int date;
        public string action_token { get; private set; }

        public ActionToken(string actionId, JSONObject data = null)
        {
            var dataJson = new JSONObject();
            dataJson["data"] = data;
            dataJson["action_id"] = actionId;
            // Seconds since the Unix epoch, cast to int.
            dataJson["date"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            dataJson["action_token"] = Guid.NewGuid().ToString();
            Init(dataJson);
        }

        public ActionToken(JSONObject data)
        {
            Init(data);
        }

        public ActionToken()
        {
        }

        /// <summary>
        /// There is no separator before the suffix: session "s1" and action "buy" give
        /// "s1_buyaction_token".
        /// </summary>
        public string user_token_id => Session.Instance.Id + "_" + action_id + "action_token";

        public override void Init(JSONObject json)
        {
            action_token = json["action_token"].AsString;
            action_id = json["action_id"].AsString;
            data = json["data"].AsObject;
            date = json["date"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            json["data"] = data;
            json["action_id"] = action_id;
            json["date"] = date;
            json["action_token"] = action_token;
            return json;
        }
    }
}
