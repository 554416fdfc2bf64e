/*
 * Records one annotation and whether its rotation was moved away from the rotation computed for
 * its target, so that a rebuild can attach it to a new target and re-orient it the same way.
 * SetFromAnnotation reads the current state, and ApplyToTarget later reassigns the target and
 * re-orients it. Both rely on a pair of helpers that reuse the caller's top transaction when there
 * is one and only end a transaction they started themselves.
 */
using System;
using System.Runtime.InteropServices;
using AcGmt = Autodesk.AutoCAD.Geometry;
using DbxDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{
/// <summary>
/// This class provides containment for annotation information that needs to be
/// copied in support of an update.
/// </summary>
    internal class DwgAnnoInfo
    {
        protected DbxDb.ObjectId m_annoId;
        protected bool m_bUserModifiedRotation;
        public DwgAnnoInfo()
        {
            // Until SetFromAnnotation is given a non-null id, the annotation id stays null and the
            // rotation is treated as not user modified.
            this.m_annoId = new DbxDb.ObjectId();
            this.m_bUserModifiedRotation = false;
        }
        public void SetFromAnnotation(DbxDb.ObjectId annoId)
        {
            if (!annoId.IsNull)
            {
                m_annoId = annoId;
                DbxDb.Transaction trans = null;
                // The transaction is only read from here and later aborted, so SetFromAnnotation
                // never commits changes of its own.
                bool bOwnTrans = this.StartTransaction(ref trans);
                DbxDb.DBObject annoObj = null;
                DbxDb.DBObject targObj = null;
                try
                {
                    // The target is found through the annotation itself, so the flag describes the
                    // annotation's own target as it was before any reassignment.
                    DbxDb.ObjectId orthId = ((new OrthoAnnotation(annoId)).TargetId);
                    annoObj = trans.GetObject(annoId, DbxDb.OpenMode.ForRead);
                    targObj = trans.GetObject(orthId, DbxDb.OpenMode.ForRead);
                    DbxDb.BlockReference br = annoObj as DbxDb.BlockReference;
                    DbxDb.Entity target = targObj as DbxDb.Entity;
                    if (null != br && null != target)
                    {
                        double annoRot = br.Rotation;
                        double preferredRot = InternalOrthoAnnoUtils.PreferredRotation(br, target);
                        double delta = annoRot - preferredRot;
                        bool saveHadRotation;
                        // Rotations within 0.000001 radians of the preferred value count as
                        // unchanged. For example, a block at 1.5708 against a preferred 0 gives a
                        // delta of 1.5708, so the rotation is recorded as user modified.
                        if (delta < 0.000001 && delta > -0.000001)
                        {
                            saveHadRotation = true;
                        }
                        else
                        {
                            saveHadRotation = false;
                        }
                        // The flag only changes when the annotation is a block reference and the
                        // target is an entity; otherwise the earlier value stays.
                        m_bUserModifiedRotation = !saveHadRotation;
                    }
                }
                finally
                {
                    if (annoObj != null) annoObj.Dispose();
                    if (targObj != null) targObj.Dispose();
                    if (bOwnTrans) EndTransaction(trans, false);
                }
            }
        }
        public DbxDb.ObjectId AnnotationId
        {
            get {
                return m_annoId;
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ApplyToTarget(DbxDb.ObjectId targetId, AcGmt.Matrix3d xform)
        {
            try
            {
                // Reactions are turned off while the target is reassigned and back on before
                // re-orienting, so the orientation step runs with reactions enabled. The catch
                // turns them on again when an exception leaves them off.
                InternalOrthoAnnoUtils.DisableReactions(m_annoId.Database);
                InternalOrthoAnnoUtils.ReassignTarget(m_annoId, targetId, xform);
                InternalOrthoAnnoUtils.EnableReactions(m_annoId.Database);
                // Orientation runs after reassignment because it reads the new target entity; a
                // failed orientation is reported as false too.
                if (!this.UpdatePositionAndRotation(targetId))
                    return false;
            }
            catch (Exception)
            {
                InternalOrthoAnnoUtils.EnableReactions(m_annoId.Database);
                // Every exception is reported as false, so the caller cannot tell a failed
                // reassignment from a failed orientation.
                return false;
            }
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool UpdatePositionAndRotation(DbxDb.ObjectId targetId)
        {
            bool ret_val = false;
            DbxDb.Transaction trans = null;
            bool bOwnTrans = StartTransaction(ref trans);
            DbxDb.DBObject annoObj = null;
            DbxDb.DBObject targObj = null;
            try
            {
                annoObj = trans.GetObject(m_annoId, DbxDb.OpenMode.ForRead);
                targObj = trans.GetObject(targetId, DbxDb.OpenMode.ForRead);
                DbxDb.BlockReference br = annoObj as DbxDb.BlockReference;
                DbxDb.Entity target = targObj as DbxDb.Entity;
                if (null != br && null != target)
                {
                    // The stored flag is passed on so the orienting helper can treat a user-set
                    // rotation differently from a computed one.
                    ret_val = InternalOrthoAnnoUtils.OrientToTarget(br, target, m_bUserModifiedRotation);
                }
            }
            finally
            {
                if (annoObj != null) annoObj.Dispose();
                if (targObj != null) targObj.Dispose();
                // A transaction started here is committed only when orienting succeeded and
                // aborted otherwise; a caller's transaction is left for the caller to end.
                if (bOwnTrans) this.EndTransaction(trans, ret_val);
            }
            return ret_val;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool StartTransaction(ref DbxDb.Transaction trans)
        {
            DbxDb.Transaction tmpTrans;
            DbxDb.TransactionManager tm = m_annoId.Database.TransactionManager;
            tmpTrans = tm.TopTransaction;
            trans = tmpTrans;
            // Returns true only when a new transaction was started, and callers use that result to
            // decide whether to end it.
            bool created = (null == tmpTrans);
            if (created)
            {
                trans = tm.StartTransaction();
            }
            return created;
        }
        protected void EndTransaction(DbxDb.Transaction trans, [MarshalAs(UnmanagedType.U1)] bool bCommit)
        {
            if (null != trans)
            {
                if (bCommit)
                {
                    trans.Commit();
                }
                else
                {
                    trans.Abort();
                }
                trans.Dispose();
            }
        }
    }

}
