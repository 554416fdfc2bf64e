/*
 * Manages one orthographic view on a drawing sheet: a paper-space viewport plus a stored two-way
 * map between model object ids and the block references drawn for them. A view is either reopened
 * from an existing viewport, reading its map from an Xrecord in the named objects dictionary, or
 * created together with a new viewport and an empty map Xrecord. A refresh starts with
 * BeginUpdate, which resets the update map, the extents and the annotation bookkeeping and sets up
 * the viewport; AddDwgRepresentation then records each new drawn shape and grows the extents in
 * display coordinates. Annotations on old shapes are captured by piping row index before
 * regeneration, reattached to the new shapes afterwards, and any left over are erased. The nested
 * BOM types gather rows under string keys, sort them and number them consecutively, while the
 * match-line, pipe-gap, insulation and removal helpers clean up the viewport's extension
 * dictionary and the sheet's records.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PartsDataManager;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Parts;
using Autodesk.ZenlaTro.PrjDb;
using Autodesk.ZenlaTro.PnPCommonDbx;
using Autodesk.ZenlaTro.PlantObjects;
using Autodesk.ZenlaTro.Utilities;
using Autodesk.ZenlaTro.Iso.Data;
using Autodesk.ZenlaTro.Iso.Config;
using Autodesk.ZenlaTro.Iso.Core;
using Autodesk.ZenlaTro.Iso.Factory;
using Autodesk.ZenlaTro.Iso.Generator;

using Exception = System.Exception;

namespace Autodesk.ZenlaTro.Drawings2d
{
    partial class DwgView : IDwgView
    {
        // View Xrecord prefix
        protected static string m_viewXrecordPrefix = "DwgViewXrecord_";

        // Dwg map Xrecord suffix
        protected static string m_dwgMapXrecordSuffix = "_DwgMap";

        // View hidden line mode Xrecord suffix
        protected static string m_strViewXrecordHiddenLineModeNameSuffix = "_HiddenLineMode";

        /// <summary>
        /// Both Xrecord names are built as prefix + this name + suffix, so two views on one sheet
        /// with the same name would read and write the same map and hidden-line-mode records.
        /// </summary>
        protected string m_viewName;
        /// <summary>
        /// Stored map, usable in both directions: loaded from the map Xrecord by the first
        /// constructor, and used by GetModelEntity, GetDwgRepresentation, DwgRepresentations and
        /// ReApplyAnnotations.
        /// </summary>
        protected DwgMap m_dwgMap;
        protected List<MdObjectId> m_content;
        /// <summary>
        /// Stays ObjectId.Null when the first constructor is given a null id; the second
        /// constructor fills it from CreateViewport.
        /// </summary>
        protected ObjectId m_viewportId;
        /// <summary>
        /// Created only after the viewport and the map Xrecord exist, so it stays null when the
        /// first constructor's argument check fails; every layer lookup below goes through it.
        /// </summary>
        protected DwgViewLayerMgr m_dwgViewLayerMgr;
        /// <summary>
        /// Replaced by a fresh map in each BeginUpdate and filled by AddDwgRepresentation, separate
        /// from m_dwgMap, so lookups keep answering from the stored map while an update runs.
        /// </summary>
        protected DwgMap m_updateDwgMap;
        protected DwgSheet m_dwgSheet;
        /// <summary>
        /// Display-to-world and world-to-display transforms, written together by SetWCSToDCS so
        /// that each is always the inverse of the other.
        /// </summary>
        protected Matrix3d m_WCSToDCS;
        protected Matrix3d m_DCSToWCS;
        /// <summary>
        /// Reset to a degenerate box at the origin by BeginUpdate; AccumulateExtents treats exactly
        /// that box as "nothing measured yet".
        /// </summary>
        protected Extents3d m_dwgExtents;
        /// <summary>
        /// Saved annotation details keyed by piping row index; StoreAnnotationInfo fills it,
        /// ReApplyAnnotations removes each key it handles, and EraseOrphanAnnotations erases
        /// whatever is still left.
        /// </summary>
        protected Dictionary<int, List<DwgAnnoInfo>> m_logAnnosMap;
        /// <summary>
        /// Annotations whose target could not be tied to a piping row; a set, so an id added twice
        /// is erased once.
        /// </summary>
        protected HashSet<ObjectId> m_orphanAnnos;
        /// <summary>
        /// Taken from setup.m_scale in BeginUpdate and written to the viewport's CustomScale by
        /// FitToDrawing.
        /// </summary>
        protected double m_viewScale;
        /// <summary>
        /// Gate for FitToDrawing: while false, the viewport's view height, center and scale are
        /// left untouched.
        /// </summary>
        protected bool m_bRunFitToDrawing;
        /// <summary>
        /// Pipe gap data: names per model pipe, ids per gap name, and the gap solids per pipe;
        /// ClearPipeGaps empties all three, disposes the solids and sets the fields to null.
        /// </summary>
        protected Dictionary<MdObjectId, StringCollection> m_PipeGapNamesMap;
        protected Dictionary<string, ObjectId> m_PipeGapIdsMap;
        protected Dictionary<MdObjectId, List<Solid3d>> m_PipeGapGeometry;
        /// <summary>
        /// Same three-part layout as the pipe gap fields, for insulation; ClearPipeInsulations
        /// disposes the solids, and GetSymbol3dDefs wraps solids from GetPipeInsulations.
        /// </summary>
        protected Dictionary<MdObjectId, StringCollection> m_PipeInsulationNamesMap;
        protected Dictionary<string, ObjectId> m_PipeInsulationIdsMap;
        protected Dictionary<MdObjectId, List<Solid3d>> m_PipeInsulationGeometry;
        /// <summary>
        /// Per BOM table id, the BOM row id strings for each model object; LoadBOMIDs fills it
        /// before every read in BOMLastUsedId, FindBOMIDs and FindBOMEntities.
        /// </summary>
        protected Dictionary<ObjectId, Dictionary<MdObjectId, StringCollection>> m_BomIDs;
        /// <summary>
        /// The FrozenLayers and OffLayers setters set this together with the list they store.
        /// </summary>
        protected bool m_bLayersRead;
        protected StringCollection m_FrozenLayers;
        protected StringCollection m_OffLayers;
        /// <summary>
        /// Placement of the view's coordinates: set in BeginUpdate and by LoadCoordinateSystem, and
        /// read by FitToDrawing, the match-line code, the coordinate matrices and annotation
        /// refresh.
        /// </summary>
        protected Vector3d m_Offset;
        protected double m_Rotation;

        /// <summary>
        /// Layout, type, grouping and column labels for one BOM table; GetBOMTableType reads only
        /// m_Type and maps a null config to 0.
        /// </summary>
        public class BOMTableConfig
        {
            public LayoutOption m_Layout;
            public TableType m_Type;
            public string m_GroupLabel;
            public List<string> m_GroupLabels;
            public List<int> m_GroupIndeces;
            public List<string> m_ColumnLabels;
        };

        /// <summary>
        /// One BOM line: a value per column, a number assigned when the table is sorted, and the
        /// model parts merged into it with their summed length and weight.
        /// </summary>
        public class BOMRow
        {
            /// <summary>
            /// Null when the row was built with zero or fewer columns, so code filling values must
            /// check it.
            /// </summary>
            public string[] m_Values;
            /// <summary>
            /// Stays 0 until BOMTable.SortAndAssignIDs numbers the row.
            /// </summary>
            public int m_Id;

            /// <summary>
            /// One entry per AddPart call; the same id added twice appears twice.
            /// </summary>
            public List<MdObjectId> m_EntIds;
            public double m_Length;
            public double m_Weight;
            public bool m_bShowLength;
            public bool m_bBoltSet;

            /// <summary>
            /// A non-positive nCols gives a null value array instead of an empty one.
            /// </summary>
            public BOMRow(
                int nCols,
                bool bShowLength,
                bool bBoltSet)
            {
                if (nCols > 0)
                    m_Values = new string[nCols];
                else
                    m_Values = null;
                m_Id = 0;

                m_EntIds = new List<MdObjectId>();
                m_Length = 0.0;
                m_Weight = 0.0;
                m_bShowLength = bShowLength;
                m_bBoltSet = bBoltSet;
            }

            /// <summary>
            /// Merges a part into the row by summing; for example parts of length 1500 and 2500
            /// with weights 12.0 and 20.0 leave m_Length 4000 and m_Weight 32.0, with both ids in
            /// m_EntIds.
            /// </summary>
            public void AddPart(
                MdObjectId id,
                double    length,
                double    weight)
            {
                m_EntIds.Add(id);
                m_Length += length;
                m_Weight += weight;
            }

            /// <summary>
            /// Formats m_Id as text, so row 7 gives "7"; a row not yet numbered gives "0".
            /// </summary>
            public string GetID()
            {
                string retStr = String.Format("{0}", m_Id);

                return retStr;
            }
        }

        /// <summary>
        /// Rows are collected in a dictionary under a string key, so rows with the same key must be
        /// merged through FindRow, since AddRow replaces; SortAndAssignIDs then turns them into the
        /// ordered, numbered m_Rows array.
        /// </summary>
        public class BOMTable
        {
            public bool m_bPipeTable;
            /// <summary>
            /// Label-to-index map that ignores case, so "Length" and "LENGTH" find the same column.
            /// </summary>
            public Dictionary<string, int> m_ColumnMap;
            /// <summary>
            /// Parallel lists kept the same length by AddKeyColumn: entry i of m_KeyClasses belongs
            /// to column m_KeyColumns[i].
            /// </summary>
            public List<int>               m_KeyColumns;
            public List<string>            m_KeyClasses;
            /// <summary>
            /// Parallel lists kept the same length by AddSortColumn and read by CompareRows through
            /// m_Table; entry i gives a column, its direction and whether it is compared as a
            /// number.
            /// </summary>
            public List<int>               m_SortColumns;
            public List<bool>              m_SortAsc;
            public List<bool>              m_SortDouble;
            public Dictionary<string, DwgView.BOMRow>
                                           m_UnsortedRows;
            /// <summary>
            /// Null until SortAndAssignIDs runs.
            /// </summary>
            public DwgView.BOMRow[] m_Rows;
            /// <summary>
            /// Last id used; SortAndAssignIDs advances it by one per row, so it always ends at the
            /// highest id given.
            /// </summary>
            public int                     m_StartId;
            public TableType m_Type;

            public BOMTable(
                bool bPipeTable,
                int startId,
                TableType type)
            {
                m_bPipeTable        = bPipeTable;
                m_ColumnMap         = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                m_KeyColumns        = new List<int>();
                m_KeyClasses        = new List<string>();
                m_SortColumns       = new List<int>();
                m_SortAsc           = new List<bool>();
                m_SortDouble        = new List<bool>();
                m_UnsortedRows      = new Dictionary<string, DwgView.BOMRow>();
                m_StartId           = startId;
                m_Type              = type;
            }

            /// <summary>
            /// A label already present is mapped to the new index; because the map ignores case,
            /// "sch" replaces "SCH".
            /// </summary>
            public void AddColumnMap(
                string colLabel,
                int    index)
            {
                m_ColumnMap[colLabel] = index;
            }

            public void AddKeyColumn(
                int    index, 
                string className)
            {
                m_KeyColumns.Add(index);
                m_KeyClasses.Add(className);
            }

            public void AddSortColumn(
                int  index, 
                bool bAsc,
                bool bDouble)
            {
                m_SortColumns.Add(index);
                m_SortAsc.Add(bAsc);
                m_SortDouble.Add(bDouble);
            }

            /// <summary>
            /// Returns -1 for an unknown label; with "LENGTH" mapped to 3, "length" gives 3 and
            /// "QTY" gives -1.
            /// </summary>
            public int GetColumnIndex(string colLabel)
            {
                int outIndex;
                bool bFound = m_ColumnMap.TryGetValue(colLabel, out outIndex);

                return bFound ? outIndex : -1;
            }

            /// <summary>
            /// Fixed column labels used as keys into m_ColumnMap; the upper-case spelling does not
            /// matter for lookups because that map ignores case.
            /// </summary>
            public static String DescriptionColumnLabel()
            {
                return "DESCRIPTION";
            }

            public static String LengthColumnLabel()
            {
                return @"LENGTH";
            }

            public static String FixedLengthColumnLabel()
            {
                return @"FIXED LENGTH";
            }

            public static String UseFixedLengthColumnLabel()
            {
                return @"USE FIXED LENGTH";
            }

            public static String ScheduleColumnLabel()
            {
                return @"SCH";
            }

            public static String PressureClassLabel()
            {
                return @"PRESSURE RATING";
            }

            public static String CutbackAngleLabel()
            {
                return @"CUTBACK ANGLE";
            }

            public static String PathAngleColumnLabel()
            {
                return @"PATH ANGLE";
            }

            public static String CurveRadiusColumnLabel()
            {
                return @"R";
            }

            public static String WeightColumnLabel()
            {
                return @"WEIGHT";
            }

            public static String LinearWeightColumnLabel()
            {
                return @"LINEAR WEIGHT";
            }

            public static String StatusColumnLabel()
            {
                return @"STATUS";
            }

            public static String BoltSizeColumnLabel()
            {
                return @"BOLT SIZE";
            }

            public static String NumberInSetColumnLabel()
            {
                return @"QTY PER SET";
            }

            /// <summary>
            /// Stores the row under the key, replacing any row already there.
            /// </summary>
            public void AddRow(string key, DwgView.BOMRow row)
            {
                m_UnsortedRows[key] = row;
            }

            /// <summary>
            /// Returns null when no row has that key, which tells the caller to create and add one.
            /// </summary>
            public DwgView.BOMRow FindRow(string key)
            {
                DwgView.BOMRow foundRow = null;
                bool bFound = m_UnsortedRows.TryGetValue(key, out foundRow);
                return bFound ? foundRow : null;
            }

            /// <summary>
            /// Copies the rows out of the dictionary, sorts them with CompareRows, and numbers them
            /// from m_StartId + 1; with m_StartId 10 and three rows the ids are 11, 12 and 13 and
            /// 13 is returned, so the next table can continue from there. An empty table gives an
            /// empty array and returns m_StartId unchanged.
            /// </summary>
            public int SortAndAssignIDs()
            {
                // convert row list to array
                m_Rows = new DwgView.BOMRow[m_UnsortedRows.Values.Count];
                int i = 0;

                // Dictionary order is not defined, so only the sort below fixes the final order.
                foreach (DwgView.BOMRow row in m_UnsortedRows.Values)
                {
                    m_Rows[i++] = row;
                }

                // sort the array
                CompareRows cmpRows = new CompareRows();
                // The comparer reads the sort columns, directions and number flags from the table,
                // so it must be set before sorting.
                cmpRows.m_Table = this;
                Array.Sort(m_Rows, cmpRows);

                // assign IDs
                foreach (DwgView.BOMRow row in m_Rows)
                {
                    // Pre-increment, so the first row gets m_StartId + 1 and the field ends at the
                    // last id given.
                    row.m_Id = ++m_StartId;
                }

                return m_StartId;
            }
        }

        public partial class CompareRows : System.Collections.IComparer
        {
            /// <summary>
            /// Table whose sort settings the comparer uses; must be set before it is handed to
            /// Array.Sort.
            /// </summary>
            public BOMTable m_Table;
        };

        /// <summary>
        /// Options that steer how BOM rows are built and grouped; the constructor sets every field
        /// to a known default.
        /// </summary>
        public class BOMSettings
        {
            public bool           m_bDisplaySupport;
            public bool           m_bCutbackSeparate;
            public bool           m_bCutbackSufix;
            public string         m_CutbackString;
            public bool           m_bDescriptionFamily;
            public bool           m_bPipesSeparate;
            public bool           m_bPartsSeparate;
            /// <summary>
            /// Grouping and sorting lists start null, not empty, so readers must test for null.
            /// </summary>
            public List<string>   m_GroupBy;
            public List<string>   m_SortBy;
            public List<bool>     m_bSortAsc;
            public bool           m_bUseLDS;
            public string         m_LDSFileName;
            public LongDescriptionStyle
                                  m_LDS;
            public bool           m_bShowFLPLength;
            public bool           m_bCutFLPSeparate;
            public bool           m_bCutFLPSufix;
            public string         m_CutFLPString;
            public bool           m_bDisplayExisting;
            /// <summary>
            /// -1 means the table has no status column.
            /// </summary>
            public int            m_StatusColumnIndex;
            public Autodesk.ZenlaTro.PartsRepository.PartsRepository
                                  m_Repository;

            public BOMSettings()
            {
                m_bDisplaySupport = true;
                m_bCutbackSeparate = false;
                m_bCutbackSufix = true;
                m_CutbackString = String.Empty;
                m_bDescriptionFamily = false;
                m_bPipesSeparate = false;
                m_bPartsSeparate = false;
                m_GroupBy = null;
                m_SortBy = null;
                m_bSortAsc = null;
                m_bUseLDS = false;
                m_LDSFileName = String.Empty;
                m_LDS = null;
                m_bShowFLPLength = false;
                m_bCutFLPSeparate = false;
                m_bCutFLPSufix = true;
                m_CutFLPString = String.Empty;
                m_bDisplayExisting = false;
                m_StatusColumnIndex = -1;
                m_Repository = null;
            }
        }

        /// <summary>
        /// Reopens a view on an existing viewport: reads the map Xrecord, or creates an empty one
        /// when none exists, then loads offset and rotation, all in one transaction. With a null
        /// sheet, null viewport id or empty name it does not throw; the view is left with an empty
        /// map, a null name and no layer manager.
        /// </summary>
        public DwgView(
            DwgSheet dwgSheet,
            string dwgViewName,
            ObjectId viewportId)
        {
            m_dwgMap = new DwgMap();
            m_viewportId = viewportId;
            m_dwgSheet = dwgSheet;

            if (null != dwgSheet &&
                !viewportId.IsNull &&
                !String.IsNullOrEmpty(dwgViewName))
            {
                // String.Clone returns the same instance, so this is a plain reference copy.
                m_viewName = dwgViewName.Clone() as string;

                // Starts null and is filled through the ref parameter of the Xrecord lookup; the
                // commit below expects it set, and the finally block disposes it.
                Transaction transaction = null;

                try
                {
                    Xrecord dwgMapXrecord = GetDwgMapXrecord(OpenMode.ForRead, ref transaction);
                    ResultBuffer rb = null;

                    // No stored map yet: create an empty Xrecord under this view's name so later
                    // saves have a record, and leave m_dwgMap empty.
                    if (null == dwgMapXrecord)
                    {
                        CreateXrecord(DwgMapXrecordName);
                    }
                    else
                    {
                        rb = dwgMapXrecord.Data;
                    }

                    if (null != rb)
                    {
                        m_dwgMap.FromResultBuffer(rb);
                        rb.Dispose();
                    }

                    if (null != dwgMapXrecord)
                    {
                        dwgMapXrecord.Dispose();
                    }

                    // Offset and rotation are read inside the same transaction before it is
                    // committed.
                    LoadCoordinateSystem(transaction);
                    transaction.Commit();

                    // Created last, once the map and the coordinate system are loaded.
                    m_dwgViewLayerMgr = new DwgViewLayerMgr(m_dwgSheet, this);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (null != transaction)
                    {
                        transaction.Dispose();
                    }
                }
            }

            // GC.KeepAlive(this) keeps this object reachable up to this point; the same call ends
            // most members below.
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Creates a view with a brand-new viewport and an empty map Xrecord, and throws
        /// ArgumentException for a null sheet or an empty name. No coordinate system is loaded, so
        /// Offset and Rotation stay zero until BeginUpdate sets them.
        /// </summary>
        public DwgView(
            DwgSheet dwgSheet,
            string dwgViewName)
        {
            m_dwgMap = new DwgMap();
            m_viewportId = ObjectId.Null;
            m_dwgSheet = dwgSheet;

            if (!String.IsNullOrEmpty(dwgViewName) && null != dwgSheet)
            {
                m_viewName = dwgViewName.Clone() as string;
                // The viewport is created before the Xrecord and the layer manager, which both
                // rely on this view being complete.
                ObjectId viewportId = CreateViewport();
                m_viewportId = viewportId;
                CreateXrecord(DwgMapXrecordName);
                m_dwgViewLayerMgr = new DwgViewLayerMgr(m_dwgSheet, this);
            }
            else
            {
                throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Must run before AddDwgRepresentation, StoreAnnotationInfo and ReApplyAnnotations,
        /// because it creates the update map, the annotation map, the orphan set and the starting
        /// extents those calls use. It then sets up the viewport in its own transaction on the
        /// sheet database.
        /// </summary>
        public virtual void BeginUpdate(
            IDwgSheet       sheet,
            ref IDwgView.Setup setup,
            Vector3d        offset,
            double          rotation)
        {
            // create update map
            m_updateDwgMap = new DwgMap();

            m_logAnnosMap = new Dictionary<int, List<DwgAnnoInfo>>();
            m_orphanAnnos = new HashSet<ObjectId>();

            // Origin-to-origin extents mark "empty"; AccumulateExtents replaces this box with the
            // first real extents instead of uniting with it, so the origin does not get pulled
            // into the drawing's bounds.
            Point3d minPt = Point3d.Origin;
            Point3d maxPt = Point3d.Origin;

            m_dwgExtents = new Extents3d(minPt, maxPt);
            Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction();

            try
            {
                // Stored before SetUpViewport runs, so anything it calls that reads Offset or Rotation
                // sees the values for this update.
                m_Offset    = offset;
                m_Rotation  = rotation;
                SetUpViewport(transaction, ref setup);

                // scale for drawing viewport
                m_viewScale = setup.m_scale;

                transaction.Commit();
            }
            finally
            {
                transaction.Dispose();
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Grows the view extents with the shape and records the model id against the shape's id in
        /// the update map, not in the stored m_dwgMap.
        /// </summary>
        public virtual void AddDwgRepresentation(
            ref MdObjectId       mdObjectId,
            BlockReference   dwgRep)
        {
            // set 3d dwg rep's extents into the view
            AccumulateExtents(dwgRep);

            // add dwg rep and mod id to mod-id : dwg-rep-id dictionary
            if (null != dwgRep)
            {
                m_updateDwgMap.Set(ref mdObjectId, dwgRep.ObjectId);
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Wraps each insulation solid for the model object in a PipeInsulationSymbol3d; returns
        /// null, not an empty list, when GetPipeInsulations gives null.
        /// </summary>
        public virtual List<ISymbol3dDef> GetSymbol3dDefs(ref MdObjectId mdObjectId)
        {
            List<ISymbol3dDef> retVal = null;

            List<Solid3d> dwgGloabalObjects = GetPipeInsulations(mdObjectId);

            if (null != dwgGloabalObjects)
            {
                retVal = new List<ISymbol3dDef>();

                foreach (Solid3d globalObj in dwgGloabalObjects)
                {
                    //create insulation symbol as an object
                    retVal.Add(new PipeInsulationSymbol3d(globalObj));
                }
            }

            System.GC.KeepAlive(this);

            return retVal;
        }

        /// <summary>
        /// Looks up the stored map, so during an update it answers from the previous content, not
        /// from m_updateDwgMap.
        /// </summary>
        public virtual MdObjectId GetModelEntity(ObjectId dwgRepId)
        {
            MdObjectId retVal = m_dwgMap.LookUp(dwgRepId);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual ObjectId GetDwgRepresentation(ref MdObjectId modelEntityId)
        {
            ObjectId retVal = m_dwgMap.LookUp(ref modelEntityId);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual Matrix3d DCSToWCS
        {
            get
            {
                return m_DCSToWCS;
            }
        }

        public virtual Matrix3d WCSToDCS
        {
            get
            {
                return m_WCSToDCS;
            }
        }

        /// <summary>
        /// Reads the hidden line mode from this view's Xrecord, which must hold exactly one value
        /// with group code 90, the DXF code for a 32-bit integer. Returns -1 when the record is
        /// missing or holds anything else, for example two values or a string. The transaction is
        /// committed only when the record was found; otherwise it is just disposed, which loses
        /// nothing since it was only read.
        /// </summary>
        public virtual int HiddenLineMode
        {
            get
            {
                int retVal = -1;
                Transaction transaction = null;

                try
                {
                    Xrecord hiddenLineModeXrecord = GetViewHiddenLineModeXrecord(OpenMode.ForRead, ref transaction);

                    if (null != hiddenLineModeXrecord)
                    {

                        ResultBuffer rb = hiddenLineModeXrecord.Data;

                        if (null != rb)
                        {
                            TypedValue[] tvs = rb.AsArray();

                            if (1 == tvs.Length && 90 == tvs[0].TypeCode)
                            {
                                retVal = Convert.ToInt32(tvs[0].Value);
                            }

                            rb.Dispose();
                        }

                        hiddenLineModeXrecord.Dispose();

                        transaction.Commit();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (null != transaction)
                    {
                        transaction.Dispose();
                    }
                }

                System.GC.KeepAlive(this);

                return retVal;
            }
        }

        // This is for the layer mgr to update layers with default entries
        public virtual void UpdateLayers(
            Transaction transaction)
        {
            try
            {
                Viewport viewport = transaction.GetObject(m_viewportId, OpenMode.ForWrite) as Viewport;
                FreezeLayersInViewport(transaction, viewport);

                if (null != viewport)
                {
                    viewport.Dispose();
                }
            }
            catch
            {
            }

            System.GC.KeepAlive(this);
        }

        public virtual ObjectId GetModelLayerId(
            Entity modelEntity,
            bool bFastener,
            Database modelDb,
            bool bCopyLayerProps)
        {
            // These lookups all go through m_dwgViewLayerMgr, which only exists when a constructor
            // received a sheet, a viewport and a name.
            ObjectId retVal =
                m_dwgViewLayerMgr.GetLayerForDwgRep(
                modelEntity,
                bFastener,
                modelDb,
                bCopyLayerProps);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual ObjectId FindCloneLinetype(
            ObjectId linetypeId,
            string linetypeName)
        {
            ObjectId retVal =
                m_dwgViewLayerMgr.FindCloneLinetype(
                    linetypeId,
                    linetypeName);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual ObjectId FindCloneMaterial(
            ObjectId materialId,
            string materialName)
        {
            ObjectId retVal =
                m_dwgViewLayerMgr.FindCloneMaterial(
                    materialId,
                    materialName);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual ObjectId FindClonePlotstyle(
            ObjectId plotStyleId,
            string plotStyleName)
        {
            ObjectId retVal =
                m_dwgViewLayerMgr.FindClonePlotstyle(
                    plotStyleId,
                    plotStyleName);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual ObjectId GetCreateNamedLayer(
            string baseLayerName,
            Autodesk.AutoCAD.Colors.Color color,
            string lineTypeName)
        {
            ObjectId retVal =
                m_dwgViewLayerMgr.GetCreateNamedLayer(
                    baseLayerName,
                    color,
                    lineTypeName);

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual string Name
        {
            get
            {
                // Returns the same string instance, or null when the view was built without a
                // name.
                string retVal =
                    (null == m_viewName) ?
                        null : (string)m_viewName.Clone();

                System.GC.KeepAlive(this);

                return retVal;
            }
        }

        public virtual ObjectId ViewportId
        {
            get
            {
                return m_viewportId;
            }
        }

        public virtual List<ObjectId> DwgRepresentations
        {
            get
            {
                // Taken from the stored map, so it lists the shapes of the last saved state.
                List<ObjectId> retVal = m_dwgMap.DwgRepresentations;
                System.GC.KeepAlive(this);
                return retVal;
            }
        }

        public virtual bool HasPipeGaps()
        {
            Dictionary<MdObjectId, StringCollection> pipeGaps = m_PipeGapNamesMap;
            // False both when no gap map exists and when it is empty.
            bool retVal = null != pipeGaps && pipeGaps.Count > 0;
            System.GC.KeepAlive(this);
            return retVal;
        }

        public virtual bool PipeHasGaps(MdObjectId pipeId)
        {
            Dictionary<MdObjectId, StringCollection> pipeGaps = m_PipeGapNamesMap;

            if (null == pipeGaps)
                return false;

            StringCollection gapNames = null;
            // True whenever the pipe has an entry, even if its name list is empty or null.
            bool retVal = pipeGaps.TryGetValue(pipeId, out gapNames);
            System.GC.KeepAlive(this);
            return retVal;
        }

        /// <summary>
        /// Empties the three gap maps and sets them to null so HasPipeGaps turns false; every gap
        /// solid is disposed first, because Solid3d holds native resources that dropping the
        /// reference would not release.
        /// </summary>
        public virtual void ClearPipeGaps()
        {
            // it's ok here to clear the maps
            Dictionary<MdObjectId, StringCollection> pipeGapNamesMap = m_PipeGapNamesMap;

            if (null != pipeGapNamesMap)
            {
                pipeGapNamesMap.Clear();

                m_PipeGapNamesMap = null;
            }

            Dictionary<string, ObjectId> pipeGapIdsMap = m_PipeGapIdsMap;

            if (null != pipeGapIdsMap)
            {
                pipeGapIdsMap.Clear();

                m_PipeGapIdsMap = null;
            }

            Dictionary<MdObjectId, List<Solid3d>> pipeGapGeometry = m_PipeGapGeometry;

            if (null != pipeGapGeometry)
            {
                foreach (KeyValuePair<MdObjectId, List<Solid3d>> entry in pipeGapGeometry)
                {
                    List<Solid3d> solids = entry.Value;

                    if (null != solids)
                    {
                        foreach (Solid3d solid in solids)
                        {
                            solid.Dispose();
                        }

                        solids.Clear();
                    }
                }

                m_PipeGapGeometry.Clear();

                m_PipeGapGeometry = null;
            }
        }

        public virtual bool HasPipeInsulations()
        {
            // False both when no insulation map exists and when it is empty.
            Dictionary<MdObjectId, StringCollection> pipeInsulations = m_PipeInsulationNamesMap;
            bool retVal = null != pipeInsulations && pipeInsulations.Count > 0;
            System.GC.KeepAlive(this);
            return retVal;
        }

        public virtual bool PipeHasInsulations(MdObjectId pipeId)
        {
            Dictionary<MdObjectId, StringCollection> pipeInsulations = m_PipeInsulationNamesMap;

            if (null == pipeInsulations)
                return false;

            StringCollection insNames = null;
            // True whenever the pipe has an entry, even if its name list is empty or null.
            bool retVal = pipeInsulations.TryGetValue(pipeId, out insNames);
            System.GC.KeepAlive(this);
            return retVal;
        }

        /// <summary>
        /// Mirror of ClearPipeGaps for insulation: disposes every insulation solid, then empties
        /// and nulls all three maps so HasPipeInsulations turns false.
        /// </summary>
        public virtual void ClearPipeInsulations()
        {
            // it's ok here to clear the maps
            Dictionary<MdObjectId, StringCollection> pipeInsulationNamesMap = m_PipeInsulationNamesMap;

            if (null != pipeInsulationNamesMap)
            {
                pipeInsulationNamesMap.Clear();

                m_PipeInsulationNamesMap = null;
            }

            Dictionary<string, ObjectId> pipeInsulationIdsMap = m_PipeInsulationIdsMap;

            if (null != pipeInsulationIdsMap)
            {
                pipeInsulationIdsMap.Clear();

                m_PipeInsulationIdsMap = null;
            }

            Dictionary<MdObjectId, List<Solid3d>> pipeInsulationGeometry = m_PipeInsulationGeometry;

            if (null != pipeInsulationGeometry)
            {
                foreach (KeyValuePair<MdObjectId, List<Solid3d>> entry in pipeInsulationGeometry)
                {
                    List<Solid3d> solids = entry.Value;

                    if (null != solids)
                    {
                        foreach (Solid3d solid in solids)
                        {
                            solid.Dispose();
                        }

                        solids.Clear();
                    }
                }

                m_PipeInsulationGeometry.Clear();

                m_PipeInsulationGeometry = null;
            }
        }

        public virtual bool HasBOMTable
        {
            get
            {
                // True only when BOMTableIds gives a non-null list with at least one id.
                List<ObjectId> bomTableIds = BOMTableIds;
                bool retVal = null != bomTableIds && 0 < bomTableIds.Count;
                System.GC.KeepAlive(this);
                return retVal;
            }
        }

        /// <summary>
        /// Highest numeric BOM row id in any table of the view; ids that are not integers are
        /// skipped. For table A with "3" and "7" and table B with "5" and "x" it returns 7, and 0
        /// when there are no ids.
        /// </summary>
        public virtual int BOMLastUsedId
        {
            get
            {
                int retVal = 0;

                LoadBOMIDs();

                // ACHTUNG - this only works because BOM row id's are
                // per table - they are not global in a view.
                // If this assumption changes then the logic here has
                // to change as well.
                foreach (Dictionary<MdObjectId, StringCollection> tableMap in m_BomIDs.Values)
                {
                    foreach (StringCollection ids in tableMap.Values)
                    {
                        if (null != ids)
                        {
                            foreach (string id in ids)
                            {
                                int intId;

                                if (int.TryParse(id, out intId))
                                {
                                    retVal = (intId > retVal) ? intId : retVal;
                                }
                            }
                        }
                    }
                }

                System.GC.KeepAlive(this);

                return retVal;
            }
        }

        public virtual int GetBOMTableType(ObjectId bomTableId)
        {
            // A table with no readable config counts as type 0, the same as a real table of type
            // 0.
            BOMTableConfig tableCfg = GetTableType(bomTableId);
            return null == tableCfg ? 0 : (int)tableCfg.m_Type;
        }

        /// <summary>
        /// Stops at the first table whose type matches; false when there are no tables.
        /// </summary>
        public virtual bool HasBOMTableType(int bomType)
        {
            List<ObjectId> bomTableIds = BOMTableIds;

            if (null != bomTableIds)
            {
                foreach (ObjectId bomTablesId in bomTableIds)
                {
                    if (GetBOMTableType(bomTablesId) == bomType)
                    {
                        System.GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same filter as GetBOMTableIds(int) but reads each table config through the caller's
        /// transaction; returns null, not an empty list, when nothing matches.
        /// </summary>
        public List<ObjectId> GetBOMTableIds(Transaction transaction, int bomType)
        {
            List<ObjectId> retVal = null;

            List<ObjectId> allTableIds = GetBOMTableIds(transaction);

            if (null != allTableIds)
            {
                foreach (ObjectId tableId in allTableIds)
                {
                    BOMTableConfig tableCfg = GetTableType(transaction, tableId);
                    int tableType = null == tableCfg ? 0 : (int)tableCfg.m_Type;

                    if (tableType == bomType)
                    {
                        if (null == retVal)
                        {
                            retVal = new List<ObjectId>();
                        }

                        retVal.Add(tableId);
                    }
                }
            }

            System.GC.KeepAlive(this);

            return retVal;
        }

        /// <summary>
        /// Returns null, not an empty list, when no table has the requested type.
        /// </summary>
        public virtual List<ObjectId> GetBOMTableIds(int bomType)
        {
            List<ObjectId> retVal = null;

            List<ObjectId> allTableIds = BOMTableIds;

            if (null != allTableIds)
            {
                foreach (ObjectId tableId in allTableIds)
                {
                    if (GetBOMTableType(tableId) == bomType)
                    {
                        if (null == retVal)
                        {
                            retVal = new List<ObjectId>();
                        }

                        retVal.Add(tableId);
                    }
                }
            }

            System.GC.KeepAlive(this);

            return retVal;
        }

        /// <summary>
        /// Updates each distinct table type once, even when several tables share it, and threads
        /// one id counter, starting at 0, through the calls by reference so each call can advance
        /// it. HashSet order is not defined, so the order in which types are processed is not
        /// fixed. Returns true whenever the view has at least one table.
        /// </summary>
        public virtual bool UpdateBOM()
        {
            List<ObjectId> allTableIds = BOMTableIds;

            if (null != allTableIds && 0 < allTableIds.Count)
            {
                // update each table which is one of the valid table types
                HashSet<int> updatedTablesTypes = new HashSet<int>();

                foreach (ObjectId tableId in allTableIds)
                {
                    int tableType = GetBOMTableType(tableId);

                    // Negative types are left out of the update.
                    if (0 <= tableType)
                    {
                        updatedTablesTypes.Add(tableType);
                    }
                }

                int id = 0;

                foreach (int tableType in updatedTablesTypes)
                {
                    UpdateBOM(tableType, ref id);
                }

                return true;
            }

            System.GC.KeepAlive(this);

            return false;
        }

        /// <summary>
        /// Draws an empty BOM table template of the given type into a block table record, inside
        /// the rectangle given by the extents. Returns null when cfg is not an IsoConfigDefinition
        /// or no template for that type can be read from it.
        /// </summary>
        public static List<ObjectId> CreateBOMTemplate(
            ObjectId btrId,
            Extents3d extents,
            int type,
            object cfg)
        {
            List<ObjectId> retVal = null;

            IsoConfigDefinition settings = cfg as IsoConfigDefinition;

            if (null == settings)
                return null;

            Controller controller = new Autodesk.ZenlaTro.Iso.DefaultController();

            // The controller takes the caller's settings object itself, so the next line also sets
            // AllInModelSpace to false in the caller's copy.
            controller.Config.Settings = settings;
            controller.Config.Settings.Output.AllInModelSpace = false;

            TableGenerator generator = new TableGenerator(controller);

            generator.Init();
            generator.TableTemplate = true;
            generator.ContentColor  = null;

            // Boundary rectangle for the template, listed counterclockwise from the lower-left
            // corner; extents (0,0)-(200,100) give (0,0), (200,0), (200,100), (0,100). It is never
            // added to the database and is disposed once the template is built.
            Polyline poly = new Polyline(4);
            poly.Elevation = 0.0;
            poly.Normal = new Vector3d(0.0, 0.0, 1.0);

            Point2d pt0, pt1, pt2, pt3;

            pt0 = new Point2d(extents.MinPoint.X, extents.MinPoint.Y);
            poly.AddVertexAt(0, pt0, 0.0, 0.0, 0.0);

            pt1 = new Point2d(extents.MaxPoint.X, extents.MinPoint.Y);
            poly.AddVertexAt(1, pt1, 0.0, 0.0, 0.0);

            pt2 = new Point2d(extents.MaxPoint.X, extents.MaxPoint.Y);
            poly.AddVertexAt(2, pt2, 0.0, 0.0, 0.0);

            pt3 = new Point2d(extents.MinPoint.X, extents.MaxPoint.Y);
            poly.AddVertexAt(3, pt3, 0.0, 0.0, 0.0);
            poly.Closed = true;

            Database modelDb = btrId.Database;

            Autodesk.ZenlaTro.Iso.Data.Table tableView = generator.ReadTableTemplateFromConfig(
                modelDb,
                settings, (TableType)type,
                poly);

            if (null != tableView)
            {
                // An application name must be registered in the database before entities can carry
                // xdata under it, so it is ensured before generation.
                PnPDwg2dUtil.EnsureRegApp(modelDb, TableEntityFactory.TableTemplateRegAppName);

                // Filled by the generator through the ref parameter; the result is not read
                // afterwards.
                double tableBordersWidth = 0.0;

                retVal = (List<ObjectId>)generator.GenerateTableTemplateInBTR(
                    btrId,
                    tableView,
                    (TableType)type,
                    ref tableBordersWidth);
            }

            poly.Dispose();

            return retVal;
        }

        public static Autodesk.AutoCAD.Colors.Color DefaultBOMColor()
        {
            return null; // BYLAYER
        }

        public static String DefaultBOMLayer()
        {
            // Layer "0" exists in every drawing, so this default always resolves.
            return @"0";
        }

        /// <summary>
        /// Finds the BOM row ids for a model object, searching the tables in dictionary order and
        /// stopping at the first table that lists it; a negative bomType accepts any table type. On
        /// a miss it returns null and bomTableId is ObjectId.Null.
        /// </summary>
        public virtual StringCollection FindBOMIDs(
            MdObjectId modelEntId,
            int bomType,
            ref ObjectId bomTableId)
        {
            StringCollection retVal = null;
            bomTableId = ObjectId.Null;

            LoadBOMIDs();

            string fixedUID = modelEntId.DwgGUID;
            Matrix3d trans = Matrix3d.Identity;
            string partType = modelEntId.PrjPartType;
            PpObjectId ppsId = modelEntId.PrjObjectId;

            // The key is rebuilt with an identity transform, so any instance with the same DWG
            // GUID, part type and project id matches the stored entry whatever its own transform.
            MdObjectId fixedEntId = new MdObjectId(ppsId, partType, trans, fixedUID);

            foreach (KeyValuePair<ObjectId, Dictionary<MdObjectId, StringCollection>> entry in m_BomIDs)
            {
                if (bomType >= 0 && bomType != GetBOMTableType(entry.Key))
                    continue;

                retVal = null;
                bool bFound = entry.Value.TryGetValue(fixedEntId, out retVal);

                if (bFound)
                {
                    bomTableId = entry.Key;
                    System.GC.KeepAlive(this);
                    return retVal;
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the model objects whose row ids include bomId in the given table: null when the
        /// table is unknown, an empty list when nothing matches. The comparison is exact text, so
        /// "7" does not match "07".
        /// </summary>
        public virtual List<MdObjectId> FindBOMEntities(
            string bomId,
            ObjectId bomTableId)
        {
            LoadBOMIDs();

            Dictionary<MdObjectId, StringCollection> entMap = null;

            if (!m_BomIDs.TryGetValue(bomTableId, out entMap))
            {
                System.GC.KeepAlive(this);
                return null;
            }

            List<MdObjectId> retVal = new List<MdObjectId>();

            foreach (KeyValuePair<MdObjectId, StringCollection> entry in entMap)
            {
                if (null != entry.Value)
                {
                    foreach (string id in entry.Value)
                    {
                        if (String.Compare(id, bomId) == 0)
                        {
                            MdObjectId entId = entry.Key;
                            retVal.Add(entId);
                            // One matching id is enough; the break keeps each object in the list
                            // only once.
                            break;
                        }
                    }
                }
            }

            System.GC.KeepAlive(this);

            return retVal;
        }

        public virtual StringCollection FrozenLayers
        {
            get
            {
                // Calls LoadLayerStates on every read, then returns the field itself, so changes
                // to the returned collection change this view's list.
                LoadLayerStates();
                return m_FrozenLayers;
            }

            // Stores the collection as given, without copying, and marks the layer state as
            // supplied.
            set
            {
                m_bLayersRead = true;
                m_FrozenLayers = value;
            }
        }

        public virtual StringCollection OffLayers
        {
            get
            {
                LoadLayerStates();
                return m_OffLayers;
            }

            set
            {
                m_bLayersRead = true;
                m_OffLayers = value;
            }
        }

        public virtual Vector3d Offset
        {
            get
            {
                return m_Offset;
            }
        }

        public virtual double Rotation
        {
            get
            {
                return m_Rotation;
            }
        }

        protected string DwgMapXrecordName
        {
            get
            {
                string dwgMapSuffix =
                    DwgView.m_dwgMapXrecordSuffix;

                // For a view named "Front" this gives "DwgViewXrecord_Front_DwgMap".
                string retVal =
                    DwgView.m_viewXrecordPrefix + m_viewName +
                    dwgMapSuffix;

                System.GC.KeepAlive(this);

                return retVal;
            }
        }

        protected string ViewXrecordHiddenLineModeName
        {
            get
            {
                string hiddenLineModeSuffix =
                    DwgView.m_strViewXrecordHiddenLineModeNameSuffix;

                // For a view named "Front" this gives "DwgViewXrecord_Front_HiddenLineMode".
                string retVal =
                    DwgView.m_viewXrecordPrefix + m_viewName +
                    hiddenLineModeSuffix;

                System.GC.KeepAlive(this);

                return retVal;
            }
        }

        /// <summary>
        /// Adds an empty Xrecord under the given name to the sheet's named objects dictionary in a
        /// transaction of its own; SetAt replaces any entry already stored under that name.
        /// </summary>
        protected void CreateXrecord(
            string xRecordName)
        {
            Database modelDb = m_dwgSheet.DwgDatabase;
            ObjectId nmedObjDictId = modelDb.NamedObjectsDictionaryId;

            using (Transaction transaction = modelDb.TransactionManager.StartTransaction())
            {
                using (DBDictionary nmedObjDictObj = transaction.GetObject(nmedObjDictId, OpenMode.ForWrite) as DBDictionary)
                {
                    using (Xrecord xrecord = new Xrecord())
                    {
                        // The Xrecord gets its owner first, and only then is it registered with
                        // the transaction as a new object.
                        nmedObjDictObj.SetAt(xRecordName, xrecord);
                        transaction.AddNewlyCreatedDBObject(xrecord, true);
                    }
                }

                transaction.Commit();
            }

            System.GC.KeepAlive(this);
        }

        protected Xrecord GetDwgMapXrecord(OpenMode openMode, ref Transaction transaction)
        {
            string mapXrecordName = DwgMapXrecordName;
            // The database lookup receives the transaction by reference, so the caller must
            // dispose whatever transaction comes back.
            Xrecord xrecord = m_dwgSheet.DwgDatabase.GetXrecord(mapXrecordName, openMode, ref transaction);
            System.GC.KeepAlive(this);
            return xrecord;
        }

        protected Xrecord GetViewHiddenLineModeXrecord(OpenMode openMode, ref Transaction transaction)
        {
            string mapXrecordName = ViewXrecordHiddenLineModeName;
            Xrecord xrecord = m_dwgSheet.DwgDatabase.GetXrecord(mapXrecordName, openMode, ref transaction);
            System.GC.KeepAlive(this);
            return xrecord;
        }

        /// <summary>
        /// Fits the viewport to the drawing and then freezes unused layers in it; any exception is
        /// ignored so that one failed viewport does not stop the update.
        /// </summary>
        protected void UpdateViewport(
            Transaction transaction,
            ref IDwgView.Setup setup)
        {
            Viewport viewport = null;

            try
            {
                // it's possible the viewport is closed by some kind of operation
                viewport = transaction.GetObject(m_viewportId, OpenMode.ForWrite) as Viewport;
                
                FitToDrawing(viewport, ref setup);
                FreezeLayersInViewport(transaction, viewport);
            }
            catch (Exception)
            {
                // eat exception
            }
            finally
            {
                if (null != viewport)
                {
                    viewport.Dispose();
                }
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// DCS-to-WCS is built as: rotate by minus the twist angle about the view direction through
        /// the target, after moving by the target offset, after the plane-to-world frame of the
        /// view direction. For a top view (direction 0,0,1) with target (100,50,0) and no twist,
        /// the frame part is identity, so WCS point (110,60,0) maps to DCS (10,10,0).
        /// </summary>
        protected void SetWCSToDCS(Viewport viewport)
        {
            Point3d          viewCenter = viewport.ViewTarget;
            Vector3d         viewDirection = viewport.ViewDirection;
            Matrix3d         plane2World = Matrix3d.PlaneToWorld(viewDirection);
            Matrix3d         locAxes2Origin =
                Matrix3d.Displacement(viewCenter - Point3d.Origin);

            m_DCSToWCS =
                Matrix3d.Rotation(-viewport.TwistAngle, viewDirection, viewCenter) *
                locAxes2Origin * plane2World;
            m_WCSToDCS = m_DCSToWCS.Inverse();

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Measures an entity in display coordinates by moving it into the DCS, reading its extents
        /// and moving it back, so the entity is changed twice and must be open for write if it is
        /// in a database. Entities whose geometry is degenerate add nothing; any other AutoCAD
        /// error is rethrown.
        /// </summary>
        protected void AccumulateExtents(Entity dwg2dEntity)
        {
            dwg2dEntity.TransformBy(m_WCSToDCS);

            try
            {
                Extents3d ent3dExts = dwg2dEntity.GeometricExtents;
                Extents3d origExts =
                    new Extents3d(Point3d.Origin, Point3d.Origin);

                // First real extents replace the empty marker; later ones are united, so shapes
                // spanning x 0..10, y 0..5 and x 20..30, y 2..8 give x 0..30, y 0..8.
                if (m_dwgExtents.IsEqualTo(origExts))
                {
                    m_dwgExtents = ent3dExts;
                }
                else
                {
                    m_dwgExtents.AddExtents(ent3dExts);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                if ((int)ErrorStatus.DegenerateGeometry !=
                    (int)e.ErrorStatus)
                {
                    throw e;
                }
            }

            dwg2dEntity.TransformBy(m_DCSToWCS);

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Sets the view height so the accumulated extents fit the viewport's shape, centers the
        /// view on the cube center moved by Offset, and applies the view scale; does nothing unless
        /// m_bRunFitToDrawing is set.
        /// </summary>
        protected void FitToDrawing(
            Viewport viewport,
            ref IDwgView.Setup setup)
        {
            if (m_bRunFitToDrawing)
            {
                double zoomHeight;
                double zoomWidth;
                double x;
                double y;

                Extents3d ext = m_dwgExtents;
                zoomWidth =
                    ext.MaxPoint.X -
                    ext.MinPoint.X;

                zoomHeight =
                    ext.MaxPoint.Y -
                    ext.MinPoint.Y;

                //get the right zoom height
                double viewWidthToHeight =
                    viewport.Width /
                    viewport.Height;

                // A drawing wider than the viewport's shape is limited by width: viewport 200 by
                // 100 (ratio 2) and extents 400 by 100 give 400 > 200, so the height becomes 400 /
                // 2 = 200. Extents 100 by 100 stay height-limited at 100.
                if (zoomWidth > viewWidthToHeight * zoomHeight)
                {
                    zoomHeight =
                        zoomWidth /
                        viewWidthToHeight;
                }

                double padding = PnPDwg2dUtil.ViewportPadding();

                // The height is padded by the utility's padding factor, so a height of 200 with a
                // padding of 0.1 would give 220; empty extents with zero height leave the view
                // height unchanged.
                if (zoomHeight > 0.0)
                {
                    viewport.ViewHeight =
                        (padding + 1.0) * zoomHeight;
                }

                Vector3d viewOffset = this.Offset;
                // The center comes from the setup's cube center plus Offset, not from the middle
                // of the measured extents.
                Point3d cenPoint = setup.m_cubeCenterPoint + viewOffset;

                Matrix3d wcsToDCS = this.WCSToDCS;
                Point3d viewTargetDcsPt = cenPoint.TransformBy(wcsToDCS);

                // The two swaps cancel, so the view center ends up as the DCS X and Y of that
                // point.
                x = viewTargetDcsPt.Y;
                y = viewTargetDcsPt.X;

                Point2d viewCenter = new Point2d(y, x);

                viewport.ViewCenter = viewCenter;
                viewport.CustomScale = m_viewScale;
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Freezes in this viewport only, not globally, every layer of the sheet database that the
        /// layer manager does not list; with layers 0, A and B and only A listed, 0 and B are
        /// frozen here. The viewport call is skipped when nothing is left to freeze.
        /// </summary>
        protected void FreezeLayersInViewport(
            Transaction transaction,
            Viewport viewport)
        {
            // get all the layers currently on this view
            ObjectId layerTableId = m_dwgSheet.DwgDatabase.LayerTableId;
            LayerTable layerTable = transaction.GetObject(
                layerTableId, OpenMode.ForRead) as LayerTable;
            ObjectIdCollection scndLayerIds = m_dwgViewLayerMgr.LayerIds;
            List<ObjectId> layersToFreeze = new List<ObjectId>();

            foreach (ObjectId entry in layerTable)
            {
                if (!scndLayerIds.Contains(entry))
                {
                    layersToFreeze.Add(entry);
                }
            }

            layerTable.Dispose();

            if (layersToFreeze.Count > 0)
            {
                List<ObjectId>.Enumerator ite = layersToFreeze.GetEnumerator();
                viewport.FreezeLayersInViewport(ite);
            }

            System.GC.KeepAlive(this);
        }

        protected void DeletePreviousDwgRepresentations(
            Transaction transaction,
            List<ObjectId> prevDwgRepIds)
        {
            // Each id is handled on its own, and failures are ignored inside
            // DeleteDwgRepresentation, so one bad id does not stop the rest.
            foreach (ObjectId dwgRepId in prevDwgRepIds)
            {
                DeleteDwgRepresentation(transaction, dwgRepId);
            }
        }

        /// <summary>
        /// Erases a drawn shape. When it is a block reference, every id returned by
        /// GetBlockReferenceIds(true, false) on the paper-space record is erased first, each
        /// failure skipped; any error on the shape itself is ignored too, so an id that is already
        /// erased is passed over silently.
        /// </summary>
        protected void DeleteDwgRepresentation(
            Transaction transaction,
            ObjectId dwgRepId)
        {
            try
            {
                DBObject dbObj = transaction.GetObject(dwgRepId, OpenMode.ForWrite);
                BlockReference dwgBlkRef = dbObj as BlockReference;

                if (null != dwgBlkRef)
                {
                    // erase bom blocks in block
                    BlockTableRecord dwgBtr = m_dwgSheet.GetDwgBtr(IDwgSheet.BtrType.PaperSpace, transaction);

                    foreach (ObjectId entId in dwgBtr.GetBlockReferenceIds(true, false))
                    {
                        try
                        {
                            using (DBObject entObj = transaction.GetObject(entId, OpenMode.ForWrite))
                            {
                                entObj.Erase();
                            }
                        }
                        catch (Exception)
                        {
                            // eat exception
                        }
                    }

                    dwgBtr.Dispose();
                }

                dbObj.Erase();
                dbObj.Dispose();
            }
            catch (Exception)
            {
                // eat exception
            }

            System.GC.KeepAlive(this);
        }

        // property accessors
        protected double ViewScale
        {
            get
            {
                return m_viewScale;
            }
        }

        // interface functions
        public void RemoveViewDetails()
        {
            // Removes every trace of the view in one transaction: drawn shapes and their map, both
            // view Xrecords, the clip solid, match lines, pipe gaps, insulation, BOM, and finally
            // the viewport itself. RemoveMatchLines reads the viewport's extension dictionary, so
            // the viewport is erased only after that and the other removal calls. If any step
            // throws, the transaction is disposed without a commit, which undoes every step, the
            // map is kept, and the exception is swallowed.
            Database modelDb = m_dwgSheet.DwgDatabase;
            ObjectId nmedObjDictId = modelDb.NamedObjectsDictionaryId;
            Transaction transaction = modelDb.TransactionManager.StartTransaction();

            try
            {
                List<ObjectId> dwgRepIds = m_dwgMap.DwgRepresentations;
                DeletePreviousDwgRepresentations(transaction, dwgRepIds);

                using (DBDictionary nmedObjDictObj = transaction.GetObject(nmedObjDictId, OpenMode.ForWrite) as DBDictionary)
                {
                    if (nmedObjDictObj.Contains(DwgMapXrecordName))
                    {
                        ObjectId xrecId = nmedObjDictObj.Remove(DwgMapXrecordName);
                    }

                    if (nmedObjDictObj.Contains(ViewXrecordHiddenLineModeName))
                    {
                        ObjectId xrecId = nmedObjDictObj.Remove(ViewXrecordHiddenLineModeName);
                    }
                }

                RemoveClipSolid(transaction);
                RemoveMatchLines(transaction);
                RemovePipeGaps(transaction);
                RemovePipeInsulations(transaction);
                RemoveBOM(transaction);

                // The viewport is skipped when it is null or already erased.
                if (!m_viewportId.IsNull && !m_viewportId.IsEffectivelyErased)
                {
                    using (Viewport viewport = transaction.GetObject(m_viewportId, OpenMode.ForWrite) as Viewport)
                    {
                        if (null != viewport)
                        {
                            viewport.Erase();
                        }
                    }
                }

                transaction.Commit();
                m_dwgMap.Clear();

                // Unused layers are removed only after the commit, once the erasures are in the
                // database.
                m_dwgViewLayerMgr.RemoveUnusedLayers();
            }
            catch (Exception)
            {
                // eat exception
            }
            finally
            {
                transaction.Dispose();
            }

            System.GC.KeepAlive(this);
        }

        public void GetDwgRepIds(List<ObjectId> dwgRepIds)
        {
            // Appends to the caller's list without clearing it first.
            dwgRepIds.AddRange(m_dwgMap.DwgRepresentations);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Captures, before regeneration, the annotations attached to the old drawn shapes, grouped
        /// by piping row index, so ReApplyAnnotations can move them to the new shapes. Annotations
        /// on a shape with no model id or no piping row go to the orphan set to be erased later.
        /// Needs BeginUpdate first, which creates both stores; an error on one shape skips just
        /// that shape.
        /// </summary>
        public void StoreAnnotationInfo(DwgMap oldDwgMap)
        {
            if (null == oldDwgMap)
                return;

            ObjectIdCollection re = null;

            foreach ( ObjectId id in oldDwgMap.DwgRepresentations)
            {   
                try
                {
                    // Shapes already erased cannot carry annotations and are skipped.
                    if(id.IsEffectivelyErased)
                        continue;

                    // The collection is disposed at the end of each pass, so every shape gets a
                    // fresh one.
                    using ( re = new ObjectIdCollection() )
                    {

                        //get any annotation rwgs pointed at the view            
                        OrthoAnnotationUtils.GetAllAnnotationsOnTarget(re, id);

                        if(re.Count == 0)//if no annotations are pointed at it we are done
                            continue;

                        //if this view has no approved ie its shunned it is a orphan
                        MdObjectId mdId = oldDwgMap.LookUp(id);

                        if(mdId.IsNull)//under normal situations this should never happen. Just add to orphan list
                        {
                            AddToOrphanSet(re);
                            continue;
                        }

                        // Row index -1 means the model object has no piping row to match a new
                        // shape against, so its annotations become orphans.
                        int rowIndex = PnPDwg2dUtil.PipingRowId(mdId);

                        if(rowIndex == -1 )
                        {
                            AddToOrphanSet(re);
                            continue;
                        }

                        //now we can look at it as a list plus store it in the table to be re applied after event
                        if(m_logAnnosMap.ContainsKey(rowIndex))
                            continue;

                        List<DwgAnnoInfo> el = new List<DwgAnnoInfo>();


                        foreach( ObjectId oi in re )
                        {
                            DwgAnnoInfo info = new DwgAnnoInfo();
                            info.SetFromAnnotation(oi);
                            el.Add(info);

                        }

                        m_logAnnosMap.Add(rowIndex,el);
                    }
                }
                catch(Exception)
                {
                    continue;
                }
            }

            System.GC.KeepAlive(this);

        }

        /// <summary>
        /// Walks the shapes of the stored map, so m_dwgMap must already hold the new content, and
        /// reattaches every saved annotation to the new shape with the same piping row index,
        /// transformed by transMat. Annotations linked to a BOM line are only reattached; the
        /// others also get the current Offset and Rotation and are refreshed. Whatever no new shape
        /// claimed is erased at the end.
        /// </summary>
        public void ReApplyAnnotations(Matrix3d transMat)
        {
            //now re apply annotations to newly created records 

            foreach ( ObjectId id in m_dwgMap.DwgRepresentations)
            {
                MdObjectId mdId = m_dwgMap.LookUp(id);

                if( mdId.IsNull )                
                    continue;
                    
                int rowIndex = PnPDwg2dUtil.PipingRowId(mdId);

                if( rowIndex == -1 )
                    continue;

                if(!m_logAnnosMap.ContainsKey(rowIndex))// exists?
                    continue;

                foreach(DwgAnnoInfo info in m_logAnnosMap[rowIndex])
                {
                    try
                    {
                        info.ApplyToTarget(id,transMat);
                        ObjectId bomLineId = ObjectId.Null, tableId = ObjectId.Null;
                        int colIndex = 0, rowId = 0;

                        OrthoAnnotationUtils.GetBOMData(info.AnnotationId, ref bomLineId, ref tableId, ref colIndex, ref rowId);

                        // A non-null BOM line id marks a BOM annotation, which skips the
                        // coordinate refresh.
                        if(!bomLineId.IsNull)
                            continue;

                        OrthoAnnotation oa = new OrthoAnnotation(info.AnnotationId);
                        oa.CoordOffset = Offset;
                        oa.CoordRotation = Rotation;
                        oa.Refresh();

                    }
                    catch(Exception)
                    {
                        continue; // eat and continue
                    }
                }//foreach info

                // The key is removed even if some of its annotations failed, so it is not erased
                // as left over.
                m_logAnnosMap.Remove(rowIndex);//delete key
                    
            }//foreach id dwgRep

            EraseOrphanAnnotations();

        }//end reapply

        //orphans are already approved objids - just add them to list
        public  void AddToOrphanSet(ObjectIdCollection annos)
        {

            foreach ( ObjectId id in annos)
            {
                m_orphanAnnos.Add(id);
            }

            System.GC.KeepAlive(this);
        }


        //erase them at the end of the day
        public void EraseOrphanAnnotations()
        {       
                // Uses the caller's top transaction when one is open; otherwise it starts an
                // open-close transaction of its own, and only that one is committed here. Erases
                // every annotation still in the row-index map, then every orphan. Neither store is
                // cleared afterwards, so both keep their ids until the next BeginUpdate replaces
                // them.
                Transaction  trans;
                bool allowAdding;

                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = m_viewportId.Database.TransactionManager;

                trans = tm.TopTransaction;
                // allowAdding is true only when this method started the transaction and therefore
                // owns it.
                allowAdding = ( null == trans );

                if ( allowAdding )
                    trans = tm.StartOpenCloseTransaction();

                try
                {
                    DBObject dbObj;

                    //delete all the non dwg entity oriented ones first based on old rowindex
                    foreach( int rowindex in m_logAnnosMap.Keys )
                    {
                        foreach( DwgAnnoInfo info in m_logAnnosMap[rowindex] )
                        {
                            ObjectId id = info.AnnotationId;
                            dbObj = trans.GetObject(id,OpenMode.ForWrite);
                            if(null != dbObj)                    
                                dbObj.Erase();
                            
                        }            
                    }

                    ObjectId eraseId;
                    DBObject eraseObj;
                    //delete orphans
                    foreach (ObjectId id in m_orphanAnnos)
                    {
                        eraseId = id;
                        eraseObj = trans.GetObject(id,OpenMode.ForWrite);

                        if( null != eraseObj )
                            eraseObj.Erase();
                    }
                }
                finally
                {
                    // An outer transaction is left for its owner to commit or abort.
                    if ( allowAdding && null != trans )
                    {
                        trans.Commit();
                        trans.Dispose();
                    }
                }

            System.GC.KeepAlive(this);
        }


        public Matrix3d ViewportTransMat(Transaction transaction)
        {
            // Model-to-paper transform of this view's viewport, opened read-only in the caller's
            // transaction.
            Viewport viewport =  transaction.GetObject(m_viewportId,OpenMode.ForRead) as Viewport;
            Matrix3d mat = PnPDwg2dUtil.ModelToPaperXForm(viewport);
            System.GC.KeepAlive(this);
            return mat;
        }

        public Matrix3d CoordinatesTransMat()
        {
            // Translation times rotation, so a point is first rotated about Z at the origin and
            // then moved: with Offset (100,0,0) and Rotation 90 degrees, (1,0,0) becomes (0,1,0)
            // and then (100,1,0).
            Matrix3d translateCoords = Matrix3d.Displacement(this.Offset);
            Matrix3d rotateCoords = Matrix3d.Rotation(this.Rotation, Vector3d.ZAxis, Point3d.Origin);
            Matrix3d mat =  translateCoords.PostMultiplyBy(rotateCoords);
            System.GC.KeepAlive(this);
            return mat;
        }

        public Matrix3d InverseCoordinatesTransMat()
        {
            // Exact inverse of CoordinatesTransMat: move by minus Offset, then rotate by minus
            // Rotation, so (100,1,0) goes to (0,1,0) and back to (1,0,0).
            Matrix3d translateCoords = Matrix3d.Displacement(-this.Offset);
            Matrix3d rotateCoords = Matrix3d.Rotation(-this.Rotation, Vector3d.ZAxis, Point3d.Origin);
            Matrix3d mat = translateCoords.PreMultiplyBy(rotateCoords);
            System.GC.KeepAlive(this);
            return mat;
        }

        public void RemoveMatchLines(Transaction transaction)
        {
            //loop through and TEST each item in the dictionary to determine if it is a match line
            //it will use the next item in the final array to be erased

            // Removes the east match-line entry from the viewport's extension dictionary, then
            // numbered entries from 0 upward until the first missing number, so a gap in the
            // numbering ends the loop. A null viewport id or a viewport without an extension
            // dictionary leaves nothing to do, and any exception is ignored.
            try
            {
                //get the extended Data
                ObjectId vpId = ViewportId;

                if (vpId.IsNull)
                {
                    return;
                }

                // The third argument lets the viewport be opened even when it is erased.
                ObjectId vpExtId = transaction.GetObject(vpId, OpenMode.ForRead, true).ExtensionDictionary;

                if (vpExtId.IsNull)
                {
                    return;
                }

                DBDictionary dict = transaction.GetObject(vpExtId, OpenMode.ForWrite) as DBDictionary;
                RemoveMatchLinesWithName(transaction, dict, new string(MatchLineConstants.BlockEast_Name));

                int iTemp = 0;
                bool bOkay = true;
                string sItem;
                string sNum;

                while (bOkay)
                {
                    // Entry names are UniqueName followed by the text itoaML gives for the
                    // counter.
                    sNum = new string(PnPDwg2dUtil.itoaML(iTemp));

                    sItem = String.Format("{0}{1}",
                        new string(MatchLineConstants.UniqueName),
                        sNum);

                    bOkay = RemoveMatchLinesWithName(transaction, dict, sItem);
                    iTemp++;
                }
            }
            catch (Exception)
            {
            }
        }

        public bool RemoveMatchLinesWithName(Transaction transaction, DBDictionary dict, string sItemName)
        {

            // Removes the named entry from the open dictionary, erases the object whose id is the
            // first value of its Xrecord, then erases the Xrecord. Returns true whenever the name
            // was present, even if nothing was erased, which keeps the caller's numbered loop
            // going; false only when the name is absent. The dictionary must be open for write.

            if (dict.Contains(sItemName))
            {
                ObjectId innerObjId = dict.Remove(sItemName);

                if (!innerObjId.IsNull)
                {
                    Xrecord BlockRecord = transaction.GetObject(innerObjId,
                    OpenMode.ForWrite) as Xrecord;

                    ResultBuffer rb = BlockRecord.Data;

                    if (rb != null)
                    {
                        TypedValue[] tvs = rb.AsArray();

                        if (tvs.Length > 0)
                        {
                            // The first stored value is cast directly, so it must be an ObjectId.
                            ObjectId id = (ObjectId)tvs[0].Value;

                            if (!id.IsNull)
                            {
                                transaction.GetObject(id,
                                OpenMode.ForWrite).Erase();
                            }
                        }

                        rb.Dispose();
                    }
                    BlockRecord.Erase();
                }

                return true;
            }

            return false;
        }

        public void FetchMatchLineVertices(
             ref IDwgView.Setup setup,
             Viewport viewport,
             Solid3d clipSolid,
             Point3dCollection vertixCollModel,
             Point3dCollection vertixColl)
        {
            // Computes the outline of the view's clip region in model and in paper coordinates,
            // ordered so that each point follows the previous one along X or Y, and closed by
            // repeating the first point. The output collections are filled in place; a region
            // whose outline is not axis-aligned leaves both empty.
            Point3dCollection regionCollModel = new Point3dCollection();
            Point3dCollection regionColl = new Point3dCollection();

            Matrix3d modelToPaperMat =  PnPDwg2dUtil.ModelToPaperXForm(viewport);

            IDwgView.Setup dwg2dSetup = setup;
            Point3d cubeCentre = dwg2dSetup.m_cubeCenterPoint;

            //apply the offset now
            Vector3d offset = this.Offset;
            Vector3d moveVec = new Vector3d(offset.X,offset.Y,0.0);
            // Only the X and Y of Offset move the center; its Z part is never added here.
            cubeCentre += moveVec;

            // setup 4 corners of region in Model Space
            if (null == clipSolid)
            {
                //default to square region
                double dHeight = dwg2dSetup.m_cubeWidth;
                double dWidth = dwg2dSetup.m_cubeLength;
                double dHalfHeight = dHeight * 0.5;
                double dHalfWidth = dWidth * 0.5;
                Point3d clipPt1 = new Point3d(cubeCentre.X - dHalfWidth, cubeCentre.Y - dHalfHeight, 0.0);
                regionCollModel.Add(clipPt1);
                Point3d clipPt2 = new Point3d(cubeCentre.X + dHalfWidth, cubeCentre.Y - dHalfHeight, 0.0);
                regionCollModel.Add(clipPt2);
                Point3d clipPt3 = new Point3d(cubeCentre.X + dHalfWidth, cubeCentre.Y + dHalfHeight, 0.0);
                regionCollModel.Add(clipPt3);
                Point3d clipPt4 = new Point3d(cubeCentre.X - dHalfWidth, cubeCentre.Y + dHalfHeight, 0.0);
                regionCollModel.Add(clipPt4);
            }
            else
            {
                //create our cutting plane
                Vector3d zAxis = Vector3d.YAxis;
                Vector3d xAxis = Vector3d.XAxis;
                Plane clipPlane = new Plane(cubeCentre, xAxis, zAxis);

                //create section region of the model as a concatenation of lines
                Region modelClipRegion = clipSolid.GetSection(clipPlane);

                if (null != modelClipRegion)
                {
                    DBObjectCollection clipRegionCollection = new DBObjectCollection();
                    modelClipRegion.Explode(clipRegionCollection);

                    //fetch the region's vertices
                    if (clipRegionCollection.Count > 0)
                    {
                        for (int iClip = 0; iClip < clipRegionCollection.Count; ++iClip)
                        {
                            // Only line pieces of the section count; endpoints already collected
                            // are not added twice.
                            Line currLine = clipRegionCollection[iClip] as Line;

                            if (null != currLine)
                            {
                                Point3d pt = currLine.StartPoint;

                                if (!regionCollModel.Contains(pt))
                                {
                                    regionCollModel.Add(currLine.StartPoint);
                                }

                                pt = currLine.EndPoint;

                                if (!regionCollModel.Contains(pt))
                                {
                                    regionCollModel.Add(currLine.EndPoint);
                                }
                            }
                        }

                        clipRegionCollection.Clear();
                    }

                    modelClipRegion.Dispose();
                }

                // The clip solid is disposed here, so the caller must not use it after this call.
                clipSolid.Dispose();
            }

            if (regionCollModel.Count <= 0)
            {
                System.GC.KeepAlive(this);
                return;
            }

            //convert our coordinates from Model Space to Paper Space
            for (int iTemp = 0; iTemp < regionCollModel.Count; ++iTemp)
            {
                Point3d pt = regionCollModel[iTemp];
                Point3d pt1 = pt.TransformBy(modelToPaperMat);
                regionColl.Add(pt1);
            }

            //Reorder coordinates properly and add a start/end point to have 5 total from original 4
            if (regionCollModel.Count > 0)
            {
                // Greedy ordering: take the first point, then repeatedly the first remaining point
                // whose model-space difference from the last point taken is parallel to X or Y. If
                // no remaining point qualifies, both outputs are cleared and the loop ends.
                while (regionCollModel.Count > 0)
                {
                    if (vertixColl.Count == 0)
                    {
                        Point3d regionPt = regionColl[0];
                        vertixColl.Add(regionPt);
                        Point3d regionPtModel = regionCollModel[0];
                        vertixCollModel.Add(regionPtModel);
                        regionColl.RemoveAt(0);
                        regionCollModel.RemoveAt(0);
                    }
                    else
                    {
                        Point3d currentVertModel = vertixCollModel[vertixCollModel.Count - 1];

                        int i = 0;

                        for (i = 0; i < regionColl.Count; ++i)
                        {
                            Point3d regionPt = regionColl[i];
                            Point3d regionPtModel = regionCollModel[i];
                            double dY = currentVertModel.Y - regionPtModel.Y;
                            double dX = currentVertModel.X - regionPtModel.X;
                            Vector3d vector = new Vector3d(dX, dY, 0.0);
                            Vector3d xAxis = Vector3d.XAxis;

                            if (vector.IsParallelTo(xAxis))
                            {
                                break;
                            }
                            else
                            {
                                Vector3d yAxis = Vector3d.YAxis;

                                if (vector.IsParallelTo(yAxis))
                                {
                                    break;
                                }
                            }
                        }

                        if (i >= regionColl.Count)
                        {
                            vertixColl.Clear();
                            vertixCollModel.Clear();
                            break;
                        }

                        vertixColl.Add(regionColl[i]);
                        vertixCollModel.Add(regionCollModel[i]);
                        regionColl.RemoveAt(i);
                        regionCollModel.RemoveAt(i);
                    }
                }
            }

            if (vertixCollModel.Count > 0)
            {
                //add in the transformation here since we are in model space
                if ((null != clipSolid))
                {

                    // In the clip-solid case the section comes from the solid's own coordinates,
                    // since the plane only fixes the height, so the full Offset is added here and
                    // the paper points are recomputed from the moved model points. The rectangle
                    // case already has Offset in its center.
                    if ( Offset.X != 0.0 ||
                         Offset.Y != 0.0 ||
                         Offset.Z != 0.0 )
                    {

                        Matrix3d moveMat = Matrix3d.Displacement(Offset);

                        for (int iTemp = 0; iTemp < vertixCollModel.Count; ++iTemp)
                        {
                            Point3d regionPtModel = vertixCollModel[iTemp];
                            Point3d doMove = regionPtModel.TransformBy(moveMat);
                            vertixCollModel[iTemp] = doMove;
                            Point3d regionPt = doMove.TransformBy(modelToPaperMat);
                            vertixColl[iTemp] = regionPt;
                        }

                    }
                }

                //Add start-end point on to finish out the region
                Point3d vertixPt = vertixColl[0];
                // Repeating the first point closes the outline, turning a rectangle's 4 points
                // into 5.
                vertixColl.Add(vertixPt);
                Point3d vertixPtModel = vertixCollModel[0];
                vertixCollModel.Add(vertixPtModel);
            }

            System.GC.KeepAlive(this);
        }

        public ObjectId FetchLayerId(
            Transaction transaction,
            string LayerName)
        {
            // Returns the layer with this name from the viewport's database, creating it when
            // missing, switched on but frozen. The name must be a valid layer name, and the
            // transaction must be able to open the layer table for write.
            ObjectId layerID = ObjectId.Null;

            ObjectId vpId = ViewportId;
            Database db = vpId.Database;
            ObjectId layerTableId = db.LayerTableId;


            LayerTable layerTable = (LayerTable)transaction.GetObject(layerTableId, OpenMode.ForRead);

            if (layerTable.Has(LayerName))
            {
                layerID = layerTable[LayerName];
            }
            else
            {
                layerTable = (LayerTable)transaction.GetObject(layerTableId, OpenMode.ForWrite);
                LayerTableRecord newLayer = new LayerTableRecord();
                newLayer.Name = LayerName;
                newLayer.IsOff = false;
                newLayer.IsFrozen = true;

                layerID = layerTable.Add(newLayer);
                transaction.AddNewlyCreatedDBObject(newLayer, true);
            }

            System.GC.KeepAlive(this);

            return layerID;
        }

        public ObjectId FetchCurrentMatchLineBlock(
            Point3d ModelStartPoint,
            Point3d ModelEndPoint,
            Point3d StartPoint,
            Point3d EndPoint,
            ObjectId EastBlockId,
            ObjectId WestBlockId,
            ObjectId NorthBlockId,
            ObjectId SouthBlockId)
        {
            // Picks the match-line block from the direction of the model segment: along X gives
            // North when the start's Y is at least 0 and South otherwise; along Y gives East when
            // the start's X is at least 0 and West otherwise; any other direction gives
            // ObjectId.Null. The sign test is made against the world origin, so a segment from
            // (-5,2) to (5,2) gives North.
            double dY = ModelEndPoint.Y - ModelStartPoint.Y;
            double dX = ModelEndPoint.X - ModelStartPoint.X;
            Vector3d vector = new Vector3d(dX, dY, 0.0);
            Vector3d xAxis = Vector3d.XAxis;

            if (vector.IsParallelTo(xAxis))
            {
                if (ModelStartPoint.Y >= 0.0)
                {
                    System.GC.KeepAlive(this);
                    return NorthBlockId;
                }
                else
                {
                    return SouthBlockId;
                }
            }
            else
            {
                Vector3d yAxis = Vector3d.YAxis;

                if (vector.IsParallelTo(yAxis))
                {
                    if (ModelStartPoint.X >= 0.0)
                    {
                        System.GC.KeepAlive(this);
                        return EastBlockId;
                    }
                    else
                    {
                        return WestBlockId;
                    }
                }
            }

            ObjectId badValue = ObjectId.Null;

            System.GC.KeepAlive(this);

            return badValue;
        }

        public Matrix3d FetchMatchLineBlockTransformationMatrix(
            Point3d modelPoint1,
            Point3d modelPoint2,
            Point3d vertexPoint1,
            Point3d vertexPoint2,
            Point3d MinPoint,
            Point3d MaxPoint)
        {
            // Builds the matrix that places a match-line block along a paper-space segment: block
            // X runs along the segment, block Y is 90 degrees counterclockwise from it, and the
            // origin is set so the block, sized by MinPoint to MaxPoint, is centered on the
            // segment's middle. The case is chosen from the model direction, the axes from the
            // paper points; a model direction along no axis keeps the origin at the middle point.
            Vector3d zAxis = Vector3d.ZAxis;
            Vector3d xAxis = Vector3d.XAxis;
            Point3d startPoint;
            Vector3d vector = modelPoint2 - modelPoint1;

            //find overall middle point
            double x = (vertexPoint1.X + vertexPoint2.X) * 0.5;
            double y = (vertexPoint1.Y + vertexPoint2.Y) * 0.5;

            Point3d middlePoint = new Point3d(x, y, 0);

            startPoint = middlePoint;

            //delta vector
            Vector3d modelVector = vertexPoint2 - vertexPoint1;

            //x-axis on match line
            Vector3d xOnML = modelVector.GetNormal();

            //y-axis on match line
            Vector3d yOnML = zAxis.CrossProduct(xOnML);

            //Adjust origin corner - check if horizontal
            if (vector.IsCodirectionalTo(xAxis))
            {
                //the halfXML deltaX vector
                Vector3d halfXDelta = (0.5 * (MaxPoint.X - MinPoint.X)) * xOnML;

                //subtract it from the startPoint
                startPoint = middlePoint - halfXDelta;

                //now find max Y minus the min Y (after transformation)
                Vector3d yDelta = (MaxPoint.Y - MinPoint.Y) * yOnML;

                //subtract it from the point to account for y
                startPoint = startPoint - yDelta;
            }
            else
            {
                Vector3d pos_yAxis = Vector3d.YAxis;

                if (vector.IsCodirectionalTo(pos_yAxis))
                {
                    Vector3d yDelta = (MaxPoint.Y - MinPoint.Y) * yOnML;
                    //subtract it from the middle point
                    startPoint = middlePoint - yDelta;

                    //now subtract the halfXDelta
                    Vector3d halfXDelta = (0.5 * (MaxPoint.X - MinPoint.X)) * xOnML;

                    startPoint = startPoint - halfXDelta;
                }
                else
                {
                    Vector3d neg_xAxis = -Vector3d.XAxis;

                    // For -X both axes are flipped and the height is added instead of subtracted:
                    // paper points (10,0) to (0,0) with the same block give axes (1,0) and (0,1)
                    // and origin (3,1), so the block keeps reading left to right.
                    if (vector.IsCodirectionalTo(neg_xAxis))
                    {
                        xOnML = -xOnML;

                        yOnML = -yOnML;

                        Vector3d halfXDelta = (0.5 * (MaxPoint.X - MinPoint.X)) * xOnML;
                        // subtract it since we are in -x direction
                        startPoint = middlePoint - halfXDelta;

                        Vector3d yDelta = (MaxPoint.Y - MinPoint.Y) * yOnML;
                        //add it to the start point for the new 0,0
                        startPoint = startPoint + yDelta;
                    }
                    else
                    {
                        Vector3d neg_yAxis = -Vector3d.YAxis;

                        if (vector.IsCodirectionalTo(neg_yAxis))
                        {
                            xOnML = -xOnML;

                            yOnML = -yOnML;

                            //now find max Y minus the min Y (after transformation)
                            Vector3d yDelta = (MaxPoint.Y - MinPoint.Y) * yOnML;

                            //add it to the middle point
                            startPoint = middlePoint + yDelta;

                            //now subtract the halfXDelta
                            Vector3d halfXDelta = (0.5 * (MaxPoint.X - MinPoint.X)) *
                                                xOnML;

                            startPoint = startPoint - halfXDelta;
                        }
                    }
                }
            }

            // build the transformation matrix
            Point3d startPoint0_0_0 = Point3d.Origin;
            Vector3d xAxisModelNew = xAxis;
            Vector3d yAxisModelNew = Vector3d.YAxis;
            Vector3d zAxisModelNew = zAxis;
            Point3d originPaperNew = startPoint;
            Vector3d xAxisPaperNew = xOnML;
            Vector3d yAxisPaperNew = yOnML;

            // Maps the world frame at the origin onto the computed origin and match-line axes,
            // keeping Z.
            Matrix3d finalMat = Matrix3d.AlignCoordinateSystem(startPoint0_0_0,
            xAxisModelNew,
            yAxisModelNew,
            zAxisModelNew,
            originPaperNew,
            xAxisPaperNew,
            yAxisPaperNew,
                                     zAxis);

            System.GC.KeepAlive(this);

            return finalMat;
        }

        public ObjectId FindInExtDict(
            Transaction transaction,
            string name)
        {
            // Reads the Xrecord stored under the name in the viewport's extension dictionary and
            // returns its first value as an ObjectId. Returns the null id when there is no
            // dictionary, no entry, no data, or when the stored object is erased; the viewport
            // itself may be erased.
            ObjectId retVal = ObjectId.Null;

            ObjectId viewportId = ViewportId;
            DBDictionary extDict = OpenExtDictonary(transaction,viewportId,OpenMode.ForRead,false);
            System.GC.KeepAlive(this);

            if(null == extDict)
                return ObjectId.Null;

            // A default ObjectId is the null id, so a missing entry still returns null.
            retVal = new ObjectId();

            if (extDict.Contains(name))
            {
                ObjectId xrecId = extDict.GetAt(name);

                if (!xrecId.IsNull)
                {
                    Xrecord xrec = (Xrecord)transaction.GetObject(xrecId, OpenMode.ForRead);

                    using ( ResultBuffer rb = xrec.Data)
                    {
                        if (null != rb)
                        {
                            TypedValue[] vals = rb.AsArray();

                            if (vals.Length > 0)
                            {
                                retVal = (ObjectId)vals[0].Value;

                                if (retVal.IsErased)
                                {
                                    retVal = ObjectId.Null;
                                }
                            }
                        }
                    }
                }
            }

            System.GC.KeepAlive(this);

            return retVal;
        }

        public ObjectId RemoveFromExtDict(
            Transaction transaction,
            string name)
        {
            //find current value
            ObjectId extVal = FindInExtDict(transaction, name);

            //remove from dictionary
            ObjectId viewportId = ViewportId;
            DBDictionary extDict = OpenExtDictonary(transaction,viewportId,OpenMode.ForWrite,false);
            System.GC.KeepAlive(this);

            if(null == extDict)
                return ObjectId.Null;

            if (extDict.Contains(name))
            {
                ObjectId xrecId = extDict.Remove(name);
                
                if(!xrecId.IsNull)
                    transaction.GetObject(xrecId, OpenMode.ForWrite).Erase();
            }

            extDict.Dispose();

            System.GC.KeepAlive(this);

            return extVal;
        }

        /// <summary>
        /// With bCreate false the viewport may be opened even when erased, and a missing dictionary
        /// gives null. With bCreate true an erased viewport is not opened, and a missing dictionary
        /// is created after reopening the viewport for write. A null viewport id always gives null.
        /// </summary>
        public static DBDictionary OpenExtDictonary( Transaction transaction, ObjectId vportId,  OpenMode mode, bool bCreate)
        {
            if(vportId.IsNull)
                return null;

            DBObject dbObject = transaction.GetObject(vportId, OpenMode.ForRead, !bCreate);
            ObjectId extId = dbObject.ExtensionDictionary;

            if (extId.IsNull && bCreate)
            {        
                dbObject = transaction.GetObject(vportId, OpenMode.ForWrite);
                dbObject.CreateExtensionDictionary();
                extId = dbObject.ExtensionDictionary;
            }

            if (extId.IsNull)
                return null;

            return (DBDictionary)transaction.GetObject(extId, mode);
        }

        public DBDictionary OpenExtDictonary(Transaction transaction, OpenMode mode, bool bCreate)
        {
            ObjectId viewportId = ViewportId;
            DBDictionary extDict = OpenExtDictonary(transaction,viewportId,mode,bCreate);
            System.GC.KeepAlive(this);
            return extDict;
        }


        public void LoadCoordinateSystem(Transaction transaction)
        {
            //get current state for offset and rotation
            ObjectId    vportId = this.ViewportId;

            // Fills m_Offset and m_Rotation for this viewport through the static overload, within
            // the caller's transaction; the first constructor calls this before committing.
            LoadCoordinateSystem(
                transaction,
                vportId,
                ref m_Offset,
                ref m_Rotation);

            System.GC.KeepAlive(this);
        }
    }
}
