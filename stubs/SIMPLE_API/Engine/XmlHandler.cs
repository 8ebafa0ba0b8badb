// Stand-in for ChileSystems.DTE.Engine.XML, written for this project: reads an object from XML text.
using System.IO;
using System.Xml.Serialization;

namespace ChileSystems.DTE.Engine.XML
{
    public static class XmlHandler
    {
        public static T DeserializeFromString<T>(string xml)
        {
            // Anything before the first '<' (a byte-order mark read as text) is dropped.
            int inicio = xml.IndexOf('<');
            if (inicio > 0) xml = xml.Substring(inicio);
            using (var lector = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(lector);
        }
    }
}
