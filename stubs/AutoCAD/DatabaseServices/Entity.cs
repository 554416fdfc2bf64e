// Stand-in for the CAD host's entities: the common properties (layer, linetype, transparency,
// visibility).
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TransparencyMethod { ByLayer = 0, ByBlock = 1, ByAlpha = 2 }

    public struct Transparency : IEquatable<Transparency>
    {
        public Transparency(TransparencyMethod method)
        {
            TransparencyMethod = method;
            Alpha = 255;
        }

        public Transparency(byte alpha)
        {
            TransparencyMethod = TransparencyMethod.ByAlpha;
            Alpha = alpha;
        }

        public TransparencyMethod TransparencyMethod { get; }
        public byte Alpha { get; }
        public bool IsByLayer => TransparencyMethod == TransparencyMethod.ByLayer;
        public bool IsByBlock => TransparencyMethod == TransparencyMethod.ByBlock;
        public bool IsByAlpha => TransparencyMethod == TransparencyMethod.ByAlpha;

        public bool Equals(Transparency other) => TransparencyMethod == other.TransparencyMethod && Alpha == other.Alpha;
        public override bool Equals(object obj) => obj is Transparency t && Equals(t);
        public override int GetHashCode() => (int)TransparencyMethod * 256 + Alpha;
    }

    public abstract class Entity : DBObject
    {
        private ObjectId m_layerId;
        private string m_layer = "0";
        private string m_linetype = "ByLayer";
        private Transparency m_transparency;
        private bool m_visible = true;

        protected Entity() { }

        protected internal Entity(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        /// <summary>The layer name; it must name a layer of the entity's (or the working) database.</summary>
        public string Layer
        {
            get => m_layer;
            set
            {
                Database db = Database ?? HostApplicationServices.WorkingDatabase;
                ObjectId id = db == null ? ObjectId.Null : ((SymbolTable)db.LayerTableId.Object).Find(value);
                if (db != null && id.IsNull)
                    throw new AcException(ErrorStatus.KeyNotFound);
                AssertWriteEnabled();
                m_layerId = id;
                m_layer = db == null ? value : ((SymbolTableRecord)id.Object).Name;
            }
        }

        public ObjectId LayerId
        {
            get => m_layerId;
            set
            {
                SetField(ref m_layerId, value);
                m_layer = ((SymbolTableRecord)value.Object).Name;
            }
        }

        public string Linetype
        {
            get => m_linetype;
            set => SetField(ref m_linetype, value);
        }

        public Transparency Transparency
        {
            get => m_transparency;
            set => SetField(ref m_transparency, value);
        }

        public bool Visible
        {
            get => m_visible;
            set => SetField(ref m_visible, value);
        }

        internal bool IsOnLockedLayer => m_layerId.Object is LayerTableRecord layer && layer.IsLocked;

        public void SetPropertiesFrom(Entity entity)
        {
            AssertWriteEnabled();
            m_layer = entity.m_layer;
            m_layerId = entity.m_layerId;
            m_linetype = entity.m_linetype;
            m_transparency = entity.m_transparency;
            m_visible = entity.m_visible;
            JoinDatabase();
        }

        /// <summary>A layer of another database is replaced by this database's layer of that name, or "0".</summary>
        internal override void JoinDatabase()
        {
            if (Database == null || m_layerId.Database == Database)
                return;
            SymbolTable layers = (SymbolTable)Database.LayerTableId.Object;
            m_layerId = layers.Find(m_layer);
            if (m_layerId.IsNull)
                m_layerId = layers.Find(m_layer = "0");
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            m_layerId = map(m_layerId);
        }

        internal override void AddReferences(ICollection<ObjectId> used)
        {
            base.AddReferences(used);
            used.Add(m_layerId);
        }
    }

    public class BlockReference : Entity
    {
        private ObjectId m_blockTableRecord;

        public ObjectId BlockTableRecord
        {
            get => m_blockTableRecord;
            set => SetField(ref m_blockTableRecord, value);
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            base.CopyState(map);
            m_blockTableRecord = map(m_blockTableRecord);
        }

        internal override void AddReferences(ICollection<ObjectId> used)
        {
            base.AddReferences(used);
            used.Add(m_blockTableRecord);
        }
    }
}
