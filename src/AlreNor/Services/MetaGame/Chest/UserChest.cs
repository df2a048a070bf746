/*
 * Represents a chest the user owns: the chest product data plus the ownership and activation
 * fields the server returns. ChestController sends UserCategoryProductOwnerShipId alongside the
 * product id to name the exact owned copy in each action.
 */
namespace AlreNor.Services.MetaGame.Chest
{
  using AlreNor.Libs.JSON;
  using AlreNor.Tools.Extensions;
  using System.Collections.Generic;
  using AlreNor.Services.MetaGame.Shop;

  public class UserChest : ChestProduct
  {
    public UserChest()
    {

    }

    public string UserCategoryProductOwnerShipId { get; private set; }
    public string UserCategoryActivatedId { get; private set; }
    public bool IsActivated { get; private set; }
    public double ActivatedAt { get; private set; }

		public List<ShopProductRef> Products { get; private set; }

    public override void Init(JSONObject json, ShopCategory category)
    {
      base.Init(json, category);

      this.UserCategoryProductOwnerShipId = json["user_category_product_ownership_id"];
      this.UserCategoryActivatedId = json["user_category_activated_id"];
      this.IsActivated = json["activated"];
      this.ActivatedAt = json["activatedAt"];
			// Products is set only when the reply contains "products" and otherwise stays null, so
			// callers must check it before iterating.
			if (json.Has("products"))
			{
				this.Products = json["products"].AsArray.ConvertIntoList<ShopProductRef>();
			}
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = base.ToJSON();
      json.Add("user_category_product_ownership_id", this.UserCategoryProductOwnerShipId);
      json.Add("user_category_activated_id", this.UserCategoryActivatedId);
      json.Add("activated", this.IsActivated);
      json.Add("activatedAt", this.ActivatedAt);
      return json;
    }
  }
}
