/*
 * Exercises assorted piping-layer components: an error dialog, a block catalogue with XML
 * persistence, pipe slope, support typing and sizing, placeholder parts, validation rules,
 * spec-check state and line-group tag checks. Tests that need a project call OpenProject, which
 * writes a temporary project with a metric Piping part. Dispose closes whatever project is open
 * after each test, so projects never leak between tests. The shared ACP adapter is created once
 * and registered with the content manager, and tests register scripts and images on it before
 * running the code under test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PipingValidation;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnP3dPipeSlopeMgd;
using Autodesk.ZenlaTro.PnP3dPipeSupport;
using Autodesk.ZenlaTro.PnP3dPipeSupportsUtil;
using Autodesk.ZenlaTro.PnP3dPlaceholderUtil;
using Autodesk.ZenlaTro.PnP3dSpecUI;
using Autodesk.ZenlaTro.PnP3dTagUtil;
using Autodesk.ZenlaTro.ProjectManager;
using Xunit;
using Util = Autodesk.ZenlaTro.PnP3dSpecUI.PnP3dSpecCheckUpdateUtilMgd;

namespace Tests
{
    public class Part007OtherTests : IDisposable
    {
        /// <summary>
        /// Static so every test reaches the same adapter instance through the content manager;
        /// scripts and images registered by one test remain visible to later ones.
        /// </summary>
        private static readonly PnP3dACPAdapter Adapter = NewAdapter();

        private static PnP3dACPAdapter NewAdapter()
        {
            var adapter = new PnP3dACPAdapter();
            // Registering the adapter with the content manager is what lets lookups such as
            // PlaceholderType.GetACPAdapter return this same instance.
            new PnP3dContentManager().Add(adapter);
            return adapter;
        }

        /// <summary>Opens a project whose metric Piping part holds the given drawings, tables and rows.</summary>
        private static string OpenProject(string piping)
        {
            // The caller's XML is spliced inside the Piping part element as-is, so it must already
            // be well-formed drawing, table or row markup.
            string folder = new TempProject("<Part Name='Piping' ProjectUnitsType='Metric'>" + piping + "</Part>").Dir;
            // Drawings listed in the project are saved under this Piping subfolder by the tests
            // that need them, so the folder must exist first.
            Directory.CreateDirectory(Path.Combine(folder, "Piping"));
            return folder;
        }

        /// <summary>
        /// xUnit builds a new instance per test and disposes it afterwards, so this closes the
        /// project each test opened.
        /// </summary>
        public void Dispose() => PlantApplication.CloseProject();

        /// <summary>
        /// Produces e.g. Row(1, "Pipe", ...) as &lt;Row Id='1' Class='Pipe'&gt;...&lt;/Row&gt;;
        /// attribute values are not escaped.
        /// </summary>
        private static string Row(int id, string cls, string values) => "<Row Id='" + id + "' Class='" + cls + "'>" + values + "</Row>";

        private static string Value(string name, object value) => "<Value Name='" + name + "'>" + value + "</Value>";

        [Fact]
        public void ErrorDialogShowsOneRowPerErrorAndCloses()
        {
            using (var dlg = new AcPp3dErrorDlg())
            using (var icon = new Bitmap(16, 16))
            {
                dlg.SetWindowTitle("Check");
                dlg.SetText("Two errors:");
                dlg.SetIcon(icon);
                dlg.SetGridColumnName("Message");
                dlg.SetButtonText("Done");
                dlg.AddErrorMessage("first");
                dlg.AddErrorMessage("second");
                string seen = null;
                // The checks run inside Shown because the controls are only inspected once the
                // modal loop is running; clicking close ends ShowDialog so the test does not
                // block.
                dlg.Shown += (s, e) =>
                {
                    Control panel = dlg.Controls["panel1"];
                    var grid = (DataGridView)panel.Controls["GridView"];
                    var close = (Button)panel.Controls["BtnClose"];
                    // The seven values are joined with '|' so one assertion covers title, label,
                    // icon identity, column header, button text, row count and second row text.
                    seen = string.Join("|", dlg.Text, panel.Controls["LabelText"].Text, ((PictureBox)panel.Controls["IconPicBox"]).Image == icon,
                        grid.Columns[0].HeaderText, close.Text, grid.Rows.Count, grid.Rows[1].Cells[0].Value);
                    close.PerformClick();
                };
                // Clicking the close button makes ShowDialog return Cancel.
                Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
                Assert.Equal("Check|Two errors:|True|Message|Done|2|second", seen);
            }
        }

        [Fact]
        public void BlockCatalogueAddsUpdatesAndRoundTripsThroughXml()
        {
            var blocks = new BlockInfoCollection();
            Func<string, int, string, bool> add = (name, ports, image) => blocks.AddBlockInfo(new BlockInfo { name = name, portCnt = ports, imageName = image });
            // The third add reuses the name V1 with a different port count and still returns true,
            // replacing the existing entry instead of appending one.
            Assert.True(add("V1", 2, "a.png") && add("V2", 1, "b.png") && add("V1", 3, "a.png"));
            // Repeating an add identical to the stored entry returns false.
            Assert.False(add("V1", 3, "a.png"));
            // The lookup key "v1" finds the entry added as "V1", so name lookup ignores case;
            // portCnt 3 confirms the update took effect.
            Assert.Equal(3, blocks["v1"].portCnt);
            // Only two distinct names exist (indexes 0 and 1), so index 2 yields null instead of
            // throwing.
            Assert.Null(blocks[2]);

            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.True(blocks.ToXml(path));
            // Writing into a directory that does not exist reports false rather than throwing.
            Assert.False(blocks.ToXml(Path.Combine(path + ".missing", "blocks.xml")));
            BlockInfoCollection loaded = BlockInfoCollection.FromXml(path);
            File.Delete(path);
            Assert.Equal(2, loaded.Count);
            Assert.Equal("V2 1 b.png", loaded[1].name + " " + loaded[1].portCnt + " " + loaded[1].imageName);
            // The file was deleted just above, so loading from a missing path gives null.
            Assert.Null(BlockInfoCollection.FromXml(path));
        }

        [Fact]
        public void SlopeMovesTheRunAndFailsOnAVerticalAngle()
        {
            var run = new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) };
            // The native helper is built over the run array and wrapped with autoDelete true, so
            // disposing the wrapper frees it.
            using (var helper = (PnP3dPipeSlopeHelperMgd)Autodesk.AutoCAD.Runtime.RXObject.Create(AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper.Create(run), true))
            {
                // The helper modifies the run points in place. Slope tan = 0.01 measured from the
                // end with end elevation 5.0: the middle point lies 10 units back along the run,
                // giving 5.0 - 0.1 = 4.9; the start lies 20 units back, giving 4.8.
                Assert.True(helper.doSlope(Math.Atan(0.01), PnP3dPipeSlopeHelperMgd.SlopeMode.kFromEnd, 5.0));
                // Rounding to 9 places absorbs floating-point noise from the tangent arithmetic.
                Assert.Equal(new[] { 4.8, 4.9, 5.0 }, Array.ConvertAll(run, p => Math.Round(p.Z, 9)));
                // A 90 degree angle has no finite slope, and doSlope reports that as false.
                Assert.False(helper.doSlope(Math.PI / 2, PnP3dPipeSlopeHelperMgd.SlopeMode.kFromStart, 5.0));
            }
        }

        [Fact]
        public void SupportTypeTablesAreBuiltOncePerKind()
        {
            DataSet elbow = PipeSupportType.GetDataSet(true);
            // The same DataSet instance comes back on a second call for the same kind, so the
            // table is cached, not rebuilt.
            Assert.Same(elbow, PipeSupportType.GetDataSet(true));
            Assert.Equal("DummyLeg", elbow.Tables[0].Rows[0]["Name"]);
            Assert.Equal("Support", PipeSupportType.GetDataSet(false).Tables[0].Rows[0]["Name"]);
        }

        [Fact]
        public void RuleFlagsAreKeptPerProjectAndErrorDetailsComeFromTheResources()
        {
            OpenProject("");
            // The flag is stored in the current project; a fresh rule instance reads back the
            // stored value.
            new DisconnectedRule().SetEnabledToCurrentProject(false);
            Assert.False(new DisconnectedRule().GetEnabledFromCurrentProject());
            // A different rule is unaffected and keeps its default of enabled.
            Assert.True(new PlaceholderRule().GetEnabledFromCurrentProject());
            OpenProject("");
            // Opening another project starts from defaults again, so the disabled flag did not
            // carry over.
            Assert.True(new DisconnectedRule().GetEnabledFromCurrentProject());
            Assert.Equal("Piping.PropertyMismatchRule.Guid", new PropertyMismatchRule().Guid);
            // The first detail of a placeholder error supplies field, message and helper text.
            var detail = new PlaceholderError().Details.First.Value;
            Assert.Equal("Problem|The part is a placeholder.|Substitute a part from the spec for the placeholder.", detail.Field + "|" + detail.Value + "|" + detail.HelperString);
        }

        private static SupportInfo SizedSupport()
        {
            OpenProject("");
            var nd = new NominalDiameter("mm", 100);
            // Registers an outside diameter of 114.3 for ND 100 mm in metric units, which
            // SupportInfo resolves via the open project's units.
            PnP3dACPAdapter.AddPipeOD(nd, Units.Metric, 114.3);
            var script = new PnP3dACPScript("PSUP") { ConnPortNum = 2 };
            // H defaults to 100 in general, but to 150 when the pipe OD is 114.3; W only has the
            // plain default 50.
            script.Params.Add(new PnP3dACPParam("H", "LENGTH", "100") { DefaultsByOD = { { 114.3, "150" } } });
            script.Params.Add(new PnP3dACPParam("W", "LENGTH", "50"));
            // Registered as "PSUP" while the support asks for "psup", so the script lookup
            // tolerates the case difference.
            Adapter.Scripts["PSUP"] = script;
            var info = new SupportInfo { ScriptName = "psup", Type = SupportType.eDummyLeg };
            info.InitParameterList(nd);
            return info;
        }

        [Fact]
        public void SupportSizingTakesTheProjectUnitsPipeODAndScriptDefaults()
        {
            SupportInfo info = SizedSupport();
            // OD 114.3 comes from the registered pipe OD, PortCount 2 from ConnPortNum, and H=150
            // from the OD-specific default rather than the plain 100.
            Assert.Equal("114.3 2 H=150,W=50", info.OuterDiameter + " " + info.PortCount + " " + info.Parameters);
            info.Type = SupportType.eCustom;
            // Re-initialising a custom support uses its own rules: one port and no parameter
            // string, whatever the script says.
            info.InitParameterList(info.ND);
            Assert.Equal(1, info.PortCount);
            Assert.Null(info.Parameters);
        }

        [Fact]
        public void SupportTypesOfCatalogPartsAndSupportEntityFromADescription()
        {
            var part = new PartSizeProperties { Name = "CSGD010", Domain = "p3d" };
            // With no support-type property, the CSGD010 name in the p3d domain maps to a dummy
            // leg.
            Assert.Equal(SupportType.eDummyLeg, SupportHelper.GetSupportType(part));
            part.SetPropValue(Constants.SupportType, "trapezebar");
            // A lowercase "trapezebar" property still resolves, so property values are matched
            // without regard to case.
            Assert.Equal(SupportType.eTrapezeBar, SupportHelper.GetSupportType(part));
            part.SetPropValue(Constants.SupportType, "Hanger");
            // A value that selects no type falls back to the name-based result, dummy leg again.
            Assert.Equal(SupportType.eDummyLeg, SupportHelper.GetSupportType(part));
            // Name and domain also match case-insensitively here: csgb011 in P3D maps to a
            // vertical support.
            Assert.Equal(SupportType.eVerticalSupport, SupportHelper.GetSupportType(new PartSizeProperties { Name = "csgb011", Domain = "P3D" }));
            // Without a domain the name is not recognised and the generic eSupport is returned.
            Assert.Equal(SupportType.eSupport, SupportHelper.GetSupportType(new PartSizeProperties { Name = "CSGD010" }));

            SupportInfo info = SizedSupport();
            var db = new Database(true, false);
            // The out parameter returns the part properties built for the new entity, overwriting
            // the variable used above.
            Support support = SupportHelper.CreateSupportEntity(info, db, out part);
            Assert.True(support.Database == db && support.PartSizeProperties == part);
            Assert.Equal(SupportType.eDummyLeg, SupportHelper.GetSupportType(part));
            // The part takes the support's script name as given ("psup") and stores the sized
            // parameter string as its geometry definition.
            Assert.Equal("psup H=150,W=50", part.Name + " " + part.PropValue("ContentGeometryParamDefinition"));
            info.Type = SupportType.eCustom;
            // A custom support yields no entity, and the out part is set to null as well.
            Assert.Null(SupportHelper.CreateSupportEntity(info, db, out part));
            Assert.Null(part);
        }

        [Fact]
        public void PlaceholderDescribesItsPartFromTheSpecAndScript()
        {
            OpenProject("<Table Name='Pipe'><Column Name='Material' DisplayName='Pipe material' /></Table>");
            // The definition carries D, L, OF and W; the parameter checks below show only W and D
            // taken over.
            var part = new Part("Pipe") { Geometry = new PartGeometry { Name = "CPIPE", Domain = "P3D", Definition = "D=114.3,L=6000,OF=2,W=3" } };
            part["Material"] = "CS";
            part.Ports.Add(new Port { EndCondition = "BV" });
            part.Ports[0]["MatchingPipeOd"] = 114.3;
            var script = new PnP3dACPScript("CPIPE");
            script.Params.Add(new PnP3dACPParam("W", "LENGTH0", "2") { LongTip = "Wall" });
            script.Params.Add(new PnP3dACPParam("D", "LENGTH", "100"));
            script.Params.Add(new PnP3dACPParam("L", "LENGTH", "1"));
            Adapter.Scripts["CPIPE"] = script;
            // Image keys are set on the shared adapter; the Same assertions prove the placeholder
            // hands back these exact bitmaps.
            Adapter.Images["CPP"] = new Bitmap(4, 4);
            Adapter.SizingImages["Pipe"] = new Bitmap(2, 2);

            var placeholder = new PlaceholderType { CurrentPart = part };
            Assert.Same(Adapter.Images["CPP"], placeholder.Image);
            Assert.Same(Adapter.SizingImages["Pipe"], placeholder.SizingImage);
            var properties = placeholder.PartProperties;
            // Sixteen properties are built from the part, its port and the project table for this
            // part.
            Assert.Equal(16, properties.Count);
            // The display name comes from the project column's DisplayName attribute while a
            // project is open.
            Assert.Equal("Pipe material CS", properties["Material"].DisplayName + " " + properties["Material"].Value);
            // EndType is taken from the port's EndCondition and MatchingPipeOd from the port
            // value.
            Assert.Equal("EndType BV 114.3", properties["EndType"].DisplayName + " " + properties["EndType"].Value + " " + properties["MatchingPipeOd"].Value);
            // Parameters follow the script's order, W then D, with values from the part definition
            // (W=3, D=114.3); OF, absent from the script, and L do not appear.
            Assert.Equal("W=3,D=114.3", placeholder.Parameters.ToString());
            // The LENGTH0 type is reported as "d0", and the default and tooltip come from the
            // script parameter.
            Assert.Equal("d0 2 Wall", placeholder.Parameters["W"].Type + " " + placeholder.Parameters["W"].DefaultValue + " " + placeholder.Parameters["W"].Tooltip);
            Assert.Equal("W=3,D=114.3,__unique__=1", placeholder.ToDefinitionString());
            // Fresh placeholders for the same part also produce __unique__=1, so the suffix does
            // not count up across instances; GetStringedParameters omits it.
            Assert.Equal("W=3,D=114.3,__unique__=1 W=3,D=114.3", new PlaceholderType { CurrentPart = part }.ToDefinitionString() + " "
                + new PlaceholderType { CurrentPart = part }.GetStringedParameters());
            var clone = (PlaceholderType)placeholder.Clone();
            // Clone gives the copy its own parameter collection, so editing one does not change
            // the other.
            Assert.NotSame(placeholder.Parameters, clone.Parameters);
            Assert.Equal("W=3,D=114.3", clone.GetStringedParameters());
            PlantApplication.CloseProject();
            // With the project closed, no column metadata is available and the display name falls
            // back to the bare column name.
            var material = new PlaceholderType { CurrentPart = part }.PartProperties["Material"];
            Assert.Equal("Material CS", material.DisplayName + " " + material.Value);
        }

        [Fact]
        public void PlaceholderProjectLookups()
        {
            OpenProject("<Table Name='Pipe'><Column Name='Spec' /></Table>"
                + Row(1, "Pipe", Value("Spec", "PlaceHolder Metric")) + Row(2, "Pipe", Value("Spec", "CustomParts Metric")));
            var repository = new PartsRepository();
            // Only an imperial placeholder spec is registered; with true as first argument the
            // lookup resolves to this registration.
            SpecManager.GetSpecManager().Add("PlaceHolder Imperial", repository);
            Assert.Same(repository, PlaceholderType.GetPlaceholderRepository(true, true));
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Console output is captured to check the message, and the finally restores the
            // original writer even if the assertion fails.
            Console.SetOut(output);
            try { Assert.Null(PlaceholderType.GetCustomPartsRepository(false, true)); }
            finally { Console.SetOut(console); }
            // The custom-parts spec named in row 2 was never loaded, so the lookup returns null
            // and reports that on the console.
            Assert.Contains("\"CustomParts Metric\" is not loaded", output.ToString());
            PnP3dContentConfig.GetInstance().CPackCommon.CustomPartsSepcsFolderPath = "/content/custom";
            Assert.Equal("/content/custom", PlaceholderType.CustomPartSpecsFolderPath());
            Assert.Same(Adapter, PlaceholderType.GetACPAdapter());
            Assert.Equal(ProjectUnitsType.Metric, PlaceholderType.GetProjectUnitsType());
            // Rows are classified by their Spec value: row 1 is a placeholder, row 2 a custom
            // part.
            Assert.True(PlaceholderType.isPartPlaceholder(1) && PlaceholderType.isPartCustomPart(2));
            // Row 2 is not a placeholder, and id 99 has no row, so both checks answer false for
            // it.
            Assert.False(PlaceholderType.isPartPlaceholder(2) || PlaceholderType.isPartPlaceholder(99) || PlaceholderType.isPartCustomPart(99));
        }

        [Fact]
        public unsafe void SpecCheckStateAndGroupedResults()
        {
            string folder = OpenProject("<Drawing Id='5' Guid='g5' Path='a.dwg' />");
            var dwg = new Database(true, false);
            dwg.SaveAs(Path.Combine(folder, "Piping", "a.dwg"), DwgVersion.Current);
            // A database saved at the path the project registers for drawing 5 can accept 3D
            // parts; an unsaved new database cannot.
            Assert.True(Util.DrawingCanAccept3dParts(dwg));
            Assert.False(Util.DrawingCanAccept3dParts(new Database(true, false)));
            Module1.AcPp3dSetCurrentSpec("CS300");
            Assert.Equal("CS300", Util.CurrentSpec);
            Module1.AcPp3dSetCurrentSpec(null);
            // Setting a null spec reads back as an empty string, not null.
            Assert.Equal("", Util.CurrentSpec);
            var pending = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.PendingInput;
            pending.Enqueue("LINE");
            // Queued pending input makes AutoCAD count as busy; clearing the queue makes it idle
            // again.
            Assert.True(Util.IsAcadBusy());
            pending.Clear();
            Assert.False(Util.IsAcadBusy());
            Module1.PipeRoutingActive = true;
            Assert.True(PnP3dInsertPartsWhileRouting.IsPipeRoutingActive());
            // The routing flag is static, so it is reset to keep later tests unaffected.
            Module1.PipeRoutingActive = false;

            var results = new Dictionary<PnP3dSpecCheckKey, PnP3dSpecCheckValue>();
            var item = new PnP3dSpecCheckValueItem(ObjectId.Null, null, null);
            // Results are keyed by file, spec and long description; null and "" end up under the
            // same key, so the first two calls share one entry.
            Util.UpdateCheckResults(ref results, "F1", "CS300", null, LongDescType.FromSpec, item, true);
            Util.UpdateCheckResults(ref results, "F1", "CS300", "", LongDescType.FromPart, item, false);
            Util.UpdateCheckResults(ref results, "F2", "CS300", "", LongDescType.FromPart, item, false);
            PnP3dSpecCheckValue f1 = results[new PnP3dSpecCheckKey("F1", "CS300", "")];
            // F1 and F2 give two entries, F1 holds both items, and update stays enabled after the
            // later call passed false.
            Assert.Equal("2 2 True", results.Count + " " + f1.Items.Count + " " + f1.IsUpdatePartsEnabled);
            // The description type set by the first call for a key is kept.
            Assert.Same(LongDescType.FromSpec, f1.DescriptionType);
        }

        [Fact]
        public void TagCheckFindsTheSharedLineGroup()
        {
            var db = new Database(true, false);
            var ids = new ObjectId[4];
            string rows = "";
            for (int i = 0; i < 4; i++)
            {
                // The supports are created before the project so their handles can be written into
                // the Support rows, ids 10 to 13.
                ids[i] = SupportHelper.CreateSupportEntity(new PartSizeProperties(), db).ObjectId;
                rows += "<Row Id='" + (10 + i) + "' Class='Support' Drawing='1' Handle='" + ids[i].Handle + "' />";
            }
            string folder = OpenProject("<Drawing Id='1' Guid='g1' Path='p.dwg' /><Table Name='Support' />"
                + "<Table Name='LineGroupPart'><Column Name='LineGroup' /><Column Name='Part' /></Table>" + rows
                + Row(20, "LineGroupPart", Value("LineGroup", 7) + Value("Part", 10)) + Row(21, "LineGroupPart", Value("LineGroup", 7) + Value("Part", 11))
                + Row(22, "LineGroupPart", Value("LineGroup", 9) + Value("Part", 12)));
            // The drawing is saved at the project's path for drawing 1 so the row handles can be
            // matched to these objects.
            db.SaveAs(Path.Combine(folder, "Piping", "p.dwg"), DwgVersion.Current);
            Assert.Equal(7, PnP3dTagFormat.checkAllInSameGroup(new ObjectIdCollection(new[] { ids[0], ids[1] })));
            // Parts in different groups (7 and 9) give -1, as do a part in no group and an empty
            // selection below.
            Assert.Equal(-1, PnP3dTagFormat.checkAllInSameGroup(new ObjectIdCollection(new[] { ids[0], ids[2] })));
            Assert.Equal(-1, PnP3dTagFormat.checkAllInSameGroup(new ObjectIdCollection(new[] { ids[3] })));
            Assert.Equal(-1, PnP3dTagFormat.checkAllInSameGroup(new ObjectIdCollection()));
        }
    }
}
