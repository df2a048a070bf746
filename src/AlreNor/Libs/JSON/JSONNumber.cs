/*
 * A JSON number. Whole numbers are kept exactly as a long, others as a double; it equals a C#
 * number of the same value.
 */
using System;
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
    public class JSONNumber : JSONNode
    {
        private readonly double number;
        private readonly long integer;
        private readonly bool isInteger;

        /// <summary>
        /// A number node holding a whole number.
        /// </summary>
        public JSONNumber(long value)
        {
            integer = value;
            number = value;
            isInteger = true;
        }

        /// <summary>
        /// A number node holding a double.
        /// </summary>
        public JSONNumber(double value)
        {
            number = value;
            integer = (long)value;
        }

        internal override double Number { get { return number; } }

        internal override long Integer { get { return integer; } }

        public override bool Equals(object obj)
        {
            if (obj is JSONNumber other) return isInteger && other.isInteger ? integer == other.integer : number == other.number;
            if (obj is long || obj is int || obj is short || obj is byte) return isInteger ? integer == Convert.ToInt64(obj) : number == Convert.ToDouble(obj);
            return (obj is double || obj is float || obj is decimal) && number == Convert.ToDouble(obj, CultureInfo.InvariantCulture);
        }

        public override int GetHashCode()
        {
            return number.GetHashCode();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(isInteger ? integer.ToString(CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
