// Stand-in for the native helpers of 008's interop mapping: the no-op value check and the fixed
// name of the class map that holds the size mapping.
using System;
using System.Runtime.InteropServices;

public static unsafe partial class Module1
{
    private static readonly IntPtr s_sizeMapKey = Marshal.StringToHGlobalUni("PnPSizeMap");

    public static void CheckValue(object value) { }

    public static char* sizeMapKey() => (char*)s_sizeMapKey;
}
