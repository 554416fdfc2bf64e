/*
 * Managed wrappers for elbow-like pipe parts and for bend size configuration. ElbowWrapper keeps
 * its size properties on the managed side and calls the native elbow for asymmetry and reversal.
 * CutbackElbow adds the cut angle and outer diameter, and BentPipe, built on CutbackElbow, adds
 * bend radius, L1, L2, ND and the max angle check. Both insert into a pipe by asking CreateElbow
 * for an elbow wrapper and appending that wrapper to the given line group. PipeBendConfig is used
 * in order: construct it, optionally reloading from files, call SetValues for each size, then
 * Save; each step calls acppberConfigMgdCreateImp to reach the native config.
 */
using System;
using Exception = System.Exception;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.PnP3dObjects;

namespace Autodesk.ZenlaTro.PnP3dPipeRouting
{
    /// <summary>
    /// Manmaged wrapper to the unamanged Acp3dElbowWrapper.
    /// </summary>
    [Wrapper("AcPp3dElbowWrapper")]
    public class ElbowWrapper : Autodesk.ZenlaTro.PnP3dObjects.PipeInlineAsset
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
        protected internal ElbowWrapper(IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
            // Size properties start null and are kept only on the managed side; the
            // PartSizeProperties override never passes them to the native elbow.
            m_Props = null;
        }
        #endregion

        #region private method implementation
        internal unsafe AcPp3dElbowWrapper* GetImpObj()
        {
            // Every subclass casts this same UnmanagedObject pointer to its own native type;
            // KeepAlive keeps the wrapper reachable while the pointer is read.
            void* pRet = UnmanagedObject.ToPointer();
            GC.KeepAlive(this);
            return (AcPp3dElbowWrapper*)pRet;
        }
        #endregion

        #region Additional Properties (Abstract parent - so we add public functionality and data members)
        public override PartSizeProperties PartSizeProperties
        {
            get
            {
               // Returns exactly what the setter stored, or null until then.
               return m_Props;
            }
            set
            {
               m_Props = value;
            }
        }

        public virtual double Angle
        {
            get
            {
                // Angle and Radius throw on the base elbow. CutbackElbow overrides only Angle's
                // getter, so setting Angle still throws there, while BentPipe overrides both
                // accessors of Radius.
                throw new Exception();
            }
            set
            {
                throw new Exception();
            }
        }

        public virtual double Radius
        {
            get
            {
                throw new Exception();
            }
            set
            {
                throw new Exception();
            }
        }

        public virtual unsafe bool Asymmetric
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Uses the elbow-specific native call, separate from the pipe wrapper's
                // Asymmetric.
                bool result = Module1.AcPp3dGetElbowAsymmetric(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.AcPp3dSetElbowAsymmetric(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }
        #endregion

        #region Additional Methods

        public unsafe void Reverse()
        {
            // Reverses the native elbow; no managed state changes.
            Module1.AcPp3dReverseElbow(GetImpObj());
            GC.KeepAlive(this);
        }
        #endregion
        protected PartSizeProperties m_Props;
    }

