/*
 * Item error for a data cache entry, given by its id, whose associated database object cannot be
 * found.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDDatabaseObjectNotFoundForDataCacheEntryException : PnIDItemException
{

    public PnIDDatabaseObjectNotFoundForDataCacheEntryException(int itemId)
        : base(itemId, string.Format("Associated database object not found for data cache entry '{0}'", itemId))
    {
    }
}
