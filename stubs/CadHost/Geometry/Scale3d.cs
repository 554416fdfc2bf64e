// Stand-in for the CAD host's scale factors; the parts read the uniform factor as X.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Scale3d
    {
        public Scale3d(double factor)
        {
            X = factor;
        }

        public double X { get; }
    }
}
