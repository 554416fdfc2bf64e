// Stand-in for a port of a repository part: its end condition and column values.
using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class Port
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string EndCondition { get; set; }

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
