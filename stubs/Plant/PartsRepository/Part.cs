// Stand-in for a part of the plant parts repository: its type, column values, ports and geometry.
// A column never set reads as DBNull, as an empty database field does.
using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class Part
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Part(string partType)
        {
            PartType = partType;
        }

        public string PartType { get; set; }
        public List<Port> Ports { get; } = new List<Port>();
        public PartGeometry Geometry { get; set; }

        public object this[string column]
        {
            get
            {
                object value;
                return m_values.TryGetValue(column, out value) ? value : DBNull.Value;
            }
            set { m_values[column] = value; }
        }
    }
}
