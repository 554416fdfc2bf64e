// Stand-in for the geometry of a repository part: the script (name) of its content domain and its
// parameter definition "k=v,k=v".
namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartGeometry
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Definition { get; set; }
    }
}
