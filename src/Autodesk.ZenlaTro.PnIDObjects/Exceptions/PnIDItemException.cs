/*
 * Base for errors about a single item, keeping its id. With no message given, id 3 reads Invalid
 * item '3'.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDItemException : PnIDException
{

    private int mItemId;

    public int ItemId => mItemId;

    public PnIDItemException(int itemId, string message)
        : base(message)
    {
        mItemId = itemId;
    }

    public PnIDItemException(int itemId)
        : base(string.Format("Invalid item '{0}'", itemId))
    {
        mItemId = itemId;
    }
}
