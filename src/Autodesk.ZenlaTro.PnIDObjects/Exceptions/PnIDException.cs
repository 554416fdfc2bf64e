/*
 * Root of the P&ID exception hierarchy, so catching it also catches every more specific P&ID error
 * built on it here.
 */
using System;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDException : Exception
{

    public PnIDException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public PnIDException(string message)
        : base(message)
    {
    }

    public PnIDException()
    {
    }
}
