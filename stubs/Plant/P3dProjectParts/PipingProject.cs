// Stand-in for the plant application's piping project part: its units and its equipment
// snapshot folder, as the project file gives them.
using System;
using System.Xml.Linq;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.P3dProjectParts
{
    public partial class PipingProject : Project
    {
        internal PipingProject(PlantProject owner, XElement part) : base(owner, part)
        {
            string units = (string)part.Attribute("ProjectUnitsType");
            ProjectUnitsType = units == null ? ProjectUnitsType.Imperial : (ProjectUnitsType)Enum.Parse(typeof(ProjectUnitsType), units, true);
            EquipmentSnapshotDirectory = PathAttribute(part, "EquipmentSnapshotDirectory");
        }

        public ProjectUnitsType ProjectUnitsType { get; }

        public string EquipmentSnapshotDirectory { get; }
    }
}
