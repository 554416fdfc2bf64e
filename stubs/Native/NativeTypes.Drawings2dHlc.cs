// Stand-in for the native types of 011's hidden-line class and view context: the hidden-line
// collector, a runtime object, and the records of the view context's index and its links.
public struct AsdkHlrCollector { }

public struct AcRxObject { }

public struct NativeRecord16G { }

public struct NativeRecord16F { }

public struct NativeRecord8A { }

public struct NativeRecord8B { }

public struct IndexLink { }
