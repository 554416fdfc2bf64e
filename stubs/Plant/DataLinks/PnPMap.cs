// Stand-in for the plant application's P&ID-to-3D mapping file: class maps, each naming its model
// classes and holding property pairs, read from and written to an XML file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.ZenlaTro.DataLinks
{
    public class PnPPropertyPair
    {
        public string Name { get; set; }
        public string ExternalPropertyName { get; set; }
        public bool Used { get; set; }
    }

    public class PnPPropertyPairCollection : List<PnPPropertyPair> { }

    public class PnPClassMap
    {
        public string Name { get; set; }
        public string ExternalObjectName { get; set; }
        public PnPPropertyPairCollection PropertyPairCollection { get; } = new PnPPropertyPairCollection();

        public PnPPropertyPair FindPairByClassPropertyName(string name) =>
            PropertyPairCollection.Find(p => string.Equals(p.Name, name, System.StringComparison.OrdinalIgnoreCase));
    }

    public class PnPClassMapCollection : List<PnPClassMap> { }

    public class PnPMap
    {
        public PnPClassMapCollection ClassPropertyMaps { get; } = new PnPClassMapCollection();

        /// <summary>The map in the file, or null when there is no such file.</summary>
        public static PnPMap FromXmlFile(string fileName)
        {
            if (!File.Exists(fileName))
                return null;
            PnPMap map = new PnPMap();
            foreach (XElement c in XDocument.Parse(File.ReadAllText(fileName)).Root.Elements("ClassMap"))
            {
                PnPClassMap classMap = new PnPClassMap { Name = (string)c.Attribute("Name"), ExternalObjectName = (string)c.Attribute("ExternalObjectName") };
                foreach (XElement p in c.Elements("PropertyPair"))
                    classMap.PropertyPairCollection.Add(new PnPPropertyPair
                    {
                        Name = (string)p.Attribute("Name"),
                        ExternalPropertyName = (string)p.Attribute("ExternalPropertyName"),
                        Used = (bool?)p.Attribute("Used") ?? false,
                    });
                map.ClassPropertyMaps.Add(classMap);
            }
            return map;
        }

        public void ToXmlFile(string fileName)
        {
            new XDocument(new XElement("PnPMap", ClassPropertyMaps.Select(c => new XElement("ClassMap",
                new XAttribute("Name", c.Name ?? ""), new XAttribute("ExternalObjectName", c.ExternalObjectName ?? ""),
                c.PropertyPairCollection.Select(p => new XElement("PropertyPair", new XAttribute("Name", p.Name ?? ""),
                    new XAttribute("ExternalPropertyName", p.ExternalPropertyName ?? ""), new XAttribute("Used", p.Used))))))).Save(fileName);
        }
    }
}
