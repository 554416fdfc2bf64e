// Stand-in for the plant application's P&ID drawing checker, its review dialog and the S-line
// regroup command.
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnIDObjects;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.PnPUtilMgd
{
    public static class PnPProjectUtils
    {
        /// <summary>The name of the open project's part that has the drawing, or "".</summary>
        public static string GetProjectPartTypeFromDrawingFile(Database database)
        {
            PlantProject project = PlantApplication.CurrentProject;
            if (project != null)
            {
                foreach (Project part in project.ProjectParts)
                {
                    if (part.DataLinksManager.GetDrawingId(database) != -1)
                        return project.ProjectPartName(part);
                }
            }
            return "";
        }
    }

    public static class DrawingCheckerUtils
    {
        public static bool m_bCancel;

        public static List<AnnotationCheckInfo> CheckAnnotations(Database database)
        {
            return new List<AnnotationCheckInfo>();
        }

        public static bool UpdateAnnotations()
        {
            return false;
        }

        public static void DrawRevisionClouds(List<AnnotationCheckInfo> infos) { }
    }

    public class DwgCheckerReview : Form
    {
        public DwgCheckerReview(List<AnnotationCheckInfo> infos) { }
    }

    public static class SlineRegroupCommand
    {
        public static void runSlineRegroup(string commandName) { }

        public static void runSlineRegroupCLI(string commandName) { }
    }
}
