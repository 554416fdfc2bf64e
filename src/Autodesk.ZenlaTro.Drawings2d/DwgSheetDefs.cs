/*
 * Keeps the project's 2D sheet definitions. AsArray reads every row of the sheet definition table
 * through the database that the DataLinksManager supplies, and it reuses the wrappers it builds
 * for twenty seconds. Add, Remove, Erase, AcceptChanges, RejectChanges and Initialize all drop
 * that cache. Row ids recorded with AddToSaveSet gather until AcceptChanges or RejectChanges
 * passes them to the database and empties the set. CreateInstance must run Initialize to set the
 * manager; until then IsValid is false and lookups return false.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

using Autodesk.ComplexStrings;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PnPStandardComponents;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.ProjectData;
using Autodesk.ZenlaTro.ParameterExpressions;

namespace Autodesk.ZenlaTro.Drawings2d
{
    /// <summary>
    /// IDwgSheetDefs  - Implementation
    /// </summary>
    internal partial class DwgSheetDefs : IDwgSheetDefs
    {
        #region Definitions
        private static string m_DwgSheetDefsTBLNAME = "PnPDwg2d_SheetDefs";
        private static string m_NameCOLNAME = "Name";
        private static string m_TheInstanceNAME = "TheInstance";
        private static string m_SheetDefsToSheetDefRELNAME = "PnPDwg2d_SheetDefsToSheetDef";
        private static string m_STS_o_SheetDefsROLENAME = "STS_o_SheetDefs";
        private static string m_STS_d_SheetDefROLENAME = "STS_d_SheetDef";
        #endregion

        #region Fields
        private DataLinksManager m_dlm;
        /// <summary>
        /// Row ids waiting to be committed or reverted; only the keys are read, so an id added
        /// twice is held once.
        /// </summary>
        private Dictionary<int, bool> m_saveSet;
        /// <summary>
        /// Row id arrays per sheet id; GetSheetCache creates an entry on first request and
        /// ClearSheetCache empties it but keeps it.
        /// </summary>
        private Dictionary<int, PnPRowIdArray> m_sheetIds;
        private DwgViewConfigurations m_viewConf;
        /// <summary>
        /// Last result of AsArray; null forces the next call to reread the table.
        /// </summary>
        private IDwgSheetDef[] m_sheetCache;
        /// <summary>
        /// Moment after which AsArray rereads the table even when the cache is set.
        /// </summary>
        private DateTime m_sheetCacheExpiration;
        #endregion

        #region Constructor/Destructor
        protected DwgSheetDefs()
        {
            m_dlm = null;
            m_saveSet = new Dictionary<int, bool>();
            m_sheetIds = new Dictionary<int, PnPRowIdArray>();
            // The view configurations get this collection as their owner.
            m_viewConf = new DwgViewConfigurations(this);
            m_sheetCache = null;
        }
        #endregion

        #region Implementation of the interface IDwgSheetDefs
        public virtual IEnumerator<IDwgSheetDef> GetEnumerator()
        {
            // Enumerates the AsArray snapshot, which can be up to twenty seconds behind the table.
            return new DwgSheetDefEnumerator(AsArray());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Add(IDwgSheetDef dwgSheetDef)
        {
            m_sheetCache = null;
            bool ok = false;

            // True only when a manager is set and LookUpSheetDef finds no row for the drawing's
            // guid or name, so a drawing that is already known yields false.
            if (null != dwgSheetDef && null != m_dlm && !LookUpSheetDef(dwgSheetDef))
                ok = true;

            return ok;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(IDwgSheetDef dwgSheetDef)
        {
            m_sheetCache = null;
            return true;
        }

        public virtual void Clear()
        {
        }

        public virtual void Erase()
        {
            m_sheetCache = null;
            // The snapshot is taken before Clear so each definition can still be reached and erase
            // itself.
            IDwgSheetDef[] defs = AsArray();
            Clear();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].Erase();
            }
            m_sheetCache = null;
            // Keeps this object reachable until this point, as the other members also do.
            GC.KeepAlive(this);
        }

        public virtual IDwgSheetDef[] AsArray()
        {
            // A cache filled at time T is returned unchanged until T plus 20 seconds; after that,
            // the next call rebuilds it from the table.
            if (m_sheetCache == null || m_sheetCacheExpiration < DateTime.Now)
            {
                PnPRow[] rows = ProjectDatabase.Tables[DwgSheetDef.m_DwgSheetDefTBLNAME].Select();
                IDwgSheetDef[] defs = new IDwgSheetDef[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    // Each wrapper gets this collection and its own row.
                    defs[i] = new DwgSheetDef(this, rows[i]);
                }
                m_sheetCache = defs;
                m_sheetCacheExpiration = DateTime.Now + new TimeSpan(0, 0, 20);
            }
            GC.KeepAlive(this);

            return m_sheetCache;
        }

        public virtual IDwgViewConfigurations ViewConfigurations
        {
            get
            {
                return m_viewConf;
            }
        }

        public virtual PnPDatabase ProjectDatabase
        {
            get
            {
                // Null when no manager is set, so members that reach Tables through this property
                // need Initialize first.
                PnPDatabase db = (m_dlm != null ? m_dlm.GetPnPDatabase() : null);
                GC.KeepAlive(this);
                return db;
            }
        }

        public virtual void AcceptChanges()
        {
            m_sheetCache = null;
            // GetSaveSet always returns a new array, so the Count check is what skips the database
            // call when nothing is pending; the set is cleared only after the database call
            // returns.
            PnPRowIdArray rowIdArray = GetSaveSet();
            if (null != rowIdArray)
            {
                if (rowIdArray.Count > 0)
                {
                    // commit local changes
                    ProjectDatabase.AcceptChanges(rowIdArray);
                    ClearSaveSet();
                }
            }
        }

        public virtual void RejectChanges()
        {
            m_sheetCache = null;
            PnPRowIdArray rowIdArray = GetSaveSet();
            if (null != rowIdArray)
            {
                if (rowIdArray.Count > 0)
                {
                    // Reverts only the rows recorded in the save set, then empties it.
                    ProjectDatabase.RejectChanges(rowIdArray);
                    ClearSaveSet();
                }
            }
        }

        public virtual void ClearSaveSet()
        {
            m_saveSet.Clear();
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool LookUpSheetDef(IDwgSheetDef sheetDef)
        {
            if (null != m_dlm && null != sheetDef)
            {
                PnPTable table = ProjectDatabase.Tables[DwgSheetDef.m_DwgSheetDefTBLNAME];
                // Matching uses the drawing guid and falls back to the drawing name when the guid
                // is null or empty.
                string colName = DwgSheetDef.m_DwgGuidCOLNAME;
                string value = sheetDef.DwgGuid;
                if (string.IsNullOrEmpty(value))
                {
                    colName = DwgSheetDef.m_DwgNameCOLNAME;
                    value = sheetDef.DwgName;
                }

                // The filter puts the column in double quotes and the value in single quotes with
                // each single quote doubled, so a value a'b becomes 'a''b'; a null name is matched
                // as an empty string.
                PnPRow[] rows = table.Select(string.Format("\"{0}\"='{1}'",
                            colName,
                            (value ?? string.Empty).Replace("'", "''")));

                if (null != rows && rows.Length > 0)
                {
                    GC.KeepAlive(this);
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool Initialize(DataLinksManager dlm)
        {
            m_sheetCache = null;
            m_dlm = dlm;

            // Each call adds another subscription of drawingEventOccurred to the manager's drawing
            // events.
            dlm.DrawingEventOccurred += new Autodesk.ZenlaTro.DataLinks.DrawingEventHandler(drawingEventOccurred);
            GC.KeepAlive(this);
            return true;
        }

        public static DwgSheetDefs CreateInstance(DataLinksManager dlm)
        {
            DwgSheetDefs self = null;

            try
            {
                self = new DwgSheetDefs();

                self.Initialize(dlm);
            }
            catch (Exception x)
            {
                // On failure, the half-built object is disposed if it implements IDisposable, and
                // the exception is rethrown to the caller.
                if (self is IDisposable)
                {
                    ((IDisposable)self).Dispose();
                }
                self = null;

                throw x;
            }

            return self;
        }

        public static DwgSheetDefs CreateDatabaseSchema(DataLinksManager dlm)
        {
            // Both table schemas are created before the collection is built over them.
            DwgSheetDef.CreateDatabaseSchema(dlm.GetPnPDatabase());
            DwgViewConfiguration.CreateDatabaseSchema(dlm.GetPnPDatabase());

            return CreateInstance(dlm);
        }

        public bool IsValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_dlm != null;
            }
        }

        public void AddToSaveSet(int rid)
        {
            // Assigning through the indexer means repeating an id overwrites it instead of
            // throwing.
            m_saveSet[rid] = false;
            GC.KeepAlive(this);
        }

        public PnPRowIdArray GetSaveSet()
        {
            PnPRowIdArray rowIdArray = new PnPRowIdArray();
            // Ids come out in the dictionary's enumeration order.
            foreach (int rid in m_saveSet.Keys)
            {
                rowIdArray.AddLast(rid);
            }

            GC.KeepAlive(this);
            return rowIdArray;
        }

        public PnPRowIdArray GetSheetCache(int sheetId)
        {
            if (!m_sheetIds.ContainsKey(sheetId))
            {
                // The first request for a sheet id stores an empty array, and later calls return
                // that same array, so changes a caller makes to it persist.
                m_sheetIds.Add(sheetId, new PnPRowIdArray());
            }
            PnPRowIdArray ids = m_sheetIds[sheetId];

            GC.KeepAlive(this);
            return ids;
        }

        public void ClearSheetCache(int sheetId)
        {
            if (m_sheetIds.ContainsKey(sheetId))
            {
                // Clears the array in place, so any caller still holding it sees it empty.
                m_sheetIds[sheetId].Clear();
            }
            GC.KeepAlive(this);
        }
        #endregion
    }
}
