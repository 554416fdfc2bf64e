// Stand-in for the CAD host's three scale factors.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Scale3d
    {
        public Scale3d(double factor)
        {
            X = Y = Z = factor;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}
