/*
 * Generates an XML catalogue of substitutable classes and reads it back for the palette.
 * CreateSubstitutionPaletteXML loads the project's class tables, points the working database at
 * the symbol cache drawing, and walks every table through the recursive WriteToFile. WriteToFile
 * emits one BaseClass element per base class, with a Class child and an optional base64 preview
 * for each leaf. The readers (GetSubstitutionPaletteInfo, RemoveClass, RenameClass) build the file
 * first when it is absent, then load it and query it with XPath. The build shares its writer,
 * table set, visited-name list, standard bit, progress dialog and step counter through static
 * fields, which each entry point resets before use.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;		// For PnPTable and PnPTables
using Autodesk.ZenlaTro.PlantInstance;		// For PlantApplication
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.PnIDGUIUtil
{
	/// <summary>
	/// Every member is static, and the constructor only resets the shared static fields. Creating
	/// an instance therefore clears state that a catalogue build in progress relies on.
	/// </summary>
	public class Util
	{
		#region "imports"
		/// <summary>
		/// The native export renders a preview of a graphical style at the requested pixel size. It
		/// returns a buffer pointer and byte count through the ref parameters;
		/// CreatePreviewImageForStyle copies that buffer and frees it.
		/// </summary>
		[DllImport("PnIdAssetTool.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool AcPpCreatePreviewImageForStyle(string strStyleName, ref IntPtr pImageData, ref int nLen, int nSize);
		#endregion

		#region "data members"
		/// <summary>
		/// The catalogue writer is open only during CreateSubstitutionPaletteXML, and WriteToFile
		/// writes through it, so WriteToFile must not run outside that build.
		/// </summary>
		private static XmlWriter w = null;
		/// <summary>
		/// Filled by GetTablesFromPnPDatabase; every later class lookup indexes it by table name.
		/// </summary>
		private static PnPTables tables = null;
		/// <summary>
		/// Holds the table names already walked or written, so that no class or base class is
		/// emitted twice in one build.
		/// </summary>
		private static StringCollection sNamesVisited = null;
		private static string g_ImagePath = string.Empty;
		/// <summary>
		/// Holds a single standard bit for the current project. WriteToFile ANDs it with each
		/// class's BitwiseFlagValue to keep only the classes marked for that standard.
		/// </summary>
		private static Util.Standards g_prjStandard = Util.Standards.None;
		private static ProgressBarCtrl g_processDlg = null;
		/// <summary>
		/// Progress step counter. It advances once per preview image written, and is then run up to
		/// tables.Count when the build finishes.
		/// </summary>
		private static int g_Index = 0;
        /// <summary>
        /// Used during the walk to skip system tables.
        /// </summary>
        private static DataLinksManager g_DLManager = null;
		#endregion

		#region flags
		/// <summary>
		/// Bit values matched against a table's BitwiseFlagValue attribute. Substitutable marks
		/// classes that may be swapped, and the other bits mark the standards a class belongs to.
		/// Example: a value of 3 (0x0001 | 0x0002) is substitutable and PIP.
		/// </summary>
		[FlagsAttribute]
        public enum Standards : uint
		{
			None = 0x0000,
			Substitutable = 0x0001,
			PIP = 0x0002,
			ISA = 0x0004,
			ISO = 0x0008,
			DIN = 0x0010,
			JIS = 0x0020,
		}
		#endregion

		#region constructor
		public Util()
		{
			w = null;
			tables = null;
			sNamesVisited = new StringCollection();
			g_prjStandard = Util.Standards.None;
			g_ImagePath = string.Empty;
			g_DLManager = null;
			g_processDlg = null;
			g_Index = 0;
		}
		#endregion

		#region "methods"

		#region "Substitution palette functions"
		/// <summary>
		/// Follows the chain project part, data links manager, database, tables, and returns false
		/// at the first missing link. Only full success stores the result in the shared tables
		/// field, so callers set that field to null first.
		/// </summary>
		private static bool GetTablesFromPnPDatabase()
		{
			Project prjPnId = PlantApplication.ProjectPart("PnId");
			if (prjPnId == null || !prjPnId.Isloaded())
				return false;

			DataLinksManager dlm = prjPnId.DataLinksManager;
			if (dlm == null)
				return false;

			PnPDatabase pnp = dlm.GetPnPDatabase();
			if (pnp == null)
				return false;

			tables = pnp.Tables;
			if (tables == null)
				return false;

			return true;
		}

		/// <summary>
		/// The catalogue lives in the P&amp;ID project folder. With no P&amp;ID project part, it
		/// falls back to the folder holding the host executable.
		/// </summary>
		public static string GetSubstitutionXmlFileName()
		{
			string sXmlFile = string.Empty; 
			Project prjPnId = PlantApplication.ProjectPart("PnId");
			if (prjPnId != null)
			{
				sXmlFile = prjPnId.ProjectDirectory + Path.DirectorySeparatorChar + "SubstitutionPalettes.xml";
			}
			else
				sXmlFile = System.IO.Directory.GetParent(System.Windows.Forms.Application.ExecutablePath).FullName + Path.DirectorySeparatorChar + "SubstitutionPalettes.xml";

			return sXmlFile;
		}

		/// <summary>
		/// Uses the same location rule as the catalogue file. Preview file names from the catalogue
		/// are rebased onto this folder.
		/// </summary>
		public static string GetSubstitutionImagesPath()
		{
			string sImagePath = string.Empty;
			Project prjPnId = PlantApplication.ProjectPart("PnId");
			if (prjPnId != null)
				sImagePath = prjPnId.ProjectDirectory + Path.DirectorySeparatorChar + "Images";
			else
				sImagePath = System.IO.Directory.GetParent(System.Windows.Forms.Application.ExecutablePath).FullName + Path.DirectorySeparatorChar + "Images";

			return sImagePath;
		}

		/// <summary>
		/// Looks only at direct children of the root, whatever the root is named. A load or query
		/// error is swallowed and gives null, exactly as when no match exists.
		/// </summary>
		private static XmlNode GetBaseClassNode(string sXmlSubPalette, string baseClassName)
		{
			XmlNode nodeBaseClass = null;

			try
			{
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXmlSubPalette);
                if (xDoc.DocumentElement == null)
                    return nodeBaseClass;

				string sRootElement = xDoc.DocumentElement.Name;
				if (string.IsNullOrEmpty(sRootElement))
                    return nodeBaseClass;

                // Example: with root ZenlaTro and base Valves, the query becomes
                // /ZenlaTro/BaseClass[@name="Valves"].
                string sSelectQueryForBaseClass = string.Format("/{0}/BaseClass[@name=\"{1}\"]", sRootElement, baseClassName);

                nodeBaseClass = xDoc.DocumentElement.SelectSingleNode(sSelectQueryForBaseClass);
            }
			catch (Exception)
			{
            }

            return nodeBaseClass;
        }

		/// <summary>
		/// Returns the enum name of the P&amp;ID standard, or "Unknown" when no P&amp;ID project
		/// part is loaded.
		/// </summary>
		public static string GetCurrentProjectType()
		{
            PnidStandard curStandard = PnidStandard.Unknown;
            PnIdProject prjPnId = PlantApplication.ProjectPart("PnId") as PnIdProject;
			if (prjPnId != null)
				curStandard = prjPnId.PnidStandard;

			return curStandard.ToString();
		}

		/// <summary>
		/// Builds the catalogue without a progress bar if it is missing, then deletes matching
		/// BaseClass and Class elements and saves. Returns true even when nothing matched. It
		/// returns false only for an empty name, a failed build or any exception.
		/// </summary>
		public static bool RemoveClass(string sClassName)
		{
			if (string.IsNullOrEmpty(sClassName))
				return false;

			string sXmlSubPalette = GetSubstitutionXmlFileName();
            if (!File.Exists(sXmlSubPalette) && !CreateSubstitutionPaletteXML(false, false))
                return false;

			XmlNode nodeClass = null;
			XmlNode nodeRemove = null;

			try
			{
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXmlSubPalette);
                if (xDoc.DocumentElement == null)
                    return false;

				// The // query searches at any depth, so only the first match in document order is
				// removed for each element kind.
				string sSelectQueryForBaseClass = string.Format("//BaseClass[@name=\"{0}\"]", sClassName);
				nodeClass = xDoc.DocumentElement.SelectSingleNode(sSelectQueryForBaseClass);
				if (nodeClass != null)
				{
					nodeRemove = nodeClass.ParentNode;
					if (nodeRemove == null)
						return false;

					nodeRemove.RemoveChild(nodeClass);
				}

				sSelectQueryForBaseClass = string.Format("//Class[@name=\"{0}\"]", sClassName);
				nodeClass = xDoc.DocumentElement.SelectSingleNode(sSelectQueryForBaseClass);
				if (nodeClass != null)
				{
					nodeRemove = nodeClass.ParentNode;
					if(nodeRemove==null)
						return false;

					nodeRemove.RemoveChild(nodeClass);
				}

			    // The file is rewritten even when neither query matched.
			    xDoc.Save(sXmlSubPalette);
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The comparison ignores case, so renaming "Pump" to "pump" returns false without touching
		/// the file. Only the first BaseClass and the first Class carrying the old name are
		/// renamed.
		/// </summary>
		public static bool RenameClass(string sClassName, string sNewName)
		{
			if (string.IsNullOrEmpty(sClassName))
				return false;

			if (string.IsNullOrEmpty(sNewName))
				return false;

			if (string.Compare(sClassName, sNewName, true) == 0)
				return false;

			string sXmlSubPalette = GetSubstitutionXmlFileName();
			if (!File.Exists(sXmlSubPalette) && !CreateSubstitutionPaletteXML(false, false))
                return false;

			XmlElement nodeClass = null;
			
			try
			{
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(sXmlSubPalette);
                if (xDoc.DocumentElement == null)
                    return false;

				string sSelectQueryForBaseClass = string.Format("//BaseClass[@name=\"{0}\"]", sClassName);
				nodeClass = (XmlElement)xDoc.DocumentElement.SelectSingleNode(sSelectQueryForBaseClass);
				if (nodeClass != null)
					nodeClass.SetAttribute("name", sNewName);

				sSelectQueryForBaseClass = string.Format("//Class[@name=\"{0}\"]", sClassName);
				nodeClass = (XmlElement)xDoc.DocumentElement.SelectSingleNode(sSelectQueryForBaseClass);
				if(nodeClass!=null)
					nodeClass.SetAttribute("name", sNewName);

				xDoc.Save(sXmlSubPalette);
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Resolves the class to its base table in the database and requires at least two derived
		/// tables. It then reads that base's entry from the catalogue and turns each usable Class
		/// child into an item. Timestamp checks on the project stay suppressed for the whole call
		/// and are restored in the finally block.
		/// </summary>
		public static bool GetSubstitutionPaletteInfo(string sClassame, out SubPaletteItem[] sItems, bool bLoadImages)
		{
			Project prjPnId = PlantApplication.ProjectPart("PnId");
			
			// These resets are needed because GetTablesFromPnPDatabase keeps stale tables when it
			// fails. sItems starts empty, so early false returns leave the caller an empty array.
			w = null;
			tables = null;
			sNamesVisited = new StringCollection();
			sItems = new SubPaletteItem[0];
			try
			{
				if (prjPnId != null)
					prjPnId.SuppressTimestampChecks = true;

				if (string.IsNullOrEmpty(sClassame))
					return false;

				if (!GetTablesFromPnPDatabase())
					return false;

				PnPTable rgtbl = tables[sClassame];
				if (rgtbl == null)
					return false;

				PnPTable baseClassTable = rgtbl.BaseTable;
				if (baseClassTable == null)
					return false;

                // Line classes stay in the list even without any catalogue image. Other classes
                // without an image are dropped further down.
                bool bIsLines = rgtbl.IsKindOf("Lines");

                // Se ha solo una Derived table allora non posso avere preferenze da eseguire, quindi esco subito
                if (baseClassTable.DerivedTables.Count < 2)
					return false;

				// a questo punto abbiamo la classe di base da cui estrarre tutte le sue derivate.
				string sClass = baseClassTable.Name;
				if (string.IsNullOrEmpty(sClass))
					return false;

				string sXmlSubPalette = GetSubstitutionXmlFileName();
				XmlElement nodeClasses = null;
				if (!File.Exists(sXmlSubPalette) && !CreateSubstitutionPaletteXML(false, false))
					return false;

				nodeClasses = (XmlElement)GetBaseClassNode(sXmlSubPalette, sClass);
                if (nodeClasses == null)
                    return false;

				if (nodeClasses.ChildNodes == null)
					return false;

				int nChildNodes = nodeClasses.ChildNodes.Count;
				// The array is sized to all children before filtering, so skipped entries leave
				// null slots at the end. Example: 5 children with 2 filtered out fill slots 0 to 2
				// and leave slots 3 and 4 null. An exception after this point returns false with a
				// partly filled array.
				sItems = new SubPaletteItem[nChildNodes];
				XmlElement node = (XmlElement)nodeClasses.FirstChild;
				XmlAttribute nameAttr = null;
				int nIndex = 0;
				// Three bases get special filtering. NonEngineeringItems keeps only the two NoPID
				// drains, Connectors keeps only ClosedDrain and OpenDrain, and InlineInstruments
				// drops ControlValve and ReliefValves.
				bool bIsNonEng = (string.Compare(sClass, "NonEngineeringItems", true) == 0);
				bool bIsLinserter = (string.Compare(sClass, "Connectors", true) == 0);
				bool bIsInlineInstrument = (string.Compare(sClass, "InlineInstruments", true) == 0);
                string sImagePath = GetSubstitutionImagesPath();
				for (; node != null; node = (XmlElement)node.NextSibling)
				{
                	nameAttr = node.Attributes["name"];
					if (nameAttr == null || string.IsNullOrEmpty(nameAttr.Value))
						continue;

					if(bIsNonEng)
					{
						if (!(string.Compare(nameAttr.Value, "ClosedDrainNoPID", true) == 0 || string.Compare(nameAttr.Value, "OpenDrainNoPID", true) == 0))
							continue;
					}

					if (bIsLinserter)
					{
						if (!(string.Compare(nameAttr.Value, "ClosedDrain", true) == 0 || string.Compare(nameAttr.Value, "OpenDrain", true) == 0))
							continue;
					}

					if (bIsInlineInstrument)
					{
						if (string.Compare(nameAttr.Value, "ControlValve", true) == 0 || string.Compare(nameAttr.Value, "ReliefValves", true) == 0)
							continue;
					}

					SubPaletteItem item = new SubPaletteItem();
					item.ClassName = nameAttr.Value;
					
					string val = string.Empty;
                    // Looks up a localized class name in the project string table and falls back
                    // to the raw catalogue name.
                    if (prjPnId != null && prjPnId.OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.Classes, item.ClassName, ref val))
						item.DisplayName = val;
					else
						item.DisplayName = nameAttr.Value;

					if (bLoadImages)
					{
						// The ImageData text is the base64 preview that WriteToFile wrote.
						XmlNode xImage = node.SelectSingleNode("ImageData");
						if (xImage != null && !string.IsNullOrEmpty(xImage.InnerXml))
							item.ImageData = Convert.FromBase64String(xImage.InnerXml);

						nameAttr = node.Attributes["image"];
						if (nameAttr != null && !string.IsNullOrEmpty(nameAttr.Value))
						{
							// Only the file-name part of the image attribute is kept, rebased onto
							// the images folder. Example: old\pump.png becomes the images folder
							// plus \pump.png.
							string sFileName = Path.GetFileName(nameAttr.Value).Trim();
							string sFileImgPath = string.Format("{0}\\{1}", sImagePath, sFileName);
							item.ImagePath = sFileImgPath;
						}

						if (!bIsLines && string.IsNullOrEmpty(item.ImagePath) && (item.ImageData == null || item.ImageData.Length == 0))
							continue;
					}
					else // Se l'immagine non viene caricata (In effetti disegno il combo per il cable non mi servono imagini e quindi leggere tutto il contenuto delle immagini nell'xml e' inutile
					{
						// This check tests only presence, so an empty ImageData element still
						// counts, unlike in the image-loading branch.
						if ( !bIsLines &&	node.SelectSingleNode("ImageData") == null &&
					   			node.Attributes["image"] == null )
							continue; 
					}
					
					sItems[nIndex++] = item;
				}

				return true;
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				// Runs on every exit path, including the early false returns inside the try block.
				if(prjPnId!=null)
					prjPnId.SuppressTimestampChecks = false;
			}
		}

		/// <summary>
		/// Compares names case-insensitively and falls back to the simple-line bitmap for any
		/// unknown class. ISO and DIN have their own lists, and every other standard uses the
		/// default list. Example: "Primary" under DIN gets the simple-line default, because the DIN
		/// list lacks it.
		/// </summary>
		public static string GetLineImageName(string className, Autodesk.ZenlaTro.ProjectManager.PnidStandard projectType)
		{
            string defValue = "IDB_BITMAP_JUST_SIMPLE_LINE_32";

			switch (projectType)
			{
				// Under ISO, GeneralSignal reuses the ISA undefined-signal bitmap.
				case PnidStandard.Iso:
					if (string.Compare(className, "ExistingPrimary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_EXISTINGPRIMARY32";
					else if (string.Compare(className, "ExistingSecondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_EXISTINGSECONDARY32";
					else if (string.Compare(className, "NewPrimary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_NEWPRIMARY32";
					else if (string.Compare(className, "NewSecondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_NEWSECONDARY32";
					else if (string.Compare(className, "Primary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_PRIMARY32";
					else if (string.Compare(className, "Secondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_SECONDARY32";
					// Signal Lines
					else if (string.Compare(className, "CapillaryTube", true) == 0)
						defValue = "IDB_BITMAP_ISO_CAPILLARY_32";
					else if (string.Compare(className, "Electrical", true) == 0)
						defValue = "IDB_BITMAP_ISO_ELECTRICAL_32";
					else if (string.Compare(className, "GeneralSignal", true) == 0)
						defValue = "IDB_BITMAP_ISA_UNDEFINEDSIGNAL32";
					else if (string.Compare(className, "Hydraulic", true) == 0)
						defValue = "IDB_BITMAP_ISO_HYDRAULIC_32";
					else if (string.Compare(className, "Leader", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_LEADER32";
					else if (string.Compare(className, "Pneumatic", true) == 0)
						defValue = "IDB_BITMAP_ISO_PNEUMATIC_32";
					else if (string.Compare(className, "Radiation", true) == 0)
						defValue = "IDB_BITMAP_ISO_RADIATION_32";
					else if (string.Compare(className, "Software", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_SOFTWARE32";
					else if (string.Compare(className, "Tubing", true) == 0)
                        defValue = "IDB_BITMAP_SIGNALLINE_TUBE32";
					break;

                case PnidStandard.Din:
					if (string.Compare(className, "ExistingPrimary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_EXISTINGPRIMARY32";
					else if (string.Compare(className, "ExistingSecondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_EXISTINGSECONDARY32";
					// Process lines.
					else if (string.Compare(className, "Steam", true) == 0)
						defValue = "IDB_BITMAP_STEAM32";
					else if (string.Compare(className, "OilySteam", true) == 0)
						defValue = "IDB_BITMAP_OILY_STEAM32";
					else if (string.Compare(className, "CirculationWater", true) == 0)
						defValue = "IDB_BITMAP_CIRC_WATER32";
					else if (string.Compare(className, "OilyWater", true) == 0)
						defValue = "IDB_BITMAP_OILY_WATER32";
					else if (string.Compare(className, "UntreatedWater", true) == 0)
						defValue = "IDB_BITMAP_UNTREATED_WATER32";
					else if (string.Compare(className, "SludgeWater", true) == 0)
						defValue = "IDB_BITMAP_SLUDGE_WATER32";
					else if (string.Compare(className, "SolutionsChemicals", true) == 0)
						defValue = "IDB_BITMAP_SOLUTIONS32";
					else if (string.Compare(className, "Oil", true) == 0)
						defValue = "IDB_BITMAP_OIL32";
					else if (string.Compare(className, "LiquidMetal", true) == 0)
						defValue = "IDB_BITMAP_LIQUID_METAL32";
					else if (string.Compare(className, "Air", true) == 0)
						defValue = "IDB_BITMAP_AIR32";
					else if (string.Compare(className, "CombustibleGases", true) == 0)
						defValue = "IDB_BITMAP_COMB_GAS32";
					else if (string.Compare(className, "NonCombustibleGases", true) == 0)
						defValue = "IDB_BITMAP_NCOMB_GAS32";
					else if (string.Compare(className, "SolidFuels", true) == 0)
						defValue = "IDB_BITMAP_SOLID_FUELS32";
					else if (string.Compare(className, "CombustibleWaste", true) == 0)
						defValue = "IDB_BITMAP_COMBUS_WASTE32";
					else if (string.Compare(className, "OtherMedia", true) == 0)
						defValue = "IDB_BITMAP_OTHER_MEDIA32";
					else if (string.Compare(className, "CapillaryTube", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_CAPILLARY32";
					else if (string.Compare(className, "AdditionalIdentification", true) == 0)
						defValue = "IDB_BITMAP_ADDITIONAL_IDENT32";
					break;

                // Covers ISA, JIS, General and Unknown projects alike.
                default:
					if (string.Compare(className, "Primary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_PRIMARY32";
					else if (string.Compare(className, "Secondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_SECONDARY32";
					else if (string.Compare(className, "NewPrimary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_NEWPRIMARY32";
					else if (string.Compare(className, "NewSecondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_NEWSECONDARY32";
					else if (string.Compare(className, "ExistingPrimary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_EXISTINGPRIMARY32";
					else if (string.Compare(className, "ExistingSecondary", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_EXISTINGSECONDARY32";
					else if (string.Compare(className, "Jacketed", true) == 0)
						defValue = "IDB_BITMAP_PIPELINE_JACKED32";
					else if (string.Compare(className, "Electrical", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_ELECTRICAL32";
					else if (string.Compare(className, "Pneumatic", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_PNEUMATIC32";
					else if (string.Compare(className, "Hydraulic", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_HYDRAULIC32";
					else if (string.Compare(className, "Software", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_SOFTWARE32";
					else if (string.Compare(className, "CapillaryTube", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_CAPILLARY32";
					else if (string.Compare(className, "Tubing", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_TUBE32";
					else if (string.Compare(className, "Leader", true) == 0)
						defValue = "IDB_BITMAP_SIGNALLINE_LEADER32";
					else if (string.Compare(className, "ElectromagneticSignal", true) == 0)
						defValue = "IDB_BITMAP_ISA_ELECTROMAGNETIC32";
					else if (string.Compare(className, "ElectromagneticSignalNotGuided", true) == 0)
						defValue = "IDB_BITMAP_ISA_ELECTROMAGNETIC_NOT32";
					else if (string.Compare(className, "MechanicalLink", true) == 0)
						defValue = "IDB_BITMAP_ISA_MECHANICALLINK32";
					else if (string.Compare(className, "UndefinedSignal", true) == 0)
						defValue = "IDB_BITMAP_ISA_UNDEFINEDSIGNAL32";
					else if (string.Compare(className, "AdditionalIdentification", true) == 0)
						defValue = "IDB_BITMAP_ADDITIONAL_IDENT32";
					break;				
			}

			return defValue;
		}

		/// <summary>
		/// Returns null for any class not listed, so callers must handle a missing resource name.
		/// </summary>
		public static string GetAssetImageName(string className)
		{
			if (string.Compare(className, "ControlValve", true) == 0)
				return "IDB_BITMAP_CONTROLVALVESTYLE32";
			if (string.Compare(className, "OffPageConnector", true) == 0)
				return "IDB_BITMAP_OFFPAGECONNECTORSTYLE32";
			if (string.Compare(className, "OpenDrain", true) == 0)
				return "IDB_BITMAP_OPENDRAINSTYLE32";
			if (string.Compare(className, "ClosedDrain", true) == 0)
				return "IDB_BITMAP_CLOSEDDRAINSTYLE32";
			if (string.Compare(className, "UtilityConnector", true) == 0)
				return  "IDB_BITMAP_UTILITYCONNECTORSTYLE32";

			return null;
		}

		/// <summary>
		/// Parses the class's BitwiseFlagValue as an unsigned decimal. A missing value, a
		/// non-numeric value or any exception gives false. Example: "3" has bit 0x0001 set and
		/// gives true, while "2" gives false.
		/// </summary>
		public static bool IsSubstitutionAllowed(string sClassame)
		{
			try
			{
				tables = null;
				if (string.IsNullOrEmpty(sClassame))
					return false;

				if (!GetTablesFromPnPDatabase())
					return false;

				PnPTable table = tables[sClassame];
				if (table == null)
					return false;

				string sValue = table.GetTableAttributeValue("BitwiseFlagValue");
				uint uValue = 0;
				if (!uint.TryParse(sValue, out uValue))
					return false;

				if ((uValue & (uint)Util.Standards.Substitutable) == 0)
					return false;

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true at once if the file exists, unless a rebuild is forced. Otherwise it maps
		/// the project standard to one bit and points the working database at the symbol cache
		/// drawing. It then writes the ZenlaTro root and lets WriteToFile fill it table by
		/// table. A temporary document is added when none is open, and closed without saving at the
		/// end.
		/// </summary>
		public static bool CreateSubstitutionPaletteXML(bool bShowProgressBar, bool bCreateEvenIfFileExists)
		{
			string sXmlSubPalette = GetSubstitutionXmlFileName();
			if (!bCreateEvenIfFileExists && File.Exists(sXmlSubPalette))
				return true;

			w = null;
			tables = null;
			sNamesVisited = new StringCollection();
			Document dwgToCloseAtEnd = null;
            bool bRetValue = true;

			try
			{
				if (!GetTablesFromPnPDatabase())
					return false;

				g_ImagePath = GetSubstitutionImagesPath();
				if (!Directory.Exists(g_ImagePath))
					Directory.CreateDirectory(g_ImagePath);

				PnIdProject prjPnId = PlantApplication.ProjectPart("PnId") as PnIdProject;
                if (prjPnId == null || !prjPnId.Isloaded())
					return false;

				g_DLManager = prjPnId.DataLinksManager;
				if (g_DLManager == null)
					return false;

				// General and any unlisted standard both map to the PIP bit.
				PnidStandard curStandard = prjPnId.PnidStandard;
				switch (curStandard)
				{
					case PnidStandard.Isa:
						g_prjStandard = Util.Standards.ISA;
						break;
					case PnidStandard.Iso:
						g_prjStandard = Util.Standards.ISO;
						break;
					case PnidStandard.Din:
						g_prjStandard = Util.Standards.DIN;
						break;
					case PnidStandard.Jis:
						g_prjStandard = Util.Standards.JIS;
						break;
					case PnidStandard.General:
						g_prjStandard = Util.Standards.PIP;
						break;
					default:
						g_prjStandard = Util.Standards.PIP;
						break;
				}

				string sCacheFile = prjPnId.SymbolAndStyleCacheFile;

				// Verifica se il file e' aperto.
				bool bIsOpen = false;
				Database dbCache = null;
				bool bIsActiveDoc = false;
				// Compares document names case-insensitively with the cache file path. An open
				// copy is reused instead of being read from disk again.
				foreach (Document docOpened in Application.DocumentManager)
				{
					if (string.Compare(docOpened.Name, sCacheFile, true) == 0)
					{
						bIsOpen = true;
						dbCache = docOpened.Database;
						if (docOpened == Application.DocumentManager.MdiActiveDocument)
							bIsActiveDoc = true;
						break;
					}
				}

				// Alcuni comandi eseguono hanno dei progress bar che vanno fuori dal model space e quindi il documento non
				// viene aperto ma solo caricato il database, percio' e' necessario creare un nuovo documento.
				if (Application.DocumentManager.Count == 0)
					dwgToCloseAtEnd = Application.DocumentManager.Add("");

				// Database(false, true) creates an empty database without a document, ready for
				// ReadDwgFile.
				using (Database ownDb = (dbCache == null) ? new Database(false, true) : null)
				{
					Database db = ownDb ?? dbCache;
					Autodesk.AutoCAD.DatabaseServices.Database dwgOriginal = null;
					bool bModifyWorkingDb = false;
					try
					{
                        if (!bIsOpen)
						{
							// The cache drawing is read with shared read access. The working
							// database then switches to it, so code that uses the working database
							// during the build sees the cache drawing.
							db.ReadDwgFile(sCacheFile, System.IO.FileShare.Read, true, null);
                            dwgOriginal = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                            Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = db;
                            bModifyWorkingDb = true;
						}
						else
						{
							// The active document needs no switch, so the original working
							// database is saved only for an open but inactive cache drawing.
							if (!bIsActiveDoc)
							{
								dwgOriginal = HostApplicationServices.WorkingDatabase;
								Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = db;
								bModifyWorkingDb = true;
							}
						}

						XmlWriterSettings xmlSettings = new XmlWriterSettings();
						xmlSettings.Indent = true;
						xmlSettings.IndentChars = "   ";
						xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
						w = XmlWriter.Create(sXmlSubPalette, xmlSettings);
						// GetBaseClassNode reads the root name back from the file, so this name
						// and the readers' queries must stay consistent.
						w.WriteStartElement("ZenlaTro");

						w.WriteAttributeString("Version", "2.0");

						// Mostra progress bar
						if (bShowProgressBar)
						{
							g_processDlg = new ProgressBarCtrl();
							Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(null, g_processDlg, false);
							g_processDlg.Update();
							if (g_processDlg != null)
								g_processDlg.BeginProgress(0, tables.Count);
							g_Index = 0;
						}
						// Each non-system table not yet visited goes to WriteToFile. Names marked
						// there stop the outer loop from repeating bases and classes.
						foreach (PnPTable table in tables)
						{
							if (g_DLManager.IsSystemTable(table.Name))
								continue;
							if (sNamesVisited.Contains(table.Name))
								continue;

							WriteToFile(table);
						}

						w.WriteEndElement();
						w.Flush();

						w.Close();
                    }
					catch (Autodesk.AutoCAD.Runtime.Exception ex)
					{
						bRetValue = false;
						Document doc = Application.DocumentManager.MdiActiveDocument;
						if (doc != null)
						{
							Editor ed = doc.Editor;
							// This one error status prints a resource format message naming the
							// cache file; any other status prints the full exception text.
							if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.FileNotFound)
								ed.WriteMessage(Autodesk.ZenlaTro.PnIDGUIUtil.Properties.Resources.IDS_PROGRAM_FILE_NOT_FOUND, sCacheFile);
							else
								ed.WriteMessage(ex.ToString());
						}
					}
					finally
					{
                        if (bModifyWorkingDb && dwgOriginal != null)
                            Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = dwgOriginal;
						// A build that failed after the writer was opened leaves no partial catalogue.
						if (w != null && w.WriteState != WriteState.Closed)
						{
							w.Close();
							File.Delete(sXmlSubPalette);
						}
					}

					if (g_processDlg != null)
					{
						// Steps the bar to the end before disposing it, so it never closes
						// part-way.
						for (; g_Index < tables.Count; g_Index++)
							g_processDlg.ProgressStepTo(g_Index);
						g_processDlg.Dispose();
						g_processDlg = null;
                        g_Index = 0;
					}
				}
			}
			catch (Exception)
			{
                bRetValue = false;
				if (g_processDlg != null)
					g_processDlg.Dispose();
				g_processDlg = null;
			}
					
			if (dwgToCloseAtEnd != null)
				Autodesk.AutoCAD.ApplicationServices.DocumentExtension.CloseAndDiscard(dwgToCloseAtEnd);

            return bRetValue;
		}

        /// <summary>
        /// Copies nLen bytes from the native buffer into a managed array, then releases the buffer
        /// with FreeHGlobal. The native side must therefore allocate the buffer with the matching
        /// global allocator. The result reflects whether a non-empty array was produced, and the
        /// native return value is ignored.
        /// </summary>
        public static bool CreatePreviewImageForStyle(string sClassName, ref byte[] arrImageData, int nSize)
       {
            arrImageData = null;
            int nLen = 0;
            IntPtr pImageData = IntPtr.Zero;
            AcPpCreatePreviewImageForStyle(sClassName, ref pImageData, ref nLen, nSize);
			if (nLen != 0 && pImageData != IntPtr.Zero)
            {
                arrImageData = new byte[nLen];
                System.Runtime.InteropServices.Marshal.Copy(pImageData, arrImageData, 0, nLen);
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pImageData);
			return (arrImageData != null && arrImageData.Length!=0);
        }

        /// <summary>
        /// Descends through derived tables until it reaches a leaf. At the first unvisited leaf
        /// whose base is not PnPBase, it writes one BaseClass for that leaf's base, with a Class
        /// child for each eligible sibling, then stops scanning this level. Other bases are reached
        /// through recursion, and through the outer loop calling again for every table.
        /// </summary>
        private static void WriteToFile(PnPTable inTable)
        {
            if (!inTable.HasDerivedTables)
				return;

			foreach (string sDerivedName in inTable.DerivedTables)
			{
				if (g_DLManager.IsSystemTable(sDerivedName))
					continue;

				if (sNamesVisited.Contains(sDerivedName))
					continue;

				PnPTable rgtbl = tables[sDerivedName];
				if (rgtbl == null)
					continue;

                // A derived table with children of its own is recursed into, and scanning then
                // continues with the next name at this level.
                if (rgtbl.HasDerivedTables)
				{
                    WriteToFile(rgtbl);
                    continue;
                }
					
                // The leaf is marked before the PnPBase test, so leaves directly under PnPBase are
                // not walked again.
                sNamesVisited.Add(rgtbl.Name);

                string sBaseTable = rgtbl.BaseTableName;
                if (string.Compare(sBaseTable, "PnPBase", true) == 0)
                    continue;

                PnPTable baseClassTable = rgtbl.BaseTable;
				w.WriteStartElement("BaseClass");
				w.WriteAttributeString("name", baseClassTable.Name.ToString());

                // Marking the base stops the outer loop in CreateSubstitutionPaletteXML from
                // starting a second walk at it.
                sNamesVisited.Add(sBaseTable);
                StringCollection ClassDerivedColl = baseClassTable.DerivedTables;

				// Adesso che ho la base class aggiungo tutti i suoi derivati.
				// I derivati non vengono processati con questa ricorsione quindi non possiamo fare l'AddedToSNamesVisited
				foreach (string sPart in ClassDerivedColl)
				{
					PnPTable partTable = tables[sPart];
					if (partTable == null)
						continue;
					
					string val = partTable.GetTableAttributeValue("BitwiseFlagValue");
					uint uValue = 0;
					if (!uint.TryParse(val, out uValue))
						continue;

					// Example: in a PIP project (bit 0x0002), flags 3 pass, while flags 8 (ISO
					// only) skip the class.
					if ((uValue & (uint)g_prjStandard) == 0)
						continue;

					// Intermediate tables are left out here and get their own BaseClass when the
					// walk reaches their leaves.
					if (partTable.HasDerivedTables)
						continue;

					sNamesVisited.Add(sPart);

					w.WriteStartElement("Class");
					w.WriteAttributeString("name", sPart);

					val = partTable.GetTableAttributeValue("GraphicalStyleName");
					byte[] arrImageData = null;
					// Preview images are requested at 32 pixels.
					int nImageSize = 32;
					if (!string.IsNullOrEmpty(val))
					{
						w.WriteAttributeString("GraphicalStyleName", val);
						// An ImageData child is written only when a preview was produced, and only
						// then does the progress bar step.
						if (Util.CreatePreviewImageForStyle(val, ref arrImageData, nImageSize) && arrImageData != null)
						{
							if (g_processDlg != null)
							{
								g_processDlg.SetText(string.Format(Autodesk.ZenlaTro.PnIDGUIUtil.Properties.Resources.IDS_CREATE_IMAGE_TXT, val));
								g_processDlg.ProgressStepTo(g_Index++);
							}
							w.WriteStartElement("ImageData");
							w.WriteBase64(arrImageData, 0, arrImageData.Length);
							w.WriteEndElement();
						}
					}

					w.WriteEndElement();
				}

				// Closes the BaseClass element. The break below ends this level's scan, so each
				// level writes at most one base.
				w.WriteEndElement();

				// dopo che ho costruito la mia subclass class posso uscire
				break;
			}
		}

		#endregion

		/// <summary>
		/// Opens the block definition in its own transaction and tests each entity. The result is
		/// all-ByBlock only when every part has colour index 0 (AutoCAD's ByBlock colour) and
		/// ByBlock transparency; an empty block counts as all-ByBlock. A null or invalid id, a
		/// non-block object, or any exception inside gives null.
		/// </summary>
		public static BlockTableRecordInfo GetBlockInfo(ObjectId btrId)
		{
			if (btrId.IsNull || !btrId.IsValid)
				return null;

			Database db = btrId.Database;
			if (null == db)
				return null;

			BlockTableRecordInfo info = new BlockTableRecordInfo();
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				BlockTableRecordEnumerator enumSymbolPart = null;
				try
				{
					BlockTableRecord btr = tr.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
					if (btr == null)
						return null;

					// verifico se il simbolo e' ByBlock
					bool bAllByBlock = true;
					enumSymbolPart = btr.GetEnumerator();
					while (enumSymbolPart.MoveNext())
					{
						ObjectId entIdPart = enumSymbolPart.Current;
						// Objects that are not entities are skipped and do not affect the result.
						Entity ePart = tr.GetObject(entIdPart, OpenMode.ForRead) as Entity;
						if (ePart == null)
							continue;

						// The scan stops at the first part that is not ByBlock, because one such
						// part settles the answer.
						if (ePart.ColorIndex != 0)
						{
							bAllByBlock = false;
							break;
						}

						if (!ePart.Transparency.IsByBlock)
						{
							bAllByBlock = false;
							break;
						}
					}

					info.BlockName = btr.Name;
					info.IsAllByBlock = bAllByBlock;

					tr.Commit();
				}
				catch
				{
					return null;
				}
				finally
				{
					// The enumerator is released whether the scan finished, broke early or threw.
					if (null != enumSymbolPart)
						enumSymbolPart.Dispose();
				}
			}

			return info;
		}
		#endregion
	}
}
