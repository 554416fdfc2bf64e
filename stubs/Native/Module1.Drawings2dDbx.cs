// Stand-in for the native Xrecord lookup of 009's view list: the named objects dictionary's Xrecord
// under a key, opened in a transaction that it starts and hands back (also when the key is absent).
using Autodesk.AutoCAD.DatabaseServices;

public static unsafe partial class Module1
{
    public static Xrecord GetXrecord(Database db, string key, OpenMode openMode, ref Transaction transaction)
    {
        transaction = db.TransactionManager.StartTransaction();
        DBDictionary namedObjects = (DBDictionary)transaction.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        return namedObjects.Contains(key) ? transaction.GetObject(namedObjects.GetAt(key), openMode) as Xrecord : null;
    }
}
