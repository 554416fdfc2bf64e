// Stand-in for the CAD host's typed values, result buffers, group codes and the DWG/DXF filers. A
// filer records what is written in order and gives it back in the same order when read.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Holds only these group codes, numbered as in the host; the host's DxfCode has many more.
    /// </summary>
    public enum DxfCode
    {
        Text = 1,
        Handle = 5,
        Real = 40,
        Int32 = 90,
        SoftPointerId = 330,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataHandle = 1005,
        ExtendedDataReal = 1040,
        ExtendedDataInteger16 = 1070,
        ExtendedDataInteger32 = 1071,
    }

    public struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public bool Equals(TypedValue other) => TypeCode == other.TypeCode && Equals(Value, other.Value);
        public override bool Equals(object obj) => obj is TypedValue value && Equals(value);
        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
        public override string ToString() => "(" + TypeCode + "," + Value + ")";

        internal static TypedValue[] Map(TypedValue[] values, Func<ObjectId, ObjectId> map)
        {
            return values == null ? null : Array.ConvertAll(values, v => v.Value is ObjectId id ? new TypedValue(v.TypeCode, map(id)) : v);
        }
    }

    public sealed class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> m_values;

        public ResultBuffer()
        {
            m_values = new List<TypedValue>();
        }

        public ResultBuffer(params TypedValue[] values)
        {
            m_values = new List<TypedValue>(values);
        }

        public void Add(TypedValue value) => m_values.Add(value);
        public TypedValue[] AsArray() => m_values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => m_values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Records the values written, then reads them back in the same order.</summary>
    public class DwgFiler : RXObject
    {
        private readonly List<object> m_items = new List<object>();
        private int m_next;

        public virtual void WriteInt32(int value) => m_items.Add(value);
        public virtual void WriteHandle(Handle handle) => m_items.Add(handle);
        public virtual void WriteString(string value) => m_items.Add(value);
        public virtual void WriteSoftPointerId(ObjectId value) => m_items.Add(value);

        public virtual int ReadInt32() => (int)Read();
        public virtual Handle ReadHandle() => (Handle)Read();
        public virtual string ReadString() => (string)Read();
        public virtual ObjectId ReadSoftPointerId() => (ObjectId)Read();

        private object Read()
        {
            if (m_next >= m_items.Count)
                throw new Runtime.Exception(ErrorStatus.FilerError);
            return m_items[m_next++];
        }
    }

    /// <summary>Records the groups written, then gives back one group per ReadResultBuffer.</summary>
    public class DxfFiler : RXObject
    {
        private readonly List<TypedValue> m_items = new List<TypedValue>();
        private int m_next;
        private bool m_advanced;

        public ErrorStatus FilerStatus { get; private set; }

        public virtual void WriteInt32(DxfCode code, int value) => m_items.Add(new TypedValue((int)code, value));
        public virtual void WriteHandle(DxfCode code, Handle value) => m_items.Add(new TypedValue((int)code, value));
        public virtual void WriteString(DxfCode code, string value) => m_items.Add(new TypedValue((int)code, value));
        public virtual void WriteObjectId(DxfCode code, ObjectId value) => m_items.Add(new TypedValue((int)code, value));

        /// <summary>The next group, or an empty buffer at the end.</summary>
        public virtual ResultBuffer ReadResultBuffer()
        {
            m_advanced = m_next < m_items.Count;
            return m_advanced ? new ResultBuffer(m_items[m_next++]) : new ResultBuffer();
        }

        /// <summary>Puts the group read last back, so the next read returns it again.</summary>
        public virtual void PushBackItem()
        {
            if (m_advanced)
                m_next--;
            m_advanced = false;
        }

        /// <summary>
        /// Keeps only the status and ignores format and args, whereas the host's filer also stores
        /// the message they format.
        /// </summary>
        public virtual void SetError(ErrorStatus value, string format, params string[] args)
        {
            FilerStatus = value;
        }
    }
}
