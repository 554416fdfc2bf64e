/*
 * Turns one pipe part from a spec repository into the data the rest of the program reads: a list
 * of display properties, a list of typed geometry parameters, and the part's images. Both lists
 * are built lazily by the Parameters and PartProperties getters from the part set through
 * CurrentPart, so that part must be assigned first. RetrieveParametersFromSpec parses the part's
 * geometry definition and keeps only the names its content script declares, and ToDefinitionString
 * writes the result back out as a definition string. Static helpers find spec repositories by unit
 * system, the P3D content adapter, the project units and localized property names, and map native
 * data-link and object-id pointers to managed objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.P3dProjectParts;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnP3dObjects;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PnP3dCommonUIMgd;


namespace Autodesk.ZenlaTro.PnP3dPlaceholderUtil
{
    public partial class PlaceholderType : BaseInfo
    {
        #region Protected members
        /// <summary>
        /// Null until RetrieveProperties runs on a non-null part; the PartProperties getter fills
        /// it on first read.
        /// </summary>
        protected PropertyList m_Properties = null;
        /// <summary>
        /// Null until RetrieveParametersFromSpec gets past its early checks; after that it is a
        /// list, possibly empty, and the Parameters getter no longer reloads it.
        /// </summary>
        protected ParameterList m_Parameters = null;
        /// <summary>
        /// When set, this overrides the part's own type; when null, the PartType getter copies
        /// m_part.PartType into it on first read.
        /// </summary>
        protected string m_PartType;
        protected string m_PartDisplayName = null;
        protected Part m_part = null;
        /// <summary>
        /// Key for the part image; reading Image for a pipe part sets it to CPP.
        /// </summary>
        protected string m_scriptName = null;
        /// <summary>
        /// Cache for the Image getter; a null here makes the next read query the adapter again.
        /// </summary>
        protected System.Drawing.Bitmap m_Image = null;
        /// <summary>
        /// Defaults to imperial and is exposed through Imperial.
        /// </summary>
        protected bool m_bImperial = true;
        #endregion Protected members

        #region Public methods
        //----------------------------------------------------------------------------
        public PlaceholderType(PlaceholderType other)
            :
            base(other)
        {
            // Lists and the bitmap are cloned so the copy can be edited on its own, but m_part is
            // shared by reference, so both instances point at the same repository part.
            m_Parameters = null == other.m_Parameters ? null : (ParameterList)other.m_Parameters.Clone();
            m_Properties = null == other.m_Properties ? null : (PropertyList)other.m_Properties.Clone();
            m_part = other.m_part;
            // String.Clone returns the same instance; strings are immutable, so sharing them
            // behaves like a copy.
            m_PartType = null == other.m_PartType ? null : (string)other.m_PartType.Clone();
            m_bImperial = other.m_bImperial;
            m_Image = null == other.m_Image ? null : (Bitmap)other.m_Image.Clone();
            m_scriptName = null == other.m_scriptName ? null : (string)other.m_scriptName.Clone();
            m_PartDisplayName = null == other.m_PartDisplayName ? null : (string)other.m_PartDisplayName.Clone();
            // GC.KeepAlive keeps this instance reachable until this point; most members below end
            // with the same call.
            GC.KeepAlive(this);
        }

        //----------------------------------------------------------------------------
        public PlaceholderType()
        {
            // Every cache starts empty, so the lazy getters fill them once CurrentPart is set;
            // imperial is the default unit system.
            m_Parameters = null;
            m_Properties = null;
            m_part = null;
            m_PartType = null;
            m_bImperial = true;
            m_Image = null;
            m_scriptName = null;
            m_PartDisplayName = null;
        }

        //----------------------------------------------------------------------------
        public static string CustomPartSpecsFolderPath()
        {
            // Returns an empty string, not null, when the content configuration is unavailable.
            PnP3dContentConfig pcc = PnP3dContentConfig.GetInstance();
            if (null == pcc)
            {
                return string.Empty;
            }
            return pcc.CPackCommon.CustomPartsSepcsFolderPath;
        }

        //----------------------------------------------------------------------------
        public static PnP3dACPAdapter GetACPAdapter()
        {
            // Null when no content manager exists, or when the adapter registered for the P3D
            // domain is not a PnP3dACPAdapter, because the as cast then yields null.
            PnP3dContentManager contentMgr = PnP3dContentManager.getContentManager();
            if (null == contentMgr)
            {
                return null;
            }
            return contentMgr.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
        }

        //---------------------------------------------------------------------------
        // Accessor to project unitstype
        public static ProjectUnitsType GetProjectUnitsType()
        {
            // Without a Piping project part the units default to Metric; otherwise the part is
            // cast to PipingProject, and that cast throws if the part is another project type.
            Project piping = PlantApplication.ProjectPart("Piping");
            // The cast to object makes this a reference comparison with null, bypassing any
            // overloaded equality operator.
            if (null == (object)piping)
                return ProjectUnitsType.Metric;
            return ((PipingProject)piping).ProjectUnitsType;
        }

        //---------------------------------------------------------------------------
        // Returns name of "PlaceHolder Imperial" or "PlaceHolder Metric"
        // depending upon whether you ask for Imperial or not...
        //
        public static string GetPlaceholderSpecName(bool bImperial)
        {
            if (!bImperial)
            {
                return "PlaceHolder Metric";
            }
            else
            {
                return "PlaceHolder Imperial";
            }
        }

        //---------------------------------------------------------------------------
        // Returns name of "CustomParts Imperial" or "CustomParts Metric"
        // depending upon whether you ask for Imperial or not...
        //
        public static string GetCustomPartsSpecName(bool bImperial)
        {
            if (!bImperial)
            {
                return "CustomParts Metric";
            }
            else
            {
                return "CustomParts Imperial";
            }
        }

        //---------------------------------------------------------------------------
        // This function returns a repository based upon the name above, after insuring it's there.
        //
        public static PartsRepository.PartsRepository GetPlaceholderRepository(bool bImperial, bool bShowMissingMsg)
        {
            // Looks the repository up by its spec name, for example PlaceHolder Metric when
            // bImperial is false; a missing spec manager is treated like a missing repository.
            string eSpec = GetPlaceholderSpecName(bImperial);
            SpecManager specMgr = SpecManager.GetSpecManager();
            PartsRepository.PartsRepository eRepository = null != specMgr ? specMgr.GetRepository(eSpec) : null;
            // The alert shows only when the repository is missing and the caller asked for it;
            // either way the result may be null, so callers must check it.
            if ((eRepository == null) && (bShowMissingMsg == true))
            {
                TaskDialogs.ShowPipeSpecificationNotLoadedAlertDialog(null, eSpec);
            }
            return eRepository;
        }

        //---------------------------------------------------------------------------
        // This function returns a repository based upon the name above, after insuring it's there.
        //
        public static PartsRepository.PartsRepository GetCustomPartsRepository(bool bImperial, bool bShowMissingMsg)
        {
            // Same lookup as GetPlaceholderRepository, but with the CustomParts spec names, for
            // example CustomParts Imperial when bImperial is true.
            string eSpec = GetCustomPartsSpecName(bImperial);
            SpecManager specMgr = SpecManager.GetSpecManager();
            PartsRepository.PartsRepository eRepository = null != specMgr ? specMgr.GetRepository(eSpec) : null;
            if ((eRepository == null) && (bShowMissingMsg == true))
            {
                TaskDialogs.ShowPipeSpecificationNotLoadedAlertDialog(null, eSpec);
            }
            return eRepository;
        }

        //---------------------------------------------------------------------------
        public unsafe static PnPDatabase GetPnPDatabase(AcPpDataLinksManager* pDLM)
        {
            // The value returned by Module1.GetPnPDatabaseHandle for the data-link manager is read as
            // a GCHandle; Target must be read before Free, because a freed handle no longer gives its
            // object.
            IntPtr holder = new IntPtr(Module1.GetPnPDatabaseHandle(pDLM));
            GCHandle handle = (GCHandle)holder;
            PnPDatabase dlmDB = (PnPDatabase)handle.Target;
            handle.Free();
            return dlmDB;
        }

        //---------------------------------------------------------------------------
        // Returns true only if the indicated row is a placeholder part...
        public unsafe static bool isPartPlaceholder(int rowId)
        {
            // Resolves the row for rowId in the data-link database and passes it to RowContains
            // with the marker Placeholder; isPartCustomPart does the same with Custom.
            return RowContains(GetPnPDatabase(getDataLinkManager()).GetRow(rowId), "Placeholder");
        }

        //---------------------------------------------------------------------------
        // Returns true only if the indicated row is a custom part...
        public unsafe static bool isPartCustomPart(int rowId)
        {
            return RowContains(GetPnPDatabase(getDataLinkManager()).GetRow(rowId), "Custom");
        }

        public unsafe static Autodesk.AutoCAD.DatabaseServices.ObjectId AcDbObjectIdToObjectId(AcDbObjectId* objId)
        {
            Autodesk.AutoCAD.DatabaseServices.ObjectId retId;
            // Reads the first 64 bits at objId as the native id value and wraps them in an IntPtr
            // to build the managed ObjectId; objId must point at a valid id, since it is
            // dereferenced directly.
            IntPtr objIntPtr = new IntPtr(*(long*)objId);
            retId = new Autodesk.AutoCAD.DatabaseServices.ObjectId(objIntPtr);
            return retId;
        }
        //-------------------------------------------------------------------------
        public static string FindPropertyDisplayName(string tableName, string propName)
        {
            string propDisplayName = null;
            // The name is looked up in the string table of the project that owns the Piping part,
            // under tableName, which RetrieveProperties passes as the part type; without a Piping
            // part there is no table, and the raw name is returned.
            Project pipingProjectPart = PlantApplication.ProjectPart("Piping");
            propDisplayName = null;
            AppStringTableReader reader = null == (object)pipingProjectPart ? null : pipingProjectPart.OwnerPlantProject.GetStringTableReader();
            if (null == (object)reader)
            {
                return propName;
            }
            reader.FindLocalizedString(AppStringTableReader.StringTableType.PROPERTYDEFINITION, tableName, propName, ref propDisplayName);
            // Falls back to the raw name when no localized text exists, so Material with no table
            // entry is shown as Material; for a non-empty propName the result is never null or
            // empty.
            if (string.IsNullOrEmpty(propDisplayName))
            {
                propDisplayName = propName;
            }
            return propDisplayName;
        }
#endregion Public methods

#region Public Accessors
        //----------------------------------------------------------------------------
        public void RetrieveProperties()
        {
            // Does nothing when no part is set and leaves m_Properties as it was, so
            // PartProperties stays null until a part is assigned.
            if (m_part != null)
            {
                // Each call starts from a new list, so a second call discards earlier values and
                // edits.
                m_Properties = new PropertyList();

                PropertyInfo propInfo = null;
                string propName = "";
                string tableName;

                // Every block follows the same pattern: the constructor gets the column name and
                // three empty strings, the value and the default both come from that part column
                // as text, and propName is then set to the column name only for the display-name
                // lookup in the table named after PartType.
                propInfo = new PropertyInfo("PartSizeLongDesc", propName, propName, propName);
                // Each indexed column must give a non-null value, because ToString is called on it
                // directly and a null would throw.
                propInfo.Value = m_part["PartSizeLongDesc"].ToString();
                propInfo.DefaultValue = m_part["PartSizeLongDesc"].ToString();
                propName = "PartSizeLongDesc";
                // On first use PartType may read m_part.PartType and cache it in m_PartType.
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("PnPClassName", propName, propName, propName);
                propInfo.Value = m_part["PnPClassName"].ToString();
                propInfo.DefaultValue = m_part["PnPClassName"].ToString();
                propName = "PnPClassName";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("PnPID", propName, propName, propName);
                propInfo.Value = m_part["PnPID"].ToString();
                propInfo.DefaultValue = m_part["PnPID"].ToString();
                propName = "PnPID";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("PartFamilyId", propName, propName, propName);
                propInfo.Value = m_part["PartFamilyId"].ToString();
                propInfo.DefaultValue = m_part["PartFamilyId"].ToString();
                propName = "PartFamilyId";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("NominalDiameter", propName, propName, propName);
                propInfo.Value = m_part["NominalDiameter"].ToString();
                propInfo.DefaultValue = m_part["NominalDiameter"].ToString();
                propName = "NominalDiameter";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("NominalUnit", propName, propName, propName);
                propInfo.Value = m_part["NominalUnit"].ToString();
                propInfo.DefaultValue = m_part["NominalUnit"].ToString();
                propName = "NominalUnit";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("Material", propName, propName, propName);
                propInfo.Value = m_part["Material"].ToString();
                propInfo.DefaultValue = m_part["Material"].ToString();
                propName = "Material";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("MaterialCode", propName, propName, propName);
                propInfo.Value = m_part["MaterialCode"].ToString();
                propInfo.DefaultValue = m_part["MaterialCode"].ToString();
                propName = "MaterialCode";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("PressureClass", propName, propName, propName);
                propInfo.Value = m_part["PressureClass"].ToString();
                propInfo.DefaultValue = m_part["PressureClass"].ToString();
                propName = "PressureClass";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("SizeRecordId", propName, propName, propName);
                propInfo.Value = m_part["SizeRecordId"].ToString();
                propInfo.DefaultValue = m_part["SizeRecordId"].ToString();
                propName = "SizeRecordId";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("ContentGeometryTemplate", propName, propName, propName);
                propInfo.Value = m_part["ContentGeometryTemplate"].ToString();
                propInfo.DefaultValue = m_part["ContentGeometryTemplate"].ToString();
                propName = "ContentGeometryTemplate";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("ContentDomain", propName, propName, propName);
                propInfo.Value = m_part["ContentDomain"].ToString();
                propInfo.DefaultValue = m_part["ContentDomain"].ToString();
                propName = "ContentDomain";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("Manufacturer", propName, propName, propName);
                propInfo.Value = m_part["Manufacturer"].ToString();
                propInfo.DefaultValue = m_part["Manufacturer"].ToString();
                propName = "Manufacturer";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("PartFamilyLongDesc", propName, propName, propName);
                propInfo.Value = m_part["PartFamilyLongDesc"].ToString();
                propInfo.DefaultValue = m_part["PartFamilyLongDesc"].ToString();
                propName = "PartFamilyLongDesc";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                m_Properties.Add(propInfo);

                // EndType and MatchingPipeOd come from the first port, not from part columns; a
                // part without ports gets empty strings for both value and default.
                propName = "";
                propInfo = new PropertyInfo("EndType", propName, propName, propName);
                propName = "EndType";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                if (m_part.Ports.Count > 0)
                {
                    Port port = m_part.Ports[0];
                    // Only port 0 is read, so when ports differ the list shows the first port's
                    // end condition.
                    propInfo.Value = port.EndCondition;
                    propInfo.DefaultValue = port.EndCondition;
                }
                else
                {
                    propInfo.Value = string.Empty;
                    propInfo.DefaultValue = string.Empty;
                }
                m_Properties.Add(propInfo);

                propName = "";
                propInfo = new PropertyInfo("MatchingPipeOd", propName, propName, propName);
                propName = "MatchingPipeOd";
                tableName = PartType;
                propInfo.DisplayName = (FindPropertyDisplayName(tableName, propName));
                if (m_part.Ports.Count > 0)
                {
                    Port port = m_part.Ports[0];
                    // MatchingPipeOd is read through the port's indexer and turned into text like
                    // the part columns above.
                    propInfo.Value = port["MatchingPipeOd"].ToString();
                    propInfo.DefaultValue = port["MatchingPipeOd"].ToString();
                }
                else
                {
                    propInfo.Value = string.Empty;
                    propInfo.DefaultValue = string.Empty;
                }
                m_Properties.Add(propInfo);
                GC.KeepAlive(this);
            }
        }

        //----------------------------------------------------------------------------
        public bool RetrieveParametersFromSpec()
        {

            // Any exception during the parse, such as a repeated name or a segment without an
            // equals sign, makes the method return false.
            try
            {
                // Each early return leaves m_Parameters untouched, so the Parameters getter tries
                // again on its next read.
                if (m_part == null)
                    return false;

                PnP3dContentManager contentMgr = new PnP3dContentManager();
                if (null == contentMgr)
                    return false;

                PartGeometry pg = m_part.Geometry;
                if (null == pg)
                    return false;

                string pgDef = pg.Definition;
                if (null == pgDef)
                    return false;

                // The adapter is chosen by the geometry's own content domain, and its script
                // metadata for the part supplies parameter names, defaults, tips and types.
                PnP3dContentAdapter adp = contentMgr.findAdapterByContentDomain(pg.Domain);
                if (null == adp)
                    return false;

                PnP3dACPScript script = adp.getMetaData(m_part);
                if (null == script)
                    return false;

                // From here on m_Parameters is non-null, so even a failed parse leaves an empty
                // list that the Parameters getter will not reload.
                if (null == m_Parameters)
                {
                    m_Parameters = new ParameterList();
                }
                else
                {
                    m_Parameters.Clear();
                }

                ParameterInfo paramInfo;
                // Collects the name=value pairs of the comma-separated definition; for
                // D=10,L=100,OF=5 it holds D with 10, L with 100 and OF with 5.
                Dictionary<string, string> paramDict = new Dictionary<string, string>();
                int prevPos = 0;
                int nextPos = 0;
                string stringedParam;
                while (true)
                {
                    // Each pass takes the text up to the next comma; when no comma remains, the
                    // last segment is handled and matched against the script, so the loop always
                    // ends through one of the returns.
                    nextPos = pgDef.IndexOf(',', prevPos);
                    stringedParam = null;
                    if (-1 == nextPos)
                    {
                        // The last segment runs to the end of the string; a definition with no
                        // comma at all, such as D=10, is handled entirely here.
                        stringedParam = pgDef.Substring(prevPos, pgDef.Length - prevPos);

                        // Splits at the first equals sign, so a value may itself contain equals
                        // signs; a segment with none makes Substring(0, -1) throw and the method
                        // return false, and an empty definition fails the same way.
                        int eql_pos = stringedParam.IndexOf('=');
                        string value = stringedParam.Substring(eql_pos + 1, stringedParam.Length - eql_pos - 1);
                        string key = stringedParam.Substring(0, eql_pos);
                        // Add throws on a repeated name, so a definition that lists the same
                        // parameter twice fails the whole parse.
                        paramDict.Add(key, value);

                        // Pipe parts do not take the OF and L parameters from the definition
                        if (0 == String.Compare(m_part.PartType, "Pipe", true))
                        {
                            // PartType is compared ignoring case; with the example above, a Pipe
                            // keeps only D.
                            if (paramDict.ContainsKey("OF")) paramDict.Remove("OF");
                            if (paramDict.ContainsKey("L")) paramDict.Remove("L");
                        }

                        // We have filled the parameter dictionary...now scan the script params
                        foreach (Autodesk.ZenlaTro.PnP3dContentMgd.PnP3dACPParam p in script.Params)
                        {
                            // Check if a param name in script is in the collection
                            if (paramDict.ContainsKey(p.ParamName))
                            {
                                // Entries follow the script's parameter order, not the
                                // definition's, and definition entries the script does not declare
                                // are dropped.
                                paramInfo = new ParameterInfo();
                                paramInfo.Name = p.ParamName;

                                // The value comes from the part's definition and the default from
                                // the script, so the two may differ.
                                paramInfo.Value = paramDict[p.ParamName];
                                paramInfo.DefaultValue = p.DefaultValue;
                                paramInfo.Tooltip = p.LongTip;

                                // Script types map case-insensitively: LENGTH to d, LENGTH0 to d0,
                                // ANGLE to a, and any other type falls back to d.
                                if (0 == String.Compare(p.ParamType, "LENGTH", true))
                                {
                                    paramInfo.Type = "d";
                                }
                                else if (0 == String.Compare(p.ParamType, "LENGTH0", true))
                                {
                                    paramInfo.Type = "d0";
                                }
                                else if (0 == String.Compare(p.ParamType, "ANGLE", true))
                                {
                                    paramInfo.Type = "a";
                                }
                                else
                                {
                                    paramInfo.Type = "d";
                                }
                                m_Parameters.Add(paramInfo);
                            }
                        }
                        // Returns true even when no script parameter matched, which leaves an
                        // empty list.
                        return true;
                    }
                    else
                    {
                        // A middle segment is split the same way, and prevPos moves past the
                        // comma; for D=10,L=100 the first pass takes D=10 and sets prevPos to 5.
                        stringedParam = pgDef.Substring(prevPos, nextPos - prevPos);
                        int eql_ind = stringedParam.IndexOf('=');
                        String def_val = stringedParam.Substring(eql_ind + 1, stringedParam.Length - eql_ind - 1);
                        String param_name = stringedParam.Substring(0, eql_ind);
                        paramDict.Add(param_name, def_val);

                        prevPos = nextPos + 1;
                    }

                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        //----------------------------------------------------------------------------
        public string GetStringedParameters()
        {
            // Goes through Parameters, so the list is loaded on first use; an empty string when
            // it cannot be loaded or is empty.
            if (Parameters != null && m_Parameters.Count != 0)
            {
                string paramString = m_Parameters.ToString();
                GC.KeepAlive(this);
                return paramString;
            }
            else
            {
                GC.KeepAlive(this);
                return string.Empty;
            }
        }

        //----------------------------------------------------------------------------
        public string ToDefinitionString()
        {
            // Works on a copy, so disposing it leaves m_Parameters intact; Parameters loads the
            // list on first use.
            ParameterList paramList = new ParameterList();
            paramList.AddRange(Parameters);

            // The __unique__=1 pair is always appended; a list rendering as D=10 gives
            // D=10,__unique__=1.
            string definitionString = paramList.ToString() + ",__unique__=1";
            // Dispose is called only if ParameterList implements IDisposable; otherwise the as
            // cast yields null.
            IDisposable disposable = (object)paramList as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            GC.KeepAlive(this);
            return definitionString;
        }
#endregion Public Accessors

#region Abstract Overrides
       
        //----------------------------------------------------------------------------
        public override System.Object Clone()
        {
            // Goes through the copy constructor, so the clone shares the repository part but has
            // its own parameter and property lists.
            return new PlaceholderType(this);
        }
#endregion Abstract Overrides

        #region Accessors
        //----------------------------------------------------------------------------
        public System.Drawing.Bitmap SizingImage
        {
            get
            {
                // Unlike Image, this is not cached: each read asks the P3D adapter again for the
                // sizing image of PartType, and the getter returns null when no manager or adapter
                // exists.
                PnP3dContentManager contentMgr = PnP3dContentManager.getContentManager();
                if (null != contentMgr)
                {
                    PnP3dACPAdapter adapter = contentMgr.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
                    if (null != adapter)
                    { 
                        System.Drawing.Bitmap retBitmap = adapter.getSizingImage(PartType);
                        GC.KeepAlive(this);
                        return retBitmap;
                    }
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //----------------------------------------------------------------------------
        public Bitmap Image
        {
            get
            {
                // Doing the Image from the ACPAdapter caches this value for next use...		
                if (m_Image != null)
                    return m_Image;
                // Pipe parts, matched ignoring case, always use the CPP image, and this overwrites
                // m_scriptName, which ScriptName then reports.
                if (0 == String.Compare(PartType, "Pipe", true))
                    m_scriptName = "CPP";
                // Without a script name the adapter has no key, so null is returned and nothing is
                // cached.
                if (string.IsNullOrEmpty(m_scriptName))
                {
                    GC.KeepAlive(this);
                    return null;
                }
                PnP3dContentManager contentMgr = PnP3dContentManager.getContentManager();
                if (null != contentMgr)
                {
                    PnP3dACPAdapter adapter = contentMgr.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
                    if (null != adapter)
                    { 
                       // A null result from the adapter is stored as well, so the next read
                       // queries again.
                       m_Image = adapter.getImage(m_scriptName, PnP3dContentAdapter.imageType.NORMAL);
                    }
                }
                GC.KeepAlive(this);
                return m_Image;
            }
        }

        //----------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the property containing the Default/current parameters used to create this part instance.  (Should only be used before creation...)
        /// </summary>
        public ParameterList Parameters
        {
            get
            {
                // Loads on first read only; if the load stops early the getter returns null, and
                // setting Parameters to null forces a reload on the next read.
                if (m_Parameters == null)
                {
                    RetrieveParametersFromSpec();
                }
                return m_Parameters;
            }
            set { m_Parameters = value; }
        }

        //----------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the property containing the current properties of this instance.
        /// </summary>
        public PropertyList PartProperties
        {
            get
            {
                // Same lazy pattern; with no part set, RetrieveProperties does nothing and null is
                // returned.
                if (m_Properties == null)
                {
                    RetrieveProperties();
                }
                return m_Properties;
            }
            set { m_Properties = value; }
        }

        //----------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the property containing the current repository-able Part of this instance.
        /// </summary>
        public Part CurrentPart
        {
            get
            {
                return m_part;
            }
            // Assigning a new part does not clear the lists, part type or image built from the
            // previous part; set Parameters and PartProperties to null to have them rebuilt.
            set { m_part = value; }
        }

        //----------------------------------------------------------------------------
        public string PartType
        {
            set { m_PartType = value; }
            get
            {
                // Needs m_part when no type was set explicitly; once copied, the cached type does
                // not follow later part changes.
                if (m_PartType == null)
                {

                    m_PartType = m_part.PartType;

                }
                GC.KeepAlive(this);
                return m_PartType;
            }
        }

        public string PartDisplayName
        {
            get { return m_PartDisplayName; }
            set { m_PartDisplayName = value; }
        }
        //----------------------------------------------------------------------------
        // Read-only Script Name
        public string ScriptName
        {
            get { return m_scriptName; }
        }
        /// <summary>
        /// Only stored here; the static spec-name helpers take the flag as an argument instead of
        /// reading it.
        /// </summary>
        public Boolean Imperial { get { return m_bImperial; } set { m_bImperial = value; } }
#endregion Accessors
    }
}
