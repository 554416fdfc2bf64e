// Stand-in for the plant application's part size properties of 3D objects: the catalog name,
// content domain and property values of a part to be placed. Its native pointer is a GCHandle
// to itself.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ZenlaTro.PnP3dObjects
{
    public partial class PartSizeProperties : DisposableWrapper
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string Name { get; set; }
        public string Domain { get; set; }

        /// <summary>The stored value of the property, or null when it has none.</summary>
        public object PropValue(string name)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? value : null;
        }

        public void SetPropValue(string name, object value)
        {
            m_values[name] = value;
        }
    }
}
