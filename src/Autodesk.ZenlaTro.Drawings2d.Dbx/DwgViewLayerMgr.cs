/*
 * Finds and deletes the drawing layers that belong to one view. The layers of a view are
 * recognised only by name: those starting with the view's name followed by a dash.
 * RemoveUnusedLayers takes that set, lets the database purge filter it down to layers nothing
 * references, and erases what is left in one transaction. The dictionaries built by the
 * constructor are filled by the layer lookups of the class's other half, DwgViewLayers.cs.
 */
using System;
using System.Runtime.InteropServices;
using DbxDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{

//! <summary>
//! This class implements the layer manager for an DwgView object.  
//! It provides the ability to get the list of layers in the view and to remove the 
//! layers.
//! </summary>
    internal partial class DwgViewLayerMgr : IDisposable
    {
        protected DwgSheet m_dwgSheet;
        protected DwgView m_dwgView;
        protected System.Collections.Generic.Dictionary<string, DbxDb.ObjectId> m_3dLayerNameTo2dLayerId;
        protected System.Collections.Generic.Dictionary<string, DbxDb.ObjectId> m_2dLayerNameTo2dLayerId;
        public DwgViewLayerMgr(DwgSheet dwgSheet, DwgView dwgView)
        {
            this.m_dwgSheet = dwgSheet;
            this.m_dwgView = dwgView;
            this.m_3dLayerNameTo2dLayerId = new System.Collections.Generic.Dictionary<string, DbxDb.ObjectId>();
            this.m_2dLayerNameTo2dLayerId = new System.Collections.Generic.Dictionary<string, DbxDb.ObjectId>();
        }
        private void _DtorWorker()
        {
            IDisposable content;
            content = this.m_3dLayerNameTo2dLayerId as IDisposable;
            if (content != null) {
                content.Dispose();
            }
            content = this.m_2dLayerNameTo2dLayerId as IDisposable;
            if (content != null) {
                content.Dispose();
            }
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method is used to get the full list of layers for the DwgView.  Typically used at
//! the time that an DwgView is being initialized.
//!</summary>   
        public DbxDb.ObjectIdCollection LayerIds
        {
            // The result is empty when the manager has no sheet. Otherwise every record in the
            // layer table is opened for read, and the ids of those whose names begin with the
            // prefix are kept.
            get {
                DbxDb.ObjectIdCollection ret_val = new DbxDb.ObjectIdCollection();
                DwgSheet ds = m_dwgSheet;
                if (null != ds)
                {
                    DbxDb.LayerTableRecord layerRec;
                    DbxDb.ObjectId layerId;
                    DbxDb.DBObject dbObject;
                    DbxDb.Transaction trans;
                    DbxDb.Database db = ds.DwgDatabase;
                    // An open-close transaction opens objects directly, which suits a scan that
                    // only reads names.
                    trans = db.TransactionManager.StartOpenCloseTransaction();
                    var layerTab = (DbxDb.LayerTable)trans.GetObject(db.LayerTableId, DbxDb.OpenMode.ForRead);
                    var itor = layerTab.GetEnumerator();
                    try
                    {
                        while (itor.MoveNext())
                        {
                            layerId = itor.Current;
                            dbObject = trans.GetObject(layerId, DbxDb.OpenMode.ForRead);
                            layerRec = dbObject as DbxDb.LayerTableRecord;
                            // The dash in the prefix keeps views with similar names apart: for a
                            // view named Plan1 the prefix is "Plan1-", which matches "Plan1-Pipe"
                            // but not "Plan10-Pipe". The test is case sensitive.
                            if (layerRec.Name.StartsWith(LayerNamePrefix))
                            {
                                ret_val.Add(layerId);
                            }
                            layerRec.Dispose();
                        }
                    }
                    finally
                    {
                        itor.Dispose();
                    }
                    layerTab.Dispose();
                    trans.Commit();
                    trans.Dispose();
                }
                System.GC.KeepAlive(this);
                return ret_val;
            }
        }
//! <summary>
//!  This method removes all the unused layers which were created during rebuild.
//!</summary>
        public void RemoveUnusedLayers()
        {
            DbxDb.DBObject layer;
            DbxDb.ObjectIdCollection ids;
            System.IDisposable content;
            DbxDb.Database dwgDb = m_dwgSheet.DwgDatabase;
            ids = this.LayerIds;
            // Purge removes from the collection the ids that are still referenced, so only
            // unreferenced view layers are left to erase; without it, layers still in use would be
            // erased too.
            dwgDb.Purge(ids);
            if (0 < ids.Count)
            {
                // The layers are erased only when at least one remains after purging.
                var trans = dwgDb.TransactionManager.StartOpenCloseTransaction();
                var itor = ids.GetEnumerator();
                try
                {
                    while(itor.MoveNext())
                    {
                        DbxDb.ObjectId objId = (DbxDb.ObjectId)itor.Current;
                        // Each layer must be opened for write before Erase; all erasures are
                        // committed together after the loop.
                        layer = trans.GetObject(objId, DbxDb.OpenMode.ForWrite); 
                        layer.Erase(); 
                        layer.Dispose();
                    }
                }
                finally
                {
                    content = itor as System.IDisposable;
                    if (content != null) {
                        content.Dispose();
                    }
                }
                trans.Commit();
                trans.Dispose();
            }
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This property is used to get a string which consists of the name of the view with a dash on the end. 
//!</summary>  
        protected string LayerNamePrefix 
        {	
            get {
                string ret_val;
                string dash = "-";
                // If the view's name is null, concatenating with an empty string turns it into "",
                // so the prefix is just "-".
                ret_val = "" + m_dwgView.Name + dash;
                System.GC.KeepAlive(this);
                return ret_val;
            }
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this._DtorWorker();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }

}
