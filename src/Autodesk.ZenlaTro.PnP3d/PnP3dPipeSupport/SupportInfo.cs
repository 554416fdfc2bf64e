/*
 * Describes one pipe-support type, identified by its script name, for support lists and selection.
 * Ordering, equality and hashing all use m_ScriptName, and all three ignore case, so
 * sorted lists come out in alphabetical order of script name. Most members only store values.
 * InitParameterList is the one step that computes data: from a nominal diameter it fills the
 * sizing outer diameter, the port count and the script's default parameters, using the P3D content
 * adapter. ND, OuterDiameter, PortCount and Parameters reflect only the last InitParameterList
 * call, so it must be called again after a size change.
 */
namespace Autodesk.ZenlaTro.PnP3dPipeSupport
{
    using System;
    using System.Collections.Specialized;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.AcPp3dObjectsUtils;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    using Autodesk.ZenlaTro.PnP3dObjects;
    using Autodesk.ZenlaTro.PnP3dPipingBase;

	/// <summary>
    /// Class that defines available support types by displayed name (script name) and group (structure type) name.
    /// </summary>
    public class SupportInfo : IComparable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SupportInfo()
        {
            // New supports default to SupportType.eSupport with rotate and flip allowed, no
            // parameters and zero ports until InitParameterList runs.
            m_ScriptName = null;
            m_ScriptDescription = null;
            m_GroupName = null;
            m_GroupDescription = null;
            m_Type = SupportType.eSupport;
            m_IsoSKey = null;
            m_bCanRotate = true;
            m_bCanFlip = true;
            m_Parameters = null;
            m_OD = 0.0;
            m_PortQty = 0;
        }

        /// <summary>
        /// Interface for IComparable. Comparing names (ignore case)
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            // Anything that is not a SupportInfo, null included, returns -1.
            if (obj is SupportInfo)
            {
                string name = (obj as SupportInfo).m_ScriptName;

                // Case-insensitive, so "abc" and "ABC" compare as 0; a null name compares before
                // any non-null name.
                return string.Compare(m_ScriptName, name, true);
            }

