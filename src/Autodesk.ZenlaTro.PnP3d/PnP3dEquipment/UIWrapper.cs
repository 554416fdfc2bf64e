/*
 * Static facade that the equipment UI calls instead of the native layer. It reads the Piping
 * project part for the data links manager and the project directory. Nozzle repository,
 * configuration section, snapshot folder, registry settings and instance lookups are forwarded to
 * the EquipmentHelper held in m_EquipmentHelper. All state lives in public static fields that the
 * static constructor clears, so m_EquipmentHelper must be assigned before any forwarding member is
 * used, or those members throw NullReferenceException. saveBlob and getBlob call static
 * EquipmentHelper methods instead, so they do not need that field.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.ProjectManager;
using System.Runtime.InteropServices;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    /// <summary>
    /// Exported wrapper class to UI, to allow it to disassociate from the unmanaged component.
    /// </summary>
    public class UIWrapper
    {
        /// <summary>
        /// Gets the datalinks manager for the active project.
        /// </summary>
        static public DataLinksManager GetDataLinksManager()
        {
            // Looks up the Piping project part on every call; nothing is cached here.
            return PlantApplication.ProjectPart("Piping").DataLinksManager;
        }

        /// <summary>
        /// Retrieves the nozzle repository.
        /// </summary>
        static public PartsRepository.PartsRepository GetRepository()
        {
            // Needs m_EquipmentHelper to be assigned first, because it is null after the static
            // constructor.
            return m_EquipmentHelper.NozzleRepository;
        }

        /// <summary>
        /// Get directory where project are stored on hard drive.
        /// </summary>
        /// <returns>The path to the current project directory</returns>
        static public string GetProjectDirectory()
        {
            // Uses the same Piping part lookup as GetDataLinksManager and returns that part's
            // ProjectDirectory.
            return PlantApplication.ProjectPart("Piping").ProjectDirectory;
        }

        /// <summary>
        /// Returns the base directory the program is installed under.
        /// </summary>
        static public string GetBaseDirectory()
        {
            // Returns null until something assigns m_baseDirectory, because the static constructor
            // clears it.
            return UIWrapper.m_baseDirectory;
        }

        /// <summary>
        /// Exports the EquipType to a blob, and stores it in the block entity.
        /// </summary>
        /// <param name="eqt">The equipment type to export.</param>
        /// <param name="blockID">The Block into which to export to.</param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        static public bool saveBlob(EquipmentType eqt, AcDbObjectId blockID)
        {
            // Calls the static EquipmentHelper.saveBlob, not the m_EquipmentHelper instance, and
            // returns its result unchanged.
            return EquipmentHelper.saveBlob(eqt, blockID);
        }

        /// <summary>
        /// Imports data from the blob, assigning it to the EquipType returned.
        /// </summary>
        /// <param name="equipID">The equipment block to gather the blob from</param>
        /// <param name="blockID">The part the nozzle is on.</param>
        /// <returns></returns>
        static public EquipmentType getBlob(AcDbObjectId equipID, AcDbObjectId blockID)
        {
            return EquipmentHelper.getBlob(equipID, blockID);
        }

        /// <summary>
        /// Gets or sets the nozzle property overwrites.
        /// </summary>
        static public Dictionary<string, string> NozzlePropertyOverwrites
        {
            get
            {
                // Returns the stored dictionary reference itself, so a caller that edits its
                // entries changes the shared copy; it is null until set.
                return m_NozzlePropertyOverwrites;
            }
            set
            {
                m_NozzlePropertyOverwrites = value;
            }
        }

        /// <summary>
        /// Gets or sets if this command was called from the context menu
        /// </summary>
        static public bool IsContextMenuCall
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // A plain shared flag that starts false; nothing in this class resets it after a
                // command, so callers set and clear it.
                return m_contextMenuCall;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_contextMenuCall = value;
            }
        }

        /// <summary>
        /// Gets or sets if there is an equipment command active.
        /// An equipment command can be a create/edit command or the configuration command.
        /// </summary>
        static public bool IsEquipmentCommandActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Shared by all callers; it starts false and changes only through this setter or
                // the public field.
                return m_bEquipmentCommandActive;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_bEquipmentCommandActive = value;
            }
        }

        /// <summary>
        /// Retrieves the current settings for an Equipment based on the settings of a model.
        /// </summary>
        /// <param name="equipID">Equipment to retrieve settings from</param>
        public static EquipmentType retrieveFromInstance(ObjectId equipID)
        {
            // Delegates to the helper instance, which must already be set.
            return m_EquipmentHelper.RetrieveEquipmentFromInstance(equipID);
        }

        /// <summary>
        /// Resets the picking queue, removing any existing pick state.
        /// </summary>
        public static void clearPickFirstSet()
        {
            // Passing 0 for both selection sets clears the current pickfirst and grip selection.
            Module1.acedSSSetFirst(0, 0);
        }

        /// <summary>
        /// Gets the equipment configuration section, or creates it if necessary
        /// </summary>
        /// <param name="createIfNeeded">Set to true to generate a new section even if one doesn't exist.</param>
        /// <returns>The configuration section.</returns>
        public static IConfigurationSection GetConfigurationSection([MarshalAs(UnmanagedType.U1)] bool createIfNeeded)
        {
            // createIfNeeded is passed straight through, so the helper alone decides whether a new
            // section is made.
            return m_EquipmentHelper.GetConfigurationSection(createIfNeeded);
        }
        /// <summary>
        /// Gets the directory where equipment configuration information is cached
        /// </summary>
        public static string GetSnapshotDirectory()
        {
            return m_EquipmentHelper.EquipmentTemplateFolder;
        }

        /// <summary>
        /// Sets the directory for equipment configuration caching
        /// </summary>
        /// <param name="path">Directory to cache equipment configuration information in</param>
        public static void SetSnapshotDirectory(string path)
        {
            // Overwrites the helper's EquipmentTemplateFolder, which GetSnapshotDirectory then
            // returns.
            m_EquipmentHelper.EquipmentTemplateFolder = path;
        }

        /// <summary>
        /// Saves the current settings for an equipment into the windows registry.
        /// </summary>
        /// <param name="eqt">Equipment to save settings for</param>
        public static void SaveSettings(EquipmentType eqt)
        {
            // SaveSettings and RetrieveSettings work as a pair: what SaveToRegistry writes for an
            // equipment type, LoadFromRegistry reads back into eqt.
            m_EquipmentHelper.SaveToRegistry(eqt);
        }

        /// <summary>
        /// Retrieves the settings for an equipment from the windows registry.
        /// </summary>
        /// <param name="eqt">Equipment to retrieve information for</param>
        public static void RetrieveSettings(EquipmentType eqt)
        {
            m_EquipmentHelper.LoadFromRegistry(eqt);
        }

        static unsafe UIWrapper()
        {
            // Resets every static field before the class is first used: pointers, references and
            // strings to null, the snapshot block scale to 1.0, the current port index to -1 and
            // both flags to false.
            UIWrapper.m_equipIDs = null;
            UIWrapper.equipmentUICommands = null;
            UIWrapper.m_selectedType = null;
            UIWrapper.m_selectedNozzle = null;
            UIWrapper.m_baseDirectory = null;
            UIWrapper.m_snapshotBlock = null;
            UIWrapper.m_snapshotBlockScale = 1.0;
            UIWrapper.m_currentPortIndex = -1;
            UIWrapper.m_contextMenuCall = false;
            UIWrapper.m_EquipmentHelper = null;
            UIWrapper.m_NozzlePropertyOverwrites = null;
            UIWrapper.m_bEquipmentCommandActive = false;
        }

        /// <summary>
        /// Native pointer shared by all callers; this class never allocates or frees it.
        /// </summary>
        static public unsafe EquipmentIdRecord* m_equipIDs;
        static public Type equipmentUICommands;
        static public EquipmentType m_selectedType;
        static public NozzleInfo m_selectedNozzle;
        static public string m_baseDirectory;
        static public string m_snapshotBlock;
        static public double m_snapshotBlockScale;
        static public int m_currentPortIndex;
        static public bool m_contextMenuCall;
        static public EquipmentHelper m_EquipmentHelper;
        static public Dictionary<string, string> m_NozzlePropertyOverwrites;
        static public bool m_bEquipmentCommandActive;

    } //End Class
} // End Namespace
