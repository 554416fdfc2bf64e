/*
 * The kinds of pipe support, and the name of the catalog property that states a support part's kind.
 */
namespace Autodesk.ZenlaTro.PnP3dPipeSupport
{
    public enum SupportType
    {
        eSupport,
        eCustom,
        eDummyLeg,
        eTrapezeBar,
        eVerticalSupport,
        eBaseSupport,
    }

    public static class Constants
    {
        public const string SupportType = "SupportType";
    }
}
