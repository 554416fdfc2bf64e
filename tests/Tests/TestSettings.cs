using Xunit;

// The stand-in host is one process-wide application (documents, project, console), so tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
