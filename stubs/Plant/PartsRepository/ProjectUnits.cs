// Stand-in for the plant parts library's units: the linear unit of the open project (the int value
// of Units) and the factor between two units.
using UnitsType = Autodesk.ZenlaTro.PartsRepository.Units;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public static partial class ProjectUnits
    {
        public static int CurrentLinearUnit { get; set; }
    }

    public partial class NominalDiameter
    {
        /// <summary>The factor that turns a length in one unit into the other: inch to mm is 25.4.</summary>
        public static double GetScale(UnitsType from, UnitsType to)
        {
            return (from == UnitsType.Metric ? 1.0 : 25.4) / (to == UnitsType.Metric ? 1.0 : 25.4);
        }
    }
}
