/*
 * The JSON null, also given for a missing key or index. It equals null, converts to null, 0 or
 * false, and reading further from it gives itself, so chained reads never throw.
 */
using System.Text;

namespace AlreNor.Libs.JSON
{
    public class JSONNull : JSONNode
    {
        internal static readonly JSONNull Instance = new JSONNull();

        private JSONNull() { }

        public override bool AsBool { get { return false; } }

        public override bool Equals(object obj)
        {
            return obj is null || obj is JSONNull;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
