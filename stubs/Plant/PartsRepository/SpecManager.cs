// Stand-in for the plant spec manager: the loaded spec repositories of the project, by spec name.
using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class SpecManager
    {
        private static readonly SpecManager s_manager = new SpecManager();
        private readonly Dictionary<string, PartsRepository> m_repositories = new Dictionary<string, PartsRepository>(StringComparer.OrdinalIgnoreCase);

        public static SpecManager GetSpecManager()
        {
            return s_manager;
        }

        /// <summary>Loads a repository under a spec name; null unloads the spec.</summary>
        public void Add(string specName, PartsRepository repository)
        {
            m_repositories[specName] = repository;
        }

        public PartsRepository GetRepository(string specName)
        {
            PartsRepository repository;
            return m_repositories.TryGetValue(specName, out repository) ? repository : null;
        }
    }
}
