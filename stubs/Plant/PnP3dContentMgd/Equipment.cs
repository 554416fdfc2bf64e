// Stand-in for the plant content library's pieces for equipment: the equipment package folder of
// a content pack and the short tip (display name) of a script parameter.
namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class ContentPack
    {
        public string EquipmentFolderPath { get; set; }
    }

    public partial class PnP3dACPParam
    {
        public string ShortTip { get; set; }
    }
}
