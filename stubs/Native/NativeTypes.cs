// Stand-in for the native struct types that the parts pass by pointer. A pointer to an opaque object
// is a GCHandle to the managed stand-in object.
public struct AcPp3dSpecPart { }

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
