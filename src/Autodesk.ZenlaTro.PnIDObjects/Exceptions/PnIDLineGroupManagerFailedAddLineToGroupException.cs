namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDLineGroupManagerFailedAddLineToGroupException : PnIDLineGroupManagerException
{

    private int mGroupId;

    public int GroupId => mGroupId;

    public PnIDLineGroupManagerFailedAddLineToGroupException(int lineId, int groupId, _EPpDataLinksStatus errorStatus)
        : base(lineId, string.Format("Failed to add line '{0}' to group '{1}'", lineId, groupId), errorStatus)
    {
        mGroupId = groupId;
    }
}
