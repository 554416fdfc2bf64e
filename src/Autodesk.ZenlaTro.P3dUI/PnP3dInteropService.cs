/*
 * An empty public class with no members or behavior defined here.
 */
namespace Autodesk.ZenlaTro.P3dUI
{
    public class PnP3dInteropService
    {
    }

}
