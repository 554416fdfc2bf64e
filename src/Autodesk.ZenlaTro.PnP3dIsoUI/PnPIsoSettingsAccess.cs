/*
 * Keeps the settings of the most recently opened iso style in static state and hands out a pair of
 * interactors for it, cached per style name. Load, Reload or Set must run for a style before the
 * interactor properties are read, because those look up LastOpenedIsoStyle in the cache. Clean
 * empties everything. Project units and the current dimension theme are also resolved here.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.Iso.Config;

using PlantApp = Autodesk.ZenlaTro.PlantInstance.PlantApplication;
using Autodesk.ZenlaTro.P3dProjectParts;
using Autodesk.ZenlaTro.PlantInstance;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public static class PnPIsoSettingsAccess
    {
        public static PnPIsoSettingsManager IsoSettingsManager { get; } = new PnPIsoSettingsManager();

        private static PnPIsoTypeSettings m_currentSettings;

        /// <summary>
        /// Keyed by style name using the dictionary's default case-sensitive comparison; both
        /// interactors in a pair wrap the same settings object.
        /// </summary>
        private static readonly Dictionary<string, (IsoSettingsInteractor, ClientIsoSettingsInteractor)> m_interactors = new ();

        /// <summary>
        /// Makes the style current and loads its settings on every call, but builds its interactors
        /// only the first time the name is seen. An empty name changes nothing.
        /// </summary>
        public static void Load(string isoStyleName)
        {
            if (string.IsNullOrEmpty(isoStyleName))
            {
                return;
            }
            //Iso styles are unique based on project. so no need to check anything here!
            LastOpenedIsoStyle = isoStyleName;
            m_currentSettings = IsoSettingsManager.LoadIsoSettings(isoStyleName);

            if (!m_interactors.ContainsKey(isoStyleName))
            {
                m_interactors[isoStyleName] = (new IsoSettingsInteractor(m_currentSettings), 
                    new ClientIsoSettingsInteractor(m_currentSettings.IsoClientSettings));
            }

            ISOUIUtils.ResetATRSettingsMananger();
        }

        /// <summary>
        /// Unlike Load, always replaces the cached interactors with ones that wrap the refreshed
        /// settings.
        /// </summary>
        public static void Reload(string isoStyleName)
        {
            LastOpenedIsoStyle = isoStyleName;
            m_currentSettings = IsoSettingsManager.RefreshIsoSettings(isoStyleName);

            m_interactors[isoStyleName] = (new IsoSettingsInteractor(m_currentSettings),
                new ClientIsoSettingsInteractor(m_currentSettings.IsoClientSettings));

            ISOUIUtils.ResetATRSettingsMananger();
        }

        /// <summary>
        /// Installs settings supplied by the caller as current and replaces that style's cached
        /// interactors.
        /// </summary>
        public static void Set(string isoStyleName, PnPIsoTypeSettings settings)
        {
            LastOpenedIsoStyle = isoStyleName;
            m_currentSettings = settings;

            m_interactors[isoStyleName] = (new IsoSettingsInteractor(m_currentSettings),
                new ClientIsoSettingsInteractor(m_currentSettings.IsoClientSettings));
        }

        public static void Clean()
        {
            m_projectUnit = Autodesk.ZenlaTro.ProjectManager.ProjectUnitsType.MetricUS;

            m_currentSettings = null;
            m_interactors.Clear();
            IsoSettingsManager.ClearIsoSettings();
        }

        public static IsoSettingsInteractor IsoSettingsInteractor
        {
            get
            {
                // Throws when the last opened style has no cached pair, for example after Clean or
                // before any style was loaded.
                return m_interactors[LastOpenedIsoStyle].Item1; 
            }
        }

        public static ClientIsoSettingsInteractor ClientIsoSettingsInteractor
        {
            get
            {
                return m_interactors[LastOpenedIsoStyle].Item2;
            }
        }

        public static PnPIsoTypeSettings CurrentIsoTypeSettings
        {
            get
            {
                return m_currentSettings;
            }
        }

        private static ProjectUnitsType m_projectUnit = ProjectUnitsType.MetricUS;
        public static ProjectUnitsType ProjectUnit
        {
            get
            {
                // MetricUS also serves as the not-yet-read marker, so the piping project is
                // queried until it reports a different unit. A project whose unit really is
                // MetricUS is therefore queried on every read.
                if(m_projectUnit == ProjectUnitsType.MetricUS)
                {
                    var pipingProject = PlantInstance.PlantApplication.ProjectPart("Piping") as Autodesk.ZenlaTro.P3dProjectParts.PipingProject;
                    if (pipingProject != null)
                    {
                        m_projectUnit = pipingProject.ProjectUnitsType;
                    }
                }
                return m_projectUnit;
            }
        }

        public static IsoConfig CurrentTheme
        {
            get
            {
                // Picks the theme named LastOpenedDimensionTheme, otherwise the first theme,
                // otherwise null; a style must already be loaded.
                return m_currentSettings.IsoConfigSettings.Themes.FirstOrDefault(c => c.Name == LastOpenedDimensionTheme) ?? m_currentSettings.IsoConfigSettings.Themes.FirstOrDefault();
            }
        }

        public static string LastOpenedIsoStyle { get; private set; }

        public static string LastOpenedDimensionTheme { get; set; }
    }
}
