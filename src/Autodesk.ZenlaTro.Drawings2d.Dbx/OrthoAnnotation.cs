/*
 * Ortho annotations: block references on a sheet that point at a drawn shape, their target. An
 * annotation keeps its data in an Xrecord of its extension dictionary: the target id, the view
 * offset and rotation its coordinates are shown in, and for a BOM annotation its BOM line, table,
 * column and row. Annotations are found by scanning the drawing's blocks for that record. Also
 * the names of the match-line entries of a viewport's extension dictionary.
 */
using System;
using AcGmt = Autodesk.AutoCAD.Geometry;
using DbxDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public class OrthoAnnotation
    {
        protected DbxDb.ObjectId m_annoId;
        protected internal DbxDb.TypedValue[] m_data;

        public OrthoAnnotation(DbxDb.ObjectId annoId)
        {
            m_annoId = annoId;
            using (DbxDb.Transaction trans = annoId.Database.TransactionManager.StartOpenCloseTransaction())
            {
                m_data = InternalOrthoAnnoUtils.ReadRecord(trans, annoId) ?? InternalOrthoAnnoUtils.NewRecord();
                trans.Commit();
            }
        }

        public DbxDb.ObjectId TargetId
        {
            get { return (DbxDb.ObjectId)m_data[0].Value; }
        }

        public AcGmt.Vector3d CoordOffset
        {
            set { m_data[1] = new DbxDb.TypedValue(10, AcGmt.Point3d.Origin + value); }
        }

        public double CoordRotation
        {
            set { m_data[2] = new DbxDb.TypedValue(50, value); }
        }

        /// <summary>
        /// Stores the annotation's data as it now stands.
        /// </summary>
        public void Refresh()
        {
            using (DbxDb.Transaction trans = m_annoId.Database.TransactionManager.StartOpenCloseTransaction())
            {
                InternalOrthoAnnoUtils.WriteRecord(trans, m_annoId, m_data);
                trans.Commit();
            }
        }
    }

    public class OrthoAnnotationUtils
    {
        /// <summary>
        /// Adds every live annotation of the target's drawing that points at the target.
        /// </summary>
        public static void GetAllAnnotationsOnTarget(DbxDb.ObjectIdCollection annoIds, DbxDb.ObjectId targetId)
        {
            DbxDb.Database db = targetId.Database;
            using (DbxDb.Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
            {
                var blkTbl = (DbxDb.BlockTable)trans.GetObject(db.BlockTableId, DbxDb.OpenMode.ForRead);
                foreach (DbxDb.ObjectId btrId in blkTbl)
                {
                    foreach (DbxDb.ObjectId entId in (DbxDb.BlockTableRecord)trans.GetObject(btrId, DbxDb.OpenMode.ForRead))
                    {
                        DbxDb.TypedValue[] data = InternalOrthoAnnoUtils.ReadRecord(trans, entId);
                        if (null != data && targetId == (DbxDb.ObjectId)data[0].Value)
                        {
                            annoIds.Add(entId);
                        }
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// The BOM line, table, column and row of a BOM annotation; other annotations leave them
        /// as they are.
        /// </summary>
        public static void GetBOMData(DbxDb.ObjectId annoId, ref DbxDb.ObjectId bomLineId, ref DbxDb.ObjectId tableId, ref int colIndex, ref int rowId)
        {
            DbxDb.TypedValue[] data = new OrthoAnnotation(annoId).m_data;
            if (data.Length >= 7)
            {
                bomLineId = (DbxDb.ObjectId)data[3].Value;
                tableId = (DbxDb.ObjectId)data[4].Value;
                colIndex = Convert.ToInt32(data[5].Value);
                rowId = Convert.ToInt32(data[6].Value);
            }
        }
    }

    internal class InternalOrthoAnnoUtils
    {
        internal static string RecordName = "PnPOrthoAnnotation";

        internal static DbxDb.TypedValue[] NewRecord()
        {
            return new DbxDb.TypedValue[] { new DbxDb.TypedValue(330, DbxDb.ObjectId.Null), new DbxDb.TypedValue(10, AcGmt.Point3d.Origin), new DbxDb.TypedValue(50, 0.0) };
        }

        internal static DbxDb.TypedValue[] ReadRecord(DbxDb.Transaction trans, DbxDb.ObjectId annoId)
        {
            DbxDb.DBDictionary extDict = DwgView.OpenExtDictonary(trans, annoId, DbxDb.OpenMode.ForRead, false);
            if (null == extDict || !extDict.Contains(RecordName))
            {
                return null;
            }
            return ((DbxDb.Xrecord)trans.GetObject(extDict.GetAt(RecordName), DbxDb.OpenMode.ForRead)).Data.AsArray();
        }

        internal static void WriteRecord(DbxDb.Transaction trans, DbxDb.ObjectId annoId, DbxDb.TypedValue[] data)
        {
            // The record may have been read in the same transaction, so it is upgraded to write.
            DbxDb.DBDictionary extDict = DwgView.OpenExtDictonary(trans, annoId, DbxDb.OpenMode.ForRead, true);
            DbxDb.Xrecord xrec;
            if (extDict.Contains(RecordName))
            {
                xrec = (DbxDb.Xrecord)trans.GetObject(extDict.GetAt(RecordName), DbxDb.OpenMode.ForRead);
                xrec.UpgradeOpen();
            }
            else
            {
                xrec = new DbxDb.Xrecord();
                extDict.UpgradeOpen();
                extDict.SetAt(RecordName, xrec);
                trans.AddNewlyCreatedDBObject(xrec, true);
            }
            xrec.Data = new DbxDb.ResultBuffer(data);
        }

        /// <summary>
        /// Annotations are found by scanning their drawing, so a drawing needs no enlisting.
        /// </summary>
        public static void EnlistOrthoDrawing(DbxDb.Database db)
        {
        }

        /// <summary>
        /// No reactor moves annotations with their targets here, so there is nothing to switch.
        /// </summary>
        public static void DisableReactions(DbxDb.Database db)
        {
        }

        public static void EnableReactions(DbxDb.Database db)
        {
        }

        /// <summary>
        /// The rotation that lines an annotation up with its target: the rotation of a block
        /// reference target, 0 for any other entity.
        /// </summary>
        public static double PreferredRotation(DbxDb.BlockReference anno, DbxDb.Entity target)
        {
            DbxDb.BlockReference targetRef = target as DbxDb.BlockReference;
            return null == targetRef ? 0.0 : targetRef.Rotation;
        }

        /// <summary>
        /// Points the annotation at the new target and moves it by the transform.
        /// </summary>
        public static void ReassignTarget(DbxDb.ObjectId annoId, DbxDb.ObjectId targetId, AcGmt.Matrix3d xform)
        {
            using (DbxDb.Transaction trans = annoId.Database.TransactionManager.StartOpenCloseTransaction())
            {
                ((DbxDb.Entity)trans.GetObject(annoId, DbxDb.OpenMode.ForWrite)).TransformBy(xform);
                DbxDb.TypedValue[] data = ReadRecord(trans, annoId) ?? NewRecord();
                data[0] = new DbxDb.TypedValue(330, targetId);
                WriteRecord(trans, annoId, data);
                trans.Commit();
            }
        }

        /// <summary>
        /// Turns the annotation to its preferred rotation unless the user rotated it.
        /// </summary>
        public static bool OrientToTarget(DbxDb.BlockReference anno, DbxDb.Entity target, bool bUserModifiedRotation)
        {
            if (!bUserModifiedRotation)
            {
                anno.UpgradeOpen();
                anno.Rotation = PreferredRotation(anno, target);
            }
            return true;
        }
    }

    internal class MatchLineConstants
    {
        public static readonly char[] BlockEast_Name = "DwgViewMatchLineEast".ToCharArray();
        public static readonly char[] UniqueName = "DwgViewMatchLine".ToCharArray();
    }
}
