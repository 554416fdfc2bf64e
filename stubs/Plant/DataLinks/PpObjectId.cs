// Stand-in for the plant data links' project object id: a drawing id, an object handle in that
// drawing and a sub-index (for example a nozzle of an equipment), compared by value.
using System;

namespace Autodesk.ZenlaTro.DataLinks
{
    public struct PpObjectId : IComparable<PpObjectId>, IEquatable<PpObjectId>
    {
        public static readonly PpObjectId Null = default(PpObjectId);

        public PpObjectId(int dwgId, long handle, int subIndex)
        {
            DwgId = dwgId;
            dbHandle = handle;
            SubIndex = subIndex;
        }

        public int DwgId { get; }

        public long dbHandle { get; }

        public int SubIndex { get; }

        public bool IsNull => Equals(Null);

        public int CompareTo(PpObjectId other)
        {
            int result = DwgId.CompareTo(other.DwgId);
            if (result == 0)
                result = dbHandle.CompareTo(other.dbHandle);
            return result != 0 ? result : SubIndex.CompareTo(other.SubIndex);
        }

        public bool Equals(PpObjectId other)
        {
            return DwgId == other.DwgId && dbHandle == other.dbHandle && SubIndex == other.SubIndex;
        }

        public override bool Equals(object obj) => obj is PpObjectId other && Equals(other);

        public override int GetHashCode() => (DwgId * 397 ^ dbHandle.GetHashCode()) * 397 ^ SubIndex;
    }

    public class DLException : Exception
    {
        public DLException(string message) : base(message) { }
    }
}
