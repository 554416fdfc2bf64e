// Stand-in for the plant application's 3D routing objects: the pipe and inline asset entities with
// the part size properties they are made from (a pipe made on a native pipe reads the native
// pipe's), an inline asset's append to a line group of the working drawing, the created-port pair
// and the append failure; and the native routing pipe.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PnP3dObjects;

/// <summary>A native routing pipe: its route points, its length limits and options.</summary>
public class NativePipe
{
    public List<Point3d> Points = new List<Point3d>();
    public double MinLength, MaxLength, StartLength, EndLength;
    public bool Asymmetric, KeepExactLength, UseStartLength, UseEndLength;
    public PartSizeProperties PartSizeProperties;
}

namespace Autodesk.ZenlaTro.PnP3dObjects
{
    public partial class Pipe : Entity
    {
        private PartSizeProperties m_partSizeProperties;

        public Pipe() { }

        protected internal Pipe(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        public virtual PartSizeProperties PartSizeProperties
        {
            get => GCHandle.FromIntPtr(UnmanagedObject).Target is NativePipe native ? native.PartSizeProperties : m_partSizeProperties;
            set => SetField(ref m_partSizeProperties, value);
        }
    }

    public partial class PipeInlineAsset : Entity
    {
        private PartSizeProperties m_partSizeProperties;

        protected internal PipeInlineAsset(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        public virtual PartSizeProperties PartSizeProperties
        {
            get => m_partSizeProperties;
            set => SetField(ref m_partSizeProperties, value);
        }

        /// <summary>The line group (pipe run) the asset was appended to.</summary>
        public int LineGroupId { get; private set; }

        /// <summary>Appends the asset to the model space of the working drawing, on the line group.</summary>
        public virtual ObjectId Append(int lineGroupId)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                LineGroupId = lineGroupId;
                ObjectId id = space.AppendEntity(this);
                tr.AddNewlyCreatedDBObject(this, true);
                tr.Commit();
                return id;
            }
        }
    }

    /// <summary>A port created by an append (a part and one of its ports); the stand-in makes none.</summary>
    public partial class Pair
    {
    }

    public class UnableToAppendException : Exception
    {
        public UnableToAppendException() { }
    }
}
