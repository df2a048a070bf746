/*
 * Extends a shop product with chest data: the probability table and an activation time, read from
 * and written back to the same JSON keys. Before a quantity is added, it checks that the user's
 * owned chest count is below the slot count configured for the selected application.
 */
namespace AlreNor.Services.MetaGame.Chest
{
  using System.Collections.Generic;
  using RSG;
  using System.Linq;
  using AlreNor.Services.MetaGame.Shop;
  using AlreNor.Services.DevTools;
  using AlreNor.Libs.JSON;
  using System;
  using AlreNor.Services.GamingCloud;
  using AlreNor.Tools.Extensions;
  using UnityEngine;

  public class ChestProduct : ShopProduct
  {
    public ChestProduct() { }

    public ChestProduct(JSONObject json, ShopCategory category) : base(json, category)
    {
    }

    public List<ChestElement> ChestElements { get; private set; }
    public int ActivationTime { get; private set; }

    public override void Init(JSONObject json, ShopCategory category)
    {
      base.Init(json, category);

      this.ChestElements = json["probabilities"].AsArray.ConvertIntoList<ChestElement>();
      this.ActivationTime = json["activationTime"];
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = base.ToJSON();
      json.Add("probabilities", this.ChestElements.ConvertIntoJSONArray<ChestElement>());
      json.Add("activationTime", this.ActivationTime);
      return json;
    }



    public override IPromise<bool> CheckAuthorizedToAddQuantity()
    {
      // Loads the selected application first, then the user's owned "chests" category, and
      // resolves with the result of comparing the two.
      return ApplicationController.GetSelectedApplication().Then<bool>(app =>
      {
        return ShopController.GetMineCategory("chests").Then<bool>(chests =>
        {
          // The comparison is strict. With nbSlots 4, three owned chests allow one more, while
          // four owned chests resolve false after logging a warning. The promise itself does not
          // reject.
          if(chests.Count < (int)app.ModulesConfig["chests"]["nbSlots"])
          {
            return true;
          } else
          {
            Debug.LogWarning(new Exception("Your slots are full"));
            return false;
          }
        });
      });
    }

  }
}
