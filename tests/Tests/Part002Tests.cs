/*
 * Tests the P&ID tools against a temporary project built from the Parts XML. The drawing checker
 * and line regrouping are run through RunnerSession.RunHere, given the typed input, the project
 * folder and the drawings to open. Other tests cover the valve picker dialog, the substitution
 * palette and its XML, bitmap names, style previews and block ByBlock info. Several tests change
 * process-wide state (PlantApplication.IsBusy, an environment variable, Console.Out, open
 * documents) and restore it in finally blocks.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnIDGUIUtil;
using Autodesk.ZenlaTro.ProjectManager;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests
{
    public class Part002Tests
    {
        // ISO classes (8) that may be substituted (1); PipValve is PIP (2) only.
        private const string Parts = "<Part Name='PnId' PnidStandard='Iso' SymbolAndStyleCacheFile='cache.dwg'><Drawing Id='1' Guid='g' Path='pid.dwg'/>"
            + "<Table Name='Valves'><Column Name='Tag'/></Table><Table Name='HandValves' Base='Valves'/><Table Name='GateValve' Base='HandValves' BitwiseFlagValue='9' GraphicalStyleName='Gate' DisplayName='Gate valve'/>"
            + "<Table Name='BallValve' Base='HandValves' BitwiseFlagValue='9' GraphicalStyleName='Ball'/><Table Name='PipValve' Base='HandValves' BitwiseFlagValue='2'/>"
            + "<Table Name='Actuators'/><Table Name='Pneumatic' Base='Actuators' BitwiseFlagValue='9'/><Row Id='5' Class='GateValve'><Value Name='Tag'>V-101</Value></Row></Part>";

        /// <summary>Row 5's valve annotated with an outdated tag and a size it lacks, and two line segments end to end.</summary>
        private static string SavePnIdDrawing(TempProject project)
        {
            string path = project.In("PnId", "pid.dwg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Database db = new Database())
            {
                // CacheId links the asset to the project row with that id, which is row 5, the
                // GateValve tagged V-101.
                ObjectId valve = Dwg.Add(db, new PnIdAsset { CacheId = 5 });
                Dwg.Add(db, new PnIdAnnotation { AnnotatedId = valve, PropertyName = "Size", TextString = "2" });
                Dwg.Add(db, new PnIdAnnotation { AnnotatedId = valve, PropertyName = "Tag", TextString = "V-100" });
                for (int i = 0; i < 2; i++)
                {
                    // The segments get cache ids 7 and 8 and run from x 0 to 1 and from 1 to 2.
                    // They meet at x = 1, which the regroup test expects to form one line group.
                    PnIdLineSegment line = new PnIdLineSegment { CacheId = 7 + i };
                    line.AddVertexAt(0, new Point3d(i, 0, 0));
                    line.AddVertexAt(1, new Point3d(i + 1, 0, 0));
                    Dwg.Add(db, line);
                }
                db.SaveAs(path, DwgVersion.Current);
            }
            return path;
        }

        private static void AssertInOrder(string output, params string[] parts)
        {
            // Each part is searched for from where the previous one was found, not after its end.
            // A part equal to the previous one therefore matches the same occurrence, and a
            // missing part fails with the whole output in the message.
            int at = 0;
            foreach (string part in parts)
                Assert.True((at = output.IndexOf(part, at)) >= 0, part + " missing in order from: " + output);
        }

        [Fact]
        public void DrawingCheckerFollowsTheTaskDialogAnswer()
        {
            using (var project = new TempProject(Parts))
            {
                // The review closed without Update leaves the annotations for the next check.
                string output = RunnerSession.RunHere("PLANTDWGCHECKER\nLater\nPLANTDWGCHECKER\nUpdate\n\nPLANTDWGCHECKER\nUpdate\nUpdate\nPLANTDWGCHECKER\n", project.Dir, SavePnIdDrawing(project));
                // The input answers four checks in turn: Later; Update followed by an empty answer
                // in the review; Update twice; and a last check that finds nothing left to fix.
                AssertInOrder(output, "[Update(review and update)/Later(review later)]", "were not updated", "\nV-100 -> V-101\nReview [Update]: ", "[Update(review and update)", "V-100 -> V-101", "annotations were updated", "No inconsistencies");
                Assert.DoesNotContain("Unknown command", output);
                // With no drawing given, the checker prints nothing, so only the loop's two
                // prompts appear: one before the command and one before end of input.
                Assert.Equal("Command: Command: ", RunnerSession.RunHere("PLANTDWGCHECKER\n", project.Dir));
            }
        }

        [Fact]
        public void AutoCheckRunsTheCheckerAsAPnIdDrawingOpens()
        {
            // The switch is set to 1 in a file named by PLANT_ENV_FILE. With the switch on,
            // opening the P&ID drawing runs the checker before any typed command, so the only
            // input needed is the Later answer.
            string env = Path.GetTempFileName();
            File.WriteAllText(env, "DWGCHECKERAUTOCHECKSWITCH=1\n");
            System.Environment.SetEnvironmentVariable("PLANT_ENV_FILE", env);
            try
            {
                using (var project = new TempProject(Parts))
                    AssertInOrder(RunnerSession.RunHere("Later\n", project.Dir, SavePnIdDrawing(project)), "[Update(review and update)/Later(review later)]", "were not updated", "Command: ");
            }
            finally
            {
                // Cleared in finally, so other tests do not run with the switch on.
                System.Environment.SetEnvironmentVariable("PLANT_ENV_FILE", null);
            }
        }

        [Fact]
        public void RegroupRunsUnlessTheHostIsBusy()
        {
            using (var project = new TempProject(Parts))
            {
                string dwg = SavePnIdDrawing(project);
                // IsBusy is process-wide, so it is reset in finally before the run that expects
                // the regroup to go ahead.
                PlantApplication.IsBusy = true;
                try
                {
                    AssertInOrder(RunnerSession.RunHere("SLREGROUP\n-SLREGROUP\n", project.Dir, dwg), "SLREGROUP cannot run while the plant application is busy", "SLREGROUP cannot run");
                }
                finally
                {
                    PlantApplication.IsBusy = false;
                }
                // The two touching segments form a single group, and the dash form of the command
                // reports the same counts.
                AssertInOrder(RunnerSession.RunHere("SLREGROUP\n-SLREGROUP\n", project.Dir, dwg), "\nSLREGROUP: 2 line segments in 1 line groups.", "\n-SLREGROUP: 2 line segments");
            }
        }

        private static (string, string, DialogResult) Pick(string body, bool ok)
        {
            // The dialog opens on the given body with the Pneumatic actuator. OK or Cancel is
            // clicked as soon as the dialog is shown, so ShowDialog returns without user input.
            using (var dlg = new ControlValveBrowserDlg(body, "Pneumatic"))
            {
                TreeView bodies = (TreeView)dlg.Controls.Find("treeViewBody", true)[0];
                Assert.Equal(new[] { "HandValves", body }, new[] { bodies.Nodes[0].Name, bodies.SelectedNode?.Name });
                Assert.Equal(new Size(75, 23), ((Button)dlg.AcceptButton).Size);
                dlg.Shown += (s, e) => ((Button)(ok ? dlg.AcceptButton : dlg.CancelButton)).PerformClick();
                DialogResult result = dlg.ShowDialog();
                // The selection is read after ShowDialog returns and before the using block
                // disposes the dialog.
                return (dlg.SelectedBody, dlg.SelectedActuator, result);
            }
        }

        [Fact]
        public void ValvePickerReturnsThePickOnOkOnly()
        {
            using (new TempProject(Parts))
            {
                Assert.Equal(("GateValve", "Pneumatic", DialogResult.OK), Pick("GateValve", true));
                // Cancel gives empty strings even though BallValve was selected when the dialog
                // opened.
                Assert.Equal(("", "", DialogResult.Cancel), Pick("BallValve", false));
            }
        }

        [Fact]
        public void SubstitutionPaletteIsBuiltReadAndEdited()
        {
            using (var project = new TempProject(Parts))
            {
                // An empty cache drawing must exist for the palette to be built, as the
                // missing-cache test shows.
                new Database().SaveAs(project.In("cache.dwg"), DwgVersion.Current);
                Assert.True(Util.GetSubstitutionPaletteInfo("BallValve", out SubPaletteItem[] items, true));
                // GateValve is listed under its DisplayName, BallValve falls back to its class
                // name, and PipValve is left out.
                Assert.Equal(new[] { "Gate valve", "BallValve" }, items.Select(i => i.DisplayName));
                // Each image is a 32 × 32 bitmap at 4 bytes per pixel after a 54-byte header: 54 +
                // 4096 = 4150 bytes.
                Assert.Equal(54 + 32 * 32 * 4, items[1].ImageData.Length);
                Assert.Equal(new[] { true, false }, new[] { Util.IsSubstitutionAllowed("GateValve"), Util.IsSubstitutionAllowed("PipValve") });
                // Writes the XML, then renames one class and removes another in it. The XML
                // checked next reflects both edits and keeps the graphical style Ball under the
                // new name GlobeValve.
                Assert.True(Util.CreateSubstitutionPaletteXML(true, true) && Util.RenameClass("BallValve", "GlobeValve") && Util.RemoveClass("GateValve"));
                string xml = File.ReadAllText(Util.GetSubstitutionXmlFileName());
                AssertInOrder(xml, "<ZenlaTro Version=\"2.0\">", "<BaseClass name=\"HandValves\">", "<Class name=\"GlobeValve\" GraphicalStyleName=\"Ball\">", "<ImageData>Qk0", "<BaseClass name=\"Actuators\">", "<Class name=\"Pneumatic\" />");
                Assert.DoesNotContain("GateValve", xml);
                Assert.Equal(new[] { "Iso", project.In("Images") }, new[] { Util.GetCurrentProjectType(), Util.GetSubstitutionImagesPath() });
            }
        }

        [Fact]
        public void PaletteBuildTellsOfAMissingCacheDrawing()
        {
            TextWriter console = System.Console.Out;
            var output = new StringWriter();
            // Output is captured to catch the message about the missing cache drawing, and
            // restored in finally.
            System.Console.SetOut(output);
            try
            {
                using (var project = new TempProject(Parts))
                    Assert.False(Util.CreateSubstitutionPaletteXML(false, true));
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Contains("cache.dwg was not found.", output.ToString());
        }

        [Fact]
        public void PaletteBuildLeavesAnOpenCacheDrawingOpen()
        {
            using (var project = new TempProject(Parts))
            {
                // A separate document is made active, so the cache drawing is open but not current
                // while the palette is built.
                Document active = Application.DocumentManager.Add("");
                Document cache = Application.DocumentManager.Open(new Database(), project.In("cache.dwg"));
                Application.DocumentManager.MdiActiveDocument = active;
                // Kept to check that a failed build gives the same working database back.
                Database working = HostApplicationServices.WorkingDatabase;
                try
                {
                    Assert.True(Util.CreateSubstitutionPaletteXML(false, true));
                    // The build uses the already open cache drawing and must not dispose its
                    // database.
                    Assert.False(cache.Database.IsDisposed);
                    // A rebuild while the catalogue is being read fails, and gives the working database back.
                    using (File.Open(Util.GetSubstitutionXmlFileName(), FileMode.Open, FileAccess.Read, FileShare.Read))
                        Assert.False(Util.CreateSubstitutionPaletteXML(false, true));
                    Assert.Same(working, HostApplicationServices.WorkingDatabase);
                }
                finally
                {
                    // Closed in finally, so a failed assertion does not leave documents open for
                    // later tests.
                    Application.DocumentManager.CloseDocument(cache);
                    Application.DocumentManager.CloseDocument(active);
                }
            }
        }

        [Fact]
        public void BitmapNamesFollowTheStandardAndClass()
        {
            // Line images depend on both class and standard, asset images depend on the class
            // alone, and a class without an image gives null.
            Assert.Equal(new[] { "IDB_BITMAP_ISA_UNDEFINEDSIGNAL32", "IDB_BITMAP_JUST_SIMPLE_LINE_32", "IDB_BITMAP_PIPELINE_PRIMARY32", "IDB_BITMAP_OFFPAGECONNECTORSTYLE32", null },
                new[] { Util.GetLineImageName("generalsignal", PnidStandard.Iso), Util.GetLineImageName("Primary", PnidStandard.Din), Util.GetLineImageName("Primary", PnidStandard.Jis), Util.GetAssetImageName("offPageConnector"), Util.GetAssetImageName("Pump") });
        }

        [Fact]
        public void StylePreviewIsTheLibrarysImageOfTheAskedSize()
        {
            byte[] image = null;
            Assert.True(Util.CreatePreviewImageForStyle("Gate", ref image, 64));
            // The preview is a bitmap: it starts with B and M and holds a 54-byte header plus 4
            // bytes for each of 64 × 64 pixels, 16438 bytes in all.
            Assert.Equal(new object[] { 'B', 'M', 54 + 64 * 64 * 4 }, new object[] { (char)image[0], (char)image[1], image.Length });
        }

        [Fact]
        public void BlockInfoTellsWhetherAllPartsAreByBlockEvenOnALockedLayer()
        {
            using (Database db = new Database())
            {
                ObjectId layer;
                ObjectId[] ids = new ObjectId[2];
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The first line of each block sits on this locked layer, to show that a
                    // locked layer does not change the result.
                    layer = ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "Locked", IsLocked = true });
                    for (int i = 0; i < 2; i++)
                    {
                        BlockTableRecord block = new BlockTableRecord { Name = "B" + i };
                        ids[i] = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
                        block.AppendEntity(new Line(Point3d.Origin, new Point3d(1, 0, 0)) { ColorIndex = 0, Transparency = new Transparency(TransparencyMethod.ByBlock), LayerId = layer });
                        // Colour index 0 is ByBlock. In B0 both lines use it, while in B1 the
                        // second line has index 1, so only B0 is all ByBlock.
                        block.AppendEntity(new Line(Point3d.Origin, new Point3d(0, 1, 0)) { ColorIndex = i, Transparency = new Transparency(TransparencyMethod.ByBlock) });
                    }
                    tr.Commit();
                }
                Assert.Equal(new object[] { "B0", true, "B1", false }, ids.Select(Util.GetBlockInfo).SelectMany(b => new object[] { b.BlockName, b.IsAllByBlock }));
                // The null id, and an id that is a layer rather than a block record, both give
                // null.
                Assert.Equal(new object[] { null, null }, new[] { Util.GetBlockInfo(ObjectId.Null), Util.GetBlockInfo(layer) });
            }
        }
    }
}
