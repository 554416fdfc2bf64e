/*
 * Holds one row of a spec check result: the part's ObjectId, the shared wrapper for its native
 * spec part and an untyped pointer to the part's new value. UpdateCheckResults adds these items to
 * the Items of a PnP3dSpecCheckValue. Disposing an item disposes its shared spec part wrapper,
 * while the new-value pointer is only stored and returned.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    /// <summary>
    /// A spec check result item: the part, its shared spec part and the part's new value.
    /// </summary>
    public class PnP3dSpecCheckValueItem : IDisposable
    {
        internal unsafe PnP3dSpecCheckValueItem(ObjectId id, AcPp3dSpecPartMgdSharedPtr sharedObject, void* newValue)
        {
            m_partObjectId = id;
            m_3dSpecPartPointer = sharedObject;
            m_partNewValue = newValue;
        }

        private void ReleaseSpecPart()
        {
            // A null wrapper is allowed and simply skipped, so an item built without a spec part
            // can still be disposed.
            AcPp3dSpecPartMgdSharedPtr specPart = m_3dSpecPartPointer;
            if (specPart != null)
            {
                ((IDisposable)specPart).Dispose();
            }
        }

        /// <summary>
        /// The id of the part.
        /// </summary>
        public ObjectId PartObjectId
        {
            get { return m_partObjectId; }
            set { m_partObjectId = value; }
        }

        /// <summary>
        /// The new value for the part.
        /// </summary>
        public unsafe void* PartNewValue
        {
            get { return m_partNewValue; }
            set { m_partNewValue = value; }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseSpecPart();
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

        private AcPp3dSpecPartMgdSharedPtr m_3dSpecPartPointer;
        private ObjectId m_partObjectId;
        /// <summary>
        /// Dispose does not release this pointer, so the memory behind it has to stay valid for as
        /// long as callers read PartNewValue.
        /// </summary>
        private unsafe void* m_partNewValue;
    }
}
