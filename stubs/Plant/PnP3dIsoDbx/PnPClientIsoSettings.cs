// Stand-in for the plant application's client iso settings of a style (ClientConfig.isf): folders,
// date and support options, parameter groups, connection texts and a table of named paths, all
// kept in the file.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.PnP3dIsoDbx
{
    public class PnPClientIsoSettings
    {
        public enum DateStyle
        {
            DayOfMonthMonthYear,
        }

        private readonly Dictionary<string, string> m_paths = new Dictionary<string, string>();

        public string IsoStyleName { get; set; }
        public string StyleFilesDirectory { get; set; }
        public string ProdOutputDirectory { get; set; }
        public string QuickOutputDirectory { get; set; }
        public string IsoSamplePcfPath { get; set; }
        public string PCFsOutputDirectory { get; set; }
        public string CustomExistingStatus { get; set; }
        public DateStyle DateFormat { get; set; }
        public bool UseFourDigitYearFormat { get; set; }
        public bool DisplaySupport { get; set; }
        public PnPIsoLDSParameters IsoLDS { get; set; }
        public PnPIsoCutbackElbowsParameters IsoCutbackElbows { get; set; }
        public PnPIsoFixedLengthPipeParameters IsoFixedLengthPipes { get; set; }
        public PnPIsoBOMColumns IsoBOMColumns { get; set; }
        public PnPIsoBOMDescriptions IsoBOMDescriptions { get; set; }
        public List<ConnectionText> ConnectionsTexts { get; set; } = new List<ConnectionText>();

        /// <summary>The table of named paths as the file holds it.</summary>
        public NamedPath[] Paths
        {
            get => m_paths.Select(path => new NamedPath { Name = path.Key, Value = path.Value }).ToArray();
            set
            {
                m_paths.Clear();
                foreach (NamedPath path in value)
                    m_paths[path.Name] = path.Value;
            }
        }

        public string GetPath(string key)
        {
            return m_paths.TryGetValue(key, out string path) ? path : null;
        }

        public void AddPath(string key, string path)
        {
            m_paths[key] = path;
        }
    }

    public class NamedPath
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class PnPIsoLDSParameters
    {
        public bool UseLDS { get; set; }
    }

    public class PnPIsoCutbackElbowsParameters
    {
        public bool SeparateLine { get; set; }
        public DescriptionFormat Format { get; set; }
        public string Description { get; set; }
    }

    public class PnPIsoFixedLengthPipeParameters
    {
        public bool SeparateLineForCustomPipe { get; set; }
        public DescriptionFormat CustomPipeFormat { get; set; }
        public string CustomPipeDescription { get; set; }
    }

    public class PnPIsoBOMColumns
    {
        public bool UseSingleSCHColumn { get; set; }
    }

    public class PnPIsoBOMDescriptions
    {
        public BOMLongDescriptionType DescriptionType { get; set; }
    }

    public enum DescriptionFormat
    {
        Both,
    }

    public enum BOMLongDescriptionType
    {
        None,
    }

    public class ConnectionText
    {
        public string ShowCoordsName { get; set; }
        public StringCollection PropertyFields { get; set; }
        public string Format { get; set; }
        public bool Modified { get; set; }
    }

    public static class ConstantStrings
    {
        public const string LDSFILE = "LDSFile";
        public const string LDTFILE = "LDTFile";
    }
}
