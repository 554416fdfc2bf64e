/*
 * Helpers of the iso UI: the cloud project flag, the UI texts from the part's resources, and the
 * reset of the ATR settings when the current style changes.
 */
using System.Resources;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public static class ISOUIUtils
    {
        private static readonly ResourceManager m_resources = new ResourceManager("Autodesk.ZenlaTro.PnP3dIsoUI.Resources", typeof(ISOUIUtils).Assembly);

        /// <summary>
        /// Whether the open project is kept in the cloud; the host sets it when it opens a project.
        /// </summary>
        public static bool CloudProject { get; set; }

        public static bool IsCloudProject()
        {
            return CloudProject;
        }

        public static string GetResourceString(string key)
        {
            return m_resources.GetString(key);
        }

        /// <summary>
        /// No ATR settings are held here: the ATR editor loads its own for the current style.
        /// </summary>
        public static void ResetATRSettingsMananger()
        {
        }
    }
}
