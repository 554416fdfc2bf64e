/*
 * Opaque 48-byte sequential view of a native string. Its only member, Deallocate, forwards to the
 * native release.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct AcString
{
    private long m_data;

    [SpecialName]
    public unsafe static void Deallocate(AcString* str)
    {
        PInvoke.AcString_Deallocate(str);
    }
}
