/*
 * Item error raised when a nozzle's target is a schematic line or a non-engineering item. The item
 * id appears in the message.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDItemInvalidForNozzleConnectionException : PnIDItemException
{
    public PnIDItemInvalidForNozzleConnectionException(int itemId)
        : base(itemId, string.Format("A nozzle cannot be placed on a schematic line or a non-engineering item '{0}' .", itemId))
    {
    }
}
