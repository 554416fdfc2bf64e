// Namespaces of the CAD host's API that the parts import without using a type of them.
namespace Autodesk.AutoCAD.Colors { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.GraphicsInterface { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.Internal { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.Internal.PropertyInspector { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.Interop { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.Interop.Common { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.PlottingServices { internal static class Placeholder { } }
namespace Autodesk.AutoCAD.Windows { internal static class Placeholder { } }
namespace Autodesk.Gis.Map.Utilities { internal static class Placeholder { } }
