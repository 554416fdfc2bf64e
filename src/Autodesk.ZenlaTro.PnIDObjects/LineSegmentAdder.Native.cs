/*
 * Init keeps the drawing and a line group manager for it, and every automation flag starts as
 * enableAutomations. Add puts a segment into model space and gives it a data-cache row; a line
 * group id of 0 or more puts it into that group. It returns the segment's data-cache id.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.Exceptions;

namespace Autodesk.ZenlaTro.PnIDObjects;

public partial class LineSegmentAdder
{

    private unsafe void Init(Database drawingDatabase, [MarshalAs(UnmanagedType.U1)] bool enableAutomations)
    {
        if (ReferenceEquals(null, drawingDatabase))
        {
            throw new ArgumentNullException("drawingDatabase");
        }
        m_mgdDatabase = drawingDatabase;
        m_pDb = (AcDbDatabase*)drawingDatabase.UnmanagedObject;
        m_pLineGroupMgr = PInvoke.LineGroupManager_create(m_pDb);
        m_MergeLines = enableAutomations;
        m_MergeGroups = enableAutomations;
        m_CreateConnections = enableAutomations;
        m_CreateNozzle = enableAutomations;
    }

    public unsafe int Add(LineSegment lineSegment, int lineGroupId)
    {
        if (ReferenceEquals(null, lineSegment))
        {
            throw new ArgumentNullException("lineSegment");
        }
        if (ReferenceEquals(null, m_mgdDatabase))
        {
            throw new PnIDInvalidDatabaseException();
        }
        AcPpDataLinksManager* pDataLinks = PInvoke.DataLinksManager_GetManagerLocalUIThread();
        if (pDataLinks == null)
        {
            throw new PnIDInvalidDataLinksManagerException();
        }
        using (Transaction transaction = m_mgdDatabase.TransactionManager.StartTransaction())
        {
            BlockTable blockTable = (BlockTable)transaction.GetObject(m_mgdDatabase.BlockTableId, OpenMode.ForRead);
            ((BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(lineSegment);
            int cacheId = PInvoke.createDataCacheEntry(pDataLinks, (AcDbObject*)lineSegment.UnmanagedObject);
            if (cacheId < 0)
            {
                throw new PnIDFailedCreateDataCacheEntryException();
            }
            if (lineGroupId >= 0)
            {
                _EPpDataLinksStatus status = PInvoke.LineGroupManager_addLineToGroup(m_pLineGroupMgr, cacheId, lineGroupId);
                if (status != _EPpDataLinksStatus.ePpDLOk)
                {
                    throw new PnIDLineGroupManagerFailedAddLineToGroupException(cacheId, lineGroupId, status);
                }
            }
            transaction.Commit();
            return cacheId;
        }
    }

    /// <summary>
    /// Frees the line group manager and drops the drawing, so a later Add throws
    /// PnIDInvalidDatabaseException.
    /// </summary>
    private unsafe void ReleaseNativeObjects()
    {
        if (m_pLineGroupMgr != null)
        {
            PInvoke.LineGroupManager_release(m_pLineGroupMgr);
            m_pLineGroupMgr = null;
        }
        m_pDb = null;
        m_mgdDatabase = null;
    }
}