    /// <summary>
    /// Allows programmatic insertion of a cutback elbow.
    /// </summary>
    [Wrapper("AcPp3dCutbackElbow")]
    public partial class CutbackElbow : ElbowWrapper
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
        protected internal CutbackElbow(IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        #endregion

        #region private method implementation
        internal unsafe AcPp3dCutbackElbow* GetImpObj()
        {
            // Same pointer as the base elbow's, cast to the native cutback elbow type; members of
            // this class call this version.
            void* pRet = UnmanagedObject.ToPointer();
            GC.KeepAlive(this);
            return (AcPp3dCutbackElbow*)pRet;
        }
        #endregion
        #region Additional Properties

        public override unsafe double Angle
        {
            get
            {
                // Each read queries the native cutback elbow; nothing is cached.
                double result = Module1.AcPp3dGetCuttbackElbowAngleDegree(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
        }

        public virtual unsafe double OuterDiameter
        {
            get
           {
               // Read from the native cutback elbow on every call.
               double result = Module1.AcPp3dGetOuterPipeDiameter(GetImpObj());
                GC.KeepAlive(this);
                return result;
           }
        }
        #endregion

        #region Additional Methods

        /// <summary>
        /// Programatically insert an elbow corresponding to the parameters set by this class.
        /// Must be a part of an existing pipe, or a UnableToAppendException will throw.
        /// </summary>
        /// <param name="lineGroupId">The line group to append to, obtained from a pipe</param>
        /// <returns></returns>
        public override ObjectId Append(Int32 lineGroupId)
        {
            // CreateElbow builds a separate elbow wrapper from this object's settings, and that
            // wrapper, not this one, does the append; a null result becomes
            // UnableToAppendException.
            ElbowWrapper wrapper = CreateElbow();

            if (wrapper == null)
                throw new Autodesk.ZenlaTro.PnP3dObjects.UnableToAppendException();

            // The new part's ObjectId comes back unchanged from the created elbow's Append.
            ObjectId Id = wrapper.Append(lineGroupId);
            GC.KeepAlive(this);
            return Id;
        }
        #endregion
    }

    /// <summary>
    /// Exported Parametric Part
    /// </summary>
    [Wrapper("AcPp3dParametricPart")]
    public class ParametricPart : DisposableWrapper
    {
        #region Constructors and Destructor and Private

        /// <summary>
        /// This method is called from internal methods that create this object as a replacement
        /// for an actual unmanaged pointer. The pointer provided is allocated and will
        /// need to be removed when no longer needed, but may be invalidated when allocating new
        /// points. The pointer passed in may not actually represent a valid object
        /// if the constructor fails.
        /// </summary>
        /// <param name="unmanagedPointer">Points to an unmanaged object</param>
        /// <param name="autoDelete">true if this object should be autodeleted; false otherwise</param>
        protected internal ParametricPart(IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        internal unsafe AcPp3dParametricPart* GetImpObj()
        {
            // ParametricPart exposes nothing but its native pointer; BentPipe.CopyParamsFrom casts
            // that pointer to the native parametric part to read from it.
            void* pRet = UnmanagedObject.ToPointer();
            GC.KeepAlive(this);
            return (AcPp3dParametricPart*)pRet;
        }
        #endregion
    }

    /// <summary>
    /// This class is used to programmatically configure and save bend sizes for the
    /// local parts library. This is typically useful for creating the initial part
    /// spec.  Note that because these are local files, modifications will persist only
    /// until a project re-synchronization.
    /// </summary>
    [Wrapper("AcPp3dPipeBendConfig")]
    public class PipeBendConfig
    {
        /// <summary>
        /// Constructs a new PipeBendConfig.  Pass in true to remove local cached information.
        /// This should be used primarily in testing and configuration, for most programs
        /// this constructor can be called with false.
        /// </summary>
        /// <param name="bReload">Pass in true to remove local cached information</param>
        public unsafe PipeBendConfig([MarshalAs(UnmanagedType.U1)] bool bReload)
        {
            // With bReload the native config is first loaded again from the files; the success
            // check then runs in both cases, and a failure throws a plain Exception, so a failed
            // construction yields no object.
            if (bReload)
            {
                Module1.acppberConfigCreateLoadFromfilesImp(Module1.acppberConfigMgdCreateImp());  
            }
            if (!Module1.acppberConfigSuccessImp(Module1.acppberConfigMgdCreateImp()))
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Constructs a new value structure representing bend sizes
        /// </summary>
        /// <param name="r">Bend Radius</param>
        /// <param name="l1">L1 bend length</param>
        /// <param name="l2">L2 bend length</param>
        public struct BendValues
        {
            /// <summary>
            /// A plain value holder that stores radius, L1 and L2 as given with no range checks;
            /// for example, new BendValues(150, 50, 50) reads back Radius 150, L1 50 and L2 50.
            /// </summary>
            public BendValues(double r, double l1, double l2)
            {
                m_R = r;
                m_L1 = l1;
                m_L2 = l2;
            }
            public double Radius
            {
                get { return m_R; }
            }

            public double L1
            {
                get { return m_L1; }
            }

            public double L2
            {
                get { return m_L2; }
            }
            /// <summary>
            /// Internal so SetValues can read them directly; outside the assembly they are
            /// read-only through the properties.
            /// </summary>
            internal double m_R;
            internal double m_L1;
            internal double m_L2;
        }
        /// <summary>
        /// Sets bends per size.
        /// </summary>
        /// <param name="size">ND of a particular part</param>
        /// <param name="val">The collection of values to insert</param>
        public unsafe void SetValues(double size, BendValues val)
        {
            // The struct's fields are unpacked into plain doubles for the native setter, which
            // takes size as the key for these three values.
            AcPp3dPipeBendConfig* pBendConfig = Module1.acppberConfigMgdCreateImp();
            double r = val.m_R;
            double l1 = val.m_L1;
            double l2 = val.m_L2;
            
            // A false return from the native setter becomes a plain Exception, so the caller
            // learns only that this size was not set.
            if (!Module1.acppbConfigSetValueImp(pBendConfig, size, r, l1, l2))
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Saves the current data to disk.
        /// </summary>
        public unsafe void Save()
        {
            // Call this after all SetValues calls; a false return from the native save throws a
            // plain Exception.
            if (!Module1.acppberConfigSave2FilesImp(Module1.acppberConfigMgdCreateImp()))
            {
                throw new Exception();
            }
        }
    }

    /// <summary>
    /// A parametric pipe bend (see pnp3dapi.chm)
    /// Inserted into pipes with routing, but also available to programmer.
    /// 
    /// The radius sets the designed bend radius.
    /// The L1 and L2 length sets the minimum distance the bend must be from
    /// components connected to it.
    /// </summary>
    [Wrapper("AcPp3dBentPipe")]
    public partial class BentPipe : CutbackElbow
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
        protected internal BentPipe(IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }
        #endregion
        #region private method implementation
        internal unsafe AcPp3dBentPipe* GetImpObj()
        {
            // Same pointer again, cast to the native bent pipe type; BentPipe members call this
            // version.
            void* pRet = UnmanagedObject.ToPointer();
            GC.KeepAlive(this);
            return (AcPp3dBentPipe*)pRet;
        }
        #endregion
        #region Additional Methods

        /// <summary>
        /// Copies the data from an imported parametric Part
        /// </summary>
        /// <param name="paramPart">The Exported ParametricPart containing the data copy from</param>
        /// <returns>Whether or not the copy was successful</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CopyParamsFrom(ParametricPart paramPart)
        {
            // Hands paramPart's native pointer straight to the copy, so paramPart must not be
            // null; the native call's bool is returned as is.
            bool result = Module1.AcPp3dParamPartCopyFrom(GetImpObj(), (AcPp3dParametricPart*)paramPart.UnmanagedObject.ToPointer());
            GC.KeepAlive(this);
            return result;
        }
        #endregion

        #region Additional Properties

        /// <summary>
        /// Sets or retrieves the bend radius.
        /// </summary>
        public override unsafe double Radius
        {
            get 
            {
                // Replaces the elbow's throwing Radius with native get and set calls, so Radius
                // works on a bent pipe.
                double result = Module1.AcPp3dGetBentRadius(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            
            set
            {
                Module1.AcPp3dSetBentRadius(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }

        public virtual unsafe double L1
        {
            get
            {
                // L1 and L2 read and write the native bent pipe directly; nothing here checks them
                // against Radius.
                double result = Module1.AcPp3dGetBentL1(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
               Module1.AcPp3dSetBentL1(GetImpObj(), value);
               GC.KeepAlive(this);
            }
        }

        public virtual unsafe double L2
        {
            get
            {
                double result = Module1.AcPp3dGetBentL2(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.AcPp3dSetBentL2(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Retrieves the part size description for this bend.
        /// </summary>
        public virtual unsafe string PartSizeLongDesc
        {
            get
            {
                // Copies the native null-terminated text into a new managed string on each read.
                string result = new string(Module1.AcPp3dGetBendedPartSize(GetImpObj()));
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Retrieves ND of bend configurations.
        /// </summary>
        public virtual unsafe double ND
        {
            get
            {
                double result = Module1.AcPp3dGetBendND(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Setter and Getter for whether or not we should check max angle.
        /// </summary>
        public unsafe bool CheckMaxAngle
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Read and written directly on the native bent pipe; nothing else in this class
                // uses the flag.
                bool result = Module1.AcPp3dGetBentPipeCheckMaxAngle(GetImpObj());
                GC.KeepAlive(this);
                return result;
            }
            
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.AcPp3dSetBentPipeCheckMaxAngle(GetImpObj(), value);
                GC.KeepAlive(this);
            }
        }
        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Programatically insert an elbow corresponding to the parameters set by this class.
        /// Must be a part of an existing pipe, or a UnableToAppendException will throw.
        /// </summary>
        /// <param name="lineGroupId">The line group to append to, obtained from a pipe</param>
        /// <returns></returns>
        public override ObjectId Append(Int32 lineGroupId)
        {
            // Works the same way as CutbackElbow.Append: the elbow from CreateElbow does the
            // insert, and a null elbow throws UnableToAppendException.
            ElbowWrapper wrapper = CreateElbow();

            if (wrapper == null)
                throw new Autodesk.ZenlaTro.PnP3dObjects.UnableToAppendException();

            ObjectId Id = wrapper.Append(lineGroupId);
            GC.KeepAlive(this);
            return Id;
        }
        #endregion
        #region Extra Functions

        /// <summary>
        /// Clears the size parameter cache.
        /// </summary>
        public static void ClearSizeParamCache()
        {
            // Static and takes no arguments, so it clears the native size parameter cache as a
            // whole rather than anything tied to one bent pipe.
            Module1.acppberSizeParamClearCache();
        }
        #endregion
    }
}
