// Stand-in for the native functions that the parts' mixed-mode code calls (one class, a file per
// part). Here: operator delete, which releases the GCHandle that stands for a native object.
using System;
using System.Runtime.InteropServices;

public static unsafe partial class Module1
{
    public static void delete(void* p, ulong size)
    {
        if (p != null)
            GCHandle.FromIntPtr((IntPtr)p).Free();
    }
}
