// Stand-in for the CAD host's geometric tolerance: vector (angle/length) and point (distance) limits.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }
        public double EqualPoint { get; }

        public static Tolerance Global => new Tolerance(1e-10, 1e-10);
    }
}
