// Stand-in for the iso library's controller, which carries the configuration a generator works
// from.
using Autodesk.ZenlaTro.Iso.Config;

namespace Autodesk.ZenlaTro.Iso.Core
{
    public abstract class Controller
    {
        public ControllerConfig Config { get; } = new ControllerConfig();
    }

    public class ControllerConfig
    {
        public IsoConfigDefinition Settings { get; set; }
    }
}
