// Stand-in for the native struct types that the parts pass by pointer. A pointer to an opaque object
// is a GCHandle to the managed stand-in object.
public struct AcDbEntity { }

public struct AcDbViewport { }
