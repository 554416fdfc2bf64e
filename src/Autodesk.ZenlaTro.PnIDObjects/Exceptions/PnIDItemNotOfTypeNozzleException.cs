/*
 * Item error whose message states that the given item id is not a nozzle.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDItemNotOfTypeNozzleException : PnIDItemException
{

    public PnIDItemNotOfTypeNozzleException(int itemId)
        : base(itemId, string.Format("The item '{0}' is not a nozzle.", itemId))
    {
    }
}
