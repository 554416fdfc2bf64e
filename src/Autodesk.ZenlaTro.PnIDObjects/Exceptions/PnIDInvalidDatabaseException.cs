/*
 * Message-less error thrown when an adder no longer holds a drawing database.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDInvalidDatabaseException : PnIDException
{
    public PnIDInvalidDatabaseException()
    {
    }
}
