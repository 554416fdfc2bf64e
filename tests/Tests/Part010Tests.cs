/*
 * Tests the project-side 2D definitions kept in the Piping part's database tables. These are sheet
 * definitions with their views and view configurations, box queries with the model files they
 * read, the id set a query returns, and per-sheet settings. Each fact that touches tables runs in
 * a temporary project with the drawing Area1.dwg (id 7, GUID G1) and builds the schema through
 * NewSheetDefs. Row counts read straight from the tables show what each assignment or erase leaves
 * behind.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Drawings2d;
using Xunit;

namespace Tests
{
    public class Part010Tests
    {
        private const string Piping = "<Part Name='Piping'><Drawing Path='Area1.dwg' Guid='G1' Id='7'/></Part>";

        /// <summary>
        /// Creates the 2D sheet tables in the Piping part's database and returns their wrapper;
        /// every call in these facts is made inside a TempProject.
        /// </summary>
        private static DwgSheetDefs NewSheetDefs() => DwgSheetDefs.CreateDatabaseSchema(DataLinksManager.GetManager("Piping"));

        private static IDwgSheetDef AddSheet(DwgSheetDefs defs)
        {
            // Adds a row with GUID S1 straight to the sheet table, then finds its wrapper by that
            // GUID among the definitions.
            PnPTable table = defs.ProjectDatabase.Tables[DwgSheetDef.m_DwgSheetDefTBLNAME];
            PnPRow row = table.NewRow();
            row["DwgGuid"] = "S1";
            table.Rows.Add(row);
            return defs.AsArray().Single(s => s.DwgGuid == "S1");
        }

        private static int Rows(DwgSheetDefs defs, string table) => defs.ProjectDatabase.Tables[table].Select().Length;

        [Fact]
        public void SheetDefsListCommitRevertAndErase()
        {
            using (new TempProject(Piping))
            {
                DwgSheetDefs defs = NewSheetDefs();
                IDwgSheetDef sheet = AddSheet(defs);
                Assert.Same(sheet, Assert.Single(defs));
                // Adding a sheet that is already listed is refused.
                Assert.False(defs.Add(sheet));
                sheet.DwgName = "Plan";
                // AcceptChanges makes Plan the committed value, so RejectChanges undoes Other back
                // to Plan.
                defs.AcceptChanges();
                sheet.DwgName = "Other";
                defs.RejectChanges();
                Assert.Equal("Plan", sheet.DwgName);
                // Erase removes every sheet definition.
                defs.Erase();
                Assert.Empty(defs.AsArray());
            }
        }

        [Fact]
        public void SheetViewAndConfigurationValuesReadBack()
        {
            using (new TempProject(Piping))
            {
                DwgSheetDefs defs = NewSheetDefs();
                IDwgSheetDef sheet = AddSheet(defs);
                sheet.DwgVersion = 3;
                IDwgViewDef view = new DwgViewDef(defs);
                Point3d eye = new Point3d(0, 10, 0);
                Vector3d dir = -Vector3d.YAxis, up = Vector3d.ZAxis;
                // An up vector equal to the view direction is refused.
                Assert.False(view.SetOrientation(ref eye, ref dir, ref dir));
                Assert.True(view.SetOrientation(ref eye, ref dir, ref up));
                Assert.True(view.SetLayout(20, 10, ref eye));
                Assert.False(view.SetClippingPlanes(5, 1));
                view.ViewName = "Front";
                view.OCLength = 4;
                // A view can be added once; the second add of the same view is refused.
                Assert.True(sheet.DwgViewDefs.Add(view));
                Assert.False(sheet.DwgViewDefs.Add(view));
                IDwgViewDef read = Assert.Single(defs.AsArray()[0].DwgViewDefs);
                // Reading through a fresh list from defs shows the values were stored: ViewWidth
                // 20 and the centre from SetLayout, the direction from SetOrientation.
                Assert.Equal(("Front", 4.0, 20.0, eye, dir, 3), (read.ViewName, read.OCLength, read.ViewWidth, read.CenterPoint, read.ViewDirection, sheet.DwgVersion));
                // Seen from +Y with Z up, +X is to the left.
                Assert.Equal(new Point3d(-1, 2, 0), new Point3d(1, 10, 2).TransformBy(read.HlrTrans));

                // Indexing by a name not yet present creates the configuration Top, which then is
                // the single entry.
                IDwgViewConfiguration conf = defs.ViewConfigurations["Top"];
                conf.LowerLeft = eye;
                Assert.Equal(eye, Assert.Single(defs.ViewConfigurations).LowerLeft);
                Assert.True(defs.ViewConfigurations.Remove(conf));
                Assert.False(defs.ViewConfigurations.Contains("Top"));
            }
        }

        [Fact]
        public void BoxQueryStoresGeometryMaskAndModelFiles()
        {
            using (new TempProject(Piping))
            {
                DwgSheetDefs defs = NewSheetDefs();
                Point3d origin = new Point3d(1, 2, 3);
                Vector3d x = new Vector3d(4, 0, 0), y = new Vector3d(0, 2, 0);
                // Equal X and Y axes span no plane, so the constructor throws and no query row is
                // left.
                Assert.Throws<ArgumentException>(() => new DwgQueryByBox(defs, ref origin, ref x, ref x, 1, 1));
                Assert.Equal(0, Rows(defs, "PnPDwg2d_QueryByBox"));
                IDwgQueryByBox query = new DwgQueryByBox(defs, ref origin, ref x, ref y, 1, 13);
                Assert.Equal(5u, query.SelectionMask);
                query.YLength = 6;
                // Setting YLength to 6 leaves XLength at the length of x, 4, and the stored Y axis
                // is the unit Y axis.
                Assert.Equal((4.0, 6.0, Vector3d.YAxis, origin), (query.XLength, query.YLength, query.CoordinateSystem.Yaxis, query.CoordinateSystem.Origin));

                Matrix3d moved = Matrix3d.Displacement(new Vector3d(5, 0, 0));
                // The file with an empty name is dropped, leaving two in order.
                query.ModelFiles = new[] { new ModelFile("a.dwg", moved, true, "G2"), new ModelFile(""), new ModelFile("b.dwg") };
                ModelFile[] files = query.ModelFiles;
                Assert.Equal(new[] { "a.dwg", "b.dwg" }, files.Select(f => f.ModelFileName));
                Assert.Equal((moved, true, "G2"), (files[0].Xform, files[0].IsReferencedDwg, files[0].ModelFileGuid));
                // Assigning again replaces the moniker rows rather than adding to them.
                query.ModelFiles = new[] { new ModelFile("c.dwg") };
                Assert.Equal(1, Rows(defs, "PnPDwg2d_Moniker"));
                // Erasing the query removes its moniker rows along with its own row.
                query.Erase();
                Assert.Equal((0, 0), (Rows(defs, "PnPDwg2d_Moniker"), Rows(defs, "PnPDwg2d_QueryByBox")));
            }
        }

        [Fact]
        public void BoxQueryFindsModelObjectsByMaskAndLayer()
        {
            using (TempProject project = new TempProject(Piping))
            {
                string area1 = project.In("Piping", "Area1.dwg"), other = project.In("Other.dwg"), bad = project.In("Bad.dwg");
                Directory.CreateDirectory(Path.GetDirectoryName(area1));
                // A file that is not a drawing, to be reported when read.
                File.WriteAllText(bad, "not a drawing");
                long first = 0;
                using (Database db = new Database())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "Off" });
                        BlockTableRecord space = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        // inside, overlapping, outside, and inside on a layer that is off
                        foreach (double from in new[] { 0.0, 4, 20, 1 })
                        {
                            Line line = new Line(new Point3d(from, 0, 0), new Point3d(from + 2, 0, 0));
                            space.AppendEntity(line);
                            line.Layer = from == 1 ? "Off" : "0";
                            // Keeps the handle of the first line, the one from 0 to 2, for the id
                            // check below.
                            first = first == 0 ? line.Handle.Value : first;
                        }
                        tr.Commit();
                    }
                    // The same drawing is saved as the project drawing and as an outside file.
                    db.SaveAs(area1, DwgVersion.Current);
                    db.SaveAs(other, DwgVersion.Current);
                }
                DwgSheetDefs defs = NewSheetDefs();
                Point3d origin = Point3d.Origin;
                Vector3d x = new Vector3d(10, 0, 0), y = new Vector3d(0, 10, 0);
                // A 10 by 10 box at the origin with height 10 and mask 3.
                IDwgQueryByBox query = new DwgQueryByBox(defs, ref origin, ref x, ref y, 10, 3);
                StringCollection off = new StringCollection { "Off" };
                IDwgSet set = query.Execute(null, off);
                // With the Off layer excluded, two lines are found, the first being the line from
                // 0 to 2.
                Assert.Equal(2u, set.Count);
                MdObjectId id = new MdObjectId();
                set.GetItem(0, ref id);
                Assert.Equal(("Piping", "G1", 7, first), (id.PrjPartType, id.DwgGUID, id.PrjObjectId.DwgId, id.PrjObjectId.dbHandle));
                // Mask 1 narrows the result to one line; with no excluded layers it is two again.
                query.SelectionMask = 1;
                Assert.Equal(1u, query.Execute(null, off).Count);
                Assert.Equal(2u, query.Execute(null, null).Count);

                // Linked files: the outside line is moved into the box; the file that is no drawing is reported.
                query.SelectionMask = 1;
                // Moving the outside file by -20 brings its line from 20 to 22 to 0 to 2, inside
                // the box.
                query.ModelFiles = new[] { new ModelFile(other, Matrix3d.Displacement(new Vector3d(-20, 0, 0))), new ModelFile(bad) };
                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                // Console output is captured to see the report about the bad file.
                Console.SetOut(output);
                set = query.Execute(null, off);
                Console.SetOut(console);
                set.GetItem(0, ref id);
                // Ids from the outside file carry its path as NonPrjDrawing and no part type.
                Assert.Equal((1u, other, null), (set.Count, id.NonPrjDrawing, id.PrjPartType));
                Assert.Contains(bad, output.ToString());
                // A file named relative to the project folder
                query.ModelFiles = new[] { new ModelFile("Other.dwg", Matrix3d.Displacement(new Vector3d(-20, 0, 0))) };
                Assert.Equal(1u, query.Execute(null, off).Count);
            }
        }

        [Fact]
        public void DwgSetKeepsIdsInOrderAndRefusesNull()
        {
            IDwgSet set = new DwgSet(null);
            MdObjectId none = new MdObjectId(), a = new MdObjectId(new PpObjectId(7, 0x1A, 0), "Piping", Matrix3d.Identity, "G1"), read = none;
            // An empty id is refused.
            Assert.False(set.Add(ref none));
            // Duplicates are kept, so adding the same id twice gives a count of 2.
            Assert.True(set.Add(ref a) && set.Add(ref a) && set.Contains(ref a));
            Assert.True(set.GetItem(1, ref read));
            Assert.Equal((2u, a), (set.Count, read));
            // Index 2 is past the end and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => set.GetItem(2, ref read));
            set.Clear();
            Assert.False(set.Contains(ref a));
        }

        [Fact]
        public void SettingsEraseDeletesTheirRow()
        {
            using (new TempProject(Piping))
            {
                DwgSheetDefs defs = NewSheetDefs();
                // Getting the sheet's settings leaves one settings row, which Erase removes.
                IDwgSettings settings = AddSheet(defs).DwgSettings;
                Assert.Equal(1, Rows(defs, "PnPDwg2d_Settings"));
                settings.Erase();
                Assert.Equal(0, Rows(defs, "PnPDwg2d_Settings"));
            }
        }
    }
}
