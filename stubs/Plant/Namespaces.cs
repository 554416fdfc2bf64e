// Namespaces of the plant application's libraries that the parts import without using a type of them.
namespace Autodesk.ZenlaTro.PnPDatalinksSchema { internal static class Placeholder { } }
