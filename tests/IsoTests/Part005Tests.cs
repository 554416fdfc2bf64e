/*
 * Exercises the isometric side of the plant code against real files in fresh temp folders: finding
 * style files and folders, patching the small-bore filter in a metric config, the cached
 * current-style settings, editing client settings, the attribute (.atr) file manager, and iso jobs
 * run by a separate service process. Each test that needs a project calls OpenProject. That helper
 * writes a minimal Project.xml and a Metric IsoConfig.xml, opens the project and clears the
 * settings cache, so every such test starts from the same state. The tests share process-wide
 * state: the open project, the settings cache, Console.Out, environment variables and the service
 * process. For that reason test parallelization is turned off for the whole assembly.
 */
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
using static Autodesk.ZenlaTro.PnP3dIsoUI.PnPIsoFilePathsManager;
using Access = Autodesk.ZenlaTro.PnP3dIsoUI.PnPIsoSettingsAccess;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IsoTests;

public class Part005Tests
{
    /// <summary>
    /// A folder outside any project. It checks that an absolute path outside the style folder
    /// passes through both path conversions unchanged instead of being made relative.
    /// </summary>
    private static readonly string Outside = Path.Combine(Path.GetTempPath(), "Out");

    private static string NewFolder()
    {
        // A fresh folder on each call. The GUID in "N" form is 32 hex digits without dashes, so
        // names never clash between tests or runs.
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iso-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>Opens a Metric project with the iso style Metric and no current style.</summary>
    private static string OpenProject()
    {
        string folder = NewFolder();
        // The only part declared is Piping with the unit type Metric, which the settings test
        // later reads back as Access.ProjectUnit.
        File.WriteAllText(Path.Combine(folder, "Project.xml"), "<Project><Part Name=\"Piping\" ProjectUnitsType=\"Metric\" /></Project>");
        // Two themes, so the theme test can select Iso B by name and see an unknown name fall back
        // to the first theme, Iso A.
        var config = new IsoConfigDefinition { Themes = { new IsoConfig { Name = "Iso A" }, new IsoConfig { Name = "Iso B" } } };
        // SmallBorePiping starts with fields 1 and 3 and Other with field 1. The mixed-metric test
        // expects the patch to change only SmallBorePiping, to field 2.
        config.Filters.Add(new IsoFieldFilter { Name = "SmallBorePiping", Fields = { "1", "3" } });
        config.Filters.Add(new IsoFieldFilter { Name = "Other", Fields = { "1" } });
        // The config goes into Isometric/Metric, the style folder that every path assertion below
        // resolves against. The folder is created before the file is written into it.
        Util.Serialize(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Isometric", "Metric")).FullName, "IsoConfig.xml"), config, true);
        PlantApplication.OpenProject(folder);
        // Clears settings left cached by an earlier test, so the test starts with no current
        // style.
        Access.Clean();
        return folder;
    }

    [Fact]
    public void StyleFilesAndFoldersAreLocated()
    {
        string project = OpenProject(), style = Path.Combine(project, "Isometric", "Metric");
        // Style names are matched without regard to case: METRIC and metric resolve to the same
        // folder, while an unknown style gives null.
        Assert.Equal(new[] { "Metric" }, GetIsoTypes());
        Assert.Equal(Path.Combine(style, "IsoConfig.xml"), GetIsoConfigFilePath("METRIC"));
        Assert.Null(GetIsoConfigFilePath("Imperial"));
        Assert.Equal(style, GetIsoFilePath("metric"));
        // The client config path is returned even when the file is absent; the out flag is what
        // reports whether it exists.
        Assert.Equal(Path.Combine(style, "ClientConfig.isf"), GetClientConfigFilePath("Metric", out bool exists));
        Assert.False(exists);
        // Passing true creates Metric.atr when it is missing, as the next assertion checks.
        Assert.Equal(Path.Combine(style, "Metric.atr"), GetATRFilePath("Metric", true));
        Assert.True(File.Exists(Path.Combine(style, "Metric.atr")));
        // Once Iso.atr exists, asking with false picks Iso.atr instead of the style-named file.
        File.WriteAllText(Path.Combine(style, "Iso.atr"), "");
        Assert.Equal(Path.Combine(style, "Iso.atr"), GetATRFilePath("Metric", false));

        // The code joins the style folder with backslashes, as on Windows.
        string styleFolder = project + @"\Isometric\Metric";
        // A path inside the style folder becomes relative with a leading backslash:
        // project/Isometric/Metric/Out gives \Out. GetFullFilePath turns \Out back into the style
        // folder plus \Out.
        Assert.Equal(@"\Out", GetRelativePathIfAvailable("Metric", project + Path.DirectorySeparatorChar + @"Isometric\Metric\Out"));
        Assert.Equal(styleFolder + @"\Out", GetFullFilePath("Metric", @"\Out"));
        Assert.Equal(Outside, GetRelativePathIfAvailable("Metric", Outside));
        Assert.Equal(Outside, GetFullFilePath("Metric", Outside));
        // The relative path is resolved against the given folder: two .. steps up from
        // Isometric/Metric land in the project folder.
        Assert.Equal(Path.Combine(project, "a.pcf"), GetAbsolutePath(style, Path.Combine("..", "..", "a.pcf")));
        // An empty relative path throws ArgumentNullException rather than returning the folder
        // itself.
        Assert.Throws<ArgumentNullException>(() => GetAbsolutePath(style, ""));

        // Quick and PCF output are stored relative to the style folder and production output is
        // stored absolute. Each getter below expands its own setting.
        Util.Serialize(Path.Combine(style, "ClientConfig.isf"), new PnPClientIsoSettings { QuickOutputDirectory = @"\Quick", ProdOutputDirectory = Outside, PCFsOutputDirectory = @"\PCF" }, true);
        Assert.Equal(styleFolder + @"\Quick", GetQuickIsoFilePath("Metric"));
        // Production drawings go into a Drawings subfolder of the production output directory.
        Assert.Equal(Path.Combine(Outside, "Drawings"), GetProductionIsoDrawingsPath("Metric"));
        Assert.Equal(styleFolder + @"\PCF", GetPCFsStoragePath("Metric"));

        // With the project closed, full paths come back empty and config lookups return null
        // instead of throwing.
        PlantApplication.CloseProject();
        Assert.Equal("", GetFullFilePath("Metric", @"\Out"));
        Assert.Null(GetIsoConfigFilePath("Metric"));
    }

    [Fact]
    public void MixedMetricProjectGetsTheSmallBoreFilterPatched()
    {
        OpenProject();
        string config = GetIsoConfigFilePath("Metric");
        // Only the SmallBorePiping filter is rewritten, to field 2; Other keeps field 1.
        UpdateConfigXMLForMixedMetricProject(config);
        // A config path that does not exist is passed as well. The test expects it to be tolerated
        // without an exception.
        UpdateConfigXMLForMixedMetricProject(config + ".missing");
        Assert.Equal(new[] { "SmallBorePiping:2", "Other:1" },
            Util.Deserialize<IsoConfigDefinition>(config).Filters.Cast<IsoFieldFilter>().Select(f => f.Name + ":" + string.Join(",", f.Fields)));
    }

    [Fact]
    public void CurrentStyleSettingsAreLoadedReloadedSetAndCleaned()
    {
        string isf = Path.Combine(OpenProject(), "Isometric", "Metric", "ClientConfig.isf");
        // The client settings file is written before Load, so Load reads CustomExistingStatus Old
        // from disk.
        Util.Serialize(isf, new PnPClientIsoSettings { CustomExistingStatus = "Old" }, true);
        Access.Load("Metric");
        PnPIsoTypeSettings settings = Access.CurrentIsoTypeSettings;
        Assert.Equal("Metric", Access.LastOpenedIsoStyle);
        Assert.Equal("Metric", settings.IsoClientSettings.IsoStyleName);
        Assert.Equal("Old", Access.ClientIsoSettingsInteractor.CustomExistingStatus);
        Assert.Equal(ProjectUnitsType.Metric, Access.ProjectUnit);
        // The last opened theme selects the current theme by name. The unknown name Iso C falls
        // back to the first theme, Iso A.
        Access.LastOpenedDimensionTheme = "Iso B";
        Assert.Equal("Iso B", Access.CurrentTheme.Name);
        Access.LastOpenedDimensionTheme = "Iso C";
        Assert.Equal("Iso A", Access.CurrentTheme.Name);

        Util.Serialize(isf, new PnPClientIsoSettings { CustomExistingStatus = "New" }, true);
        // The file now says New, yet Load with an empty name followed by Metric returns the very
        // same settings object. The cached copy is kept, and the New value on disk is not read at
        // this point.
        Access.Load("");
        Access.Load("Metric");
        Assert.Same(settings, Access.CurrentIsoTypeSettings);

        // Set makes Other current with the given settings. Its empty config has no themes, so
        // CurrentTheme becomes null.
        Access.Set("Other", new PnPIsoTypeSettings { IsoConfigSettings = new IsoConfigDefinition(), IsoClientSettings = new PnPClientIsoSettings { CustomExistingStatus = "Set" } });
        Assert.Equal("Set", Access.ClientIsoSettingsInteractor.CustomExistingStatus);
        Assert.Null(Access.CurrentTheme);
        // Reload rereads the style from disk, which is how the New value finally arrives.
        Access.Reload("Metric");
        Assert.Equal("New", Access.ClientIsoSettingsInteractor.CustomExistingStatus);
        Access.Clean();
        // After Clean there is no current style, and reading the interactor throws
        // KeyNotFoundException instead of returning null.
        Assert.Throws<KeyNotFoundException>(() => Access.ClientIsoSettingsInteractor);
    }

    [Fact]
    public void ClientSettingsAreReadAndEdited()
    {
        string project = OpenProject();
        var stored = new PnPClientIsoSettings { IsoStyleName = "Metric" };
        // The interactor writes through to the settings it wraps: paths are stored relative to the
        // style folder and expanded again on read.
        var client = new ClientIsoSettingsInteractor(stored);
        client.SamplePCFPath = Path.Combine(project, "Samples", "a.pcf");
        // project/Samples/a.pcf is stored as ../../Samples/a.pcf, which is two levels up from
        // Isometric/Metric.
        Assert.Equal(Path.Combine("..", "..", "Samples", "a.pcf"), stored.IsoSamplePcfPath);
        Assert.Equal(Path.Combine(project, "Samples", "a.pcf"), client.SamplePCFPath);
        client.LDSFilePath = Path.Combine(project, "a.lds");
        Assert.Equal(Path.Combine("..", "..", "a.lds"), stored.GetPath(ConstantStrings.LDSFILE));
        Assert.Equal(Path.Combine(project, "a.lds"), client.LDSFilePath);
        // Reading an LDT path that was never set throws ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => client.LDTFilePath);
        client.LDTFilePath = Path.Combine(project, "a.ldt");
        // Saving the edited settings and reloading them checks that the relative LDS and LDT paths
        // survive the round trip through the file.
        Util.Serialize(GetClientConfigFilePath("Metric"), stored, true);
        Access.Reload("Metric");
        Assert.Equal(new[] { Path.Combine(project, "a.lds"), Path.Combine(project, "a.ldt") },
            new[] { Access.ClientIsoSettingsInteractor.LDSFilePath, Access.ClientIsoSettingsInteractor.LDTFilePath });
        // The style-files folder is stored relative with a leading backslash, while a production
        // folder outside the project stays absolute.
        client.StyleFilesDirectory = project + Path.DirectorySeparatorChar + @"Isometric\Metric\Styles";
        client.ProdOutputDirectory = Outside;
        client.CutbackElbowDescription = "CB";
        Assert.Equal(@"\Styles", stored.StyleFilesDirectory);
        Assert.Equal(Path.Combine(Outside, "Drawings"), client.ProdIsoDrawingsDirectory);
        Assert.Equal("CB", stored.IsoCutbackElbows.Description);

        var fields = new StringCollection { "Size", "Tag" };
        // The format holds alternatives separated by $, with {0} and {1} indexing the fields. The
        // entry made for EquipmentAnnotation is stored under the name Equipment. The second call
        // differs only in the case of its names and format, so it reports no change.
        Assert.True(client.UpdateConnectionText("EquipmentAnnotation", fields, "{0} x {1}$Tag {1}"));
        Assert.False(client.UpdateConnectionText("Equipment", new StringCollection { "size", "tag" }, "{0} X {1}$TAG {1}"));
        // A blank format adds nothing and returns false, so the single entry asserted next is the
        // Equipment one.
        Assert.False(client.UpdateConnectionText("Nozzle", fields, " "));
        ConnectionText text = Assert.Single(stored.ConnectionsTexts);
        // Looking an entry up by name ignores case: EQUIPMENT finds the Equipment entry.
        Assert.True(text.Modified && text.ShowCoordsName == "Equipment" && client.GetClientConnectionText("EQUIPMENT") == text);
        StringCollection fetched = null;
        string format = null;
        client.FetchConnectionText(IsoSettingsInteractor.ShowCoordinatesUI.Equipment, ref fetched, ref format);
        // Formatting splits at $ and puts each field name in angle brackets. With fields Size and
        // Tag, "{0} x {1}$Tag {1}" gives "<Size> x <Tag>" and "Tag <Tag>".
        Assert.Equal(new[] { "<Size> x <Tag>", "Tag <Tag>" }, client.FormatClientConfigConnectionText(fetched, format));
        // A placeholder beyond the field list, such as {2} with only two fields, gives null.
        Assert.Null(client.FormatClientConfigConnectionText(fields, "{2}"));

        // Without stored settings the interactor returns defaults (an empty folder, supports
        // displayed, a single column, no LDS path) and refuses edits.
        var none = new ClientIsoSettingsInteractor(null);
        Assert.True(none.StyleFilesDirectory == "" && none.IsSupportDisplayed && none.UseSingeSCHColumn && none.LDSFilePath == null);
        Assert.False(none.UpdateConnectionText("Equipment", fields, "{0}"));
    }

    [Fact]
    public void AtrFileLoadsEditsSavesAndDropsChanges()
    {
        string path = Path.Combine(NewFolder(), "Metric.atr");
        // The file has a line before ATTRIBUTES, then "AttributeN property" lines, a blank line
        // and a BOM-ATTRIBUTES section. The line before ATTRIBUTES does not come back when the
        // file is saved.
        File.WriteAllText(path, "note\nATTRIBUTES\nAttribute1 Line Number\nAttribute2 Size\n\nBOM-ATTRIBUTES\nPART\n");
        var atr = new PnPIsoATRSettingsManager(path, "Metric");
        // Each attribute line is split at its first space into attribute and property, so
        // "Attribute1 Line Number" gives the property "Line Number".
        Assert.Equal(new[] { "Attribute1:Line Number", "Attribute2:Size" }, atr.ATRTable.Cast<ATRData>().Select(d => d.Attribute + ":" + d.Property));
        Assert.Equal(new[] { "PART" }, atr.BomAttributesTable.Cast<string>());

        atr.ATRTable.Add(new ATRData(3) { Property = "Spec" });
        // Dropping unsaved changes restores both tables to their loaded content, which removes the
        // added row.
        atr.DropUnSavedChanges();
        Assert.Equal(2, atr.ATRTable.Count);
        Assert.Single(atr.BomAttributesTable);

        ((ATRData)atr.ATRTable[1]).Property = "Bore";
        // The clone copies the first row's property under id 3, so it is written out as
        // "Attribute3 Line Number".
        atr.ATRTable.Add(((ATRData)atr.ATRTable[0]).CloneWithNewAttributeId(3));
        atr.SaveAllChanges();
        Assert.Equal(3, ((ATRData)atr.ATRTable[2]).AttributeId);
        // A saved file starts with these three bytes and uses CRLF line ends, as the next
        // assertion shows.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(path).Take(3));
        Assert.Equal("ATTRIBUTES\r\nAttribute1 Line Number\r\nAttribute2 Bore\r\nAttribute3 Line Number\r\n\r\nBOM-ATTRIBUTES\r\nPART\r\n", File.ReadAllText(path));
        // Holding the file open with no sharing makes the save fail, and the exception message
        // names the file's path.
        using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.Contains(path, Assert.Throws<Exception>(() => atr.SaveAllChanges()).Message);

        string missing = Path.Combine(Path.GetDirectoryName(path), "Iso.atr");
        // A missing file makes the constructor itself throw, with the path in the message.
        Assert.Contains(missing, Assert.Throws<Exception>(() => new PnPIsoATRSettingsManager(missing, "Metric")).Message);
    }

    [Fact]
    public void IsoJobRunsOnTheServiceProcessAndReportsEachItem()
    {
        string folder = NewFolder();
        // Only three of the four items get an input file. Line3 has none, and its report is
        // expected to be Failed.
        foreach (string name in new[] { "Line1", "Line2", "Line4" })
            File.WriteAllText(Path.Combine(folder, name + ".pcf"), "PIPE\n");
        Job job = new Job
        {
            Id = "J1", LogFilePath = Path.Combine(folder, "Iso.log"), Overrides = new JobOverrides { A360DrawingFolderUrn = "urn:f1" },
            Items = new[] { "Line1", "Line2", "Line3", "Line4" }.Select(n => new JobItem { Id = n, InputFilePath = Path.Combine(folder, n + ".pcf") }).ToList()
        };
        // Flags preset on the items shape their status: Line2, with errors, is "Completed with
        // warnings", and Line4, canceled, is "Canceled" and gets no drawing.
        job.Items[1].ErrorsEncountered = true;
        job.Items[3].IsCanceled = true;
        // The service's folder is taken from the test assembly's IsoServiceFolder metadata and
        // handed on through PLANT_HOST_FOLDER.
        Environment.SetEnvironmentVariable("PLANT_HOST_FOLDER",
            typeof(Part005Tests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "IsoServiceFolder").Value);
        // The job's messages are written only while a drawing is open, as the last scenario
        // checks, so a document is added if none is active.
        if (Application.DocumentManager.MdiActiveDocument == null)
            Application.DocumentManager.Add("");
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // Output is captured in a synchronized writer, because the job's messages are written
        // while WaitFor is reading the same text.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            PnPIsoService.Start(JsonSerializer.Serialize(job));
            string drawing1 = Path.Combine(folder, "Line1.dwg"), drawing2 = Path.Combine(folder, "Line2.dwg");
            // Each item is reported as ###, then its status, its id and, when a drawing was made,
            // that drawing's path. The summary then shows canceled True because of Line4 and
            // errors True because of Line2 and Line3.
            Assert.Equal(new[] { "###", "Succeeded", "Line1", drawing1, "###", "Completed with warnings", "Line2", drawing2,
                "###", "Failed", "Line3", "###", "Canceled", "Line4", "Log: " + job.LogFilePath,
                "Iso job 0: canceled True, no result True, errors True" }, WaitFor(output).Split('\n', StringSplitOptions.RemoveEmptyEntries));
            Assert.True(File.Exists(drawing1) && File.Exists(drawing2) && !File.Exists(Path.Combine(folder, "Line4.dwg")));
            Assert.Equal("urn:f1", IsoUserSettings.A360IsoDrawingFolderUrn);
            // Exactly one service process must be running. Its id is kept to check that the
            // process is reused and, later, to kill it.
            Process service = Assert.Single(Process.GetProcesses(), p => p.ProcessName.StartsWith("PnPIsoCommonGRP"));

            // A cloud project lists the items first; the running service takes the next job.
            ISOUIUtils.CloudProject = true;
            job.Id = "J2";
            // RemoveRange(1, 3) leaves only Line1, which has no flags set, so the summary shows no
            // cancel, no errors and a result.
            job.Items.RemoveRange(1, 3);
            output.GetStringBuilder().Clear();
            PnPIsoService.Start(JsonSerializer.Serialize(job));
            // For a cloud project, the report is preceded by a line with the item id and its input
            // path.
            Assert.Equal("Line1 " + job.Items[0].InputFilePath + "\n###\nSucceeded\nLine1\n" + drawing1 + "\nLog: " + job.LogFilePath
                + "\nIso job 0: canceled False, no result False, errors False\n", WaitFor(output));
            // The same process id shows that the job went to the running service rather than to a
            // new one.
            Assert.Equal(service.Id, Assert.Single(Process.GetProcesses(), p => p.ProcessName.StartsWith("PnPIsoCommonGRP")).Id);

            // A service that goes down during a job gives a job without result, and the next job starts a new service.
            ISOUIUtils.CloudProject = false;
            File.Delete(drawing1);
            output.GetStringBuilder().Clear();
            // 10000 copies of Line1 keep the service busy long enough to kill it during the job.
            // drawing1 was deleted first, so its reappearance shows the job has begun.
            PnPIsoService.Start(JsonSerializer.Serialize(new Job { Id = "J4", Items = Enumerable.Repeat(job.Items[0], 10000).ToList() }));
            // Waits at most 3000 × 10 ms, which is 30 seconds.
            for (int i = 0; i < 3000 && !File.Exists(drawing1); i++)
                Thread.Sleep(10);
            service.Kill();
            // Only the summary is expected: the killed job reports no result and errors, and no
            // item lines.
            Assert.Equal("Iso job 0: canceled False, no result True, errors True\n", WaitFor(output));

            // With no drawing open the job ends without its messages.
            Application.DocumentManager.CloseDocument(Application.DocumentManager.MdiActiveDocument);
            job.Id = "J3";
            job.Overrides.A360DrawingFolderUrn = "urn:f3";
            output.GetStringBuilder().Clear();
            PnPIsoService.Start(JsonSerializer.Serialize(job));
            // The URN override is applied even when no messages are written, so its change to
            // urn:f3 marks the job as handled. The loop waits at most 600 × 100 ms, which is 60
            // seconds.
            for (int i = 0; i < 600 && IsoUserSettings.A360IsoDrawingFolderUrn != "urn:f3"; i++)
                Thread.Sleep(100);
            Assert.Equal("urn:f3", IsoUserSettings.A360IsoDrawingFolderUrn);
            Assert.Equal("", output.ToString());
            // A fresh lookup, because the earlier process was killed and this job started another.
            service = Assert.Single(Process.GetProcesses(), p => p.ProcessName.StartsWith("PnPIsoCommonGRP"));

            PnPIsoService.CloseIsoServiceProcess();
            // Closing the service must end its process within 10 seconds.
            Assert.True(service.WaitForExit(10000));
        }
        finally
        {
            // Restored in finally, so a failed assertion does not leave the cloud flag on or
            // Console.Out redirected for later tests.
            ISOUIUtils.CloudProject = false;
            Console.SetOut(console);
        }
    }

    private static string WaitFor(StringWriter output)
    {
        // Polls for at most 600 × 100 ms (60 seconds) for the summary line that every job ends
        // with. It returns all output so far even on a timeout, so the caller's assertion reports
        // the mismatch.
        for (int i = 0; i < 600 && !output.ToString().Contains("Iso job 0"); i++)
            Thread.Sleep(100);
        return output.ToString();
    }
}
