/*
 * Plain data record for one external reference, holding its file name, path, GUID, parent and
 * owner names, resolve and nesting flags, and integer counters and status.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public class XrefData
{
    public string msFileName;

    public string msFilePath;

    public string msGuid;

    public string msParent;

    public bool mbResolved;

    public bool mbNested;

    public int mnOut;

    public int mnIn;

    public int mnXrefStatus;

    public int mnNodeGraphIndex;

    public string msOwnerName;

    /// <summary>
    /// Strings start as null and the flags as false, while the int fields keep their default of
    /// zero.
    /// </summary>
    public XrefData()
    {
        msFileName = null;
        msFilePath = null;
        msParent = null;
        msGuid = null;
        msOwnerName = null;
        mbResolved = false;
        mbNested = false;
    }
}
