/*
 * Opaque 16-byte value matching a native exception_ptr; its single field holds 8 bytes, and
 * StructLayout Size pads the struct to 16, while Destroy hands a pointer to Module1.
 */
namespace std {
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    internal unsafe struct exception_ptr {
        
        private long data;
        
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static void Destroy(exception_ptr* pointer) {
            Module1.DestroyExceptionPtr(pointer);
        }
    }
}
