// Stand-in for the native functions that the P&ID object library (003) calls. A native pointer is
// a GCHandle to the managed stand-in object (RXObject.Create turns it back); AcDbObjectId holds the
// id value. The data-links manager is the open project's P&ID part's; a data-cache entry is a row
// of the table named by the object's style's class.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.Styles;

public static unsafe partial class PInvoke
{
    private static readonly Dictionary<object, IntPtr> s_handles = new Dictionary<object, IntPtr>();
    private static readonly Dictionary<string, IntPtr> s_names = new Dictionary<string, IntPtr>();

    /// <summary>The stand-in keeps nothing in a native string's storage, so there is nothing to free.</summary>
    public static void AcString_Deallocate(void* str) { }

    public static AcRxClass* getClass(AcDbObjectId* id)
    {
        RXClass rxClass = Id(id).ObjectClass;
        return rxClass == null ? null : (AcRxClass*)rxClass.UnmanagedObject;
    }

    public static AcRxClass* getAssetClass() => (AcRxClass*)RXObject.GetClass(typeof(PnIdAsset)).UnmanagedObject;

    public static AcRxClass* getLineSegmentClass() => (AcRxClass*)RXObject.GetClass(typeof(PnIdLineSegment)).UnmanagedObject;

    public static bool isKindOf(AcRxClass* rxClass, AcRxClass* kindOf)
    {
        return Target(rxClass) is RXClass c && c.IsDerivedFrom((RXClass)Target(kindOf));
    }

    public static bool isPnidClass(AcDbObject* obj) => Target(obj) is IPnIdEntity;

    /// <summary>An asset is its own implementation entity; anything else has none.</summary>
    public static AcPpImpEntity* getImpEntity(AcDbObject* obj) => Target(obj) is PnIdAsset ? (AcPpImpEntity*)obj : null;

    public static int ImpEntity_getStyleOverrideFlags(AcPpImpEntity* entity) => ((PnIdAsset)Target(entity)).StyleOverrideFlags;

    public static void ImpEntity_setStyleOverrideFlags(AcPpImpEntity* entity, int flags)
    {
        ((PnIdAsset)Target(entity)).StyleOverrideFlags = flags;
    }

    /// <summary>The open project's P&ID part's manager, or null.</summary>
    public static AcPpDataLinksManager* DataLinksManager_GetManagerLocalUIThread()
    {
        DataLinksManager manager = PlantApplication.ProjectPart("PnId")?.DataLinksManager;
        if (manager == null)
            return null;
        lock (s_handles)
        {
            if (!s_handles.TryGetValue(manager, out IntPtr handle))
                s_handles[manager] = handle = GCHandle.ToIntPtr(GCHandle.Alloc(manager));
            return (AcPpDataLinksManager*)handle;
        }
    }

    /// <summary>The name of the project part whose manager it is, as a zero-terminated UTF-16 string.</summary>
    public static char* getProjectName(AcPpDataLinksManager* manager)
    {
        PlantProject project = PlantApplication.CurrentProject;
        DataLinksManager target = (DataLinksManager)Target(manager);
        string name = "";
        foreach (Project part in project.ProjectParts)
        {
            if (part.DataLinksManager == target)
                name = project.ProjectPartName(part);
        }
        lock (s_names)
        {
            if (!s_names.TryGetValue(name, out IntPtr text))
                s_names[name] = text = Marshal.StringToHGlobalUni(name);
            return (char*)text;
        }
    }

    /// <summary>Class inheritance by name, from the manager's class tables.</summary>
    public static bool IsKindOf(AcPpDataLinksManager* manager, char* className, char* kindOf)
    {
        PnPTable table = ((DataLinksManager)Target(manager)).GetPnPDatabase().Tables[new string(className)];
        return table != null && table.IsKindOf(new string(kindOf));
    }

