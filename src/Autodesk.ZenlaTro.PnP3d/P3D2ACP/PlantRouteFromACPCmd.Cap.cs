/*
 * The other half of PlantRouteFromACPCmd: the two native steps of a temporary continuation cap.
 */
namespace Autodesk.ZenlaTro.P3D2ACP
{
    internal partial class PlantRouteFromACPCmd
    {
        private unsafe bool CreateTempContinueCapSymbol(AcDbObjectId* symbolId)
        {
            return Module1.AcPp3dCreateTempContinueCapSymbol(symbolId);
        }

        private unsafe bool CreateTempContinueCapPart(AcDbObjectId* symbolId, AcDbObjectId* assetId, int* rowId)
        {
            return Module1.AcPp3dCreateTempContinueCapPart(symbolId, assetId, rowId);
        }
    }
}
