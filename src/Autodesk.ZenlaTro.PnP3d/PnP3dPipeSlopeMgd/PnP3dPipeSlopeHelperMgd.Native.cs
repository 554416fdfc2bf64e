/*
 * The other half of the slope helper wrapper: the slope modes, which match the native helper's, and
 * the native helper's destruction and release.
 */
namespace Autodesk.ZenlaTro.PnP3dPipeSlopeMgd
{
    public partial class PnP3dPipeSlopeHelperMgd
    {
        public enum SlopeMode
        {
            kFromStart = AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper.SlopeMode.kFromStart,
            kFromEnd = AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper.SlopeMode.kFromEnd,
        }

        private static unsafe void DestroyImpObj(AcPp3dPipingUIUtils.PnP3dPipeSlopeHelper* pUmObj)
        {
            pUmObj->__dtor();
        }

        private static unsafe void DeleteImpObj(void* pUmObj, ulong size)
        {
            Module1.delete(pUmObj, size);
        }
    }
}
