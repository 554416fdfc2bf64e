/*
 * Editor-hidden helper for re-applying a style to an asset. Both overloads forward to the
 * three-argument form with 0 as the last argument, and the one-argument form passes ObjectId.Null
 * as the style.
 */
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnIDObjects;

[EditorBrowsable(EditorBrowsableState.Never)]
[Browsable(false)]
public partial class InternalUtility
{
    private static int mArrIndex;

    public static void ApplyStyleChanges(Asset asset, ObjectId newStyleId)
    {
        ApplyStyleChanges(asset, newStyleId, 0);
    }

    public static void ApplyStyleChanges(Asset asset)
    {
        ApplyStyleChanges(asset, ObjectId.Null, 0);
    }
}
