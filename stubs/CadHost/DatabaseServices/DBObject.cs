// Stand-in for the CAD host's database objects: DBObject with its open state, extended data per
// registered application and extension dictionary; the symbol tables and their records;
// dictionaries and Xrecords. A resident object's properties change only while it is open for write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Write access comes from three sources: no database, a direct open (m_direct), or a holding
    /// transaction that opened the object for write. Copies go through CopyWith, which maps every
    /// ObjectId the object holds, including ObjectId fields that subclasses in other assemblies
    /// declare, found by reflection. RestoreFrom puts back a snapshot's fields but keeps the
    /// current open state. Symbol tables, block records and dictionaries keep ids and resolve them
    /// through the database, skipping erased objects when listed.
    /// </summary>
    public abstract class DBObject : RXObject
    {
        internal Database m_db;
        internal ObjectId m_id;
        internal long m_handle;
        internal ObjectId m_owner;
        internal bool m_erased;
        private ObjectId m_extensionDictionary;
        private List<KeyValuePair<string, TypedValue[]>> m_xdata = new List<KeyValuePair<string, TypedValue[]>>();
        internal List<Transaction> m_openers = new List<Transaction>();
        internal bool m_direct;

        protected DBObject() { }

        protected internal DBObject(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        public Database Database => m_db;
        public ObjectId ObjectId => m_id;
        public Handle Handle => new Handle(m_handle);
        public bool IsErased => m_erased;
        public bool IsWriteEnabled => m_db == null || m_direct || m_openers.Exists(t => t.m_opens[this]);
        public ObjectId ExtensionDictionary => m_extensionDictionary;

        public void AssertWriteEnabled()
        {
            if (!IsWriteEnabled)
                throw new AcException(ErrorStatus.NotOpenForWrite);
        }

        protected void SetField<T>(ref T field, T value)
        {
            AssertWriteEnabled();
            field = value;
        }

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            if (m_db == null)
                throw new AcException(ErrorStatus.NotInDatabase);
            SetField(ref m_erased, erasing);
        }

        public void UpgradeOpen()
        {
            if (IsWriteEnabled)
                return;
            if (m_openers.Count == 0)
                throw new AcException(ErrorStatus.NotOpenForRead);
            Transaction transaction = m_openers[m_openers.Count - 1];
            Transaction.CheckWritable(this, transaction);
            transaction.Keep(this, true);
        }

        public void CreateExtensionDictionary()
        {
            if (!m_extensionDictionary.IsNull)
                return;
            AssertWriteEnabled();
            m_extensionDictionary = (m_db ?? throw new AcException(ErrorStatus.NotInDatabase)).AddObject(new DBDictionary(), m_id);
        }

        /// <summary>All extended data: per application a 1001 name item followed by its items.</summary>
        public ResultBuffer XData
        {
            get
            {
                if (m_xdata.Count == 0)
                    return null;
                ResultBuffer buffer = new ResultBuffer();
                foreach (KeyValuePair<string, TypedValue[]> group in m_xdata)
                    AddGroup(buffer, group);
                return buffer;
            }
            set
            {
                AssertWriteEnabled();
                List<KeyValuePair<string, List<TypedValue>>> groups = new List<KeyValuePair<string, List<TypedValue>>>();
                foreach (TypedValue item in value.AsArray())
                {
                    if (item.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                        groups.Add(new KeyValuePair<string, List<TypedValue>>((string)item.Value, new List<TypedValue>()));
                    else if (groups.Count == 0 || item.TypeCode < 1000)
                        throw new AcException(ErrorStatus.InvalidResBuf);
                    else
                        groups[groups.Count - 1].Value.Add(item);
                }
                if (m_db != null && groups.Exists(g => ((SymbolTable)m_db.RegAppTableId.Object).Find(g.Key).IsNull))
                    throw new AcException(ErrorStatus.RegappIdNotFound);
                foreach (KeyValuePair<string, List<TypedValue>> group in groups)
                {
                    int index = m_xdata.FindIndex(g => string.Equals(g.Key, group.Key, StringComparison.OrdinalIgnoreCase));
                    KeyValuePair<string, TypedValue[]> items = new KeyValuePair<string, TypedValue[]>(group.Key, group.Value.ToArray());
                    if (index < 0 && items.Value.Length > 0)
                        m_xdata.Add(items);
                    else if (index >= 0 && items.Value.Length > 0)
                        m_xdata[index] = items;
                    else if (index >= 0)
                        m_xdata.RemoveAt(index);
                }
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            int index = m_xdata.FindIndex(g => string.Equals(g.Key, applicationName, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? null : AddGroup(new ResultBuffer(), m_xdata[index]);
        }

        private static ResultBuffer AddGroup(ResultBuffer buffer, KeyValuePair<string, TypedValue[]> group)
        {
            buffer.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, group.Key));
            foreach (TypedValue item in group.Value)
                buffer.Add(item);
            return buffer;
        }

        /// <summary>A copy that is in no database.</summary>
        public virtual object Clone()
        {
            DBObject copy = CopyWith(id => id);
            copy.m_db = null;
            copy.m_id = copy.m_owner = copy.m_extensionDictionary = ObjectId.Null;
            copy.m_handle = 0;
            copy.m_erased = false;
            return copy;
        }

        /// <summary>Disposing a resident object only closes it; the database keeps it.</summary>
        protected override void Dispose(bool disposing)
        {
            if (m_db == null)
                base.Dispose(disposing);
            else
                m_direct = false;
        }

        /// <summary>A closed copy whose ids (owner, references, contents, id fields of other libraries' classes) go through the map.</summary>
        internal DBObject CopyWith(Func<ObjectId, ObjectId> map)
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.ResetWrapper();
            copy.m_openers = new List<Transaction>();
            copy.m_direct = false;
            copy.m_owner = map(m_owner);
            copy.m_extensionDictionary = map(m_extensionDictionary);
            copy.m_xdata = m_xdata.ConvertAll(g => new KeyValuePair<string, TypedValue[]>(g.Key, TypedValue.Map(g.Value, map)));
            copy.CopyState(map);
            for (Type type = GetType(); type.Assembly != typeof(DBObject).Assembly; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.FieldType == typeof(ObjectId))
                        field.SetValue(copy, map((ObjectId)field.GetValue(this)));
            return copy;
        }

        /// <summary>Gives the copy its own collections, mapping the ids in them.</summary>
        internal virtual void CopyState(Func<ObjectId, ObjectId> map) { }

        /// <summary>Adds the ids this object refers to without owning them.</summary>
        internal virtual void AddReferences(ICollection<ObjectId> used)
        {
            foreach (KeyValuePair<string, TypedValue[]> group in m_xdata)
                used.Add(((SymbolTable)m_db.RegAppTableId.Object).Find(group.Key));
        }

        /// <summary>Called when the object becomes resident.</summary>
        internal virtual void JoinDatabase() { }

        /// <summary>Puts back the state recorded in the snapshot, keeping the open state.</summary>
        internal void RestoreFrom(DBObject snapshot)
        {
            for (Type type = GetType(); type != typeof(RXObject); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.Name != nameof(m_openers) && field.Name != nameof(m_direct))
                        field.SetValue(this, field.GetValue(snapshot));
        }
    }

    public sealed class BlockTableRecordEnumerator : IEnumerator, IDisposable
    {
        private readonly List<ObjectId> m_ids;
        private int m_index = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            m_ids = ids;
        }

        public ObjectId Current => m_ids[m_index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++m_index < m_ids.Count;
        public void Reset() => m_index = -1;
        public void Dispose() { }
    }

    /// <summary>Records by name, ignoring case; erased records are skipped.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable
    {
        private List<ObjectId> m_records = new List<ObjectId>();

        public ObjectId this[string key]
        {
            get
            {
                ObjectId id = Find(key);
                return id.IsNull ? throw new AcException(ErrorStatus.KeyNotFound) : id;
            }
        }

        public bool Has(string key) => !Find(key).IsNull;

        public ObjectId Add(SymbolTableRecord value)
        {
            AssertWriteEnabled();
            if (string.IsNullOrEmpty(value.Name))
                throw new AcException(ErrorStatus.InvalidInput);
            if (Has(value.Name))
                throw new AcException(ErrorStatus.DuplicateRecordName);
            return Append(value, true);
        }

        public List<ObjectId>.Enumerator GetEnumerator() => m_records.FindAll(id => !id.IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal ObjectId Find(string name) => m_records.Find(id => id.Object is SymbolTableRecord r && !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        internal ObjectId Append(SymbolTableRecord record, bool open)
        {
            ObjectId id = (m_db ?? throw new AcException(ErrorStatus.NoDatabase)).AddObject(record, m_id, open);
            m_records.Add(id);
            return id;
        }

        internal abstract SymbolTableRecord NewRecord(string name);

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            m_records = m_records.ConvertAll(id => map(id));
            m_records.RemoveAll(id => id.IsNull);
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        private string m_name = "";

        public string Name
        {
            get => m_name;
            set => SetField(ref m_name, value);
        }
    }

    public sealed class BlockTable : SymbolTable
    {
        internal override SymbolTableRecord NewRecord(string name) => new BlockTableRecord { Name = name };
    }

    public sealed class LayerTable : SymbolTable
    {
        internal override SymbolTableRecord NewRecord(string name) => new LayerTableRecord { Name = name };
    }

    public sealed class LinetypeTable : SymbolTable
    {
        internal override SymbolTableRecord NewRecord(string name) => new LinetypeTableRecord { Name = name };
    }

    public sealed class RegAppTable : SymbolTable
    {
        internal override SymbolTableRecord NewRecord(string name) => new RegAppTableRecord { Name = name };
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        private List<ObjectId> m_entities = new List<ObjectId>();

        public static string ModelSpace => "*Model_Space";
        public static string PaperSpace => "*Paper_Space";

        public ObjectId AppendEntity(Entity entity)
        {
            AssertWriteEnabled();
            ObjectId id = (m_db ?? throw new AcException(ErrorStatus.NoDatabase)).AddObject(entity, m_id);
            m_entities.Add(id);
            return id;
        }

        public BlockTableRecordEnumerator GetEnumerator() => new BlockTableRecordEnumerator(m_entities.FindAll(id => !id.IsErased));
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The live block references in the database that insert this block.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            // Both arguments are ignored here and only references that insert this block
            // themselves are listed, whereas the host, given directOnly false, also lists
            // references nested through other blocks.
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (DBObject obj in m_db.m_objects.Values)
                if (obj is BlockReference reference && reference.BlockTableRecord == m_id && !obj.ObjectId.IsEffectivelyErased)
                    ids.Add(obj.ObjectId);
            return ids;
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            m_entities = m_entities.ConvertAll(id => map(id));
            m_entities.RemoveAll(id => id.IsNull);
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private bool m_isOff, m_isFrozen, m_isLocked;
        private Color m_color;
        private ObjectId m_linetypeId;

        public ObjectId LinetypeObjectId
        {
            get => m_linetypeId;
            set => SetField(ref m_linetypeId, value);
        }

        /// <summary>Null until a colour is set.</summary>
        public Color Color
        {
            get => m_color;
            set => SetField(ref m_color, value);
        }

        public bool IsOff
        {
            get => m_isOff;
            set => SetField(ref m_isOff, value);
        }

        public bool IsFrozen
        {
            get => m_isFrozen;
            set => SetField(ref m_isFrozen, value);
        }

        public bool IsLocked
        {
            get => m_isLocked;
            set => SetField(ref m_isLocked, value);
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            m_linetypeId = map(m_linetypeId);
        }

        internal override void AddReferences(ICollection<ObjectId> used)
        {
            base.AddReferences(used);
            used.Add(m_linetypeId);
        }
    }

    public class LinetypeTableRecord : SymbolTableRecord { }

    public class RegAppTableRecord : SymbolTableRecord { }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Entries sorted by key, ignoring case; entries of erased objects are skipped.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private SortedDictionary<string, ObjectId> m_entries = new SortedDictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string searchKey) => m_entries.TryGetValue(searchKey, out ObjectId id) && !id.IsErased;

        public ObjectId GetAt(string entryName) => Contains(entryName) ? m_entries[entryName] : throw new AcException(ErrorStatus.KeyNotFound);

        /// <summary>Stores the object under the key; an object in no database becomes resident first.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            AssertWriteEnabled();
            ObjectId id = newValue.Database != null ? newValue.ObjectId : (m_db ?? throw new AcException(ErrorStatus.NoDatabase)).AddObject(newValue, m_id);
            m_entries[searchKey] = id;
            return id;
        }

        public ObjectId Remove(string key)
        {
            ObjectId id = GetAt(key);
            AssertWriteEnabled();
            m_entries.Remove(key);
            return id;
        }

        private List<DBDictionaryEntry> Live()
        {
            List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();
            foreach (KeyValuePair<string, ObjectId> entry in m_entries)
                if (!entry.Value.IsErased)
                    entries.Add(new DBDictionaryEntry(entry.Key, entry.Value));
            return entries;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            SortedDictionary<string, ObjectId> entries = new SortedDictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, ObjectId> entry in m_entries)
                if (!map(entry.Value).IsNull)
                    entries[entry.Key] = map(entry.Value);
            m_entries = entries;
        }
    }

    /// <summary>Holds a list of typed values; the host takes group codes 1-369 there, but not 5 or 105.</summary>
    public class Xrecord : DBObject
    {
        private TypedValue[] m_data;

        public ResultBuffer Data
        {
            get => m_data == null || m_data.Length == 0 ? null : new ResultBuffer(m_data);
            set
            {
                TypedValue[] data = value?.AsArray();
                if (data != null && Array.Exists(data, v => v.TypeCode < 1 || v.TypeCode > 369 || v.TypeCode == 5 || v.TypeCode == 105))
                    throw new AcException(ErrorStatus.InvalidResBuf);
                SetField(ref m_data, data);
            }
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            m_data = TypedValue.Map(m_data, map);
        }
    }
}
