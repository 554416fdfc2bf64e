/*
 * Static helpers that hand managed CAD objects and strings to native P&ID functions. They check
 * the class of a database object or a class name, read and write an asset's style override flags,
 * and turn a non-OK ErrorStatus into an AutoCAD runtime exception. Each helper takes the native
 * pointer from its managed wrapper and passes it straight to a PInvoke call, so the wrapper must
 * still hold a live native object.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.Exceptions;

namespace Autodesk.ZenlaTro.PnIDObjects;

public class Utils
{

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool isPnIDClass(DBObject pObj)
    {
        // The wrapper's UnmanagedObject is cast to the native database object pointer that the
        // native class test expects.
        AcDbObject* pDbObject = (AcDbObject*)pObj.UnmanagedObject;
        return PInvoke.isPnidClass(pDbObject);
    }

    public unsafe static int getStyleOverrideFlags(Asset ent)
    {
        // The flags live on the native implementation entity behind the asset, which is reached
        // through the asset's GetImpObj pointer.
        AcPpImpEntity* ppEntity = PInvoke.getImpEntity(ent.GetImpObj());
        return PInvoke.ImpEntity_getStyleOverrideFlags(ppEntity);
    }

    public unsafe static void setStyleOverrideFlags(Asset ent, int flag)
    {
        AcPpImpEntity* ppEntity = PInvoke.getImpEntity(ent.GetImpObj());
        PInvoke.ImpEntity_setStyleOverrideFlags(ppEntity, flag);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool isKindOfClass(string className, string kindOfClass)
    {
        bool result = default(bool);
        // A null or empty name on either side skips all native work and returns false.
        if (!string.IsNullOrEmpty(className) && !string.IsNullOrEmpty(kindOfClass))
        {
            // The context owns the native strings it marshals, and they stay valid only until it
            // is disposed in finally, so the native call has to run inside the try.
            marshal_context marshalContext = new marshal_context();
            try
            {
                char* pClassName = marshalContext.MarshalAsCharPointer(className);
                char* pKindOfClass = marshalContext.MarshalAsCharPointer(kindOfClass);
                AcPpDataLinksManager* pDataLinks = PInvoke.DataLinksManager_GetManagerLocalUIThread();
                // When no data links manager exists for the UI thread, this throws
                // PnIDInvalidDataLinksManagerException instead of returning.
                if (pDataLinks == null)
                {
                    throw new PnIDInvalidDataLinksManagerException();
                }
                return PInvoke.IsKindOf(pDataLinks, pClassName, pKindOfClass);
            }
            finally
            {
                ((IDisposable)marshalContext).Dispose();
            }
        }
        return result;
    }

    internal static void Check(ErrorStatus errorStatus, string message)
    {
        // An OK status returns quietly. Otherwise the exception carries the message when one is
        // given, and only the status when it is not.
        if (errorStatus == ErrorStatus.OK)
        {
            return;
        }
        if (!string.IsNullOrEmpty(message))
        {
            throw new Autodesk.AutoCAD.Runtime.Exception(errorStatus, message);
        }
        throw new Autodesk.AutoCAD.Runtime.Exception(errorStatus);
    }

    internal static void Check(ErrorStatus errorStatus)
    {
        // text is never assigned, so any non-OK status always throws the exception without a
        // message.
        string text = null;
        if (errorStatus != ErrorStatus.OK)
        {
            if (!string.IsNullOrEmpty(text))
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(errorStatus, text);
            }
            throw new Autodesk.AutoCAD.Runtime.Exception(errorStatus);
        }
    }
}
