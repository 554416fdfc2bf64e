// Stand-in for the plant application: the one open plant project, read from the project file
// (Project.xml) in a project folder.
using System.IO;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.PlantInstance
{
    public static class PlantApplication
    {
        /// <summary>The open project, or null when none is open.</summary>
        public static PlantProject CurrentProject { get; private set; }

        /// <summary>Set while the application works on the project; other plant commands must wait.</summary>
        public static bool IsBusy { get; set; }

        /// <summary>The part of the open project with that name, or null.</summary>
        public static Project ProjectPart(string name)
        {
            return CurrentProject?.ProjectParts[name];
        }

        /// <summary>Opens the project whose Project.xml is in the folder, closing any open one.</summary>
        public static PlantProject OpenProject(string folder)
        {
            CloseProject();
            CurrentProject = new PlantProject(Path.Combine(Path.GetFullPath(folder), "Project.xml"));
            return CurrentProject;
        }

        public static void CloseProject()
        {
            CurrentProject?.Close();
            CurrentProject = null;
        }
    }
}
