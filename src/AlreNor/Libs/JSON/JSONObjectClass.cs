/*
 * A model for any JSON object: it keeps the object it was given and writes it back unchanged,
 * for requests whose answer has no model of its own.
 */
namespace AlreNor.Libs.JSON
{
    public class JSONObjectClass : JSONBasedClass
    {
        private JSONObject json = new JSONObject();

        public JSONObjectClass() { }

        public override void Init(JSONObject json)
        {
            this.json = json ?? new JSONObject();
        }

        public override JSONObject ToJSON()
        {
            return json;
        }
    }
}
