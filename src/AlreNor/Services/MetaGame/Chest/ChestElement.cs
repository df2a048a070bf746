/*
 * Holds one entry of a chest's probability table: a list of item Probability rows and a list of
 * per-level weights that is kept at least four entries long.
 */
namespace AlreNor.Services.MetaGame.Chest
{
  using System.Collections.Generic;
  using AlreNor.Libs.JSON;
	using AlreNor.Tools.Extensions;

  public class ChestElement : JSONBasedClass
  {
    public List<Probability> Items { get; private set; }
    public List<int> LevelProbabilities { get; private set; }
    public ChestElement()
    {
      // Starts with four zeros, so LevelProbabilities has four entries even before Init runs.
      this.LevelProbabilities = new List<int> { 0, 0, 0, 0 };
      this.Items = new List<Probability>();
    }

    public override void Init(JSONObject json)
    {
      // Falls back to an empty list when conversion yields null, so Init never leaves Items null.
      this.Items = json["type"].AsArray.ConvertIntoList<Probability>() ?? new List<Probability>();
      
      JSONArray jsonArray = json["level"].AsArray;
      this.LevelProbabilities.Clear();
      for (int i = 0; i < jsonArray.Count; i++)
      {
        this.LevelProbabilities.Add(jsonArray[i]);
      }

      // Pads with zeros up to four entries, so level [10, 20] becomes [10, 20, 0, 0]. A longer
      // array is kept whole.
      for (int i = this.LevelProbabilities.Count; i < 4; i++)
      {
        this.LevelProbabilities.Add(0);
      }
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = new JSONObject();
      json.Add("type", this.Items.ConvertIntoJSONArray());
      JSONArray jsonArray = new JSONArray();
      foreach (int value in this.LevelProbabilities)
      {
        jsonArray.Add(value);
      }
      json.Add("level", jsonArray);
      return json;
    }
  }
}
