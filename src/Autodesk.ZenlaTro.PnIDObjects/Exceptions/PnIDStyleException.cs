/*
 * Base for style errors. It keeps the offending style name, exposed read-only as StyleName, next
 * to the usual message and inner exception.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDStyleException : PnIDException
{

    private string mStyleName;

    public string StyleName => mStyleName;

    public PnIDStyleException(string styleName, string message, Exception innerException)
        : base(message, innerException)
    {
        mStyleName = styleName;
    }

    public PnIDStyleException(string styleName, string message)
        : base(message)
    {
        mStyleName = styleName;
    }

    /// <summary>
    /// This form leaves the message to the Exception default text.
    /// </summary>
    public PnIDStyleException(string styleName)
    {
        mStyleName = styleName;
    }
}
