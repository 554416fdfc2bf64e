/*
 * Managed wrappers around native HLR objects. Each one holds a raw native address in m_imp,
 * exposes it as UnmanagedObject, and casts it back in GetImpObj, so every property or method can
 * forward to a Module1 function with that pointer as the first argument. Collection properties
 * allocate a new managed collection on each read and have Module1 fill its native side from the
 * native result. Entity properties wrap the native pointer through RXObject.Create. Calls end with
 * GC.KeepAlive(this), which keeps the wrapper reachable until the native call that uses its
 * pointer has returned.
 */
namespace Autodesk.AutoCAD.HLR {
    public class AcMgHlrData : System.IDisposable {
        /// <summary>
        /// Native address as given to the public constructor; the protected constructor leaves it
        /// at IntPtr.Zero.
        /// </summary>
        private System.IntPtr m_imp;
        
        public AcMgHlrData(System.IntPtr unmanagedPointer) {
            this.m_imp = unmanagedPointer;
        }
        
        protected AcMgHlrData() {
        }
        
        private void ReleaseManagedResources() {
        }
        
        /// <summary>
        /// Managed cleanup runs only when disposing is true, which is the value Dispose() passes;
        /// U1 marshals the flag as a single byte.
        /// </summary>
        virtual protected void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if ((disposing == true)) {
                this.ReleaseManagedResources();
            }
        }
        
        /// <summary>
        /// Returns the stored address as is, with no check that the native object still exists.
        /// </summary>
        public System.IntPtr UnmanagedObject {
            get {
                System.GC.KeepAlive(this);
                return this.m_imp;
            }
        }
        
        /// <summary>
        /// Reinterprets the stored address as a QuamelioHlrData pointer; every native call in this
        /// class gets its pointer here.
        /// </summary>
        internal unsafe QuamelioHlrData* GetImpObj() {
            QuamelioHlrData* ReturnValue = default(QuamelioHlrData*);
            ReturnValue = ((QuamelioHlrData*)this.UnmanagedObject.ToPointer());
            System.GC.KeepAlive(this);
            return ReturnValue;
        }
        
