using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.ZenlaTro.Iso;
using Autodesk.ZenlaTro.Iso.Common;
using Autodesk.ZenlaTro.Iso.Config;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnP3dIsoDbx;
using Autodesk.ZenlaTro.PnP3dIsoUI;
using Autodesk.ZenlaTro.ProjectManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IsoTests
{
    public class Part005Tests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "iso-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Opens a Metric project with the iso style Metric and no current style.</summary>
        private static string OpenProject()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "Project.xml"), "<Project><Part Name=\"Piping\" ProjectUnitsType=\"Metric\" /></Project>");
            var config = new IsoConfigDefinition { Themes = { new IsoConfig { Name = "Iso A" }, new IsoConfig { Name = "Iso B" } } };
            config.Filters.Add(new IsoFieldFilter { Name = "SmallBorePiping", Fields = { "1", "3" } });
            config.Filters.Add(new IsoFieldFilter { Name = "Other", Fields = { "1" } });
            Util.Serialize(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Isometric", "Metric")).FullName, "IsoConfig.xml"), config, true);
            PlantApplication.OpenProject(folder);
            PnPIsoSettingsAccess.Clean();
            return folder;
        }

        [Fact]
        public void StyleFilesAndFoldersAreLocated()
        {
            string project = OpenProject(), style = Path.Combine(project, "Isometric", "Metric");
            Assert.Equal(new[] { "Metric" }, PnPIsoFilePathsManager.GetIsoTypes());
            Assert.Equal(Path.Combine(style, "IsoConfig.xml"), PnPIsoFilePathsManager.GetIsoConfigFilePath("METRIC"));
            Assert.Null(PnPIsoFilePathsManager.GetIsoConfigFilePath("Imperial"));
            Assert.Equal(style, PnPIsoFilePathsManager.GetIsoFilePath("metric"));
            Assert.Equal(Path.Combine(style, "ClientConfig.isf"), PnPIsoFilePathsManager.GetClientConfigFilePath("Metric", out bool exists));
            Assert.False(exists);
            Assert.Equal(Path.Combine(style, "Metric.atr"), PnPIsoFilePathsManager.GetATRFilePath("Metric", true));
            Assert.True(File.Exists(Path.Combine(style, "Metric.atr")));
            File.WriteAllText(Path.Combine(style, "Iso.atr"), "");
            Assert.Equal(Path.Combine(style, "Iso.atr"), PnPIsoFilePathsManager.GetATRFilePath("Metric", false));

            // The style folder is joined with backslashes, as on Windows.
            string outside = Path.Combine(Path.GetTempPath(), "Out"), styleFolder = project + @"\Isometric\Metric";
            Assert.Equal(@"\Out", PnPIsoFilePathsManager.GetRelativePathIfAvailable("Metric", project + Path.DirectorySeparatorChar + @"Isometric\Metric\Out"));
            Assert.Equal(styleFolder + @"\Out", PnPIsoFilePathsManager.GetFullFilePath("Metric", @"\Out"));
            Assert.Equal(outside, PnPIsoFilePathsManager.GetRelativePathIfAvailable("Metric", outside));
            Assert.Equal(outside, PnPIsoFilePathsManager.GetFullFilePath("Metric", outside));
            Assert.Equal(Path.Combine(project, "a.pcf"), PnPIsoFilePathsManager.GetAbsolutePath(style, Path.Combine("..", "..", "a.pcf")));
            Assert.Throws<ArgumentNullException>(() => PnPIsoFilePathsManager.GetAbsolutePath(style, ""));

            Util.Serialize(Path.Combine(style, "ClientConfig.isf"), new PnPClientIsoSettings { QuickOutputDirectory = @"\Quick", ProdOutputDirectory = outside, PCFsOutputDirectory = @"\PCF" }, true);
            Assert.Equal(styleFolder + @"\Quick", PnPIsoFilePathsManager.GetQuickIsoFilePath("Metric"));
            Assert.Equal(Path.Combine(styleFolder + @"\Quick", "Drawings"), PnPIsoFilePathsManager.GetQuickIsoDrawingsPath("Metric"));
            Assert.Equal(outside, PnPIsoFilePathsManager.GetProductionIsoFilePath("Metric"));
            Assert.Equal(Path.Combine(outside, "Drawings"), PnPIsoFilePathsManager.GetProductionIsoDrawingsPath("Metric"));
            Assert.Equal(styleFolder + @"\PCF", PnPIsoFilePathsManager.GetPCFsStoragePath("Metric"));

            PlantApplication.CloseProject();
            Assert.Equal("", PnPIsoFilePathsManager.GetFullFilePath("Metric", @"\Out"));
            Assert.Null(PnPIsoFilePathsManager.GetIsoConfigFilePath("Metric"));
        }

        [Fact]
        public void MixedMetricProjectGetsTheSmallBoreFilterPatched()
        {
            OpenProject();
            string config = PnPIsoFilePathsManager.GetIsoConfigFilePath("Metric");
            PnPIsoFilePathsManager.UpdateConfigXMLForMixedMetricProject(config);
            PnPIsoFilePathsManager.UpdateConfigXMLForMixedMetricProject(config + ".missing");
            Assert.Equal(new[] { "SmallBorePiping:2", "Other:1" },
                Util.Deserialize<IsoConfigDefinition>(config).Filters.Cast<IsoFieldFilter>().Select(f => f.Name + ":" + string.Join(",", f.Fields)));
        }

        [Fact]
        public void CurrentStyleSettingsAreLoadedReloadedSetAndCleaned()
        {
            string isf = Path.Combine(OpenProject(), "Isometric", "Metric", "ClientConfig.isf");
            Util.Serialize(isf, new PnPClientIsoSettings { CustomExistingStatus = "Old" }, true);
            PnPIsoSettingsAccess.Load("Metric");
            PnPIsoTypeSettings settings = PnPIsoSettingsAccess.CurrentIsoTypeSettings;
            Assert.Equal("Metric", PnPIsoSettingsAccess.LastOpenedIsoStyle);
            Assert.Equal("Metric", settings.IsoClientSettings.IsoStyleName);
            Assert.Equal("Old", PnPIsoSettingsAccess.ClientIsoSettingsInteractor.CustomExistingStatus);
            Assert.Equal(ProjectUnitsType.Metric, PnPIsoSettingsAccess.ProjectUnit);
            PnPIsoSettingsAccess.LastOpenedDimensionTheme = "Iso B";
            Assert.Equal("Iso B", PnPIsoSettingsAccess.CurrentTheme.Name);
            PnPIsoSettingsAccess.LastOpenedDimensionTheme = "Iso C";
            Assert.Equal("Iso A", PnPIsoSettingsAccess.CurrentTheme.Name);

            Util.Serialize(isf, new PnPClientIsoSettings { CustomExistingStatus = "New" }, true);
            PnPIsoSettingsAccess.Load("");
            PnPIsoSettingsAccess.Load("Metric");
            Assert.Same(settings, PnPIsoSettingsAccess.CurrentIsoTypeSettings);
            PnPIsoSettingsAccess.Reload("Metric");
            Assert.Equal("New", PnPIsoSettingsAccess.ClientIsoSettingsInteractor.CustomExistingStatus);

            PnPIsoSettingsAccess.Set("Other", new PnPIsoTypeSettings { IsoConfigSettings = new IsoConfigDefinition(), IsoClientSettings = new PnPClientIsoSettings { CustomExistingStatus = "Set" } });
            Assert.Equal("Set", PnPIsoSettingsAccess.ClientIsoSettingsInteractor.CustomExistingStatus);
            Assert.Null(PnPIsoSettingsAccess.CurrentTheme);
            PnPIsoSettingsAccess.Clean();
            Assert.Throws<KeyNotFoundException>(() => PnPIsoSettingsAccess.ClientIsoSettingsInteractor);
        }

        [Fact]
        public void ClientSettingsAreReadAndEdited()
        {
            string project = OpenProject(), outside = Path.Combine(Path.GetTempPath(), "Out");
            var stored = new PnPClientIsoSettings { IsoStyleName = "Metric" };
            var client = new ClientIsoSettingsInteractor(stored);
            client.SamplePCFPath = Path.Combine(project, "Samples", "a.pcf");
            Assert.Equal(Path.Combine("..", "..", "Samples", "a.pcf"), stored.IsoSamplePcfPath);
            Assert.Equal(Path.Combine(project, "Samples", "a.pcf"), client.SamplePCFPath);
            client.LDSFilePath = Path.Combine(project, "a.lds");
            Assert.Equal(Path.Combine("..", "..", "a.lds"), stored.GetPath(ConstantStrings.LDSFILE));
            Assert.Equal(Path.Combine(project, "a.lds"), client.LDSFilePath);
            Assert.Throws<ArgumentNullException>(() => client.LDTFilePath);
            client.StyleFilesDirectory = project + Path.DirectorySeparatorChar + @"Isometric\Metric\Styles";
            Assert.Equal(@"\Styles", stored.StyleFilesDirectory);
            client.ProdOutputDirectory = outside;
            Assert.Equal(Path.Combine(outside, "Drawings"), client.ProdIsoDrawingsDirectory);
            client.CutbackElbowDescription = "CB";
            client.UseSingeSCHColumn = false;
            Assert.Equal("CB", stored.IsoCutbackElbows.Description);
            Assert.False(stored.IsoBOMColumns.UseSingleSCHColumn);

            var fields = new StringCollection { "Size", "Tag" };
            Assert.True(client.UpdateConnectionText("EquipmentAnnotation", fields, "{0} x {1}$Tag {1}"));
            Assert.False(client.UpdateConnectionText("Equipment", new StringCollection { "size", "tag" }, "{0} X {1}$TAG {1}"));
            Assert.False(client.UpdateConnectionText("Nozzle", fields, " "));
            ConnectionText text = Assert.Single(stored.ConnectionsTexts);
            Assert.Same(text, client.GetClientConnectionText("EQUIPMENT"));
            Assert.True(text.Modified && text.ShowCoordsName == "Equipment");
            StringCollection fetched = null;
            string format = null;
            client.FetchConnectionText(IsoSettingsInteractor.ShowCoordinatesUI.Equipment, ref fetched, ref format);
            Assert.Equal(new[] { "<Size> x <Tag>", "Tag <Tag>" }, client.FormatClientConfigConnectionText(fetched, format));
            Assert.Null(client.FormatClientConfigConnectionText(fields, "{2}"));

            var none = new ClientIsoSettingsInteractor(null);
            Assert.Equal("", none.StyleFilesDirectory);
            Assert.True(none.IsSupportDisplayed && none.UseSingeSCHColumn && none.LDSFilePath == null);
            Assert.False(none.UpdateConnectionText("Equipment", fields, "{0}"));
        }

        [Fact]
        public void AtrFileLoadsEditsSavesAndDropsChanges()
        {
            string path = Path.Combine(NewFolder(), "Metric.atr");
            File.WriteAllText(path, "note\nATTRIBUTES\nAttribute1 Line Number\nAttribute2 Size\n\nBOM-ATTRIBUTES\nPART\n");
            var atr = new PnPIsoATRSettingsManager(path, "Metric");
            Assert.Equal(new[] { "Attribute1:Line Number", "Attribute2:Size" }, atr.ATRTable.Cast<ATRData>().Select(d => d.Attribute + ":" + d.Property));
            Assert.Equal(new[] { "PART" }, atr.BomAttributesTable.Cast<string>());

            atr.ATRTable.Add(new ATRData(3) { Property = "Spec" });
            atr.DropUnSavedChanges();
            Assert.Equal(2, atr.ATRTable.Count);
            Assert.Single(atr.BomAttributesTable);

            ((ATRData)atr.ATRTable[1]).Property = "Bore";
            atr.ATRTable.Add(((ATRData)atr.ATRTable[0]).CloneWithNewAttributeId(3));
            atr.SaveAllChanges();
            Assert.Equal(3, ((ATRData)atr.ATRTable[2]).AttributeId);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(path).Take(3));
            Assert.Equal("ATTRIBUTES\r\nAttribute1 Line Number\r\nAttribute2 Bore\r\nAttribute3 Line Number\r\n\r\nBOM-ATTRIBUTES\r\nPART\r\n", File.ReadAllText(path));

            string missing = Path.Combine(Path.GetDirectoryName(path), "Iso.atr");
            Assert.Contains(missing, Assert.Throws<Exception>(() => new PnPIsoATRSettingsManager(missing, "Metric")).Message);
        }

        [Fact]
        public void IsoJobRunsOnTheServiceProcessAndReportsEachItem()
        {
            string folder = NewFolder();
            foreach (string name in new[] { "Line1", "Line2", "Line4" })
                File.WriteAllText(Path.Combine(folder, name + ".pcf"), "PIPE\n");
            Job job = new Job
            {
                Id = "J1", LogFilePath = Path.Combine(folder, "Iso.log"), Overrides = new JobOverrides { A360DrawingFolderUrn = "urn:f1" },
                Items = new[] { "Line1", "Line2", "Line3", "Line4" }.Select(n => new JobItem { Id = n, InputFilePath = Path.Combine(folder, n + ".pcf") }).ToList()
            };
            job.Items[1].ErrorsEncountered = true;
            job.Items[3].IsCanceled = true;
            string service = typeof(Part005Tests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "IsoServiceFolder").Value;
            Environment.SetEnvironmentVariable("PLANT_ACAD_VERTICAL_PATH", service);
            if (Application.DocumentManager.MdiActiveDocument == null)
                Application.DocumentManager.Add("");
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                PnPIsoService.Start(JsonSerializer.Serialize(job));
                string text = WaitFor(output, "Iso job 0");
                string drawing1 = Path.Combine(folder, "Line1.dwg"), drawing2 = Path.Combine(folder, "Line2.dwg");
                Assert.Equal(new[] { "###", "Succeeded", "Line1", drawing1, "###", "Completed with warnings", "Line2", drawing2,
                    "###", "Failed", "Line3", "###", "Canceled", "Line4", "Log: " + job.LogFilePath,
                    "Iso job 0: canceled True, no result True, errors True" }, text.Split('\n', StringSplitOptions.RemoveEmptyEntries));
                Assert.True(File.Exists(drawing1) && File.Exists(drawing2) && !File.Exists(Path.Combine(folder, "Line4.dwg")));
                Assert.Equal("urn:f1", IsoUserSettings.A360IsoDrawingFolderUrn);
                Process[] services = Process.GetProcesses().Where(p => p.ProcessName.StartsWith("PnPIsoCommonGRP")).ToArray();
                Assert.Single(services);

                // A cloud project lists the items first; the running service takes the next job.
                ISOUIUtils.CloudProject = true;
                job.Id = "J2";
                job.Items.RemoveRange(1, 3);
                output.GetStringBuilder().Clear();
                PnPIsoService.Start(JsonSerializer.Serialize(job));
                text = WaitFor(output, "Iso job 0");
                Assert.StartsWith("Line1 " + job.Items[0].InputFilePath + "\n###\nSucceeded\n", text);
                Assert.EndsWith("Iso job 0: canceled False, no result False, errors False\n", text);
                Assert.Equal(services[0].Id, Process.GetProcesses().Single(p => p.ProcessName.StartsWith("PnPIsoCommonGRP")).Id);

                PnPIsoService.CloseIsoServiceProcess();
                Assert.True(services[0].WaitForExit(10000));
            }
            finally
            {
                ISOUIUtils.CloudProject = false;
                Console.SetOut(console);
            }
        }

        private static string WaitFor(StringWriter output, string end)
        {
            for (int i = 0; i < 600 && !output.ToString().Contains(end); i++)
                Thread.Sleep(100);
            return output.ToString();
        }
    }
}
