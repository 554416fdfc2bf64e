/*
 * The other half of the shared spec part wrapper: the native spec part is released once, by the
 * first of the items that share the wrapper to be disposed.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    internal partial class AcPp3dSpecPartMgdSharedPtr
    {
        private unsafe void ReleaseNative()
        {
            if (m_nativePtr != null)
            {
                Module1.delete(m_nativePtr, (ulong)sizeof(AcPp3dSpecPart));
                m_nativePtr = null;
            }
        }
    }
}
