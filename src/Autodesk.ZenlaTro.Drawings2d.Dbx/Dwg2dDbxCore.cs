/*
 * Gives the rest of the add-in one static entry point to 2D drawing sheets, proxy wrappers, the
 * view configuration stored in a drawing, and BOM templates and lookups. Almost every call is
 * handed straight on to DwgSheet, DwgView or ProxyWrapper and their results are returned
 * unchanged. FindBOMIDs runs an ortho entity through its sheet to a model object and then to the
 * BOM viewport's view. It reuses the view held by Dwg2dCacheView when that view matches the
 * requested viewport. Caching only happens while a Dwg2dCacheView instance is alive, so callers
 * wrap a batch of lookups in one instance and dispose it afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Win32;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Database = Autodesk.AutoCAD.DatabaseServices.Database;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
using ResultBuffer = Autodesk.AutoCAD.DatabaseServices.ResultBuffer;
using BlockReference = Autodesk.AutoCAD.DatabaseServices.BlockReference;
using TypedValue = Autodesk.AutoCAD.DatabaseServices.TypedValue;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;
using Extents3d = Autodesk.AutoCAD.DatabaseServices.Extents3d;
using Color = Autodesk.AutoCAD.Colors.Color;

namespace Autodesk.ZenlaTro.Drawings2d
{
/// <summary>
/// This is the C# implementation of class Dwg2dDbx.
/// This class is the interface of Drawings 2D.
/// Several static methods are provided.
/// </summary>
    public class Dwg2dDbx
    {
/// <summary>
/// This method is provided as the way to get ahold of an object of the class DwgSheet.
/// </summary>
        public static IDwgSheet NewSheet(Database database)
        {
            return DwgSheet.NewSheet(database);
        }
/// <summary>
/// This method is provided as the way to get ahold of an object of the class DwgSheet.
/// </summary>
        public static IDwgSheet GetSheet(Database database)
        {
            return DwgSheet.GetSheet(database);
        }
/// <summary>
/// This method has been provided as a way to "wrap" an Entity when it is not possible to
/// actually use a specialized derivative of an Entity in order to hold the data in the
/// Entity.
/// </summary>
        public static Entity NewProxyWrapper(Entity original)
        {
            return new global::ProxyWrapper(original);
        }
/// <summary>
/// These methods allow read/write operations to Config
/// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveConfigInDWG(Database db, object cfg)
        {
            return DwgView.SaveConfigInDWG(db, cfg);
        }
        public static object ReadConfigFromDwg(Database db)
        {
            return DwgView.ReadConfigFromDwg(db);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool HasConfigInDwg(Database db)
        {
            return DwgView.HasConfigInDwg(db);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool RemoveConfigFromDwg(Database db)
        {
            return DwgView.RemoveConfigFromDwg(db);
        }
        public static List<ObjectId> CreateBOMTemplate(ObjectId btrId, Extents3d extents, int type, object cfg)
        {
            return (DwgView.CreateBOMTemplate(btrId, extents, type, cfg));
        }
        public static List<ObjectId> CreateBOMTemplates(ObjectId btrId, Extents3d extents, object cfg)
        {
            return (DwgView.CreateBOMTemplates(btrId, extents, cfg));
        }
        //These methods get the default BOM color/Layer
        public static Color DefaultBOMColor() 
        {
            return DwgView.DefaultBOMColor(); 
        }
        public static string DefaultBOMLayer() 
        { 
            return DwgView.DefaultBOMLayer(); 
        }
/// <summary>
/// This method returns the list of handles of the BOMs in a given BOM viewport that
/// contains a particular ID.  The OrthoID may be either an Anno ID or a target ID.
/// If the current thread contains a cached View and it is for the viewport requested,
/// that object is used, otherwise the DwgSheet is queried for the View for the viewport
/// ID and that View is used.
/// </summary>
        public static StringCollection FindBOMIDs(ObjectId orthoId, ObjectId bomVportId,
                            int bomType, ref ObjectId bomTableId)
        {
            // A null id yields null rather than an empty collection, and so does every later
            // failure, so callers must null-check the result.
            if (orthoId.IsNull)
            {
                return null;
            }
            //get the DwgSheet of the database that holds this ortho id
            IDwgSheet dwgSheet = DwgSheet.GetSheet(orthoId.Database);
            if (null == dwgSheet)
            {
                return null;
            }
            // Translates the drawing entity (an annotation or its target) into the model object it
            // was generated from; BOM lookups are keyed by model objects, not drawing ids.
            MdObjectId modelEntId = dwgSheet.GetModelObjectId(orthoId);
            if (modelEntId.IsNull)
            {
                return null;
            }

            // The cached view is null whenever no Dwg2dCacheView instance is active, so outside
            // such a scope every call goes back to the sheet.
            IDwgView dwgView = Dwg2dCacheView.GetCachedView();
            // A cached view for a different viewport is replaced, so alternating between two
            // viewports gets no benefit from the single-slot cache.
            if (null == dwgView || dwgView.ViewportId != bomVportId)
            {
                // Only the view of the requested BOM viewport is used; if the sheet has none for
                // that id, the lookup ends with null.
                dwgView = dwgSheet.GetView(bomVportId);
                if (null == dwgView)
                {
                    return null;
                }
                else
                {
                    //cache the finded view 
                    Dwg2dCacheView.SetCachedView(dwgView);
                }
            }

            // bomTableId is passed through by reference so the view can report which BOM table
            // held the match.
            return dwgView.FindBOMIDs(modelEntId, bomType, ref bomTableId);
        }
    }
/// <summary>
/// Provide a way to cache a IDwgView object in static variable to accelerate all Fields expression
/// on drawing.
/// </summary>
    public class Dwg2dCacheView : IDisposable
    {
        /// <summary>
        /// When false, GetCachedView always returns null and SetCachedView ignores its argument,
        /// which keeps the cache from being filled outside an active scope.
        /// </summary>
        protected static bool sm_bCache = false;
        /// <summary>
        /// A single slot shared through static fields by every caller, not a cache per viewport.
        /// </summary>
        protected static IDwgView sm_View = null;

        /// <summary>
        /// Creating an instance turns caching on and empties the slot, so a new scope never sees a
        /// view left from an earlier one.
        /// </summary>
        public Dwg2dCacheView()
        {
            sm_bCache = true;
            sm_View = null;
        }
        /// <summary>
        /// Instances are not counted, so disposing any one of them turns caching off and drops the
        /// view for every caller.
        /// </summary>
        private void _DtorWorker()
        {
            sm_bCache = false;
            sm_View = null;
        }

        public static IDwgView GetCachedView()
        {
            if (sm_bCache)
                return sm_View;
            else
                return null;
        }
        public static void SetCachedView(IDwgView view)
        {
            if (sm_bCache)
                sm_View = view;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this._DtorWorker();
        }

        /// <summary>
        /// Disposing ends the caching scope; without it the flag stays true and a stale view can be
        /// returned after the drawing changes.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
