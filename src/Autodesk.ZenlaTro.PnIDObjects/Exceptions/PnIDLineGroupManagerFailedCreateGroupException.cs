/*
 * Keeps the group type that could not be created. The message uses the enum member name, and a
 * value with no named member prints as an empty string.
 */
using System;
using Autodesk.ZenlaTro.PnIDObjects;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDLineGroupManagerFailedCreateGroupException : PnIDLineGroupManagerException
{

    private GroupType mGroupType;

    public GroupType GroupType => mGroupType;

    public PnIDLineGroupManagerFailedCreateGroupException(GroupType type, _EPpDataLinksStatus errorStatus)
        : base(string.Format("Failed to create a group of type '{0}'", Enum.GetName(typeof(GroupType), type)), errorStatus)
    {
        mGroupType = type;
    }
}
