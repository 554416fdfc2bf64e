/*
 * Loads equipment packages and snapshot templates from disk, turns them into project equipment,
 * and creates nozzles with their catalog part and placement parameters. Packages are cached lazily
 * in m_PackageList, and the cache is dropped whenever the folder or an extension changes, so the
 * next EquipmentPackages read scans the folder again. Tag handling runs from
 * InitTagRelatedProperties into SubInitTagRelatedProperties. Defaults come from the Piping
 * project's DataLinksManager, optional overwrites replace some of them, and each tag format field
 * becomes a property on the equipment or nozzle. The nozzle repository is held in
 * m_NozzleRepository and closed by Dispose.
 */
namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.AcPp3dObjectsUtils;
    using Autodesk.ZenlaTro.DataLinks;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PlantInstance;
    using Autodesk.ZenlaTro.P3dProjectParts;
    using Autodesk.ZenlaTro.P3dPipingPartBuilders;
    using Autodesk.ZenlaTro.PnP3dCommonUIMgd;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    using Autodesk.ZenlaTro.PnP3dObjects;
    using Autodesk.ZenlaTro.PnPCommonDbx;

	/// <summary>
    /// Class for equipment and nozzles
    /// </summary>
    public partial class EquipmentHelper : IDisposable
    {
        /// <summary>
        /// Element constructor - sets the nozzle catalog file and the equipment
        /// package folder.
        /// </summary>
        public EquipmentHelper()
        {
            // Fields start null so that a failing configuration lookup below still leaves a usable
            // object; the two extensions are fixed defaults that the properties can change.
            m_NozzleCatalogFile = null;
            m_NozzleRepository = null;
            m_EquipmentPackageFolder = null;
            m_EquipmentPackageExtension = "peqx";
            m_PackageList = null;
            m_EquipmentTemplateExtension = "peqs";
            try
            {
                // Any exception from the content configuration is swallowed, leaving the catalog
                // file and the package folder null; a later EquipmentPackages read then throws
                // FileNotFoundException because the folder is empty.
                PnP3dContentConfig pcc = PnP3dContentConfig.GetInstance();
                // The catalog name is appended after a backslash, so the result is always
                // CPackCommon.Path followed by the fixed catalog file name.
                m_NozzleCatalogFile = pcc.CPackCommon.Path + "\\NOZZLE Catalog.acat";
                m_EquipmentPackageFolder = pcc.CPackCommon.EquipmentFolderPath;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Closes the nozzle repository.
        /// </summary>
        private void CloseNozzleRepository()
        {
            // Only closes the repository and keeps the field's reference; a null repository is a
            // no-op.
            PartsRepository repository = m_NozzleRepository;
            if (repository != null)
            {
                repository.Close();
            }

            // GC.KeepAlive keeps this instance reachable up to this point; the same call ends most
            // methods in the class.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Retrieves the datalinks manager.
        /// </summary>
        /// <returns>DataLinks manager.</returns>
        public DataLinksManager DLManager
        {
            get
            {
                // Not cached: each read asks PlantApplication for the project part named Piping,
                // so the manager always belongs to the currently loaded project.
                DataLinksManager retVal = PlantApplication.ProjectPart("Piping").DataLinksManager;
                GC.KeepAlive(this);
                return retVal;
            }
        }

        /// <summary>
        /// The full name of the nozzle catalog file.
        /// </summary>
        /// <returns>Full name of the nozzle catalog file.</returns>
        public string NozzleCatalogFile
        {
            get
            {
                return m_NozzleCatalogFile;
            }
            set
            {
                m_NozzleCatalogFile = value;
                // Closes the repository of the previous catalog file and clears the reference, so
                // the next use opens the new file.
                CloseNozzleRepository();
                m_NozzleRepository = null;
            }
        }

        /// <summary>
        /// The folder containing the equipment packages.
        /// </summary>
        /// <returns>Folder.</returns>
        public string EquipmentPackageFolder
        {
            get
            {
                return m_EquipmentPackageFolder;
            }
            set
            {
                m_EquipmentPackageFolder = value;
                // Invalidates the cached package list; the next EquipmentPackages read rescans the
                // new folder.
                m_PackageList = null;
            }
        }

        /// <summary>
        /// The equipment package extension.
        /// </summary>
        /// <returns>Extension.</returns>
        public string EquipmentPackageExtension
        {
            get
            {
                return m_EquipmentPackageExtension;
            }
            set
            {
                m_EquipmentPackageExtension = value;
                // Changing the file pattern invalidates the package cache in the same way.
                m_PackageList = null;
            }
        }

        /// <summary>
        /// Loads the content packages from the EquipmentPackageFolder.
        /// </summary>
        public void LoadContentPackages()
        {
            // The list is created before the folder check. If the exception below is thrown, the
            // cache is already an empty list, so later EquipmentPackages reads return it without
            // scanning again until a setter clears it.
            m_PackageList = new List<EquipmentType>();
            if ((!string.IsNullOrEmpty(m_EquipmentPackageFolder)) && (Directory.Exists(m_EquipmentPackageFolder)))
            {
                string pattern = "*." + m_EquipmentPackageExtension;
                // Only the top folder is searched, with the pattern '*.' plus the extension, for
                // example *.peqx.
                string[] files = Directory.GetFiles(m_EquipmentPackageFolder, pattern, SearchOption.TopDirectoryOnly);
                {
                    int i = 0;
                    int iUpBnd = (files).Length;
                    if (0 < iUpBnd)
                    {
                        do
                        {
                            // Files that GetFromPackage turns into null are skipped, so the rest
                            // of the load still goes ahead.
                            EquipmentType eq = EquipmentType.GetFromPackage(files[i]);
                            if (eq != null)
                            {
                                m_PackageList.Add(eq);
                            }

                            i = i + 1;
                        }
                        while (i < iUpBnd);
                    }
                }
                // Sorted with EquipmentType's own comparison, so the list order does not depend on
                // the order the file system returns.
                m_PackageList.Sort();
                GC.KeepAlive(this);
                return;
            }
            else
            {
                // A null, empty or missing folder is reported as FileNotFoundException, including
                // through the lazy EquipmentPackages getter.
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// The list of loaded content packages.
        /// </summary>
        /// <returns>List of content packages.</returns>
        public List<EquipmentType> EquipmentPackages
        {
            get
            {
                // Lazy load: the first read, or the first read after a folder or extension change,
                // scans the disk.
                if (m_PackageList == null)
                {
                    LoadContentPackages();
                }

                return m_PackageList;
            }
        }

        /// <summary>
        /// The folder containing the templates.
        /// </summary>
        /// <returns>Folder.</returns>
        public string EquipmentTemplateFolder
        {
            get
            {
                string folder = string.Empty;
                // Read-only access to the configuration; a null section skips straight to the
                // project fallback.
                IConfigurationSection AutoCADconfigSection = GetConfigurationSection(false);
                if ((AutoCADconfigSection != null))
                {
                    // A stored SnapshotFolder setting takes precedence over the project's snapshot
                    // directory.
                    folder = AutoCADconfigSection.ReadProperty("SnapshotFolder", "").ToString();
                }

                if (string.IsNullOrEmpty(folder))
                {
                    // An empty or missing setting falls back to the Piping project's
                    // EquipmentSnapshotDirectory; the cast assumes that part is a PipingProject.
                    folder = (PlantApplication.ProjectPart("Piping") as PipingProject).EquipmentSnapshotDirectory;
                }

                GC.KeepAlive(this);
                return folder;
            }
            set
            {
                // Write access to the configuration. The value is stored as SnapshotFolder without
                // validation, and a null section means nothing is stored.
                IConfigurationSection AutoCADconfigSection = GetConfigurationSection(true);
                if ((AutoCADconfigSection != null))
                {
                    AutoCADconfigSection.WriteProperty("SnapshotFolder", value);
                }

                GC.KeepAlive(this);
                return;
            }
        }

        /// <summary>
        /// The equipment template extension.
        /// </summary>
        /// <returns>Extension.</returns>
        public string EquipmentTemplateExtension
        {
            get
            {
                return m_EquipmentTemplateExtension;
            }
            set
            {
                m_EquipmentTemplateExtension = value;
                // Also clears the cached package list, so the next EquipmentPackages read rescans
                // the folder.
                m_PackageList = null;
            }
        }

        /// <summary>
        /// Gets the names of the equipment templates in a given folder
        /// </summary>
        /// <param name="folder">Search folder</param>
        /// <returns>A list of the equipment templates.</returns>
        public StringCollection GetEquipmentTemplates(string folder)
        {
            StringCollection list = new StringCollection();
            string pattern = "*." + m_EquipmentTemplateExtension;
            // Returns paths in the form Directory.GetFiles gives them (folder plus file name),
            // from the top folder only and in GetFiles order; a missing folder makes GetFiles
            // throw.
            string[] files = Directory.GetFiles(folder, pattern, SearchOption.TopDirectoryOnly);
            {
                int i = 0;
                int iUpBnd = (files).Length;
                if (0 < iUpBnd)
                {
                    do
                    {
                        list.Add(files[i]);
                        i = i + 1;
                    }
                    while (i < iUpBnd);
                }
            }
            GC.KeepAlive(this);
            return list;
        }

        /// <summary>
        /// Loads an Equipment from a template file
        /// </summary>
        /// <param name="fname">File name</param>
        /// <param name="dwgName">dwg file in same directory, if exists</param>
        /// <param name="dwgScale">Project scale</param>
        /// <returns>The loaded equipment.</returns>
        public EquipmentType LoadTemplate(string fname, out string dwgName, out double dwgScale)
        {
            EquipmentType eq = null;
            dwgName = null;
            // The out values are set first so they are defined even when loading fails: no drawing
            // and a scale of 1.0.
            dwgScale = 1.0;
            // A null result from FromBinaryFile skips everything below and returns null with the
            // out defaults.
            eq = EquipmentType.FromBinaryFile(fname);

            if (eq != null)
            {
                string dir = Path.GetDirectoryName(fname);
                string snapshotName = Path.GetFileNameWithoutExtension(fname);
                string extension = ".dwg";
                // The companion drawing must share the template's folder and base name. For
                // example, folder\Pump.peqs pairs with folder\Pump.dwg and gets the display name
                // Pump.
                string dwg = dir + Path.DirectorySeparatorChar + snapshotName + extension;

                eq.DisplayName = snapshotName;

                if (File.Exists(dwg))
                {
                    dwgName = dwg;
                }

                // dwgScale is whatever ScaleToProject returns for this equipment; dwgName stays
                // null when the drawing file does not exist.
                dwgScale = eq.ScaleToProject();
            }

            GC.KeepAlive(this);
            return eq;
        }

        /// <summary>
        /// Gets a clone of the indicated equipment, modified for use in the project.
        /// </summary>
        /// <param name="eq">Original equipment.</param>
        /// <returns>Project-specific equipment.</returns>
        public EquipmentType MakeEquipmentForProject(EquipmentType eq)
        {
            // All changes are made to the object returned by Clone, which is what this method
            // returns.
            EquipmentType peq = (EquipmentType)eq.Clone();
            // Property lists are set up from the project's datalinks before scaling and tag setup;
            // the value ScaleToProject returns is not kept here.
            peq.InitPropertyLists(this.DLManager, false);
            peq.ScaleToProject();
            // A null ObjectId marks the equipment as new, so tag fields are filled from defaults
            // and a fresh tag string is built.
            InitTagRelatedProperties(peq, null, ObjectId.Null);

            GC.KeepAlive(this);
            return peq;
        }

        /// <summary>
        /// Initializes tag values.
        /// </summary>
        /// <param name="eq">Equipment;</param>
        /// <param name="propOverwrites">Property overwrites for tag generation.</param>
        /// <param name="equipID">ObjectID used to find the DataLink row.</param>
        protected void InitTagRelatedProperties(EquipmentType eq, Dictionary<string, string> propOverwrites, ObjectId equipID)
        {
            StringCollection pHeadings = null;
            StringCollection pValues = null;

            // A null id means new equipment: no datalink rows are looked up, and the tag is
            // rebuilt from defaults.
            bool isNew = equipID.IsNull;
            DataLinksManager pMan = DLManager;
            // Fills parallel lists: pHeadings[i] is a property name and pValues[i] is its default
            // for this part type.
            pMan.GetDefaultValuesForAllProperties(eq.PartType, ref pHeadings, ref pValues);

            /* Apply overwrites if there are any */
            if (pHeadings != null && propOverwrites != null && propOverwrites.Count > 0)
            {
                {
                    int i = 0;
                    int iUpBnd = (pHeadings).Count;
                    if (0 < iUpBnd)
                    {
                        do
                        {
                            // Overwrites match by exact heading name, and keys that are not
                            // headings are ignored. For example, headings [A, B] with defaults [x,
                            // y] and overwrites {B: z} give values [x, z].
                            if (propOverwrites.ContainsKey(pHeadings[i]))
                            {
                                pValues[i] = propOverwrites[pHeadings[i]];
                            }

                            i = i + 1;
                        }
                        while (i < iUpBnd);
                    }
                }
            }

            // -1 means no datalink row. A DLException from the lookup leaves it at -1, so the tag
            // text is parsed instead.
            int rowId = -1;
            if (!isNew)
            {
                try
                {
                    rowId = pMan.FindAcPpRowId(equipID);
                }
                catch (DLException)
                {
                }
            }

            /* Iterate through equipment part properties to setup tag properties */
            SubInitTagRelatedProperties(eq.PartProperties, eq.PartType, isNew, pHeadings, pValues, rowId, pMan);

            /* Set the tag properties for each nozzle */
            pMan.GetDefaultValuesForAllProperties("Nozzle", ref pHeadings, ref pValues);

            // The nozzle defaults just fetched replace the equipment lists, so propOverwrites
            // affect only the equipment. nozId counts nozzles in list order (1, 2, 3…) for
            // non-fabricated equipment.
            int nozId = 0;
            List<NozzleInfo>.Enumerator nozzles = eq.Nozzles.GetEnumerator();
            while (nozzles.MoveNext())
            {
                NozzleInfo ni = nozzles.Current;
                // Reset for each nozzle so that a failed lookup never reuses the previous nozzle's
                // row.
                rowId = -1;
                if (!isNew)
                {
                    if (eq.IsFabricatedEquipment())
                    {
                        // Fabricated nozzles are keyed in the datalinks by their PortIndex; others
                        // use their 1-based position in eq.Nozzles. For example, the third nozzle
                        // of imported equipment uses id 3, whatever its PortIndex.
                        nozId = ni.PortIndex;
                    }
                    else
                    {
                        nozId = nozId + 1;
                    }

                    try
                    {
                        // The row is found through a combined id of the equipment and the nozzle
                        // number; any DLException leaves rowId at -1.
                        PpObjectId pObjId = pMan.MakeAcPpObjectId(equipID, nozId);
                        rowId = pMan.FindAcPpRowId(pObjId);
                    }
                    catch (DLException)
                    {
                    }
                }

                // Nozzles take the same path as their equipment. Those of new equipment get their
                // field values from the defaults and a rebuilt tag; those of existing equipment get
                // them from their current tag text or datalink row wherever a token exists, and
                // from defaults otherwise, and keep their tag text.
                SubInitTagRelatedProperties(ni.PortProperties, "Nozzle", isNew, pHeadings, pValues, rowId, pMan);
            }

            GC.KeepAlive(this);
            return;
        }

        /// <summary>
        /// Initializes tag values.
        /// </summary>
        /// <param name="eq">Equipment;</param>
        /// <param name="equipID">ObjectID used to find the DataLink row.</param>
        protected void InitTagRelatedProperties(EquipmentType eq, ObjectId equipID)
        {
            // Form without overwrites, for existing equipment identified by equipID.
            InitTagRelatedProperties(eq, null, equipID);
        }

        /// <summary>
        /// Initializes tag values.
        /// </summary>
        /// <param name="eq">Equipment;</param>
        /// <param name="propOverwrites">Property overwrites for tag generation.</param>
        public void InitTagRelatedProperties(EquipmentType eq, Dictionary<string, string> propOverwrites)
        {
            // Public form for new equipment: a null id means no datalink lookups.
            InitTagRelatedProperties(eq, propOverwrites, ObjectId.Null);

            GC.KeepAlive(this);
            return;
        }

        /// <summary>
        /// Initializes tag values.
        /// </summary>
        /// <param name="eq">Equipment;</param>
        public void InitTagRelatedProperties(EquipmentType eq)
        {
            // Same as the form above but with no overwrites.
            InitTagRelatedProperties(eq, null, ObjectId.Null);

            GC.KeepAlive(this);
            return;
        }

        /// <summary>
        /// Creates a new imported equipment object. The calling program can add nozzles.
        /// </summary>
        /// <param name="equipmentClass">Equipment Class</param>
        /// <returns>A new equipment object</returns>
        public EquipmentType NewImportedProjectEquipment(string equipmentClass)
        {
            // The fixed Type, Name and SubType values are the same on every call; only the class,
            // display name and GUID differ per call.
            EquipmentType eq = new EquipmentType();
            eq.Type = "I";
            eq.Name = "IMPORTED";
            eq.SubType = "V";
            eq.PartType = equipmentClass;
            eq.DisplayName = DisplayNames.FindTableName(equipmentClass);
            Guid newGuid = Guid.NewGuid();
            // A new GUID on every call, so two calls for the same class never share an identity.
            eq.GUID = newGuid.ToString();
            // Passes true to InitPropertyLists, whereas MakeEquipmentForProject passes false.
            eq.InitPropertyLists(this.DLManager, true);
            // Units follow the project's current linear unit at the time of the call.
            eq.EUnit = ProjectUnits.CurrentLinearUnit;

            GC.KeepAlive(this);
            return eq;
        }

        /// <summary>
        /// Returns true if the equipment can have nozzles added to it. Fabricated
        /// equipment can have nozzles added if the index is between the integer
        /// part nozzle values. Imported equipment can always have nozzles added,
        /// and there can be an arbitrary number of nozzles. Snapshot datalinked
        /// equipment cannot have nozzles added.
        /// </summary>
        /// <param name="eq">The equipment object in question</param>
        /// <returns>true/false if nozzles can be added</returns>
        public bool CanAddNozzle(EquipmentType eq)
        {
            bool retVal;
            // Only fabricated or imported equipment qualifies; any other kind returns false.
            if (eq.IsFabricatedEquipment() || eq.IsImportedEquipment())
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            GC.KeepAlive(this);
            return retVal;
        }

        /// <summary>
        /// Finds the lowest available nozzle index for a nozzle. This function returns
        /// an 'orderly' index. Other indexes may be available if they are randomly set
        /// by the calling function.
        /// </summary>
        /// <param name="eq">Equipment object</param>
        /// <returns>The next available index.</returns>
        public int NewNozzleIndex(EquipmentType eq)
        {
            int nozzleIndex;
            if (eq.IsFabricatedEquipment())
            {
                // Fabricated nozzles carry their own PortIndex values, so the first gap in the
                // sorted indexes is returned.
                List<int> indexes = new List<int>(eq.Nozzles.Count);
                foreach (NozzleInfo oNozzle in eq.Nozzles)
                {
                    indexes.Add(oNozzle.PortIndex);
                }

                indexes.Sort();
                // Walks the sorted indexes from 1 and stops at the first gap. For example, 3,1,2,5
                // sort to 1,2,3,5; the counter rises to 4, then 4 < 5 stops it, so 4 is returned.
                // With no gap, such as 1,2,3, the result is 4; with no nozzles it is 1.
                nozzleIndex = 1;
                foreach (int i in indexes)
                {
                    if (nozzleIndex < i)
                    {
                        break;
                    }

                    nozzleIndex = nozzleIndex + 1;
                }
            }
            else
            {
                // Other equipment uses the count plus one without looking at existing indexes; for
                // example, 3 nozzles give 4.
                nozzleIndex = eq.Nozzles.Count + 1;
            }

            GC.KeepAlive(this);
            return nozzleIndex;
        }

        /// <summary>
        /// Creates a new nozzle with default values
        /// </summary>
        /// <param name="eq">The equipment object</param>
        /// <param name="nozzleIndex">A unique index. For randomly indexed nozzles, each number
        /// may only be used once. </param>
        /// <param name="nozzleName">Nozzle name. Imported equipment can have nozzle names, so this)
        /// function accepts a name. Other calling programs can send a nominal diameter.
        /// Names are similar to nozzle mark numbers. This text value may be empty or any 
        /// string containing spaces and letters.</param>
        /// <returns>A new nozzle.</returns>
        public NozzleInfo NewNozzle(EquipmentType eq, int nozzleIndex, string nozzleName)
        {
            DataLinksManager pMan = DLManager;
            bool isFabricated = eq.IsFabricatedEquipment();
            // The one name is passed for all three name arguments of NozzleInfo.
            NozzleInfo ni = new NozzleInfo(nozzleName, nozzleName, nozzleName, nozzleIndex);
            // The property and parameter lists must exist before the defaults below can be
            // assigned by name.
            ni.InitPropertyList(pMan, isFabricated);
            ni.InitParameterList(isFabricated, true);
            StringCollection names = null;
            StringCollection values = null;
            // names[i] and values[i] are parallel; a null names list leaves the nozzle with only
            // the lists' own initial values.
            pMan.GetDefaultValuesForAllProperties("Nozzle", ref names, ref values);

            if (names != null)
            {
                int i = 0;
                foreach (string s in names)
                {
                    // Defaults for properties the nozzle does not have are skipped, but i still
                    // advances so values stay aligned with names.
                    PropertyInfo pi = ni.PortProperties[s];
                    if (pi != null)
                    {
                        pi.Value = values[i];
                    }

                    i = i + 1;
                }
            }

            GC.KeepAlive(this);
            return ni;
        }

        /// <summary>
        /// Sets the nozzle part selection
        /// </summary>
        /// <param name="eq">Equipment object</param>
        /// <param name="ni">Nozzle.</param>
        /// <param name="nozzleGuid">Catalog GUID of the nozzle.</param>
        /// <returns>true/false if success.</returns>
        public bool SetNozzlePart(EquipmentType eq, NozzleInfo ni, string nozzleGuid)
        {
            PropertyList props = ni.PortProperties;

            // The catalog GUID is stored in the SizeRecordId property. Without that property, or
            // with an empty GUID, nothing changes and false is returned.
            PropertyInfo pi = props["SizeRecordId"];

            if (pi != null && !string.IsNullOrEmpty(nozzleGuid))
            {
                pi.Value = nozzleGuid;
                // Order matters: the GUID must be set before RetrieveFromCatalog reads the part
                // from NozzleRepository, and the parameters are rebuilt afterwards for the
                // retrieved part.
                ni.RetrieveFromCatalog(NozzleRepository, eq);
                ni.InitParameterList(eq.IsFabricatedEquipment(), true);
                if (eq.IsFabricatedEquipment())
                {
                    // Fabricated equipment also gets its subtype-specific parameters after the
                    // rebuild.
                    ni.InitSubTypeSpecificParameters();
                }

                GC.KeepAlive(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the nozzle 'location'. This method only applies to imported equipment.
        /// Fabricated equipment locations are tied to integer 'part numbers' so the 'LOCation' parameter
        /// is computed and cannot be set by anyone.
        /// </summary>
        /// <param name="eq">Equipment object</param>
        /// <param name="ni">Nozzle.</param>
        /// <param name="position">The insert point of the nozzle (world space)</param>
        /// <param name="refPoint">The direction-defining point of the nozzle.</param>
        /// <param name="offset">Only for fabricated equipment - the offset from edge of model / center of model</param>
        /// <param name="ecs">Transform matrix to change world coordinates to local coordinates.</param>
        /// <returns>True of location was set. True only for imported equipment, false for
        /// fabricated and datalinked equipment.</returns>
        public bool SetNozzleLocation(EquipmentType eq, NozzleInfo ni, Point3d position, Point3d refPoint, double offset, Matrix3d ecs)
        {
            // Both points are mapped by the inverse of ecs, and the mapped coordinates are what
            // get stored.
            Matrix3d iEcs = ecs.Inverse();
            Point3d l1 = iEcs * position;
            Point3d l2 = iEcs * refPoint;

            /* Set local coordinates of Origin and RefpPoints */
            ParameterList pis = ni.Parameters;
            if (eq.IsFabricatedEquipment())
            {
                // Fabricated equipment stores the offset in LIN; imported equipment ignores the
                // offset and sets LOC to 0.
                ParameterInfo pi = pis["LIN"];
                // InvariantCulture keeps a period as the decimal separator, so 12.5 is stored as
                // "12.5" in any locale.
                pi.Value = offset.ToString(CultureInfo.InvariantCulture);
            }
            else if (eq.IsImportedEquipment())
            {
                ParameterInfo pi = pis["LOC"];
                double dOffset = 0.0;
                pi.Value = dOffset.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // Datalinked and any other equipment return false before any parameter is written.
                GC.KeepAlive(this);
                return false;
            }

            {
                // The six coordinate parameters are written for both fabricated and imported
                // equipment; they are looked up by name, and each must be present in
                // ni.Parameters.
                ParameterInfo pi = pis["LX1"];
                pi.Value = l1.X.ToString(CultureInfo.InvariantCulture);
            }
            {
                ParameterInfo pi = pis["LY1"];
                pi.Value = l1.Y.ToString(CultureInfo.InvariantCulture);
            }
            {
                ParameterInfo pi = pis["LZ1"];
                pi.Value = l1.Z.ToString(CultureInfo.InvariantCulture);
            }
            {
                // LX2, LY2 and LZ2 hold the mapped refPoint, which defines the nozzle direction
                // from the point in LX1, LY1 and LZ1.
                ParameterInfo pi = pis["LX2"];
                pi.Value = l2.X.ToString(CultureInfo.InvariantCulture);
            }
            {
                ParameterInfo pi = pis["LY2"];
                pi.Value = l2.Y.ToString(CultureInfo.InvariantCulture);
            }
            {
                ParameterInfo pi = pis["LZ2"];
                pi.Value = l2.Z.ToString(CultureInfo.InvariantCulture);
            }

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Sets the nozzle location index (only applies to fabricated equipment.)
        /// Returns false if applied to imported or datalinked equipment.
        /// </summary>
        /// <param name="eq">Equipment object</param>
        /// <param name="ni">Nozzle.</param>
        /// <param name="nozzleLocation">The index of the nozzle location. Each fabricated equipment
        /// package has a certain number of nozzle locations defined.</param>
        /// <returns>True if nozzle location is set.</returns>
        public bool SetNozzleLocation(EquipmentType eq, NozzleInfo ni, int nozzleLocation)
        {
            // Location indexes exist only on fabricated equipment; other kinds return false and
            // leave the nozzle untouched.
            if (!eq.IsFabricatedEquipment())
            {   /* imported and datalinked equipment don't have locations */
                GC.KeepAlive(this);
                return false;
            }

            ni.LocationIndex = nozzleLocation;
            bool isFabricated = eq.IsFabricatedEquipment();
            string locationIndex = nozzleLocation.ToString();
            // The parameter list is rebuilt for the chosen location, which is passed as its
            // decimal string; for example, 3 becomes "3".
            ni.InitParameterList(isFabricated, true, locationIndex);
            if (eq.IsFabricatedEquipment())
            {
                ni.InitSubTypeSpecificParameters();
            }

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Initializes tag parameters.
        /// </summary>
        /// <param name="partsProps">Propertylist.</param>
        /// <param name="partType">Class name.</param>
        /// <param name="bNew">True if new object.</param>
        /// <param name="propNames">Property names.</param>
        /// <param name="propDefaultValues">Corresponding default values.</param>
        /// <param name="rowId">The DataLink row ID. -1 if not needed, for example if n/a or new item.</param>
        /// <param name="dlm">The DataLink manager object.</param>
        protected static void SubInitTagRelatedProperties(PropertyList partsProps, string partType, bool bNew, StringCollection propNames, StringCollection propDefaultValues, int rowId, DataLinksManager dlm)
        {
            // A Tag property is required, because its Value is read unconditionally.
            PropertyInfo tagPi = partsProps["Tag"];
            string tagString = tagPi.Value;

            // The part type's tag format is split into FormatFields, one for each property that
            // makes up the tag.
            string formatString = TagFormatHelper.GetTagFormatString(partType);
            FormatToolsUtil ftu = new FormatToolsUtil();
            FormatField[] ffArr = ftu.Tokenize(formatString);

            string[] tokens = null;
            if (!bNew)
            {
                // For existing objects with a datalink row, token values come from tokenizing the
                // tag against the format using that row.
                if (rowId != -1)
                {
                    FormatField[] ffArrDL = ftu.TokenizeValueAgainstFormatString(formatString, tagString, true, rowId, dlm);
                    if (ffArrDL != null)
                    {
                        int tokCount = (ffArrDL).Length;
                        if (tokCount > 0)
                        {
                            tokens = new string[tokCount];
                            {
                                int i = 0;
                                int iUpBnd = (ffArrDL).Length;
                                if (0 < iUpBnd)
                                {
                                    do
                                    {
                                        // Each field's value is the msValue of the matching
                                        // tokenized field, in format order.
                                        tokens[i] = ffArrDL[i].msValue;
                                        i = i + 1;
                                    }
                                    while (i < iUpBnd);
                                }
                            }
                        }
                    }
                }

                // A missing row, or a null or empty result from the datalink tokenizing, falls
                // back to parsing the current tag text against the format string.
                if (tokens == null)
                {
                    tokens = ftu.TokenizeTagString(tagString, formatString);
                }
            }

            // Builds the tag text for new objects: each field's value, or ? when empty, followed
            // by that field's delimiter.
            string newTag = string.Empty;
            {
                int j = 0;
                int jUpBnd = (ffArr).Length;
                if (0 < jUpBnd)
                {
                    do
                    {
                        // Null entries in the format are skipped but still use up a position, so
                        // token j stays paired with field j.
                        FormatField ff = ffArr[j];
                        if (ff != null)
                        {
                            string ffName = ff.msPropertyName;
                            PropertyInfo pi = partsProps[ffName];
                            if (pi == null)
                            {
                                // A field with no matching property gets a new hidden one, so
                                // every format field ends up as a property.
                                pi = new PropertyInfo(ffName, null, null, null);
                                pi.Hide();
                                partsProps.Add(pi);
                            }

                            // DefaultValue is always emptied for tag fields, whatever the property
                            // held before.
                            pi.DefaultValue = string.Empty;
                            // Existing objects take the token at the same position when there is
                            // one; fields beyond the token count fall through to defaults.
                            if (!bNew && tokens.Length > j)
                            {
                                pi.Value = tokens[j];
                            }
                            else
                            {
                                // Defaults are matched by property name; a name absent from
                                // propNames gives an empty value.
                                int ind = propNames.IndexOf(ffName);
                                string val;
                                if (ind >= 0)
                                {
                                    val = propDefaultValues[ind];
                                }
                                else
                                {
                                    val = string.Empty;
                                }

                                pi.Value = val;
                                string del = ff.msDelimiter;
                                string s;
                                if (string.IsNullOrEmpty(pi.Value))
                                {
                                    // Empty values show as ? so the gap stays visible in the
                                    // generated tag.
                                    s = "?";
                                }
                                else
                                {
                                    s = pi.Value;
                                }

                                // For example, field A (delimiter -) with default P, followed by
                                // field B (no delimiter) with no default, builds P-?.
                                newTag = newTag + s + del;
                            }
                        }

                        j = j + 1;
                    }
                    while (j < jUpBnd);
                }
            }

            if (bNew)
            {
                // Only new objects get the rebuilt tag; existing objects keep their tag text, and
                // only the field properties change.
                tagPi.Value = newTag;
            }
        }

#region IDisposable Support
        /// <summary>
        /// Implements the Dispose method in the IDisposable interface.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path closes the repository.
            if (disposing)
            {
                CloseNozzleRepository();
            }
        }

        /// <summary>
        /// Implements the Dispose method in the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize follows the standard dispose pattern.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
            return;
        }
    #endregion
        /// <summary>
        /// The full name of the nozzle catalog file.
        /// </summary>
        protected string m_NozzleCatalogFile;
        /// <summary>
        /// The nozzle repository.
        /// </summary>
        protected PartsRepository m_NozzleRepository;
        /// <summary>
        /// The folder containing the equipment packages.
        /// </summary>
        protected string m_EquipmentPackageFolder;
        /// <summary>
        /// The template / package extension
        /// </summary>
        protected string m_EquipmentPackageExtension;
        /// <summary>
        /// The template / package extension
        /// </summary>
        protected string m_EquipmentTemplateExtension;
        /// <summary>
        /// Loaded content packages.
        /// </summary>
        protected List<EquipmentType> m_PackageList;
    }
}
