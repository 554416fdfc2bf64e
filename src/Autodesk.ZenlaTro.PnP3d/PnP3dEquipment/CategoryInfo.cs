/*
 * Describes one equipment category for serialization: its name and labels from BaseInfo, an outlet
 * count, and a list of parameters whose values can be set by position or by name. Clone makes deep
 * copies. A category can be reduced to a template that keeps only its structure, and merged with
 * such a template so that the outlet count and parameter set cover both. Parameter tooltips are
 * filled lazily from the script metadata of the P3D content adapter.
 */
namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    using System;
    using System.Xml.Serialization;
    using Autodesk.ZenlaTro.AcPp3dObjects;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.Base;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    
    [Serializable, XmlType("CategoryInfo", IncludeInSchema = false)]
    public class CategoryInfo : BaseInfo
    {
        protected ParameterList m_Params;
        protected int m_Outlets;
        protected PnP3dACPScript m_Script;

        /// <summary>
        /// Parameters are cloned, so edits to the copy do not reach the source. m_Script is copied
        /// by reference, so the copy and the source share one script object.
        /// </summary>
        public CategoryInfo(CategoryInfo other) : base (other)
        {
            m_Outlets = other.m_Outlets;
            m_Params = (ParameterList)other.m_Params.Clone();
            m_Script = other.m_Script;
        }

        public CategoryInfo(string name, string displayName, string tooltip) : base (name, displayName, tooltip)
        {
            m_Params = new ParameterList();
            m_Outlets = 0;
            m_Script = null;
        }

        public CategoryInfo() : base ()
        {
            m_Params = new ParameterList();
            m_Outlets = 0;
            m_Script = null;
        }

        public override Object Clone() 
        {
            return new CategoryInfo(this);
        }

        public ParameterList Parameters
        {
            get
            {
                return m_Params;
            }
        }

        /// <summary>
        /// Walks the list counting positions and sets the entry at index. A negative or too-large
        /// index changes nothing.
        /// </summary>
        public void SetParameter(int index, string value)
        {
            int i = 0;
            foreach (ParameterInfo p in m_Params)
            {
                if (index == i) // found it
                {
                    p.Data = value;
                    break;
                }
                i++;
            }
        }        

        /// <summary>
        /// Names are compared with ordinal, case-sensitive equality, and only the first match is
        /// set. If nothing matches, nothing changes.
        /// </summary>
        public void SetParameter(string name, string value)
        {
            foreach (ParameterInfo p in m_Params)
            {
                if (p.Name.Equals(name))
                {
                    p.Data = value;
                    break;
                }
            }
        }
        
        [XmlAttribute()]
        public int NumberOfOutlets {
            get {
                return m_Outlets;
            }
            set {
                m_Outlets = value;
            }
        }

        /// <summary>
        /// The template keeps the name, the outlet count and a template of the parameters. Display
        /// name, tooltip and script are left null.
        /// </summary>
        public CategoryInfo MakeTemplate()
        {
            CategoryInfo t;
            t = new CategoryInfo(m_Name, null, null);
            t.m_Outlets = m_Outlets;
            t.m_Params = m_Params.MakeTemplate();
            return t;
        }

        public void MergeTemplate(CategoryInfo tmplt)
        {
            // Merging keeps the larger outlet count, so 2 merged with a template of 3 gives 3, and
            // 4 merged with 3 stays 4.
            m_Outlets = System.Math.Max(m_Outlets, tmplt.m_Outlets);
            m_Params.MergeTemplate(tmplt.m_Params);
        }

        public void InitTooltips()
        {
            // Runs until the script metadata has been found and kept in m_Script; later calls
            // then do nothing. The category's own tooltip is left as it is.
            if (m_Script == null)
            {
                ParameterInfo pInfo;
                PnP3dContentManager contentManager = PnP3dContentManager.getContentManager();
                if (contentManager == null)
                {
                    return;
                }

                PnP3dACPAdapter ACPAdapter = contentManager.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
                if (ACPAdapter == null)
                {
                    return;
                }

                PnP3dACPScript ACPScript = ACPAdapter.getMetaData(Name);
                if (ACPScript == null)
                {
                    return;
                }
                m_Script = ACPScript;

                foreach (PnP3dACPParam ACPParam in ACPScript.Params)
                {
                    // Script parameters with no matching category parameter are skipped.
                    pInfo = this.Parameters[ACPParam.ParamName];
                    if (pInfo != null)
                    {
                        pInfo.Tooltip = ACPParam.LongTip;
                    }
                }
            }
        }
    }
}
