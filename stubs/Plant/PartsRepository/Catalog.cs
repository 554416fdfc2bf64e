// Stand-in for the plant parts library's catalogs: a repository kept in memory under its catalog
// file's path for the run, its parts by size record GUID, its own data store (such as the table
// that maps old size record ids to new ones), and the linear unit of a part.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        private static readonly Dictionary<string, PartsRepository> s_catalogs = new Dictionary<string, PartsRepository>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, Part> m_parts = new Dictionary<Guid, Part>();

        public PartsRepository() { }

        /// <summary>A repository kept as the catalog of that file.</summary>
        public PartsRepository(string fileName)
        {
            s_catalogs[Path.GetFullPath(fileName)] = this;
        }

        public PnPDatabase Database { get; } = new PnPDatabase();

        /// <summary>The catalog of the file; a file with none throws FileNotFoundException.</summary>
        public static PartsRepository Open(string fileName)
        {
            PartsRepository repository;
            if (fileName == null || !s_catalogs.TryGetValue(Path.GetFullPath(fileName), out repository))
                throw new FileNotFoundException("No catalog", fileName);
            return repository;
        }

        public void Add(Guid sizeRecordId, Part part)
        {
            m_parts[sizeRecordId] = part;
        }

        public Part FindPart(Guid sizeRecordId)
        {
            Part part;
            return m_parts.TryGetValue(sizeRecordId, out part) ? part : null;
        }

        /// <summary>The part of the size record id as text, or null (also for text that is no GUID).</summary>
        public Part FindPart(string sizeRecordId)
        {
            Guid id;
            return Guid.TryParse(sizeRecordId, out id) ? FindPart(id) : null;
        }

        /// <summary>The catalog stays kept for its file, as it is on disk.</summary>
        public void Close() { }
    }

    public partial class Part
    {
        public Units LinearUnit { get; set; }
    }
}
