/*
 * Re-applies a style to an asset: a non-null style id becomes the asset's style, and the asset's
 * graphics are rebuilt from its style by inserting the style's symbol block. A style that is not
 * an AssetStyle throws PnIDInvalidStyleException.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.Exceptions;
using Autodesk.ZenlaTro.Styles;

namespace Autodesk.ZenlaTro.PnIDObjects;

public partial class InternalUtility
{

    internal static void ApplyStyleChanges(Asset asset, ObjectId newStyleId, int flags)
    {
        using (Transaction transaction = asset.Database.TransactionManager.StartTransaction())
        {
            transaction.GetObject(asset.ObjectId, OpenMode.ForWrite);
            if (!newStyleId.IsNull)
            {
                asset.StyleID = newStyleId;
            }
            Style style = (Style)transaction.GetObject(asset.StyleID, OpenMode.ForRead);
            AssetStyle assetStyle = style as AssetStyle;
            if (ReferenceEquals(null, assetStyle))
            {
                throw new PnIDInvalidStyleException(style.Name);
            }
            asset.BlockTableRecord = assetStyle.BlockId;
            transaction.Commit();
        }
    }
}
