// Stand-in for the plant application's project manager: a project part of the open plant project.
namespace Autodesk.ZenlaTro.ProjectManager
{
    public class Project
    {
    }
}
