// Stand-in for the CAD host's base of managed wrappers around native objects: it keeps the native
// pointer and, when it owns the object, deletes it on dispose.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public abstract class DisposableWrapper : IDisposable
    {
        private IntPtr m_imp;
        private readonly bool m_autoDelete;

        protected DisposableWrapper() { }

        protected DisposableWrapper(IntPtr unmanagedPointer, bool autoDelete)
        {
            m_imp = unmanagedPointer;
            m_autoDelete = autoDelete;
        }

        public IntPtr UnmanagedObject => m_imp;

        public bool AutoDelete => m_autoDelete;

        public bool IsDisposed => m_imp == IntPtr.Zero;

        protected virtual void DeleteUnmanagedObject() { }

        public void Dispose()
        {
            if (m_imp != IntPtr.Zero && m_autoDelete)
                DeleteUnmanagedObject();
            m_imp = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>Names the native class that a managed wrapper class wraps.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WrapperAttribute : Attribute
    {
        public WrapperAttribute(string nativeClassName)
        {
            NativeClassName = nativeClassName;
        }

        public string NativeClassName { get; }
    }
}
