/*
 * Base of every JSON value: objects, arrays, strings, numbers, booleans, null and the models
 * (JSONBasedClass). Reading never throws: a missing key or index gives a node equal to null, and
 * the implicit conversions turn nodes into and out of the plain C# types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
    public abstract class JSONNode
    {
        #region ACCESS
        /// <summary>
        /// The child under this key, or a node equal to null when there is none. Setting does nothing on nodes that are not objects.
        /// </summary>
        public virtual JSONNode this[string key]
        {
            get { return JSONNull.Instance; }
            set { }
        }

        /// <summary>
        /// The child at this index, or a node equal to null when there is none. Setting does nothing on nodes that are not arrays.
        /// </summary>
        public virtual JSONNode this[int index]
        {
            get { return JSONNull.Instance; }
            set { }
        }

        /// <summary>
        /// Number of children (0 for a value).
        /// </summary>
        public virtual int Count { get { return 0; } }

        /// <summary>
        /// The children: the items of an array, the values of an object, nothing for a value.
        /// </summary>
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        /// <summary>
        /// Enumerates the children, so that a node can be walked with foreach.
        /// </summary>
        public IEnumerator<JSONNode> GetEnumerator()
        {
            return Children.GetEnumerator();
        }
        #endregion

        #region AS
        /// <summary>
        /// This node as an object, or null when it is not one.
        /// </summary>
        public virtual JSONObject AsObject { get { return null; } }

        /// <summary>
        /// This node as an array, or null when it is not one.
        /// </summary>
        public virtual JSONArray AsArray { get { return null; } }

        /// <summary>
        /// The text of a string node, or null for any other node.
        /// </summary>
        public virtual string AsString { get { return null; } }

        /// <summary>
        /// The number of this node (a string holding a number is read too), or 0.
        /// </summary>
        public int AsInt { get { return (int)Integer; } }

        /// <summary>
        /// The number of this node as a float, or 0.
        /// </summary>
        public float AsFloat { get { return (float)Number; } }

        /// <summary>
        /// False for a missing node, null, false, and an empty string or one reading "false"; true otherwise.
        /// </summary>
        public virtual bool AsBool { get { return true; } }

        /// <summary>
        /// True when the node is an object (or a model).
        /// </summary>
        public bool IsObject { get { return AsObject is object; } }

        /// <summary>
        /// True when the node is an array.
        /// </summary>
        public bool IsArray { get { return AsArray is object; } }

        /// <summary>
        /// The raw text of a string node, the JSON text of any other node.
        /// </summary>
        public virtual string Stringified { get { return Text(); } }

        internal virtual double Number { get { return 0; } }

        internal virtual long Integer { get { return (long)Number; } }
        #endregion

        #region TEXT
        /// <summary>
        /// The JSON text of this node.
        /// </summary>
        public override string ToString()
        {
            return Text();
        }

        private string Text()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        /// <summary>
        /// Parses JSON text (see JSON.Parse).
        /// </summary>
        public static JSONNode Parse(string text)
        {
            return JSON.Parse(text);
        }

        /// <summary>
        /// Builds a node from a node, string, bool, number, dictionary or enumerable; null for null or any other object.
        /// </summary>
        public static JSONNode FromObject(object value)
        {
            switch (value)
            {
                case null: return null;
                case JSONNode node: return node;
                case string s: return s;
                case bool b: return b;
                case float f: return f;
                case double or decimal: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case int or long or short or byte or sbyte or ushort or uint: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case IDictionary dictionary:
                    var obj = new JSONObject();
                    foreach (DictionaryEntry entry in dictionary) obj.Add(entry.Key.ToString(), FromObject(entry.Value));
                    return obj;
                case IEnumerable enumerable:
                    var array = new JSONArray();
                    foreach (var item in enumerable) array.Add(FromObject(item));
                    return array;
                default: return null;
            }
        }
        #endregion

        #region OPERATORS
        /// <summary>
        /// A missing or null node equals null; a value node equals a C# value of the same kind (number, string, bool); other nodes equal only themselves.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            return a is null ? b is null || b is JSONNull : a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public static implicit operator JSONNode(string value) { return value == null ? null : new JSONString(value); }
        public static implicit operator JSONNode(int value) { return new JSONNumber(value); }
        public static implicit operator JSONNode(long value) { return new JSONNumber(value); }
        public static implicit operator JSONNode(float value) { return new JSONNumber(double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)); }
        public static implicit operator JSONNode(double value) { return new JSONNumber(value); }
        public static implicit operator JSONNode(bool value) { return new JSONBool(value); }

        /// <summary>
        /// Null for a missing or null node, the raw text of a string node, the JSON text of any other node.
        /// </summary>
        public static implicit operator string(JSONNode node) { return node is null || node is JSONNull ? null : node.Stringified; }
        public static implicit operator int(JSONNode node) { return node is null ? 0 : node.AsInt; }
        public static implicit operator long(JSONNode node) { return node is null ? 0 : node.Integer; }
        public static implicit operator float(JSONNode node) { return node is null ? 0 : node.AsFloat; }
        public static implicit operator double(JSONNode node) { return node is null ? 0 : node.Number; }
        public static implicit operator bool(JSONNode node) { return !(node is null) && node.AsBool; }
        #endregion

        internal static void WriteString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
