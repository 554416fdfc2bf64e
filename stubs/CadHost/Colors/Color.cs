// Stand-in for the CAD host's colour value; the parts only pass it on (null = by layer).
namespace Autodesk.AutoCAD.Colors
{
    public sealed class Color
    {
    }
}
