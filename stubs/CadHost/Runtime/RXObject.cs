// Stand-in for the CAD host's runtime wrapper types. A managed stand-in object is its own native
// object: its UnmanagedObject is a GCHandle to itself unless a native pointer was handed in, and
// RXObject.Create turns such a pointer back into the object. Any other native object (whose class
// is its type's name) gets a new wrapper of the loaded class that [Wrapper] names for its class.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.Runtime
{
    public abstract class DisposableWrapper : IDisposable
    {
        private IntPtr m_imp;
        private bool m_autoDelete;

        protected DisposableWrapper() { }

        protected DisposableWrapper(IntPtr unmanagedPointer, bool autoDelete)
        {
            m_imp = unmanagedPointer;
            m_autoDelete = autoDelete;
        }

        public IntPtr UnmanagedObject
        {
            get
            {
                if (m_imp == IntPtr.Zero && !IsDisposed)
                {
                    m_imp = GCHandle.ToIntPtr(GCHandle.Alloc(this));
                    m_autoDelete = true;
                }
                return m_imp;
            }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_autoDelete && m_imp != IntPtr.Zero)
                DeleteUnmanagedObject();
            m_imp = IntPtr.Zero;
            IsDisposed = true;
        }

        /// <summary>Makes a memberwise copy a wrapper of its own.</summary>
        internal void ResetWrapper()
        {
            m_imp = IntPtr.Zero;
            m_autoDelete = false;
            IsDisposed = false;
        }

        /// <summary>Frees the native object; here the native object is the GCHandle.</summary>
        protected virtual void DeleteUnmanagedObject()
        {
            GCHandle.FromIntPtr(m_imp).Free();
        }
    }

    public abstract class RXObject : DisposableWrapper
    {
        protected RXObject() { }

        protected internal RXObject(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        public static DisposableWrapper Create(IntPtr unmanagedPointer, bool autoDelete)
        {
            object target = unmanagedPointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(unmanagedPointer).Target;
            if (target == null || target is DisposableWrapper)
                return (DisposableWrapper)target;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type type in types)
                {
                    if (type != null && (Attribute.GetCustomAttribute(type, typeof(WrapperAttribute), false) as WrapperAttribute)?.WrappedClassName == target.GetType().Name)
                        return (DisposableWrapper)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { unmanagedPointer, autoDelete }, null);
                }
            }
            return null;
        }

        public static RXClass GetClass(Type type) => RXClass.Of(type);
    }

    /// <summary>The runtime class of a managed type: what it derives from.</summary>
    public sealed class RXClass : RXObject
    {
        private static readonly Dictionary<Type, RXClass> s_classes = new Dictionary<Type, RXClass>();
        private readonly Type m_type;

        private RXClass(Type type)
        {
            m_type = type;
        }

        internal static RXClass Of(Type type)
        {
            lock (s_classes)
            {
                if (!s_classes.TryGetValue(type, out RXClass c))
                    s_classes[type] = c = new RXClass(type);
                return c;
            }
        }

        public bool IsDerivedFrom(RXClass other) => other.m_type.IsAssignableFrom(m_type);
    }

    /// <summary>Names the native class that a managed type wraps.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class WrapperAttribute : Attribute
    {
        public WrapperAttribute(string wrappedClassName)
        {
            WrappedClassName = wrappedClassName;
        }

        public string WrappedClassName { get; }
    }

    /// <summary>Overrules per runtime class. The parts register none, so there is none to remove.</summary>
    public abstract class Overrule : RXObject
    {
        public static void RemoveOverrule(RXClass targetClass, Overrule overrule) { }

        /// <summary>Every object of the class is overruled; the stand-in keeps no other filter.</summary>
        public void SetNoFilter() { }
    }

    public abstract class GripOverrule : Overrule
    {
        protected GripOverrule() { }
    }
}
