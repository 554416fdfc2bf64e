/*
 * The asset context and line group type kept by the exceptions that report them.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public enum AssetContext
{
}

public enum GroupType
{
}
