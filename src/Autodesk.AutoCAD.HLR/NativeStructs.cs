/// <summary>
/// Size fixes the byte count at 12, while the int field only sets 4-byte alignment. Changing Size
/// breaks the match with the native layout.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12)]
internal unsafe struct NativeBlock12 {
    
    /// <summary>
    /// The int spans bytes 0 to 3 and gives 4-byte alignment; bytes 4 to 11 of the 12 have no
    /// managed field.
    /// </summary>
    private int data;
}

/// <summary>
/// The 24-byte blocks share a size but not a type. NativeDBObjectCollection and
/// NativeObjectIdCollection are cast to different collection pointers, so they cannot be swapped.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeDBObjectCollection {
    
    /// <summary>
    /// A long at offset 0 covers 8 of the 24 bytes, which are three longs in all, and gives the
    /// struct 8-byte alignment.
    /// </summary>
    private long data;
}

/// <summary>
/// NativeCppClass marks the type as describing an unmanaged type; its only member is one long at
/// offset 0.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24C {
    
    private long data;
}

/// <summary>
/// Identical in layout to NativeBlock24C but a separate type, so a pointer to one needs an explicit
/// cast to pass as the other.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24D {
    
    private long data;
}

/// <summary>
/// Another 24-byte block, 8-byte aligned through its long field, with 16 trailing bytes that no
/// managed field names.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24E {
    
    private long data;
}

/// <summary>
/// Used as the pointer type for ObjectIdCollection contents in the ObjectIds and InputEntityIds
/// getters.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeObjectIdCollection {
    
    /// <summary>
    /// The field fills bytes 0 to 7; bytes 8 to 23 exist only as layout size.
    /// </summary>
    private long data;
}

/// <summary>
/// A 24-byte block whose layout matches NativeBlock24C byte for byte; only the type name tells them
/// apart.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24M {
    
    private long data;
}

/// <summary>
/// Sequential layout with Size 24: the runtime reserves 24 bytes even though the field declares
/// only 8.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24H {
    
    private long data;
}

/// <summary>
/// 24 bytes and 8-byte aligned; unlike the odd-sized blocks further down, it carries no
/// UnsafeValueType.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24I {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24J {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24K {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24G {
    
    private long data;
}

/// <summary>
/// Last of the 24-byte run; its long sets 8-byte alignment and covers a third of the bytes.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NativeBlock24L {
    
    private long data;
}

/// <summary>
/// Nine ints make these 36 bytes; NativeBlock36 has the same size but a long field, 8-byte
/// alignment and UnsafeValueType.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
internal unsafe struct NativeBlock36B {
    
    private int data;
}

/// <summary>
/// 28 bytes is seven ints, so the int field's 4-byte alignment divides the size evenly.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=28)]
internal unsafe struct NativeBlock28B {
    
    private int data;
}

/// <summary>
/// UnsafeValueType marks the struct as holding a fixed buffer that could overrun, so the runtime
/// adds overrun checks around stack copies of it. Size 41 is not a multiple of the 8-byte field,
/// and only Size sets the length.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=41)]
internal unsafe struct NativeBlock41 {
    
    /// <summary>
    /// The long gives 8-byte alignment and spans bytes 0 to 7; the remaining 33 of the 41 bytes
    /// have no managed field.
    /// </summary>
    private long data;
}

/// <summary>
/// Size 48 is exactly six longs. The single field still only sets the alignment.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
internal unsafe struct NativeBlock48 {
    
    /// <summary>
    /// The long covers the first of six 8-byte slots; bytes 8 to 47 have no managed field.
    /// </summary>
    private long data;
}

/// <summary>
/// 40 bytes is exactly five longs; it carries UnsafeValueType like NativeBlock41, so stack copies
/// get the same overrun checks.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
internal unsafe struct NativeBlock40 {
    
    private long data;
}

/// <summary>
/// 20 bytes is five ints; same declaration as NativeBlock20 under another name.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20)]
internal unsafe struct NativeBlock20B {
    
    private int data;
}

/// <summary>
/// Matches NativeBlock28B member for member; the two stay distinct types with separate pointer
/// types.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=28)]
internal unsafe struct NativeBlock28 {
    
    private int data;
}

/// <summary>
/// 52 bytes is six longs plus 4 bytes, so the size is not a multiple of the long that sets its
/// alignment.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=52)]
internal unsafe struct NativeBlock52 {
    
    private long data;
}

/// <summary>
/// 50 bytes is six longs plus 2; the long field still places the struct on an 8-byte boundary.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=50)]
internal unsafe struct NativeBlock50 {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20)]
internal unsafe struct NativeBlock20 {
    
    private int data;
}

/// <summary>
/// 37 = 4 × 8 + 5: the size ends 5 bytes into a fifth long-sized slot.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=37)]
internal unsafe struct NativeBlock37 {
    
    private long data;
}

/// <summary>
/// 38 = 4 × 8 + 6; like the other UnsafeValueType blocks, its length comes from Size, not from its
/// one field.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=38)]
internal unsafe struct NativeBlock38 {
    
    private long data;
}

