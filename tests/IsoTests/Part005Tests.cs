using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.ZenlaTro.Iso.Common;
using Autodesk.ZenlaTro.PnP3dIsoUI;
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
