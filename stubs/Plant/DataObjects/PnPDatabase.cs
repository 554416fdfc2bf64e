// Stand-in for the plant data objects: a project part's data store of class tables and their
// rows, in memory. Rows keep the values last accepted, so that rejecting changes restores them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Autodesk.ZenlaTro.DataObjects
{
    public enum RoleCardinality
    {
        ManyOrZero,
        One
    }

    public enum UnitType
    {
        Distance
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class UnitTypeAttribute : Attribute
    {
        public UnitTypeAttribute(UnitType unitType)
        {
            UnitType = unitType;
        }

        public UnitType UnitType { get; }
    }

    public partial class PnPDatabase
    {
        private readonly Dictionary<int, PnPRow> m_rows = new Dictionary<int, PnPRow>();
        private readonly Dictionary<int, PnPRow> m_deleted = new Dictionary<int, PnPRow>();
        private int m_nextRowId = 1;

        public PnPDatabase()
        {
            Tables = new PnPTables(this);
        }

        public PnPTables Tables { get; }

        /// <summary>The row with that id, or null.</summary>
        public PnPRow GetRow(int rowId)
        {
            return m_rows.TryGetValue(rowId, out PnPRow row) ? row : null;
        }

        /// <summary>A relationship is a system table whose rows link a row id in each role's column.</summary>
        public PnPTable CreateRelationship(string name, string roleA, RoleCardinality cardinalityA, string roleB, RoleCardinality cardinalityB)
        {
            PnPTable table = new PnPTable(name, null);
            table.m_attributes["SystemTable"] = "true";
            table.m_attributes[roleA] = cardinalityA.ToString();
            table.m_attributes[roleB] = cardinalityB.ToString();
            table.Columns.Add(new PnPColumn(roleA));
            table.Columns.Add(new PnPColumn(roleB));
            Tables.Add(table);
            return table;
        }

        public void AcceptChanges(PnPRowIdArray rowIds)
        {
            foreach (int rowId in rowIds)
            {
                if (!m_deleted.Remove(rowId) && m_rows.TryGetValue(rowId, out PnPRow row))
                    row.m_accepted = new Dictionary<string, object>(row.m_values, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>New rows go, deleted rows come back, and the others take their accepted values again.</summary>
        public void RejectChanges(PnPRowIdArray rowIds)
        {
            foreach (int rowId in rowIds)
            {
                if (m_deleted.TryGetValue(rowId, out PnPRow row))
                {
                    m_deleted.Remove(rowId);
                    row.m_table.Rows.Add(row);
                }
                else if (!m_rows.TryGetValue(rowId, out row))
                    continue;
                if (row.m_accepted == null)
                    row.Delete();
                else
                    row.m_values = new Dictionary<string, object>(row.m_accepted, StringComparer.OrdinalIgnoreCase);
            }
        }

        internal void Add(PnPRow row)
        {
            if (row.RowId == 0)
                row.RowId = m_nextRowId;
            m_nextRowId = Math.Max(m_nextRowId, row.RowId + 1);
            m_rows.Add(row.RowId, row);
        }

        internal void Remove(PnPRow row)
        {
            m_rows.Remove(row.RowId);
            if (row.m_accepted != null)
                m_deleted[row.RowId] = row;
        }

        /// <summary>
        /// Reads a Part element's Table elements (Name, Base, any other attribute is a table attribute;
        /// Column children with Name, Default, DisplayName) and Row elements (Id, Class; Value children
        /// with Name and the value as text). The rows read count as accepted.
        /// </summary>
        internal void Read(XElement part)
        {
            foreach (XElement element in part.Elements("Table"))
            {
                PnPTable table = new PnPTable((string)element.Attribute("Name"), (string)element.Attribute("Base"));
                foreach (XAttribute attribute in element.Attributes())
                {
                    if (attribute.Name != "Name" && attribute.Name != "Base")
                        table.m_attributes[attribute.Name.LocalName] = attribute.Value;
                }
                foreach (XElement column in element.Elements("Column"))
                    table.Columns.Add(new PnPColumn((string)column.Attribute("Name"), (string)column.Attribute("Default"), (string)column.Attribute("DisplayName")));
                Tables.Add(table);
            }
            foreach (XElement element in part.Elements("Row"))
            {
                PnPTable table = Tables[(string)element.Attribute("Class")];
                PnPRow row = table.NewRow();
                row.RowId = (int)element.Attribute("Id");
                foreach (XElement value in element.Elements("Value"))
                    row[(string)value.Attribute("Name")] = value.Value;
                row.m_accepted = new Dictionary<string, object>(row.m_values, StringComparer.OrdinalIgnoreCase);
                table.Rows.Add(row);
            }
        }
    }

    public class PnPTables : IEnumerable<PnPTable>
    {
        private readonly PnPDatabase m_database;
        private readonly List<PnPTable> m_tables = new List<PnPTable>();

        internal PnPTables(PnPDatabase database)
        {
            m_database = database;
        }

        public int Count => m_tables.Count;

        /// <summary>The table of that name (any case), or null.</summary>
        public PnPTable this[string name] => m_tables.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public void Add(PnPTable table)
        {
            if (Contains(table.Name))
                throw new ArgumentException("A table named " + table.Name + " exists already.");
            table.Database = m_database;
            m_tables.Add(table);
        }

        public IEnumerator<PnPTable> GetEnumerator() => m_tables.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PnPRowIdArray : IEnumerable<int>
    {
        private readonly List<int> m_ids = new List<int>();

        public int Count => m_ids.Count;

        public void AddLast(int rowId)
        {
            m_ids.Add(rowId);
        }

        public void Clear()
        {
            m_ids.Clear();
        }

        public IEnumerator<int> GetEnumerator() => m_ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
