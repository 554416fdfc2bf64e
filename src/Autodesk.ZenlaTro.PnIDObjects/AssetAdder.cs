/*
 * Places assets, control valves and nozzles into one drawing database. The Add, AddControlValve
 * and AddNozzleToAsset overloads fill in defaults, such as rotation 0.0, the zero scale held in
 * m_nullScale or an asset's CacheId, and forward to overloads that take every argument. The
 * constructor stores the database and the automation flag. Dispose drops the database reference,
 * after which GetDefaultScale throws PnIDInvalidDatabaseException. CreateConnectionAndNozzle
 * starts as the enableAutomations argument and can be changed between calls.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.Exceptions;
using Autodesk.ZenlaTro.Styles;

namespace Autodesk.ZenlaTro.PnIDObjects;

public partial class AssetAdder : IDisposable
{
    /// <summary>
    /// Set from enableAutomations in Init, and read and written through CreateConnectionAndNozzle.
    /// </summary>
    private bool m_CreateConnectionAndNozzle;

    private Database m_drawingDatabase;

    /// <summary>
    /// Scale3d(0.0) with every factor zero, passed by every overload that takes no scale.
    /// </summary>
    private Scale3d m_nullScale;

    /// <summary>
    /// enableAutomations seeds CreateConnectionAndNozzle, and a null database throws
    /// ArgumentNullException before any field is set.
    /// </summary>
    public AssetAdder(Database drawingDatabase, [MarshalAs(UnmanagedType.U1)] bool enableAutomations)
    {
        Init(drawingDatabase, enableAutomations);
    }

    /// <summary>
    /// Behaves the same as passing true for enableAutomations.
    /// </summary>
    public AssetAdder(Database drawingDatabase)
    {
        Init(drawingDatabase, enableAutomations: true);
    }

    /// <summary>
    /// Clears the database reference, just as Dispose(true) does.
    /// </summary>
    private void ReleaseDatabase()
    {
        m_drawingDatabase = null;
    }

    public int Add(Asset asset)
    {
        // -1 is passed as the second argument of the two-argument Add.
        return Add(asset, -1);
    }

    public int Add(Point3d insertionPoint, string styleName, Scale3d scale)
    {
        // Rotation is fixed at 0.0, while the caller's scale is kept.
        return Add(insertionPoint, 0.0, styleName, scale);
    }

    public int Add(Point3d insertionPoint, double rotationAngle, string styleName)
    {
        return Add(insertionPoint, rotationAngle, styleName, m_nullScale);
    }

    public int Add(Point3d insertionPoint, string styleName)
    {
        return Add(insertionPoint, 0.0, styleName, m_nullScale);
    }

    public int AddControlValve(Point3d insertionPoint, string bodyStyleName, string actuatorStyleName, double rotationAngle)
    {
        return AddControlValve(insertionPoint, bodyStyleName, actuatorStyleName, rotationAngle, m_nullScale);
    }

    public int AddControlValve(Point3d insertionPoint, string bodyStyleName, string actuatorStyleName)
    {
        return AddControlValve(insertionPoint, bodyStyleName, actuatorStyleName, 0.0, m_nullScale);
    }

    public int AddNozzleToAsset(int assetId, string nozzleStyleName, Point3d nozzleInsertionPointOnAsset, double nozzleRotationAngle)
    {
        return AddNozzleToAsset(assetId, nozzleStyleName, nozzleInsertionPointOnAsset, nozzleRotationAngle, m_nullScale);
    }

    public int AddNozzleToAsset(int assetId, string nozzleStyleName, Point3d nozzleInsertionPointOnAsset)
    {
        return AddNozzleToAsset(assetId, nozzleStyleName, nozzleInsertionPointOnAsset, 0.0, m_nullScale);
    }

    public int AddNozzleToAsset(Asset asset, string nozzleStyleName, Point3d nozzleInsertionPointOnAsset, double nozzleRotationAngle)
    {
        // Checked before CacheId is read, so a null asset throws ArgumentNullException instead of
        // NullReferenceException.
        if (ReferenceEquals(null, asset))
        {
            throw new ArgumentNullException("asset");
        }
        // The asset's CacheId is the integer id that the id-based overload expects.
        int result = AddNozzleToAsset(asset.CacheId, nozzleStyleName, nozzleInsertionPointOnAsset, nozzleRotationAngle, m_nullScale);
        GC.KeepAlive(this);
        return result;
    }

    public int AddNozzleToAsset(Asset asset, string nozzleStyleName, Point3d nozzleInsertionPointOnAsset)
    {
        if (ReferenceEquals(null, asset))
        {
            throw new ArgumentNullException("asset");
        }
        int result = AddNozzleToAsset(asset.CacheId, nozzleStyleName, nozzleInsertionPointOnAsset, 0.0, m_nullScale);
        GC.KeepAlive(this);
        return result;
    }

    public bool CreateConnectionAndNozzle
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_CreateConnectionAndNozzle;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_CreateConnectionAndNozzle = value;
        }
    }

    public Database DrawingDatabase => m_drawingDatabase;

    /// <summary>
    /// Only validation and field setup happen here, and the database is not opened.
    /// </summary>
    private void Init(Database drawingDatabase, [MarshalAs(UnmanagedType.U1)] bool enableAutomations)
    {
        if (ReferenceEquals(null, drawingDatabase))
        {
            throw new ArgumentNullException("drawingDatabase");
        }
        m_drawingDatabase = drawingDatabase;
        m_nullScale = new Scale3d(0.0);
        m_CreateConnectionAndNozzle = enableAutomations;
    }

    /// <summary>
    /// Reads the asset style's uniform scale, so a ScaleFactor of 2.5 yields Scale3d(2.5, 2.5,
    /// 2.5).
    /// </summary>
    private Scale3d GetDefaultScale(ObjectId styleId)
    {
        if (ReferenceEquals(null, m_drawingDatabase))
        {
            throw new PnIDInvalidDatabaseException();
        }
        Transaction transaction = m_drawingDatabase.TransactionManager.StartTransaction();
        try
        {
            DBObject styleObject = transaction.GetObject(styleId, OpenMode.ForRead, openErased: false);
            Style style = styleObject as Style;
            // An id that does not point to a Style throws InvalidOperationException, and a Style
            // that is not an AssetStyle throws PnIDInvalidStyleException.
            if (ReferenceEquals(null, style))
            {
                throw new InvalidOperationException("The styleId does not belong to a Style DBObject");
            }
            AssetStyle assetStyle = styleObject as AssetStyle;
            if (ReferenceEquals(null, assetStyle))
            {
                throw new PnIDInvalidStyleException(style.Name);
            }
            Scale3d scale = new Scale3d(assetStyle.ScaleFactor);
            GC.KeepAlive(this);
            return scale;
        }
        finally
        {
            // Commit and Dispose run even when one of the checks above throws, and the transaction
            // only reads.
            if (!ReferenceEquals(null, transaction))
            {
                transaction.Commit();
                transaction.Dispose();
            }
        }
    }

    /// <summary>
    /// Only releases the database reference, and does nothing when disposing is false.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            m_drawingDatabase = null;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
