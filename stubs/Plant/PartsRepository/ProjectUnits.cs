// Stand-in for the plant parts library's project units: the linear unit of the open project's
// Piping part (inches for an imperial project, else millimetres), as a Units value.
using Autodesk.ZenlaTro.P3dProjectParts;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public static partial class ProjectUnits
    {
        public static int CurrentLinearUnit
        {
            get
            {
                PipingProject piping = PlantApplication.ProjectPart("Piping") as PipingProject;
                return (int)(piping == null || piping.ProjectUnitsType == ProjectUnitsType.Imperial ? Units.English : Units.Metric);
            }
        }
    }
}
