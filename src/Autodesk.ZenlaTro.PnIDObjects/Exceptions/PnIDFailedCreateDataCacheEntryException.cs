/*
 * Error for a failed data cache entry creation. It uses a fixed default message unless the caller
 * supplies one.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedCreateDataCacheEntryException : PnIDException
{

    public PnIDFailedCreateDataCacheEntryException(string message)
        : base(message)
    {
    }

    public PnIDFailedCreateDataCacheEntryException()
        : base("Failed to create data cache entry for entity")
    {
    }
}
