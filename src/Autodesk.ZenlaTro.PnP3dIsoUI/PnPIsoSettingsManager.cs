/*
 * Reads the settings of iso styles and keeps them per style name until they are refreshed or
 * cleared: the drafting configuration from the style's IsoConfig.xml and the client settings from
 * its ClientConfig.isf. A missing file gives empty settings, and the client settings always carry
 * the style's name.
 */
using System.Collections.Generic;

using Autodesk.ZenlaTro.Iso.Config;
using Autodesk.ZenlaTro.PnP3dIsoDbx;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class PnPIsoTypeSettings
    {
        public IsoConfigDefinition IsoConfigSettings { get; set; }

        public PnPClientIsoSettings IsoClientSettings { get; set; }
    }

    public class PnPIsoSettingsManager
    {
        private readonly Dictionary<string, PnPIsoTypeSettings> m_settings = new Dictionary<string, PnPIsoTypeSettings>();

        public PnPIsoTypeSettings LoadIsoSettings(string isoStyleName)
        {
            PnPIsoTypeSettings settings;
            if (!m_settings.TryGetValue(isoStyleName, out settings))
            {
                settings = RefreshIsoSettings(isoStyleName);
            }

            return settings;
        }

        public PnPIsoTypeSettings RefreshIsoSettings(string isoStyleName)
        {
            string configFilePath = PnPIsoFilePathsManager.GetIsoConfigFilePath(isoStyleName);
            bool bClientConfigExists;
            string clientConfigFilePath = PnPIsoFilePathsManager.GetClientConfigFilePath(isoStyleName, out bClientConfigExists);

            PnPIsoTypeSettings settings = new PnPIsoTypeSettings();
            settings.IsoConfigSettings = configFilePath != null ? Iso.Util.Deserialize<IsoConfigDefinition>(configFilePath) : new IsoConfigDefinition();
            settings.IsoClientSettings = bClientConfigExists ? Iso.Util.Deserialize<PnPClientIsoSettings>(clientConfigFilePath) : new PnPClientIsoSettings();
            settings.IsoClientSettings.IsoStyleName = isoStyleName;

            m_settings[isoStyleName] = settings;
            return settings;
        }

        public void ClearIsoSettings()
        {
            m_settings.Clear();
        }
    }
}