/// <summary>
/// 34 bytes, four longs plus 2; because of UnsafeValueType the runtime checks stack copies for
/// overruns.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=34)]
internal unsafe struct NativeBlock34 {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=42)]
internal unsafe struct NativeBlock42 {
    
    private long data;
}

/// <summary>
/// 43 bytes, five longs plus 3, 8-byte aligned through the long field.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=43)]
internal unsafe struct NativeBlock43 {
    
    private long data;
}

/// <summary>
/// 44 bytes with a long field and UnsafeValueType; NativeBlock44B has the same size but an int
/// field, 4-byte alignment and no such attribute.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=44)]
internal unsafe struct NativeBlock44 {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=45)]
internal unsafe struct NativeBlock45 {
    
    private long data;
}

/// <summary>
/// 46 bytes, five longs plus 6, with the same overrun checks as the other UnsafeValueType blocks.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=46)]
internal unsafe struct NativeBlock46 {
    
    private long data;
}

/// <summary>
/// 39 bytes, four longs plus 7, which is one byte short of NativeBlock40.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=39)]
internal unsafe struct NativeBlock39 {
    
    private long data;
}

/// <summary>
/// 36 bytes, four longs plus 4; the long field sets 8-byte alignment.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
internal unsafe struct NativeBlock36 {
    
    private long data;
}

/// <summary>
/// 33 bytes, four longs plus 1: the smallest of the blocks here that carry UnsafeValueType.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=33)]
internal unsafe struct NativeBlock33 {
    
    private long data;
}

/// <summary>
/// Opaque 120-byte native color. Its contents are not reachable from managed code.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=120)]
internal unsafe struct AcCmColor {
    
    /// <summary>
    /// 120 bytes is fifteen longs; the field spans only the first 8.
    /// </summary>
    private long data;
}

/// <summary>
/// 8 bytes, which is one long or one pointer in size.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal unsafe struct AcCmColorBase {
    
    /// <summary>
    /// The long fills all 8 bytes, so unlike the larger blocks no byte lies outside the field.
    /// </summary>
    private long data;
}

/// <summary>
/// 16 bytes, twice the size of AcCmColorBase; its long covers the first half.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcCmComplexColor {
    
    private long data;
}

/// <summary>
/// 4 bytes, the same size as its single int field.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
internal unsafe struct AcCmEntityColor {
    
    private int data;
}

/// <summary>
/// 4 bytes whose only field spans them all; the nested type below adds no field, so the outer size
/// stays 4.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
internal unsafe struct AcCmTransparency {
    
    private int data;
    
    /// <summary>
    /// Nested explicit layout that overlays the same 4 bytes at offset 0.
    /// </summary>
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit, Size=4)]
    internal unsafe struct AcCmTransparencyLayout {
        
        /// <summary>
        /// FieldOffset(0) puts the int at the start of the 4 bytes; with explicit layout every
        /// field needs such an offset.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        private int data;
    }
}

/// <summary>
/// 47 bytes, five longs plus 7, one byte short of NativeBlock48.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=47)]
internal unsafe struct NativeBlock47 {
    
    private long data;
}

/// <summary>
/// 57 bytes, seven longs plus 1, the largest of the UnsafeValueType blocks here.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=57)]
internal unsafe struct NativeBlock57 {
    
    private long data;
}

/// <summary>
/// 35 bytes, four longs plus 3; the long still sets 8-byte alignment.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=35)]
internal unsafe struct NativeBlock35 {
    
    private long data;
}

/// <summary>
/// 44 bytes is eleven ints, an exact multiple of the int field's 4-byte alignment.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=44)]
internal unsafe struct NativeBlock44B {
    
    private int data;
}

/// <summary>
/// Entity-type blocks are 16 bytes each. They are used only as pointer targets and never as values
/// to build in managed code.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb3dProfile {
    
    private long data;
}

/// <summary>
/// Same 16-byte, 8-byte-aligned shape as AcDb3dProfile.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb3dPolyline {
    
    private long data;
}

/// <summary>
/// 16 bytes as well; each of these types has its own name, so pointers to them do not convert
/// without a cast.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDbAbstractViewTable {
    
    private long data;
}

/// <summary>
/// Only 8 bytes, half the size of the 16-byte blocks around it; its long field fills the whole
/// struct.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal unsafe struct AcDbActionsToEvaluateCallback {
    
    private long data;
}

/// <summary>
/// 16 bytes: one long at offset 0 and one 8-byte slot after it with no field.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDbAbstractViewTableRecord {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb2LineAngularDimension {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb2dPolyline {
    
    private long data;
}

/// <summary>
/// 16 bytes like AcDb2dPolyline, but a distinct type.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb2dVertex {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb3PointAngularDimension {
    
    private long data;
}

/// <summary>
/// 16 bytes, the same size as AcDbAbstractViewTable and AcDbAbstractViewTableRecord.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDbAbstractViewTableIterator {
    
    private long data;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb3dPolylineVertex {
    
    private long data;
}

/// <summary>
/// Last of the 16-byte blocks; its long spans bytes 0 to 7.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct AcDb3dSolid {
    
    /// <summary>
    /// Bytes 8 to 15 lie past this field and have no managed name.
    /// </summary>
    private long data;
}
