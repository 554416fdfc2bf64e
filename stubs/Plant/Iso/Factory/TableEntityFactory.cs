// Stand-in for the iso library's table entity factory: the application name under which drawn
// table template entities carry their table type.
namespace Autodesk.ZenlaTro.Iso.Factory
{
    public static class TableEntityFactory
    {
        public static string TableTemplateRegAppName => "PnPIsoTableTemplate";
    }
}
