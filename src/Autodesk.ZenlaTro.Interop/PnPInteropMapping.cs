/*
 * Keeps one shared mapping, read from an XML file named PIDTo3dClassMapping.xml in the current
 * project's folder. The mapping pairs each diagram class name with a comma-separated list of model
 * class names and, for each class, pairs diagram property names with model property names.
 * GetInteropMapping hands out a shared instance. Every mapping operation first calls Load, which
 * reads the file only while no map is held, so edits build up in memory until CommitChanges writes
 * them back to the same path. Class and property lookups ignore case, and failures in the mapping
 * calls are caught and reported as false or null.
 */
using System;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.Interop;

public partial class PnPInteropMapping : IDisposable
{
	/// <summary>
	/// Parsed mapping; null means nothing is loaded, so the next Load reads the file again.
	/// </summary>
	private PnPMap m_pInternalMap;

	/// <summary>
	/// Cached path from GetMappingFile; Unload clears it, so the next lookup uses whichever project
	/// is current then.
	/// </summary>
	private string m_pFileName;

	private bool m_bIsDisposed;

	/// <summary>
	/// Shared instance, created on the first GetInteropMapping call and never replaced.
	/// </summary>
	private static PnPInteropMapping sp_InteropMap = null;

	public PnPInteropMapping()
	{
		m_pInternalMap = null;
		m_pFileName = null;
		m_bIsDisposed = false;
	}

	/// <summary>
	/// Runs on explicit disposal: it releases the map and sets the flag so FinalizeCore skips a
	/// second Unload.
	/// </summary>
	private void DisposeCore()
	{
		GC.SuppressFinalize(this);
		Unload();
		m_bIsDisposed = true;
	}

	private void FinalizeCore()
	{
		if (!m_bIsDisposed)
		{
			Unload();
		}
	}

	public static PnPInteropMapping GetInteropMapping()
	{
		// If the first Load fails, the instance is still kept; later Load calls retry the read,
		// because only a non-null map makes Load return early.
		if (sp_InteropMap == null)
		{
			sp_InteropMap = new PnPInteropMapping();
			sp_InteropMap.Load();
		}
		return sp_InteropMap;
	}

	public bool IsLoaded()
	{
		return m_pInternalMap != null;
	}

	/// <summary>
	/// Reads the given file but leaves m_pFileName unchanged, so CommitChanges still writes to the
	/// project path from GetMappingFile. A null name keeps whatever map is already loaded.
	/// </summary>
	public bool Load(string fileName)
	{
		if (fileName != null)
		{
			m_pInternalMap = PnPMap.FromXmlFile(fileName);
		}
		// GC.KeepAlive keeps this object reachable up to this point, here and in the other methods
		// that call it.
		GC.KeepAlive(this);
		return m_pInternalMap != null;
	}

	/// <summary>
	/// Returns at once when a map is held, so the repeated calls from the mapping methods never
	/// reread the file or discard unsaved edits.
	/// </summary>
	public bool Load()
	{
		if (m_pInternalMap != null)
		{
			return true;
		}
		string mappingFile = GetMappingFile();
		if (mappingFile != null)
		{
			m_pInternalMap = PnPMap.FromXmlFile(mappingFile);
		}
		GC.KeepAlive(this);
		return m_pInternalMap != null;
	}

	/// <summary>
	/// Disposes the map when it implements IDisposable, then drops the cached path; with nothing
	/// loaded it returns true without doing anything.
	/// </summary>
	public bool Unload()
	{
		if (m_pInternalMap == null)
		{
			return true;
		}
		if (m_pInternalMap is IDisposable disposable)
		{
			disposable.Dispose();
		}
		m_pInternalMap = null;
		m_pFileName = null;
		return m_pInternalMap == null;
	}

	/// <summary>
	/// Writes the in-memory map to the path from GetMappingFile; returns false when nothing is
	/// loaded or no project path can be formed.
	/// </summary>
	public bool CommitChanges()
	{
		if (m_pInternalMap == null)
		{
			return false;
		}
		bool result = false;
		string mappingFile = GetMappingFile();
		if (m_pInternalMap != null && mappingFile != null)
		{
			m_pInternalMap.ToXmlFile(mappingFile);
			result = true;
		}
		GC.KeepAlive(this);
		return result;
	}

