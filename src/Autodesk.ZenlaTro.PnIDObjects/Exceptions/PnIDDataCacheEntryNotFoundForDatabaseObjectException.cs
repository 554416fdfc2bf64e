/*
 * Error that exposes the database ObjectId for which no data cache entry was found.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDDataCacheEntryNotFoundForDatabaseObjectException : PnIDException
{

    private ObjectId mObjectId;

    public ObjectId ObjectId => mObjectId;
}