    /// <summary>The style of that name in the drawing's style dictionary; KeyNotFound when there is none.</summary>
    public static ErrorStatus getStyleIdFromName(AcDbDatabase* db, char* styleName, AcDbObjectId* styleId)
    {
        Database database = (Database)Target(db);
        if (database == null)
            return ErrorStatus.NoDatabase;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            DBDictionary named = (DBDictionary)transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (!named.Contains(Style.DictionaryName))
                return ErrorStatus.KeyNotFound;
            DBDictionary styles = (DBDictionary)transaction.GetObject(named.GetAt(Style.DictionaryName), OpenMode.ForRead);
            string name = new string(styleName);
            if (!styles.Contains(name))
                return ErrorStatus.KeyNotFound;
            styleId->m_id = (long)styles.GetAt(name).OldIdPtr;
            return ErrorStatus.OK;
        }
    }

    /// <summary>
    /// Adds a row of the object's style's class to the manager's data, links the object to it and
    /// gives the object its id; -1 when the class has no table or the drawing is not the part's.
    /// Aborting the drawing's transaction deletes the row. The P&ID reactors hear of it.
    /// </summary>
    public static int createDataCacheEntry(AcPpDataLinksManager* manager, AcDbObject* obj)
    {
        DBObject dbObject = (DBObject)Target(obj);
        IPnIdEntity entity = (IPnIdEntity)dbObject;
        DataLinksManager dataLinks = (DataLinksManager)Target(manager);
        string className;
        using (Transaction transaction = dbObject.Database.TransactionManager.StartTransaction())
            className = ((Style)transaction.GetObject(entity.StyleID, OpenMode.ForRead)).ClassName;
        PnPTable table = dataLinks.GetPnPDatabase().Tables[className];
        if (table == null || dataLinks.GetDrawingId(dbObject.Database) < 0)
            return -1;
        PnPRow row = table.NewRow();
        table.Rows.Add(row);
        dataLinks.LinkRow(dbObject.ObjectId, row.RowId);
        dbObject.Database.TransactionManager.TopTransaction?.OnAbort(row.Delete);
        entity.CacheId = row.RowId;
        PnIdReactors.Notify(dbObject.ObjectId);
        return row.RowId;
    }

    /// <summary>Finds the P&ID object of the drawing's model space that has the data-cache id.</summary>
    public static bool getObjectIdFromCacheId(AcDbDatabase* db, int cacheId, AcDbObjectId* id)
    {
        DBObject found = Find((Database)Target(db), cacheId);
        if (found != null)
            id->m_id = (long)found.ObjectId.OldIdPtr;
        return found != null;
    }

    public static AcPpLineGroupManager* LineGroupManager_create(AcDbDatabase* db)
    {
        return (AcPpLineGroupManager*)GCHandle.ToIntPtr(GCHandle.Alloc(new PnIdLineGroupManager((Database)Target(db))));
    }

    public static void LineGroupManager_release(AcPpLineGroupManager* manager)
    {
        GCHandle.FromIntPtr((IntPtr)manager).Free();
    }

    /// <summary>Puts the drawing's line into the group; both are given by data-cache id, and the group must be a row.</summary>
    public static _EPpDataLinksStatus LineGroupManager_addLineToGroup(AcPpLineGroupManager* manager, int lineId, int groupId)
    {
        PnIdLineSegment line = Find(((PnIdLineGroupManager)Target(manager)).Database, lineId) as PnIdLineSegment;
        AcPpDataLinksManager* dataLinks = DataLinksManager_GetManagerLocalUIThread();
        if (line == null || dataLinks == null || ((DataLinksManager)Target(dataLinks)).GetPnPDatabase().GetRow(groupId) == null)
            return _EPpDataLinksStatus.ePpDLRowNotFound;
        line.GroupId = groupId;
        return _EPpDataLinksStatus.ePpDLOk;
    }

    public static void silencePnIDReactors() => PnIdReactors.s_silenced++;

    public static void releasePnIDReactors() => PnIdReactors.s_silenced--;

    private static ObjectId Id(AcDbObjectId* id) => new ObjectId(new IntPtr(id->m_id));

    private static object Target(void* pointer) => pointer == null ? null : GCHandle.FromIntPtr((IntPtr)pointer).Target;

    private static DBObject Find(Database database, int cacheId)
    {
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            BlockTable blocks = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId id in (BlockTableRecord)transaction.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead))
            {
                if (transaction.GetObject(id, OpenMode.ForRead) is IPnIdEntity entity && entity.CacheId == cacheId)
                    return (DBObject)entity;
            }
            return null;
        }
    }
}
