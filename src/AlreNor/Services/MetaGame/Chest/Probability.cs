/*
 * Maps one chest item row between JSON and properties: category_id, quantity and probability,
 * which ToJSON writes back under the same keys.
 */
namespace AlreNor.Services.MetaGame.Chest
{
  using AlreNor.Libs.JSON;

  public class Probability : JSONBasedClass
  {
    public string CategoryId { get; private set; }
    public int Quantity { get; private set; }
    public int ItemProbability { get; private set; }

    public override void Init(JSONObject json)
    {
      this.CategoryId = json["category_id"];
      this.Quantity = json["quantity"];
      this.ItemProbability = json["probability"];
    }

    public override JSONObject ToJSON()
    {
      return new JSONObject()
            {
              { "category_id", this.CategoryId },
              { "quantity", this.Quantity },
              { "probability", this.ItemProbability  }
            };
    }
  }
}
