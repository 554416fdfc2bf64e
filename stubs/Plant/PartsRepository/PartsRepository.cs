// Stand-in for the plant parts repository (a catalog or spec of parts) and its long description
// styles; the parts only hold the styles in fields.
namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
    }

    public class LongDescriptionStyle
    {
    }
}
