/*
 * A JSON boolean (true or false). It equals a C# bool of the same value and reads as 1 or 0.
 */
using System.Text;

namespace AlreNor.Libs.JSON
{
    public class JSONBool : JSONNode
    {
        private readonly bool value;

        /// <summary>
        /// A boolean node holding this value.
        /// </summary>
        public JSONBool(bool value)
        {
            this.value = value;
        }

        public override bool AsBool { get { return value; } }

        internal override double Number { get { return value ? 1 : 0; } }

        public override bool Equals(object obj)
        {
            return obj is bool b ? b == value : obj is JSONBool other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(value ? "true" : "false");
        }
    }
}
