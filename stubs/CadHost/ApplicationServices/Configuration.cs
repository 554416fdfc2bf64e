// Stand-in for the CAD host's user configuration: the current profile as a tree of sections, each
// with named property values and named subsections, kept in memory for the run.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class UserConfigurationManager
    {
        private readonly ConfigurationSection m_profile = new ConfigurationSection();

        public IConfigurationSection OpenCurrentProfile()
        {
            return m_profile;
        }
    }

    public interface IConfigurationSection : IDisposable
    {
        bool ContainsSubsection(string name);
        IConfigurationSection OpenSubsection(string name);
        IConfigurationSection CreateSubsection(string name);
        object ReadProperty(string name, object defaultValue);
        void WriteProperty(string name, string value);
        void WriteProperty(string name, int value);
    }

    internal class ConfigurationSection : IConfigurationSection
    {
        private readonly Dictionary<string, ConfigurationSection> m_sections = new Dictionary<string, ConfigurationSection>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public bool ContainsSubsection(string name) => m_sections.ContainsKey(name);

        /// <summary>The subsection; a missing one throws KeyNotFoundException.</summary>
        public IConfigurationSection OpenSubsection(string name) => m_sections[name];

        /// <summary>The subsection, made when it does not exist yet.</summary>
        public IConfigurationSection CreateSubsection(string name)
        {
            if (!m_sections.ContainsKey(name))
                m_sections[name] = new ConfigurationSection();
            return m_sections[name];
        }

        public object ReadProperty(string name, object defaultValue)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public void WriteProperty(string name, string value) => m_values[name] = value;

        public void WriteProperty(string name, int value) => m_values[name] = value;

        public void Dispose() { }
    }
}
