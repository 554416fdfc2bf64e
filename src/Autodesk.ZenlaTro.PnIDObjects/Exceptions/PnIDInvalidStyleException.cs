/*
 * Same shape as the unknown style error but worded differently, so name 'X' reads Invalid Style
 * 'X'. LineSegmentAdder throws it when a name resolves to an invalid id.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDInvalidStyleException : PnIDStyleException
{

    public PnIDInvalidStyleException(string styleName, Exception innerException)
        : base(styleName, string.Format("Invalid Style '{0}'", styleName), innerException)
    {
        GC.KeepAlive(this);
    }

    public PnIDInvalidStyleException(string styleName)
        : base(styleName, string.Format("Invalid Style '{0}'", styleName))
    {
        GC.KeepAlive(this);
    }
}
