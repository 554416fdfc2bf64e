/*
 * Names one dimension anchor with its filter string, on/off switch and end-point type.
 */
namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class DimensionAnchorInfo
    {
        public string Name { get; set; }
        public string Filter { get; set; }
        public bool Enabled { get; set; }
        public IsoSettingsInteractor.DimensionOptionsUI EndPointType { get; set; }
    }
}
