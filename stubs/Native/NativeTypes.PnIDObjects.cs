// Stand-in for the native struct types that the P&ID object library (003) passes by pointer. A
// pointer to an opaque object is a GCHandle to the managed stand-in object; AcDbObjectId holds the
// id value itself.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct AcDbObjectId
{
    public long m_id;
}

public struct AcRxClass { }

public struct AcDbObject { }

public struct AcPpDataLinksManager { }

public struct AcPpImpEntity { }

public struct AcPpLineGroupManager { }

public struct AcPpOffpageConnectionManager { }

public enum _EPpDataLinksStatus
{
    ePpDLOk = 0,
    ePpDLRowNotFound = 1,
}
