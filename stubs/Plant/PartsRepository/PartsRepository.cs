// Stand-in for the plant parts repository: a catalog or spec of parts.
namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
    }
}
