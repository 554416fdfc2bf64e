/*
 * The other half of PnPDwg2dUtil: reading a model object link by object id, opening a project or
 * other drawing's database (or finding it already open), the warning shown when a drawing cannot
 * be opened, and the number text used in entry names.
 */
using System;
using System.IO;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public partial struct PnPDwg2dUtil
    {
        /// <summary>
        /// Opens the object for read in the given database and reads its link as
        /// GetModelObjectId(DBObject) does; a null id gives a default MdObjectId.
        /// </summary>
        public static MdObjectId GetModelObjectId(ObjectId dwgRepId, Database db)
        {
            if(dwgRepId.IsNull || null == db)
                return new MdObjectId();

            using(OpenCloseTransaction oTr = db.TransactionManager.StartOpenCloseTransaction())
            {
                MdObjectId mdId = GetModelObjectId(oTr.GetObject(dwgRepId, OpenMode.ForRead));
                oTr.Commit();
                return mdId;
            }
        }

        /// <summary>
        /// The database of the project drawing's file, as GetDwgDatabase gives it; null when no
        /// drawing is given.
        /// </summary>
        public static Database GetProjectDwgDatabase(PnPProjectDrawing prjDwg, bool bForWrite, ref bool bAlreadyInMemory)
        {
            bAlreadyInMemory = false;
            if(null == prjDwg)
                return null;
            return GetDwgDatabase(prjDwg.AbsoluteFileName, bForWrite, ref bAlreadyInMemory);
        }

        /// <summary>
        /// Returns the database already open on the file with bAlreadyInMemory set, so the caller
        /// leaves it alone; otherwise reads the file into a new database (shared for reading
        /// unless bForWrite) that the caller disposes. Null when the file cannot be read.
        /// </summary>
        public static Database GetDwgDatabase(string dwgPathName, bool bForWrite, ref bool bAlreadyInMemory)
        {
            bAlreadyInMemory = false;
            if(string.IsNullOrEmpty(dwgPathName))
                return null;

            Database db = Database.FindOpen(dwgPathName);
            if(null != db)
            {
                bAlreadyInMemory = true;
                return db;
            }

            db = new Database(false, true);
            try
            {
                db.ReadDwgFile(dwgPathName, bForWrite ? FileShare.Read : FileShare.ReadWrite, true, "");
            }
            catch(System.Exception)
            {
                db.Dispose();
                db = null;
            }
            return db;
        }

        /// <summary>
        /// Tells the user that the drawing could not be opened and is left out.
        /// </summary>
        public static void DisplayOrthoDwgAccessWarningDialog(string dwgPathName)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(
                string.Format("The drawing {0} could not be opened and is left out.", dwgPathName));
        }

        /// <summary>
        /// The number as decimal text.
        /// </summary>
        public static char[] itoaML(int value)
        {
            return value.ToString().ToCharArray();
        }
    }
}
