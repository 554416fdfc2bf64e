// Stand-in for the plant content library's metadata of one script parameter: name, type, tips and
// its default, in general and for given pipe outside diameters.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dACPParam
    {
        public PnP3dACPParam(string name, string type, string defaultValue)
        {
            ParamName = name;
            ParamType = type;
            DefaultValue = defaultValue;
        }

        public string ParamName { get; }
        public string ParamType { get; }
        public string DefaultValue { get; }
        public string LongTip { get; set; }
        public Dictionary<double, string> DefaultsByOD { get; } = new Dictionary<double, string>();
    }
}
