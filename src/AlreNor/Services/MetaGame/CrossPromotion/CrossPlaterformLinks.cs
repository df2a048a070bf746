/*
 * The links of a promoted application, one per store platform (keys android and ios). GetURL gives
 * the link of the platform the game runs on, or null when the server sent none for it.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  using AlreNor.Libs.JSON;
  using UnityEngine;

  public class CrossPlaterformLinks : JSONBasedClass
  {
    public CrossPlaterformLinks(JSONObject json)
    {
      this.Init(json);
    }

    public string Android { get; private set; }
    public string IOS { get; private set; }

    /// <summary>
    /// The link for the running platform (iOS on an iPhone, Android otherwise), or null.
    /// </summary>
    public string GetURL()
    {
      return Application.platform == RuntimePlatform.IPhonePlayer ? this.IOS : this.Android;
    }

    public override void Init(JSONObject json)
    {
      this.Android = json["android"];
      this.IOS = json["ios"];
    }

    public override JSONObject ToJSON()
    {
      return new JSONObject()
            {
                { "android", this.Android },
                { "ios", this.IOS }
            };
    }
  }
}
