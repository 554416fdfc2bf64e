using System;
using System.IO;
using Autodesk.ZenlaTro.PlantInstance;

namespace Tests
{
    /// <summary>A plant project of the given parts in a new temporary folder, open until disposed.</summary>
    public sealed class TempProject : IDisposable
    {
        public TempProject(string parts)
        {
            Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "P1");
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "Project.xml"), "<Project>" + parts + "</Project>");
            PlantApplication.OpenProject(Dir);
        }

        public string Dir { get; }

        public string In(params string[] names) => Path.Combine(Dir, Path.Combine(names));

        public void Dispose() => PlantApplication.CloseProject();
    }
}
