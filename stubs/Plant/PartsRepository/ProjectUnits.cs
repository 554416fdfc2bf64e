// Stand-in for the plant parts library's units: the linear unit of the open project (the int value
// of Units: mm for a metric piping part, else inch) and the factor between two units.
using Autodesk.ZenlaTro.P3dProjectParts;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;
using UnitsType = Autodesk.ZenlaTro.PartsRepository.Units;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public static partial class ProjectUnits
    {
        public static int CurrentLinearUnit
        {
            get
            {
                PipingProject piping = PlantApplication.ProjectPart("Piping") as PipingProject;
                bool metric = piping != null && piping.ProjectUnitsType != ProjectUnitsType.Imperial;
                return (int)(metric ? UnitsType.Metric : UnitsType.English);
            }
        }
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
