/*
 * The other half of DwgView: its viewport and coordinate system, the end of an update, renaming,
 * layer states, and the pipe gaps, insulations and clip solid kept in the viewport's extension
 * dictionary. Offset and rotation are kept there as well, so they follow the viewport whatever
 * the view is called. A pipe gap, insulation or clip solid entry is an Xrecord whose first value
 * is the solid's id; gap and insulation entries then hold the pipe's model id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.Drawings2d
{
    partial class DwgView
    {
        // Viewport extension dictionary entries of the view
        protected static string m_coordinateSystemName = "DwgViewCoordinateSystem";
        protected static string m_pipeGapPrefix = "DwgViewPipeGap";
        protected static string m_pipeInsulationPrefix = "DwgViewPipeInsulation";
        protected static string m_clipSolidName = "DwgViewClipSolid";

        /// <summary>
        /// Ends an update begun by BeginUpdate, in one transaction: the annotations on the previous
        /// shapes are noted, the update map becomes the view's map and is stored with the hidden
        /// line mode, the previous shapes are erased, the viewport is fitted and its other layers
        /// frozen, and the annotations move to the new shapes of the same piping rows.
        /// </summary>
        public virtual void EndUpdate(ref IDwgView.Setup setup)
        {
            Database modelDb = m_dwgSheet.DwgDatabase;
            DwgMap prevDwgMap = m_dwgMap;

            using (Transaction transaction = modelDb.TransactionManager.StartTransaction())
            {
                StoreAnnotationInfo(prevDwgMap);
                // Annotations sit on the sheet, so they go from the viewport's placement before
                // the refit to the one after. Without annotations the placement is not read: a
                // viewport not yet fitted has none.
                bool moveAnnotations = m_logAnnosMap.Count > 0;
                Matrix3d paperToPrevModel = moveAnnotations ? ViewportTransMat(transaction).Inverse() : Matrix3d.Identity;
                m_dwgMap = m_updateDwgMap;

                DBDictionary nmedObjDictObj = (DBDictionary)transaction.GetObject(modelDb.NamedObjectsDictionaryId, OpenMode.ForWrite);
                SetXrecordData(transaction, nmedObjDictObj, DwgMapXrecordName, m_dwgMap.ToResultBuffer());
                SetXrecordData(transaction, nmedObjDictObj, ViewXrecordHiddenLineModeName,
                    new ResultBuffer(new TypedValue((int)DxfCode.Int32, setup.m_hiddenLineMode)));

                DeletePreviousDwgRepresentations(transaction, prevDwgMap.DwgRepresentations);
                UpdateViewport(transaction, ref setup);
                ReApplyAnnotations(moveAnnotations ? ViewportTransMat(transaction) * paperToPrevModel : Matrix3d.Identity);

                transaction.Commit();
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Takes the display frame from the viewport, lets the update fit it, stores Offset and
        /// Rotation with the viewport, and reads the pipe gaps and insulations afresh.
        /// </summary>
        protected void SetUpViewport(
            Transaction transaction,
            ref IDwgView.Setup setup)
        {
            Viewport viewport = (Viewport)transaction.GetObject(m_viewportId, OpenMode.ForWrite);
            SetWCSToDCS(viewport);
            m_bRunFitToDrawing = true;

            Point3d offset = Point3d.Origin + m_Offset;
            SetXrecordData(transaction, OpenExtDictonary(transaction, OpenMode.ForWrite, true), m_coordinateSystemName,
                new ResultBuffer(new TypedValue(10, offset), new TypedValue(50, m_Rotation)));

            ClearPipeGaps();
            ClearPipeInsulations();
            LoadPipeSolids(transaction, m_pipeGapPrefix, out m_PipeGapNamesMap, out m_PipeGapIdsMap, out m_PipeGapGeometry);
            LoadPipeSolids(transaction, m_pipeInsulationPrefix, out m_PipeInsulationNamesMap, out m_PipeInsulationIdsMap, out m_PipeInsulationGeometry);

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds an empty viewport to the sheet's paper space in a transaction of its own.
        /// </summary>
        protected ObjectId CreateViewport()
        {
            using (Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                BlockTableRecord paperSpace = m_dwgSheet.GetDwgBtr(IDwgSheet.BtrType.PaperSpace, transaction);
                Viewport viewport = new Viewport();
                ObjectId viewportId = paperSpace.AppendEntity(viewport);
                transaction.AddNewlyCreatedDBObject(viewport, true);
                transaction.Commit();
                return viewportId;
            }
        }

        /// <summary>
        /// Reads the offset and rotation stored with the viewport; without them both stay as they
        /// are.
        /// </summary>
        public static void LoadCoordinateSystem(
            Transaction transaction,
            ObjectId vportId,
            ref Vector3d offset,
            ref double rotation)
        {
            DBDictionary extDict = OpenExtDictonary(transaction, vportId, OpenMode.ForRead, false);

            if (null != extDict && extDict.Contains(m_coordinateSystemName))
            {
                Xrecord xrec = (Xrecord)transaction.GetObject(extDict.GetAt(m_coordinateSystemName), OpenMode.ForRead);
                TypedValue[] vals = xrec.Data.AsArray();
                offset = ((Point3d)vals[0].Value).GetAsVector();
                rotation = Convert.ToDouble(vals[1].Value);
            }
        }

        /// <summary>
        /// Gives the view a new name, and with it its two Xrecords and its "name-" layers.
        /// </summary>
        public void Rename(string newViewName)
        {
            Database modelDb = m_dwgSheet.DwgDatabase;
            ObjectIdCollection layerIds = m_dwgViewLayerMgr.LayerIds;
            string oldViewName = m_viewName;
            string[] oldNames = { DwgMapXrecordName, ViewXrecordHiddenLineModeName };

            m_viewName = newViewName;
            string[] newNames = { DwgMapXrecordName, ViewXrecordHiddenLineModeName };

            using (Transaction transaction = modelDb.TransactionManager.StartTransaction())
            {
                DBDictionary nmedObjDictObj = (DBDictionary)transaction.GetObject(modelDb.NamedObjectsDictionaryId, OpenMode.ForWrite);

                for (int i = 0; i < oldNames.Length; i++)
                {
                    if (nmedObjDictObj.Contains(oldNames[i]))
                    {
                        nmedObjDictObj.SetAt(newNames[i], transaction.GetObject(nmedObjDictObj.Remove(oldNames[i]), OpenMode.ForRead));
                    }
                }

                foreach (ObjectId layerId in layerIds)
                {
                    LayerTableRecord layer = (LayerTableRecord)transaction.GetObject(layerId, OpenMode.ForWrite);
                    layer.Name = newViewName + layer.Name.Substring(oldViewName.Length);
                }

                transaction.Commit();
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Unless lists were set, reads which of the view's layers are frozen and which are off.
        /// </summary>
        protected void LoadLayerStates()
        {
            if (m_bLayersRead)
                return;

            m_FrozenLayers = new StringCollection();
            m_OffLayers = new StringCollection();

            using (Transaction transaction = m_dwgSheet.DwgDatabase.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId layerId in m_dwgViewLayerMgr.LayerIds)
                {
                    LayerTableRecord layer = (LayerTableRecord)transaction.GetObject(layerId, OpenMode.ForRead);

                    if (layer.IsFrozen)
                        m_FrozenLayers.Add(layer.Name);

                    if (layer.IsOff)
                        m_OffLayers.Add(layer.Name);
                }

                transaction.Commit();
            }

            m_bLayersRead = true;
        }

        /// <summary>
        /// The pipe's gap solids as a new list, or null when it has none.
        /// </summary>
        public virtual List<Solid3d> GetPipeGaps(MdObjectId pipeId)
        {
            return SolidsOf(m_PipeGapGeometry, pipeId);
        }

        public virtual List<Solid3d> GetPipeInsulations(MdObjectId pipeId)
        {
            return SolidsOf(m_PipeInsulationGeometry, pipeId);
        }

        protected static List<Solid3d> SolidsOf(Dictionary<MdObjectId, List<Solid3d>> geometry, MdObjectId pipeId)
        {
            List<Solid3d> solids = null;

            if (null == geometry || !geometry.TryGetValue(pipeId, out solids))
                return null;

            return new List<Solid3d>(solids);
        }

        /// <summary>
        /// Fills the three maps from the viewport's entries of that prefix; each solid is copied,
        /// since clearing the maps disposes the copies.
        /// </summary>
        protected void LoadPipeSolids(
            Transaction transaction,
            string prefix,
            out Dictionary<MdObjectId, StringCollection> namesMap,
            out Dictionary<string, ObjectId> idsMap,
            out Dictionary<MdObjectId, List<Solid3d>> geometry)
        {
            namesMap = new Dictionary<MdObjectId, StringCollection>();
            idsMap = new Dictionary<string, ObjectId>();
            geometry = new Dictionary<MdObjectId, List<Solid3d>>();

            foreach (KeyValuePair<string, TypedValue[]> entry in ExtDictEntries(transaction, prefix))
            {
                MdObjectId pipeId = new MdObjectId();
                ObjectId solidId = (ObjectId)entry.Value[0].Value;

                if (solidId.IsErased || !pipeId.FromTypedValues(entry.Value.Skip(1).ToArray()))
                    continue;

                if (!namesMap.ContainsKey(pipeId))
                {
                    namesMap[pipeId] = new StringCollection();
                    geometry[pipeId] = new List<Solid3d>();
                }

                namesMap[pipeId].Add(entry.Key);
                idsMap[entry.Key] = solidId;
                geometry[pipeId].Add((Solid3d)((Solid3d)transaction.GetObject(solidId, OpenMode.ForRead)).Clone());
            }
        }

        protected void RemoveClipSolid(Transaction transaction)
        {
            RemoveExtDictObjects(transaction, m_clipSolidName);
        }

        protected void RemovePipeGaps(Transaction transaction)
        {
            RemoveExtDictObjects(transaction, m_pipeGapPrefix);
            ClearPipeGaps();
        }

        protected void RemovePipeInsulations(Transaction transaction)
        {
            RemoveExtDictObjects(transaction, m_pipeInsulationPrefix);
            ClearPipeInsulations();
        }

        /// <summary>
        /// Removes the viewport's entries of that prefix and erases the objects they point to.
        /// </summary>
        protected void RemoveExtDictObjects(Transaction transaction, string prefix)
        {
            foreach (string name in ExtDictEntries(transaction, prefix).Keys)
            {
                ObjectId objId = RemoveFromExtDict(transaction, name);

                if (!objId.IsNull)
                    transaction.GetObject(objId, OpenMode.ForWrite).Erase();
            }
        }

        /// <summary>
        /// The values of the viewport's extension dictionary Xrecords whose names start with the
        /// prefix, by name.
        /// </summary>
        protected Dictionary<string, TypedValue[]> ExtDictEntries(Transaction transaction, string prefix)
        {
            Dictionary<string, TypedValue[]> entries = new Dictionary<string, TypedValue[]>();
            DBDictionary extDict = OpenExtDictonary(transaction, OpenMode.ForRead, false);

            if (null != extDict)
            {
                foreach (DBDictionaryEntry entry in extDict)
                {
                    Xrecord xrec = entry.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ?
                        transaction.GetObject(entry.Value, OpenMode.ForRead) as Xrecord : null;

                    if (null != xrec && null != xrec.Data)
                        entries[entry.Key] = xrec.Data.AsArray();
                }
            }

            return entries;
        }

        /// <summary>
        /// Stores the data in the dictionary's Xrecord of that name, adding the Xrecord when it is
        /// missing.
        /// </summary>
        protected static void SetXrecordData(Transaction transaction, DBDictionary dict, string name, ResultBuffer data)
        {
            if (dict.Contains(name))
            {
                ((Xrecord)transaction.GetObject(dict.GetAt(name), OpenMode.ForWrite)).Data = data;
                return;
            }

            Xrecord xrec = new Xrecord();
            xrec.Data = data;
            dict.UpgradeOpen();
            dict.SetAt(name, xrec);
            transaction.AddNewlyCreatedDBObject(xrec, true);
        }
    }
}
