// Stand-in for the CAD host's drawing database: plain, in memory.
using System;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database : IDisposable
    {
        public Database() : this(true, false) { }

        public Database(bool buildDefaultDrawing, bool noDocument) { }

        public string Filename { get; internal set; } = "";

        public void Dispose() { }
    }
}
