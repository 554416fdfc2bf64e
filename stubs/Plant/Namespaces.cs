// Namespaces of the plant application's libraries that the parts import without using a type of them.
namespace Autodesk.ZenlaTro.PnPDatalinksSchema { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PartsDataManager { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PartsRepository.Parts { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PrjDb { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PnPCommonDbx { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PlantObjects { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.Utilities { internal static class Placeholder { } }
namespace Autodesk.ComplexStrings { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.ParameterExpressions { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PnPSchema { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PnPStandardComponents { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.ProjectData { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.ComponentObject { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PnPDataObjects { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PnPObjects { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.PnPBase { internal static class Placeholder { } }
namespace Autodesk.ZenlaTro.Draw3d { internal static class Placeholder { } }
