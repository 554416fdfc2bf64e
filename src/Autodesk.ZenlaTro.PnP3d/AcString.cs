/*
 * Declares a 48-byte native-layout string struct whose opaque storage is released through
 * NativeMethods.DestroyString, with a nested 1560-byte converter struct of the same opaque kind.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
public struct AcString
{
    private long storage;

    [SpecialName]
    public static  unsafe void ReleaseString(AcString* str)
    {
        NativeMethods.DestroyString(str);
    }
    
    [StructLayout(LayoutKind.Sequential, Size = 1560)]
    [NativeCppClass]
    [UnsafeValueType]
    internal struct UTF8converter
    {
        private long storage;
    }
}
#pragma warning restore 1591