	public string GetMappingFile()
	{
		if (m_pFileName != null)
		{
			GC.KeepAlive(this);
			return m_pFileName;
		}
		// Example: project file C:\Plants\P1\Project.xml gives
		// C:\Plants\P1\PIDTo3dClassMapping.xml, because everything after the last directory
		// separator is replaced. With no current project or file name, null is returned and nothing
		// is cached.
		string mappingFileName = System.IO.Path.DirectorySeparatorChar + "PIDTo3dClassMapping.xml";
		PlantProject currentProject = PlantApplication.CurrentProject;
		if (currentProject != null)
		{
			string fileName = currentProject.FileName;
			if (fileName != null)
			{
				int lastSeparator = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
				string projectFolder = fileName.Substring(0, lastSeparator);
				m_pFileName = projectFolder + mappingFileName;
			}
		}
		GC.KeepAlive(this);
		return m_pFileName;
	}

	public unsafe PnPClassMap GetSizeMap()
	{
		// Returns the class map stored under the key from Module1.sizeMapKey, or null when no
		// class map has that name.
		string key = new string(Module1.sizeMapKey());
		PnPClassMap classMap = GetClassMap(key);
		GC.KeepAlive(this);
		return classMap;
	}

	public PnPMap GetCurrentMap()
	{
		return m_pInternalMap;
	}

