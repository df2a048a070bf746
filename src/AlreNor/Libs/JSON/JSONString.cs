/*
 * A JSON string. It equals a C# string of the same text, and reads as a number or a boolean
 * when its text holds one.
 */
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
    public class JSONString : JSONNode
    {
        private readonly string value;

        /// <summary>
        /// A string node holding this text (null is kept as an empty text).
        /// </summary>
        public JSONString(string value)
        {
            this.value = value ?? "";
        }

        public override string AsString { get { return value; } }

        public override string Stringified { get { return value; } }

        public override bool AsBool { get { return bool.TryParse(value, out var b) ? b : value.Length > 0; } }

        internal override double Number
        {
            get { return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0; }
        }

        internal override long Integer
        {
            get { return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : (long)Number; }
        }

        public override bool Equals(object obj)
        {
            return obj is string s ? s == value : obj is JSONString other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        internal override void Write(StringBuilder sb)
        {
            WriteString(sb, value);
        }
    }
}
