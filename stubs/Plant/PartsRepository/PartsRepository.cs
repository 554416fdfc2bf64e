// Stand-in for the plant parts repository and its long description styles; the parts only hold
// them in fields.
namespace Autodesk.ZenlaTro.PartsRepository
{
    public class PartsRepository
    {
    }

    public class LongDescriptionStyle
    {
    }
}