	/// <summary>
	/// Appends every pair of the class map named specialKey to props (diagram names) and vals
	/// (model names) at matching indexes, skipping the pair that holds the class validation flag.
	/// The caller supplies both collections, and anything already in them stays. A missing class
	/// map ends in an exception, which the catch turns into false.
	/// </summary>
	public bool GetMappedPropertiesSpecial(string specialKey, StringCollection props, StringCollection vals)
	{
		try
		{
			Module1.CheckValue(specialKey);
			Module1.CheckValue(props);
			Module1.CheckValue(vals);
			if (Load())
			{
				PnPClassMap classMap = GetClassMap(specialKey);
				Module1.CheckValue(classMap);
				PnPPropertyPairCollection propertyPairCollection = classMap.PropertyPairCollection;
				Module1.CheckValue(propertyPairCollection);
				foreach (PnPPropertyPair item in propertyPairCollection)
				{
					string pidPropName = GetClassValidateKey();
					if (string.Compare(item.Name, pidPropName) != 0)
					{
						props.Add(item.Name);
						vals.Add(item.ExternalPropertyName);
					}
				}
				return true;
			}
			return false;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Adds, updates or removes one property pair, but only after the diagram property is found in
	/// the diagram database. An existing pair gets the new model name and Used flag, or is removed
	/// when modelPropName is null or empty. A missing pair is added only for a non-empty name, so
	/// clearing an unmapped property returns false. The class map must already exist.
	/// </summary>
	public bool MapPIDPropertyTo3dProperty(string pidClassName, string pidPropName, string modelPropName, bool bValidate)
	{
		try
		{
			Module1.CheckValue(pidClassName);
			Module1.CheckValue(pidPropName);
			Module1.CheckValue(modelPropName);
			if (!ValidatePIDProperty(pidClassName, pidPropName))
			{
				return false;
			}
			bool result = false;
			if (Load())
			{
				PnPPropertyPair pnPPropertyPair = null;
				PnPClassMap classMap = GetClassMap(pidClassName);
				Module1.CheckValue(classMap);
				pnPPropertyPair = classMap.FindPairByClassPropertyName(pidPropName);
				if (pnPPropertyPair != null)
				{
					if (string.IsNullOrEmpty(modelPropName))
					{
						result = classMap.PropertyPairCollection.Remove(pnPPropertyPair);
					}
					else
					{
						pnPPropertyPair.ExternalPropertyName = modelPropName;
						pnPPropertyPair.Used = bValidate;
						result = true;
					}
				}
				else if (!string.IsNullOrEmpty(modelPropName))
				{
					pnPPropertyPair = new PnPPropertyPair();
					pnPPropertyPair.Name = pidPropName;
					pnPPropertyPair.ExternalPropertyName = modelPropName;
					pnPPropertyPair.Used = bValidate;
					classMap.PropertyPairCollection.Add(pnPPropertyPair);
					result = true;
				}
			}
			return result;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// A new class map starts with modelClassName as its only model class, the validation flag set
	/// to 1, and Size mapped to NominalDiameter; the result of that Size mapping is ignored. For an
	/// existing map, modelClassName is appended unless it is already listed (compared ignoring
	/// case), e.g. Pipe,Valve becomes Pipe,Valve,Fitting.
	/// </summary>
	public bool MapPIDClassTo3dClass(string pidClassName, string modelClassName)
	{
		try
		{
			Module1.CheckValue(pidClassName);
			Module1.CheckValue(modelClassName);
			bool result = false;
			if (Load())
			{
				PnPClassMap pnPClassMap = GetClassMap(pidClassName);
				if (pnPClassMap == null)
				{
					pnPClassMap = new PnPClassMap();
					pnPClassMap.Name = pidClassName;
					pnPClassMap.ExternalObjectName = modelClassName;
					m_pInternalMap.ClassPropertyMaps.Add(pnPClassMap);
					SetPIDClassValidate(pidClassName, bValidate: true);
					MapPIDPropertyTo3dProperty(pidClassName, "Size", "NominalDiameter", bValidate: true);
					result = true;
				}
				// For a map created just above, this check always succeeds, since its list holds
				// only modelClassName.
				if (ItemIsInList(modelClassName, pnPClassMap.ExternalObjectName))
				{
					result = true;
				}
				else
				{
					string pList = pnPClassMap.ExternalObjectName;
					result = AddItemToList(modelClassName, ref pList);
					if (result)
					{
						pnPClassMap.ExternalObjectName = pList;
					}
				}
			}
			return result;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Stores the flag as the text 1 or 0 in the pair named by GetClassValidateKey, creating the
	/// pair on first use; returns true only when the pair was created.
	/// </summary>
	public bool SetPIDClassValidate(string pidClassName, bool bValidate)
	{
		try
		{
			Module1.CheckValue(pidClassName);
			bool result = false;
			if (Load())
			{
				PnPClassMap classMap = GetClassMap(pidClassName);
				Module1.CheckValue(classMap);
				string pidPropName = GetClassValidateKey();
				PnPPropertyPairCollection propertyPairCollection = classMap.PropertyPairCollection;
				PnPPropertyPair pair = GetPair(propertyPairCollection, pidPropName);
				if (pair == null)
				{
					pair = new PnPPropertyPair();
					pair.Name = GetClassValidateKey();
					pair.ExternalPropertyName = ((!bValidate) ? "0" : "1");
					classMap.PropertyPairCollection.Add(pair);
					result = true;
				}
				else
				{
					pair.ExternalPropertyName = ((!bValidate) ? "0" : "1");
				}
			}
			return result;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Returns true when the model database table with that name has no derived tables; a missing
	/// links manager, database or table leads to false through the catch.
	/// </summary>
	public static bool Is3dClassLeafNode(string modelClassName)
	{
		try
		{
			Module1.CheckValue(modelClassName);
			DataLinksManager inst = PnPInterop.Get3dLinksManager();
			Module1.CheckValue(inst);
			PnPDatabase pnPDatabase = inst.GetPnPDatabase();
			Module1.CheckValue(pnPDatabase);
			PnPTable pnPTable = pnPDatabase.Tables[modelClassName];
			Module1.CheckValue(pnPTable);
			return pnPTable.DerivedTables.Count == 0;
		}
		catch (Exception)
		{
		}
		return false;
	}

	internal PnPClassMap GetClassMap(string pidClassName)
	{
		try
		{
			Module1.CheckValue(pidClassName);
			PnPClassMap result = null;
			if (Load())
			{
				// Takes the first class map whose name matches ignoring case; the result is null
				// when none matches or no map could be loaded.
				foreach (PnPClassMap classPropertyMap in m_pInternalMap.ClassPropertyMaps)
				{
					if (string.Compare(pidClassName, classPropertyMap.Name, ignoreCase: true) == 0)
					{
						result = classPropertyMap;
						break;
					}
				}
			}
			return result;
		}
		catch (Exception)
		{
		}
		return null;
	}

	internal PnPPropertyPair GetPair(PnPPropertyPairCollection pairColl, string propName)
	{
		try
		{
			PnPPropertyPair result = null;
			Module1.CheckValue(pairColl);
			Module1.CheckValue(propName);
			foreach (PnPPropertyPair item in pairColl)
			{
				if (string.Compare(propName, item.Name, ignoreCase: true) == 0)
				{
					result = item;
					break;
				}
			}
			return result;
		}
		catch (Exception)
		{
		}
		return null;
	}

	/// <summary>
	/// The size-map key passes without a database check, and that comparison is case-sensitive. Any
	/// other name passes only if its class table in the diagram database has a column matching
	/// pidPropName, ignoring case.
	/// </summary>
	internal unsafe bool ValidatePIDProperty(string pidClassName, string pidPropName)
	{
		string sizeMapKey = new string(Module1.sizeMapKey());
		if (string.Compare(pidClassName, sizeMapKey) == 0)
		{
			GC.KeepAlive(this);
			return true;
		}
		try
		{
			bool found = false;
			DataLinksManager pidLinksManager = PnPInterop.GetPIDLinksManager();
			Module1.CheckValue(pidLinksManager);
			PnPDatabase pnPDatabase = pidLinksManager.GetPnPDatabase();
			Module1.CheckValue(pnPDatabase);
			PnPTable pnPTable = pnPDatabase.Tables[pidClassName];
			Module1.CheckValue(pnPTable);
			foreach (PnPColumn allColumn in pnPTable.AllColumns)
			{
				if (string.Compare(allColumn.Name, pidPropName, ignoreCase: true) == 0)
				{
					found = true;
					break;
				}
			}
			return found;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Case-insensitive membership test on a comma-separated list, e.g. valve is found in
	/// Pipe,Valve.
	/// </summary>
	internal bool ItemIsInList(string pItem, string pList)
	{
		try
		{
			Module1.CheckValue(pItem);
			Module1.CheckValue(pList);
			bool result = false;
			StringCollection stringCollection = ItemsInList(pList);
			Module1.CheckValue(stringCollection);
			foreach (string item in stringCollection)
			{
				if (string.Compare(pItem, item, ignoreCase: true) == 0)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Appends a comma and pItem unless pItem is already present, ignoring case; both cases return
	/// true, and pList changes only when the item is appended.
	/// </summary>
	internal bool AddItemToList(string pItem, ref string pList)
	{
		try
		{
			Module1.CheckValue(pItem);
			Module1.CheckValue(pList);
			bool result = false;
			bool found = false;
			StringCollection stringCollection = ItemsInList(pList);
			Module1.CheckValue(stringCollection);
			foreach (string item in stringCollection)
			{
				if (string.Compare(pItem, item, ignoreCase: true) == 0)
				{
					found = true;
					result = true;
					break;
				}
			}
			if (!found)
			{
				pList += ",";
				pList += pItem;
				result = true;
			}
			return result;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Splits on every comma with no trimming: A,B,C gives A, B and C; A gives just A; A, gives A
	/// and an empty item. Returns null if an exception is caught.
	/// </summary>
	internal StringCollection ItemsInList(string pList)
	{
		try
		{
			Module1.CheckValue(pList);
			StringCollection stringCollection = new StringCollection();
			int start = 0;
			int comma = pList.IndexOf(',');
			if (comma == -1)
			{
				stringCollection.Add(pList);
				return stringCollection;
			}
			while (comma != -1)
			{
				stringCollection.Add(pList.Substring(start, comma - start));
				start = comma + 1;
				comma = pList.IndexOf(',', start);
			}
			stringCollection.Add(pList.Substring(start));
			return stringCollection;
		}
		catch (Exception)
		{
		}
		return null;
	}

	/// <summary>
	/// true comes from Dispose and runs DisposeCore; false runs FinalizeCore, which unloads only if
	/// disposal has not already done so.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			DisposeCore();
		}
		else
		{
			FinalizeCore();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}
