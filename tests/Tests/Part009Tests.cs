/*
 * Exercises the 2D drawing layer through xUnit facts. The areas covered are sheets that own a
 * drawing database and its named views, links from drawing entities back to model objects, view
 * regeneration and its effect on viewports, layers and annotations, BOM tables, configuration
 * storage, pipe gaps and insulations, match lines and view deletion. Most facts start from a sheet
 * with one view named Plan. They regenerate it through Update, which brackets shape creation
 * between BeginUpdate and EndUpdate so the view records each shape against its model id. Facts
 * that need project rows run inside a temporary project built from the Piping XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.ZenlaTro.Iso.Config;
using Autodesk.ZenlaTro.Iso.Data;
using Autodesk.ZenlaTro.Iso.Factory;
using Xunit;
using static Tests.Dwg;

namespace Tests
{
    public class Part009Tests
    {
        // A Piping part: drawing G1 (id 7) and the pipes of sizes 10, 6 and 6 linked to its objects 1A, 1B and 1C.
        private const string Piping = "<Part Name='Piping'><Drawing Path='A.dwg' Guid='G1' Id='7'/><Table Name='Pipe'><Column Name='Size'/></Table>" +
            "<Row Id='5' Class='Pipe' Drawing='7' Handle='1A'><Value Name='Size'>10</Value></Row>" +
            "<Row Id='6' Class='Pipe' Drawing='7' Handle='1B'><Value Name='Size'>6</Value></Row>" +
            "<Row Id='8' Class='Pipe' Drawing='7' Handle='1C'><Value Name='Size'>6</Value></Row></Part>";

        /// <summary>
        /// Builds the model id of the object with the given handle in drawing 7 of the Piping part,
        /// with the identity transform and GUID G1 as in the Drawing element of Piping. Two calls
        /// with the same handle compare equal, which the assertions on looked-up ids rely on.
        /// </summary>
        private static MdObjectId Md(long handle) => new MdObjectId(new PpObjectId(7, handle, 0), "Piping", Matrix3d.Identity, "G1");

        // Regenerates the view with a shape per model id: a block reference turned by the rotation.
        private static ObjectId[] Update(IDwgSheet sheet, IDwgView view, IDwgView.Setup setup, Vector3d offset, double rotation, params MdObjectId[] ids)
        {
            // BeginUpdate takes the setup by reference, and the same variable is then handed to
            // EndUpdate, so both ends of the regeneration work on one setup.
            view.BeginUpdate(sheet, ref setup, offset, rotation);
            ObjectId[] shapes = new ObjectId[ids.Length];
            using (Transaction tr = sheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = sheet.GetDwgBtr(IDwgSheet.BtrType.ModelSpace, tr);
                for (int i = 0; i < ids.Length; i++)
                {
                    // Shapes are placed 10 units apart along X and carry the view rotation, so
                    // annotations that follow a shape can be checked against that rotation.
                    BlockReference shape = new BlockReference(new Point3d(10 * i, 0, 0), ObjectId.Null) { Rotation = rotation };
                    shapes[i] = space.AppendEntity(shape);
                    tr.AddNewlyCreatedDBObject(shape, true);
                    // Registers the shape as the drawing representation of the model id; this
                    // happens after AppendEntity so the shape already has its ObjectId.
                    view.AddDwgRepresentation(ref ids[i], shape);
                }
                // Committed before EndUpdate, so when the view finishes the update the new shapes
                // are already in the database.
                tr.Commit();
            }
            view.EndUpdate(ref setup);
            return shapes;
        }

        /// <summary>
        /// Opens the object for reading in a short open-close transaction; the third argument
        /// allows erased objects, so facts can still read layers and shapes after a view erased or
        /// renamed them.
        /// </summary>
        private static T Open<T>(ObjectId id) where T : DBObject
        {
            using (OpenCloseTransaction tr = id.Database.TransactionManager.StartOpenCloseTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead, true);
        }

        [Fact]
        public void SheetIsMadeFoundSavedAndLoaded()
        {
            // A random temporary path, so the drawing saved here can be loaded again later in the
            // fact.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dwg");
            Database db = new Database(), other = new Database();
            db.SaveAs(path, DwgVersion.Current);
            // A database that never got a sheet yields null, so GetSheet finds only sheets made by
            // NewSheet.
            Assert.Null(Dwg2dDbx.GetSheet(other));
            IDwgSheet sheet = Dwg2dDbx.NewSheet(db), otherSheet = Dwg2dDbx.NewSheet(other);
            // GetSheet returns the very instance NewSheet made for each database, keeping the two
            // sheets apart.
            Assert.Same(sheet, Dwg2dDbx.GetSheet(db));
            Assert.Same(otherSheet, Dwg2dDbx.GetSheet(other));
            Assert.NotNull(sheet.NewView("Plan", ObjectId.Null));
            // The file was saved before the view existed, yet the load below finds Plan, so
            // Close(true) must write the view to the file; it also disposes the database.
            sheet.Close(true);
            Assert.True(db.IsDisposed);

            DwgSheet loaded = new DwgSheet();
            Assert.True(loaded.Load(path, false));
            Assert.Equal("Plan", loaded.GetView(0u).Name);
            Database loadedDb = loaded.DwgDatabase;
            // The registry may be gone before a sheet closes or its drawing is destroyed.
            DwgSheet.Terminate();
            // Initalize runs in finally so the registry is back for later facts even if closing
            // throws.
            try
            {
                loaded.Close(false);
                other.Dispose();
            }
            finally
            {
                DwgSheet.Initalize();
            }
            // Closing with false still disposes the loaded drawing, even with the registry
            // terminated.
            Assert.True(loadedDb.IsDisposed);
        }

        [Fact]
        public void ViewsAreMadeListedFoundAndRenamed()
        {
            IDwgView plan = NewView(out IDwgSheet sheet);
            IDwgView top = sheet.NewView("Top", ObjectId.Null);
            // Asking for a name that already exists returns the existing view, not a new one, so
            // the count below stays at 2.
            Assert.Equal(plan.ViewportId, sheet.NewView("Plan", ObjectId.Null).ViewportId);
            // The new view's viewport is placed in paper space.
            using (Transaction tr = sheet.DwgDatabase.TransactionManager.StartTransaction())
                Assert.Contains(top.ViewportId, sheet.GetDwgBtr(IDwgSheet.BtrType.PaperSpace, tr).Cast<ObjectId>());
            Assert.Equal(2u, sheet.NumViews);
            // Views are indexed in creation order, so Top, made second, is index 1.
            Assert.Equal("Top", sheet.GetView(1u).Name);
            Assert.Equal("Top", sheet.GetView(top.ViewportId).Name);
            Assert.Equal("Top", sheet.GetViewName(top.ViewportId));

            // Layers made through a view carry the view name as prefix, which is why renaming the
            // view below turns Pipe into Side-Pipe.
            ObjectId layer = plan.GetCreateNamedLayer("Pipe", null, null);
            ObjectId[] shapes = Update(sheet, plan, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0, Md(1));
            // Renaming keeps order and shapes: Side stays after Top, Plan no longer resolves, and
            // the shapes registered under Plan are now found under Side.
            sheet.RenameView("Plan", "Side");
            Assert.Null(sheet.GetView("Plan"));
            Assert.Equal(new[] { "Top", "Side" }, sheet.Select(v => v.Name));
            Assert.Equal(shapes, sheet.GetView("Side").DwgRepresentations);
            Assert.Equal("Side-Pipe", Open<LayerTableRecord>(layer).Name);
        }

        [Fact]
        public void EntityIsLinkedToItsModelObject()
        {
            NewView(out IDwgSheet sheet);
            ObjectId line = Add(sheet.DwgDatabase, new Line());
            // Outside a transaction, the first link registers the link application for good.
            sheet.AddModelObjectLink(new Line(), Md(0x1A));
            // The link is stored on the entity in the database, so reading it by id or from the
            // opened entity gives the same model id.
            sheet.AddModelObjectLink(line, Md(0x1B));
            Assert.Equal(Md(0x1B), sheet.GetModelObjectId(line));
            Assert.Equal(Md(0x1B), sheet.GetModelObjectId(Open<Line>(line)));
        }

        [Fact]
        public void UpdateFitsTheViewportFreezesOtherLayersAndReplacesTheShapes()
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            Database model = new Database();
            // A model entity on layer 0 gets a view layer named Plan-0, as asserted below.
            ObjectId layer = view.GetModelLayerId(new Line(), false, model, true);
            // Scale 0.5, cube centre (50, 20) and hidden line mode 2 are chosen so each can be
            // read back from the viewport and the view.
            IDwgView.Setup setup = new IDwgView.Setup { m_scale = 0.5, m_cubeCenterPoint = new Point3d(50, 20, 0), m_hiddenLineMode = 2 };
            // Two shapes first, then one: the second update must erase both earlier shapes and
            // keep only its own.
            ObjectId[] first = Update(sheet, view, setup, new Vector3d(5, 0, 0), 0, Md(1), Md(2));
            ObjectId[] second = Update(sheet, view, setup, new Vector3d(5, 0, 0), 0, Md(1));

            Viewport vp = Open<Viewport>(view.ViewportId);
            Assert.Equal(0.5, vp.CustomScale, 9);
            // The viewport centre is the cube centre moved by the offset: 50 + 5 = 55 in X, and 20
            // unchanged in Y.
            Assert.Equal(55, vp.ViewCenter.X, 9);
            Assert.Equal(20, vp.ViewCenter.Y, 9);
            Assert.Equal("Plan-0", Open<LayerTableRecord>(layer).Name);
            // The view's own layer stays visible in its viewport while the drawing's layer 0 is
            // frozen there.
            Assert.False(vp.IsLayerFrozenInViewport(layer));
            Assert.True(vp.IsLayerFrozenInViewport(Open<LayerTable>(sheet.DwgDatabase.LayerTableId)["0"]));
            Assert.True(first.All(id => id.IsErased));
            Assert.Equal(second, sheet.GetView("Plan").DwgRepresentations);
            Assert.Equal(2, view.HiddenLineMode);

            // A model object drawn twice keeps its last shape only, both ways.
            ObjectId[] twice = Update(sheet, view, setup, new Vector3d(5, 0, 0), 0, Md(1), Md(1));
            // Only the second shape is kept, and the first no longer maps back to any model id.
            Assert.Equal(new[] { twice[1] }, view.DwgRepresentations);
            Assert.True(view.GetModelEntity(twice[0]).IsNull);
        }

        [Fact]
        public void AnnotationsMoveToTheNewShapeOfTheirRow()
        {
            using (new TempProject(Piping))
            {
                IDwgView view = NewView(out IDwgSheet sheet);
                // Three shapes: 1A and 1B have Pipe rows in the project, 99 has none.
                ObjectId[] old = Update(sheet, view, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0, Md(0x1A), Md(0x1B), Md(0x99));
                ObjectId Annotate(ObjectId target, double rotation)
                {
                    // Each annotation is a block reference with its own rotation, tied to a shape
                    // by ReassignTarget.
                    ObjectId anno = Add(sheet.DwgDatabase, new BlockReference(Point3d.Origin, ObjectId.Null) { Rotation = rotation }, true);
                    InternalOrthoAnnoUtils.ReassignTarget(anno, target, Matrix3d.Identity);
                    return anno;
                }
                ObjectId follows = Annotate(old[0], 0), turned = Annotate(old[0], 1), rowGone = Annotate(old[1], 0), orphan = Annotate(old[2], 0);

                // The new update draws only 1A, now with rotation 0.5.
                ObjectId shape = Update(sheet, view, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0.5, Md(0x1A))[0];
                Assert.Equal(shape, new OrthoAnnotation(follows).TargetId);
                Assert.Equal(shape, new OrthoAnnotation(turned).TargetId);
                // The annotation that had the old shape's rotation 0 takes the new 0.5, while the
                // one turned to 1 keeps its own rotation; both now target the new shape.
                Assert.Equal(0.5, Open<BlockReference>(follows).Rotation, 9);
                Assert.Equal(1, Open<BlockReference>(turned).Rotation, 9);
                // Annotations whose model object was not drawn again are erased, whether the
                // object has a row (1B) or not (99).
                Assert.True(rowGone.IsErased && orphan.IsErased && !follows.IsErased);
            }
        }

        [Fact]
        public void AnnotationsKeepTheirPlaceByTheirShapeWhenTheViewIsRescaled()
        {
            using (new TempProject(Piping))
            {
                IDwgView view = NewView(out IDwgSheet sheet);
                // Maps a shape's model position through the viewport's model-to-paper transform,
                // giving where it shows on the sheet.
                Point3d OnSheet(ObjectId shape) => Open<BlockReference>(shape).Position.TransformBy(PnPDwg2dUtil.ModelToPaperXForm(Open<Viewport>(view.ViewportId)));
                var setup = new IDwgView.Setup { m_scale = 1, m_cubeCenterPoint = new Point3d(10, 0, 0) };
                ObjectId old = Update(sheet, view, setup, new Vector3d(), 0, Md(0x1A))[0];
                Point3d before = OnSheet(old);
                // The annotation is placed on the paper position of the old shape.
                ObjectId anno = Add(sheet.DwgDatabase, new BlockReference(before, ObjectId.Null), true);
                InternalOrthoAnnoUtils.ReassignTarget(anno, old, Matrix3d.Identity);

                // Halving the scale moves the shape on paper; the annotation must follow to the
                // shape's new paper position.
                setup.m_scale = 0.5;
                ObjectId shape = Update(sheet, view, setup, new Vector3d(), 0, Md(0x1A))[0];
                Assert.NotEqual(before, OnSheet(shape));
                Near(OnSheet(shape), Open<BlockReference>(anno).Position);
            }
        }

        [Fact]
        public void MapOfSixShapesSurvivesReopeningTheView()
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            // The last id has no drawing GUID, as an id made for a drawing outside the project.
            MdObjectId[] ids = Enumerable.Range(1, 6).Select(i => i < 6 ? Md(i) : new MdObjectId(new PpObjectId(7, i, 0), "Piping", Matrix3d.Identity, null)).ToArray();
            // All six ids must map to their shapes and back, the one without a GUID included.
            ObjectId[] shapes = Update(sheet, view, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0, ids);

            // The view is looked up again by name, and each id must map to its shape and each
            // shape back to its id.
            IDwgView reopened = sheet.GetView("Plan");
            for (int i = 0; i < ids.Length; i++)
            {
                Assert.Equal(shapes[i], reopened.GetDwgRepresentation(ref ids[i]));
                Assert.Equal(ids[i], reopened.GetModelEntity(shapes[i]));
            }
            List<ObjectId> inView = new List<ObjectId>();
            // GetdwgRepIdsInView fills the list from the view name; order is not compared, so both
            // sides are sorted.
            sheet.GetdwgRepIdsInView("Plan", inView);
            Assert.Equal(shapes.OrderBy(id => id), inView.OrderBy(id => id));
        }

        [Fact]
        public void ViewCoordinateSystemsAndMatrices()
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            using (Transaction tr = sheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                // The viewport is set to look along the X axis at (10, 0, 0) before the update.
                Viewport vp = (Viewport)tr.GetObject(view.ViewportId, OpenMode.ForWrite);
                vp.ViewDirection = Vector3d.XAxis;
                vp.ViewTarget = new Point3d(10, 0, 0);
                tr.Commit();
            }
            // Scale 2, offset (0, 100, 0), a quarter turn and hidden line mode 1 are all read back
            // below from the view fetched again.
            Update(sheet, view, new IDwgView.Setup { m_scale = 2, m_hiddenLineMode = 1 }, new Vector3d(0, 100, 0), Math.PI / 2);
            // Seen from +X, display X is world Y.
            Near(new Point3d(10, 1, 0), new Point3d(1, 0, 0).TransformBy(view.DCSToWCS));
            // WCSToDCS is the inverse: (10, 1, 0) goes back to (1, 0, 0).
            Near(new Point3d(1, 0, 0), new Point3d(10, 1, 0).TransformBy(view.WCSToDCS));

            DwgView reopened = (DwgView)sheet.GetView("Plan");
            Assert.Equal(new Vector3d(0, 100, 0), reopened.Offset);
            Assert.Equal(Math.PI / 2, reopened.Rotation);
            Assert.Equal(1, reopened.HiddenLineMode);
            // The quarter turn takes (1, 0, 0) to (0, 1, 0), then the offset adds 100 in Y, giving
            // (0, 101, 0); the inverse matrix brings it back.
            Near(new Point3d(0, 101, 0), new Point3d(1, 0, 0).TransformBy(reopened.CoordinatesTransMat()));
            Near(new Point3d(1, 0, 0), new Point3d(0, 101, 0).TransformBy(reopened.InverseCoordinatesTransMat()));
            // The viewport is centred on the offset cube centre.
            using (Transaction tr = sheet.DwgDatabase.TransactionManager.StartTransaction())
                Near(new Point3d(100, 50, 0), new Point3d(10, 100, 0).TransformBy(reopened.ViewportTransMat(tr)));
        }

        [Fact]
        public void BomRowsAreNumberedBySizeAndLookedUpBothWays()
        {
            using (new TempProject(Piping))
            {
                IDwgView view = NewView(out IDwgSheet sheet);
                ObjectId[] shapes = Update(sheet, view, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0, Md(0x1A), Md(0x1B), Md(0x1C));
                // The BOM entry below points to this line as its table.
                ObjectId table = Add(sheet.DwgDatabase, new Line(), true);
                int bom = (int)TableType.BillOfMaterial;
                // The viewport entry DwgViewBOM0 holds the table handle (code 330), the table type
                // (code 70) and the column Size (code 1) that rows are numbered by.
                ExtEntry(view.ViewportId, "DwgViewBOM0", new TypedValue(330, table), new TypedValue(70, bom), new TypedValue(1, "Size"));
                // UpdateBOM numbers the linked rows by Size and returns true; after it the view
                // reports the BOM type but no FitResource table.
                Assert.True(view.UpdateBOM());
                Assert.True(view.HasBOMTableType(bom) && !view.HasBOMTableType((int)TableType.FitResource));

                // Sizes sort as numbers: 6 before 10.
                sheet.AddModelObjectLink(shapes[0], Md(0x1A));
                ObjectId found = ObjectId.Null;
                using (new Dwg2dCacheView())
                    Assert.Equal(new[] { "2" }, Dwg2dDbx.FindBOMIDs(shapes[0], view.ViewportId, bom, ref found).Cast<string>());
                Assert.Equal(table, found);
                // Going the other way, number 1 is shared by 1B and 1C, both size 6; they are
                // sorted by project id so the comparison does not depend on order.
                Assert.Equal(new[] { Md(0x1B), Md(0x1C) }, view.FindBOMEntities("1", table).OrderBy(id => id.PrjObjectId));
                // Two numbers were given out, so the last used is 2.
                Assert.Equal(2, view.BOMLastUsedId);
            }
        }

        [Fact]
        public void BomTemplatesAreDrawnFromTheConfiguration()
        {
            Database db = new Database();
            IsoConfigDefinition cfg = new IsoConfigDefinition();
            cfg.Tables.Add(new Table { Type = TableType.BillOfMaterial, Columns = { "Pos", "Size", "Qty" } });
            ObjectId space = Open<BlockTable>(db.BlockTableId)[BlockTableRecord.ModelSpace];
            Extents3d box = new Extents3d(Point3d.Origin, new Point3d(90, 30, 0));

            // A 90 by 30 box with three columns gives the outer frame plus dividers at X 30 and
            // 60, three ids in all.
            List<ObjectId> ids = Dwg2dDbx.CreateBOMTemplate(space, box, (int)TableType.BillOfMaterial, cfg);
            Assert.Equal(3, ids.Count);
            Assert.True(box.IsEqualTo(Open<Entity>(ids[0]).GeometricExtents));
            Assert.Equal(new[] { 30.0, 60.0 }, ids.Skip(1).Select(id => Open<Line>(id).StartPoint.X));
            // The frame carries xdata under the table template application name.
            Assert.NotNull(Open<Entity>(ids[0]).GetXDataForApplication(TableEntityFactory.TableTemplateRegAppName));
            // A type with no table in the configuration, and an object that is not a
            // configuration, both yield null.
            Assert.Null(Dwg2dDbx.CreateBOMTemplate(space, box, (int)TableType.FitResource, cfg));
            Assert.Null(Dwg2dDbx.CreateBOMTemplate(space, box, (int)TableType.BillOfMaterial, "not a configuration"));
            // The configuration holds one table, so drawing all of them again gives three ids.
            Assert.Equal(3, Dwg2dDbx.CreateBOMTemplates(space, box, cfg).Count);
            Assert.Null(Dwg2dDbx.DefaultBOMColor());
            Assert.Equal("0", Dwg2dDbx.DefaultBOMLayer());
        }

        [Fact]
        public void ConfigurationIsKeptInTheDrawing()
        {
            Database db = new Database();
            // A theme name of 5000 characters makes the stored configuration large.
            IsoConfigDefinition cfg = new IsoConfigDefinition { Themes = { new IsoConfig { Name = new string('x', 5000) } } };
            // Comparing serialized XML checks the read configuration by content rather than by
            // reference.
            string Xml(object value)
            {
                StringWriter text = new StringWriter();
                new XmlSerializer(typeof(IsoConfigDefinition)).Serialize(text, value);
                return text.ToString();
            }
            Assert.False(Dwg2dDbx.HasConfigInDwg(db));
            Assert.True(Dwg2dDbx.SaveConfigInDWG(db, cfg));
            Assert.True(Dwg2dDbx.HasConfigInDwg(db));
            Assert.Equal(Xml(cfg), Xml(Dwg2dDbx.ReadConfigFromDwg(db)));
            Assert.True(Dwg2dDbx.RemoveConfigFromDwg(db));
            // Once removed, the configuration is not found and a second removal reports false.
            Assert.False(Dwg2dDbx.HasConfigInDwg(db) || Dwg2dDbx.RemoveConfigFromDwg(db));
            Assert.Null(Dwg2dDbx.ReadConfigFromDwg(db));
        }

        [Fact]
        public void PipeGapsAndInsulationsAreReadForAnUpdate()
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            // A gap solid and an insulation solid, both linked to Md(1), are stored under the
            // viewport's entries.
            ExtEntry(view.ViewportId, "DwgViewPipeGap0", Link(Add(sheet.DwgDatabase, Box(1, 1, 1)), Md(1)));
            ExtEntry(view.ViewportId, "DwgViewPipeInsulation0", Link(Add(sheet.DwgDatabase, Box(2, 2, 2)), Md(1)));
            // An update with no shapes still reads the stored gaps and insulations.
            Update(sheet, view, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0);

            Assert.True(view.HasPipeGaps() && view.PipeHasGaps(Md(1)) && !view.PipeHasGaps(Md(2)) && view.PipeHasInsulations(Md(1)));
            List<Solid3d> solids = view.GetPipeGaps(Md(1));
            solids.AddRange(view.GetPipeInsulations(Md(1)));
            Assert.Equal(2, solids.Count);
            // Asking again still gives one gap, so adding insulations to the returned list did not
            // change what the view holds.
            Assert.Single(view.GetPipeGaps(Md(1)));
            MdObjectId pipe = Md(1);
            // The insulation brings a PipeInsulationSymbol definition for its pipe.
            Assert.Equal("PipeInsulationSymbol", Assert.Single(view.GetSymbol3dDefs(ref pipe)).Name);
            // Clearing gaps leaves the insulations in place.
            view.ClearPipeGaps();
            Assert.False(view.HasPipeGaps());
            Assert.True(view.HasPipeInsulations());
        }

        [Fact]
        public void MatchLineOutlineBlockAndRemoval()
        {
            DwgView view = (DwgView)NewView(out IDwgSheet sheet);
            IDwgView.Setup setup = new IDwgView.Setup { m_scale = 1, m_cubeCenterPoint = new Point3d(10, 0, 0) };
            Update(sheet, view, setup, new Vector3d(), 0);
            Point3dCollection model = new Point3dCollection(), paper = new Point3dCollection();
            // A 40 by 20 by 10 box moved 10 along X; its outline is expected at corners (-10, -10)
            // and (30, 10).
            Solid3d clip = Box(40, 20, 10, Matrix3d.Displacement(new Vector3d(10, 0, 0)));
            view.FetchMatchLineVertices(ref setup, Open<Viewport>(view.ViewportId), clip, model, paper);
            // The model outline is a closed loop: five points with the first repeated at the end.
            Assert.Equal(5, model.Count);
            Assert.Equal(model[0], model[4]);
            Assert.True(model.Contains(new Point3d(-10, -10, 0)) && model.Contains(new Point3d(30, 10, 0)));
            // Paper points are rounded to 9 places so floating noise does not break the
            // comparison.
            Assert.Contains(new Point3d(80, 40, 0), paper.Select(p => new Point3d(Math.Round(p.X, 9), Math.Round(p.Y, 9), 0)));
            // Four ids built from raw pointers, passed as choices and compared by identity.
            ObjectId[] blocks = { new ObjectId((IntPtr)1), new ObjectId((IntPtr)2), new ObjectId((IntPtr)3), new ObjectId((IntPtr)4) };
            Assert.Equal(blocks[3], view.FetchCurrentMatchLineBlock(new Point3d(0, -10, 0), new Point3d(5, -10, 0), Point3d.Origin, Point3d.Origin, blocks[0], blocks[1], blocks[2], blocks[3]));
            Near(new Point3d(3, 1, 0), Point3d.Origin.TransformBy(view.FetchMatchLineBlockTransformationMatrix(
                new Point3d(10, 0, 0), Point3d.Origin, new Point3d(10, 0, 0), Point3d.Origin, Point3d.Origin, new Point3d(4, 1, 0))));

            // RemoveMatchLines erases the lines under DwgViewMatchLineEast, DwgViewMatchLine0 and
            // DwgViewMatchLine1 but leaves the one under DwgViewMatchLine3.
            string[] names = { "DwgViewMatchLineEast", "DwgViewMatchLine0", "DwgViewMatchLine1", "DwgViewMatchLine3" };
            ObjectId[] lines = names.Select(name => Add(sheet.DwgDatabase, new Line())).ToArray();
            for (int i = 0; i < names.Length; i++)
                ExtEntry(view.ViewportId, names[i], new TypedValue(330, lines[i]));
            using (Transaction tr = sheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                // RemoveMatchLines works in the caller's transaction, which is committed here
                // before the erasures are checked.
                view.RemoveMatchLines(tr);
                tr.Commit();
            }
            Assert.Equal(new[] { true, true, true, false }, lines.Select(id => id.IsErased));
        }

        [Fact]
        public void DeletingAViewRemovesWhatItOwnsAndItsUnusedLayers()
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            Database db = sheet.DwgDatabase;
            ObjectId used = view.GetCreateNamedLayer("Used", null, null), unused = view.GetCreateNamedLayer("Unused", null, null);
            ObjectId shape = Update(sheet, view, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0, Md(1))[0];
            // A line on Used keeps that layer in use after the view is gone.
            Add(db, new Line { LayerId = used });
            ObjectId clip = Add(db, Box(1, 1, 1)), table = Add(db, new Line(), true);
            // The clip solid and the BOM table belong to the view through its viewport entries.
            ExtEntry(view.ViewportId, "DwgViewClipSolid", new TypedValue(330, clip));
            ExtEntry(view.ViewportId, "DwgViewBOM0", new TypedValue(330, table), new TypedValue(70, 1));

            sheet.DeleteView("Plan");
            Assert.Equal(0u, sheet.NumViews);
            // Deleting erases the shapes, the clip solid, the BOM table, the viewport and the
            // layer no entity uses.
            Assert.True(new[] { shape, clip, table, view.ViewportId, unused }.All(id => id.IsErased));
            Assert.False(used.IsErased);
            // The view's records in the named objects dictionary are removed too.
            Assert.DoesNotContain(Open<DBDictionary>(db.NamedObjectsDictionaryId), e => e.Key.StartsWith("DwgViewXrecord_Plan"));

            // A view whose viewport is on a locked layer is left whole, with no transaction left open.
            IDwgView top = sheet.NewView("Top", Add(db, new Viewport { Width = 200, Height = 100 }, true));
            ObjectId kept = Update(sheet, top, new IDwgView.Setup { m_scale = 1 }, new Vector3d(), 0, Md(1))[0];
            ObjectId frame = top.GetCreateNamedLayer("Frame", null, null);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ((Entity)tr.GetObject(top.ViewportId, OpenMode.ForWrite)).LayerId = frame;
                ((LayerTableRecord)tr.GetObject(frame, OpenMode.ForWrite)).IsLocked = true;
                tr.Commit();
            }
            // The viewport's layer is locked, so this deletion must leave the view whole and end
            // its transaction.
            sheet.DeleteView("Top");
            Assert.Null(db.TransactionManager.TopTransaction);
            Assert.False(kept.IsErased || top.ViewportId.IsErased);
        }

        [Fact]
        public void FrozenAndOffLayersOfAView()
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            ObjectId frozen = view.GetCreateNamedLayer("A", null, null), off = view.GetCreateNamedLayer("B", null, null);
            using (Transaction tr = sheet.DwgDatabase.TransactionManager.StartTransaction())
            {
                ((LayerTableRecord)tr.GetObject(frozen, OpenMode.ForWrite)).IsFrozen = true;
                ((LayerTableRecord)tr.GetObject(off, OpenMode.ForWrite)).IsOff = true;
                tr.Commit();
            }
            // The lists give layer names with the view prefix, Plan-A frozen and Plan-B off.
            Assert.Equal(new[] { "Plan-A" }, view.FrozenLayers.Cast<string>());
            Assert.Equal(new[] { "Plan-B" }, view.OffLayers.Cast<string>());
        }

        [Fact]
        public void ProxyWrapperHoldsTheOriginal()
        {
            Line line = new Line();
            // The wrapper returned is a ProxyWrapper holding the same Line instance, not a copy.
            Assert.Same(line, Assert.IsType<ProxyWrapper>(Dwg2dDbx.NewProxyWrapper(line)).m_Original);
        }
    }
}
