/*
 * Unit tests for how 3D piping geometry is projected, clipped and gapped for a 2D drawing view. A
 * helper builds an updated view whose viewport carries named boxes linked to pipe 1, and another
 * helper builds a view looking along -Y from (0, 10, 0). Tests then check DwgContext and DwgHLC
 * projection, DwgSetClipper region tests and pipe-end symbols, and DwgSetContents while its
 * geometry is replaced. Positions are checked in the view's display plane through the view's
 * DCSToWCS transform. Tests that need the view definition run inside a temporary project with a
 * Piping part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.Drawings2d;
using Autodesk.ZenlaTro.PnP3dObjects;
using Xunit;
using static Tests.Dwg;

namespace Tests
{
    public class Part011Tests
    {
        private static readonly Matrix3d I = Matrix3d.Identity;
        /// <summary>
        /// The single model id that all boxes and contents here are linked to, so the clipper can
        /// pair a pipe with its gap boxes.
        /// </summary>
        private static readonly MdObjectId Pipe1 = new MdObjectId(new PpObjectId(7, 1, 0), "Piping", I, "G1");

        /// <summary>
        /// A rule set that treats only the description with info 0 as insulation, which is the
        /// first one Desc builds. It records the last requested open-pipe symbol type in Made and
        /// returns no entities, so tests can see which symbol was asked for.
        /// </summary>
        private class Rules : IDwgRuleSet
        {
            public IDwgSetClipper.OpenPipeSymbolType? Made;
            public bool IsInsulation(object info) => info.Equals(0);
            public uint InsulationBit() => 8;
            public List<Entity> CreateOpenPipeSymbol(Point3d p, Vector3d n, Vector3d v, double size, IDwgSetClipper.OpenPipeSymbolType type) { Made = type; return new List<Entity>(); }
        }

        private static Point3d P(double x, double y, double z) => new Point3d(x, y, z);
        /// <summary>
        /// Each description's m_info is its position in the argument list, so a test can tell which
        /// inputs survive by reading m_info.
        /// </summary>
        private static List<GeomCompDesc> Desc(params Entity[] entities) => entities.Select((e, i) => new GeomCompDesc { m_geomElement = e, m_info = i }).ToList();

        // A sheet's view, updated, whose viewport lists the given pipe gap and insulation boxes of pipe 1.
        private static IDwgView View(params (string name, Solid3d box)[] gaps)
        {
            IDwgView view = NewView(out IDwgSheet sheet);
            foreach ((string name, Solid3d box) in gaps)
                ExtEntry(view.ViewportId, name, Link(Add(sheet.DwgDatabase, box), Pipe1));
            IDwgView.Setup setup = new IDwgView.Setup { m_scale = 1 };
            // The view is returned already updated, so callers can read its transforms at once.
            view.BeginUpdate(sheet, ref setup, new Vector3d(), 0);
            return view;
        }

        // A view from (0, 10, 0) along -Y, up Z: world X goes to the left of the view, world Z up.
        private static IDwgViewDef ViewDef()
        {
            IDwgViewDef def = new DwgViewDef(DwgSheetDefs.CreateDatabaseSchema(DataLinksManager.GetManager("Piping")));
            Point3d eye = P(0, 10, 0);
            // The direction has length 5, so the target is eye + dir = (0, 5, 0), and the view
            // direction is reported normalised as (0, -1, 0).
            Vector3d dir = new Vector3d(0, -5, 0), up = Vector3d.ZAxis;
            def.SetOrientation(ref eye, ref dir, ref up);
            return def;
        }

        // The curve runs from (x0, y0) to (x1, y1) of the view's display plane.
        private static void InView(IDwgView view, Entity curve, double x0, double y0, double x1, double y1)
        {
            // Display points are lifted to z = 0 and mapped to world space before comparison. For
            // example, world (2, 0, 3) shows at display (-2, 3) because world X runs to the left.
            Near(P(x0, y0, 0).TransformBy(view.DCSToWCS), ((Curve)curve).StartPoint);
            Near(P(x1, y1, 0).TransformBy(view.DCSToWCS), ((Curve)curve).EndPoint);
        }

        [Fact]
        public unsafe void ContextProjectsOneEntityIntoTheView()
        {
            // The temporary Piping project is needed because ViewDef asks for the Piping data
            // links manager.
            using (new TempProject("<Part Name='Piping'/>"))
            {
                IDwgView view = View();
                DwgContext context = new DwgContext(null, null, null, ViewDef(), view);
                double width, height;
                // The boundary is read through pointers, which is why the method is unsafe, and
                // this view reports none.
                Assert.False(context.GetViewBoundary(&width, &height));
                Assert.True(context.ViewDirection == new Vector3d(0, -1, 0) && context.ViewTarget == P(0, 5, 0));

                Dwg2dEntity pipe = new Dwg2dEntity(new Line(), I);
                // The five curves have info 0 to 4. The Y-running line points straight at the eye,
                // and the third line has zero length, so neither should survive. The arc about Y
                // faces the viewer, while the arc about X is seen edge-on.
                List<GeomCompDesc> geometry = Desc(new Line(P(0, 0, 0), P(2, 0, 3)), new Line(P(1, 1, 1), P(1, 4, 1)), new Line(P(1, 1, 1), P(1, 1, 1)),
                    new Arc(P(0, 0, 0), Vector3d.YAxis, 1, 0, Math.PI), new Arc(P(0, 0, 0), Vector3d.XAxis, 1, 0, Math.PI));
                DwgHlcOutput output = context.GetHlcOutput(pipe, geometry);
                Assert.Equal(new object[] { 0, 3, 4 }, output.Select(c => c.m_info));
                // The first description's element is expected to be cleared, while the dropped
                // second one keeps its line.
                Assert.True(output.All(c => c.m_visibility == CurveVisibility.Visible) && geometry[0].m_geomElement == null && geometry[1].m_geomElement != null);
                InView(view, (Line)output[0].Curve2d, 0, 0, -2, 3);
                // The facing half circle keeps its shape and runs from display (1, 0) across to
                // (-1, 0).
                InView(view, (Arc)output[1].Curve2d, 1, 0, -1, 0);
                // Seen edge-on, the arc about X flattens to a segment along display Y, from (0, 0)
                // up to its top at (0, 1).
                InView(view, (Line)output[2].Curve2d, 0, 0, 0, 1);

                // This overload returns null while HlcResults is unset, and it gives one curve
                // once a results dictionary is assigned.
                Assert.Null(context.GetHlcOutput(pipe, Desc(new Line(P(0, 0, 0), P(2, 0, 3))), new List<Entity>(), false));
                context.HlcResults = new Dictionary<Dwg2dEntity, DwgHlcOutput>();
                Assert.Single(context.GetHlcOutput(pipe, Desc(new Line(P(0, 0, 0), P(2, 0, 3))), new List<Entity>(), false));
                // After the index is destroyed, DoneIndex is expected to report true.
                context.DestroyIndex();
                Assert.True(context.DoneIndex());
            }
        }

        [Fact]
        public void HiddenLineProjectionFilesCurvesPerEntityAndSubEntity()
        {
            using (new TempProject("<Part Name='Piping'/>"))
            {
                IDwgView view = View();
                IDwgViewDef def = ViewDef();
                Point3d eye = def.EyePoint;
                Vector3d dir = def.ViewDirection;
                Matrix3d hlr = def.HlrTrans, dcs2wcs = view.DCSToWCS, wcs2dcs = view.WCSToDCS;
                using (DwgHLC hlc = new DwgHLC(ref eye, ref dir, ref hlr, ref dcs2wcs, ref wcs2dcs, null))
                {
                    hlc.SetAllVisible(true);
                    Dwg2dEntity pipe = new Dwg2dEntity(new Line(), I);
                    Line kept = new Line(P(0, 0, 0), P(2, 0, 3));
                    // The pipe's slanted line and Y-running line are projected together with one
                    // extra line. The result holds two keys: the pipe and a second one that the
                    // test only counts.
                    Dictionary<Dwg2dEntity, DwgHlcOutput> results = hlc.ProjectHL(pipe, Desc(kept, new Line(P(1, 1, 1), P(1, 4, 1))), new List<Entity> { new Line(P(5, 0, 0), P(6, 0, 0)) });
                    Assert.Equal(2, results.Count);
                    // Only the slanted line survives for the pipe, and it keeps its source entity
                    // and info 0.
                    DwgHlcCurve curve = Assert.Single(results[pipe]);
                    InView(view, (Line)curve.Curve2d, 0, 0, -2, 3);
                    Assert.Same(kept, curve.m_SourceEntity);
                    Assert.Equal(0, curve.m_info);
                    // The same curve is also filed under its source entity in SubEntityOutput.
                    Assert.Single(hlc.SubEntityOutput[kept]);
                }
            }
        }

        [Fact]
        public void ClipRegionOverlapsAndCopies()
        {
            // The helper builds a square in XY from min to max in both axes, thin in Z.
            Extents3d Ext(double min, double max) => new Extents3d(P(min, min, -0.1), P(max, max, 0.1));
            // The 2-cube turned 45 degrees about Z covers |x| + |y| <= sqrt 2, about 1.414, in
            // plan.
            DwgSetClipper oblique = new DwgSetClipper(Box(2, 2, 2, Matrix3d.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin)), 0);
            // The inside flag is passed by reference across all three calls, so each call must set
            // it itself.
            bool inside = false;
            // The square from -0.1 to 0.1 lies fully within the region, so it counts as inside
            // rather than overlapping.
            Assert.False(oblique.ExtentsOverlap(Ext(-0.1, 0.1), ref inside));
            Assert.True(inside);
            // The corner (0.5, 0.5) has a sum of 1, which is inside, while (1.5, 1.5) has a sum of
            // 3, which is outside, so the square straddles the boundary.
            Assert.True(oblique.ExtentsOverlap(Ext(0.5, 1.5), ref inside));
            // Even the nearest corner (1.2, 1.2) has a sum of 2.4, which is past 1.414. The flag
            // left true by the first call must therefore come back false.
            Assert.False(oblique.ExtentsOverlap(Ext(1.2, 1.4), ref inside) || inside);

            using (new TempProject("<Part Name='Piping'/>"))
            {
                IDwgViewDef def = ViewDef();
                def.OCCenterPoint = P(10, 0, 0);
                def.OCLength = 3;
                def.OCWidth = 4;
                def.OCHeight = 12;
                DwgSetClipper clipper = new DwgSetClipper(def, 1.3);
                // The lambda returns the span of the copy's extents along X, Y and Z.
                Func<bool, Vector3d> size = inflated => { Extents3d e = clipper.CreateSolidCopy(inflated).GeometricExtents; return e.MaxPoint - e.MinPoint; };
                // A first copy is made and thrown away, so the check below shows that a second
                // copy is still the plain size.
                size(false);
                Assert.True((size(false) - new Vector3d(3, 4, 12)).Length < 1e-9);
                // The inflated copy comes out 1.2 times each dimension: 3 becomes 3.6, 4 becomes
                // 4.8 and 12 becomes 14.4.
                Assert.True((size(true) - new Vector3d(3.6, 4.8, 14.4)).Length < 1e-9);
            }
        }

        [Fact]
        public void PipeGapsAreCutOutOfPipeGeometryAndPipeEndsGetSymbols()
        {
            // One unit cube is moved to y = 10, well off the X axis, and the other sits at the
            // origin, spanning -0.5 to 0.5.
            IDwgView view = View(("DwgViewPipeGap0", Box(1, 1, 1, Matrix3d.Displacement(new Vector3d(0, 10, 0)))), ("DwgViewPipeInsulation0", Box(1, 1, 1)));
            DwgSetClipper clipper = new DwgSetClipper(Box(100, 100, 100), 0) { View = view };
            // Only the box at the origin meets the line from -5 to 5, and the returned piece ends
            // on its -X face at x = -0.5.
            Line cut = (Line)clipper.ApplyPipeGaps(Pipe1, new Line(P(-5, 0, 0), P(5, 0, 0)));
            Near(P(-0.5, 0, 0), cut.EndPoint);

            Dwg2dEntity pipe = new Dwg2dEntity(new Pipe(), I), other = new Dwg2dEntity(new Line(), I);
            DwgSetContents contents = new DwgSetContents();
            // The pipe carries the long X line (info 0) and a short Y line (info 1) that lies
            // inside the origin box.
            contents.Add(pipe, Pipe1, Desc(new Line(P(-5, 0, 0), P(5, 0, 0)), new Line(P(0, -0.2, 0), P(0, 0.2, 0))));
            contents.Add(other, Pipe1, Desc(new Line(P(-5, 0, 0), P(5, 0, 0))));
            Rules rules = new Rules();
            clipper.ApplyPipeGaps(contents, rules);
            // The pipe comes back with two descriptions, both tagged 104, while the plain line
            // entity still has a single description.
            Assert.Equal(new object[] { 104u, 104u }, contents.GetEntityGeometryToDraw(pipe).Select(d => d.m_info));
            Assert.Single(contents.GetEntityGeometryToDraw(other));

            // A pipe end on the +X face of a cube, running along dir, seen along viewdir.
            bool open = false;
            Func<Vector3d, Vector3d, bool, bool, bool, bool> symbol = (dir, viewdir, isPipe, openOn, breakOn) =>
            {
                Vector3d normal = new Vector3d();
                return null != clipper.CreatePipeSymbolAtPoint(P(1, 0, 0), dir, 1, rules, viewdir, Box(2, 2, 2), isPipe, openOn, breakOn, ref normal, ref open);
            };
            // A pipe running along Y lies in the +X face rather than leaving through it, so no
            // symbol is made.
            Assert.False(symbol(Vector3d.YAxis, Vector3d.XAxis, true, true, true));
            // Looking straight down the pipe gives a section symbol and sets open.
            Assert.True(symbol(Vector3d.XAxis, Vector3d.XAxis, true, true, false) && open && rules.Made == IDwgSetClipper.OpenPipeSymbolType.kSection);
            // With isPipe false, no symbol is made and open is cleared.
            Assert.False(symbol(Vector3d.XAxis, Vector3d.ZAxis, false, true, true) || open);
            // With the open-end option off and the pipe seen from the side, a line symbol is
            // requested instead.
            Assert.True(symbol(Vector3d.XAxis, Vector3d.ZAxis, true, false, true) && rules.Made == IDwgSetClipper.OpenPipeSymbolType.kLine);
        }

        [Fact]
        public void SetContentsEnumerateWhileGeometryIsReplaced()
        {
            // The entities wrap no entity, because only the contents bookkeeping is under test.
            Dwg2dEntity a = new Dwg2dEntity(null, I), b = new Dwg2dEntity(null, I);
            DwgSetContents contents = new DwgSetContents();
            contents.Add(a, Pipe1, Desc(new Line(P(0, 0, 0), P(1, 0, 0))));
            contents.Add(b, Pipe1, Desc(new Line(P(0, 0, 0), P(1, 0, 0)), new Line(P(0, 0, 0), P(0, 1, 0))));
            List<Dwg2dEntity> seen = new List<Dwg2dEntity>();
            foreach (Dwg2dEntity entity in contents)
            {
                seen.Add(entity);
                // Geometry is removed and replaced inside both loops, so enumeration must tolerate
                // changes made during iteration.
                foreach (GeomCompDesc desc in contents.GetEntityGeometryToClip(entity))
                {
                    contents.RemoveEntityGeometry(entity, desc.m_geomElement);
                    contents.SetEntityGeometry(entity, Desc(new Line(P(0, 0, 0), P(0, 0, 1))));
                }
            }
            Assert.Equal(new[] { a, b }, seen);
            // Each of b's two original lines was replaced in turn, so b ends with two lines that
            // reach (0, 0, 1).
            Assert.Equal(2, contents.GetEntityGeometryToDraw(b).Count(d => ((Line)d.m_geomElement).EndPoint == P(0, 0, 1)));
            IEnumerator enumerator = contents.GetEnumerator();
            // The non-generic enumerator also yields exactly two entities, with b second.
            Assert.True(enumerator.MoveNext() && enumerator.MoveNext() && b == enumerator.Current && !enumerator.MoveNext());
        }
    }
}
