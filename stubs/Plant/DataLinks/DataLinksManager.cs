// Stand-in for the plant data links: a project part's data store, its drawings' ids and the
// links from drawing objects to data rows, as the project file gives them and as the native side
// adds them for the objects it gives a data-cache row.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;

[assembly: InternalsVisibleTo("Native")]

namespace Autodesk.ZenlaTro.DataLinks
{
    public delegate void DrawingEventHandler(object sender, EventArgs e);

    public partial class DataLinksManager
    {
        private readonly Project m_project;
        private readonly PnPDatabase m_database = new PnPDatabase();
        private readonly Dictionary<PpObjectId, int> m_rowIds = new Dictionary<PpObjectId, int>();

        /// <summary>Reads the part's tables and rows; a row's Drawing, Handle (hex) and Sub link it to a drawing object.</summary>
        internal DataLinksManager(Project project, XElement part)
        {
            m_project = project;
            m_database.Read(part);
            foreach (XElement row in part.Elements("Row"))
            {
                if (row.Attribute("Handle") != null)
                {
                    long handle = long.Parse((string)row.Attribute("Handle"), NumberStyles.HexNumber);
                    m_rowIds[new PpObjectId((int)row.Attribute("Drawing"), handle, (int?)row.Attribute("Sub") ?? 0)] = (int)row.Attribute("Id");
                }
            }
        }

        public event DrawingEventHandler DrawingEventOccurred;

        /// <summary>The manager of the open project's part of that name, or null.</summary>
        public static DataLinksManager GetManager(string projectPartName)
        {
            return PlantApplication.ProjectPart(projectPartName)?.DataLinksManager;
        }

        public PnPDatabase GetPnPDatabase()
        {
            return m_database;
        }

        /// <summary>The id of the part's drawing with that GUID, or -1.</summary>
        public int GetDrawingId(string dwgGuid)
        {
            return m_project.GetDwgFile(dwgGuid)?.DrawingId ?? -1;
        }

        /// <summary>The id of the part's drawing that the database was read from, or -1.</summary>
        public int GetDrawingId(Database database)
        {
            string fileName = database.Filename;
            if (string.IsNullOrEmpty(fileName))
                return -1;
            fileName = Path.GetFullPath(fileName);
            PnPProjectDrawing drawing = m_project.GetPnPDrawingFiles().Find(d => string.Equals(d.AbsoluteFileName, fileName, StringComparison.OrdinalIgnoreCase));
            return drawing?.DrawingId ?? -1;
        }

        /// <summary>The id of the row linked to the object, or -1.</summary>
        public int FindAcPpRowId(PpObjectId objectId)
        {
            return m_rowIds.TryGetValue(objectId, out int rowId) && m_database.GetRow(rowId) != null ? rowId : -1;
        }

        /// <summary>Links the drawing object to the row; DLException when its drawing is not the part's.</summary>
        internal void LinkRow(ObjectId objectId, int rowId)
        {
            m_rowIds[MakeAcPpObjectId(objectId, 0)] = rowId;
        }

        /// <summary>The id of the row linked to the drawing object; DLException when its drawing is not the part's.</summary>
        public int FindAcPpRowId(ObjectId objectId)
        {
            return FindAcPpRowId(MakeAcPpObjectId(objectId, 0));
        }

        /// <summary>The project id of a drawing object (or of its sub-object); DLException when its drawing is not the part's.</summary>
        public PpObjectId MakeAcPpObjectId(ObjectId objectId, int subIndex)
        {
            int drawingId = objectId.Database == null ? -1 : GetDrawingId(objectId.Database);
            if (drawingId == -1)
                throw new DLException("The object is not in a drawing of the project part.");
            return new PpObjectId(drawingId, objectId.Handle.Value, subIndex);
        }

        public bool IsSystemTable(string tableName)
        {
            return string.Equals(m_database.Tables[tableName]?.GetTableAttributeValue("SystemTable"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The class's properties (its own and inherited columns) and their defaults, as parallel lists.</summary>
        public void GetDefaultValuesForAllProperties(string className, ref StringCollection names, ref StringCollection values)
        {
            names = new StringCollection();
            values = new StringCollection();
            PnPTable table = m_database.Tables[className];
            if (table == null)
                return;
            foreach (PnPColumn column in table.AllColumns)
            {
                names.Add(column.Name);
                values.Add(Convert.ToString(column.DefaultValue, CultureInfo.InvariantCulture));
            }
        }
    }
}
