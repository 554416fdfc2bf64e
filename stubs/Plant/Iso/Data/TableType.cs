// Stand-in for the iso library's report table kinds and layouts.
namespace Autodesk.ZenlaTro.Iso.Data
{
    public enum TableType
    {
        FitResource,
        BillOfMaterial,
    }

    public enum LayoutOption
    {
        None,
    }
}
