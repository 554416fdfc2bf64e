// Stand-in for the native P&ID objects of a drawing. An asset is an insert of its style's symbol
// block, a line segment a run of vertices; each keeps its style and the id of its data-cache row
// (-1 until it has one). An asset also keeps its style-override flags and the asset it is placed
// on, a line segment its line group. 003's managed classes derive from these, so that a managed
// P&ID object is its own native object. Also the line group manager of a drawing and the P&ID
// reactors, which hear of each P&ID object that gets its data-cache row unless they are silenced.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

public interface IPnIdEntity
{
    ObjectId StyleID { get; set; }
    int CacheId { get; set; }
}

public class PnIdAsset : BlockReference, IPnIdEntity
{
    private ObjectId m_styleId;
    private int m_cacheId = -1;
    private int m_styleOverrideFlags;
    private int m_ownerAssetId = -1;

    public PnIdAsset() : base(Point3d.Origin, ObjectId.Null) { }

    public ObjectId StyleID
    {
        get => m_styleId;
        set => SetField(ref m_styleId, value);
    }

    public int CacheId
    {
        get => m_cacheId;
        set => SetField(ref m_cacheId, value);
    }

    public int StyleOverrideFlags
    {
        get => m_styleOverrideFlags;
        set => SetField(ref m_styleOverrideFlags, value);
    }

    /// <summary>The cache id of the asset this one is placed on (a nozzle's equipment, an actuator's body), or -1.</summary>
    public int OwnerAssetId
    {
        get => m_ownerAssetId;
        set => SetField(ref m_ownerAssetId, value);
    }
}

public class PnIdLineSegment : Entity, IPnIdEntity
{
    private ObjectId m_styleId;
    private int m_cacheId = -1;
    private int m_groupId = -1;
    // Replaced on each change, never changed in place, so that an undo record keeps its own.
    private Point3d[] m_vertices = new Point3d[0];

    public ObjectId StyleID
    {
        get => m_styleId;
        set => SetField(ref m_styleId, value);
    }

    public int CacheId
    {
        get => m_cacheId;
        set => SetField(ref m_cacheId, value);
    }

    /// <summary>The data-cache id of the line group the segment is in, or -1.</summary>
    public int GroupId
    {
        get => m_groupId;
        set => SetField(ref m_groupId, value);
    }

    public int NumberOfVertices => m_vertices.Length;

    public Point3d GetVertexAt(int index) => m_vertices[index];

    public void AddVertexAt(int index, Point3d point)
    {
        List<Point3d> vertices = new List<Point3d>(m_vertices);
        vertices.Insert(index, point);
        SetField(ref m_vertices, vertices.ToArray());
    }
}

public class PnIdLineGroupManager
{
    internal PnIdLineGroupManager(Database database)
    {
        Database = database;
    }

    public Database Database { get; }
}

public static class PnIdReactors
{
    internal static int s_silenced;

    public static event Action<ObjectId> ObjectAdded;

    internal static void Notify(ObjectId id)
    {
        if (s_silenced == 0)
            ObjectAdded?.Invoke(id);
    }
}
