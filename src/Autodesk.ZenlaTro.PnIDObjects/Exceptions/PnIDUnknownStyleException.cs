/*
 * Raised for a style name that cannot be resolved. The message is built from the name, so 'Pump'
 * yields Unknown Style 'Pump', and the inner exception can keep the lookup failure.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDUnknownStyleException : PnIDStyleException
{

    public PnIDUnknownStyleException(string styleName, Exception innerException)
        : base(styleName, string.Format("Unknown Style '{0}'", styleName), innerException)
    {
        GC.KeepAlive(this);
    }

    public PnIDUnknownStyleException(string styleName)
        : base(styleName, string.Format("Unknown Style '{0}'", styleName))
    {
        GC.KeepAlive(this);
    }
}
