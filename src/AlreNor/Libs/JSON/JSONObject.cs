/*
 * A JSON object: string keys to nodes. Setting or adding an existing key replaces its value, a C#
 * null is stored as the JSON null, and reading a missing key gives a node equal to null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
    public class JSONObject : JSONNode, IEnumerable<JSONNode>
    {
        private readonly Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();

        /// <summary>
        /// The value under this key (a node equal to null when missing); setting adds or replaces it.
        /// </summary>
        public override JSONNode this[string key]
        {
            get { return key != null && values.TryGetValue(key, out var node) ? node : JSONNull.Instance; }
            set { Add(key, value); }
        }

        public override int Count { get { return values.Count; } }

        public override IEnumerable<JSONNode> Children { get { return new List<JSONNode>(values.Values); } }

        /// <summary>
        /// A copy of the keys, so the object can be changed while they are walked.
        /// </summary>
        public IEnumerable<string> Keys { get { return new List<string>(values.Keys); } }

        public override JSONObject AsObject { get { return this; } }

        /// <summary>
        /// Adds the value under this key, or replaces the one there.
        /// </summary>
        public void Add(string key, JSONNode value)
        {
            values[key] = value ?? JSONNull.Instance;
        }

        /// <summary>
        /// Adds the value under this key and returns this object, for chaining.
        /// </summary>
        public JSONObject Accumulate(string key, JSONNode value)
        {
            Add(key, value);
            return this;
        }

        /// <summary>
        /// As Accumulate, but a null value is left out.
        /// </summary>
        public JSONObject SafeAccumulate(string key, JSONNode value)
        {
            if (value != null) Add(key, value);
            return this;
        }

        /// <summary>
        /// True when the object holds this key (even with a null value).
        /// </summary>
        public bool Has(string key)
        {
            return key != null && values.ContainsKey(key);
        }

        /// <summary>
        /// Removes the key and its value, if there.
        /// </summary>
        public void Remove(string key)
        {
            if (key != null) values.Remove(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            var first = true;
            foreach (var pair in values)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }
}
