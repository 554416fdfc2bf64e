// Stand-in for the plant 3D pipe entity: a new one, with nothing of its own.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dObjects
{
    public partial class Pipe : Entity
    {
        public Pipe() { }
    }
}
