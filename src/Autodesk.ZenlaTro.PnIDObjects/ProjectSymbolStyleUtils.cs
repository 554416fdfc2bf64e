/*
 * Declares only a public parameterless constructor and holds no instance state.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public class ProjectSymbolStyleUtils
{
    public ProjectSymbolStyleUtils()
    {
    }
}
