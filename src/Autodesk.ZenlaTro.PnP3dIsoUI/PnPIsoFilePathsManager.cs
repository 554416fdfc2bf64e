/*
 * Works out where iso style folders, config files, ATR files and output folders live, using the
 * iso root folder from the project manager's path helper and the current plant project. Style
 * paths are kept in settings in one of two relative forms: a leading-backslash form
 * (GetRelativePathIfAvailable with GetFullFilePath) or a path relative to the Isometric style
 * folder (GetRelativeDirectoryPath with GetAbsolutePathFromStyle). Each pair must be used
 * together. The output folder getters go through PnPIsoSettingsAccess and so make the named style
 * the current one. Two small data holders for grid rows and column schemes close the file.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Autodesk.ZenlaTro.Iso.Config;

using PlantApp = Autodesk.ZenlaTro.PlantInstance.PlantApplication;
using IsoPathHelper = Autodesk.ZenlaTro.ProjectManager.PnPIsoPathHelper;



namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    /// <summary>
    /// Class helps in getting the file paths of Isodev, 
    /// ISF Database and ClientConfigIso for the UI objects
    /// </summary>
    public static class PnPIsoFilePathsManager
    {
        /// <summary>
        /// Gets the IsoDev Path
        /// </summary>
        /// <returns>String Representation of IsoDev Path</returns>
        public static string GetIsoPath()
        {
            // Delegates to the project manager's PnPIsoPathHelper; the lookups below treat an
            // empty result as meaning there is no iso root.
            return IsoPathHelper.GetIsoPath();
        }

        /// <summary>
        /// Gets the different types of Isodev List available. We can send the
        /// returned array to the next function to extract more details about 
        /// Quick Path and Prod Path.
        /// </summary>
        /// <returns>String Array containing the types like "BoreSample","Metric"..</returns>
        public static string[] GetIsoTypes()
        {
            return IsoPathHelper.GetIsoTypes();

        }

        /// <summary>
        /// Updates the small bore filter of the given Iso config XML.
        /// </summary>
        /// <param name="strConfigFilePath">Config XML File Path</param>
        public static void UpdateConfigXMLForMixedMetricProject(string strConfigFilePath)
        {
            // Rewrites the file in place, changing only the first IsoFieldFilter named
            // SmallBorePiping. Any failure to read, find or write is swallowed, so the caller gets
            // no sign of it.
            try
            {
                IsoConfigDefinition isoConfigObj =
                        Iso.Util.Deserialize<IsoConfigDefinition>(strConfigFilePath);

                //Change the filter.
                foreach (var filter in isoConfigObj.Filters)
                {
                    if (filter is IsoFieldFilter && filter.Name == "SmallBorePiping")
                    {
                        //Its set to any  data of "2" return it as true.
                        IsoFieldFilter smallBoerFilter = filter as IsoFieldFilter;
                        smallBoerFilter.Fields.Clear();
                        smallBoerFilter.Fields.Add("2");
                        break;
                    }
                }

                //Serialize
                Iso.Util.Serialize(strConfigFilePath, isoConfigObj, true);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the Iso Drafting setting config path for the given Style name
        /// </summary>
        /// <param name="IsoStyleName">Iso Style Name for which config is needed</param>
        /// <returns>String representing the Config file path</returns>
        public static string GetIsoConfigFilePath(string IsoStyleName)
        {
            if (string.IsNullOrEmpty(IsoStyleName))
            {
                return null;
            }

            string isoPath = GetIsoPath();
            if (string.IsNullOrEmpty(isoPath))
            {
                return null;
            }

            //Get the iso config path for the given iso style name
            string strIsoConfigFilePath = null;
            // Style folder names are matched ignoring case through ToUpper, and only an
            // IsoConfig.xml directly inside the matched folder is taken. Returns null when no
            // folder or file matches.
            string[] strDirs = Directory.GetDirectories(isoPath);

            foreach (string strDir in strDirs)
            {
                string strTemp = Path.GetFileName(strDir);
                if (string.Equals(strTemp.ToUpper(), IsoStyleName.ToUpper()))
                {
                    string[] strFiles = Directory.GetFiles(strDir, "IsoConfig.xml");
                    if (strFiles.Length > 0)
                    {
                        strIsoConfigFilePath = strFiles[0];
                        break;
                    }

                } //endif
            }//endforeach

            return strIsoConfigFilePath;
        }

        ///<summary>
        /// Gets the Client Configuration from the Project folder.
        /// If configuration is not available, the function
		/// returns null.      
        ///</summary>
        /// <returns>String representing ClientConfigIso file path</returns>
        public static string GetClientConfigFilePath(string IsoStyleName)
        {
            // Discards the existence flag, so the path is returned whether or not the file exists.
            bool bhack = false;
            return GetClientConfigFilePath(IsoStyleName, out bhack);
        }

        ///<summary>
        /// Gets the Client Configuration from the Project folder.
        /// </summary>
        /// <param name="bDoesFileExist">Boolean to check whetehr the client config exists on the disk</param>
        /// <returns>String representing ClientConfigIso file path</returns>
        public static string GetClientConfigFilePath(string IsoStyleName, out bool bDoesFileExist)
        {
            //Get the current Relative config folder for current Project.
            bDoesFileExist = false;

            if (string.IsNullOrEmpty(IsoStyleName))
            {
                return null;
            }
            string isoPath = GetIsoPath();
            if (string.IsNullOrEmpty(isoPath))
            {
                return null;
            }

            // Built from the name as given, without checking that the style folder exists; for
            // style Metric this is <iso root>\Metric\ClientConfig.isf.
            String strConfigPath = Path.Combine(Path.Combine(isoPath, IsoStyleName), "ClientConfig.isf");

            if (File.Exists(strConfigPath))
            {
                bDoesFileExist = true;
            }

            return strConfigPath;

        }



        /// <summary>
        /// Gets the Quick Isodrawings output location of the current style
        /// </summary>        
        /// <returns>String representing output folder path</returns>
        public static string GetQuickIsoFilePath(string IsoStyleName)
        {
            //Isostyle name should be there

            PnPIsoSettingsAccess.Load(IsoStyleName);

            // Load runs before every call here and in the four getters below, so asking for a path
            // also switches the globally current style to IsoStyleName. An empty name skips the
            // load, and the previously current style answers instead.
            return PnPIsoSettingsAccess.ClientIsoSettingsInteractor.QuickOutputDirectory;

        }


        /// <summary>
        /// Gets the Prod Isodrawings output location of the current style
        /// </summary>        
        /// <returns>String representing output folder path</returns>
        public static string GetProductionIsoFilePath(string IsoStyleName)
        {
            //Isostyle name should be there
            PnPIsoSettingsAccess.Load(IsoStyleName);

            return PnPIsoSettingsAccess.ClientIsoSettingsInteractor.ProdOutputDirectory;
        }

        /// <summary>
        /// Gets the Quick Isodrawings Drawings output location of the current style
        /// </summary>        
        /// <returns>String representing output folder path</returns>
        public static string GetQuickIsoDrawingsPath(string IsoStyleName)
        {
            //Isostyle name should be there
            PnPIsoSettingsAccess.Load(IsoStyleName);

            return PnPIsoSettingsAccess.ClientIsoSettingsInteractor.QuickIsoDrawingsDirectory;

        }

        /// <summary>
        /// Gets the Prod Isodrawings Drawings output location of the current style
        /// </summary>        
        /// <returns>String representing output folder path</returns>
        public static string GetProductionIsoDrawingsPath(string IsoStyleName)
        {
            //Isostyle name should be there
            PnPIsoSettingsAccess.Load(IsoStyleName);

            return PnPIsoSettingsAccess.ClientIsoSettingsInteractor.ProdIsoDrawingsDirectory;

        }

        /// <summary>
        /// Gets the PCFs output location of the current style
        /// </summary>        
        /// <returns>String representing output folder path</returns>
        public static string GetPCFsStoragePath(string IsoStyleName)
        {
            //Isostyle name should be there
            PnPIsoSettingsAccess.Load(IsoStyleName);

            return PnPIsoSettingsAccess.ClientIsoSettingsInteractor.PCFsStorageLocation;

        }

        /// <summary>
        /// Returns the path relative to the style folder of the current project
        /// </summary>
        /// <param name="styleName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static string GetRelativeDirectoryPath(string styleName, string path)
        {
            // if the path is empty or empty path, then return it
            string relativeDir = path;
            // Only paths under the project folder, compared ignoring case, are made relative, and
            // they are made relative to <project>\Isometric\<style> rather than to the project
            // folder. Other paths and an empty path are returned unchanged, as is every path when
            // no project is open.
            Autodesk.ZenlaTro.ProjectManager.PlantProject project = PlantApp.CurrentProject;

            if (project != null)
            {
                string projectDir = Path.GetDirectoryName(project.FileName);
                string fullProjectPath = Path.Combine(projectDir, "Isometric", styleName);
                // converting only if the given path lies inside the project folder. otherwise store as it is!
                if (!String.IsNullOrEmpty(path) && path.StartsWith(projectDir, StringComparison.OrdinalIgnoreCase))
                {
                    relativeDir = Autodesk.ZenlaTro.ProjectManager.FileHelper.RelativePathTo(fullProjectPath, path);
                }
            }

            return relativeDir;
        }

        /// <summary>
        /// Returns the full part of the root path all the configuration and 
        /// database folders from a given relative path
        /// </summary>
        /// <param name="styleName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static string GetAbsolutePathFromStyle(string styleName, string path)
        {
            string fullDir = path;

            Autodesk.ZenlaTro.ProjectManager.PlantProject project = PlantApp.CurrentProject;

            if (project != null)
            {
                // Path.Combine returns path itself when it is rooted, so absolute values pass
                // through. A relative value such as ..\Shared\a.lds, starting from
                // C:\Proj\Isometric\Metric, resolves to C:\Proj\Isometric\Shared\a.lds. With no
                // open project the value is returned as stored.
                fullDir = GetAbsolutePath(Path.Combine(Path.GetDirectoryName(project.FileName), "Isometric", styleName), path);
            }

            return fullDir;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null or empty path. Otherwise returns the normalized
        /// combination, or the path unchanged when the combination cannot be resolved.
        /// </summary>
        public static string GetAbsolutePath(string root, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            var absolutePath = path;
            try
            {
                absolutePath = Path.GetFullPath(System.IO.Path.Combine(root, path));
            }
            catch
            {
                // keep the given path if it cannot be resolved
            }

            return absolutePath;
        }

        ///<summary>
        ///Returns the path relative to the style folder when it lies inside it,
        ///otherwise the given path
        ///</summary>
        public static string GetRelativePathIfAvailable(string StyleName, string Path)
        {
            String strPath = Path;
            Autodesk.ZenlaTro.ProjectManager.PlantProject ProjectInfo = PlantApp.CurrentProject;
            if (ProjectInfo != null)
            {
                // The prefix test is case-sensitive. The result always starts with a backslash:
                // C:\Proj\Isometric\Metric\Out becomes \Out, and the style folder itself becomes
                // \.
                String strIsoDevFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ProjectInfo.FileName), string.Format(@"Isometric\{0}", StyleName));

                if ((Path + @"\").StartsWith(strIsoDevFolder + @"\"))
                {
                    strPath = Path.Substring(strIsoDevFolder.Length);
                    if (!strPath.StartsWith(@"\"))
                    {
                        strPath = strPath.Insert(0, @"\");
                    }
                }
            }
            return strPath;
        }

        public static string GetFullFilePath(string StyleName, string Path)
        {
            string strPath = string.Empty;
            Autodesk.ZenlaTro.ProjectManager.PlantProject ProjectInfo = PlantApp.CurrentProject;

            if (ProjectInfo != null)
            {
                string projectDir = System.IO.Path.GetDirectoryName(ProjectInfo.FileName);

                // A value is returned as it is when it already starts with the project folder, is
                // a UNC path (\\) or does not start with a backslash. Only the leading-backslash
                // form made by GetRelativePathIfAvailable gets a prefix, so \Out for style Metric
                // gives C:\Proj\Isometric\Metric\Out. With no project open the result is empty.
                if (Path.StartsWith(projectDir) || Path.StartsWith(@"\\") || !Path.StartsWith(@"\"))
                {
                    strPath = Path;
                }
                else
                {
                    strPath = string.Format(@"{0}\Isometric\{1}{2}", projectDir, StyleName, Path);
                }

            }

            return strPath;
        }

        /// <summary>
        /// Return the atr file path from iso dev folder. This function is used to move the atr folder
        /// from outside the iso dev folder and put in inside the iso dev folder
        /// </summary>
        /// <param name="isotype"></param>
        /// <param name="bCreateIfNotThere"></param>
        /// <returns> atr file path </returns>
        public static string GetATRFilePath(string isotype, bool bCreateIfNotThere)
        {
            if (string.IsNullOrEmpty(isotype))
            {
                return null;
            }

            // Iso.atr takes precedence; otherwise the style-named file is used, for Metric
            // <root>\Metric\Metric.atr. When neither exists and creation is requested, an empty
            // file is created at the style-named path. Errors are swallowed, and the chosen path
            // is still returned.
            string strIsoPath = Path.Combine(GetIsoPath(), isotype);
            string strOldAtrPath = Path.Combine(strIsoPath, isotype + ".atr");
            string strNewAtrPath = Path.Combine(strIsoPath, "Iso.atr");

            try
            {
                if (File.Exists(strNewAtrPath))
                {
                    strOldAtrPath = strNewAtrPath;
                }

                if ((!File.Exists(strOldAtrPath)) & bCreateIfNotThere)
                {
                    FileStream fs = File.Create(strOldAtrPath);

                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            catch
            {
            }

            return strOldAtrPath;

        }

        /// <summary>
        /// Returns the Iso settings folder path which is located inside iso dev
        /// </summary>
        /// <param name="isotype"></param>
        /// <returns></returns>
        public static string GetIsoFilePath(string isotype)
        {
            // Returns the folder as found on disk, with its on-disk casing, after matching the
            // name ignoring case. Returns null for an empty name, no iso root or no match.
            if (string.IsNullOrEmpty(isotype))
            {
                return null;
            }

            string isoPath = GetIsoPath();
            if (string.IsNullOrEmpty(isoPath))
            {
                return null;
            }

            string[] strDirs = Directory.GetDirectories(isoPath);
            foreach (string strDir in strDirs)
            {
                string strTemp = Path.GetFileName(strDir);
                if (string.Equals(strTemp.ToUpper(), isotype.ToUpper()))
                {
                    return strDir;
                }
            }

            return null;
        }

        /// <summary>
        /// Parse the given file path from FLS strings to get full regions path
        /// </summary>
        /// <param name="pathFromFLS"></param>
        /// <returns></returns>
        private static string ParseToGetFilePath(string pathFromFLS)
        {
            string filePath = string.Empty;
            Autodesk.ZenlaTro.ProjectManager.PlantProject currProject = PlantApp.CurrentProject;

            if (currProject != null)
            {
                string projectDir = System.IO.Path.GetDirectoryName(currProject.FileName);

                // Uses the same pass-through rules as GetFullFilePath, but a leading-backslash
                // value is appended to the project folder itself rather than the style folder:
                // \Data\x gives C:\Proj\Data\x.
                if (pathFromFLS.StartsWith(projectDir) || pathFromFLS.StartsWith(@"\\") || !pathFromFLS.StartsWith(@"\"))
                {
                    filePath = pathFromFLS;
                }
                else
                {
                    filePath = projectDir + pathFromFLS;
                }

            }

            return filePath;
        }
    }

    /// <summary>
    /// Plain holder for a grid row's group placement; a new instance has a null GroupName and a
    /// DisplayIndex of -1.
    /// </summary>
    public class RowInfo
    {
        public string GroupName { get; set; }
        public int DisplayIndex { get; set; }

        public RowInfo()
        {
            GroupName = null;
            DisplayIndex = -1;
        }
    }

    /// <summary>
    /// Plain holder for a group name and its grid check-box columns. Columns stays null until
    /// assigned, while GroupName starts as an empty string rather than null.
    /// </summary>
    public class ColumnSchemeData
    {
        public string GroupName { get; set; }
        public System.Collections.ObjectModel.Collection<DataGridViewCheckBoxColumn> Columns { get; set; }

        public ColumnSchemeData()
        {
            GroupName = string.Empty;
            Columns = null;
        }
    }
}
