/*
 * Holds the name and slug of the organization behind a promoted app, read from and written to the
 * same two JSON keys. The JSON constructor calls Init directly.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  using AlreNor.Libs.JSON;

  public class CrossPromotionOrganization : JSONBasedClass
  {
    public CrossPromotionOrganization()
    {

    }
    public CrossPromotionOrganization(JSONObject json)
    {
      this.Init(json);
    }
    public string Name { get; private set; }
    public string Slug { get; private set; }

    public override void Init(JSONObject json)
    {
      this.Name = json["name"].AsString;
      this.Slug = json["slug"].AsString;
    }

    public override JSONObject ToJSON()
    {
      return new JSONObject()
            {
                { "name", this.Name },
                { "slug", this.Slug }
            }; 

    }
  }
}
