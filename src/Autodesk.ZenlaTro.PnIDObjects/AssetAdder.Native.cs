/*
 * The full Add, AddControlValve and AddNozzleToAsset overloads. A style name is resolved in the
 * adder's drawing. An asset goes into model space at its point, rotation and scale (the style's
 * ScaleFactor when the scale is zero) and inserts its style's symbol block; it gets a data-cache
 * row, whose id is returned. A nozzle, or a control valve's actuator, is placed on the asset whose
 * data-cache id is given; a nozzle only on an asset.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.Exceptions;

namespace Autodesk.ZenlaTro.PnIDObjects;

public partial class AssetAdder
{

    public unsafe int Add(Asset asset, int ownerAssetId)
    {
        if (ReferenceEquals(null, asset))
        {
            throw new ArgumentNullException("asset");
        }
        Scale3d defaultScale = GetDefaultScale(asset.StyleID);
        AcPpDataLinksManager* pDataLinks = PInvoke.DataLinksManager_GetManagerLocalUIThread();
        if (pDataLinks == null)
        {
            throw new PnIDInvalidDataLinksManagerException();
        }
        AcDbObjectId ownerId = default(AcDbObjectId);
        if (ownerAssetId >= 0 && !PInvoke.getObjectIdFromCacheId((AcDbDatabase*)m_drawingDatabase.UnmanagedObject, ownerAssetId, &ownerId))
        {
            throw new PnIDDatabaseObjectNotFoundForDataCacheEntryException(ownerAssetId);
        }
        if (asset.ScaleFactors.Equals(m_nullScale))
        {
            asset.ScaleFactors = defaultScale;
        }
        asset.OwnerAssetId = ownerAssetId;
        using (Transaction transaction = m_drawingDatabase.TransactionManager.StartTransaction())
        {
            BlockTable blockTable = (BlockTable)transaction.GetObject(m_drawingDatabase.BlockTableId, OpenMode.ForRead);
            ((BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(asset);
            InternalUtility.ApplyStyleChanges(asset);
            int cacheId = PInvoke.createDataCacheEntry(pDataLinks, asset.GetImpObj());
            if (cacheId < 0)
            {
                throw new PnIDFailedCreateDataCacheEntryException();
            }
            transaction.Commit();
            return cacheId;
        }
    }

    public int Add(Point3d insertionPoint, double rotationAngle, string styleName, Scale3d scale)
    {
        return Add(NewAsset(insertionPoint, rotationAngle, styleName, scale), -1);
    }

    /// <summary>
    /// Both styles are checked before anything is added. The actuator is placed on the body, and
    /// the body's id is returned.
    /// </summary>
    public int AddControlValve(Point3d insertionPoint, string bodyStyleName, string actuatorStyleName, double rotationAngle, Scale3d scale)
    {
        Asset body = NewAsset(insertionPoint, rotationAngle, bodyStyleName, scale);
        Asset actuator = NewAsset(insertionPoint, rotationAngle, actuatorStyleName, scale);
        int bodyId = Add(body, -1);
        Add(actuator, bodyId);
        return bodyId;
    }

    /// <summary>
    /// An owner that is found but is not an asset throws PnIDItemInvalidForNozzleConnectionException
    /// before anything is added.
    /// </summary>
    public unsafe int AddNozzleToAsset(int assetId, string nozzleStyleName, Point3d nozzleInsertionPointOnAsset, double nozzleRotationAngle, Scale3d scale)
    {
        Asset nozzle = NewAsset(nozzleInsertionPointOnAsset, nozzleRotationAngle, nozzleStyleName, scale);
        AcDbObjectId ownerId = default(AcDbObjectId);
        if (PInvoke.getObjectIdFromCacheId((AcDbDatabase*)m_drawingDatabase.UnmanagedObject, assetId, &ownerId) && !AssetUtil.IsAsset(&ownerId))
        {
            throw new PnIDItemInvalidForNozzleConnectionException(assetId);
        }
        return Add(nozzle, assetId);
    }

    /// <summary>
    /// An unknown name throws PnIDUnknownStyleException, and a style that is not an AssetStyle
    /// PnIDInvalidStyleException.
    /// </summary>
    private Asset NewAsset(Point3d insertionPoint, double rotationAngle, string styleName, Scale3d scale)
    {
        if (ReferenceEquals(null, m_drawingDatabase))
        {
            throw new PnIDInvalidDatabaseException();
        }
        ObjectId styleId;
        try
        {
            styleId = PnIDStyleUtils.GetStyleIdFromName(m_drawingDatabase, styleName);
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            throw new PnIDUnknownStyleException(styleName, ex);
        }
        if (!styleId.IsValid)
        {
            throw new PnIDInvalidStyleException(styleName);
        }
        Asset asset = new Asset();
        asset.Position = insertionPoint;
        asset.Rotation = rotationAngle;
        asset.StyleID = styleId;
        asset.ScaleFactors = scale.Equals(m_nullScale) ? GetDefaultScale(styleId) : scale;
        return asset;
    }
}
