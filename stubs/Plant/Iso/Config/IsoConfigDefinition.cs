// Stand-in for the iso library's drafting configuration (a style's IsoConfig.xml): its filters,
// its dimension themes, its output options and its report table templates.
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.Iso.Data;

namespace Autodesk.ZenlaTro.Iso.Config
{
    public class IsoConfigDefinition
    {
        [XmlArrayItem(typeof(IsoFilter)), XmlArrayItem(typeof(IsoFieldFilter))]
        public List<IsoFilter> Filters { get; set; } = new List<IsoFilter>();

        public List<IsoConfig> Themes { get; set; } = new List<IsoConfig>();

        public IsoOutput Output { get; set; } = new IsoOutput();

        public List<Table> Tables { get; set; } = new List<Table>();
    }

    public class IsoOutput
    {
        [XmlAttribute]
        public bool AllInModelSpace { get; set; }
    }

    public class IsoFilter
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    /// <summary>A filter that takes the parts whose field holds one of the values.</summary>
    public class IsoFieldFilter : IsoFilter
    {
        [XmlArrayItem("Field")]
        public List<string> Fields { get; set; } = new List<string>();
    }

    public class IsoConfig
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
