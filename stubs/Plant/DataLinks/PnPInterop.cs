// Stand-in for the plant application's interop entry: the data links managers of the current
// project's diagram (PnId) and 3D (Piping) parts.
using Autodesk.ZenlaTro.PlantInstance;

namespace Autodesk.ZenlaTro.DataLinks
{
    public static class PnPInterop
    {
        public static DataLinksManager GetPIDLinksManager() => PlantApplication.ProjectPart("PnId")?.DataLinksManager;

        public static DataLinksManager Get3dLinksManager() => PlantApplication.ProjectPart("Piping")?.DataLinksManager;
    }
}
