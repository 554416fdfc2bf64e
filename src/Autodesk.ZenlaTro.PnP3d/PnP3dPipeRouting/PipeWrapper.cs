/*
 * Managed wrapper over a native pipe. Each property and method gets the native pipe through
 * GetImpObj, makes one native call, then calls GC.KeepAlive so the wrapper cannot be collected
 * while that call runs. Length settings come in pairs, a length and a Use flag for each end, and
 * KeepExactLength, Asymmetric and Reverse all act on the same native pipe. FirstCreatedPort,
 * LastCreatedPort and CreatedIds only return stored references, which are null from construction
 * until something assigns the protected fields.
 */
using System;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnP3dPipeRouting
{
    /// <summary>
    /// The C# wrapper class for the AcPp3dPipe unmanaged wrapper.
    /// </summary>
    [Wrapper("AcPp3dPipeWrapper")]
    public class PipeWrapper : Pipe
    {
        #region Constructors and Destructor

        /// <summary>
        /// This method is called from internal methods that create this object as a replacement
        /// for an actual unmanaged pointer. The pointer provided is allocated and will
        /// need to be removed when no longer needed, but may be invalidated when allocating new
        /// points. The pointer passed in may not actually represent a valid object
        /// if the constructor fails.
        /// </summary>
        /// <param name="unmanagedPointer">Points to an unmanaged object</param>
        /// <param name="autoDelete">true if this object should be autodeleted; false otherwise</param>
        protected internal PipeWrapper(IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
            // Port and id results start empty, so reading them before they are assigned gives
            // null.
            m_FirstPort = null;          
            m_LastPort = null;
            m_CreatedIds = null;
        }
        #endregion
        #region private method implementation
        internal unsafe AcPp3dPipeWrapper* GetImpObj()
        {
            // The pointer is read from UnmanagedObject on every call rather than cached, so it
            // always follows what the base class currently holds.
            void* pRet = UnmanagedObject.ToPointer();
            GC.KeepAlive(this);
            return (AcPp3dPipeWrapper*)pRet;
        }
        #endregion

        #region Additional Properties

        public override unsafe PartSizeProperties PartSizeProperties
        {
            set
            {
                // Passes the value's own native pointer rather than copying its data, so value
                // must not be null; only the setter is overridden, and reads use the base getter.
                AcPp3dPartSizeProperties* props = (AcPp3dPartSizeProperties*)value.UnmanagedObject.ToPointer();
                Module1.AcPp3dSetPartSizeProperties(GetImpObj(), props);
                GC.KeepAlive(this);
            }
        }

        public virtual unsafe bool Asymmetric
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.AcPp3dGetAsymmetric(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                    Module1.AcPp3dSetAsymmetric(GetImpObj(), value);
                    GC.KeepAlive(this);
            }
        }

        public virtual unsafe double MaxLength
        {
            get
            {
                // MaxLength and MinLength are read-only here and are fetched from the native pipe
                // on each read.
                double result = Module1.AcPp3dGetMaxLength(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
        }

        public virtual unsafe double MinLength
        {
            get
            {
                double result = Module1.AcPp3dGetMinLength(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
        }

        public virtual unsafe double StartLength
        {
            set
            {
                // StartLength and EndLength are write-only; UseStartLength and UseEndLength are
                // the matching flags for each end.
                Module1.AcPp3dSetStartLength(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }

        public virtual unsafe bool UseStartLength
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                    Module1.AcPp3dSetUseStartLength(GetImpObj(), value); 
                    GC.KeepAlive(this);
            }
        }

        public virtual unsafe double EndLength
        {
            set
            {
                Module1.AcPp3dSetEndLength(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }

        public virtual unsafe bool UseEndLength
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                    Module1.AcPp3dSetUseEndLength(GetImpObj(), value); 
                    GC.KeepAlive(this); 
            }  
        }

        public virtual unsafe bool KeepExactLength
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.AcPp3dGetKeepExactLength(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.AcPp3dSetKeepExactLength(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }
        #endregion

        #region Additional Methods

        public unsafe void ClearPoints()
        {
            // Clears the native pipe's points only; the stored port and id results keep their
            // values.
            Module1.AcPp3dClearPoints(GetImpObj());
            GC.KeepAlive(this);
        }

        public unsafe void Reverse()
        {
            // Reverses the native pipe only; FirstCreatedPort and LastCreatedPort are not swapped.
            Module1.AcPp3dReverse(GetImpObj());
            GC.KeepAlive(this);
        }
        #endregion

        #region additional properties derived from -  Append()
        /// <summary>
        /// Gets the first created port information from the call to the Append() method.
        /// </summary>
        /// <returns>The Pair object containing the port information for the first created port.</returns>
        public Pair FirstCreatedPort
        {
            get
            {
                return m_FirstPort;
            }
        }
        /// <summary>
        /// Gets the last created port information from the call to the Append() method.
        /// </summary>
        /// <returns>The Pair object containing the port informatio for the last created port.</returns>
        public Pair LastCreatedPort
        {
            get
            {
                return m_LastPort;
            }
        }
        /// <summary>
        /// Gets the collection of created entities from the call to the Append() method.
        /// </summary>
        public ObjectId[] CreatedIds
        {
            get
            {
                return m_CreatedIds;
            }
        }
        #endregion
        protected Pair m_FirstPort;    // First created port
        protected Pair m_LastPort;     // Last created port
        /// <summary>
        /// CreatedIds returns this array reference as is, so callers see, and can change, the same
        /// array.
        /// </summary>
        protected ObjectId[] m_CreatedIds;
    }
}
