/*
 * Base of the models that are read from and written to JSON. A model is itself a node: stored in
 * an array or object it is written as its ToJSON(), and read as a node it answers as that object,
 * while in memory it stays the model and can be taken back with `as T`.
 */
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
    public abstract class JSONBasedClass : JSONNode
    {
        protected JSONBasedClass() { }

        #region MODEL
        /// <summary>
        /// Sets the fields of the model from its JSON.
        /// </summary>
        public abstract void Init(JSONObject json);

        /// <summary>
        /// Sets the fields of the model from its JSON, knowing the key it was found under (ignored unless overridden).
        /// </summary>
        public virtual void Init(JSONObject json, string id)
        {
            Init(json);
        }

        /// <summary>
        /// The JSON of the model; an empty object unless overridden.
        /// </summary>
        public virtual JSONObject ToJSON()
        {
            return new JSONObject();
        }

        /// <summary>
        /// Takes the new values of another copy of this model; returns true when something changed (nothing unless overridden).
        /// </summary>
        public virtual bool Update(JSONBasedClass other)
        {
            return false;
        }

        /// <summary>
        /// True when the other model stands for the same thing (only itself unless overridden).
        /// </summary>
        public virtual bool IsSame(JSONBasedClass other)
        {
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// The key that indexes this model in a page of results: by default the value under pageIndexKey in its JSON.
        /// </summary>
        public virtual string GetPageIndex(string pageIndexKey = "")
        {
            return Json[pageIndexKey];
        }
        #endregion

        #region NODE
        private JSONObject Json { get { return ToJSON() ?? new JSONObject(); } }

        public override JSONNode this[string key] { get { return Json[key]; } }

        public override int Count { get { return Json.Count; } }

        public override IEnumerable<JSONNode> Children { get { return Json.Children; } }

        public override JSONObject AsObject { get { return Json; } }

        internal override void Write(StringBuilder sb)
        {
            Json.Write(sb);
        }
        #endregion
    }
}
