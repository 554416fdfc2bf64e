/*
 * The rest of EquipmentType: its constructors, the readers that FromXmlFile, FromXmlStream, the
 * snapshot (gzip) files and the packages end in, the property lists from the project's data links,
 * and the project's linear unit.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
	public partial class EquipmentType
	{
		public EquipmentType()
		{
			m_Params = new ParameterList();
			m_Properties = new PropertyList();
			m_Categs = new List<CategoryInfo>();
			m_Nozzles = new List<NozzleInfo>();
		}

		/// <summary>
		/// A deep copy: the lists, categories and nozzles are cloned, so the copy can be edited
		/// apart from the source.
		/// </summary>
		public EquipmentType(EquipmentType other) : base(other)
		{
			m_guid = other.m_guid;
			m_PartType = other.m_PartType;
			m_PartSubType = other.m_PartSubType;
			m_Type = other.m_Type;
			m_SubType = other.m_SubType;
			m_PackageFileName = other.m_PackageFileName;
			m_Elevation = other.m_Elevation;
			m_LengthUnit = other.m_LengthUnit;
			m_Params = (ParameterList)other.m_Params.Clone();
			m_Properties = (PropertyList)other.m_Properties.Clone();
			m_Categs = other.m_Categs.ConvertAll(delegate(CategoryInfo c) { return (CategoryInfo)c.Clone(); });
			m_Nozzles = other.m_Nozzles.ConvertAll(delegate(NozzleInfo n) { return (NozzleInfo)n.Clone(); });
		}

		public static EquipmentType FromXmlStreamReader(StreamReader reader)
		{
			if (s_serializer == null)
				s_serializer = new XmlSerializer(typeof(EquipmentType));

			return (EquipmentType)s_serializer.Deserialize(reader);
		}

		/// <summary>
		/// Reads a snapshot (gzip-compressed XML). A file that cannot be read as one gives null.
		/// </summary>
		public static EquipmentType FromBinaryFile(String filename)
		{
			try
			{
				using (Stream stream = File.OpenRead(filename))
					return FromBinaryStream(stream);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Reads the equipment type part of a package and remembers the package for SavePackage. A
		/// file that is no such package gives null.
		/// </summary>
		public static EquipmentType GetFromPackage(String packageFileName)
		{
			try
			{
				using (Package package = Package.Open(packageFileName, FileMode.Open, FileAccess.Read))
				{
					PackagePart part = GetPackagePart(package, PkgPlantEquipmentType, PkgPlantEquipmentTypeType);
					if (part == null)
						return null;

					EquipmentType eq = FromXmlStream(part.GetStream());
					eq.m_PackageFileName = packageFileName;
					return eq;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Gives the type the properties of its class (PartType) in the project, with their defaults,
		/// and a Tag property, then gives each nozzle its property list. Properties the type has
		/// keep their values, unless bNew resets them to the class defaults.
		/// </summary>
		public void InitPropertyLists(DataLinksManager dlm, Boolean bNew)
		{
			StringCollection names = null;
			StringCollection values = null;
			dlm.GetDefaultValuesForAllProperties(m_PartType, ref names, ref values);

			for (Int32 i = 0; i < names.Count; i++)
			{
				PropertyInfo prop = m_Properties[names[i]];
				if (prop == null)
					m_Properties.Add(new PropertyInfo(names[i], null, values[i], null));
				else if (bNew)
					prop.Value = values[i];
			}

			if (m_Properties["Tag"] == null)
				m_Properties.Add(new PropertyInfo("Tag", null, String.Empty, null));

			foreach (NozzleInfo noz in m_Nozzles)
				noz.InitPropertyList(dlm, IsFabricatedEquipment());

			GC.KeepAlive(this);
		}

		protected static Units AcPp3dGetCurrentLinearUnit()
		{
			return NativeMethods.AcPp3dGetCurrentLinearUnit();
		}
	}
}
