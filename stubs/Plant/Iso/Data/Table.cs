// Stand-in for the iso library's report table: its kind and column titles as a configuration
// gives them, and the rectangle it fills once read for a drawing.
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Iso.Data
{
    public class Table
    {
        [XmlAttribute]
        public TableType Type { get; set; }

        [XmlArrayItem("Column")]
        public List<string> Columns { get; set; } = new List<string>();

        [XmlIgnore]
        public Extents3d Extents { get; set; }
    }
}
