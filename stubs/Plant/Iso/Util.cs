// Stand-in for the iso library's file helpers: settings objects read from and written to XML.
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.Iso
{
    public static class Util
    {
        public static T Deserialize<T>(string fileName)
        {
            using (var reader = new StreamReader(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static void Serialize(string fileName, object value, bool indent)
        {
            using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = indent }))
                new XmlSerializer(value.GetType()).Serialize(writer, value);
        }
    }
}
