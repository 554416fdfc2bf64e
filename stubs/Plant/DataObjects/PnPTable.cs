// Stand-in for the plant data objects: a class table (its base class, columns and attributes),
// its rows, and selects over the rows of the class and of the classes derived from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.ZenlaTro.DataObjects
{
    public partial class PnPTable
    {
        internal readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public PnPTable(string name, string baseTableName)
        {
            Name = name;
            BaseTableName = baseTableName ?? "";
            Rows = new PnPRows(this);
        }

        public string Name { get; }

        public string BaseTableName { get; }

        internal PnPDatabase Database { get; set; }

        public PnPTable BaseTable => Database.Tables[BaseTableName];

        /// <summary>The names of the tables whose base table this is.</summary>
        public StringCollection DerivedTables
        {
            get
            {
                var names = new StringCollection();
                foreach (PnPTable table in Database.Tables)
                {
                    if (string.Equals(table.BaseTableName, Name, StringComparison.OrdinalIgnoreCase))
                        names.Add(table.Name);
                }
                return names;
            }
        }

        public bool HasDerivedTables => DerivedTables.Count > 0;

        /// <summary>The table's own columns.</summary>
        public PnPColumns Columns { get; } = new PnPColumns();

        /// <summary>The base tables' columns, then the table's own.</summary>
        public PnPColumns AllColumns
        {
            get
            {
                PnPColumns all = BaseTable?.AllColumns ?? new PnPColumns();
                foreach (PnPColumn column in Columns)
                    all.Add(column);
                return all;
            }
        }

        public PnPRows Rows { get; }

        /// <summary>The attribute's value, or null.</summary>
        public string GetTableAttributeValue(string name)
        {
            return m_attributes.TryGetValue(name, out string value) ? value : null;
        }

        public bool IsKindOf(string className)
        {
            for (PnPTable table = this; table != null; table = table.BaseTable)
            {
                if (string.Equals(table.Name, className, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>A row of this class with its columns' defaults, not yet added to the rows.</summary>
        public PnPRow NewRow()
        {
            return new PnPRow(this);
        }

        /// <summary>The rows of this class and of its derived classes.</summary>
        public PnPRow[] Select()
        {
            return AllRows().ToArray();
        }

        /// <summary>The rows of Select() whose column equals the text: "Column"='text', '' standing for a quote.</summary>
        public PnPRow[] Select(string filter)
        {
            Match match = Regex.Match(filter, "^\\s*\"([^\"]+)\"\\s*=\\s*'((?:[^']|'')*)'\\s*$");
            if (!match.Success)
                throw new ArgumentException("Unsupported filter: " + filter);
            string column = match.Groups[1].Value;
            string text = match.Groups[2].Value.Replace("''", "'");
            return AllRows().Where(row => Convert.ToString(row[column], CultureInfo.InvariantCulture) == text).ToArray();
        }

        /// <summary>A filter of the form Column=:Parameter, whose parameter is set before Execute.</summary>
        public PnPSelectFilter PrepareFilter(string filter)
        {
            Match match = Regex.Match(filter, "^\\s*\"?([^\"=]+?)\"?\\s*=\\s*:(\\w+)\\s*$");
            if (!match.Success)
                throw new ArgumentException("Unsupported filter: " + filter);
            return new PnPSelectFilter(this, match.Groups[1].Value, match.Groups[2].Value);
        }

        internal IEnumerable<PnPRow> AllRows()
        {
            IEnumerable<PnPRow> rows = Rows;
            foreach (string derived in DerivedTables)
                rows = rows.Concat(Database.Tables[derived].AllRows());
            return rows;
        }
    }

    public partial class PnPColumn
    {
        public PnPColumn(string name, object defaultValue = null, string displayName = null)
        {
            Name = name;
            DefaultValue = defaultValue;
            DisplayName = displayName;
        }

        public string Name { get; }

        public object DefaultValue { get; }

        public string DisplayName { get; }
    }

    public class PnPColumns : IEnumerable<PnPColumn>
    {
        private readonly List<PnPColumn> m_columns = new List<PnPColumn>();

        /// <summary>The column of that name (any case), or null.</summary>
        public PnPColumn this[string name] => m_columns.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(PnPColumn column)
        {
            m_columns.Add(column);
        }

        public IEnumerator<PnPColumn> GetEnumerator() => m_columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PnPRows : IEnumerable<PnPRow>
    {
        private readonly PnPTable m_table;
        private readonly List<PnPRow> m_rows = new List<PnPRow>();

        internal PnPRows(PnPTable table)
        {
            m_table = table;
        }

        /// <summary>Adds a row of this table to the database; a row without an id gets the next one.</summary>
        public void Add(PnPRow row)
        {
            m_table.Database.Add(row);
            m_rows.Add(row);
        }

        internal void Remove(PnPRow row)
        {
            m_rows.Remove(row);
        }

        public IEnumerator<PnPRow> GetEnumerator() => m_rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class PnPRow
    {
        internal readonly PnPTable m_table;
        internal Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, object> m_accepted;

        internal PnPRow(PnPTable table)
        {
            m_table = table;
            foreach (PnPColumn column in table.AllColumns)
                m_values[column.Name] = column.DefaultValue;
        }

        public int RowId { get; internal set; }

        /// <summary>The value of a column of the row's class; an unknown column throws ArgumentException.</summary>
        public object this[string column]
        {
            get
            {
                if (m_values.TryGetValue(column, out object value))
                    return value;
                return Column(column).DefaultValue;
            }
            set
            {
                m_values[Column(column).Name] = value;
            }
        }

        /// <summary>Removes the row from its table and the database.</summary>
        public void Delete()
        {
            m_table.Rows.Remove(this);
            m_table.Database.Remove(this);
        }

        private PnPColumn Column(string name)
        {
            return m_table.AllColumns[name] ?? throw new ArgumentException("Class " + m_table.Name + " has no property " + name + ".");
        }
    }

    public class PnPSelectFilter
    {
        private readonly PnPTable m_table;
        private readonly string m_column;
        private readonly string m_parameter;

        internal PnPSelectFilter(PnPTable table, string column, string parameter)
        {
            m_table = table;
            m_column = column;
            m_parameter = parameter;
            Parameters[parameter] = new PnPSelectFilterParameter();
        }

        public Dictionary<string, PnPSelectFilterParameter> Parameters { get; } = new Dictionary<string, PnPSelectFilterParameter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The rows whose column equals the parameter's value (a Guid matches its text in any form).</summary>
        public PnPRow[] Execute(object scope, bool forWrite)
        {
            object value = Parameters[m_parameter].Value;
            return m_table.AllRows().Where(row => value is Guid guid
                ? Guid.TryParse(Convert.ToString(row[m_column], CultureInfo.InvariantCulture), out Guid stored) && stored == guid
                : Equals(Convert.ToString(row[m_column], CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture))).ToArray();
        }
    }

    public class PnPSelectFilterParameter
    {
        public Type ParamType { get; set; }

        public object Value { get; set; }
    }
}
