using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.Drawings2d;
using Xunit;

namespace Tests
{
    /// <summary>Drawings, sheets and views that the 2D drawing tests build on.</summary>
    internal static class Dwg
    {
        public static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-9, expected + " != " + actual);

        public static ObjectId Add(Database db, Entity entity, bool paper = false)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                ObjectId id = ((BlockTableRecord)tr.GetObject(blocks[paper ? BlockTableRecord.PaperSpace : BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
                return id;
            }
        }

        /// <summary>A new drawing's sheet with the view Plan on a 200 x 100 viewport centred at (100, 50) on the sheet.</summary>
        public static IDwgView NewView(out IDwgSheet sheet)
        {
            Database db = new Database();
            sheet = Dwg2dDbx.NewSheet(db);
            return sheet.NewView("Plan", Add(db, new Viewport { CenterPoint = new Point3d(100, 50, 0), Width = 200, Height = 100 }, true));
        }

        /// <summary>An Xrecord of the values in the owner's extension dictionary.</summary>
        public static void ExtEntry(ObjectId owner, string name, params TypedValue[] values)
        {
            using (Transaction tr = owner.Database.TransactionManager.StartTransaction())
            {
                DwgView.OpenExtDictonary(tr, owner, OpenMode.ForWrite, true).SetAt(name, new Xrecord { Data = new ResultBuffer(values) });
                tr.Commit();
            }
        }

        /// <summary>A solid's id and a model id, as a view's pipe gap and insulation entries hold them.</summary>
        public static TypedValue[] Link(ObjectId id, MdObjectId mdId) => new[] { new TypedValue(330, id) }.Concat(mdId.GetTypedValues()).ToArray();

        public static Solid3d Box(double x, double y, double z, Matrix3d? place = null)
        {
            Solid3d box = new Solid3d();
            box.CreateBox(x, y, z);
            box.TransformBy(place ?? Matrix3d.Identity);
            return box;
        }
    }
}
