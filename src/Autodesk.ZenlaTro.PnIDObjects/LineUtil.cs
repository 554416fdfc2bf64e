/*
 * Tests whether a native object id refers to a line segment by checking its runtime class against
 * the line segment class with isKindOf, so derived classes also match.
 */
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnIDObjects;

public class LineUtil
{

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsLineSegment(AcDbObjectId* lineId)
    {
        AcRxClass* classInstance = PInvoke.getClass(lineId);
        AcRxClass* lineSegmentClass = PInvoke.getLineSegmentClass();
        return PInvoke.isKindOf(classInstance, lineSegmentClass);
    }
}
