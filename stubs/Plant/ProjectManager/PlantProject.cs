// Stand-in for the plant application's project manager: a plant project, read from its project
// file, with its parts and its string table (the display names of the parts' classes and
// properties).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.P3dProjectParts;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public partial class PlantProject
    {
        internal PlantProject(string fileName)
        {
            FileName = fileName;
            foreach (XElement part in XDocument.Load(fileName).Root.Elements("Part"))
            {
                string name = (string)part.Attribute("Name");
                Project project;
                if (string.Equals(name, "PnId", StringComparison.OrdinalIgnoreCase))
                    project = new PnIdProject(this, part);
                else if (string.Equals(name, "Piping", StringComparison.OrdinalIgnoreCase))
                    project = new PipingProject(this, part);
                else
                    project = new Project(this, part);
                ProjectParts.Add(name, project);
            }
        }

        /// <summary>The project file's full path.</summary>
        public string FileName { get; }

        public ProjectPartCollection ProjectParts { get; } = new ProjectPartCollection();

        public string ProjectPartName(Project part)
        {
            return ProjectParts.NameOf(part);
        }

        public AppStringTableReader GetStringTableReader()
        {
            return new AppStringTableReader(this);
        }

        internal void Close()
        {
            foreach (Project part in ProjectParts)
                part.m_loaded = false;
        }
    }

    public class ProjectPartCollection : IEnumerable<Project>
    {
        private readonly List<KeyValuePair<string, Project>> m_parts = new List<KeyValuePair<string, Project>>();

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        /// <summary>The part of that name (any case), or null.</summary>
        public Project this[string name] => m_parts.Find(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        internal void Add(string name, Project part)
        {
            m_parts.Add(new KeyValuePair<string, Project>(name, part));
        }

        internal string NameOf(Project part)
        {
            return m_parts.Find(p => p.Value == part).Key;
        }

        public IEnumerator<Project> GetEnumerator()
        {
            foreach (KeyValuePair<string, Project> part in m_parts)
                yield return part.Value;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Display names: a class's is its table's DisplayName attribute, a property's its column's DisplayName.</summary>
    public class AppStringTableReader
    {
        public enum StringTableType
        {
            Classes,
            PROPERTYDEFINITION
        }

        private readonly PlantProject m_project;

        internal AppStringTableReader(PlantProject project)
        {
            m_project = project;
        }

        public bool FindLocalizedString(StringTableType type, string name, ref string text)
        {
            return FindLocalizedString(type, name, name, ref text);
        }

        public bool FindLocalizedString(StringTableType type, string tableName, string name, ref string text)
        {
            foreach (Project part in m_project.ProjectParts)
            {
                PnPTables tables = part.DataLinksManager.GetPnPDatabase().Tables;
                string found = type == StringTableType.Classes
                    ? tables[name]?.GetTableAttributeValue("DisplayName")
                    : tables[tableName]?.AllColumns[name]?.DisplayName;
                if (!string.IsNullOrEmpty(found))
                {
                    text = found;
                    return true;
                }
            }
            return false;
        }
    }
}
