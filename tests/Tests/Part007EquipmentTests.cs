/*
 * Exercises the equipment layer against a temporary metric project. Tank builds a fabricated
 * vertical tank; Project opens a project whose Equipment and Nozzle tables supply tag formats and
 * column defaults; Content registers the P3D scripts that templates and tooltips read. Tests cover
 * cloning, definition strings, XML, binary and package round trips, profile settings, unit
 * scaling, templates, tooltips, the EquipmentHelper's packages, snapshots, tags, nozzles and
 * catalog parts, and the UIWrapper bridge. The rest covers jig prompts read from the console, pipe
 * and bend wrappers over native objects, and bend size configuration. Global state such as
 * UIWrapper.m_EquipmentHelper, content pack paths, console input and the working database is
 * restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dEquipment;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.PnP3dPipeRouting;
using Xunit;

namespace Tests
{
    public class Part007EquipmentTests
    {
        private static ParameterInfo Prm(string name, string type, string value)
        {
            // Only the name, type code and value are set; every other ParameterInfo field is null.
            return new ParameterInfo(name, null, type, null, value, null, null);
        }

        /// <summary>A fabricated vertical tank: D, a shell category with H, and a nozzle N1 with LOC.</summary>
        private static EquipmentType Tank(string guid)
        {
            // LengthUnit "in" is what gives the 25.4 scale against the metric project. The asserts
            // show Type "F" and SubType "V" make the tank fabricated and vertical.
            var eq = new EquipmentType { GUID = guid, Type = "F", SubType = "V", Name = "TANK", LengthUnit = "in" };
            eq.Parameters.Add(Prm("D", "d", "100"));
            var shell = new CategoryInfo("SHELL", "Shell", null);
            shell.Parameters.Add(Prm("H", "d", "200"));
            shell.Parameters.Add(Prm("A", "a", "90"));
            eq.Categories.Add(shell);
            // The nozzle is N1 with index 1, and its LOC parameter starts at 0.
            var noz = new NozzleInfo("N1", null, null, 1);
            noz.Parameters.Add(Prm("LOC", "s", "0"));
            eq.Nozzles.Add(noz);
            return eq;
        }

        /// <summary>
        /// A metric project, open until disposed: Pump equipment tagged [Area]-[Number]/[Train],
        /// nozzles tagged [Prefix]-[NozzleNumber], one drawing and the rows given.
        /// </summary>
        private static TempProject Project(string rows = "")
        {
            // The rows argument is placed inside the Part. The UIWrapper test uses it to add an
            // Equipment row tied to an insert's handle. EquipmentSnapshotDirectory 'Snap' is the
            // snapshot folder used when none is set.
            return new TempProject("<Part Name='Piping' ProjectUnitsType='Metric' EquipmentSnapshotDirectory='Snap'>" +
                "<Drawing Id='1' Guid='d1' Path='Plant.dwg'/><Table Name='Equipment' TagFormat='[Area]-[Number]/[Train]'><Column Name='Tag'/>" +
                "<Column Name='Area' Default='P'/><Column Name='Number'/><Column Name='Service' Default='Water'/></Table>" +
                "<Table Name='Pump' Base='Equipment' DisplayName='Pumps'/><Table Name='Nozzle' TagFormat='[Prefix]-[NozzleNumber]'><Column Name='Tag'/>" +
                "<Column Name='Prefix' Default='N'/><Column Name='NozzleNumber'/><Column Name='PressureClass' Default='150'/></Table>" + rows + "</Part>");
        }

        /// <summary>
        /// Resolved on each access, so it always points at the project currently open.
        /// </summary>
        private static DataLinksManager Dlm => PlantApplication.ProjectPart("Piping").DataLinksManager;

        /// <summary>The P3D content's scripts: the SHELL shape, the PUMPC parametric pump and the RADIAL nozzle.</summary>
        private static void Content()
        {
            // An existing P3D adapter is reused, and a new one is added only if none is
            // registered.
            PnP3dContentManager mgr = PnP3dContentManager.getContentManager();
            var adapter = mgr.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
            if (adapter == null)
                mgr.Add(adapter = new PnP3dACPAdapter());
            var shell = new PnP3dACPScript("SHELL");
            shell.Params.Add(new PnP3dACPParam("H", "d", "200") { LongTip = "Shell height" });
            var pump = new PnP3dACPScript("PUMPC");
            pump.Params.Add(new PnP3dACPParam("D", "d", "10") { ShortTip = "Diameter", LongTip = "Pump diameter" });
            pump.Params.Add(new PnP3dACPParam("K", "d", "1") { ShortTip = "Key", LongTip = "Key size" });
            var radial = new PnP3dACPScript("RADIAL");
            radial.Params.Add(new PnP3dACPParam("ANG", "a", "30"));
            // Scripts are stored by name, so repeated calls replace entries instead of adding
            // duplicates.
            foreach (PnP3dACPScript script in new[] { shell, pump, radial })
                adapter.Scripts[script.Name] = script;
        }

        private static AcDbObjectId Native(ObjectId id)
        {
            // Builds the native id struct from the managed id's OldIdPtr value for the UIWrapper
            // calls that take native ids.
            return new AcDbObjectId { m_id = id.OldIdPtr.ToInt64() };
        }

        [Fact]
        public void EquipmentTypesCopyCompareAndDescribeThemselves()
        {
            EquipmentType eq = Tank("g1");
            // The category's parameter index 0 is H, so H becomes 250, and A is then set by name
            // to 45.
            eq.Categories[0].SetParameter(0, "250");
            eq.Categories[0].SetParameter("A", "45");
            // Changes to the clone stay out of the original: eq keeps H=250 and LOC=0 while copy
            // has H=300 and LOC=3.
            var copy = (EquipmentType)eq.Clone();
            copy.Categories[0].SetParameter("H", "300");
            // Setting LocationIndex shows up as the nozzle's LOC value in the definition string.
            copy.Nozzles[0].LocationIndex = 3;
            // The order is equipment parameters, then category parameters, then nozzle parameters.
            Assert.Equal("D=100,H=250,A=45,LOC=0", eq.ToDefinitionString());
            Assert.Equal("D=100,H=300,A=45,LOC=3", copy.ToDefinitionString());
            // Equality follows GUID: the same GUID with another name is equal, and the same tank
            // under GUID g2 is not.
            Assert.True(eq.Equals(new EquipmentType { GUID = "g1", Name = "other" }) && !eq.Equals(Tank("g2")));
            Assert.Equal("True False False False True False", string.Join(" ", eq.IsFabricatedEquipment(), eq.IsLibraryEquipment(),
                eq.IsParametricEquipment(), eq.IsImportedEquipment(), eq.IsVerticalEquipment(), eq.IsHorizontalEquipment()));
            eq.DisplayName = "Tank 1";
            // ToString gives DisplayName once it is set and Name otherwise, so the copy prints
            // TANK. A new nozzle's tag is empty.
            Assert.Equal("Tank 1/TANK/", eq + "/" + copy + "/" + eq.Nozzles[0].NozzleTag);
        }

        [Fact]
        public void EquipmentTypeLoadsBackFromXmlSnapshotAndPackage()
        {
            EquipmentType eq = Tank("g1");
            eq.Nozzles[0].PortProperties.Add(new PropertyInfo("Facing", null, "RF", null));
            using (var tmp = Project())
            {
                // Each of the three formats reloads GUID, name, unit, definition and the nozzle's
                // Facing "RF" from its port properties.
                eq.ToXmlFile(tmp.In("a.xml"));
                eq.ToBinaryFile(tmp.In("a.peqs"));
                eq.CreatePackage(tmp.In("a.peqx"));
                File.WriteAllText(tmp.In("b.peqx"), "no package");
                foreach (EquipmentType loaded in new[] { EquipmentType.FromXmlFile(tmp.In("a.xml")),
                    EquipmentType.FromBinaryFile(tmp.In("a.peqs")), EquipmentType.GetFromPackage(tmp.In("a.peqx")) })
                    Assert.Equal("g1 TANK in D=100,H=200,A=90,LOC=0 RF", string.Join(" ", loaded.GUID, loaded.Name, loaded.LengthUnit, loaded.ToDefinitionString(), loaded.Nozzles[0].Facing));
                // A file that is not a package gives null from both GetFromPackage and
                // FromBinaryFile; the ?? only reaches the second when the first is null.
                Assert.Null(EquipmentType.GetFromPackage(tmp.In("b.peqx")) ?? EquipmentType.FromBinaryFile(tmp.In("b.peqx")));
            }
        }

        [Fact]
        public void SettingsSaveToTheProfileAndComeBack()
        {
            EquipmentType eq = Tank(Guid.NewGuid().ToString());
            eq.PartProperties.Add(new PropertyInfo("Service", null, "Water", null));
            eq.PartProperties.Add(new PropertyInfo("Tag", null, "T-1", null));
            eq.Nozzles[0].PortProperties.Add(new PropertyInfo("Facing", null, "RF", null));
            // RetrieveSettings and SaveSettings use the static helper, which is reset to null in
            // finally.
            UIWrapper.m_EquipmentHelper = new EquipmentHelper();
            try
            {
                UIWrapper.SaveSettings(eq);
                eq.LengthUnit = "mm";
                // Every saved value, plus the length unit, is overwritten before the retrieve.
                foreach (PropertyInfo p in new PropertyInfo[] { eq.Parameters["D"], eq.Categories[0].Parameters["H"], eq.Nozzles[0].Parameters["LOC"],
                    eq.PartProperties["Service"], eq.PartProperties["Tag"], eq.Nozzles[0].PortProperties["Facing"] })
                    p.Value = "x";
                UIWrapper.RetrieveSettings(eq);
                // The unit, parameters, Service and Facing come back from the saved settings, but
                // the Tag property keeps "x".
                Assert.Equal("in D=100,H=200,A=90,LOC=0 Water RF x", string.Join(" ", eq.LengthUnit, eq.ToDefinitionString(),
                    eq.PartProperties["Service"].Value, eq.Nozzles[0].Facing, eq.EquipmentTag));
            }
            finally
            {
                UIWrapper.m_EquipmentHelper = null;
            }
        }

        [Fact]
        public void EquipmentScalesToTheProjectUnit()
        {
            using (var project = Project())
            {
                EquipmentType eq = Tank("g1");
                // The first call converts inches to millimetres: it returns 25.4, sets the unit to
                // mm and EUnit to 1, and scales D 100 to 2540 and H 200 to 5080. The angle A=90
                // and LOC stay as they were.
                Assert.Equal(25.4, eq.ScaleToProject());
                Assert.Equal("mm 1 D=2540,H=5080,A=90,LOC=0", eq.LengthUnit + " " + eq.EUnit + " " + eq.ToDefinitionString());
                // Once the tank is already in mm, a second call returns 1.0.
                Assert.Equal(1.0, eq.ScaleToProject());
            }
        }

        [Fact]
        public void TemplatesKeepTheStructureAndMergeByKind()
        {
            Content();
            using (var project = Project())
            {
                EquipmentType eq = Tank("g1");
                eq.Categories[0].SetParameter("H", "300");
                eq.Categories.Add(new CategoryInfo("NOSHAPE", "No shape", null));
                // The template keeps the definition values and both categories but blanks the
                // category DisplayName.
                EquipmentType tmplt = eq.MakeTemplate();
                Assert.Equal("D=100,H=300,A=90,LOC=0 2 ", tmplt.ToDefinitionString() + " " + tmplt.Categories.Count + " " + tmplt.Categories[0].DisplayName);

                var fab = new EquipmentType { Type = "F", LengthUnit = "mm" };
                // After merging into an mm fabricated type, the unit becomes "in". Only SHELL
                // stays, which is the category with a registered script. The nozzle gains LIN and
                // LX1 to LZ2 at 0, and Prefix N and PressureClass 150 come from the Nozzle table
                // defaults.
                fab.MergeTemplate(tmplt, Dlm, true);
                Assert.Equal("in SHELL D=100,H=300,A=90,LOC=0,LIN=0,LX1=0,LY1=0,LZ1=0,LX2=0,LY2=0,LZ2=0 N 150", string.Join(" ", fab.LengthUnit,
                    fab.Categories.Count == 1 ? fab.Categories[0].Name : "", fab.ToDefinitionString(), fab.Nozzles[0].PortProperties["Prefix"].Value, fab.Nozzles[0].PressureClass));

                EquipmentType lib = Tank("g2");
                lib.Type = "L";
                lib.Categories[0].SetParameter("H", "1");
                lib.Nozzles[0].Name = "N9";
                lib.Nozzles[0].Parameters["LOC"].Value = "5";
                // A library type keeps its own category count and nozzle LOC of 5 but takes H=300
                // from the template.
                lib.MergeTemplate(tmplt, Dlm, true);
                Assert.Equal("1 D=100,H=300,A=90,LOC=5", lib.Categories.Count + " " + lib.ToDefinitionString());
            }
        }

        [Fact]
        public void TooltipsComeFromTheScriptMetadata()
        {
            Content();
            // Type "C" with the name PUMPC matches the registered parametric script.
            var eq = new EquipmentType { Type = "C", Name = "PUMPC" };
            eq.Parameters.Add(Prm("D", "d", "10"));
            eq.Parameters.Add(Prm("K", "d", "1"));
            eq.Parameters["K"].Hide();
            // D takes its display name from the script's ShortTip and its tooltip from the
            // LongTip. The hidden K shows ".hidden" yet still gets its LongTip. The category's H
            // gets the SHELL script's LongTip.
            eq.InitTooltips();
            var shell = new CategoryInfo("SHELL", "Shell", null);
            shell.Parameters.Add(Prm("H", "d", "200"));
            shell.InitTooltips();
            Assert.Equal("Diameter|Pump diameter|.hidden|Key size|Shell height", string.Join("|", eq.Parameters["D"].DisplayName, eq.Parameters["D"].Tooltip,
                eq.Parameters["K"].DisplayName, eq.Parameters["K"].Tooltip, shell.Parameters["H"].Tooltip));
        }

        [Fact]
        public void HelperLoadsThePackageLibraryAndSnapshotTemplates()
        {
            ContentPack pack = PnP3dContentConfig.GetInstance().CPackCommon;
            // The shared content pack's paths are saved here, pointed at the project, and restored
            // in finally.
            string path = pack.Path, folder = pack.EquipmentFolderPath;
            using (var project = Project())
            {
                pack.Path = project.Dir;
                pack.EquipmentFolderPath = Directory.CreateDirectory(project.In("Packages")).FullName;
                Directory.CreateDirectory(project.In("Snap"));
                try
                {
                    Tank("g1").CreatePackage(project.In("Packages", "a.peqx"));
                    EquipmentType agitator = Tank("g2");
                    agitator.Name = "AGITATOR";
                    agitator.CreatePackage(project.In("Packages", "b.peqx"));
                    // The unreadable c.peqx is left out of the package list, which reads AGITATOR
                    // then TANK.
                    File.WriteAllText(project.In("Packages", "c.peqx"), "no package");
                    Tank("g3").ToBinaryFile(project.In("Snap", "Pump.peqs"));
                    // The empty Pump.dwg beside the snapshot is the drawing path LoadTemplate
                    // returns.
                    File.WriteAllText(project.In("Snap", "Pump.dwg"), "");

                    var helper = new EquipmentHelper();
                    Assert.Equal("AGITATOR TANK", string.Join(" ", helper.EquipmentPackages.ConvertAll(e => e.Name)));
                    Assert.Equal(project.In("Snap", "Pump.peqs"), helper.GetEquipmentTemplates(project.In("Snap"))[0]);
                    string dwg;
                    double scale;
                    // The loaded template carries scale 25.4, and its DisplayName "Pump" matches
                    // the snapshot file's base name.
                    EquipmentType loaded = helper.LoadTemplate(project.In("Snap", "Pump.peqs"), out dwg, out scale);
                    Assert.Equal("g3 Pump 25.4 " + project.In("Snap", "Pump.dwg"), string.Join(" ", loaded.GUID, loaded.DisplayName, scale, dwg));
                }
                finally
                {
                    pack.Path = path;
                    pack.EquipmentFolderPath = folder;
                }
            }
        }

        [Fact]
        public void ProjectEquipmentAndNozzlesGetTheirTags()
        {
            using (var project = Project())
            {
                var helper = new EquipmentHelper();
                EquipmentType eq = Tank("g1");
                eq.PartType = "Pump";
                // Returns a new project equipment while eq keeps D=100. The tag "P-?/?" comes from
                // the format with Area's default P and unknown Number and Train shown as "?".
                // Service takes its default Water, D is scaled to 2540, Train is hidden, and the
                // nozzle tag reads N-?.
                EquipmentType peq = helper.MakeEquipmentForProject(eq);
                Assert.Equal("P-?/? Water 2540 100 True N-?", string.Join(" ", peq.EquipmentTag, peq.PartProperties["Service"].Value, peq.Parameters["D"].Value,
                    eq.Parameters["D"].Value, peq.PartProperties["Train"].IsHidden(), peq.Nozzles[0].NozzleTag));
                // Setting Number fills one placeholder, giving P-101/? while Train is still
                // unknown.
                helper.InitTagRelatedProperties(peq, new Dictionary<string, string> { { "Number", "101" } });
                Assert.Equal("P-101/?", peq.EquipmentTag);

                NozzleInfo noz = peq.Nozzles[0];
                noz.PortProperties["NozzleNumber"].Value = "3";
                // With NozzleNumber 3 the nozzle format gives N-3.
                Assert.Equal("N-3", noz.MakeNozzleTag(Dlm, PpObjectId.Null, false));
                noz.NozzleTag = "N-3";
                // The reset clears the tag and the number and puts Prefix back to the table
                // default N.
                noz.ResetTagRelatedProperties(Dlm);
                Assert.Equal("||N", noz.NozzleTag + "|" + noz.PortProperties["NozzleNumber"].Value + "|" + noz.PortProperties["Prefix"].Value);

                EquipmentType imported = helper.NewImportedProjectEquipment("Pump");
                // An imported type is "I", takes the table DisplayName "Pumps", has EUnit 1 and
                // gets Area's default P.
                Assert.Equal("I Pumps 1 P", string.Join(" ", imported.Type, imported.DisplayName, imported.EUnit, imported.PartProperties["Area"].Value));
            }
        }

        [Fact]
        public void NozzlesAreAddedPlacedAndTakeTheirCatalogPart()
        {
            Content();
            using (var project = Project())
            {
                var helper = new EquipmentHelper { NozzleCatalogFile = project.In("Nozzles.acat") };
                var catalog = new PartsRepository(helper.NozzleCatalogFile);
                Guid oldId = Guid.NewGuid(), newId = Guid.NewGuid();
                // An English-unit nozzle part with two ports, the first one flanged, registered
                // under newId.
                var part = new Part("Nozzle") { LinearUnit = Units.English, Geometry = new PartGeometry { Name = "NOZ", Definition = "L=6" } };
                part["PressureClass"] = "300";
                part.Ports.Add(new Port { EndCondition = "FL" });
                part.Ports.Add(new Port());
                catalog.Add(newId, part);
                // The migration table maps oldId, written in the braced "B" format, to newId.
                var migrate = new PnPTable("MigratePartSizeRecordIds", null);
                catalog.Database.Tables.Add(migrate);
                migrate.Columns.Add(new PnPColumn("OldPartSizeRecordId"));
                migrate.Columns.Add(new PnPColumn("NewPartSizeRecordId"));
                PnPRow row = migrate.NewRow();
                row["OldPartSizeRecordId"] = oldId.ToString("B");
                row["NewPartSizeRecordId"] = newId.ToString();
                migrate.Rows.Add(row);

                EquipmentType eq = Tank("g1");
                eq.Nozzles.Add(new NozzleInfo("N3", null, null, 3));
                Assert.True(helper.CanAddNozzle(eq));
                // The tank now holds nozzles at indexes 1 and 3, so the free index offered is 2.
                Assert.Equal(2, helper.NewNozzleIndex(eq));
                NozzleInfo noz = helper.NewNozzle(eq, 2, "N2");
                // A new nozzle takes the Nozzle table's default PressureClass of 150.
                Assert.Equal("150", noz.PressureClass);
                noz.PartSubType = "RADIAL";
                // Given oldId, the part resolves through the migration row to newId. It takes
                // PressureClass 300 and end type FL from the first port, and ANG 30 comes from the
                // RADIAL script.
                Assert.True(helper.SetNozzlePart(eq, noz, oldId.ToString()));
                Assert.Equal(newId + " 300 FL 30", string.Join(" ", noz.PartSizeRecordId, noz.PressureClass, noz.EndType, noz.Parameters["ANG"].Value));
                // The points are made relative to the 100-unit X displacement: (110,0,50) becomes
                // LX1=10, LZ1=50, and (120,0,50.5) becomes LX2=20, LZ2=50.5. LIN is 12.5, and the
                // index overload then sets LOC=3.
                Assert.True(helper.SetNozzleLocation(eq, noz, new Point3d(110, 0, 50), new Point3d(120, 0, 50.5), 12.5, Matrix3d.Displacement(new Vector3d(100, 0, 0))));
                Assert.True(helper.SetNozzleLocation(eq, noz, 3));
                Assert.Equal("LOC=3,LIN=12.5,LX1=10,LY1=0,LZ1=50,LX2=20,LY2=0,LZ2=50.5,ANG=30", noz.Parameters.ToString());

                PartSizeProperties size = noz.MakePart(noz.FindPart(helper.NozzleRepository), Dlm);
                // Two ports give NumberOfPorts 2, and English units give Scale 25.4 in the metric
                // project. PressureClass and the geometry definition are copied from the part.
                Assert.Equal("NOZ 2 25.4 300 L=6", string.Join(" ", size.Name, size.PropValue("NumberOfPorts"), size.PropValue("Scale"),
                    size.PropValue("PressureClass"), size.PropValue("ContentGeometryParamDefinition")));
                eq.Type = "L";
                // Once the type is library ("L"), nozzles can neither be added nor moved.
                Assert.False(helper.CanAddNozzle(eq) || helper.SetNozzleLocation(eq, noz, 4));
            }
        }

        [Fact]
        public void UIWrapperKeepsEquipmentOnABlockAndReadsAPlacedInstance()
        {
            using (var db = new Database(true, true))
            {
                ObjectId blockId;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var block = new BlockTableRecord { Name = "TANK" };
                    blockId = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
                    tr.AddNewlyCreatedDBObject(block, true);
                    tr.Commit();
                }
                ObjectId insertId = Dwg.Add(db, new BlockReference(Point3d.Origin, blockId));
                // Row 5 is a Pump in drawing 1 tied to the insert's handle, with Area Q and Number
                // 7. The drawing is saved under the project's Path so that the row's drawing
                // matches it.
                using (var project = Project("<Row Id='5' Class='Pump' Drawing='1' Handle='" + insertId.Handle + "'><Value Name='Area'>Q</Value><Value Name='Number'>7</Value></Row>"))
                {
                    Directory.CreateDirectory(project.In("Piping"));
                    db.SaveAs(project.In("Piping", "Plant.dwg"), DwgVersion.Current);
                    UIWrapper.m_EquipmentHelper = new EquipmentHelper();
                    try
                    {
                        EquipmentType eq = Tank("g1");
                        eq.PartType = "Pump";
                        // Saving the equipment onto the block succeeds, and a null target fails.
                        // getBlob with a null first id and the block as the second reads back GUID
                        // g1.
                        Assert.True(UIWrapper.saveBlob(eq, Native(blockId)));
                        Assert.False(UIWrapper.saveBlob(eq, Native(ObjectId.Null)));
                        Assert.Equal("g1", UIWrapper.getBlob(Native(ObjectId.Null), Native(blockId)).GUID);
                        // Reading the placed insert gives the block's equipment together with the
                        // row's Area and Number values.
                        EquipmentType placed = UIWrapper.retrieveFromInstance(insertId);
                        Assert.Equal("g1 Q 7", string.Join(" ", placed.GUID, placed.PartProperties["Area"].Value, placed.PartProperties["Number"].Value));

                        Assert.Equal(project.Dir + " True", UIWrapper.GetProjectDirectory() + " " + (UIWrapper.GetDataLinksManager() == Dlm));
                        // An empty snapshot directory falls back to the project's Snap folder, and
                        // an explicit path is returned as given. It is set back to empty so the
                        // project default applies again.
                        UIWrapper.SetSnapshotDirectory("");
                        Assert.Equal(project.In("Snap"), UIWrapper.GetSnapshotDirectory());
                        UIWrapper.SetSnapshotDirectory("/snapshots");
                        Assert.Equal("/snapshots", UIWrapper.GetSnapshotDirectory());
                        UIWrapper.SetSnapshotDirectory("");
                    }
                    finally
                    {
                        UIWrapper.m_EquipmentHelper = null;
                    }
                }
            }
        }

        [Fact]
        public void NozzleDragEndsOkModelessOrCancel()
        {
            TextReader input = Console.In;
            // Each input line answers one Jig call: "25" gives OK, "'PROPERTIES" gives Modeless,
            // the empty line gives OK, and "^C" gives Cancel. The original console input is
            // restored in finally.
            Console.SetIn(new StringReader("25\n'PROPERTIES\n\n^C\n"));
            try
            {
                using (var jig = new NozzleJig(ObjectId.Null))
                {
                    Assert.Equal(PromptStatus.OK, jig.Jig(1, "LIN"));
                    Assert.Equal(PromptStatus.Modeless, jig.Jig(1, "LIN"));
                    Assert.Equal(PromptStatus.OK, jig.Jig(1, "LIN"));
                    Assert.Equal(PromptStatus.Cancel, jig.Jig(1, "LIN"));
                }
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        [Fact]
        public void PipeOptionsGoToTheNativePipe()
        {
            var native = new NativePipe { MinLength = 2, MaxLength = 6000 };
            native.Points.AddRange(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0) });
            using (var size = new PartSizeProperties())
            using (var pipe = new PipeWrapper(Module1.NewNative(native), true))
            {
                pipe.PartSizeProperties = size;
                pipe.Asymmetric = pipe.KeepExactLength = pipe.UseStartLength = true;
                pipe.StartLength = 10;
                pipe.EndLength = 20;
                Assert.Equal("True True True False 10 20 2 6000", string.Join(" ", pipe.Asymmetric, pipe.KeepExactLength,
                    native.UseStartLength, native.UseEndLength, native.StartLength, native.EndLength, pipe.MinLength, pipe.MaxLength));
                Assert.Same(size, pipe.PartSizeProperties);
                // Reverse swaps the native point order, so (5,0,0) comes first; ClearPoints
                // empties the native list.
                pipe.Reverse();
                Assert.Equal(new Point3d(5, 0, 0), native.Points[0]);
                pipe.ClearPoints();
                Assert.Empty(native.Points);
            }
        }

        [Fact]
        public void BendAppendsANewElbowOfItsShapeToTheLineGroup()
        {
            using (var db = new Database(true, true))
            {
                HostApplicationServices.WorkingDatabase = db;
                try
                {
                    var bend = new BentPipe(Module1.NewNative(new NativeElbow()), true);
                    // Copying from a part with a zero native pointer returns false. From a native
                    // elbow it copies ND 4, the part size and the 90-degree angle.
                    Assert.False(bend.CopyParamsFrom(new ParametricPart(IntPtr.Zero, false)));
                    Assert.True(bend.CopyParamsFrom(new ParametricPart(Module1.NewNative(new NativeElbow { ND = 4, PartSize = "4in bend", Angle = 90 }), true)));
                    bend.Radius = 150;
                    bend.L1 = 50;
                    bend.L2 = 60;
                    bend.CheckMaxAngle = true;
                    Assert.Equal("150 50 60 4 4in bend 90 True", string.Join(" ", bend.Radius, bend.L1, bend.L2, bend.ND, bend.PartSizeLongDesc, bend.Angle, bend.CheckMaxAngle));
                    // Appending without PartSizeProperties throws UnableToAppendException.
                    Assert.Throws<UnableToAppendException>(() => bend.Append(7));

                    var size = new PartSizeProperties { Name = "Bend" };
                    bend.PartSizeProperties = size;
                    // With a size set, Append returns the id of an ElbowWrapper in line group 7.
                    // The elbow's native object carries radius 150 and the same size instance.
                    ObjectId id = bend.Append(7);
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var elbow = (ElbowWrapper)tr.GetObject(id, OpenMode.ForRead);
                        var native = (NativeElbow)GCHandle.FromIntPtr(elbow.UnmanagedObject).Target;
                        Assert.Equal("ElbowWrapper 7 150 Bend", elbow.GetType().Name + " " + elbow.LineGroupId + " " + native.Radius + " " + native.PartSizeProperties.Name);
                        Assert.Same(size, elbow.PartSizeProperties);
                    }
                }
                finally
                {
                    HostApplicationServices.WorkingDatabase = null;
                }
            }
        }

        [Fact]
        public unsafe void BendSizesAreSavedReloadedAndRefused()
        {
            ContentPack pack = PnP3dContentConfig.GetInstance().CPackCommon;
            string old = pack.Path;
            using (var tmp = Project())
            {
                pack.Path = tmp.Dir;
                try
                {
                    // The size cache is cleared so the reload below reads the saved file rather
                    // than cached values.
                    BentPipe.ClearSizeParamCache();
                    var config = new PipeBendConfig(true);
                    // Only the size-4 values are saved. Size 6 is set afterward without a save,
                    // and a radius of 0 for size 8 throws.
                    config.SetValues(4, new PipeBendConfig.BendValues(150, 50, 50));
                    config.Save();
                    config.SetValues(6, new PipeBendConfig.BendValues(225, 75, 75));
                    Assert.Throws<Exception>(() => config.SetValues(8, new PipeBendConfig.BendValues(0, 75, 75)));
                    BentPipe.ClearSizeParamCache();
                    new PipeBendConfig(false);
                    // The native config read after the reload holds only 4:150, so the unsaved
                    // size 6 did not persist.
                    var bends = (NativeBendConfig)GCHandle.FromIntPtr((IntPtr)Module1.acppberConfigMgdCreateImp()).Target;
                    Assert.Equal("4:150", string.Join(",", System.Linq.Enumerable.Select(bends.Values, v => v.Key + ":" + v.Value[0])));
                    // With no content pack path, creating the config with true throws.
                    pack.Path = null;
                    Assert.Throws<Exception>(() => new PipeBendConfig(true));
                }
                finally
                {
                    pack.Path = old;
                    BentPipe.ClearSizeParamCache();
                }
            }
        }
    }
}
