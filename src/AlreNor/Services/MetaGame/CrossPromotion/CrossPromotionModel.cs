/*
 * Parses the "application" object of a cross-promotion reply into app identifiers, the
 * organization, click and impression links, the media for one format, and an icon URL.
 * InitWithCheck is the validating entry point: it fills fields in order and returns false at the
 * first missing required part, which the controller treats as an incomplete promotion. The format
 * key given to the constructor decides which media block is read. ToJSON nests the parts back
 * under "application" and "cross_promotion", and GetIcon loads the icon sprite and reuses it.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  using AlreNor.Libs.JSON;
  using AlreNor.Services.DevTools;
  using RSG;
  using UnityEngine;

  public class CrossPromotionModel : JSONBasedClass
  {
    public CrossPromotionModel()
    {
    }

    public CrossPromotionModel(bool isVideo,string adsType)
    {
      this.IsVideo = isVideo;
      this.AdsType = adsType;
    }

    public string Name { get; private set; }
    public string Slug { get; private set; }
    public string iOSAppId { get; private set; }
    public string AndroidAppId { get; private set; }
    public CrossPromotionOrganization Organization { get; private set; }
    public CrossPlaterformLinks Links { get; private set; }
    public CrossPlaterformLinks ImpressionTrackingLinks { get; private set; }
    public CrossPromotionMedias PromotionMedia { get; private set; }
    public bool IsVideo { get; private set; }
    public string AdsType { get; private set; }
    public string IconURL { get; private set; }


    public bool InitWithCheck(JSONObject json)
    {
      this.Name = json["name"].AsString;
      this.Slug = json["slug"].AsString;
      this.AndroidAppId = json["androidAppId"].AsString;
      this.iOSAppId = json["iosAppId"].AsString;
      // Fields assigned before a false return stay set, so name, slug and app ids are filled even
      // when the check later fails.
      if (!json.Has("icon_url")) return false;
      this.IconURL = json["icon_url"].AsString;
    
      // The organization object is read before the cross_promotion check, but it is built into a
      // CrossPromotionOrganization only after every key check passes.
      JSONObject orga = json["organization"].AsObject;

      if (!json.Has("cross_promotion")) return false;

      JSONObject cross_promo = json["cross_promotion"].AsObject;

      // Only links is checked with Has. The medias and impression_tracking_links objects are read
      // without a check.
      if (!cross_promo.Has("links")) return false;

      JSONObject medias = cross_promo["medias"].AsObject;
      JSONObject links = cross_promo["links"].AsObject;
      JSONObject impressionLinks = cross_promo["impression_tracking_links"].AsObject;
      // Load Orga
      this.Organization = new CrossPromotionOrganization(orga);
      this.Links = new CrossPlaterformLinks(links);
      this.ImpressionTrackingLinks = new CrossPlaterformLinks(impressionLinks);
      // Only models built with the two-argument constructor have a format, so only they get a
      // PromotionMedia.
      if (this.AdsType != null)
      {
          this.PromotionMedia = new CrossPromotionMedias(medias, this.AdsType);
      }
      //verify url
      if (this.Links.GetURL() == null) return false;

      // Reached only when every key check passed and the links object gives a non-null URL from
      // GetURL.
      return true;
    }

    public override void Init(JSONObject json)
    {
      // Discards the check result, so a model filled through Init may be partly set with no
      // signal.
      this.InitWithCheck(json);
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = new JSONObject();
      JSONObject app = new JSONObject();

      //Organization
      JSONObject orgaJson = this.Organization.ToJSON();
      

      JSONObject cross_promo = new JSONObject();

      //Link JSON
      JSONObject mediasJSON = this.PromotionMedia.ToJSON();
      JSONObject linksJSON = this.Links.ToJSON();
      JSONObject impressionJson = this.ImpressionTrackingLinks.ToJSON();
      cross_promo.Add("medias", mediasJSON);
      cross_promo.Add("links", linksJSON);
      cross_promo.Add("impression_tracking_links", impressionJson);
      

      app.Add("organization", orgaJson);
      app.Add("cross_promotion", cross_promo);

      // Wraps everything under "application", the same key the controller reads from the reply.
      json.Add("application", app);

      return json;

    }

    public Sprite Sprite { get; private set; }
    public IPromise<Sprite> GetIcon()
    {
      // The icon is downloaded once, and later calls resolve with the stored Sprite.
      if (this.Sprite != null) return Promise<Sprite>.Resolved(this.Sprite);
      return Media.GetSprite(this.IconURL).Then<Sprite>(sprite =>
      {
        this.Sprite = sprite;
        return sprite;
      });
    }
  }
}
