/*
 * Declares only a public parameterless constructor and holds no instance fields.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public class PnIDStyleUtils
{
    public PnIDStyleUtils()
    {
    }
}
