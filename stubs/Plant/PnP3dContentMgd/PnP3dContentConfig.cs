// Stand-in for the plant content library's configuration: the folders of the common content pack.
namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dContentConfig
    {
        private static readonly PnP3dContentConfig s_instance = new PnP3dContentConfig();

        public static PnP3dContentConfig GetInstance()
        {
            return s_instance;
        }

        public ContentPack CPackCommon { get; } = new ContentPack();
    }

    public partial class ContentPack
    {
        public string Path { get; set; }
        public string CustomPartsSepcsFolderPath { get; set; }
    }
}
