// Stand-in for the project manager's iso path helper: the open project's iso folder,
// <project folder>\Isometric, and the names of its style folders.
using System;
using System.IO;
using Autodesk.ZenlaTro.PlantInstance;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public static class PnPIsoPathHelper
    {
        /// <summary>Empty when no project is open.</summary>
        public static string GetIsoPath()
        {
            PlantProject project = PlantApplication.CurrentProject;
            return project == null ? string.Empty : Path.Combine(Path.GetDirectoryName(project.FileName), "Isometric");
        }

        public static string[] GetIsoTypes()
        {
            string isoPath = GetIsoPath();
            return Directory.Exists(isoPath) ? Array.ConvertAll(Directory.GetDirectories(isoPath), Path.GetFileName) : new string[0];
        }
    }
}
