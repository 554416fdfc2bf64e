/*
 * Builds P&ID line segments in a drawing database. The vertex-based Add overloads validate the
 * points and resolve a style name to a style ObjectId. They then copy the points into a new
 * LineSegment and pass it to Add(LineSegment, int) with a line group id, or -1 when none is given.
 * MergeLines, MergeGroups, CreateConnections and CreateNozzle are plain flags a caller can set
 * between adds. DataManager looks up the project's data links manager on every read.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Exceptions;

namespace Autodesk.ZenlaTro.PnIDObjects;

public partial class LineSegmentAdder : IDisposable
{
    /// <summary>
    /// Style name used whenever a caller passes a null or empty style name.
    /// </summary>
    private static string mgdDefaultStyleName = "Primary Style";

    private Database m_mgdDatabase;

    private unsafe AcDbDatabase* m_pDb;

    private unsafe AcPpLineGroupManager* m_pLineGroupMgr;

    private bool m_MergeLines;

    private bool m_MergeGroups;

    private bool m_CreateConnections;

    private bool m_CreateNozzle;

    /// <summary>
    /// enableAutomations is passed to Init, and the one-argument constructor passes true.
    /// </summary>
    public LineSegmentAdder(Database drawingDatabase, [MarshalAs(UnmanagedType.U1)] bool enableAutomations)
    {
        Init(drawingDatabase, enableAutomations);
    }

    public LineSegmentAdder(Database drawingDatabase)
    {
        Init(drawingDatabase, enableAutomations: true);
    }

    /// <summary>
    /// -1 is passed as the line group id when the caller gives none.
    /// </summary>
    public int Add(LineSegment lineSegment)
    {
        return Add(lineSegment, -1);
    }

    public int Add(Point3dCollection vertices, string styleName, int lineGroupId)
    {
        // Checks run in this order: null vertices, then fewer than two points, then the style
        // lookup. A one-point list therefore fails before any style is resolved.
        if (ReferenceEquals(null, vertices))
        {
            throw new ArgumentNullException("vertices");
        }
        int count = vertices.Count;
        if (count < 2)
        {
            throw new ArgumentException("vertices must consist of at least 2 points");
        }
        if (string.IsNullOrEmpty(styleName))
        {
            styleName = mgdDefaultStyleName;
        }
        ObjectId styleId = default(ObjectId);
        // A lookup failure becomes PnIDUnknownStyleException with the original exception as its
        // inner exception. A returned id that is not valid becomes PnIDInvalidStyleException.
        try
        {
            styleId = PnIDStyleUtils.GetStyleIdFromName(styleName, staleObjId: false);
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            throw new PnIDUnknownStyleException(styleName, ex);
        }
        if (!styleId.IsValid)
        {
            throw new PnIDInvalidStyleException(styleName);
        }
        LineSegment lineSegment = new LineSegment();
        int index = 0;
        // count is at least 2 here, so the loop body always runs.
        if (0 < count)
        {
            // Points are copied by index in order, so three points land at vertex indexes 0, 1 and
            // 2.
            do
            {
                lineSegment.AddVertexAt(index, vertices[index]);
                index++;
            }
            while (index < count);
        }
        // The resolved style id is set before the segment is passed on with the caller's group id.
        lineSegment.StyleID = styleId;
        GC.KeepAlive(this);
        return Add(lineSegment, lineGroupId);
    }

    public int Add(Point3dCollection vertices, int lineGroupId)
    {
        // Passes the default style name directly, so no fallback is needed.
        return Add(vertices, mgdDefaultStyleName, lineGroupId);
    }

    public int Add(Point3dCollection vertices, string styleName)
    {
        return Add(vertices, styleName, -1);
    }

    public int Add(Point3dCollection vertices)
    {
        // The null style name falls back to the default style inside the three-argument Add.
        return Add(vertices, null, -1);
    }

    public unsafe DataLinksManager DataManager
    {
        get
        {
            // Gets the native manager for the UI thread, and a null result throws
            // PnIDInvalidDataLinksManagerException.
            AcPpDataLinksManager* pDataLinks = PInvoke.DataLinksManager_GetManagerLocalUIThread();
            if (pDataLinks == null)
            {
                throw new PnIDInvalidDataLinksManagerException();
            }
            // The project name comes back as a null-terminated native string. It is copied into a
            // managed string that selects the matching managed manager.
            DataLinksManager result = DataLinksManager.GetManager(new string(PInvoke.getProjectName(pDataLinks)));
            GC.KeepAlive(this);
            return result;
        }
    }

    public bool MergeLines
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_MergeLines;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_MergeLines = value;
        }
    }

    public bool MergeGroups
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_MergeGroups;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_MergeGroups = value;
        }
    }

    public bool CreateConnections
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_CreateConnections;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_CreateConnections = value;
        }
    }

    public bool CreateNozzle
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_CreateNozzle;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_CreateNozzle = value;
        }
    }

    /// <summary>
    /// Native objects are released only on explicit Dispose, and disposing false does nothing.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseNativeObjects();
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
