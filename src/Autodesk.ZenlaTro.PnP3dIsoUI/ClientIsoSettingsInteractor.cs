/*
 * Wraps one style's client iso settings object so the settings UI can read and write it without
 * null checks of its own: every getter falls back to a fixed default and every setter does nothing
 * when no settings object was supplied. Folder and file properties convert between the full paths
 * the UI shows and the project-relative forms kept in the settings, through PnPIsoFilePathsManager
 * and the current project. Nested parameter groups for cutback elbows, fixed-length pipes, LDS and
 * BOM options are created on first write. Connection text entries are matched case-insensitively
 * on their ShowCoordsName, and can be added, updated, fetched and expanded into display strings.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;

using Autodesk.ZenlaTro.PnP3dIsoDbx;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    /// <summary>
    /// *** Access only client data stored in the Private area of the database.
    /// </summary>
    public class ClientIsoSettingsInteractor
    {
        /// <summary>
        /// The wrapped settings object, which may be null; every member checks it first. Writes go
        /// straight into this object, so any other holder of the same reference sees them.
        /// </summary>
        private PnPClientIsoSettings m_isoClientSettings;

        public ClientIsoSettingsInteractor(PnPClientIsoSettings isoclientSettings)
        {
            m_isoClientSettings = isoclientSettings;
        }

        #region CLIENT SETTINGS

        /// <summary>
        /// The setter stores a relative form and the getter expands it. For example, with style
        /// Metric and the project in C:\Proj, setting C:\Proj\Isometric\Metric\Styles stores
        /// \Styles, and reading \Styles back gives C:\Proj\Isometric\Metric\Styles. A path outside
        /// that folder is stored and returned unchanged. With no current project the getter returns
        /// an empty string.
        /// </summary>
        public string StyleFilesDirectory
        {
            get
            {
                if(m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                return PnPIsoFilePathsManager.GetFullFilePath(m_isoClientSettings.IsoStyleName, m_isoClientSettings.StyleFilesDirectory);
            }
            set
            {
                if(m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.StyleFilesDirectory = PnPIsoFilePathsManager.GetRelativePathIfAvailable(m_isoClientSettings.IsoStyleName, value);
            }
        }

        /// <summary>
        /// Uses the same relative/full round trip as StyleFilesDirectory; ProdIsoDrawingsDirectory
        /// builds on this value.
        /// </summary>
        public string ProdOutputDirectory
        {
            get
            {
                if(m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                return PnPIsoFilePathsManager.GetFullFilePath(m_isoClientSettings.IsoStyleName, m_isoClientSettings.ProdOutputDirectory);
            }
            set
            {
                if(m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.ProdOutputDirectory = PnPIsoFilePathsManager.GetRelativePathIfAvailable(m_isoClientSettings.IsoStyleName, value);
            }
        }

        /// <summary>
        /// Uses the same round trip as ProdOutputDirectory; QuickIsoDrawingsDirectory builds on
        /// this value.
        /// </summary>
        public string QuickOutputDirectory
        {
            get
            {
                if(m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                return PnPIsoFilePathsManager.GetFullFilePath(m_isoClientSettings.IsoStyleName, m_isoClientSettings.QuickOutputDirectory);
            }
            set
            {
                if(m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.QuickOutputDirectory = PnPIsoFilePathsManager.GetRelativePathIfAvailable(m_isoClientSettings.IsoStyleName, value);
            }
        }

        /// <summary>
        /// Uses the other path encoding. The setter makes a path inside the project folder relative
        /// to &lt;project&gt;\Isometric\&lt;style&gt;, and the getter rejoins it with that folder
        /// and normalizes it. When a project is open and the stored value is empty, the getter
        /// throws ArgumentNullException.
        /// </summary>
        public string SamplePCFPath
        {
            get
            {
                if(m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                return PnPIsoFilePathsManager.GetAbsolutePathFromStyle(m_isoClientSettings.IsoStyleName, m_isoClientSettings.IsoSamplePcfPath);
            }
            set
            {
                if(m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.IsoSamplePcfPath = PnPIsoFilePathsManager.GetRelativeDirectoryPath(m_isoClientSettings.IsoStyleName, value);
            }
        }

        /// <summary>
        /// Read-only. It expands the stored PCFsOutputDirectory the same way as the output folders,
        /// so a value that begins with a single backslash is placed under the style folder.
        /// </summary>
        public string PCFsStorageLocation
        {
            get
            {
                if(m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                return PnPIsoFilePathsManager.GetFullFilePath(m_isoClientSettings.IsoStyleName, m_isoClientSettings.PCFsOutputDirectory);
            }
        }

        public string ProdIsoDrawingsDirectory
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return string.Empty;
                }
                
                // Appends Drawings to the expanded production folder, so
                // C:\Proj\Isometric\Metric\Prod gives C:\Proj\Isometric\Metric\Prod\Drawings. If
                // that folder comes back empty, the result is just Drawings.
                return System.IO.Path.Combine(this.ProdOutputDirectory, "Drawings");
            }
        }

        public string QuickIsoDrawingsDirectory
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                // Quick counterpart of ProdIsoDrawingsDirectory, with the same result when the
                // folder is empty.
                return System.IO.Path.Combine(this.QuickOutputDirectory, "Drawings");
            }
        }
        
        public string CustomExistingStatus
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return string.Empty;
                }

                return m_isoClientSettings.CustomExistingStatus;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.CustomExistingStatus = value;
            }
        }

        /// <summary>
        /// Passes the value through, with a fixed default of DayOfMonthMonthYear when nothing is
        /// wrapped; UseFourDigitYearFormat below defaults to false in the same case.
        /// </summary>
        public PnPClientIsoSettings.DateStyle DateFormat
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return PnPClientIsoSettings.DateStyle.DayOfMonthMonthYear;
                }

                return m_isoClientSettings.DateFormat;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.DateFormat = value;
            }
        }

        public bool UseFourDigitYearFormat
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return false;
                }

                return m_isoClientSettings.UseFourDigitYearFormat;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.UseFourDigitYearFormat = value;
            }
        }

        /// <summary>
        /// Reading never creates the LDS parameter group and reports false when it is missing;
        /// writing creates the group first so the flag has somewhere to be stored.
        /// </summary>
        public bool UseLDSFile
        {
            get
            {
                if (m_isoClientSettings == null || m_isoClientSettings.IsoLDS == null)
                {
                    return false;
                }

                return m_isoClientSettings.IsoLDS.UseLDS;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoLDS == null)
                {
                    m_isoClientSettings.IsoLDS = new PnPIsoLDSParameters();
                }

                m_isoClientSettings.IsoLDS.UseLDS = value;
            }
        }

        /// <summary>
        /// Kept under the LDSFILE key of the settings' path table, in the same relative form as
        /// SamplePCFPath. The getter returns null, not an empty string, when nothing is wrapped. If
        /// converting the stored value fails, for example because it is empty, the getter returns
        /// the stored value.
        /// </summary>
        public string LDSFilePath
        {
            get
            {
                if(m_isoClientSettings == null)
                {
                    return null;
                }
                
                string path = m_isoClientSettings.GetPath(ConstantStrings.LDSFILE);

                try
                {
                    path = PnPIsoFilePathsManager.GetAbsolutePathFromStyle(m_isoClientSettings.IsoStyleName, path);
                }
                catch
                {
                    // return the stored path as it is
                }

                return path;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                string path = PnPIsoFilePathsManager.GetRelativeDirectoryPath(m_isoClientSettings.IsoStyleName, value);

                m_isoClientSettings.AddPath(ConstantStrings.LDSFILE, path);
            }
        }

        /// <summary>
        /// Uses the same storage as LDSFilePath, under the LDTFILE key. Here any failure while
        /// converting to a full path reaches the caller.
        /// </summary>
        public string LDTFilePath
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return null;
                }

                string path = m_isoClientSettings.GetPath(ConstantStrings.LDTFILE);
                return PnPIsoFilePathsManager.GetAbsolutePathFromStyle(m_isoClientSettings.IsoStyleName, path);
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                string path = PnPIsoFilePathsManager.GetRelativeDirectoryPath(m_isoClientSettings.IsoStyleName, value);

                m_isoClientSettings.AddPath(ConstantStrings.LDTFILE, path);
            }
        }

        /// <summary>
        /// The three cutback elbow properties share one lazily created parameter object. When it is
        /// missing, the getters report false, Both or null, and whichever setter runs first creates
        /// it.
        /// </summary>
        public bool CutbackElbowSeparateLine
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return false;
                }

                var cutbackelbow = m_isoClientSettings.IsoCutbackElbows;
                if (cutbackelbow == null)
                {
                    return false;
                }

                return cutbackelbow.SeparateLine;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoCutbackElbows == null)
                {
                    m_isoClientSettings.IsoCutbackElbows = new PnPIsoCutbackElbowsParameters();
                }

                m_isoClientSettings.IsoCutbackElbows.SeparateLine = value;
            }
        }

        public DescriptionFormat CutbackElbowFormat
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return DescriptionFormat.Both;
                }

                var cutbackelbow = m_isoClientSettings.IsoCutbackElbows;
                if (cutbackelbow == null)
                {
                    return DescriptionFormat.Both;
                }

                return cutbackelbow.Format;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoCutbackElbows == null)
                {
                    m_isoClientSettings.IsoCutbackElbows = new PnPIsoCutbackElbowsParameters();
                }
                
                m_isoClientSettings.IsoCutbackElbows.Format = value;
            }
        }

        public string CutbackElbowDescription
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return null;
                }

                var cutbackelbow = m_isoClientSettings.IsoCutbackElbows;
                if (cutbackelbow == null)
                {
                    return null;
                }

                return cutbackelbow.Description;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoCutbackElbows == null)
                {
                    m_isoClientSettings.IsoCutbackElbows = new PnPIsoCutbackElbowsParameters();
                }

                m_isoClientSettings.IsoCutbackElbows.Description = value;
            }
        }

        /// <summary>
        /// Follows the same pattern for the fixed-length pipe parameters, with defaults of false,
        /// Both and null.
        /// </summary>
        public bool FixedLengthPipeSeparateLineForCustomPipe
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return false;
                }

                var fixedlengthpipe = m_isoClientSettings.IsoFixedLengthPipes;
                if (fixedlengthpipe == null)
                {
                    return false;
                }

                return fixedlengthpipe.SeparateLineForCustomPipe;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoFixedLengthPipes == null)
                {
                    m_isoClientSettings.IsoFixedLengthPipes = new PnPIsoFixedLengthPipeParameters();
                }

                m_isoClientSettings.IsoFixedLengthPipes.SeparateLineForCustomPipe = value;
            }
        }

        public DescriptionFormat FixedLengthPipeFormatForCustomPipe
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return DescriptionFormat.Both;
                }

                var fixedlengthpipe = m_isoClientSettings.IsoFixedLengthPipes;
                if (fixedlengthpipe == null)
                {
                    return DescriptionFormat.Both;
                }

                return fixedlengthpipe.CustomPipeFormat;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoFixedLengthPipes == null)
                {
                    m_isoClientSettings.IsoFixedLengthPipes = new PnPIsoFixedLengthPipeParameters();
                }

                m_isoClientSettings.IsoFixedLengthPipes.CustomPipeFormat = value;
            }
        }

        public string FixedLengthPipeDescriptionForCustomPipe
        {
            get
            {
                if (m_isoClientSettings == null)
                {
                    return null;
                }

                var fixedlengthpipe = m_isoClientSettings.IsoFixedLengthPipes;
                if (fixedlengthpipe == null)
                {
                    return null;
                }

                return fixedlengthpipe.CustomPipeDescription;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoFixedLengthPipes == null)
                {
                    m_isoClientSettings.IsoFixedLengthPipes = new PnPIsoFixedLengthPipeParameters();
                }

                m_isoClientSettings.IsoFixedLengthPipes.CustomPipeDescription = value;
            }
        }

        public bool IsSupportDisplayed
        {
            get
            {
                // without client settings, show the support by default
                if (m_isoClientSettings == null)
                {
                    return true;
                }

                return m_isoClientSettings.DisplaySupport;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                m_isoClientSettings.DisplaySupport = value;
            }
        }

        /// <summary>
        /// Adds or updates the connection text for an annotation scheme and returns whether
        /// anything changed. The scheme name is first converted to its ShowCoordinatesUI name,
        /// which is the key entries are matched on, ignoring case. A new entry is added only when
        /// format has non-blank text, and it is marked Modified. An existing entry has its format
        /// and fields replaced only where they differ.
        /// </summary>
        public bool UpdateConnectionText(string schemeName, StringCollection fields, string format)
        {
            // Starts as true so that adding a new entry reports a change; the update branch
            // overwrites it.
            bool bChangeDone = true;

            try
            {
                if (m_isoClientSettings == null)
                {
                    return false;
                }

                string showCoordsName = IsoSettingsInteractor.ConvertAnnotationSchemeNameToShowCoordinatesUI(schemeName).ToString();

                var connectionText = m_isoClientSettings.ConnectionsTexts?.Find(c => string.Compare(showCoordsName, c.ShowCoordsName, true) == 0);
                if (connectionText == null)
                {
                    if (string.IsNullOrWhiteSpace(format)) // dont need to add if format is empty!
                    {
                        return false;
                    }

                    connectionText = new ConnectionText();
                    connectionText.ShowCoordsName = showCoordsName;
                    connectionText.PropertyFields = fields;
                    connectionText.Format = format;
                    connectionText.Modified = true;
                    m_isoClientSettings.ConnectionsTexts.Add(connectionText);
                }
                else
                {
                    bool bFormatChanged = true;
                    // The format comparison ignores case, so changing only the case, for example
                    // {0}-x to {0}-X, counts as no change and keeps the stored text.
                    if (string.Compare(format, connectionText.Format, true) == 0)
                    {
                        bFormatChanged = false;
                    }
                    else
                    {
                        connectionText.Format = format;
                    }

                    bool bFieldsChanged = true;
                    // Fields count as unchanged when they are the same collection, or when both
                    // are non-null and hold the same strings in the same order, ignoring case.
                    // Stored [Size, Tag] with given [size, tag] keeps the stored collection; given
                    // [Tag, Size] replaces it and reports a change.
                    if (connectionText.PropertyFields == fields)
                    {
                        bFieldsChanged = false;
                    }
                    else if (connectionText.PropertyFields != null && fields != null && fields.OfType<string>().SequenceEqual(connectionText.PropertyFields.OfType<string>(), StringComparer.InvariantCultureIgnoreCase))
                    {
                        bFieldsChanged = false;
                    }
                    else
                    {
                        connectionText.PropertyFields = fields;
                    }

                    bChangeDone = bFormatChanged || bFieldsChanged;                        
                }
            }
            catch
            {

            }

            return bChangeDone;
        }

        /// <summary>
        /// Passes the enum's name as the scheme name, so it goes through the same name conversion
        /// and matching; the change flag is discarded.
        /// </summary>
        public void UpdateConnectionText(IsoSettingsInteractor.ShowCoordinatesUI ShowCoords, StringCollection Fields, string Format)
        {
            UpdateConnectionText(ShowCoords.ToString(), Fields, Format);
        }

        /// <summary>
        /// Finds the stored entry for a scheme using the same name conversion and case-insensitive
        /// match. Returns null for an empty name, when nothing is wrapped, or when nothing matches.
        /// </summary>
        public ConnectionText GetClientConnectionText(string schemeName)
        {
            if (string.IsNullOrEmpty(schemeName) || m_isoClientSettings == null)
            {
                return null;
            }

            string showCoordsName = IsoSettingsInteractor.ConvertAnnotationSchemeNameToShowCoordinatesUI(schemeName).ToString();

            return m_isoClientSettings.ConnectionsTexts.Find(c => string.Compare(c.ShowCoordsName, showCoordsName, true) == 0);
        }

        /// <summary>
        /// Fills the ref outputs from the first entry whose ShowCoordsName matches the enum name,
        /// ignoring case. Both outputs are reset first, so missing settings, no match or an error
        /// leave an empty format and a new empty collection. On a match, Fields receives the stored
        /// collection itself, so changing it changes the settings.
        /// </summary>
        public void FetchConnectionText(IsoSettingsInteractor.ShowCoordinatesUI ShowCoords, ref StringCollection Fields, ref string Format)
        {
            Format = string.Empty;
            Fields = new StringCollection();

            try
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }
                foreach (var element in m_isoClientSettings.ConnectionsTexts)
                {
                    if (string.Compare(element.ShowCoordsName, ShowCoords.ToString(), true) == 0)
                    {
                        Fields = element.PropertyFields;
                        Format = element.Format;
                        break;
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Turns a stored format into display strings. The format is cut at each $, and each piece
        /// is run through string.Format with the fields, wrapped in angle brackets, as arguments.
        /// For example, fields [Size, Tag] and format {0} x {1}$Tag {1} give [&lt;Size&gt; x
        /// &lt;Tag&gt;, Tag &lt;Tag&gt;]. A placeholder index past the field count throws
        /// FormatException, and a null argument also throws; both end in a null result.
        /// </summary>
        public string[] FormatClientConfigConnectionText(StringCollection ConnectionFields, string ConnectionFormat)
        {
            try
            {
                char[] separator = new char[] { '$' };
                string[] formattedData = ConnectionFormat.Split(separator);
                if (formattedData == null || formattedData.Length == 0)
                {
                    return null;
                }

                string[] parameters = new string[ConnectionFields.Count];
                for (int i = 0; i < ConnectionFields.Count; i++)
                {
                    parameters[i] = $"<{ConnectionFields[i]}>";
                }

                for (int i = 0; i < formattedData.Length; i++)
                {
                    var formattedString = string.Format(formattedData[i], parameters);
                    formattedData[i] = formattedString;
                }

                return formattedData;
            }
            catch
            {
            }

            return null;
        }
        #endregion

        #region BOM LAYER


        /// <summary>
        /// Defaults to true when nothing is wrapped or the BOM column group is missing; the setter
        /// creates the group on first write.
        /// </summary>
        public bool UseSingeSCHColumn
        {
            get
            {
                if (m_isoClientSettings == null ||
                    m_isoClientSettings.IsoBOMColumns == null)
                {
                    return true;
                }

                return m_isoClientSettings.IsoBOMColumns.UseSingleSCHColumn;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if(m_isoClientSettings.IsoBOMColumns == null)
                {
                    m_isoClientSettings.IsoBOMColumns = new PnPIsoBOMColumns();
                }

                m_isoClientSettings.IsoBOMColumns.UseSingleSCHColumn = value;
            }
        }


        /// <summary>
        /// Defaults to None under the same conditions; the setter creates the BOM description group
        /// on first write.
        /// </summary>
        public BOMLongDescriptionType BOMDescriptionType
        {
            get
            {
                if (m_isoClientSettings == null ||
                    m_isoClientSettings.IsoBOMDescriptions == null)
                {
                    return BOMLongDescriptionType.None;
                }

                return m_isoClientSettings.IsoBOMDescriptions.DescriptionType;
            }
            set
            {
                if (m_isoClientSettings == null)
                {
                    return;
                }

                if (m_isoClientSettings.IsoBOMDescriptions == null)
                {
                    m_isoClientSettings.IsoBOMDescriptions = new PnPIsoBOMDescriptions();
                }

                m_isoClientSettings.IsoBOMDescriptions.DescriptionType = value;
            }
        }
        #endregion
    }
}
