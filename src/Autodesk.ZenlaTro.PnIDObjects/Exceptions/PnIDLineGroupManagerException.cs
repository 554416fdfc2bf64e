/*
 * Base for line group failures. It keeps the line id and the data links status code that came back
 * from the failed group operation.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDLineGroupManagerException : PnIDException
{

    private int mLineId;

    private _EPpDataLinksStatus mErrorStatus;

    public int LineId => mLineId;

    public _EPpDataLinksStatus ErrorStatus => mErrorStatus;

    public PnIDLineGroupManagerException(int lineId, string message, _EPpDataLinksStatus errorStatus)
        : base(message)
    {
        mLineId = lineId;
        mErrorStatus = errorStatus;
    }

    /// <summary>
    /// This form sets no line id, so LineId stays 0.
    /// </summary>
    public PnIDLineGroupManagerException(string message, _EPpDataLinksStatus errorStatus)
        : base(message)
    {
        mErrorStatus = errorStatus;
    }
}
