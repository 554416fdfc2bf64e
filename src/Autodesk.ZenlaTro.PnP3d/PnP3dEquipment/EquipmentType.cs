/*
 * Holds one equipment type (GUID, kind and orientation codes, length unit, elevation, parameters,
 * properties, categories and nozzles) and moves it between memory, XML, gzip-compressed XML, an
 * Open Packaging file and a tree of configuration sections. Every writer ends in ToXmlStreamWriter
 * and its shared XmlSerializer, and every reader ends in FromXmlStreamReader. Parameters live in
 * three places: on the type itself, in each category and in each nozzle. Scale, ToDefinitionString
 * and InitTooltips walk all three in that order. MakeTemplate strips an instance down to a
 * reusable copy, and MergeTemplate folds such a template back in, rebuilding categories and
 * nozzles for fabricated equipment and only updating matching entries otherwise.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.IO.Packaging;
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
	[XmlTypeAttribute("EquipmentType", IncludeInSchema = false)]
	[Serializable]
	public partial class EquipmentType : BaseInfo
	{
        /// <summary>
        /// Equality and hashing rest only on this GUID, so it must be set before the instance is
        /// compared or placed in a hash-based collection.
        /// </summary>
        protected String m_guid = null;
        protected String m_PartType = null;
        protected String m_PartSubType = null;
        /// <summary>
        /// Single-letter kind code tested by the Is...Equipment methods ("F", "L", "C" or "I"); the
        /// comparisons are case-sensitive.
        /// </summary>
        protected String m_Type = null;
		/// <summary>
		/// Orientation code "V" or "H". It may be null, and both orientation tests then return
		/// false.
		/// </summary>
		protected String m_SubType = null;
		protected String m_PackageFileName = null;
		protected ParameterList m_Params = null;
		protected PropertyList m_Properties = null;
		protected List<CategoryInfo> m_Categs = null;
		protected List<NozzleInfo> m_Nozzles = null;
		protected Double m_Elevation;
		/// <summary>
		/// Unit name as text. EUnit converts it to and from the numeric Units value, and
		/// ScaleToProject rewrites it after rescaling.
		/// </summary>
		protected String m_LengthUnit = null;

		/// <summary>
		/// Always returns false, the value that tells Image.GetThumbnailImage to continue rather
		/// than abort.
		/// </summary>
		protected static Boolean ThumbnailCallback()
		{
			return false;
		}

		public override object Clone() 
		{
			return new EquipmentType(this);
		}

		public override String ToString()
		{
            // Falls back to Name when DisplayName is null or empty. GC.KeepAlive(this) keeps the
            // instance reachable until the result is ready, and the same call closes most members
            // below.
            if ( (null != DisplayName) && (0 < DisplayName.Length) )
            {
                GC.KeepAlive(this);
                return DisplayName;
            }
            else
            {
                GC.KeepAlive(this);
                return Name;
            }
		}

		public override Boolean Equals(Object o)
		{
            // Accepts o only when it is an instance of this object's runtime type or a type
            // derived from it; null and anything else are unequal.
            if (GetType().IsInstanceOfType(o))
            {
                // Two types with the same GUID compare equal even when their names, parameters or
                // nozzles differ.
                Boolean ret = ((EquipmentType)o).m_guid.Equals(m_guid);
                GC.KeepAlive(this);
                return ret;
            }
            else
            {
                GC.KeepAlive(this);
                return false;
            }
		}

		public override Int32 GetHashCode()
		{
            Int32 ret = m_guid.GetHashCode();
            GC.KeepAlive(this);
            return ret;
		}

		public Boolean IsFabricatedEquipment()
		{
            Boolean ret = m_Type.Equals("F");
            GC.KeepAlive(this);
            return ret;
		}

		public Boolean IsLibraryEquipment()
		{
            Boolean ret = m_Type.Equals("L");
            GC.KeepAlive(this);
            return ret;
		}

		public Boolean IsParametricEquipment()
		{
            Boolean ret = m_Type.Equals("C");
            GC.KeepAlive(this);
            return ret;
		}

		public Boolean IsImportedEquipment()
		{
            Boolean ret = m_Type.Equals("I");
            GC.KeepAlive(this);
            return ret;
		}

		public Boolean IsVerticalEquipment()
		{
            Boolean ret = ( (null != m_SubType) && (m_SubType.Equals("V")) );
            GC.KeepAlive(this);
            return ret;
		}

		public Boolean IsHorizontalEquipment()
		{
            Boolean ret = ( (null != m_SubType) && (m_SubType.Equals("H")) );
            GC.KeepAlive(this);
            return ret;
		}

		public String ToDefinitionString()
		{
			// Flattens all parameters in a fixed order: the type's own, then each category's in
			// list order, then each nozzle's. Reordering categories or nozzles therefore changes
			// the string.
			ParameterList prms = new ParameterList();
			prms.AddRange(m_Params);

			foreach (CategoryInfo cat in m_Categs)
			{
				prms.AddRange(cat.Parameters);
			}

			foreach (NozzleInfo noz in m_Nozzles)
			{
				prms.AddRange(noz.Parameters);
			}

            String ret = prms.ToString();
            // The string is taken before the list is disposed, and disposal happens only if
            // ParameterList implements IDisposable.
            IDisposable disp = (object)prms as IDisposable;
            if (disp != null)
                disp.Dispose();
            GC.KeepAlive(this);
            return ret;
		}

		public void SavePackage()
		{
			// Opens the file named by m_PackageFileName, or creates it if missing, and replaces
			// only the equipment-type part and its relationship.
			using (Package dst = Package.Open(m_PackageFileName, FileMode.OpenOrCreate))
			{
				Uri eqtUri = new Uri(EquipmentTypeUri, UriKind.Relative);
				Uri uri = PackUriHelper.CreatePartUri(eqtUri);

				// The old part is removed first because CreatePart fails when a part with that URI
				// already exists.
				dst.DeletePart(uri);
				PackagePart dstPart = dst.CreatePart(uri, "text/xml", CompressionOption.Normal);
				using (MemoryStream eqt = new MemoryStream())
				{
					// ToXmlStream disposes its writer and with it eqt. The bytes are therefore
					// recovered through ToArray, which still works on a closed MemoryStream, and
					// copied from a fresh stream.
					ToXmlStream(eqt);
					using (MemoryStream xml = new MemoryStream(eqt.ToArray()))
						CopyStream(xml, dstPart.GetStream());
				}

                // The package-level relationship is recreated under the same fixed ID so that
                // GetPackagePart can find the new part by that ID and check its type.
                dst.DeleteRelationship(PkgPlantEquipmentType);
				dst.CreateRelationship(dstPart.Uri, TargetMode.Internal, PkgPlantEquipmentTypeType, PkgPlantEquipmentType);
			}

            GC.KeepAlive(this);
		}

		public void CreatePackage(String packageFileName)
		{
			// Later SavePackage calls reuse this path.
			m_PackageFileName = packageFileName;
			SavePackage();
		}

		// XML Serialize

		[XmlAttributeAttribute] public String GUID        { get { return m_guid; }        set { m_guid = value; } }
		[XmlAttributeAttribute] public String Type        { get { return m_Type; }        set { m_Type = value; } }
		[XmlAttributeAttribute] public String SubType     { get { return m_SubType; }     set { m_SubType = value; } }
		[XmlAttributeAttribute] public String PartType    { get { return m_PartType; }    set { m_PartType = value; } }
		[XmlAttributeAttribute] public String PartSubType { get { return m_PartSubType; } set { m_PartSubType = value; } }
		[XmlAttributeAttribute] public String LengthUnit  { get { return m_LengthUnit; }  set { m_LengthUnit = value; } }
		[XmlIgnore]             public Int32 EUnit
		{
			get
			{
				// Parses the unit by building a NominalDiameter with a zero value and reading its
				// EUnits; the setter goes the other way through Units.
				NominalDiameter unit = new NominalDiameter(m_LengthUnit, 0.0);
                Int32 ret = (Int32)unit.EUnits;
                GC.KeepAlive(this);
                return ret;
			}
			set
			{
				NominalDiameter unit = new NominalDiameter();
				unit.EUnits = (Units)value;
				LengthUnit = unit.Units;
                GC.KeepAlive(this);
            }
		}
		[XmlIgnore]             public String PackageFileName { get { return m_PackageFileName; } set { m_PackageFileName = value; } }
		[XmlAttributeAttribute] public Double Elevation       { get { return m_Elevation; }       set { m_Elevation = value; } }

		public ParameterList Parameters
		{
			get
			{
                return m_Params;
			}
		}

		public List<CategoryInfo> Categories
		{
			get
			{
                return m_Categs;
			}
		}

		public PropertyList PartProperties
		{
			get
			{
                return m_Properties;
			}
		}

		public List<NozzleInfo> Nozzles
		{
			get
			{
                return m_Nozzles;
			}
		}

		[XmlIgnore] public String EquipmentTag
		{
			get
			{
				// Looks up the "Tag" property. The getter yields an empty string when the type has
				// none, and the setter then does nothing.
				PropertyInfo tag = PartProperties["Tag"];

				if (tag != null)
				{
					String ret = tag.Value;
                    GC.KeepAlive(this);
                    return ret;
				}
				else
				{
                    GC.KeepAlive(this);
                    return String.Empty;
				}
			}
			set
			{
				PropertyInfo tag = PartProperties["Tag"];

				if (tag != null)
				{
					tag.Value = value;
				}

                GC.KeepAlive(this);
            }
		}

		// XML Input/Output

		public void ToXmlFile(String filename)
		{
			using (StreamWriter writer = new StreamWriter(filename))
			{
				ToXmlStreamWriter(writer);
				writer.Close();
			}

            GC.KeepAlive(this);
        }

		public void ToXmlStream(Stream stream)
		{
			// Disposing the writer also closes stream, so callers cannot use the stream
			// afterwards.
			using (StreamWriter writer = new StreamWriter(stream))
				ToXmlStreamWriter(writer);

            GC.KeepAlive(this);
        }

		public void ToXmlStreamWriter(StreamWriter writer)
		{
			// The serializer is built once, from the runtime type of the first instance
			// serialized, and is shared by every later call.
			if (s_serializer == null)
				s_serializer = new XmlSerializer(GetType());

			s_serializer.Serialize(writer, this);
		}

		protected static XmlSerializer s_serializer = null;

		public static EquipmentType FromXmlFile(String filename)
		{
			using (StreamReader reader = new StreamReader(filename))
			{
                try
                {
                    return FromXmlStreamReader(reader);
                }
                finally
                {
				    reader.Close();
			    }
            }
		}

		public static EquipmentType FromXmlStream(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream, true))
			{
                try
                {
                    return FromXmlStreamReader(reader);
                }
                finally
                {
                    reader.Close();
                }
            }
		}

		// Binary Input/Output

		public void ToBinaryFile(String filename)
		{
			using (Stream stream = File.Create(filename))
			{
				ToBinaryStream(stream);
				stream.Close();
			}

            GC.KeepAlive(this);
        }

		public void ToBinaryStream(Stream stream)
		{
			// The compressor must be disposed to write the gzip trailer; the final true leaves the
			// caller's stream open.
			using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Compress, true))
            {
                ToXmlStream(gzipStream);
            }

            GC.KeepAlive(this);
        }

		public static EquipmentType FromBinaryStream(Stream stream)
		{
			// With leaveOpen set, closing the reader inside FromXmlStream closes only the
			// decompressor and not the caller's stream.
			using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                return FromXmlStream(gzipStream);
            }
		}

		// Registry Output

        public void ToRegistry(IConfigurationSection gsec)
        {
            // Writes one subsection named by the GUID that holds LengthUnit and the subsections
            // Properties, Parameters, Categories and Nozzles.
            using (IConfigurationSection typ = gsec.CreateSubsection(GUID))
            {
                typ.WriteProperty("LengthUnit", LengthUnit);

                using (IConfigurationSection sec = typ.CreateSubsection("Properties"))
                {
                    foreach (PropertyInfo prop in PartProperties)
                    {
                        // Tag and hidden properties are not written.
                        if (!"Tag".Equals(prop.Name) && !prop.IsHidden())
                        {
                            sec.WriteProperty(prop.Name, prop.Value);

                        }
                    }
                }

                using (IConfigurationSection sec = typ.CreateSubsection("Parameters"))
                {
                    foreach (ParameterInfo prm in Parameters)
                    {
                        sec.WriteProperty(prm.Name, prm.Value);

                    }
                }

                // Categories go under subsections named by position. For three categories these
                // are "0", "1" and "2" with Count 3, and each holds its name under "__Name__"
                // beside its parameter values.
                Int32 catidx = 0;
                using (IConfigurationSection cats = typ.CreateSubsection("Categories"))
                {
                    foreach (CategoryInfo cat in Categories)
                    {
                        using (IConfigurationSection ctg = cats.CreateSubsection(catidx.ToString()))
                        {
                            ctg.WriteProperty("__Name__", cat.Name);

                            foreach (ParameterInfo prm in cat.Parameters)
                            {
                                ctg.WriteProperty(prm.Name, prm.Value);

                            }
                        }

                        ++catidx;
                    }

                    // Count is written after the loop, so it equals the number of subsections
                    // created.
                    cats.WriteProperty("Count", catidx);
                }

                Int32 nozidx = 0;
                // Nozzles use the same numbering, and each gets Parameters and Properties
                // subsections of its own.
                using (IConfigurationSection nozs = typ.CreateSubsection("Nozzles"))
                {
                    foreach (NozzleInfo noz in Nozzles)
                    {
                        using (IConfigurationSection nzl = nozs.CreateSubsection(nozidx.ToString()))
                        {
                            nzl.WriteProperty("__Name__", noz.Name);

                            using (IConfigurationSection sec = nzl.CreateSubsection("Parameters"))
                            {
                                foreach (ParameterInfo prm in noz.Parameters)
                                {
                                    sec.WriteProperty(prm.Name, prm.Value);

                                }
                            }

                            using (IConfigurationSection sec = nzl.CreateSubsection("Properties"))
                            {
                                foreach (PropertyInfo prop in noz.PortProperties)
                                {
                                    // SizeRecordId, Tag and hidden port properties are skipped.
                                    if ( ("SizeRecordId".Equals(prop.Name)) ||
                                         ("Tag".Equals(prop.Name)) || prop.IsHidden() )
                                        continue;
                                    sec.WriteProperty(prop.Name, prop.Value);

                                }
                            }

                        }

                        ++nozidx;
                    }

                    nozs.WriteProperty("Count", nozidx);
                }

            }

			GC.KeepAlive(this);
        }


		public void Scale(Double scale)
		{
			// Applies one factor to the parameter lists of the type, of every category and of
			// every nozzle; properties are left unscaled.
			Parameters.Scale(scale);
			foreach (CategoryInfo cat in Categories)
				cat.Parameters.Scale(scale);
			foreach (NozzleInfo noz in Nozzles)
				noz.Parameters.Scale(scale);
			GC.KeepAlive(this);
        }

		public Double ScaleToProject()
		{
			Units pUnit = AcPp3dGetCurrentLinearUnit();
			// The factor runs from the stored unit to the project unit. Scale is skipped when the
			// factor is exactly 1.0.
			Double fScale = NominalDiameter.GetScale((Units)EUnit, pUnit);
			if (fScale != 1.0)
				Scale(fScale);
			// The stored unit becomes the project unit even when no scaling happened, so the
			// values and their recorded unit agree. The factor is returned to the caller.
			EUnit = (Int32)pUnit;
			return fScale;
		}

		public EquipmentType MakeTemplate()
		{
			// The loops below add to m_Categs and m_Nozzles, so the parameterless constructor must
			// leave both lists non-null.
			EquipmentType tmplt = new EquipmentType();

			// Use assignments to avoid identity calculations in the constructors.

			tmplt.m_guid = m_guid;
			// PartSubType and the package file name are not copied to the template.
			tmplt.m_PartType = m_PartType;
			tmplt.m_Type = m_Type;
			tmplt.m_SubType = m_SubType;
			tmplt.m_Name = m_Name;
			tmplt.m_Elevation = m_Elevation;
			tmplt.m_LengthUnit = m_LengthUnit;
			tmplt.m_Params = m_Params.MakeTemplate();
			tmplt.m_Properties = m_Properties.MakeTemplate();

			foreach (CategoryInfo cat in m_Categs)
				tmplt.m_Categs.Add(cat.MakeTemplate());

			foreach (NozzleInfo noz in m_Nozzles)
				tmplt.m_Nozzles.Add(noz.MakeTemplate());

            GC.KeepAlive(this);
            return tmplt;
		}

		public void MergeTemplate(EquipmentType tmplt, DataLinksManager dlm, Boolean bInteractive)
		{
			// The unit is adopted from the template but no values are rescaled here.
			m_LengthUnit = tmplt.m_LengthUnit;

			m_Params.MergeTemplate(tmplt.m_Params);
			m_Properties.MergeTemplate(tmplt.m_Properties);

			// Fabricated equipment rebuilds its categories and nozzles from the template; the
			// other kinds only update entries they already have.
			if (IsFabricatedEquipment())
			{
				m_Categs.Clear();

                EquipmentPrimitives prims = EquipmentPrimitives.GetPrimitives();
                foreach (CategoryInfo tct in tmplt.m_Categs)
				{
					// Only template categories whose names are keys in the primitives table
					// survive. A null entry yields a fresh CategoryInfo; otherwise the shared
					// entry is cloned so that merging leaves the table unchanged.
					if (prims.ContainsKey(tct.Name))
					{
						CategoryInfo cat = prims[tct.Name];
						if (cat == null)
							cat = new CategoryInfo(tct.Name, tct.DisplayName, tct.Tooltip);
						else
							cat = (CategoryInfo)cat.Clone();

						cat.MergeTemplate(tct);
						m_Categs.Add(cat);
					}
				}

                m_Nozzles.Clear();

                foreach (NozzleInfo tnz in tmplt.m_Nozzles)
				{
					// Each nozzle is rebuilt from the template's name, display name, tooltip and
					// port index and given fresh property and parameter lists before merging.
					NozzleInfo noz = new NozzleInfo(tnz.Name, tnz.DisplayName, tnz.Tooltip, tnz.PortIndex);

					noz.InitPropertyList(dlm, true);
					// When the template nozzle has a LOC parameter, its value is passed to
					// InitParameterList as text.
					PropertyInfo loc = tnz.Parameters["LOC"];
					if (loc == null)
						noz.InitParameterList(true, bInteractive);
					else
						noz.InitParameterList(true, bInteractive, loc.Value.ToString());
					noz.MergeTemplate(tnz);
					m_Nozzles.Add(noz);
				}

				// The elevation comes from the template only for fabricated equipment.
				m_Elevation = tmplt.m_Elevation;
			}
			else
			{
                // Categories are matched with Equals and nozzles by name. Only the first match is
                // merged, and template entries with no match are ignored.
                foreach (CategoryInfo tct in tmplt.m_Categs)
				{
					foreach (CategoryInfo cat in m_Categs)
                    {
						if (tct.Equals(cat))
						{
							cat.MergeTemplate(tct);
							break;
						}
                    }
				}

				foreach (NozzleInfo tnz in tmplt.m_Nozzles)
				{
					foreach (NozzleInfo noz in m_Nozzles)
					{
						if (tnz.Name.Equals(noz.Name))
						{
							noz.MergeTemplate(tnz);
							break;
						}
					}
				}
			}

			GC.KeepAlive(this);
        }

		public void InitTooltips()
		{
			// Runs only for parametric equipment whose tooltip is still null. Setting the tooltip
			// to the empty string first makes later calls skip the lookup even when no metadata is
			// found.
			if (IsParametricEquipment() && (Tooltip == null) )
			{
                Tooltip = String.Empty;
				PnP3dContentManager mgr = PnP3dContentManager.getContentManager();
				if (mgr != null)
				{
					// Needs the P3D content adapter and a metadata script named after this type;
					// if either is missing, nothing changes beyond the empty tooltip.
					PnP3dACPAdapter adapter = (mgr.findAdapterByContentDomain("P3D")) as PnP3dACPAdapter;

					if (adapter != null)
					{
						PnP3dACPScript script = adapter.getMetaData(Name);

						if (script != null)
						{
							foreach (PnP3dACPParam prm in script.Params)
							{
								// Each script parameter is looked up in the type's own parameters,
								// then in the categories, then in the nozzles, and the first hit
								// wins.
								ParameterInfo info = Parameters[prm.ParamName];

								if (null == info)
								{
									foreach (CategoryInfo cat in Categories)
									{
										info = cat.Parameters[prm.ParamName];

                                        if (null != info)
											break;

                                    }
								}

								if (null == info)
								{
									foreach (NozzleInfo nzl in Nozzles)
									{
										info = nzl.Parameters[prm.ParamName];

                                        if (null != info)
											break;
									}
								}

								if (info != null)
								{
									// Hidden parameters keep their display name but still receive
									// the long tooltip.
									if (!info.IsHidden())
										info.DisplayName = prm.ShortTip;
									info.Tooltip = prm.LongTip;
								}
							}
						}
					}
				}

                GC.KeepAlive(this);
            }
		}

        protected static void CopyStream(Stream source, Stream target)
        {
            Int32 len;
            Byte[] buffer = new Byte[4096];

            // Writes exactly the bytes each Read returns and stops when Read returns 0. With full
            // reads, 10000 bytes go out as 4096, 4096 and 1808. Neither stream is closed.
            while (0 < (len = source.Read(buffer, 0, 4096)))
            {
                target.Write(buffer, 0, len);
            }
        }

        protected static Image.GetThumbnailImageAbort thumbCallback = null;

        /// <summary>
        /// Part path, relationship ID and relationship types under which the equipment type is
        /// stored in a package.
        /// </summary>
        protected static String EquipmentTypeUri  = "content\\EquipmentType.xml";
        protected static String PkgPlantEquipmentType = "PlantEquipmentType";
        protected static String PkgPlantEquipmentTypeType    = "Plant/Equipment/EquipmentType";
        protected static String PkgPlantEquipmentPreviewType = "Plant/Equipment/Preview";

        protected static PackagePart GetPackagePart(Package package, String relid, String reltype)
        {
            // Resolves the relationship's target against the package root "/". It returns null
            // when the relationship is absent or its type differs from reltype.
            PackagePart pkg = null;
            PackageRelationship rel = package.GetRelationship(relid);

            if ( (null != rel) && (0 == String.Compare(rel.RelationshipType, reltype)) )
            {
                Uri root = new Uri("/", UriKind.Relative);
                Uri uri = PackUriHelper.ResolvePartUri(root, rel.TargetUri);
                pkg = package.GetPart(uri);
            }

            return pkg;
        }
    }
}
