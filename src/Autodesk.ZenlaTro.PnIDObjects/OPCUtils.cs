/*
 * Declares only a public parameterless constructor and holds no state.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public class OPCUtils
{
    public OPCUtils()
    {
    }
}
