// Replacement for the maker's Torrozo.Core serializer: XmlSerializer to and from a string.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Torrozo.Core.Util
{
    public static class ObjectSerializer
    {
        public static string SerializeObjectToXml(object obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static object DeserializeObjectFromXml(string xml, Type type)
        {
            var serializer = new XmlSerializer(type);
            using (var reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
