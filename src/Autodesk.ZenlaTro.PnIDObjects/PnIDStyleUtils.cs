/*
 * Holds no instance fields. GetStyleIdFromName finds a style of a drawing by its name.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnIDObjects;

public class PnIDStyleUtils
{
    public PnIDStyleUtils()
    {
    }

    /// <summary>
    /// Looks the style up in the working database. An unknown name throws the runtime exception of
    /// the native lookup's status.
    /// </summary>
    public static ObjectId GetStyleIdFromName(string styleName, [MarshalAs(UnmanagedType.U1)] bool staleObjId)
    {
        return GetStyleIdFromName(HostApplicationServices.WorkingDatabase, styleName);
    }

    internal unsafe static ObjectId GetStyleIdFromName(Database database, string styleName)
    {
        AcDbObjectId styleId = default(AcDbObjectId);
        marshal_context marshalContext = new marshal_context();
        try
        {
            AcDbDatabase* pDb = ReferenceEquals(null, database) ? null : (AcDbDatabase*)database.UnmanagedObject;
            Utils.Check(PInvoke.getStyleIdFromName(pDb, marshalContext.MarshalAsCharPointer(styleName), &styleId));
        }
        finally
        {
            ((IDisposable)marshalContext).Dispose();
        }
        return new ObjectId((IntPtr)styleId.m_id);
    }
}
