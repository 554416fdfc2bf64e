// Stand-in for the plant content library's metadata of one parametric script: its parameters and
// the number of ports it connects.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dACPScript
    {
        public PnP3dACPScript(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public int ConnPortNum { get; set; }
        public List<PnP3dACPParam> Params { get; } = new List<PnP3dACPParam>();
    }
}
