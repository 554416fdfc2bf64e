// Stand-in for the CAD host's object ids, handles, id and object collections and the small enums of
// the drawing database. An ObjectId is a number that is unique in the run; it finds the object
// (and so its database and handle) through one table of all objects.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// ForRead and ForWrite are the only modes here, unlike the host's OpenMode, which also has
    /// ForNotify.
    /// </summary>
    public enum OpenMode { ForRead = 0, ForWrite = 1 }

    /// <summary>
    /// Current is the only member here, unlike the host's DwgVersion, which names many drawing file
    /// versions.
    /// </summary>
    public enum DwgVersion { Current }

    public enum FindFileHint { ArxApplication }

    /// <summary>
    /// BaseLeft is the only member here, unlike the host's AttachmentPoint, which has many more
    /// positions.
    /// </summary>
    public enum AttachmentPoint { BaseLeft = 10 }

    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString() => Value.ToString("X");
        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
    }

    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        private static readonly List<DBObject> s_objects = new List<DBObject> { null };
        private readonly IntPtr m_id;

        public ObjectId(IntPtr id)
        {
            m_id = id;
        }

        internal static ObjectId Register(DBObject obj)
        {
            lock (s_objects)
            {
                s_objects.Add(obj);
                return new ObjectId(new IntPtr(s_objects.Count - 1));
            }
        }

        internal DBObject Object
        {
            get
            {
                long n = (long)m_id;
                return n > 0 && n < s_objects.Count ? s_objects[(int)n] : null;
            }
        }

        internal void Bind(DBObject obj) => s_objects[(int)m_id] = obj;

        public static ObjectId Null => default(ObjectId);
        public bool IsNull => m_id == IntPtr.Zero;
        public bool IsValid => Object?.Database != null;
        public IntPtr OldIdPtr => m_id;
        public Database Database => Object?.Database;
        public Handle Handle => Object?.Handle ?? default(Handle);
        public bool IsErased => Object?.IsErased ?? false;
        public RXClass ObjectClass => Object == null ? null : RXObject.GetClass(Object.GetType());

        /// <summary>Erased itself, or owned (directly or not) by an erased object.</summary>
        public bool IsEffectivelyErased
        {
            get
            {
                for (DBObject o = Object; o != null; o = o.m_owner.Object)
                    if (o.IsErased)
                        return true;
                return false;
            }
        }

        public bool Equals(ObjectId other) => m_id == other.m_id;
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => m_id.GetHashCode();
        public int CompareTo(ObjectId other) => ((long)m_id).CompareTo((long)other.m_id);
        public override string ToString() => "(" + (long)m_id + ")";
        public static bool operator ==(ObjectId a, ObjectId b) => a.m_id == b.m_id;
        public static bool operator !=(ObjectId a, ObjectId b) => a.m_id != b.m_id;
    }

    public class ObjectIdCollection : RXObject, IEnumerable
    {
        private readonly List<ObjectId> m_ids;

        public ObjectIdCollection()
        {
            m_ids = new List<ObjectId>();
        }

        public ObjectIdCollection(ObjectId[] values)
        {
            m_ids = new List<ObjectId>(values);
        }

        public int Count => m_ids.Count;

        public ObjectId this[int index] => m_ids[index];

        public int Add(ObjectId value)
        {
            m_ids.Add(value);
            return m_ids.Count - 1;
        }

        public void RemoveAt(int index) => m_ids.RemoveAt(index);
        public bool Contains(ObjectId value) => m_ids.Contains(value);
        public IEnumerator GetEnumerator() => m_ids.GetEnumerator();
    }

    public class DBObjectCollection : RXObject, IEnumerable
    {
        private readonly List<DBObject> m_objects = new List<DBObject>();

        public int Count => m_objects.Count;

        public DBObject this[int index] => m_objects[index];

        public int Add(DBObject value)
        {
            m_objects.Add(value);
            return m_objects.Count - 1;
        }

        public void Clear() => m_objects.Clear();
        public IEnumerator GetEnumerator() => m_objects.GetEnumerator();
    }
}