            return -1;
        }

        /// <summary>
        /// Overrides Object.Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SupportInfo)
            {
                string name = (obj as SupportInfo).m_ScriptName;

                // Two supports are equal when their script names match ignoring case; two null
                // names are also equal.
                return string.Compare(m_ScriptName, name, true) == 0;
            }

            return false;
        }

        /// <summary>
        /// Overrides Object.GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            // A null name hashes to 0; others ignore case, as Equals does.
            if (m_ScriptName == null)
            {
                return 0;
            }
            else
            {
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_ScriptName);
            }
        }

        /// <summary>
        /// Name of the support script
        /// </summary>
        public string ScriptName
        {
            get
            {
                return m_ScriptName;
            }
            set
            {
                m_ScriptName = value;
            }
        }

        /// <summary>
        /// Description of the support script
        /// </summary>
        public string ScriptDescription
        {
            get
            {
                return m_ScriptDescription;
            }
            set
            {
                m_ScriptDescription = value;
            }
        }

        /// <summary>
        /// Group name of the support script
        /// </summary>
        public string GroupName
        {
            get
            {
                return m_GroupName;
            }
            set
            {
                m_GroupName = value;
            }
        }

        /// <summary>
        /// Description of the group name
        /// </summary>
        public string GroupDescription
        {
            get
            {
                return m_GroupDescription;
            }
            set
            {
                m_GroupDescription = value;
            }
        }

        /// <summary>
        /// Type of the support
        /// </summary>
        public SupportType Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }

        /// <summary>
        /// ISO Symbol Key of the support script
        /// </summary>
        public string IsoSKey
        {
            get
            {
                return m_IsoSKey;
            }
            set
            {
                m_IsoSKey = value;
            }
        }

        /// <summary>
        /// Rotation flag that indicates if the support can be rotated
        /// </summary>
        public bool CanRotate
        {
            get
            {
                return m_bCanRotate;
            }
            set
            {
                m_bCanRotate = value;
            }
        }

        /// <summary>
        /// Flip flag that indicates if the support can be flipped
        /// </summary>
        public bool CanFlip
        {
            get
            {
                return m_bCanFlip;
            }
            set
            {
                m_bCanFlip = value;
            }
        }

        /// <summary>
        /// Init parameter list of the support script
        /// </summary>
        /// <param name="nd">Sizing nominal diameter</param>
        public void InitParameterList(NominalDiameter nd)
        {
            // Parameters are cleared first, so on every early return below Parameters stays null,
            // while ND and OuterDiameter are still updated.
            m_Parameters = null;
            this.m_ND = nd;
            Units pyUnit = (Units) ProjectUnits.CurrentLinearUnit;
            // The sizing OD is looked up for nd in the project's current linear unit.
            m_OD = PnP3dACPAdapter.FindMatchingPipeOD(nd, pyUnit);

            if ((m_Type == SupportType.eCustom))
            {
                // Custom supports need no script: one port and no parameter list.
                m_PortQty = 1;
                return;
            }

            PnP3dContentManager pMan = PnP3dContentManager.getContentManager();
            if (pMan == null)
            {
                GC.KeepAlive(this);
                return;
            }

            // A missing content manager, P3D adapter or script metadata returns early, leaving
            // PortCount at its previous value and Parameters null.
            PnP3dACPAdapter adapt = pMan.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
            if (adapt == null)
            {
                GC.KeepAlive(this);
                return;
            }

            PnP3dACPScript script = adapt.getMetaData(m_ScriptName);
            if (script == null)
            {
                GC.KeepAlive(this);
                return;
            }

            // The port count comes from the script metadata, replacing any earlier value.
            m_PortQty = script.ConnPortNum;

            StringCollection argNames = new StringCollection();
            StringCollection argDefaults = new StringCollection();
            // argNames and argDefaults are filled in parallel with the script's defaults for this
            // OD and unit.
            PnP3dACPAdapter.GetScriptDefaultParameters(script, pyUnit, m_OD, argNames, argDefaults);

            m_Parameters = new ParameterList();
            {
                int i = 0;
                int iUpBnd = (argNames).Count;
                if (0 < iUpBnd)
                {
                    do
                    {
                        string empty = "";
                        // Each default becomes a ParameterInfo named and labelled by its argument
                        // name; for example, a script default for argument L becomes parameter L
                        // holding that default string.
                        ParameterInfo pi = new ParameterInfo(argNames[i], argNames[i], "s", "", argDefaults[i], empty, empty);
                        m_Parameters.Add(pi);
                        i = i + 1;
                    }
                    while (i < iUpBnd);
                }
            }

            GC.KeepAlive(this);
            return;
        }

        /// <summary>
        /// Makes the catalog part of the support as sized by InitParameterList: its script name, kind,
        /// size and parameters. Null when the support has no script parameters.
        /// </summary>
        public PartSizeProperties MakePart()
        {
            if (m_Parameters == null)
            {
                return null;
            }
            PartSizeProperties part = new PartSizeProperties();
            part.Name = m_ScriptName;
            part.Domain = "P3D";
            part.SetPropValue(Constants.SupportType, m_Type.ToString().Substring(1));
            part.SetPropValue("PartFamilyLongDesc", m_ScriptDescription);
            part.SetPropValue("IsoSKey", m_IsoSKey);
            part.SetPropValue("NominalDiameter", m_ND.Value);
            part.SetPropValue("NominalUnit", m_ND.Units);
            part.SetPropValue("MatchingPipeOd", m_OD);
            part.SetPropValue("ContentGeometryParamDefinition", m_Parameters.ToString());
            return part;
        }

        /// <summary>
        /// Sizing nominal diameter of the support
        /// </summary>
        public NominalDiameter ND
        {
            get
            {
                return m_ND;
            }
        }

        /// <summary>
        /// Sizing pipe outer diameter of the support
        /// </summary>
        public double OuterDiameter
        {
            get
            {
                return m_OD;
            }
        }

        /// <summary>
        /// Number of the ports to connect of the support
        /// </summary>
        public int PortCount
        {
            get
            {
                return m_PortQty;
            }
            set
            {
                m_PortQty = value;
            }
        }

        /// <summary>
        /// Parameter list of the support
        /// </summary>
        public ParameterList Parameters
        {
            get
            {
                return m_Parameters;
            }
        }

        /// <summary>
        /// Name of the support script
        /// </summary>
        protected string m_ScriptName;

        /// <summary>
        /// Description of the support script
        /// </summary>
        protected string m_ScriptDescription;

        /// <summary>
        /// Group name of the support script
        /// </summary>
        protected string m_GroupName;

        /// <summary>
        /// Description of the group name
        /// </summary>
        protected string m_GroupDescription;

        /// <summary>
        /// Type of the support
        /// </summary>
        protected SupportType m_Type;

        /// <summary>
        /// ISO symbol key of the support.
        /// </summary>
        protected string m_IsoSKey;

        /// <summary>
        /// Flag to indicate if the support can be rotated
        /// </summary>
        protected bool m_bCanRotate;

        /// <summary>
        /// Flag to indicate if the support can be flipped
        /// </summary>
        protected bool m_bCanFlip;

        /// <summary>
        /// Nominal diameter of the support sizing pipe
        /// </summary>
        protected NominalDiameter m_ND;

        /// <summary>
        /// Outer diameter of the support sizing pipe
        /// </summary>
        protected double m_OD;

        /// <summary>
        /// Number of the ports to connect of the support
        /// </summary>
        protected int m_PortQty;

        /// <summary>
        /// Parameter list of the support
        /// </summary>
        protected ParameterList m_Parameters;
    }
}
