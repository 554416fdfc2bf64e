/*
 * The other half of DwgViewLayerMgr: the sheet layers a view draws on, named with the view's
 * prefix (view name and a dash) so that only they stay visible in its viewport and the view's
 * removal finds them, and the linetypes, materials and plot styles those layers and shapes use,
 * found in the sheet by name or copied over from the model drawing.
 */
using DbxDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{
    internal partial class DwgViewLayerMgr
    {
//! <summary>
//! This method gets the view layer for the layer of a model entity, creating it on first use and
//! then copying the model layer's colour, visibility and linetype when asked to.
//!</summary>
        public DbxDb.ObjectId GetLayerForDwgRep(DbxDb.Entity modelEntity, bool bFastener, DbxDb.Database modelDb, bool bCopyLayerProps)
        {
            string modelLayerName = modelEntity.Layer;
            DbxDb.ObjectId layerId;
            if (m_3dLayerNameTo2dLayerId.TryGetValue(modelLayerName, out layerId) && !layerId.IsErased)
            {
                return layerId;
            }
            layerId = GetCreateNamedLayer(modelLayerName, null, null);
            m_3dLayerNameTo2dLayerId[modelLayerName] = layerId;
            if (bCopyLayerProps)
            {
                Autodesk.AutoCAD.Colors.Color color;
                bool isOff;
                DbxDb.ObjectId linetypeId = DbxDb.ObjectId.Null;
                using (DbxDb.Transaction modelTrans = modelDb.TransactionManager.StartOpenCloseTransaction())
                {
                    var modelLayers = (DbxDb.LayerTable)modelTrans.GetObject(modelDb.LayerTableId, DbxDb.OpenMode.ForRead);
                    var modelLayer = (DbxDb.LayerTableRecord)modelTrans.GetObject(modelLayers[modelLayerName], DbxDb.OpenMode.ForRead);
                    color = modelLayer.Color;
                    isOff = modelLayer.IsOff;
                    if (!modelLayer.LinetypeObjectId.IsNull)
                    {
                        var linetype = (DbxDb.SymbolTableRecord)modelTrans.GetObject(modelLayer.LinetypeObjectId, DbxDb.OpenMode.ForRead);
                        linetypeId = FindCloneLinetype(linetype.ObjectId, linetype.Name);
                    }
                    modelTrans.Commit();
                }
                using (DbxDb.Transaction trans = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction())
                {
                    var layer = (DbxDb.LayerTableRecord)trans.GetObject(layerId, DbxDb.OpenMode.ForWrite);
                    layer.Color = color;
                    layer.IsOff = isOff;
                    layer.LinetypeObjectId = linetypeId;
                    trans.Commit();
                }
            }
            System.GC.KeepAlive(this);
            return layerId;
        }
//! <summary>
//! This method gets the view layer "prefix + base name", creating it with the colour and the
//! sheet's linetype of that name when it does not exist yet.
//!</summary>
        public DbxDb.ObjectId GetCreateNamedLayer(string baseLayerName, Autodesk.AutoCAD.Colors.Color color, string lineTypeName)
        {
            DbxDb.ObjectId layerId;
            if (m_2dLayerNameTo2dLayerId.TryGetValue(baseLayerName, out layerId) && !layerId.IsErased)
            {
                return layerId;
            }
            string layerName = LayerNamePrefix + baseLayerName;
            DbxDb.Database db = m_dwgSheet.DwgDatabase;
            using (DbxDb.Transaction trans = db.TransactionManager.StartTransaction())
            {
                var layerTab = (DbxDb.LayerTable)trans.GetObject(db.LayerTableId, DbxDb.OpenMode.ForRead);
                if (layerTab.Has(layerName))
                {
                    layerId = layerTab[layerName];
                }
                else
                {
                    var linetypeTab = (DbxDb.LinetypeTable)trans.GetObject(db.LinetypeTableId, DbxDb.OpenMode.ForRead);
                    DbxDb.LayerTableRecord layerRec = new DbxDb.LayerTableRecord();
                    layerRec.Name = layerName;
                    layerRec.Color = color;
                    if (null != lineTypeName && linetypeTab.Has(lineTypeName))
                    {
                        layerRec.LinetypeObjectId = linetypeTab[lineTypeName];
                    }
                    layerTab.UpgradeOpen();
                    layerId = layerTab.Add(layerRec);
                    trans.AddNewlyCreatedDBObject(layerRec, true);
                }
                trans.Commit();
            }
            m_2dLayerNameTo2dLayerId[baseLayerName] = layerId;
            System.GC.KeepAlive(this);
            return layerId;
        }
        public DbxDb.ObjectId FindCloneLinetype(DbxDb.ObjectId linetypeId, string linetypeName)
        {
            return FindClone(null, linetypeId, linetypeName);
        }
        public DbxDb.ObjectId FindCloneMaterial(DbxDb.ObjectId materialId, string materialName)
        {
            return FindClone("ACAD_MATERIAL", materialId, materialName);
        }
        public DbxDb.ObjectId FindClonePlotstyle(DbxDb.ObjectId plotStyleId, string plotStyleName)
        {
            return FindClone("ACAD_PLOTSTYLENAME", plotStyleId, plotStyleName);
        }
//! <summary>
//! This method finds the object of that name in the sheet's linetype table (no dictionary name)
//! or in the named dictionary, or adds a copy of the model object under that name. Nothing to
//! copy gives a null id.
//!</summary>
        protected DbxDb.ObjectId FindClone(string dictName, DbxDb.ObjectId sourceId, string name)
        {
            DbxDb.Database db = m_dwgSheet.DwgDatabase;
            DbxDb.ObjectId retVal = DbxDb.ObjectId.Null;
            using (DbxDb.Transaction trans = db.TransactionManager.StartTransaction())
            {
                DbxDb.SymbolTable table = null;
                DbxDb.DBDictionary dict = null;
                if (null == dictName)
                {
                    table = (DbxDb.SymbolTable)trans.GetObject(db.LinetypeTableId, DbxDb.OpenMode.ForWrite);
                }
                else
                {
                    var namedObjDict = (DbxDb.DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, DbxDb.OpenMode.ForWrite);
                    if (!namedObjDict.Contains(dictName))
                    {
                        DbxDb.DBDictionary newDict = new DbxDb.DBDictionary();
                        namedObjDict.SetAt(dictName, newDict);
                        trans.AddNewlyCreatedDBObject(newDict, true);
                    }
                    dict = (DbxDb.DBDictionary)trans.GetObject(namedObjDict.GetAt(dictName), DbxDb.OpenMode.ForWrite);
                }
                if (null != table ? table.Has(name) : dict.Contains(name))
                {
                    retVal = null != table ? table[name] : dict.GetAt(name);
                }
                else if (!sourceId.IsNull)
                {
                    DbxDb.DBObject copy;
                    using (DbxDb.Transaction srcTrans = sourceId.Database.TransactionManager.StartOpenCloseTransaction())
                    {
                        copy = (DbxDb.DBObject)srcTrans.GetObject(sourceId, DbxDb.OpenMode.ForRead).Clone();
                        srcTrans.Commit();
                    }
                    if (null != table)
                    {
                        ((DbxDb.SymbolTableRecord)copy).Name = name;
                        retVal = table.Add((DbxDb.SymbolTableRecord)copy);
                    }
                    else
                    {
                        retVal = dict.SetAt(name, copy);
                    }
                    trans.AddNewlyCreatedDBObject(copy, true);
                }
                trans.Commit();
            }
            System.GC.KeepAlive(this);
            return retVal;
        }
    }
}
