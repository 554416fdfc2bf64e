// Stand-in for the native custom entity that 009's proxy wrapper stands for; its pointer is a
// GCHandle to the managed wrapper.
public struct PnPDwg2dProxyEntity { }
