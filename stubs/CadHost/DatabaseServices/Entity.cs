// Stand-in for the CAD host's entities: the common properties (layer, colour number,
// transparency, visibility), extents and TransformBy, block references, paper-space viewports and
// extents boxes. GeometricExtents throws DegenerateGeometry for an entity with no geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only ByLayer and ByBlock are defined here, unlike the host's TransparencyMethod, which also
    /// has ByAlpha for a set alpha value.
    /// </summary>
    public enum TransparencyMethod { ByLayer = 0, ByBlock = 1 }

    /// <summary>
    /// Holds only the method and no alpha, so equality and the hash depend on the method alone,
    /// unlike the host's Transparency, which can also carry an alpha value.
    /// </summary>
    public struct Transparency : IEquatable<Transparency>
    {
        public Transparency(TransparencyMethod method)
        {
            TransparencyMethod = method;
        }

        public TransparencyMethod TransparencyMethod { get; }
        public bool IsByBlock => TransparencyMethod == TransparencyMethod.ByBlock;

        public bool Equals(Transparency other) => TransparencyMethod == other.TransparencyMethod;
        public override bool Equals(object obj) => obj is Transparency t && Equals(t);
        public override int GetHashCode() => (int)TransparencyMethod;
    }

    public struct Extents3d : IEquatable<Extents3d>
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d point)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Min(MinPoint.Z, point.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y), Math.Max(MaxPoint.Z, point.Z));
        }

        public void AddExtents(Extents3d extents)
        {
            AddPoint(extents.MinPoint);
            AddPoint(extents.MaxPoint);
        }

        public bool IsEqualTo(Extents3d other) => MinPoint.IsEqualTo(other.MinPoint) && MaxPoint.IsEqualTo(other.MaxPoint);

        /// <summary>The box around the eight corners moved by the transform.</summary>
        public void TransformBy(Matrix3d transform)
        {
            Point3d min = MinPoint, max = MaxPoint;
            this = (Extents3d)Around(Corners(min, max, transform));
        }

        internal static IEnumerable<Point3d> Corners(Point3d min, Point3d max, Matrix3d transform)
        {
            for (int i = 0; i < 8; i++)
                yield return new Point3d((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z).TransformBy(transform);
        }

        /// <summary>The box around the points, or null when there are none.</summary>
        internal static Extents3d? Around(IEnumerable<Point3d> points)
        {
            Extents3d? extents = null;
            foreach (Point3d point in points)
            {
                Extents3d e = extents ?? new Extents3d(point, point);
                e.AddPoint(point);
                extents = e;
            }
            return extents;
        }

        public bool Equals(Extents3d other) => MinPoint.Equals(other.MinPoint) && MaxPoint.Equals(other.MaxPoint);
        public override bool Equals(object obj) => obj is Extents3d e && Equals(e);
        public override int GetHashCode() => MinPoint.GetHashCode() ^ MaxPoint.GetHashCode();
    }

    public abstract class Entity : DBObject
    {
        private ObjectId m_layerId;
        private string m_layer = "0";
        private int m_colorIndex = 256;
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

        /// <summary>The colour number: 0 is by block, 256 by layer.</summary>
        public int ColorIndex
        {
            get => m_colorIndex;
            set => SetField(ref m_colorIndex, value);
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

        public virtual Extents3d GeometricExtents => Bounds() ?? throw new AcException(ErrorStatus.DegenerateGeometry);

        internal virtual Extents3d? Bounds() => null;

        /// <summary>
        /// In this stub an entity type that does not override this is left unmoved; only the write
        /// check runs, unlike the host, which moves the entity's geometry by the transform.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
        }

        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new AcException(ErrorStatus.NotApplicable);
        }

        /// <summary>
        /// Copies only the layer, colour number, transparency and visibility, unlike the host,
        /// which also copies properties such as linetype, linetype scale, lineweight and plot
        /// style.
        /// </summary>
        public void SetPropertiesFrom(Entity entity)
        {
            AssertWriteEnabled();
            m_layer = entity.m_layer;
            m_layerId = entity.m_layerId;
            m_colorIndex = entity.m_colorIndex;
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

    /// <summary>An insert of a block: position, rotation about its normal, and a uniform scale.</summary>
    public class BlockReference : Entity
    {
        private Point3d m_position;
        private ObjectId m_blockTableRecord;
        private double m_rotation;
        private Scale3d m_scaleFactors = new Scale3d(1.0);
        private Vector3d m_normal = Vector3d.ZAxis;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            m_position = position;
            m_blockTableRecord = blockTableRecord;
        }

        public Point3d Position
        {
            get => m_position;
            set => SetField(ref m_position, value);
        }

        public double Rotation
        {
            get => m_rotation;
            set => SetField(ref m_rotation, value);
        }

        public Scale3d ScaleFactors
        {
            get => m_scaleFactors;
            set => SetField(ref m_scaleFactors, value);
        }

        public Vector3d Normal
        {
            get => m_normal;
            set => SetField(ref m_normal, value.GetNormal());
        }

        public ObjectId BlockTableRecord
        {
            get => m_blockTableRecord;
            set => SetField(ref m_blockTableRecord, value);
        }

        public string Name => (m_blockTableRecord.Object as SymbolTableRecord)?.Name;

        /// <summary>
        /// Only the X scale factor is used, so a non-uniform ScaleFactors acts here as a uniform
        /// scale, unlike the host, which applies all three factors.
        /// </summary>
        internal Matrix3d BlockTransform => Matrix3d.Displacement(m_position - Point3d.Origin) * Matrix3d.PlaneToWorld(m_normal)
            * Matrix3d.Rotation(m_rotation, Vector3d.ZAxis, Point3d.Origin) * Matrix3d.Scaling(m_scaleFactors.X, Point3d.Origin);

        /// <summary>Takes the placement apart again after the transform: a mirror gives a negative scale.</summary>
        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            Matrix3d placement = transform * BlockTransform;
            Vector3d x = Vector3d.XAxis.TransformBy(placement), y = Vector3d.YAxis.TransformBy(placement), z = Vector3d.ZAxis.TransformBy(placement);
            double scale = x.Length * Math.Sign(x.CrossProduct(y).DotProduct(z));
            m_position = Point3d.Origin.TransformBy(placement);
            m_scaleFactors = new Scale3d(scale);
            m_normal = (z / scale).GetNormal();
            m_rotation = Angle(Vector3d.XAxis.TransformBy(Matrix3d.PlaneToWorld(m_normal)), x / scale, m_normal);
        }

        /// <summary>The angle from one vector to another about the axis, in [0, 2pi).</summary>
        internal static double Angle(Vector3d from, Vector3d to, Vector3d axis)
        {
            double angle = Math.Atan2(from.CrossProduct(to).DotProduct(axis), from.DotProduct(to));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        internal override Extents3d? Bounds()
        {
            List<Point3d> corners = new List<Point3d>();
            if (m_blockTableRecord.Object is BlockTableRecord block)
                foreach (ObjectId id in block)
                    if ((id.Object as Entity)?.Bounds() is Extents3d e)
                        corners.AddRange(Extents3d.Corners(e.MinPoint, e.MaxPoint, BlockTransform));
            return Extents3d.Around(corners);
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

    /// <summary>
    /// A paper-space viewport, plain data. CustomScale is Height / ViewHeight. Layers are frozen
    /// per viewport.
    /// </summary>
    public class Viewport : Entity
    {
        private Point3d m_centerPoint, m_viewTarget;
        private Point2d m_viewCenter;
        private Vector3d m_viewDirection = Vector3d.ZAxis;
        private double m_width, m_height, m_viewHeight, m_twistAngle, m_lensLength = 50.0;
        private bool m_on;
        private List<ObjectId> m_frozenLayers = new List<ObjectId>();

        public Point3d CenterPoint
        {
            get => m_centerPoint;
            set => SetField(ref m_centerPoint, value);
        }

        public double Width
        {
            get => m_width;
            set => SetField(ref m_width, value);
        }

        public double Height
        {
            get => m_height;
            set => SetField(ref m_height, value);
        }

        public Point2d ViewCenter
        {
            get => m_viewCenter;
            set => SetField(ref m_viewCenter, value);
        }

        public double ViewHeight
        {
            get => m_viewHeight;
            set => SetField(ref m_viewHeight, value);
        }

        public double CustomScale
        {
            get => m_height / m_viewHeight;
            set => ViewHeight = m_height / value;
        }

        public Point3d ViewTarget
        {
            get => m_viewTarget;
            set => SetField(ref m_viewTarget, value);
        }

        public Vector3d ViewDirection
        {
            get => m_viewDirection;
            set => SetField(ref m_viewDirection, value);
        }

        public double TwistAngle
        {
            get => m_twistAngle;
            set => SetField(ref m_twistAngle, value);
        }

        public double LensLength
        {
            get => m_lensLength;
            set => SetField(ref m_lensLength, value);
        }

        public bool On
        {
            get => m_on;
            set => SetField(ref m_on, value);
        }

        public void FreezeLayersInViewport(IEnumerator layerIds)
        {
            AssertWriteEnabled();
            while (layerIds.MoveNext())
                if (!m_frozenLayers.Contains((ObjectId)layerIds.Current))
                    m_frozenLayers.Add((ObjectId)layerIds.Current);
        }

        public bool IsLayerFrozenInViewport(ObjectId layerId) => m_frozenLayers.Contains(layerId);

        internal override Extents3d? Bounds()
        {
            Vector3d half = new Vector3d(m_width / 2, m_height / 2, 0);
            return new Extents3d(m_centerPoint - half, m_centerPoint + half);
        }

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            double scale = Vector3d.XAxis.TransformBy(transform).Length;
            m_centerPoint = m_centerPoint.TransformBy(transform);
            m_width *= scale;
            m_height *= scale;
        }

        internal override void CopyState(Func<ObjectId, ObjectId> map)
        {
            base.CopyState(map);
            m_frozenLayers = m_frozenLayers.ConvertAll(id => map(id));
        }
    }
}
