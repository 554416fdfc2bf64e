/*
 * Unit tests for the model-object id and the drawing utilities built around it. MdObjectId is
 * written and read back through extended typed values, plain typed values, DWG and DXF filers and
 * XML, and its equality, hashing and ordering are checked. Other tests run inside a temporary
 * project described by the Piping XML, which has one drawing and one linked pipe row. They cover
 * links stored on entities, project drawing lookup and opening, the single-line config and its
 * stream form, the model-to-paper transform, ModelFile identity, box-solid clipping and copying,
 * and plugin loading.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;
using System.IO;
using System.Xml.Serialization;
using Xunit;
using static Tests.Dwg;

namespace Tests
{
    public class Part012Tests
    {
        // Its values written as text come back within the tolerance, not exactly.
        private static readonly Matrix3d Rotated = Matrix3d.Rotation(Math.PI / 6, Vector3d.ZAxis, Point3d.Origin);

        [Fact]
        public void MdObjectIdRoundTripsThroughEveryForm()
        {
            PpObjectId pp = new PpObjectId(3, 0x1A2B, 1);
            // Combining a displacement with a rotation gives a transform that is neither identity
            // nor exactly representable as text.
            MdObjectId id = new MdObjectId(pp, "Piping", Matrix3d.Displacement(new Vector3d(10, 20, 30)) * Rotated, "G1");
            MdObjectId plain = new MdObjectId(pp, "Piping", Matrix3d.Identity, "G1");

            MdObjectId read = new MdObjectId();
            // The extended form keeps the transform, so the read id equals the full id.
            Assert.True(read.FromExtendedTypedValues(id.ToExtendedTypedValues()));
            Assert.Equal(id, read);
            // The Xrecord's typed values and the DWG and DXF fields carry no transform.
            Assert.True(read.FromTypedValues(new Xrecord { Data = new ResultBuffer(id.GetTypedValues()) }.Data.AsArray()));
            Assert.Equal(plain, read);
            DwgFiler dwg = new DwgFiler();
            id.DwgOutFields(dwg);
            read = new MdObjectId();
            // The DWG filer drops the transform, so the result matches the identity-transform id.
            read.DwgInFields(dwg);
            Assert.Equal(plain, read);
            DxfFiler dxf = new DxfFiler();
            id.DxfOutFields(dxf);
            read = new MdObjectId();
            // The DXF filer likewise drops the transform and yields the identity-transform id.
            read.DxfInFields(dxf);
            Assert.Equal(plain, read);

            XmlSerializer xml = new XmlSerializer(typeof(MdObjectId));
            StringWriter text = new StringWriter();
            xml.Serialize(text, id);
            // Even though the rotated transform makes it only approximately through text, XML
            // still gives back an equal id.
            read = (MdObjectId)xml.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(id, read);
            // The read id also hashes the same and compares as 0.
            Assert.Equal(id.GetHashCode(), read.GetHashCode());
            Assert.Equal(0, id.CompareTo(read));
            // A handle one higher makes the ids compare unequal.
            Assert.NotEqual(0, id.CompareTo(new MdObjectId(new PpObjectId(3, 0x1A2C, 1), "Piping", id.Xform, "G1")));
            // Ids that differ only in their transform, or in their non-project drawing, order one way.
            MdObjectId a = new MdObjectId(pp, null, Matrix3d.Identity, null) { NonPrjDrawing = "a.dwg" }, b = a;
            b.NonPrjDrawing = "b.dwg";
            // The id with a transform orders before the identity one. Between ids differing only
            // in their non-project drawing, "a.dwg" orders before "b.dwg".
            Assert.Equal((-1, 1, 0, -1, 1), (id.CompareTo(plain), plain.CompareTo(id), a.CompareTo(a), Math.Sign(a.CompareTo(b)), Math.Sign(b.CompareTo(a))));
            // A default id is null, and a constructed one is not.
            Assert.True(new MdObjectId().IsNull);
            Assert.False(id.IsNull);
        }

        [Fact]
        public void MdObjectIdReadersRefuseWrongCodes()
        {
            DxfFiler dxf = new DxfFiler();
            dxf.WriteInt32(DxfCode.Int32, 3);
            dxf.WriteString(DxfCode.Text, "not a handle");
            MdObjectId read = new MdObjectId();
            // The filer starts with an Int32 code where a handle is wanted, so reading must stop
            // with InvalidDxfCode.
            read.DxfInFields(dxf);
            Assert.Equal(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidDxfCode, dxf.FilerStatus);
            // The text value behind the bad code is still there to be read afterwards.
            Assert.Equal("not a handle", dxf.ReadResultBuffer().AsArray()[0].Value);

            MdObjectId id = new MdObjectId(new PpObjectId(3, 0x1A2B, 1), "Piping", Matrix3d.Identity, null);
            // Each reader rejects the other form's values: FromTypedValues refuses
            // ToTypedValues(false), and FromExtendedTypedValues refuses GetTypedValues.
            Assert.False(read.FromTypedValues(id.ToTypedValues(false)));
            Assert.False(read.FromExtendedTypedValues(id.GetTypedValues()));
        }

        // A Piping part with drawing 7 (GUID G1) and the pipe row 5 linked to its object 1A2B, sub-index 1.
        private const string Piping = "<Part Name='Piping'><Drawing Path='Area1.dwg' Guid='G1' Id='7'/>" +
            "<Table Name='Pipe'><Column Name='LineNumberTag'/><Column Name='NominalDiameter'/><Column Name='Service'/></Table>" +
            "<Row Id='5' Class='Pipe' Drawing='7' Handle='1A2B' Sub='1'><Value Name='LineNumberTag'>L-100</Value>" +
            "<Value Name='NominalDiameter'>6</Value><Value Name='Service'>CW</Value></Row></Part>";

        /// <summary>
        /// This id matches the XML's row 5 by drawing 7, handle 1A2B and sub-index 1, but it has no
        /// GUID.
        /// </summary>
        private static readonly MdObjectId Pipe = new MdObjectId(new PpObjectId(7, 0x1A2B, 1), "Piping", Matrix3d.Identity, null);

        [Fact]
        public void ModelObjectLinkIsWrittenAndReadBack()
        {
            using (new TempProject(Piping))
            {
                Database db = new Database();
                PnPDwg2dUtil.EnsureRegApp(db, PnPDwg2dUtil.OrthoAppName());
                // Registering the application a second time must be harmless.
                PnPDwg2dUtil.EnsureRegApp(db, PnPDwg2dUtil.OrthoAppName());
                ObjectId lineId = Add(db, new Line(Point3d.Origin, new Point3d(1, 0, 0)));
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Stored with an old drawing id: the GUID gives the current one.
                    PnPDwg2dUtil.AddModelObjectLink((Line)tr.GetObject(lineId, OpenMode.ForWrite), new MdObjectId(new PpObjectId(99, 0x1A2B, 1), "Piping", Matrix3d.Identity, "G1"));
                    tr.Commit();
                }
                MdObjectId read = PnPDwg2dUtil.GetModelObjectId(lineId, db);
                // The stored drawing id 99 comes back as 7, the id of drawing G1 in the project.
                Assert.Equal(new MdObjectId(new PpObjectId(7, 0x1A2B, 1), "Piping", Matrix3d.Identity, "G1"), read);
                Assert.Equal(7, PnPDwg2dUtil.PipingDwgId(read));
                // The row id is found by matching drawing, handle and sub-index against the
                // project rows.
                Assert.Equal(5, PnPDwg2dUtil.PipingRowId(read));
                // A line with no link yields a null id.
                Assert.True(PnPDwg2dUtil.GetModelObjectId(new Line()).IsNull);
                db.Dispose();
            }
            // Once the project is closed, the row lookup gives -1.
            Assert.Equal(-1, PnPDwg2dUtil.PipingRowId(Pipe));
        }

        [Fact]
        public void ProjectDrawingsAreFoundAndOpened()
        {
            using (TempProject project = new TempProject(Piping))
            {
                Project piping = PlantApplication.ProjectPart("Piping");
                Assert.Equal("Piping", PnPDwg2dUtil.GetProjectType(piping));
                // The folder name lookup ignores case.
                Assert.Same(piping, PnPDwg2dUtil.GetProjectPartFromFolderName("PIPING"));
                string path = project.In("Piping", "Area1.dwg");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Database saved = new Database())
                    saved.SaveAs(path, DwgVersion.Current);

                // A path in different letter case still finds the drawing, and the stored path is
                // reported back.
                PnPProjectDrawing drawing = PnPDwg2dUtil.GetProjectDrawing(path.ToUpper().Replace("AREA1", "area1"), null);
                Assert.Equal(path, drawing.AbsoluteFileName);
                // An unknown path is ignored when the GUID, given here in lower case, names a
                // known drawing.
                Assert.Same(drawing, PnPDwg2dUtil.GetProjectDrawing("elsewhere.dwg", "g1"));
                bool inMemory = true;
                // Passing false opens the file from disk, so the flag is expected to come back
                // false.
                Database db = PnPDwg2dUtil.GetProjectDwgDatabase(drawing, false, ref inMemory);
                Assert.False(inMemory);
                Assert.Equal(path, db.Filename);
                // Asking again with true returns the same database and reports it as already in
                // memory.
                Assert.Same(db, PnPDwg2dUtil.GetDwgDatabase(path, true, ref inMemory));
                Assert.True(inMemory);
                db.Dispose();
                // A missing file gives null and resets the flag to false.
                Assert.Null(PnPDwg2dUtil.GetDwgDatabase(path + ".missing", false, ref inMemory));
                Assert.False(inMemory);

                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                // The warning is captured from the console, and the original writer is restored
                // straight after.
                Console.SetOut(output);
                PnPDwg2dUtil.DisplayOrthoDwgAccessWarningDialog(path + ".missing");
                Console.SetOut(console);
                Assert.Contains(path + ".missing", output.ToString());
            }
        }

        [Fact]
        public void SingleLineConfigMatchesObjectsAndRoundTrips()
        {
            using (new TempProject(Piping))
            {
                // Handle 0x99 has no row in the project, so no property of it can match.
                MdObjectId other = new MdObjectId(new PpObjectId(7, 0x99, 0), "Piping", Rotated, null);
                PnPSingleLineConfig config = new PnPSingleLineConfig();
                Assert.True(config.IsEmpty());
                // The line number is given in lower case and still matches the row's "L-100".
                config.AddLineNumber("l-100");
                Assert.True(config.MatchConfig(Pipe));
                config.ClearLineNumbers();
                // A size from 8 to 10 misses the row's diameter 6, while 4 to 6 includes it, so
                // the upper bound counts.
                config.AddSize(Tuple.Create(8.0, 10.0));
                Assert.False(config.MatchConfig(Pipe));
                config.AddSize(Tuple.Create(4.0, 6.0));
                Assert.True(config.MatchConfig(Pipe));
                config.ClearSizes();
                // The second Service value, CW, is the row's value, and that is enough to match.
                config.AddPropery("Service", "HW");
                config.AddPropery("Service", "CW");
                Assert.True(config.MatchConfig(Pipe));
                Assert.False(config.MatchConfig(other));
                config.AddSelection(new[] { other });
                config.AddLineNumber("L-200");
                config.AddSize(Tuple.Create(2.0, 3.0));

                // The config is written to a memory stream and rewound before it is read back.
                MemoryStream stream = new MemoryStream();
                PnPSingleLineConfig.Serialize(stream, config);
                stream.Position = 0;
                PnPSingleLineConfig read = PnPSingleLineConfig.Deserialize(stream);
                Assert.True(read.MatchSelection(other));
                // Pipe still matches after the round trip through its Service value, although
                // neither L-200 nor the size from 2 to 3 fits it.
                Assert.True(read.MatchConfig(Pipe));
                // Only L-200 remains, because the earlier line numbers were cleared.
                Assert.Equal(new[] { "L-200" }, read.LineNumbers);
                Assert.Equal(config.Sizes, read.Sizes);
                // AllPiping makes even the id with no row match.
                read.AllPiping = true;
                Assert.True(read.MatchConfig(other));
            }
        }

        [Fact]
        public void ModelToPaperXFormPutsPointsWhereTheViewportShowsThem()
        {
            // Scale 10 (view height 200 in a viewport 20 high), centred on paper (100, 50).
            Viewport vp = new Viewport { CenterPoint = new Point3d(100, 50, 0), Height = 20, Width = 40, ViewHeight = 200, ViewTarget = new Point3d(1000, 0, 0) };
            // The point is 100 right of and 50 above the target, which at scale 10 lands 10 and 5
            // from the paper centre.
            Near(new Point3d(110, 55, 0), new Point3d(1100, 50, 0).TransformBy(PnPDwg2dUtil.ModelToPaperXForm(vp)));
            vp.ViewDirection = new Vector3d(0, -1, 0);
            // Looking along -Y, model X goes right and Z goes up: offsets of 30 and 20 scale to
            // (103, 52).
            Near(new Point3d(103, 52, 0), new Point3d(1030, 0, 20).TransformBy(PnPDwg2dUtil.ModelToPaperXForm(vp)));

            Extents3d ext = new Extents3d(Point3d.Origin, new Point3d(2, 1, 3));
            Point3d[] corners = PnPDwg2dUtil.GetCorners(ref ext);
            // Corner 2 is (max x, max y, min z), and corner 6 is the same point lifted to z = 3.
            Assert.Equal(new Point3d(2, 1, 0), corners[2]);
            Assert.Equal(new Point3d(2, 1, 3), corners[6]);
        }

        [Fact]
        public void ModelFileIdentityFollowsNameGuidAndTransform()
        {
            Matrix3d moved = Matrix3d.Displacement(new Vector3d(5, 0, 0));
            ModelFile file = new ModelFile(@"C:\Plant\Area1.dwg", moved, true, "G1");
            // Paths compare without regard to letter case.
            Assert.True(file.Equals(new ModelFile(@"c:\plant\AREA1.dwg", moved)));
            // Matching GUIDs make two files equal even with different paths, and GUID letter case
            // does not matter.
            Assert.True(file.Equals(new ModelFile(@"C:\Other.dwg", moved, false, "g1")));
            // The same path without the transform orders after this file.
            Assert.Equal(-1, file.CompareTo(new ModelFile(@"C:\Plant\Area1.dwg")));
            Assert.Equal(1, file.CompareTo(new ModelFile(@"C:\Other.dwg", moved)));
            // Assignment copies every compared field, so the target then equals the source.
            Assert.True(new ModelFile().op_Assign(file).Equals(file));
        }

        [Fact]
        public void BoxSolidsAreQueriedCopiedAndClipLinesAndArcs()
        {
            // The 4 by 2 by 2 box is centred at x = 10, so it spans x 8 to 12 and y and z -1 to 1.
            // Passing true turns on history recording.
            Solid3d box = PnPDwg2dSolidUtil.CreateBox(4, 2, 2, Matrix3d.Displacement(new Vector3d(10, 0, 0)), true);
            Assert.True(box.RecordHistory);
            Assert.True(PnPDwg2dSolidUtil.IsOrthoBox(box));
            // A box turned 0.5 radians about Z is no longer axis-aligned.
            Assert.False(PnPDwg2dSolidUtil.IsOrthoBox(PnPDwg2dSolidUtil.CreateBox(4, 2, 2, Matrix3d.Rotation(0.5, Vector3d.ZAxis, Point3d.Origin), false)));
            Assert.False(PnPDwg2dSolidUtil.IsBox(new Solid3d()));

            Point3d center = new Point3d(1, 1, 1);
            double length = 0, width = 0, height = 0;
            Matrix3d xform = new Matrix3d();
            // The centre comes back in the box's own frame at the origin, while xform carries the
            // move to x = 10.
            PnPDwg2dSolidUtil.GetProperties(box, ref center, ref length, ref width, ref height, ref xform);
            Assert.Equal(Point3d.Origin, center);
            // The sizes are rounded because the stored values are only close to 4, 2 and 2.
            Assert.Equal(new[] { 4.0, 2.0, 2.0 }, new[] { Math.Round(length, 9), Math.Round(width, 9), Math.Round(height, 9) });
            Near(new Point3d(10, 0, 0), Point3d.Origin.TransformBy(xform));

            // A line through the box keeps its two outer pieces; one outside is left alone, one inside goes.
            bool cut = false;
            // The line from x = 5 to 15 crosses the box from 8 to 12, leaving pieces from 5 to 8
            // and from 12 to 15.
            List<Entity> pieces = PnPDwg2dSolidUtil.ClipEntity(box, new Line(new Point3d(5, 0, 0), new Point3d(15, 0, 0)), ref cut, true);
            Assert.True(cut);
            Assert.Equal(2, pieces.Count);
            Near(new Point3d(8, 0, 0), ((Line)pieces[0]).EndPoint);
            Near(new Point3d(12, 0, 0), ((Line)pieces[1]).StartPoint);
            // A line that misses the box gives no pieces and leaves cut false.
            Assert.Empty(PnPDwg2dSolidUtil.ClipEntity(box, new Line(new Point3d(5, 5, 0), new Point3d(15, 5, 0)), ref cut, true));
            Assert.False(cut);
            // A line wholly inside gives no pieces but sets cut true.
            Assert.Empty(PnPDwg2dSolidUtil.ClipEntity(box, new Line(new Point3d(9, 0, 0), new Point3d(11, 0, 0)), ref cut, true));
            Assert.True(cut);

            // A half circle of radius 1.5 leaves the box (|y| <= 1) between asin(2/3) and pi - asin(2/3).
            pieces = PnPDwg2dSolidUtil.ClipEntity(box, new Arc(new Point3d(10, 0, 0), 1.5, 0, Math.PI), ref cut, true);
            Arc arc = (Arc)Assert.Single(pieces);
            Assert.Equal(Math.Asin(2.0 / 3), arc.StartAngle, 9);
            Assert.Equal(Math.PI - Math.Asin(2.0 / 3), arc.EndAngle, 9);

            bool supported = false;
            List<Entity> converted = PnPDwg2dSolidUtil.ClipConvertCurve(box, new Line(new Point3d(5, 0, 0), new Point3d(15, 0, 0)), ref supported);
            Assert.True(supported);
            // Conversion keeps all three pieces and hides only the middle one inside the box.
            Assert.Equal(new[] { true, false, true }, converted.ConvertAll(e => e.Visible));

            Vector3d normal = new Vector3d();
            // The point lies on the +X face at x = 12, so that face's normal is found.
            Assert.True(PnPDwg2dSolidUtil.FindFaceNormal(box, new Point3d(12, 0.5, 0), Vector3d.XAxis, ref normal));
            Assert.Equal(Vector3d.XAxis, normal);
            // The centre lies on no face, so the search fails.
            Assert.False(PnPDwg2dSolidUtil.FindFaceNormal(box, new Point3d(10, 0, 0), Vector3d.XAxis, ref normal));

            Solid3d copy = PnPDwg2dSolidUtil.MakeSolidCopy(box, false);
            PnPDwg2dSolidUtil.SetTransformation(copy, Matrix3d.Displacement(new Vector3d(0, 5, 0)));
            // Setting the transform replaces the copy's placement rather than adding to it, so the
            // origin goes to (0, 5, 0) and not (10, 5, 0).
            Assert.True(PnPDwg2dSolidUtil.GetTransformation(copy, ref xform));
            Near(new Point3d(0, 5, 0), Point3d.Origin.TransformBy(xform));
            // The original box keeps its extents after the copy is moved.
            Near(new Point3d(12, 1, 1), box.GeometricExtents.MaxPoint);
        }

        [Fact]
        public void LoadObjectCreatesTheFirstMatchingExportedType()
        {
            // The object is built from a type in the given assembly that implements the requested
            // interface; here ModelFile is the expected type.
            Assert.IsType<ModelFile>(PnPDwg2dUtil.LoadObject(typeof(ModelFile).Assembly.Location, typeof(IComparable<ModelFile>)));
            // A bare name is looked for in the host's folder.
            Assert.Equal("Autodesk.ZenlaTro.Drawings2d.Util", PnPDwg2dUtil.LoadAssembly("Autodesk.ZenlaTro.Drawings2d.Util.dll").GetName().Name);
            // An assembly that cannot be found gives null.
            Assert.Null(PnPDwg2dUtil.LoadObject("NoSuchPlugin.dll", typeof(object)));
        }
    }
}
