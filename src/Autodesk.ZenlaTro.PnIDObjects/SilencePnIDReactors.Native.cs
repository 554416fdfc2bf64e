/*
 * Silences the P&ID reactors from construction until ReleaseReactors. A second release does
 * nothing, so that an outer scope stays silent.
 */
namespace Autodesk.ZenlaTro.PnIDObjects;

public partial class SilencePnIDReactors
{
    private bool m_silenced;

    public SilencePnIDReactors()
    {
        PInvoke.silencePnIDReactors();
        m_silenced = true;
    }

    private void ReleaseReactors()
    {
        if (m_silenced)
        {
            m_silenced = false;
            PInvoke.releasePnIDReactors();
        }
    }
}
