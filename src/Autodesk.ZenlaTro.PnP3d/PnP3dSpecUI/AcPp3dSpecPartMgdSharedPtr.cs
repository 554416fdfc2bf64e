/*
 * Holds a raw native spec part pointer that several managed result items can share. GetPart hands
 * the pointer out unchanged. Dispose goes through ReleaseNative and suppresses finalization, and
 * Dispose(bool) calls ReleaseNative whichever flag it gets.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    internal partial class AcPp3dSpecPartMgdSharedPtr : IDisposable
    {
        unsafe public AcPp3dSpecPartMgdSharedPtr(AcPp3dSpecPart* nativePtr)
        {
            m_nativePtr = nativePtr;
            m_bDetached = false;
        }

        private void Dispose2()
        {
            ReleaseNative();
        }

        /// <summary>
        /// Gets the native spec part pointer.
        /// </summary>
        /// <returns>the nativePtr of type AcPp3dSpecPart</returns>
        unsafe public AcPp3dSpecPart* GetPart()
        {
            return m_nativePtr;
        }

        /// <param name="bDisposing"></param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            if (bDisposing)
            {
                ReleaseNative();
            }
            else
            {
                ReleaseNative();
            }
        }

        /// <summary>
        /// Releases the resources used by this class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Set only in the constructor and returned as is by GetPart.
        /// </summary>
        private unsafe AcPp3dSpecPart* m_nativePtr;
        private bool m_bDetached;
    }

}
