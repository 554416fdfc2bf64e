// Stand-in for the native struct types that 006 passes by pointer: the drawing database, the drawing
// view window and the routing UI settings with their reactor. Each pointer is a GCHandle to the
// managed stand-in object.
public struct AcDbDatabase { }

public struct CView { }

public struct CWnd { }

public struct AcPp3dUISettings { }

public struct AcPp3dUISettingsReactorMgd { }
