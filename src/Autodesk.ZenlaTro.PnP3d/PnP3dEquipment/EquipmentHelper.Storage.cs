/*
 * The rest of EquipmentHelper: the nozzle catalog, the equipment section of the current profile
 * with the settings saved per equipment type (the tree that EquipmentType.ToRegistry writes), the
 * equipment type stored on a block (its XML in an Xrecord of the block's extension dictionary),
 * and the equipment type of a placed instance.
 */
namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.ZenlaTro.ACPUtils;
    using Autodesk.ZenlaTro.PartsRepository;

    public partial class EquipmentHelper
    {
        /// <summary>
        /// The section of the current profile that holds the equipment settings, and the key of the
        /// record that holds an equipment type on a block.
        /// </summary>
        protected const string ConfigurationSectionName = "PnP3dEquipment";
        protected const string BlobKey = "PnP3dEquipmentType";

        /// <summary>
        /// The nozzle catalog, opened from NozzleCatalogFile on first use.
        /// </summary>
        public PartsRepository NozzleRepository
        {
            get
            {
                if (m_NozzleRepository == null)
                {
                    m_NozzleRepository = PartsRepository.Open(m_NozzleCatalogFile);
                }

                GC.KeepAlive(this);
                return m_NozzleRepository;
            }
        }

        /// <summary>
        /// The equipment section of the current profile; a missing one is made only when
        /// createIfNeeded is true, and is null otherwise.
        /// </summary>
        public IConfigurationSection GetConfigurationSection(bool createIfNeeded)
        {
            IConfigurationSection profile = Application.UserConfigurationManager.OpenCurrentProfile();
            IConfigurationSection section = null;
            if (profile.ContainsSubsection(ConfigurationSectionName))
            {
                section = profile.OpenSubsection(ConfigurationSectionName);
            }
            else if (createIfNeeded)
            {
                section = profile.CreateSubsection(ConfigurationSectionName);
            }

            GC.KeepAlive(this);
            return section;
        }

        /// <summary>
        /// Saves the equipment type's current values under its GUID.
        /// </summary>
        public void SaveToRegistry(EquipmentType eq)
        {
            eq.ToRegistry(GetConfigurationSection(true));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Restores the values that SaveToRegistry saved for the equipment type: its unit, its
        /// properties and parameters, and those of the categories and nozzles that are still at the
        /// same place with the same name. Nothing changes when none were saved.
        /// </summary>
        public void LoadFromRegistry(EquipmentType eq)
        {
            IConfigurationSection gsec = GetConfigurationSection(false);
            if (gsec == null || !gsec.ContainsSubsection(eq.GUID))
            {
                return;
            }

            IConfigurationSection typ = gsec.OpenSubsection(eq.GUID);
            eq.LengthUnit = (string)typ.ReadProperty("LengthUnit", eq.LengthUnit);
            ReadValues(typ.OpenSubsection("Properties"), eq.PartProperties);
            ReadValues(typ.OpenSubsection("Parameters"), eq.Parameters);

            IConfigurationSection cats = typ.OpenSubsection("Categories");
            for (int i = 0; i < (int)cats.ReadProperty("Count", 0) && i < eq.Categories.Count; i++)
            {
                IConfigurationSection ctg = cats.OpenSubsection(i.ToString());
                if (eq.Categories[i].Name == (string)ctg.ReadProperty("__Name__", null))
                {
                    ReadValues(ctg, eq.Categories[i].Parameters);
                }
            }

            IConfigurationSection nozs = typ.OpenSubsection("Nozzles");
            for (int i = 0; i < (int)nozs.ReadProperty("Count", 0) && i < eq.Nozzles.Count; i++)
            {
                IConfigurationSection nzl = nozs.OpenSubsection(i.ToString());
                if (eq.Nozzles[i].Name == (string)nzl.ReadProperty("__Name__", null))
                {
                    ReadValues(nzl.OpenSubsection("Parameters"), eq.Nozzles[i].Parameters);
                    ReadValues(nzl.OpenSubsection("Properties"), eq.Nozzles[i].PortProperties);
                }
            }

            GC.KeepAlive(this);
        }

        private static void ReadValues(IConfigurationSection sec, IEnumerable<PropertyInfo> list)
        {
            foreach (PropertyInfo prop in list)
            {
                prop.Value = (string)sec.ReadProperty(prop.Name, prop.Value);
            }
        }

        /// <summary>
        /// Stores the equipment type on the block; false when the block is in no drawing.
        /// </summary>
        public static bool saveBlob(EquipmentType eqt, AcDbObjectId blockID)
        {
            ObjectId id = new ObjectId(new IntPtr(blockID.m_id));
            if (id.Database == null)
            {
                return false;
            }

            string xml;
            using (MemoryStream stream = new MemoryStream())
            {
                eqt.ToXmlStream(stream);
                xml = Encoding.UTF8.GetString(stream.ToArray());
            }

            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                DBObject block = tr.GetObject(id, OpenMode.ForWrite);
                block.CreateExtensionDictionary();
                DBDictionary dict = (DBDictionary)tr.GetObject(block.ExtensionDictionary, OpenMode.ForWrite);
                Xrecord rec = new Xrecord();
                rec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, xml));
                dict.SetAt(BlobKey, rec);
                tr.AddNewlyCreatedDBObject(rec, true);
                tr.Commit();
            }

            return true;
        }

        /// <summary>
        /// The equipment type stored on the block, or, when no block is given, on the block that the
        /// equipment inserts; null when there is none.
        /// </summary>
        public static EquipmentType getBlob(AcDbObjectId equipID, AcDbObjectId blockID)
        {
            ObjectId equip = new ObjectId(new IntPtr(equipID.m_id));
            ObjectId block = new ObjectId(new IntPtr(blockID.m_id));
            Database db = block.IsNull ? equip.Database : block.Database;
            string xml = null;
            if (db == null)
            {
                return null;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference insert = block.IsNull ? tr.GetObject(equip, OpenMode.ForRead) as BlockReference : null;
                if (insert != null)
                {
                    block = insert.BlockTableRecord;
                }

                DBObject blockObject = block.IsNull ? null : tr.GetObject(block, OpenMode.ForRead);
                if (blockObject != null && !blockObject.ExtensionDictionary.IsNull)
                {
                    DBDictionary dict = (DBDictionary)tr.GetObject(blockObject.ExtensionDictionary, OpenMode.ForRead);
                    if (dict.Contains(BlobKey))
                    {
                        xml = (string)((Xrecord)tr.GetObject(dict.GetAt(BlobKey), OpenMode.ForRead)).Data.AsArray()[0].Value;
                    }
                }

                tr.Commit();
            }

            return (xml == null) ? null : EquipmentType.FromXmlStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>
        /// The equipment type of a placed instance: the one stored on its block, with the project's
        /// property lists and the tag fields of its data row.
        /// </summary>
        public EquipmentType RetrieveEquipmentFromInstance(ObjectId equipID)
        {
            AcDbObjectId equip;
            equip.m_id = equipID.OldIdPtr.ToInt64();
            EquipmentType eq = getBlob(equip, new AcDbObjectId());
            if (eq != null)
            {
                eq.InitPropertyLists(DLManager, false);
                InitTagRelatedProperties(eq, equipID);
            }

            GC.KeepAlive(this);
            return eq;
        }
    }
}
