/*
 * Keeps the single login session (device id, user id, token, server time and anonymity) and
 * mirrors it into DataCache after changes. Instance creates it lazily from the cached JSON, and
 * IsOpen is true exactly while Id is set.
 */
using RSG;

using UnityEngine;

using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.MetaGame
{
  public class Session : JSONBasedClass
  {
    private const string CACHE_KEY = "UserSession";

    private static Session _instance;

    private Session() : base()
    {
      // Restoring from cache passes isReload so loading does not immediately write the same data
      // back.
      Init(DataCache.GetJSONObject(CACHE_KEY), true);
    }

    public string DeviceId { get; private set; }

    public string Id { get; private set; }

    public string Token { get; private set; }

    public string Now { get; private set; }

    public bool IsAnonymous { get; private set; }

    public bool IsOpen { get { return Id != null; } }

    public static Session Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new Session();
        }
        return _instance;
      }
    }

    public override void Init(JSONObject json)
    {
      Init(json, false);
    }

    private void Init(JSONObject json, bool isReload)
    {
      // No JSON means an anonymous session with no Id, hence closed.
      IsAnonymous = json == null;

      if (json == null) { json = new JSONObject(); }

      Id = json["id"];
      Token = json["token"];
      Now = json["now"];

      if (json.Has("isAnonymous"))
      {
        IsAnonymous = json["isAnonymous"].AsBool;
      }

      if (json.Has("deviceId"))
      {
        DeviceId = json["deviceId"];
      }
      else
      {
        // Without a stored deviceId the device's own identifier is used and persisted on the next
        // save.
        DeviceId = SystemInfo.deviceUniqueIdentifier;
      }

      if (!isReload)
      {
        Save();
      }
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = new JSONObject();
      json.Accumulate("deviceId", DeviceId)
          .Accumulate("id", Id)
          .Accumulate("token", Token)
          .Accumulate("now", Now)
          .Accumulate("isAnonymous", IsAnonymous);
      return json;
    }

    public void Save()
    {
      DataCache.CacheJSONObject(CACHE_KEY, ToJSON());
    }

    public void Close()
    {
      // DeviceId and IsAnonymous are kept, so a later login reuses the same device id.
      Id = null;
      Token = null;
      Save();
    }

    public override string ToString()
    {
      return string.Format("[Session: DeviceId={0}, Id={1}, Token={2}, Now={3}, IsAnonymous={4}, IsOpen={5}]", DeviceId, Id, Token, Now, IsAnonymous, IsOpen);
    }
  }
}
