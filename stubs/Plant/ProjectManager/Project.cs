// Stand-in for the plant application's project manager: a project part of the open plant project
// (its folders, its drawings and its data links), and the project files it lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public enum ProjectUnitsType
    {
        Imperial,
        Metric,
        MetricUS
    }

    public enum PnidStandard
    {
        Unknown,
        Isa,
        Iso,
        Din,
        Jis,
        General
    }

    public partial class Project
    {
        private readonly List<PnPProjectDrawing> m_drawings = new List<PnPProjectDrawing>();
        internal bool m_loaded = true;

        /// <summary>Reads a Part element: its drawings (paths relative to the part's drawing folder) and its data.</summary>
        internal Project(PlantProject owner, XElement part)
        {
            OwnerPlantProject = owner;
            ProjectDirectory = Path.GetDirectoryName(owner.FileName);
            ProjectDwgDirectory = Path.Combine(ProjectDirectory, (string)part.Attribute("Name"));
            foreach (XElement drawing in part.Elements("Drawing"))
            {
                string path = Path.GetFullPath(Path.Combine(ProjectDwgDirectory, (string)drawing.Attribute("Path")));
                m_drawings.Add(new PnPProjectDrawing(path, (string)drawing.Attribute("Guid"), (int)drawing.Attribute("Id")));
            }
            DataLinksManager = new DataLinksManager(this, part);
        }

        public PlantProject OwnerPlantProject { get; }

        public string ProjectDirectory { get; }

        public string ProjectDwgDirectory { get; }

        public DataLinksManager DataLinksManager { get; }

        public bool SuppressTimestampChecks { get; set; }

        public bool Isloaded()
        {
            return m_loaded;
        }

        /// <summary>The drawing with that GUID, or null.</summary>
        public PnPProjectDrawing GetDwgFile(string guid)
        {
            return m_drawings.Find(d => string.Equals(d.Guid, guid, StringComparison.OrdinalIgnoreCase));
        }

        public List<PnPProjectDrawing> GetPnPDrawingFiles()
        {
            return new List<PnPProjectDrawing>(m_drawings);
        }

        public string GetLocalResolvedFilePath(PnPProjectFile file)
        {
            return file.AbsoluteFileName;
        }

        /// <summary>A path under the project folder, or "" when the part's attribute is absent.</summary>
        internal string PathAttribute(XElement part, string name)
        {
            string path = (string)part.Attribute(name);
            return path == null ? "" : Path.GetFullPath(Path.Combine(ProjectDirectory, path));
        }
    }

    public class PnPProjectFile
    {
        internal PnPProjectFile(string absoluteFileName)
        {
            AbsoluteFileName = absoluteFileName;
        }

        public string AbsoluteFileName { get; }
    }

    public class PnPProjectDrawing : PnPProjectFile
    {
        internal PnPProjectDrawing(string absoluteFileName, string guid, int drawingId) : base(absoluteFileName)
        {
            Guid = guid;
            DrawingId = drawingId;
        }

        public string Guid { get; }

        public int DrawingId { get; }
    }

    public partial class PnIdProject : Project
    {
        internal PnIdProject(PlantProject owner, XElement part) : base(owner, part)
        {
            string standard = (string)part.Attribute("PnidStandard");
            PnidStandard = standard == null ? PnidStandard.Unknown : (PnidStandard)Enum.Parse(typeof(PnidStandard), standard, true);
            SymbolAndStyleCacheFile = PathAttribute(part, "SymbolAndStyleCacheFile");
        }

        public PnidStandard PnidStandard { get; }

        public string SymbolAndStyleCacheFile { get; }
    }
}
