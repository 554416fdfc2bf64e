// Stand-in for the iso library's job model: a job of items, each an input file and the drawings
// made from it, carried as JSON between the host and the iso job service.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.Iso.Common
{
    public class Job
    {
        public string Id { get; set; }
        public List<JobItem> Items { get; set; }
        public string LogFilePath { get; set; }
        public JobOverrides Overrides { get; set; }
    }

    public class JobItem
    {
        public string Id { get; set; }
        public string InputFilePath { get; set; }
        public IEnumerable<string> GeneratedFiles { get; set; }
        public bool IsCanceled { get; set; }
        public bool ErrorsEncountered { get; set; }
    }

    public class JobOverrides
    {
        public string A360DrawingFolderUrn { get; set; }
    }
}
