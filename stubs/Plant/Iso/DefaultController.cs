// Stand-in for the iso library's default controller.
namespace Autodesk.ZenlaTro.Iso
{
    public class DefaultController : Core.Controller
    {
    }
}
