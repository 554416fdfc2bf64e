/*
 * The rest of NozzleInfo: its property list from the project's Nozzle class, its placement
 * parameters, the parameters of its subtype's script, what it takes from its catalog part, the
 * values of its tag's fields, and the size properties of the part it is made as.
 */
namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.DataLinks;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dContentMgd;
    using Autodesk.ZenlaTro.PnP3dObjects;
    using Autodesk.ZenlaTro.PnPCommonDbx;

    public partial class NozzleInfo
    {
        /// <summary>
        /// Gives the nozzle the properties of the Nozzle class with their defaults, and Tag and
        /// SizeRecordId; properties it has keep their values.
        /// </summary>
        public void InitPropertyList(DataLinksManager dlm, bool bFabricated)
        {
            StringCollection names = null;
            StringCollection values = null;
            dlm.GetDefaultValuesForAllProperties("Nozzle", ref names, ref values);
            for (int i = 0; i < names.Count; i++)
            {
                InitProperty(names[i], values[i]);
            }
            InitProperty("Tag", string.Empty);
            InitProperty("SizeRecordId", string.Empty);
        }

        /// <summary>
        /// Gives the nozzle its placement parameters: LOC (set to the location when one is given),
        /// LIN (the offset, fabricated equipment only) and the points LX1, LY1, LZ1 and LX2, LY2,
        /// LZ2; parameters it has keep their values.
        /// </summary>
        public void InitParameterList(bool bFabricated, bool bInteractive, string location)
        {
            InitParameter("LOC", "s", "0");
            if (location != null)
            {
                m_Params["LOC"].Value = location;
            }
            if (bFabricated)
            {
                InitParameter("LIN", "d", "0");
            }
            foreach (string name in new string[] { "LX1", "LY1", "LZ1", "LX2", "LY2", "LZ2" })
            {
                InitParameter(name, "d", "0");
            }
        }

        /// <summary>
        /// Adds the parameters of the P3D script named after the nozzle's subtype that the nozzle
        /// lacks, with their types and defaults.
        /// </summary>
        public void InitSubTypeSpecificParameters()
        {
            PnP3dContentManager mgr = PnP3dContentManager.getContentManager();
            PnP3dACPAdapter adapter = (mgr == null) ? null : mgr.findAdapterByContentDomain("P3D") as PnP3dACPAdapter;
            PnP3dACPScript script = (adapter == null) ? null : adapter.getMetaData(m_PartSubType);
            if (script != null)
            {
                foreach (PnP3dACPParam prm in script.Params)
                {
                    InitParameter(prm.ParamName, prm.ParamType, prm.DefaultValue);
                }
            }
        }

        /// <summary>
        /// Takes the values of the nozzle's properties from the catalog part of its size record
        /// where the part has them, and the end type of the part's first port.
        /// </summary>
        public void RetrieveFromCatalog(PartsRepository rep, EquipmentType eq)
        {
            Part part = FindPart(rep);
            if (part == null)
            {
                return;
            }
            foreach (PropertyInfo p in m_Properties)
            {
                if (!(part[p.Name] is DBNull) && p.Name != "SizeRecordId")
                {
                    p.Value = Convert.ToString(part[p.Name], CultureInfo.InvariantCulture);
                }
            }
            if (part.Ports.Count > 0)
            {
                m_EndType = part.Ports[0].EndCondition;
            }
        }

        /// <summary>
        /// The fields of the Nozzle tag format with their values: those of the nozzle's data row
        /// when it has one, else the nozzle's property values, else the current tag's values.
        /// </summary>
        protected FormatField[] RetrieveNozzleTagFields(DataLinksManager dlm, PpObjectId id, string currentTag)
        {
            string format = TagFormatHelper.GetTagFormatString("Nozzle");
            FormatToolsUtil ftu = new FormatToolsUtil();
            int rowId = -1;
            if (!id.IsNull)
            {
                try
                {
                    rowId = dlm.FindAcPpRowId(id);
                }
                catch (DLException)
                {
                }
            }
            if (rowId != -1)
            {
                return ftu.TokenizeValueAgainstFormatString(format, currentTag, true, rowId, dlm);
            }

            FormatField[] fields = ftu.Tokenize(format);
            string[] tokens = ftu.TokenizeTagString(currentTag, format);
            for (int i = 0; i < fields.Length; i++)
            {
                PropertyInfo p = m_Properties[fields[i].msPropertyName];
                if (p != null && !string.IsNullOrEmpty(p.Value))
                {
                    fields[i].msValue = p.Value;
                }
                else if (i < tokens.Length)
                {
                    fields[i].msValue = tokens[i];
                }
            }
            return fields;
        }

        /// <summary>
        /// The size properties of the part the nozzle is made as: the script (bitmap) in the P3D
        /// domain, the Nozzle class defaults overwritten by the nozzle's property values, the part's
        /// geometry definition, its port count, its linear unit and the scale to the project unit.
        /// </summary>
        public PartSizeProperties MakePart(Part mgdPart, DataLinksManager dlm, string bitmap, string localPcf, int ports, double scale, Units pcu)
        {
            PartSizeProperties part = new PartSizeProperties();
            part.Name = bitmap;
            part.Domain = "P3D";
            StringCollection names = null;
            StringCollection values = null;
            dlm.GetDefaultValuesForAllProperties("Nozzle", ref names, ref values);
            for (int i = 0; i < names.Count; i++)
            {
                part.SetPropValue(names[i], values[i]);
            }
            foreach (PropertyInfo p in m_Properties)
            {
                part.SetPropValue(p.Name, p.Value);
            }
            part.SetPropValue("ContentGeometryParamDefinition", localPcf);
            part.SetPropValue("NumberOfPorts", ports);
            part.SetPropValue("LinearUnit", pcu);
            part.SetPropValue("Scale", scale);
            return part;
        }

        private void InitProperty(string name, string defaultValue)
        {
            if (m_Properties[name] == null)
            {
                m_Properties.Add(new PropertyInfo(name, null, defaultValue, null));
            }
        }

        private void InitParameter(string name, string type, string defaultValue)
        {
            if (m_Params[name] == null)
            {
                m_Params.Add(new ParameterInfo(name, null, type, null, defaultValue, null, null));
            }
        }
    }
}
