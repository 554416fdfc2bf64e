// Stand-in for the iso library's table generator: it reads a table template of a type from a
// configuration and draws it into a block as a border with a line between each two columns, every
// entity carrying the table type under the template application name.
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.Iso.Config;
using Autodesk.ZenlaTro.Iso.Core;
using Autodesk.ZenlaTro.Iso.Data;
using Autodesk.ZenlaTro.Iso.Factory;

namespace Autodesk.ZenlaTro.Iso.Generator
{
    public class TableGenerator
    {
        public TableGenerator(Controller controller) { }

        public bool TableTemplate { get; set; }

        /// <summary>Null draws the contents by layer.</summary>
        public Color ContentColor { get; set; }

        public void Init() { }

        /// <summary>The configuration's template of the type, filling the boundary; null when it has none.</summary>
        public Table ReadTableTemplateFromConfig(Database db, IsoConfigDefinition settings, TableType type, Polyline boundary)
        {
            Table template = settings.Tables.Find(t => t.Type == type);
            return template == null ? null : new Table { Type = type, Columns = new List<string>(template.Columns), Extents = boundary.GeometricExtents };
        }

        public List<ObjectId> GenerateTableTemplateInBTR(ObjectId btrId, Table table, TableType type, ref double tableBordersWidth)
        {
            Point3d min = table.Extents.MinPoint, max = table.Extents.MaxPoint;
            List<Entity> entities = new List<Entity>();
            Polyline border = new Polyline(4);
            border.AddVertexAt(0, new Point2d(min.X, min.Y), 0, 0, 0);
            border.AddVertexAt(1, new Point2d(max.X, min.Y), 0, 0, 0);
            border.AddVertexAt(2, new Point2d(max.X, max.Y), 0, 0, 0);
            border.AddVertexAt(3, new Point2d(min.X, max.Y), 0, 0, 0);
            border.Closed = true;
            entities.Add(border);
            for (int i = 1; i < table.Columns.Count; i++)
            {
                double x = min.X + (max.X - min.X) * i / table.Columns.Count;
                entities.Add(new Line(new Point3d(x, min.Y, 0), new Point3d(x, max.Y, 0)));
            }

            List<ObjectId> ids = new List<ObjectId>();
            using (Transaction tr = btrId.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForWrite);
                foreach (Entity entity in entities)
                {
                    ids.Add(btr.AppendEntity(entity));
                    tr.AddNewlyCreatedDBObject(entity, true);
                    entity.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, TableEntityFactory.TableTemplateRegAppName),
                        new TypedValue((int)DxfCode.ExtendedDataInteger16, (short)type));
                }
                tr.Commit();
            }
            tableBordersWidth = max.X - min.X;
            return ids;
        }
    }
}
