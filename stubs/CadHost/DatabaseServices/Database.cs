// Stand-in for the CAD host's drawing database: plain, in memory. A database holds its objects by
// handle. SaveAs keeps a copy of the drawing under the full path for the run (and writes a small
// file there); ReadDwgFile gives every reader its own fresh copy of what was last saved under that
// path, with the same handles. Open databases are listed so that one can be found by its file.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database : RXObject
    {
        private static readonly List<Database> s_open = new List<Database>();
        private static readonly Dictionary<string, Database> s_saved = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        internal readonly SortedDictionary<long, DBObject> m_objects = new SortedDictionary<long, DBObject>();
        private long m_nextHandle = 1;

        public Database() : this(true, false) { }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (buildDefaultDrawing)
            {
                BlockTableId = Table(new BlockTable(), BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace);
                LayerTableId = Table(new LayerTable(), "0");
                LinetypeTableId = Table(new LinetypeTable(), "ByBlock", "ByLayer", "Continuous");
                RegAppTableId = Table(new RegAppTable(), "ACAD");
                NamedObjectsDictionaryId = AddObject(new DBDictionary(), ObjectId.Null, false);
            }
            lock (s_open)
                s_open.Add(this);
        }

        private Database(int image) { }

        public event EventHandler DatabaseToBeDestroyed;

        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public string Filename { get; internal set; } = "";
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }

        /// <summary>The open database most recently read from or saved to the file, or null.</summary>
        public static Database FindOpen(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            lock (s_open)
                return s_open.FindLast(db => string.Equals(db.Filename, path, StringComparison.OrdinalIgnoreCase));
        }

        private ObjectId Table(SymbolTable table, params string[] names)
        {
            ObjectId id = AddObject(table, ObjectId.Null, false);
            foreach (string name in names)
                table.Append(table.NewRecord(name), false);
            return id;
        }

        /// <summary>
        /// Makes the object resident with a new handle. It is then open for write: in the top
        /// transaction when there is one (so an abort erases it), else until it is closed.
        /// </summary>
        internal ObjectId AddObject(DBObject obj, ObjectId owner, bool open = true)
        {
            if (obj.Database != null)
                throw new AcException(ErrorStatus.AlreadyInDb);
            obj.m_db = this;
            obj.m_handle = m_nextHandle++;
            obj.m_id = ObjectId.Register(obj);
            obj.m_owner = owner;
            m_objects[obj.m_handle] = obj;
            obj.JoinDatabase();
            if (open)
            {
                if (TransactionManager.TopTransaction != null)
                    TransactionManager.TopTransaction.RecordAdded(obj);
                else
                    obj.m_direct = true;
            }
            return obj.m_id;
        }

        /// <summary>Drops from the collection every id that a live object still refers to.</summary>
        public void Purge(ObjectIdCollection ids)
        {
            HashSet<ObjectId> used = new HashSet<ObjectId>
            {
                ((SymbolTable)LayerTableId.Object).Find("0"),
                ((SymbolTable)BlockTableId.Object).Find(BlockTableRecord.ModelSpace),
                ((SymbolTable)BlockTableId.Object).Find(BlockTableRecord.PaperSpace),
                ((SymbolTable)RegAppTableId.Object).Find("ACAD"),
            };
            foreach (DBObject obj in m_objects.Values)
                if (!obj.ObjectId.IsEffectivelyErased)
                    obj.AddReferences(used);
            for (int i = ids.Count - 1; i >= 0; i--)
                if (used.Contains(ids[i]))
                    ids.RemoveAt(i);
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            string path = Path.GetFullPath(fileName);
            Database image = new Database(0);
            CopyInto(this, image);
            lock (s_saved)
                s_saved[path] = image;
            File.WriteAllText(path, "Drawing kept in memory by the stand-in host: " + m_objects.Count + " objects.\n");
            Filename = path;
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            string path = Path.GetFullPath(fileName);
            Database image;
            lock (s_saved)
                s_saved.TryGetValue(path, out image);
            if (image == null)
                throw new AcException(File.Exists(path) ? ErrorStatus.BadDwgFile : ErrorStatus.FileNotFound);
            foreach (DBObject obj in m_objects.Values)
                obj.ObjectId.Bind(null);
            m_objects.Clear();
            CopyInto(image, this);
            Filename = path;
        }

        /// <summary>Copies the live objects with their handles; ids are mapped to the copies.</summary>
        private static void CopyInto(Database source, Database target)
        {
            Dictionary<ObjectId, ObjectId> ids = new Dictionary<ObjectId, ObjectId>();
            foreach (DBObject obj in source.m_objects.Values)
                if (!obj.IsErased)
                    ids[obj.ObjectId] = ObjectId.Register(null);
            ObjectId map(ObjectId id) => ids.TryGetValue(id, out ObjectId copy) ? copy : id.Database == source ? ObjectId.Null : id;
            foreach (DBObject obj in source.m_objects.Values)
            {
                if (obj.IsErased)
                    continue;
                DBObject copy = obj.CopyWith(map);
                copy.m_db = target;
                copy.m_id = ids[obj.ObjectId];
                copy.m_id.Bind(copy);
                target.m_objects[copy.m_handle] = copy;
            }
            target.m_nextHandle = source.m_nextHandle;
            target.BlockTableId = map(source.BlockTableId);
            target.LayerTableId = map(source.LayerTableId);
            target.LinetypeTableId = map(source.LinetypeTableId);
            target.RegAppTableId = map(source.RegAppTableId);
            target.NamedObjectsDictionaryId = map(source.NamedObjectsDictionaryId);
        }

        protected override void Dispose(bool disposing)
        {
            DatabaseToBeDestroyed?.Invoke(this, EventArgs.Empty);
            lock (s_open)
                s_open.Remove(this);
            foreach (DBObject obj in m_objects.Values)
                obj.ObjectId.Bind(null);
            base.Dispose(disposing);
        }
    }

    public class HostApplicationServices
    {
        private static Database s_workingDatabase;

        protected HostApplicationServices() { }

        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        /// <summary>The database set last while it lives, else the active document's.</summary>
        public static Database WorkingDatabase
        {
            get => s_workingDatabase?.IsDisposed == false ? s_workingDatabase : ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
            set => s_workingDatabase = value;
        }

        public virtual string FindFile(string fileName, Database database, FindFileHint hint)
        {
            if (File.Exists(fileName))
                return Path.GetFullPath(fileName);
            throw new AcException(ErrorStatus.FileNotFound);
        }
    }
}
