/*
 * A JSON array: an ordered list of nodes. Reading past the end gives a node equal to null, setting
 * past the end appends, and a C# null is stored as the JSON null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        /// <summary>
        /// The item at this index (a node equal to null when out of range); setting past the end appends.
        /// </summary>
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : JSONNull.Instance; }
            set
            {
                if (index >= 0 && index < items.Count) items[index] = value ?? JSONNull.Instance;
                else Add(value);
            }
        }

        public override int Count { get { return items.Count; } }

        public override IEnumerable<JSONNode> Children { get { return new List<JSONNode>(items); } }

        public override JSONArray AsArray { get { return this; } }

        /// <summary>
        /// Appends the value.
        /// </summary>
        public void Add(JSONNode value)
        {
            items.Add(value ?? JSONNull.Instance);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (var i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                items[i].Write(sb);
            }
            sb.Append(']');
        }
    }
}
