/*
 * Describes equipment nozzles for serialization. NozzleType is one kind of nozzle allowed at a
 * port. NozzleInfo is one port's nozzle: its port identity, alignment case, allowed types and
 * parameters, plus a property list through which tag, size record, pressure class, facing and end
 * type are read and written by key. A nozzle tag is built by joining format field values and
 * delimiters, and the properties that feed it can be reset to the Nozzle class defaults. FindPart
 * resolves the size record in the parts repository, following the migration table when the stored
 * id is stale. MakePart builds size properties from the found part, or from defaults when there is
 * none.
 */
namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Serialization;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.AcPpBase;
    using Autodesk.ZenlaTro.Base;
    using Autodesk.ZenlaTro.DataLinks;
    using Autodesk.ZenlaTro.DataObjects;
    using Autodesk.ZenlaTro.PartsRepository;
    using Autodesk.ZenlaTro.PnP3dObjects;
    using Autodesk.ZenlaTro.PnPCommonDbx;
    using ACGE = Autodesk.AutoCAD.Geometry;

	#region NozzleType
	[Serializable, XmlType("NozzleType", IncludeInSchema = false)]
	public class NozzleType : ICloneable
	{
		protected string m_EndType;
		protected string m_PartType;
		protected string m_PartSubType;
        protected string m_DisplayName;
        protected int m_InsertMethod;

		public NozzleType (NozzleType other)
		{
			m_DisplayName = other.m_DisplayName;
			m_EndType = other.m_EndType;
			m_InsertMethod = other.m_InsertMethod;
			m_PartSubType = other.m_PartSubType;
			m_PartType = other.m_PartType;
		}
		
		public NozzleType ()
		{
		}

		public virtual object Clone()
		{
			return new NozzleType (this);
		}

		[XmlAttribute()]
		public string EndType {
			get {
				return m_EndType;
			}
			set {
				m_EndType = value;
			}
		}

		[XmlAttribute()]
		public string PartType {
			get {
				return m_PartType;
			}
			set {
				m_PartType = value;
			}
		}

		[XmlAttribute()]
		public string PartSubType {
			get {
				return m_PartSubType;
			}
			set {
				m_PartSubType = value;
			}
		}

		[XmlAttribute()]
		public int InsertMethod {
			get {
				return m_InsertMethod;
			}
			set {
				m_InsertMethod = value;
			}
		}

        public string DisplayName {
            get {
                return m_DisplayName;
            }
            set {
                m_DisplayName = value;
            }
        }


		/// <summary>
		/// The template carries the four type fields but not the display name.
		/// </summary>
		public NozzleType MakeTemplate()
		{
			NozzleType t;

			t = new NozzleType();
			t.m_EndType = m_EndType;
			t.m_InsertMethod = m_InsertMethod;
			t.m_PartSubType = m_PartSubType;
			t.m_PartType = m_PartType;

			return t;
		}

		public void MergeTemplate(NozzleType tmplt)
		{
			// Overwrites the four type fields with the template's values and keeps this type's own
			// display name.
			m_EndType = tmplt.m_EndType;
			m_InsertMethod = tmplt.m_InsertMethod;
			m_PartSubType = tmplt.m_PartSubType;
			m_PartType = tmplt.m_PartType;
		}
	} 
	#endregion

	/// <summary>
	/// Contains information about a specific Nozzle
	/// </summary>
	#region NozzleInfo
	[Serializable, XmlType("NozzleInfo", IncludeInSchema = false)]
	public partial class NozzleInfo : BaseInfo
	{
		protected int m_PortIndex;
        protected int m_ParentPortIndex;
		protected string m_PortName;
		protected string m_EndType;
		protected string m_PartSubType;
		/// <summary>
		/// Starts at -1 in both constructors. The copy constructor, MakeTemplate and MergeTemplate
		/// carry it over.
		/// </summary>
		protected int m_NozzleAlignCaseIndex;
        protected List<NozzleType> m_NozzleTypes;    // valid nozzle types that may be placed at this port
        protected ParameterList m_Params;
        protected PropertyList m_Properties;
        /// <summary>
        /// Association GUIDs of ports. They are not serialized, since PortGUIDs is XmlIgnore, and
        /// MakeTemplate leaves them empty.
        /// </summary>
        protected List<string> m_PortGUIDs;

        /// <summary>
        /// Returns the empty string, not null, when the key is absent, so NozzleTag and the other
        /// wrappers never give null for a missing property.
        /// </summary>
        protected string safeGet(string key)
        {
            PropertyInfo p = this.PortProperties[key];

            if (p != null)
            {
                return p.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// An absent key is silently ignored. For example, setting NozzleTag on a nozzle without a
        /// Tag property does nothing.
        /// </summary>
        protected void safeSet(string key, string value)
        {
            PropertyInfo p = this.PortProperties[key];

            if (p != null)
            {
                p.Value = value;
            }
        }

        public NozzleInfo(NozzleInfo other) : base (other)
        {
			m_EndType = other.m_EndType;
			m_PortName = other.m_PortName;
			m_PortIndex = other.m_PortIndex;
			m_PartSubType = other.m_PartSubType;
            m_ParentPortIndex = other.m_ParentPortIndex;
            m_NozzleAlignCaseIndex = other.m_NozzleAlignCaseIndex;

            // The parameter and property lists are cloned, and each nozzle type is cloned into a
            // new list, so the copy can be edited without changing the source. GUID strings are
            // copied into a new list.
            m_Params = (ParameterList) other.m_Params.Clone();
            m_Properties = (PropertyList)other.m_Properties.Clone();

            m_NozzleTypes = new List<NozzleType>();
            foreach (NozzleType nt in other.m_NozzleTypes)
            {
                m_NozzleTypes.Add((NozzleType)nt.Clone());
            }

            m_PortGUIDs = new List<string>();
            foreach (string s in other.PortGUIDs)
            {
                m_PortGUIDs.Add(s);
            }
        }

        public NozzleInfo(string name, string displayName, string tooltip, int index) : base (name, displayName, tooltip)
        {
            m_Params = new ParameterList();
            m_NozzleTypes = new List<NozzleType>();
            m_Properties = new PropertyList();
			m_PortIndex = index;
            m_PortGUIDs = new List<string>();
			m_ParentPortIndex = 0;
			m_NozzleAlignCaseIndex = -1;
        }
        
        /// <summary>
        /// The port index stays 0 until it is set through PortIndex.
        /// </summary>
        public NozzleInfo() : base ()
        {
			m_Params = new ParameterList();
			m_NozzleTypes = new List<NozzleType>();
			m_Properties = new PropertyList();
			m_PortGUIDs = new List<string>();
			m_ParentPortIndex = 0;
			m_NozzleAlignCaseIndex = -1;
        }

        public override Object Clone() 
        {
            return new NozzleInfo(this);
        }

        /// <summary>
        /// Passes null as the third argument to the three-argument overload.
        /// </summary>
        public void InitParameterList(bool bFabricated, bool bInteractive)
        {
            InitParameterList(bFabricated, bInteractive, null);
        }

        public void ResetTagRelatedProperties(DataLinksManager dlm)
        {
            // This method resets the nozzle properties used by the NozzleTag format expression
            // to their default values.

            System.Collections.Specialized.StringCollection propNames = null;
            System.Collections.Specialized.StringCollection propDefValues = null;
            // Property names and default values come back as two parallel lists, so
            // propDefValues[i] is the default for propNames[i].
            dlm.GetDefaultValuesForAllProperties("Nozzle", ref propNames, ref propDefValues);

            // Called with a null id and a null current tag. Only the property names of the
            // returned fields are used here.
            FormatField[] fields = RetrieveNozzleTagFields(dlm, PpObjectId.Null, null);
        
            // Each Nozzle property named by any tag field is reset. A property named by two fields
            // is set twice to the same default, and properties this nozzle lacks are skipped.
            for (int i = 0; i < propNames.Count; i++)
            {
                string propName = propNames[i];

                for (int j = 0; j < fields.Length; j++)
                {
                    FormatField field = fields[j];
                    if (propName == field.msPropertyName)
                    {
                        PropertyInfo p = m_Properties[propName];
                        if (p != null)
                        {
                            string sVal;

                            string sDefValue = propDefValues[i];
                            // A null default becomes the empty string, so reset properties never
                            // hold null.
                            if (sDefValue == null)
                            {
                                sVal = string.Empty;
                            }
                            else
                            {
                                sVal = sDefValue;
                            }

                            p.Value = sVal;
                        }
                    }
                }
            }

            // Clear also the "Tag" property.
            PropertyInfo pTag = m_Properties["Tag"];
            // Tag is set to empty rather than to a class default, even when no format field names
            // it.
            if (pTag != null)
            {
                pTag.Value = string.Empty;
            }
        }		
		
		[XmlAttribute()]
		public string PortName {
			get {
				return m_PortName;
			}
			set {
				m_PortName = value;
			}
		}		

		[XmlAttribute()]
		public int PortIndex {
			get {
				return m_PortIndex;
			}
			set {
				m_PortIndex = value;
			}
		}		

		[XmlAttribute()]
		public int ParentPortIndex {
			get {
				return m_ParentPortIndex;
			}
			set {
				m_ParentPortIndex = value;
			}
		}

		[XmlAttribute()]
		public int AlignCaseIndex {
			get {
				return m_NozzleAlignCaseIndex;
			}
			set {
				m_NozzleAlignCaseIndex = value;
			}
		}

        /// <summary>
        /// Returns the live list, not a copy. safeGet, safeSet and the XmlIgnore wrappers below all
        /// read and write through it.
        /// </summary>
        public PropertyList PortProperties
        {
            get
            {
                return m_Properties;
            }
        }

		/// <summary>
		/// Returns end type
		/// </summary>
		[XmlAttribute()]
		public string EndType
		{
			get { return m_EndType; }
			set { m_EndType = value; }
		}

        /// <summary>
        /// Read and written through the Tag property, so an empty string means either no tag or no
        /// Tag property at all.
        /// </summary>
        [XmlIgnore()]
        public string NozzleTag
        {
            get
            {
                return safeGet("Tag");
            }
            set
            {
                safeSet("Tag", value);
            }
        }

        /// <summary>
        /// Holds the size record GUID as text. FindPart reads it and may rewrite it with a migrated
        /// id.
        /// </summary>
        [XmlIgnore()]
        public string PartSizeRecordId
        {
            get
            {
                return safeGet("SizeRecordId");
            }
            set
            {
                safeSet("SizeRecordId", value);
            }
        }

        [XmlIgnore()]
        public string PressureClass
        {
            get
            {
                return safeGet("PressureClass");
            }
            set
            {
                safeSet("PressureClass", value);
            }
        }

        [XmlIgnore()]
        public string Facing
        {
            get
            {
                return safeGet("Facing");
            }
            set
            {
                safeSet("Facing", value);
            }
        }                

        /// <summary>
        /// For each non-null field, appends its value and then its delimiter. For example, fields
        /// "P" with delimiter "-" and "101" with delimiter "" give "P-101". The current NozzleTag
        /// is passed to RetrieveNozzleTagFields.
        /// </summary>
        public string MakeNozzleTag(DataLinksManager dlm, PpObjectId id, bool bRetrieve)        
        {
            string sTag;
            FormatField[] fields = RetrieveNozzleTagFields(dlm, id, this.NozzleTag);

            PropertyInfo pInfo;
            PropertyList properties = this.PortProperties;        

            sTag = string.Empty;

            // FormattedFields:
            // If a format field has a property as its source, then ensure that the property is 
            // set to the same value.
            foreach (FormatField ff in fields)
            {
                string formattedFieldName = null;
                if (ff != null)
                {
                    FormatField field = ff;
                    
                    if (field.meSource == FormatSource.UserProperty)
                    {
                        formattedFieldName = field.msPropertyName;
                    }

                    sTag += field.msValue;
                    sTag += field.msDelimiter;
                    if (formattedFieldName != null)
                    {
                        pInfo = properties[formattedFieldName];
                        // Values are written back only when bRetrieve is true and the property
                        // exists. With bRetrieve false, the method only builds the string.
                        if (pInfo != null && bRetrieve)
                        {
                            pInfo.Value = field.msValue; // this keeps the Format fields and User Property values in sync when connecting
                        }
                    }
                }
            }

            return sTag;
        }

        /// <summary>
        /// Read-only. It returns the EndType property from the list, which is stored apart from the
        /// m_EndType field behind EndType, so the two can differ.
        /// </summary>
        [XmlIgnore()]
        public string NozzleEndType
        {
            get
            {                
                return safeGet("EndType");
            }
        }



        [XmlIgnore()]
        public string LongDescription
        {
            get
            {
                return safeGet("PartSizeLongDesc");
            }
        }
        
        [XmlIgnore()]
        public int LocationIndex
        {
            // Write-only. The index is written as invariant-culture text into the LOC parameter,
            // so 3 becomes "3" whatever the current culture. A list without LOC ignores it.
            set
            {
                ParameterList pList = this.Parameters;
                PropertyInfo p;
                string name = "LOC";

                p = pList[name];
                if (p != null)
                {
                    p.Value = value.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        [XmlAttribute()]
		public string PartSubType {
			get {
				return m_PartSubType;
			}
			set {
				m_PartSubType = value;
			}
		}

        public ParameterList Parameters
        {
            get
            {
                return m_Params;
            }
        }


        /// <summary>
        /// Returns the live list, so changes made through it change this nozzle. MakeTemplate does
        /// not copy it.
        /// </summary>
        public List<NozzleType> NozzleTypes
        {
            get
            {
                return m_NozzleTypes;
            }
        }

		/// <summary>
		/// Association GUID of the associated port
		/// </summary>
		[XmlIgnore()]
        public List<string> PortGUIDs
        {
            get
            {
                return m_PortGUIDs;
            }
        }

        /// <summary>
        /// The template keeps the port identity, end type, subtype, alignment case, and templates
        /// of the parameters and properties. It has no tooltip, no nozzle types and no port GUIDs.
        /// </summary>
        public NozzleInfo MakeTemplate()
        {
            NozzleInfo t;

            t = new NozzleInfo(m_Name, m_DisplayName, null, m_PortIndex);
			t.m_EndType = m_EndType;
			t.m_PortName = m_PortName;
			t.m_PartSubType = m_PartSubType;
			t.m_ParentPortIndex = m_ParentPortIndex;
			t.m_NozzleAlignCaseIndex = m_NozzleAlignCaseIndex;
			t.m_Params = m_Params.MakeTemplate();
			t.m_Properties = m_Properties.MakeTemplate();
            return t;
        }

        /// <summary>
        /// Name, port index, nozzle types and GUIDs are left as they are. The other scalar fields
        /// are overwritten, and the parameter and property lists are merged.
        /// </summary>
        public void MergeTemplate(NozzleInfo tmplt)
        {
			m_EndType = tmplt.m_EndType;
			m_PortName = tmplt.m_PortName;
			m_PartSubType = tmplt.m_PartSubType;
			m_ParentPortIndex = tmplt.m_ParentPortIndex;
			m_NozzleAlignCaseIndex = tmplt.m_NozzleAlignCaseIndex;
			m_Params.MergeTemplate (tmplt.m_Params);
            m_Properties.MergeTemplate(tmplt.m_Properties);
        }
        		
		public Part FindPart(PartsRepository rep)
		{
			string id;
			Part ndPart = null;

			id = this.PartSizeRecordId;
			// An empty id or "." means no size record, and the method returns null without a
			// lookup.
			if (!(string.IsNullOrEmpty(id) || id == "."))
			{
				ndPart = rep.FindPart(id);
				if (ndPart == null)
				{
					PnPSelectFilter filt;
					PnPDatabase db = rep.Database;
					string tableName = "MigratePartSizeRecordIds";

					// Without the migration table, a missed id simply yields null.
					if (db.Tables.Contains(tableName))
					{
						filt = db.Tables[tableName].PrepareFilter("OldPartSizeRecordId=:GUID");

						// The stored id must parse as a GUID here, because the System.Guid
						// constructor throws FormatException otherwise.
						filt.Parameters["GUID"].ParamType = typeof(System.Guid);
						filt.Parameters["GUID"].Value = new System.Guid(id);

						PnPRow[] rows = filt.Execute(null, false);
						// Only the first matching row is used. The new id is saved back only when
						// the repository finds it, so the next call finds the part directly. A
						// failed migrated lookup keeps the old id and returns null.
						if (rows.Length > 0)
						{
							id = rows[0]["NewPartSizeRecordId"].ToString();
							var guid = new System.Guid(id);
							ndPart = rep.FindPart(guid);
							if (ndPart != null)
							{
								this.PartSizeRecordId = id;
							}
						}
					}
				}
			}

			return ndPart;
		}
		
		/// <summary>
		/// When a part is given, uses its linear unit, port count, geometry definition and geometry
		/// name. Otherwise uses two ports, English units, scale 1 and empty strings. Either way,
		/// all values are passed to the seven-argument overload.
		/// </summary>
		public PartSizeProperties MakePart(Part mgdPart, DataLinksManager dlm)
        {
			Units pcu;
			string bitmap;
            string localPcf;
            int ports;
			double scale = 1.0;

			ports = 2;
			pcu = Units.English;
            bitmap = string.Empty;
            localPcf = string.Empty;
            
            if (mgdPart != null)
            {
                pcu = mgdPart.LinearUnit;
                // The scale comes from NominalDiameter.GetScale, given the part's linear unit and
                // the current linear unit from NativeMethods.
                scale = NominalDiameter.GetScale(pcu, NativeMethods.AcPp3dGetCurrentLinearUnit());
				ports = mgdPart.Ports.Count;
				localPcf = mgdPart.Geometry.Definition;
                bitmap = mgdPart.Geometry.Name;
            }
            return MakePart(mgdPart, dlm, bitmap, localPcf, ports, scale, pcu);
        }
	} 
	#endregion
}
