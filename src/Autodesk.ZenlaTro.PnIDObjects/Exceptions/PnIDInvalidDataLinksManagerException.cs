/*
 * Message-less error thrown when no data links manager is available on the UI thread.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDInvalidDataLinksManagerException : PnIDException
{
    public PnIDInvalidDataLinksManagerException()
    {
    }
}
