/*
 * Reads the media block for one ad format from a JSON object keyed by format, and lazily loads its
 * image as a Sprite that is reused after the first download.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  using AlreNor.Services.DevTools;
  using AlreNor.Libs.JSON;
  using RSG;
  using UnityEngine;

  public class CrossPromotionMedias : JSONBasedClass
  {
    private Sprite sprite;
    private string typeKey;

    public CrossPromotionMedias()
    {
    }

    public CrossPromotionMedias(JSONObject json, string adsType)
    {
      // typeKey must be set before Init, because Init reads the nested object stored under that
      // key.
      this.typeKey = adsType;
      this.Init(json);
    }

    public string URL { get; private set; }
    public int Width { get; private set; }
    public int Height { get; private set; }

    public override void Init(JSONObject json)
    {
      // Expects a shape like {"popup": {"url", "width", "height"}}, where the outer key is the
      // format. With the parameterless constructor, typeKey is null.
      JSONObject typeMedia = json[typeKey].AsObject;
      this.URL = typeMedia["url"].AsString;
      this.Width = typeMedia["width"].AsInt;
      this.Height = typeMedia["height"].AsInt;
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = new JSONObject();
      JSONObject typeMedia = new JSONObject();
      typeMedia.Add("url",this.URL);
      typeMedia.Add("width", this.Width);
      typeMedia.Add("height", this.Height);

      json.Add(typeKey, typeMedia);

      return json;
    }

    public IPromise<Sprite> GetSprite()
    {
      // Returns the stored sprite once it has loaded. Until the first download resolves, each call
      // starts its own Media.GetSprite request.
      if (this.sprite != null) return Promise<Sprite>.Resolved(this.sprite);
      return Media.GetSprite(this.URL).Then<Sprite>(sprite =>
       {
        this.sprite = sprite;
        return sprite;
       });
    }
  }
}
