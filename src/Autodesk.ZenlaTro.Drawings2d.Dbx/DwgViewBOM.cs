/*
 * The BOM half of DwgView, with the drawing configuration and the BOM templates. A BOM table of a
 * view is listed in the viewport's extension dictionary by an Xrecord named with the BOM prefix:
 * the table's id, its table type and its column labels (the project's row properties). Updating a
 * table groups the view's model objects by the values of those columns, numbers the sorted rows,
 * and keeps each object's row id in the table's own extension dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Iso.Config;
using Autodesk.ZenlaTro.Iso.Data;

namespace Autodesk.ZenlaTro.Drawings2d
{
    partial class DwgView
    {
        // Viewport extension dictionary entries listing the BOM tables
        protected static string m_bomTablePrefix = "DwgViewBOM";

        // BOM table extension dictionary entry with the row ids of the model objects
        protected static string m_bomIdsName = "DwgViewBOMIDs";

        // Named objects dictionary entry with the drawing configuration
        protected static string m_configXrecordName = "DwgViewIsoConfig";

        public partial class CompareRows
        {
            /// <summary>
            /// Orders two BOM rows by the table's sort columns in turn, each ascending or
            /// descending, comparing as numbers where the column is flagged and both values are
            /// numbers, else as text ignoring case.
            /// </summary>
            public int Compare(object x, object y)
            {
                BOMRow row1 = (BOMRow)x;
                BOMRow row2 = (BOMRow)y;

                for (int i = 0; i < m_Table.m_SortColumns.Count; i++)
                {
                    string value1 = row1.m_Values[m_Table.m_SortColumns[i]];
                    string value2 = row2.m_Values[m_Table.m_SortColumns[i]];
                    double number1, number2;
                    int result;

                    if (m_Table.m_SortDouble[i] && ParseNumber(value1, out number1) && ParseNumber(value2, out number2))
                        result = number1.CompareTo(number2);
                    else
                        result = String.Compare(value1, value2, StringComparison.CurrentCultureIgnoreCase);

                    if (0 != result)
                        return m_Table.m_SortAsc[i] ? result : -result;
                }

                return 0;
            }
        }

        protected static bool ParseNumber(string value, out double number)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Ids of the view's BOM tables that are not erased.
        /// </summary>
        protected List<ObjectId> BOMTableIds
        {
            get
            {
                using (Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction())
                {
                    List<ObjectId> retVal = GetBOMTableIds(transaction);
                    transaction.Commit();
                    return retVal;
                }
            }
        }

        public List<ObjectId> GetBOMTableIds(Transaction transaction)
        {
            List<ObjectId> retVal = new List<ObjectId>();

            foreach (TypedValue[] vals in ExtDictEntries(transaction, m_bomTablePrefix).Values)
            {
                ObjectId tableId = (ObjectId)vals[0].Value;

                if (!tableId.IsErased)
                    retVal.Add(tableId);
            }

            return retVal;
        }

        protected BOMTableConfig GetTableType(ObjectId bomTableId)
        {
            using (Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                BOMTableConfig retVal = GetTableType(transaction, bomTableId);
                transaction.Commit();
                return retVal;
            }
        }

        /// <summary>
        /// The type and column labels listed for the table, or null when the view lists no such
        /// table.
        /// </summary>
        protected BOMTableConfig GetTableType(Transaction transaction, ObjectId bomTableId)
        {
            foreach (TypedValue[] vals in ExtDictEntries(transaction, m_bomTablePrefix).Values)
            {
                if (bomTableId == (ObjectId)vals[0].Value)
                {
                    BOMTableConfig tableCfg = new BOMTableConfig();
                    tableCfg.m_Type = (TableType)Convert.ToInt32(vals[1].Value);
                    tableCfg.m_ColumnLabels = new List<string>();

                    for (int i = 2; i < vals.Length; i++)
                        tableCfg.m_ColumnLabels.Add(Convert.ToString(vals[i].Value));

                    return tableCfg;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads, for every BOM table of the view, the row ids stored for each model object.
        /// </summary>
        protected void LoadBOMIDs()
        {
            m_BomIDs = new Dictionary<ObjectId, Dictionary<MdObjectId, StringCollection>>();

            using (Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId tableId in GetBOMTableIds(transaction))
                {
                    Dictionary<MdObjectId, StringCollection> entMap = new Dictionary<MdObjectId, StringCollection>();
                    DBDictionary extDict = OpenExtDictonary(transaction, tableId, OpenMode.ForRead, false);
                    ResultBuffer rb = null != extDict && extDict.Contains(m_bomIdsName) ?
                        ((Xrecord)transaction.GetObject(extDict.GetAt(m_bomIdsName), OpenMode.ForRead)).Data : null;
                    TypedValue[] vals = null == rb ? new TypedValue[0] : rb.AsArray();

                    // Five values of the model id, then one row id.
                    for (int idx = 0; idx + 5 < vals.Length; idx += 6)
                    {
                        MdObjectId mdId = new MdObjectId();
                        mdId.FromTypedValues(new TypedValue[] { vals[idx], vals[idx + 1], vals[idx + 2], vals[idx + 3], vals[idx + 4] });

                        StringCollection ids;
                        if (!entMap.TryGetValue(mdId, out ids))
                            entMap[mdId] = ids = new StringCollection();

                        ids.Add(Convert.ToString(vals[idx + 5].Value));
                    }

                    m_BomIDs[tableId] = entMap;
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Renumbers the view's tables of that type: the model objects of the view that have a
        /// project row are grouped by their values in the table's columns, the rows are sorted by
        /// those columns (as numbers where all values are numbers) and numbered on from id, and
        /// each object's row id is stored with the table.
        /// </summary>
        protected void UpdateBOM(int type, ref int id)
        {
            List<ObjectId> tableIds = GetBOMTableIds(type);
            DataLinksManager dlm = DataLinksManager.GetManager("Piping");

            if (null == tableIds || null == dlm)
                return;

            using (Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId tableId in tableIds)
                {
                    BOMTableConfig tableCfg = GetTableType(transaction, tableId);
                    List<string> labels = tableCfg.m_ColumnLabels;
                    BOMTable table = new BOMTable(false, id, tableCfg.m_Type);

                    foreach (MdObjectId mdId in m_dwgMap.ModelEntities)
                    {
                        int rowId = PnPDwg2dUtil.PipingRowId(mdId);
                        PnPRow dataRow = rowId < 0 ? null : dlm.GetPnPDatabase().GetRow(rowId);

                        if (null == dataRow)
                            continue;

                        string[] values = labels.ConvertAll(label => ColumnValue(dataRow, label)).ToArray();
                        string key = String.Join("\n", values);
                        BOMRow row = table.FindRow(key);

                        if (null == row)
                        {
                            row = new BOMRow(labels.Count, false, false);
                            row.m_Values = values;
                            table.AddRow(key, row);
                        }

                        row.AddPart(mdId, 0.0, 0.0);
                    }

                    for (int col = 0; col < labels.Count; col++)
                    {
                        double number;
                        bool bDouble = true;

                        foreach (BOMRow row in table.m_UnsortedRows.Values)
                            bDouble &= ParseNumber(row.m_Values[col], out number);

                        table.AddSortColumn(col, true, bDouble);
                    }

                    id = table.SortAndAssignIDs();

                    ResultBuffer rb = new ResultBuffer();

                    foreach (BOMRow row in table.m_Rows)
                    {
                        foreach (MdObjectId entId in row.m_EntIds)
                        {
                            foreach (TypedValue tv in entId.GetTypedValues())
                                rb.Add(tv);

                            rb.Add(new TypedValue((int)DxfCode.Text, row.GetID()));
                        }
                    }

                    SetXrecordData(transaction, OpenExtDictonary(transaction, tableId, OpenMode.ForWrite, true), m_bomIdsName, rb);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// The row's value in the column as text; empty when the row's class has no such column.
        /// </summary>
        protected static string ColumnValue(PnPRow dataRow, string label)
        {
            try
            {
                return Convert.ToString(dataRow[label], CultureInfo.InvariantCulture);
            }
            catch (ArgumentException)
            {
                return String.Empty;
            }
        }

        protected void RemoveBOM(Transaction transaction)
        {
            RemoveExtDictObjects(transaction, m_bomTablePrefix);
        }

        /// <summary>
        /// Draws a template for every table type the configuration has one for; null when none.
        /// </summary>
        public static List<ObjectId> CreateBOMTemplates(
            ObjectId btrId,
            Extents3d extents,
            object cfg)
        {
            List<ObjectId> retVal = null;

            foreach (TableType type in Enum.GetValues(typeof(TableType)))
            {
                List<ObjectId> ids = CreateBOMTemplate(btrId, extents, (int)type, cfg);

                if (null != ids)
                {
                    if (null == retVal)
                        retVal = new List<ObjectId>();

                    retVal.AddRange(ids);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Keeps an iso configuration in the drawing as its XML text, in pieces a text value can
        /// hold; false for anything else.
        /// </summary>
        public static bool SaveConfigInDWG(Database db, object cfg)
        {
            IsoConfigDefinition settings = cfg as IsoConfigDefinition;

            if (null == settings)
                return false;

            StringWriter text = new StringWriter();
            new XmlSerializer(typeof(IsoConfigDefinition)).Serialize(text, settings);
            string xml = text.ToString();
            ResultBuffer rb = new ResultBuffer();

            for (int idx = 0; idx < xml.Length; idx += 2000)
                rb.Add(new TypedValue((int)DxfCode.Text, xml.Substring(idx, Math.Min(2000, xml.Length - idx))));

            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                SetXrecordData(transaction, (DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite), m_configXrecordName, rb);
                transaction.Commit();
            }

            return true;
        }

        public static object ReadConfigFromDwg(Database db)
        {
            Transaction transaction = null;
            StringBuilder xml = new StringBuilder();

            using (Xrecord xrec = db.GetXrecord(m_configXrecordName, OpenMode.ForRead, ref transaction))
            {
                if (null != xrec)
                {
                    foreach (TypedValue tv in xrec.Data)
                        xml.Append(tv.Value);
                }
            }

            transaction.Commit();
            transaction.Dispose();

            return 0 == xml.Length ? null : new XmlSerializer(typeof(IsoConfigDefinition)).Deserialize(new StringReader(xml.ToString()));
        }

        public static bool HasConfigInDwg(Database db)
        {
            Transaction transaction = null;
            bool retVal = null != db.GetXrecord(m_configXrecordName, OpenMode.ForRead, ref transaction);
            transaction.Commit();
            transaction.Dispose();
            return retVal;
        }

        /// <summary>
        /// Removes the stored configuration; false when there was none.
        /// </summary>
        public static bool RemoveConfigFromDwg(Database db)
        {
            Transaction transaction = null;
            Xrecord xrec = db.GetXrecord(m_configXrecordName, OpenMode.ForWrite, ref transaction);

            if (null != xrec)
            {
                ((DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite)).Remove(m_configXrecordName);
                xrec.Erase();
            }

            transaction.Commit();
            transaction.Dispose();
            return null != xrec;
        }
    }
}
