/*
 * Converts a class instance to an XML string and back with XmlSerializer, creating a new
 * serializer for the type on every call.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AlreNor.Tools.Class
{
    public static class SerializeUtils
    {
        public static string XmlSerialize <T>(this T obj) where T : class, new()
        {
            if (obj == null) throw new ArgumentNullException("obj");

            var serializer = new XmlSerializer(typeof(T));
            var stringWriter = new StringWriter();
            // The text is read inside the using block, before the writer is disposed, so the
            // returned string is complete.
            using (var writer = stringWriter)
            {
                serializer.Serialize(writer, obj);
                return stringWriter.ToString();
            }
        }

        public static T XmlDeserialize<T>(this string xml) where T : class, new()
        {
            if (xml == null) throw new ArgumentNullException("xml");

            var xs = new XmlSerializer(typeof(T));
            using (var rdr = new StringReader(xml))
            {
                // Any deserialization failure, such as malformed XML or a root element that does
                // not match T, returns null instead of throwing; only a null input throws.
                try
                {
                    return (T) xs.Deserialize(rdr);
                }
                catch
                {
                    return null;
                }
            }
        }
    }

}
