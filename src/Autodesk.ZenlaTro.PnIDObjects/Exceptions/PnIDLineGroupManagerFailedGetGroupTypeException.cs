/*
 * Line group error whose message names the line, so id 42 gives Failed to get group type of line
 * '42'.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDLineGroupManagerFailedGetGroupTypeException : PnIDLineGroupManagerException
{

    public PnIDLineGroupManagerFailedGetGroupTypeException(int lineId, _EPpDataLinksStatus errorStatus)
        : base(lineId, string.Format("Failed to get group type of line '{0}'", lineId), errorStatus)
    {
    }
}
