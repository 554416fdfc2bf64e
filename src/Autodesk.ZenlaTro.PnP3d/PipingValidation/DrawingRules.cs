/*
 * The other halves of the piping rules: each rule gives the framework its description, its own
 * ConstGuid as the Guid and its name.
 */
namespace Autodesk.ZenlaTro.PipingValidation
{
    partial class DisconnectedRule
    {
        public DisconnectedRule() : base("Finds parts with a port that is not connected.", ConstGuid(), "Disconnected parts")
        {
        }
    }

    partial class PropertyMismatchRule
    {
        public PropertyMismatchRule() : base("Finds connected parts whose properties differ.", ConstGuid(), "Property mismatch")
        {
        }
    }

    partial class PlaceholderRule
    {
        public PlaceholderRule() : base("Finds placeholder parts.", ConstGuid(), "Placeholders")
        {
        }
    }
}