        public unsafe Autodesk.AutoCAD.DatabaseServices.Entity RootEntity {
            get {
                Autodesk.AutoCAD.DatabaseServices.Entity ReturnValue = default(Autodesk.AutoCAD.DatabaseServices.Entity);
                // The false argument is RXObject.Create's autoDelete flag, so disposing the
                // returned Entity does not delete the native entity; each read builds a new
                // wrapper.
                ReturnValue = ((Autodesk.AutoCAD.DatabaseServices.Entity)(Autodesk.AutoCAD.Runtime.RXObject.Create(new System.IntPtr(Module1.HlrDataRootEntity(this.GetImpObj())), false)));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
        }
        
        public unsafe Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection ObjectIds {
            get {
                Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection ReturnValue = default(Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection);
                // Each read allocates a new ObjectIdCollection and has Module1 fill its native
                // side from the ids the data holds, so two reads give two separate collection
                // objects.
                ReturnValue = new Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection();
                Module1.FillObjectIdCollection(((NativeObjectIdCollection*)ReturnValue.UnmanagedObject.ToPointer()), Module1.HlrDataObjectIds(this.GetImpObj()));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
        }
        
        public unsafe Autodesk.AutoCAD.DatabaseServices.Entity ResultEntity {
            get {
                Autodesk.AutoCAD.DatabaseServices.Entity ReturnValue = default(Autodesk.AutoCAD.DatabaseServices.Entity);
                ReturnValue = ((Autodesk.AutoCAD.DatabaseServices.Entity)(Autodesk.AutoCAD.Runtime.RXObject.Create(new System.IntPtr(Module1.HlrDataResultEntity(this.GetImpObj())), false)));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
            set {
                // Casting value to object makes the null test a reference comparison that skips
                // any == overload; null is passed on as a null AcDbEntity pointer, otherwise the
                // entity's native address is passed.
                Module1.SetHlrDataResultEntity(this.GetImpObj(), ((AcDbEntity*)((null == (object)value) ? null : value.UnmanagedObject.ToPointer())));
                System.GC.KeepAlive(this);
            }
        }
        
        public unsafe Visibility EntityVisibility {
            get {
                Visibility ReturnValue = default(Visibility);
                // The native integer is cast straight to Visibility, so a value with no named
                // member passes through unchecked; HlrVisibility below follows the same pattern.
                ReturnValue = ((Visibility)(Module1.HlrDataEntityVisibility(this.GetImpObj())));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
        }
        
        public unsafe Visibility HlrVisibility {
            get {
                Visibility ReturnValue = default(Visibility);
                ReturnValue = ((Visibility)(Module1.HlrDataHlrVisibility(this.GetImpObj())));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
        }
        
        /// <summary>
        /// Runs managed cleanup, then SuppressFinalize, so a finalizer that a derived type adds is
        /// skipped for this object.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}

namespace Autodesk.AutoCAD.HLR {
    /// <summary>
    /// Holds a collector created in its constructor; entities go in and out by native pointer, and
    /// the input lists are read back as new managed collections on every access.
    /// </summary>
    public class AcMgHlrCollector : System.IDisposable {
        private System.IntPtr m_imp;
        
        /// <summary>
        /// Creates an empty native collector.
        /// </summary>
        public unsafe AcMgHlrCollector() {
            // The address returned by Module1.NewHlrCollector is stored unchanged, with no null
            // check.
            this.m_imp = new System.IntPtr(Module1.NewHlrCollector());
        }
        
        private void ReleaseManagedResources() {
            System.IDisposable disposable = (((object)this.m_imp) as System.IDisposable);
            if ((disposable != null)) {
                disposable.Dispose();
            }
            System.GC.KeepAlive(this);
        }
        
        virtual protected void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if ((disposing == true)) {
                this.ReleaseManagedResources();
            }
        }
        
        public System.IntPtr UnmanagedObject {
            get {
                System.GC.KeepAlive(this);
                return this.m_imp;
            }
        }

        internal unsafe QuamelioHlrCollector* GetImpObj() {
            QuamelioHlrCollector* ReturnValue = default(QuamelioHlrCollector*);
            ReturnValue = ((QuamelioHlrCollector*)this.UnmanagedObject.ToPointer());
            System.GC.KeepAlive(this);
            return ReturnValue;
        }
        
        /// <summary>
        /// The U1 attributes marshal the getter's result and the setter's value as one-byte bools;
        /// the state lives on the native side and is not cached here.
        /// </summary>
        public unsafe bool DeleteState {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                bool ReturnValue = default(bool);
                ReturnValue = Module1.HlrCollectorDeleteState(this.GetImpObj());
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
            set {
                Module1.SetHlrCollectorDeleteState(this.GetImpObj(), value);
                System.GC.KeepAlive(this);
            }
        }
        
        public unsafe Autodesk.AutoCAD.DatabaseServices.DBObjectCollection InputEntities {
            get {
                Autodesk.AutoCAD.DatabaseServices.DBObjectCollection ReturnValue = default(Autodesk.AutoCAD.DatabaseServices.DBObjectCollection);
                // Same pattern as the id lists: a fresh DBObjectCollection on each read, filled by
                // Module1 from the native input entities.
                ReturnValue = new Autodesk.AutoCAD.DatabaseServices.DBObjectCollection();
                Module1.FillDBObjectCollection(((NativeDBObjectCollection*)ReturnValue.UnmanagedObject.ToPointer()), Module1.HlrCollectorInputEntities(this.GetImpObj()));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
        }
        
        public unsafe Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection InputEntityIds {
            get {
                Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection ReturnValue = default(Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection);
                ReturnValue = new Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection();
                Module1.FillObjectIdCollection(((NativeObjectIdCollection*)ReturnValue.UnmanagedObject.ToPointer()), Module1.HlrCollectorInputEntityIds(this.GetImpObj()));
                System.GC.KeepAlive(this);
                return ReturnValue;
            }
        }
        
        /// <summary>
        /// pEnt must not be null: its UnmanagedObject is read first, so a null argument throws
        /// NullReferenceException before Module1 is called; removeEntity has the same rule.
        /// </summary>
        public unsafe void addEntity(Autodesk.AutoCAD.DatabaseServices.Entity pEnt) {
            Module1.HlrCollectorAddEntity(this.GetImpObj(), ((AcDbEntity*)pEnt.UnmanagedObject.ToPointer()));
            System.GC.KeepAlive(this);
        }
        
        public unsafe void removeEntity(Autodesk.AutoCAD.DatabaseServices.Entity pEnt) {
            Module1.HlrCollectorRemoveEntity(this.GetImpObj(), ((AcDbEntity*)pEnt.UnmanagedObject.ToPointer()));
            System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Collections returned earlier by InputEntities or InputEntityIds are separate objects,
        /// built when they were read.
        /// </summary>
        public unsafe void clear() {
            Module1.HlrCollectorClear(this.GetImpObj());
            System.GC.KeepAlive(this);
        }
        
        public void Dispose() {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}

namespace Autodesk.AutoCAD.HLR {
    public partial class AcMgHlrEngine : System.IDisposable {
        /// <summary>
        /// Native engine address, read by UnmanagedObject and cast by GetImpObj to a
        /// QuamelioHlrEngine pointer.
        /// </summary>
        private System.IntPtr m_imp;
        
        virtual protected void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if ((disposing == true)) {
                this.ReleaseManagedResources();
            }
        }
        
        public System.IntPtr UnmanagedObject {
            get {
                System.GC.KeepAlive(this);
                return this.m_imp;
            }
        }
        
        internal unsafe QuamelioHlrEngine* GetImpObj() {
            QuamelioHlrEngine* ReturnValue = default(QuamelioHlrEngine*);
            ReturnValue = ((QuamelioHlrEngine*)this.UnmanagedObject.ToPointer());
            System.GC.KeepAlive(this);
            return ReturnValue;
        }
        
        /// <summary>
        /// Static, so it needs no engine instance; both pEnt and pVp must be non-null, since their
        /// UnmanagedObject is read before the call.
        /// </summary>
        public static unsafe void cleanHlrCache(Autodesk.AutoCAD.DatabaseServices.Entity pEnt, Autodesk.AutoCAD.DatabaseServices.Viewport pVp) {
            Module1.CleanHlrCache(((AcDbEntity*)pEnt.UnmanagedObject.ToPointer()), ((AcDbViewport*)pVp.UnmanagedObject.ToPointer()));
        }
        
        /// <summary>
        /// The parameterless overload calls Module1.CleanHlrCache and passes no entity or viewport.
        /// </summary>
        public static void cleanHlrCache() {
            Module1.CleanHlrCache();
        }
        
        public void Dispose() {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}
