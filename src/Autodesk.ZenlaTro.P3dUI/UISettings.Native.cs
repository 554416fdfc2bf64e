/*
 * The other half of UISettings: the constructor takes the native routing UI settings and adds a
 * reactor to them that raises OnSettingChanged for each change; ReleaseNativeObjects removes the
 * reactor and lets both native objects go.
 */
namespace Autodesk.ZenlaTro.P3dUI
{
    public partial class UISettings
    {
        public unsafe UISettings()
        {
            this.m_pUISettings = Module1.AcPp3dGetUISettings();
            this.m_pReactor = Module1.AcPp3dAddUISettingsReactor(this.m_pUISettings, type => this.RaiseSettingChanged((SettingType)type));
        }

        private unsafe void ReleaseNativeObjects()
        {
            if (this.m_pReactor != null)
            {
                Module1.AcPp3dRemoveUISettingsReactor(this.m_pUISettings, this.m_pReactor);
                this.m_pReactor = null;
            }
            if (this.m_pUISettings != null)
            {
                Module1.AcPp3dReleaseUISettings(this.m_pUISettings);
                this.m_pUISettings = null;
            }
        }
    }
}
