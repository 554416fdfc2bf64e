// Stand-in for the native struct types that the parts pass by pointer. A pointer to an opaque object
// is a GCHandle to the managed stand-in object; AcDbObjectId holds the id value itself.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct AcDbObjectId
{
    public long m_id;
}

public struct AcPp3dSpecPart { }

public struct AcPpDataLinksManager { }

namespace Acad
{
    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput = 4,
    }
}

public struct AcDbEntity { }

public struct AcDbViewport { }
